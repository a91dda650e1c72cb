// Stand-in for com.pelvevel.biz.sea.DatasourceHandler's data-source property readers.
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public Dictionary<string, string> GetDataSourceProperties(int dataSourceId, List<string> names)
        {
            throw new NotImplementedException();
        }

        public static string GetPropertyUtil(Dictionary<string, string> properties, string name)
        {
            throw new NotImplementedException();
        }

        public string GetDataSourceProperty(int dataSourceId, string name)
        {
            throw new NotImplementedException();
        }
    }
}
