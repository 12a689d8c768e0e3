/*
 * Runs the RMSDKCore calls in a fixed order and prints each result. The grace flag is set and read
 * back, and the virtual-machine report's string arrays are walked. The callback is registered
 * before machine IDs are enumerated up to status 211, and then custom data, the signing key index
 * and the usage log backup are set. A thrown RMSLicenseCoreException skips the remaining calls.
 */
using System;
using System.Runtime.InteropServices;
using SentinelRMSCore;
using SentinelRMSCore.Interface;
using SentinelRMSCore.RMSException;
using SentinelRMSCore.Structs;

// Calls each method of RMSDKCore once and prints what comes back.
RMSDKCore core = new RMSDKCore();
// Kept referenced until the end, since the library may call it at any time.
LSAPI.VLSsetCustomExFuncDelegate callback = () => "example on " + Environment.MachineName;
try
{
    core.VLSsetGraceRequestFlag(1);
    // Passing -1 reads the flag without changing it, so this prints 1 after the call above.
    Console.WriteLine("grace option: " + core.VLSsetGraceRequestFlag(-1));

    VLSVMInfo vm = new VLSVMInfo();
    core.VLSisVirtualMachine(ref vm);
    Console.WriteLine("virtual machine: " + vm.is_virtual);
    // Each entry is a pointer read IntPtr.Size bytes apart, then copied out as an ANSI string.
    for (int i = 0; i < vm.num_manufacturers; i++)
        Console.WriteLine("  manufacturer: " + Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(vm.manufacturers, i * IntPtr.Size)));
    for (int i = 0; i < vm.num_products; i++)
        Console.WriteLine("  product: " + Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(vm.products, i * IntPtr.Size)));

    core.VLSsetCustomExFunc(callback);
    VLSmachineID id = new VLSmachineID();
    uint lockSelector = 0;
    // The index counts up from 0 until the library returns 211, meaning there is no ID at that
    // index.
    for (int index = 0; core.VLSgetNumberedMachineIDExt(null, 0, ref id, ref lockSelector, 0, index) != 211; index++)
        Console.WriteLine("machine ID " + index + ": " + id.mac_address + ", custom \"" + id.customEx + "\", lock selector " + lockSelector);

    VLScustomData data = new VLScustomData { cookie = new byte[128] };
    Console.WriteLine("custom data: " + core.VLSsetCustomData(ref data));
    Console.WriteLine("minimum signing key index: " + core.VLSsetMinimumSigningKeyIndex(2));

    int backUpCreationStatus = 0;
    core.VLScreateUsageLogBackupFile("localhost", ref backUpCreationStatus);
    Console.WriteLine("usage log backup status: " + backUpCreationStatus);
}
catch (RMSLicenseCoreException ex)
{
    Console.WriteLine("failed with status " + ex.getErrorCode() + ": " + ex.getErrorMessage());
}
GC.KeepAlive(callback);
