using System.Runtime.InteropServices;
using System.Text;
using SentinelRMSCore.Structs;

namespace SentinelRMSCore.Interface
{
    /// <summary>
    /// The entry points of the native licensing client library ("lsapi", liblsapi.so on Linux) that RMSDKCore calls.
    /// </summary>
    public static class LSAPI
    {
        private const string Library = "lsapi";

        /// <summary>
        /// Called by the library each time it builds a machine ID; the text returned becomes that ID's customEx field.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public delegate string VLSsetCustomExFuncDelegate();

        [DllImport(Library)]
        internal static extern uint VLSsetGraceRequestFlag(int state);

        [DllImport(Library)]
        internal static extern uint VLSisVirtualMachine(ref VLSVMInfo vm_info);

        [DllImport(Library)]
        internal static extern uint VLSgetNumberedMachineIDExt(string server_name, uint lock_selector_in, ref VLSmachineID machineID, ref uint lock_selector_out, int flag, int index, int reserved);

        [DllImport(Library)]
        internal static extern uint VLSsetCustomExFunc(VLSsetCustomExFuncDelegate del);

        [DllImport(Library)]
        internal static extern uint VLSsetCustomData(ref VLScustomData customData);

        [DllImport(Library)]
        internal static extern uint VLScreateUsageLogBackupFile(string hostname, ref int backUpCreationStatus);

        [DllImport(Library)]
        internal static extern uint VLSsetMinimumSigningKeyIndex(uint uiMinimumSigningKeyIndex);

        /// <summary>
        /// Writes the text of a status into buffer, at most size bytes with the terminating zero.
        /// </summary>
        [DllImport(Library)]
        internal static extern void VLSgetStatusText(uint status, StringBuilder buffer, int size);
    }
}
