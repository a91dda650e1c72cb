// Stand-in for com.pelvevel.biz.search.ExportSearchResultsHelper and the export program it starts: export containers, parameter file, download row, export file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using Downloads = global::com.pelvevel.biz.restore.Downloads;

namespace com.pelvevel.biz.search
{
    public partial class ExportSearchResultsHelper
    {
        /// <summary>The user's container of the entity's container type (Q_CONTAINER_X is X) and name, created when missing.</summary>
        public bool CreateRequiredDefaultContainer(DM2EntityType containerType, string userGuid, out string containerGuid, string containerName)
        {
            containerGuid = createContainerHelper(containerType, userGuid, containerName)?.containerGuid;
            return !string.IsNullOrEmpty(containerGuid);
        }

        public DM2ContentIndexingDataContract.Container createContainerHelper(DM2EntityType containerType, string userGuid, string containerName)
        {
            if (!Enum.TryParse(containerType.ToString().Replace("Q_CONTAINER_", string.Empty), out ContainerType type) || string.IsNullOrEmpty(userGuid))
            {
                return null;
            }
            return new DM2WebDB.dmContainer().GetContainer(0, Downloads.UserContainer(type, userGuid, containerName));
        }

        public static void NormalizeContainerItemRequest(DM2ContentIndexingDataContract.GetContainerItemReq req)
        {
            req.containerOpReq = req.containerOpReq ?? new DM2ContentIndexingDataContract.ContainerOpReq();
            req.containerOpReq.container = req.containerOpReq.container ?? new DM2ContentIndexingDataContract.Container();
        }

        private static string ParameterFile(string guid)
        {
            return Path.Combine(Downloads.Folder(), guid + ".param.json");
        }

        public static void CreateInputParameterFile(string guid, int exportType, int fileType, int writer, string searchReq, string statsField, string statsFacetField, string appliedFilter)
        {
            File.WriteAllText(ParameterFile(guid), new JObject
            {
                ["guid"] = guid,
                ["exportType"] = exportType,
                ["fileType"] = fileType,
                ["writer"] = writer,
                ["searchReq"] = searchReq,
                ["statsField"] = statsField,
                ["statsFacetField"] = statsFacetField,
                ["appliedFilter"] = appliedFilter
            }.ToString());
        }

        /// <summary>A running download row in the container (the user's export set when none is named).</summary>
        public static void InsertDownloadEntry(string guid, string userGuid, DM2WebDB.EDMDownloadFileType fileType, string containerGuid, string exportName)
        {
            JObject row = new JObject
            {
                ["downLoadID"] = guid,
                ["userGuid"] = userGuid,
                ["containerGuid"] = string.IsNullOrEmpty(containerGuid) ? Downloads.UserContainer(ContainerType.EXPORTSET, userGuid, null) : containerGuid,
                ["name"] = exportName,
                ["fileType"] = (int)fileType,
                ["status"] = (int)DM2ContentIndexingDataContract.EJobStatus.EDJOB_RUNNING,
                ["percent"] = 0
            };
            lock (Store.Sync)
            {
                Store.Table(Downloads.Table).Add(row);
            }
        }

        /// <summary>
        /// The export program: reads the parameter file, runs the search (XML or JSON request), writes the matching documents (or, for a
        /// statistics export, count and sum of statsField per value of statsFacetField) with the chosen writer, and reports completion.
        /// </summary>
        public static Process StartExportSearchResultsProcess(string guid, string exportName)
        {
            JObject param = JObject.Parse(File.ReadAllText(ParameterFile(guid)));
            string text = ((string)param["searchReq"] ?? string.Empty).Trim();
            CVSearchReq req = text.StartsWith("<") ? (CVSearchReq)XmlManagedMsg.XMLDecoder.ReadXml(text, new CVSearchReq())
                : Newtonsoft.Json.JsonConvert.DeserializeObject<CVSearchReq>(text.Length == 0 ? "{}" : text);
            List<JObject> rows = IndexServer.Search(req).Hits;
            if ((int)param["exportType"] == (int)CVExportSearchType.STATISTICS)
            {
                string statsField = (string)param["statsField"], facet = (string)param["statsFacetField"];
                rows = rows.GroupBy(r => IndexServer.Text(IndexServer.Field(r, facet)) ?? string.Empty).Select(g => new JObject
                {
                    [facet] = g.Key,
                    ["count"] = g.Count(),
                    [statsField] = g.Sum(r => (double?)IndexServer.Field(r, statsField) ?? 0)
                }).ToList();
            }
            int writer = (int)param["writer"];
            string path = Path.Combine(Downloads.Folder(), guid + (writer == ExportWriter.Json ? ".json" : ".csv"));
            File.WriteAllBytes(path, ExportWriter.Write(rows, writer));
            UpdateExportProgress(guid, DM2WebDB.EDMJobState.Completed, 100, new FileInfo(path).Length, path, 0, string.Empty);
            return Process.Start(new ProcessStartInfo("sh") { ArgumentList = { "-c", ":", "ExportSearchResults", guid, exportName ?? string.Empty } });
        }

        /// <summary>Records the export's state, progress, size and file on its download row; false when there is no such download.</summary>
        public static bool UpdateExportProgress(string jobId, DM2WebDB.EDMJobState state, int percent, long size, string exportLocation, int attribute, string reason)
        {
            lock (Store.Sync)
            {
                JObject row = Store.Table(Downloads.Table).FirstOrDefault(d => (string)d["downLoadID"] == jobId);
                if (row == null)
                {
                    return false;
                }
                row["status"] = (int)Downloads.Status(state.ToString());
                row["percent"] = percent;
                row["size"] = size;
                row["reason"] = reason;
                if (!string.IsNullOrEmpty(exportLocation))
                {
                    row["filePath"] = exportLocation;
                }
                return true;
            }
        }
    }
}
