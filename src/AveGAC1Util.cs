using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ElbeTix
{
    /// <summary>
    /// FUSION_INSTALL_REFERENCE, the reference an assembly is installed or removed under.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class InstallReference
    {
        public int cbSize;
        public int flags;
        public Guid guidScheme;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string identifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string nonCannonicalData;
    }

    /// <summary>
    /// Removes assemblies from the global assembly cache through fusion.
    /// </summary>
    public class AveGAC1Util
    {
        [DllImport("fusion.dll")]
        private static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, int reserved);

        /// <summary>
        /// Uninstalls the assembly of dllPath by its display name. Anything but a removal throws.
        /// </summary>
        public void RemoveAssembly(string dllPath)
        {
            string displayName = AssemblyName.GetAssemblyName(dllPath).FullName;
            IAssemblyCache cache;
            Marshal.ThrowExceptionForHR(CreateAssemblyCache(out cache, 0));
            AssemblyCacheUninstallDisposition disposition;
            Marshal.ThrowExceptionForHR(cache.UninstallAssembly(0, displayName, null, out disposition));
            if (disposition != AssemblyCacheUninstallDisposition.Uninstalled)
            {
                throw new InvalidOperationException(displayName + ": " + disposition);
            }
        }
    }
}
