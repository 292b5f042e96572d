/*
 * Runs the uninstall wizard, and in one test the remote mode, on machines prepared with SharePoint
 * 2007 or 2010 and a chosen set of products. It then checks which external tools were started and
 * with which arguments, as recorded by Agent.Tools. Ran matches a tool name followed by its quoted
 * arguments as a substring, so a check passes when the recorded call begins with the listed
 * arguments. The wizard tests run with and without farm-wide solution removal, showing that
 * deletesolution calls depend on that choice while retracts happen either way.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace ElbeTix.Tests
{
    public class SharePointTests
    {
        /// <summary>
        /// Each constant is a distinct power of two, so adding them, as the tests do, gives the
        /// same value as OR-ing them.
        /// </summary>
        private const long SiteBin = 17592186044416, Auditor = 1073741824, Connector = 35184372088832, ReportCenter = 1099511627776,
            FileMigrator = 67108864, Archiver = 4096, Replicator = 268435456;

        public SharePointTests()
        {
            Agent.Install();
        }

        /// <summary>
        /// Optionally ticks RemoveArchive, confirms its Yes/No prompt and waits for
        /// AgentUninstall.UninstallWsp to turn on. It then presses Next and waits for the finish
        /// page. Leaving the using block disposes the wizard, closing it before the tool log is
        /// read.
        /// </summary>
        private static string[] RunWizard(bool uninstallWsp)
        {
            using (Wizard wizard = new Wizard())
            {
                if (uninstallWsp)
                {
                    wizard.Check("RemoveArchive", true);
                    Wizard.Answer<YNForm>("buttonYes");
                    Agent.WaitFor(() => AgentUninstall.UninstallWsp, "UninstallWsp");
                }
                wizard.Click("buttonNext");
                wizard.WaitForFinish();
            }
            return Agent.Tools();
        }

        private static bool Ran(string[] tools, string tool, params string[] arguments)
        {
            // For tool X with arguments -o and retractsolution this builds X "-o"
            // "retractsolution". Any recorded line containing that text counts, so a path before
            // the tool name and extra trailing arguments are allowed.
            string call = tool + " " + string.Join(" ", arguments.Select(a => "\"" + a + "\""));
            return tools.Any(t => t.Contains(call));
        }

        /// <summary>
        /// Asserts that the tool was (or was not) started with arguments that begin with these.
        /// </summary>
        private static void Expect(bool started, string[] tools, string tool, params string[] arguments)
        {
            // On failure the message lists every recorded call, so it shows what ran instead.
            Assert.True(started == Ran(tools, tool, arguments), (started ? "missing: " : "unexpected: ") + tool + " " + string.Join(" ", arguments) + "\n" + string.Join("\n", tools));
        }

        [Fact]
        public void SharePoint2007RemovalRetractsAndDeletesOnlyWhenAsked()
        {
            foreach (bool wsp in new[] { false, true })
            {
                // Prepares hive 12 with every product constant set. DOCICON.XML then gets two arc_
                // mappings that uninstall must drop and one doc mapping it must keep.
                Agent.Install("12.0", SiteBin + Auditor + Connector + ReportCenter + FileMigrator + Archiver + Replicator);
                Directory.CreateDirectory(Agent.SharePointPath + "TEMPLATE/XML");
                File.WriteAllText(Agent.SharePointPath + "TEMPLATE/XML/DOCICON.XML",
                    "<DocIcons><ByExtension><Mapping Key=\"arc_doc\" Value=\"a.gif\"/><Mapping Key=\"arc_xls\" Value=\"b.gif\"/><Mapping Key=\"doc\" Value=\"d.gif\"/></ByExtension></DocIcons>");
                // DocAveWebService is registered with true: its folder must be gone afterwards and
                // its removal logged. AveAJAXBase is registered with false, and its removal must
                // be logged as failed.
                string gacFolder = Agent.Assembly("DocAveWebService", true);
                Agent.Assembly("AveAJAXBase", false);
                string[] tools = RunWizard(wsp);

                // The substring match is case-sensitive, so the upper-case STSADM.EXE checks and
                // the lower-case stsadm.exe checks are separate calls.
                string path = Agent.InstallPath, stsadm = "12/BIN/STSADM.EXE";
                Expect(true, tools, "DocAveSiteBinSetting.exe", path, "-UninstallSiteBin");
                Expect(true, tools, "DocAveSiteBinSetting.exe", path, "-UninstallAuditor");
                Expect(true, tools, stsadm, "-o", "retractsolution", "-local", "-allcontenturls", "-name", "RalmeNoSPFileConnector.wsp");
                Expect(true, tools, stsadm, "-o", "retractsolution", "-local", "-allcontenturls", "-name", "ArchiveBrowser.wsp");
                Expect(true, tools, stsadm, "-o", "retractsolution", "-immediate", "-allcontenturls", "-name", "DocAve_FederatedSearch.wsp");
                Expect(true, tools, stsadm, "-o", "retractsolution", "-local", "-allcontenturls", "-name", "EndUserFileMigration.wsp");
                Expect(true, tools, "12/BIN/stsadm.exe", "-o", "uninstallfeature", "-filename");
                Expect(true, tools, "12/BIN/stsadm.exe", "-o", "copyappbincontent");
                // The report center installer gets the RemoveArchive choice as its last argument,
                // "False" or "True" from bool.ToString.
                Expect(true, tools, "DocAve.SP2007.ReportCenter.SolutionInstall.exe", "Uninstall", "AveReportCenter.wsp", wsp.ToString());
                Expect(true, tools, "DocAveReplicatorListener.exe", "-clean", "-notify");
                Expect(true, tools, "DocAveInstallSolution.exe", "UnInstallSln", "true");
                Expect(true, tools, "DocAveBlobComInstall.exe", "uninstall", path);
                Expect(wsp, tools, stsadm, "-o", "deletesolution", "-name", "ArchiveBrowser.wsp");
                // With removal chosen, at least seven deletesolution calls are expected; without
                // it, none at all.
                Assert.Equal(wsp, tools.Count(t => t.Contains("\"deletesolution\"")) >= 7);
                Assert.Equal(wsp, tools.Any(t => t.Contains("\"deletesolution\"")));

                XmlDocument icons = new XmlDocument();
                icons.Load(Agent.SharePointPath + "TEMPLATE/XML/DOCICON.XML");
                Assert.Equal(new[] { "doc" }, icons.SelectNodes("//Mapping").Cast<XmlElement>().Select(m => m.GetAttribute("Key")));

                Assert.False(Directory.Exists(gacFolder));
                string log = Agent.Logged();
                Assert.Contains("Removed from the GAC: DocAveWebService", log);
                Assert.Contains("Failed to remove from the GAC: AveAJAXBase", log);
            }
        }

        [Fact]
        public void SharePoint2010RemovalGoesThroughHive14()
        {
            string[] solutions =
            {
                "DocAve.SP2010.SiteBin.PermanentDelete.wsp", "DocAve.SP2010.Compliance.AveAuditSolution.wsp", "DocAve.SP2010.Connector.MediaLibrary.wsp",
                "DocAve.SP2010.Connector.ContentLibrary.wsp", "DocAve.SP2010.ReportCenter.wsp", "DocAve.SP2010.FileMigration.EndUser.wsp",
                "DocAve.SP2010.Archive.Browser.wsp", "DocAve.SP2010.EndUserRestore.Restore.wsp", "DocAve.SP2010.DefineImportancy.wsp",
            };
            foreach (bool wsp in new[] { false, true })
            {
                // Replicator is left out here. An RBSProvider subkey is added under the product
                // key, and the RBS package uninstall must then run.
                Agent.Install("14.0", SiteBin + Auditor + Connector + ReportCenter + FileMigrator + Archiver);
                Registry.LocalMachine.CreateSubKey(Agent.ProductKey + @"\RBSProvider").Close();
                string[] tools = RunWizard(wsp);
                foreach (string solution in solutions)
                {
                    Expect(true, tools, "14/BIN/STSADM.EXE", "-o", "retractsolution", "-local", "-allcontenturls", "-name", solution);
                    Expect(wsp, tools, "14/BIN/STSADM.EXE", "-o", "deletesolution", "-name", solution);
                }
                Expect(true, tools, "DocAve.SP2010.Storage.Assist.exe", "UninstallBlobCom", Agent.InstallPath);
                Expect(true, tools, "DocAve.SP2010.Storage.RBSInstall.exe", "PackageUninstall");
                // A 2010 machine must not call the hive 12 STSADM at all.
                Assert.DoesNotContain(tools, t => t.Contains("12/BIN/STSADM.EXE"));
            }
        }

        [Fact]
        public void RemoteUninstallOnSharePoint2007RemovesTheFileMigratorAndSolutions()
        {
            // Remote mode on SharePoint 12.0 with no RemoveArchive choice. Unlike the wizard runs
            // without it, deletesolution is still expected here.
            StartTests.Remote("<Config/>", "Microsoft Windows Server 2003", 0, 1, "12.0");
            string[] tools = Agent.Tools();
            Expect(true, tools, "12/BIN/stsadm.exe", "-o", "uninstallfeature", "-filename");
            Expect(true, tools, "12/BIN/stsadm.exe", "-o", "copyappbincontent");
            Expect(true, tools, "12/BIN/STSADM.EXE", "-o", "retractsolution", "-local", "-allcontenturls", "-name", "EndUserFileMigration.wsp");
            Expect(true, tools, "12/BIN/STSADM.EXE", "-o", "deletesolution", "-name", "EndUserFileMigration.wsp");
            Expect(true, tools, "12/BIN/STSADM.EXE", "-o", "deletesolution", "-name", "DocAveEndUserItemRestore.wsp");
        }

        [Fact]
        public void RemoveAssemblyReportsEveryDispositionButUninstalled()
        {
            // The first removal deletes the assembly's folder. A second must throw
            // InvalidOperationException with a message ending in AlreadyUninstalled, and a dll
            // that does not exist throws FileNotFoundException.
            string folder = Agent.Assembly("AveJSAnalyzer", true);
            new AveGAC1Util().RemoveAssembly(Agent.InstallPath + "bin/AveJSAnalyzer.dll");
            Assert.False(Directory.Exists(folder));
            InvalidOperationException gone = Assert.Throws<InvalidOperationException>(() => new AveGAC1Util().RemoveAssembly(Agent.InstallPath + "bin/AveJSAnalyzer.dll"));
            Assert.EndsWith("AlreadyUninstalled", gone.Message);
            Assert.Throws<FileNotFoundException>(() => new AveGAC1Util().RemoveAssembly(Agent.InstallPath + "bin/Missing.dll"));
        }
    }
}
