// Stand-in for the web server's drive handler base: builds upload messages for the upload engine.
namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerDrive : CVWebHandlerBase
    {
        /// <summary>One upload message (UploadMessage framing) of the request and payload; null without a request.</summary>
        protected byte[] CreateUploadMessageChunk(bool isFullFile, byte[] requestBytes, long fileSize, uint requestType, byte isEOF, byte[] payload, bool compressed)
        {
            return requestBytes == null || requestBytes.Length == 0 ? null : UploadMessage.Build(requestType, isEOF, requestBytes, payload);
        }
    }
}
