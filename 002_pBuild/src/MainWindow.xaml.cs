/*
 * Main window of a WPF viewer that holds the loaded spectra, PSM lists, protein and quantification
 * state, and a set of OxyPlot models exposed as notifying properties for XAML binding. The window
 * starts in one of two ways: with no task path it hides itself, launches Welcome.exe and builds
 * the UI on a 3-second timer tick, while with a task path it builds the UI at once and loads that
 * task. A window-procedure hook listens for a custom show message, maximizes the window and opens
 * a task whose path is read from a file. Small helpers run shell commands, schedule periodic
 * checks, and map letters to amino-acid indices.
 */
using pBuild.pLink;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Petzold.Media3D;

namespace pBuild
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IComponentConnector
    {
        private Display_Help dis_help = new Display_Help();
        public PSM_Help psm_help = new PSM_Help("HCD");
        private ObservableCollection<Spectra> spectra = new ObservableCollection<Spectra>();
        private Hashtable spectra_hash = new Hashtable();
        public ObservableCollection<PSM> all_psms = new ObservableCollection<PSM>();
        public ObservableCollection<PSM> psms = new ObservableCollection<PSM>();
        public ObservableCollection<PSM> display_psms = new ObservableCollection<PSM>();
        public ObservableCollection<PSM> selected_psms = new ObservableCollection<PSM>();
        public pLink_Result pLink_result = new pLink_Result();
        public string fragment_type = "HCDFT";
        public Hashtable title_hash = new Hashtable();
        public ObservableCollection<Hashtable> ms2_scan_hash = new ObservableCollection<Hashtable>();
        public ObservableCollection<Hashtable> ms1_scan_hash = new ObservableCollection<Hashtable>();
        /// <summary>
        /// Min_scan and Max_scan start at the opposite extremes of int, so any real scan number is
        /// smaller than the first and larger than the second.
        /// </summary>
        private int Min_scan = int.MaxValue;
        private int Max_scan = int.MinValue;
        private Hashtable psm_hash = new Hashtable();
        public Hashtable title_index_hash = new Hashtable();
        public Hashtable sq_index_hash = new Hashtable();
        private ObservableCollection<int> hash_next = new ObservableCollection<int>();
        private ObservableCollection<int> hash_first = new ObservableCollection<int>();
        private ObservableCollection<int> hash_next_OnlySQ = new ObservableCollection<int>();
        private ObservableCollection<int> hash_first_OnlySQ = new ObservableCollection<int>();
        public double Intensity_t = 500000.0;
        public double ms1_mass_error = 2E-05;
        private bool isnot_mgf = true;
        public List<int> all_feature = new List<int>();
        public List<double> all_aa = new List<double>();
        public List<List<Interv>> all_interv = new List<List<Interv>>();
        /// <summary>
        /// One slot per letter A to Z, filled by Initial_aa; the letter's offset from 'A' is the
        /// array index.
        /// </summary>
        public int[] aa_int = new int[26];
        private string defaultfilePath = "";
        public bool is_display_animation = true;
        public MS2_Quant_Help ms2_quant_help = new MS2_Quant_Help();
        public MS2_Quant_Help2 ms2_quant_help2 = new MS2_Quant_Help2();
        private bool need_check = true;
        private BackgroundWorker backgroundWorker;
        private BackgroundWorker backgroundWorker_fdr;
        private BackgroundWorker backgroundWorker_cand;
        private BackgroundWorker backgroundWorker_filter;
        private bool backgroudWorker_cand_flag;
        public Task task;
        public PSM_Filter_Dialog psm_filter_dialog;
        public pLink.PSM_Filter_Dialog pLink_psm_filter_dialog;
        public MGF_PSM_Filter_Dialog mgf_psm_filter_dialog;
        public MS2_Quant_Config_Dialog ms2_quant_config_dialog;
        public MS2_Quant_Config_Dialog2 ms2_quant_config_dialog2;
        public Ms2_advance ms2_advance_dialog;
        public Ms2_setting ms2_setting_dialog;
        public Display_ms2_table display_ms2_dialog;
        public MS1_Advance ms1_advance_dialog;
        public MS1_Setting ms1_setting_dialog;
        public MZ_Input_Dialog mz_input_dialog;
        public AC_filter_Dialog ac_filter_dialog;
        public Ions_exporter ions_exporter;
        public Protein_Filter_Dialog protein_filter_dialog;
        public Protein_Adanvaced_Dialog protein_adanvaced_dialog;
        public Summary_Result_Information summary_result_information;
        public Summary_Param_Information summary_param_information;
        private Protein selected_protein;
        public PSM selected_psm;
        private Spectra_MS1 selected_ms1;
        public Protein_Panel protein_panel;
        public double one_width;
        public StartPage startPage;
        private ObservableCollection<long> start = new ObservableCollection<long>();
        private ObservableCollection<long> end = new ObservableCollection<long>();
        /// <summary>
        /// Defaults to "pFind"; update_windows has one layout branch for "pFind" and one for
        /// "pNovo", and any other value falls through both.
        /// </summary>
        public string task_flag = "pFind";
        public DispatcherTimer timer;
        public DispatcherTimer check_time_timer;
        public DispatcherTimer welcome_timer;
        private Process welcome_process;
        private Hashtable qut_scan_hash = new Hashtable();
        /// <summary>
        /// Scaling state with min and max seeds set the same way as Min_scan and Max_scan; min_mz
        /// and min_scan start at their type's maximum and max_intense at double.MinValue.
        /// </summary>
        private double intense_factor;
        private double max_intense = double.MinValue;
        private double max_mz;
        private int max_scan;
        private double mz_factor;
        private double scan_factor;
        private double min_mz = double.MaxValue;
        private int min_scan = int.MaxValue;
        private Getlist function;
        public Peptide new_peptide;
        private Point3DCollection AxisPoints = new Point3DCollection();
        private Point3DCollection TextPoints = new Point3DCollection();
        private Vector3D _previousPosition3D = new Vector3D(0.0, 0.0, 1.0);
        private Style textStyle;
        private Point _previousPosition2D;
        private FrameworkElement _eventSource;
        private ScaleTransform3D _scale = new ScaleTransform3D();
        private AxisAngleRotation3D _rotation = new AxisAngleRotation3D();
        private TranslateTransform3D _translate = new TranslateTransform3D();
        private Transform3DGroup _transform;
        private Evidence Evi;
        public Chrome_Help Chrome_help;
        private int osType = 1;
        public pBuild.pLink.PSM_Help_3 psm_help_3;
        public pBuild.pLink.PSM_Help_2 psm_help_2;
        private OxyPlot.PlotModel model2;
        private OxyPlot.PlotModel model1;
        private OxyPlot.PlotModel model_FDR;
        private OxyPlot.PlotModel model_MassError_Da;
        private OxyPlot.PlotModel model_MassError_PPM;
        private OxyPlot.PlotModel model_Score;
        private OxyPlot.PlotModel model_Mixed_Spectra;
        private OxyPlot.PlotModel model_Specific;
        private OxyPlot.PlotModel model_Modification;
        private OxyPlot.PlotModel model_Missed_Cleavage;
        private OxyPlot.PlotModel model_Length;
        private OxyPlot.PlotModel model_Quantification;
        private OxyPlot.PlotModel model_RawRate;
        private bool IsInnerChange;

        public Display_Help Dis_help
        {
            get
            {
                return this.dis_help;
            }
            set
            {
                this.dis_help = value;
            }
        }

        /// <summary>
        /// Every plot-model setter below raises PropertyChanged with its own property name, so a
        /// bound plot view redraws after the model is replaced. The event fires even when the same
        /// instance is assigned again. Dis_help above raises nothing, so bindings to it do not see
        /// a new value.
        /// </summary>
        public OxyPlot.PlotModel Model2
        {
            get
            {
                return this.model2;
            }
            set
            {
                this.model2 = value;
                this.OnPropertyChanged("Model2");
            }
        }

        public OxyPlot.PlotModel Model1
        {
            get
            {
                return this.model1;
            }
            set
            {
                this.model1 = value;
                this.OnPropertyChanged("Model1");
            }
        }

        public OxyPlot.PlotModel Model_FDR
        {
            get
            {
                return this.model_FDR;
            }
            set
            {
                this.model_FDR = value;
                this.OnPropertyChanged("Model_FDR");
            }
        }

        public OxyPlot.PlotModel Model_MassError_Da
        {
            get
            {
                return this.model_MassError_Da;
            }
            set
            {
                this.model_MassError_Da = value;
                this.OnPropertyChanged("Model_MassError_Da");
            }
        }

        public OxyPlot.PlotModel Model_MassError_PPM
        {
            get
            {
                return this.model_MassError_PPM;
            }
            set
            {
                this.model_MassError_PPM = value;
                this.OnPropertyChanged("Model_MassError_PPM");
            }
        }

        public OxyPlot.PlotModel Model_Score
        {
            get
            {
                return this.model_Score;
            }
            set
            {
                this.model_Score = value;
                this.OnPropertyChanged("Model_Score");
            }
        }

        public OxyPlot.PlotModel Model_Mixed_Spectra
        {
            get
            {
                return this.model_Mixed_Spectra;
            }
            set
            {
                this.model_Mixed_Spectra = value;
                this.OnPropertyChanged("Model_Mixed_Spectra");
            }
        }

        public OxyPlot.PlotModel Model_Specific
        {
            get
            {
                return this.model_Specific;
            }
            set
            {
                this.model_Specific = value;
                this.OnPropertyChanged("Model_Specific");
            }
        }

        public OxyPlot.PlotModel Model_Modification
        {
            get
            {
                return this.model_Modification;
            }
            set
            {
                this.model_Modification = value;
                this.OnPropertyChanged("Model_Modification");
            }
        }

        public OxyPlot.PlotModel Model_Missed_Cleavage
        {
            get
            {
                return this.model_Missed_Cleavage;
            }
            set
            {
                this.model_Missed_Cleavage = value;
                this.OnPropertyChanged("Model_Missed_Cleavage");
            }
        }

        public OxyPlot.PlotModel Model_Length
        {
            get
            {
                return this.model_Length;
            }
            set
            {
                this.model_Length = value;
                this.OnPropertyChanged("Model_Length");
            }
        }

        public OxyPlot.PlotModel Model_Quantification
        {
            get
            {
                return this.model_Quantification;
            }
            set
            {
                this.model_Quantification = value;
                this.OnPropertyChanged("Model_Quantification");
            }
        }

        public OxyPlot.PlotModel Model_RawRate
        {
            get
            {
                return this.model_RawRate;
            }
            set
            {
                this.model_RawRate = value;
                this.OnPropertyChanged("Model_RawRate");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied into a local before the null check, so an unsubscribe between the
        /// check and the call cannot cause a null invocation. Any exception thrown by a subscriber
        /// is caught and discarded, so a failing binding never reaches the property setter.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            try
            {
                PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                if (propertyChanged == null)
                    return;
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts cmd.exe with /c running a second cmd.exe, then types the command into the inner
        /// shell through redirected standard input, followed by "exit" so that shell ends.
        /// WaitForExit blocks the calling thread until the whole chain has exited, so on the UI
        /// thread the window freezes while the command runs.
        /// </summary>
        private void ExecuteCmd(string command)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = "/c C:\\Windows\\System32\\cmd.exe";
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            startInfo.Verb = "RunAs";
            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("exit");
            process.WaitForExit();
            process.Close();
        }

        private void start_server()
        {
            // Runs the Java class through ExecuteCmd, so this call returns only after the java
            // process and its shells have exited.
            this.ExecuteCmd("java RmiSampleServer");
        }

        /// <summary>
        /// Assigns consecutive indices to the letters used, in alphabetical order, and skips B, J,
        /// O, U, X and Z, which keep their default 0. Traced: A=0, C=1, D=2, E=3, F=4, G=5, H=6,
        /// I=7, K=8, then L copies I's value 7, then M=9 up to Y=18, for 19 distinct indices across
        /// 20 letters.
        /// </summary>
        private void Initial_aa()
        {
            int aa_index = 0;
            for (int index = 0; index < 26; ++index)
            {
                char ch = (char)('A' + index);
                switch (ch)
                {
                    case 'B':
                    case 'J':
                    case 'O':
                    case 'U':
                    case 'X':
                    case 'Z':
                        break;
                    // Index 8 is 'I', which the loop has already filled before it reaches 'L' at
                    // index 11, so L shares I's index and does not advance aa_index.
                    case 'L':
                        this.aa_int[index] = this.aa_int[8];
                        break;
                    default:
                        this.aa_int[index] = aa_index++;
                        break;
                }
            }
        }

        private void load_timer(object sender, RoutedEventArgs e)
        {
            // The timer is created disabled with a 1.5-second interval, so display_ms1_chrome runs
            // only after other code starts it.
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(1.5);
            this.timer.Tick += new EventHandler(this.display_ms1_chrome);
            this.timer.IsEnabled = false;
        }

        private void check_time(object sender, EventArgs e)
        {
            // If Time_Help accepts the current state, the current time is written to its stored
            // path; otherwise the user sees the date message and the whole application shuts down.
            Time_Help timeHelp = new Time_Help();
            if (timeHelp.is_OK())
            {
                timeHelp.update_time(DateTime.Now, timeHelp.time_last_path);
            }
            else
            {
                MessageBox.Show(Message_Help.DATE_OVER);
                System.Windows.Application.Current.Shutdown();
            }
        }

        private bool time_start()
        {
            this.check_time_timer = new DispatcherTimer();
            // 43200 seconds is 12 hours, so check_time runs on that period for as long as the
            // window's dispatcher runs. The method always returns true.
            this.check_time_timer.Interval = TimeSpan.FromSeconds(43200.0);
            this.check_time_timer.Tick += new EventHandler(this.check_time);
            this.check_time_timer.Start();
            return true;
        }

        public MainWindow()
        {
            // The start page and its crash handler are set up before either startup path, so both
            // paths have them.
            this.startPage = new StartPage();
            this.startPage.add_CrashHandler();
            // The application property "ArbitraryArgName" carries the task path. When it is null
            // there is no task, so the window stays hidden behind Welcome.exe until the first
            // timer tick calls initial_window.
            if (System.Windows.Application.Current.Properties["ArbitraryArgName"] == null)
            {
                this.Hide();
                this.welcome_timer = new DispatcherTimer();
                this.welcome_timer.Interval = TimeSpan.FromSeconds(3.0);
                this.welcome_timer.Tick += new EventHandler(this.initial_window);
                // Setting IsEnabled to false has no lasting effect, because Start on the next line
                // enables the timer again.
                this.welcome_timer.IsEnabled = false;
                this.welcome_timer.Start();
                this.welcome_process = Process.Start("Welcome.exe", "pBuild");
            }
            else
            {
                string taskPath = System.Windows.Application.Current.Properties["ArbitraryArgName"] as string;
                this.task_flag = this.get_task_flag(taskPath);
                // The property is cleared after it is read, so a later window or constructor call
                // does not load the same task a second time.
                System.Windows.Application.Current.Properties["ArbitraryArgName"] = null;
                // InitializeComponent runs before load_task, so the named XAML elements exist when
                // the task is loaded.
                this.InitializeComponent();
                this.load_task(taskPath);
            }
        }

        private void initial_window(object sender, EventArgs e)
        {
            try
            {
                // The welcome process is killed and the timer is stopped and released on the first
                // tick, so this handler runs only once.
                this.welcome_process.Kill();
                this.welcome_process = null;
                this.welcome_timer.Stop();
                this.welcome_timer = null;
                // InitializeComponent first, so SourceInitialized (which hooks WndProc) is wired
                // before Show creates the window handle.
                this.InitializeComponent();
                this.Show();
                // The recent-task list is bound to the start page's list and hidden when that list
                // is empty at this moment; entries added later do not make it visible again.
                this.recent_tasks.ItemsSource = this.startPage.recent_taskInfo;
                if (this.startPage.recent_taskInfo.Count == 0)
                    this.recent_tasks.Visibility = Visibility.Hidden;
            }
            catch (System.Exception)
            {
                // Any failure while building or showing the window, including a welcome process
                // that has already exited, ends the application, because there is no visible
                // window left to recover into.
                System.Windows.Application.Current.Shutdown();
            }
        }

        public MainWindow(string task_path)
        {
            this.startPage = new StartPage();
            this.startPage.add_CrashHandler();
            // Same sequence as the task branch of the parameterless constructor, with the
            // candidate-worker flag set explicitly to false.
            this.backgroudWorker_cand_flag = false;
            this.task_flag = this.get_task_flag(task_path);
            System.Windows.Application.Current.Properties["ArbitraryArgName"] = null;
            this.InitializeComponent();
            this.load_task(task_path);
        }

        private void update_windows()
        {
            // The pFind layout shows the task tree with a left column of 0.2 star and a minimum of
            // 90, and shows summary and display tabs 0 and 2.
            if (this.task_flag == "pFind")
            {
                this.task_treeView.Visibility = Visibility.Visible;
                this.frame_left.MinWidth = 90.0;
                this.frame_left.Width = new GridLength(0.2, GridUnitType.Star);
                TabItem summary_tab0 = this.summary_tab.Items[0] as TabItem;
                TabItem summary_tab2 = this.summary_tab.Items[2] as TabItem;
                summary_tab0.Visibility = Visibility.Visible;
                summary_tab2.Visibility = Visibility.Visible;
                this.summary_tab.SelectedIndex = 0;
                TabItem display_tab0 = this.display_tab.Items[0] as TabItem;
                TabItem display_tab2 = this.display_tab.Items[2] as TabItem;
                display_tab0.Visibility = Visibility.Visible;
                display_tab2.Visibility = Visibility.Visible;
            }
            else if (this.task_flag == "pNovo")
            {
                // Task.isPNovo is static, so this setting applies beyond this window.
                Task.isPNovo = true;
                // For pNovo the score column loses its format string, the amino-acid score column
                // is shown, and the specificity, missed-cleavage, target/decoy, label and
                // accession columns are hidden.
                this.psm_score_head.Binding.StringFormat = "";
                this.psm_aa_score_head.Visibility = Visibility.Visible;
                this.psm_specific_head.Visibility = Visibility.Hidden;
                this.psm_missed_head.Visibility = Visibility.Hidden;
                this.psm_targetD_head.Visibility = Visibility.Hidden;
                this.psm_label_head.Visibility = Visibility.Hidden;
                this.psm_ac_head.Visibility = Visibility.Hidden;
                this.task_treeView.Visibility = Visibility.Hidden;
                // MinWidth is cleared before Width is set to 0; a minimum of 90 would otherwise
                // keep the left column open.
                this.frame_left.MinWidth = 0.0;
                this.frame_left.Width = new GridLength(0.0);
                TabItem summary_tab0 = this.summary_tab.Items[0] as TabItem;
                TabItem summary_tab2 = this.summary_tab.Items[2] as TabItem;
                summary_tab0.Visibility = Visibility.Hidden;
                summary_tab2.Visibility = Visibility.Hidden;
                // Tabs 0 and 2 are hidden, so the summary selection moves to tab 1, the one that
                // stays visible.
                this.summary_tab.SelectedIndex = 1;
                TabItem display_tab0 = this.display_tab.Items[0] as TabItem;
                TabItem display_tab2 = this.display_tab.Items[2] as TabItem;
                display_tab0.Visibility = Visibility.Hidden;
                display_tab2.Visibility = Visibility.Hidden;
                // Menus, toolbars and every pFind-specific action button are hidden, leaving only
                // the viewing controls.
                this.allMenu.Visibility = Visibility.Hidden;
                this.allToolBar.Visibility = Visibility.Hidden;
                this.peptide_display_item_btn.Visibility = Visibility.Hidden;
                this.sa.Visibility = Visibility.Hidden;
                this.rr.Visibility = Visibility.Hidden;
                this.rrOnlySQ.Visibility = Visibility.Hidden;
                this.other_psms_cbx.Visibility = Visibility.Hidden;
                this.psm_copy_btn.Visibility = Visibility.Hidden;
                this.psm_export_btn.Visibility = Visibility.Hidden;
                this.show_sim_btn.Visibility = Visibility.Hidden;
                this.ms2_config_btn.Visibility = Visibility.Hidden;
                this.ms2_config_btn2.Visibility = Visibility.Hidden;
                this.exp_dta_file_btn.Visibility = Visibility.Hidden;
                this.exp_ions_file_btn.Visibility = Visibility.Hidden;
                this.export_model_btn.Visibility = Visibility.Hidden;
                this.review_ms2_quant_btn.Visibility = Visibility.Hidden;
                this.run_denovo_btn.Visibility = Visibility.Hidden;
                this.spByAC.Visibility = Visibility.Hidden;
                this.showSimBySeq.Visibility = Visibility.Hidden;
                this.copyAC.Visibility = Visibility.Hidden;
                this.displayMix.Visibility = Visibility.Hidden;
                this.displayTwoPSMs.Visibility = Visibility.Hidden;
            }
            // Runs for every task flag. Display tab 1 is the one left visible in both layouts.
            this.display_tab.SelectedIndex = 1;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The window handle exists by SourceInitialized, so the HwndSource can be found here
            // and WndProc receives every message sent to this window from now on.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource.AddHook(new HwndSourceHook(this.WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_SHOWME is the custom message defined in NativeMethods. Other messages leave
            // handled unchanged and pass on to WPF's normal processing.
            if (msg == NativeMethods.WM_SHOWME)
            {
                this.WindowState = WindowState.Maximized;
                this.Focus();
                // The task path comes from the file named by Task.task_path_process. An empty
                // result only brings the window forward and loads nothing.
                string path = File_Help.read_task_path_Process(Task.task_path_process);
                if (path != "")
                {
                    // need_check is cleared before the task is added to the tree view; this is the
                    // only place in this file that changes it.
                    this.need_check = false;
                    this.Initial_Task_AddTreeView(path);
                }
                // Marks the message as consumed so no later hook or default handler processes it;
                // the return value of zero is the message result.
                handled = true;
            }

            return IntPtr.Zero;
        }
    }
}
