using System.Collections.Generic;

namespace pBuild.pLink
{
    /// <summary>
    /// A cross-linked pair, Pep1 and Pep2, against one spectrum.
    /// </summary>
    public class PSM_Help_2 : PSM_Help
    {
        public Peptide Pep1;
        public Peptide Pep2;
        /// <summary>
        /// The linked residue of Pep1 and of Pep2 (1-based) and the linker's mass (set_link).
        /// </summary>
        public int Link_site1;
        public int Link_site2;
        public double Link_mass;

        public PSM_Help_2(string HCD_ETD_Type) : base(HCD_ETD_Type)
        {
        }

        public void set_link(PSM psm, pLink_Result result)
        {
            Link_site1 = psm.Link_site1;
            Link_site2 = psm.Link_site2;
            Link_mass = link_mass(psm, result);
        }

        /// <summary>
        /// The linker of psm: Pep_flag is "label|link", the link counted from 1 in the task's
        /// linkers; a .plabel result has only Link_mass.
        /// </summary>
        internal static double link_mass(PSM psm, pLink_Result result)
        {
            string[] flags = psm.Pep_flag.Split('|');
            int link = flags.Length > 1 ? int.Parse(flags[1]) - 1 : 0;
            return link < result.Link_masses.Count ? result.Link_masses[link] : result.Link_mass;
        }

        /// <summary>
        /// What the m/z of an ion of a peptide of length residues grows by when it holds the link
        /// site: partner_mass (the other peptide and the linker) at the ion's charge. An N-terminal
        /// fragment of length i holds sites 1..i, a C-terminal one sites length-i+1..length; 0
        /// for an ion without the site.
        /// </summary>
        internal static double link_shift(Ion ion, int length, int site, double partner_mass)
        {
            bool linked = ion.N_term ? ion.Position >= site : ion.Position > length - site;
            return linked ? partner_mass / ion.Charge : 0;
        }

        /// <summary>
        /// Monoisotopic precursor m/z of the pair (both peptides and the linker) at the spectrum's
        /// charge, one per theoretical envelope of the label: per linker of Linker_Masses for
        /// Flag 0; the first linker with the peptides' labels, then (Flag 1) with labels 1 and 2
        /// swapped.
        /// </summary>
        public List<double> get_masses(pLink_Label label)
        {
            List<double> masses = new List<double>();
            if (label.Flag == 0)
            {
                foreach (double linker in label.Linker_Masses)
                {
                    masses.Add(get_mz(Pep1.Tag_Flag, Pep2.Tag_Flag, linker));
                }
                return masses;
            }
            double link_mass = label.Linker_Masses.Count > 0 ? label.Linker_Masses[0] : 0;
            masses.Add(get_mz(Pep1.Tag_Flag, Pep2.Tag_Flag, link_mass));
            if (label.Flag == 1)
            {
                masses.Add(get_mz(Pep1.Tag_Flag == 1 ? 2 : 1, Pep2.Tag_Flag == 1 ? 2 : 1, link_mass));
            }
            return masses;
        }

        private double get_mz(int flag1, int flag2, double link_mass)
        {
            return (peptide_mass(Pep1, flag1) + peptide_mass(Pep2, flag2) + link_mass + Spec.Charge * Proton) / Spec.Charge;
        }
    }

    /// <summary>
    /// Held by MainWindow.psm_help_3; like PSM_Help_2 it works on the base PSM_Help.
    /// </summary>
    public class PSM_Help_3 : PSM_Help
    {
        public PSM_Help_3(string HCD_ETD_Type) : base(HCD_ETD_Type)
        {
        }
    }
}
