using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace pBuild
{
    /// <summary>
    /// Shows the identified proteins whose AC contains the typed text and that have at least the
    /// given number of PSMs.
    /// </summary>
    public partial class Protein_Filter_Dialog : Window
    {
        private MainWindow mainW = null;

        public Protein_Filter_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
        }

        private void filter_clk(object sender, RoutedEventArgs e)
        {
            if (!Config_Help.IsIntegerAllowed(psm_count_txt.Text))
            {
                MessageBox.Show("Please input an integer PSM count.");
                return;
            }
            string ac = AC_txt.Text;
            int min_count = int.Parse(psm_count_txt.Text);
            // A new collection is shown, so identification_proteins itself keeps every protein
            // and an empty AC with count 0 shows them all again.
            ObservableCollection<Protein> proteins = new ObservableCollection<Protein>(
                mainW.protein_panel.identification_proteins.Where(p => p.AC.Contains(ac) && p.psm_index.Count >= min_count));
            mainW.protein_data.ItemsSource = proteins;
            mainW.display_size.Text = proteins.Count.ToString();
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
            mainW.protein_filter_dialog = null;
        }
    }
}
