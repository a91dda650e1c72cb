/*
 * Returns every backed-up version of each Azure AD object instead of one per AD_ID: collapsing is
 * switched off and results are sorted by backup time, newest first.
 */
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using IdxMetadataMsg;
using GSearchConstants;
using databrowseMsg;

namespace CVWebService
{
    public class AzureADBrowseConverterForVersions : AzureADBrowseConverterForBrowse
    {

        public AzureADBrowseConverterForVersions(BrowseRequest req) : base(req)
        {
        }

        /// <summary>
        /// Left empty so the base SetSearchParameters, which calls this virtually, adds no collapse
        /// parameters.
        /// </summary>
        protected override void AddCollapseParams(CVSearchReq req)
        {

        }

        public override void SetSearchParameters(CVSearchReq req)
        {
            base.SetSearchParameters(req);
            BrowseConverterUtils.AddSortParameter(req, SrchConstNames.BACKUPTIME, SortDir.SORT_DESCENDING);
        }
    }
}
