// Stand-in for the handler base class's link to the CommServe (messages sent to it and their answers).
namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerBase
    {
        protected CommServClient CommServRef
        {
            get { return new CommServClient(); }
        }
    }
}
