// Stand-in for com.pelvevel.biz.sea.DynamicVariableConsts: the dynamic variables a search handler may use.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public static partial class DynamicVariableConsts
    {
        public static List<string> GetDynamicVariable()
        {
            throw new NotImplementedException();
        }
    }
}
