using System;
using System.Collections.ObjectModel;
using System.IO;

namespace pBuild
{
    /// <summary>
    /// The start page: the recent tasks, and a log of the errors that end the program.
    /// </summary>
    public class StartPage
    {
        public ObservableCollection<TaskInfo> recent_taskInfo;

        public StartPage()
        {
            recent_taskInfo = File_Help.load_all_recent_taskInfo(Task.recent_task_path_file);
        }

        /// <summary>
        /// An unhandled exception is appended to crash.log beside the program before it ends.
        /// </summary>
        public void add_CrashHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + e.ExceptionObject + "\r\n");
            };
        }
    }
}
