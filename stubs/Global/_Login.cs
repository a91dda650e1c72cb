// Stand-in for the CommServe login library (_Login): user lookups, the user's clients, logon domains and request-signature checks over the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebDB;
using Newtonsoft.Json.Linq;

public partial class _Login
{
    /// <summary>The user of that GUID, else of that name, with his domain; null when the store has no such user.</summary>
    public static UserInfo GetUserInfoObject(string userName, string userGuid)
    {
        JObject user = !string.IsNullOrEmpty(userGuid) ? UserDirectory.UserByGuid(userGuid) : UserDirectory.UserByName(userName);
        if (user == null)
        {
            return null;
        }
        string domainName = (string)user["domainName"];
        return new JObject
        {
            ["userName"] = user["userName"],
            ["userGuid"] = user["userGUID"],
            ["domain"] = new JObject
            {
                ["domainName"] = domainName ?? CommServe.Store.Setting("CommServHostName"),
                ["isCS"] = string.IsNullOrEmpty(domainName)
            }
        }.ToObject<UserInfo>();
    }

    /// <summary>The clients the user may search: those on which he, or one of his groups, holds a permission.</summary>
    public CheckCredentialResp GetUserAuthorization(CheckCredentialReq req)
    {
        JObject user = UserDirectory.UserByName(req?.username, req?.domain, req?.isCommCellLogin ?? true);
        if (user == null)
        {
            return Failure(1137, "User [" + req?.username + "] not found");
        }
        List<int> clientIds = UserDirectory.PermissionsOf((int)user["userId"], CvEntitiesMsg.EntityType.CLIENT.ToString(), (int)CvEntitiesMsg.EntityType.CLIENT, null)
            .Select(p => (int)p["entityId"]).Distinct().ToList();
        JArray clients = new JArray(CommServe.Store.Rows("clients")
            .Where(c => clientIds.Contains((int?)c["clientId"] ?? 0))
            .Select(c => new JObject { ["id"] = c["clientId"], ["name"] = c["clientName"], ["clientHostName"] = c["hostName"] }));
        return new JObject { ["clientList"] = new JObject { ["searchClient"] = clients } }.ToObject<CheckCredentialResp>();
    }

    /// <summary>The CommServe's logon domains (the store's domains rows).</summary>
    public GetLogonListResp GetDomains(GetLogonListReq req)
    {
        return new JObject { ["domains"] = new JArray(CommServe.Store.Rows("domains")) }.ToObject<GetLogonListResp>();
    }

    /// <summary>
    /// Checks a signed request: the signature must be the base64 HMAC-SHA256 of the string to sign under the secret key
    /// stored for the user (the store's accesskeys rows).
    /// </summary>
    public CheckCredentialResp ValidateAwsSignature(string userName, string stringToSign, string clientIP, string headerSignature, int level)
    {
        JObject user = UserDirectory.UserByName(userName);
        string secret = user == null ? null
            : (string)CommServe.Store.Rows("accesskeys").FirstOrDefault(k => (int?)k["userId"] == (int)user["userId"])?["secretKey"];
        if (string.IsNullOrEmpty(secret))
        {
            return Failure(1137, "No secret key found for user [" + userName + "]");
        }
        byte[] expected;
        using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
        {
            expected = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign ?? string.Empty));
        }
        byte[] given = Encoding.UTF8.GetBytes(headerSignature ?? string.Empty);
        if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(Convert.ToBase64String(expected)), given))
        {
            return Failure(1126, "Signature does not match for user [" + userName + "] from [" + clientIP + "]");
        }
        return new CheckCredentialResp();
    }

    private static CheckCredentialResp Failure(int errorCode, string message)
    {
        return new CheckCredentialResp { errList = new List<Error> { new Error { errorCode = errorCode, errLogMessage = message } } };
    }
}
