// Stand-in for DM2WebLib.Utils.LogUtil: the web library's debug log and its levels.
namespace DM2WebLib.Utils
{
    public static partial class LogUtil
    {
        public enum LogLvl
        {
            CVLogLvl_Basic = 1,
            CVLogLvl_Brief = 2,
            CVLogLvl_Higher = 5
        }

        private static readonly EvDebugDM2Wrapper logger = new EvDebugDM2Wrapper();

        public static EvDebugDM2Wrapper getLogger()
        {
            return logger;
        }
    }

    public enum DebugLevel
    {
        LOG_ERROR = 1
    }
}
