/*
 * Shows the reporter m/z of mainW.ms2_quant_help2 joined by commas. On OK it parses the text into
 * a new list, replaces report_mz with it and runs mainW.ms2_quant2. Closing the dialog clears
 * mainW.ms2_quant_config_dialog2.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The reporter ions of MainWindow.ms2_quant_help2, as comma-separated m/z; OK runs the
    /// reporter-ion quantification over the displayed PSMs.
    /// </summary>
    public partial class MS2_Quant_Config_Dialog2 : Window
    {
        private MainWindow mainW = null;

        public MS2_Quant_Config_Dialog2(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            report_mz_txt.Text = string.Join(",", mainW.ms2_quant_help2.report_mz);
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            List<double> report_mz = new List<double>();
            // Empty entries are dropped, so "126.1,,127.1," gives two values; an empty box stores
            // an empty list. One bad item aborts before report_mz is replaced.
            foreach (string item in report_mz_txt.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double mz;
                if (!double.TryParse(item, out mz))
                {
                    MessageBox.Show(Message_Help.MZ_BE_DOUBLE);
                    return;
                }
                report_mz.Add(mz);
            }
            mainW.ms2_quant_help2.report_mz = report_mz;
            mainW.ms2_quant2();
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms2_quant_config_dialog2 = null;
        }
    }
}
