using System;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The MS2 quantification of the displayed PSMs: the ratios ms2_quant stored on each of them.
    /// </summary>
    public partial class Display_ms2_table : Window
    {
        private MainWindow mainW = null;

        public Display_ms2_table(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            ms2_data.ItemsSource = mainW.display_psms;
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.display_ms2_dialog = null;
        }
    }
}
