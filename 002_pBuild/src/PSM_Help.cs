using System;
using System.Collections.Generic;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// One peptide (or, for a mixed spectrum, several peptides) against one MS2 spectrum: the
    /// theoretical fragment ions and their matching to the spectrum peaks.
    /// </summary>
    public class PSM_Help
    {
        internal const double Proton = 1.00727647012;
        internal const double H2O = 18.0105646863;
        internal const double NH3 = 17.0265491015;
        internal const double CO = 27.9949146221;
        internal const double H = 1.00782503207;

        public Spectra Spec;
        public Peptide Pep;
        /// <summary>
        /// A fraction of the mass, as elsewhere in pBuild: 2E-05 is 20 ppm. Match(1) uses it,
        /// Match(0) uses Da_mass_error.
        /// </summary>
        public double Ppm_mass_error = 2E-05;
        public double Da_mass_error = 0.02;
        /// <summary>
        /// 0: one peptide (Pep); 1: a mixed spectrum, the peptides of Switch_PSM_Help(Spectra,
        /// List&lt;Peptide&gt;, ...).
        /// </summary>
        public int Mix_Flag = 0;
        public int Peptide_Number { get { return Mix_Flag == 1 ? peps.Count : 1; } }
        internal List<Peptide> peps = new List<Peptide>();
        internal List<int> charges = new List<int>();
        /// <summary>
        /// N-terminal series (a, b, c) and C-terminal series (y, z) drawn from the activation type.
        /// </summary>
        internal List<string> ion_types = new List<string>();

        public PSM_Help(string HCD_ETD_Type)
        {
            if (HCD_ETD_Type.Contains("HCD") || !HCD_ETD_Type.Contains("ETD"))
            {
                ion_types.Add("b");
                ion_types.Add("y");
            }
            if (HCD_ETD_Type.Contains("ETD"))
            {
                ion_types.Add("c");
                ion_types.Add("z");
            }
        }

        /// <summary>
        /// The spectrum, peptide, tolerances and ion series of psm_help, for one peptide (a mixed
        /// spectrum's other peptides are not taken).
        /// </summary>
        public PSM_Help(PSM_Help psm_help)
        {
            Spec = psm_help.Spec;
            Pep = psm_help.Pep;
            Ppm_mass_error = psm_help.Ppm_mass_error;
            Da_mass_error = psm_help.Da_mass_error;
            ion_types = psm_help.ion_types;
        }

        public void Switch_PSM_Help(Spectra spec, Peptide pep)
        {
            Spec = spec;
            Pep = pep;
            Mix_Flag = 0;
        }

        /// <summary>
        /// A mixed spectrum: every peptide is matched with the precursor charge at the same index
        /// of charges. Pep is the first peptide.
        /// </summary>
        public void Switch_PSM_Help(Spectra spec, List<Peptide> peptides, List<double> retTimes, List<int> charges)
        {
            Spec = spec;
            Pep = peptides.Count > 0 ? peptides[0] : null;
            peps = peptides;
            this.charges = charges;
            Mix_Flag = 1;
        }

        /// <summary>
        /// Residue masses of pep with label row flag of Config_Help.mass_index, its modifications
        /// added on their residues (residue_of).
        /// </summary>
        internal static double[] residue_masses(Peptide pep, int flag)
        {
            string sq = pep.Sq;
            double[] masses = new double[sq.Length];
            for (int i = 0; i < sq.Length; i++)
            {
                masses[i] = Config_Help.mass_index[flag, sq[i] - 'A'];
            }
            if (pep.Mods != null && sq.Length > 0)
            {
                foreach (Modification mod in pep.Mods)
                {
                    masses[residue_of(mod, sq.Length)] += Config_Help.mod_mass(mod.Mod_name);
                }
            }
            return masses;
        }

        /// <summary>
        /// Index of the residue mod sits on: site 0, the N-terminus, is the first residue; site
        /// length+1, the C-terminus, the last.
        /// </summary>
        internal static int residue_of(Modification mod, int length)
        {
            return Math.Min(Math.Max(mod.Index - 1, 0), length - 1);
        }

        /// <summary>
        /// Neutral monoisotopic mass of pep in label row flag.
        /// </summary>
        internal static double peptide_mass(Peptide pep, int flag)
        {
            return residue_masses(pep, flag).Sum() + H2O;
        }

        internal class Ion
        {
            public string Name;
            public double Mz;
            public int Position;
            public bool N_term;
            public int Charge;
        }

        /// <summary>
        /// Fragment ions 1..length-1 of every series in types, at charges 1..max(1, charge-1).
        /// Names are the series and position, with one '+' per charge above 1 ("b3", "y5++").
        /// </summary>
        internal static List<Ion> get_ions(Peptide pep, int flag, int charge, List<string> types)
        {
            List<Ion> ions = new List<Ion>();
            if (pep == null || string.IsNullOrEmpty(pep.Sq))
            {
                return ions;
            }
            double[] masses = residue_masses(pep, flag);
            int n = masses.Length;
            int max_charge = Math.Max(1, charge - 1);
            foreach (string type in types)
            {
                bool n_term = type == "a" || type == "b" || type == "c";
                double sum = 0;
                for (int i = 1; i < n; i++)
                {
                    sum += n_term ? masses[i - 1] : masses[n - i];
                    double neutral = 0;
                    switch (type)
                    {
                        case "a": neutral = sum - CO; break;
                        case "b": neutral = sum; break;
                        case "c": neutral = sum + NH3; break;
                        case "y": neutral = sum + H2O; break;
                        case "z": neutral = sum + H2O - NH3 + H; break;
                    }
                    for (int z = 1; z <= max_charge; z++)
                    {
                        Ion ion = new Ion();
                        ion.Name = type + i + new string('+', z - 1);
                        ion.Mz = (neutral + z * Proton) / z;
                        ion.Position = i;
                        ion.N_term = n_term;
                        ion.Charge = z;
                        ions.Add(ion);
                    }
                }
            }
            return ions;
        }

        /// <summary>
        /// Index of the most intense peak of Spec within the tolerance around mz, or -1. mode 1
        /// uses Ppm_mass_error, mode 0 Da_mass_error.
        /// </summary>
        internal int match_peak(double mz, int mode)
        {
            return most_intense(Spec.Peaks, mz, mode == 1 ? mz * Ppm_mass_error : Da_mass_error);
        }

        /// <summary>
        /// Index of the most intense of peaks within tolerance of mz, or -1.
        /// </summary>
        internal static int most_intense(IList<PEAK> peaks, double mz, double tolerance)
        {
            int index = -1;
            for (int i = 0; i < peaks.Count; i++)
            {
                if (Math.Abs(peaks[i].Mass - mz) <= tolerance && (index == -1 || peaks[i].Intensity > peaks[index].Intensity))
                {
                    index = i;
                }
            }
            return index;
        }

        internal int match_mode()
        {
            return Ppm_mass_error != 0 ? 1 : 0;
        }

        /// <summary>
        /// Share of the spectrum's intensity explained by the ions of the peptides, each peak
        /// counted once: 0..1.
        /// </summary>
        private double match_ratio(List<Peptide> peptides, List<int> pep_charges, int mode)
        {
            double all = Spec.Peaks.Sum(peak => peak.Intensity);
            if (all == 0)
            {
                return 0;
            }
            HashSet<int> matched = new HashSet<int>();
            for (int k = 0; k < peptides.Count; k++)
            {
                foreach (Ion ion in get_ions(peptides[k], peptides[k].Tag_Flag, pep_charges[k], ion_types))
                {
                    int index = match_peak(ion.Mz, mode);
                    if (index != -1)
                    {
                        matched.Add(index);
                    }
                }
            }
            return matched.Sum(i => Spec.Peaks[i].Intensity) / all;
        }

        public double Match(int mode)
        {
            return match_ratio(new List<Peptide>() { Pep }, new List<int>() { Spec.Charge }, mode);
        }

        public double Match_Mix(int mode)
        {
            return match_ratio(peps, charges, mode);
        }

        /// <summary>
        /// Matched intensity at every cleavage site: N_term[i-1] sums the N-terminal ions of
        /// length i, C_term[i-1] the C-terminal ions of length i, over all charges.
        /// </summary>
        public Similarity.N_C_Term_Intensity Match_SIM()
        {
            Similarity.N_C_Term_Intensity inten = new Similarity.N_C_Term_Intensity();
            inten.Title = Spec.Title;
            inten.Charge = Spec.Charge;
            inten.Flag = Pep.Tag_Flag;
            for (int i = 1; i < Pep.Sq.Length; i++)
            {
                inten.N_term.Add(0);
                inten.C_term.Add(0);
            }
            int mode = match_mode();
            foreach (Ion ion in get_ions(Pep, Pep.Tag_Flag, Spec.Charge, ion_types))
            {
                int index = match_peak(ion.Mz, mode);
                if (index != -1)
                {
                    (ion.N_term ? inten.N_term : inten.C_term)[ion.Position - 1] += Spec.Peaks[index].Intensity;
                }
            }
            return inten;
        }

        /// <summary>
        /// Monoisotopic precursor m/z of Pep at the spectrum's charge, one per label row 1..number.
        /// </summary>
        public List<double> get_masses(int number)
        {
            List<double> masses = new List<double>();
            for (int flag = 1; flag <= number; flag++)
            {
                masses.Add((peptide_mass(Pep, flag) + Spec.Charge * Proton) / Spec.Charge);
            }
            return masses;
        }

        /// <summary>
        /// Labelled fragment pairs: the a ions and the activation's series of Pep computed once
        /// per label row of Config_Help.mass_index (channel 0 = row 1, channel 1 = row 2, and row
        /// 3 when it is defined). Every channel list is parallel to annotations: Mass is the
        /// theoretical m/z in that channel, Intensity that of the matched peak (0 when none). The
        /// tolerances are this PSM_Help's, which the caller copies from ms2_quant_help.
        /// </summary>
        public List<List<PEAK>> Match2(int mode, MS2_Quant_Help ms2_quant_help, ref List<string> annotations)
        {
            List<string> types = new List<string>() { "a" };
            types.AddRange(ion_types);
            int channels = Config_Help.aas[3, 0] == null ? 2 : 3;
            List<List<PEAK>> pairs = new List<List<PEAK>>();
            annotations.Clear();
            for (int flag = 1; flag <= channels; flag++)
            {
                List<PEAK> channel = new List<PEAK>();
                foreach (Ion ion in get_ions(Pep, flag, Spec.Charge, types))
                {
                    int index = match_peak(ion.Mz, mode);
                    channel.Add(new PEAK(ion.Mz, index == -1 ? 0 : Spec.Peaks[index].Intensity, 0, false));
                    if (flag == 1)
                    {
                        annotations.Add(ion.Name);
                    }
                }
                pairs.Add(channel);
            }
            return pairs;
        }

        /// <summary>
        /// Reporter ions: one peak per m/z of ms2_quant_help2.report_mz, with the intensity of the
        /// most intense peak within Ppm_mass_error (0 when none). Element 0 is the reference
        /// channel.
        /// </summary>
        public List<PEAK> Match3(MS2_Quant_Help2 ms2_quant_help2)
        {
            List<PEAK> peaks = new List<PEAK>();
            foreach (double mz in ms2_quant_help2.report_mz)
            {
                int index = match_peak(mz, match_mode());
                peaks.Add(new PEAK(mz, index == -1 ? 0 : Spec.Peaks[index].Intensity, 0, false));
            }
            return peaks;
        }
    }
}
