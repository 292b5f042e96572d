/*
 * Declares the enums, the struct and the COM interface used to grade log messages and to work with
 * the assembly cache. IAssemblyCache is imported by its GUID and every method is marked
 * PreserveSig, so each call returns its HRESULT as an int instead of throwing. UninstallAssembly
 * reports its outcome through AssemblyCacheUninstallDisposition, and QueryAssemblyInfo fills an
 * AssemblyInfo.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;

namespace ElbeTix
{
    public enum AveLogSeverity
    {
        Error,
        Warn,
        Info,
        Debug,
    }

    #region Interop code
    public enum AssemblyCommitFlags
    {
        Default = 1,
        Force = 2,
    }

    [Flags]
    enum AssemblyCacheFlags
    {
        GAC = 2,
    }

    [Flags]
    enum AssemblyNameDisplayFlags
    {
        VERSION = 0x01,
        CULTURE = 0x02,
        PUBLIC_KEY_TOKEN = 0x04,
        PROCESSORARCHITECTURE = 0x20,
        RETARGETABLE = 0x80,
        /// <summary>
        /// ALL sets all five display bits: 0x01 | 0x02 | 0x04 | 0x20 | 0x80 = 0xA7.
        /// </summary>
        ALL = VERSION | CULTURE | PUBLIC_KEY_TOKEN | PROCESSORARCHITECTURE | RETARGETABLE,
    }

    enum CreateAssemblyNameObjectFlags
    {
        CANOF_DEFAULT = 0,
        CANOF_PARSE_DISPLAY_NAME = 1,
    }

    /// <summary>
    /// Values start at 0 for Unknown and count up, so Uninstalled is 1 and ReferenceNotFound is 6.
    /// UninstallAssembly writes these integers into its out parameter, so the members must keep
    /// their order.
    /// </summary>
    public enum AssemblyCacheUninstallDisposition
    {
        Unknown = 0,
        Uninstalled,
        StillInUse,
        AlreadyUninstalled,
        DeletePending,
        HasInstallReference,
        ReferenceNotFound
    }

    /// <summary>
    /// Sequential Unicode layout marshals the fields in declared order, and currentAssemblyPath
    /// goes across as a wide-character string pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct AssemblyInfo
    {
        public int cbAssemblyInfo;
        public int assemblyFlags;
        public long assemblySizeInKB;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string currentAssemblyPath;
        public int cchBuf;
    }

    /// <summary>
    /// COM calls go by vtable slot, so the methods must stay in this order; the two Reserved
    /// entries hold their slots so that InstallAssembly maps to the right native method.
    /// </summary>
    [ComImport,
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    interface IAssemblyCache
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int UninstallAssembly(int flags,
            [MarshalAs(UnmanagedType.LPWStr)] string assemblyName,
            InstallReference refData,
            out AssemblyCacheUninstallDisposition disposition);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryAssemblyInfo(int flags,
            [MarshalAs(UnmanagedType.LPWStr)] string assemblyName,
            ref AssemblyInfo assemblyInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reserved([In] int flags, [In] IntPtr pvReserved, out object ppAsmItem,
            [In, MarshalAs(UnmanagedType.LPWStr)] string assemblyName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reserved(out object ppAsmScavenger);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int InstallAssembly(int flags,
            [MarshalAs(UnmanagedType.LPWStr)] string assemblyFilePath,
            InstallReference refData);
    }
    #endregion
}
