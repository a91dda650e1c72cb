/*
 * Loads the session record for a session GUID and attaches the user's details. The details come
 * from the search user cache, keyed by session ID. On a miss they are built from the session's
 * user name and GUID and stored in that cache, so later calls find them there.
 */
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;

namespace GALLANIX.WebServer.Handlers
{
    class SessionHelper : CVWebHandlerBase
    {
        /// <summary>
        /// Always returns an object. When no session with an ID is found, sessionDetail may be null
        /// and userInformation stays unset.
        /// </summary>
        internal UserSessionInfo GetUserSessionInfo(string sessionGuid)
        {
            UserSessionInfo oUserSessionInfo = new UserSessionInfo();
            UserInfo oUserInfo = null;
            dmUserSession oUserSessionObj = new dmUserSession();
            oUserSessionInfo.sessionDetail = oUserSessionObj.SelectSession(sessionGuid);
            if (oUserSessionInfo != null &&
                oUserSessionInfo.sessionDetail != null &&
                !string.IsNullOrEmpty(oUserSessionInfo.sessionDetail.sessionID))
            {
                Logger.Level4($"Able to obtain session information with session id:[{oUserSessionInfo.sessionDetail.sessionID}]");
                oUserInfo = com.pelvevel.biz.search.SearchUtils.GetUserInfo(oUserSessionInfo.sessionDetail.sessionID);
                if (oUserInfo != null)
                {
                    oUserSessionInfo.userInformation = oUserInfo;
                }
                else
                {
                    oUserSessionInfo.userInformation = _Login.GetUserInfoObject(oUserSessionInfo.sessionDetail.userName, oUserSessionInfo.sessionDetail.userGUID);
                    // The cache lookup keys on sessionID, not on the sessionGuid argument, so the
                    // write below uses the same key.
                    Logger.Level4($"Determined user information using session information. UserInfo object has user guid:[{oUserSessionInfo.userInformation.userGuid}] and user name:[{oUserSessionInfo.userInformation.userName}]");
                    oUserInfo = oUserSessionInfo.userInformation;
                    com.pelvevel.biz.search.SearchUtils.SetUserInfo(oUserSessionInfo.sessionDetail.sessionID, oUserInfo);
                }
            }
            else
            {
                Logger.Level2($"Unable to obtain session information for session ID:[{sessionGuid}]");
            }
            return oUserSessionInfo;
        }

    }
}
