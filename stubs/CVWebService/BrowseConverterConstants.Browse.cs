// Stand-in for the browse converters' constants (paging defaults, search parameter names).
namespace CVWebService
{
    public static partial class BrowseConverterConstants
    {
        public const int DEFAULT_PAGE_SIZE = 100;
        public const int DEFAULT_RESULT_OFFSET = 0;
    }

    public static partial class BrowseConverterSearchParams
    {
        public const string DEFAULT_VISIBLE_QUERY = "DEFAULT_VISIBLE_QUERY";
    }
}
