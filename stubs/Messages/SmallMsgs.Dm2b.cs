// Stand-in for the product's IndexingMsg message classes: members of the index statistics and space-reclamation requests.
namespace IndexingMsg
{
    public partial class ExchangeIdxStatsReq
    {
        public int clientId;
        public int appId;
    }

    public partial class PopulateIdxStatsReq
    {
        public int clientId;
        public int appId;
    }

    public partial class StartSpaceReclamationReq
    {
        public int clientId;
        public int appId;
    }
}
