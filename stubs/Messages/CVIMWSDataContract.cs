// Stand-in for the product's CVIMWSDataContract data-contract classes (Datacube data-source and archiving configuration).
namespace CVIMWSDataContract
{
    public partial class ConfigureDataSourceReq
    {
        public DataSource dataSource;
    }

    public partial class DataSource
    {
        public CvEntitiesMsg.ClientEntity client;
    }

    public partial class ConfigureDataSourceResp
    {
    }

    public partial class SetArchivingPropertiesReq
    {
        public ArchivingDataSource archivingDataSource;
    }

    public partial class ArchivingDataSource
    {
        public SubclientInfo subclientInfo;
    }

    public partial class SubclientInfo
    {
        public int subclientId;
    }

    public partial class SetArchivingPropertiesResp
    {
    }
}
