using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace pBuild
{
    /// <summary>
    /// Settings and mass tables shared by the whole program. The ini readers of File_Help fill
    /// the tables: elements first, then amino acids and modifications.
    /// </summary>
    public class Config_Help
    {
        /// <summary>
        /// PSMs whose Q_value is at or below this fraction are shown (0.01 is 1 % FDR).
        /// </summary>
        public static double fdr_value = 0.01;
        /// <summary>
        /// Ion whose label pair gives a PSM its Ms2_ratio_a1 and A1_intensity.
        /// </summary>
        public static string MS2_Match_Ion_Type = "a1";
        public static PSM_Filter_Bean psm_filter_bean;
        /// <summary>
        /// Names of the labels, indexed by the label number of a PSM (its Pep_flag).
        /// </summary>
        public static string[] label_name = new string[] { "None", "Light", "Heavy", "Medium" };
        /// <summary>
        /// Element name -> List&lt;double&gt; of its isotope masses, the first one monoisotopic.
        /// </summary>
        public static Hashtable element_mass_hash = new Hashtable();
        /// <summary>
        /// Element name -> List&lt;double&gt; of the abundances of those isotopes.
        /// </summary>
        public static Hashtable element_abundance_hash = new Hashtable();
        /// <summary>
        /// Elemental composition of each residue, such as "C(3)H(5)N(1)O(1)", per label row and
        /// letter (c - 'A'). Rows 0 and 1 are the unlabelled residues; rows 2 and 3 are label
        /// rows, null while the task has no such label.
        /// </summary>
        public static string[,] aas = new string[4, 26];
        /// <summary>
        /// Monoisotopic residue masses with the same rows and columns as aas.
        /// </summary>
        public static double[,] mass_index = new double[4, 26];
        /// <summary>
        /// Modification name -> monoisotopic mass shift (double).
        /// </summary>
        public static Hashtable mod_hash = new Hashtable();
        /// <summary>
        /// Modification name -> elemental composition of the shift.
        /// </summary>
        public static Hashtable mod_composition_hash = new Hashtable();
        /// <summary>
        /// Linker name -> monoisotopic mass of the cross-linker (double).
        /// </summary>
        public static Hashtable link_hash = new Hashtable();
        /// <summary>
        /// Linker name -> elemental composition of the cross-linker.
        /// </summary>
        public static Hashtable link_composition_hash = new Hashtable();

        public static bool IsDecimalAllowed(string text)
        {
            return Regex.IsMatch(text, @"^[0-9]+(\.[0-9]+)?$");
        }

        public static bool IsIntegerAllowed(string text)
        {
            return Regex.IsMatch(text, @"^[0-9]+$");
        }

        /// <summary>
        /// An unknown modification name weighs 0.
        /// </summary>
        public static double mod_mass(string mod_name)
        {
            return (double)(mod_hash[mod_name] ?? 0.0);
        }

        /// <summary>
        /// "C(2)H(3)N(1)O(1)" gives C:2, H:3, N:1, O:1. A count may be negative; a missing count
        /// is 1.
        /// </summary>
        public static Dictionary<string, int> parse_composition(string composition)
        {
            Dictionary<string, int> atoms = new Dictionary<string, int>();
            foreach (Match m in Regex.Matches(composition, @"([0-9]*[A-Za-z]+)(\((-?[0-9]+)\))?"))
            {
                int count = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1;
                string name = m.Groups[1].Value;
                atoms[name] = atoms.GetValueOrDefault(name) + count;
            }
            return atoms;
        }

        /// <summary>
        /// Monoisotopic mass of a composition from the loaded elements.
        /// </summary>
        public static double composition_mass(string composition)
        {
            double mass = 0.0;
            foreach (KeyValuePair<string, int> atom in parse_composition(composition))
            {
                List<double> masses = element_mass_hash[atom.Key] as List<double>;
                if (masses == null)
                {
                    throw new Exception("Unknown element \"" + atom.Key + "\" in " + composition);
                }
                mass += masses[0] * atom.Value;
            }
            return mass;
        }

        /// <summary>
        /// Recomputes mass_index from aas with the elements loaded now.
        /// </summary>
        public static void update_AA_Mass()
        {
            for (int row = 0; row < aas.GetLength(0); row++)
            {
                for (int i = 0; i < 26; i++)
                {
                    mass_index[row, i] = aas[row, i] == null ? 0.0 : composition_mass(aas[row, i]);
                }
            }
        }
    }
}
