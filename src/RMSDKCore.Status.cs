using System.Text;
using SentinelRMSCore.Interface;

namespace SentinelRMSCore
{
    public partial class RMSDKCore
    {
        /// <summary>
        /// Asks the native library for the text of a status.
        /// </summary>
        private string GetErrorMsgString(uint status)
        {
            StringBuilder text = new StringBuilder(256);
            LSAPI.VLSgetStatusText(status, text, text.Capacity);
            return text.ToString();
        }
    }
}
