using System;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The MS1 scans a chromatogram spans around the selected scan. OK redraws the MS1 view;
    /// Chromatogram opens the chromatogram of the two m/z in the main window's m/z boxes.
    /// </summary>
    public partial class MS1_Advance : Window
    {
        private MainWindow mainW = null;

        public MS1_Advance(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            start_scan_txt.Text = Display_Detail_Help_MS1.Start_Scan.ToString();
            end_scan_txt.Text = Display_Detail_Help_MS1.End_Scan.ToString();
        }

        private bool apply()
        {
            if (!Config_Help.IsIntegerAllowed(start_scan_txt.Text) || !Config_Help.IsIntegerAllowed(end_scan_txt.Text))
            {
                MessageBox.Show("Please input integer scan numbers.");
                return false;
            }
            Display_Detail_Help_MS1.Start_Scan = int.Parse(start_scan_txt.Text);
            Display_Detail_Help_MS1.End_Scan = int.Parse(end_scan_txt.Text);
            return true;
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            if (apply())
            {
                mainW.window_sizeChg_Or_ZommPan_ms1();
            }
        }

        private void chrom_clk(object sender, RoutedEventArgs e)
        {
            if (apply())
            {
                mainW.pop_up_chrom();
            }
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms1_advance_dialog = null;
        }
    }
}
