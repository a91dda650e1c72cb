// Stand-in for DM2WebLib.EvDebugDM2Wrapper: the business layer's debug log, written to the web server's log.
using GALLANIX.WebServer.Services;

namespace DM2WebLib
{
    public partial class EvDebugDM2Wrapper
    {
        private readonly WebLogger logger = new WebLogger("DM2WebLib");

        public void DebugLvl(string function, int level, string message)
        {
            logger.DebugLvl(function, level, message);
        }

        public void DebugLvl(string function, int level, string format, params object[] args)
        {
            logger.DebugLvl(function, level, string.Format(format, args));
        }
    }
}
