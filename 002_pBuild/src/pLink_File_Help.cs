using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace pBuild.pLink
{
    /// <summary>
    /// Readers of the cross-link files. A pLink task (see Task) holds param\pLink.param,
    /// param\pQuant.param and its results in result\*.spectra. A result line is tab-separated:
    /// Title, Charge, MH+, Sequence1, Modification1, Link_site1, Sequence2, Modification2,
    /// Link_site2, Label ("label|link", the link counted from 1 in the task's linkers), Score,
    /// Q_value, Proteins (each AC followed by '/'); a line starting with "Title" is a header.
    /// </summary>
    public class File_Help
    {
        /// <summary>
        /// xlink.ini: "name=mass composition" per cross-linker, the mass monoisotopic, such as
        /// "DSS=138.068080 C(8)H(10)O(2)". It replaces the linkers loaded before.
        /// </summary>
        public static void load_xlink(string path)
        {
            Config_Help.link_hash.Clear();
            Config_Help.link_composition_hash.Clear();
            load_xx(path);
        }

        /// <summary>
        /// xx.ini: the linkers the user added, in the layout of xlink.ini, added to those loaded.
        /// </summary>
        public static void load_xx(string path)
        {
            foreach (string[] key_value in Task.read_key_values(path))
            {
                string[] items = key_value[1].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Config_Help.link_hash[key_value[0]] = double.Parse(items[0]);
                Config_Help.link_composition_hash[key_value[0]] = items[1];
            }
        }

        /// <summary>
        /// pLink.param: "linker&lt;k&gt;=name" gives the linkers in order (returned), and
        /// "spec_path&lt;k&gt;=raw1.pf2" the spectra files: each raw name goes to Fids and to
        /// title_hash with its index, and its path to the task.
        /// </summary>
        public static List<string> load_xlink_name(string path, Task task, ref List<string> Fids, ref Hashtable title_hash)
        {
            List<string> link_names = new List<string>();
            foreach (string[] key_value in Task.read_key_values(path))
            {
                if (key_value[0].StartsWith("linker") && key_value[0] != "linker_num")
                {
                    link_names.Add(key_value[1]);
                }
                else if (key_value[0].StartsWith("spec_path"))
                {
                    task.add_spectra_file(Path.Combine(task.folder_path, key_value[1]));
                    string raw_name = Path.GetFileNameWithoutExtension(key_value[1]);
                    title_hash[raw_name] = Fids.Count;
                    Fids.Add(raw_name);
                }
            }
            return link_names;
        }

        /// <summary>
        /// pQuant.param: "label_flag=0|1|2" (see pLink_Label). Without the file there is no label.
        /// </summary>
        public static void load_label_information(string path, pLink_Label label)
        {
            label.Flag = 2;
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string[] key_value in Task.read_key_values(path))
            {
                if (key_value[0] == "label_flag")
                {
                    label.Flag = int.Parse(key_value[1]);
                }
            }
        }

        /// <summary>
        /// The PSMs of every *.spectra file of the result folder, in file-name order.
        /// </summary>
        public static ObservableCollection<pBuild.PSM> readPSM_pLink(string folder)
        {
            ObservableCollection<pBuild.PSM> psms = new ObservableCollection<pBuild.PSM>();
            foreach (string file in Directory.GetFiles(folder, "*.spectra").OrderBy(f => f))
            {
                foreach (string line in File.ReadLines(file))
                {
                    add_psm(line, psms);
                }
            }
            return psms;
        }

        /// <summary>
        /// A .plabel file: "spectra=file.mgf" (relative to the .plabel's folder) and "linker=name",
        /// then result lines. spectra gets the MGF spectra and title_index their indexes by title.
        /// </summary>
        public static ObservableCollection<pBuild.PSM> load_plabel_file(string path, ref ObservableCollection<Spectra> spectra, ref Hashtable title_index, ref string link_name)
        {
            ObservableCollection<pBuild.PSM> psms = new ObservableCollection<pBuild.PSM>();
            foreach (string line in File.ReadLines(path))
            {
                if (line.StartsWith("spectra="))
                {
                    pBuild.File_Help.readMGF(Path.Combine(Path.GetDirectoryName(path), line.Substring(8).Trim()), ref spectra);
                }
                else if (line.StartsWith("linker="))
                {
                    link_name = line.Substring(7).Trim();
                }
                else
                {
                    add_psm(line, psms);
                }
            }
            for (int i = 0; i < spectra.Count; i++)
            {
                title_index[spectra[i].Title] = i;
            }
            return psms;
        }

        /// <summary>
        /// pQuant.list: "title\tratio\tsigma" per quantified precursor; the PSMs of that title get
        /// its Ratio and Sigma.
        /// </summary>
        public static void getPSM_Ratio(string path, ObservableCollection<pBuild.PSM> psms)
        {
            Hashtable ratio_hash = new Hashtable();
            foreach (string line in File.ReadLines(path))
            {
                string[] items = line.Split('\t');
                if (items.Length >= 3)
                {
                    ratio_hash[items[0]] = items;
                }
            }
            foreach (pBuild.PSM psm in psms)
            {
                string[] items = ratio_hash[psm.Title] as string[];
                if (items != null)
                {
                    psm.Ratio = double.Parse(items[1]);
                    psm.Sigma = double.Parse(items[2]);
                }
            }
        }

        private static void add_psm(string line, ObservableCollection<pBuild.PSM> psms)
        {
            string[] items = line.Split('\t');
            if (items.Length < 13 || items[0] == "Title")
            {
                return;
            }
            PSM psm = new PSM();
            psm.Id = psms.Count + 1;
            psm.Title = items[0];
            psm.Charge = int.Parse(items[1]);
            psm.Spectra_mass = double.Parse(items[2]);
            psm.Sq = items[3];
            psm.Mod_sites = items[4];
            psm.Link_site1 = int.Parse(items[5]);
            psm.Sq2 = items[6];
            psm.Mod_sites2 = items[7];
            psm.Link_site2 = int.Parse(items[8]);
            psm.Pep_flag = items[9];
            psm.Score = double.Parse(items[10]);
            psm.Q_value = double.Parse(items[11]);
            psm.AC = items[12];
            psms.Add(psm);
        }
    }
}
