using System;
using System.Collections.ObjectModel;

namespace pBuild
{
    public class Spectra
    {
        public string Title { get; set; }
        public int Charge { get; set; }
        /// <summary>
        /// Precursor m/z.
        /// </summary>
        public double Pepmass { get; set; }
        public ObservableCollection<PEAK> Peaks { get; set; }
        /// <summary>
        /// Absolute intensity of the tallest peak, the 100 of the relative intensities.
        /// </summary>
        public double Max_inten_E { get; set; }

        public Spectra(string title, int charge, double pepmass, ObservableCollection<PEAK> peaks, double max_inten_E)
        {
            this.Title = title;
            this.Charge = charge;
            this.Pepmass = pepmass;
            this.Peaks = peaks;
            this.Max_inten_E = max_inten_E;
        }

        /// <summary>
        /// Removes isotope peaks: a peak lying 1.00335/z (z = 1, 2) above a more intense peak,
        /// within mass * ppm_mass_error when that is nonzero (a fraction, 2E-05 is 20 ppm), else
        /// within da_mass_error.
        /// </summary>
        public void preprocess(double ppm_mass_error, double da_mass_error)
        {
            ObservableCollection<PEAK> kept = new ObservableCollection<PEAK>();
            for (int i = 0; i < Peaks.Count; i++)
            {
                double tol = (ppm_mass_error != 0) ? Peaks[i].Mass * ppm_mass_error : da_mass_error;
                bool is_isotope = false;
                for (int j = i - 1; j >= 0 && Peaks[i].Mass - Peaks[j].Mass <= 1.00335 + tol && !is_isotope; j--)
                {
                    for (int z = 1; z <= 2; z++)
                    {
                        if (Math.Abs(Peaks[i].Mass - Peaks[j].Mass - 1.00335 / z) <= tol && Peaks[j].Intensity > Peaks[i].Intensity)
                        {
                            is_isotope = true;
                        }
                    }
                }
                if (!is_isotope)
                {
                    kept.Add(Peaks[i]);
                }
            }
            Peaks = kept;
        }
    }

    public class Spectra_MS1
    {
        public ObservableCollection<PEAK> Peaks { get; set; }
        public int Scan { get; set; }
        /// <summary>
        /// Survey scans moved from the precursor scan of the selected PSM.
        /// </summary>
        public int Scan_relative { get; set; }
        /// <summary>
        /// Precursor m/z of the MS2 scan.
        /// </summary>
        public double Pepmass_ms2 { get; set; }
        public double Pepmass_theory { get; set; }
        public double Charge { get; set; }
        public double Max_inten_E { get; set; }
        public double Retention_Time { get; set; }
        /// <summary>
        /// m/z and index of the precursor peak found in this scan.
        /// </summary>
        public double Pepmass { get; set; }
        public int Fragment_index { get; set; }

        public Spectra_MS1(ObservableCollection<PEAK> peaks, int scan, int scan_relative, double pepmass_ms2, double pepmass_theory, double charge, double max_inten_E)
        {
            this.Peaks = peaks;
            this.Scan = scan;
            this.Scan_relative = scan_relative;
            this.Pepmass_ms2 = pepmass_ms2;
            this.Pepmass_theory = pepmass_theory;
            this.Charge = charge;
            this.Max_inten_E = max_inten_E;
            this.Fragment_index = -1;
        }
    }
}
