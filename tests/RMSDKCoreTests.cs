/*
 * Tests RMSDKCore against the native library, which takes its inputs from environment variables
 * set through libc: LSAPI_NET_DIR, LSAPI_DMI_DIR and LSAPI_USAGE_LOG. Each test writes its files
 * under a fresh temporary folder, points the variable at them, and then checks the returned
 * statuses, out values and resulting files. Statuses 0, 1 and 211 come back as return values.
 * Statuses 1001 and 1002 surface as RMSLicenseCoreException, whose message is the status text
 * followed by ":" and the method name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SentinelRMSCore;
using SentinelRMSCore.Interface;
using SentinelRMSCore.RMSException;
using SentinelRMSCore.Structs;
using Xunit;

// The stand-in keeps its state per process and reads the process's environment, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicensingTests
{
    public class RMSDKCoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, but native state such as the grace flag and
        /// the callback lives on for the whole process.
        /// </summary>
        private readonly RMSDKCore core = new RMSDKCore();

        // Environment.SetEnvironmentVariable does not reach the native getenv on Linux.
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironment(string name, string value, int overwrite);

        private static string TemporaryFolder()
        {
            // Each call makes a new, uniquely named directory, so no test sees another test's
            // files.
            return Directory.CreateTempSubdirectory("lsapi-test").FullName;
        }

        // Points the stand-in at a folder of network interfaces, each name with its MAC address.
        private static void NetworkInterfaces(params (string name, string address)[] interfaces)
        {
            string net = TemporaryFolder();
            // Overwrite is 1 so that this replaces the folder set by an earlier test.
            SetNativeEnvironment("LSAPI_NET_DIR", net, 1);
            foreach ((string name, string address) in interfaces)
            {
                Directory.CreateDirectory(Path.Combine(net, name));
                // Mirrors the /sys/class/net layout, where each interface folder holds an address
                // file ending in a newline.
                File.WriteAllText(Path.Combine(net, name, "address"), address + "\n");
            }
        }

        /// <summary>
        /// Reads count pointers, IntPtr.Size bytes apart, from a library-owned array and copies
        /// each as an ANSI string.
        /// </summary>
        private static string[] Names(IntPtr list, int count)
        {
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
                names[i] = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(list, i * IntPtr.Size));
            return names;
        }

        [Fact]
        public void GraceFlagIsSetReadAndLeftAloneByOtherValues()
        {
            // Trace: setting 1 returns 0, and -1 then reads 1. Setting 7 returns 0 but leaves the
            // flag at 1, as the next read shows. Setting 0 clears it, so the last read gives 0.
            Assert.Equal(0u, core.VLSsetGraceRequestFlag(1));
            Assert.Equal(1u, core.VLSsetGraceRequestFlag(-1));
            Assert.Equal(0u, core.VLSsetGraceRequestFlag(7));
            Assert.Equal(1u, core.VLSsetGraceRequestFlag(-1));
            Assert.Equal(0u, core.VLSsetGraceRequestFlag(0));
            Assert.Equal(0u, core.VLSsetGraceRequestFlag(-1));
        }

        [Fact]
        public void VirtualMachineIsToldFromTheDmiNames()
        {
            string dmi = TemporaryFolder();
            // The files written below follow the /sys/class/dmi/id names sys_vendor and
            // product_name.
            SetNativeEnvironment("LSAPI_DMI_DIR", dmi, 1);
            File.WriteAllText(Path.Combine(dmi, "sys_vendor"), "QEMU\n");
            File.WriteAllText(Path.Combine(dmi, "product_name"), "Standard PC (Q35 + ICH9, 2009)\n");
            VLSVMInfo info = new VLSVMInfo();
            Assert.Equal(0u, core.VLSisVirtualMachine(ref info));
            // A QEMU vendor marks the machine as virtual and lists the vendor and product, one
            // entry each.
            Assert.Equal(1, info.is_virtual);
            Assert.Equal(new[] { "QEMU" }, Names(info.manufacturers, info.num_manufacturers));
            Assert.Equal(new[] { "Standard PC (Q35 + ICH9, 2009)" }, Names(info.products, info.num_products));

            File.WriteAllText(Path.Combine(dmi, "sys_vendor"), "Dell Inc.\n");
            File.WriteAllText(Path.Combine(dmi, "product_name"), "OptiPlex 7090\n");
            Assert.Equal(0u, core.VLSisVirtualMachine(ref info));
            Assert.Equal(0, info.is_virtual);
            // The same struct is reused, so this checks that a physical vendor resets both counts
            // to zero.
            Assert.Equal(0, info.num_manufacturers + info.num_products);
        }

        [Fact]
        public void MachineIdsAreTheNonZeroMacAddressesInOrderUntil211()
        {
            // Index 0 yields eth0 and index 1 yields eth1, although eth1 was written first. The
            // all-zero lo address is skipped, so index 2 returns 211.
            NetworkInterfaces(("eth1", "02:00:00:00:00:02"), ("eth0", "02:00:00:00:00:01"), ("lo", "00:00:00:00:00:00"));
            // Clears any callback a previous test left registered in the process.
            core.VLSsetCustomExFunc(null);
            VLSmachineID id = new VLSmachineID();
            uint lockSelector = 0;
            Assert.Equal(0u, core.VLSgetNumberedMachineIDExt("localhost", 0, ref id, ref lockSelector, 0, 0));
            Assert.Equal("02:00:00:00:00:01", id.mac_address);
            // A "port@thisMachine" name counts as local. The same form with a foreign host fails
            // with 1001 below.
            Assert.Equal(0u, core.VLSgetNumberedMachineIDExt("7070@" + Environment.MachineName, 0, ref id, ref lockSelector, 0, 1));
            Assert.Equal("02:00:00:00:00:02", id.mac_address);
            Assert.Equal(211u, core.VLSgetNumberedMachineIDExt(null, 0, ref id, ref lockSelector, 0, 2));
        }

        [Fact]
        public void CustomCallbackFillsEachMachineId()
        {
            int calls = 0;
            LSAPI.VLSsetCustomExFuncDelegate callback = () => "custom " + ++calls;
            NetworkInterfaces(("eth0", "02:00:00:00:00:01"));
            Assert.Equal(0u, core.VLSsetCustomExFunc(callback));
            VLSmachineID id = new VLSmachineID();
            uint lockSelector = 0;
            core.VLSgetNumberedMachineIDExt(null, 0, ref id, ref lockSelector, 0, 0);
            // The counter shows that the callback runs once for each ID built: the second lookup
            // gives "custom 2".
            core.VLSgetNumberedMachineIDExt(null, 0, ref id, ref lockSelector, 0, 0);
            Assert.Equal("custom 2", id.customEx);
            Assert.Equal(3u, lockSelector);
            // Unregistering before KeepAlive ensures the delegate stays reachable for as long as
            // the library holds it.
            core.VLSsetCustomExFunc(null);
            GC.KeepAlive(callback);
        }

        [Fact]
        public void CustomDataAndMinimumSigningKeyIndexAreAccepted()
        {
            VLScustomData data = new VLScustomData { cookie = new byte[128] };
            data.cookie[127] = 42;
            Assert.Equal(0u, core.VLSsetCustomData(ref data));
            Assert.Equal(0u, core.VLSsetMinimumSigningKeyIndex(3));
            // Index 0 is accepted as well as 3.
            Assert.Equal(0u, core.VLSsetMinimumSigningKeyIndex(0));
        }

        [Fact]
        public void UsageLogMovesToTheNextFreeBackup()
        {
            string log = Path.Combine(TemporaryFolder(), "usage.log");
            SetNativeEnvironment("LSAPI_USAGE_LOG", log, 1);
            File.WriteAllText(log, "checkout feature1\ncheckin feature1\n");
            // The .00 backup is taken, so the log must move to .01.
            File.WriteAllText(log + ".00", "older\n");
            int backUpCreationStatus = 0;
            Assert.Equal(0u, core.VLScreateUsageLogBackupFile("localhost", ref backUpCreationStatus));
            Assert.Equal(1, backUpCreationStatus);
            Assert.Equal("checkout feature1\ncheckin feature1\n", File.ReadAllText(log + ".01"));
            Assert.Equal("older\n", File.ReadAllText(log + ".00"));
            // After the move the log is left empty and the older backup is untouched.
            Assert.Equal("", File.ReadAllText(log));
        }

        [Fact]
        public void FailingStatusesReachTheCallerWithCodeTextAndMethod()
        {
            VLSmachineID id = new VLSmachineID();
            uint lockSelector = 0;
            // An unreachable host name fails before any machine ID is read.
            RMSLicenseCoreException foreign = Assert.Throws<RMSLicenseCoreException>(() => core.VLSgetNumberedMachineIDExt("7070@no-such-host.invalid", 0, ref id, ref lockSelector, 0, 0));
            Assert.Equal(1001u, foreign.getErrorCode());
            Assert.Equal("the license server is not this machine:VLSgetNumberedMachineIDExt", foreign.getErrorMessage());

            // Points at a log path inside an empty new folder, so there is no log to back up.
            SetNativeEnvironment("LSAPI_USAGE_LOG", Path.Combine(TemporaryFolder(), "usage.log"), 1);
            int backUpCreationStatus = 0;
            RMSLicenseCoreException missing = Assert.Throws<RMSLicenseCoreException>(() => core.VLScreateUsageLogBackupFile("localhost", ref backUpCreationStatus));
            Assert.Equal(1002u, missing.getErrorCode());
            Assert.Equal("no usage log to back up:VLScreateUsageLogBackupFile", missing.getErrorMessage());
            // The out status is still written as -1 even though the call throws.
            Assert.Equal(-1, backUpCreationStatus);
        }
    }
}
