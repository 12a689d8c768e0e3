using System.Runtime.InteropServices;

namespace SentinelRMSCore.Structs
{
    /// <summary>
    /// The customer's 128-byte cookie.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VLScustomData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] cookie;
    }
}
