using System.Collections.ObjectModel;

namespace pBuild
{
    public class Peptide
    {
        /// <summary>
        /// The plain residue sequence, upper-case letters only.
        /// </summary>
        public string Sq { get; set; }
        /// <summary>
        /// Sites are 0 for the N-terminus, 1..Sq.Length for residues, Sq.Length + 1 for the
        /// C-terminus.
        /// </summary>
        public ObservableCollection<Modification> Mods { get; set; }
        /// <summary>
        /// Theoretical neutral mass, as given back by Modification.get_modSites.
        /// </summary>
        public double Pepmass { get; set; }
        /// <summary>
        /// Label of the peptide (the PSM's Pep_flag), the row of Config_Help.mass_index.
        /// </summary>
        public int Tag_Flag { get; set; }

        public Peptide() : this("")
        {
        }

        public Peptide(string sq)
        {
            this.Sq = sq;
            this.Mods = new ObservableCollection<Modification>();
        }

        /// <summary>
        /// Throws on a sequence with other characters than A-Z or a malformed modification list.
        /// </summary>
        internal static Peptide get_peptide(string sq, string mod_sites, int flag)
        {
            Peptide pep = new Peptide(sq);
            double pepmass = 0;
            pep.Mods = Modification.get_modSites(sq, mod_sites, flag, ref pepmass);
            pep.Pepmass = pepmass;
            pep.Tag_Flag = flag;
            return pep;
        }
    }
}
