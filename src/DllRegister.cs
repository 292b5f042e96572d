/*
 * Registers or unregisters a COM server DLL by loading it and calling its exported
 * DllRegisterServer or DllUnregisterServer function. The constructor resolves the file path. A
 * name ending in .dll is used as given; otherwise the processor architecture chooses an _x86 or
 * _x64 file under the install path's bin folder. RegisterDll and UnRegisterDll each load the
 * library and look up the export. They call it through a delegate, keep the returned code for
 * GetErrorCode, and free the library in a finally block.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace ElbeTix
{
   public class DllRegister
    {
        /// <summary>
        /// Sequential layout mirrors the native SYSTEM_INFO. dwOemId covers the union whose low
        /// word is the processor architecture.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_INFO
        {
            public uint dwOemId;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public uint dwProcessorLevel;
            public uint dwProcessorRevision;
        }
        private AveLogger mylog;
        private uint mErrorCode;
        /// <summary>
        /// This field is static, so every instance sees the architecture read by the most recent
        /// constructor that looked it up.
        /// </summary>
        private static uint mFlag = 0;
        /// <summary>
        /// The path stays empty when the architecture is not recognised. File.Exists then fails,
        /// and both register calls return false.
        /// </summary>
        private string mDllFullName = string.Empty;

        #region Windows 32位函數

        [DllImport("kernel32", EntryPoint = "GetSystemInfo")]
        private static extern void GetSystemInfo(ref SYSTEM_INFO cpuinfo); // 檢查平台是多少位

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName); //返回引用模塊

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName); // 得到模塊方法

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern int FreeLibrary(IntPtr hModule); //釋放模塊
        #endregion

        public DllRegister(string dllName, AveLogger mylog)
        {
            string mInstallPath = GetParameter.installpath();
            mErrorCode = 0;
            this.mylog = mylog;
            // For example, "Foo" on a system reporting 9 resolves to the install path +
            // "bin\\Foo_x64.dll". Names ending in .dll, in any case, skip the architecture lookup.
            if (!dllName.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
            {
                SYSTEM_INFO si = new SYSTEM_INFO();
                GetSystemInfo(ref si);
                // The code maps 0 to the _x86 file and 9 to the _x64 file; any other value only
                // logs a warning.
                mFlag = si.dwOemId;
                if (mFlag == 0)
                {
                    mDllFullName = mInstallPath + "bin\\" + dllName + "_x86.dll";
                }
                else if (mFlag == 9)
                {
                    mDllFullName = mInstallPath + "bin\\" + dllName + "_x64.dll";
                }
                else
                {
                    // The warning goes to the shared AgentUninstall.myLog rather than the mylog
                    // passed in.
                    AgentUninstall.myLog.Warn(Form1.log.GetString("L0025", AgentUninstall.culture));
                }
            }
            else mDllFullName = dllName;
            
        }

        private Delegate GetAddress(IntPtr dllModule, string functionName, Type type)
        {
            // Returns null when the export is missing. The caller's cast then yields null, and
            // invoking it throws, which the caller's catch logs before returning false.
            IntPtr address = GetProcAddress(dllModule, functionName);

            if (address == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                return Marshal.GetDelegateForFunctionPointer(
                    address, type);
            }
        }

        public Boolean RegisterDll()
        {
            if (File.Exists(mDllFullName))
            {
                IntPtr dllModule = IntPtr.Zero;
                try
                {
                    dllModule = LoadLibrary(mDllFullName);//返回引用模塊

                    DllRegisterServer dllRegisterServer =
                        GetAddress(dllModule, "DllRegisterServer", typeof(DllRegisterServer))
                        as DllRegisterServer;
                    mErrorCode = dllRegisterServer();

                    // Both 0 and 0x8002801C count as success; any other code returns false and
                    // stays readable through GetErrorCode.
                    if (mErrorCode == 0 || mErrorCode == 0x8002801C)
                    {
                        return true;
                    }
                    else
                    {
                        return false;

                    }
                }
                catch (Exception ex)
                {
                    AgentUninstall.myLog.Error(Form1.log.GetString("L0026", AgentUninstall.culture) + mDllFullName + Form1.log.GetString("L0027", AgentUninstall.culture), ex);
                    return false;
                }
                finally
                {
                    // Runs after a successful call and after a caught exception alike, so the
                    // module is released before the method returns.
                    FreeLibrary(dllModule);//釋放模塊
                }
            }
            else
            {
                return false;
            }
        }


        public Boolean UnRegisterDll()
        {
            if (File.Exists(mDllFullName))
            {
                IntPtr dllModule = IntPtr.Zero;
                try
                {
                    dllModule = LoadLibrary(mDllFullName);//返回引用模塊

                    DllUnregisterServer dllUnregisterServer =
                        GetAddress(dllModule, "DllUnregisterServer", typeof(DllUnregisterServer))
                        as DllUnregisterServer;
                    mErrorCode = dllUnregisterServer();

                    // Uses the same success rule as RegisterDll: 0 or 0x8002801C.
                    if (mErrorCode == 0 || mErrorCode == 0x8002801C)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    AgentUninstall.myLog.Error(Form1.log.GetString("L0028", AgentUninstall.culture) + mDllFullName + Form1.log.GetString("L0027", AgentUninstall.culture), ex);
                    return false;
                }
                finally
                {
                    FreeLibrary(dllModule);//釋放模塊
                }
            }
            else
            {
                return false;
            }
        }

        public uint GetErrorCode()
        {
            // Holds the code from the most recent register or unregister call; it is 0 before any
            // call and after an exception thrown before the call.
            return mErrorCode;
        }

        public string GetDllName()
        {
            // Returns the text after the last backslash. With no backslash, LastIndexOf gives -1,
            // so Substring(0) returns the whole name.
            return mDllFullName.Substring(mDllFullName.LastIndexOf("\\") + 1);
        }

        /// <summary>
        /// These delegates match the exported signature, which takes no arguments and returns a
        /// uint code.
        /// </summary>
        private delegate uint DllRegisterServer();
        private delegate uint DllUnregisterServer();
    }
}
