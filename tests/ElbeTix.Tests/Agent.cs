using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeTix.Tests
{
    /// <summary>
    /// An installed agent laid out as the uninstaller finds it: a registry of this run's own
    /// (MONO_REGISTRY_PATH), an install folder, the stand-ins of stubs/ on the paths, and a log
    /// of every tool started.
    /// </summary>
    public static class Agent
    {
        public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "elbetix-" + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly string InstallPath = Root + "/DocAve5/";
        public static readonly string SharePointPath = Root + "/sp/";
        public static readonly string Programs = Root + "/Programs";
        public static readonly string ToolLog = Root + "/tools.log";
        public static readonly string Gac = Root + "/gac";
        public static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        public static readonly string ExeFolder = Path.GetDirectoryName(typeof(Form1).Assembly.Location) + "/";
        public static readonly string ProductKey = @"Software\ralmeno\DocAve5";
        // Mono's registry keeps key names in lower case, so only such a name matches itself.
        public static readonly string TestService = "ralmenotestservice";

        static Agent()
        {
            string stubs = Path.GetFullPath(ExeFolder + "../../../../../stubs");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root + "/reg");
            Environment.SetEnvironmentVariable("CommonProgramFiles", stubs + "/CommonProgramFiles");
            Environment.SetEnvironmentVariable("PATH", stubs + "/bin:" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("TOOL_LOG", ToolLog);
            Environment.SetEnvironmentVariable("GAC_ROOT", Gac);
            Environment.SetEnvironmentVariable("DRIVER_LOG", Root + "/drivers.log");
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + TestService).Close();
            Run("gcc", "-shared -fPIC -o " + Root + "/driver0.so -DCODE=0 -x c -", Driver);
            Run("gcc", "-shared -fPIC -o " + Root + "/driver5.so -DCODE=5 -x c -", Driver);
        }

        /// <summary>
        /// A COM driver that logs each call to DRIVER_LOG and answers CODE.
        /// </summary>
        private const string Driver = @"#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <dlfcn.h>
static unsigned log_call(const char *f) { Dl_info i; dladdr((void *)log_call, &i);
  FILE *o = fopen(getenv(""DRIVER_LOG""), ""a""); fprintf(o, ""%s %s\n"", i.dli_fname, f); fclose(o); return CODE; }
unsigned DllRegisterServer(void) { return log_call(""DllRegisterServer""); }
unsigned DllUnregisterServer(void) { return log_call(""DllUnregisterServer""); }";

        public static readonly string[] AgentTools =
        {
            "DocAveSiteBinSetting.exe", "DocAveReplicatorListener.exe", "DocAveInstallSolution.exe", "DocAveBlobComInstall.exe",
            "DocAve.SP2010.Storage.Assist.exe", "DocAve.SP2010.Storage.RBSInstall.exe", "DocAveSPSiteInfo.exe",
            "DocAve.SP2007.ReportCenter.SolutionInstall.exe", "reportcenter/RetractSolution.cmd", "reportcenter/UpgradeSolution.cmd",
        };

        /// <summary>
        /// Lays out a fresh agent. sharePoint names the Web Server Extensions keys present
        /// ("14.0", "12.0", "6.0", comma-separated, or ""); the tools of AgentTools record their calls.
        /// </summary>
        public static void Install(string sharePoint = "12.0", long agentType = 0, int socketMode = 0, int managerPort = 1, string osName = "Microsoft Windows Server 2003")
        {
            // The program's state is static, as in a process that uninstalls once.
            typeof(AgentUninstall).GetField("done", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            AgentUninstall.myEventWaitHandle.Reset();
            foreach (FieldInfo flag in typeof(AgentUninstall).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.FieldType == typeof(bool)))
            {
                flag.SetValue(null, false);
            }
            foreach (string dir in new[] { InstallPath, SharePointPath, Programs, Gac })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            RegistryKey lm = Registry.LocalMachine;
            lm.DeleteSubKeyTree(@"Software\ralmeno", false);
            lm.DeleteSubKeyTree(@"Software\Microsoft", false);
            RegistryKey product = lm.CreateSubKey(ProductKey);
            product.SetValue("path", InstallPath);
            product.CreateSubKey("ArchAudit").Close();
            lm.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DocAve5Agent").Close();
            lm.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("Common Programs", Programs);
            lm.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").SetValue("ProductName", osName);
            lm.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\RalmeNo").Close();
            foreach (string version in sharePoint.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                RegistryKey wse = lm.CreateSubKey(@"Software\Microsoft\Shared Tools\Web Server Extensions\" + version);
                if (version != "6.0") wse.SetValue("Location", SharePointPath);
            }
            Write("data/VCEnv.cfg", "<Config agentName=\"agent1\" agentAddress=\"agent1.example\" port=\"10103\" agentType=\"" + agentType
                + "\" agentType2010=\"" + agentType + "\" socketMode=\"" + socketMode + "\"><Manager host=\"127.0.0.1\" port=\"" + managerPort + "\"/></Config>");
            Write("data/keep.cfg", "kept");
            Write("data/old.log", "deleted");
            Write("Tomcat/conf/server.xml", "<Server port=\"8005\"/>");
            Write("Uninstall/file.ini", "data\\keep.cfg\nTomcat\\\n");
            Write("temp/file.ini", "data\\keep.cfg\nTomcat\\\n");
            foreach (string tool in AgentTools)
            {
                Write("bin/" + tool, "#!/bin/sh\n{ printf '%s' \"$0\"; printf ' \"%s\"' \"$@\"; echo; } >> \"$TOOL_LOG\"\n");
            }
            File.Copy(Root + "/driver0.so", InstallPath + "bin/VSSDriver_x64.dll");
            File.Copy(Root + "/driver0.so", InstallPath + "bin/VDIDriver_x64.dll");
            foreach (string dir in new[] { "SP2007UserClustering/Config", "SP2007Arch/Config", "FileMigrator/Config", "SP2007Feature", "Connector", "DeploymentFiles" })
            {
                Directory.CreateDirectory(InstallPath + "bin/" + dir);
            }
            Run("chmod", "-R +x " + InstallPath + "bin", null);
            Directory.CreateDirectory(Programs + "/DocAve v5");
            Directory.CreateDirectory(Desktop);
            File.WriteAllText(Desktop + "/DocAve v5 Agent.lnk", "shortcut");
            foreach (string log in new[] { ToolLog, Root + "/drivers.log" })
            {
                File.Delete(log);
            }
            logStart = File.Exists(Log) ? new FileInfo(Log).Length : 0;
        }

        private static readonly string Log = Path.Combine(Path.GetTempPath(), "AgentUninstall.log");
        private static long logStart;

        /// <summary>
        /// What the uninstaller logged since the agent was laid out.
        /// </summary>
        public static string Logged()
        {
            using (FileStream log = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logStart, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        /// <summary>
        /// Writes bin\name.dll, a strong-named assembly, and, when inGac, its folder in the GAC;
        /// returns that folder.
        /// </summary>
        public static string Assembly(string name, bool inGac)
        {
            AssemblyName assemblyName = new AssemblyName(name) { Version = new Version(1, 0, 0, 0) };
            assemblyName.SetPublicKey(typeof(object).Assembly.GetName().GetPublicKey());
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Save, InstallPath + "bin");
            builder.DefineDynamicModule(name + ".dll", name + ".dll");
            builder.Save(name + ".dll");
            string folder = Gac + "/" + name + "/1.0.0.0__b77a5c561934e089";
            if (inGac)
            {
                Directory.CreateDirectory(folder);
                File.Copy(InstallPath + "bin/" + name + ".dll", folder + "/" + name + ".dll");
            }
            return folder;
        }

        public static void Write(string relativePath, string text)
        {
            string file = InstallPath + relativePath;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>
        /// The tools started so far, one line each: path, then each argument in quotes.
        /// </summary>
        public static string[] Tools()
        {
            return File.Exists(ToolLog) ? File.ReadAllLines(ToolLog) : new string[0];
        }

        public static string[] DriverCalls()
        {
            string log = Root + "/drivers.log";
            return File.Exists(log) ? File.ReadAllLines(log).Select(l => Path.GetFileName(l)).ToArray() : new string[0];
        }

        public static string Run(string file, string arguments, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, file + " " + arguments + ": " + output);
                return output;
            }
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
