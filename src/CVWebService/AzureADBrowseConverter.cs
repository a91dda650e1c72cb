/*
 * Specialises the browse-to-search conversion for Azure AD backups. A static constructor fills the
 * table that maps browse filter fields to index field names. Each instance adds a backup-time
 * filter after the base app-type filters. Requests are then routed to an operation converter
 * chosen by operation type, and compare requests get a converter of their own.
 */
using databrowseMsg;
using System.Collections.Generic;

namespace CVWebService
{
    public class AzureADBrowseConverter : BrowseConverter
    {
        static AzureADBrowseConverter()
        {
            // Keys are browse filter fields; values are the index field names they are searched
            // under.
            privateBrowseToSearchField = new Dictionary<FilteredBrowseField, string>() {
                { FilteredBrowseField.FIELD_BROWSE_OBJECT_TYPE, "AD_OBJECT_TYPE"},
                { FilteredBrowseField.FIELD_BROWSE_DISPLAY_NAME, "AD_DISPLAYNAME"},
                { FilteredBrowseField.FIELD_BROWSE_MAIL, "AD_MAIL"},
                { FilteredBrowseField.FIELD_BROWSE_SOURCE_TYPE, "AD_SOURCE_TYPE"},
                { FilteredBrowseField.FIELD_BROWSE_OBJECT_GUID, "AD_ID"},
            };
        }

        public AzureADBrowseConverter(BrowseRequest browseRequest) : base(browseRequest)
        {
        }
        protected override void SetAppTypeFilters()
        {
            base.SetAppTypeFilters();
            this.AddTimeRangeFilters();
        }
        /// <summary>
        /// Builds a BACKUPTIME filter unless SkipBackupTimeFilter is set. A missing or zero
        /// fromTime is replaced, in the request itself, by the backup job cycle start time looked
        /// up for the current subclient and toTime (0 when absent). toTime is appended only when
        /// positive, so the filter holds one or two values joined with OR.
        /// </summary>
        protected void AddTimeRangeFilters()
        {
            List<string> timeValues = new List<string>();
            if (!this.SkipBackupTimeFilter)
            {
                if ((this.browseRequest?.timeRange?.fromTime ?? 0) == 0)
                {
                    this.browseRequest.timeRange = this.browseRequest.timeRange ?? new BrowseTimeRange();
                    this.browseRequest.timeRange.fromTime = new DM2WebDB.dmClient().GetBkpJobCycleStartTime(currentSubclientId,
                        this.browseRequest?.timeRange?.toTime ?? 0);
                }
                timeValues.Add(this.browseRequest.timeRange.fromTime.ToString());
                if ((this.browseRequest?.timeRange?.toTime ?? 0) > 0)
                {
                    timeValues.Add(this.browseRequest.timeRange.toTime.ToString());
                }
                AddAppTypeFilter("BACKUPTIME", timeValues, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_OR);
            }
        }
        protected override BrowseConverterForOperation CreateOperatorConverter(BrowseRequest browseRequest)
        {
            switch (browseRequest.opType)
            {
                case BrowseOperation.BROWSE:
                    return new AzureADBrowseConverterForBrowse(browseRequest);
                case BrowseOperation.FIND:
                    return new AzureADBrowseConverterForFind(browseRequest);
                case BrowseOperation.VERSIONS_OF_OBJECT:
                    return new AzureADBrowseConverterForVersions(browseRequest);
                // Unsupported operation types are logged and yield null rather than an exception.
                default:
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("CreateOperatorConvertor", (int)DM2WebLib.Utils.LogUtil.LogLvl.CVLogLvl_Basic, string.Format("Current operation type [{0}] is not supported ", browseRequest.opType));
                    return null;
            }
        }
        protected override BrowseConverterForOperation CreateCompareBrowseConverter()
        {
            return new AzureADBrowseConverterForCompare(browseRequest);
        }
    }
}
