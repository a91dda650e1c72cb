// Stand-in for DM2WebLib.HandleXMLReqInterface: the callback through which business code sends an XML request to the CommServe.
namespace DM2WebLib
{
    public delegate string HandleXMLReqInterface(string function, string reqXml, uint messageType, ref CVGuiMsg.GenericResp err, string xmlFeatures);
}
