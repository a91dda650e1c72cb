// Stand-in for com.pelvevel.biz.AddressBook.NameSuggestion: mail addresses that match a name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.AddressBook
{
    public partial class NameSuggestion
    {
        /// <summary>The mail addresses of the users whose name or address contains the text, sorted and paged.</summary>
        public List<string> GetSuggestion(string name, int offset, int pageSize)
        {
            IEnumerable<string> found = CommServe.Store.Rows("users")
                .Where(u => !string.IsNullOrEmpty((string)u["email"]) && new[] { (string)u["userName"], (string)u["email"] }
                    .Any(v => v != null && v.Contains(name ?? string.Empty, StringComparison.OrdinalIgnoreCase)))
                .Select(u => (string)u["email"]).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(e => e, StringComparer.OrdinalIgnoreCase).Skip(Math.Max(offset, 0));
            return (pageSize > 0 ? found.Take(pageSize) : found).ToList();
        }
    }
}
