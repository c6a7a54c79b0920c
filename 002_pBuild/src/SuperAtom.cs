using System;
using System.Collections.Generic;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// Isotope distribution of a peptide (or a cross-linked pair) from its elemental
    /// composition: the element distributions of Config_Help (element ini) raised to their atom
    /// counts and convolved, peak by peak of nominal mass. mass[j] is the neutral mass of the
    /// j-th peak (the monoisotopic one first), prop[j] its abundance relative to the highest
    /// peak, type the number of peaks.
    /// </summary>
    public class SuperAtom
    {
        public List<double> mass = new List<double>();
        public List<double> prop = new List<double>();
        public int type;

        /// <summary>
        /// Peaks kept: the envelope of a peptide up to about 10 kDa fits.
        /// </summary>
        private const int MAX_PEAK = 20;

        /// <summary>
        /// pep in label row flag, with its modifications at the sites in mod_site.
        /// </summary>
        public static SuperAtom ControlMass(Peptide pep, int flag, List<int> mod_site)
        {
            Dictionary<string, int> atoms = new Dictionary<string, int>();
            add_peptide(atoms, pep, flag, mod_site);
            return distribution(atoms);
        }

        /// <summary>
        /// pep1 (label row flag1) and pep2 (flag2) joined by the cross-linker link_name.
        /// </summary>
        public static SuperAtom ControlMass(Peptide pep1, Peptide pep2, string link_name, int flag1, int flag2)
        {
            Dictionary<string, int> atoms = new Dictionary<string, int>();
            add_peptide(atoms, pep1, flag1, pep1.Mods.Select(mod => mod.Index).ToList());
            add_peptide(atoms, pep2, flag2, pep2.Mods.Select(mod => mod.Index).ToList());
            add(atoms, Config_Help.link_composition_hash[link_name] as string);
            return distribution(atoms);
        }

        private static void add_peptide(Dictionary<string, int> atoms, Peptide pep, int flag, List<int> mod_site)
        {
            foreach (char aa in pep.Sq)
            {
                add(atoms, Config_Help.aas[flag, aa - 'A']);
            }
            add(atoms, "H(2)O(1)");
            foreach (Modification mod in pep.Mods)
            {
                if (mod_site.Contains(mod.Index))
                {
                    add(atoms, Config_Help.mod_composition_hash[mod.Mod_name] as string);
                }
            }
        }

        /// <summary>
        /// An unknown composition (null) adds nothing, as an unknown modification weighs 0.
        /// </summary>
        private static void add(Dictionary<string, int> atoms, string composition)
        {
            if (composition == null)
            {
                return;
            }
            foreach (KeyValuePair<string, int> atom in Config_Help.parse_composition(composition))
            {
                atoms[atom.Key] = (atoms.ContainsKey(atom.Key) ? atoms[atom.Key] : 0) + atom.Value;
            }
        }

        private static SuperAtom distribution(Dictionary<string, int> atoms)
        {
            // p[k]: probability of k extra nominal mass units; m[k]: mean mass of those molecules.
            double[] p = new double[MAX_PEAK];
            double[] m = new double[MAX_PEAK];
            p[0] = 1;
            foreach (KeyValuePair<string, int> atom in atoms)
            {
                List<double> masses = Config_Help.element_mass_hash[atom.Key] as List<double>;
                List<double> abundances = Config_Help.element_abundance_hash[atom.Key] as List<double>;
                if (masses == null)
                {
                    throw new Exception("Unknown element \"" + atom.Key + "\"");
                }
                double[] ep = new double[MAX_PEAK];
                double[] em = new double[MAX_PEAK];
                double all = abundances.Sum();
                for (int i = 0; i < masses.Count; i++)
                {
                    int k = (int)Math.Round(masses[i] - masses[0]);
                    if (k < MAX_PEAK && abundances[i] > 0)
                    {
                        em[k] = (em[k] * ep[k] + masses[i] * abundances[i] / all) / (ep[k] + abundances[i] / all);
                        ep[k] += abundances[i] / all;
                    }
                }
                // The element to the power of its count, by repeated squaring.
                for (int n = atom.Value; n > 0; n >>= 1)
                {
                    if ((n & 1) == 1)
                    {
                        convolve(ref p, ref m, ep, em);
                    }
                    convolve(ref ep, ref em, ep, em);
                }
            }
            SuperAtom super_atom = new SuperAtom();
            double max = p.Max();
            for (int k = 0; k < MAX_PEAK; k++)
            {
                if (p[k] > 0)
                {
                    super_atom.mass.Add(m[k]);
                    super_atom.prop.Add(p[k] / max);
                }
            }
            super_atom.type = super_atom.mass.Count;
            return super_atom;
        }

        private static void convolve(ref double[] p1, ref double[] m1, double[] p2, double[] m2)
        {
            double[] p = new double[MAX_PEAK];
            double[] m = new double[MAX_PEAK];
            for (int i = 0; i < MAX_PEAK; i++)
            {
                for (int j = 0; i + j < MAX_PEAK; j++)
                {
                    double q = p1[i] * p2[j];
                    if (q > 0)
                    {
                        m[i + j] = (m[i + j] * p[i + j] + (m1[i] + m2[j]) * q) / (p[i + j] + q);
                        p[i + j] += q;
                    }
                }
            }
            p1 = p;
            m1 = m;
        }
    }
}
