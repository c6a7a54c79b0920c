/*
 * Event handlers on the main window that export results and compare spectra. PSM and protein lists
 * are written as tab-separated text into a temporary folder under the task's result path. The
 * column layout depends on the task type, task.has_ratio and whether the ratio columns are
 * visible. The similarity and rescoring features load each spectrum into the shared psm_help
 * through Switch_PSM_Help and then read intensities or ions from it, so psm_help ends up holding
 * the last spectrum handled. Other handlers load a pLink .plabel result, mark a peptide in the
 * protein sequence view, rebuild proteins from a filtered PSM set, and add scores to a
 * pFind.spectra file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using OxyPlot;
using System.IO;
using System.Diagnostics;
using pBuild.Similarity;
using pBuild.Report;

namespace pBuild
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private void denovo_clk(object sender, RoutedEventArgs e)
        {
            // The de novo view is built from the current display state, so it needs a selected PSM
            // row.
            if (data.SelectedItem == null)
            {
                return;
            }
            // Copies the current PSM_Help but gives the copy a new, empty Peptide, so the spectrum
            // is drawn without the identified sequence. The existing ddh and ddhms1 are passed on
            // unchanged.
            Display_Help m = new Display_Help(new PSM_Help(dis_help.Psm_help as PSM_Help) { Pep = new Peptide() }, dis_help.ddh, dis_help.ddhms1);
            if (m.Psm_help == null)
                return;
            PlotModel model = m.display_ms2(m.Psm_help.Peptide_Number);
            // Resets the axes at index 1 and 3 so the new window opens unzoomed. The model
            // returned by display_ms2 must therefore have at least four axes.
            model.Axes[1].Reset();
            model.Axes[3].Reset();
            // The window is sized from the main MS2 border plus 25 units in each direction. The
            // constructor stores the result in width and height, which the next lines apply.
            Model_Window_DeNovo model_win = new Model_Window_DeNovo(this, model, m, model2_border.ActualWidth + 25.0, model2_border.ActualHeight + 25.0);
            model_win.Width = model_win.width;
            model_win.Height = model_win.height;
            model_win.Show();
        }

        
        private void group_data_sch(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any selection change in the sending control redraws the protein view.
            display_protein();
        }
        

        
        private void protein_tab_chg(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        
        private List<Similarity.N_C_Term_Intensity> get_NC_inten(ObservableCollection<PSM> psms)
        {
            // spec and pep are filled by parse_PSM on each pass; they carry no values between
            // iterations.
            Peptide pep = null;
            Spectra spec = null;
            List<Similarity.N_C_Term_Intensity> sim_inten_list = new List<Similarity.N_C_Term_Intensity>();
            // One N_C_Term_Intensity is produced per PSM, in input order, so the list indices
            // match the indices of psms.
            for (int i = 0; i < psms.Count; i++)
            {
                parse_PSM(psms[i], ref spec, ref pep);
                psm_help.Switch_PSM_Help(spec, pep);
                // Pep_flag must be an integer string; int.Parse throws on anything else. The flag
                // is set after Switch_PSM_Help so it applies to the peptide now held by psm_help.
                psm_help.Pep.Tag_Flag = int.Parse(psms[i].Pep_flag);
                sim_inten_list.Add(psm_help.Match_SIM());
            }
            return sim_inten_list; 
        }

        private void show_sim_bySeq_clk(object sender, RoutedEventArgs e)
        {
            // Runs show_spec_clk as if ssOnlySQ had raised it, then computes intensities for
            // whatever display_psms holds afterwards.
            show_spec_clk(this.ssOnlySQ, null);
            List<Similarity.N_C_Term_Intensity> sim_inten_list = get_NC_inten(display_psms);
            List<string> title_list = new List<string>();
            List<List<double>> sim_list = new List<List<double>>();
            // Builds an n×n matrix of zeros with one row and one title per PSM. Three PSMs give a
            // 3×3 matrix.
            for (int i = 0; i < sim_inten_list.Count; i++)
            {
                title_list.Add(sim_inten_list[i].Title);
                sim_list.Add(new List<double>());
                for (int j = 0; j < sim_inten_list.Count; j++)
                {
                    sim_list[i].Add(0);
                }
            }
            // The diagonal is 1 and only the upper triangle is computed, then mirrored. For 3 PSMs
            // that is 3 cosine calls, (0,1), (0,2) and (1,2), instead of 9.
            for (int i = 0; i < sim_inten_list.Count; i++)
            {
                sim_list[i][i] = 1;
                for (int j = i + 1; j < sim_inten_list.Count; j++)
                {
                    N_C_Term_Sim n_c_term_sim = new N_C_Term_Sim(sim_inten_list[i], sim_inten_list[j]);
                    sim_list[i][j] = n_c_term_sim.Get_Cos_Sim();
                    sim_list[j][i] = sim_list[i][j];
                }
            }
            // The heat map gets psm_hash, the titles and the symmetric matrix. Row i and column i
            // both refer to sim_inten_list[i].
            N_C_Term_Display display = new N_C_Term_Display(this, psm_hash, sim_inten_list, title_list, sim_list);
            PlotModel model = display.display_heatMap();
            Model_Window model_window = new Model_Window(model, "Cos Similarity", true);
            model_window.Show();
        }

        private void show_all_similarity(object sender, RoutedEventArgs e)
        {
            // Groups target PSMs by sequence: the key is Sq and the value is the list of PSMs with
            // that sequence. PSMs without Is_target_flag are skipped.
            Hashtable seq_tcls = new Hashtable();
            for (int i = 0; i < psms.Count; i++)
            {
                if (!psms[i].Is_target_flag)
                    continue;
                string sq = psms[i].Sq;
                if (seq_tcls[sq] == null)
                {
                    ObservableCollection<PSM> sq_list = new ObservableCollection<PSM>();
                    sq_list.Add(psms[i]);
                    seq_tcls[sq] = sq_list;
                }
                else
                {
                    ObservableCollection<PSM> sq_list = seq_tcls[sq] as ObservableCollection<PSM>;
                    sq_list.Add(psms[i]);
                    seq_tcls[sq] = sq_list;
                }
            }
            // The relative file name means MS2_sim.txt is written to the process's current
            // directory. Hashtable enumeration order is unspecified, so the lines do not follow
            // any input order.
            StreamWriter sw = new StreamWriter("MS2_sim.txt");
            foreach (DictionaryEntry item in seq_tcls)
            {
                string sq = item.Key as string;
                ObservableCollection<PSM> sq_list = item.Value as ObservableCollection<PSM>;
                List<N_C_Term_Intensity> sim_inten_list = get_NC_inten(sq_list);
                List<double> cos_list = new List<double>();
                List<double> cos_cross_list = new List<double>();
                for (int i = 0; i < sim_inten_list.Count; i++)
                {
                    for (int j = i + 1; j < sim_inten_list.Count; j++)
                    {
                        
                        // Only PSMs with the same charge are compared. Equal Flag values go into
                        // cos_list. Flags that add up to 3, such as 1 and 2, go into
                        // cos_cross_list. Other pairs are ignored.
                        if (sim_inten_list[i].Charge == sim_inten_list[j].Charge)
                        {
                            if (sim_inten_list[i].Flag == sim_inten_list[j].Flag)
                            {
                                N_C_Term_Sim sim = new N_C_Term_Sim(sim_inten_list[i], sim_inten_list[j]);
                                cos_list.Add(sim.Get_Cos_Sim());
                            }
                            else if (sim_inten_list[i].Flag + sim_inten_list[j].Flag == 3)
                            {
                                N_C_Term_Sim sim = new N_C_Term_Sim(sim_inten_list[i], sim_inten_list[j]);
                                cos_cross_list.Add(sim.Get_Cos_Sim());
                            }
                        }
                    }
                }
                // A sequence is written only when both kinds of pair exist. The value taken is the
                // element at Count / 2 after sorting, so 4 values give index 2, the upper of the
                // two middle values.
                if (cos_list.Count != 0 && cos_cross_list.Count != 0)
                {
                    cos_list.Sort();
                    cos_cross_list.Sort();
                    sw.WriteLine(sq + "\t" + cos_list[cos_list.Count / 2] + "\t" + cos_cross_list[cos_cross_list.Count / 2]);
                }
            }
            sw.Flush();
            sw.Close();
        }

        

        

        private void load_pLink_result(object sender, RoutedEventArgs e)
        {
            // The element, modification, amino acid and crosslinker definitions are loaded before
            // the dialog opens, so they are loaded even when the user cancels. The modification
            // file is read with mode 2.
            File_Help.read_ElementINI(Task.element_ini_file);
            File_Help.read_ModifyINI(Task.modify_pLink_ini_file, 2);
            File_Help.read_AAINI(Task.aa_ini_file);
            pLink.File_Help.load_xlink(Task.pLink_ini_file);
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "pLink files (*.plabel)|*.plabel";
            System.Windows.Forms.DialogResult dr = openFileDialog.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            // From here the window switches to pLink mode. The task tree and both grids are
            // hidden, and the summary tab shows only its second page.
            this.Cursor = Cursors.Wait;
            task_flag = "pLink";
            frame_left.MinWidth = 0;
            task_treeView.Visibility = Visibility.Collapsed;
            summary_tab.Visibility = Visibility.Visible;
            left_grid.Visibility = Visibility.Collapsed;
            right_grid.Visibility = Visibility.Collapsed;
            string plabel_file = openFileDialog.FileName;
            TabItem first_page = summary_tab.Items[0] as TabItem;
            TabItem third_page = summary_tab.Items[2] as TabItem;
            first_page.Visibility = Visibility.Collapsed;
            third_page.Visibility = Visibility.Collapsed;
            summary_tab.SelectedIndex = 1;
            // The old PSM list is cleared. The grid is then bound to pLink_result.psms, not to
            // psms.
            psms.Clear();
            ObservableCollection<Spectra> plabel_spectra = new ObservableCollection<Spectra>();
            Hashtable plabel_title_index = new Hashtable();
            string link_name = "";
            // load_plabel_file returns the PSMs and fills the spectra collection, the
            // title-to-index table and the crosslinker name through its ref parameters.
            pLink_result.psms = pLink.File_Help.load_plabel_file(plabel_file, ref plabel_spectra, ref plabel_title_index, ref link_name);
            pLink_result.spectra = plabel_spectra;
            pLink_result.title_index = plabel_title_index;
            pLink_result.Link_Name = link_name;
            // The unboxing cast throws if link_hash has no entry for the crosslinker name read
            // from the file.
            pLink_result.Link_mass = (double)Config_Help.link_hash[link_name];
            data.ItemsSource = pLink_result.psms;
            display_size.Text = pLink_result.psms.Count.ToString();
            this.Cursor = null;
            // Clearing isnot_mgf makes get_retention_time return 0.0 without reading MS1 data.
            this.isnot_mgf = false;
        }
        private void Export_to_TXT(ObservableCollection<PSM> psms, string result_file)
        {
            this.Cursor = Cursors.Wait;
            // Paths are plain concatenations, so any separator between folder_result_path and
            // pBuild_tmp_file must come from those values. The folder is created on first use.
            string resultPath = task.folder_result_path + File_Help.pBuild_tmp_file;
            if (!Directory.Exists(resultPath))
            {
                Directory.CreateDirectory(resultPath);
            }
            try
            {
                StreamWriter sw = new StreamWriter(resultPath + "\\" + result_file);
                // pNovo tasks always use the Novo layout. Otherwise task.has_ratio selects the
                // ratio layout. Failing that, a visible MS2 ratio column selects the second ratio
                // layout, and the plain layout is used last.
                if (task_flag != "pNovo")
                {
                    if (task.has_ratio)
                    {
                        sw.WriteLine(PSM.ToHeaderWithRatio());
                        for (int i = 0; i < psms.Count; i++)
                        {
                            sw.WriteLine(psms[i].ToStringWithRatio());
                        }
                    }
                    else
                    {
                        if (data_ms2_ratio_column.Visibility == Visibility.Visible)
                        {
                            sw.WriteLine(PSM.ToHeaderWithRatio2());
                            for (int i = 0; i < psms.Count; i++)
                            {
                                sw.WriteLine(psms[i].ToStringWithRatio2());
                            }
                        }
                        else
                        {
                            sw.WriteLine(PSM.ToHeaderNoRatio());
                            for (int i = 0; i < psms.Count; i++)
                            {
                                sw.WriteLine(psms[i].ToStringNoRatio());
                            }
                        }
                    }
                }
                else
                {
                    sw.WriteLine(PSM.ToHeaderNovo());
                    for (int i = 0; i < psms.Count; i++)
                    {
                        sw.WriteLine(psms[i].ToStringNovo());
                    }
                }
                sw.Flush();
                sw.Close();
                this.Cursor = null;
                // Yes opens the result folder in Explorer. The message warns that the temporary
                // folder is removed when the application closes.
                MessageBoxResult result = System.Windows.MessageBox.Show("The result file is saved in \"" + resultPath + "\\" + result_file + "\"." +
                    "\nYou should copy this file to other place before the application is closed. Because when the application is closed, the \"" + File_Help.pBuild_tmp_file + "\" folder will be deleted." +
                    "\r\nYou can click \"yes\" button to open this folder.",
                    "Confirm Message", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    Process.Start("explorer.exe", resultPath);
                }    
            }
            catch (Exception ex)
            {
                // Any failure while writing is shown as the full exception text, and the wait
                // cursor is cleared.
                this.Cursor = null;
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Parses the spectrum title on '.' and ' '. For "1.10.10.2.dta", the base title is "1",
        /// the scan is 10 and the charge is 2; index 4 is "dta", so index_num stays 0. A numeric
        /// fifth field is parsed as an int instead. Returns the retention time read from the
        /// MS1 scan, or 0.0 when isnot_mgf is false.
        /// </summary>
        double get_retention_time(PSM psm)
        {
            // ms1_peaks only receives the peaks read for the MS1 scan. Only the retention time
            // from that read is returned.
            ObservableCollection<PEAK> ms1_peaks = new ObservableCollection<PEAK>();
            double retention_time = 0.0;
            string[] title_splits = psm.Title.Split(new char[] { '.', ' ' });
            string basicTitle = title_splits[0];
            int scanno = int.Parse(title_splits[1]);
            int charge = int.Parse(title_splits[3]);
            int index_num = 0;
            if (title_splits.Length > 4)
            {
                if (title_splits[4] != "dta")
                {
                    index_num = int.Parse(title_splits[4]);
                }
            }

            string ms2_File = task.get_pf2_path(basicTitle);
            int j = 0;
            // title_hash maps a base title straight to its file index. Without an entry, the MS2
            // scan tables are searched for the first one holding scanno. If none does, j ends
            // equal to ms2_scan_hash.Count.
            if (title_hash[basicTitle] != null)
            {
                j = (int)title_hash[basicTitle];
            }
            else
            {
                for (j = 0; j < ms2_scan_hash.Count; j++)
                {
                    if (ms2_scan_hash[j][scanno] != null)
                    {
                        break;
                    }
                }
            }
            if (isnot_mgf)
            {
                // Walks back from the scan before the MS2 scan to the nearest scan present in the
                // MS1 table. MS2 scan 10 with MS1 scans at 7 and 12 tries 9, then 8, and stops at
                // 7.
                int ms1_scan = scanno - 1;
                while (ms1_scan_hash[j][ms1_scan] == null)
                {
                    ms1_scan--;
                }
                double ret_time = 0.0;
                ms1_peaks = new ObservableCollection<PEAK>();
                string ms1_File = task.get_pf1_path(basicTitle);
                // read_peaks is called with charge 0. Its ref arguments return the MS1 peaks and
                // that scan's retention time.
                read_peaks(ms1_File, ms1_scan_hash[j], ms1_scan, 0, ref ms1_peaks, ref ret_time);
                retention_time = ret_time;

            }

            return retention_time;
        }

        private void Export_rettime_to_TXT(ObservableCollection<PSM> psms, string result_file)
        {
            this.Cursor = Cursors.Wait;
            string resultPath = task.folder_result_path + File_Help.pBuild_tmp_file;
            if (!Directory.Exists(resultPath))
            {
                Directory.CreateDirectory(resultPath);
            }
            try
            {
                StreamWriter sw = new StreamWriter(resultPath + "\\" + result_file);
                // Every branch writes the same ToHeaderRetentionTime header and row format, so the
                // output does not depend on task_flag, has_ratio or the ratio column's visibility.
                if (task_flag != "pNovo")
                {
                    if (task.has_ratio)
                    {
                        sw.WriteLine(PSM.ToHeaderRetentionTime());
                        for (int i = 0; i < psms.Count; i++)
                        {
                            // Each row adds a tab and the retention time from get_retention_time,
                            // which reads the MS1 scan from disk once per PSM.
                            sw.WriteLine(psms[i].ToStringRetentionTime() + '\t' + get_retention_time(psms[i]));
                        }
                    }
                    else
                    {
                        if (data_ms2_ratio_column.Visibility == Visibility.Visible)
                        {
                            sw.WriteLine(PSM.ToHeaderRetentionTime());
                            for (int i = 0; i < psms.Count; i++)
                            {
                                sw.WriteLine(psms[i].ToStringRetentionTime() + '\t' + get_retention_time(psms[i]));
                            }
                        }
                        else
                        {
                            sw.WriteLine(PSM.ToHeaderRetentionTime());
                            for (int i = 0; i < psms.Count; i++)
                            {
                                sw.WriteLine(psms[i].ToStringRetentionTime() + '\t' + get_retention_time(psms[i]));
                            }
                        }
                    }
                }
                else
                {
                    sw.WriteLine(PSM.ToHeaderRetentionTime());
                    for (int i = 0; i < psms.Count; i++)
                    {
                        sw.WriteLine(psms[i].ToStringRetentionTime() + '\t' + get_retention_time(psms[i]));
                    }
                }
                sw.Flush();
                sw.Close();
                this.Cursor = null;
                MessageBoxResult result = System.Windows.MessageBox.Show("The result file is saved in \"" + resultPath + "\\" + result_file + "\"." +
                    "\nYou should copy this file to other place before the application is closed. Because when the application is closed, the \"" + File_Help.pBuild_tmp_file + "\" folder will be deleted." +
                    "\r\nYou can click \"yes\" button to open this folder.",
                    "Confirm Message", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    Process.Start("explorer.exe", resultPath);
                }
            }
            catch (Exception ex)
            {
                this.Cursor = null;
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Protein counterpart of the PSM export. There is no pNovo case. task.has_ratio comes
        /// first, then the visibility of the protein ratio column.
        /// </summary>
        private void Export_to_TXT(ObservableCollection<Protein> proteins, string result_file)
        {
            this.Cursor = Cursors.Wait;
            string resultPath = task.folder_result_path + File_Help.pBuild_tmp_file;
            if (!Directory.Exists(resultPath))
            {
                Directory.CreateDirectory(resultPath);
            }
            try
            {
                StreamWriter sw = new StreamWriter(resultPath + "\\" + result_file);
                if (task.has_ratio)
                {
                    sw.WriteLine(Protein.ToHeaderWithRatio());
                    for (int i = 0; i < proteins.Count; i++)
                    {
                        sw.WriteLine(proteins[i].ToStringWithRatio());
                    }
                }
                else
                {
                    if (data_protein_ratio_column.Visibility == Visibility.Visible)
                    {
                        sw.WriteLine(Protein.ToHeaderWithRatio2());
                        for (int i = 0; i < proteins.Count; i++)
                        {
                            sw.WriteLine(proteins[i].ToStringWithRatio2());
                        }
                    }
                    else
                    {
                        sw.WriteLine(Protein.ToHeaderNoRatio());
                        for (int i = 0; i < proteins.Count; i++)
                        {
                            sw.WriteLine(proteins[i].ToStringNoRatio());
                        }
                    }
                }
                sw.Flush();
                sw.Close();
                this.Cursor = null;
                MessageBoxResult result = System.Windows.MessageBox.Show("The result file is saved in \"" + resultPath + "\\" + result_file + "\"." +
                    "\nYou should copy this file to other place before the application is closed. Because when the application is closed, the \"" + File_Help.pBuild_tmp_file + "\" folder will be deleted." +
                    "\r\nYou can click \"yes\" button to open this folder.",
                    "Confirm Message", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    Process.Start("explorer.exe", resultPath);
                }
            }
            catch (Exception ex)
            {
                this.Cursor = null;
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        private void datagrid_export_clk(object sender, RoutedEventArgs e)
        {
            // Exports the full psms collection, not the filtered display_psms.
            Export_to_TXT(psms, "all_result.txt");
        }
        private void show_twoPsm(PSM psm1, PSM psm2, bool isClose =false)
        {
            
            // The grid selection is replaced with exactly the two PSMs. selected_psm is set before
            // each get_ion_help call, the same pattern batch_exp_ions_file uses.
            selected_psms.Clear();
            data.SelectedItems.Clear();
            data.SelectedItems.Add(psm1);
            data.SelectedItems.Add(psm2);
            List<Similarity.Report_Ion> ion_list = new List<Similarity.Report_Ion>();
            for (int j = 0; j < data.SelectedItems.Count; j++)
            {
                selected_psm = data.SelectedItems[j] as PSM;
                selected_psms.Add(selected_psm);
                Similarity.Report_Ion r_i = get_ion_help();
                ion_list.Add(r_i);
            }
            // Stops unless exactly two PSMs ended up selected.
            if (selected_psms.Count != 2)
                return;
            // Cosine similarity of the two PSMs' ion reports. The window title lists the second
            // title first and shows the score with two decimals, for example "B - A   Cos = 0.87".
            double s = Similarity.N_C_Term_Sim.Get_Cos_Sim(ion_list[0], ion_list[1]);
            Similarity.N_C_Term_Display display = new Similarity.N_C_Term_Display(this);
            PlotModel model = display.display_TwoMS2(selected_psms[0], selected_psms[1], true);
            Model_Window mw = new Model_Window(model, selected_psms[1].Title + " - " + selected_psms[0].Title + "   Cos = " + s.ToString("F2"), false);
            mw.WindowState = WindowState.Maximized;
            mw.Show();
            this.s_ch(null, null);
            // The plot is exported to a PDF named "title1_title2.pdf" using the plot area's width
            // and height.
            export_PDF(psm1.Title + "_" + psm2.Title + ".pdf", model, model.PlotArea.Width, model.PlotArea.Height, true);
            export_PDF(psm1.Title + "_" + psm2.Title + ".pdf", model, model.PlotArea.Width, model.PlotArea.Height, true);
            // Batch mode passes isClose as true, which also writes the window as a PNG.
            if (isClose)
            {
                mw.exportToPNG();
            }
        }
        private void show_twoPsm_clk(object sender, RoutedEventArgs e)
        {
            // At least two rows must be selected. Only the first two in SelectedItems are
            // compared.
            if (data.SelectedItems.Count < 2)
            {
                System.Windows.MessageBox.Show(Message_Help.NULL_SELECT_PSM);
                return;
            }
            show_twoPsm(data.SelectedItems[0] as PSM, data.SelectedItems[1] as PSM);
        }

        private void exp_report(object sender, RoutedEventArgs e)
        {
            Report_Help rh = new Report_Help(this);
            rh.report_word();
        }

        private void exp_dta_file(object sender, RoutedEventArgs e)
        {

            // get_spectra returns null when no PSM is selected, and that is the only check made
            // here.
            Spectra spec = get_spectra();
            if (spec == null)
            {
                System.Windows.MessageBox.Show(Message_Help.NULL_SELECT_PSM);
                return;
            }
            // write_dta_file returns the path it wrote under the result folder, and Notepad opens
            // that file.
            string dta_file = pBuild.File_Help.write_dta_file(task.folder_result_path, spec);
            Process.Start("notepad.exe", dta_file);
        }

        private Report_Ion get_ion_help()
        {
            Spectra spec = get_spectra();
            Peptide pep = get_peptide();
            // Loads the current spectrum and peptide into the shared psm_help and wraps it in a
            // Report_Ion. The result therefore reflects whatever selected_psm points to at call
            // time.
            psm_help.Switch_PSM_Help(spec, pep);
            return new Report_Ion(psm_help);
        }

        private void exp_ions_file(object sender, RoutedEventArgs e)
        {
            Report_Ion ri = get_ion_help();
            // The ion file is always named ion.txt in the temporary result folder, so each export
            // overwrites the previous one.
            string ion_file = ri.write_file(task.folder_result_path + File_Help.pBuild_tmp_file + "\\ion.txt");
            Process.Start("notepad.exe", ion_file);
        }

        /// <summary>
        /// sindex and eindex are 1-based and inclusive. sindex 3 and eindex 5 export psms[2],
        /// psms[3] and psms[4], numbered 3 to 5 in the file.
        /// </summary>
        public void batch_exp_ions_file(string filepath, int sindex, int eindex)
        {
            StreamWriter sw = new StreamWriter(filepath);
            // selected_psm is saved because get_ion_help reads the PSM through it. It is restored
            // after the loop so the user's selection is unchanged.
            PSM psm = selected_psm;
            for (int i = sindex - 1; i < eindex; i++)
            {
                selected_psm = psms[i];
                Report_Ion ri = get_ion_help();
                sw.WriteLine("#" + psms[i].Title);
                ri.write_ions_file(sw, i + 1);
            }
            selected_psm = psm;
            sw.Flush();
            sw.Close();
        }

        private void data_ctrl_C(object sender, KeyEventArgs e)
        {
            // Ctrl+C writes the selected rows to selected_result.txt through Export_to_TXT rather
            // than to the clipboard. selected_psms is rebuilt from the grid first.
            if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                selected_psms.Clear();
                for (int i = 0; i < data.SelectedItems.Count; i++)
                {
                    selected_psms.Add((PSM)data.SelectedItems[i]);
                }
                Export_to_TXT(selected_psms, "selected_result.txt");
                e.Handled = true;
                return;
            }
            // Ctrl+A clears and then selects every row. The event is not marked handled, so it
            // continues to route.
            if ((e.Key == Key.A) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                data.SelectedItems.Clear();
                data.SelectAll();
            }
        }

        private void protein_Ctrl_C(object sender, KeyEventArgs e)
        {
            // Same Ctrl+C export for the protein grid. The selected proteins are written to
            // selected_protein_result.txt.
            if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                ObservableCollection<Protein> pros = new ObservableCollection<Protein>();
                for (int i = 0; i < protein_data.SelectedItems.Count; i++)
                {
                    pros.Add(protein_data.SelectedItems[i] as Protein);
                }
                Export_to_TXT(pros, "selected_protein_result.txt");
                e.Handled = true;
            }
        }

        private void protein_show_ss_protein_clk(object sender, RoutedEventArgs e)
        {
            Protein group_pro = protein_data.SelectedItem as Protein;
            if (group_pro == null)
                return;
            // A protein with a non-empty Parent_Protein_AC is a group member, not a group head,
            // and has no member list to show.
            if (group_pro.Parent_Protein_AC != "")
            {
                System.Windows.MessageBox.Show("The selected protein is not group protein.");
                return;
            }
            // Protein_index holds positions in identification_proteins. The grid is switched to
            // just those proteins and the count label is updated.
            List<int> prolist = group_pro.Protein_index;
            ObservableCollection<Protein> proc = new ObservableCollection<Protein>();
            for (int i = 0; i < prolist.Count; i++)
            {
                proc.Add(protein_panel.identification_proteins[prolist[i]]);
            }
            protein_data.ItemsSource = proc;
            display_size.Text = proc.Count + "";
        }
        private void protein_peptide_SQ_tbx_keyDown(object sender, KeyEventArgs e)
        {
            // Runs only on Enter and only when a protein is selected.
            if (e.Key != Key.Return)
                return;
            if (protein_data.SelectedItem == null)
                return;
            //择取序列的时候要先清空
            Thickness noneth = new Thickness(0);
            // Clears every existing border highlight first, so only the newest match stays marked.
            for (int i = 0; i < protein_SQ_grid.Children.Count; i++)
            {
                StackPanel sc = protein_SQ_grid.Children[i] as StackPanel;
                for (int j = 0; j < sc.Children.Count; j++)
                {
                    if(sc.Children[j] is Border && ((Border)sc.Children[j]).BorderThickness != noneth)
                        ((Border)sc.Children[j]).BorderThickness = noneth;
                }
            }
            Protein_Help ph = new Protein_Help(protein_panel.pddh.alphabet_num_per_row, protein_SQ_grid);
            string peptideSQ = this.protein_peptide_SQ_tbx.Text;
            // Tests each Border in each row panel. A match can be the Border's text alone, when
            // ph.next_floor and ph.previous_floor both return null. It can also be the text
            // followed by next_floor's text, or previous_floor's text joined to what sq holds by
            // then.
            for (int i = 0; i < protein_SQ_grid.Children.Count; i++)
            {
                StackPanel sc = protein_SQ_grid.Children[i] as StackPanel;
                for (int j = 0; j < sc.Children.Count; j++)
                {
                    if (sc.Children[j] is Border)
                    {
                        Border b = sc.Children[j] as Border;
                        string sq = ph.getStringByBorder(b);
                        Border nf = ph.next_floor(sc,i,j);
                        Border pf = ph.previous_floor(sc,i,j);
                        if (nf == null && pf==null && sq == peptideSQ)
                        {
                            b.BorderThickness = new Thickness(1);
                            return;
                        }
                        else if (nf != null)
                        {
                            sq = sq + ph.getStringByBorder(nf);
                            if (sq == peptideSQ)
                            {
                                b.BorderThickness = new Thickness(1);
                                nf.BorderThickness = new Thickness(1);
                                return;
                            }
                        }
                        // When next_floor exists and did not match, sq already includes its text.
                        // The check here then compares previous + current + next, and only the
                        // current and previous borders are highlighted.
                        if (pf != null)
                        {
                            sq = ph.getStringByBorder(pf) + sq;
                            if (sq == peptideSQ)
                            {
                                b.BorderThickness = new Thickness(1);
                                pf.BorderThickness = new Thickness(1);
                                return;
                            }
                        }
                    }


                }
            }
            // Reached only when no Border combination matched. The first match found returns
            // before this point.
            System.Windows.MessageBox.Show("Can not find this peptide in selected protein.");
        }
        private void retainSpecInitProtein(object sender, RoutedEventArgs e)
        {
            ObservableCollection<PSM> pms = new ObservableCollection<PSM>();
            // Keeps only PSMs whose Specific_flag is 'S' and assigns them to psms as a new
            // collection. The protein list is then cleared and rebuilt from them.
            for (int t = 0; t < psms.Count; t++)
            {
                if (psms[t].Specific_flag == 'S')
                    pms.Add(psms[t]);
            }
            this.psms = pms;
            this.protein_panel.identification_proteins.Clear();
            initial_Protein();
        }
        private void initial_protein_Dis_clk(object sender, RoutedEventArgs e)
        {
            // psms now references the same collection as display_psms, so later changes to one
            // show up in the other.
            this.psms = this.display_psms;
            this.protein_panel.identification_proteins.Clear();
            initial_Protein();
        }
        private void batch_export_twoPSM_btn_clk(object sender, RoutedEventArgs e)
        {
            // Groups display_psms by sequence plus modification sites joined with '@'. Only PSMs
            // with identical sequence and modifications are compared.
            Hashtable hs = new Hashtable();
            for(int i=0;i<display_psms.Count;++i)
            {
                string key = display_psms[i].Sq + "@" + display_psms[i].Mod_sites;
                List<PSM> pms = new List<PSM>();
                if(hs[key]!=null)
                {
                    pms = hs[key] as List<PSM>;
                }
                pms.Add(display_psms[i]);
                hs[key] = pms;
            }
            foreach(string key in hs.Keys)
            {
                List<PSM> pms = hs[key] as List<PSM>;
                // Every pair within a group is compared, and each pair opens a maximized window
                // and writes a PDF and a PNG. A group of 4 PSMs gives 6 pairs.
                if(pms.Count != 1)
                {
                    for(int i=0;i<pms.Count;i++)
                    {
                        for(int j=i+1;j<pms.Count;j++)
                        {
                            show_twoPsm(pms[i], pms[j],true);
                        }
                    }
                }
            }
        }
        private void protein_copy_to_txt_clk(object sender, RoutedEventArgs e)
        {
            // With nothing selected the handler stops. Otherwise each selected protein is written
            // in turn to protein.txt in the temporary folder.
            selected_protein = protein_data.SelectedItem as Protein;
            if (selected_protein == null)
                return;
            if (!Directory.Exists(task.folder_result_path + File_Help.pBuild_tmp_file))
            {
                Directory.CreateDirectory(task.folder_result_path + File_Help.pBuild_tmp_file);
            }
            string protein_file = task.folder_result_path + File_Help.pBuild_tmp_file + "\\protein.txt";
            StreamWriter sw = new StreamWriter(protein_file);
            for (int m = 0; m < protein_data.SelectedItems.Count; m++)
            {
                selected_protein = protein_data.SelectedItems[m] as Protein;
                string psq = selected_protein.SQ.Replace('I', 'L');
                List<bool> markMatch = new List<bool>();
                for (int i = 0; i < psq.Length; i++)
                    markMatch.Add(false);
                for (int i = 0; i < selected_protein.psm_index.Count; i++)
                {
                    string sq = psms[selected_protein.psm_index[i]].Sq;
                    // Only the first occurrence of each peptide is marked, and the upper bound
                    // keeps the marks inside the protein's length.
                    int index = psq.IndexOf(sq.Replace('I', 'L'));
                    if (index >= 0)
                    {
                        for (int j = index; j < index + sq.Length && j < psq.Length; j++)
                            markMatch[j] = true;
                    }
                }
                // Each block holds a '>' line with the accession, the I→L sequence, a coverage
                // line and a blank line. Protein "ABCDE" with peptide "BCD" gives the coverage
                // line "-+++-".
                sw.WriteLine(">" + selected_protein.AC);
                sw.WriteLine(psq);
                string mataseq = "";
                int mnum = 0;
                for (int i = 0; i < markMatch.Count; i++)
                {
                    if (markMatch[i])
                    {
                        mataseq += "+";
                        mnum++;
                    }
                    else
                        mataseq += "-";
                }
                sw.WriteLine(mataseq);
                sw.WriteLine();
            }
            sw.Close();
            Process.Start("notepad.exe", protein_file);
        }
        private void ms2_export_clk2(object sender, RoutedEventArgs e)
        {
            // Reads pFind.spectra from the result folder and writes each row with an added
            // PSM_Score column to psm_scores.txt. The header line gets the new column name.
            string pfindFile =  task.folder_result_path + "pFind.spectra";
            StreamWriter sw = new StreamWriter(task.folder_result_path + "psm_scores.txt");
            StreamReader sr = new StreamReader(pfindFile);
            string line = sr.ReadLine();
            sw.WriteLine(line + "\tPSM_Score");
            while (!sr.EndOfStream)
            {
                string psm_line = sr.ReadLine();
                string[] columns = psm_line.Split(new char[] { '\t' });
                // Column 4 is the fifth tab-separated field. Reading stops completely at the first
                // row whose value there exceeds 512, so no later rows are written.
                double score = double.Parse(columns[4]);
                if (score > 512)
                    break;
                string title = columns[0];
                string modSQ = columns[5];
                string proteinInfo = columns[10];
                // The title has the form "1.10.10.2.dta": base title 1, scan 10, charge 2.
                // TryParse leaves ucharge at 0 when the fifth field is "dta".
                string[] titles = title.Split(new char[] { '.', ' ' });
                string basicTitle = titles[0];
                int scanFirst = int.Parse(titles[1]);
                int charge = int.Parse(titles[3]);    //1.10.10.2.dta
                int ucharge = 0;
                if (titles.Length > 4)
                {
                    int.TryParse(titles[4], out ucharge);
                }
                string ms2_file = task.get_pf2_path(basicTitle);
                int ms2_id = 0;
                // The file index comes from title_hash, or else from the first MS2 table that
                // holds the scan. Unlike get_retention_time, it stays 0 when no table matches.
                if (title_hash[basicTitle] != null)
                {
                    ms2_id = (int)title_hash[basicTitle];
                }
                else
                {
                    for (int ii = 0; ii < ms2_scan_hash.Count; ii++)
                    {
                        if (ms2_scan_hash[ii][scanFirst] != null)
                        {
                            ms2_id = ii;
                            break;
                        }
                    }
                }
                ObservableCollection<PEAK> ms2peaks = new ObservableCollection<PEAK>();
                double precursorMass = 0.0;
                // read_peaks fills the peaks and precursor mass, may update charge, and returns
                // the precursor MH that goes into the Spectra.
                double precursorMH = read_peaks(ms2_file, ms2_scan_hash[ms2_id], scanFirst, ucharge, ref ms2peaks, ref precursorMass, ref charge);
                Peptide pep = new Peptide(modSQ);
                // The label flag is the part of column 14 before the first '|'. Modification sites
                // and peptide mass come from the modified sequence and the protein column 10.
                pep.Tag_Flag = int.Parse(columns[14].Split(new char[] { '|' })[0]);
                double pep_mass = 0.0;
                pep.Mods = Modification.get_modSites(modSQ, proteinInfo, pep.Tag_Flag, ref pep_mass);
                pep.Pepmass = pep_mass;
                Spectra spec = new Spectra(title, charge, precursorMass, ms2peaks, precursorMH);

                psm_help.Switch_PSM_Help(spec, pep);
                if (Ms2_advance.is_preprocess)
                    psm_help.Spec.preprocess(psm_help.Ppm_mass_error, psm_help.Da_mass_error);
                double sim = 0.0;
                // Replaces the window's dis_help with one built on the spectrum just loaded,
                // keeping the existing ddh and ddhms1.
                dis_help = new Display_Help(psm_help, dis_help.ddh, dis_help.ddhms1);
                PSM_Help psm_help_s = dis_help.Psm_help as PSM_Help;
                // A nonzero ppm tolerance selects match mode 1, and zero selects mode 0. Mix_Flag
                // 0 uses Match and 1 uses Match_Mix; any other value leaves the score at 0.
                if (psm_help_s.Ppm_mass_error != 0.0)
                {
                    if (psm_help_s.Mix_Flag == 0)
                    {
                        sim = psm_help_s.Match(1);
                    }
                    else if (psm_help_s.Mix_Flag == 1)
                    {
                        sim = psm_help_s.Match_Mix(1);
                    }
                }
                else
                {
                    if (psm_help_s.Mix_Flag == 0)
                    {
                        sim = psm_help_s.Match(0);
                    }
                    else if (psm_help_s.Mix_Flag == 1)
                    {
                        sim = psm_help_s.Match_Mix(0);
                    }
                }
                // The score is scaled by 100 and written with three decimals, so 0.8765 becomes
                // "87.650".
                sim *= 100;
                sw.WriteLine(psm_line + "\t" + sim.ToString("F3"));
            }
            sr.Close();
            sw.Close();
            System.Windows.MessageBox.Show("Complete.");
        }       
    }
}
