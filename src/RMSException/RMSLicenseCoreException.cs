/*
 * An exception carrying a numeric license status code and its message, read back through
 * getErrorCode and getErrorMessage rather than the base Message.
 */
using System;

namespace SentinelRMSCore.RMSException
{
    public class RMSLicenseCoreException: Exception
    {
        private uint ErrorCode;
        private string ErrorMessage;

        /// <summary>
        /// The RMSDKCore wrappers keep the code and append the method name to the message, or use
        /// 501 when no status was returned.
        /// </summary>
        public RMSLicenseCoreException(uint errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
        public RMSLicenseCoreException()
        {
            ErrorCode = 0;
            ErrorMessage = "";
        }

        public uint getErrorCode()
        {
            return ErrorCode;
        }

        public string getErrorMessage()
        {
            return ErrorMessage;
        }
    }
}
