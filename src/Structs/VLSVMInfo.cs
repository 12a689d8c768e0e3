using System;
using System.Runtime.InteropServices;

namespace SentinelRMSCore.Structs
{
    /// <summary>
    /// What VLSisVirtualMachine finds: manufacturers and products point at arrays of C strings,
    /// num_manufacturers and num_products long, that the library owns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VLSVMInfo
    {
        public int is_virtual;
        public int num_manufacturers;
        public int num_products;
        public IntPtr manufacturers;
        public IntPtr products;
    }
}
