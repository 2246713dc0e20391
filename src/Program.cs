using System;
using System.Windows.Forms;

namespace SqlMyTunesMC
{
    static class Program
    {
        /// <summary>
        /// Starts the main window. Switches: /sync starts a sync when the window shows, /exit closes
        /// it after a successful sync, /execute runs Settings.ExecuteAfterSync after one.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool startSync = false;
            bool exitAfterSync = false;
            bool executeAfterSync = false;
            foreach (string arg in args)
            {
                switch (arg.TrimStart('/', '-').ToLowerInvariant())
                {
                    case "sync":
                        startSync = true;
                        break;
                    case "exit":
                        exitAfterSync = true;
                        break;
                    case "execute":
                        executeAfterSync = true;
                        break;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SqlMyTunesMCForm(startSync, exitAfterSync, executeAfterSync));
        }
    }
}
