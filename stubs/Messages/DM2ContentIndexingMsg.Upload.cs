// Stand-in for the product's upload messages (DM2ContentIndexingMsg, AppMsg).
namespace DM2ContentIndexingMsg
{
    public partial class UploadFileReq
    {
        public CvEntitiesMsg.GenericEntity destEntity;
        public string destFilePath;
        public FileData fileContent;
        public AppMsg.FileMetaData fileMetaData;
    }

    public partial class FileData
    {
        public string fileName;
        public long fileSize;
    }

    public partial class UploadFileResp
    {
        public int errorCode;
        public string errorString;
        public string fileGUID;
        public long requestId;
    }
}

namespace AppMsg
{
    public partial class FileMetaData
    {
        public int modifiedTime;
        public int dataType;
    }
}
