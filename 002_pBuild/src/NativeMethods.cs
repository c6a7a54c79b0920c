using System;
using System.Runtime.InteropServices;

namespace pBuild
{
    /// <summary>
    /// The window message by which a second start of pBuild asks the running one to show itself
    /// and open the task written to Task.task_path_process.
    /// </summary>
    public static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public static readonly int WM_SHOWME = RegisterWindowMessage("pBuild_WM_SHOWME");

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
    }
}
