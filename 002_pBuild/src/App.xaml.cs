using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Mutex instance_mutex;

        /// <summary>
        /// "pBuild.exe task.tsk" opens that task. When pBuild already runs, the task path is handed
        /// to it (MainWindow.WndProc opens it) and this start ends before any window opens.
        /// MainWindow reads the path from Properties; without one it shows itself after the splash.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool is_first;
            instance_mutex = new Mutex(true, "pBuild_single_instance", out is_first);
            if (e.Args.Length == 0)
            {
                new MainWindow();
                return;
            }
            if (!is_first)
            {
                File.WriteAllText(Task.task_path_process, e.Args[0]);
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                Environment.Exit(0);
            }
            this.Properties["ArbitraryArgName"] = e.Args[0];
            new MainWindow().Show();
        }
    }
}
