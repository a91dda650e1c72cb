// Stand-in for the CommServe's XML message processing behind XMLHandlerCppSharp: job requests start a job (`jobs` row), job-detail requests read one.
using System;
using System.Linq;
using System.Xml.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace AppMgrCppSharp
{
    internal static class CommServeXml
    {
        /// <summary>Processes the request in xml and puts the reply there; 0 on success, else an error code with errMsg.</summary>
        public static int Handle(uint userId, uint messageType, ref string xml, ref string errMsg)
        {
            XElement request = XElement.Parse(xml);
            if (request.Name.LocalName.EndsWith("JobDetailReq", StringComparison.Ordinal))
            {
                JObject job = Store.Rows("jobs").FirstOrDefault(j => (string)j["jobId"] == (string)request.Attribute("jobId"));
                if (job == null)
                {
                    errMsg = "Job [" + (string)request.Attribute("jobId") + "] not found";
                    return 1;
                }
                xml = new XElement("JobManager_JobDetailResp", new XAttribute("jobId", job["jobId"]), new XAttribute("status", (string)job["status"] ?? string.Empty)).ToString();
                return 0;
            }
            if (request.Name.LocalName.EndsWith("JobReq", StringComparison.Ordinal))
            {
                JObject job = new JObject { ["userId"] = userId, ["jobType"] = request.Name.LocalName, ["status"] = "Running" };
                foreach (XAttribute attribute in request.Attributes())
                {
                    job[attribute.Name.LocalName] = int.TryParse(attribute.Value, out int number) ? number : attribute.Value;
                }
                xml = new XElement("JobStartResp", new XAttribute("jobId", Store.Insert("jobs", job, "jobId"))).ToString();
                return 0;
            }
            errMsg = "Unsupported request [" + request.Name.LocalName + "]";
            return 2;
        }
    }
}
