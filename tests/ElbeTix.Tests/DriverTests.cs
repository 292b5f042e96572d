/*
 * Tests DllRegister and GetParameter.SetupNetShare against an agent installed anew for each test
 * by the constructor. For this 64-bit process DllRegister resolves the _x64 driver and calls its
 * unregister and register entry points. It reports failure when the library errors or is missing.
 */
using System.IO;
using Xunit;

namespace ElbeTix.Tests
{
    public class DriverTests
    {
        public DriverTests()
        {
            Agent.Install();
        }

        [Fact]
        public void DllRegisterCallsTheDriverOfThisProcesssArchitecture()
        {
            DllRegister driver = new DllRegister("VSSDriver", AgentUninstall.myLog);
            Assert.Equal("VSSDriver_x64.dll", driver.GetDllName());
            Assert.True(driver.UnRegisterDll());
            Assert.True(driver.RegisterDll());
            // Agent.DriverCalls gives the entry points called, in call order.
            Assert.Equal(new[] { "VSSDriver_x64.dll DllUnregisterServer", "VSSDriver_x64.dll DllRegisterServer" }, Agent.DriverCalls());

            // With driver5.so copied over the VDI driver, unregistering fails and GetErrorCode
            // gives 5.
            File.Copy(Agent.Root + "/driver5.so", Agent.InstallPath + "bin/VDIDriver_x64.dll", true);
            DllRegister failing = new DllRegister("VDIDriver", AgentUninstall.myLog);
            Assert.False(failing.UnRegisterDll());
            Assert.Equal(5u, failing.GetErrorCode());

            // A driver file that no longer exists also makes unregistering fail.
            File.Delete(Agent.InstallPath + "bin/VSSDriver_x64.dll");
            Assert.False(new DllRegister("VSSDriver", AgentUninstall.myLog).UnRegisterDll());
        }

        [Fact]
        public void SetupNetShareAcceptsOnlyServerAndShare()
        {
            Assert.Equal(0, GetParameter.SetupNetShare(@"\\server\share", "user", "secret"));
            // 67 is returned both for a server with no share and for a local path; only
            // \\server\share gives 0.
            Assert.Equal(67, GetParameter.SetupNetShare(@"\\server", "user", "secret"));
            Assert.Equal(67, GetParameter.SetupNetShare(@"C:\share", "user", "secret"));
        }
    }
}
