/*
 * Handles the MS1 and MS2 spectrum panes of the main window. It copies peptide text, rescales
 * plots on resize, and redraws the MS1 spectrum at a density set by the axis pixel width. It also
 * labels isotope peaks with ppm mass errors, builds chromatogram data for them, opens the MS2
 * option dialogs, and exports plots or summary panels to PDF. ms1_draw_speedUp is the central MS1
 * redraw, reached from resize, zoom and peak clicks through window_sizeChg_Or_ZommPan_ms1. It
 * reads shared window state: selected_psm, selected_ms1, Model1, dis_help and the checkbox
 * options. Chrome_help carries the theoretical isotopes from a redraw to the mass-error and
 * chromatogram updates that follow it.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using pBuild.pLink;
using PdfSharp;
using PdfSharp.Xps;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Web;

namespace pBuild
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 复制第一列一个或多个肽段
        /// </summary>
        private void copy_AC_clk(object sender, RoutedEventArgs e)
        {
            // Rebuilds selected_psms from the grid's current selection, so earlier selections
            // never leak into the copied text.
            selected_psms.Clear();
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                PSM psm = (PSM)data.SelectedItems[i];
                selected_psms.Add(psm);
            }
            if (selected_psms == null || selected_psms.Count == 0)
            {
                return;
            }
            // Each AC loses its final character before copying. Entries are joined with "\n" and
            // no newline follows the last one, which is why the last item is appended outside the
            // loop.
            string AC = "";
            for (int i = 0; i < selected_psms.Count - 1; i++)
            {
                AC += (selected_psms[i].AC.Substring(0, selected_psms[i].AC.Length - 1)) + "\n";
            }
            AC += selected_psms.Last().AC.Substring(0, selected_psms.Last().AC.Length - 1);
            copyToClipboard(AC);
        }
        // 图片大小改变
        private void plot_sizeChg(object sender, SizeChangedEventArgs e)
        {
            //e.HeightChanged 和 e.WidthChanged 表示是否高度或宽度发生了改变
            if (e.HeightChanged)
            {
                // The stored height and width are scale references. When the pane changes size,
                // Scale_Height and Scale_Width are multiplied by new/old, so a pane growing from
                // 400 to 600 high turns a scale of 1.0 into 1.5. A stored size of 0 means it was
                // never set, so the scale is left alone instead of dividing by zero.
                double old_height = Ladder_Help.Height;
                Ladder_Help.Height = display_tab.ActualHeight;
                if (old_height != 0)
                {
                    Ladder_Help.Scale_Height = Ladder_Help.Scale_Height * Ladder_Help.Height / old_height;
                }
            }
            if (e.WidthChanged)
            {
                double old_width = Ladder_Help.Width;
                Ladder_Help.Width = frame_right.ActualWidth;
                if (old_width != 0)
                {
                    Ladder_Help.Scale_Width = Ladder_Help.Scale_Width * Ladder_Help.Width / old_width;
                }
            }

            // Only the visible tab is redrawn: tab 1 is the MS2 plot, tab 0 the MS1 plot, and tab
            // 2 repositions axis and text labels.
            if (display_tab.SelectedIndex == 1)
            {

                if (e.HeightChanged)
                {
                    // With no detail helper yet there is nothing to redraw. Resetting both font
                    // sizes to 0 on a height change appears to make the MS2 helper recompute them
                    // for the new height.
                    if (dis_help.ddh == null)
                    {
                        return;
                    }
                    dis_help.ddh.FontSize_BY = 0;
                    dis_help.ddh.FontSize_SQ = 0;
                }
                MS2_Help ms2_help = new MS2_Help(Model2, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, frame_right.ActualWidth, display_tab.ActualHeight, this);
                ms2_help.window_sizeChg_Or_ZoomPan();

            }
            else if (display_tab.SelectedIndex == 0)
            {
                window_sizeChg_Or_ZommPan_ms1();
            }
            else if (display_tab.SelectedIndex == 2)
            {
                ChangeAxisTextPosition();
                ChangeTextPosition();
            }
        }


        // 根据one_width 左右侧峰
        public void ms1_draw_speedUp(double one_width)
        {
            // one_width is the m/z span of one screen pixel; at most one peak per pixel-wide
            // bucket is kept, which keeps drawing fast for dense spectra.
            if (selected_psm == null || selected_ms1 == null)
            {
                return;
            }
            // Tick label precision follows the visible m/z range: over 10 uses one decimal, over 1
            // two, over 0.01 four, else six. A 400–1000 window gets "f1", a 2.5 wide window "f2".
            if (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum > 10)
            {
                Model1.Axes[1].StringFormat = "f1";
            }
            else if (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum > 1)
            {
                Model1.Axes[1].StringFormat = "f2";
            }
            else if (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum > 0.01)
            {
                Model1.Axes[1].StringFormat = "f4";
            }
            else
            {
                Model1.Axes[1].StringFormat = "f6";
            }

            // A near-zero range would give a zero major step and a meaningless bucket loop, so
            // drawing stops. Otherwise there are five major ticks across the range.
            if (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum <= 0.0000001) { return; }
            Model1.Axes[1].MajorStep = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / 5;

            // The checkbox states are read once into locals, so the click handlers created below
            // keep the values they had at this redraw.
            bool is_refresh = this.is_refresh.IsChecked.Value;
            bool is_secondArrow = (bool)is_addArrow.IsChecked;
            bool is_theoreIso = (bool)is_theory.IsChecked;
            double cur_max_inten = 0;
            double multiply = 0;
            if (one_width == 0 || double.IsInfinity(one_width))
            {
                return;
            }
            if ((bool)is_addCharge.IsChecked)
            {
                // When charge display is on, charge states are worked out for the peaks before
                // drawing.
                PEAK.parse_charge(selected_ms1.Peaks, selected_ms1.Max_inten_E, Intensity_t);
            }

            Model1.Series.Clear();
            Model1.Annotations.Clear();


            // Every peak first becomes a two-point vertical stick from 0 to its stored intensity,
            // which the tracker and bucketing read as Points[0].X (m/z) and Points[1].Y (height).
            for (int i = 0; i < selected_ms1.Peaks.Count; i++)
            {
                var cur_list = new List<DataPoint>();
                cur_list.Add(new DataPoint(selected_ms1.Peaks[i].Mass, 0));
                cur_list.Add(new DataPoint(selected_ms1.Peaks[i].Mass, selected_ms1.Peaks[i].Intensity));
                LineSeries cur_ls = new LineSeries();
                cur_ls.Color = OxyColors.Black;
                cur_ls.LineStyle = LineStyle.Solid;
                cur_ls.StrokeThickness = dis_help.ddhms1.peak_size;
                cur_ls.Points.AddRange(cur_list);
                cur_ls.YAxisKey = Model1.Axes[0].Key;
                Model1.Series.Add(cur_ls);
            }
            ElementCollection<Series> allSeries = Model1.Series;
            ObservableCollection<ObservableCollection<LineSeries>> temp_peak = new ObservableCollection<ObservableCollection<LineSeries>>();
            ObservableCollection<double> divisions = new ObservableCollection<double>();
            // Bucket edges start at the axis minimum and step by one_width. For 400–1000 with
            // one_width 0.5 that makes 1201 edges and as many buckets.
            for (double mz_min = Model1.Axes[1].ActualMinimum; mz_min <= Model1.Axes[1].ActualMaximum; mz_min += one_width)
            {
                divisions.Add(mz_min);
                temp_peak.Add(new ObservableCollection<LineSeries>());
            }
            int k = 0;
            for (int i = 0; i < allSeries.Count; i++)
            {
                LineSeries cur_ls = allSeries[i] as LineSeries;
                cur_ls.TrackerFormatString = "m/z: {2:0.000}\nIntensity: {4:0.00}%";
                // The handler captures cur_max_inten as a variable, not a value, so a click reads
                // whatever it holds at that time. After this method finishes, that is the absolute
                // base-peak intensity computed further down.
                cur_ls.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
                {
                    DataPoint dp = cur_ls.Points[1];
                    state_X.Text = dp.X.ToString("f5");
                    double inten = 0;
                    if (is_refresh)
                    {
                        inten = dp.Y * cur_max_inten / 100;
                    }
                    else
                    {
                        inten = dp.Y * selected_ms1.Max_inten_E / 100;
                    }
                    state_Y.Text = inten.ToString("E2");
                    // A left click fills the first m/z box while it still reads "NaN", otherwise
                    // the second box. It then recomputes, works out one_width from the MS1 axis
                    // pixel width, and redraws the spectrum.
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        if (ms1_mz1_txt.Text == "NaN")
                        {
                            ms1_mz1_txt.Text = state_X.Text;
                        }
                        else
                        {
                            ms1_mz2_txt.Text = state_X.Text;
                        }
                        compute_btn();
                        one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / ((int)Model1.Axes[1].ScreenMax.X - (int)Model1.Axes[1].ScreenMin.X);
                        ms1_draw_speedUp(one_width);
                    }
                };
                // k is not reset between series, so it only moves forward; the bucketing assumes
                // peaks arrive in ascending m/z order. A peak below the axis minimum leaves k at 0
                // and is skipped.
                double mass = cur_ls.Points[0].X;
                for (; k < divisions.Count && mass >= divisions[k]; k++) ;
                if (k > 0 && k < divisions.Count)
                {
                    temp_peak[k - 1].Add(cur_ls);
                }
                else if (k == divisions.Count)
                {
                    if (mass > Model1.Axes[1].ActualMaximum)
                    {
                        break;
                    }
                    temp_peak[k - 1].Add(cur_ls);
                }
            }
            Collection<Series> maxSeries = new Collection<Series>();
            // Each non-empty bucket keeps only its tallest stick; ties keep the earliest.
            // cur_max_inten ends up as the tallest kept height, a relative value.
            for (int i = 0; i < temp_peak.Count; i++)
            {
                if (temp_peak[i].Count > 0)
                {
                    double max_inten = temp_peak[i][0].Points[1].Y;
                    int max_index = 0;
                    for (int j = 1; j < temp_peak[i].Count; j++)
                    {
                        if (max_inten < temp_peak[i][j].Points[1].Y)
                        {
                            max_inten = temp_peak[i][j].Points[1].Y;
                            max_index = j;
                        }
                    }
                    maxSeries.Add(temp_peak[i][max_index]);
                    if (cur_max_inten < max_inten)
                    {
                        cur_max_inten = max_inten;
                    }
                }
            }
            //在圈定范围内选择峰值强度较高的峰进行展示
            Model1.Series.Clear(); foreach (Series kept in maxSeries) Model1.Series.Add(kept);
            // multiply rescales kept heights so the tallest visible peak reads 100: a top height
            // of 40 gives multiply 2.5. cur_max_inten then becomes absolute, so 40 with
            // Max_inten_E 1e6 gives 4e5. If no peak is in view it stays 0 and multiply is
            // infinite.
            multiply = 100 / cur_max_inten;
            cur_max_inten = cur_max_inten * selected_ms1.Max_inten_E / 100;
            // The header row starts 1% into the m/z range. left_x is kept in screen pixels so
            // measured text widths can be added, and is turned back into m/z only to place each
            // annotation.
            double left_x_base = Model1.Axes[1].ActualMinimum + 0.01 * (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum);
            double left_x = Model1.Axes[1].Transform(left_x_base);
            // Six key/value label pairs are placed left to right. Cases 4 and 5 fill in only when
            // the task has ratios; otherwise their text stays empty and measures zero width.
            for (int i = 0; i < 6; i++)
            {
                string key = "";
                string value = "";
                switch (i)
                {
                    case 0:
                        key = "Base Peak: ";
                        if ((bool)this.is_refresh.IsChecked)
                        {
                            value = cur_max_inten.ToString("E2") + "      ";
                        }
                        else
                        {
                            value = selected_ms1.Max_inten_E.ToString("E2") + "      ";
                        }
                        break;
                    case 1:
                        key = "Scan: ";
                        value = selected_ms1.Scan + "      ";
                        break;
                    case 2:
                        key = "Relative Scan: ";
                        if (selected_ms1.Scan_relative > 0)
                        {
                            // Positive relative scans get an explicit "+" sign; zero and negative
                            // values print as they are.
                            value = "+" + selected_ms1.Scan_relative + "      ";
                        }
                        else
                        {
                            value = selected_ms1.Scan_relative + "      ";
                        }
                        break;
                    case 3:
                        key = "Retention Time: ";
                        value = selected_ms1.Retention_Time.ToString("F2") + " sec      ";
                        break;
                    case 4:
                        if (task.has_ratio && selected_psm != null)
                        {
                            key = "Ratio: ";
                            value = selected_psm.Ratio.ToString("F2") + "      ";
                        }
                        break;
                    case 5:
                        if (task.has_ratio && selected_psm != null)
                        {
                            key = "Interference Score: ";
                            value = selected_psm.Sigma.ToString("F2") + "      ";
                        }
                        break;
                }
                TextAnnotation key_textAnnotation = new TextAnnotation();
                TextAnnotation value_textAnnotation = new TextAnnotation();
                key_textAnnotation.Font = Display_Detail_Help.font_type;
                value_textAnnotation.Font = key_textAnnotation.Font;
                key_textAnnotation.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                value_textAnnotation.TextHorizontalAlignment = key_textAnnotation.TextHorizontalAlignment;
                key_textAnnotation.FontSize = 12;
                value_textAnnotation.FontSize = key_textAnnotation.FontSize;
                key_textAnnotation.Stroke = OxyColors.Transparent;
                value_textAnnotation.Stroke = key_textAnnotation.Stroke;
                // All header labels use axis key Axes[3] at y = 0 and are bold 12-point text, so
                // they line up as one row.
                key_textAnnotation.YAxisKey = Model1.Axes[3].Key;
                value_textAnnotation.YAxisKey = key_textAnnotation.YAxisKey;
                key_textAnnotation.TextColor = Display_Detail_Help.title_color;
                value_textAnnotation.TextColor = Display_Detail_Help.value_color;
                key_textAnnotation.Text = key;
                value_textAnnotation.Text = value;
                key_textAnnotation.FontWeight = OxyPlot.FontWeights.Bold;
                value_textAnnotation.FontWeight = OxyPlot.FontWeights.Bold;
                key_textAnnotation.TextPosition = new DataPoint(Model1.Axes[1].InverseTransform(left_x), 0);
                // Each label's measured width, padded by the trailing spaces in its value, moves
                // the start of the next label.
                left_x += get_annotation_width(key_textAnnotation);
                value_textAnnotation.TextPosition = new DataPoint(Model1.Axes[1].InverseTransform(left_x), 0);
                left_x += get_annotation_width(value_textAnnotation);
                Model1.Annotations.Add(key_textAnnotation);
                Model1.Annotations.Add(value_textAnnotation);
            }
            // Observed isotope markers are drawn with the same multiply factor as the sticks. The
            // theoretical isotopes are always recomputed into Chrome_help, because
            // update_ms1_masserror reads them, but they are drawn only when the option is on.
            dis_help.get_actual_isotope(is_refresh, (bool)is_addCharge.IsChecked, multiply, Model1, selected_ms1, dis_help);
            this.Chrome_help = this.get_theory_iostope();
            if (is_theoreIso)
            {
                dis_help.display_eagle_eye(this.Chrome_help.theory_isotopes, selected_ms1, Model1, this);
            }


            if (is_secondArrow)
            {
                // is_first = true is the only case that adds ppm labels to the plot.
                this.update_ms1_masserror(true);
            }

            Model1.InvalidatePlot(true);

        }

        /// <summary>
        /// Scans the plot's series from the start and stops at the first one that is not a
        /// LineSeries, so only the leading peak sticks are searched. It returns the nearest stick
        /// m/z within 0.1 and sets index; otherwise it returns 0 and leaves index unchanged. For
        /// mass 500.25 with sticks at 500.20 and 500.40, it returns 500.20 (distance 0.05).
        /// </summary>
        private double get_nearest(double mass, ref int index)
        {
            double min = double.MaxValue;
            int min_index = -1;
            for (int i = 0; i < Model1.Series.Count; i++)
            {
                if (!(Model1.Series[i] is LineSeries))
                {
                    break;
                }
                LineSeries series = Model1.Series[i] as LineSeries;
                double cur_mass = series.Points[0].X;
                if (Math.Abs(cur_mass - mass) < min)
                {
                    min_index = i;
                    min = Math.Abs(cur_mass - mass);
                }
            }
            if (min_index != -1 && min <= 0.1)
            {
                LineSeries series = Model1.Series[min_index] as LineSeries;
                index = min_index;
                return series.Points[0].X;
            }
            return 0;
        }
        /// <summary>
        /// Searches every m/z of every theoretical isotope group for the one closest to mass. It
        /// returns that m/z if within 0.1, else 0; on a tie the first match wins.
        /// </summary>
        private double get_nearest(double mass, List<Theory_IOSTOPE> theory_iostope)
        {
            double min = double.MaxValue;
            int min_index = -1, min_mass_index = -1;
            for (int i = 0; i < theory_iostope.Count; i++)
            {
                for (int j = 0; j < theory_iostope[i].mz.Count; j++)
                {
                    if (Math.Abs(theory_iostope[i].mz[j] - mass) < min)
                    {
                        min_index = i;
                        min_mass_index = j;
                        min = Math.Abs(theory_iostope[i].mz[j] - mass);
                    }
                }
            }
            if (min_index != -1 && min_mass_index != -1 && min <= 0.1)
            {
                return theory_iostope[min_index].mz[min_mass_index];
            }
            return 0;
        }



        /// <summary>
        /// For each isotope group, finds the theoretical m/z at isotope position index. It labels
        /// the matching observed stick with its ppm error and fills ms_list[i] with the
        /// chromatogram points for that m/z. masses must hold at least one entry per theoretical
        /// isotope group.
        /// </summary>
        public void update_ms1_masserror(List<Theory_IOSTOPE> theory_iostope, int index, ref List<List<PEAK_MS1>> ms_list, bool is_first)
        {
            if (selected_psm == null)
            {
                return;
            }
            //1.获得输入的质量数
            int iostopes_num = theory_iostope.Count;
            // ms_list is replaced outright, so the caller's list is discarded and always ends with
            // one entry per isotope group.
            ms_list = new List<List<PEAK_MS1>>();
            for (int i = 0; i < iostopes_num; i++)
            {
                ms_list.Add(new List<PEAK_MS1>());
            }
            List<double> masses = new List<double>();
            // Which helper supplies the monoisotopic masses depends on the helper's type; the
            // second type takes them from the pLink label.
            if (dis_help.Psm_help is PSM_Help)
            {
                masses = psm_help.get_masses(iostopes_num);
            }
            else if (dis_help.Psm_help is PSM_Help_2)
            {
                psm_help_2 = dis_help.Psm_help as PSM_Help_2;
                masses = psm_help_2.get_masses(pLink_result.pLink_label);
            }
            // Successive isotope peaks are about 1.003 Da apart, divided by charge in m/z. Charge
            // 2 gives 0.5015, so index 3 moves a mass up by 1.5045.
            double off_mass = 1.003 / selected_psm.get_charge();
            //2.遍历每组同位素的质量数，获得距离横向箭头最近的峰，展示（比较箭头的色谱图和当前ms1图的峰）
            for (int i = 0; i < iostopes_num; i++)
            {
                double mass = masses[i] + off_mass * index;
                double in_mz = get_nearest(mass, theory_iostope);
                bool is_display = true;
                // Labels are shown only when a theoretical peak matched and lies inside the
                // visible m/z window.
                if (in_mz == 0 || in_mz < Model1.Axes[1].ActualMinimum || in_mz > Model1.Axes[1].ActualMaximum)
                {
                    is_display = false;
                }

                int peak_index = 0;
                // If nothing is within 0.1, real_mz is 0 and peak_index stays 0. The ppm value is
                // then meaningless and the label refers to series 0 (or sits at 95 when no peak is in
                // view), but it is only shown when is_display is set.
                double real_mz = this.get_nearest(in_mz, ref peak_index);


                // Error in ppm: an expected 500.000 observed at 500.002 gives (0.002 × 1e6) / 500
                // = 4.00 ppm.
                double delta_mass = (real_mz - in_mz) * 1000000 / in_mz;

                TextAnnotation delta_masserror = new OxyPlot.Annotations.TextAnnotation();
                delta_masserror.Text = delta_mass.ToString("F2") + "ppm";

                LineSeries real_series = Model1.Series.Count > peak_index ? Model1.Series[peak_index] as LineSeries : null;
                // The label sits 10 units above its stick, capped at 95 so it stays inside a 0–100
                // relative scale.
                double real_Y = real_series == null ? 95 : (real_series.Points[1].Y) + 10;
                if (real_Y >= 95)
                {
                    real_Y = 95;
                }
                delta_masserror.TextPosition = new DataPoint(real_mz, real_Y);
                delta_masserror.Stroke = OxyColors.Transparent;

                if (is_display)
                {
                    if (is_first)
                    {
                        Model1.Annotations.Add(delta_masserror);
                    }
                }
                // Chromatogram data is gathered for every group, displayed or not, so the
                // chromatogram has one trace per isotope group.
                ms_list[i] = this.get_List(in_mz);
            }
        }

        private void display_ms1_chrome(object sender, EventArgs e)
        {
            // Re-runs the mass-error update without adding labels; with animation on, each call
            // also moves to the next isotope position.
            this.update_ms1_masserror(false);
        }

        // 根据标红的点位，动态标红
        public void update_ms1_masserror(bool is_first = false)
        {
            // Needs the theoretical isotopes saved by the last MS1 redraw; before any redraw there
            // is nothing to trace.
            if (this.Chrome_help == null || Chrome_help.theory_isotopes == null || Chrome_help.theory_isotopes.Count == 0)
            {
                return;
            }
            //1.原始数据-**LC**
            List<Theory_IOSTOPE> theory_iostope = Chrome_help.theory_isotopes;
            List<List<PEAK_MS1>> ms_list = new List<List<PEAK_MS1>>();

            if (is_display_animation)
            {
                // In animation mode, each call moves to the next isotope position and wraps to 0
                // at all_index, cycling through positions on repeated calls.
                int index = Chrome_help.index + 1;
                if (index >= Chrome_help.all_index)
                {
                    index = 0;
                }
                Chrome_help.index = index;
                this.update_ms1_masserror(theory_iostope, Chrome_help.index, ref ms_list, is_first);
            }
            else
            {
                // Without animation, the position resets to 0 and up to two chromatograms are
                // built from the m/z text boxes. A box whose text is not a valid decimal leaves
                // its list empty.
                Chrome_help.index = 0;
                for (int i = 0; i < 2; i++)
                {
                    ms_list.Add(new List<PEAK_MS1>());
                }
                if (Config_Help.IsDecimalAllowed(ms1_mz1_txt.Text))
                {
                    double mz = Double.Parse(ms1_mz1_txt.Text);
                    ms_list[0] = this.get_List(mz);
                }
                if (Config_Help.IsDecimalAllowed(ms1_mz2_txt.Text))
                {
                    double mz2 = Double.Parse(ms1_mz2_txt.Text);
                    ms_list[1] = this.get_List(mz2);
                }
            }

            // The first list gives the scan span, so without points for it there is no
            // chromatogram. min/max use its first and last entries, which assumes get_List returns
            // points in scan order.
            if (ms_list[0].Count == 0)
            {
                return;
            }

            int min_scan = ms_list[0].First().scan;
            int max_scan = ms_list[0].Last().scan;
            //2.序列化为色谱图
            Display_Help dis_help = new Display_Help();
            dis_help.mainW = this;
            string title = selected_psm.get_rawname();
            int scan = selected_psm.get_scan();
            // Steps back from the PSM's scan to the nearest scan at or below it that has an MS1
            // entry for this raw file. This is the scan the chromatogram marks.
            while (ms1_scan_hash[(int)title_hash[title]][scan] == null)
            {
                scan--;
            }
            dis_help.display_chrom(ms_list, Model1, scan, min_scan, max_scan, Chrome_help.index);
        }

        /// <summary>
        /// 绘制一级谱图的时候，会导致图形变化，所以当下面的easy开启应该重绘一次
        /// </summary>
        public void window_sizeChg_Or_ZommPan_ms1()
        {
            if (Model1 == null)
            {
                return;
            }
            // one_width is m/z per screen pixel: a 600 m/z window across 1200 pixels gives 0.5.
            // When the MS1 axis is not set up and there is no MS2 model, one_width keeps its
            // previous value.
            if (Model1.Axes[1].Scale == 0 && Model2 != null)
            {
                one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / ((int)Model2.Axes[1].ScreenMax.X - (int)Model2.Axes[1].ScreenMin.X);
            }
            else if (Model1.Axes[1].Scale != 0)
            {
                one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / ((int)Model1.Axes[1].ScreenMax.X - (int)Model1.Axes[1].ScreenMin.X);
            }

            // The axis sets its own Scale (read-only in OxyPlot 2.2) when it is first drawn, which
            // marks it as initialised, so later calls use the MS1 plot's own pixel width.
            this.ms1_draw_speedUp(one_width);
        }

        /// <summary>
        /// 获取注释控件的像素长度
        /// </summary>
        /// <param name="txtAnnotation"></param>
        /// <returns></returns>
        private double get_annotation_width(TextAnnotation txtAnnotation)
        {
            // Measures the text at its font and size; trailing whitespace is counted so the
            // padding spaces in the value labels take room. The result is in WPF
            // device-independent units, added directly to the screen-space left_x.
            FormattedText ft = new FormattedText(txtAnnotation.Text, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface(txtAnnotation.Font), txtAnnotation.FontSize, Brushes.Black);
            return ft.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// 二级质谱图参数 -- 高级选项
        /// </summary>
        private void ms2_advance(object sender, RoutedEventArgs e)
        {
            if (Model2 == null)
            {
                return;
            }
            // Outside pLink mode a selected PSM is required. In pLink mode a null selection is
            // cast and passed to the dialogs.
            if (selected_psm == null && task_flag != "pLink")
            {
                MessageBox.Show(Message_Help.NULL_SELECT_PSM); return;
            }
            if (task_flag != "pLink")
            {
                // The dialog gets the selected PSM's position in all_psms, matched by Title, or -1
                // when no PSM has that title.
                int index = -1;
                for (int i = 0; i < all_psms.Count; i++)
                {
                    if (selected_psm.Title == all_psms[i].Title)
                    {
                        index = i;
                        break;
                    }
                }
                // Any previous advanced dialog is closed first, so only one stays open in the
                // non-pLink path.
                if (ms2_advance_dialog != null)
                {
                    ms2_advance_dialog.Close();
                }
                ms2_advance_dialog = new Ms2_advance(this, index);
                ms2_advance_dialog.Show();
            }
            else
            {
                // The pLink path opens two new windows on each call and keeps no reference to
                // them.
                pLink.Ms2_advance ms2_advance_dialog = new pLink.Ms2_advance(this, (pLink.PSM)selected_psm);
                ms2_advance_dialog.Show();
                pLink.PSMions pSMions = new pLink.PSMions(this, (pLink.PSM)selected_psm);
                pSMions.Show();
            }
        }

        /// <summary>
        /// 二级质谱图参数 -- 基本选项
        /// </summary>
        private void ms2_setting(object sender, RoutedEventArgs e)
        {
            if (Model2 == null)
            {
                return;
            }
            // Closes the previous settings dialog so only one instance is open.
            if (ms2_setting_dialog != null)
            {
                ms2_setting_dialog.Close();
            }
            ms2_setting_dialog = new Ms2_setting(this);
            ms2_setting_dialog.Show();
        }

        /// <summary>
        /// 获取当前系统时间
        /// </summary>
        /// <returns></returns>
        private string GetCurrentDateTime()
        {
            try
            {
                // Time only, 24-hour format; an empty string is returned if formatting throws.
                return DateTime.Now.ToString("HH:mm:ss");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 导出pdf
        /// </summary>
        private void exp_pdf(object sender, RoutedEventArgs e)
        {
            // The same timestamp goes into every file of one export, so a merged summary's parts
            // share one suffix.
            string cur_time = get_time();
            this.Cursor = Cursors.Wait;
            if (sender is Button)
            {
                Button btn = sender as Button;
                // Spectrum exports need a selected PSM; the summary exports do not.
                if ((btn == export_ms2_pdf_btn || btn == export_ms1_pdf_btn) && selected_psm == null)
                {
                    MessageBox.Show(Message_Help.MODEL_OPEN_WRONG);
                }
                else if (btn == export_ms2_pdf_btn)
                {
                    export_PDF(selected_psm.Title + "_" + cur_time + ".pdf", Model2);
                }
                else if (btn == export_ms1_pdf_btn)
                {
                    export_PDF(selected_psm.Title + "_MS1_" + cur_time + ".pdf", Model1);
                }
                else if (btn == export_summary_pdf_btn)
                {
                    // The FDR button is hidden while panels are captured so it does not appear in
                    // the PDF, then restored. The three sections are written without opening them
                    // and merged into one file.
                    this.fdr_btn.Visibility = Visibility.Collapsed;
                    List<string> fileNames = new List<string>();
                    fileNames.Add(this.export_summary_PDF("Summary_Result_" + cur_time + ".pdf", result_expander, false));
                    fileNames.Add(this.export_summary_PDF("Summary_Param_" + cur_time + ".pdf", param_expander, false));
                    fileNames.Add(this.export_summary_PDF("Summary_Graph_" + cur_time + ".pdf", graph_expander, false));
                    this.merge_PDF(fileNames, "Summary_");
                    this.fdr_btn.Visibility = Visibility.Visible;
                }
                else if (btn == export_result_pdf_btn)
                {
                    export_summary_PDF("Summary_Result_" + cur_time + ".pdf", result_expander);
                }
                else if (btn == export_param_pdf_btn)
                {
                    export_summary_PDF("Summary_Param_" + cur_time + ".pdf", param_expander);
                }
                else if (btn == export_graph_pdf_btn)
                {
                    this.fdr_btn.Visibility = Visibility.Collapsed;
                    export_summary_PDF("Summary_Graph_" + cur_time + ".pdf", graph_expander);
                    this.fdr_btn.Visibility = Visibility.Visible;
                }
            }
            else if (sender is MenuItem)
            {
                MenuItem mi = sender as MenuItem;
                if (mi == export_summary_PDF_mi)
                {
                    this.fdr_btn.Visibility = Visibility.Collapsed;
                    List<string> fileNames = new List<string>();
                    fileNames.Add(this.export_summary_PDF("Summary_Result_" + cur_time + ".pdf", result_expander, false));
                    fileNames.Add(this.export_summary_PDF("Summary_Param_" + cur_time + ".pdf", param_expander, false));
                    fileNames.Add(this.export_summary_PDF("Summary_Graph_" + cur_time + ".pdf", graph_expander, false));
                    this.merge_PDF(fileNames, "Summary_");
                    this.fdr_btn.Visibility = Visibility.Visible;
                }
                else if (mi == export_result_PDF_mi)
                {
                    export_summary_PDF("Result_" + cur_time + ".pdf", result_expander);
                }
                else if (mi == export_param_PDF_mi)
                {
                    export_summary_PDF("Param_" + cur_time + ".pdf", param_expander);
                }
                else if (mi == export_graph_PDF_mi)
                {
                    this.fdr_btn.Visibility = Visibility.Collapsed;
                    export_summary_PDF("Graph_" + cur_time + ".pdf", graph_expander);
                    this.fdr_btn.Visibility = Visibility.Visible;
                }
            }
            // Resetting the cursor to null restores the default cursor.
            this.Cursor = null;
        }

        #region 快捷键
        /// <summary>
        /// Keyboard-shortcut handlers; each opens its PDF as soon as it is written.
        /// </summary>
        private void exp_pdf_Command_Summary(object sender, ExecutedRoutedEventArgs e)
        {
            string cur_time = get_time();
            export_summary_PDF("Summary_" + cur_time + ".pdf", all_summary);
        }
        private string get_time()
        {
            // The current date-time in the current culture's format, with ':', '/' and spaces
            // turned into '_' so the string can be used inside a file name.
            string cur_time = DateTime.Now.ToString();
            cur_time = cur_time.Replace(':', '_');
            cur_time = cur_time.Replace('/', '_');
            cur_time = cur_time.Replace(' ', '_');
            return cur_time;
        }
        private void exp_pdf_Command_Result(object sender, ExecutedRoutedEventArgs e)
        {
            string cur_time = get_time();
            export_summary_PDF("Summary_Result_" + cur_time + ".pdf", result_expander);
        }

        private void exp_pdf_Command_Param(object sender, ExecutedRoutedEventArgs e)
        {
            string cur_time = get_time();
            export_summary_PDF("Summary_Param_" + cur_time + ".pdf", param_expander);
        }

        private void exp_pdf_Command_Graph(object sender, ExecutedRoutedEventArgs e)
        {
            string cur_time = get_time();
            export_summary_PDF("Summary_Graph_" + cur_time + ".pdf", graph_expander);
        }
        #endregion

        /// <summary>
        /// Renders the visual into an in-memory XPS package, converts that to PDF in the result
        /// folder's temporary subfolder, and returns the full path. On any exception it shows the
        /// error and returns "".
        /// </summary>
        private string export_summary_PDF(string fileName, Visual visual, bool is_open = true)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                // The package must be closed before PdfSharp.Xps reads the stream, so the XPS is
                // complete when it is converted.
                Package package = Package.Open(stream, System.IO.FileMode.Create);
                System.Windows.Xps.Packaging.XpsDocument doc = new System.Windows.Xps.Packaging.XpsDocument(package);
                XpsDocumentWriter writer = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(doc);
                writer.Write(visual);
                doc.Close();
                package.Close();
                PdfSharp.Xps.XpsModel.XpsDocument xpsm = PdfSharp.Xps.XpsModel.XpsDocument.Open(stream);
                string tmp_path = task.folder_result_path + File_Help.pBuild_tmp_file;
                if (!Directory.Exists(tmp_path))
                {
                    Directory.CreateDirectory(tmp_path);
                }
                // Joined with a backslash, so the path uses Windows form.
                fileName = tmp_path + "\\" + fileName;
                XpsConverter.Convert(xpsm, fileName, 0);
                if (is_open)
                {
                    // Opens the PDF with the shell's default handler for .pdf files.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
                return fileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Message_Help.PDF_OPEN_WRONG + "\r\n" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// 导出 PDF
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="model"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="is_open_file"></param>
        private string export_PDF(string fileName, PlotModel model, double width = 0, double height = 0, bool is_open_file = true)
        {
            if (model == null)
            {
                MessageBox.Show(Message_Help.MODEL_OPEN_WRONG);
                return "";
            }
            try
            {
                string tmp_dir = "";
                // With no task loaded the folder is "pLink_tmp", a relative path resolved against
                // the working directory.
                if (task != null)
                {
                    tmp_dir = task.folder_result_path + File_Help.pBuild_tmp_file;
                }
                else
                {
                    tmp_dir = "pLink_tmp";
                }
                if (!Directory.Exists(tmp_dir))
                {
                    Directory.CreateDirectory(tmp_dir);
                }
                fileName = tmp_dir + "\\" + fileName;
                using (Stream stream = File.Create(fileName))
                {
                    // A width or height of 0 means the plot area's current size is used, so the
                    // PDF matches what is shown.
                    if (width == 0)
                    {
                        width = model.PlotArea.Width;
                    }
                    if (height == 0)
                    {
                        height = model.PlotArea.Height;
                    }
                    PdfExporter.Export(model, stream, width, height);
                }

                if (is_open_file)
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
                return fileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Message_Help.PDF_OPEN_WRONG + "\r\n" + ex.ToString());
                return "";
            }
        }
    }
}
