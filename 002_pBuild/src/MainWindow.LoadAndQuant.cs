/*
 * Loads an analysis task (pFind, pNovo or pLink output, or a bare MGF file) into the main window
 * and computes MS2-level quantitation for the PSMs shown. load_task fills shared state that later
 * methods read: task, spectra, psms, and title_hash, which maps a raw-file id to a position in
 * ms2_scan_hash. getSpectra_byPSM and show_mix_clk use that state to read a PSM's peaks, so they
 * work only after a task is loaded. ms2_quant and ms2_quant2 read their settings from
 * ms2_quant_help and ms2_quant_help2, store ratios on each PSM, write a tab-separated file and
 * reveal the ratio columns. Other handlers redraw the 3D chromatogram, copy to the clipboard and
 * regroup proteins.
 */
using System;

using System.IO;


using System.Windows;

using System.Windows.Controls;


using System.Windows.Input;

using System.Windows.Media;


using System.Xml.Serialization;

using System.Windows.Controls.Primitives;

using System.Linq;

using System.Collections;

using System.Diagnostics;

using System.Windows.Documents;

using System.ComponentModel;


using System.Xml.Schema;

using System.Collections.Generic;


using System.Collections.ObjectModel;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using OxyPlot.Annotations;


using System.Windows.Media.Media3D;    
using System.Windows.Threading;

using Microsoft.Win32;


using PdfSharp.Pdf;

using System.Drawing;

using System.Runtime.InteropServices.ComTypes;



 

 

 
using OxyPlot.Wpf;


using Color = System.Drawing.Color;

using Point = System.Windows.Point;

 
using pBuild.pLink;



 


using Image = System.Windows.Controls.Image;

using Model3DGroup = System.Windows.Media.Media3D.Model3DGroup;

 

 

using System.Windows.Resources;

using Petzold.Media3D;

 

 
using System.Printing;

 

 
using System.Windows.Xps.Packaging;

using System.Windows.Xps.Serialization;

////////////////////////////////////////////////////////////////////////////////
namespace pBuild
  {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  /// 
  public partial class MainWindow : Window, INotifyPropertyChanged
    {
    /////////////
    //mix ratio//
    /////////////


    private void update_mix(ObservableCollection<PSM> psms, ref Hashtable mix_all, ref Hashtable mix_nan)
      {
      // Counts PSMs per spectrum: the key is the raw file and scan, the first two dot-separated
      // fields of the title. A title with no dot throws here.
      Hashtable title_count_hash = new Hashtable();

      // Holds the spectrum keys where at least one PSM has an out-of-range ratio. Only the
      // presence of a key matters here, not the stored value.
      Hashtable NaN_count_hash = new Hashtable();

      //////////////

      int i;

      for (i = 0; i < psms.Count; i++)
        {
        // The title is split on '.' only and fields 0 and 1 make the key. Titles with fewer than
        // two parts throw IndexOutOfRangeException.
        string title_part = psms[i].Title.Split('.')[0] + "." + psms[i].Title.Split('.')[1];

        // The first PSM for a key starts its count at 1 and later ones add to it. Example:
        // F1.100.100.2.0.dta, F1.100.100.3.0.dta and F1.200.200.2.0.dta give F1.100 → 2 and F1.200
        // → 1.
        if (title_count_hash[title_part] == null)
          {
          title_count_hash[title_part] = 1;
          }
        else
          {
          int count = (int) title_count_hash[title_part];

          title_count_hash[title_part] = count + 1;
          }

        //////////////

        if (psms[i].Ratio != 0)
          {
          // The enclosing test skips a Ratio of 0. Any other ratio at or beyond either bound flags
          // the spectrum, negative ratios included.
          if (psms[i].Ratio >= 1024 || psms[i].Ratio <= 0.001)
            {
            NaN_count_hash[title_part] = 1;
            }
          }
        }

      // Turns the per-spectrum counts into a histogram, where mix_all[n] counts spectra matched by
      // n PSMs. With the example above, mix_all[2] and mix_all[1] each grow by one. Both tables
      // are only added to, so repeated calls accumulate, and both must be non-null.
      foreach (DictionaryEntry entry in title_count_hash)
        {
        int mix_size = (int) entry.Value;

        string title_part = (string) entry.Key;

        if (mix_all[mix_size] == null)
          {
          mix_all[mix_size] = 1;
          }
        else
          {
          int mix_count = (int) mix_all[mix_size];

          mix_all[mix_size] = mix_count + 1;
          }

        //////////

        if (NaN_count_hash[title_part] != null)
          {
          // mix_nan is keyed by the same size, so mix_nan[n] against mix_all[n] gives the share of
          // n-PSM spectra that carry a flagged ratio.
          if (mix_nan[mix_size] == null)
            {
            mix_nan[mix_size] = 1;
            }
          else
            {
            int mix_nan_count = (int) mix_nan[mix_size];

            mix_nan[mix_size] = mix_nan_count + 1;
            }
          }
        }
      }

    /////////
    //modi//
    /////////

    private void update_mod(ObservableCollection<PSM> psms, ref Hashtable mod)
      {
      // mod[name] ends up as the number of PSMs that carry that modification at least once.
      // counted_mod_hash is new for each PSM, so two sites with the same name on one peptide add
      // only 1.
      for (int i = 0; i < psms.Count; i++)
        {
        Hashtable counted_mod_hash = new Hashtable();

        // Parses the PSM's Mod_sites string into one entry per modified site.
        ObservableCollection<Modification> mod_site_list = Modification.get_modSites(psms[i].Mod_sites);

        ////////////

        for (int j = 0; j < mod_site_list.Count; j++)
          {
          if (counted_mod_hash[mod_site_list[j].Mod_name] == null)
            {
            counted_mod_hash[mod_site_list[j].Mod_name] = 1;

            ///////////////

            if (mod[mod_site_list[j].Mod_name] == null)
              {
              mod[mod_site_list[j].Mod_name] = 1;
              }
            else
              {
              int mod_count = (int) mod[mod_site_list[j].Mod_name];

              mod[mod_site_list[j].Mod_name] = mod_count + 1;
              }
            }
          }
        }
      }


    private void config_clk(object sender, RoutedEventArgs e)
      {
      // Show returns at once, so the main window stays usable while the dialog is open.
      Config_Dialog configDialog = new Config_Dialog(this);

      configDialog.Show();
      }

    private void chrom_ctrl_C_keyDown(object sender, KeyEventArgs e)
      {
      // On Ctrl+C the background is set to transparent before the copy, so the copied picture has
      // no fill. The background stays transparent afterwards.
      if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
        chrom_border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

        EMFCopy.CopyUIElementToClipboard(chrom_border);
        }
      }

    private void ms2_config_btn_clk(object sender, RoutedEventArgs e)
      {
      // Closes any earlier quantitation dialog first, so this button keeps at most one open.
      if (ms2_quant_config_dialog != null)
        {
        ms2_quant_config_dialog.Close();
        }

      ////////////

      ms2_quant_config_dialog = new MS2_Quant_Config_Dialog(this);

      ms2_quant_config_dialog.Show();
      }

    private Spectra getSpectra_byPSM(PSM psm)
      {
      string title = psm.Title;
      ////////

      string[] titlePart = title.Split(new char[] { '.', ' ' });

      string Fid = titlePart[0];

      int Spect_num = int.Parse(titlePart[1]);

      int charge = int.Parse(titlePart[3]);

      int dta_num = 0;

      // When field 4 is the literal dta, or fails to parse, dta_num stays 0.
      if (titlePart[4] != "dta")
        {
        int.TryParse(titlePart[4], out dta_num);
        }

      ////////

      string pf2_path = task.get_pf2_path(Fid);

      ///////

      ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();

      // read_peaks fills peaks and pep_mass and returns the largest intensity. charge is passed by
      // ref, so the value from the title can be replaced. The scan index comes from the
      // ms2_scan_hash entry at the position title_hash holds for the file id. An id missing from
      // title_hash makes the unboxing cast throw.
      double pep_mass = 0;

      ////////

      double max_intensity = read_peaks(pf2_path, ms2_scan_hash[(int) title_hash[Fid]], Spect_num, dta_num, ref peaks, ref pep_mass, ref charge);

      ////////

      return new Spectra(title, charge, pep_mass, peaks, max_intensity);
      }


    private List<List<PEAK>> get_pair(PSM psm, ref List<string> annotations)
      {
      //生成多肽

      Peptide peptide = new Peptide(psm.Sq);

      ////////

      double temp_mass = 0;

      // Modifications are built from the sequence, the site string and Pep_flag, with Pep_flag
      // parsed as an int.
      peptide.Mods = Modification.get_modSites(psm.Sq, psm.Mod_sites, int.Parse(psm.Pep_flag), ref temp_mass);

      ////////////////////////////////

      Spectra spectra = getSpectra_byPSM(psm);

      // Pep and Spec must both be set on the helper before Match2 runs.
      PSM_Help psm_help_quant = new PSM_Help(task.HCD_ETD_Type);

      psm_help_quant.Pep = peptide;

      psm_help_quant.Spec = spectra;

      psm_help_quant.Ppm_mass_error = ms2_quant_help.Ppm_mass_error;

      psm_help_quant.Da_mass_error = ms2_quant_help.Da_mass_error;

      psm_help_quant.Pep.Tag_Flag = int.Parse(psm.Pep_flag);

      ////////////////////////////////

      List<List<PEAK>> pairPeaks = null;

      // Match2 gets 1 when Ppm_mass_error is nonzero and 0 when it is zero. Both tolerances are
      // copied above either way.
      if (psm_help_quant.Ppm_mass_error != 0)
        {
        pairPeaks = psm_help_quant.Match2(1, ms2_quant_help, ref annotations);
        }
      else
        {
        pairPeaks = psm_help_quant.Match2(0, ms2_quant_help, ref annotations);
        }

      // Callers index pairPeaks[0], pairPeaks[1] and annotations with the same j, so all three
      // must come back aligned.
      return pairPeaks;
      }


    /// <summary>
    /// Single-list variant used by ms2_quant2. No tolerances are copied here; Match3 gets its
    /// settings from ms2_quant_help2.
    /// </summary>
    private List<PEAK> get_pair(PSM psm)
      {

      Peptide peptide = new Peptide(psm.Sq);

      ////////

      double temp_mass = 0;

      peptide.Mods = Modification.get_modSites(psm.Sq, psm.Mod_sites, int.Parse(psm.Pep_flag), ref temp_mass);

      ////////////////////////////////

      Spectra spectra = getSpectra_byPSM(psm);

      PSM_Help psm_help_quant = new PSM_Help(task.HCD_ETD_Type);

      psm_help_quant.Pep = peptide;

      psm_help_quant.Spec = spectra;

      psm_help_quant.Pep.Tag_Flag = int.Parse(psm.Pep_flag);

      ////////////////////////////////

      return psm_help_quant.Match3(ms2_quant_help2);
      }


    public void ms2_quant()
      {
      using StreamWriter sw = new StreamWriter("quant.txt");

      // Each displayed PSM gets Ms2_ratio, Ms2_ratio_a1 and A1_intensity. getSpectra_byPSM runs
      // here and again inside get_pair, so each PSM's peaks are read twice.
      for (int i = 0; i < display_psms.Count; i++)
        {
        PSM psm = display_psms[i];

        ////////

        Spectra spectra = getSpectra_byPSM(psm);

        ////////

        List<string> annotations = new List<string>();

        List<List<PEAK>> pairPeaks = get_pair(psm, ref annotations);

        List<double> ratios = new List<double>();

        double peaks_inten_sum = 0;

        double peaks_inten_base_sum = 0;

        double temp_ms2_ratio = 0;

        double temp_A1_inten = 0;

        for (int j = 0; j < pairPeaks[0].Count; j++)
          {
          // A pair counts only when both peaks have nonzero intensity, their masses differ, and
          // both masses lie within [mz1, mz2] inclusive.
          if (pairPeaks[0][j].Intensity != 0 && pairPeaks[1][j].Intensity != 0 && pairPeaks[0][j].Mass != pairPeaks[1][j].Mass &&
              pairPeaks[0][j].Mass >= ms2_quant_help.mz1 && pairPeaks[0][j].Mass <= ms2_quant_help.mz2 &&
              pairPeaks[1][j].Mass >= ms2_quant_help.mz1 && pairPeaks[1][j].Mass <= ms2_quant_help.mz2)
            {
            ratios.Add(pairPeaks[1][j].Intensity / pairPeaks[0][j].Intensity);

            ////////

            peaks_inten_sum += pairPeaks[1][j].Intensity;

            peaks_inten_base_sum += pairPeaks[0][j].Intensity;

            /////////

            if (annotations[j] == Config_Help.MS2_Match_Ion_Type)
              {
              // Only pairs annotated with Config_Help.MS2_Match_Ion_Type set the a1 values; if
              // several match, the last one wins. Multiplying by Max_inten_E / 100 turns a
              // percentage of Max_inten_E into an absolute value. Example: 40 with Max_inten_E 2e6
              // gives 8e5.
              temp_ms2_ratio = pairPeaks[1][j].Intensity / pairPeaks[0][j].Intensity;
              /////////

              temp_A1_inten = pairPeaks[1][j].Intensity * spectra.Max_inten_E / 100;
              /////////

              string line = display_psms[i].Title;

              // Writes one output line per matching pair: the title, then every list's scaled
              // intensity at position j.
              for (int index = 0; index < pairPeaks.Count; index++)
                {
                line = line + "\t" + pairPeaks[index][j].Intensity * spectra.Max_inten_E / 100;
                }

              sw.WriteLine(line);
              }
            }
          }

        /////////

        if (peaks_inten_base_sum != 0)
          {
          // The result is a ratio of sums, not a mean of ratios. Example: pairs (base 100, other
          // 50) and (200, 150) give 200 / 300 ≈ 0.67, so strong pairs weigh more. With no counted
          // pair the base sum is 0 and the ratio is stored as 0.
          display_psms[i].Ms2_ratio = peaks_inten_sum / peaks_inten_base_sum;
          }
        else
          {
          display_psms[i].Ms2_ratio = 0;
          }

        // These stay 0 when no pair matched the ion type.
        display_psms[i].Ms2_ratio_a1 = temp_ms2_ratio;

        display_psms[i].A1_intensity = temp_A1_inten;
        }


      // review_all_pair_clk checks the first column to know that ratios exist.
      data_ms2_ratio_column.Visibility = System.Windows.Visibility.Visible;
      data_ms2_ratio_column2.Visibility = System.Windows.Visibility.Visible;
      data_ms2_ratio_column3.Visibility = System.Windows.Visibility.Visible;

      // Refresh makes the grid reread the PSM properties changed above.
      data.Items.Refresh();

      /////////

      sw.Close();

      ////////////////

      MessageBox.Show("OK");
      }

    private void review_all_pair_clk(object sender, RoutedEventArgs e)
      {
      // ms2_quant and ms2_quant2 both make this column visible, so a collapsed column means
      // neither has run.
      if (data_ms2_ratio_column.Visibility == System.Windows.Visibility.Collapsed)
        {
        MessageBox.Show(Message_Help.NO_RATIO);

        return;
        }

      //////////

      List<string> annotations = new List<string>();

      // Pairs for selected_psm are recomputed with the current ms2_quant_help settings, not read
      // back from the last run.
      List<List<PEAK>> pairPeaks = get_pair(selected_psm, ref annotations);

      Display_ms2_ratio_table display_window = new Display_ms2_ratio_table(this, pairPeaks, annotations);

      display_window.Show();

      }


    private void ms2_config_btn_clk2(object sender, RoutedEventArgs e)
      {
      // Closes any earlier dialog first, as ms2_config_btn_clk does.
      if (ms2_quant_config_dialog2 != null)
        {
        ms2_quant_config_dialog2.Close();
        }

      ////////////
      
      ms2_quant_config_dialog2 = new MS2_Quant_Config_Dialog2(this);

      ms2_quant_config_dialog2.Show();
      }

    public void ms2_quant2()
      {
      using StreamWriter sw = new StreamWriter("ok.txt");

      for (int i = 0; i < display_psms.Count; i++)
        {
        PSM psm = display_psms[i];

        ////////

        string write_line = psm.Title + "\t" + psm.get_scan() + "\t" + psm.Sq;

        List<PEAK> pairPeaks = get_pair(psm);

        List<double> ratios = new List<double>();

        // The first peak is the reference, and each later peak yields its intensity divided by the
        // reference. A single peak or a zero reference leaves ratios empty.
        if (pairPeaks.Count > 1 && pairPeaks[0].Intensity != 0)
          {
          for (int j = 1; j < pairPeaks.Count; j++)
            {
            ratios.Add(pairPeaks[j].Intensity / pairPeaks[0].Intensity);

            write_line = write_line + "\t" + ratios.Last();
            }
          }

        ratios.Sort();

        if (ratios.Count > 0)
          {
          // The median is taken as index Count / 2 after sorting, which is the upper middle for an
          // even count. Example: [4, 0.5, 2, 1] sorts to [0.5, 1, 2, 4] and gives 2.
          display_psms[i].Ms2_ratio = ratios[ratios.Count / 2];
          }
        else
          {
          // 1024 is stored when no ratio could be formed.
          display_psms[i].Ms2_ratio = 1024;
          }

        // The line is written even when it has no ratios.
        sw.WriteLine(write_line);
        }


      // Only the first ratio column is shown by this variant.
      data_ms2_ratio_column.Visibility = System.Windows.Visibility.Visible;

      data.Items.Refresh();

      sw.Flush();

      sw.Close();

      ////////////////

      MessageBox.Show("OK");
      }

    private void datagrid_copy_clk(object sender, RoutedEventArgs e)
      {
      Button button = sender as Button;

      // Runs the grid's own copy command on the grid that matches the button. Any exception is
      // swallowed, so a failed copy does nothing.
      try
        {
        if (button == psm_copy_btn)
          {
          ApplicationCommands.Copy.Execute(null, data);
          }
        else if (button == protein_copy_btn)
          {
          ApplicationCommands.Copy.Execute(null, protein_data);
          }
        }
      catch (System.Exception)
        {
        }
      }

    //////////////////////////
    //打开任务树文件夹菜单项//
    //////////////////////////
    private void startpage_open_task_clk(object sender, RoutedEventArgs e)
      {
      System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

      dialog.Filter = "task files (*.tsk)|*.tsk";

      System.Windows.Forms.DialogResult dialog_result = dialog.ShowDialog();

      if (dialog_result == System.Windows.Forms.DialogResult.Cancel)
        {
        return;
        }

      string taskPath = dialog.FileName;

      // The task folder is everything before the last backslash of the chosen .tsk path; a path
      // with no backslash would make Substring throw.
      int index = taskPath.LastIndexOf('\\');

      string path = taskPath.Substring(0, index);

      ////////

      task_flag = get_task_flag(path);
      Task task1 = new Task();

      // The folder is checked against the detected task type before anything loads. On failure
      // task is set to null.
      if (!task1.check_task_path(path, task_flag))
        {
        System.Windows.MessageBox.Show(Message_Help.PATH_INVALID);

        task = null;
          
        return;
        }
   
      ////////

      task_flag = get_task_flag(path);

      // load_task reads the task according to task_flag.
      load_task(path);
      }


    private void startpage_about_clk(object sender, RoutedEventArgs e)
      {
      About about = new About();

      about.Show();
      }

    private void startpage_exit_clk(object sender, RoutedEventArgs e)
      {
      Application.Current.Shutdown();
      }


    ////////////////////////////
    //db_page主页面的事件函数//
    ///////////////////////////
    //load recent task contents

    private void load_recent_task(object sender, SelectionChangedEventArgs e)
      {
      // Returns when the selection is empty.
      TaskInfo selected_task = recent_tasks.SelectedItem as TaskInfo;

      if (selected_task == null)
        {
        return;
        }

      string tpath = selected_task.tpath;

      //加载最近任务

      ObservableCollection<TaskInfo> recent_task_list = File_Help.load_all_recent_taskInfo(Task.recent_task_path_file);

      Task t = new Task();

      task_flag = get_task_flag(tpath);

      // For an invalid task folder the entry is removed from the list read from the recent-task
      // file, the file is rewritten and the list is rebound. Removal depends on how TaskInfo
      // compares entries, since a new TaskInfo with an empty name is passed.
      if (!t.check_task_path(tpath, task_flag))
        {
        recent_task_list.Remove(new TaskInfo("", tpath));

        File_Help.write_recent_task(Task.recent_task_path_file, recent_task_list);

        recent_tasks.ItemsSource = recent_task_list;

        MessageBox.Show(Message_Help.TSK_FOLDER_NOT_EXIST);

        return;
        }

      task_flag = get_task_flag(tpath);

      // This missing-folder check works on startPage.recent_taskInfo, not on the list read from
      // the file.
      if (!Directory.Exists(tpath))
        {
        MessageBox.Show(Message_Help.FOLDER_NOT_EXIST);

        TaskInfo task_info = new TaskInfo("", tpath);

        startPage.recent_taskInfo.Remove(task_info);

        recent_tasks.ItemsSource = startPage.recent_taskInfo;

        File_Help.write_recent_task(Task.recent_task_path_file, startPage.recent_taskInfo);

        return;
        }
   
      load_task(tpath);
      }

    
    private void update_pNovo_results()
      {
      // Needs spectra and spectra_hash filled, which load_task's pNovo branch does first. PSMs
      // whose title has no spectrum keep their values.
      for (int j = 0; j < psms.Count; j++)
        {
        string psm_title = psms[j].Title;

        if (spectra_hash[psm_title] != null)
          {
          int spec_index = (int) spectra_hash[psm_title];

          Spectra sp = spectra[spec_index];

          psms[j].Charge = sp.Charge;

          // Turns precursor m/z at charge z into the singly protonated mass. Example: 500.5 at z =
          // 2 gives 1001 minus one proton ≈ 999.99.
          psms[j].Spectra_mass = sp.Pepmass * sp.Charge - (sp.Charge - 1) * PSM_Help.Proton;
          
          // Converts the ppm error to Da. Example: 10 ppm at 1000 gives 0.01.
          psms[j].Delta_mass = psms[j].Delta_mass_PPM * 0.000001 * psms[j].Spectra_mass;
          }
        }
      }

    

    //用于将task中的内容加载到treeview当中

    private void load_task(string task_path)
      {
      // The work below branches on task_flag ("pFind", "pNovo" or "pLink"). Any other value runs
      // only the common layout and worker setup.
      if (protein_panel != null && protein_panel.identification_proteins != null)
        {
        protein_panel.identification_proteins.Clear();
        }

      ///////
      //任务树视图

      if (task_treeView.Visibility == System.Windows.Visibility.Collapsed)
        {
        task_treeView.Visibility = System.Windows.Visibility.Visible;
        }

      if (summary_tab.Visibility == System.Windows.Visibility.Collapsed)
        {
        summary_tab.Visibility = System.Windows.Visibility.Visible;
        }

      if (left_grid.Visibility == System.Windows.Visibility.Visible)
        {
        left_grid.Visibility = System.Windows.Visibility.Collapsed;
        }

      if (right_grid.Visibility == System.Windows.Visibility.Visible)
        {
        right_grid.Visibility = System.Windows.Visibility.Collapsed;
        }

      ///////

      WindowState = WindowState.Maximized;

      this.Focus();

      sa.IsChecked = true;
      
      this.DataContext = this; //实现isChecked属性的绑定
      
      data.Sorting += SortHandler;
      
      protein_data.Sorting += SortHandler2;
      
      ////////

      backgroundWorker = (BackgroundWorker) this.FindResource("backgroundWorker");

      // FindResource throws if a worker key is missing from the window's resources.
      backgroundWorker_cand = (BackgroundWorker) this.FindResource("backgroundWorker_cand");

      backgroundWorker_filter = (BackgroundWorker) this.FindResource("backgroundWorker_filter");

      backgroundWorker_fdr = (BackgroundWorker) this.FindResource("backgroundWorker_fdr");

      ///////////////////////////////////
      
      if (task_flag == "pFind")
        {
        // pFind branch: reads the default path, builds the task tree, sets up amino acids and
        // reads the model tables.
        defaultfilePath = File_Help.read_task_path_pfind_ini(Task.pfind_ini_file);

        Initial_Task_AddTreeView(task_path);
           
        Initial_aa();

        File_Help.read_model(Task.model_path, 386, ref all_feature, ref all_aa, ref all_interv);
        }
      else if (task_flag == "pNovo")
        {
        // pNovo branch: records the task in the recent list, then reads the modification, element
        // and amino acid tables before the Task and results are built.
        File_Help.update_recent_task(Task.recent_task_path_file, task_path);

        File_Help.read_ModifyINI(Task.modify_ini_file, 1);

        File_Help.read_ElementINI(Task.element_ini_file);

        File_Help.read_AAINI(Task.aa_ini_file);

        Config_Help.update_AA_Mass();

        ////////

        task = new Task(task_path, "pNovo");

        // All MGF files feed one collection.
        spectra = new ObservableCollection<Spectra>();

        ////////////
        //读取所有的mgf

        for (int i = 0; i < task.mgf_file_paths.Count; i++)
          {
          File_Help.readMGF(task.mgf_file_paths[i], ref spectra);
          }

        // spectra_hash maps each title to its index; a repeated title keeps the last index.
        for (int i = 0; i < spectra.Count; i++)
          {
          spectra_hash[spectra[i].Title] = i;
          }

        psm_help = new PSM_Help(task.HCD_ETD_Type);

        //////////////

        ms2_scan_hash.Clear();

        ms1_scan_hash.Clear();

        // Each title key gets the position of its index file in ms2_scan_hash, which
        // getSpectra_byPSM relies on. ms1_scan_hash stays empty in this branch.
        int hash_index = 0;

        foreach (DictionaryEntry entry in task.title_PF2_Path)
          {
          string pf2index_path = (string) entry.Value + ".pf2idx";

          ms2_scan_hash.Add(File_Help.read_ms2_index(pf2index_path));

          title_hash[(string) entry.Key] = hash_index++;
          }

        //////////////
        //读取pNovo的结果

        File_Help.load_pNovo_param(task.pNovo_param_path);

        all_psms = File_Help.load_pNovo_result(task.pNovo_result_path, task.pNovo_pPredict_result_path);

        // psms and all_psms refer to the same collection.
        psms = all_psms;

        // Has to run after spectra_hash is filled above.
        update_pNovo_results();

        ////////////

        data.ItemsSource = psms;

        display_size.Text = psms.Count.ToString();

        update_windows();
        }
      else if (task_flag == "pLink")
        {
        // pLink layout: the tree is hidden, tabs 0 and 2 are hidden and tab 1 is selected.
        frame_left.MinWidth = 0;

        task_treeView.Visibility = System.Windows.Visibility.Collapsed;

        summary_tab.Visibility = System.Windows.Visibility.Visible;
      
        left_grid.Visibility = System.Windows.Visibility.Collapsed;

        right_grid.Visibility = System.Windows.Visibility.Collapsed;
      
        TabItem tab0 = summary_tab.Items[0] as TabItem;

        TabItem tab2 = summary_tab.Items[2] as TabItem;

        tab0.Visibility = System.Windows.Visibility.Collapsed;

        tab2.Visibility = System.Windows.Visibility.Collapsed;
      
        summary_tab.SelectedIndex = 1;
      
        ////////

        psms.Clear();
      
        /////
        //读取配置信息

        File_Help.read_ElementINI(Task.element_ini_file);
      
        File_Help.read_ModifyINI(Task.modify_ini_file, 1);


        task = new Task(task_path, "pLink");

        ////////

        List<string> Fids = new List<string>();

        // load_xlink_name also fills Fids and title_hash by ref and returns the linker names.
        List<string> link_names = pBuild.pLink.File_Help.load_xlink_name(task.pLink_param_path, task, ref Fids, ref title_hash);

        pBuild.pLink.File_Help.load_label_information(task.pQuant_param_file, pLink_result.pLink_label);

        //////////
        //读取pf2idx文件和pf1idx文件，生成hash tables

        ms2_scan_hash.Clear();
        
        ms1_scan_hash.Clear();

        // Both scan tables get one entry per Fid, in Fids order. read_ms1_index takes Min_scan and
        // Max_scan by ref across all files.
        for (int i = 0; i < Fids.Count; i++)
          {
          string Fid = Fids[i];

          string pf2index_path = task.get_pf2Index_path(Fid);

          string pf1index_path = task.get_pf1Index_path(Fid);

         
          ////////

          ms2_scan_hash.Add(File_Help.read_ms2_index(pf2index_path));

          ms1_scan_hash.Add(File_Help.read_ms1_index(pf1index_path, ref Min_scan, ref Max_scan));
          }

        File_Help.update_AA_Mass(task.all_aa_files);

        File_Help.update_Mod_Mass(task.all_mod_files);

        ////////////////
        //从pLink result文件夹里读取所有psm数据

        pLink_result.psms = pBuild.pLink.File_Help.readPSM_pLink(task.pLink_result_path);

        /////////
        //读取定量信息


        bool isSucess = true;

        // The 3D quant index is built only for non-MGF input that has a quantification file. A
        // failure only warns, and loading goes on.
        if (isnot_mgf && task.quantification_file != "")
          {
          isSucess = File_Help.create_3D_index(task.quantification_file, osType, title_hash, ref start, ref end, ref qut_scan_hash);
          }

        if (!isSucess)
          {
          MessageBox.Show(Message_Help.Quant_Wrong);
          }

        if (task.has_ratio)
          {
          pBuild.pLink.File_Help.getPSM_Ratio(task.quantification_list_file, pLink_result.psms);
          }

        
        //////////
        //读取ini文件，加载link和xx

        pBuild.pLink.File_Help.load_xlink(Task.pLink_ini_file);
        
        // The loop below reads Config_Help.link_hash; a link name missing from it makes the double
        // cast throw.
        pBuild.pLink.File_Help.load_xx(Task.pLink_xxINI_file);


        /////////

        pLink_result.Link_Names = link_names;

        // First() throws when no link name was read. The first name and its mass become the
        // current ones.
        pLink_result.Link_Name = link_names.First();

        // The masses of an earlier task are dropped, so they line up with link_names.
        pLink_result.Link_masses.Clear();
        for (int i = 0; i < link_names.Count; i++)
          {
          string link_name = link_names[i];

          pLink_result.Link_masses.Add((double) Config_Help.link_hash[link_name]);
          }

        pLink_result.Link_mass = pLink_result.Link_masses.First();

        pLink_result.pLink_label.Linker_Masses = pLink_result.Link_masses;

        ////////

        data.ItemsSource = pLink_result.psms;
      
        // Shows the PSM count in display_size.
        display_size.Text = pLink_result.psms.Count.ToString();

        ////////

        this.Cursor = null;
        }
      }



    private void export_scan_ratio(object sender, RoutedEventArgs e)
      {
      // File names are the title_hash keys, taken in Hashtable order, which is unspecified.
      List<string> file_names = new List<string>();

      foreach (DictionaryEntry entry in title_hash)
        {
        file_names.Add((string) entry.Key);
        }
      Model_Window quantR_Mainwindow = new Model_Window(file_names, this, 1);

      quantR_Mainwindow.Show();
      }

    ///////////////////////////
    //打开pConfig参数设置窗口//
    private void run_pConfig_clk(object sender, RoutedEventArgs e)
      {
      // Starts pConfig.exe by bare name, so it has to be found from the current directory or the
      // search path.
      Process.Start("pConfig.exe");
      }

    private void chrom_3D_clk(object sender, RoutedEventArgs e)
      {
      // Without function there is nothing to draw, so the method returns.
      if (function == null)
        {
        return;
        }

      AddAxis();

      TrackMouse();

      quant_init();

      // The scene is rebuilt from scratch. The viewport, labels and TextPoints are cleared before
      // the grid, axes and text are regenerated, so old geometry does not stay.
      viewport3D.Children.Clear();

      text_canvas.Children.Clear();
      
      TextPoints.Clear();

      GenerateBackgroundGrid();

      AddAxis2();

      ChangeAxisTextPosition();

      ChangeTextPosition();

      // Checked draws a surface with UseGeometry and shows the alpha slider. Unchecked draws wire
      // lines and hides the slider.
      if (chrom_3D.IsChecked.Value)
        {
        UseGeometry();

        d3_alpha_slider.Visibility = System.Windows.Visibility.Visible;
        }
      else
        {
        UseWirePolyLine();
        
        d3_alpha_slider.Visibility = System.Windows.Visibility.Collapsed;
        }
      }

    private void d3_exp_clipboard(object sender, RoutedEventArgs e)
      {
      chrom_border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

      EMFCopy.CopyUIElementToClipboard(chrom_border);
      }
    private void d3_alpha_value_chg(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
      // Repeats chrom_3D_clk's rebuild, but only in surface mode, so the new slider value is
      // drawn.
      if (chrom_3D.IsChecked == true)
        {
        AddAxis();

        TrackMouse();

        quant_init();

        viewport3D.Children.Clear();

        text_canvas.Children.Clear();
       
        TextPoints.Clear();

        GenerateBackgroundGrid();

        AddAxis2();

        ChangeAxisTextPosition();

        ChangeTextPosition();

        if (chrom_3D.IsChecked.Value)
          {
          UseGeometry();
          }
        else
          {
          UseWirePolyLine();
          }
        }
      }

    private void datagrid_sort_clk(object sender, RoutedEventArgs e)
      {
      ObservableCollection<Protein> proteins = protein_panel.identification_proteins;

        ////////

      proteins = new ObservableCollection<Protein>(proteins.OrderByDescending(a => a.psm_index.Count));

      // IDs are renumbered from 1 by descending PSM count. OrderByDescending is stable, so counts
      // A 5, B 9, C 5 give B 1, A 2, C 3. The new collection holds the same Protein objects, so
      // the IDs change in identification_proteins too.
      for (int i = 0; i < proteins.Count; i++)
        {
        proteins[i].ID = i + 1;
        }

      ////////

      ObservableCollection<Protein> orderd_proteins = new ObservableCollection<Protein>();

      // Only proteins with an empty Parent_Protein_AC start a group. Each one is followed by the
      // proteins its Protein_index points to, looked up in the unsorted identification_proteins,
      // and proteins already listed are skipped.
      for (int i = 0; i < proteins.Count; i++)
        {
        if (proteins[i].Parent_Protein_AC == "")
          {
          orderd_proteins.Add(proteins[i]);

          for (int j = 0; j < proteins[i].Protein_index.Count();j++ )
            {
            if (!orderd_proteins.Contains(protein_panel.identification_proteins[proteins[i].Protein_index[j]]))
              {
              orderd_proteins.Add(protein_panel.identification_proteins[proteins[i].Protein_index[j]]);
              }
            }
          }
        }

      protein_data.ItemsSource = orderd_proteins;

      display_size.Text = orderd_proteins.Count.ToString();
      }

    
    private void show_mix_clk(object sender, RoutedEventArgs e)
      {
      // Shows the selected spectrum annotated with every PSM from the same raw file and scan.
      PSM selected_psm = data.SelectedItem as PSM;

      if (selected_psm == null)
        {
        return;
        }

      ////////

      string title = selected_psm.Title;

      // fid_str is the file id plus the scan. Other titles are split on dots only.
      string[] title_parts = title.Split(new char[] { '.', ' ' });

      /////////

      string fid_str = title_parts[0] + "." +title_parts[1];

      string pf2_path = task.get_pf2_path(title_parts[0]);

      ///////////

      List<Peptide> peptides = new List<Peptide>();

      List<double> retTimes = new List<double>();

      List<int> charges = new List<int>();

      for (int index = 0; index < psms.Count; index++)
        {
        string this_title = psms[index].Title;

        string[] this_title_parts = this_title.Split(new char[] { '.' });

        string this_fid_str = this_title_parts[0] + "." + this_title_parts[1];

        ///////////

        if (fid_str == this_fid_str)
          {
          Peptide peptide = new Peptide(psms[index].Sq);

          ////////////

          double temp_mass = 0;

          peptide.Mods = Modification.get_modSites(psms[index].Sq, psms[index].Mod_sites, int.Parse(psms[index].Pep_flag), ref temp_mass);

          // Unlike get_pair, the mass from get_modSites is kept as the peptide mass here.
          peptide.Pepmass = temp_mass;

          peptide.Tag_Flag = int.Parse(psms[index].Pep_flag);

          peptides.Add(peptide);

          //////////////

          string[] temp_psm_title_parts = this_title.Split(new char[] { '.' });

          int dta_num = 0;

          if (temp_psm_title_parts[4] != "dta")
            {
            int.TryParse(temp_psm_title_parts[4], out dta_num);
            }

          ObservableCollection<PEAK> ratio_peaks = new ObservableCollection<PEAK>();

          double tempTime = 0;

          // Each matching PSM supplies its own dta number, and the scan matches the selected one
          // because the keys are equal. The value read into tempTime is collected in retTimes.
          read_peaks(pf2_path, ms2_scan_hash[(int) title_hash[title_parts[0]]], int.Parse(title_parts[1]), dta_num, ref ratio_peaks, ref tempTime);

          retTimes.Add(tempTime);

          /////////

          charges.Add(int.Parse(temp_psm_title_parts[3]));
          }
        }

      ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();

      double pep_mass = 0;

      int charge = int.Parse(title_parts[3]);

      int selected_dta_num = 0;

      if (title_parts[4] != "dta")
        {
        int.TryParse(title_parts[4], out selected_dta_num);
        }

      // The selected spectrum is read the same way getSpectra_byPSM reads one.
      double max_intensity = read_peaks(pf2_path, ms2_scan_hash[(int) title_hash[title_parts[0]]], int.Parse(title_parts[1]), selected_dta_num, ref peaks, ref pep_mass, ref charge);

      Spectra spectra = new Spectra(title, charge, pep_mass, peaks, max_intensity);

      ////////

      psm_help.Switch_PSM_Help(spectra, peptides, retTimes, charges);

      /////////

      dis_help = new Display_Help(psm_help, dis_help.ddh, dis_help.ddhms1);

      // The new Display_Help keeps the earlier ddh and ddhms1. When display_ms2 returns null, the
      // method stops.
      Model2 = dis_help.display_ms2(peptides.Count);

      if (Model2 == null)
        {
        return;
        }

      ///////////
      MS2_Help ms2_help = new MS2_Help(Model2, dis_help,
        Ladder_Help.Scale_Width, Ladder_Help.Scale_Height,
        frame_right.ActualWidth, display_tab.ActualHeight, this);

      // On every zoom or pan of axis 1, a new MS2_Help is made with the current sizes and the
      // layout is redone.
      Model2.Axes[1].AxisChanged += (s, er) =>
        {
        ms2_help = new MS2_Help(Model2, dis_help,
        Ladder_Help.Scale_Width, Ladder_Help.Scale_Height,
        frame_right.ActualWidth, display_tab.ActualHeight, this);

        ms2_help.window_sizeChg_Or_ZoomPan();
        };

      //////////

      this.DataContext = this;

      Model2.InvalidatePlot(true);

      // Adding a tiny amount to the row height sets a new value, so the grid lays itself out
      // again.
      data_RD.Height = new GridLength(data_RD.ActualHeight + .0000000001, GridUnitType.Pixel);
      }


    private void protein_copy_peptides_clk(object sender, RoutedEventArgs e)
      {
      // For each selected protein the text holds an AC line, then one ToStringNoRatio line per
      // PSM; psm_index holds positions in psms.
      string str = "";

      for (int i = 0; i < protein_data.SelectedItems.Count; i++)
        {
        Protein protein = (Protein) protein_data.SelectedItems[i];

        string ac = protein.AC;

        str = str + ac + "\n";

        List<int> indexes = protein.psm_index;

        for (int j = 0; j < indexes.Count; j++)
          {
          str = str + psms[indexes[j]].ToStringNoRatio() + "\n";
          }
        }

      copyToClipboard(str);
      }


    private void load_MGF(object sender, RoutedEventArgs e)
      {
      // The element, modification and amino acid tables are read before the file dialog opens.
      File_Help.read_ElementINI(Task.element_ini_file);

      File_Help.read_ModifyINI(Task.modify_ini_file, 1);

      File_Help.read_AAINI(Task.aa_ini_file);

      //////////

      System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

      dialog.Filter = "mgf files (*.mgf)|*.mgf";

      System.Windows.Forms.DialogResult dialog_result = dialog.ShowDialog();

      if (dialog_result == System.Windows.Forms.DialogResult.Cancel)
        {
        return;
        }

      ////////

      this.Cursor = Cursors.Wait;

      ////////

      task_flag = "MGF";

      ////////

      frame_left.MinWidth = 0;

      task_treeView.Visibility = System.Windows.Visibility.Collapsed;

      summary_tab.Visibility = System.Windows.Visibility.Visible;

      left_grid.Visibility = System.Windows.Visibility.Collapsed;

      right_grid.Visibility = System.Windows.Visibility.Collapsed;
      
      string mgf_file_path = dialog.FileName;
      
      TabItem tab0 = summary_tab.Items[0] as TabItem;

      TabItem tab2 = summary_tab.Items[2] as TabItem;

      tab0.Visibility = System.Windows.Visibility.Collapsed;

      tab2.Visibility = System.Windows.Visibility.Collapsed;
      
      summary_tab.SelectedIndex = 1;
      
      //////////

      spectra = File_Help.readMGF(mgf_file_path);
      
      // Replaces all PSMs with one PSM built from each spectrum, with Id numbered from 1.
      psms.Clear();

      for (int i = 0; i < spectra.Count; i++)
        {
        PSM temp_psm = PSM.getPSM_BySpectra(spectra[i]);

        temp_psm.Id = i + 1;
        
        psms.Add(temp_psm);
        }

      data.ItemsSource = psms;
      
      display_size.Text = psms.Count + "";

      // Restores the default cursor set to Wait above.
      this.Cursor = null;
      }
    }
  }
