using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace pBuild
{
    public partial class Protein_Help
    {
        /// <summary>
        /// Cuts protein.SQ into fragments of alphabet_num residues and lays the protein's PSMs on
        /// them. A peptide is placed at its first match in SQ (I and L alike); PSMs with the same
        /// place, sequence and Mod_sites share one interval. Intervals are stacked in layers so
        /// that none overlap within a layer nor meet at a fragment end, and an interval running
        /// over a fragment end is cut into linked pieces on the same layer. Sets protein.Coverage
        /// and protein.modification.
        /// </summary>
        public static List<Protein_Fragment> split(Protein protein, ObservableCollection<PSM> psms, int alphabet_num)
        {
            string sq = protein.SQ.Replace('I', 'L');
            bool[] covered = new bool[sq.Length];
            List<Interval> whole = new List<Interval>();
            Dictionary<string, Interval> interval_hash = new Dictionary<string, Interval>();
            Dictionary<string, int> mod_hash = new Dictionary<string, int>();
            protein.modification = new List<Protein_Modification>();
            for (int i = 0; i < protein.psm_index.Count; i++)
            {
                PSM psm = psms[protein.psm_index[i]];
                int start = psm.Sq == "" ? -1 : sq.IndexOf(psm.Sq.Replace('I', 'L'));
                if (start < 0)
                {
                    continue;
                }
                int end = start + psm.Sq.Length - 1;
                for (int j = start; j <= end; j++)
                {
                    covered[j] = true;
                }
                ObservableCollection<Modification> mods = Modification.get_modSites(psm.Mod_sites);
                HashSet<string> counted = new HashSet<string>();
                for (int j = 0; j < mods.Count; j++)
                {
                    if (!mod_hash.ContainsKey(mods[j].Mod_name))
                    {
                        mod_hash[mods[j].Mod_name] = protein.modification.Count;
                        protein.modification.Add(new Protein_Modification() { modification = mods[j].Mod_name });
                    }
                    if (counted.Add(mods[j].Mod_name))
                    {
                        protein.modification[mod_hash[mods[j].Mod_name]].mod_count++;
                    }
                }
                string key = start + "@" + psm.Sq + "@" + psm.Mod_sites;
                if (!interval_hash.ContainsKey(key))
                {
                    Interval interval = new Interval() { Start = start, End = end };
                    for (int j = 0; j < mods.Count; j++)
                    {
                        // The N- and C-terminal sites fall on the first and last residue.
                        int site = start + Math.Min(Math.Max(mods[j].Index - 1, 0), psm.Sq.Length - 1);
                        if (!interval.modification.Exists(m => m.mod_site == site))
                        {
                            interval.modification.Add(new Protein_Modification() { mod_site = site, mod_index = mod_hash[mods[j].Mod_name] });
                        }
                    }
                    interval.modification.Sort((a, b) => a.mod_site.CompareTo(b.mod_site));
                    interval_hash[key] = interval;
                    whole.Add(interval);
                }
                interval_hash[key].psms_index.Add(protein.psm_index[i]);
            }
            protein.Coverage = sq.Length == 0 ? 0 : covered.Count(c => c) * 1.0 / sq.Length;

            whole.Sort((a, b) => a.Start != b.Start ? a.Start.CompareTo(b.Start) : b.End.CompareTo(a.End));
            List<int> layer_end = new List<int>();
            for (int i = 0; i < whole.Count; i++)
            {
                // A peptide starting a fragment keeps off a layer that ends just before it, so that
                // the two are not taken for one peptide continued over the fragment end.
                int gap = whole[i].Start % alphabet_num == 0 ? 1 : 0;
                int layer = layer_end.FindIndex(e => e < whole[i].Start - gap);
                if (layer == -1)
                {
                    layer = layer_end.Count;
                    layer_end.Add(0);
                }
                layer_end[layer] = whole[i].End;
                whole[i].layer_number = layer + 1;
            }

            List<Protein_Fragment> fragments = new List<Protein_Fragment>();
            for (int start = 0; start < sq.Length; start += alphabet_num)
            {
                fragments.Add(new Protein_Fragment() { Start = start, End = Math.Min(start + alphabet_num, sq.Length) - 1 });
            }
            for (int i = 0; i < whole.Count; i++)
            {
                Interval last = null;
                for (int f = whole[i].Start / alphabet_num; f <= whole[i].End / alphabet_num; f++)
                {
                    Protein_Fragment fragment = fragments[f];
                    Interval piece = new Interval();
                    piece.Start = Math.Max(whole[i].Start, fragment.Start);
                    piece.End = Math.Min(whole[i].End, fragment.End);
                    piece.layer_number = whole[i].layer_number;
                    piece.psms_index = whole[i].psms_index;
                    piece.modification = whole[i].modification.FindAll(m => m.mod_site >= piece.Start && m.mod_site <= piece.End);
                    if (last != null)
                    {
                        piece.interval_previous_index = fragments[f - 1].intervals.Count - 1;
                        last.interval_next_index = fragment.intervals.Count;
                    }
                    fragment.intervals.Add(piece);
                    fragment.Max_layer = Math.Max(fragment.Max_layer, piece.layer_number);
                    last = piece;
                }
            }
            return fragments;
        }
    }
}
