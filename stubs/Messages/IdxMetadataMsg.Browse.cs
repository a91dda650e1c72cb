// Stand-in for the product's IdxMetadataMsg: the index metadata of a browsed item (Azure AD objects).
using System.Collections.Generic;

namespace IdxMetadataMsg
{
    public partial class IdxMetaData
    {
        public AzureADData azureADDataV2;
    }

    public partial class AzureADData
    {
        public AzureADCommonData commonData;
        public Dictionary<string, string> properties;
    }

    public partial class AzureADCommonData
    {
        public string id;
        public string displayName;
        public string objectType;
        public long deletedTime;
    }
}
