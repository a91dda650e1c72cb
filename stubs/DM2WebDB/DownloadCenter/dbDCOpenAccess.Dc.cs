// Stand-in for the Download Center's anonymous database access: the lookup entities (categories, platforms, ...) of the store.
using System.Collections.Generic;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public partial class dbDCOpenAccess
    {
        public List<AppMsg.DCLookupEntity> GetEntities()
        {
            return CommServe.Store.Rows("lookupentities").Select(e => e.ToObject<AppMsg.DCLookupEntity>()).ToList();
        }
    }
}
