/*
 * Checks how the program starts. It covers the wizard's title and welcome text for each detected
 * SharePoint version and language, the error path when no agent is registered, and the "-remote"
 * mode that reads Config.xml beside the exe and writes result.xml. Remote is the shared helper,
 * also used by SharePointTests: it prepares the machine, runs Form1.Main and returns the result's
 * root element.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace ElbeTix.Tests
{
    public class StartTests
    {
        [Fact]
        public void WizardOpensOnWelcomeWithTheVersionFoundAndTheLanguageTable()
        {
            // Columns are: versions for Agent.Install, Form1.Language, the expected window title
            // and the expected welcome label. With both 6.0 and 12.0 the 2007 texts win. With
            // none, the version part is empty, leaving a trailing "MOSS ".
            string[,] cases =
            {
                { "14.0", "English", "DocAve v5 Agent for SharePoint 2010", "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS 2010" },
                { "12.0", "English", "DocAve v5 Agent for MOSS 2007 and WSS v3", "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS 2007" },
                { "6.0,12.0", "English", "DocAve v5 Agent for MOSS 2007 and WSS v3", "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS 2007" },
                { "6.0", "English", "DocAve v5 Agent for SPS 2003 and WSS v2", "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS 2003" },
                { "", "English", "DocAve v5 Agent", "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS " },
                { "14.0", "Japanese", "DocAve v5 エージェント (SharePoint 2010)", "DocAve v5 エージェント アンインストール ウィザード (MOSS 2010) へようこそ" },
            };
            // Form1.Language is static, so the finally block restores English for later tests even
            // when an assertion fails.
            try
            {
                for (int i = 0; i < cases.GetLength(0); i++)
                {
                    Agent.Install(cases[i, 0]);
                    Form1.Language = cases[i, 1];
                    using (Wizard wizard = new Wizard())
                    {
                        Assert.Equal(cases[i, 2], wizard.Get(() => wizard.Form.Text));
                        Assert.Equal(cases[i, 3], wizard.Control<Label>("panelWelcome_LB_Welcome").Text);
                        Assert.True(wizard.Control<Panel>("panelWelcome").Visible);
                        Assert.False(wizard.Control<Panel>("panelInst").Visible);
                    }
                }
            }
            finally
            {
                Form1.Language = "English";
            }
        }

        [Fact]
        public void WizardWithoutAnAgentShowsTheErrorAndEnds()
        {
            Agent.Install();
            // With the product key deleted, the wizard must open ErrorForm with this message, and
            // pressing OK must end the wizard's thread.
            Registry.LocalMachine.DeleteSubKeyTree(Agent.ProductKey);
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal("You haven't installed DocAve v5 Agent yet.", Wizard.Answer<ErrorForm>("buttonOK"));
                Agent.WaitFor(() => wizard.Closed, "the wizard to end");
            }
        }

        [Fact]
        public void RemoteUninstallDeletesAllButTheKeptFilesAndReportsSuccess()
        {
            // Kept files under data and Tomcat/conf must stay while other files go, and the
            // product key must be removed. On Windows Server 2003 both the VSS and VDI drivers are
            // unregistered, in that order.
            XmlElement result = Remote("<Config unregisterAgent=\"false\"/>", "Microsoft Windows Server 2003");
            Assert.Equal("false", result.GetAttribute("error"));
            Assert.True(File.Exists(Agent.InstallPath + "data/keep.cfg"));
            Assert.True(File.Exists(Agent.InstallPath + "Tomcat/conf/server.xml"));
            Assert.False(File.Exists(Agent.InstallPath + "data/old.log"));
            Assert.False(File.Exists(Agent.InstallPath + "data/VCEnv.cfg"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Agent.ProductKey));
            Assert.Equal(new[] { "VSSDriver_x64.dll DllUnregisterServer", "VDIDriver_x64.dll DllUnregisterServer" }, Agent.DriverCalls());
        }

        [Fact]
        public void RemoteUninstallWithABadUnregisterAgentReportsTheError()
        {
            // An unregisterAgent value that is not a boolean must set error to true with the
            // delete-files message. On Windows 2000 only the VDI driver is unregistered.
            XmlElement result = Remote("<Config unregisterAgent=\"maybe\"/>", "Microsoft Windows 2000");
            Assert.Equal("true", result.GetAttribute("error"));
            Assert.StartsWith("Failed to delete files.Reason: ", result.GetAttribute("errMessage"));
            Assert.Equal(new[] { "VDIDriver_x64.dll DllUnregisterServer" }, Agent.DriverCalls());
        }

        /// <summary>
        /// Runs "-remote" with Config.xml beside the exe and returns its result.xml.
        /// </summary>
        internal static XmlElement Remote(string config, string osName, int socketMode = 0, int managerPort = 1, string sharePoint = "", Action prepare = null)
        {
            // Passes the SharePoint versions, socket mode, manager port and OS name to
            // Agent.Install. The optional prepare step runs after that and before Main.
            Agent.Install(sharePoint, 0, socketMode, managerPort, osName);
            if (prepare != null)
            {
                prepare();
            }
            // Config.xml is deleted in finally, so a Main that throws leaves no file for the next
            // test. result.xml is deleted once it has been loaded.
            File.WriteAllText(Agent.ExeFolder + "Config.xml", config);
            try
            {
                Form1.Main(new[] { "-remote" });
            }
            finally
            {
                File.Delete(Agent.ExeFolder + "Config.xml");
            }
            XmlDocument result = new XmlDocument();
            result.Load(Agent.ExeFolder + "result.xml");
            File.Delete(Agent.ExeFolder + "result.xml");
            return result.DocumentElement;
        }
    }
}
