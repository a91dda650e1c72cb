// Stand-in for the product's databrowseDataContract browse request and response of cloud apps.
using System.Collections.Generic;

namespace databrowseDataContract
{
    public partial class BrowseRequest
    {
        public CvEntitiesMsg.GenericEntity entity;
        public List<databrowseMsg.BrowsePath> paths;
    }

    public partial class BrowseResponseList
    {
        public List<databrowseMsg.BrowseResponse> browseResponses;
    }
}
