// Stand-in for DM2WebLib.CustomException: an error with the product's numeric error code.
using System;

namespace DM2WebLib
{
    public partial class CustomException : Exception
    {
        public int ErrorCode { get; private set; }

        public CustomException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
