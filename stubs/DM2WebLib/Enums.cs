// Stand-in for the enumerations of DM2WebLib: client kinds, site modes and network client types.
namespace DM2WebLib
{
    /// <summary>How a subclient's content is indexed (the subclient's "indexingClientType" in the store).</summary>
    public enum IndexingClientType
    {
        None = 0,
        FileSystem = 1,
        Email = 2
    }

    /// <summary>Site mode of a web session (the session's "siteMode" in the store), numbered as the search site modes.</summary>
    public enum CVSiteMode
    {
        eNone = 0,
        eEndUserSearch = 1,
        eUserPageSearch = 2
    }

    /// <summary>Client kinds as bit flags.</summary>
    public enum CVClientType
    {
        eFileSystemClient = 1,
        eEmailClient = 2
    }

    public enum NetworkClientType
    {
        ServerLookup,
        Continuous,
        ContentPreviewSvr,
        CV_NETWORK_CLIENT_TYPE_TPPM
    }

    public static class CustomGen
    {
        public enum ExtractorServiceCallMode
        {
            CIPreview
        }
    }
}
