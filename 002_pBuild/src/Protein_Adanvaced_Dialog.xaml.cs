/*
 * Lets the user set how many residues one row of the protein sequence view holds, starting from
 * the main window's current setting. OK or Return checks the text, stores the value and redraws
 * the protein. Closing the dialog clears the main window's reference to it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace pBuild
{
    /// <summary>
    /// How many residues one row of the protein sequence view holds; OK redraws the selected
    /// protein.
    /// </summary>
    public partial class Protein_Adanvaced_Dialog : Window
    {
        private MainWindow mainW = null;

        public Protein_Adanvaced_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            alphabet_num_txt.Text = mainW.protein_panel.pddh.alphabet_num_per_row.ToString();
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            // Zero is refused here, on top of any text that IsIntegerAllowed rejects.
            if (!Config_Help.IsIntegerAllowed(alphabet_num_txt.Text) || int.Parse(alphabet_num_txt.Text) == 0)
            {
                MessageBox.Show("Please input a positive integer.");
                return;
            }
            mainW.protein_panel.pddh.alphabet_num_per_row = int.Parse(alphabet_num_txt.Text);
            mainW.display_protein();
        }

        private void enter_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return runs the same check and redraw as the OK button.
                ok_clk(null, null);
            }
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.protein_adanvaced_dialog = null;
        }
    }
}
