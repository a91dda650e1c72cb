// Stand-in for the web server's logger: writes each line to the console and to a log file under the working folder.
using System;
using System.IO;

namespace GALLANIX.WebServer.Services
{
    public partial class WebLogger
    {
        private static readonly object fileLock = new object();
        public static string LogFile = Path.Combine(Directory.GetCurrentDirectory(), "Log Files", "WebServer.log");

        private readonly string source;

        public WebLogger(string source)
        {
            this.source = source;
        }

        public void Write(Severity severity, string message, object function = null, int line = 0)
        {
            Emit(severity, function == null ? message : $"{function}: {message}", line);
        }

        public void Write(Severity severity, Exception ex, string function = null, int line = 0)
        {
            Emit(severity, function == null ? ex?.ToString() : $"{function}: {ex}", line);
        }

        public void DebugLvl(string function, int level, string message)
        {
            Emit(Severity.Debug, $"{function}: [L{level}] {message}", 0);
        }

        public void Level2(object message) { Emit(Severity.Info, message?.ToString(), 0); }
        public void Level4(object message) { Emit(Severity.Debug, message?.ToString(), 0); }
        public void Level20(object message) { Emit(Severity.Trace, message?.ToString(), 0); }
        public void Level99(object message) { Emit(Severity.Verbose, message?.ToString(), 0); }

        private void Emit(Severity severity, string message, int line)
        {
            string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {severity,-11} {source}{(line > 0 ? ":" + line : "")} {message}";
            Console.WriteLine(text);
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, text + Environment.NewLine);
            }
        }
    }
}
