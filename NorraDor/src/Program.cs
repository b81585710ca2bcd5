using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace NorraDor
{
    static class Program
    {

        private const int ATTACH_PARENT_PROCESS = -1;
        /// <summary>
        /// Attaching to the parent process (-1) lets output reach the console that launched it.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only attach when started with arguments, on Windows, where kernel32 is.
            if (args.Length > 0 && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                AttachConsole(ATTACH_PARENT_PROCESS);
            }
            // These must run before any window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());


        }
    }
}
