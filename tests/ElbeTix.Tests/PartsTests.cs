/*
 * Tests GetParameter, AveService, RandomUtil and ImageObject against an agent installed anew for
 * each test. It covers config files that read, change and save; DES encryption; registry lookups
 * and event log settings; stopping processes by pid file or by name; pid file parsing; argument
 * quoting for the agent's tools; random strings; and image strips.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace ElbeTix.Tests
{
    public class PartsTests
    {
        public PartsTests()
        {
            Agent.Install();
        }

        [Fact]
        public void AgentConfigFilesReadChangeAndSave()
        {
            // The install path as the registry gives it, with or without its closing separator.
            foreach (string path in new[] { Agent.InstallPath.TrimEnd('/'), Agent.InstallPath })
            {
                // GetParameter.path is static state that the readers and savers below use.
                GetParameter.path = path;
                XmlNode config = GetParameter.Readdocave();
                // Changing the returned node and then calling docsave persists it, so the node
                // belongs to the document docsave writes; the path length differs by one between
                // passes.
                config.Attributes["port"].Value = path.Length.ToString();
                GetParameter.docsave(new EventLog("Ralmeno", ".", "Tests"));
                Assert.Equal(path.Length.ToString(), GetParameter.Readdocave().Attributes["port"].Value);
            }

            GetParameter.ReadTomcatXml().SetAttribute("port", "9005");
            GetParameter.doctomcatsave();
            Assert.Equal("9005", GetParameter.ReadTomcatXml().GetAttribute("port"));

            // A missing WasCE config throws IOException, whereas a missing VCEnv.cfg or server.xml
            // makes the other readers return null.
            Assert.ThrowsAny<IOException>(() => GetParameter.ReadWasCEXml());
            Agent.Write("WasCE/var/config/config.xml", "<attributes/>");
            GetParameter.ReadWasCEXml().SetAttribute("host", "h");
            GetParameter.docwascesave();
            Assert.Equal("h", GetParameter.ReadWasCEXml().GetAttribute("host"));

            File.Delete(Agent.InstallPath + "data/VCEnv.cfg");
            File.Delete(Agent.InstallPath + "Tomcat/conf/server.xml");
            Assert.Null(GetParameter.Readdocave());
            Assert.Null(GetParameter.ReadTomcatXml());
        }

        [Fact]
        public void EncryptIsDesInUpperHexWithAnEightCharacterKey()
        {
            // 5 input bytes give 16 hex characters, one 8-byte block; 8 bytes give 32, two blocks;
            // a 7-character key gives "".
            Assert.Equal("B31A98651AB0ABE4", GetParameter.Encrypt("hello", "12345678"));
            Assert.Equal("3D7595A98BFF809D5EEEA9668B47F4A5", GetParameter.Encrypt("12345678", "12345678"));
            Assert.Equal("", GetParameter.Encrypt("hello", "1234567"));
        }

        [Fact]
        public void RegistryReadsAndTheEventLogSettings()
        {
            Assert.Equal(Agent.InstallPath, GetParameter.installpath());
            Assert.False(GetParameter.HasArchiver(), "Mono's registry gives \"archaudit\", which the case-sensitive test does not take");
            // Without the path value, and later without the whole key, installpath returns "".
            Registry.LocalMachine.OpenSubKey(Agent.ProductKey, true).DeleteValue("path");
            Assert.Equal("", GetParameter.installpath());
            Registry.LocalMachine.DeleteSubKeyTree(Agent.ProductKey);
            Assert.Equal("", GetParameter.installpath());
            Assert.False(GetParameter.HasArchiver());

            Assert.True(GetParameter.IsNum("0123"));
            // An empty string counts as a number.
            Assert.True(GetParameter.IsNum(""));
            Assert.False(GetParameter.IsNum("12a"));

            GetParameter.ChangeRalmeNoEventLog();
            RegistryKey log = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\RalmeNo");
            Assert.Equal(0, log.GetValue("Retention"));
            // 0x400000 is 4194304 bytes.
            Assert.Equal(0x400000, log.GetValue("MaxSize"));
        }

        /// <summary>
        /// Copies /bin/sleep under the given name, so a process with that name runs for 60 seconds,
        /// and waits until a lookup by name finds it.
        /// </summary>
        private static Process Start(string name)
        {
            string file = Agent.InstallPath + "bin/" + name;
            if (!File.Exists(file)) File.Copy("/bin/sleep", file);
            Process process = Process.Start(file, "60");
            Agent.WaitFor(() => Process.GetProcessesByName(name).Any(p => p.Id == process.Id), name);
            return process;
        }

        [Fact]
        public void AgentProcessesAreStoppedByPidFileOrName()
        {
            Process named = Start("DocAveAPVCService"), other = Start("DocAveAPVCService");
            Process browser1 = Start("DocAveSP2007Browser"), browser2 = Start("DocAveSP2007Browser");
            Process tool = Start("xdelta");
            try
            {
                // The pid file names only one of two same-named processes; only that one may stop,
                // while both browsers are stopped by name.
                Agent.Write("data/ServicePid.txt", named.Id + "\n");
                GetParameter.killDocAveProcess(AgentUninstall.myLog);
                Assert.True(named.WaitForExit(5000));
                Assert.False(other.HasExited);
                Assert.True(browser1.WaitForExit(5000) && browser2.WaitForExit(5000));
                GetParameter.killDocprocess(AgentUninstall.myLog);
                Assert.True(tool.WaitForExit(5000));
            }
            finally
            {
                // Kills whatever survived, so a failed assertion leaves no sleeping processes.
                foreach (Process p in new[] { named, other, browser1, browser2, tool }.Where(p => !p.HasExited)) p.Kill();
            }
        }

        [Fact]
        public void PidFilesGiveTheirFirstLine()
        {
            // Only the first line is returned; an empty or missing file gives null.
            Agent.Write("data/ServicePid.txt", "123\n456\n");
            Agent.Write("data/BrowserPid.txt", "");
            Assert.Equal("123", AveService.GetServicePid(Agent.InstallPath + "data/ServicePid.txt"));
            Assert.Null(AveService.GetBrowserPid(Agent.InstallPath + "data/BrowserPid.txt"));
            Assert.Null(AveService.GetServicePid(Agent.InstallPath + "data/Missing.txt"));
        }

        [Fact]
        public void AgentToolsGetQuotedArguments()
        {
            AveService.UninstallSiteBin(Agent.InstallPath.TrimEnd('/') + "\\", "-UninstallSiteBin", AgentUninstall.myLog);
            AveService.RBSInstall("PackageUninstall \"a b\"", AgentUninstall.myLog);
            Registry.LocalMachine.OpenSubKey(Agent.ProductKey, true).SetValue("path", Agent.InstallPath.TrimEnd('/') + "\\");
            AveService.BlobCom("uninstall ", AgentUninstall.myLog);
            // The trailing separator is dropped from paths, every argument is quoted, quoted "a b"
            // stays one argument, and the trailing space of "uninstall " is trimmed.
            Assert.Equal(new[]
            {
                Agent.InstallPath.TrimEnd('/') + "/bin/DocAveSiteBinSetting.exe \"" + Agent.InstallPath.TrimEnd('/') + "\" \"-UninstallSiteBin\"",
                Agent.InstallPath + "bin/DocAve.SP2010.Storage.RBSInstall.exe \"PackageUninstall\" \"a b\"",
                Agent.InstallPath + "bin/DocAveBlobComInstall.exe \"uninstall\" \"" + Agent.InstallPath.TrimEnd('/') + "\"",
            }, Agent.Tools());
        }

        [Fact]
        public void RandAndImageStrips()
        {
            // A length of 0 still gives 8 characters.
            Assert.Equal(8, RandomUtil.rand(0).Length);
            string random = RandomUtil.rand(500);
            Assert.Equal(500, random.Length);
            Assert.All(random, c => Assert.InRange(c, '0', '~'));

            ImageObject strip = new ImageObject("ElbeTix.Images.checkbox.png", 13, Rectangle.Empty);
            Assert.Equal(13, strip.Width);
            // A resource that does not exist leaves img null instead of throwing.
            Assert.Null(new ImageObject("ElbeTix.Images.Missing.png", 13, Rectangle.Empty).img);
        }
    }
}
