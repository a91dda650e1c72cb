// Stand-in for DM2WebDB.dmClient's backup-set and backup-cycle readers over the store's subclients and jobs rows.
using System.Linq;
using CommServe;

namespace DM2WebDB
{
    public partial class dmClient
    {
        /// <summary>The backup set's default subclient (its subclients row with isDefault); 0 when there is none.</summary>
        public int GetDefaultSubclient(int backupsetId)
        {
            return (int?)Store.Rows("subclients").FirstOrDefault(s => (int?)s["backupsetId"] == backupsetId && ((bool?)s["isDefault"] ?? false))?["subclientId"] ?? 0;
        }

        /// <summary>
        /// Start of the backup cycle that holds toTime (now when 0): the start time of the subclient's last full backup job
        /// that started by then; 0 when it has none.
        /// </summary>
        public int GetBkpJobCycleStartTime(int subclientId, long toTime)
        {
            return Store.Rows("jobs")
                .Where(j => (int?)j["subclientId"] == subclientId && (string)j["backupLevel"] == "FULL")
                .Select(j => (int?)j["startTime"] ?? 0)
                .Where(start => toTime <= 0 || start <= toTime)
                .DefaultIfEmpty(0).Max();
        }
    }

    public partial class dmFastServer
    {
        /// <summary>The index cloud of the subclient (else of the backup set's default subclient); 0 when it has none.</summary>
        public int getCloudId(int subclientId, int backupsetId)
        {
            int id = subclientId > 0 ? subclientId : new dmClient().GetDefaultSubclient(backupsetId);
            return (int?)dmClient.Find(id)?["cloudId"] ?? 0;
        }
    }

    public partial class dmGlobalParam
    {
        public bool GetGlobalParamAsBoolean(string name, bool defaultValue)
        {
            return DM2WebLib.dmConf.GetGenericBoolVal(name, defaultValue);
        }
    }
}
