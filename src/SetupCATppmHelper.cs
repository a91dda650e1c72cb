/*
 * Prepares access to a content analyzer server. GetCAUrl points a CA URL at localhost when the
 * analyzer runs on the local destination client. For a remote analyzer, SetupCATppm resolves its
 * mangled network host name, registers a port and waits until the preview service answers. A cache
 * entry per analyzer client records a successful setup so later calls skip it, and a static lock
 * serializes the setup work.
 */
using System;

using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;

using AppMgrCppSharp;

namespace GALLANIX.WebServer.Handlers
{
    public class SetupCATppmHelper : CVWebHandlerBase
    {
        /// <summary>
        /// Static, so only one thread at a time runs the port setup and ping loop, across all
        /// instances.
        /// </summary>
        static object tppmSetupLock = new object();

        internal string GetCAUrl(string caUrl, int caClientId)
        {
            try
            {
                int ownerClientID = pelvevel.utils.WebUtilities.getDestinationClientID();
                Uri uri = new Uri(caUrl);
                if (ownerClientID == caClientId)
                {
                    caUrl = uri.Scheme + "://localhost:" + uri.Port;
                }
            }
            catch (Exception)
            {
                Logger.Level2($@"Unable to form CA URL[{caUrl}]");
            }
            return caUrl;
        }

        internal string SetupCATppm(DM2ContentIndexingDataContract.ContentAnalyzer caCloud, int userId)
        {
            return SetupCATppm(caCloud.caUrl, caCloud.clientId, userId);
        }

        internal string SetupCATppm(DM2ContentIndexingMsg.ContentAnalyzer caCloud, int userId)
        {
            return SetupCATppm(caCloud.caUrl, caCloud.clientId, userId);
        }

        /// <summary>
        /// Returns the analyzer client's mangled network host name, or null when the analyzer is on
        /// the local client and no setup is done. A malformed caUrl throws from the Uri
        /// constructor, and a failed host name lookup throws.
        /// </summary>
        internal string SetupCATppm(string caUrl, int caClientId, int userId)
        {
            string clientName = null;
            int ownerClientID = pelvevel.utils.WebUtilities.getDestinationClientID();
            Uri uri = new Uri(caUrl);
            if (ownerClientID != caClientId)
            {
                CVClientCppSharp contentAnalyzerClient = new CVClientCppSharp((uint)caClientId);
                var retCode = contentAnalyzerClient.getNetworkHostnameMangled(ref clientName);
                if (retCode != 0)
                {
                    throw new Exception("Failed to get client mangled name.");
                }

                string cacheKey = $"CA_CLIENT_TPPM_{caClientId}";

                // Skips the setup once an earlier call has recorded success for this analyzer
                // client.
                if (DM2Cache.CacheImpl.Get(cacheKey) == null)
                {
                    lock (tppmSetupLock)
                    {
                        dmPreviewEngine oPEObj = new dmPreviewEngine();
                        // Only a return of 1 from the port setup leads to the ping loop. Any other
                        // value leaves the cache unset, so the next call tries again.
                        if (oPEObj.SetupCATppmPort(ownerClientID, caClientId, uri.Port) == 1)
                        {
                            string caPreviewURL = HttpUtil.CombineUrl(caUrl, "CvContentPreviewGenApp");
                            var httpRequest = new HttpUtil.HttpReq
                            {
                                inputUrl = caPreviewURL,
                                timeOut = HttpUtil.GetDefaultPingTimeOut,
                                logResp = false,
                                logReq = false,
                                supressExceptionStack = true,
                                clientName = clientName,
                                networkClientType = NetworkClientType.CV_NETWORK_CLIENT_TYPE_TPPM
                            };


                            // Up to ten pings five seconds apart, about 50 seconds plus ping
                            // timeouts at most. Success is cached with no expiration; if every
                            // ping fails, nothing is cached.
                            for (int i = 0; i < 10; i++)
                            {
                                if (HttpUtil.PingCheck(httpRequest))
                                {
                                    DM2Cache.CacheImpl.AddWithNoExpiration(cacheKey, true);
                                    break;
                                }


                                System.Threading.Thread.Sleep(5000);
                            }
                        }
                    }
                }
            }

            Logger.Level4($"Using the first configured contentAnalyzer url[{caUrl}] for the user [{userId}]");

            return clientName;
        }

    }
}
