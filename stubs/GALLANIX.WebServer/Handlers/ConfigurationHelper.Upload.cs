// Stand-in for the web server's configuration helper: its restore folder ("RestoreFolderPath" setting).
namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    public static partial class ConfigurationHelper
    {
        public static string GetRestoreFolderPath()
        {
            return System.IO.Path.GetFullPath(CommServe.Store.Setting("RestoreFolderPath"));
        }
    }
}
