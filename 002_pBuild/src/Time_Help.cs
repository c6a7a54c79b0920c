using System;
using System.Globalization;
using System.IO;

namespace pBuild
{
    /// <summary>
    /// The time file holds the expiry date on line 1 and the last time pBuild ran on line 2, both
    /// written "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class Time_Help
    {
        public string time_last_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "time.dat");

        /// <summary>
        /// True before the expiry date, while the clock has not been set back before the last run.
        /// Without a readable time file it is false.
        /// </summary>
        public bool is_OK()
        {
            string[] lines = File.Exists(time_last_path) ? File.ReadAllLines(time_last_path) : new string[0];
            DateTime now = DateTime.Now;
            return now <= read_date(lines, 0) && now >= read_date(lines, 1);
        }

        public void update_time(DateTime now, string path)
        {
            string[] lines = File.ReadAllLines(path);
            lines[1] = now.ToString("yyyy-MM-dd HH:mm:ss");
            File.WriteAllLines(path, lines);
        }

        private static DateTime read_date(string[] lines, int index)
        {
            DateTime date;
            if (lines.Length > index && DateTime.TryParseExact(lines[index].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
