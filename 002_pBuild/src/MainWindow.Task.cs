using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace pBuild
{
    /// <summary>
    /// Opening a pFind task (its tree node, the background load, the FDR filter), building the
    /// summary, peptide and protein views, and the handlers of the two grids.
    ///
    /// Besides the files Task and File_Help read (pFind.spectra by File_Help.readPSM_pFind), a
    /// pFind result folder holds pFind.protein, tab-separated with a header line first, one
    /// protein a line: 0 AC, 1 description, 2 sequence.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The program a task folder (or its .tsk file) belongs to, from the first line of the
        /// .tsk: "pNovo", "pLink", otherwise "pFind".
        /// </summary>
        private string get_task_flag(string folder)
        {
            string tsk = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.tsk").FirstOrDefault() : folder;
            string first_line = tsk != null && File.Exists(tsk) ? File.ReadLines(tsk).FirstOrDefault() ?? "" : "";
            return first_line.StartsWith("pNovo") ? "pNovo" : first_line.StartsWith("pLink") ? "pLink" : "pFind";
        }

        /// <summary>
        /// Shows the pFind task of folder path: its view index (0 summary, 1 peptides, 2 proteins)
        /// at once when it is the task loaded, otherwise after loading it in the background.
        /// </summary>
        private void Initial_Task(string path, int index)
        {
            if (backgroundWorker.IsBusy)
            {
                return;
            }
            // The views are rebuilt without a selected PSM, which the MS1 chromatogram timer needs.
            if (timer != null)
            {
                timer.Stop();
            }
            if (task != null && task.folder_path == path && all_psms.Count > 0)
            {
                ((TabItem)summary_tab.Items[index]).IsSelected = true;
                if (index == 0)
                    initial_Summary();
                else if (index == 1)
                    initial_Peptide();
                else
                    initial_Protein();
                return;
            }
            task_flag = "pFind";
            task = new Task(path, "pFind");
            psm_help = new PSM_Help(task.HCD_ETD_Type);
            isnot_mgf = true;
            selected_psm = null;
            display_psms = null;
            protein_panel = new Protein_Panel();
            update_windows();
            Cursor = Cursors.Wait;
            progressBar.Value = 0;
            progressBar.Visibility = Visibility.Visible;
            // update_windows selects the summary, which the completion handler builds; another
            // view is built and switched to as well.
            backgroundWorker.RunWorkerAsync(new int[] { index, index == 0 ? 0 : 1 });
        }

        /// <summary>
        /// Adds the pFind task of path to the task tree (a node "name (folder)" with its three
        /// views) and selects it, which opens it through task_switch. A task of another program,
        /// or one handed over before any task was opened, goes through load_task instead.
        /// </summary>
        private void Initial_Task_AddTreeView(string path)
        {
            string flag = get_task_flag(path);
            if (flag != "pFind" || backgroundWorker == null)
            {
                task_flag = flag;
                load_task(path);
                return;
            }
            if (backgroundWorker.IsBusy)
            {
                return;
            }
            string folder = File.Exists(path) ? Path.GetDirectoryName(path) : path.TrimEnd('\\', '/');
            if (need_check && !new Task().check_task_path(folder, "pFind"))
            {
                MessageBox.Show(Message_Help.PATH_INVALID);
                return;
            }
            need_check = true;
            File_Help.update_recent_task(Task.recent_task_path_file, folder);
            Initial_Recent_Task_Menu();
            TreeViewItem node = null;
            foreach (TreeViewItem item in task_treeView.Items)
            {
                if (((TextBlock)((StackPanel)item.Header).Children[0]).Text.EndsWith("(" + folder + ")"))
                    node = item;
            }
            if (node == null)
            {
                StackPanel header = new StackPanel();
                header.Children.Add(new TextBlock() { Text = Path.GetFileName(folder) + " (" + folder + ")" });
                node = new TreeViewItem() { Header = header, IsExpanded = true };
                foreach (string view in new string[] { "Summary", "Peptides", "Proteins" })
                    node.Items.Add(new TreeViewItem() { Header = view });
                task_treeView.Items.Add(node);
            }
            // Opening reloads the task; choosing it in the tree later only switches the view.
            task = null;
            if (node.IsSelected)
                Initial_Task(folder, 0);
            else
                node.IsSelected = true;
        }

        /// <summary>
        /// Lists the recent tasks under recent_task_mi; a click opens the task, or drops it from
        /// the list when it is no longer valid. The items are rebuilt only when the list changed,
        /// so that a click on one of them is not lost.
        /// </summary>
        private void Initial_Recent_Task_Menu()
        {
            ObservableCollection<TaskInfo> tasks = File_Help.load_all_recent_taskInfo(Task.recent_task_path_file);
            if (recent_task_mi.Items.Cast<MenuItem>().Select(m => (string)m.Tag).SequenceEqual(tasks.Select(t => t.tpath)))
            {
                return;
            }
            recent_task_mi.Items.Clear();
            foreach (TaskInfo info in tasks)
            {
                MenuItem item = new MenuItem() { Header = info.tname + " (" + info.tpath + ")", Tag = info.tpath };
                item.Click += (s, e) =>
                {
                    task_flag = get_task_flag(info.tpath);
                    if (!new Task().check_task_path(info.tpath, task_flag))
                    {
                        tasks.Remove(info);
                        File_Help.write_recent_task(Task.recent_task_path_file, tasks);
                        MessageBox.Show(Message_Help.TSK_FOLDER_NOT_EXIST);
                        return;
                    }
                    load_task(info.tpath);
                };
                recent_task_mi.Items.Add(item);
            }
        }

        /// <summary>
        /// Loads the pFind task in task on the background worker, reporting each step: 0 the ini
        /// files, 10 the PSMs (40 once they are filtered at the FDR), 50 the spectra indexes, 70
        /// the quantification index, 90 the ratios, 100 the candidates, after which the PSM
        /// indexes are built by backgroundWorker_filter. False when the load was cancelled.
        /// </summary>
        private bool read_allINI(BackgroundWorker worker)
        {
            worker.ReportProgress(0);
            File_Help.read_ElementINI(Task.element_ini_file);
            File_Help.read_ModifyINI(Task.modify_ini_file, 1);
            File_Help.update_Mod_Mass(task.all_mod_files);
            File_Help.update_AA_Mass(task.all_aa_files);

            worker.ReportProgress(10);
            all_psms = File_Help.readPSM_pFind(task.folder_result_path + "pFind.spectra");
            update_psms_By_FDR(Config_Help.fdr_value);
            worker.ReportProgress(40);

            worker.ReportProgress(50);
            title_hash.Clear();
            ms2_scan_hash.Clear();
            ms1_scan_hash.Clear();
            Min_scan = int.MaxValue;
            Max_scan = int.MinValue;
            foreach (DictionaryEntry entry in task.title_PF2_Path)
            {
                string raw_name = (string)entry.Key;
                title_hash[raw_name] = ms2_scan_hash.Count;
                ms2_scan_hash.Add(File_Help.read_ms2_index(task.get_pf2Index_path(raw_name)));
                ms1_scan_hash.Add(File_Help.read_ms1_index(task.get_pf1Index_path(raw_name), ref Min_scan, ref Max_scan));
            }

            worker.ReportProgress(70);
            if (task.quantification_file != "" && !File_Help.create_3D_index(task.quantification_file, osType, title_hash, ref start, ref end, ref qut_scan_hash))
            {
                MessageBox.Show(Message_Help.Quant_Wrong);
            }

            worker.ReportProgress(90);
            if (task.has_ratio)
            {
                pLink.File_Help.getPSM_Ratio(task.quantification_list_file, all_psms);
            }

            worker.ReportProgress(100);
            File_Help.Cand_file_Exist = File.Exists(task.folder_result_path + File_Help.pBuild_dat_file);
            // Started from the window's thread, so that its completion handler runs there.
            Dispatcher.Invoke(new Action(() =>
            {
                if (!backgroundWorker_filter.IsBusy)
                    backgroundWorker_filter.RunWorkerAsync();
            }));
            return !worker.CancellationPending;
        }

        /// <summary>
        /// Shows display_psms in the PSM grid; after a reset (null) that is every PSM of psms.
        /// </summary>
        internal void initial_Peptide()
        {
            if (display_psms == null)
            {
                display_psms = new ObservableCollection<PSM>(psms);
                sa.IsChecked = true;
            }
            data.ItemsSource = display_psms;
            display_size.Text = display_psms.Count.ToString();
        }

        /// <summary>
        /// Shows the proteins of the target PSMs in psms, building protein_panel first when it was
        /// reset. Proteins are ordered by PSM count; a protein whose PSMs all belong to an earlier
        /// group protein joins that group. Descriptions and sequences come from pFind.protein.
        /// </summary>
        private void initial_Protein()
        {
            if (protein_panel == null || protein_panel.identification_proteins.Count == 0)
            {
                protein_panel = new Protein_Panel();
                Hashtable protein_info = new Hashtable();
                string protein_file = task.folder_result_path + "pFind.protein";
                if (File.Exists(protein_file))
                {
                    foreach (string line in File.ReadLines(protein_file).Skip(1))
                    {
                        string[] items = line.Split('\t');
                        if (items.Length >= 3)
                            protein_info[items[0]] = items;
                    }
                }
                Hashtable by_ac = new Hashtable();
                List<Protein> proteins = new List<Protein>();
                for (int i = 0; i < psms.Count; i++)
                {
                    psms[i].Protein_index = new List<int>();
                    if (!psms[i].Is_target_flag)
                    {
                        continue;
                    }
                    foreach (string ac in psms[i].AC.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Protein protein = by_ac[ac] as Protein;
                        if (protein == null)
                        {
                            string[] items = protein_info[ac] as string[] ?? new string[] { ac, "", "" };
                            protein = new Protein() { AC = ac, DE = items[1], SQ = items[2] };
                            by_ac[ac] = protein;
                            proteins.Add(protein);
                        }
                        protein.psm_index.Add(i);
                    }
                }
                proteins = proteins.OrderByDescending(p => p.psm_index.Count).ToList();
                Hashtable index_of = new Hashtable();
                for (int k = 0; k < proteins.Count; k++)
                {
                    index_of[proteins[k].AC] = k;
                }
                int[] leader = new int[proteins.Count];
                for (int k = 0; k < proteins.Count; k++)
                {
                    Protein protein = proteins[k];
                    leader[k] = k;
                    // A group protein holding all its PSMs also holds its first PSM.
                    foreach (string ac in psms[protein.psm_index[0]].AC.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int m = (int)index_of[ac];
                        if (m < k && leader[m] == m && protein.psm_index.All(i => proteins[m].psm_index.Contains(i)))
                        {
                            leader[k] = m;
                            break;
                        }
                    }
                    protein.ID = k + 1;
                    proteins[leader[k]].Protein_index.Add(k);
                    foreach (int i in protein.psm_index)
                        psms[i].Protein_index.Add(k);
                    protein.Score = protein.psm_index.Max(i => -Math.Log10(psms[i].Score));
                    List<double> ratios = protein.psm_index.Select(i => psms[i].Ratio).Where(r => r > 0).OrderBy(r => r).ToList();
                    protein.Ratio = ratios.Count == 0 ? 0 : ratios[ratios.Count / 2];
                    protein.fragments = Protein_Help.split(protein, psms, protein_panel.pddh.alphabet_num_per_row);
                    protein_panel.identification_proteins.Add(protein);
                }
                for (int k = 0; k < proteins.Count; k++)
                {
                    if (leader[k] != k)
                    {
                        proteins[k].Parent_Protein_AC = string.Join("/", proteins[leader[k]].Protein_index.Select(j => proteins[j].AC));
                        continue;
                    }
                    Protein_Group group = new Protein_Group() { Protein = proteins[k] };
                    foreach (int j in proteins[k].Protein_index.Where(j => j != k))
                        group.Protein_Children.Add(new Protein_Group() { Protein = proteins[j] });
                    protein_panel.identification_protein_groups.Add(group);
                }
            }
            protein_data.ItemsSource = new ObservableCollection<Protein>(protein_panel.identification_proteins);
            protein_group_data.ItemsSource = protein_panel.identification_protein_groups;
            display_size.Text = protein_panel.identification_proteins.Count.ToString();
        }

        /// <summary>
        /// Keeps in psms the PSMs of all_psms within the FDR (q-value at most fdr), which becomes
        /// the FDR in force. The proteins, which index psms, are rebuilt when next shown.
        /// </summary>
        private void update_psms_By_FDR(double fdr)
        {
            Config_Help.fdr_value = fdr;
            psms = new ObservableCollection<PSM>(all_psms.Where(p => p.Q_value <= fdr));
            if (protein_panel != null)
            {
                protein_panel.identification_proteins.Clear();
            }
        }

        /// <summary>
        /// Filters the PSMs at the FDR q_value on the FDR worker, then redraws the summary graphs
        /// on the window's thread.
        /// </summary>
        private void update_psms_And_graph(double q_value, BackgroundWorker worker)
        {
            update_psms_By_FDR(q_value);
            worker.ReportProgress(50);
            Dispatcher.Invoke(new Action(() =>
            {
                read_summary_txt("");
                display();
            }));
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Counts the summary of the target PSMs in psms into summary_result_information:
        /// specificity shares, distinct sequences per length and per missed cleavages, the share
        /// of each raw file's MS2 scans identified, the modifications by PSM count (update_mod),
        /// the spectra by number of peptides (update_mix), and the ratio figures when the task has
        /// ratios; the shares and ratio figures are shown under Result, and the key=value lines of
        /// the task file under Parameters. Nothing is read from path (the callers pass ""): the
        /// figures are counted from the PSMs loaded.
        /// </summary>
        private void read_summary_txt(string path)
        {
            summary_result_information = new Summary_Result_Information();
            List<PSM> targets = psms.Where(p => p.Is_target_flag).ToList();
            double n = Math.Max(targets.Count, 1);
            summary_result_information.Specific = targets.Count(p => p.Specific_flag == 'S') / n;
            summary_result_information.C_term_specific = targets.Count(p => p.Specific_flag == 'C') / n;
            summary_result_information.N_term_specific = targets.Count(p => p.Specific_flag == 'N') / n;
            summary_result_information.Non_specific = targets.Count(p => "SCN".IndexOf(p.Specific_flag) == -1) / n;
            foreach (IGrouping<int, PSM> g in targets.GroupBy(p => p.Sq.Length).OrderBy(g => g.Key))
                summary_result_information.length_distribution.Add(new PEAK_MS1(g.Key, g.Select(p => p.Sq).Distinct().Count(), 0));
            foreach (IGrouping<int, PSM> g in targets.GroupBy(p => p.Missed_cleavage_number).OrderBy(g => g.Key))
                summary_result_information.missed_cleavage_distribution.Add(new PEAK_MS1(g.Key, g.Select(p => p.Sq).Distinct().Count(), 0));
            for (int i = 0; i < ms2_scan_hash.Count; i++)
            {
                int identified = targets.Where(p => Equals(title_hash[p.get_rawname()], i)).Select(p => p.get_scan()).Distinct().Count();
                summary_result_information.raw_rates.Add(new PEAK_MS1(i + 1, ms2_scan_hash[i].Count == 0 ? 0 : identified / (double)ms2_scan_hash[i].Count, 0));
            }
            ObservableCollection<PSM> target_psms = new ObservableCollection<PSM>(targets);
            Hashtable mods = new Hashtable(), mix_all = new Hashtable(), mix_nan = new Hashtable();
            update_mod(target_psms, ref mods);
            foreach (DictionaryEntry m in mods.Cast<DictionaryEntry>().OrderByDescending(m => (int)m.Value))
                summary_result_information.modifications.Add(new Identification_Modification() { modification_name = (string)m.Key, psm_number = (int)m.Value });
            update_mix(target_psms, ref mix_all, ref mix_nan);
            foreach (DictionaryEntry m in mix_all.Cast<DictionaryEntry>().OrderBy(m => (int)m.Key))
                summary_result_information.mixed_spectra.Add(new Mixed_Spectra() { peptide_number = (int)m.Key, spectra_number = (int)m.Value });
            summary_result_tb.Text = "Specific: " + summary_result_information.Specific.ToString("P2")
                + "\nC-term specific: " + summary_result_information.C_term_specific.ToString("P2")
                + "\nN-term specific: " + summary_result_information.N_term_specific.ToString("P2")
                + "\nNon-specific: " + summary_result_information.Non_specific.ToString("P2");
            if (task.has_ratio)
            {
                read_Summary_Quant(ref summary_result_information);
                summary_result_tb.Text += "\nNaN: " + summary_result_information.NaN_number
                    + "\nMean: " + summary_result_information.Mean.ToString("F3")
                    + "\nMedian: " + summary_result_information.Median.ToString("F3")
                    + "\nStandard deviation: " + summary_result_information.Standard_Deviation.ToString("F3");
            }
            summary_param_information = new Summary_Param_Information() { Parameters = task.parameters };
            summary_param_tb.Text = string.Join("\n", summary_param_information.Parameters.Select(p => p[0] + " = " + p[1]));
        }

        /// <summary>
        /// The target PSMs of all_psms per q-value bin of 0.0001 up to 10 %: bin k holds those
        /// above (k - 1) * 0.0001 and at most k * 0.0001, bin 0 the q-values of 0.
        /// </summary>
        private int[] get_FDR_bin()
        {
            int[] bins = new int[1001];
            foreach (PSM psm in all_psms.Where(p => p.Is_target_flag))
            {
                int k = (int)Math.Ceiling(Math.Round(psm.Q_value / 0.0001, 6));
                if (k < bins.Length)
                    bins[k]++;
            }
            return bins;
        }

        /// <summary>
        /// One entry per raw file, in the order of title_hash's indexes.
        /// </summary>
        private List<Scan_Raw> read_Scan_Mass_Error()
        {
            return Enumerable.Range(0, title_hash.Count).Select(i => new Scan_Raw()).ToList();
        }

        /// <summary>
        /// The log2 ratios of the target PSMs in psms whose ratio lies within [min, max].
        /// </summary>
        private List<double> read_Ratio(double min, double max)
        {
            return psms.Where(p => p.Is_target_flag && p.Ratio >= min && p.Ratio <= max).Select(p => Math.Log(p.Ratio, 2)).ToList();
        }

        /// <summary>
        /// Reads one scan like the 7-argument form: the peaks, scaled so that the tallest is 100,
        /// and the raw maximum intensity as the result (0 when the file is missing). A .pf1 record
        /// ends with the scan's retention time, given back in ret_time; a .pf2 record (read by the
        /// 7-argument form, pre_num choosing its precursor) has none, and ret_time keeps its value.
        /// </summary>
        public double read_peaks(string path, Hashtable scan_hash, int scan_num, int pre_num, ref ObservableCollection<PEAK> peaks, ref double ret_time)
        {
            if (!path.EndsWith(".pf1"))
            {
                double pep_mass = 0.0;
                int charge = 0;
                return read_peaks(path, scan_hash, scan_num, pre_num, ref peaks, ref pep_mass, ref charge);
            }
            if (!File.Exists(path))
            {
                return 0.0;
            }
            using BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            br.BaseStream.Seek(Convert.ToInt64(scan_hash[scan_num]), SeekOrigin.Begin);
            br.ReadInt32();
            int n = br.ReadInt32();
            double max_int = 0;
            for (int j = 0; j < n; j++)
            {
                double mz = br.ReadDouble();
                double inte = br.ReadDouble();
                max_int = Math.Max(max_int, inte);
                peaks.Add(new PEAK(mz, inte, 0, false));
            }
            for (int j = 0; j < peaks.Count; j++)
            {
                peaks[j].Intensity = 100.0 * peaks[j].Intensity / max_int;
            }
            ret_time = br.ReadDouble();
            br.Close();
            return max_int;
        }

        /// <summary>
        /// Removes the export folder of the task of a task-tree node.
        /// </summary>
        private void clear_tempFolder(TreeViewItem item)
        {
            string folder = ((TextBlock)((StackPanel)item.Header).Children[0]).Text.Split('(')[1].Split(')')[0];
            string tmp_folder = new Task(folder, "pFind").folder_result_path + File_Help.pBuild_tmp_file;
            if (Directory.Exists(tmp_folder))
            {
                Directory.Delete(tmp_folder, true);
            }
        }

        /// <summary>
        /// Removes the export folders of the tasks outside the task tree: pLink_tmp and pBuild_tmp
        /// in the working folder, used without a task, and the one of the pLink or pNovo task shown.
        /// </summary>
        private void clear_pLink_tempFolder()
        {
            foreach (string folder in new string[] { "pLink_tmp", File_Help.pBuild_tmp_file })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            if (task != null && task_flag != "pFind" && Directory.Exists(task.folder_result_path + File_Help.pBuild_tmp_file))
            {
                Directory.Delete(task.folder_result_path + File_Help.pBuild_tmp_file, true);
            }
        }

        /// <summary>
        /// A new selection in the PSM grid: draws the selected PSM's MS2 spectrum, reads its MS1
        /// survey scan into selected_ms1 when the task has MS1 data, and redraws the MS1 or
        /// chromatogram tab when that one is shown.
        /// </summary>
        private void s_ch(object sender, object e)
        {
            selected_size.Text = data.SelectedItems.Count.ToString();
            // The MS1 chromatogram timer follows the selected PSM; the MS1 tab starts it again.
            if (timer != null)
            {
                timer.Stop();
            }
            selected_psm = data.SelectedItem as PSM;
            if (selected_psm == null)
            {
                return;
            }
            new_peptide = null;
            if (task_flag == "pFind" || task_flag == "pNovo")
            {
                display_one_psm_ms2();
            }
            else
            {
                // pLink (from its task or a .plabel file) and MGF spectra, the two peptides of a
                // cross-linked pair drawn as a mixed spectrum.
                Spectra spec = task_flag != "pLink" ? spectra[selected_psm.Id - 1]
                    : isnot_mgf ? get_spectra() : pLink_result.spectra[(int)pLink_result.title_index[selected_psm.Title]];
                PSM_Help help = psm_help;
                pLink.PSM link_psm = selected_psm as pLink.PSM;
                if (link_psm != null)
                    help = link_help(link_psm, spec, psm_help);
                else
                    help.Switch_PSM_Help(spec, new List<Peptide>(), new List<double>(), new List<int>());
                dis_help = new Display_Help(help, dis_help.ddh, dis_help.ddhms1);
                Ms2_setting.redraw(this);
            }

            selected_ms1 = null;
            string raw_name = selected_psm.get_rawname();
            if ((task_flag == "pFind" || task_flag == "pLink") && isnot_mgf && title_hash[raw_name] != null)
            {
                Hashtable ms1_hash = ms1_scan_hash[(int)title_hash[raw_name]];
                int scan = selected_psm.get_scan() - 1;
                while (scan >= Min_scan && ms1_hash[scan] == null)
                {
                    scan--;
                }
                if (scan >= Min_scan)
                {
                    PSM_Help help = dis_help.Psm_help;
                    ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
                    double ret_time = 0;
                    double max_inten = read_peaks(task.get_pf1_path(raw_name), ms1_hash, scan, 0, ref peaks, ref ret_time);
                    double mz_theory = help is pLink.PSM_Help_2 ? ((pLink.PSM_Help_2)help).get_masses(pLink_result.pLink_label)[0]
                        : (help.Pep.Pepmass + help.Spec.Charge * PSM_Help.Proton) / help.Spec.Charge;
                    selected_ms1 = new Spectra_MS1(peaks, scan, 0, help.Spec.Pepmass, mz_theory, help.Spec.Charge, max_inten);
                    selected_ms1.Retention_Time = ret_time;
                }
            }
            if (display_tab.SelectedIndex != 1)
            {
                SelectionChangedEventArgs args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new List<object>(), new List<object>());
                args.Source = display_tab;
                display_ms1Or2(display_tab, args);
            }
        }

        /// <summary>
        /// The helper drawing the cross-linked pair psm on spec, its two peptides at the spectrum's
        /// charge, matched with the tolerance and ion series of shown (set in Ms2_setting).
        /// Throws on a sequence or modification list get_peptide cannot read.
        /// </summary>
        internal pLink.PSM_Help_2 link_help(pLink.PSM psm, Spectra spec, PSM_Help shown)
        {
            int label = int.Parse(psm.Pep_flag.Split('|')[0]);
            List<Peptide> peps = new List<Peptide>() { Peptide.get_peptide(psm.Sq, psm.Mod_sites, label), Peptide.get_peptide(psm.Sq2, psm.Mod_sites2, label) };
            // The activation type only picks the ion series, which are shown's.
            pLink.PSM_Help_2 help = new pLink.PSM_Help_2("HCD");
            help.Ppm_mass_error = shown.Ppm_mass_error;
            help.Da_mass_error = shown.Da_mass_error;
            help.ion_types = shown.ion_types;
            help.Switch_PSM_Help(spec, peps, new List<double>(), new List<int>() { spec.Charge, spec.Charge });
            help.Pep1 = peps[0];
            help.Pep2 = peps[1];
            help.set_link(psm, pLink_result);
            return help;
        }

        /// <summary>
        /// Sorts the PSMs shown by the clicked column, alternating ascending and descending. The
        /// sorted list becomes display_psms, so the commands on the shown PSMs follow its order.
        /// </summary>
        private void SortHandler(object sender, DataGridSortingEventArgs e)
        {
            display_psms = sort_grid<PSM>(data, e) ?? display_psms;
        }

        private void SortHandler2(object sender, DataGridSortingEventArgs e)
        {
            sort_grid<Protein>(protein_data, e);
        }

        /// <summary>
        /// Shows the items of grid sorted by the clicked column, alternating ascending and
        /// descending, and gives them; null (the grid sorting itself) when there is nothing to sort.
        /// </summary>
        private static ObservableCollection<T> sort_grid<T>(DataGrid grid, DataGridSortingEventArgs e)
        {
            ObservableCollection<T> shown = grid.ItemsSource as ObservableCollection<T>;
            PropertyInfo property = shown == null || shown.Count == 0 ? null : shown[0].GetType().GetProperty(e.Column.SortMemberPath);
            if (property == null)
            {
                return null;
            }
            e.Handled = true;
            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            ObservableCollection<T> sorted = new ObservableCollection<T>(direction == ListSortDirection.Ascending
                ? shown.OrderBy(p => property.GetValue(p)) : shown.OrderByDescending(p => property.GetValue(p)));
            grid.ItemsSource = sorted;
            e.Column.SortDirection = direction;
            return sorted;
        }
    }
}
