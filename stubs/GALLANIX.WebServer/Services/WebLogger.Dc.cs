// Stand-in for the web server's logger: lines written from a format and its arguments.
namespace GALLANIX.WebServer.Services
{
    public partial class WebLogger
    {
        public void Write(Severity severity, string format, params object[] args)
        {
            Write(severity, string.Format(format, args));
        }
    }
}
