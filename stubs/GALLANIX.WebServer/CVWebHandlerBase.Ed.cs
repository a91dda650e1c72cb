// Stand-in for the web server's handler base class: messages to the CommServe (ProcessMessage, CommServRef's requests with a user).
using System;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerBase
    {
        protected object ProcessMessage(object message, bool async, int userId, int localeId)
        {
            return CommServe.Messages.Handle(message, userId, localeId).resp;
        }
    }

    public partial class CommServClient
    {
        public (int errorCode, ProcessingInfoBase resp) HandleMessage(object message, int userId, int localeId)
        {
            (int errorCode, object resp) = CommServe.Messages.Handle(message, userId, localeId);
            return (errorCode, resp as ProcessingInfoBase);
        }

        public (int errorCode, ProcessingInfoBase resp) HandleMessage(object message, Type responseType, int userId, int localeId)
        {
            return HandleMessage(message, userId, localeId);
        }
    }
}
