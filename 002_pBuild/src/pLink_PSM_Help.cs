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

        public PSM_Help_2(string HCD_ETD_Type) : base(HCD_ETD_Type)
        {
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
