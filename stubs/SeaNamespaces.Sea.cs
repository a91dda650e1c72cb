// Stand-in for namespaces that the data-cube search files import and take no type from: each needs to exist.
namespace DM2MsgC { internal static partial class SeaNamespace { } }
namespace DM2CISolr { internal static partial class SeaNamespace { } }
namespace DM2EntityMsg { internal static partial class SeaNamespace { } }
namespace DM2Bin { internal static partial class SeaNamespace { } }
namespace com.pelvevel.web { internal static partial class SeaNamespace { } }
namespace com.pelvevel.commcell { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.cmn { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.server { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.collection { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.auth { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.csplan { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.http { internal static partial class SeaNamespace { } }
namespace pelvevel.biz.pedmbackup { internal static partial class SeaNamespace { } }
namespace GALLANIX.WebServer.Handlers.Edge.Helpers { internal static partial class SeaNamespace { } }
namespace com.pelvevel.biz.sea.DML2Handler.ML { internal static partial class SeaNamespace { } }
