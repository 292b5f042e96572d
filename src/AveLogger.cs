using System;
using System.IO;

namespace ElbeTix
{
    /// <summary>
    /// Appends one line a call to AgentUninstall.log in the user's temp folder, since the install
    /// folder is deleted by the uninstall.
    /// </summary>
    public class AveLogger
    {
        private static readonly object fileLock = new object();
        private readonly string typeName;

        private AveLogger(Type type)
        {
            typeName = type.Name;
        }

        public static AveLogger GetInstance(Type type)
        {
            return new AveLogger(type);
        }

        public void Info(string message) { Write(AveLogSeverity.Info, message, null); }
        public void Warn(string message) { Write(AveLogSeverity.Warn, message, null); }
        public void Error(string message) { Write(AveLogSeverity.Error, message, null); }
        public void Error(string message, Exception ex) { Write(AveLogSeverity.Error, message, ex); }

        private void Write(AveLogSeverity severity, string message, Exception ex)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + severity + " " + typeName + " " + message
                + (ex == null ? "" : " " + ex) + Environment.NewLine;
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(AveAgentCheck.GetUserTempPath(), "AgentUninstall.log"), line);
            }
        }
    }

    public enum SSLSocketMode { NoneSocket, DefaultSocket, DocAveSSL, UserSSL, UnknownSocket }

    public enum MessageCheckType { Default, Media }

    /// <summary>
    /// A control's mouse state; its value is the frame index of the skin strip.
    /// </summary>
    public enum State { Normal, MouseOver, MouseDown }

    public enum Schemes { Xp }
}
