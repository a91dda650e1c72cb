// Stand-in for com.pelvevel.biz.common.utils: error objects and message encoding of the business layer.
namespace com.pelvevel.biz.common
{
    public static partial class utils
    {
        public static DM2ContentIndexingMsg.Error AddMsgError(int errorCode, string errLogMessage, string function)
        {
            return new DM2ContentIndexingMsg.Error { errorCode = errorCode, errLogMessage = errLogMessage };
        }

        public static DM2ContentIndexingDataContract.Error AddError(int errorCode, string errLogMessage, string function)
        {
            return new DM2ContentIndexingDataContract.Error { errorCode = errorCode, errLogMessage = errLogMessage };
        }

        public static string EncodeWrapper(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }
    }
}
