// Stand-in for the product's DM2ContentIndexingMsg upload messages.
namespace DM2ContentIndexingMsg
{
    public partial class UploadFileReq
    {
        public CvEntitiesMsg.GenericEntity destEntity;
        public string destFilePath;
        public FileData fileContent;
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
