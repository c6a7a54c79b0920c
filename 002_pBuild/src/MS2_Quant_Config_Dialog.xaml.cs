/*
 * Copies the pair-quantification settings from mainW.ms2_quant_help and
 * Config_Help.MS2_Match_Ion_Type into the fields. On OK it writes the edited values back into
 * those shared settings and then runs mainW.ms2_quant, which reads them. Closing the dialog clears
 * mainW.ms2_quant_config_dialog.
 */
using System;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// Settings of the labelled fragment-pair quantification (MainWindow.ms2_quant_help and
    /// Config_Help.MS2_Match_Ion_Type); OK runs it over the displayed PSMs.
    /// </summary>
    public partial class MS2_Quant_Config_Dialog : Window
    {
        private MainWindow mainW = null;

        public MS2_Quant_Config_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            MS2_Quant_Help help = mainW.ms2_quant_help;
            Ms2_setting.show_tolerance(tolerance_txt, tolerance_unit_cbx, help.Ppm_mass_error, help.Da_mass_error);
            mz1_txt.Text = help.mz1.ToString();
            mz2_txt.Text = help.mz2.ToString();
            ion_type_txt.Text = Config_Help.MS2_Match_Ion_Type;
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            double tolerance;
            int mz1, mz2;
            // All three fields must parse before anything is stored. For example, "12.5" in an m/z
            // field fails int parsing, and the settings stay unchanged.
            if (!double.TryParse(tolerance_txt.Text, out tolerance) || !int.TryParse(mz1_txt.Text, out mz1) || !int.TryParse(mz2_txt.Text, out mz2))
            {
                MessageBox.Show("Please input a number as tolerance and integers as m/z.");
                return;
            }
            MS2_Quant_Help help = mainW.ms2_quant_help;
            // Index 0 is ppm: 20 is stored as 2E-05 and Da_mass_error keeps its old value. Any
            // other unit sets Ppm_mass_error to 0, which selects Da_mass_error.
            if (tolerance_unit_cbx.SelectedIndex == 0)
            {
                help.Ppm_mass_error = tolerance * 1E-6;
            }
            else
            {
                help.Ppm_mass_error = 0;
                help.Da_mass_error = tolerance;
            }
            help.mz1 = mz1;
            help.mz2 = mz2;
            Config_Help.MS2_Match_Ion_Type = ion_type_txt.Text;
            // This runs last so that the quantification uses the values just stored.
            mainW.ms2_quant();
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms2_quant_config_dialog = null;
        }
    }
}
