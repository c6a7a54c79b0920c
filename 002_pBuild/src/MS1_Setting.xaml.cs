using System;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// MS1 options: the precursor tolerance of the isotope and chromatogram look-ups, the
    /// intensity from which peaks get a charge, and the peak line width. OK redraws the MS1
    /// spectrum.
    /// </summary>
    public partial class MS1_Setting : Window
    {
        private MainWindow mainW = null;

        public MS1_Setting(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            // ms1_mass_error is a fraction of the mass: 2E-05 is 20 ppm.
            tolerance_txt.Text = (mainW.ms1_mass_error * 1E6).ToString();
            intensity_txt.Text = mainW.Intensity_t.ToString();
            peak_size_txt.Text = mainW.Dis_help.ddhms1.peak_size.ToString();
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            double tolerance, intensity, peak_size;
            if (!double.TryParse(tolerance_txt.Text, out tolerance) || !double.TryParse(intensity_txt.Text, out intensity)
                || !double.TryParse(peak_size_txt.Text, out peak_size))
            {
                MessageBox.Show("Please input a number in each field.");
                return;
            }
            mainW.ms1_mass_error = tolerance * 1E-6;
            mainW.Intensity_t = intensity;
            mainW.Dis_help.ddhms1.peak_size = peak_size;
            mainW.window_sizeChg_Or_ZommPan_ms1();
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms1_setting_dialog = null;
        }
    }
}
