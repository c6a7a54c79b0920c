using System;
using System.Windows;

namespace pBuild.pLink
{
    /// <summary>
    /// Tries another cross-linked pair (sequences, modifications, link sites) against the
    /// displayed spectrum: OK makes it the main window's psm_help_2, redraws the MS2 spectrum
    /// and lists the pair's ions.
    /// </summary>
    public partial class Ms2_advance : Window
    {
        private MainWindow mainW = null;
        private PSM psm = null;

        public Ms2_advance(MainWindow mainW, PSM psm)
        {
            InitializeComponent();
            this.mainW = mainW;
            this.psm = psm;
            sq1_txt.Text = psm.Sq;
            mod1_txt.Text = psm.Mod_sites;
            site1_txt.Text = psm.Link_site1.ToString();
            sq2_txt.Text = psm.Sq2;
            mod2_txt.Text = psm.Mod_sites2;
            site2_txt.Text = psm.Link_site2.ToString();
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            // The tried pair is a copy; the result row keeps what was identified.
            PSM pair = new PSM();
            pair.Title = psm.Title;
            pair.Pep_flag = psm.Pep_flag;
            pair.Sq = sq1_txt.Text.Trim().ToUpper();
            pair.Mod_sites = mod1_txt.Text;
            pair.Sq2 = sq2_txt.Text.Trim().ToUpper();
            pair.Mod_sites2 = mod2_txt.Text;
            PSM_Help_2 help;
            try
            {
                pair.Link_site1 = int.Parse(site1_txt.Text);
                pair.Link_site2 = int.Parse(site2_txt.Text);
                // Drawn as the main window draws a cross-linked PSM: both peptides on the spectrum.
                help = mainW.link_help(pair, mainW.Dis_help.Psm_help.Spec, mainW.Dis_help.Psm_help);
            }
            catch (Exception)
            {
                MessageBox.Show("Please input sequences of letters, modifications as \"site,name;\" and integer link sites.");
                return;
            }
            mainW.psm_help_2 = help;
            mainW.Dis_help = new Display_Help(help, mainW.Dis_help.ddh, mainW.Dis_help.ddhms1);
            Ms2_setting.redraw(mainW);
            new PSMions(mainW, pair).Show();
        }
    }
}
