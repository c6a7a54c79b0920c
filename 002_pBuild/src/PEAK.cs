using System.Collections.ObjectModel;

namespace pBuild
{
    public class PEAK
    {
        public double Mass { get; set; }
        /// <summary>
        /// Relative intensity in spectra read from peak files: the tallest peak is 100.
        /// </summary>
        public double Intensity { get; set; }
        /// <summary>
        /// Charge found by parse_charge on the first peak of an isotope cluster, otherwise 0.
        /// </summary>
        public int Charge { get; set; }
        /// <summary>
        /// True for the later peaks of a cluster that parse_charge found.
        /// </summary>
        public bool Isotope_flag { get; set; }

        public PEAK(double mass, double intensity, int charge, bool isotope_flag)
        {
            this.Mass = mass;
            this.Intensity = intensity;
            this.Charge = charge;
            this.Isotope_flag = isotope_flag;
        }

        /// <summary>
        /// Peaks must be sorted by mass. Every peak whose absolute intensity (Intensity *
        /// max_inten_E / 100) reaches intensity_t and that no earlier cluster took starts a
        /// cluster: the highest charge 1..6 with a peak 1.00335/z above it within 20 ppm wins,
        /// and the chain of such peaks is marked as its isotopes.
        /// </summary>
        public static void parse_charge(ObservableCollection<PEAK> peaks, double max_inten_E, double intensity_t)
        {
            for (int i = 0; i < peaks.Count; i++)
            {
                peaks[i].Charge = 0;
                peaks[i].Isotope_flag = false;
            }
            for (int i = 0; i < peaks.Count; i++)
            {
                if (peaks[i].Isotope_flag || peaks[i].Intensity * max_inten_E / 100 < intensity_t)
                {
                    continue;
                }
                for (int z = 6; z >= 1 && peaks[i].Charge == 0; z--)
                {
                    int k = i;
                    int next = next_isotope(peaks, k, z);
                    while (next != -1)
                    {
                        peaks[i].Charge = z;
                        peaks[next].Isotope_flag = true;
                        k = next;
                        next = next_isotope(peaks, k, z);
                    }
                }
            }
        }

        private static int next_isotope(ObservableCollection<PEAK> peaks, int k, int z)
        {
            double mass = peaks[k].Mass + 1.00335 / z;
            double tol = mass * 2E-05;
            for (int j = k + 1; j < peaks.Count && peaks[j].Mass <= mass + tol; j++)
            {
                if (peaks[j].Mass >= mass - tol)
                {
                    return j;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// One point of a chromatogram: the m/z and absolute intensity found in MS1 scan scan. The
    /// summary distributions use it as a plain (x = mz, y = intensity) point.
    /// </summary>
    public class PEAK_MS1
    {
        public double mz;
        public double intensity;
        public int scan;

        public PEAK_MS1(double mz, double intensity, int scan)
        {
            this.mz = mz;
            this.intensity = intensity;
            this.scan = scan;
        }
    }
}
