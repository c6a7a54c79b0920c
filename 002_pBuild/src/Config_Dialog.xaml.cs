/*
 * Shows the three ini paths in text boxes. On OK it checks them, stores them in Task's static
 * fields, reloads the shared mass tables and redraws the spectrum.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace pBuild
{
    /// <summary>
    /// The element, amino-acid and modification ini files the masses come from. OK reads them
    /// again as a task is opened, the open task's label residues and own modifications on top,
    /// and redraws the MS2 spectrum with the new masses.
    /// </summary>
    public partial class Config_Dialog : Window
    {
        private MainWindow mainW = null;

        public Config_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            element_txt.Text = Task.element_ini_file;
            aa_txt.Text = Task.aa_ini_file;
            mod_txt.Text = Task.modify_ini_file;
        }

        private void browse_clk(object sender, RoutedEventArgs e)
        {
            // Each Browse button carries its target text box in its Tag, so one handler serves all
            // three.
            TextBox box = (TextBox)((Button)sender).Tag;
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "ini files (*.ini)|*.ini|All files(*.*)|*.*";
            dialog.FileName = box.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                box.Text = dialog.FileName;
            }
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            // All three paths must exist before any is stored, so one bad choice leaves the
            // earlier files and masses in place.
            if (!File.Exists(element_txt.Text) || !File.Exists(aa_txt.Text) || !File.Exists(mod_txt.Text))
            {
                MessageBox.Show("Please choose existing files.");
                return;
            }
            Task.element_ini_file = element_txt.Text;
            Task.aa_ini_file = aa_txt.Text;
            Task.modify_ini_file = mod_txt.Text;
            // Elements are loaded first because the amino-acid and modification masses are built
            // from element masses.
            File_Help.read_ElementINI(Task.element_ini_file);
            File_Help.read_ModifyINI(Task.modify_ini_file, 1);
            List<string> aa_files = new List<string> { Task.aa_ini_file };
            if (mainW.task != null)
            {
                File_Help.update_Mod_Mass(mainW.task.all_mod_files);
                // Skip(1) drops the task's first amino-acid file, because the file chosen here
                // takes its place.
                aa_files.AddRange(mainW.task.all_aa_files.Skip(1));
            }
            File_Help.update_AA_Mass(aa_files);
            Ms2_setting.redraw(mainW);
            Close();
        }
    }
}
