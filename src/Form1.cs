using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

namespace ElbeTix
{
    /// <summary>
    /// The program's start: picks the UI language and holds the log-message table.
    /// </summary>
    public class Form1
    {
        public static string Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "Japanese" : "English";
        public static ResourceManager log = new ResourceManager("ElbeTix.AveLog", typeof(Form1).Assembly);

        /// <summary>
        /// "-remote" uninstalls silently from Config.xml beside the exe; anything else opens the wizard.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "-remote")
            {
                new RemoteClientUninstall().Uninstall();
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new AgentUninstall());
        }
    }
}
