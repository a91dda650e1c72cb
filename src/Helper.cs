using System;
using System.Xml;
using Newtonsoft.Json;
using AppMgrCppSharp;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Handler helper that turns XML into JSON and passes XML requests to the native handler on
    /// behalf of the logged-in session user.
    /// </summary>
    public class Helper : CVWebHandlerBase
    {
        private IWebSessionInfoService webSessionInfo;
        public Helper()
        {
            // The session service is resolved once, when the handler is constructed, and every
            // later request on this instance reuses it.
            this.webSessionInfo = GetService<IWebSessionInfoService>();
        }

        /// <summary>
        /// This function converts passed XML to JSON
        /// If the XML contains XML declaration at first, it removes it before converting to JSON
        /// In case of failure while converting it returns input XML
        /// </summary>
        /// <param name="function">functionname where this wrapper method is called, for logging purpose</param>
        /// <param name="sourceObj">a string containing XML data/ or an object tat can be encoded to XML</param>
        /// <param name="traceResponse">whether to add trace log in Logger, default is true</param>
        /// <returns></returns>
        public string CreateJsonString(string function, Object sourceObj, bool traceResponse = true)
        {
            // A null sourceObj skips both branches, so the result is an empty string rather than
            // null.
            String jsonString = string.Empty;
            try
            {
                string resp;
                if (sourceObj != null)
                {
                    if (sourceObj is string)
                    {
                        XmlDocument jsonDoc = new XmlDocument();
                        jsonDoc.LoadXml(((string)sourceObj).Trim());
                        // Newtonsoft serializes an XML declaration as a "?xml" property, so it is
                        // removed first and only the document content reaches the JSON.
                        if (jsonDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                        {
                            jsonDoc.RemoveChild(jsonDoc.FirstChild);
                        }
                        jsonString = JsonConvert.SerializeXmlNode(jsonDoc);
                    }
                    else if (sourceObj != null)
                    {
                        XmlManagedMsg.XMLEncoder encoder = new XmlManagedMsg.XMLEncoder();
                        encoder.SetNoIndent();
                        resp = encoder.encodeObject(sourceObj);
                        XmlDocument jsonDoc = new XmlDocument();
                        jsonDoc.LoadXml(resp);
                        if (jsonDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                        {
                            jsonDoc.RemoveChild(jsonDoc.FirstChild);
                        }
                        jsonString = JsonConvert.SerializeXmlNode(jsonDoc);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "CreateJsonString", 84);
                // On failure a string input comes back unchanged, as raw XML rather than JSON. A
                // non-string input gives null.
                jsonString = sourceObj as string;
            }
            return jsonString;
        }

        /// <summary>
        /// returns the web console URL of this web server
        /// </summary>
        public string getWebConsoleURL()
        {
            return DM2WebLib.dmConf.GetWebConsoleURL();
        }

        /// <summary>
        /// this function handles XML request
        /// </summary>
        /// <param name="function">functionname where this wrapper method is called, for logging purpose</param>
        /// <param name="reqXml">string representation of the request XML</param>
        /// <param name="messageType">xml message type</param>
        /// <param name="errorResponse">Error returned from NMM</param>
        /// <param name="xmlFeatures">RJEProcessor feature list to be used while processing the request</param>
        /// <returns></returns>
        public string HandleXMLRequest(string function, string reqXml, uint messageType, ref CVGuiMsg.GenericResp errorResponse, string xmlFeatures = "")
        {
            String resultXML = String.Empty;
            int retVal = 0;
            string errMsg = string.Empty;
            try
            {
                // A null or blank request returns the input unchanged. Any errorResponse the
                // caller passed in is replaced by a new one with code -1.
                if (string.IsNullOrWhiteSpace(reqXml))
                {
                    Logger.Write(Severity.ERROR, "Invalid Request", "HandleXMLRequest", 109);
                    errorResponse = new CVGuiMsg.GenericResp();
                    errorResponse.errorCode = -1;
                    errorResponse.errorMessage = "Invalid Request";
                    return reqXml;
                }
                // The native call reads the request from resultXML and writes its reply into the
                // same string. If anything throws before or during that call, the request text is
                // returned.
                resultXML = reqXml;

                int userId; string userGuid, userName;
                this.webSessionInfo.GetLoggedInUserInfo(out userGuid, out userId, out userName);

                retVal = new XMLHandlerCppSharp().handleXMLRequest((uint)userId, webSessionInfo.LocaleId, messageType, ref resultXML, ref errMsg, xmlFeatures);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "HandleXMLRequest", 127);
                retVal = -1;
                errMsg = ex.Message;
            }
            try
            {
                // On success errorResponse is left as the caller passed it. On failure the
                // caller's instance is reused if there is one, otherwise a new one is created.
                if (retVal != 0)
                {
                    errorResponse = errorResponse ?? new CVGuiMsg.GenericResp();
                    errorResponse.errorCode = retVal;
                    errorResponse.errorMessage = errMsg;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "HandleXMLRequest", 144);
            }
            return resultXML;
        }
    }
}
