using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace pBuild
{
    /// <summary>
    /// Basic MS2 options: the fragment tolerance and ion series the spectrum is matched with, and
    /// the font sizes of its labels. OK redraws the MS2 spectrum.
    /// </summary>
    public partial class Ms2_setting : Window
    {
        private MainWindow mainW = null;

        public Ms2_setting(MainWindow mainW)
        {
            InitializeComponent();
            this.mainW = mainW;
            PSM_Help help = mainW.Dis_help.Psm_help ?? mainW.psm_help;
            Ms2_setting.show_tolerance(tolerance_txt, tolerance_unit_cbx, help.Ppm_mass_error, help.Da_mass_error);
            foreach (CheckBox cbx in new CheckBox[] { a_cbx, b_cbx, c_cbx, y_cbx, z_cbx })
            {
                cbx.IsChecked = help.ion_types.Contains((string)cbx.Content);
            }
            font_by_txt.Text = mainW.Dis_help.ddh.FontSize_BY.ToString();
            font_sq_txt.Text = mainW.Dis_help.ddh.FontSize_SQ.ToString();
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            double tolerance;
            int font_by, font_sq;
            if (!double.TryParse(tolerance_txt.Text, out tolerance) || !int.TryParse(font_by_txt.Text, out font_by) || !int.TryParse(font_sq_txt.Text, out font_sq))
            {
                MessageBox.Show("Please input a number as tolerance and integers as font sizes.");
                return;
            }
            // The shared psm_help draws the next PSMs; the displayed one may be another helper
            // (a cross-linked or de novo one).
            foreach (PSM_Help help in new PSM_Help[] { mainW.psm_help, mainW.Dis_help.Psm_help })
            {
                if (help == null)
                {
                    continue;
                }
                if (tolerance_unit_cbx.SelectedIndex == 0)
                {
                    help.Ppm_mass_error = tolerance * 1E-6;
                }
                else
                {
                    help.Ppm_mass_error = 0;
                    help.Da_mass_error = tolerance;
                }
                help.ion_types = new List<string>();
                foreach (CheckBox cbx in new CheckBox[] { a_cbx, b_cbx, c_cbx, y_cbx, z_cbx })
                {
                    if (cbx.IsChecked == true)
                    {
                        help.ion_types.Add((string)cbx.Content);
                    }
                }
            }
            mainW.Dis_help.ddh.FontSize_BY = font_by;
            mainW.Dis_help.ddh.FontSize_SQ = font_sq;
            redraw(mainW);
        }

        /// <summary>
        /// Shows a tolerance kept as a fraction of the mass (ppm, 0 when the Da tolerance is in
        /// use) or in Da.
        /// </summary>
        internal static void show_tolerance(TextBox txt, ComboBox unit, double ppm, double da)
        {
            unit.ItemsSource = new string[] { "ppm", "Da" };
            txt.Text = ppm != 0 ? (ppm * 1E6).ToString() : da.ToString();
            unit.SelectedIndex = ppm != 0 ? 0 : 1;
        }

        /// <summary>
        /// Draws mainW.Dis_help into Model2 the way the main window shows a PSM: the peptide
        /// ladder is laid out again on every zoom or pan.
        /// </summary>
        internal static void redraw(MainWindow mainW)
        {
            Display_Help dis_help = mainW.Dis_help;
            if (dis_help.Psm_help == null || dis_help.Psm_help.Spec == null)
            {
                return;
            }
            PlotModel model = dis_help.display_ms2(dis_help.Psm_help.Peptide_Number);
            mainW.Model2 = model;
            Action layout = () => new MS2_Help(model, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, mainW.frame_right.ActualWidth, mainW.display_tab.ActualHeight, mainW).window_sizeChg_Or_ZoomPan();
            model.Axes[1].AxisChanged += (s, er) => layout();
            layout();
        }

        private void closed_event(object sender, EventArgs e)
        {
            mainW.ms2_setting_dialog = null;
        }
    }
}
