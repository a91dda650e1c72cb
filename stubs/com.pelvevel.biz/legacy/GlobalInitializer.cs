// Stand-in for com.pelvevel.biz.legacy.GlobalInitializer: hands out the business layer's debug log.
namespace com.pelvevel.biz.legacy
{
    public static partial class GlobalInitializer
    {
        public static DM2WebLib.EvDebugDM2Wrapper getLogger()
        {
            return new DM2WebLib.EvDebugDM2Wrapper();
        }
    }
}
