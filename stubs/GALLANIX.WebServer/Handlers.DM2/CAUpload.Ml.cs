// Stand-in for the DM2 handlers' error codes and the authenticated-application helper that reaches the data-source library.
namespace GALLANIX.WebServer.Handlers.DM2
{
    public enum CVDM2ErrCode
    {
        FILE_WRITE_ERROR = 2010
    }

    public partial class AuthenticatedAppHelper
    {
        public static AuthenticatedAppHelper SAppHelper { get; } = new AuthenticatedAppHelper();

        public com.pelvevel.biz.sea.DatasourceHandler DataSourceHandler { get; } = new com.pelvevel.biz.sea.DatasourceHandler();
    }
}
