using System;
using System.IO;
using Microsoft.Win32;

namespace ElbeTix
{
    /// <summary>
    /// Removes what the agent's install left in the registry and on the desktop.
    /// </summary>
    public class RegReadWrite
    {
        public void DeleteRegedit(AveLogger el)
        {
            new RemoteClientUninstall().DeleteRegedit();
        }

        /// <summary>
        /// Deletes the desktop shortcut and the Start-menu folder under "Common Programs".
        /// </summary>
        public void deleteShortCut(AveLogger el)
        {
            try
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                File.Delete(Path.Combine(desktop, "DocAve v5 Agent.lnk"));
                RegistryKey folders = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                string programs = Path.Combine(folders.GetValue("Common Programs").ToString(), "DocAve v5");
                if (Directory.Exists(programs))
                {
                    Directory.Delete(programs, true);
                }
            }
            catch (Exception e)
            {
                el.Error("Failed to delete the shortcuts.", e);
            }
        }
    }
}
