// Stand-in for DM2WebLib.EvDebugDM2Wrapper's verbosity: the "VerboseLogging" setting.
namespace DM2WebLib
{
    public partial class EvDebugDM2Wrapper
    {
        public bool IsVerbose
        {
            get { return dmConf.GetGenericBoolVal("VerboseLogging", false); }
        }
    }
}
