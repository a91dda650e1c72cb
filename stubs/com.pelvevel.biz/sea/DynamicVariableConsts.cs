// Stand-in for com.pelvevel.biz.sea.DynamicVariableConsts: the variables a search handler's parameters may hold, filled in for the searching user.
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public static partial class DynamicVariableConsts
    {
        public const string UserId = "${USER_ID}";
        public const string UserName = "${USER_NAME}";

        public static List<string> GetDynamicVariable()
        {
            return new List<string> { UserId, UserName };
        }
    }
}
