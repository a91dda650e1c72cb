// Stand-in for com.pelvevel.biz.sea.SEMetaInfoHandler: meta information of the data-cube engine.
using System;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class SEMetaInfoHandler
    {
        /// <summary>Fills the info of its type: DataSourceTypes (name and number of each type) or Summary (the user's data sources, handlers and federated searches).</summary>
        public SEGenericMetaInfo getInfo(int userId, SEGenericMetaInfo request)
        {
            if (string.Equals(request?.infoType, "DataSourceTypes", StringComparison.OrdinalIgnoreCase))
            {
                request.info = Enum.GetValues<SEDSType>().Where(t => t != SEDSType.None).Select(t => new NameValue { name = t.ToString(), value = ((int)t).ToString() }).ToList();
            }
            else if (string.Equals(request?.infoType, "Summary", StringComparison.OrdinalIgnoreCase))
            {
                int[] sources = Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d)).Select(d => SeaStore.Int(d, "datasourceId")).ToArray();
                request.info = new[]
                {
                    new NameValue { name = "datasources", value = sources.Length.ToString() },
                    new NameValue { name = "handlers", value = Store.Rows("handlers").Count(h => sources.Contains(SeaStore.Int(h, "datasourceId"))).ToString() },
                    new NameValue { name = "federatedsearches", value = Store.Rows("federatedsearches").Count.ToString() }
                }.ToList();
            }
            else
            {
                return new SEGenericMetaInfo { error = SeaStore.Fail(SeaStore.BadInput, $"Unknown meta info type [{request?.infoType}]") };
            }
            return request;
        }
    }
}
