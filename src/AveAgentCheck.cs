using System;
using System.IO;
using Microsoft.Win32;

namespace ElbeTix
{
    /// <summary>
    /// Registry checks for what is installed on this machine.
    /// </summary>
    public class AveAgentCheck
    {
        public static string GetUserTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// True when HKLM\Software\company\product exists.
        /// </summary>
        public static bool JudgeHasProduct(string company, string product, AveLogger el)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\" + company + "\\" + product);
            if (key == null)
            {
                return false;
            }
            key.Close();
            return true;
        }

        /// <summary>
        /// The name Windows gives itself, e.g. "Microsoft Windows 2000"; "" when it is not recorded.
        /// </summary>
        public static string GetOperationSystemName()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (key == null)
            {
                return "";
            }
            return Convert.ToString(key.GetValue("ProductName", ""));
        }

        /// <summary>
        /// True when the product key has the subkey "RBSProvider", which the SharePoint 2010 RBS
        /// provider's install leaves.
        /// </summary>
        public static bool CheckRBSRegist(AveLogger el)
        {
            return JudgeHasProduct("ralmeno", @"DocAve5\RBSProvider", el);
        }

        public static string HasSharepoint(AveLogger el)
        {
            return ElbeTix.AveClass.AveCommonCheck.SharePointTypeCheck();
        }
    }
}

namespace ElbeTix.AveClass
{
    public class AveCommonCheck
    {
        /// <summary>
        /// "sp2010" when the 14.0 Web Server Extensions key has a Location; "sp03&amp;07" or "sp07"
        /// when 12.0 has one, with or without the 6.0 key; "sp03" for 6.0 alone; else "nosp".
        /// </summary>
        public static string SharePointTypeCheck()
        {
            const string wse = @"Software\Microsoft\Shared Tools\Web Server Extensions\";
            if (HasLocation(wse + "14.0"))
            {
                return "sp2010";
            }
            bool sp03 = Registry.LocalMachine.OpenSubKey(wse + "6.0") != null;
            if (HasLocation(wse + "12.0"))
            {
                return sp03 ? "sp03&07" : "sp07";
            }
            return sp03 ? "sp03" : "nosp";
        }

        private static bool HasLocation(string subKey)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey);
            return key != null && key.GetValue("Location") != null;
        }
    }
}
