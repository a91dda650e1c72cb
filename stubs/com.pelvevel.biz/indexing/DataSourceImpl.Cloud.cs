// Stand-in for com.pelvevel.biz.indexing: data sources (the store's datasources rows), the index servers serving them and cloud languages.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.indexing
{
    public partial class DataSourceDetailsInfoList
    {
        public List<DataSourceDetailsInfo> dataSources;
    }

    public partial class DataSourceDetailsInfo
    {
        public int datasourceId;
        public string datasourceName;
        public int subclientId;
        public int cloudId;
        public string collection;
    }

    public static partial class DataSourceImpl
    {
        public static DataSourceDetailsInfoList GetAllDataSources()
        {
            return new DataSourceDetailsInfoList { dataSources = Store.Rows("datasources").Select(d => d.ToObject<DataSourceDetailsInfo>()).ToList() };
        }

        /// <summary>The index servers of the clouds of the subclient's data sources.</summary>
        public static List<CIServer> GetDataSourceBySubClient(int subclientId)
        {
            List<int> clouds = Store.Rows("datasources").Where(d => (int?)d["subclientId"] == subclientId).Select(d => (int?)d["cloudId"] ?? 0).ToList();
            return Store.Rows("ciservers").Where(c => clouds.Contains((int?)c["cloudID"] ?? 0)).Select(c => IndexServer.ToMessage<CIServer>(c)).ToList();
        }
    }
}

namespace com.pelvevel.biz.indexing.util
{
    public static partial class IndexingUtil
    {
        /// <summary>The language of the cloud (its ciservers row's language), English when not set.</summary>
        public static AppMsg.IndexServerLanguage GetCloudLanguageProp(int cloudId)
        {
            JObject cloud = Store.Rows("ciservers").FirstOrDefault(c => (int?)c["cloudID"] == cloudId)
                ?? throw new DM2WebLib.CustomException(12702, "Cloud [" + cloudId + "] not found");
            return Enum.Parse<AppMsg.IndexServerLanguage>((string)cloud["language"] ?? AppMsg.IndexServerLanguage.ENGLISH.ToString(), true);
        }
    }
}
