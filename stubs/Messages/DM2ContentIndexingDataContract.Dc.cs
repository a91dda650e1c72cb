// Stand-in for the product's DM2ContentIndexingDataContract result-item metadata messages.
namespace DM2ContentIndexingDataContract
{
    public partial class GResultItem
    {
        public int aFileId;
        public int aFileOffset;
        public int commcellNo;
        public string fileName;
        public string filePath;
        public long size;
        public int clientId;
        public int appId;
    }

    public partial class GetResultItemsMetaDataReq
    {
        public GResultItems input;
    }
}
