using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace pBuild.pLink
{
    /// <summary>
    /// The fragment ions of both peptides of a cross-linked PSM matched against the displayed
    /// spectrum, with the tolerance and ion series it is displayed with. A fragment holding the
    /// link site also carries the other peptide and the linker.
    /// </summary>
    public partial class PSMions : Window
    {
        public PSMions(MainWindow mainW, PSM psm)
        {
            InitializeComponent();
            PSM_Help shown = mainW.Dis_help.Psm_help;
            int flag = int.Parse(psm.Pep_flag.Split('|')[0]);
            Peptide pep1 = Peptide.get_peptide(psm.Sq, psm.Mod_sites, flag);
            Peptide pep2 = Peptide.get_peptide(psm.Sq2, psm.Mod_sites2, flag);
            double link_mass = PSM_Help_2.link_mass(psm, mainW.pLink_result);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#" + psm.Title);
            sb.AppendLine("ion\tm/z\tmatched m/z\tintensity");
            write_ions(sb, shown, pep1, psm.Link_site1, PSM_Help.peptide_mass(pep2, flag) + link_mass);
            write_ions(sb, shown, pep2, psm.Link_site2, PSM_Help.peptide_mass(pep1, flag) + link_mass);
            ions_txt.Text = sb.ToString();
        }

        /// <summary>
        /// One line per ion: name (with "*" when it holds the link site), m/z, matched peak m/z and
        /// intensity (both 0 when no peak matched).
        /// </summary>
        private static void write_ions(StringBuilder sb, PSM_Help shown, Peptide pep, int link_site, double partner_mass)
        {
            PSM_Help help = new PSM_Help(shown);
            help.Switch_PSM_Help(shown.Spec, pep);
            int mode = help.match_mode();
            int n = pep.Sq.Length;
            sb.AppendLine(">" + pep.Sq + " (" + link_site + ")");
            foreach (PSM_Help.Ion ion in PSM_Help.get_ions(pep, pep.Tag_Flag, help.Spec.Charge, help.ion_types))
            {
                double shift = PSM_Help_2.link_shift(ion, n, link_site, partner_mass);
                double mz = ion.Mz + shift;
                int index = help.match_peak(mz, mode);
                ObservableCollection<PEAK> peaks = help.Spec.Peaks;
                sb.AppendLine(ion.Name + (shift != 0 ? "*" : "") + "\t" + mz.ToString("F5") + "\t" + (index == -1 ? 0 : peaks[index].Mass).ToString("F5")
                    + "\t" + (index == -1 ? 0 : peaks[index].Intensity).ToString("F2"));
            }
        }
    }
}
