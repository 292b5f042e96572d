/*
 * Supports uninstalling an agent: it reads the install folder from the registry, then loads and
 * saves several XML config files beneath it, runs stsadm.exe, ends the agent's processes, maps a
 * network share and sends a framed removal notice to a manager over TCP or SSL. All members are
 * static and share the install path and three XmlDocument fields, so a ReadX call must load a
 * document before the matching save writes it back. Most methods catch their own exceptions and
 * either log them or return an empty result, so callers rarely see a failure.
 */
namespace ElbeTix
{
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.IO;
    using System.Management;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    public class GetParameter
    {
        /// <summary>
        /// Static fields start in textual order when the class is first used, so this list of
        /// services is a snapshot from that moment. Services added or removed later are not seen by
        /// IsInstalled.
        /// </summary>
        public static ServiceController[] myServicesArray = ServiceController.GetServices();
        /// <summary>
        /// Shared by Readdocave and docsave. The save writes whatever this instance holds at that
        /// point.
        /// </summary>
        public static XmlDocument doc = new XmlDocument();
        /// <summary>
        /// Filled by ReadTomcatXml and written back by doctomcatsave.
        /// </summary>
        public static XmlDocument doctomcat = new XmlDocument();
        /// <summary>
        /// Filled by ReadWasCEXml and written back by docwascesave.
        /// </summary>
        public static XmlDocument docwasce = new XmlDocument();
        /// <summary>
        /// Set once from the registry when the class starts up. It is the empty string if the key
        /// or value is missing, and then every path built from it is relative.
        /// </summary>
        public static string path = installpath();

        /// <summary>
        /// Returns true only when the product's registry key has a direct subkey named exactly
        /// "ArchAudit". A missing key gives false, and so does any exception.
        /// </summary>
        public static bool HasArchiver()
        {
            bool status;
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                // The key is opened for writing, so a caller without write access gets an
                // exception, and the catch turns it into false.
                RegistryKey key = localMachine.OpenSubKey(@"Software\ralmeno\DocAve5\", true);
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        if (name == "ArchAudit")
                        {
                            return true;
                        }
                    }
                    status = false;
                }
                else
                {
                    status = false;
                }
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Loads the server.xml file under the Tomcat folder into doctomcat and returns its root
        /// element. It returns null if the load fails for any reason.
        /// </summary>
        public static XmlElement ReadTomcatXml()
        {
            XmlElement documentElement = null;
            try
            {
                doctomcat.Load(path + @"\Tomcat\conf\server.xml");
                documentElement = doctomcat.DocumentElement;
            }
            catch (Exception)
            {
            }
            return documentElement;
        }

        /// <summary>
        /// Unlike ReadTomcatXml, this has no try block, so a missing or malformed config.xml throws
        /// to the caller.
        /// </summary>
        public static XmlElement ReadWasCEXml()
        {
            docwasce.Load(path + @"\WasCE\var\config\config.xml");
            XmlElement documentElement = docwasce.DocumentElement;
            return documentElement;
        }

        /// <summary>
        /// Runs stsadm with the copyappbincontent operation from the 14 or 12 BIN folder, chosen by
        /// AgentUninstall.FlagSP10, and waits for it to finish. Errors go to AgentUninstall.myLog,
        /// not to the mylog parameter.
        /// </summary>
        public static void UninstallMapp(AveLogger mylog)
        {
            try
            {
                string environmentVariable = Environment.GetEnvironmentVariable("CommonProgramFiles");
                string arguments = " -o copyappbincontent";
                ProcessStartInfo info = new ProcessStartInfo();
                // The file name below is a bare "stsadm.exe", and it is found through the process
                // working directory. That is why the current directory must be set before
                // Process.Start.
                if (AgentUninstall.FlagSP10)
                {
                    // This changes the current directory for the whole process, and it stays
                    // changed after the method returns.
                    Environment.CurrentDirectory = environmentVariable + @"\Microsoft Shared\web server extensions\14\BIN";
                }
                else
                {
                    Environment.CurrentDirectory = environmentVariable + @"\Microsoft Shared\web server extensions\12\BIN";
                }
                info.CreateNoWindow = true;
                info.FileName = "stsadm.exe";
                info.Arguments = arguments;
                // Output, error and input are redirected but never read. The exit code is also
                // never checked, so a failing stsadm run looks the same as a successful one.
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.RedirectStandardInput = true;
                info.UseShellExecute = false;
                Process process = Process.Start(info);
                process.WaitForExit();
                process.Close();
            }
            catch (Exception exception)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0001", AgentUninstall.culture), exception);
            }
        }

        /// <summary>
        /// Same launch steps as UninstallMapp, but the operation is uninstallfeature with the
        /// relative file name AveUpload\Feature.xml. Any exception, including one from a failed
        /// start, is logged with message L0067.
        /// </summary>
        public static void UninstallFeature(AveLogger mylog)
        {
            try
            {
                string environmentVariable = Environment.GetEnvironmentVariable("CommonProgramFiles");
                string featureFile = @"AveUpload\Feature.xml";
                string arguments = " -o uninstallfeature -filename " + featureFile;
                ProcessStartInfo info = new ProcessStartInfo();
                if (AgentUninstall.FlagSP10)
                {
                    Environment.CurrentDirectory = environmentVariable + @"\Microsoft Shared\web server extensions\14\BIN";
                }
                else
                {
                    Environment.CurrentDirectory = environmentVariable + @"\Microsoft Shared\web server extensions\12\BIN";
                }
                info.CreateNoWindow = true;
                info.FileName = "stsadm.exe";
                info.Arguments = arguments;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.RedirectStandardInput = true;
                info.UseShellExecute = false;
                Process process = Process.Start(info);
                if (process == null)
                {
                    AgentUninstall.myLog.Info(Form1.log.GetString("L0066", AgentUninstall.culture));
                }
                process.WaitForExit();
                process.Close();
            }
            catch (Exception exception)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0067", AgentUninstall.culture), exception);
            }
        }

        /// <summary>
        /// Loads data\VCEnv.cfg under the install path into the shared doc and returns its root. It
        /// returns null if the load fails, and doc may then still hold earlier content.
        /// </summary>
        public static XmlNode Readdocave()
        {
            XmlNode documentElement = null;
            try
            {
                doc.Load(path + @"\data\VCEnv.cfg");
                documentElement = doc.DocumentElement;
            }
            catch (Exception)
            {
            }
            return documentElement;
        }

        /// <summary>
        /// Reads the "path" value of the product's key under HKEY_LOCAL_MACHINE. If the key is
        /// missing the method returns "". If the value is missing, ToString on null throws and the
        /// catch also leaves "".
        /// </summary>
        public static string installpath()
        {
            string installPath = "";
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey key = localMachine.OpenSubKey(@"Software\ralmeno\DocAve5");
                if (key != null)
                {
                    installPath = key.GetValue("path").ToString();
                }
            }
            catch (Exception)
            {
            }
            return installPath;
        }

        /// <summary>
        /// Compares the name against the ServiceName of each service in the startup snapshot, with
        /// an exact and case-sensitive match. It does not query the machine again.
        /// </summary>
        public static bool IsInstalled(string service)
        {
            bool status;
            try
            {
                foreach (ServiceController controller in myServicesArray)
                {
                    if (controller.ServiceName == service)
                    {
                        return true;
                    }
                }
                status = false;
            }
            catch
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Writes doc back to VCEnv.cfg. Call it after Readdocave has loaded the file. A failed
        /// save is written to the given event log and is not thrown.
        /// </summary>
        public static void docsave(EventLog mylog)
        {
            try
            {
                doc.Save(path + @"\data\VCEnv.cfg");
            }
            catch (Exception exception)
            {
                mylog.WriteEntry("docsave save" + exception.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Encrypts the text with DES, using the ASCII bytes of sKey as both key and IV, and
        /// returns the result as uppercase hex with two characters per byte. A key whose byte
        /// length DES rejects throws when it is set, and the method then returns "". The padding
        /// fills the last 8-byte block, so a 5-byte input becomes 8 bytes, or 16 hex characters.
        /// </summary>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                System.Security.Cryptography.DESCryptoServiceProvider provider = new System.Security.Cryptography.DESCryptoServiceProvider();
                // The plain text is turned into bytes with the machine's default ANSI code page,
                // not UTF-8. The same text can therefore give different ciphertext on machines
                // with different code pages.
                byte[] buffer = Encoding.Default.GetBytes(pToEncrypt);
                provider.Key = Encoding.ASCII.GetBytes(sKey);
                provider.IV = Encoding.ASCII.GetBytes(sKey);
                MemoryStream memoryStream = new MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, provider.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(buffer, 0, buffer.Length);
                // Needed so that the final padded block is written to memoryStream before its
                // bytes are read below.
                cryptoStream.FlushFinalBlock();
                foreach (byte b in memoryStream.ToArray())
                {
                    builder.AppendFormat("{0:X2}", b);
                }
            }
            catch (Exception)
            {
            }
            return builder.ToString();
        }

        /// <summary>
        /// Waits one second, then opens the event log source key for writing and sets Retention and
        /// MaxSize. If the key is missing, SetValue on null throws, and that error is swallowed
        /// along with all others.
        /// </summary>
        public static void ChangeRalmeNoEventLog()
        {
            try
            {
                Thread.Sleep(1000);
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey key = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\RalmeNo", true);
                key.SetValue("Retention", 0);
                key.SetValue("MaxSize", 0x400000);
                key.Close();
                localMachine.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has no try block, so a failed save throws to the caller.
        /// </summary>
        public static void doctomcatsave()
        {
            doctomcat.Save(path + @"\Tomcat\conf\server.xml");
        }

        public static void docwascesave()
        {
            docwasce.Save(path + @"\WasCE\var\config\config.xml");
        }

        /// <summary>
        /// Returns true when every character is a Unicode number, so an empty string gives true.
        /// char.IsNumber also accepts non-ASCII digits and numeric symbols, so a true result does
        /// not mean int.Parse will succeed. A null argument throws.
        /// </summary>
        public static bool IsNum(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                if (!char.IsNumber(str, i))
                {
                    return false;
                }
            }
            return true;
        }

        [DllImport("mpr.dll")]
        public static extern int WNetAddConnection2W([MarshalAs(UnmanagedType.LPArray)] NETRESOURCEW[] lpNetResource, [MarshalAs(UnmanagedType.LPWStr)] string lpPassword, [MarshalAs(UnmanagedType.LPWStr)] string UserName, int dwFlags);
        /// <summary>
        /// Connects to the UNC path with the given credentials and returns the Win32 result code of
        /// WNetAddConnection2W, where 0 means success. Because no local name is given, no drive
        /// letter is assigned.
        /// </summary>
        public static int SetupNetShare(string remotepath, string username, string password)
        {
            NETRESOURCEW[] resource = new NETRESOURCEW[1];
            resource[0] = new NETRESOURCEW();
            // 1 is the disk resource type in the NETRESOURCE structure.
            resource[0].dwType = 1;
            // With flag value 1, the connection is remembered in the user profile.
            int dwFlags = 1;
            resource[0].lpLocalName = null;
            resource[0].lpRemoteName = remotepath;
            resource[0].lpProvider = null;
            // Prints the structure with NETRESOURCEW.ToString, so the console shows the remote
            // path that was requested.
            Console.WriteLine(resource[0]);
            return WNetAddConnection2W(resource, password, username, dwFlags);
        }

        /// <summary>
        /// Reads the agent version, builds a type 68 XML request and sends it once in a
        /// 16-byte-header frame over plain TCP or SSL, depending on ssltype. It makes up to three
        /// tries, one second apart.
        /// </summary>
        public static void SendMessageToManager(string ServerName, string ServerPort, string hostname, string fullhostname, string clientport07, string type, string ssltype, string IsRemove, AveLogger mylog)
        {
            // Kept when version.txt is missing or cannot be read. If the file is empty, ReadLine
            // returns null, and the version attribute ends up empty.
            string version = "1.0.0.0";
            StreamReader reader;
            try
            {
                if (File.Exists(path + @"\data\version.txt"))
                {
                    reader = null;
                    try
                    {
                        reader = new StreamReader(path + @"\data\version.txt", Encoding.UTF8);
                        version = reader.ReadLine();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                    }
                }
            }
            catch
            {
            }
            // Built by plain concatenation, so every argument goes into an attribute value as it
            // is given.
            string request = "<Request type=\"68\" ><AgentInfo host=\"" + hostname + "\" hostFullName=\"" + fullhostname + "\" agentName=\"" + hostname + "\" agentAddress=\"" + fullhostname + "\" version=\"" + version + "\" port=\"" + clientport07 + "\" type=\"" + type + "\" IsRemoveData=\"" + IsRemove + "\" /></Request>";
            int tries = 3;
            while (tries > 0)
            {
                tries--;
                try
                {
                    SslStream sslStream = null;
                    NetworkStream networkStream = null;
                    TcpClient client = null;
                    // ssltype picks the transport. "DocAveSSL" uses a client certificate from
                    // docave.pfx, "UserSSL" uses server.cer, and "DocAve" uses a plain TcpClient.
                    // Any other value leaves both streams null, and the write below then fails
                    // inside the inner try.
                    if (ssltype == "DocAveSSL")
                    {
                        sslStream = SocketUtil.GetDocAveSSL(ServerName, int.Parse(ServerPort), path + "/data/docave.pfx", "CERTIFICATE_PASSWORD_PLACEHOLDER");
                        sslStream.ReadTimeout = 15000;
                        sslStream.WriteTimeout = 30000;
                    }
                    else if (ssltype == "UserSSL")
                    {
                        sslStream = SocketUtil.GetUserSSL(ServerName, int.Parse(ServerPort), path + "/data/server.cer");
                        sslStream.ReadTimeout = 15000;
                        sslStream.WriteTimeout = 30000;
                    }
                    else if (ssltype == "DocAve")
                    {
                        client = new TcpClient(ServerName, int.Parse(ServerPort));
                        client.ReceiveTimeout = 15000;
                        client.SendTimeout = 30000;
                        networkStream = client.GetStream();
                    }
                    // Frame layout: a 16-byte header, then the UTF-8 request. Bytes 2-3 and 8-15
                    // stay zero.
                    byte[] buffer = new byte[16 + request.Length];
                    buffer[0] = 80;
                    buffer[1] = 0;
                    int length = request.Length;
                    // The length goes into bytes 4-7 with the most significant byte first. For
                    // example, 300 = 0x0000012C gives bytes 0, 0, 1, 44.
                    buffer[4] = (byte)((length >> 24) & 0xff);
                    buffer[5] = (byte)((length >> 16) & 0xff);
                    buffer[6] = (byte)((length >> 8) & 0xff);
                    buffer[7] = (byte)(length & 0xff);
                    Encoding.UTF8.GetBytes(request, 0, request.Length, buffer, 16);
                    // A write failure is logged here and does not lead to another try. Only
                    // exceptions from connecting or building the frame reach the outer catch,
                    // which retries.
                    try
                    {
                        AgentUninstall.myLog.Info(Form1.log.GetString("L0068", AgentUninstall.culture));
                        if (ssltype == "DocAve")
                        {
                            networkStream.Write(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            sslStream.Write(buffer, 0, buffer.Length);
                        }
                        AgentUninstall.myLog.Info(Form1.log.GetString("L0069", AgentUninstall.culture));
                    }
                    catch (Exception)
                    {
                        AgentUninstall.myLog.Info(Form1.log.GetString("L0070", AgentUninstall.culture));
                    }
                    // Streams and the client are closed only when no exception escapes the block
                    // above. If connecting throws, nothing opened so far is closed here.
                    if (networkStream != null)
                    {
                        networkStream.Close();
                    }
                    if (client != null)
                    {
                        client.Close();
                    }
                    if (sslStream != null)
                    {
                        sslStream.Close();
                    }
                }
                catch (Exception exception)
                {
                    // tries has already been decremented, so the first failure reports 2 and the
                    // last reports 0.
                    AgentUninstall.myLog.Error(Form1.log.GetString("L0070", AgentUninstall.culture) + tries.ToString() + Form1.log.GetString("L0071", AgentUninstall.culture), exception);
                    Thread.Sleep(1000);
                    continue;
                }
                // Reached after a connection succeeds, whether or not the write succeeded, so the
                // message is sent at most once.
                break;
            }
        }

        /// <summary>
        /// Ends every running process whose image name matches the file name of any .exe under
        /// InstallPath, in any subfolder, using WMI Win32_Process.Terminate.
        /// </summary>
        public static void StopProcesses(string InstallPath)
        {
            ArrayList list = new ArrayList();
            ManagementObject o = null;
            try
            {
                foreach (string exePath in Directory.GetFiles(InstallPath, "*.exe", SearchOption.AllDirectories))
                {
                    try
                    {
                        // Keeps the part after the last backslash, so C:\A\bin\x.exe becomes
                        // x.exe. That matches the Win32_Process Name, which includes the
                        // extension.
                        list.Add(exePath.Substring(exePath.LastIndexOf(@"\") + 1));
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                AgentUninstall.myLog.Error("get all exes error: " + exception.ToString());
            }
            try
            {
                int result;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Process");
                foreach (ManagementObject process in searcher.Get())
                {
                    try
                    {
                        foreach (string exeName in list)
                        {
                            try
                            {
                                // Win32_Process names are compared exactly, so case matters. If
                                // two files share a name, the same process is asked to terminate
                                // twice.
                                if (process["Name"].ToString() == exeName)
                                {
                                    o = process;
                                    // Terminate is passed 0 as the exit code the process will
                                    // report.
                                    object returnValue = o.InvokeMethod("Terminate", new object[] { 0 });
                                    result = int.Parse(returnValue.ToString());
                                    // Codes not in this switch are ignored without any log line.
                                    switch (result)
                                    {
                                        case 0:
                                            AgentUninstall.myLog.Info("Terminate process successfully.");
                                            break;

                                        case 2:
                                            AgentUninstall.myLog.Info("Process can not be access.");
                                            break;

                                        case 3:
                                            AgentUninstall.myLog.Info("No permission.");
                                            break;

                                        case 8:
                                            AgentUninstall.myLog.Info("Unkown error.");
                                            break;

                                        case 9:
                                            AgentUninstall.myLog.Info("No found path.");
                                            break;

                                        case 21:
                                            AgentUninstall.myLog.Info("Arguments error.");
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                AgentUninstall.myLog.Error("StopProcesses error: " + exception.ToString());
            }
        }

        /// <summary>
        /// Kills every process whose name, without ".exe", appears in this fixed list. It waits one
        /// second after each kill. A failure for one name is logged, and the loop moves on to the
        /// next name.
        /// </summary>
        public static void killDocprocess(AveLogger mylog)
        {
            ArrayList list = new ArrayList();
            list.Add("DocAveSP2007CheckSite");
            list.Add("DocAveVssBackupControl");
            list.Add("DocAveVssBackupMember");
            list.Add("DocAveVssRestoreControl");
            list.Add("DocAveVssRestoreMember");
            list.Add("DocAveeRoomMigratorBrowser");
            list.Add("DocAveFileMigratorReader");
            list.Add("DocAveFileMigratorWriter");
            list.Add("DocAveeRoomMigratorWorker");
            list.Add("DocAveeRoomMigratorMOSSRestore");
            list.Add("DocAveSP2007ArchiveBackup");
            list.Add("DocAveSP2007ArchiveRestore");
            list.Add("DocAveeRoomMigratorPreScanUsers");
            list.Add("DocAveSP2007ArchivePrune");
            list.Add("xdelta");
            list.Add("DocAvePermissionManager");
            list.Add("DocAveeRoomMappingTool");
            list.Add("DocAveSPFarm2007ItemRestore");
            list.Add("DocAveSP2007ComArchBrowser");
            list.Add("URL Replace Web Part");
            list.Add("DocAveeRoomStagingBrowser");
            list.Add("DocAveLotusNotesMigration");
            list.Add("DocAveLotusNotesBrowser");
            list.Add("DocAveLotusNotesWorker");
            list.Add("SP2003To2007MigrationConfigurationMergeTool");
            list.Add("DocAveContentManagerBrowser");
            list.Add("DocAveContentManagerMain");
            list.Add("DocAveContentManagerBackup");
            list.Add("DocAveContentManagerRestore");
            list.Add("DocAveeRoomERMBrowser");
            list.Add("DocAveeRoomERMMigratorWorker");
            list.Add("DocAveeRoomERMPreScanUsers");
            list.Add("DocAveFileMigratorBrowserV2");
            list.Add("DocAveReplicatorBrowser");
            list.Add("DocAveReplicatorDumpLoader");
            list.Add("DocAveReplicatorListener");
            list.Add("DocAveReplicatorPrimary");
            list.Add("DocAveReplicatorSecondary");
            list.Add("DocAveSP2007ItemBackupFast");
            list.Add("DocAveContentManager2007Browser");
            list.Add("DocAveContentManager2007Main");
            list.Add("DocAveAgentInfoBrowser");
            list.Add("DocAveGetHAServerInfo");
            list.Add("DocAveSPDR2007Action");
            list.Add("DocAveSPDR2007BringOnlineDiscover");
            list.Add("DocAveSPDR2007Discover");
            list.Add("DocAveSPDR2007HADBBackup");
            list.Add("DocAveSPDR2007HADBRestore");
            list.Add("DocAveSPDR2007HAFileReceiver");
            list.Add("DocAveHAMirroringCleanUp");
            list.Add("DocAveSPDR2007HASyncWorker");
            list.Add("DocAveSqlMirrorWorker");
            list.Add("DocAveDesignManagerBackup");
            list.Add("DocAveDesignManagerBrowser");
            list.Add("DocAveDesignManagerMain");
            list.Add("DocAveDesignManagerRestore");
            list.Add("DocAveFarmSolutionsBrowser");
            list.Add("DocAveSolutionControl");
            list.Add("DocAveSolutionFilesBrowser");
            list.Add("DocAveSolutionSecondary");
            list.Add("DocAveNativeBrowser");
            list.Add("DocAveNativeItemControl");
            list.Add("DocAveNativeMemberControl");
            list.Add("MigratorTool");
            list.Add("ModifyAlert");
            list.Add("ExportUserProfile");
            list.Add("ImportUserProfiles");
            list.Add("DocAveFEWReplicatorSecondary");
            list.Add("DocAveFEWReplicatorPrimary");
            list.Add("DocAveFEWReplicatorBrowser");
            list.Add("DocAveFEWReplicatorRollback");
            list.Add("DocAvePublicFolderMigrator2007");
            list.Add("DocAvePFMigratorProcessDocAveConverter");
            list.Add("DocAvePFMigratorCheckCompatible2007");
            list.Add("DocAvePFMigrator2007SPBrowser");
            list.Add("DocAvePSConfigUse");
            list.Add("CreateDump");
            list.Add("DocAveeRoomV6xMigratorBrowser");
            list.Add("DocAveeRoomV6xMigratorPreScanUsers");
            list.Add("DocAveeRoomV6xMigratorWorker");
            list.Add("DocAveNotesQuickPlaceMigration");
            list.Add("DocAveQuickPlaceWorker");
            list.Add("DocAveSP2007UserClustering");
            list.Add("DocAveSP2007NewAuditorBrowser");
            list.Add("DocAveBlobComInstall");
            list.Add("DocAveGetServerInfo");
            list.Add("DocAveFMEndUserWorker");
            list.Add("DocAveInstallEventHandler");
            list.Add("DocAveCheckADUser");
            list.Add("DocAveeRoomPreScanUserMoss");
            list.Add("DocAveWebServiceWrapper");
            list.Add("NotesConfigurationTool");
            list.Add("DocAveSPFarm2007ItemBrowser");
            list.Add("DocAveSPFarm2007IndexRestore");
            list.Add("DocAveSPFarm2007IndexBackup");
            list.Add("DocAveSPFarm2007FEWRestore");
            list.Add("DocAveSPFarm2007FEWBrowser");
            list.Add("DocAveSPFarm2007FEWBackup");
            list.Add("DocAveSPFarm2007DbRestore");
            list.Add("DocAveSPFarm2007DbBackup");
            list.Add("DocAveSPFarm2007ControlRestore");
            list.Add("DocAveSPFarm2007ControlBackup");
            list.Add("DocAveSPFarm2007Browser");
            list.Add("DocAveSPDR2007HACollectMiscInfo");
            list.Add("DocAveFileMigratorExcelBuilder");
            list.Add("DocAveCheckUnDocAveUser");
            list.Add("DocAveRemoveSiteUser");
            list.Add("DocAveAPVCRestart");
            list.Add("DocAveCPatch");
            list.Add("DocAveSP2003Browser");
            list.Add("DocAveSP2003ItemBackup");
            list.Add("DocAveSP2003ItemDiscover");
            list.Add("DocAveMigratorDirect2003Brower");
            list.Add("DocAveMigratorDirect2007Browser");
            list.Add("DocAveMigratorDirect2007CalculateSize");
            list.Add("DocAveMigratorDirect2007PathCheck");
            list.Add("DocAveMigratorDirect2007Worker");
            list.Add("DocAveSP2003To2007ItemRestore");
            list.Add("DocAveGetFilterInfo");
            list.Add("DocAveSP2007ArchServ");
            list.Add("DocAveSP2007ArchStubRestore");
            list.Add("DocAveSPSiteInfo");
            list.Add("DocAveSP2007ComArchBackup");
            list.Add("DocAveSP2007ComArchDiscover");
            list.Add("DocAveCallscom");
            list.Add("DocAvescom");
            list.Add("DocAveCPatch");
            list.Add("DocAveDashBoardInstall");
            list.Add("DocAveSP2007ItemBackup");
            list.Add("DocAveSP2007ItemRestore");
            list.Add("DocAveSP2007ItemDiscover");
            list.Add("DocAveSmsAveSPFarm2007FEWBrowser");
            list.Add("DocAveSP2007SiteBackup");
            list.Add("DocAveSP2007SiteRestore");
            list.Add("DocAveSP2007SiteCollectionRestore");
            list.Add("DocAveSP2007WebBackup");
            list.Add("DocAveSP2007UnInstallFeature");
            list.Add("DocAveSP2007WebRestore");
            list.Add("DocAveSPFarm2007CentralAdmin");
            list.Add("DocAve Lite Feature Installer");
            list.Add("DocAveAPVCProcessFrontEndCount");
            list.Add("DocAveAPVCRestart20");
            list.Add("DocAveAPVCService");
            list.Add("DocAveAgent_Tool");
            list.Add("DocAveConfigVaultClient");
            list.Add("DocAveRestartClientServices");
            list.Add("DocAveSharePointSiteCounter");
            list.Add("DocAveConfigServer");
            list.Add("DocAve AD Diagnostic Tool");
            list.Add("DocAveRestartServices");
            list.Add("DocAveSPDR2007HAFailover");
            list.Add("DocAveCheckADUserAndGroup");
            list.Add("DocAveGetWebTemplate");
            list.Add("SiteBinTool");
            list.Add("eDiscoveryTool");
            list.Add("SQLite Database Browser");
            list.Add("DocAveUpgradeArchiverWebpartTool");
            list.Add("DocAveLivelinkBrowser");
            list.Add("DocAveLiveLinkReader");
            list.Add("DocAveLivelinkRestore");
            list.Add("DocAveAutoRestartClietservices");
            list.Add("DocAveAPVCRestart");
            list.Add("DocAveNotesStageBrowser");
            list.Add("DocAveSiteBinSetting");
            list.Add("docaveinstallsolution");
            list.Add("DocAveSP2007UpgradeArchiverStubForMigration");
            list.Add("DocAveSP2007EDiscovery");
            list.Add("DocAveReportCenter");
            list.Add("AveSqlRdlDeploymentInstall");
            list.Add("AveSqlRdlDeployment");
            list.Add("DocAveSPFarm2007ItemRestoreNew");
            list.Add("smsavespfarm2007browser");
            list.Add("removelist");
            list.Add("readdbdata");
            list.Add("migratoruserscan");
            list.Add("fewinstaller");
            list.Add("docavesp2007enduserarchivebackup");
            list.Add("docavesp2007browser");
            list.Add("docavesp2003to2007livemigrator");
            list.Add("blob com tool");
            list.Add("avesp2007subsitemigrator");
            list.Add("ralmenomigratortool");
            foreach (string name in list)
            {
                try
                {
                    // GetProcessesByName matches names without the extension, so the entries here
                    // have none, unlike the names used in StopProcesses.
                    Process[] processesByName = Process.GetProcessesByName(name);
                    IEnumerator enumerator = processesByName.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current != null)
                        {
                            Process process = (Process)enumerator.Current;
                            process.Kill();
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (Exception exception)
                {
                    AgentUninstall.myLog.Error(Form1.log.GetString("L0001", AgentUninstall.culture), exception);
                }
            }
        }

        /// <summary>
        /// Kills the agent's service and browser processes by name. When a pid was read back for
        /// one of them, only the process with that id is killed. When the pid is null, every
        /// process with that name is killed.
        /// </summary>
        public static void killDocAveProcess(AveLogger mylog)
        {
            try
            {
                Process[] processes = Process.GetProcesses();
                // This path is built from installpath() plus "data\..." with no separator added,
                // so it only points inside the data folder when the stored path ends in a
                // backslash.
                string browserPid = AveService.GetBrowserPid(installpath() + @"data\BrowserPid.txt");
                string servicePid = AveService.GetServicePid(installpath() + @"data\ServicePid.txt");
                foreach (Process process in processes)
                {
                    try
                    {
                        if (process.ProcessName == "DocAveAPVCService")
                        {
                            // Process.Id is compared as a string, so the pid read from the file
                            // must be in plain decimal form with no extra spaces.
                            if ((servicePid == null) || (servicePid == process.Id.ToString()))
                            {
                                try
                                {
                                    process.Kill();
                                    // A two-second pause after each kill, whether the process is
                                    // the service or the browser.
                                    Thread.Sleep(2000);
                                }
                                catch (Exception)
                                {
                                    AgentUninstall.myLog.Info(Form1.log.GetString("L0073", AgentUninstall.culture));
                                }
                            }
                        }
                        if (process.ProcessName == "DocAveSP2007Browser")
                        {
                            if ((browserPid == null) || (browserPid == process.Id.ToString()))
                            {
                                try
                                {
                                    process.Kill();
                                    Thread.Sleep(2000);
                                }
                                catch (Exception)
                                {
                                    AgentUninstall.myLog.Info(Form1.log.GetString("L0074", AgentUninstall.culture));
                                }
                            }
                        }
                    }
                    catch (Exception processException)
                    {
                        AgentUninstall.myLog.Error(Form1.log.GetString("L0075", AgentUninstall.culture), processException);
                    }
                }
            }
            catch (Exception exception)
            {
                AgentUninstall.myLog.Error(Form1.log.GetString("L0075", AgentUninstall.culture), exception);
            }
        }

        /// <summary>
        /// Mirrors the Win32 NETRESOURCEW structure, which is passed to WNetAddConnection2W. The
        /// field order must stay as it is, because the structure is marshaled in sequential layout,
        /// and the strings are sent as UTF-16 pointers.
        /// </summary>
        public struct NETRESOURCEW
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLocalName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRemoteName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpComment;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProvider;
            public override string ToString()
            {
                return ("LocalName: " + this.lpLocalName + " RemoteName: " + this.lpRemoteName + " Comment: " + this.lpComment + " lpProvider: " + this.lpProvider);
            }
        }
    }
}
