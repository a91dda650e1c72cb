// Stand-in for the web-server configuration reader: web-search server settings (the store's settings rows) and application type ids.
namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static bool GetWebSearchServerRegistrySettingAsBoolean(string name, bool defaultValue)
        {
            return GetGenericBoolVal(name, defaultValue);
        }
    }

    public static partial class APPTYPECONSTANTS
    {
        public const int CV_APPTYPE_CLOUD_APPS = 134;
    }
}
