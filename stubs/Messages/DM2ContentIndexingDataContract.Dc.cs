// Stand-in for the product's DM2ContentIndexingDataContract result-item metadata messages.
namespace DM2ContentIndexingDataContract
{
    public partial class GResultItem
    {
        public int aFileId;
        public int aFileOffset;
        public int commcellNo;
    }

    public partial class GetResultItemsMetaDataReq
    {
        public GResultItems input;
    }
}
