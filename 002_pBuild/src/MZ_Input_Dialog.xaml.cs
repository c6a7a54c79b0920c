using System;
using System.Windows;
using System.Windows.Input;
using OxyPlot;

namespace pBuild
{
    /// <summary>
    /// Zooms the spectrum on the current display tab to a typed m/z range through MainWindow.zoom.
    /// </summary>
    public partial class MZ_Input_Dialog : Window
    {
        private MainWindow mainW = null;

        public MZ_Input_Dialog(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            if (!Config_Help.IsDecimalAllowed(min_mz_txt.Text) || !Config_Help.IsDecimalAllowed(max_mz_txt.Text))
            {
                MessageBox.Show(Message_Help.MZ_BE_DOUBLE);
                return;
            }
            // Tab 0 shows the MS1 spectrum, the others the MS2 spectrum. zoom checks the range
            // against the axis limits itself.
            PlotModel model = mainW.display_tab.SelectedIndex == 0 ? mainW.Model1 : mainW.Model2;
            mainW.zoom(double.Parse(min_mz_txt.Text), double.Parse(max_mz_txt.Text), model);
        }

        private void enter_keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ok_clk(null, null);
            }
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.mz_input_dialog = null;
        }
    }
}
