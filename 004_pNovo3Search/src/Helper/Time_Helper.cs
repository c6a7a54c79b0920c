using System;
using System.Globalization;
using System.IO;

namespace pNovo3_Search.Helper
{
    /// <summary>
    /// The time file holds the expiry date on line 1 and the last time the program ran on line 2;
    /// time_dll_path keeps a copy of it. The licence file holds its code on line 1 and the date it
    /// holds until on line 2. Dates are written "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class Time_Helper
    {
        public string time_last_path = "time.dat";
        public string time_dll_path = "time.dll";

        public bool file_exist()
        {
            return File.Exists(time_last_path) && File.Exists(time_dll_path);
        }

        public bool file_dll_time_isEqual()
        {
            return File.ReadAllText(time_last_path) == File.ReadAllText(time_dll_path);
        }

        /// <summary>
        /// True before the expiry date, while the clock has not been set back before the last run.
        /// </summary>
        public bool is_OK()
        {
            DateTime now = DateTime.Now;
            return now <= read_date(time_last_path, 0) && now >= read_date(time_last_path, 1);
        }

        public void update_time(DateTime now, string path)
        {
            string[] lines = File.ReadAllLines(path);
            lines[1] = now.ToString("yyyy-MM-dd HH:mm:ss");
            File.WriteAllLines(path, lines);
            File.WriteAllLines(time_dll_path, lines);
        }

        public bool is_LicenseValidate()
        {
            return DateTime.Now <= read_date(Bean.Task.pNovoLicense, 1);
        }

        /// <summary>
        /// The date on line index of path, or DateTime.MinValue when there is none.
        /// </summary>
        public static DateTime read_date(string path, int index)
        {
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            DateTime date;
            if (lines.Length > index && DateTime.TryParseExact(lines[index].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
