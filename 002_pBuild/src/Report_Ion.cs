using System.Collections.Generic;
using System.IO;

namespace pBuild.Similarity
{
    /// <summary>
    /// The fragment ions of a PSM with the peaks they match, taken when it is made (the
    /// PSM_Help it reads is shared and changes afterwards).
    /// </summary>
    public class Report_Ion
    {
        internal List<string> names = new List<string>();
        private List<double> mzs = new List<double>();
        private List<double> matched_mzs = new List<double>();
        private List<double> intensities = new List<double>();
        private string title;

        public Report_Ion(PSM_Help psm_help)
        {
            title = psm_help.Spec.Title;
            int mode = psm_help.match_mode();
            foreach (PSM_Help.Ion ion in PSM_Help.get_ions(psm_help.Pep, psm_help.Pep.Tag_Flag, psm_help.Spec.Charge, psm_help.ion_types))
            {
                int index = psm_help.match_peak(ion.Mz, mode);
                names.Add(ion.Name);
                mzs.Add(ion.Mz);
                matched_mzs.Add(index == -1 ? 0 : psm_help.Spec.Peaks[index].Mass);
                intensities.Add(index == -1 ? 0 : psm_help.Spec.Peaks[index].Intensity);
            }
        }

        internal double intensity_of(string name)
        {
            int index = names.IndexOf(name);
            return index == -1 ? 0 : intensities[index];
        }

        /// <summary>
        /// Writes "#" and the title, then the ion lines of write_ions_file numbered 1, and returns
        /// file_path. Its folder (the task's export folder) is made when missing.
        /// </summary>
        public string write_file(string file_path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file_path));
            StreamWriter sw = new StreamWriter(file_path);
            sw.WriteLine("#" + title);
            write_ions_file(sw, 1);
            sw.Close();
            return file_path;
        }

        /// <summary>
        /// One tab-separated line per ion: index, ion name, theoretical m/z, matched peak m/z and
        /// intensity (both 0 when no peak matched).
        /// </summary>
        public void write_ions_file(StreamWriter sw, int index)
        {
            for (int i = 0; i < names.Count; i++)
            {
                sw.WriteLine(index + "\t" + names[i] + "\t" + mzs[i].ToString("F5") + "\t" + matched_mzs[i].ToString("F5") + "\t" + intensities[i].ToString("F2"));
            }
        }
    }
}
