/*
 * Exposes web-server cache maintenance: reading cache metadata, emptying the whole cache, removing
 * named keys and dumping all cached data, with CacheImpl doing the work. Each operation is gated
 * by ValidateCacheToken, which can only grant access when the EnableCacheMetaInfo setting is on.
 * Key removal also admits a logged-in session user with a positive id. A failed authorization is
 * thrown as a Forbidden HandlerException, which the exception filters let through, while any other
 * exception becomes an Error payload with UNKNOWN_EXCEPTION.
 */
using GALLANIX.WebServer.Services;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class CacheUtilHandler : CVWebHandlerBase
    {
        /// <summary>
        /// Session lookup used only by RemoveCacheKeysHelper, to let a logged-in user skip the
        /// token check.
        /// </summary>
        private IWebSessionInfoService webSessionInfo;

        public CacheUtilHandler()
        {
            webSessionInfo = this.GetService<IWebSessionInfoService>();
        }

        public JObject GetWebServerCacheInfo()
        {
            try
            {
                // Passes an empty token with ignoreToken true, so access here depends only on the
                // EnableCacheMetaInfo setting being on.
                if (!ValidateCacheToken(string.Empty, true))
                {
                    Error errorResponse = new Error { errorCode = COMMON_ERROR_CODES.HTTP_SECURITY_ERROR, errLogMessage = "Unauthorized access." };
                    // The catch filter below excludes HandlerException, so this leaves the method
                    // and reaches the caller as a 403 instead of being turned into error JSON.
                    throw new Handlers.HandlerException(HttpStatusCode.Forbidden, errorResponse, errorResponse.errLogMessage, "GetWebServerCacheInfo");
                }

                Dictionary<string, object> cacheInfo = CacheImpl.GetCacheMetaInfo();
                // The dictionary is serialized to a JSON string and parsed back so it can be
                // returned as a JObject.
                return JObject.Parse(JsonConvert.SerializeObject(cacheInfo, Formatting.Indented));
            }
            catch (Exception ex) when (!(ex is Handlers.HandlerException))
            {
                Error error = new Error();
                error.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                error.errLogMessage = ex.Message;

                Logger.Write(Severity.Info, ex, "GetWebServerCacheInfo");

                return JObject.Parse(JsonEncoder.encode(error, false));
            }
        }

        public JObject EmptyCache()
        {
            // errorCode 0 marks success; the same Error object then carries either the result
            // message, the security error or the exception message.
            Error error = new Error { errorCode = 0 };

            try
            {
                if (!ValidateCacheToken(string.Empty, true))
                {
                    error.errorCode = COMMON_ERROR_CODES.HTTP_SECURITY_ERROR;
                    error.errLogMessage = "Unauthorized access.";
                    throw new Handlers.HandlerException(HttpStatusCode.Forbidden, error, error.errLogMessage, "EmptyCache");
                }

                Logger.Write(Severity.Info, "Request received to emtpy current cache", "EmptyCache");

                // The returned count covers only the keys removed directly; the log notes that
                // dependent keys removed along with them are not counted.
                int totalNumberOfKeysRemoved = CacheImpl.EmptyCache();
                error.errLogMessage = "Cache keys are emptied";

                Logger.Write(Severity.Info, $"Total number of keys removed : [{totalNumberOfKeysRemoved}]. (this will not included if any keys that depends on this, so actual removed key count would be more)", "EmptyCache");

            }
            catch (Exception ex) when (!(ex is Handlers.HandlerException))
            {
                error.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                error.errLogMessage = ex.Message;

                Logger.Write(Severity.Info, ex, "EmptyCache");
            }            

            return JObject.Parse(JsonEncoder.encode(error, false));
        }


        public JObject RemoveCacheKeys(string removeKeys)
        {
            // Any Error from the helper, including a success with code 0, is encoded as JSON; a
            // Forbidden HandlerException thrown by the helper is not caught here and propagates.
            Error error = RemoveCacheKeysHelper(removeKeys);
            return JObject.Parse(JsonEncoder.encode(error, false));
        }

        public JObject Dump(string token)
        {
            Error error = new Error();

            try
            {
                // Unlike the other endpoints, the caller's own token must pass: ignoreToken is
                // false, so a blank or rejected token yields Forbidden even when the setting is
                // on.
                if (!ValidateCacheToken(token, false))
                {
                    error.errorCode = COMMON_ERROR_CODES.HTTP_SECURITY_ERROR;
                    error.errLogMessage = "Unauthorized access.";
                    throw new Handlers.HandlerException(HttpStatusCode.Forbidden, error, error.errLogMessage, "Dump");
                }

                DM2WebLib.DM2Cache.CacheImpl.DumpAllCachedData(DM2WebLib.dmConf.getFocus());
                error.errLogMessage = "Dumped all data";
            }
            catch (Exception ex) when (!(ex is Handlers.HandlerException))
            {
                error.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                error.errLogMessage = ex.Message;

                Logger.Write(Severity.Info, ex, "Dump");
            }

            return JObject.Parse(JsonEncoder.encode(error, false));
        }

        public ApiMsg.GenericResp ClearCache(ApiMsg.ClearCacheRequest request)
        {
            ApiMsg.GenericResp response = new ApiMsg.GenericResp();

            // A null request throws BadRequest, whereas an empty key list returns normally with
            // errorCode 99 in the response.
            if(request != null)
            {
                if (request.keys != null && request.keys.Count > 0)
                {
                    // Keys are joined with commas and split again by the helper, e.g. ["a","b"]
                    // becomes "a,b" and then a, b; a key that itself contains a comma is split
                    // into two.
                    Error err = RemoveCacheKeysHelper(string.Join(",", request.keys));
                    // On success (code 0) the response keeps its default values.
                    if(err != null && err.errorCode != 0)
                    {
                        response.errorCode = err.errorCode;
                        response.errorMessage = err.errLogMessage;
                        Logger.Write(Severity.Info, response.errorMessage, "ClearCache");
                    }
                }
                else
                {
                    response.errorCode = 99;
                    response.errorMessage = "Nothing to delete. Request is empty.";
                    Logger.Write(Severity.Info, response.errorMessage, "ClearCache");
                }
            }
            else
            {
                response.errorCode = (int)HttpStatusCode.BadRequest;
                response.errorMessage = "Invalid Request";
                throw new HandlerException(HttpStatusCode.BadRequest, response, response.errorMessage, "ClearCache");
            }

            return response;
        }


        private Error RemoveCacheKeysHelper(string removeKeys)
        {
            Error error = new Error();
            bool allowAccess = false;
            UserEntity uenttiy;
            // A positive userId on the session user is enough to authorize removal without any
            // token.
            webSessionInfo.GetLoggedInUserInfo(out uenttiy);

            if (uenttiy.userId > 0)
            {
                allowAccess = true;
            }

            try
            {
                // For a caller without such a user, the token check runs with an empty token and
                // ignoreToken false, which returns false, so the request is refused with
                // Forbidden.
                if (!allowAccess && !ValidateCacheToken(string.Empty, false))
                {
                    error.errorCode = COMMON_ERROR_CODES.HTTP_SECURITY_ERROR;
                    error.errLogMessage = "Unauthorized access.";
                    throw new Handlers.HandlerException(HttpStatusCode.Forbidden, error, error.errLogMessage, "RemoveCacheKeysHelper");
                }

                Logger.Write(Severity.Info, "Request received to remove keys : [" + removeKeys + "]", "RemoveCacheKeysHelper");

                // Blank or whitespace-only input is reported as INVALID_INPUT and never reaches
                // CacheImpl.
                if (string.IsNullOrWhiteSpace(removeKeys))
                {
                    error.errorCode = COMMON_ERROR_CODES.INVALID_INPUT;
                    error.errLogMessage = "Emtpy list been provided";
                    Logger.Write(Severity.Info, error.errLogMessage, "RemoveCacheKeysHelper");
                }
                else
                {
                    Logger.Write(Severity.Info, "Request received to remove keys : [" + removeKeys + "]", "RemoveCacheKeysHelper");

                    // Entries are not trimmed, so "a, b" asks CacheImpl to remove "a" and " b".
                    int totalNumberOfKeysRemoved = CacheImpl.Remove(removeKeys.Split(",".ToCharArray()).ToList());
                    error.errLogMessage = "Input keys are removed from cache";

                    Logger.Write(Severity.Info, $"Total number of keys removed : [{totalNumberOfKeysRemoved}]. (this will not included if any keys that depends on this, so actual removed key count would be more)", "RemoveCacheKeysHelper");
                }
            }
            catch (Exception ex) when (!(ex is Handlers.HandlerException))
            {
                error.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                error.errLogMessage = ex.Message;

                Logger.Write(Severity.Info, ex, "RemoveCacheKeysHelper");
            }

            return error;
        }

        /// <summary>
        /// When EnableCacheMetaInfo is off (its default) the result is always false. When it is on,
        /// a blank token returns ignoreToken. A non-blank token is decrypted and must be JSON whose
        /// cs equals the CommServe host name and whose ts parses to a time strictly within five
        /// days either side of now. A non-blank token that fails any of these checks returns false,
        /// even when ignoreToken is true.
        /// </summary>
        private static bool ValidateCacheToken(string token, bool ignoreToken)
        {
            bool retVal = false;
            
            if(dmConf.GetGenericBoolVal("EnableCacheMetaInfo", false))
            {
                retVal = ignoreToken;

                if (!string.IsNullOrWhiteSpace(token))
                {
                    try
                    {
                        JObject json = null;
                        // Failures while decrypting, parsing the JSON or reading the values all
                        // land in the catch below and deny access.
                        string pass = dmConf.GetDecryptedPassword(token);

                        if (!string.IsNullOrWhiteSpace(pass))
                        {
                            if ((json = JObject.Parse(pass)) != null)
                            {
                                string commservHostName = (json.GetValue("cs") ?? string.Empty).ToString();
                                string forTimeStamp = (json.GetValue("ts") ?? string.Empty).ToString();
                                DateTime generatedTimeStamp = DateTime.MinValue;
                                string hostname = dmConf.getCommServHostName();

                                if (!string.IsNullOrWhiteSpace(commservHostName) && !string.IsNullOrWhiteSpace(forTimeStamp) && commservHostName.Equals(hostname) && DateTime.TryParse(forTimeStamp, out generatedTimeStamp) && generatedTimeStamp != DateTime.MinValue)
                                {
                                    // Example: with now at noon on day 10, ts on day 7 passes both
                                    // checks; ts on day 4 is more than five days old and fails the
                                    // inner check; ts on day 16 fails this one.
                                    if (DateTime.Compare(generatedTimeStamp, DateTime.Now.AddDays(5)) < 0)
                                    {
                                        if (DateTime.Compare(generatedTimeStamp, DateTime.Now.AddDays(-5)) > 0)
                                        {
                                            retVal = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        retVal = false;
                    }
                }
            }

            return retVal;
        }
    }
}
