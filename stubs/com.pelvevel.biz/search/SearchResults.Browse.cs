// Stand-in for the search layer's application-specific part of a result item: deleted flag and Azure AD object metadata.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    internal static partial class SearchResults
    {
        private const string AzureADPrefix = "AD_";

        /// <summary>The item's flags (deleted when it has a deletion time) and, for an Azure AD object, its AD_* fields.</summary>
        private static JObject AppSpecific(JObject row)
        {
            JObject appSpecific = new JObject
            {
                ["appSpecificFlags"] = new JObject { ["deleted"] = (IndexServer.Text(IndexServer.Field(row, "DATE_DELETED")) ?? "0") != "0" }
            };
            JProperty[] adFields = row.Properties().Where(p => p.Name.StartsWith(AzureADPrefix, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (adFields.Length > 0)
            {
                appSpecific["azureADItem"] = new JObject
                {
                    ["commonData"] = new JObject
                    {
                        ["id"] = IndexServer.Text(IndexServer.Field(row, "AD_ID")),
                        ["displayName"] = IndexServer.Text(IndexServer.Field(row, "AD_DISPLAYNAME")),
                        ["objectType"] = IndexServer.Text(IndexServer.Field(row, "AD_OBJECT_TYPE"))
                    },
                    ["properties"] = new JObject(adFields.Select(p => new JProperty(p.Name, IndexServer.Text(p.Value) ?? p.Value.ToString())))
                };
            }
            return appSpecific;
        }
    }
}
