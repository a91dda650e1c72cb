// Stand-in for the product's smaller message namespaces: CVGuiMsg, IndexingMsg, IdaMsg, WebReportMsg.
namespace CVGuiMsg
{
    public partial class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace IndexingMsg
{
    public partial class ExchangeIdxStatsReq
    {
    }

    public partial class PopulateIdxStatsReq
    {
    }

    public partial class StartSpaceReclamationReq
    {
    }
}

namespace IdaMsg
{
    public enum MailboxType
    {
        USER = 1,
        INDIVIDUAL_MAILBOX = USER,
        O365SHAREPOINT = 3
    }
}

namespace WebReportMsg
{
    public partial class GetSearchServerInfoReq
    {
    }

    public partial class GetSearchServerInfoResp
    {
    }

    public partial class CommcellProfileReq
    {
    }

    public partial class CommcellProfileResp
    {
    }
}
