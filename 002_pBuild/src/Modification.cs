using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// A PSM keeps its modifications in Mod_sites as groups "site,name#label;", for example
    /// "2,Oxidation[M]#0;5,Carbamidomethyl[C]#0;". The site is 0 for the N-terminus,
    /// 1..length for residues and length + 1 for the C-terminus; "#label" may be left out. A
    /// peptide without modifications has "".
    /// </summary>
    public class Modification
    {
        public int Index { get; set; }
        public string Mod_name { get; set; }

        public Modification(int index, string mod_name)
        {
            this.Index = index;
            this.Mod_name = mod_name;
        }

        public static ObservableCollection<Modification> get_modSites(string mod_sites)
        {
            ObservableCollection<Modification> mods = new ObservableCollection<Modification>();
            string[] groups = mod_sites.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < groups.Length; i++)
            {
                int comma = groups[i].IndexOf(',');
                string name = groups[i].Substring(comma + 1);
                if (name.Contains('#'))
                {
                    name = name.Substring(0, name.LastIndexOf('#'));
                }
                mods.Add(new Modification(int.Parse(groups[i].Substring(0, comma)), name));
            }
            return mods;
        }

        /// <summary>
        /// mass receives the theoretical neutral mass of sq under label flag: its residues, its
        /// modifications and one water.
        /// </summary>
        public static ObservableCollection<Modification> get_modSites(string sq, string mod_sites, int flag, ref double mass)
        {
            ObservableCollection<Modification> mods = get_modSites(mod_sites);
            mass = PSM_Help.peptide_mass(new Peptide(sq) { Mods = mods }, flag);
            return mods;
        }

        public static string get_modSites(ObservableCollection<Modification> mods, int label)
        {
            string mod_sites = "";
            for (int i = 0; i < mods.Count; i++)
            {
                mod_sites += mods[i].Index + "," + mods[i].Mod_name + "#" + label + ";";
            }
            return mod_sites;
        }

        /// <summary>
        /// The caller's list is replaced by the sites of mod_sites, in their order.
        /// </summary>
        public static void get_modSites_list(string mod_sites, ref List<int> mod_site)
        {
            mod_site = get_modSites(mod_sites).Select(m => m.Index).ToList();
        }
    }

    public class Index_Less : IComparer<Modification>
    {
        public int Compare(Modification x, Modification y)
        {
            return x.Index.CompareTo(y.Index);
        }
    }
}
