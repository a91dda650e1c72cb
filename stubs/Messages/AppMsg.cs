// Stand-in for the product's AppMsg message classes (generic responses, CI items and tasks, mails, permissions, laptop clients).
using System.Collections.Generic;

namespace AppMsg
{
    public enum IndexCoreType
    {
        INDEX_CORE_TYPE_UNKNOWN = 0
    }

    public partial class GenericResp
    {
        public int errorCode;
        public string errorMessage;
        public int warningCode;
        public string warningMessage;
    }

    public partial class GenericAsyncResp
    {
        public int errorCode;
        public string errorMessage;
    }

    public partial class CITaskMsgReq
    {
    }

    public partial class CITaskMsgResp
    {
        public GenericResp status;
    }

    public partial class CVCentralIndexItemReq
    {
        public int cloudId;
        public int clientId;
        public int appId;
        public List<CVCentralIndexItem> items;
    }

    public partial class CVCentralIndexItem
    {
        public string contentId;
        public List<NameValueMap> fields;
    }

    public partial class CVCentralIndexItemResp
    {
        public List<CVCentralIndexItem> items;
        public GenericResp error;
    }

    public partial class CVExchangeIndexItemReq
    {
    }

    public partial class ExchangeIdxReparationReq
    {
    }

    public partial class IdxRetentionReq
    {
    }

    public partial class IndexBasedCIResp
    {
    }

    public partial class Email
    {
        public string displayName;
        public string emailAddress;
    }

    public partial class EmailInfo
    {
        public bool isInline;
        public bool isHTML;
        public string subject;
        public string body;
        public Email fromEmail;
        public Email replyTo;
        public List<Email> toEmail;
    }

    public partial class NameValueMaps
    {
        public List<NameValueMap> nameValues;
    }

    public partial class NameValueMap
    {
        public string name;
        public string value;
    }

    public partial class PermissionList
    {
        public List<Permission> permissions;
    }

    public partial class Permission
    {
        public int permissionId;
        public string permissionName;
    }

    public partial class VMDetails
    {
    }

    public partial class Associations
    {
        public List<CvEntitiesMsg.GenericEntity> entity;
    }

    public partial class LapTopClientLstResp : ProcessingInfoBase
    {
        public List<LapTopClientInfo> clientsFileSystem;
        public GenericResp error;
    }

    public partial class LapTopClientInfo
    {
        public CvEntitiesMsg.ClientEntity client;
    }
}
