// Stand-in for com.pelvevel.biz.sea.SchemaConfigHandler: the schema of data sources, handlers and federated searches.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class SchemaConfigHandler
    {
        public GetCollectionsResp GetSchemaFieldForDataSource(int userId, int datasourceId, bool includeDynamic, bool internalCopy)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp GetSchemaFieldForHandler(int userId, int handlerId, bool includeDynamic, bool internalCopy, FederatedSearchInfos federated)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp GetSchemaFieldForFederated(int userId, int federatedId, bool includeDynamic, bool internalCopy)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp getFederatedSchemaFields(int userId, bool includeDynamic, bool internalCopy, FederatedSearchInfos federated)
        {
            throw new NotImplementedException();
        }

        public GetJDBCDriversResp GetJDBCDrivers(int cloudId)
        {
            throw new NotImplementedException();
        }

        public Error DeleteField(int userId, int datasourceId, string field)
        {
            throw new NotImplementedException();
        }

        public Error UpdateSchemaAddFieldType(int userId, int datasourceId, NameValuePairsLst fieldTypes)
        {
            throw new NotImplementedException();
        }

        public Error UpdateSchema(int userId, ManageSchemaReq request, bool isEdit)
        {
            throw new NotImplementedException();
        }
    }
}
