// Stand-in for the handler base's CommServe message call.
using System;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerBase
    {
        protected T ProcessMessage<T>(object request, bool useGlobalUser = false, int userId = 0, int localeId = 0)
        {
            throw new NotImplementedException();
        }
    }
}
