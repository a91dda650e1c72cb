/*
 * Adds nothing to the browse converter, so find requests use the same parameters, fields and
 * metadata mapping.
 */
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using IdxMetadataMsg;
using databrowseMsg;

namespace CVWebService
{
    public class AzureADBrowseConverterForFind : AzureADBrowseConverterForBrowse
    {
        public AzureADBrowseConverterForFind(BrowseRequest req) : base(req)
        {
        }
    }
}
