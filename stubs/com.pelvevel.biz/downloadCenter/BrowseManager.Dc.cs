// Stand-in for com.pelvevel.biz.downloadCenter.BrowseManager: Akamai repositories are reached as folders under their network path.
using System.IO;
using System.Linq;

namespace com.pelvevel.biz.downloadCenter
{
    public static partial class BrowseManager
    {
        /// <summary>True for the starting point of a browse: no path or a bare root.</summary>
        public static bool isStartingPoint(string path)
        {
            return string.IsNullOrEmpty(path) || path == "/" || path == "\\";
        }

        /// <summary>The folders under the path inside the Akamai repository's storage.</summary>
        public static AppMsg.MachineBrowseResp browseAkamaiLocation(string path, int serverId)
        {
            AppMsg.DCPackageRepository repository = new DM2WebDB.DownloadCenter.dbDCLookupEntity().getPackageRepository(serverId);
            string root = repository.networkPath ?? string.Empty;
            string folder = isStartingPoint(path) ? root : Path.Combine(root, path.TrimStart('/', '\\'));
            return new AppMsg.MachineBrowseResp
            {
                browseItems = Directory.Exists(folder) && root.Length > 0
                    ? Directory.GetDirectories(folder).OrderBy(f => f).Select(f => new AppMsg.MachineBrowseItem { name = Path.GetRelativePath(root, f) }).ToList()
                    : new System.Collections.Generic.List<AppMsg.MachineBrowseItem>()
            };
        }
    }
}
