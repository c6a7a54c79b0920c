using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The PSM filter of pFind and pNovo tasks. Its settings live in Config_Help.psm_filter_bean,
    /// so they are shown again the next time the dialog opens. The filter_* methods need no window
    /// and are used by the main window's redundancy and same-peptide commands.
    /// </summary>
    public partial class PSM_Filter_Dialog : Window
    {
        private MainWindow mainW = null;

        /// <summary>
        /// Only for the filter_* methods; the window content is not built.
        /// </summary>
        public PSM_Filter_Dialog()
        {
        }

        public PSM_Filter_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            // A pNovo task is shown without the background load that sets the default bean.
            if (Config_Help.psm_filter_bean == null)
            {
                Config_Help.psm_filter_bean = new PSM_Filter_Bean(0, "", 0, "", 0, "Show All", "Show All", "Show All", "Show All",
                    "Target", false, false, 1024, 0, 1024, 0, 1, 0, 0);
            }
            PSM_Filter_Bean bean = Config_Help.psm_filter_bean;
            List<string> mods = new List<string>() { "Show All", "Unmodified" };
            for (int i = 0; i < mainW.psms.Count; i++)
            {
                foreach (Modification mod in Modification.get_modSites(mainW.psms[i].Mod_sites))
                {
                    if (!mods.Contains(mod.Mod_name))
                    {
                        mods.Add(mod.Mod_name);
                    }
                }
            }
            List<string> labels = new List<string>() { "Show All" };
            labels.AddRange(Config_Help.label_name);
            sq_mode_cbx.ItemsSource = new string[] { "Contains", "Equals" };
            title_mode_cbx.ItemsSource = new string[] { "Contains", "Equals" };
            mod_cbx.ItemsSource = mods;
            specific_cbx.ItemsSource = new string[] { "Show All", "Specific", "Semi-Specific", "Non-Specific" };
            label_cbx.ItemsSource = labels;
            missed_cbx.ItemsSource = new string[] { "Show All", "0", "1", "2", "3" };
            target_cbx.ItemsSource = new string[] { "Show All", "Target", "Decoy" };

            sq_mode_cbx.SelectedIndex = bean.Sq_mode;
            sq_txt.Text = bean.Sq;
            title_mode_cbx.SelectedIndex = bean.Title_mode;
            title_txt.Text = bean.Title;
            charge_txt.Text = bean.Charge.ToString();
            // A modification of an earlier task is not in this task's list; "Show All" is taken
            // then.
            mod_cbx.SelectedItem = bean.Modification;
            if (mod_cbx.SelectedIndex == -1)
            {
                mod_cbx.SelectedIndex = 0;
            }
            specific_cbx.SelectedItem = bean.Specific;
            label_cbx.SelectedItem = bean.Label;
            missed_cbx.SelectedItem = bean.Missed_cleavage;
            target_cbx.SelectedItem = bean.Target_Decoy;
            unique_cbx.IsChecked = bean.Is_unique;
            contaminant_cbx.IsChecked = bean.Is_contaminant;
            ratio_min_txt.Text = bean.Ratio_min.ToString();
            ratio_max_txt.Text = bean.Ratio_max.ToString();
            sigma_min_txt.Text = bean.Sigma_min.ToString();
            sigma_max_txt.Text = bean.Sigma_max.ToString();
            q_value_txt.Text = bean.Q_value_max.ToString();
            score_txt.Text = bean.Score_min.ToString();
            length_txt.Text = bean.Length_min.ToString();
        }

        private void filter_clk(object sender, RoutedEventArgs e)
        {
            int charge, length_min;
            double ratio_min, ratio_max, sigma_min, sigma_max, q_value_max, score_min;
            if (!int.TryParse(charge_txt.Text, out charge) || !int.TryParse(length_txt.Text, out length_min)
                || !double.TryParse(ratio_min_txt.Text, out ratio_min) || !double.TryParse(ratio_max_txt.Text, out ratio_max)
                || !double.TryParse(sigma_min_txt.Text, out sigma_min) || !double.TryParse(sigma_max_txt.Text, out sigma_max)
                || !double.TryParse(q_value_txt.Text, out q_value_max) || !double.TryParse(score_txt.Text, out score_min))
            {
                MessageBox.Show("Please input a number in each number field.");
                return;
            }
            PSM_Filter_Bean bean = new PSM_Filter_Bean(sq_mode_cbx.SelectedIndex, sq_txt.Text, title_mode_cbx.SelectedIndex, title_txt.Text,
                charge, mod_cbx.SelectedItem as string, specific_cbx.SelectedItem as string, label_cbx.SelectedItem as string,
                missed_cbx.SelectedItem as string, target_cbx.SelectedItem as string, unique_cbx.IsChecked == true,
                contaminant_cbx.IsChecked == true, ratio_max, ratio_min, sigma_max, sigma_min, q_value_max, score_min, length_min);
            Config_Help.psm_filter_bean = bean;

            // psms, the PSMs within the FDR, is left whole; the kept ones are shown as
            // display_psms.
            mainW.display_psms = new ObservableCollection<PSM>(mainW.psms.Where(p => is_kept(p, bean)));
            mainW.initial_Peptide();
        }

        /// <summary>
        /// Text modes: 0 contains, 1 equals. Bounds are inclusive. Specificity: "Specific" is 'S',
        /// "Semi-Specific" 'N' or 'C', "Non-Specific" any other flag.
        /// </summary>
        private static bool is_kept(PSM psm, PSM_Filter_Bean bean)
        {
            if (!(bean.Sq_mode == 0 ? psm.Sq.Contains(bean.Sq) : psm.Sq == bean.Sq)
                || !(bean.Title_mode == 0 ? psm.Title.Contains(bean.Title) : psm.Title == bean.Title)
                || (bean.Charge != 0 && psm.Charge != bean.Charge))
            {
                return false;
            }
            if (bean.Modification == "Unmodified" && psm.Mod_sites != ""
                || bean.Modification != "Show All" && bean.Modification != "Unmodified"
                    && !Modification.get_modSites(psm.Mod_sites).Any(m => m.Mod_name == bean.Modification))
            {
                return false;
            }
            if (bean.Specific == "Specific" && psm.Specific_flag != 'S'
                || bean.Specific == "Semi-Specific" && psm.Specific_flag != 'N' && psm.Specific_flag != 'C'
                || bean.Specific == "Non-Specific" && (psm.Specific_flag == 'S' || psm.Specific_flag == 'N' || psm.Specific_flag == 'C'))
            {
                return false;
            }
            if (bean.Label != "Show All" && Config_Help.label_name[int.Parse(psm.Pep_flag)] != bean.Label
                || bean.Missed_cleavage != "Show All" && psm.Missed_cleavage_number.ToString() != bean.Missed_cleavage
                || bean.Target_Decoy != "Show All" && psm.Is_target_flag != (bean.Target_Decoy == "Target"))
            {
                return false;
            }
            // AC lists the proteins of the peptide, '/'-separated; a unique peptide has one.
            if (bean.Is_unique && psm.AC.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length != 1
                || bean.Is_contaminant && !psm.is_Contaminant())
            {
                return false;
            }
            return psm.Ratio >= bean.Ratio_min && psm.Ratio <= bean.Ratio_max
                && psm.Sigma >= bean.Sigma_min && psm.Sigma <= bean.Sigma_max
                && psm.Q_value <= bean.Q_value_max && psm.Score >= bean.Score_min
                && psm.Sq.Length >= bean.Length_min;
        }

        /// <summary>
        /// The PSMs of psms with the same peptide as psm: the same sequence and modifications.
        /// </summary>
        public ObservableCollection<PSM> filter_byPeptide(PSM psm, ObservableCollection<PSM> psms)
        {
            return new ObservableCollection<PSM>(psms.Where(p => p.Sq == psm.Sq && p.Mod_sites == psm.Mod_sites));
        }

        /// <summary>
        /// The PSMs of psms with the same sequence as psm, whatever their modifications.
        /// </summary>
        public ObservableCollection<PSM> filter_bySQ(PSM psm, ObservableCollection<PSM> psms)
        {
            return new ObservableCollection<PSM>(psms.Where(p => p.Sq == psm.Sq));
        }

        /// <summary>
        /// One PSM per peptide (sequence and modifications): the first in the order of psms.
        /// </summary>
        public ObservableCollection<PSM> filter_removeByPeptide(ObservableCollection<PSM> psms)
        {
            HashSet<string> seen = new HashSet<string>();
            return new ObservableCollection<PSM>(psms.Where(p => seen.Add(p.Sq + "@" + p.Mod_sites)));
        }

        /// <summary>
        /// One PSM per sequence: the first in the order of psms.
        /// </summary>
        public ObservableCollection<PSM> filter_removeBySQ(ObservableCollection<PSM> psms)
        {
            HashSet<string> seen = new HashSet<string>();
            return new ObservableCollection<PSM>(psms.Where(p => seen.Add(p.Sq)));
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.psm_filter_dialog = null;
        }
    }
}
