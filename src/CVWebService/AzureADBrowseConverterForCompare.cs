/*
 * Requests the browse converter's fields plus COMPARE_RESULT, appended last. The base method never
 * returns null, so Add always has a list to work on.
 */
using System.Collections.Generic;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using IdxMetadataMsg;
using databrowseMsg;

namespace CVWebService
{
    public class AzureADBrowseConverterForCompare : AzureADBrowseConverterForBrowse
    {
        public AzureADBrowseConverterForCompare(BrowseRequest req) : base(req)
        {
        }

        protected override List<string> GetSearchFieldValues()
        {
            var fields = base.GetSearchFieldValues();
            fields.Add(GSearchConstants.SrchConstNames.COMPARE_RESULT);

            return fields;
        }
    }
}
