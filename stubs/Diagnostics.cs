// Replacement for the maker's process, console and working directory helpers.
namespace Norrano.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public class AppProcess
    {
        private readonly string m_path;

        public AppProcess(string path)
        {
            m_path = path;
        }

        public string Arguments { get; set; }

        public bool Exists
        {
            get { return File.Exists(m_path); }
        }

        public bool IsProcessExist()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_path)).Length > 0;
        }

        public bool Start(bool bNoWindow)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(m_path, this.Arguments ?? string.Empty);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = bNoWindow;
            using (Process process = Process.Start(startInfo))
            {
                return process != null;
            }
        }
    }

    public static class DebugConsole
    {
        public static void WriteLine(string text, EventLogEntryType entryType)
        {
            Console.WriteLine(text);
        }
    }

    public static class WorkingDirectory
    {
        /// <summary>The folder that holds the service's assemblies.</summary>
        public static void ChangeToExeDirectory()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string GetCurrentDirectory(bool bChangeToExeDirectory)
        {
            if (bChangeToExeDirectory)
            {
                ChangeToExeDirectory();
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
