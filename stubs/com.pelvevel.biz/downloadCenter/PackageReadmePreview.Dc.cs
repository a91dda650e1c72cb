// Stand-in for com.pelvevel.biz.downloadCenter.PackageReadmePreview: the readme of a package's platform, from its row or its readme file.
using System.IO;

namespace com.pelvevel.biz.downloadCenter
{
    public static partial class PackageReadmePreview
    {
        /// <summary>The platform's saved readme text, else the text of its readme file; status 1002 when there is neither.</summary>
        public static string GetReadmePreviewAndIndex(int packageId, int platformId, string downloadType, ref int status, ref string statusString)
        {
            AppMsg.DCPlatform platform = PackageMgmt.Platform(PackageMgmt.Package(packageId), platformId)?.ToObject<AppMsg.DCPlatform>();
            if (!string.IsNullOrEmpty(platform?.readMeFileContent))
            {
                return platform.readMeFileContent;
            }
            if (!string.IsNullOrEmpty(platform?.readMeLocation) && File.Exists(platform.readMeLocation))
            {
                return File.ReadAllText(platform.readMeLocation);
            }
            status = 1002;
            statusString = platform == null ? "Package or platform not found" : "Platform has no readme";
            return string.Empty;
        }
    }
}
