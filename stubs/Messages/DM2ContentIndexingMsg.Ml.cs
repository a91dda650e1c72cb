// Stand-in for the product's DM2ContentIndexingMsg entity classes: custom entities, their classifier details and audit parameters.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public enum ModelTrainingStatus
    {
        STARTED = 1,
        FAILED = 2
    }

    public partial class EntityDetailsResp
    {
        public List<EntityDetails> entityDetails;
        public Error err;
    }

    public partial class EntityDetails
    {
        public int entityId;
        public string entityKey;
        public string entityName;
        public EntityDetailsXml entityXML;
    }

    public partial class EntityDetailsXml
    {
        public ClassifierDetails classifierDetails;
    }

    public partial class ClassifierDetails
    {
        public string uploadPath;
        public ModelTrainingStatus trainingStatus;
        public long lastUploadTime;
        public ContentAnalyzerDetails syncedContentAnalyzers;
    }

    public partial class ContentAnalyzerDetails
    {
        public List<ContentAnalyzer> contentAnalyzerList;
    }

    public partial class AuditParamDetails
    {
        public int paramMsgId;
        public List<string> paramDatas;
    }
}
