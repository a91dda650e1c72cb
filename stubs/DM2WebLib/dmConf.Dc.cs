// Stand-in for the web-server configuration reader: install, restore and repository-browse folders and password encryption.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        /// <summary>
        /// Encrypts a password into the form GetDecryptedPassword reads: base64 of a 16-byte IV (taken from the text's MD5)
        /// followed by the AES-256-CBC cipher text under the hex key of the "EncryptionKey" setting.
        /// </summary>
        public static string getEncryptedString(string plain)
        {
            byte[] data = Encoding.UTF8.GetBytes(plain);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromHexString(CommServe.Store.Setting("EncryptionKey") ?? string.Empty);
                byte[] iv = MD5.HashData(data);
                byte[] cipher = aes.EncryptCbc(data, iv);
                byte[] result = new byte[iv.Length + cipher.Length];
                iv.CopyTo(result, 0);
                cipher.CopyTo(result, iv.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>The web server's folder of restored files.</summary>
        public static string getRestoreFolderPath()
        {
            return GALLANIX.WebServer.Handlers.Edge.Helpers.ConfigurationHelper.GetRestoreFolderPath();
        }

        /// <summary>The product's install folder ("GalaxyHomeDir" setting).</summary>
        public static string getGalaxyHomeDir()
        {
            return CommServe.Store.Setting("GalaxyHomeDir");
        }

        /// <summary>An additional setting of the section, by name; the default when it is not set.</summary>
        public static object GetAdditionalSetting(string name, object defaultValue, string section)
        {
            return CommServe.Store.Setting(name) ?? defaultValue;
        }
    }
}
