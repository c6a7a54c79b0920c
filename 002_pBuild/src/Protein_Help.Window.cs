using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace pBuild
{
    /// <summary>
    /// The protein sequence panel (MainWindow.display_protein_Sq): the children of the grid are
    /// its rows in order: the accession, a ruler, then per fragment of alphabet_num_per_row
    /// residues its text row ("[start]", text, "[end]"), one row per layer of identified peptides
    /// (an empty label, then spacer texts and a Border per peptide, each a TextBlock of Runs) and a
    /// ruler. A peptide running over a fragment end is a Border at the end of its layer row and
    /// another at the start of the same layer in the next fragment.
    /// </summary>
    public partial class Protein_Help
    {
        private int alphabet_num_per_row;
        private Grid grid;

        public Protein_Help(int alphabet_num_per_row, Grid grid)
        {
            this.alphabet_num_per_row = alphabet_num_per_row;
            this.grid = grid;
        }

        public string getStringByBorder(Border border)
        {
            TextBlock text = border.Child as TextBlock;
            if (text == null)
            {
                return "";
            }
            return string.Concat(text.Inlines.OfType<Run>().Select(r => r.Text));
        }

        /// <summary>
        /// The Border continuing the one at child j of layer row i (sc) in the next fragment, or
        /// null when that one does not reach the end of its row.
        /// </summary>
        public Border next_floor(StackPanel sc, int i, int j)
        {
            if (j != sc.Children.Count - 1 || letters(sc, j) != alphabet_num_per_row)
            {
                return null;
            }
            int next = i + 1;
            while (next < grid.Children.Count && !is_fragment_row(next))
            {
                next++;
            }
            StackPanel row = same_layer(next, i - fragment_row_of(i));
            if (row == null || row.Children.Count < 2)
            {
                return null;
            }
            return row.Children[1] as Border;
        }

        /// <summary>
        /// The Border the one at child j of layer row i (sc) continues in the previous fragment,
        /// or null when that one does not start its row.
        /// </summary>
        public Border previous_floor(StackPanel sc, int i, int j)
        {
            if (j != 1)
            {
                return null;
            }
            int fragment = fragment_row_of(i);
            int previous = fragment - 1;
            while (previous >= 0 && !is_fragment_row(previous))
            {
                previous--;
            }
            StackPanel row = same_layer(previous, i - fragment);
            if (row == null || !(row.Children[row.Children.Count - 1] is Border) || letters(row, row.Children.Count - 1) != alphabet_num_per_row)
            {
                return null;
            }
            return row.Children[row.Children.Count - 1] as Border;
        }

        /// <summary>
        /// Residue columns taken by children 1..j of a layer row.
        /// </summary>
        private int letters(StackPanel row, int j)
        {
            int count = 0;
            for (int k = 1; k <= j; k++)
            {
                if (row.Children[k] is Border)
                {
                    count += getStringByBorder(row.Children[k] as Border).Length;
                }
                else if (row.Children[k] is TextBlock)
                {
                    count += (row.Children[k] as TextBlock).Text.Length;
                }
            }
            return count;
        }

        private bool is_fragment_row(int i)
        {
            StackPanel row = grid.Children[i] as StackPanel;
            return row != null && row.Children.Count > 0 && row.Children[0] is TextBlock && (row.Children[0] as TextBlock).Text.StartsWith("[");
        }

        private bool is_layer_row(int i)
        {
            StackPanel row = i < grid.Children.Count ? grid.Children[i] as StackPanel : null;
            return row != null && row.Children.Count > 0 && row.Children[0] is TextBlock && (row.Children[0] as TextBlock).Text == "";
        }

        private int fragment_row_of(int i)
        {
            while (i > 0 && !is_fragment_row(i))
            {
                i--;
            }
            return i;
        }

        /// <summary>
        /// Layer row number layer of the fragment whose text row is fragment, or null.
        /// </summary>
        private StackPanel same_layer(int fragment, int layer)
        {
            if (fragment < 0 || fragment >= grid.Children.Count)
            {
                return null;
            }
            for (int k = 1; k <= layer; k++)
            {
                if (!is_layer_row(fragment + k))
                {
                    return null;
                }
            }
            return grid.Children[fragment + layer] as StackPanel;
        }
    }
}
