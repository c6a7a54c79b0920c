using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace pBuild
{
    /// <summary>
    /// Filters the spectra of an opened MGF file, listed as PSMs, by title text and charge.
    /// </summary>
    public partial class MGF_PSM_Filter_Dialog : Window
    {
        private MainWindow mainW = null;

        public MGF_PSM_Filter_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
        }

        private void filter_clk(object sender, RoutedEventArgs e)
        {
            int charge = 0;
            if (charge_txt.Text != "")
            {
                if (!Config_Help.IsIntegerAllowed(charge_txt.Text))
                {
                    MessageBox.Show("Please input an integer charge.");
                    return;
                }
                charge = int.Parse(charge_txt.Text);
            }
            // psms holds every spectrum of the file; the filtered list is shown as display_psms,
            // so an empty title and charge show all spectra again.
            mainW.display_psms = new ObservableCollection<PSM>(mainW.psms.Where(p => p.Title.Contains(title_txt.Text) && (charge == 0 || p.Charge == charge)));
            mainW.initial_Peptide();
        }

        private void enter_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                filter_clk(null, null);
            }
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.mgf_psm_filter_dialog = null;
        }
    }
}
