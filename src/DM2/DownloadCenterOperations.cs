/*
 * Serves the download center: it finds a web console URL for a repository and lists the package
 * files a user may download. GetDownloadPackages looks up the requesting user's login in the
 * database and gathers the user's group names. For a DOMAIN\name login it also gathers the user's
 * AD groups. It then scans the Packages folder under the home directory. For each package file it
 * reads an optional ".describe" XML sidecar, asks CheckPackageVisibility whether the user may see
 * the file, records a matching "_readme" file and adds a browse item. CheckPackageVisibility tries
 * visibleToAll first, then a user name match, then a group match, then an external group match
 * within the user's domain.
 */
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using DM2WebDB.DownloadCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.pelvevel.biz.common;
using CvEntitiesMsg;
using XmlManagedMsg;
using System.Security.Cryptography;
using Microsoft.Win32;
using com.pelvevel.biz.restore;
using Newtonsoft.Json;
using AppMsg;
using static AppMsg.dcPackages;
using System.IO.Compression;
using Path = System.IO.Path;
using DM2WebLib;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class DownloadCenterOperations : CVWebHandlerBase
    {

        public string GetWebconsoleUrl(int repositoryId)
        {
            string res = null;
            try
            {
                // Any lookup failure is logged and swallowed, so the caller gets null.
                res = new dbDCLookupEntity().GetWebconsoleUrl(repositoryId);
            }
            catch(Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "GetWebconsoleUrl", 27);
            }
            return res;
        }

        /// <summary>
        /// Fetch the packages from general common shared directory and builds the MachineBrowseItem list with all the information of packages
        /// Filter the packages based on user group and allow to download the selected package
        /// </summary>
        /// <param name="req">Request holding the user</param>
        /// <returns>instance of MachineBrowseResp</returns>
        public MachineBrowseResp GetDownloadPackages(GetDownloadPackagesReq req)
        {
            MachineBrowseResp resp = new MachineBrowseResp();
            int userId = 0;
            string userName= string.Empty;
            bool isUserNameValid = false;

            Logger.Write(Severity.INFORMATION, "Validating User", "GetDownloadPackages", 42);
            var dbContext = GetService<CommServDBORMContext>();
            // Without a user in the request, userId stays 0 and the name stays empty, so the
            // request is treated as coming from an invalid user.
            if (req.user != null)
            {
                userId = req.user.userId;
                if (dbContext.Umusers != null)
                {
                    // Rows with a null Login are excluded, so a user without a login is rejected
                    // the same way as a missing user.
                    userName = dbContext.Umusers.SingleOrDefault(user => user.Id == userId && user.Login != null)?.Login;
                    isUserNameValid = !string.IsNullOrWhiteSpace(userName);
                }
            }

            if (!isUserNameValid)
            {
                Logger.Write(Severity.INFORMATION, "Invalid User", "GetDownloadPackages", 59);
                // This early return leaves browseItems unset. A valid user with no visible
                // packages gets an empty list, which is assigned further down.
                return resp;
            }
            Logger.Write(Severity.INFORMATION, "User " + userName + " Validated ", "GetDownloadPackages", 63);

            // If username contains domain name, then domain name and user name will be READ seperately to get AD user groups

            bool isADUser = false;
            string domain = string.Empty;
            string userNameOnly = string.Empty;

            List<string> ADGroups = null;
            List<string> Groups = null;

            if (!string.IsNullOrEmpty(userName) && userName.Contains("\\"))
            {
                // means AD user

                Logger.Write(Severity.INFORMATION, "Retrieving ADGroups", "GetDownloadPackages", 78);
                isADUser = true;
                string[] adUserParts = userName.Split('\\');
                // A login is split into domain and name only when it has exactly one backslash,
                // for example "DOMAIN\name". Otherwise both stay empty, and the AD lookup runs
                // with empty values.
                if (adUserParts != null && adUserParts.Length == 2)
                {
                    domain = adUserParts[0];
                    userNameOnly = adUserParts[1];
                }

                var adGroups = utils.GetADUserGroups(userNameOnly, domain);
                if (adGroups != null)
                    ADGroups = adGroups.Where(adGroup => adGroup != null).ToList();
            }
            
            // userName has already been checked as non-blank at this point, so commcell groups are
            // fetched for every valid user.
            if (!string.IsNullOrEmpty(userName))
            {
                Logger.Write(Severity.INFORMATION, "Retrieving commcell groups", "GetDownloadPackages", 96);
                Groups = GetService<ICVIDAEntityDbContext>().GetUserGroupsOfUser(userId);
            }

            // A trailing backslash is handled so the folder name is never doubled: both "C:\Home\"
            // and "C:\Home" become "C:\Home\Packages".
            String path = dmConf.getGalaxyHomeDir();
            if (path.EndsWith("\\"))
                path += "Packages";
            else
                path += @"\Packages";

            DirectoryInfo packagesDir = new DirectoryInfo(path);

            var packages = new List<MachineBrowseItem>();
            resp.browseItems = packages;

            // Only top-level files are listed. Sidecar ".describe" files and files whose base name
            // ends in "_readme" are skipped, with case ignored. For example, "Tool.zip" is listed,
            // while "Tool.zip.describe" and "Tool_readme.txt" are not.
            foreach (var fileSystemInfo in packagesDir.GetFiles("*.*", SearchOption.TopDirectoryOnly).Where(fileSystemInfo => fileSystemInfo.Extension.ToLower() != ".describe" && !Path.GetFileNameWithoutExtension(fileSystemInfo.Name).ToLower().EndsWith("_readme")))
            {
                // The sidecar name appends ".describe" to the full file name, so "Tool.zip" is
                // described by "Tool.zip.describe".
                string pkgDescPath = fileSystemInfo.FullName + ".describe";

                Logger.Write(Severity.INFORMATION, "Package: " + fileSystemInfo.Name, "GetDownloadPackages",130);

                string pkgDescContent = null;
                var pkgDesc = new AppMsg.DownloadPackageDescription();

                if (CVFile.Exists(pkgDescPath))
                {
                    pkgDescContent = File.ReadAllText(pkgDescPath);
                }

                try
                {
                    if (!string.IsNullOrEmpty(pkgDescContent))
                    {
                        XMLDecoder.ReadXml(pkgDescContent, pkgDesc);
                    }
                }
                catch
                {
                    // A sidecar that fails to parse is only logged. The package is still checked
                    // for visibility, using pkgDesc as it stands.
                    Logger.Write(Severity.ERROR, "Error while reading package description", "GetDownloadPackages", 148);
                }

                

                // pkgDesc is always a new object here, never null, so its visibleToAll value
                // decides the starting point of the check.
                if (CheckPackageVisibility(fileSystemInfo, pkgDesc, userName, Groups, isADUser, ADGroups, domain))
                {

                    string readmeFileName = Path.GetFileNameWithoutExtension(fileSystemInfo.Name) + "_readme";
                    // The readme is matched by the package's base name plus "_readme" with any
                    // extension; "Tool.zip" pairs with "Tool_readme.*", and the first match is
                    // used.
                    var readMeFileRM      = packagesDir.GetFiles(readmeFileName + ".*", SearchOption.TopDirectoryOnly).Select(fileSystemInfoRM => fileSystemInfoRM).FirstOrDefault();
                    if (readMeFileRM != null)
                    {
                        Logger.Write(Severity.INFORMATION, "Package read me file " + readMeFileRM.Name, "GetDownloadPackages", 173);

                        pkgDesc.readMeFile = readMeFileRM.Name;
                        // When a readme exists, the description is re-encoded so it carries
                        // readMeFile. Otherwise the raw sidecar text is returned, or null if there
                        // was none.
                        pkgDescContent     = new XMLEncoder().write(pkgDesc, false, false, false);
                    }
                    
                    var packageDetail      = new MachineBrowseItem();
                    packageDetail.name     = fileSystemInfo.Name;
                    packageDetail.fileSize = fileSystemInfo.Length;

                    //create a utime for the service to know when it was last modified
                    ulong unixTime                = (ulong)(fileSystemInfo.LastWriteTimeUtc - DateTime.UnixEpoch).TotalSeconds;
                    // The cast drops fractional seconds; a file written 90.7 seconds after the
                    // Unix epoch gives 90.
                    packageDetail.utime           = unixTime;
                    packageDetail.description     = pkgDescContent;
                    
                    packages.Add(packageDetail);
                }
            }

            return resp;
        }


        /// <summary>
        /// Each check runs only while the package is still hidden, so the first rule that grants
        /// access wins. Every name comparison upper-cases both sides, so case is ignored.
        /// </summary>
        private bool CheckPackageVisibility(FileInfo fileInfo, AppMsg.DownloadPackageDescription downloadPackageDescription, string userName, List<string> Groups, Boolean isADUser, List<string> ADGroups, string domain)
        {
            bool isPackageVisible = true;


            try
            {
                Logger.Write(Severity.INFORMATION, "Checking visibility for package " + fileInfo.Name, "CheckPackageVisibility", 200);

                // A null description means the package is visible to everyone.
                isPackageVisible = downloadPackageDescription != null ? downloadPackageDescription.visibleToAll : true;

                if (!isPackageVisible)
                {
                    Logger.Write(Severity.INFORMATION, "Package is visible to selected user or groups", "CheckPackageVisibility", 205);
                }

                // Check user or AD user entity 
                if (!isPackageVisible && !string.IsNullOrEmpty(userName) && downloadPackageDescription.visibleToUsers != null)
                {
                    Logger.Write(Severity.INFORMATION, "Checking package visibility for commcell user", "CheckPackageVisibility", 209);

                    // The user's full login, including any domain part, is compared with each
                    // listed user name.
                    isPackageVisible = downloadPackageDescription.visibleToUsers.Any(umUser => umUser.userName.ToUpper() == userName.ToUpper());
                }

                // Check user group entity 
                if (!isPackageVisible && (Groups != null) && downloadPackageDescription.visibleToGroups != null)
                {
                    Logger.Write(Severity.INFORMATION, "Checking package visibility for commcell groups", "CheckPackageVisibility", 216);

                    // Listed groups with a null entry or a null name are skipped. The package
                    // becomes visible if any remaining group name matches one of the user's
                    // commcell groups.
                    isPackageVisible = downloadPackageDescription.visibleToGroups.Where(visibleToGroup => (visibleToGroup != null && visibleToGroup.userGroupName != null)).Join(Groups, umGroup => umGroup.userGroupName.ToUpper(), groupName => groupName.ToUpper(), (umGroup, groupName) => umGroup).Any();
                }

                // Check external group if AD user
                if (!isPackageVisible && isADUser && (ADGroups != null) && downloadPackageDescription.visibleToExternalGroups != null)
                {
                    Logger.Write(Severity.INFORMATION, "Checking package visibility for commcell external groups", "CheckPackageVisibility", 232);

                    // An external group counts only when its provider domain matches the user's
                    // domain. For example, an entry with domain "CORP" and group "Readers" matches
                    // a "corp" user whose AD groups include "readers".
                    isPackageVisible = downloadPackageDescription.visibleToExternalGroups.Where(externalGroup => (externalGroup != null && externalGroup.externalGroupName != null && externalGroup.providerDomainName != null && externalGroup.providerDomainName.ToUpper() == domain.ToUpper())).Join(ADGroups, externalGroup => externalGroup.externalGroupName.ToUpper(), groupName => groupName.ToUpper(), (externalGroup, groupName) => externalGroup).Any();

                }

                if (isPackageVisible)
                {
                    Logger.Write(Severity.INFORMATION, "Package is visible to user", "CheckPackageVisibility", 251);
                }
                else
                {
                    Logger.Write(Severity.INFORMATION, "Package is not visible to user", "CheckPackageVisibility", 253);
                }

            }
            catch
            {
                // A throw inside one of the user or group checks happens while isPackageVisible is
                // false, so the package is then hidden. In every case the value reached so far is
                // returned.
                Logger.Write(Severity.ERROR, "Error while checking package visibility", "CheckPackageVisibility", 257);
            }


            return isPackageVisible;
        }



    }
}
