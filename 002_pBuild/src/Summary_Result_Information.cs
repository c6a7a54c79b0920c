using System.Collections.Generic;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// The figures of the summary tab.
    /// </summary>
    public class Summary_Result_Information
    {
        public double Specific { get; set; }
        public double N_term_specific { get; set; }
        public double C_term_specific { get; set; }
        public double Non_specific { get; set; }
        public List<PEAK_MS1> length_distribution { get; set; }
        public List<PEAK_MS1> missed_cleavage_distribution { get; set; }
        public List<PEAK_MS1> raw_rates { get; set; }
        public List<Mixed_Spectra> mixed_spectra { get; set; }
        public List<Identification_Modification> modifications { get; set; }
        /// <summary>
        /// Quantification: share of PSMs without a usable ratio, and the mean, median and
        /// standard deviation of the ratios.
        /// </summary>
        public string NaN_number { get; set; }
        public double Mean { get; set; }
        public double Median { get; set; }
        public double Standard_Deviation { get; set; }

        public Summary_Result_Information()
        {
            this.length_distribution = new List<PEAK_MS1>();
            this.missed_cleavage_distribution = new List<PEAK_MS1>();
            this.raw_rates = new List<PEAK_MS1>();
            this.mixed_spectra = new List<Mixed_Spectra>();
            this.modifications = new List<Identification_Modification>();
        }
    }

    /// <summary>
    /// The parameters of the summary tab: the key=value lines of the task file.
    /// </summary>
    public class Summary_Param_Information
    {
        public List<string[]> Parameters { get; set; }
    }

    public class Identification_Modification
    {
        public string modification_name;
        /// <summary>
        /// Target PSMs carrying the modification.
        /// </summary>
        public int psm_number;
    }

    /// <summary>
    /// spectra_number spectra are identified with peptide_number peptides each.
    /// </summary>
    public class Mixed_Spectra
    {
        public int peptide_number;
        public int spectra_number;
    }

    public class Scan_Raw
    {
    }

    /// <summary>
    /// Mass errors and scores of one raw file's PSMs.
    /// </summary>
    public class MassError_Raw
    {
        public List<MassError_Simple> Target_MassError_Scores = new List<MassError_Simple>();
        public List<MassError_Simple> Decoy_MassError_Scores = new List<MassError_Simple>();
        public double Max_MassError_Da;
        public double Max_MassError_PPM;
        public double Max_Score;

        public List<double> get_target_da()
        {
            return Target_MassError_Scores.Select(s => s.MassError_Da).ToList();
        }

        public List<double> get_target_ppm()
        {
            return Target_MassError_Scores.Select(s => s.MassError_PPM).ToList();
        }
    }

    public class MassError_Simple
    {
        public double MassError_Da;
        public double MassError_PPM;
        public double Score;
        /// <summary>
        /// Index of the PSM in the PSM list.
        /// </summary>
        public int PSM_index;

        public MassError_Simple(double massError_Da, double massError_PPM, double score, int psm_index)
        {
            this.MassError_Da = massError_Da;
            this.MassError_PPM = massError_PPM;
            this.Score = score;
            this.PSM_index = psm_index;
        }
    }

    /// <summary>
    /// The five numbers of a box plot and the values outside the whiskers.
    /// </summary>
    public class BoxPlot_Help
    {
        public double Lower_Whisker;
        public double Box_Bottom;
        public double Median;
        public double Box_Top;
        public double Upper_Whisker;
        public List<double> Outliers = new List<double>();

        /// <summary>
        /// values must not be empty. Quartiles are interpolated; the whiskers reach the furthest
        /// values within 1.5 box heights of the box.
        /// </summary>
        public static BoxPlot_Help parse_boxplot(List<double> values)
        {
            List<double> sorted = new List<double>(values);
            sorted.Sort();
            BoxPlot_Help box = new BoxPlot_Help();
            box.Box_Bottom = quantile(sorted, 0.25);
            box.Median = quantile(sorted, 0.5);
            box.Box_Top = quantile(sorted, 0.75);
            double low = box.Box_Bottom - 1.5 * (box.Box_Top - box.Box_Bottom);
            double high = box.Box_Top + 1.5 * (box.Box_Top - box.Box_Bottom);
            box.Lower_Whisker = box.Box_Bottom;
            box.Upper_Whisker = box.Box_Top;
            for (int i = 0; i < sorted.Count; i++)
            {
                if (sorted[i] < low || sorted[i] > high)
                {
                    box.Outliers.Add(sorted[i]);
                }
                else if (sorted[i] < box.Lower_Whisker)
                {
                    box.Lower_Whisker = sorted[i];
                }
                else if (sorted[i] > box.Upper_Whisker)
                {
                    box.Upper_Whisker = sorted[i];
                }
            }
            return box;
        }

        private static double quantile(List<double> sorted, double q)
        {
            double pos = q * (sorted.Count - 1);
            int i = (int)pos;
            if (i + 1 >= sorted.Count)
            {
                return sorted[i];
            }
            return sorted[i] + (pos - i) * (sorted[i + 1] - sorted[i]);
        }
    }
}
