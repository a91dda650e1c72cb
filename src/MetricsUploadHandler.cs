// This class handles the Web APIs for managing Metrics file.

using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Services;
using CvEntitiesMsg;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM2WebDB;
using System.ServiceModel.Web;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Places metrics uploads in a configured server folder, not one chosen by user ACL. Uploads
    /// are limited to a small set of file extensions.
    /// </summary>
    public class MetricsUploadHandler: UploadHandlerBase
    {
        /// <summary>
        /// Only an exact, case-sensitive match such as "Public" changes the destination folder. Any
        /// other UploadType is ignored and the default path is kept.
        /// </summary>
        private readonly List<string> ALLOWED_UPLOAD_TOKENS = new List<string>
        {
            "Public"
        };

        /// <summary>
        /// Compared against the extension with its leading dot removed and lowercased, so entries
        /// here must stay lowercase and dotless.
        /// </summary>
        private readonly List<string> ALLOWED_FILE_EXTENSIONS = new List<string>
        {
            "xml",
            "txt",
            "csv",
            "output",
            "log",
            "zip",
            "7z",
            "bz",
            "tar"
        };

        // To upload the file under loc /TempMedia/Metrics/[UploadType]/[CommCellID]/, use this parameter
        // in url to specify the UploadType. If not specified, default upload location would be 
        // /TempMedia/Metrics/.
        public string UploadType
        {
            get;
            set;
        }

        // To upload the file under loc /Log Files/AlertMetricsUploadCache/[UploadType]/[CommCellID]/, use 
        // this parameter. Note that in order to sync the uploaded files to CC as part of Trace.Backup, 
        // CommCellID needs to be set up correctly in the browser context as cv.commcellid cookie.
        public string CommCellID
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves the target client and destination folder, then sets the entity fields the base
        /// upload flow needs. Any failure, including an exception, returns false.
        /// </summary>
        protected override bool GetEntityInfoFromRequest()
        {
            Logger.Write(Severity.Debug1, "Received GetEntityInfoFromRequest...");

            try
            {
                // A non-positive id means no metrics server client was found, so the upload is
                // refused before any path is built.
                int metricsServerClientID = GetMetricsServerClientId();
                if (metricsServerClientID <= 0)
                {
                    Logger.Write(Severity.Error, "Failed to get metrics server client id.");
                    return false;
                }

                UploadRequest.destEntity = new GenericEntity {
                    _type_ = CvEntitiesMsg.EntityType.CLIENT_ENTITY,
                    clientId = metricsServerClientID,
                };

                // Starts from the configured metrics path; the allowed UploadType and a valid
                // CommCellID below can each change it.
                string destFilePath = dmConf.GetMetricsUploadPath();
                if (UploadType != null && UploadType.Trim().Length > 0 && ALLOWED_UPLOAD_TOKENS.Contains(UploadType))
                {
                    // The upload type replaces the final segment of the configured path, since it
                    // is joined onto that path's parent. For example, C:\data\Metrics becomes
                    // C:\data\Public.
                    destFilePath = Path.Combine(Directory.GetParent(destFilePath).ToString(), UploadType);
                }

                // Append CommCellID as suffix to distinguish the content from different CommCell.
                if (CommCellID != null && CommCellID.Trim().Length > 0 &&  CommCellID.All(char.IsLetterOrDigit))
                {
                    destFilePath = Path.Combine(destFilePath, CommCellID);
                }

                // CreateDirectory also creates any missing parent folders. This covers the new
                // UploadType or CommCellID levels.
                if (!Directory.Exists(destFilePath))
                {
                    Directory.CreateDirectory(destFilePath);
                }

                Logger.Write(Severity.Debug1, $"Uploading metrics file to directory: {destFilePath}");

                UploadRequest.destFilePath = destFilePath;

                // Set only on the success path, after the destination folder exists.
                skipAclBasedUpload = true;

                // Initialize mandatory parameters for upload operation.
                EntityType = (int)UploadRequest.destEntity._type_;
                // EntityId is later read by CreateCacheBasePath to look up the client GUID, so
                // this assignment has to happen before the cache path is built.
                EntityId = UploadRequest.destEntity.clientId;

                return true;
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, $"Failed to get entity info from request: {e}");
            }

            return false;
        }

        protected override bool CanUserUpload()
        {
            // Path.GetExtension returns only the last extension. "report.XML" passes as "xml",
            // while "data.tar.gz" is rejected as "gz".
            if (!IsExtensionAllowed(Path.GetExtension(FileName)))
            {
                Logger.Write(Severity.Error, $"Attempt to upload a file with invalid extension: {FileName}");
                return false;
            }

            return true;
        }

        protected override string CreateCacheBasePath()
        {
            // Builds a path of the form restore folder/SyncUploadCache/UserGUID/client
            // GUID/RequestId. Each level is created if missing, and the GUID levels are skipped
            // when empty.
            string dirFullPath = Edge.Helpers.ConfigurationHelper.GetRestoreFolderPath() + directorySeparator + "SyncUploadCache";

            if (!string.IsNullOrEmpty(UserGUID))
            {
                dirFullPath = $"{dirFullPath}{directorySeparator}{UserGUID}";
                if (!Directory.Exists(dirFullPath))
                {
                    Directory.CreateDirectory(dirFullPath);
                }
            }

            var dmClientObj = new dmClient();
            // Uses the EntityId set in GetEntityInfoFromRequest. Uploads therefore share one
            // client GUID folder and are kept apart only by user and RequestId.
            string strClientGUID = dmClientObj.GetClientGUID(EntityId);
            Logger.Write(Severity.Debug, $"uploading file for client [{EntityId}:{strClientGUID}]");
            if (!string.IsNullOrEmpty(strClientGUID))
            {
                dirFullPath = $"{dirFullPath}{directorySeparator}{strClientGUID}";
                if (!Directory.Exists(dirFullPath))
                {
                    Directory.CreateDirectory(dirFullPath);
                }
            }

            // RequestId is always appended, even when both GUID levels were skipped.
            dirFullPath = $"{dirFullPath}{directorySeparator}{RequestId}";
            if (!Directory.Exists(dirFullPath))
            {
                Directory.CreateDirectory(dirFullPath);
            }

            Logger.Write(Severity.Debug, $"full patyh to upload file : [{dirFullPath}]");

            return dirFullPath;
        }

        private int GetMetricsServerClientId()
        {
            return pelvevel.utils.WebUtilities.getDestinationClientID(false);
        }

        /// <summary>
        /// A null extension, or a bare "." with nothing after it, is rejected by the length check
        /// before the list lookup.
        /// </summary>
        private bool IsExtensionAllowed(string extension)
        {
            Logger.Write(Severity.Debug, $"Input extension: {extension}");
            // Expected input format is '.xml'. Do not allow directories (strings without extension),
            // e.g. 'GoldenMetrics'.
            return extension != null && extension.Length > 1 && ALLOWED_FILE_EXTENSIONS.Contains(extension.Substring(1).ToLower());
        }
    }
}
