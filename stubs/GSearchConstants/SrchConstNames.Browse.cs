// Stand-in for the search engine's constant names (GSearchConstants): index field names and engine parameters.
namespace GSearchConstants
{
    public static partial class SearchEngineConstNames
    {
        public const string COLLAPSE_FIELD = "COLLAPSE_FIELD";
        public const string COLLAPSE_SORT = "COLLAPSE_SORT";
        public const string SORT_VALUE_DESC = "desc";
        public const string GET_AD_MEMBERSHIP_TYPE = "GET_AD_MEMBERSHIP_TYPE";
    }

    public static partial class SrchConstNames
    {
        public const string ACCOUNT_ENABLED = "ACCOUNT_ENABLED";
        public const string AD_APP_OWNER_ORGID = "AD_APP_OWNER_ORGID";
        public const string AD_AUTHENTICATION_TYPE = "AD_AUTHENTICATION_TYPE";
        public const string AD_AVAILABILITY_STATUS = "AD_AVAILABILITY_STATUS";
        public const string AD_AZURE_APP_DISPLAY_NAME = "AD_AZURE_APP_DISPLAY_NAME";
        public const string AD_AZURE_APP_ID = "AD_AZURE_APP_ID";
        public const string AD_BUSINESS_PHONES = "AD_BUSINESS_PHONES";
        public const string AD_CAPABILITY_STATUS = "AD_CAPABILITY_STATUS";
        public const string AD_CITY = "AD_CITY";
        public const string AD_COMPANY_NAME = "AD_COMPANY_NAME";
        public const string AD_CONSUMED_UNITS = "AD_CONSUMED_UNITS";
        public const string AD_COUNTRY = "AD_COUNTRY";
        public const string AD_COUNTRY_LETTER_CODE = "AD_COUNTRY_LETTER_CODE";
        public const string AD_CREATED_TIME = "AD_CREATED_TIME";
        public const string AD_DELETED_TIME = "AD_DELETED_TIME";
        public const string AD_DEPARTMENT = "AD_DEPARTMENT";
        public const string AD_DESCRIPTION = "AD_DESCRIPTION";
        public const string AD_DIR_SYNC_ENABLED = "AD_DIR_SYNC_ENABLED";
        public const string AD_DISPLAYNAME = "AD_DISPLAYNAME";
        public const string AD_FLAGS = "AD_FLAGS";
        public const string AD_GIVENNAME = "AD_GIVENNAME";
        public const string AD_GROUP_TYPES = "AD_GROUP_TYPES";
        public const string AD_HOME_PAGE_URL = "AD_HOME_PAGE_URL";
        public const string AD_ID = "AD_ID";
        public const string AD_IDENTIFIER_URIS = "AD_IDENTIFIER_URIS";
        public const string AD_IS_ADMIN_MANAGED = "AD_IS_ADMIN_MANAGED";
        public const string AD_IS_DEFAULT = "AD_IS_DEFAULT";
        public const string AD_IS_INITIAL = "AD_IS_INITIAL";
        public const string AD_IS_ROOT = "AD_IS_ROOT";
        public const string AD_IS_VERIFIED = "AD_IS_VERIFIED";
        public const string AD_JOBTITLE = "AD_JOBTITLE";
        public const string AD_LAST_DIR_SYNC_TIME = "AD_LAST_DIR_SYNC_TIME";
        public const string AD_LOGOUT_URL = "AD_LOGOUT_URL";
        public const string AD_MAIL = "AD_MAIL";
        public const string AD_MAILNICKNAME = "AD_MAILNICKNAME";
        public const string AD_MAIL_ENABLED = "AD_MAIL_ENABLED";
        public const string AD_MKT_NOTIFY_MAILS = "AD_MKT_NOTIFY_MAILS";
        public const string AD_MOBILEPHONE = "AD_MOBILEPHONE";
        public const string AD_OBJECT_TYPE = "AD_OBJECT_TYPE";
        public const string AD_OFFICELOCATION = "AD_OFFICELOCATION";
        public const string AD_POSTALCODE = "AD_POSTALCODE";
        public const string AD_PREFER_LANG = "AD_PREFER_LANG";
        public const string AD_PROXY_ADDRESSES = "AD_PROXY_ADDRESSES";
        public const string AD_PUBLISHER_NAME = "AD_PUBLISHER_NAME";
        public const string AD_REDIRECT_URIS = "AD_REDIRECT_URIS";
        public const string AD_REPLY_URLS = "AD_REPLY_URLS";
        public const string AD_ROLE_TEMPLATE_ID = "AD_ROLE_TEMPLATE_ID";
        public const string AD_SEC_NOTIFY_MAILS = "AD_SEC_NOTIFY_MAILS";
        public const string AD_SEC_NOTIFY_PHONES = "AD_SEC_NOTIFY_PHONES";
        public const string AD_SERVICE_PRINCIPAL_NAMES = "AD_SERVICE_PRINCIPAL_NAMES";
        public const string AD_SKU_APPLIESTO = "AD_SKU_APPLIESTO";
        public const string AD_SKU_ID = "AD_SKU_ID";
        public const string AD_SKU_PARTNR = "AD_SKU_PARTNR";
        public const string AD_SKU_PREPAID_UNITS = "AD_SKU_PREPAID_UNITS";
        public const string AD_SOURCE_TYPE = "AD_SOURCE_TYPE";
        public const string AD_STATE = "AD_STATE";
        public const string AD_STREET_ADDRESS = "AD_STREET_ADDRESS";
        public const string AD_SUPPORTED_ACCTTYPE = "AD_SUPPORTED_ACCTTYPE";
        public const string AD_SUPPORTED_SERVICES = "AD_SUPPORTED_SERVICES";
        public const string AD_SURNAME = "AD_SURNAME";
        public const string AD_TAGS = "AD_TAGS";
        public const string AD_TECH_NOTIFY_MAILS = "AD_TECH_NOTIFY_MAILS";
        public const string AD_TELEPHONE_NR = "AD_TELEPHONE_NR";
        public const string AD_TENANT_OBJECT_TYPE = "AD_TENANT_OBJECT_TYPE";
        public const string AD_USER_PRINCIPAL_NAME = "AD_USER_PRINCIPAL_NAME";
        public const string AD_USER_TYPE = "AD_USER_TYPE";
        public const string AD_VISIBILITY = "AD_VISIBILITY";
        public const string BACKUPTIME = "BACKUPTIME";
        public const string CISTATE = "CISTATE";
        public const string COMPARE_RESULT = "COMPARE_RESULT";
        public const string DATE_DELETED = "DATE_DELETED";
    }
}
