// Stand-in for the CommServe database: one in-memory store of named tables of JSON rows, loaded from the data file at start.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static class Store
    {
        public static readonly object Sync = new object();
        private static Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>();

        public static void Load(string dataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            lock (Sync)
            {
                tables = data.Properties().ToDictionary(p => p.Name, p => p.Value.Children<JObject>().ToList());
            }
        }

        public static List<JObject> Table(string name)
        {
            lock (Sync)
            {
                if (!tables.TryGetValue(name, out List<JObject> rows))
                {
                    tables[name] = rows = new List<JObject>();
                }
                return rows;
            }
        }

        /// <summary>A copy of the table's row list, taken under the store's lock.</summary>
        public static List<JObject> Rows(string name)
        {
            lock (Sync)
            {
                return Table(name).ToList();
            }
        }

        /// <summary>Adds a row, giving it the next free integer in idField; returns that id.</summary>
        public static int Insert(string table, JObject row, string idField = "id")
        {
            lock (Sync)
            {
                List<JObject> rows = Table(table);
                int id = rows.Select(r => (int?)r[idField] ?? 0).DefaultIfEmpty(0).Max() + 1;
                row[idField] = id;
                rows.Add(row);
                return id;
            }
        }

        public static string Setting(string name)
        {
            return (string)Table("settings").FirstOrDefault(r => (string)r["name"] == name)?["value"];
        }
    }
}
