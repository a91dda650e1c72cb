// Stand-in for the CommServe's message handling: a machine browse lists the folders of the client's file system (this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CommServClient
    {
        /// <summary>Sends the message to the CommServe; gives its error code and answer.</summary>
        public (int, global::ProcessingInfoBase) HandleMessage(object message)
        {
            if (message is AppMsg.MachineBrowseReq browse)
            {
                return MachineBrowse(browse);
            }
            throw new NotImplementedException();
        }

        private static (int, global::ProcessingInfoBase) MachineBrowse(AppMsg.MachineBrowseReq req)
        {
            IEnumerable<string> folders;
            if (req.getDrives)
            {
                folders = Directory.GetLogicalDrives();
            }
            else if (Directory.Exists(req.path))
            {
                folders = Directory.GetDirectories(req.path).OrderBy(f => f, StringComparer.Ordinal);
            }
            else
            {
                return (1001, new AppMsg.GenericResp { errorCode = 1001, errorMessage = "Path [" + req.path + "] not found on client [" + req.clientEntity?.clientId + "]" });
            }
            return (0, new AppMsg.MachineBrowseResp
            {
                browseItems = folders.Select(f => new AppMsg.MachineBrowseItem
                {
                    name = f,
                    utime = (ulong)new DateTimeOffset(Directory.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds()
                }).ToList()
            });
        }
    }
}
