using System;
using System.IO;

namespace pNovo3_Search
{
    /// <summary>
    /// Constructing it installs the handler: an exception that ends the program, on the UI thread or
    /// any other, is appended to CrashReport.txt in the working directory.
    /// </summary>
    public class CrashReportMgr
    {
        public CrashReportMgr()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                File.AppendAllText("CrashReport.txt", DateTime.Now + Environment.NewLine + e.ExceptionObject + Environment.NewLine + Environment.NewLine);
        }
    }
}
