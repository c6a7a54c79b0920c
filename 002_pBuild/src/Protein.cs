using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace pBuild
{
    /// <summary>
    /// One row of the protein grid.
    /// </summary>
    public class Protein
    {
        public int ID { get; set; }
        public string AC { get; set; }
        public string DE { get; set; }
        public string SQ { get; set; }
        public double Score { get; set; }
        public double Ratio { get; set; }
        /// <summary>
        /// Share of SQ covered by the PSMs, set by Protein_Help.split.
        /// </summary>
        public double Coverage { get; set; }
        /// <summary>
        /// '/'-separated accessions of the group holding this protein; "" for a group protein.
        /// </summary>
        public string Parent_Protein_AC { get; set; }
        /// <summary>
        /// For a group protein, the indexes of its members in identification_proteins.
        /// </summary>
        public List<int> Protein_index { get; set; }
        /// <summary>
        /// Indexes of this protein's PSMs in the PSM list.
        /// </summary>
        public List<int> psm_index { get; set; }
        public List<Protein_Fragment> fragments { get; set; }
        /// <summary>
        /// The modifications seen on the protein's PSMs (modification, mod_count), set by
        /// Protein_Help.split; Protein_Modification.mod_index points into it.
        /// </summary>
        public List<Protein_Modification> modification { get; set; }

        public Protein()
        {
            this.AC = "";
            this.DE = "";
            this.SQ = "";
            this.Parent_Protein_AC = "";
            this.Protein_index = new List<int>();
            this.psm_index = new List<int>();
            this.fragments = new List<Protein_Fragment>();
            this.modification = new List<Protein_Modification>();
        }

        public static Protein getProteinByAC(ObservableCollection<Protein> proteins, string ac)
        {
            for (int i = 0; i < proteins.Count; i++)
            {
                if (proteins[i].AC == ac)
                {
                    return proteins[i];
                }
            }
            return null;
        }

        public static string ToHeaderNoRatio()
        {
            return "#\tAC\tDE\tSQ Length\tPSM Count\tCoverage\tScore\tGroup\tFlag";
        }

        public string ToStringNoRatio()
        {
            return head() + "\t" + flag();
        }

        public static string ToHeaderWithRatio()
        {
            return "#\tAC\tDE\tSQ Length\tPSM Count\tCoverage\tScore\tGroup\tRatio\tFlag";
        }

        public string ToStringWithRatio()
        {
            return head() + "\t" + Ratio + "\t" + flag();
        }

        public static string ToHeaderWithRatio2()
        {
            return "#\tAC\tDE\tSQ Length\tPSM Count\tCoverage\tScore\tGroup\tMS2 Ratio\tFlag";
        }

        public string ToStringWithRatio2()
        {
            return ToStringWithRatio();
        }

        private string head()
        {
            return ID + "\t" + AC + "\t" + DE + "\t" + SQ.Length + "\t" + psm_index.Count + "\t" + Coverage.ToString("P1") + "\t" + Score + "\t" + Parent_Protein_AC;
        }

        private string flag()
        {
            return Parent_Protein_AC == "" ? "Group" : "Member";
        }
    }

    /// <summary>
    /// A node of the protein group tree.
    /// </summary>
    public class Protein_Group
    {
        public Protein Protein { get; set; }
        public ObservableCollection<Protein_Group> Protein_Children { get; set; }

        public Protein_Group()
        {
            this.Protein_Children = new ObservableCollection<Protein_Group>();
        }
    }

    public class Protein_Panel
    {
        public ObservableCollection<Protein> identification_proteins = new ObservableCollection<Protein>();
        public ObservableCollection<Protein_Group> identification_protein_groups = new ObservableCollection<Protein_Group>();
        public Protein_Display_Detail_Help pddh = new Protein_Display_Detail_Help();
    }

    /// <summary>
    /// Display settings of the protein sequence view.
    /// </summary>
    public class Protein_Display_Detail_Help
    {
        public int alphabet_num_per_row = 50;
    }

    /// <summary>
    /// One row of the sequence view: residues Start..End (0-based, inclusive) and the pieces of
    /// peptides on it, in layers 1..Max_layer.
    /// </summary>
    public class Protein_Fragment
    {
        public int Start;
        public int End;
        public int Max_layer;
        public List<Interval> intervals = new List<Interval>();
    }

    /// <summary>
    /// The piece of one peptide (with its modifications) that lies on one fragment.
    /// interval_previous_index / interval_next_index give the index of its continuation among the
    /// previous / next fragment's intervals, or -1.
    /// </summary>
    public class Interval
    {
        public int Start;
        public int End;
        public int layer_number;
        public List<Protein_Modification> modification = new List<Protein_Modification>();
        public List<int> psms_index = new List<int>();
        public int interval_previous_index = -1;
        public int interval_next_index = -1;

        public int Count
        {
            get { return psms_index.Count; }
        }
    }

    /// <summary>
    /// In Protein.modification: a modification name and the number of the protein's PSMs that
    /// carry it. In Interval.modification: a modified residue (mod_site, an index into the
    /// protein sequence) and mod_index, the modification's place in Protein.modification.
    /// </summary>
    public class Protein_Modification
    {
        public string modification;
        public int mod_count;
        public int mod_site;
        public int mod_index;
    }
}
