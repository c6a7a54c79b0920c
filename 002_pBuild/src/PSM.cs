using System.Collections.Generic;

namespace pBuild
{
    /// <summary>
    /// One peptide-spectrum match, one row of the PSM grid. Title is
    /// "raw.scan.scan.charge.precursor.dta".
    /// </summary>
    public class PSM
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Sq { get; set; }
        /// <summary>
        /// Modifications in the form described on Modification.
        /// </summary>
        public string Mod_sites { get; set; }
        public int Charge { get; set; }
        /// <summary>
        /// Experimental and theoretical MH+; Delta_mass is their difference in Da.
        /// </summary>
        public double Spectra_mass { get; set; }
        public double Theory_sq_mass { get; set; }
        public double Delta_mass { get; set; }
        public double Delta_mass_PPM { get; set; }
        public double Score { get; set; }
        public double Q_value { get; set; }
        /// <summary>
        /// 'S' specific at both ends, 'N' or 'C' specific at that end only, anything else
        /// non-specific.
        /// </summary>
        public char Specific_flag { get; set; }
        public int Missed_cleavage_number { get; set; }
        /// <summary>
        /// Accessions of the proteins holding the peptide, '/'-separated.
        /// </summary>
        public string AC { get; set; }
        /// <summary>
        /// Indexes of those proteins in Protein_Panel.identification_proteins.
        /// </summary>
        public List<int> Protein_index { get; set; }
        public bool Is_target_flag { get; set; }
        /// <summary>
        /// Label index of the peptide, an index into Config_Help.label_name; pLink results use
        /// "label|link", the link counted from 1.
        /// </summary>
        public string Pep_flag { get; set; }
        public double Ratio { get; set; }
        public double Ratio2 { get; set; }
        public double Sigma { get; set; }
        public double Ms2_ratio { get; set; }
        public double Ms2_ratio_a1 { get; set; }
        public double A1_intensity { get; set; }
        /// <summary>
        /// De novo residue scores, comma-joined.
        /// </summary>
        public string AA_Score { get; set; }

        public PSM()
        {
            this.Title = "";
            this.Sq = "";
            this.Mod_sites = "";
            this.AC = "";
            this.Pep_flag = "0";
            this.AA_Score = "";
            this.Protein_index = new List<int>();
            this.Is_target_flag = true;
        }

        public static PSM getPSM_BySpectra(Spectra spectra)
        {
            PSM psm = new PSM();
            psm.Title = spectra.Title;
            psm.Charge = spectra.Charge;
            psm.Spectra_mass = spectra.Pepmass * spectra.Charge - (spectra.Charge - 1) * PSM_Help.Proton;
            return psm;
        }

        public string get_rawname()
        {
            return Title.Split('.')[0];
        }

        public int get_scan()
        {
            return int.Parse(Title.Split('.')[1]);
        }

        public double get_charge()
        {
            return Charge;
        }

        public bool is_Contaminant()
        {
            return AC.Contains("CON_");
        }

        public static string ToHeaderNoRatio()
        {
            return "ID\tTitle\tSequence\tModification\tCharge\tSpectrum_MH+\tCalc_MH+\tDelta_Mass(Da)\tDelta_Mass(ppm)\tScore\tQ-value\tSpecific\tMissed_Cleavages\tProteins\tTarget/Decoy\tLabel";
        }

        public string ToStringNoRatio()
        {
            return Id + "\t" + Title + "\t" + Sq + "\t" + Mod_sites + "\t" + Charge + "\t" + Spectra_mass.ToString("F5") + "\t" + Theory_sq_mass.ToString("F5")
                + "\t" + Delta_mass.ToString("F5") + "\t" + Delta_mass_PPM.ToString("F2") + "\t" + Score + "\t" + Q_value + "\t" + Specific_flag + "\t"
                + Missed_cleavage_number + "\t" + AC + "\t" + (Is_target_flag ? "target" : "decoy") + "\t" + Pep_flag;
        }

        public static string ToHeaderWithRatio()
        {
            return ToHeaderNoRatio() + "\tRatio\tInterference_Score";
        }

        public string ToStringWithRatio()
        {
            return ToStringNoRatio() + "\t" + Ratio + "\t" + Sigma;
        }

        public static string ToHeaderWithRatio2()
        {
            return ToHeaderNoRatio() + "\tMS2_Ratio\tMS2_Ratio_A1\tA1_Intensity";
        }

        public string ToStringWithRatio2()
        {
            return ToStringNoRatio() + "\t" + Ms2_ratio + "\t" + Ms2_ratio_a1 + "\t" + A1_intensity;
        }

        public static string ToHeaderNovo()
        {
            return "ID\tTitle\tSequence\tModification\tCharge\tSpectrum_MH+\tDelta_Mass(ppm)\tScore\tAA_Score";
        }

        public string ToStringNovo()
        {
            return Id + "\t" + Title + "\t" + Sq + "\t" + Mod_sites + "\t" + Charge + "\t" + Spectra_mass.ToString("F5") + "\t" + Delta_mass_PPM.ToString("F2")
                + "\t" + Score + "\t" + AA_Score;
        }

        /// <summary>
        /// The caller appends the retention time as the last column.
        /// </summary>
        public static string ToHeaderRetentionTime()
        {
            return "ID\tTitle\tSequence\tModification\tCharge\tScore\tRetention_Time";
        }

        public string ToStringRetentionTime()
        {
            return Id + "\t" + Title + "\t" + Sq + "\t" + Mod_sites + "\t" + Charge + "\t" + Score;
        }
    }

    /// <summary>
    /// The settings of the PSM filter, in its constructor's order: a mode and a text for the
    /// sequence and for the title, the charge (0 for all), the list choices ("Show All",
    /// "Target"), two switches, then bounds.
    /// </summary>
    public class PSM_Filter_Bean
    {
        public int Sq_mode;
        public string Sq;
        public int Title_mode;
        public string Title;
        public int Charge;
        public string Modification;
        public string Specific;
        public string Label;
        public string Missed_cleavage;
        public string Target_Decoy;
        public bool Is_unique;
        public bool Is_contaminant;
        public double Ratio_max;
        public double Ratio_min;
        public double Sigma_max;
        public double Sigma_min;
        public double Q_value_max;
        public double Score_min;
        public int Length_min;

        public PSM_Filter_Bean(int sq_mode, string sq, int title_mode, string title, int charge, string modification, string specific,
            string label, string missed_cleavage, string target_decoy, bool is_unique, bool is_contaminant, double ratio_max, double ratio_min,
            double sigma_max, double sigma_min, double q_value_max, double score_min, int length_min)
        {
            this.Sq_mode = sq_mode;
            this.Sq = sq;
            this.Title_mode = title_mode;
            this.Title = title;
            this.Charge = charge;
            this.Modification = modification;
            this.Specific = specific;
            this.Label = label;
            this.Missed_cleavage = missed_cleavage;
            this.Target_Decoy = target_decoy;
            this.Is_unique = is_unique;
            this.Is_contaminant = is_contaminant;
            this.Ratio_max = ratio_max;
            this.Ratio_min = ratio_min;
            this.Sigma_max = sigma_max;
            this.Sigma_min = sigma_min;
            this.Q_value_max = q_value_max;
            this.Score_min = score_min;
            this.Length_min = length_min;
        }
    }
}
