// Stand-in for the product's CVIMWSDataContract classes: the data source a client is configured for and the subclient made for it.
namespace CVIMWSDataContract
{
    public partial class DataSource
    {
        public string datasourceName;
    }

    public partial class ConfigureDataSourceResp
    {
        public int subclientId;
    }
}
