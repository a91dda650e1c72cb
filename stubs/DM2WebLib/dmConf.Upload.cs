// Stand-in for the product's web-server configuration reader: the metrics upload folder ("MetricsUploadPath" setting).
namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static string GetMetricsUploadPath()
        {
            return System.IO.Path.GetFullPath(CommServe.Store.Setting("MetricsUploadPath"));
        }
    }
}
