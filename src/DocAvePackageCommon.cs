using System;
using System.Diagnostics;

namespace DocAvePackageCommon
{
    /// <summary>
    /// A SharePoint 2010 solution package, retracted and optionally deleted with the hive 14
    /// STSADM.EXE.
    /// </summary>
    public class DocAveSP2010Solution
    {
        private readonly string wspName;

        public DocAveSP2010Solution(string wspName)
        {
            this.wspName = wspName;
        }

        public void Uninstall(bool deleteSolution)
        {
            Run("-o retractsolution -local -allcontenturls -name \"" + wspName + "\"");
            if (deleteSolution)
            {
                Run("-o deletesolution -name \"" + wspName + "\"");
            }
        }

        private void Run(string arguments)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = Environment.GetEnvironmentVariable("CommonProgramFiles") + @"\Microsoft Shared\web server extensions\14\BIN\STSADM.EXE";
                proc.StartInfo.Arguments = arguments;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                proc.WaitForExit();
                proc.Close();
                ElbeTix.AgentUninstall.myLog.Info(ElbeTix.Form1.log.GetString("L0079", ElbeTix.AgentUninstall.culture) + wspName);
            }
            catch (Exception e)
            {
                ElbeTix.AgentUninstall.myLog.Error(ElbeTix.Form1.log.GetString("L0080", ElbeTix.AgentUninstall.culture) + wspName, e);
            }
        }
    }

    public class DocAveSP2010SiteBinPermanentDelete : DocAveSP2010Solution
    {
        public DocAveSP2010SiteBinPermanentDelete(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010ConnectorMediaLibrary : DocAveSP2010Solution
    {
        public DocAveSP2010ConnectorMediaLibrary(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010ConnectorContentLibrary : DocAveSP2010Solution
    {
        public DocAveSP2010ConnectorContentLibrary(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010ReportCenter : DocAveSP2010Solution
    {
        public DocAveSP2010ReportCenter(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010FileMigrationEndUser : DocAveSP2010Solution
    {
        public DocAveSP2010FileMigrationEndUser(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010ArchiveBrowser : DocAveSP2010Solution
    {
        public DocAveSP2010ArchiveBrowser(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010EndUserRestoreRestore : DocAveSP2010Solution
    {
        public DocAveSP2010EndUserRestoreRestore(string wspName) : base(wspName) { }
    }

    public class DocAveSP2010DefineImportancy : DocAveSP2010Solution
    {
        public DocAveSP2010DefineImportancy(string wspName) : base(wspName) { }
    }
}

namespace DocAvePackageCommon.DocAveSolution
{
    public class DocAveSP2010ComplianceAudit : DocAveSP2010Solution
    {
        public DocAveSP2010ComplianceAudit(string wspName) : base(wspName) { }
    }
}
