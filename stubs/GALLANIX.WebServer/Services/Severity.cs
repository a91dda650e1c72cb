// Stand-in for the web server's log severity levels.
namespace GALLANIX.WebServer.Services
{
    public enum Severity
    {
        Critical, Error, ERROR, L3_ERROR, Warning, Notify, Notice, Info, Information, INFORMATION, L2_INFO, Stats,
        Debug, DEBUG, Debug1, L4_FUNCTION, L5_DEBUG, Trace, Verbose
    }
}
