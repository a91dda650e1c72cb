// Stand-in for com.pelvevel.biz.common.utils' generic responses.
namespace com.pelvevel.biz.common
{
    public static partial class utils
    {
        public static AppMsg.GenericResp AddMsgGenericResp(int errorCode, string errorMessage, string function)
        {
            return new AppMsg.GenericResp { errorCode = errorCode, errorMessage = errorMessage };
        }
    }
}
