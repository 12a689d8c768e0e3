using System.Runtime.InteropServices;

namespace SentinelRMSCore.Structs
{
    /// <summary>
    /// A machine ID: the MAC address ("02:00:00:00:00:01"), and the text that the custom callback gave.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VLSmachineID
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string mac_address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string customEx;
    }
}
