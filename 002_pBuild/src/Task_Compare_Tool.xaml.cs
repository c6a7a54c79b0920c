using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace pBuild
{
    /// <summary>
    /// Compares the PSMs of two tasks spectrum by spectrum: for each title identified in either
    /// task, the peptide each gives it and whether they agree.
    /// </summary>
    public partial class Task_Compare_Tool : Window
    {
        public Task_Compare_Tool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks a task's .tsk file; its folder is the task, as when a task is opened.
        /// </summary>
        internal static void browse(object sender)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "task files (*.tsk)|*.tsk";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ((TextBox)((Button)sender).Tag).Text = Path.GetDirectoryName(dialog.FileName);
            }
        }

        private void browse_clk(object sender, RoutedEventArgs e)
        {
            browse(sender);
        }

        /// <summary>
        /// The target PSMs within the FDR in force of the task in folder path, read as the main
        /// window reads a pFind, pNovo or pLink task; null when path is not a task.
        /// </summary>
        internal static List<PSM> load_psms(string path)
        {
            Task task = new Task();
            List<PSM> psms = new List<PSM>();
            if (task.check_task_path(path, "pNovo"))
            {
                File_Help.load_pNovo_param(task.pNovo_param_path);
                psms.AddRange(File_Help.load_pNovo_result(task.pNovo_result_path, task.pNovo_pPredict_result_path));
            }
            else if (task.check_task_path(path, "pLink"))
            {
                psms.AddRange(pLink.File_Help.readPSM_pLink(task.pLink_result_path));
            }
            else if (task.check_task_path(path, "pFind"))
            {
                psms.AddRange(File_Help.readPSM_pFind(task.folder_result_path + "pFind.spectra"));
            }
            else
            {
                return null;
            }
            return psms.Where(p => p.Is_target_flag && p.Q_value <= Config_Help.fdr_value).ToList();
        }

        /// <summary>
        /// Sequence and modifications, and those of the second peptide of a cross-link.
        /// </summary>
        internal static string peptide(PSM psm)
        {
            pLink.PSM link = psm as pLink.PSM;
            return psm.Sq + "|" + psm.Mod_sites + (link == null ? "" : " - " + link.Sq2 + "|" + link.Mod_sites2);
        }

        /// <summary>
        /// The PSMs of both tasks, or null after telling which folder is not a task.
        /// </summary>
        internal static List<PSM>[] load_both(string path1, string path2)
        {
            List<PSM>[] psms = new List<PSM>[] { load_psms(path1), load_psms(path2) };
            for (int i = 0; i < 2; i++)
            {
                if (psms[i] == null)
                {
                    MessageBox.Show("Task " + (i + 1) + ": " + Message_Help.PATH_INVALID);
                    return null;
                }
            }
            return psms;
        }

        private void compare_clk(object sender, RoutedEventArgs e)
        {
            List<PSM>[] psms = load_both(task1_txt.Text, task2_txt.Text);
            if (psms == null)
            {
                return;
            }
            // A title with several PSMs (a mixed spectrum) is compared by its first one.
            Dictionary<string, string> pep1 = psms[0].GroupBy(p => p.Title).ToDictionary(g => g.Key, g => peptide(g.First()));
            Dictionary<string, string> pep2 = psms[1].GroupBy(p => p.Title).ToDictionary(g => g.Key, g => peptide(g.First()));
            var rows = pep1.Keys.Union(pep2.Keys).Select(title => new
            {
                Title = title,
                Task1 = pep1.ContainsKey(title) ? pep1[title] : "",
                Task2 = pep2.ContainsKey(title) ? pep2[title] : "",
                Result = !pep2.ContainsKey(title) ? "task 1 only" : !pep1.ContainsKey(title) ? "task 2 only" : pep1[title] == pep2[title] ? "same" : "different"
            }).ToList();
            summary_txt.Text = "Same: " + rows.Count(r => r.Result == "same") + "   Different: " + rows.Count(r => r.Result == "different")
                + "   Task 1 only: " + rows.Count(r => r.Result == "task 1 only") + "   Task 2 only: " + rows.Count(r => r.Result == "task 2 only");
            result_data.ItemsSource = rows;
        }
    }
}
