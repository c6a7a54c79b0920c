/*
 * Shows a small window where the user types a start and an end index into the main window's PSM
 * list, checks both, asks for an output file and hands the range to the main window's batch ion
 * export. Pressing Return runs the same export path as the button. Closing the window clears the
 * main window's reference to it.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
namespace pBuild
{
    /// <summary>
    /// Ions_exporter.xaml 的交互逻辑
    /// </summary>
    public partial class Ions_exporter : Window
    {
        /// <summary>
        /// Owner window; it supplies the PSM count for validation and the export method, and its
        /// ions_exporter field is reset on close.
        /// </summary>
        private MainWindow mainW = null;

        public Ions_exporter(MainWindow mainw)
        {
            mainW = mainw;
            InitializeComponent();
        }
        private void enter_keyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Null arguments are passed because export_ions_clk never reads sender or e.
            export_ions_clk(null, null);
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ions_exporter = null;
        }
        private void export_ions_clk(object sender, RoutedEventArgs e)
        {
            String t = Stindex_txt.Text;
            // An empty box shows a message and then closes the window whichever button is pressed,
            // while an unparsable or out-of-range value keeps the window open.
            if (t == "")
            {
                System.Windows.Forms.MessageBox.Show("Please Input Start Index!", "Start Index is Null", MessageBoxButtons.OKCancel);
                Close();
                return;
            }
            int staPsmsIdx;
            // Accepted values run from 0 to psms.Count inclusive, so with 10 PSMs the value 10
            // passes.
            if (!int.TryParse(t, out staPsmsIdx) || staPsmsIdx < 0 || staPsmsIdx > mainW.psms.Count)
            {
                System.Windows.Forms.MessageBox.Show("Please Input Correct Start Index!", "Start Index is Error", MessageBoxButtons.OKCancel);
                return;
            }

            t = Edindex_txt.Text;
            if (t == "")
            {
                System.Windows.Forms.MessageBox.Show("Please Input End Index!", "End Index is Null", MessageBoxButtons.OKCancel);
                Close();
                return;
            }
            int endPsmsIdx;
            if (!int.TryParse(t, out endPsmsIdx) || endPsmsIdx > mainW.psms.Count || endPsmsIdx < 0)
            {
                System.Windows.Forms.MessageBox.Show("Please Input Correct End Index!", "End Index is Error", MessageBoxButtons.OKCancel);
                return;
            }

            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.InitialDirectory = "d:\\";
            dialog.Filter = "ext files (*.txt)|*.txt|All files(*.*)|*.*";
            // FilterIndex is 1-based, so 2 preselects "All files".
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            // Only Cancel aborts; any other result uses FileName.
            if (result == System.Windows.Forms.DialogResult.Cancel) return;
            String outPath = dialog.FileName;
            mainW.batch_exp_ions_file(outPath, staPsmsIdx, endPsmsIdx);
            // This message appears only after batch_exp_ions_file returns.
            System.Windows.Forms.MessageBox.Show("All b/y ions have been exported to file:" + outPath, "Task Finished", MessageBoxButtons.OKCancel);
        }
    }
}
