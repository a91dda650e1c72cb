/*
 * Email export switches to folder-as-link handling only when the bEnableGraphQueryForExport global
 * parameter is on and the request targets a user mailbox.
 */
using DM2WebLib.Utils;


namespace CVWebService
{
    public class EmailBrowseConverterForExport : BrowseConverterForExport
    {
        public EmailBrowseConverterForExport(databrowseMsg.BrowseRequest browseRequest) : base(browseRequest)
        {
        }
        /// <summary>
        /// The getter re-reads the global parameter on each access and, for a user mailbox, also
        /// sets BuildAllChildrenQuery to true as a side effect. That flag is never reset here, and
        /// false is returned in every other case.
        /// </summary>
        public override bool HandleFolderPathsAsLinks
        {
            get
            {
                bool handleFolderPathsAsLinks = false;
                if (new DM2WebDB.dmGlobalParam().GetGlobalParamAsBoolean("bEnableGraphQueryForExport", false))
                {
                    LogUtil.getLogger().DebugLvl("EmailBrowseConverterForExport::HandleFolderPathAsLnks", (int)LogUtil.LogLvl.CVLogLvl_Brief,
                       "GXGlobalParam: bEnableGraphQueryForExport is set to true. Graph query will be used to get all children of a folder ");
                    bool isUserMailbox = BrowseConverterUtils.IsUserMailbox(browseReq);
                    if (isUserMailbox)
                    {
                        BuildAllChildrenQuery = true;
                    }
                    handleFolderPathsAsLinks = isUserMailbox;
                }
                return handleFolderPathsAsLinks;
            }
        }
    }
}
