// Stand-in for DM2WebLib.Utils.ExchangeUtil: reads mailbox browse paths (\<SMTP address>\<folder>\...).
using System;
using System.Linq;
using CommServe;

namespace DM2WebLib.Utils
{
    public static partial class ExchangeUtil
    {
        /// <summary>The owner's SMTP address (first part of the path) and the folder below it.</summary>
        public static void GetOwnerFolderFromPath(string path, out string smtpAddr, out string folder)
        {
            string[] parts = (path ?? string.Empty).Trim('\\').Split(new[] { '\\' }, 2);
            smtpAddr = parts[0];
            folder = parts.Length > 1 ? parts[1] : string.Empty;
        }

        /// <summary>The GUID of the mailbox the path lies in: the mailboxGuid of the subclient backing up that SMTP address.</summary>
        public static string GetMailboxGUIDFromPath(string path)
        {
            GetOwnerFolderFromPath(path, out string smtpAddr, out string folder);
            return (string)Store.Rows("subclients").FirstOrDefault(s => string.Equals((string)s["smtpAddress"], smtpAddr, StringComparison.OrdinalIgnoreCase))?["mailboxGuid"];
        }
    }
}
