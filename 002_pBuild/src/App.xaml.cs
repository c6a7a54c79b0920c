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
        /// "pBuild.exe task.tsk" (or the task folder) opens that task. When pBuild already runs,
        /// the task path is handed to it (MainWindow.WndProc opens it) and this start ends before
        /// any window opens. MainWindow reads the path from Properties; without one it shows itself
        /// after the splash. The task is passed on as the full path of its folder, the form
        /// load_task and the recent-task list take.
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
            string task_path = Path.GetFullPath(e.Args[0]);
            if (File.Exists(task_path))
            {
                task_path = Path.GetDirectoryName(task_path);
            }
            if (!is_first)
            {
                File.WriteAllText(Task.task_path_process, task_path);
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                Environment.Exit(0);
            }
            this.Properties["ArbitraryArgName"] = task_path;
            new MainWindow().Show();
        }
    }
}
