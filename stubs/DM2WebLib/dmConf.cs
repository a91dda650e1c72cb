// Stand-in for the product's web-server configuration reader: values come from the CommServe store's "settings" table.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static bool GetGenericBoolVal(string name, bool defaultValue)
        {
            string value = CommServe.Store.Setting(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static string getCommServHostName()
        {
            return CommServe.Store.Setting("CommServHostName");
        }

        public static string getFocus()
        {
            return CommServe.Store.Setting("Focus") ?? "Instance001";
        }

        /// <summary>
        /// Decrypts a base64 token: a 16-byte IV followed by AES-256-CBC cipher text, under the hex key of the "EncryptionKey" setting.
        /// </summary>
        public static string GetDecryptedPassword(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromHexString(CommServe.Store.Setting("EncryptionKey") ?? string.Empty);
                aes.IV = data.AsSpan(0, 16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), aes.IV));
            }
        }

        /// <summary>Time-out of calls to the content preview service, in milliseconds ("CIPreviewTimeoutInMS" setting, 60 s without it).</summary>
        public static int getCIPreviewTimeoutInMS()
        {
            return int.TryParse(CommServe.Store.Setting("CIPreviewTimeoutInMS"), out int timeout) ? timeout : 60000;
        }

        /// <summary>URL of the content extractor / preview service ("ContentPreviewServiceURL" setting).</summary>
        public static string GetContentPreviewServiceURL(CustomGen.ExtractorServiceCallMode mode)
        {
            return CommServe.Store.Setting("ContentPreviewServiceURL");
        }

        /// <summary>Comma-separated client groups whose data the file-level analytics aggregate.</summary>
        public static string GetClientGroupsForFLAAggregate()
        {
            return CommServe.Store.Setting("ClientGroupsForFLAAggregate") ?? string.Empty;
        }
    }
}
