/*
 * Uninstalls components by running external command-line tools as hidden child processes and
 * blocking until each exits: the SharePoint stsadm tool retracts and optionally deletes solution
 * packages, iisreset restarts IIS, and helper executables under the install path handle the site
 * bin, blob storage and RBS. Each public method catches every exception and logs it instead of
 * throwing, so a failed step never stops the caller's sequence. Messages come from the resource
 * table Form1.log, keyed by code and AgentUninstall.culture, and most go to the shared
 * AgentUninstall.myLog. Where a solution is both retracted and deleted, deletion starts only after
 * the retract process has exited.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.ServiceProcess;
using Microsoft.Win32;

namespace ElbeTix
{
    public class AveService
    {
        /// <summary>
        /// Wraps a value in double quotes for a command line: it strips embedded quotes and trims
        /// trailing backslashes, since a backslash before the closing quote would escape it. For
        /// example, C:\Ave\ becomes "C:\Ave" and My "Part" becomes "My Part"; null yields an empty
        /// quoted pair.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            return "\"" + value.Replace("\"", "").TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Retracts the named solution from all content URLs with stsadm, then deletes it when
        /// isdelete is true. The stsadm path picks hive 14 when AgentUninstall.FlagSP10 is set and
        /// hive 12 otherwise.
        /// </summary>
        public static void UninstallAveMiningWebpart(string WebPartName, string regPath, bool isdelete, AveLogger el)
        {
            try
            {
                // Changes the process-wide current directory; if this folder does not exist, the
                // call throws, no stsadm command runs and L0078 is logged.
                Directory.SetCurrentDirectory(regPath + "\\bin\\SP2007UserClustering\\Config\\");
                string commonProgramFilesPath = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
                string psstr2 = null;
                string psFile = null;
                if (AgentUninstall.FlagSP10)
                {
                    psFile = commonProgramFilesPath + @"\Microsoft Shared\web server extensions\14\BIN\STSADM.EXE";
                }
                else
                {
                    psFile = commonProgramFilesPath + @"\Microsoft Shared\web server extensions\12\BIN\STSADM.EXE";
                }
                // With WebPartName Mining.wsp the arguments become -o retractsolution -local
                // -allcontenturls -name "Mining.wsp".
                psstr2 = " -o retractsolution -local -allcontenturls -name " + QuoteArgument(WebPartName);

                Process proc = new Process();
                proc.StartInfo.Arguments = psstr2;
                proc.StartInfo.FileName = psFile;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                if (proc != null)
                {
                    // WaitForExit has no timeout, so a stalled stsadm blocks this thread
                    // indefinitely; the delete below must not start while the retract is still
                    // running.
                    proc.WaitForExit();
                    proc.Close();
                }
                if (isdelete)
                {
                    string psstr3 = " -o deletesolution -name " + QuoteArgument(WebPartName);
                    Process proc2 = new Process();
                    proc2.StartInfo.Arguments = psstr3;
                    proc2.StartInfo.FileName = psFile;
                    proc2.StartInfo.CreateNoWindow = true;
                    proc2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc2.Start();
                    if (proc2 != null)
                    {
                        proc2.WaitForExit();
                        proc2.Close();
                    }
                }
                // ExitCode is never read, so L0077 is logged once both commands return, whatever
                // stsadm reported.
                AgentUninstall.myLog.Info(Form1.log.GetString("L0077", AgentUninstall.culture));
            }
            catch (Exception e)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0078", AgentUninstall.culture), e);
            }
        }

        /// <summary>
        /// Runs iisreset, which stops and restarts IIS, and waits for it to finish; L0019 is logged
        /// on return and L0021 if the process cannot be started.
        /// </summary>
        public static void ResetIIS(AveLogger el)
        {
            try
            {
                Process reset = new Process();
                reset.StartInfo.FileName = "iisreset";
                reset.StartInfo.UseShellExecute = false;
                reset.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                reset.StartInfo.CreateNoWindow = true;
                reset.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                reset.Start();
                reset.WaitForExit();
                reset.Dispose();
                AgentUninstall.myLog.Info(Form1.log.GetString("L0019", AgentUninstall.culture));
            }
            catch (Exception ex)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0021", AgentUninstall.culture), ex);
               
            }
        }
        /// <summary>
        /// Same retract-then-optional-delete sequence as UninstallAveMiningWebpart, but regPath
        /// itself becomes the current directory and the stsadm path is always the hive 12 one. Log
        /// messages append WebPartName.
        /// </summary>
        public static void UninstallWSP(string WebPartName, string regPath, bool isdelete, AveLogger el)
        {
            try
            {
                Directory.SetCurrentDirectory(regPath);
                string commonProgramFilesPath = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
                string psFile = commonProgramFilesPath + @"\Microsoft Shared\web server extensions\12\BIN\STSADM.EXE";
                string psstr = "-o retractsolution -local -allcontenturls -name " + QuoteArgument(WebPartName);
                Process proc = new Process();
                proc.StartInfo.FileName = psFile;
                proc.StartInfo.Arguments = psstr;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                if (proc != null)
                {
                    proc.WaitForExit();
                    proc.Close();
                }
                if (isdelete)
                {
                    string psstr2 = "-o deletesolution -name " + QuoteArgument(WebPartName);
                    Process proc2 = new Process();
                    proc2.StartInfo.FileName = psFile;
                    proc2.StartInfo.Arguments = psstr2;
                    proc2.StartInfo.CreateNoWindow = true;
                    proc2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc2.Start();
                    if (proc2 != null)
                    {
                        proc2.WaitForExit();
                        proc2.Close();
                    }
                }
                AgentUninstall.myLog.Info(Form1.log.GetString("L0079", AgentUninstall.culture) + WebPartName);
            }
            catch (Exception e)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0080", AgentUninstall.culture) + WebPartName, e);

            }
        }

        /// <summary>
        /// uninstall global-deploy feature
        /// </summary>
        public static void UninstallGlobalWSP(string WebPartName, string regPath, bool isdelete, AveLogger el)
        {
            try
            {
                Directory.SetCurrentDirectory(regPath);
                string commonProgramFilesPath = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
                string psFile = commonProgramFilesPath + @"\Microsoft Shared\web server extensions\12\BIN\STSADM.EXE";
                // Unlike the other retract calls this omits -allcontenturls, as a globally
                // deployed solution is not bound to content URLs.
                string psstr = "-o retractsolution -local -name " + QuoteArgument(WebPartName);
                Process proc = new Process();
                proc.StartInfo.FileName = psFile;
                proc.StartInfo.Arguments = psstr;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                if (proc != null)
                {
                    proc.WaitForExit();
                    proc.Close();
                }
                if (isdelete)
                {
                    string psstr2 = "-o deletesolution -name " + QuoteArgument(WebPartName);
                    Process proc2 = new Process();
                    proc2.StartInfo.FileName = psFile;
                    proc2.StartInfo.Arguments = psstr2;
                    proc2.StartInfo.CreateNoWindow = true;
                    proc2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc2.Start();
                    if (proc2 != null)
                    {
                        proc2.WaitForExit();
                        proc2.Close();
                    }
                }
                AgentUninstall.myLog.Info(Form1.log.GetString("L0079", AgentUninstall.culture) + WebPartName);
            }
            catch (Exception e)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0080", AgentUninstall.culture) + WebPartName, e);

            }
            
        }
        /// <summary>
        /// Always retracts and then deletes the solution; there is no isdelete switch here.
        /// </summary>
        public static void UninstallEndUserItemRestore(string WebPartName, string regPath, AveLogger el)
        {
            try
            {
                Directory.SetCurrentDirectory(regPath);
                string commonProgramFilesPath = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
                string psFile = commonProgramFilesPath + @"\Microsoft Shared\web server extensions\12\BIN\STSADM.EXE";
                string psstr = "-o retractsolution -local -allcontenturls -name " + QuoteArgument(WebPartName);
                Process proc = new Process();
                proc.StartInfo.FileName = psFile;
                proc.StartInfo.Arguments = psstr;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                if (proc != null)
                {
                    proc.WaitForExit();
                    proc.Close();
                }
                string psstr2 = "-o deletesolution -name " + QuoteArgument(WebPartName);
                Process proc2 = new Process();
                proc2.StartInfo.FileName = psFile;
                proc2.StartInfo.Arguments = psstr2;
                proc2.StartInfo.CreateNoWindow = true;
                proc2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc2.Start();
                if (proc2 != null)
                {
                    proc2.WaitForExit();
                    proc2.Close();
                }
                AgentUninstall.myLog.Info(Form1.log.GetString("L0079", AgentUninstall.culture) + WebPartName);
            }
            catch (Exception e)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0080", AgentUninstall.culture) + WebPartName, e);
            }

        }
        /// <summary>
        /// Removes an assembly from the GAC by its file path. The path is joined as regPath +
        /// "bin\" + name + ".dll", so regPath must end in a backslash: C:\Ave\ with Foo gives
        /// C:\Ave\bin\Foo.dll. This method logs through el rather than AgentUninstall.myLog.
        /// </summary>
        public static void UninstallGACDll(string GACFileName, string regPath, AveLogger el)
        {
            try
            {
                AveGAC1Util gacUtil = new AveGAC1Util();
                gacUtil.RemoveAssembly(regPath + "bin\\" + GACFileName + ".dll");
                el.Info(Form1.log.GetString("L0081", AgentUninstall.culture) + GACFileName);
            }
            catch (Exception e)
            {
                el.Error(Form1.log.GetString("L0082", AgentUninstall.culture) + GACFileName, e);
            }
        }

        /// <summary>
        /// Same as UninstallGACDll except regPath is the folder holding the DLL itself, with no bin
        /// segment added; regPath still needs its trailing backslash.
        /// </summary>
        public static void UninstallSiteBinGACDll(string GACFileName, string regPath, AveLogger el)
        {
            try
            {
                AveGAC1Util gacUtil = new AveGAC1Util();
                gacUtil.RemoveAssembly(regPath + GACFileName + ".dll");
                el.Info(Form1.log.GetString("L0081", AgentUninstall.culture) + GACFileName);
            }
            catch (Exception e)
            {
                el.Error(Form1.log.GetString("L0082", AgentUninstall.culture) + GACFileName, e);
            }
        }

        /// <summary>
        /// Returns the first line of the file at path as text, without parsing it as a number. The
        /// result is null when the file is missing, empty (ReadLine returns null at end of file) or
        /// unreadable.
        /// </summary>
        public static string GetServicePid(string path)
        {
            string ProcID = null;
            try
            {
                if (File.Exists(path))
                {

                    StreamReader tmpReader = null;

                    try
                    {
                        // Read errors are swallowed by the empty catch below, leaving ProcID null;
                        // the finally still closes the reader if it was opened.
                        tmpReader = new StreamReader(path, Encoding.UTF8);
                        ProcID = tmpReader.ReadLine();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (tmpReader != null)

                            tmpReader.Close();
                    }

                }
                return ProcID;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a PID file exactly as GetServicePid does: first line or null.
        /// </summary>
        public static string GetBrowserPid(string path)
        {
            string ProcID = null;
            try
            {
                if (File.Exists(path))
                {

                    StreamReader tmpReader = null;

                    try
                    {
                        tmpReader = new StreamReader(path, Encoding.UTF8);
                        ProcID = tmpReader.ReadLine();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (tmpReader != null)

                            tmpReader.Close();
                    }

                }
                return ProcID;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Uninstall the SiteBin for browser access
        /// </summary>
        public static void UninstallSiteBin(string path, string uninstall, AveLogger el)
        {
            try
            {
                Process p = new Process();
                // Start the process.
                if (path.EndsWith("\\"))
                {
                    // Removes one trailing backslash so the exe path does not get a doubled
                    // separator: C:\Ave\ gives C:\Ave\bin\DocAveSiteBinSetting.exe. QuoteArgument
                    // later trims any further trailing backslashes from the argument.
                    path = path.Substring(0, path.Length - 1);
                }
                p.StartInfo.FileName = path + "\\bin\\DocAveSiteBinSetting.exe";
                p.StartInfo.Arguments = QuoteArgument(path) + " " + QuoteArgument(uninstall);
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();

                // Wait for the process to end.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0083", AgentUninstall.culture), ex);
            }
        }
        /// <summary>
        /// BlobCom process use command 
        /// </summary>
        public static void BlobCom(string argstr, AveLogger el)
        {
            try
            {
                Process p = new Process();
                // Start the process.

                if (AgentUninstall.FlagSP10)
                {
                    // installpath() is joined to "bin\" with no separator, so this forms a valid
                    // path only when it ends in a backslash.
                    p.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAve.SP2010.Storage.Assist.exe";
                }
                else
                {
                    p.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveBlobComInstall.exe";
                }
                // argstr is joined to the quoted install path with no space between them, so
                // argstr must end with a separator: -u with a trailing space and C:\Ave\ give -u
                // "C:\Ave".
                p.StartInfo.Arguments = argstr + QuoteArgument(GetParameter.installpath());
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();

                // Wait for the process to end.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0084", AgentUninstall.culture), ex);
            }
        }

        /// <summary>
        /// RBS install process use command 
        /// </summary>
        public static void RBSInstall(string argstr, AveLogger el)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAve.SP2010.Storage.RBSInstall.exe";
                // argstr is passed verbatim without QuoteArgument, so any path with spaces must
                // already be quoted by the caller.
                p.StartInfo.Arguments = argstr;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();

                // Wait for the process to end.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0089", AgentUninstall.culture), ex);
            }
        }
    }
}
