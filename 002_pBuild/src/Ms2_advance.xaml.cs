using System;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// Advanced MS2 options for one PSM: try another peptide (sequence and modifications) against
    /// its spectrum, and remove isotope peaks before matching. The peptide becomes the main
    /// window's new_peptide, which the ion export and the chromatogram then use.
    /// </summary>
    public partial class Ms2_advance : Window
    {
        /// <summary>
        /// True removes isotope peaks before a spectrum is matched, here and in the PSM score
        /// export.
        /// </summary>
        public static bool is_preprocess = false;

        private MainWindow mainW = null;
        private PSM psm = null;

        /// <summary>
        /// index is the PSM's position in all_psms; -1 (not found there) takes the selected PSM.
        /// </summary>
        public Ms2_advance(MainWindow mainW, int index)
        {
            InitializeComponent();
            this.mainW = mainW;
            this.psm = index == -1 ? mainW.selected_psm : mainW.all_psms[index];
            sq_txt.Text = psm.Sq;
            mod_txt.Text = psm.Mod_sites;
            preprocess_cbx.IsChecked = is_preprocess;
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            is_preprocess = preprocess_cbx.IsChecked == true;
            int flag = int.Parse(psm.Pep_flag);
            Peptide pep;
            try
            {
                pep = Peptide.get_peptide(sq_txt.Text.Trim().ToUpper(), mod_txt.Text, flag);
            }
            catch (Exception)
            {
                // Letters outside A-Z or a malformed site list leave the spectrum as it is.
                MessageBox.Show("Please input a sequence of letters and modifications as \"site,name;\", for example \"2,Oxidation[M];\".");
                return;
            }

            // A pFind spectrum is read again, so isotope removal can be undone; otherwise the
            // displayed one is copied, leaving the loaded spectrum as it was.
            Spectra spec = null;
            if (mainW.task_flag == "pFind")
            {
                Peptide read_pep = null;
                mainW.parse_PSM(psm, ref spec, ref read_pep);
            }
            else
            {
                spec = (mainW.Dis_help.Psm_help ?? mainW.psm_help).Spec;
            }
            spec = new Spectra(spec.Title, spec.Charge, spec.Pepmass, spec.Peaks, spec.Max_inten_E);
            mainW.psm_help.Switch_PSM_Help(spec, pep);
            if (is_preprocess)
            {
                mainW.psm_help.Spec.preprocess(mainW.psm_help.Ppm_mass_error, mainW.psm_help.Da_mass_error);
            }
            mainW.new_peptide = pep;
            mainW.Dis_help = new Display_Help(mainW.psm_help, mainW.Dis_help.ddh, mainW.Dis_help.ddhms1);
            Ms2_setting.redraw(mainW);
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms2_advance_dialog = null;
        }
    }
}
