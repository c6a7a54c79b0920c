using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace pBuild.pLink
{
    /// <summary>
    /// Filters the cross-linked PSMs of a pLink result by title text and by a sequence text found
    /// in either of the two peptides.
    /// </summary>
    public partial class PSM_Filter_Dialog : Window
    {
        private MainWindow mainW = null;

        public PSM_Filter_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
        }

        private void filter_clk(object sender, RoutedEventArgs e)
        {
            string title = title_txt.Text;
            string sq = sq_txt.Text;
            // pLink_result.psms keeps every PSM; empty texts show them all again.
            ObservableCollection<PSM> temp_psms = new ObservableCollection<PSM>(
                mainW.pLink_result.psms.Cast<PSM>().Where(p => p.Title.Contains(title) && (p.Sq.Contains(sq) || p.Sq2.Contains(sq))));
            mainW.data.ItemsSource = temp_psms;
            mainW.display_size.Text = temp_psms.Count.ToString();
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
            mainW.pLink_psm_filter_dialog = null;
        }
    }
}
