using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// A task is a folder holding one .tsk file. The first line of the .tsk names the program
    /// ("pFind Task File", "pLink Task File", or the pNovo line of pNovo3 Search); the lines after
    /// it are key=value:
    ///   activation_type=HCD        the fragmentation (pFind, pLink; pNovo reads its param)
    ///   spec_path&lt;k&gt;=raw1.pf2      a spectra file (pFind); raw1.pf2idx, raw1.pf1 and raw1.pf1idx
    ///                              lie beside it, and "raw1" is the first field of the titles
    ///   aa_file=aa.ini             the residues of label row 1, 2, ... in order (default: aa.ini)
    ///   mod_file=mod.ini           modification lists added to modification.ini
    /// Relative paths are taken from the task folder. The folder holds:
    ///   result\                    pFind.spectra, pQuant.qnt (quantification records),
    ///                              pQuant.list (ratios) and the pLink result files (*.spectra)
    ///   param\                     pNovo.param (pNovo3 Search), pLink.param and pQuant.param (pLink)
    ///   result\pNovo.res, result\results.res   the pNovo results
    /// </summary>
    public class Task
    {
        private static string config_folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
        public static string element_ini_file = Path.Combine(config_folder, "element.ini");
        public static string aa_ini_file = Path.Combine(config_folder, "aa.ini");
        public static string modify_ini_file = Path.Combine(config_folder, "modification.ini");
        public static string modify_pLink_ini_file = Path.Combine(config_folder, "modification.ini");
        public static string pLink_ini_file = Path.Combine(config_folder, "xlink.ini");
        public static string pLink_xxINI_file = Path.Combine(config_folder, "xx.ini");
        public static string pfind_ini_file = Path.Combine(config_folder, "pfind.ini");
        public static string model_path = Path.Combine(config_folder, "intensity_model.txt");
        public static string recent_task_path_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recent_task.txt");
        /// <summary>
        /// A second start of pBuild writes its task path here for the running one (App).
        /// </summary>
        public static string task_path_process = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "task_path_process.txt");
        public static bool isPNovo = false;

        public string folder_path = "";
        public string folder_result_path = "";
        public string HCD_ETD_Type = "HCD";
        public string quantification_file = "";
        public string quantification_list_file = "";
        public bool has_ratio = false;
        public string pNovo_param_path = "";
        public string pNovo_result_path = "";
        public string pNovo_pPredict_result_path = "";
        public List<string> mgf_file_paths = new List<string>();
        public string pLink_param_path = "";
        public string pQuant_param_file = "";
        /// <summary>
        /// The folder of the pLink result files.
        /// </summary>
        public string pLink_result_path = "";
        public List<string> all_aa_files = new List<string>();
        public List<string> all_mod_files = new List<string>();
        /// <summary>
        /// Raw name (first field of a title) -> path of its spectra files without extension.
        /// </summary>
        public List<DictionaryEntry> title_PF2_Path = new List<DictionaryEntry>();
        /// <summary>
        /// The key=value lines of the .tsk, in order.
        /// </summary>
        public List<string[]> parameters = new List<string[]>();

        public Task()
        {
        }

        /// <summary>
        /// path is the task folder or its .tsk file.
        /// </summary>
        public Task(string path, string flag)
        {
            set_paths(path);
            parameters = read_key_values(tsk_file(folder_path));
            foreach (string[] key_value in parameters)
            {
                string value = key_value[1];
                if (key_value[0] == "activation_type")
                    HCD_ETD_Type = value;
                else if (key_value[0].StartsWith("spec_path") && flag == "pFind")
                    add_spectra_file(Path.Combine(folder_path, value));
                else if (key_value[0] == "aa_file")
                    all_aa_files.Add(Path.Combine(folder_path, value));
                else if (key_value[0] == "mod_file")
                    all_mod_files.Add(Path.Combine(folder_path, value));
            }
            if (all_aa_files.Count == 0)
            {
                all_aa_files.Add(aa_ini_file);
            }
            if (flag == "pNovo")
            {
                foreach (string[] key_value in read_key_values(pNovo_param_path))
                {
                    if (key_value[0] == "activation_type")
                        HCD_ETD_Type = key_value[1];
                    else if (key_value[0].StartsWith("spec_path"))
                    {
                        mgf_file_paths.Add(Path.Combine(folder_path, key_value[1]));
                        add_spectra_file(mgf_file_paths.Last());
                    }
                }
            }
        }

        /// <summary>
        /// True when path (a folder or its .tsk) holds a .tsk of the program flag and the files
        /// that program's results are read from.
        /// </summary>
        public bool check_task_path(string path, string flag)
        {
            set_paths(path);
            string tsk = tsk_file(folder_path);
            if (tsk == null || !File.ReadLines(tsk).First().StartsWith(flag))
            {
                return false;
            }
            if (flag == "pNovo")
            {
                return File.Exists(pNovo_param_path) && File.Exists(pNovo_pPredict_result_path);
            }
            if (flag == "pLink")
            {
                return File.Exists(pLink_param_path);
            }
            return Directory.Exists(folder_result_path);
        }

        public string get_pf2_path(string raw_name)
        {
            return get_spectra_path(raw_name) + ".pf2";
        }

        public string get_pf2Index_path(string raw_name)
        {
            return get_spectra_path(raw_name) + ".pf2idx";
        }

        public string get_pf1_path(string raw_name)
        {
            return get_spectra_path(raw_name) + ".pf1";
        }

        public string get_pf1Index_path(string raw_name)
        {
            return get_spectra_path(raw_name) + ".pf1idx";
        }

        /// <summary>
        /// Adds the spectra file path (with or without its extension) under its raw name.
        /// </summary>
        public void add_spectra_file(string path)
        {
            string raw_name = Path.GetFileNameWithoutExtension(path);
            title_PF2_Path.Add(new DictionaryEntry(raw_name, Path.Combine(Path.GetDirectoryName(path), raw_name)));
        }

        private string get_spectra_path(string raw_name)
        {
            foreach (DictionaryEntry entry in title_PF2_Path)
            {
                if ((string)entry.Key == raw_name)
                {
                    return (string)entry.Value;
                }
            }
            return Path.Combine(folder_path, raw_name);
        }

        private void set_paths(string path)
        {
            folder_path = File.Exists(path) ? Path.GetDirectoryName(path) : path.TrimEnd('\\', '/');
            folder_result_path = Path.Combine(folder_path, "result") + Path.DirectorySeparatorChar;
            quantification_file = File.Exists(folder_result_path + "pQuant.qnt") ? folder_result_path + "pQuant.qnt" : "";
            quantification_list_file = folder_result_path + "pQuant.list";
            has_ratio = File.Exists(quantification_list_file);
            string param_path = Path.Combine(folder_path, "param");
            pNovo_param_path = Path.Combine(param_path, "pNovo.param");
            pNovo_result_path = folder_result_path + "pNovo.res";
            pNovo_pPredict_result_path = folder_result_path + "results.res";
            pLink_param_path = Path.Combine(param_path, "pLink.param");
            pQuant_param_file = Path.Combine(param_path, "pQuant.param");
            pLink_result_path = folder_result_path;
        }

        private static string tsk_file(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }
            return Directory.GetFiles(folder, "*.tsk").FirstOrDefault();
        }

        /// <summary>
        /// The key=value lines of a file, in order; other lines and '#' comments are skipped.
        /// </summary>
        public static List<string[]> read_key_values(string path)
        {
            List<string[]> key_values = new List<string[]>();
            foreach (string line in File.ReadLines(path))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.TrimStart().StartsWith("#"))
                {
                    key_values.Add(new string[] { line.Substring(0, index).Trim(), line.Substring(index + 1).Trim() });
                }
            }
            return key_values;
        }
    }

    /// <summary>
    /// One entry of the recent-task list; two entries are equal when their paths are.
    /// </summary>
    public class TaskInfo
    {
        public string tname { get; set; }
        public string tpath { get; set; }

        public TaskInfo(string tname, string tpath)
        {
            this.tname = tname;
            this.tpath = tpath;
        }

        public override bool Equals(object obj)
        {
            TaskInfo other = obj as TaskInfo;
            return other != null && other.tpath == tpath;
        }

        public override int GetHashCode()
        {
            return tpath.GetHashCode();
        }
    }
}
