/*
 * Removes an installed agent from the local Windows machine and writes the outcome to result.xml
 * in the folder of the running executable. Uninstall drives the sequence: it checks that the
 * product is registered, resets the result file and reads flags from an optional Config.xml. It
 * then records which files to keep, unregisters drivers and the Windows service, and retracts
 * SharePoint solutions and GAC assemblies. After that it deletes installed files other than the
 * kept ones, clears registry entries and shortcuts, and can remove the data folder. Most steps
 * catch and log their own exceptions to the event log, so one failure does not stop the later
 * steps. GetFileCollection must run before DeleteFiles, because DeleteFiles skips only the paths
 * that GetFileCollection has loaded.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace ElbeTix
{
    class RemoteClientUninstall
    {
        /// <summary>
        /// Every WriteEntry in the class writes here: the first argument names the log, "." is the
        /// local machine and the third argument is the event source.
        /// </summary>
        private static EventLog mylog = new EventLog("Ralmeno", ".", "AgentRemoteUninstall");

        private static object objLock = new object();
        /// <summary>
        /// Manual-reset handle that starts unsignalled; once set, it stays signalled until it is
        /// reset.
        /// </summary>
        public static EventWaitHandle myEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Full paths from file.ini that do not end with a backslash, meaning file entries rather
        /// than folder entries; rebuilt on each GetFileCollection call.
        /// </summary>
        private ArrayList dataFileCollection = new ArrayList();
        /// <summary>
        /// Keep-list that DeleteFiles checks: every path listed in file.ini, with all backslashes
        /// and forward slashes removed so that file and folder paths compare in one form.
        /// </summary>
        private ArrayList filecollection = new ArrayList();

        /// <summary>
        /// Static, so it is shared by all instances; DeleteFiles overwrites it for each entry it
        /// visits, and after a walk it holds the last entry it examined.
        /// </summary>
        private static FileInfo file = null;
        /// <summary>
        /// Incremented for every file DeleteFiles tries to remove, including files whose Delete
        /// threw, because that exception is swallowed.
        /// </summary>
        private int filenum;

        /// <summary>
        /// Result document shared by Uninstall and SaveErrortoResult; its root carries an error
        /// flag and a message, and SaveErrortoResult overwrites both.
        /// </summary>
        private static XmlDocument xDoc = new XmlDocument();
        /// <summary>
        /// Starts as the full path of the executing assembly; Uninstall trims it to the folder
        /// where result.xml and Config.xml are looked up.
        /// </summary>
        private string location = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Read from Config.xml by Uninstall; when true, del removes the whole data folder at the
        /// end. Static, so a value set by one run carries over to later instances.
        /// </summary>
        public static bool RemoveConfigData = false;
        /// <summary>
        /// When true, UninstallService first tells the manager that this agent is going away; set
        /// from the unregisterAgent attribute of Config.xml.
        /// </summary>
        public static bool UnregisterAgent = false;
        /// <summary>
        /// Filled by UninstallService from the socketMode attribute and passed on to the manager
        /// message.
        /// </summary>
        public static string SSLtype = "";

        /// <summary>
        /// Runs the full removal in a fixed order and ends by saving result.xml. An exception that
        /// escapes the inner handlers skips the remaining steps and is recorded in result.xml by
        /// SaveErrortoResult, which saves the file itself.
        /// </summary>
        public void Uninstall()
        {
            try
            {
                // If the product is not registered, the method returns before the result file is
                // touched, so no result.xml is written for this run.
                if (!AveAgentCheck.JudgeHasProduct("ralmeno", "DocAve5", AgentUninstall.myLog))
                {
                    mylog.WriteEntry("Docave is not exist.", EventLogEntryType.Error);
                    return;
                }
                // Cuts the executable name off its full path and keeps the trailing separator.
                // "C:\x\setup.exe" becomes "C:\x\", so file names can be appended directly.
                location = location.Substring(0, location.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                // Clears the result of an earlier run; a new file is written at the end, or sooner
                // by SaveErrortoResult.
                if (File.Exists(location + "result.xml"))
                {
                    File.Delete(location + "result.xml");
                }
                // The result starts as success; only SaveErrortoResult sets error to true.
                xDoc.LoadXml("<RemoteInstall error=\"false\" errMessage=\"\"/>");
                // Config.xml is optional; if it is missing or has no attribute, UnregisterAgent
                // keeps its current value. A parse failure is recorded in the result, but the
                // uninstall continues.
                try
                {
                    if (File.Exists(location + "Config.xml"))
                    {
                        XmlDocument xD = new XmlDocument();
                        xD.Load(location + "Config.xml");
                        if (xD.DocumentElement.HasAttribute("unregisterAgent"))
                        {
                            // Boolean.Parse accepts only "true" or "false", in any letter case and
                            // with surrounding white space; values such as "1" or "yes" throw
                            // FormatException and reach the catch below.
                            UnregisterAgent = Boolean.Parse(xD.DocumentElement.GetAttribute("unregisterAgent"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    mylog.WriteEntry("Failed to delete files.Reason: " + ex.ToString(), EventLogEntryType.Error);
                    SaveErrortoResult("Failed to delete files.Reason: " + ex.Message);
                }
                // The keep-list has to be loaded before DeleteFiles runs below, or nothing would
                // be skipped.
                GetFileCollection();
                // Services, drivers and running processes are dealt with before SharePoint cleanup
                // and before any files are deleted.
                UninstallService();
                UninstallArchiver();
                // Fixed five-second pause between stopping processes and deleting files.
                Thread.Sleep(5000);
                try
                {
                    // RemoveConfigData is read in the same try as the deletion, so a bad
                    // Config.xml value also skips DeleteFiles; the error goes into result.xml.
                    if (File.Exists(location + "Config.xml"))
                    {
                        XmlDocument xD = new XmlDocument();
                        xD.Load(location + "Config.xml");
                        if (xD.DocumentElement.HasAttribute("RemoveConfigData"))
                        {
                            RemoveConfigData = Boolean.Parse(xD.DocumentElement.GetAttribute("RemoveConfigData"));
                        }
                    }
                    // The walk starts at the install path and empties it, skipping every path on
                    // the keep-list.
                    DirectoryInfo dif = new DirectoryInfo(GetParameter.installpath());
                    DeleteFiles(dif);
                }
                catch (Exception ex)
                {
                    mylog.WriteEntry("Failed to delete files.Reason: " + ex.ToString(), EventLogEntryType.Error);
                    SaveErrortoResult("Failed to delete files.Reason: " + ex.Message);
                }
                // Registry cleanup and shortcut removal run even if file deletion failed, because
                // that failure was caught above.
                DeleteRegedit();
                RegReadWrite rrw = new RegReadWrite();
                rrw.deleteShortCut(AgentUninstall.myLog);
                // The data folder is removed only when Config.xml set RemoveConfigData to true; by
                // default the data is kept.
                if (RemoveConfigData)
                {
                    del();
                }
                // Saves the document in its current state, so an error flag set earlier by
                // SaveErrortoResult stays in the final file.
                xDoc.Save(location + "result.xml");
            }
            catch (Exception e)
            {
                // Catches failures outside the inner handlers, such as a registry key missing in
                // DeleteRegedit, and records only the message text.
                SaveErrortoResult("Failed to uninstall agent: " + e.Message);
            }
        }

        /// <summary>
        /// Does up to four things in order: an optional manager notification, driver
        /// unregistration, removal of the Windows service through installutil, and stopping of
        /// remaining processes. Each part has its own handler, so a failure in one does not skip
        /// the next.
        /// </summary>
        public void UninstallService()
        {
            if (UnregisterAgent)
            {
                try
                {
                    // The returned node holds the agent settings as attributes, and the manager
                    // host and port on its first child. A missing attribute throws
                    // NullReferenceException, which skips the notification and is logged below.
                    XmlNode xnode = GetParameter.Readdocave();
                    // socketMode "0", "1" and "2" map to the three transport names; any other
                    // value leaves SSLtype unchanged, which is the empty string on a first run.
                    if (xnode.Attributes["socketMode"].Value == "0")
                    {
                        SSLtype = "DocAve";
                    }
                    else if (xnode.Attributes["socketMode"].Value == "1")
                    {
                        SSLtype = "DocAveSSL";
                    }
                    else if (xnode.Attributes["socketMode"].Value == "2")
                    {
                        SSLtype = "UserSSL";
                    }
                    string agentname = xnode.Attributes["agentName"].Value;
                    string agentAddress = xnode.Attributes["agentAddress"].Value;
                    string agentPort = xnode.Attributes["port"].Value;
                    string agentType = xnode.Attributes["agentType"].Value;
                    // The manager host and port come from the first child element, not from the
                    // agent node itself.
                    string manageraddress = xnode.ChildNodes[0].Attributes["host"].Value;
                    string managerportstring = xnode.ChildNodes[0].Attributes["port"].Value;
                    GetParameter.SendMessageToManager(manageraddress, managerportstring, agentname, agentAddress, agentPort, agentType, SSLtype, "1", AgentUninstall.myLog);
                }
                catch (Exception e)
                {
                    mylog.WriteEntry("Failed to uninstall message to manager" + e.Message, EventLogEntryType.Error);
                }
            }

            try
            {
                // IndexOf returns -1 when the operating system name does not contain the Windows
                // 2000 text, so the VSS driver is unregistered on every other system.
                if (AveAgentCheck.GetOperationSystemName().IndexOf("Microsoft Windows 2000") < 0)
                {
                    DllRegister vssDriver = new DllRegister("VSSDriver", AgentUninstall.myLog);
                    if (!vssDriver.UnRegisterDll())
                    {
                        mylog.WriteEntry("unregister error:" + vssDriver.GetErrorCode(), EventLogEntryType.Error);
                    }
                }

                // The VDI driver is unregistered on every system; a failure is logged with the
                // error code from the DllRegister object.
                DllRegister vdiDriver = new DllRegister("VDIDriver", AgentUninstall.myLog);
                if (!vdiDriver.UnRegisterDll())
                {
                    mylog.WriteEntry("unregister error:" + vdiDriver.GetErrorCode(), EventLogEntryType.Error);
                }
            }
            catch (Exception e)
            {
                mylog.WriteEntry("unregister dll error:" + e.Message, EventLogEntryType.Error);
            }

            try
            {
                Process proc = new Process();
                string path = GetParameter.installpath();
                string runtime_path = RuntimeEnvironment.GetRuntimeDirectory();

                // With the default shell execute and WorkingDirectory set to the runtime folder,
                // installutil.exe is found in that .NET Framework folder; /u removes the service
                // installed from the bin folder.
                proc.StartInfo.FileName = "installutil.exe";
                proc.StartInfo.Arguments = "/u \"" + path + "bin\\DocAveAPVCService.exe\"";
                proc.StartInfo.WorkingDirectory = runtime_path;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                // Waits at most 20 seconds; if installutil is still running, the method goes on,
                // and Dispose only releases the handle without ending the process.
                proc.WaitForExit(20000);
                proc.Dispose();
            }
            catch (Exception e)
            {
                mylog.WriteEntry("Failed to uninstall APVCService service" + e.Message, EventLogEntryType.Error);
            }
            // Processes are stopped only after the service has been uninstalled; the second call
            // targets processes started from the bin folder.
            GetParameter.killDocAveProcess(AgentUninstall.myLog);
            GetParameter.StopProcesses(GetParameter.installpath() + "bin");
        }

        /// <summary>
        /// Returns the SharePoint 12.0 install location from the registry, or null if the key or
        /// its Location value is missing; either case throws NullReferenceException inside the try.
        /// The finally block closes whichever keys were opened.
        /// </summary>
        public static string GetWebSitePhysicalPath()
        {
            RegistryKey hklm = null;
            RegistryKey rk = null;
            try
            {
                hklm = Registry.LocalMachine;
                rk = hklm.OpenSubKey("Software\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0");
                return rk.GetValue("Location").ToString();
            }
            catch
            {
                return null;
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
                if (hklm != null)
                {
                    hklm.Close();
                }
            }
        }
        /// <summary>
        /// Cleans up SharePoint 2007 parts and does nothing unless HasSharepoint reports "sp07".
        /// Each sub-step has its own handler, and most external tools are waited on without a
        /// timeout.
        /// </summary>
        public void UninstallArchiver()
        {
            if (AveAgentCheck.HasSharepoint(AgentUninstall.myLog) == "sp07")
            {
                AveService.UninstallSiteBin(GetParameter.installpath(), "-UninstallSiteBin", AgentUninstall.myLog);
                AveService.UninstallSiteBin(GetParameter.installpath(), "-UninstallAuditor", AgentUninstall.myLog);
                // Without the SharePoint location, only the two site-bin steps above run; GAC
                // removal and all later cleanup are skipped.
                string wspath = GetWebSitePhysicalPath();
                if (wspath == null)
                {
                    return;
                }
                // Each call is given the assembly name and the install path and removes that
                // assembly from the GAC; failures are handled inside AveService.
                AveService.UninstallGACDll("DocAveWebService", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("ReplicatorEventHandler", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("AveCustomEventHandleDLL", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("AveNotesLinkTracking", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("AveAJAXBase", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("AveJSAnalyzer", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("DocAveWebPartCommon", GetParameter.installpath(), AgentUninstall.myLog);
                AveService.UninstallGACDll("AveLivelinkTaskEventHandler", GetParameter.installpath(), AgentUninstall.myLog);

                #region Unload Report Center
                try
                {
                    Process procRetract = new Process();
                    procRetract.StartInfo.FileName = GetParameter.installpath() + "\\bin\\reportcenter\\RetractSolution.cmd";
                    procRetract.StartInfo.WorkingDirectory = GetParameter.installpath() + "\\bin\\reportcenter\\";
                    procRetract.StartInfo.UseShellExecute = false;
                    procRetract.StartInfo.RedirectStandardError = true;
                    procRetract.StartInfo.CreateNoWindow = true;
                    procRetract.Start();
                    // Waits without a timeout, so a script that never ends blocks the whole
                    // uninstall. Retract runs to completion before the upgrade script starts. Its
                    // error output is drained, so a full pipe cannot stop it.
                    procRetract.StandardError.ReadToEnd();
                    procRetract.WaitForExit();
                    procRetract.Dispose();

                    // The upgrade script runs after the retract script has exited, with the same
                    // settings.
                    Process cmd = new Process();
                    cmd.StartInfo.FileName = GetParameter.installpath() + "\\bin\\reportcenter\\UpgradeSolution.cmd";
                    cmd.StartInfo.WorkingDirectory = GetParameter.installpath() + "\\bin\\reportcenter\\";
                    cmd.StartInfo.UseShellExecute = false;
                    cmd.StartInfo.RedirectStandardError = true;
                    cmd.StartInfo.CreateNoWindow = true;
                    cmd.Start();

                    cmd.StandardError.ReadToEnd();
                    cmd.WaitForExit();
                    cmd.Dispose();
                }
                catch (Exception e)
                {
                    mylog.WriteEntry("uninstall Report Center error:" + e.ToString(), EventLogEntryType.Error);

                }
                #endregion Unload Report Center

                #region FileMigrator
                try
                {
                    // /s keeps regsvr32 silent and /u unregisters the COM DLL. The success entry
                    // is written whatever exit code regsvr32 returns, because only a failure to
                    // start reaches the catch.
                    Process dsofile = new Process();
                    dsofile.StartInfo.FileName = @"regsvr32.exe";
                    dsofile.StartInfo.Arguments = "/s /u \"" + GetParameter.installpath() + "bin\\dsofile.dll\"";
                    dsofile.StartInfo.WorkingDirectory = GetParameter.installpath() + "bin\\";
                    dsofile.StartInfo.CreateNoWindow = true;
                    dsofile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    dsofile.Start();
                    dsofile.WaitForExit();
                    dsofile.Close();
                    mylog.WriteEntry("Uninstall FileMigrator success.", EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    mylog.WriteEntry("Uninstall FileMigrator error: " + ex.ToString(), EventLogEntryType.Error);
                }
                GetParameter.UninstallFeature(AgentUninstall.myLog);

                try
                {
                    // Changes the current folder for the whole process. Started with
                    // UseShellExecute false and no WorkingDirectory, stsadm inherits this folder,
                    // and the change remains after this block.
                    Directory.SetCurrentDirectory(GetParameter.installpath() + "\\bin\\FileMigrator\\Config\\");
                    string envPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
                    // STSADM is located in the SharePoint 12 hive under the Common Program Files
                    // folder named by the environment.
                    string stsadmPath = envPath + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
                    // The first retract covers all content URLs and runs on the local server only.
                    string Args = " -o retractsolution -local -allcontenturls -name EndUserFileMigration.wsp";

                    Process p = new Process();
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = stsadmPath;
                    p.StartInfo.Arguments = Args;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.Start();

                    StreamReader output = p.StandardOutput;
                    StreamReader Error_output = p.StandardError;

                    // Both streams are read to the end before WaitForExit, so output is collected
                    // before the process is released. The error output is read alongside, so
                    // neither pipe can fill while the other is read.
                    Task<string> Error_read = Error_output.ReadToEndAsync();
                    string output_string = output.ReadToEnd();
                    string Error_string = Error_read.Result;

                    // After both streams reach their end, WaitForExit waits for the process itself
                    // and Close releases it.
                    if (p != null)
                    {
                        p.WaitForExit();
                        p.Close();
                    }
                    if (output_string != "")
                    {
                        mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd message: " + output_string, EventLogEntryType.Information);
                    }
                    // Error output that is empty or just a line break counts as success. Any other
                    // error text triggers a second retract without -allcontenturls.
                    if (!String.IsNullOrEmpty(Error_string) && Error_string != "\r\n")
                    {
                        mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd error message: " + Error_string, EventLogEntryType.Information);
                        string Retract = " -o retractsolution -local -name EndUserFileMigration.wsp";
                        Process r = new Process();
                        r.StartInfo.RedirectStandardError = true;
                        r.StartInfo.RedirectStandardOutput = true;
                        r.StartInfo.UseShellExecute = false;
                        r.StartInfo.FileName = stsadmPath;
                        r.StartInfo.Arguments = Retract;
                        r.StartInfo.CreateNoWindow = true;
                        r.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        r.Start();

                        StreamReader readerOutput = r.StandardOutput;
                        StreamReader readerErrOutput = r.StandardError;

                        Task<string> errRead = readerErrOutput.ReadToEndAsync();
                        string outString = readerOutput.ReadToEnd();
                        string errString = errRead.Result;

                        if (outString != "")
                        {
                            mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd1 message: " + outString, EventLogEntryType.Information);
                        }
                        if (errString != "")
                        {
                            mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd1 error message: " + errString, EventLogEntryType.Information);
                        }
                        if (r != null)
                        {
                            r.WaitForExit();
                            r.Close();
                        }
                    }
                    // The solution is deleted whether or not a retract reported errors.
                    string DeleteArgs = " -o deletesolution -name EndUserFileMigration.wsp";

                    Process p1 = new Process();
                    p1.StartInfo.RedirectStandardError = true;
                    p1.StartInfo.RedirectStandardOutput = true;
                    p1.StartInfo.UseShellExecute = false;
                    p1.StartInfo.FileName = stsadmPath;
                    p1.StartInfo.Arguments = DeleteArgs;
                    p1.StartInfo.CreateNoWindow = true;
                    p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p1.Start();

                    StreamReader output1 = p1.StandardOutput;
                    StreamReader Error_output1 = p1.StandardError;

                    Task<string> Error_read1 = Error_output1.ReadToEndAsync();
                    string output_string1 = output1.ReadToEnd();
                    string Error_string1 = Error_read1.Result;

                    if (output_string1 != "")
                    {
                        mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd message: " + output_string1, EventLogEntryType.Information);
                    }
                    if (Error_string1 != "")
                    {
                        mylog.WriteEntry("Uninstall EndUserFileMigration.wsp cmd error message: " + Error_string1, EventLogEntryType.Information);
                    }
                    if (p1 != null)
                    {
                        p1.WaitForExit();
                        p1.Close();
                    }
                }
                catch (Exception e)
                {
                    // This failure goes to the application logger, with a localized message looked
                    // up by key in the uninstall culture, instead of the event log.
                    AgentUninstall.myLog.Error(Form1.log.GetString("L0001", AgentUninstall.culture), e);
                }

                // Runs after the file-migration solution has been removed, and before its layout
                // files are deleted.
                GetParameter.UninstallMapp(AgentUninstall.myLog);

                try
                {
                    string systempath = System.Environment.SystemDirectory;
                    int num = systempath.IndexOf("\\");
                    systempath = systempath.Substring(0, num);
                    // Layout and ISAPI paths are built from the SharePoint location read earlier.
                    string layoutpath = wspath + "\\TEMPLATE\\LAYOUTS";

                    // The feature folder is deleted recursively, but only if the expected cab file
                    // is found inside it.
                    if (File.Exists(layoutpath + "\\EndUserFileMigration\\AveUploadFolders.cab") &&
                        Directory.Exists(layoutpath + "\\EndUserFileMigration"))
                    {
                        Directory.Delete(layoutpath + "\\EndUserFileMigration", true);
                    }
                    if (File.Exists(wspath + "\\ISAPI\\DocAveWebService.asmx"))
                    {
                        File.Delete(wspath + "\\ISAPI\\DocAveWebService.asmx");
                    }
                }
                catch (Exception e)
                {
                    mylog.WriteEntry("Uninstall EndUserFileMigration error:" + e.ToString());
                }
                #endregion FileMigrator

                #region Unload Ave Mining Webpart

                try
                {
                    AveService.UninstallAveMiningWebpart("AveMining.wsp", GetParameter.installpath(), true, AgentUninstall.myLog);
                }
                catch (Exception e)
                {
                    mylog.WriteEntry("UError uninstall AveMining :" + e.ToString());
                }
                #endregion Unload Ave Mining Webpart

                #region Unload Archiver
                // Everything from here to the BlobCom and web-part cleanup runs only when
                // HasArchiver is true.
                if (GetParameter.HasArchiver())
                {
                    try
                    {
                        #region Revert file Changed By Archiver
                        XmlDocument xmldoc = new XmlDocument();
                        // The path is joined without a separator, so it needs wspath to end with a
                        // backslash.
                        xmldoc.Load(wspath + @"TEMPLATE\XML\DOCICON.XML");
                        XmlNode docnode = xmldoc.SelectSingleNode("DocIcons");
                        // Only ByExtension sections are edited; icon entries whose Key starts with
                        // "arc_" are removed, and the file is saved back in place.
                        foreach (XmlElement node1 in docnode.ChildNodes)
                        {
                            if (node1.Name == "ByExtension")
                            {
                                XmlNodeList nodelist = node1.ChildNodes;
                                // i holds the starting child count and j the index. After a
                                // removal both are decreased, so that j points at the child that
                                // moved into the freed slot. Example: children [a, arc_x, b] give
                                // i=3. At j=1 arc_x is removed, j goes to 0 then back to 1, and i
                                // becomes 2, so b at index 1 is checked next and the loop ends.
                                for (int i = nodelist.Count, j = 0; j < i; j++)
                                {
                                    XmlElement node2 = (XmlElement)nodelist[j];
                                    try
                                    {
                                        // GetAttribute returns an empty string for a missing Key,
                                        // so entries without one are kept.
                                        if (node2.GetAttribute("Key").StartsWith("arc_") == true)
                                        {
                                            node1.RemoveChild(node2);
                                            j--;
                                            i--;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        mylog.WriteEntry("Remove TEMPLATE File Error:" + e.ToString());
                                    }
                                }
                            }
                        }
                        xmldoc.Save(wspath + @"TEMPLATE\XML\DOCICON.XML");
                        // For each image in the install's archimg folder, the file with the same
                        // name is deleted from the SharePoint IMAGES folder. Substring keeps the
                        // leading backslash: "...\archimg\a.gif" gives "\a.gif". File.Delete does
                        // not throw for a missing file.
                        string[] filenames = Directory.GetFiles(GetParameter.installpath() + "\\data\\archimg");
                        foreach (string filename in filenames)
                        {
                            int name = filename.LastIndexOf(@"\");
                            File.Delete(wspath + @"TEMPLATE\IMAGES" + filename.Substring(name));
                        }
                        #endregion Revert file Changed By Archiver
                        // Removes the archive browser solution from the SP2007Arch configuration
                        // folder, which the next block also uses as the current folder.
                        AveService.UninstallWSP("ArchiveBrowser.wsp", GetParameter.installpath() + "\\bin\\SP2007Arch\\Config\\", true, AgentUninstall.myLog);
                    
                        #region Unload WebPart
                        try
                        {
                            Directory.SetCurrentDirectory(GetParameter.installpath() + "\\bin\\SP2007Arch\\Config\\");
                            string envPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
                            string stsadmPath = envPath + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
                            // Each of the two solutions is first retracted immediately from all
                            // content URLs and then deleted; every stsadm call is waited on.
                            // Output is not redirected, so no streams are read.
                            string Args = "-o retractsolution -immediate -allcontenturls -name DocAve_FederatedSearch.wsp";
                            Process p = new Process();
                            p.StartInfo.FileName = stsadmPath;
                            p.StartInfo.Arguments = Args;
                            p.StartInfo.CreateNoWindow = true;
                            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            p.Start();
                            if (p != null)
                            {
                                p.WaitForExit();
                                p.Close();
                            }

                            string DeleteArgs = "-o deletesolution -name DocAve_FederatedSearch.wsp";
                            Process deleteProcess = new Process();
                            deleteProcess.StartInfo.FileName = stsadmPath;
                            deleteProcess.StartInfo.Arguments = DeleteArgs;
                            deleteProcess.StartInfo.CreateNoWindow = true;
                            deleteProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            deleteProcess.Start();

                            if (deleteProcess != null)
                            {
                                deleteProcess.WaitForExit();
                                deleteProcess.Close();
                            }

                            string RetractManagement = "-o retractsolution -immediate -allcontenturls -name RalmeNo_EndUserArchiver.wsp";
                            Process retract = new Process();
                            retract.StartInfo.FileName = stsadmPath;
                            retract.StartInfo.Arguments = RetractManagement;
                            retract.StartInfo.CreateNoWindow = true;
                            retract.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            retract.Start();
                            if (retract != null)
                            {
                                retract.WaitForExit();
                                retract.Close();
                            }
                            string DeleteManagement = "-o deletesolution -name RalmeNo_EndUserArchiver.wsp";
                            Process delete = new Process();
                            delete.StartInfo.FileName = stsadmPath;
                            delete.StartInfo.Arguments = DeleteManagement;
                            delete.StartInfo.CreateNoWindow = true;
                            delete.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            delete.Start();
                            if (delete != null)
                            {
                                delete.WaitForExit();
                                delete.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            mylog.WriteEntry("Uninstall WebPart error:" + e.ToString());

                        }
                        #endregion Unload WebPart
                        #region Unload In sharepoint search
                        try
                        {
                            string systempath = System.Environment.SystemDirectory;
                            int num = systempath.IndexOf(@"\");
                            systempath = systempath.Substring(0, num);
                            string layoutpath = wspath + @"\TEMPLATE\LAYOUTS";

                            // Restores the search results page from its .ave backup if one exists.
                            // File.Move throws when the target exists, so the current page is
                            // deleted first.
                            if (File.Exists(layoutpath + @"\osssearchresults.aspx.ave"))
                            {
                                if (File.Exists(layoutpath + @"\osssearchresults.aspx"))
                                {
                                    File.Delete(layoutpath + @"\osssearchresults.aspx");
                                }
                                File.Move(layoutpath + @"\osssearchresults.aspx.ave", layoutpath + @"\osssearchresults.aspx");
                            }

                            if (File.Exists(wspath + @"\TEMPLATE\IMAGES\searchlicense.png"))
                            {
                                File.Delete(wspath + @"\TEMPLATE\IMAGES\searchlicense.png");
                            }
                            // The in-SharePoint search assembly is removed from the GAC after its
                            // page and image files have been reverted.
                            AveService.UninstallGACDll("AveSP2007InSharePointSearch", GetParameter.installpath(), AgentUninstall.myLog);
                        }
                        catch (Exception e)
                        {
                            mylog.WriteEntry("Uninstall Insharepoint search error:" + e.ToString());
                        }
                        #endregion Unload In sharepoint search

                    }
                    catch (Exception e)
                    {
                        mylog.WriteEntry("Uninstall Archiver error:" + e.ToString());
                    }

                    #region Unload BlobCom
                    mylog.WriteEntry("Start to uninstall BlobCom...");
                    // The BlobCom uninstaller runs only when JudgeHasProduct reports the BlobCom
                    // entry present.
                    if (AveAgentCheck.JudgeHasProduct("ralmeno", "DocAveBlobCom", AgentUninstall.myLog))
                    {
                        try
                        {
                            // Passes "uninstall" and the quoted install path to the installer in
                            // bin, then waits for it with no timeout.
                            Process blobCom = new Process();
                            blobCom.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveBlobComInstall.exe";
                            blobCom.StartInfo.Arguments = "uninstall " + AveService.QuoteArgument(GetParameter.installpath());
                            blobCom.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            blobCom.Start();
                            blobCom.WaitForExit();
                        }
                        catch (Exception e)
                        {
                            AgentUninstall.myLog.Error(Form1.log.GetString("L0007", AgentUninstall.culture), e);
                        }
                    }
                    #endregion Unload BlobCom
                    #region Unload WebPart.dll
                    {
                        try
                        {
                            string path = GetParameter.installpath();
                            Process pro = new Process();
                            string runtime_path = RuntimeEnvironment.GetRuntimeDirectory();
                            // As with installutil, the shell finds RegAsm.exe in the runtime
                            // folder set as WorkingDirectory. /unregister with /tlb removes both
                            // the COM registration and the type library, and the assembly then
                            // leaves the GAC.
                            pro.StartInfo.FileName = "RegAsm.exe";
                            pro.StartInfo.Arguments = "/unregister \"" + path + "bin\\DocAveWebPartCommon.dll\" /tlb:\"" + path + "bin\\DocAveWebPartCommon.tlb\"";
                            pro.StartInfo.WorkingDirectory = runtime_path;
                            pro.StartInfo.CreateNoWindow = true;
                            pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            pro.Start();
                            pro.WaitForExit();
                            pro.Close();
                            AveService.UninstallGACDll("DocAveWebPartCommon", GetParameter.installpath(), AgentUninstall.myLog);
                        }
                        catch (Exception e)
                        {
                            AgentUninstall.myLog.Error(Form1.log.GetString("L0008", AgentUninstall.culture), e);
                        }
                    }

                    #endregion Unload WebPart.dll

                }
                #endregion Unload Archiver
                {
                    try
                    {
                        // Runs whenever the SharePoint location was found, with or without the
                        // archiver; the listener is started with -clean -notify and waited on
                        // without a timeout.
                        Process reppro = new Process();
                        reppro.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveReplicatorListener.exe";
                        reppro.StartInfo.Arguments = "-clean -notify";
                        reppro.StartInfo.CreateNoWindow = true;
                        reppro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        reppro.Start();
                        reppro.WaitForExit();
                        reppro.Close();
                    }
                    catch (Exception e)
                    {
                        mylog.WriteEntry("Uninstall replicator error:" + e.ToString());

                    }
                    //Unload Endusr and Connector
                    AveService.UninstallEndUserItemRestore("DocAveEndUserItemRestore.wsp", GetParameter.installpath() + "\\bin\\DeploymentFiles\\", AgentUninstall.myLog);
                    // The two connector solutions and the archiver feature solution are removed
                    // last, each from its own deployment folder.
                    AveService.UninstallWSP("RalmeNoSPFileConnector.wsp", GetParameter.installpath() + "\\bin\\Connector\\", true, AgentUninstall.myLog);
                    AveService.UninstallWSP("RalmeNoSPMediaConnector.wsp", GetParameter.installpath() + "\\bin\\Connector\\", true, AgentUninstall.myLog);
                    AveService.UninstallWSP("ralmeno_defineimportancyarchiver.wsp", GetParameter.installpath() + "\\bin\\SP2007Feature\\", true, AgentUninstall.myLog);
                }
            }
        }

        /// <summary>
        /// Removes the product registry entries and the uninstall entry. The Shell Folders read
        /// just below is outside the try, so a missing key or value throws to Uninstall's outer
        /// catch and skips all registry cleanup.
        /// </summary>
        public void DeleteRegedit()
        {
            RegistryKey hklmAll = Registry.LocalMachine;
            RegistryKey subregprogram = hklmAll.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders");
            string programbuttom = subregprogram.GetValue("Common Programs").ToString();

            string desktopfile = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            RegistryKey hklm = Registry.LocalMachine;
            // If an installpath value is still present, the product key is kept and only the path
            // value and ArchAudit are removed; otherwise the whole product key tree is deleted.
            bool isNotDelete = false;
            try
            {
                // Opened writable so that values can be deleted; a missing key gives null, and the
                // NullReferenceException skips the rest of this method.
                RegistryKey hksubm = hklm.OpenSubKey("Software\\ralmeno\\DocAve5", true);
                if (hksubm.GetValue("path") != null)
                {
                    hksubm.DeleteValue("path");
                }
                if (hksubm.GetValue("installpath") != null)
                {
                    isNotDelete = true;
                }
                #region Remove Archiver Audit Reg
                try
                {
                    RegistryKey hklmArch = Registry.LocalMachine;
                    if (hklmArch.OpenSubKey("Software\\ralmeno\\DocAve5\\ArchAudit") != null)
                    {
                        // Passing false means a missing subkey does not throw.
                        hklmArch.DeleteSubKey("Software\\ralmeno\\DocAve5\\ArchAudit", false);
                    }
                    hklmArch.Close();
                }
                catch (Exception)
                {
                    mylog.WriteEntry("Failed to delete ArchAudit registry.", EventLogEntryType.Error);
                }
                #endregion Remove Archiver Audit Reg
                if (!isNotDelete)
                {
                    hklm.DeleteSubKeyTree("Software\\ralmeno\\DocAve5", false);
                }

                RegistryKey rkUninstall = hklmAll.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);

                if (rkUninstall != null)
                {
                    // With the default argument, DeleteSubKey throws ArgumentException if the
                    // entry is missing; that exception is caught and logged below.
                    rkUninstall.DeleteSubKey("DocAve5Agent");
                }
            }
            catch (Exception e)
            {
                mylog.WriteEntry("Failed to delete registry." + e.Message, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Recursively empties a folder. Files not on the keep-list are deleted, and folders not on
        /// it are entered; a listed folder is skipped whole, and folders themselves are never
        /// removed. Paths are compared with all separators stripped, case-sensitively:
        /// "C:\p\bin\a.dll" becomes "C:pbina.dll".
        /// </summary>
        public void DeleteFiles(FileSystemInfo info)
        {
            if (!info.Exists)
                return;
            DirectoryInfo dir = info as DirectoryInfo;
            //如果是文件则直接返回，函数停止递归
            if (dir == null)
                return;
            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                file = files[i] as FileInfo;
                if (file != null)//返回文件
                {
                    // Delete failures, for example a locked or read-only file, are ignored, and
                    // the file stays in place.
                    if (!filecollection.Contains(file.FullName.Replace("\\", string.Empty).Replace("/", string.Empty)))
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch { }

                        this.filenum++;
                    }
                }
                else if (!filecollection.Contains(files[i].FullName.Replace("\\", string.Empty).Replace("/", string.Empty)))
                {
                    DeleteFiles(files[i]); //返回文件夹，递归
                }


            }
        }

        /// <summary>
        /// Builds the keep-lists from temp\file.ini under GetParameter.path, one path per line
        /// relative to that folder. Example: with path "D:\data\", line "cfg\a.xml" is stored as
        /// "D:\data\cfg\a.xml" and as the key "D:datacfga.xml". Line "logs\" goes only into
        /// filecollection, as "D:datalogs", which matches the stripped FullName of the folder
        /// D:\data\logs.
        /// </summary>
        public void GetFileCollection()
        {
            dataFileCollection.Clear();
            filecollection.Clear();
            try
            {

                string supportPath = GetParameter.path;
                string tempFilelocation = supportPath + "temp\\file.ini";
                // A missing file.ini leaves both lists empty, so DeleteFiles then removes every
                // file it can.
                if (File.Exists(tempFilelocation))
                {
                    string currentFile;
                    StreamReader sr = File.OpenText(tempFilelocation);
                    while ((currentFile = sr.ReadLine()) != null)
                    {
                        currentFile = supportPath + currentFile;
                        // Lines ending with a backslash name folders and are left out of
                        // dataFileCollection, but still go on the keep-list.
                        if (!currentFile.EndsWith("\\"))
                        {
                            dataFileCollection.Add(currentFile);
                        }
                        String temp = currentFile.Replace("\\", string.Empty).Replace("/", string.Empty);
                        filecollection.Add(temp);

                    }
                    sr.Close();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears the SharePoint farm's external binary store class id through reflection, resets
        /// IIS and restarts the SharePoint timer service. The reflection part is outside any try,
        /// so its exceptions reach the caller; the IIS and timer steps log their own failures.
        /// </summary>
        private void UninstallBlobCom()
        {
            string envPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
            string dllPath = envPath + "\\Microsoft Shared\\Web Server Extensions\\12\\ISAPI\\Microsoft.SharePoint.dll";
            if (File.Exists(dllPath))
            {
                Assembly assembly = Assembly.LoadFile(dllPath);
                object oFarm = assembly.CreateInstance("Microsoft.SharePoint.Administration.SPFarm");
                Type t = assembly.GetType("Microsoft.SharePoint.Administration.SPFarm");
                // Reads the static SPFarm.Local property to get the local farm object.
                object localFarmObj = t.InvokeMember(
                    "Local",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty,
                    null,
                    oFarm,
                    null,
                    CultureInfo.InvariantCulture);
                Type localFarmType = localFarmObj.GetType();
                PropertyInfo txProxyProperty = localFarmType.GetProperty("ExternalBinaryStoreClassId");
                txProxyProperty.GetValue(localFarmObj, null);
                // Guid.Empty clears the store registration; Update(false) then saves the change to
                // the farm.
                txProxyProperty.SetValue(localFarmObj, System.Guid.Empty, null);
                Type[] methodParmsType = new Type[]
            {
                typeof(bool)
            };
                MethodInfo getFarmMethod = localFarmType.GetMethod("Update", methodParmsType);
                object[] parameter = new object[]
            {
                false
            };
                getFarmMethod.Invoke(localFarmObj, parameter);
            }
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "iisreset.exe";
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process iisReset = Process.Start(startInfo);
                iisReset.WaitForExit();
            }
            catch (Exception e)
            {
                mylog.WriteEntry("Reset IIS error:" + e.Message);
            }
            try
            {
                // Stop throws if the service is not running, which also skips Start; both waits
                // have no timeout.
                ServiceController serv = new ServiceController("Windows SharePoint Services Timer");
                serv.Stop();
                serv.WaitForStatus(ServiceControllerStatus.Stopped);
                serv.Start();
                serv.WaitForStatus(ServiceControllerStatus.Running);
            }
            catch (Exception e)
            {
                mylog.WriteEntry("RestartTimerService error:" + e.Message);
            }
            mylog.WriteEntry("Unregister BlobCom succeed!");
        }

        /// <summary>
        /// Deletes the data folder recursively. If that fails, it waits three seconds, runs a
        /// garbage collection and tries once more; a second failure is only logged.
        /// </summary>
        private void del()
        {
            try
            {
                if (Directory.Exists(GetParameter.path))
                {
                    Directory.Delete(GetParameter.path, true);
                }
            }
            catch
            {
                Thread.Sleep(3000);
                try
                {
                    GC.Collect();
                    if (Directory.Exists(GetParameter.path))
                    {
                        Directory.Delete(GetParameter.path, true);
                    }
                }
                catch (Exception e1)
                {
                    mylog.WriteEntry(e1.Message, EventLogEntryType.Error);

                }
            }
        }

        /// <summary>
        /// Marks the result as failed and saves it at once, so a later failure still leaves a
        /// record. Each call overwrites errMessage, so only the latest message is kept. The root is
        /// recreated if the document was never loaded.
        /// </summary>
        private void SaveErrortoResult(string errorMsg)
        {
            if (xDoc.DocumentElement == null)
            {
                xDoc.LoadXml("<RemoteInstall error=\"false\" errMessage=\"\"/>");
            }
            XmlElement xe = xDoc.DocumentElement;
            xe.SetAttribute("error", "true");
            xe.SetAttribute("errMessage", errorMsg);
            xDoc.Save(location + "result.xml");
        }
    }
}
