// Stand-in for the web library's constants: Download Center error prefix and global parameter names.
namespace DM2WebLib
{
    public static partial class dmConstants
    {
        public const string DC_ERROR_PREFIX = "DC_ERROR_";

        public enum DGParams
        {
            DOWNLOAD_CENTER_INDEX_SERVER_CLIENTID
        }
    }
}
