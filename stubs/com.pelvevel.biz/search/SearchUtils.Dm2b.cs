// Stand-in for com.pelvevel.biz.search.SearchUtils: metadata of result items from the index (`documents` rows).
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.search
{
    public partial class SearchUtils
    {
        /// <summary>
        /// The item named by id, or stored at the archive file and offset (of the CommCell, when given), with its metadata;
        /// for each item of req.input when the request lists them there.
        /// </summary>
        public ContainerDO.GResultItems GetDataContractResultItemsMetaData(ContainerDO.GetResultItemsMetaDataReq req)
        {
            var asked = req.input?.resultItem?.Select(i => (itemId: i.ResultItemID, aFileId: (long)i.aFileId, aFileOffset: (long)i.aFileOffset, i.commcellNo)).ToList()
                ?? new List<(string itemId, long aFileId, long aFileOffset, int commcellNo)> { (req.itemId, req.aFileId, req.aFileOffset, req.commcellNo) };
            return new ContainerDO.GResultItems
            {
                resultItem = Store.Rows(IndexServer.Table).Where(d => asked.Any(a => !string.IsNullOrEmpty(a.itemId)
                        ? IndexServer.ValueMatches(IndexServer.Field(d, "CONTENTID"), a.itemId)
                        : a.aFileId > 0 && (long?)IndexServer.Field(d, "AFILEID") == a.aFileId && (long?)IndexServer.Field(d, "AFILEOFFSET") == a.aFileOffset
                            && (a.commcellNo <= 0 || (int?)IndexServer.Field(d, "COMMCELLNO") == a.commcellNo)))
                    .Select(d => new ContainerDO.GResultItem
                    {
                        ResultItemID = IndexServer.Text(IndexServer.Field(d, "CONTENTID")),
                        fileName = IndexServer.Text(IndexServer.Field(d, "FILE_NAME")),
                        filePath = IndexServer.Text(IndexServer.Field(d, "FOLDER")),
                        sizeKB = IndexServer.SizeInKB(d),
                        modifiedTime = (long?)IndexServer.Field(d, "MODIFIEDTIME") ?? 0,
                        owner = IndexServer.Text(IndexServer.Field(d, "OWNER"))
                    }).ToList()
            };
        }
    }
}
