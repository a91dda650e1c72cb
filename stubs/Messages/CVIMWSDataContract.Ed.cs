// Stand-in for the product's CVIMWSDataContract archiving rule of a data source.
namespace CVIMWSDataContract
{
    public partial class ArchivingDataSource
    {
        public string adHocRules;
    }
}
