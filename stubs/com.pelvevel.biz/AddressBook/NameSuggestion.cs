// Stand-in for com.pelvevel.biz.AddressBook.NameSuggestion: mail addresses that match a name.
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.AddressBook
{
    public partial class NameSuggestion
    {
        public List<string> GetSuggestion(string name, int offset, int pageSize)
        {
            throw new NotImplementedException();
        }
    }
}
