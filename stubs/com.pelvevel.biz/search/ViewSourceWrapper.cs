// Stand-in for com.pelvevel.biz.search.ViewSourceWrapper: gives the stored text of an indexed document.
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class ViewSourceWrapper
    {
        /// <summary>The stored text (CONTENT field) of the document, when the user may see it; empty otherwise.</summary>
        public string GetDocPreview(string user, int mode, string docId, int cloudId, string keyword, int viewType, bool isHtml)
        {
            JObject doc = IndexServer.Document(docId);
            if (doc == null || !SearchResults.Scope(user, mode, null)(doc))
            {
                return string.Empty;
            }
            return IndexServer.Text(IndexServer.Field(doc, "CONTENT")) ?? string.Empty;
        }
    }
}
