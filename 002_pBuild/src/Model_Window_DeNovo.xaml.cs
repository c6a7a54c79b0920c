using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using OxyPlot;

namespace pBuild
{
    /// <summary>
    /// The spectrum of the selected PSM with no peptide assigned, in a window of its own: a
    /// sequence typed in is matched against it and its ions and ladder are drawn. The main
    /// window's spectrum stays as it is.
    /// </summary>
    public partial class Model_Window_DeNovo : Window
    {
        /// <summary>
        /// Size the caller gives the window.
        /// </summary>
        public double width;
        public double height;

        private MainWindow mainW = null;
        private Display_Help dis_help = null;

        public Model_Window_DeNovo(MainWindow mainW, PlotModel model, Display_Help dis_help, double width, double height)
        {
            InitializeComponent();
            this.mainW = mainW;
            this.dis_help = dis_help;
            this.width = width;
            this.height = height;
            this.Title = "De Novo - " + model.Title;
            show(model);
        }

        private void show(PlotModel model)
        {
            plot.Model = model;
            // The ladder is laid out again on every zoom or pan, as in the main window.
            model.Axes[1].AxisChanged += (s, e) => update_ladder();
            update_ladder();
        }

        private void update_ladder()
        {
            new MS2_Help(plot.Model, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, plot.ActualWidth, plot.ActualHeight, mainW).window_sizeChg_Or_ZoomPan();
        }

        private void plot_sizeChg(object sender, SizeChangedEventArgs e)
        {
            update_ladder();
        }

        private void match_clk(object sender, RoutedEventArgs e)
        {
            string sq = sq_txt.Text.Trim().ToUpper();
            if (!Regex.IsMatch(sq, "^[A-Z]+$"))
            {
                MessageBox.Show("Please input a sequence of amino-acid letters.");
                return;
            }
            // The peptide takes the label of the selected PSM ("label|link" for a cross-link).
            int flag = mainW.selected_psm == null ? 0 : int.Parse(mainW.selected_psm.Pep_flag.Split('|')[0]);
            dis_help.Psm_help.Pep = Peptide.get_peptide(sq, "", flag);
            show(dis_help.display_ms2(dis_help.Psm_help.Peptide_Number));
        }

        private void enter_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                match_clk(null, null);
            }
        }
    }
}
