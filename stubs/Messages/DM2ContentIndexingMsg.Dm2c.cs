// Stand-in for the product's DM2ContentIndexingMsg message classes: the members of cases, commands and preferences.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public partial class PagingConfig
    {
        public int pageSize;
    }

    public partial class CaseOperation
    {
        public string opType;
        public int totalCount;
        public List<CaseInfo> cases;
    }

    public partial class CaseInfo
    {
        public List<UserInfo> custodians;
        public List<int> supportedAgents;
        public List<CvEntitiesMsg.ClientEntity> clients;
    }

    public partial class BasicCaseInfo
    {
        public int caseId;
        public string description;
        public int refCopyClientId;
    }

    public partial class CaseJobResponse
    {
        public int totalCount;
        public List<CaseJob> jobs;
    }

    public partial class CaseJob
    {
        public int jobId;
        public int caseId;
        public string appTypes;
        public string status;
    }

    public partial class CaseClientEntities
    {
        public bool isClientGroup;
        public List<CvEntitiesMsg.ClientEntity> clients;
        public List<ClientGroupEntity> clientGroups;
    }

    public partial class ClientGroupEntity
    {
        public int clientGroupId;
        public string clientGroupName;
    }

    public partial class JobStatusResponse
    {
        public List<int> jobIds;
    }

    public partial class DM2Command
    {
        public int commandId;
        public int userId;
        public string name;
        public string action;
        public List<string> actions;
        public bool outlook;
        public bool enabled;
        public int jobId;
        public string status;
        public string jobStatus;
    }

    public partial class DM2CmdViewResponse
    {
        public int totalCount;
        public List<DM2Command> commands;
    }

    public partial class DM2CmdValidateActionReq
    {
        public int commandId;
        public string action;
    }

    public partial class DM2CmdValidateActionResp
    {
        public bool isValid;
    }

    public partial class GetAdvanceSearchGroupDataResp
    {
        public List<DM2Command> commands;
    }

    public partial class GetAdminPrefOperReq
    {
        public string opType;
        public string prefName;
        public string prefValue;
    }

    public partial class GetAdminPrefResp
    {
        public List<AppMsg.NameValueMap> prefs;
    }

    public partial class EntityDetailsResp
    {
        public int entityId;
        public string entityName;
        public string entityKey;
        public string regularExpression;
        public bool enabled;
    }
}

namespace DM2ContentIndexingMsg
{
    public partial class GSearchClient
    {
        public List<int> appTypes;
    }
}
