/*
 * Event handlers and helpers for the main pBuild window that act on the protein and PSM tables,
 * MS1/MS2 plots, PDF and text exports, and the tool dialogs. Most dialog openers close any earlier
 * instance held in a field before opening a new one, so at most one of each tracked dialog is
 * live. Chromatogram and prediction code share one lookup scheme: an integer-m/z bucket array maps
 * a mass to a slice of a peak list, and IsInWithPPM then picks the most intense peak within a
 * relative tolerance. Many steps depend on shared window state such as selected_psm, selected_ms1,
 * task, title_hash and the scan hash tables, which must be filled before these handlers run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace pBuild
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region protein operator

        /// <summary>
        /// Builds a new collection from only the selected rows and binds it, so the grid shows just
        /// those proteins while the collection that was bound before is left unchanged.
        /// </summary>
        private void protein_remove_others_clk(object sender, RoutedEventArgs e)
        {
            ObservableCollection<Protein> selected = new ObservableCollection<Protein>();

            for (int i = 0; i < protein_data.SelectedItems.Count; i++)
            {
                Protein protein = protein_data.SelectedItems[i] as Protein;
                selected.Add(protein);
            }

            protein_data.ItemsSource = selected;
            display_size.Text = selected.Count.ToString();
        }

        /// <summary>
        /// Unlike protein_remove_others_clk, this removes items from the collection object that is
        /// currently bound, so any other holder of that same object sees the removal too.
        /// </summary>
        private void protein_remove_selected_clk(object sender, RoutedEventArgs e)
        {
            ObservableCollection<Protein> protein_list = protein_data.ItemsSource as ObservableCollection<Protein>;

            // SelectedItems shrinks as items leave ItemsSource, so the selection is copied first.
            List<object> selected = protein_data.SelectedItems.Cast<object>().ToList();
            for (int i = 0; i < selected.Count; i++)
            {
                Protein protein = selected[i] as Protein;
                protein_list.Remove(protein);
            }

            protein_data.ItemsSource = protein_list;
            display_size.Text = protein_list.Count.ToString();
        }

        private void batch_export_pdf_clk(object sender, RoutedEventArgs e)
        {
            // The plot size is read once before the loop, so every exported page gets the same
            // dimensions even though Model2 is redrawn for each PSM.
            double width = Model2.PlotArea.Width;
            double height = Model2.PlotArea.Height;

            List<string> files = new List<string>();
            // Each pass makes the next selected row the current PSM and redraws its MS2 plot,
            // because export_PDF renders whatever Model2 holds at that moment.
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                selected_psm = data.SelectedItems[i] as PSM;
                display_one_psm_ms2();
                string f = export_PDF(selected_psm.Title + ".pdf", Model2, width, height, false);
                // An empty path marks a PSM whose PDF was not produced; it is left out of the
                // merge.
                if (f != "")
                {
                    files.Add(f);
                }
            }

            // When no file was produced, the merge is skipped and the user is told to select PSMs.
            if (files.Count == 0)
            {
                MessageBox.Show(Message_Help.NULL_SELECT_PSM);
                return;
            }

            merge_PDF(files, "All_Match_");
        }

        private void batch_export_retention_clk(object sender, RoutedEventArgs e)
        {
            Export_rettime_to_TXT(psms, "all_retention_time.txt");
        }

        /// <summary>
        /// Copies every page of each listed PDF, in list order, into one new document, saves it in
        /// the result folder's temporary subfolder under the given prefix plus a time stamp, and
        /// opens it with the shell's default viewer.
        /// </summary>
        private void merge_PDF(List<string> files, string result_file_name)
        {
            PdfDocument output_document = new PdfDocument();

            foreach (string f in files)
            {
                // PdfSharp only lets pages be added to another document when the source is opened
                // in Import mode.
                PdfDocument input_document = PdfSharp.Pdf.IO.PdfReader.Open(f, PdfDocumentOpenMode.Import);
                //Get page count of the document
                int page_count = input_document.PageCount;
                for (int j = 0; j < page_count; j++)
                {
                    //Get one page of pdf document
                    PdfPage page = input_document.Pages[j];
                    //Add the page to the end of output document
                    output_document.AddPage(page);
                }
            }
            //Save output document
            string output_name = task.folder_result_path + File_Help.pBuild_tmp_file + "\\";
            // Example: prefix "All_Match_" gives a name such as All_Match_ followed by the
            // get_time() text and ".pdf".
            output_name = output_name + result_file_name + get_time() + ".pdf";
            output_document.Save(output_name);
            //Shell Pdf 
            Process.Start(new ProcessStartInfo(output_name) { UseShellExecute = true });
        }

        private void protein_advanced_btn_clk(object sender, RoutedEventArgs e)
        {
            if (protein_adanvaced_dialog != null)
            {
                protein_adanvaced_dialog.Close();
            }

            protein_adanvaced_dialog = new Protein_Adanvaced_Dialog(this);
            protein_adanvaced_dialog.Show();
        }

        /// <summary>
        /// Writes the identified protein groups as tab-separated text into the protein_group
        /// temporary subfolder, creating that folder when it is missing, and names the file with
        /// the current time so repeated exports do not overwrite each other.
        /// </summary>
        private void export_protein_group_btn_clk(object sender, RoutedEventArgs e)
        {
            string time = get_time();

            string tmp_path = task.folder_result_path + File_Help.pBuild_tmp_file + "\\protein_group";
            string file = tmp_path + "\\protein_group_" + time + ".txt";
            if (!Directory.Exists(tmp_path))
            {
                Directory.CreateDirectory(tmp_path);
            }

            StreamWriter wr = new StreamWriter(file);
            string head = "#\tAC\tDE\tSQ Length\tPSM Count\tCoverage\tScore\tGroup\tRatio\tFlag\n";
            wr.WriteLine(head);

            ObservableCollection<Protein_Group> tmp_protein_groups = protein_panel.identification_protein_groups;
            // Each group's lead protein is written on its own line, followed by its child
            // proteins, each indented with one leading tab so the grouping survives in the text
            // file.
            for (int i = 0; i < tmp_protein_groups.Count; i++)
            {
                wr.WriteLine(tmp_protein_groups[i].Protein.ToStringWithRatio());
                ObservableCollection<Protein_Group> children = tmp_protein_groups[i].Protein_Children;
                for (int j = 0; j < children.Count; j++)
                {
                    wr.WriteLine("\t" + children[j].Protein.ToStringWithRatio());
                }

            }

            wr.Flush();
            wr.Close();

            System.Windows.Forms.MessageBox.Show("All protein groups have been exported to file:" + file, "Task Finished",
    System.Windows.Forms.MessageBoxButtons.OKCancel);
        }


        #endregion

        /// <summary>
        /// Sets the visible m/z range of axis 1 of the given model; a null model is ignored.
        /// </summary>
        public void zoom(double min_mz, double max_mz, PlotModel model)
        {
            if (model == null)
            {
                return;
            }

            // The range must be increasing and lie inside the axis's absolute limits. Example:
            // with limits 100 to 2000, zoom(300, 800) is accepted, while zoom(800, 300) or
            // zoom(50, 800) shows the input error and leaves the plot as it was.
            if (min_mz >= max_mz || min_mz < model.Axes[1].AbsoluteMinimum || max_mz > model.Axes[1].AbsoluteMaximum)
            {
                MessageBox.Show(Message_Help.MZ_INPUT_WRONG);
                return;
            }
            model.Axes[1].Minimum = min_mz;
            model.Axes[1].Maximum = max_mz;
            // Reset makes the axis take up the new Minimum and Maximum, and InvalidatePlot(true)
            // redraws with data updated.
            model.Axes[1].Reset();
            model.InvalidatePlot(true);
        }

        private void ms1_setting_Clk(object sender, RoutedEventArgs e)
        {
            if (ms1_setting_dialog != null)
            {
                ms1_setting_dialog.Close();
            }
            ms1_setting_dialog = new MS1_Setting(this);
            ms1_setting_dialog.Show();
        }

        /// <summary>
        /// While the candidate background worker is still running and the candidate file is not
        /// marked as existing, the partly written data file in the result folder is deleted so a
        /// later start does not read an incomplete file.
        /// </summary>
        private void check_cand_file()
        {
            if (backgroundWorker_cand != null && backgroundWorker_cand.IsBusy == true)
            {
                if (File_Help.Cand_file_Exist == false)
                {
                    if (File.Exists(task.folder_result_path + "\\" + File_Help.pBuild_dat_file))
                    {
                        File.Delete(task.folder_result_path + "\\" + File_Help.pBuild_dat_file);
                    }
                }
            }
        }

        private void closed_window(object sender, EventArgs e)
        {
            // The candidate file check runs before the temporary folders are cleared, while the
            // background worker state is still available.
            check_cand_file();
            // Close all temp files
            clear_pLink_tempFolder();
            for (int i = 0; i < task_treeView.Items.Count; i++)
            {
                clear_tempFolder((TreeViewItem)task_treeView.Items[i]);
            }

            // Shutdown application
            bool closedFromCode = new StackTrace().GetFrames().FirstOrDefault(x => x.GetMethod() == typeof(Window).GetMethod("Close")) != null;
            if (!closedFromCode && Application.Current != null)
            { Application.Current.Shutdown(); }
        }

        /// <summary>
        /// Switches the PSM table between two disjoint sets of all_psms: checked shows PSMs whose Q
        /// value is above the FDR threshold, unchecked shows those at or below it. Example: with
        /// threshold 0.01, a PSM with Q value 0.02 is shown only when the box is checked.
        /// </summary>
        private void other_psms_cbx_clk(object sender, RoutedEventArgs e)
        {
            if (other_psms_cbx.IsChecked.Value)
            {
                display_psms = new ObservableCollection<PSM>();
                for (int i = 0; i < all_psms.Count; i++)
                {
                    if (all_psms[i].Q_value > Config_Help.fdr_value)
                    {
                        display_psms.Add(all_psms[i]);
                    }
                }

                data.ItemsSource = display_psms;
                display_size.Text = display_psms.Count().ToString();
            }
            else
            {
                display_psms = new ObservableCollection<PSM>();
                for (int i = 0; i < all_psms.Count; i++)
                {
                    if (all_psms[i].Q_value <= Config_Help.fdr_value)
                    {
                        display_psms.Add(all_psms[i]);
                    }
                }


                data.ItemsSource = display_psms;
                display_size.Text = display_psms.Count().ToString();
            }
        }

        /// <summary>
        /// Computes the difference between the two typed m/z values in Th and in ppm relative to
        /// the first value; nothing happens if either text is not an accepted decimal.
        /// </summary>
        public void compute_btn()
        {
            string mz1_text = ms1_mz1_txt.Text;
            string mz2_text = ms1_mz2_txt.Text;

            if (!Config_Help.IsDecimalAllowed(mz1_text) || !Config_Help.IsDecimalAllowed(mz2_text))
            {
                return;
            }

            double mz1 = double.Parse(mz1_text);
            double mz2 = double.Parse(mz2_text);

            ms1_mz3_txt.Text = (mz1 - mz2).ToString("F5") + "Th/";
            // Example: mz1 = 500 and mz2 = 499.99 give 0.01 Th and 0.01 × 1,000,000 / 500 = 20
            // ppm, shown as "0.01000Th/20.00ppm".
            ms1_mz3_txt.Text += ((mz1 - mz2) * 1000000 / mz1).ToString("F2") + "ppm";
        }

        private void clear_btn(object sender, RoutedEventArgs e)
        {
            ms1_mz1_txt.Text = "NaN";
            ms1_mz2_txt.Text = "NaN";
            ms1_mz3_txt.Text = "NaN";
            // one_width is the m/z span per screen pixel of axis 1. Example: an axis from 400 to
            // 1400 drawn across 1000 pixels gives 1.0 per pixel, which is passed to the MS1
            // redraw.
            one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / ((int)Model1.Axes[1].ScreenMax.X - (int)Model1.Axes[1].ScreenMin.X);

            ms1_draw_speedUp(one_width);
        }

        #region Draw MS2
        /// <summary>
        /// Builds the theoretical isotope envelopes and scan window for the selected PSM. The title
        /// is split on '.' and ' ', field 1 is the scan and field 4 the charge, which stays 0 when
        /// it does not parse.
        /// </summary>
        Chrome_Help get_theory_iostope()
        {
            Chrome_Help ch = new Chrome_Help();

            string[] title_items = selected_psm.Title.Split(new char[] { '.', ' ' });
            int scan = int.Parse(title_items[1]);
            int charge = 0;
            int.TryParse(title_items[4], out charge);

            List<string> construct_peaks = new List<string>();
            List<Theory_IOSTOPE> theory_iostopes = new List<Theory_IOSTOPE>();
            // A quantification record keyed by raw-file index, scan and charge is used only when
            // no new_peptide is set; its evidence supplies the scan window and the theoretical
            // isotope lists directly.
            if (qut_scan_hash[title_hash[selected_psm.Title.Split('.')[0]] + "." + scan + "." + charge] != null && new_peptide == null)
            {
                File_Help.read_3D_List(task.quantification_file, osType, (int)qut_scan_hash[title_hash[selected_psm.Title.Split('.')[0]] + "." + scan + "." + charge], start, end, ref construct_peaks);

                function = new Getlist();
                function.GetEvidenceFromList(construct_peaks);
                Evi = function.evi;

                ch.start_scan = Evi.ScanTime[Evi.StartTime];
                ch.end_scan = Evi.ScanTime[Evi.EndTime];

                // Each theoretical envelope is copied as paired m/z and intensity lists, one
                // Theory_IOSTOPE per envelope.
                for (int j = 0; j < Evi.TheoricalIsotopicMZList.Count; j++)
                {
                    Theory_IOSTOPE theory_iostope = new Theory_IOSTOPE();

                    for (int i = 0; i < Evi.TheoricalIsotopicMZList[j].Count; i++)
                    {
                        theory_iostope.mz.Add(Evi.TheoricalIsotopicMZList[j][i]);
                        theory_iostope.intensity.Add(Evi.TheoricalIsotopicPeakList[j][i]);
                    }

                    theory_iostopes.Add(theory_iostope);
                }
            }
            else
            {
                // Without quantification data the window is 20 scans on each side of the selected
                // MS1 scan.
                ch.start_scan = selected_ms1.Scan - 20;
                ch.end_scan = selected_ms1.Scan + 20;

                // flag_num is the count of label states to model: 1 without ratios, and with
                // ratios 2 or 3 depending on whether the fourth row of Config_Help.aas is filled.
                int flag_num = 1;
                if (task.has_ratio)
                {
                    if (Config_Help.aas[3, 0] == null)
                    {
                        flag_num = 2;
                    }
                    else
                    {
                        flag_num = 3;
                    }
                }

                if (new_peptide == null)
                {
                    new_peptide = Dis_help.Psm_help.Pep;
                }

                if (task_flag == "pFind")
                {
                    // One envelope per label state i; only isotope peaks with abundance of at
                    // least 0.01 are kept.
                    for (int i = 1; i <= flag_num; i++)
                    {
                        List<int> mod_site = new List<int>();
                        string mod_sites = Modification.get_modSites(new_peptide.Mods, 0);
                        Modification.get_modSites_list(mod_sites, ref mod_site);

                        SuperAtom isotope = SuperAtom.ControlMass(new_peptide, i, mod_site);
                        Theory_IOSTOPE theory_iostope = new Theory_IOSTOPE();
                        for (int j = 0; j < isotope.type; j++)
                        {
                            if (isotope.prop[j] >= 0.01)
                            {
                                // Mass is converted to m/z as (M + z × proton) / z. Example: M =
                                // 1000 and z = 2 give (1000 + 2 × proton) / 2, about 501.007.
                                theory_iostope.mz.Add((isotope.mass[j] + PSM_Help.Proton * selected_ms1.Charge) / selected_ms1.Charge);
                                theory_iostope.intensity.Add(isotope.prop[j]);
                            }
                        }

                        theory_iostopes.Add(theory_iostope);
                    }
                }
                else if (task_flag == "pLink")
                {
                    // For the pLink flag 0 case, two envelopes are built: first with the link name
                    // at the index from the second '|' field of Pep_flag minus one, then with the
                    // other of indexes 0 and 1. Example: "x|2" gives index 1 first, then 0.
                    if (pLink_result.pLink_label.Flag == 0)
                    {
                        pLink.PSM_Help_2 psm2 = Dis_help.Psm_help as pLink.PSM_Help_2;
                        string pep_flag = selected_psm.Pep_flag;
                        int pep_index = int.Parse(pep_flag.Split('|')[1]) - 1;

                        for (int add = 0; add < 2; add++)
                        {
                            if (add == 1)
                            {
                                pep_index = pep_index == 0 ? 1 : 0;
                            }
                            SuperAtom isotope = SuperAtom.ControlMass(psm2.Pep1, psm2.Pep2, pLink_result.Link_Names[pep_index], psm2.Pep1.Tag_Flag, psm2.Pep2.Tag_Flag);
                            Theory_IOSTOPE theory_iostope = new Theory_IOSTOPE();

                            for (int i = 0; i < isotope.type; i++)
                            {
                                if (isotope.prop[i] >= 0.01)
                                {
                                    theory_iostope.mz.Add((isotope.mass[i] + PSM_Help.Proton * selected_ms1.Charge) / selected_ms1.Charge);
                                    theory_iostope.intensity.Add(isotope.prop[i]);
                                }
                            }

                            theory_iostopes.Add(theory_iostope);
                        }
                    }
                    else if (pLink_result.pLink_label.Flag == 1)
                    {
                        pLink.PSM_Help_2 psm2 = Dis_help.Psm_help as pLink.PSM_Help_2;
                        string pep_flag = selected_psm.Pep_flag;
                        int pep_index = int.Parse(pep_flag.Split('|')[1]) - 1;

                        int pep1_tag = psm2.Pep1.Tag_Flag;
                        int pep2_tag = psm2.Pep2.Tag_Flag;

                        for (int add = 0; add < 2; add++)
                        {
                            if (add == 1)
                            {
                                pep1_tag = pep1_tag == 1 ? 2 : 1;
                                pep2_tag = pep2_tag == 1 ? 2 : 1;
                            }
                            SuperAtom isotope = SuperAtom.ControlMass(psm2.Pep1, psm2.Pep2, pLink_result.Link_Names[pep_index], pep1_tag, pep2_tag);

                            Theory_IOSTOPE theory_iostope = new Theory_IOSTOPE();

                            for (int i = 0; i < isotope.type; i++)
                            {
                                if (isotope.prop[i] >= 0.01)
                                {
                                    theory_iostope.mz.Add((isotope.mass[i] + PSM_Help.Proton * selected_ms1.Charge) / selected_ms1.Charge);
                                    theory_iostope.intensity.Add(isotope.prop[i]);
                                }
                            }

                            theory_iostopes.Add(theory_iostope);
                        }
                    }
                    else if (pLink_result.pLink_label.Flag == 2)
                    {
                        pLink.PSM_Help_2 psm2 = Dis_help.Psm_help as pLink.PSM_Help_2;
                        string pep_flag = selected_psm.Pep_flag;
                        int pep_index = int.Parse(pep_flag.Split('|')[1]) - 1;

                        int pep1_tag = psm2.Pep1.Tag_Flag;
                        int pep2_tag = psm2.Pep2.Tag_Flag;

                        SuperAtom isotope = SuperAtom.ControlMass(psm2.Pep1, psm2.Pep2, pLink_result.Link_Names[pep_index], pep1_tag, pep2_tag);

                        Theory_IOSTOPE theory_iostope = new Theory_IOSTOPE();

                        for (int i = 0; i < isotope.type; i++)
                        {
                            if (isotope.prop[i] >= 0.01)
                            {
                                theory_iostope.mz.Add((isotope.mass[i] + PSM_Help.Proton * selected_ms1.Charge) / selected_ms1.Charge);
                                theory_iostope.intensity.Add(isotope.prop[i]);
                            }
                        }

                        theory_iostopes.Add(theory_iostope);
                    }
                }
            }

            // index starts at -1, and all_index is the peak count of the first envelope.
            ch.theory_isotopes = theory_iostopes;
            ch.index = -1;
            ch.all_index = theory_iostopes[0].mz.Count;

            return ch;
        }

        /// <summary>
        /// On a left double-click, rebuilds the display helper from the current PSM and detail data
        /// and opens the MS2 spectrum in a separate window slightly larger than the embedded plot;
        /// nothing opens when no PSM is loaded.
        /// </summary>
        private void ms2_mouseDouble_clk(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                dis_help = new Display_Help(dis_help.Psm_help, dis_help.ddh, dis_help.ddhms1);

                if (dis_help.Psm_help == null)
                { return; }

                PlotModel model = dis_help.display_ms2(dis_help.Psm_help.Peptide_Number);

                // Axes 1 and 3 are reset so the popup starts fully zoomed out rather than at the
                // embedded plot's zoom.
                model.Axes[1].Reset();
                model.Axes[3].Reset();

                Model_Window popup = new Model_Window(model, dis_help, model2_border.ActualWidth + 25, model2_border.ActualHeight + 25);
                popup.Width = popup.width;
                popup.Height = popup.height;
                popup.Show();

            }

        }
        #endregion



        #region GUI Operator
        private void pFind_start(object sender, RoutedEventArgs e)
        {
            // Starts pFind.exe, resolved from the working directory or path, with the task folder
            // as its argument.
            Process.Start("pFind.exe", task.folder_path);
        }

        /// <summary>
        /// Parent_Protein_AC holds the group's accessions separated by '/'; the table is rebound to
        /// those identified proteins whose AC is in that list, kept in the order of
        /// identification_proteins. Example: "P1/P2" shows only proteins P1 and P2.
        /// </summary>
        private void protein_show_group_protein_clk(object sender, RoutedEventArgs e)
        {
            Protein protein = protein_data.SelectedItem as Protein;
            if (protein == null)
            {
                return;
            }

            string group_proteins = protein.Parent_Protein_AC;
            if (group_proteins == "")
            {
                MessageBox.Show(Message_Help.SHOW_GROUP_PROTEIN_WRONG);
                return;
            }

            ObservableCollection<Protein> selects = new ObservableCollection<Protein>();
            string[] all_protein_ac = group_proteins.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < protein_panel.identification_proteins.Count; i++)
            {
                if (all_protein_ac.Contains(protein_panel.identification_proteins[i].AC))
                {
                    selects.Add(protein_panel.identification_proteins[i]);
                }
            }

            protein_data.ItemsSource = selects;
            display_size.Text = selects.Count.ToString();
        }

        private void protein_copy_group_clk(object sender, RoutedEventArgs e)
        {
            Protein protein = protein_data.SelectedItem as Protein;
            if (protein == null)
            {
                return;
            }

            // Copies the raw '/'-separated accession string, unsplit.
            copyToClipboard(protein.Parent_Protein_AC);
        }

        /// <summary>
        /// Hides the template's overflow area and clears the main panel's margin, so the toolbar
        /// shows no overflow arrow or padding; each template part is only changed when the template
        /// has it.
        /// </summary>
        private void toolbar_loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }

        /// <summary>
        /// Dispatches by which button was pressed; the peptide filter dialog depends on task_flag,
        /// and any other task_flag value opens nothing.
        /// </summary>
        private void filter_btn_clk(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn == peptide_filter_btn)
            {
                if (task_flag == "pFind" || task_flag == "pNovo")
                {
                    if (psm_filter_dialog != null)
                    {
                        psm_filter_dialog.Close();
                    }
                    psm_filter_dialog = new PSM_Filter_Dialog(this);
                    psm_filter_dialog.Show();
                }
                else if (task_flag == "pLink")
                {
                    if (pLink_psm_filter_dialog != null)
                    {
                        pLink_psm_filter_dialog.Close();
                    }
                    pLink_psm_filter_dialog = new pLink.PSM_Filter_Dialog(this);
                    pLink_psm_filter_dialog.Show();
                }
                else if (task_flag == "MGF")
                {
                    if (mgf_psm_filter_dialog != null)
                    {
                        mgf_psm_filter_dialog.Close();
                    }
                    mgf_psm_filter_dialog = new MGF_PSM_Filter_Dialog(this);
                    mgf_psm_filter_dialog.Show();
                }
            }
            else if (btn == protein_filter_btn)
            {
                if (protein_filter_dialog != null)
                {
                    protein_filter_dialog.Close();
                }
                protein_filter_dialog = new Protein_Filter_Dialog(this);
                protein_filter_dialog.Show();
            }
        }

        private void summary_mouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Subtracting Delta scrolls up on a forward wheel turn; a typical notch of 120 moves
            // the view by 120 units.
            summary_scroll.ScrollToVerticalOffset(summary_scroll.VerticalOffset - e.Delta);
        }

        private void Help_Compare_Clk(object sender, RoutedEventArgs e)
        {
            Task_Compare_Tool tct = new Task_Compare_Tool();
            tct.Show();
        }

        private void Help_Compare_Clk2(object sender, RoutedEventArgs e)
        {
            Task_Compare_Tool2 tct = new Task_Compare_Tool2();
            tct.Show();
        }
        #endregion

        #region Draw chrome
        /// <summary>
        /// Returns the most intense MS1 peak near mz in the nearest scan that has an MS1 entry,
        /// walking down from scan_num when flag is 0 and up when flag is 1. scan_num is updated by
        /// reference to the scan actually used, so callers continue from there.
        /// </summary>
        private PEAK_MS1 get_ms1_mz(double mz, ref int scan_num, string raw_name, int flag)
        {
            double ms1_error = ms1_mass_error;

            if (flag == 0)
            {
                while (scan_num >= Min_scan)
                {
                    if (ms1_scan_hash[(int)title_hash[raw_name]][scan_num] != null)
                    {
                        break;
                    }
                    else
                    {
                        scan_num = scan_num - 1;
                    }
                }
            }
            else if (flag == 1)
            {
                while (scan_num <= Max_scan)
                {
                    if (ms1_scan_hash[(int)title_hash[raw_name]][scan_num] != null)
                    {
                        break;
                    }
                    else
                    {
                        scan_num = scan_num + 1;
                    }
                }
            }

            PEAK_MS1 peak = new PEAK_MS1(mz, 0, scan_num);
            // When the walk leaves the scan range, a peak with intensity 0 is returned, so
            // chromatograms keep one point per requested step.
            if (scan_num < Min_scan || scan_num > Max_scan)
            {
                return peak;
            }



            ObservableCollection<PEAK> peaklist = new ObservableCollection<PEAK>();
            double range_start = 0;
            string path = task.get_pf1_path(raw_name);
            double max = read_peaks(path, ms1_scan_hash[(int)title_hash[raw_name]], scan_num, 0, ref peaklist, ref range_start);

            // Bucket index over integer m/z: after both passes, mass_inten[m] is one past the last
            // peak index whose integer mass is at most m, given peaks ascending in mass. Example:
            // peaks at 100.2, 100.7 and 102.1 give [99] = 0, [100] = 2, [101] = 2 and [102] = 3.
            int[] mass_inten = new int[10000];
            for (int i = 0; i < peaklist.Count; i++)
            {
                int t_m = (int)(peaklist[i].Mass);
                mass_inten[t_m] = i + 1;
            }

            int small_peak = 0;
            for (int m3_z = 0; m3_z < 10000; m3_z++)
            {
                if (mass_inten[m3_z] == 0)
                {
                    mass_inten[m3_z] = small_peak;
                }
                else
                {
                    small_peak = mass_inten[m3_z];
                }
            }

            int m3mass_index_max = IsInWithPPM(mz, mass_inten, ms1_error, peaklist);

            if (m3mass_index_max == -1)
            {
                return peak;
            }

            peak.mz = peaklist[m3mass_index_max].Mass;
            // The stored intensity is scaled as a percentage of max to give the absolute value.
            peak.intensity = peaklist[m3mass_index_max].Intensity * max / 100;
            return peak;

        }

        /// <summary>
        /// Ppm_mass_error is a fraction, not a ppm count: 0.00002 means 20 ppm. The integer window
        /// bounds pick, via the bucket array, the slice of peaks whose integer mass lies between
        /// them, and the most intense peak within the tolerance is returned, or -1 when none is
        /// found.
        /// </summary>
        private int IsInWithPPM(double mass, int[] mass_inten, double Ppm_mass_error, ObservableCollection<PEAK> peaks)
        {
            int minIndex = (int)(mass - mass * Ppm_mass_error);
            int maxIndex = (int)(mass + mass * Ppm_mass_error);
            // Windows touching 0 or reaching the array size are rejected, which keeps minIndex - 1
            // and maxIndex inside the array.
            if (minIndex <= 0 || maxIndex >= 10000)
            {
                return -1;
            }

            double maxInten = 0;
            int maxIndex_inten = -1;
            // Example: mass 500 with 0.00002 gives bounds 499 and 500, so peaks from index
            // mass_inten[498] up to mass_inten[500] - 1 are checked against 499.99 to 500.01.
            for (int j = mass_inten[minIndex - 1]; j < mass_inten[maxIndex]; j++)
            {
                PEAK tmp = peaks[j];
                double pppm = Math.Abs((tmp.Mass - mass) / mass);
                if (pppm <= Ppm_mass_error)
                {
                    if (tmp.Intensity > maxInten)
                    {
                        maxInten = tmp.Intensity;
                        maxIndex_inten = j;
                    }
                }
            }
            return maxIndex_inten;
        }

        /// <summary>
        /// Builds an extracted-ion trace for one m/z: Start_Scan points going back from the
        /// selected MS1 scan, that scan included, then End_Scan points after it, each from the next
        /// scan that has MS1 data.
        /// </summary>
        public List<PEAK_MS1> get_List(double mz)
        {
            int scan_count = Display_Detail_Help_MS1.Start_Scan;
            List<PEAK_MS1> peak_ms1 = new List<PEAK_MS1>();
            if (selected_psm == null)
            {
                return peak_ms1;
            }

            string title = selected_psm.Title;
            string raw_name = title.Split('.')[0];

            // Starting one above the scan makes the first decrement land on the selected scan
            // itself; since get_ms1_mz moves scan_num to the scan it found, each later step
            // continues from there. Example: MS1 scans 100, 95 and 90 with Start_Scan 3 give 100,
            // 95, 90, reversed to ascending order.
            int scan_num = selected_ms1.Scan + 1;
            for (int i = 0; i < scan_count; i++)
            {
                scan_num--;
                peak_ms1.Add(get_ms1_mz(mz, ref scan_num, raw_name, 0));
            }

            peak_ms1.Reverse();

            scan_num = selected_ms1.Scan;
            scan_count = Display_Detail_Help_MS1.End_Scan;
            for (int i = 0; i < scan_count; i++)
            {
                scan_num++;
                peak_ms1.Add(get_ms1_mz(mz, ref scan_num, raw_name, 1));
            }

            return peak_ms1;
        }

        /// <summary>
        /// Traces both m/z values over the same scans and shows them together in one chromatogram
        /// window.
        /// </summary>
        private void draw_chrom(double mz1, double mz2)
        {
            List<PEAK_MS1> peaks1 = get_List(mz1);
            List<PEAK_MS1> peaks2 = get_List(mz2);

            Display_Help ms1 = new Display_Help(peaks1, peaks2);
            PlotModel model = ms1.display_chromatogram(mz1, mz2);

            Model_Window popup = new Model_Window(model, "Chromatogram", true);
            popup.Show();
        }





        /// <summary>
        /// Validates both typed m/z values before drawing, showing a message when either is not a
        /// decimal.
        /// </summary>
        public void pop_up_chrom()
        {
            string mz1_text = ms1_mz1_txt.Text;
            string mz2_text = ms1_mz2_txt.Text;

            if (!Config_Help.IsDecimalAllowed(mz1_text) || !Config_Help.IsDecimalAllowed(mz2_text))
            {
                MessageBox.Show(Message_Help.MZ_BE_DOUBLE);
                return;
            }

            double mz1 = double.Parse(mz1_text);
            double mz2 = double.Parse(mz2_text);

            draw_chrom(mz1, mz2);
        }

        private void export_ms1(object sender, RoutedEventArgs e)
        {
            // Raw names come from the keys of the title_hash Hashtable, so their order is not
            // defined.
            List<string> raw_names = new List<string>();
            foreach (DictionaryEntry de in title_hash)
            {
                raw_names.Add((string)de.Key);
            }

            Model_Window mw = new Model_Window(raw_names, this, 0);
            mw.Show();
        }

        /// <summary>
        /// display predict model in the N-terminal and C-terminal
        /// </summary>
        private void model_prediction_clk(object sender, RoutedEventArgs e)
        {
            // Fields of the split title: 0 is the raw name, 1 the scan, 3 the charge and 4 the
            // precursor number; read_peaks fills the spectrum peaks, precursor mass and charge.
            if (selected_psm == null)
            {
                MessageBox.Show(Message_Help.NULL_SELECT_PSM);
                return;
            }

            string[] titles = selected_psm.Title.Split(new char[] { '.', ' ' });
            string raw_name = titles[0];
            int scan = int.Parse(titles[1]);
            int charge = int.Parse(titles[3]);
            int dta_num = 0;
            // A "dta" field marks no precursor number, and dta_num stays 0.
            if (titles[4] != "dta")
            {
                int.TryParse(titles[4], out dta_num);
            }

            string path = task.get_pf2_path(raw_name);
            ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
            double pep_mass = 0;
            read_peaks(path, ms2_scan_hash[(int)title_hash[raw_name]], scan, dta_num, ref peaks, ref pep_mass, ref charge);

            string seq = selected_psm.Sq;
            double masss = 0;
            List<ION> mz_with_score = new List<ION>();
            List<double> mz_n_c = new List<double>();
            List<string> flag = new List<string>();

            // b ions b1 to b(n-1) are cumulative residue masses from the N-terminus plus a proton;
            // mz_n_c and flag grow only when ION.addB adds an entry, so all three lists stay
            // index-aligned.
            for (int i = 0; i < seq.Length - 1; i++)
            {
                masss += Config_Help.mass_index[1, seq[i] - 'A'];
                double m = masss + PSM_Help.Proton;

                if (ION.addB(mz_with_score, m, seq, i, 0, aa_int))
                {
                    mz_n_c.Add(m);
                    flag.Add("b" + (i + 1));
                }
            }

            masss = 0;
            for (int i = seq.Length - 1; i > 0; i--)
            {
                masss += Config_Help.mass_index[1, seq[i] - 'A'];
                // y ions add a proton and 18.0105647 for water, counted from the C-terminus and
                // labelled y1 to y(n-1).
                double m = masss + PSM_Help.Proton + 18.0105647;

                if (ION.addY(mz_with_score, m, seq, i, 0, aa_int))
                {
                    mz_n_c.Add(m);
                    flag.Add("y" + (seq.Length - i));
                }
            }

            List<PEAK> predict_model = new List<PEAK>();
            List<PEAK> membrance = new List<PEAK>();

            // Each ion's score sums its weights over all_feature. Features in the listed index
            // ranges are binary and add all_aa[tmp] when set; other features are numeric and add
            // the score of the interval just below the first split that is at least the value.
            for (int i = 0; i < mz_with_score.Count; i++)
            {
                double score = 0;
                for (int j = 0; j < all_feature.Count; j++)
                {
                    int tmp = all_feature[j];
                    if (tmp >= 4 && tmp <= 117 || tmp >= 156 && tmp <= 193 || tmp >= 197 && tmp <= 310 || tmp >= 349 && tmp <= 386)
                    {
                        if (mz_with_score[i].feature[tmp] == 1)
                        {
                            score += all_aa[tmp];
                        }
                    }
                    else
                    {
                        double value = mz_with_score[i].feature[tmp];
                        int idx;

                        // Example: splits 0.1, 0.5 and 0.9 with value 0.6 stop at idx 2 and add
                        // the score at idx 1; a value at or below 0.1 stops at idx 0 and adds
                        // nothing; a value above 0.9 adds the last interval's score.
                        for (idx = 0; idx < all_interv[tmp].Count; idx++)
                        {
                            if (all_interv[tmp][idx].split >= value)
                            {
                                break;
                            }
                        }

                        if (idx != 0)
                        {
                            score += all_interv[tmp][idx - 1].score;
                        }
                    }
                }

                predict_model.Add(new PEAK(mz_n_c[i], score, 0, false));
            }

            // Builds the same integer-m/z bucket index as get_ms1_mz, over the MS2 peaks.
            int[] MS2 = new int[10000];
            for (int i = 0; i < peaks.Count; i++)
            {
                int t_m = (int)peaks[i].Mass;
                MS2[t_m] = i + 1;
            }

            int ms2 = 0;
            for (int i = 0; i < 10000; i++)
            {
                if (MS2[i] == 0)
                    MS2[i] = ms2;
                else
                    ms2 = MS2[i];
            }

            // Each theoretical ion is matched at 20 ppm; unmatched ions get a zero-intensity
            // placeholder, so the observed list stays aligned with predict_model and flag.
            for (int i = 0; i < mz_n_c.Count; i++)
            {
                int k = IsInWithPPM(mz_n_c[i], MS2, 0.00002, peaks);
                if (k != -1)
                {
                    membrance.Add(peaks[k]);
                }
                else
                {
                    membrance.Add(new PEAK(mz_n_c[i], 0, 0, false));
                }
            }

            Display_Help ms = new Display_Help();
            PlotModel model = ms.display_predict_model(predict_model, membrance, flag);

            Model_Window popup = new Model_Window(model, "Predict Model", true);
            popup.Show();
        }

        #endregion

        #region Other date operator

        /// <summary>
        /// Opens the m/z range dialog, closing any earlier one first so only one is open.
        /// </summary>
        private void range_clk(object sender, RoutedEventArgs e)
        {
            if (mz_input_dialog != null)
            {
                mz_input_dialog.Close();
            }
            mz_input_dialog = new MZ_Input_Dialog(this);
            mz_input_dialog.Show();
        }

        #endregion

        /// <summary>
        /// Opens the accession filter dialog, closing any earlier one first.
        /// </summary>
        private void AC_filter_clk(object sender, RoutedEventArgs e)
        {
            if (ac_filter_dialog != null)
            {
                ac_filter_dialog.Close();
            }
            ac_filter_dialog = new AC_filter_Dialog(this);
            ac_filter_dialog.Show();
        }

        /// <summary>
        /// Opens the ion exporter, closing any earlier one first.
        /// </summary>
        private void Ions_exporter_clk(object sender, RoutedEventArgs e)
        {
            if (ions_exporter != null)
            {
                ions_exporter.Close();
            }
            ions_exporter = new Ions_exporter(this);
            ions_exporter.Show();
        }

    }
}
