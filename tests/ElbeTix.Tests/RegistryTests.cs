/*
 * Checks the uninstaller's registry helpers against a prepared machine: SharePoint version
 * detection, removal of the agent's registry entries and shortcuts, and service lookup. Each test
 * prepares the machine with Agent.Install, which the constructor also calls. It then asserts
 * directly on the registry and the file system.
 */
using System.IO;
using ElbeTix.AveClass;
using Microsoft.Win32;
using Xunit;

namespace ElbeTix.Tests
{
    public class RegistryTests
    {
        public RegistryTests()
        {
            // Before the test method is compiled, which may initialize GetParameter.
            Agent.Install();
        }

        [Fact]
        public void SharePointVersionComesFromTheWebServerExtensionsKeys()
        {
            // Each row pairs a comma-separated version list for Agent.Install with the type string
            // that both detectors must return. An empty list must give "nosp", and 14.0 must win
            // when older versions are present too.
            string[,] cases = { { "14.0,12.0,6.0", "sp2010" }, { "12.0,6.0", "sp03&07" }, { "12.0", "sp07" }, { "6.0", "sp03" }, { "", "nosp" } };
            for (int i = 0; i < cases.GetLength(0); i++)
            {
                Agent.Install(cases[i, 0]);
                Assert.Equal(cases[i, 1], AveCommonCheck.SharePointTypeCheck());
                Assert.Equal(cases[i, 1], AveAgentCheck.HasSharepoint(AgentUninstall.myLog));
            }
            // The 12.0 row alone gives "sp07". Once that key's Location value is deleted, the same
            // key must give "nosp".
            Agent.Install("12.0");
            Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shared Tools\Web Server Extensions\12.0", true).DeleteValue("Location");
            Assert.Equal("nosp", AveCommonCheck.SharePointTypeCheck());
        }

        [Fact]
        public void DeleteRegeditRemovesTheAgentsEntriesAndShortcuts()
        {
            Agent.Install();
            RegReadWrite registry = new RegReadWrite();
            registry.DeleteRegedit(AgentUninstall.myLog);
            registry.deleteShortCut(AgentUninstall.myLog);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Agent.ProductKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DocAve5Agent"));
            Assert.False(File.Exists(Agent.Desktop + "/DocAve v5 Agent.lnk"));
            Assert.False(Directory.Exists(Agent.Programs + "/DocAve v5"));
            Assert.False(AveAgentCheck.JudgeHasProduct("ralmeno", "DocAve5", AgentUninstall.myLog));

            // Second round: an installpath value added to the product key must survive
            // DeleteRegedit. The key itself stays, while its path value and its ArchAudit subkey
            // are removed.
            Agent.Install();
            Registry.LocalMachine.OpenSubKey(Agent.ProductKey, true).SetValue("installpath", "kept");
            registry.DeleteRegedit(AgentUninstall.myLog);
            RegistryKey product = Registry.LocalMachine.OpenSubKey(Agent.ProductKey);
            Assert.Equal("kept", product.GetValue("installpath"));
            Assert.Null(product.GetValue("path"));
            Assert.Null(product.OpenSubKey("ArchAudit"));
        }

        [Fact]
        public void IsInstalledFindsTheRegisteredServices()
        {
            Assert.True(GetParameter.IsInstalled(Agent.TestService));
            Assert.False(GetParameter.IsInstalled("NoSuchService"));
        }
    }
}
