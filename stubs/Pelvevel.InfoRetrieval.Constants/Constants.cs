// Stand-in for Pelvevel.InfoRetrieval.Constants: index-engine roles, content-indexing states and erase setting names.
namespace Pelvevel.InfoRetrieval.Constants
{
    public static class CIEngineRole
    {
        public const string EdgeRole = "EdgeRole";
    }

    public static class Constants
    {
        /// <summary>Values of an item's CISTATE field.</summary>
        public const string CI_STATE_SUCCESS_EXCHANGE = "1";
        public const string CI_STATE_EXCHANGE_TRUEUP_DELETE = "3";
        public const string CI_STATE_SOFT_DELETED = "4";
        public const string CI_STATE_RECURSIVE_SOFT_DELETED = "5";

        /// <summary>Names of the CommServe settings that allow end users to erase their files and mails.</summary>
        public const string ENABLE_FILE_END_USER_ERASE = "EnableFileEndUserErase";
        public const string ENABLE_EMAIL_END_USER_ERASE = "EnableEmailEndUserErase";
    }
}
