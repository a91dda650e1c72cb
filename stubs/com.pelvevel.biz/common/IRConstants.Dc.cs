// Stand-in for the business layer's error-code constants.
namespace com.pelvevel.biz.common
{
    public static partial class IRConstants
    {
        public enum DM2ErrorCodes
        {
            UNEXPECTED_ERROR = 1003,
            CLOUD_ALREADY_EXISTS = 10417
        }
    }
}
