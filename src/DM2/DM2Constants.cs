/*
 * Numeric error codes for the DM2 handlers: int constants from 1001 for general failures, and an
 * enum from 10401 for download-center configuration failures.
 */
namespace GALLANIX.WebServer.Handlers.DM2
{
#region COMMON_ERROR_CODES
    /// <summary>
    /// Every member is a const int read through the type name, for example
    /// COMMON_ERROR_CODES.INVALID_INPUT is 1001, so no instance is needed. Values run without gaps
    /// from 1001 to 1016, so a new code would take 1017.
    /// </summary>
    public struct COMMON_ERROR_CODES
    {
        public const int INVALID_INPUT           = 1001;
        public const int VALUE_NOT_FOUND         = 1002;
        public const int UNKNOWN_EXCEPTION       = 1003;
        public const int CONNECTION_PROBLEM      = 1004;
        public const int UNKNOWN_SQL_ERROR       = 1005;
        public const int INVALID_USER            = 1006;
        public const int FAILED_TO_SUBMIT_JOB    = 1007;
        public const int QUIT_FLAG_SET_RETURNING = 1008;
        public const int HTTP_TRANSMISSION_ERROR = 1009;
        public const int HTTP_SECURITY_ERROR     = 1010;
        public const int UNKNOWN_HTTP_ERROR      = 1011;
        public const int INVALID_OPERATION_TYPE  = 1012;
        public const int INTERNAL_SERVER_PROBLEM = 1013;
        public const int INVALID_AD_USER         = 1014;
        public const int COMPLETED_WITH_ERROR    = 1015;
        public const int  FILE_HANDLE_ERROR      = 1016;
    } // COMMON_ERROR_CODES
#endregion COMMON_ERROR_CODES

#region DOWNLOAD_CENTER_CONFIG_ERROR_CODES
    /// <summary>
    /// Each member has an explicit value, so reordering or inserting members leaves existing codes
    /// unchanged. Values run without gaps from 10401 to 10428, so the next free code is 10429.
    /// </summary>
    public enum DOWNLOAD_CENTER_CONFIG_ERROR_CODES
    {
        SEARCH_SERVER_NOT_FOUND_FOR_CLIENT          = 10401,
        SEARCH_SERVER_NOT_REACHABLE                 = 10402,
        UNABLE_TO_FETCH_REPOSITORY_COUNT            = 10403,
        UNABLE_TO_FETCH_PACKAGE_COUNT               = 10404,
        UNABLE_TO_FETCH_DOWNLOADCENTER_CONFIG_STATUS_FOR_CLIENT       = 10405,
        UNABLE_TO_SAVE_REPOSITORY                   = 10406,
        UNABLE_TO_SAVE_ANALYTICS_ENGINE_INFO        = 10407,
        UNBALE_TO_START_ANALYTICS_SERVICE           = 10408,
        UNBALE_TO_STOP_ANALYTICS_SERVICE            = 10409,
        INVALID_INDEX_LOCATION_OR_PORT_NUMBER_FOUND = 10410,
        /// <summary>
        /// COMMON_ERROR_CODES also has INVALID_OPERATION_TYPE with value 1012, so the type name
        /// decides which code is meant.
        /// </summary>
        INVALID_OPERATION_TYPE                      = 10411,
        INVALID_CLIENT_ID                           = 10412,
        INVALID_REPOSITORY_ID                       = 10413,
        INVALID_ATTRIBUTE                           = 10414,
        UNABLE_TO_IMPORT_PACKAGES                   = 10415,
        UNABLE_TO_FETCH_CLIENT_ID                   = 10416,
        CLOUD_ALREADY_EXISTS_FOR_CLIENT             = 10417,
        REPOSITORY_ALREADY_EXISTS                   = 10418,
        INVALID_EMPTY_REPOSITORY_NAME               = 10419,
        INVALID_REPOSITORY_TYPE                     = 10420,
        EMPTY_CREATOR_OR_MODIFIER_USER              = 10421,
        EMPTY_NWK_REPOSITORY_PATH                   = 10422,
        EMPTY_NWK_REPOSITORY_USER_CRED              = 10423,
        UNABLE_TO_CONFIGURE_ANALYTICS_ENGINE        = 10424,
        ANALYTICS_ROLE_NOT_ENABLED_ON_CLIENT        = 10425,
        UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS = 10426,
        NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE = 10427,
        EMPTY_USER_OR_GROUP_SIDS                    = 10428,

    } // DOWNLOAD_CENTER_CONFIG_ERROR_CODES
#endregion DOWNLOAD_CENTER_CONFIG_ERROR_CODES
}
