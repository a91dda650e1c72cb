/*
 * Email erase treats folder paths as links only when the folder-delete option is set. Volume-level
 * erases restrict data types to "2", "4" and "5", and other item types defer to the base, which
 * returns null.
 */
using System.Collections.Generic;
using databrowseMsg;

namespace CVWebService
{
    public class EmailBrowseConverterForErase : BrowseConverterForErase
    {
        public EmailBrowseConverterForErase(BrowseRequest browseRequest) : base(browseRequest)
        {
        }
        public override bool HandleFolderPathsAsLinks
        {
            get { return browseReq.options?.folderDelete ?? false; }
        }
        public override List<string> GetDataTypes(itemType itemType)
        {
            List<string> datatypes = null;
            if (itemType == itemType.VOLUME)
            {
                datatypes = new List<string> { "2", "4", "5" };
            }
            else
            {
                datatypes = base.GetDataTypes(itemType);
            }
            return datatypes;
        }
    }
}
