/*
 * Counts the PSMs of each of two tasks per peptide key and lists every key found in either task,
 * with its two counts and whether it is in both tasks or only one. Browsing and loading go through
 * static helpers of Task_Compare_Tool, and the rows fill the grid under a summary of the three
 * counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// Compares the peptides of two tasks: for each peptide (sequence and modifications) found in
    /// either task, its number of PSMs in each.
    /// </summary>
    public partial class Task_Compare_Tool2 : Window
    {
        public Task_Compare_Tool2()
        {
            InitializeComponent();
        }

        private void browse_clk(object sender, RoutedEventArgs e)
        {
            Task_Compare_Tool.browse(sender);
        }

        private void compare_clk(object sender, RoutedEventArgs e)
        {
            List<PSM>[] psms = Task_Compare_Tool.load_both(task1_txt.Text, task2_txt.Text);
            // A null from load_both returns early, so the previous summary and grid stay as they
            // were.
            if (psms == null)
            {
                return;
            }
            Dictionary<string, int> count1 = psms[0].GroupBy(Task_Compare_Tool.peptide).ToDictionary(g => g.Key, g => g.Count());
            Dictionary<string, int> count2 = psms[1].GroupBy(Task_Compare_Tool.peptide).ToDictionary(g => g.Key, g => g.Count());
            // The union lists each key once. For example, a key seen twice in task 1 and never in
            // task 2 gives the counts 2 and 0 and "task 1 only".
            var rows = count1.Keys.Union(count2.Keys).Select(pep => new
            {
                Peptide = pep,
                Task1_PSMs = count1.ContainsKey(pep) ? count1[pep] : 0,
                Task2_PSMs = count2.ContainsKey(pep) ? count2[pep] : 0,
                Result = !count2.ContainsKey(pep) ? "task 1 only" : !count1.ContainsKey(pep) ? "task 2 only" : "both"
            }).ToList();
            // These counts compare against the exact Result strings set above, so renaming one of
            // them means changing both places.
            summary_txt.Text = "Both: " + rows.Count(r => r.Result == "both") + "   Task 1 only: " + rows.Count(r => r.Result == "task 1 only")
                + "   Task 2 only: " + rows.Count(r => r.Result == "task 2 only");
            result_data.ItemsSource = rows;
        }
    }
}
