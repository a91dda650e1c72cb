// Stand-in for com.pelvevel.biz.search.SearchUtils: metadata of result items from the index (`documents` rows).
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.search
{
    public partial class SearchUtils
    {
        /// <summary>The item named by id, or stored at the archive file and offset (of the CommCell, when given), with its metadata.</summary>
        public ContainerDO.GResultItems GetDataContractResultItemsMetaData(ContainerDO.GetResultItemsMetaDataReq req)
        {
            return new ContainerDO.GResultItems
            {
                resultItem = Store.Rows(IndexServer.Table).Where(d => !string.IsNullOrEmpty(req.itemId)
                        ? IndexServer.ValueMatches(IndexServer.Field(d, "CONTENTID"), req.itemId)
                        : req.aFileId > 0 && (long?)IndexServer.Field(d, "AFILEID") == req.aFileId && (long?)IndexServer.Field(d, "AFILEOFFSET") == req.aFileOffset
                            && (req.commcellNo <= 0 || (int?)IndexServer.Field(d, "COMMCELLNO") == req.commcellNo))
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
