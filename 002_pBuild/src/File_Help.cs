using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace pBuild
{
    /// <summary>
    /// Readers and writers of pBuild's files. The ini files (in config\ beside the program) are
    /// "key=value" lines; lines starting with '#' are comments.
    /// </summary>
    public class File_Help
    {
        /// <summary>
        /// True when the candidate cache pBuild_dat_file was already in the result folder before
        /// this run, so that closing the window does not delete it.
        /// </summary>
        public static bool Cand_file_Exist = false;
        public static string pBuild_dat_file = "pBuild.dat";
        /// <summary>
        /// Folder under the result folder that receives the exports of this run.
        /// </summary>
        public static string pBuild_tmp_file = "pBuild_tmp";

        #region ini files
        /// <summary>
        /// element.ini: "name=mass1,mass2,...;abundance1,abundance2,..." per element, the
        /// monoisotopic isotope first. Labels use their own elements, such as "13C=13.0033548378;1".
        /// </summary>
        public static void read_ElementINI(string path)
        {
            Config_Help.element_mass_hash.Clear();
            Config_Help.element_abundance_hash.Clear();
            foreach (string[] key_value in Task.read_key_values(path))
            {
                string[] parts = key_value[1].Split(';');
                Config_Help.element_mass_hash[key_value[0]] = parts[0].Split(',').Select(double.Parse).ToList();
                Config_Help.element_abundance_hash[key_value[0]] = parts[1].Split(',').Select(double.Parse).ToList();
            }
        }

        /// <summary>
        /// aa.ini: "A=C(3)H(5)N(1)O(1)", the composition of each residue. It gives the unlabelled
        /// rows 0 and 1 of Config_Help.aas and mass_index and clears the label rows.
        /// </summary>
        public static void read_AAINI(string path)
        {
            update_AA_Mass(new List<string> { path });
        }

        /// <summary>
        /// The residues of label row i + 1 come from files[i]; files[0] also gives row 0. Rows no
        /// file gives are cleared.
        /// </summary>
        public static void update_AA_Mass(List<string> files)
        {
            Array.Clear(Config_Help.aas);
            read_aa_row(files[0], 0);
            for (int i = 0; i < files.Count; i++)
            {
                read_aa_row(files[i], i + 1);
            }
            Config_Help.update_AA_Mass();
        }

        private static void read_aa_row(string path, int row)
        {
            foreach (string[] key_value in Task.read_key_values(path))
            {
                Config_Help.aas[row, key_value[0][0] - 'A'] = key_value[1];
            }
        }

        /// <summary>
        /// modification.ini: "name=residues position mass composition", for example
        /// "Oxidation[M]=M NORMAL 15.994915 O(1)"; the mass is the monoisotopic shift. flag 1 reads
        /// a task's list and replaces the modifications loaded before; flag 2 adds the list to them.
        /// </summary>
        public static void read_ModifyINI(string path, int flag)
        {
            if (flag == 1)
            {
                Config_Help.mod_hash.Clear();
                Config_Help.mod_composition_hash.Clear();
            }
            foreach (string[] key_value in Task.read_key_values(path))
            {
                string[] items = key_value[1].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Config_Help.mod_hash[key_value[0]] = double.Parse(items[2]);
                Config_Help.mod_composition_hash[key_value[0]] = items[3];
            }
        }

        public static void update_Mod_Mass(List<string> files)
        {
            for (int i = 0; i < files.Count; i++)
            {
                read_ModifyINI(files[i], 2);
            }
        }

        /// <summary>
        /// pfind.ini: "task_path=..." is the folder the tasks are looked for in ("" when unset).
        /// </summary>
        public static string read_task_path_pfind_ini(string path)
        {
            foreach (string[] key_value in Task.read_key_values(path))
            {
                if (key_value[0] == "task_path")
                {
                    return key_value[1];
                }
            }
            return "";
        }

        /// <summary>
        /// The intensity model: one line per feature it uses (feature indexes as in ION.feature,
        /// 1..feature_num). A feature that is 0 or 1 has a weight, "index\tweight"; another has
        /// intervals, "index\tsplit:score\tsplit:score...", splits rising: a value above a split
        /// (up to the next one) scores that split's score. all_aa and all_interv get one slot per
        /// feature index.
        /// </summary>
        public static void read_model(string path, int feature_num, ref List<int> all_feature, ref List<double> all_aa, ref List<List<Interv>> all_interv)
        {
            all_feature = new List<int>();
            all_aa = new List<double>(new double[feature_num + 1]);
            all_interv = new List<List<Interv>>();
            for (int i = 0; i <= feature_num; i++)
            {
                all_interv.Add(new List<Interv>());
            }
            foreach (string line in File.ReadLines(path))
            {
                if (line.Trim() == "" || line.StartsWith("#"))
                {
                    continue;
                }
                string[] items = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int index = int.Parse(items[0]);
                all_feature.Add(index);
                if (!items[1].Contains(':'))
                {
                    all_aa[index] = double.Parse(items[1]);
                    continue;
                }
                for (int i = 1; i < items.Length; i++)
                {
                    string[] split_score = items[i].Split(':');
                    Interv interv = new Interv();
                    interv.split = double.Parse(split_score[0]);
                    interv.score = double.Parse(split_score[1]);
                    all_interv[index].Add(interv);
                }
            }
        }
        #endregion

        #region recent tasks
        /// <summary>
        /// The recent-task file has one task a line, "name\tpath", the latest first. A missing
        /// file is an empty list.
        /// </summary>
        public static ObservableCollection<TaskInfo> load_all_recent_taskInfo(string path)
        {
            ObservableCollection<TaskInfo> tasks = new ObservableCollection<TaskInfo>();
            if (!File.Exists(path))
            {
                return tasks;
            }
            foreach (string line in File.ReadLines(path))
            {
                string[] items = line.Split('\t');
                if (items.Length == 2)
                {
                    tasks.Add(new TaskInfo(items[0], items[1]));
                }
            }
            return tasks;
        }

        public static void write_recent_task(string path, ObservableCollection<TaskInfo> tasks)
        {
            File.WriteAllLines(path, tasks.Select(t => t.tname + "\t" + t.tpath));
        }

        /// <summary>
        /// Puts task_path first in the list, named after its folder; the list keeps 10 tasks.
        /// </summary>
        public static void update_recent_task(string path, string task_path)
        {
            ObservableCollection<TaskInfo> tasks = load_all_recent_taskInfo(path);
            TaskInfo task = new TaskInfo(Path.GetFileName(task_path.TrimEnd('\\', '/')), task_path);
            tasks.Remove(task);
            tasks.Insert(0, task);
            while (tasks.Count > 10)
            {
                tasks.RemoveAt(tasks.Count - 1);
            }
            write_recent_task(path, tasks);
        }

        /// <summary>
        /// The task path a second start of pBuild left in path, "" when there is none. The file
        /// is removed so that the task opens once.
        /// </summary>
        public static string read_task_path_Process(string path)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            string task_path = File.ReadAllText(path).Trim();
            File.Delete(path);
            return task_path;
        }
        #endregion

        #region spectra
        /// <summary>
        /// A .pf2 file holds one binary record per MS2 scan (little-endian, as BinaryWriter
        /// writes): int scan, int n, n pairs (double m/z, double intensity), int p, p pairs
        /// (double precursor m/z, int charge). Its index .pf2idx has one line per scan,
        /// "scan\toffset", the byte offset of the scan's record. A missing index (spectra given as
        /// MGF) is an empty table.
        /// </summary>
        public static Hashtable read_ms2_index(string path)
        {
            int min_scan = int.MaxValue;
            int max_scan = int.MinValue;
            return read_ms1_index(path, ref min_scan, ref max_scan);
        }

        /// <summary>
        /// A .pf1 file holds one binary record per MS1 scan: int scan, int n, n pairs (double m/z,
        /// double intensity), double retention time (seconds, as the MS1 view shows it). Its index
        /// .pf1idx has the layout of .pf2idx. min_scan and max_scan widen to the scans of this file.
        /// </summary>
        public static Hashtable read_ms1_index(string path, ref int min_scan, ref int max_scan)
        {
            Hashtable scan_hash = new Hashtable();
            if (!File.Exists(path))
            {
                return scan_hash;
            }
            foreach (string line in File.ReadLines(path))
            {
                string[] items = line.Split('\t');
                if (items.Length < 2)
                {
                    continue;
                }
                int scan = int.Parse(items[0]);
                scan_hash[scan] = long.Parse(items[1]);
                min_scan = Math.Min(min_scan, scan);
                max_scan = Math.Max(max_scan, scan);
            }
            return scan_hash;
        }

        public static ObservableCollection<Spectra> readMGF(string path)
        {
            ObservableCollection<Spectra> spectra = new ObservableCollection<Spectra>();
            readMGF(path, ref spectra);
            return spectra;
        }

        /// <summary>
        /// Appends the spectra of an MGF file (BEGIN IONS, TITLE=, CHARGE=2+, PEPMASS=m/z, peak
        /// lines "m/z intensity", END IONS). Intensities become relative, the tallest 100, as
        /// read_peaks gives them.
        /// </summary>
        public static void readMGF(string path, ref ObservableCollection<Spectra> spectra)
        {
            string title = "";
            int charge = 0;
            double pepmass = 0;
            ObservableCollection<PEAK> peaks = null;
            foreach (string raw_line in File.ReadLines(path))
            {
                string line = raw_line.Trim();
                if (line == "BEGIN IONS")
                {
                    title = "";
                    charge = 0;
                    pepmass = 0;
                    peaks = new ObservableCollection<PEAK>();
                }
                else if (line == "END IONS")
                {
                    double max_inten = peaks.Count == 0 ? 0 : peaks.Max(p => p.Intensity);
                    for (int i = 0; i < peaks.Count; i++)
                    {
                        peaks[i].Intensity = 100.0 * peaks[i].Intensity / max_inten;
                    }
                    spectra.Add(new Spectra(title, charge, pepmass, peaks, max_inten));
                }
                else if (line.StartsWith("TITLE="))
                {
                    title = line.Substring(6);
                }
                else if (line.StartsWith("CHARGE="))
                {
                    charge = int.Parse(line.Substring(7).TrimEnd('+'));
                }
                else if (line.StartsWith("PEPMASS="))
                {
                    pepmass = double.Parse(line.Substring(8).Split(' ', '\t')[0]);
                }
                else if (line.Length > 0 && char.IsDigit(line[0]) && peaks != null)
                {
                    string[] items = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    peaks.Add(new PEAK(double.Parse(items[0]), double.Parse(items[1]), 0, false));
                }
            }
        }

        /// <summary>
        /// Writes spec as a .dta file in the export folder of the result folder and gives its
        /// path: "MH+ charge", then "m/z intensity" per peak in absolute intensity.
        /// </summary>
        public static string write_dta_file(string folder_result_path, Spectra spec)
        {
            string folder = Path.Combine(folder_result_path, pBuild_tmp_file);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, spec.Title + ".dta");
            StreamWriter sw = new StreamWriter(path);
            sw.WriteLine((spec.Pepmass * spec.Charge - (spec.Charge - 1) * PSM_Help.Proton).ToString("F5") + " " + spec.Charge);
            for (int i = 0; i < spec.Peaks.Count; i++)
            {
                sw.WriteLine(spec.Peaks[i].Mass.ToString("F5") + " " + (spec.Peaks[i].Intensity * spec.Max_inten_E / 100).ToString("F2"));
            }
            sw.Close();
            return path;
        }
        #endregion

        #region quantification
        /// <summary>
        /// The quantification file (Task.quantification_file) is a text file of records, one per
        /// precursor. A record starts with its key line "RECORD\traw\tscan\tprecursor", the fields
        /// 0, 1 and 4 of the PSM titles ("raw.scan.scan.charge.precursor.dta") the viewers look it
        /// up by; its other lines are those Getlist.GetEvidenceFromList reads. start[k] and end[k]
        /// get the byte range of record k, and qut_scan_hash the key
        /// "title_hash[raw].scan.precursor" -> k. False when the file cannot be read.
        /// </summary>
        public static bool create_3D_index(string path, int osType, Hashtable title_hash, ref ObservableCollection<long> start, ref ObservableCollection<long> end, ref Hashtable qut_scan_hash)
        {
            start.Clear();
            end.Clear();
            qut_scan_hash.Clear();
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                long line_start = 0;
                for (long i = 0; i <= bytes.Length; i++)
                {
                    if (i < bytes.Length && bytes[i] != '\n')
                    {
                        continue;
                    }
                    string line = Encoding.UTF8.GetString(bytes, (int)line_start, (int)(i - line_start)).TrimEnd('\r');
                    if (line.StartsWith("RECORD\t"))
                    {
                        string[] items = line.Split('\t');
                        if (start.Count > 0)
                        {
                            end.Add(line_start);
                        }
                        qut_scan_hash[title_hash[items[1]] + "." + int.Parse(items[2]) + "." + int.Parse(items[3])] = start.Count;
                        start.Add(line_start);
                    }
                    line_start = i + 1;
                }
                if (start.Count > 0)
                {
                    end.Add(bytes.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The lines of record index (from create_3D_index), its key line first.
        /// </summary>
        public static void read_3D_List(string path, int osType, int index, ObservableCollection<long> start, ObservableCollection<long> end, ref List<string> list)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[end[index] - start[index]];
            fs.Seek(start[index], SeekOrigin.Begin);
            fs.ReadExactly(bytes, 0, bytes.Length);
            fs.Close();
            foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n'))
            {
                if (line.TrimEnd('\r') != "")
                {
                    list.Add(line.TrimEnd('\r'));
                }
            }
        }
        #endregion

        #region PSMs
        /// <summary>
        /// The PSMs of a pFind.spectra file (none when it is missing), numbered from 1. It is
        /// tab-separated with a header line first, one PSM a line: 0 title, 1 charge, 2 spectrum
        /// MH+, 3 q-value, 4 score, 5 sequence, 6 calculated MH+, 7 mass deviation (Da), 8 mass
        /// deviation (ppm), 9 missed cleavages, 10 modifications (Mod_sites form), 11 specificity
        /// (S, N, C or another letter), 12 proteins (each AC followed by '/'), 13 "target" or
        /// "decoy", 14 label ("label|...", the label index first).
        /// </summary>
        public static ObservableCollection<PSM> readPSM_pFind(string path)
        {
            ObservableCollection<PSM> psms = new ObservableCollection<PSM>();
            foreach (string line in File.Exists(path) ? File.ReadLines(path).Skip(1) : new string[0])
            {
                string[] items = line.Split('\t');
                if (items.Length < 15)
                {
                    continue;
                }
                PSM psm = new PSM();
                psm.Id = psms.Count + 1;
                psm.Title = items[0];
                psm.Charge = int.Parse(items[1]);
                psm.Spectra_mass = double.Parse(items[2]);
                psm.Q_value = double.Parse(items[3]);
                psm.Score = double.Parse(items[4]);
                psm.Sq = items[5];
                psm.Theory_sq_mass = double.Parse(items[6]);
                psm.Delta_mass = double.Parse(items[7]);
                psm.Delta_mass_PPM = double.Parse(items[8]);
                psm.Missed_cleavage_number = int.Parse(items[9]);
                psm.Mod_sites = items[10];
                psm.Specific_flag = items[11] == "" ? ' ' : items[11][0];
                psm.AC = items[12];
                psm.Is_target_flag = items[13] == "target";
                psm.Pep_flag = items[14].Split('|')[0];
                psms.Add(psm);
            }
            return psms;
        }

        /// <summary>
        /// Indexes psms for the redundancy filters: title_index_hash gives the index of a title,
        /// sq_index_hash a List&lt;int&gt; of the indexes of a sequence. hash_first[i] is the first
        /// index with the peptide (sequence and modifications) of psms[i], hash_next[i] the next
        /// one after i (-1 at the last); the OnlySQ pair does the same by sequence only.
        /// </summary>
        public static void updatePSM(string folder_result_path, ObservableCollection<PSM> psms, ref ObservableCollection<int> hash_next, ref ObservableCollection<int> hash_first,
            ref ObservableCollection<int> hash_next_OnlySQ, ref ObservableCollection<int> hash_first_OnlySQ, ref Hashtable title_index_hash, ref Hashtable sq_index_hash)
        {
            hash_next = new ObservableCollection<int>();
            hash_first = new ObservableCollection<int>();
            hash_next_OnlySQ = new ObservableCollection<int>();
            hash_first_OnlySQ = new ObservableCollection<int>();
            title_index_hash = new Hashtable();
            sq_index_hash = new Hashtable();
            Hashtable peptide_last = new Hashtable();
            Hashtable sq_last = new Hashtable();
            for (int i = 0; i < psms.Count; i++)
            {
                title_index_hash[psms[i].Title] = i;
                hash_next.Add(-1);
                hash_next_OnlySQ.Add(-1);
                link(psms[i].Sq + "|" + psms[i].Mod_sites, i, peptide_last, hash_first, hash_next);
                link(psms[i].Sq, i, sq_last, hash_first_OnlySQ, hash_next_OnlySQ);
                if (sq_index_hash[psms[i].Sq] == null)
                {
                    sq_index_hash[psms[i].Sq] = new List<int>();
                }
                ((List<int>)sq_index_hash[psms[i].Sq]).Add(i);
            }
        }

        private static void link(string key, int i, Hashtable last, ObservableCollection<int> first, ObservableCollection<int> next)
        {
            if (last[key] == null)
            {
                first.Add(i);
            }
            else
            {
                int previous = (int)last[key];
                first.Add(first[previous]);
                next[previous] = i;
            }
            last[key] = i;
        }
        #endregion

        #region pNovo
        /// <summary>
        /// Reads the modification letters of pNovo.param: every line whose
        /// key is one character, "a=M,Oxidation[M]", goes to Config_Help_pNovo.AA_Modification.
        /// </summary>
        public static void load_pNovo_param(string path)
        {
            Config_Help_pNovo.AA_Modification.Clear();
            foreach (string[] key_value in Task.read_key_values(path))
            {
                if (key_value[0].Length == 1)
                {
                    Config_Help_pNovo.AA_Modification[key_value[0][0]] = key_value[1];
                }
            }
        }

        /// <summary>
        /// One PSM per line of results.res ("title\tsequence\tcharge\tmean residue score\tscore\t
        /// residue scores"); the precursor error in ppm comes from the P line of pNovo.res with
        /// the same title and sequence, 0 when there is none.
        /// </summary>
        public static ObservableCollection<PSM> load_pNovo_result(string pNovo_result_path, string pNovo_pPredict_result_path)
        {
            Hashtable ppm_hash = new Hashtable();
            string title = "";
            foreach (string line in File.ReadLines(pNovo_result_path))
            {
                string[] items = line.Split('\t');
                if (items[0] == "S")
                {
                    title = items[1];
                }
                else if (items[0].StartsWith("P") && items.Length > 3)
                {
                    ppm_hash[title + "\t" + items[1]] = double.Parse(items[3]);
                }
            }
            ObservableCollection<PSM> psms = new ObservableCollection<PSM>();
            foreach (string line in File.ReadLines(pNovo_pPredict_result_path))
            {
                string[] items = line.Split('\t');
                if (items.Length < 5)
                {
                    continue;
                }
                Peptide peptide = Config_Help_pNovo.parseBySQ(items[1]);
                PSM psm = new PSM();
                psm.Id = psms.Count + 1;
                psm.Title = items[0];
                psm.Sq = peptide.Sq;
                psm.Mod_sites = Modification.get_modSites(peptide.Mods, 0);
                psm.Charge = int.Parse(items[2]);
                psm.Score = double.Parse(items[4]);
                psm.AA_Score = items.Length > 5 ? items[5] : "";
                psm.Delta_mass_PPM = (double)(ppm_hash[items[0] + "\t" + items[1]] ?? 0.0);
                psms.Add(psm);
            }
            return psms;
        }
        #endregion
    }

    /// <summary>
    /// One interval of a feature of the intensity model: values above split score score.
    /// </summary>
    public class Interv
    {
        public double split;
        public double score;
    }
}
