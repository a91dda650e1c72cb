// Stand-in for the product's databrowseDataContract data-contract classes.
namespace databrowseDataContract
{
    public partial class StatsDateParameter
    {
    }
}
