// Stand-in for pelvevel.utils.WebUtilities: facts about the web server's own client.
using System;

namespace pelvevel.utils
{
    public static partial class WebUtilities
    {
        /// <summary>The client id of this web server ("WebServerClientId" setting); 0 when it is not set.</summary>
        public static int getDestinationClientID(bool refresh = false)
        {
            return int.TryParse(CommServe.Store.Setting("WebServerClientId"), out int clientId) ? clientId : 0;
        }
    }
}
