// Stand-in for the Edge handlers: shares of folders with users (the store's shares rows) and Edge drives.
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers.Edge
{
    public partial class ShareFileReq
    {
        public string path;
        public int userId;
    }

    public partial class ShareFileResp
    {
        public int errorCode;
        public string errorMessage;
        public int shareId;
    }

    public partial class ShareHandler
    {
        /// <summary>Shares the path with the user.</summary>
        public ShareFileResp CreateShare(ShareFileReq request)
        {
            if (string.IsNullOrEmpty(request?.path) || request.userId <= 0)
            {
                return new ShareFileResp { errorCode = 1, errorMessage = "No path or user given" };
            }
            int shareId = Store.Insert("shares", new JObject { ["path"] = request.path, ["userId"] = request.userId }, "shareId");
            return new ShareFileResp { errorCode = 0, shareId = shareId };
        }
    }

    public partial class EdgeUserContext
    {
        public object ConfigureEdgeDrive(int userId)
        {
            throw new System.NotImplementedException();
        }
    }
}
