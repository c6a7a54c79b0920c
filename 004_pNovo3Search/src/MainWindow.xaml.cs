/*
 * Runs a de novo peptide search from a WPF window: it collects settings and spectra files, then
 * drives a two-stage pipeline of external programs. The search button splits the chosen files into
 * chunks, writes one param file per chunk and starts thread_number BackgroundWorkers, each running
 * pNovo3.exe. Each completion handler hands its worker the next param file until the shared
 * curr_file_index runs out. Once no worker is busy, results and params are merged and a second
 * pool runs pPredictAA.exe per chunk in the same way; its outputs are then merged, temporary files
 * deleted and an SVM step run. Workers share output_information under output_lock, modification
 * names move between all_modifications and the fixed and variable selections through
 * Config_Helper.str_to_mod, and license, time and child-process helpers sit alongside.
 */
using pNovo3_Search.Bean;
using pNovo3_Search.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace pNovo3_Search
{
	public partial class MainWindow : Window
	{
        //控制时间组件
        public DispatcherTimer check_time_timer;
        /// <summary>
        /// Tick handler for check_time_timer: each tick asks Time_Helper.is_OK again, writes the
        /// current time to time_last_path on success, and otherwise shows the expiry message and
        /// shuts the application down.
        /// </summary>
        private void check_time(object sender, EventArgs e)
        {
            Time_Helper time_helper = new Time_Helper();
            bool isValidate = time_helper.is_OK();
            if (isValidate)
            {
                time_helper.update_time(DateTime.Now, time_helper.time_last_path);
            }
            else
            {
                MessageBox.Show(Message_Helper.DATE_OVER);
                System.Windows.Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Returns false before any timer exists if the data file is missing or the helper's
        /// equality check fails; otherwise it starts the timer and then does the first is_OK check
        /// itself, so expiry is caught at start-up and not only twelve hours later.
        /// </summary>
        private bool time_start()
        {
            Time_Helper time_helper = new Time_Helper();
            //1.判断是否存在数据文件
            bool isFileExist = time_helper.file_exist();
            if (!isFileExist)
            {
                MessageBox.Show(Message_Helper.DATE_FILE_NOT_EXIST);
                return false;
            }

            //2.判断源文件和工作文件是否一致
            bool isValidate = time_helper.file_dll_time_isEqual();
            if (!isValidate)
            {
                MessageBox.Show(Message_Helper.DATE_FILE_INVALID);
                return false;
            }

            //3.启动Timer定时器，每隔12个小时更新一次时间
            check_time_timer = new DispatcherTimer();                //创建定时器
            // 43200 seconds is 12 × 3600, that is, twelve hours between checks.
            check_time_timer.Interval = TimeSpan.FromSeconds(43200);  //设置时
            check_time_timer.Tick += new EventHandler(check_time);   //绑定定时事件
            check_time_timer.Start();                                  //开始计时

            //4.启动后，没到期则更新当前时间
            //5.到期启动时，判断是否到期，到期则直接关闭程序
            isValidate = time_helper.is_OK();
            if (isValidate)
            {
                time_helper.update_time(DateTime.Now, time_helper.time_last_path);
            }
            else
            {
                MessageBox.Show(Message_Helper.DATE_OVER);
                System.Windows.Application.Current.Shutdown();
                // Shutdown does not end this method, so false is still returned to the caller.
                return false;
            }
            return true;
        }
        //检验License是否
        public bool check_license()
        {
            // A missing license file shows License_Dialog with Show, which is not modal, so the
            // method returns false at once without waiting for the dialog.
            string license_path = Bean.Task.pNovoLicense;
            //1.判断文件是否存在
            if (!File.Exists(license_path))
            {
                License_Dialog initiallicensedlg = new License_Dialog();
                initiallicensedlg.Show();
                return false;
            }
            //2.判断license是否正确
            bool real_validate = true;
            // real_validate starts true and is passed by ref, so only get_license can turn it
            // false; file1 is the expected code read from the license.
            string file1 = File_Helper.get_license(license_path, ref real_validate);

            // The local machine code is hashed twice, first with MD5_PWD and then with MD5, and
            // the final string must equal file1 exactly.
            MachineCode machinecode = new MachineCode();
            string file2 = machinecode.Get_Code();
            file2 = machinecode.MD5_PWD(file2);
            file2 = machinecode.MD5(file2);

            Time_Helper time_helper = new Time_Helper();
            bool is_time_validate = time_helper.is_LicenseValidate();
            
            // A hash mismatch, a false flag from get_license and a failed license time check all
            // lead to the same message and dialog.
            if (file2 != file1 || !real_validate || !is_time_validate)
            {
                MessageBox.Show(Message_Helper.LICENSE_WRONG);
                License_Dialog initiallicensedlg = new License_Dialog();
                initiallicensedlg.Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Index into param_files of the next chunk to give to a free worker; set to thread_number
        /// once the first batch starts and reset to 0 between the search and predict stages.
        /// </summary>
        public int curr_file_index = 0;//next file index

        /// <summary>
        /// Set in search_btnClk when accel_cbx reads "Top-1"; like the other public settings, it
        /// lives on the window, and the window itself is handed to File_Helper.write_param_file.
        /// </summary>
        public bool isAcc_Search = false;

        /// <summary>
        /// Set when the first batch of search workers has been started.
        /// </summary>
        public DateTime beginTime;
        public DateTime endTime;

        //available modifications
        public ObservableCollection<Modification> all_modifications = new ObservableCollection<Modification>();
        //selected fixed modifications
		public ObservableCollection<Modification> selected_fixed_modifications = new ObservableCollection<Modification>();
        //selected variable modifications
		public ObservableCollection<Modification> selected_variable_modifications = new ObservableCollection<Modification>();

        //all data files
		public ObservableCollection<Data_File> all_files = new ObservableCollection<Data_File>();
        /// <summary>
        /// Second spectra list, shown in fileList2; search_btnClk splits it with the flag false and
        /// pairs its chunks with the main chunks by position.
        /// </summary>
        public ObservableCollection<Data_File> all_files2 = new ObservableCollection<Data_File>();

        /// <summary>
        /// Paths of the unsplit main input files, passed to mergeResultFiles_ByMass after the
        /// search stage and in mergeClk.
        /// </summary>
        private List<string> all_ori_mgfFiles = new List<string>();
        /// <summary>
        /// Chunk paths of one run, main chunks first and then second-list chunks; their names give
        /// the result ids to merge, each gets a predict param file, and all are deleted at the end.
        /// </summary>
        private List<string> all_ThreadFiles = new List<string>();
        /// <summary>
        /// This and the two lists after it hold entries 1, 2 and 3 of each write_param_file_predict
        /// result, one per chunk, for merging and deletion after the predict stage.
        /// </summary>
        private List<string> all_PredictFiles = new List<string>();
        private List<string> all_PredictTmpFiles = new List<string>();
        private List<string> all_featureFiles = new List<string>();

        //file type
        public string file_type = "MGF";
        //fragmentation type
        public string fragment_type = "HCD";
        //precusor tolerance
		public Double ms1_tol = 20;
        //fragment ion tolerance
		public Double ms2_tol = 20;
        //unit for ms1 tolerance
		public bool ms1_isPPM = true;
        //unit for ms2 tolerance
		public bool ms2_isPPM = true;
        //output path
        public string output_path = "";
        //enzyme
        public string enzyme_type = "";
        //thread number
        public int thread_number = 1;
        //file number
        public int file_number = 1;
        /// <summary>
        /// Set from openSearch_cbx; when true the mass-based result merge after the search stage is
        /// skipped.
        /// </summary>
        public bool isOpen_Search = true;

        //background threads
        private List<BackgroundWorker> allBackgroundWorkers = new List<BackgroundWorker>();

        //param_file
        private List<string> param_files = new List<string>();

        //main window
		public MainWindow()
		{
            //初始化CrashReport
            this.add_CrashHandler();

			// InitializeComponent must come before the initial_* calls, since they fill controls
			// such as Modifications, enzyme_cbx and thread_cbx.
			this.InitializeComponent();
			//initial the mods
			this.initial_mods();
			this.initial_enzyme();
            this.initial_kernal_item();
		}

		/// <summary>
		/// Offers thread counts 1 to ProcessorCount − 2 with at least one entry, and preselects
		/// "1"; for example 8 cores give items 1 to 6, while 2 cores give 0, raised to a single
		/// item.
		/// </summary>
		private void initial_kernal_item()
		{
			int maxThreads = Environment.ProcessorCount - 2;
			if (maxThreads <= 0)
			{
				maxThreads = 1;
			}
			this.thread_cbx.Items.Clear();
			for (int i = 0; i < maxThreads; i++)
			{
				ComboBoxItem comboBoxItem = new ComboBoxItem();
				comboBoxItem.Content = (i + 1).ToString();
				if (i == 0)
				{
					comboBoxItem.IsSelected = true;
				}
				else
				{
					comboBoxItem.IsSelected = false;
				}
				this.thread_cbx.Items.Add(comboBoxItem);
			}
		}

		/// <summary>
		/// Returns the names sorted in a new collection; with disAllMod unchecked only mods whose
		/// Is_common is true are included. Since a new collection is returned each time, callers
		/// assign it to ItemsSource again.
		/// </summary>
		private ObservableCollection<string> get_strings(ObservableCollection<Modification> mods)
		{
			List<string> names = new List<string>();
			if (!this.disAllMod.IsChecked.Value)
			{
				for (int i = 0; i < mods.Count; i++)
				{
					if (mods[i].Is_common)
					{
						names.Add(mods[i].Name);
					}
				}
			}
			else
			{
				for (int j = 0; j < mods.Count; j++)
				{
					names.Add(mods[j].Name);
				}
			}
			names.Sort();
			return new ObservableCollection<string>(names);
		}

		private void initial_mods()
		{
			// Reloads every modification from modification.ini, replacing the previous list, and
			// then rebuilds both list boxes from it.
			this.all_modifications = File_Helper.load_Modification("modification.ini");
			// The chosen variable mods stay chosen after a reload, so they are not offered again.
			for (int i = 0; i < this.selected_variable_modifications.Count; i++)
			{
				this.all_modifications.Remove(this.selected_variable_modifications[i]);
			}
			ObservableCollection<string> names = this.get_strings(this.all_modifications);
			ObservableCollection<string> available = new ObservableCollection<string>();
			for (int i = 0; i < names.Count; i++)
			{
				// Carbamidomethyl[C] is kept out of the available names because it is shown as the
				// only fixed modification.
				if (names[i] != "Carbamidomethyl[C]")
				{
					available.Add(names[i]);
				}
			}
			this.selectedFixMod.ItemsSource = new ObservableCollection<string>
			{
				"Carbamidomethyl[C]"
			};
			this.Modifications.ItemsSource = available;
			// Looks up the object in Config_Helper.str_to_mod, the same name table the add and
			// remove handlers use, so removals here match later lookups by name.
			Modification carbamidomethyl = Config_Helper.str_to_mod["Carbamidomethyl[C]"] as Modification;
			this.all_modifications.Remove(carbamidomethyl);	//so adding or removing a mod does not offer it again
			this.selected_fixed_modifications.Clear();	//a reload after pConfig starts again from Carbamidomethyl[C] alone, as the Fixed list shows
			this.selected_fixed_modifications.Add(carbamidomethyl);
		}

		private void initial_enzyme()
		{
			// Every enzyme name containing "Trypsin" is marked selected as items are added in file
			// order.
			List<string> enzymes = File_Helper.load_enzyme_file("enzyme.ini");
			for (int i = 0; i < enzymes.Count; i++)
			{
				ComboBoxItem comboBoxItem = new ComboBoxItem();
				comboBoxItem.Content = enzymes[i];
				if (enzymes[i].Contains("Trypsin"))
				{
					comboBoxItem.IsSelected = true;
				}
				this.enzyme_cbx.Items.Add(comboBoxItem);
			}
		}

		/// <summary>
		/// Takes a size in GB and picks the unit: 1 GB or more stays in GB, below 1 GB shows MB,
		/// and below 1 MB shows KB. For example 0.25 gives 0.25 × 1024.001 = 256.00025, which
		/// rounds to 256 shown with " MB".
		/// </summary>
		private void setDFSizeText(double size)
		{
			double scale = 1.0;
			this.size_unit.Text = " GB";
			if (size < 1.0)
			{
				scale *= 1024.001;
				this.size_unit.Text = " MB";
				if (size * 1024.0 < 1.0)
				{
					scale *= 1024.001;
					this.size_unit.Text = " KB";
				}
			}
			this.dfsize.Text = Math.Round(size * scale, 3).ToString();
		}

		/// <summary>
		/// Sums the number in front of the last "MB" of each FileSize and converts to GB rounded to
		/// three places; for example "1536MB" gives 1536 / 1024.0001 ≈ 1.5. Each FileSize must
		/// contain "MB", since LastIndexOf would give −1 and Substring would throw.
		/// </summary>
		private double getDFSize(ObservableCollection<Data_File> flist)
		{
			double totalMB = 0.0;
			for (int i = 0; i < flist.Count; i++)
			{
				string fileSize = flist[i].FileSize;
				totalMB += Tool_Helper.getDouble(fileSize.Substring(0, fileSize.LastIndexOf("MB")));
			}
			return Math.Round(totalMB / 1024.0001, 3);
		}

        /// <summary>
        /// The dialog filter follows ms2_format_cbx; any other format leaves the dialog without a
        /// filter. Picked files are appended without a duplicate check, and the count and size
        /// labels are refreshed even when the dialog is cancelled.
        /// </summary>
        private void Add_DataFiles(object sender, RoutedEventArgs e)
        {
            this.file_type = (this.ms2_format_cbx.SelectedItem as ComboBoxItem).Content as string;

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (this.file_type == "MGF")
            {
                openFileDialog.Filter = "mgf files (*.mgf)|*.mgf";
            }
            else if (this.file_type == "DTA")
            {
                openFileDialog.Filter = "dta files (*.dta)|*.dta";
            }
            else if (this.file_type == "MS2")
            {
                openFileDialog.Filter = "ms2 files (*.ms2)|*.ms2";
            }
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] fileNames = openFileDialog.FileNames;
                for (int i = 0; i < fileNames.Length; i++)
                {
                    this.all_files.Add(new Data_File(fileNames[i]));
                }
            }
            this.fileList.ItemsSource = this.all_files;
            this.dfnum.Text = this.all_files.Count.ToString();
            this.setDFSizeText(this.getDFSize(this.all_files));
        }

        /// <summary>
        /// Same as Add_DataFiles but for all_files2 and fileList2; no count or size labels are kept
        /// for this list.
        /// </summary>
        private void Add_DataFiles2(object sender, RoutedEventArgs e)
        {
            this.file_type = (this.ms2_format_cbx.SelectedItem as ComboBoxItem).Content as string;

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (this.file_type == "MGF")
            {
                openFileDialog.Filter = "mgf files (*.mgf)|*.mgf";
            }
            else if (this.file_type == "DTA")
            {
                openFileDialog.Filter = "dta files (*.dta)|*.dta";
            }
            else if (this.file_type == "MS2")
            {
                openFileDialog.Filter = "ms2 files (*.ms2)|*.ms2";
            }
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] fileNames = openFileDialog.FileNames;
                for (int i = 0; i < fileNames.Length; i++)
                {
                    this.all_files2.Add(new Data_File(fileNames[i]));
                }
            }
            this.fileList2.ItemsSource = this.all_files2;
        }
		/// <summary>
		/// Removes the first selected item again and again; each removal also drops it from
		/// SelectedItems, so the loop ends once the selection is empty.
		/// </summary>
		private void Delete_DataFile(object sender, RoutedEventArgs e)
		{
			while (this.fileList.SelectedItems.Count > 0)
			{
				this.all_files.Remove(this.fileList.SelectedItems[0] as Data_File);
			}
			this.all_files.Remove(this.fileList.SelectedItem as Data_File);
			this.fileList.SelectedIndex = -1;
			this.dfnum.Text = this.all_files.Count.ToString();
			this.setDFSizeText(this.getDFSize(this.all_files));
		}
		/// <summary>
		/// Same removal loop for the second list, without any label refresh.
		/// </summary>
		private void Delete_DataFile2(object sender, RoutedEventArgs e)
		{
			while (this.fileList2.SelectedItems.Count > 0)
			{
				this.all_files2.Remove(this.fileList2.SelectedItems[0] as Data_File);
			}
			this.all_files2.Remove(this.fileList2.SelectedItem as Data_File);
			this.fileList2.SelectedIndex = -1;
		}
		/// <summary>
		/// The list and its labels are cleared only when the user confirms with OK.
		/// </summary>
		private void Clear_DataFiles(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you really want to clear all files?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
			{
				this.all_files.Clear();
				this.dfnum.Text = "0";
				this.setDFSizeText(0.0);
			}
		}
		private void Clear_DataFiles2(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you really want to clear all files?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
			{
				this.all_files2.Clear();
			}
		}

		/// <summary>
		/// Each selected name is resolved through str_to_mod and moved from all_modifications to
		/// the fixed selection. Modifications' ItemsSource is not replaced until after the loop, so
		/// the selection being indexed stays in place while the items move.
		/// </summary>
		private void add_fix_mods(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < this.Modifications.SelectedItems.Count; i++)
			{
				string name = this.Modifications.SelectedItems[i] as string;
				Modification modification = Config_Helper.str_to_mod[name] as Modification;
				this.selected_fixed_modifications.Add(modification);
				this.all_modifications.Remove(modification);
			}
			this.selectedFixMod.ItemsSource = this.get_strings(this.selected_fixed_modifications);
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}
		/// <summary>
		/// Reverse of add_fix_mods: selected fixed names go back to all_modifications, and both
		/// boxes are rebuilt through get_strings.
		/// </summary>
		private void remove_fix_mods(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < this.selectedFixMod.SelectedItems.Count; i++)
			{
				string name = this.selectedFixMod.SelectedItems[i] as string;
				Modification modification = Config_Helper.str_to_mod[name] as Modification;
				this.selected_fixed_modifications.Remove(modification);
				this.all_modifications.Add(modification);
			}
			this.selectedFixMod.ItemsSource = this.get_strings(this.selected_fixed_modifications);
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}

		/// <summary>
		/// Same move as add_fix_mods, but into the variable selection shown in selectedVarMod.
		/// </summary>
		private void add_var_mods(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < this.Modifications.SelectedItems.Count; i++)
			{
				string name = this.Modifications.SelectedItems[i] as string;
				Modification modification = Config_Helper.str_to_mod[name] as Modification;
				this.selected_variable_modifications.Add(modification);
				this.all_modifications.Remove(modification);
			}
			this.selectedVarMod.ItemsSource = this.get_strings(this.selected_variable_modifications);
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}

		/// <summary>
		/// Moves selected variable mods back to the available list and rebuilds both boxes.
		/// </summary>
		private void remove_var_mods(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < this.selectedVarMod.SelectedItems.Count; i++)
			{
				string name = this.selectedVarMod.SelectedItems[i] as string;
				Modification modification = Config_Helper.str_to_mod[name] as Modification;
				this.selected_variable_modifications.Remove(modification);
				this.all_modifications.Add(modification);
			}
			this.selectedVarMod.ItemsSource = this.get_strings(this.selected_variable_modifications);
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}

		/// <summary>
		/// get_strings reads disAllMod itself, so this handler and show_com_mods do the same
		/// rebuild and the check box state picks the filter.
		/// </summary>
		private void show_all_mods(object sender, RoutedEventArgs e)
		{
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}

		private void show_com_mods(object sender, RoutedEventArgs e)
		{
			this.Modifications.ItemsSource = this.get_strings(this.all_modifications);
		}

		/// <summary>
		/// Call_pConfig blocks until pConfig exits, so the reload that follows sees any edits made
		/// there; initial_mods also resets the fixed list to Carbamidomethyl[C].
		/// </summary>
		private void Config_Mods(object sender, RoutedEventArgs e)
		{
			this.Call_pConfig(1);
			this.initial_mods();
		}

		/// <summary>
		/// tabindex is passed as the only argument when it is 0 or more. WaitForExit blocks the UI
		/// thread until pConfig closes, and launch failures are shown in a message box.
		/// </summary>
		private void Call_pConfig(int tabindex)
		{
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "pConfig.exe";
                if (tabindex > -1)
                {
                    process.StartInfo.Arguments = tabindex.ToString();
                }
                process.Start();
                process.WaitForExit();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Sorry, something is wrong with pConfig.exe!\n" + ex.Message);
            }
		}

        /// <summary>
        /// Fills output_file_tbx only when a folder is confirmed; search_btnClk reads the path from
        /// that box.
        /// </summary>
        private void select_output_btn(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.output_file_tbx.Text = folderBrowserDialog.SelectedPath;
            }
        }

		/// <summary>
		/// Text collected from child-process output by the worker threads; the progress handlers
		/// copy it into Output on the UI thread.
		/// </summary>
		private string output_information = "";
		private readonly object output_lock = new object();	//the workers append to output_information one at a time

		/// <summary>
		/// Resets all per-run lists and the hand-out index, disables the search button and clears
		/// isStop before reading settings, so nothing from an earlier run or Stop carries over.
		/// </summary>
		private void search_btnClk(object sender, RoutedEventArgs e)
		{
            try
            {
                all_ThreadFiles.Clear();
                all_PredictFiles.Clear();
                all_PredictTmpFiles.Clear();
                all_featureFiles.Clear();
                all_ori_mgfFiles.Clear();
                curr_file_index = 0;
                allBackgroundWorkers.Clear();
                param_files.Clear();
                this.search_btn.IsEnabled = false;
                this.isStop = false;
                ComboBoxItem comboBoxItem = this.ms2_format_cbx.SelectedItem as ComboBoxItem;
                this.file_type = (comboBoxItem.Content as string);
                comboBoxItem = (this.ms2_instrument_cbx.SelectedItem as ComboBoxItem);
                this.fragment_type = (comboBoxItem.Content as string);
                comboBoxItem = (this.enzyme_cbx.SelectedItem as ComboBoxItem);
                this.enzyme_type = (comboBoxItem.Content as string);
                comboBoxItem = (this.thread_cbx.SelectedItem as ComboBoxItem);
                this.thread_number = int.Parse(comboBoxItem.Content as string);
                // Twice as many chunks as threads are requested; for example 3 threads give
                // file_number 6, handed out 3 at a time.
                this.file_number = 2 * this.thread_number;
                this.ms1_tol = Tool_Helper.getDouble(this.precusor_tol_tbx.Text);
                this.ms2_tol = Tool_Helper.getDouble(this.fragment_tol_tbx.Text);
                comboBoxItem = (this.precusor_tol_cbx.SelectedItem as ComboBoxItem);
                string str_ms1_isPPM = comboBoxItem.Content as string;
                // The unit box must read exactly "ppm" for ppm; any other text means an absolute
                // tolerance.
                if (str_ms1_isPPM == "ppm")
                {
                    this.ms1_isPPM = true;
                }
                else
                {
                    this.ms1_isPPM = false;
                }
                comboBoxItem = (this.fragment_tol_cbx.SelectedItem as ComboBoxItem);
                string str_ms2_isPPM = comboBoxItem.Content as string;
                if (str_ms2_isPPM == "ppm")
                {
                    this.ms2_isPPM = true;
                }
                else
                {
                    this.ms2_isPPM = false;
                }
                comboBoxItem = (this.openSearch_cbx.SelectedItem as ComboBoxItem);
                string str_isOpen_Search = comboBoxItem.Content as string;
                if (str_isOpen_Search == "true")
                {
                    this.isOpen_Search = true;
                }
                else
                {
                    this.isOpen_Search = false;
                }
                comboBoxItem = (this.accel_cbx.SelectedItem as ComboBoxItem);
                string str_isAcc_Search = comboBoxItem.Content as string;
                if (str_isAcc_Search == "Top-1")
                {
                    this.isAcc_Search = true;
                }
                else
                {
                    this.isAcc_Search = false;
                }
                this.output_path = this.output_file_tbx.Text;
                this.Output.Text = this.output_information;
                List<string> all_new_files = new List<string>();
                List<string> all_new_files2 = new List<string>();
                for (int i = 0; i < all_files.Count; i++)
                {
                    all_ori_mgfFiles.Add(all_files[i].FilePath);
                }
                // splitMGF is called with true for the main list and false for the second list,
                // which is split only when it has files.
                all_new_files = File_Helper.splitMGF(this.all_files,
                    this.file_number,
                    this.file_type,
                    true);
                if (all_files2.Count > 0)
                {
                    all_new_files2 = File_Helper.splitMGF(this.all_files2,
                        this.file_number,
                        this.file_type,
                        false);
                }
                // all_ThreadFiles holds the main chunks and then the ETD chunks; the param-file loop
                // that follows visits only the main chunks, each paired with its ETD chunk.
                all_ThreadFiles = new List<string>(all_new_files);
                for(int i=0;i < all_new_files2.Count; i++)
                {
                    all_ThreadFiles.Add(all_new_files2[i]);
                }
                // Main chunk i is paired with second-list chunk i; when the second list has fewer
                // chunks or none, "" is passed for the pairing.
                for (int i = 0; i < all_new_files.Count; i++)
                {
                    string str_MS2File = "";
                    if (i < all_new_files2.Count)
                    {
                        str_MS2File = all_new_files2[i];
                    }
                    // The window itself is passed, together with chunk index i, so the param file
                    // is written from the settings just read.
                    string param_file = File_Helper.write_param_file(
                        Config_Helper.PARAM_PATH,
                        this,
                        all_new_files[i], str_MS2File, i);
                    param_files.Add(param_file);
                }
                // Starts one worker per thread on param_files[0] to param_files[thread_number −
                // 1], so at least that many param files must exist. The argument is "path index",
                // which DoWork splits at the last space, so spaces in the path do not break it.
                for (int i = 0; i < this.thread_number; i++)
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.WorkerReportsProgress = true;
                    backgroundWorker.WorkerSupportsCancellation = true;
                    backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
                    backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
                    allBackgroundWorkers.Add(backgroundWorker);
                    backgroundWorker.RunWorkerAsync(param_files[i] + " " + i);
                }
                beginTime = DateTime.Now;
                // The first thread_number param files are running, so the next free worker takes
                // index thread_number.
                curr_file_index = thread_number;
            }
            catch (System.Exception ex)
            {
                // On any failure the button is re-enabled so another run can be started.
                search_btn.IsEnabled = true;
                System.Windows.MessageBox.Show(ex.ToString());
            }
		}

		/// <summary>
		/// Runs pNovo3.exe on one param file with "result" as its second argument and relays its
		/// standard output. For a line containing '%', the text between the last tab and the last
		/// '%' is parsed as the percent; for example "…\t45.5%" gives 45.5, reported as 45, which
		/// raises ProgressChanged on the UI thread.
		/// </summary>
		public void run_pnovo(string param_file,int bgIndex)
		{
			Process process = new Process();
			process.StartInfo.FileName = "pNovo3.exe";
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.RedirectStandardInput = true;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = false;	//left in the run's own hidden console, so no unread pipe fills
			process.StartInfo.Arguments = "\"" + param_file + "\" result";
			process.Start();
			// Output is read until end of stream before WaitForExit, so the redirected pipe keeps
			// draining while the program runs.
			StreamReader standardOutput = process.StandardOutput;
			string line = standardOutput.ReadLine();
            while (!standardOutput.EndOfStream)
            {
                lock (output_lock)
                {
                    output_information += line;
                }
                line = standardOutput.ReadLine();
                if (line.Contains("%"))
                {
                    int percentPos = line.LastIndexOf('%');
                    string subString = line.Substring(0, percentPos);
                    int tabPos = subString.LastIndexOf('\t');
                    Double percent = Tool_Helper.getDouble(subString.Substring(tabPos + 1));
                    if (this.allBackgroundWorkers[bgIndex].IsBusy && this.allBackgroundWorkers[bgIndex] != null && this.allBackgroundWorkers[bgIndex].WorkerReportsProgress)
                    {
                        allBackgroundWorkers[bgIndex].ReportProgress((int)percent);
                    }
                }
            }
            process.WaitForExit();
		}

        /// <summary>
        /// Same relay as run_pnovo but for pPredictAA.exe, whose arguments are the quoted param
        /// file and "1".
        /// </summary>
        public void run_predict(string param_file, int bgIndex)
        {
            Process process = new Process();
            process.StartInfo.FileName = "pPredictAA.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = false;
            process.StartInfo.Arguments = "\""+param_file+"\" \"1\"";
            process.Start();
            StreamReader standardOutput = process.StandardOutput;
            string line = standardOutput.ReadLine();
            while (!standardOutput.EndOfStream)
            {
                lock (output_lock)
                {
                    output_information += line;
                }
                line = standardOutput.ReadLine();
                if (line.Contains("%"))
                {
                    int percentPos = line.LastIndexOf('%');
                    string subString = line.Substring(0, percentPos);
                    int tabPos = subString.LastIndexOf('\t');
                    Double percent = Tool_Helper.getDouble(subString.Substring(tabPos + 1));
                    if (this.allBackgroundWorkers[bgIndex].IsBusy && this.allBackgroundWorkers[bgIndex] != null && this.allBackgroundWorkers[bgIndex].WorkerReportsProgress)
                    {
                        allBackgroundWorkers[bgIndex].ReportProgress((int)percent);
                    }
                }
            }
            process.WaitForExit();
        }

		private void Save_Output_Report(object sender, RoutedEventArgs e)
		{
		}

        /// <summary>
        /// Runs on a pool thread. e.Result carries the worker index so the completion handler can
        /// restart that same worker, and output_information is emptied at the start of each chunk.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            output_information = "";
            string str_arg = e.Argument as string;
            int pos = str_arg.LastIndexOf(' ');
            string param_file = str_arg.Substring(0, pos);
            int bgIndex = int.Parse(str_arg.Substring(pos + 1));
            e.Result = bgIndex;
            this.run_pnovo(param_file, bgIndex);
        }
        private void backgroundWorker_DoWork_predict(object sender, DoWorkEventArgs e)
        {
            output_information = "";
            string str_arg = e.Argument as string;
            int pos = str_arg.LastIndexOf(' ');
            string param_file = str_arg.Substring(0, pos);
            int bgIndex = int.Parse(str_arg.Substring(pos + 1));
            e.Result = bgIndex;
            this.run_predict(param_file, bgIndex);
        }

        /// <summary>
        /// Runs on the UI thread, copies the collected text into Output and scrolls to the end.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Output.Text = output_information;
            Output.ScrollToEnd();
        }
        private void backgroundWorker_ProgressChanged_predict(object sender, ProgressChangedEventArgs e)
        {
            Output.Text = output_information;
            Output.ScrollToEnd();
        }

		/// <summary>
		/// Runs on the UI thread once per finished chunk. It either gives the freed worker the next
		/// param file or, once nothing is busy, merges the search results and starts the predict
		/// stage.
		/// </summary>
		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            // After Stop, nothing more is handed out or merged; only the output text is cleared.
            if (isStop)
            {
                output_information = "";
                Output.Text = "";
                return;
            }
            Output.ScrollToEnd();
            // The loop body always returns, so it acts as an if: the worker from e.Result restarts
            // on the next param file. With 2 threads and file_number 4, workers start on 0 and 1,
            // the first to finish takes 2, the next takes 3, and at index 4 nothing more is given.
            while (curr_file_index < file_number)
            {
                int bgIndex = (int)e.Result;
                allBackgroundWorkers[bgIndex].RunWorkerAsync(param_files[curr_file_index++] + " " + bgIndex);
                return;
            }
            //check all threads are done
            bool isAllDone = true;
            // By the time this handler runs, the finishing worker no longer counts as busy, so
            // only the handler that sees no busy worker goes on to merge.
            for (int i = 0; i < allBackgroundWorkers.Count; i++)
            {
                if (allBackgroundWorkers[i].IsBusy)
                {
                    isAllDone = false;
                    break;
                }
            }
            if (!isAllDone)
            {
                return;
            }

            //Merge Output files
            //Merge Param File 
            string output = this.output_path + "\\result";
            // Result ids are the chunk file names up to the first dot, taken after the last
            // backslash; for example a chunk named part_3.mgf gives "part_3".
            List<string> resultFileIndexs = new List<string>();
            for (int i = 0; i < all_ThreadFiles.Count; i++)
            {
                int pos = all_ThreadFiles[i].LastIndexOf('\\');
                string subName = all_ThreadFiles[i].Substring(pos + 1);
                resultFileIndexs.Add(subName.Split('.')[0]);
            }
            // The mass-based merge runs only when updateResultFile returned a non-empty path, ms1
            // is in ppm, the fragmentation is HCD and open search is off; it uses the first param
            // file and the unsplit main files.
            string pnovoFile = File_Helper.updateResultFile(output, resultFileIndexs);
            if (pnovoFile!=""&&this.ms1_isPPM&&this.fragment_type=="HCD" && !this.isOpen_Search)
            {
                File_Helper.mergeResultFiles_ByMass(pnovoFile, this.param_files[0],this.all_ori_mgfFiles,
                    this.ms2_tol,this.ms2_isPPM);
            }
            // The merged param file is updated with the original paths of both file lists, not the
            // chunk paths.
            string param = this.output_path + "\\param";
            List<string> all_MGFFiles = new List<string>();
            List<string> all_MS2Files = new List<string>();
            for (int i = 0; i < all_files.Count; i++)
            {
                all_MGFFiles.Add(all_files[i].FilePath);
            }
            for (int i = 0; i < all_files2.Count; i++)
            {
                all_MS2Files.Add(all_files2[i].FilePath);
            }
            File_Helper.updateParamFile(param, all_MGFFiles, all_MS2Files);
            curr_file_index = 0;
            param_files.Clear();
            // The predict stage writes one param file per chunk, main and second-list chunks
            // alike; entries 0 to 3 of each result are the param, predict output, temporary and
            // feature paths.
            for(int i=0;i< all_ThreadFiles.Count; i++)
            {
                List<string> aa_FilePaths = File_Helper.write_param_file_predict(
                         Config_Helper.PARAM_AA_PATH,
                         this,
                         all_ThreadFiles[i], i,true);
                param_files.Add(aa_FilePaths[0]);
                all_PredictFiles.Add(aa_FilePaths[1]);
                all_PredictTmpFiles.Add(aa_FilePaths[2]);
                all_featureFiles.Add(aa_FilePaths[3]);
            }
            // The search workers are replaced by a fresh pool wired to the predict handlers; its
            // first batch again takes param_files[0] to param_files[thread_number − 1].
            allBackgroundWorkers.Clear();
            for (int i = 0; i < this.thread_number; i++)
            {
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork_predict);
                backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged_predict);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted_predict);
                allBackgroundWorkers.Add(backgroundWorker);
                backgroundWorker.RunWorkerAsync(param_files[i] + " " + i);
            }
            // As in the search stage, the next chunk to hand out follows the ones just started.
            curr_file_index = thread_number;
		}

        private void backgroundWorker_RunWorkerCompleted_predict(object sender, RunWorkerCompletedEventArgs e)
        {
            // After Stop, as in the search stage, no further chunk is handed out and nothing is merged.
            if (isStop)
            {
                output_information = "";
                Output.Text = "";
                return;
            }
            try
            {
                Output.ScrollToEnd();
                // This uses the same hand-out scheme as the search stage, over every predict param,
                // main and ETD chunks alike.
                while (curr_file_index < param_files.Count)
                {
                    int bgIndex = (int)e.Result;
                    allBackgroundWorkers[bgIndex].RunWorkerAsync(param_files[curr_file_index++] + " " + bgIndex);
                    return;
                }
                //check all backgroundworkers are done
                bool isAllDone = true;
                for (int i = 0; i < allBackgroundWorkers.Count; i++)
                {
                    if (allBackgroundWorkers[i].IsBusy)
                    {
                        isAllDone = false;
                        break;
                    }
                }
                if (!isAllDone)
                {
                    return;
                }
                // Waits half a second on the UI thread before merging.
                System.Threading.Thread.Sleep(500);
                //Merge Predict Files
                string output_file = output_path + "\\result\\";
                // The order matters: chunk files go first, the predict and feature outputs are
                // merged into the result folder, and only then are those per-chunk files and the
                // predict params deleted.
                File_Helper.deleteFiles(all_ThreadFiles);
                File_Helper.mergeResult(output_file + Config_Helper.OUTPUT_PATH, this.all_PredictFiles);
                File_Helper.mergeResult(output_file + Config_Helper.OUTPUT_BEST_PATH, this.all_featureFiles);
                //Delete PredictFile and PredictTmpFile and param
                File_Helper.deleteFiles(all_PredictFiles);
                File_Helper.deleteFiles(all_PredictTmpFiles);
                File_Helper.deleteFiles(param_files);
                File_Helper.checkFiles(output_file);
                //SVM Construct Decoy and Run SVM
                SVM_Helper svm_helper = new SVM_Helper(this,this.thread_number, output_file + Config_Helper.OUTPUT_PATH, output_file + Config_Helper.OUTPUT_BEST_PATH);
                svm_helper.load_feature();
                svm_helper.run();
            }
            catch (System.Exception ex)
            {
                // Any failure in merging, cleanup or the SVM step is shown in full; the search
                // button stays disabled here.
                MessageBox.Show(ex.ToString());
            }
        }

		/// <summary>
		/// Gives the absolute time between the two moments in seconds with "s" appended; Duration
		/// makes the order of the arguments irrelevant, so 90 seconds either way gives "90s".
		/// </summary>
		public static string ExecDateDiff(DateTime dateBegin, DateTime dateEnd)
		{
			TimeSpan begin = new TimeSpan(dateBegin.Ticks);
			TimeSpan end = new TimeSpan(dateEnd.Ticks);
			return begin.Subtract(end).Duration().TotalSeconds + "s";
		}

		/// <summary>
		/// Same absolute difference in seconds as ExecDateDiff, returned as a number.
		/// </summary>
		public static double ExecDateDiff2(DateTime dateBegin, DateTime dateEnd) {
			TimeSpan begin = new TimeSpan(dateBegin.Ticks);
			TimeSpan end = new TimeSpan(dateEnd.Ticks);
			return begin.Subtract(end).Duration().TotalSeconds;
		}
		private void anaMod_btn(object sender, RoutedEventArgs e)
		{
			// The text is paths separated by ';' with an optional "@tolerance"; for example
			// "a.txt;b.txt@5" gives two paths and tolerance 5, while without '@' the tolerance
			// stays 10.
			string input = this.resultPath_txb.Text;
			double ton = 10.0;
			if (input.Contains('@'))
			{
				string[] parts = input.Split(new char[]
				{
					'@'
				});
				input = parts[0];
				ton = Tool_Helper.getDouble(parts[1]);
			}
			string[] paths = input.Split(new char[]
			{
				';'
			});
			List<string> pathList = new List<string>();
			for (int i = 0; i < paths.Length; i++)
			{
				pathList.Add(paths[i]);
			}
			Analysis.analysisModification2(pathList, ton);
		}
		public void run_pBuild_Clk(object sender, RoutedEventArgs e)
		{
            try
            {
                // Any launch failure, such as a missing pBuild.exe, is shown as for pConfig.
                Process.Start("pBuild.exe", "\"" + this.output_file_tbx.Text + "\"");
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Sorry, something is wrong with pBuild.exe!\n" + ex.Message);
            }
			
		}
		/// <summary>
		/// On closing, every descendant of this process is killed; pBuild itself is spared, though
		/// its children are not.
		/// </summary>
		private void close_window(object sender, EventArgs e)
		{
            this.KillChildrenProcess(Process.GetCurrentProcess().Id);
		}

        /// <summary>
        /// Finds the direct children through the WMI class Win32_Process by ParentProcessID and
        /// recurses depth-first, so children are killed before their parent. A process named pBuild
        /// is not killed, but its children are still visited; an ArgumentException for a process
        /// that has already gone is ignored.
        /// </summary>
        private void KillProcessAndChildren(int pid)
        {
            string query = "Select * From Win32_Process Where ParentProcessID=" + pid;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection processes = searcher.Get();
            foreach (ManagementObject mo in processes)
            {
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
            }
            try
            {
                Process proc = Process.GetProcessById(pid);
                if (proc.ProcessName != "pBuild" && !proc.HasExited)
                {
                    proc.Kill();
                }
            }
            catch (ArgumentException)
            {
                // Process already exited.
            }
        }


        /// <summary>
        /// Kills the process tree of each direct child of pid, but not pid itself, so the window's
        /// own process keeps running.
        /// </summary>
        public void KillChildrenProcess(int pid)
        {
            string query = "Select * From Win32_Process Where ParentProcessID=" + pid;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection processes = searcher.Get();
            foreach (ManagementObject mo in processes)
            {
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
            }
       }

        /// <summary>
        /// 绑定Stop事件，暂停计算
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private bool isStop = false;
        /// <summary>
        /// isStop is set before the children are killed, so the completion handlers that run when
        /// each external process dies see the flag and neither hand out more chunks nor merge.
        /// </summary>
        private void stopSearch_btnClk(object sender, RoutedEventArgs e)
        {
            this.search_btn.IsEnabled = true;
            this.isStop = true;
            KillChildrenProcess(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// 初始化CrashReport
        /// </summary>
        public void add_CrashHandler()
        {
            // Sets WinForms rendering defaults, since the window uses WinForms file and folder
            // dialogs; SetCompatibleTextRenderingDefault must run before any WinForms window
            // exists, which is why the constructor calls this first.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            new CrashReportMgr();
        }

        /// <summary>
        /// SelectionChanged can fire while the XAML is still loading, before ETDStack exists, hence
        /// the null checks; ETDStack is shown only for "HCD+ETD".
        /// </summary>
        private void ms2_instrument_cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = this.ms2_instrument_cbx.SelectedItem as ComboBoxItem;
            if (item == null || this.ETDStack == null)
                return;
            string selected_str = item.Content as string;
            if (selected_str == "HCD+ETD")
            {
                this.ETDStack.Visibility = Visibility.Visible;
            }
            else
            {
                this.ETDStack.Visibility = Visibility.Collapsed;
            }
        }

        private void mergeClk(object sender, RoutedEventArgs e)
        {
            // Reruns only the mass-based merge on the result and param paths typed in, using the
            // main file list and a fixed tolerance of 20 in ppm.
            string paramFile = this.paramTbx.Text;
            string resultFile = this.resultTbx.Text;
            all_ori_mgfFiles.Clear();
            for (int i = 0; i < all_files.Count; i++)
            {
                all_ori_mgfFiles.Add(all_files[i].FilePath);
            }
            File_Helper.mergeResultFiles_ByMass(resultFile, paramFile, this.all_ori_mgfFiles,
                20, true);

        }
    }
}
