using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace pBuild
{
    /// <summary>
    /// A plot in a window of its own, with the plot exported as PNG where the other exports go.
    /// It shows a given model (with or without its export button), an MS2 spectrum whose peptide
    /// ladder follows the window's size and zoom, or, per raw file picked in the window, the total
    /// ion chromatogram of its MS1 scans (mode 0) or the ratios of its PSMs by scan (mode 1).
    /// </summary>
    public partial class Model_Window : Window
    {
        /// <summary>
        /// Size the caller gives the window of an MS2 spectrum.
        /// </summary>
        public double width;
        public double height;

        private MainWindow mainW = null;
        private Display_Help dis_help = null;
        private int mode;

        public Model_Window(PlotModel model, string title, bool is_export)
        {
            InitializeComponent();
            this.Title = title;
            plot.Model = model;
            if (!is_export)
            {
                tool_panel.Visibility = Visibility.Collapsed;
            }
        }

        public Model_Window(List<string> raw_names, MainWindow mainW, int mode)
        {
            InitializeComponent();
            this.mainW = mainW;
            this.mode = mode;
            raw_cbx.Visibility = Visibility.Visible;
            raw_cbx.ItemsSource = raw_names;
            if (raw_names.Count > 0)
            {
                raw_cbx.SelectedIndex = 0;
            }
        }

        public Model_Window(PlotModel model, Display_Help dis_help, double width, double height)
        {
            InitializeComponent();
            this.dis_help = dis_help;
            this.width = width;
            this.height = height;
            this.Title = model.Title;
            plot.Model = model;
            // The ladder is laid out again on every zoom or pan, as in the main window.
            model.Axes[1].AxisChanged += (s, e) => update_ladder();
        }

        private void update_ladder()
        {
            if (dis_help != null)
            {
                new MS2_Help(plot.Model, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, plot.ActualWidth, plot.ActualHeight, mainW).window_sizeChg_Or_ZoomPan();
            }
        }

        private void plot_sizeChg(object sender, SizeChangedEventArgs e)
        {
            update_ladder();
        }

        private void raw_chg(object sender, SelectionChangedEventArgs e)
        {
            string raw_name = raw_cbx.SelectedItem as string;
            if (raw_name == null)
            {
                return;
            }
            // The title names the PNG export, one per raw file.
            this.Title = (mode == 0 ? "Chromatogram - " : "Ratio by Scan - ") + raw_name;
            PlotModel model = new PlotModel();
            model.Title = raw_name;
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = "Scan" });
            if (mode == 0)
            {
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = "Total Intensity", Minimum = 0 });
                LineSeries tic = new LineSeries();
                add_tic(raw_name, tic);
                model.Series.Add(tic);
            }
            else
            {
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = "Ratio", Minimum = 0 });
                ScatterSeries ratios = new ScatterSeries { MarkerType = MarkerType.Circle, MarkerSize = 2 };
                foreach (PSM psm in mainW.psms.Where(p => p.get_rawname() == raw_name))
                {
                    ratios.Points.Add(new ScatterPoint(psm.get_scan(), psm.Ratio));
                }
                model.Series.Add(ratios);
            }
            plot.Model = model;
        }

        /// <summary>
        /// The total ion chromatogram: the summed intensities of every MS1 scan of raw_name, in
        /// scan order.
        /// </summary>
        private void add_tic(string raw_name, LineSeries tic)
        {
            // Spectra given without MS1 scans (MGF) have no chromatogram.
            if (mainW.title_hash[raw_name] == null || (int)mainW.title_hash[raw_name] >= mainW.ms1_scan_hash.Count)
            {
                return;
            }
            Hashtable scan_hash = mainW.ms1_scan_hash[(int)mainW.title_hash[raw_name]];
            string path = mainW.task.get_pf1_path(raw_name);
            foreach (int scan in scan_hash.Keys.Cast<int>().OrderBy(s => s))
            {
                ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
                double retention_time = 0;
                // Intensities come back relative to the scan's tallest peak, whose intensity is
                // returned.
                double max = mainW.read_peaks(path, scan_hash, scan, 0, ref peaks, ref retention_time);
                tic.Points.Add(new DataPoint(scan, peaks.Sum(p => p.Intensity) * max / 100));
            }
        }

        private void export_png_clk(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Saved to " + save_png());
        }

        /// <summary>
        /// Saves the plot as PNG and closes the window; the batch export of PSM pairs opens one
        /// window per pair.
        /// </summary>
        public void exportToPNG()
        {
            save_png();
            Close();
        }

        /// <summary>
        /// The plot at its size on screen, in the task's export folder (or pBuild_tmp in the
        /// working folder without a task), named after the window's title.
        /// </summary>
        private string save_png()
        {
            MainWindow main = mainW ?? Application.Current.MainWindow as MainWindow;
            string folder = File_Help.pBuild_tmp_file;
            if (main != null && main.task != null)
            {
                folder = main.task.folder_result_path + File_Help.pBuild_tmp_file;
            }
            Directory.CreateDirectory(folder);
            string name = Title;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            string file = Path.Combine(folder, name + ".png");
            UpdateLayout();
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)plot.ActualWidth, (int)plot.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(plot);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(file))
            {
                encoder.Save(stream);
            }
            return file;
        }
    }
}
