/*
 * Builds the statistics summary charts from the loaded PSM list and the summary_result_information
 * totals. read_Mass_Error groups PSMs by the raw-file key in title_hash, keeping target and decoy
 * mass errors and -log10 scores per file. display turns those groups into Da and PPM box plots and
 * a score histogram, then gives the summary lists to Display_Help for the remaining charts and the
 * FDR chart. The FDR controls in fdr_btn move the chart's threshold line through update_FDR_Line,
 * or start backgroundWorker_fdr with a new Config_Help.fdr_value. initial_Summary runs the
 * read-then-display sequence, and read_Summary_Quant computes trimmed log2 ratio statistics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System.Windows.Documents;
namespace pBuild
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region displayfucntion
        /// <summary>
        /// Returns one MassError_Raw per title_hash entry, addressed by the integer that title_hash
        /// stores for a raw-file key. Any exception ends the filling and returns the partly filled
        /// list, so callers get no error signal.
        /// </summary>
        private List<MassError_Raw> read_Mass_Error()
        {
            List<MassError_Raw> mass_error_raw_list = new List<MassError_Raw>();
            try
            {
                // The list is pre-sized to title_hash.Count so stored indices can address it
                // directly; an index at or beyond that size is skipped further down.
                for (int i = 0; i < title_hash.Count; i++)
                {
                    mass_error_raw_list.Add(new MassError_Raw());
                }
                for (int m = 0; m < psms.Count; m++)
                {
                    // The key is the PSM title up to its first '.', so every PSM from the same raw
                    // file lands in the same entry; a null lookup result skips the PSM.
                    if (title_hash[psms[m].Title.Split('.')[0]] != null)
                    {
                        int title_index = (int)title_hash[psms[m].Title.Split('.')[0]];
                        if (title_index >= mass_error_raw_list.Count)
                        {
                            continue;
                        }
                        // Signed error in parts per million of the theoretical mass, e.g.
                        // Delta_mass 0.002 Da on 1000 Da gives 2 ppm; the Max fields below keep
                        // absolute values.
                        double ppm = psms[m].Delta_mass * 1000000 / psms[m].Theory_sq_mass;
                        // The sign flip makes smaller raw scores larger; a raw score of 1e-5 gives
                        // 5, and a raw score of 0 gives positive infinity.
                        double score = -Math.Log10(psms[m].Score);
                        if (mass_error_raw_list[title_index].Max_MassError_Da < Math.Abs(psms[m].Delta_mass))
                        {
                            mass_error_raw_list[title_index].Max_MassError_Da = Math.Abs(psms[m].Delta_mass);
                        }
                        if (mass_error_raw_list[title_index].Max_MassError_PPM < Math.Abs(ppm))
                        {
                            mass_error_raw_list[title_index].Max_MassError_PPM = Math.Abs(ppm);
                        }
                        if (mass_error_raw_list[title_index].Max_Score < score)
                        {
                            mass_error_raw_list[title_index].Max_Score = score;
                        }
                        if (psms[m].Is_target_flag)
                        {
                            // The PSM index m is stored with each point, so a plotted point can be
                            // traced back to psms[m].
                            mass_error_raw_list[title_index].Target_MassError_Scores.Add(new MassError_Simple(psms[m].Delta_mass, ppm, score, m));
                        }
                        else
                        {
                            mass_error_raw_list[title_index].Decoy_MassError_Scores.Add(new MassError_Simple(psms[m].Delta_mass, ppm, score, m));
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return mass_error_raw_list;
        }
        /// <summary>
        /// Does nothing without a task or while backgroundWorker is busy; otherwise rebuilds every
        /// summary chart model and, on the first call only, the FDR controls.
        /// </summary>
        private void display()
        {
            if (task == null)
            {
                return;
            }
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return;
                }
            }
            List<MassError_Raw> mass_error_raw_list = read_Mass_Error();
            #region displaymasserror
            // Files without target PSMs are left out of the box-plot list, so its positions can
            // differ from mass_error_raw_list indices; the full list and scans go to Display_Help
            // as well.
            List<BoxPlot_Help> display_masserror_da = new List<BoxPlot_Help>();
            List<Scan_Raw> scans = read_Scan_Mass_Error();
            for (int i = 0; i < mass_error_raw_list.Count; i++)
            {
                List<double> mass_error = mass_error_raw_list[i].get_target_da();
                if (mass_error.Count == 0)
                {
                    continue;
                }
                display_masserror_da.Add(BoxPlot_Help.parse_boxplot(mass_error));
            }
            dis_help = new Display_Help(display_masserror_da, mass_error_raw_list, scans, this);
            Model_MassError_Da = dis_help.display_boxplot("Da");
            // The same variable is reused for the PPM box plots, built the same way from
            // get_target_ppm.
            display_masserror_da = new List<BoxPlot_Help>();
            for (int i = 0; i < mass_error_raw_list.Count; i++)
            {
                List<double> mass_error = mass_error_raw_list[i].get_target_ppm();
                if (mass_error.Count == 0)
                {
                    continue;
                }
                display_masserror_da.Add(BoxPlot_Help.parse_boxplot(mass_error));
            }
            dis_help = new Display_Help(display_masserror_da, mass_error_raw_list, scans, this);
            Model_MassError_PPM = dis_help.display_boxplot("PPM");
            #endregion
            #region display_score
            List<double> x_score_target = new List<double>();
            List<double> x_score_decoy = new List<double>();
            double score_max = 0;
            for (int i = 0; i < mass_error_raw_list.Count; i++)
            {
                MassError_Raw mass_error_raw_obj = mass_error_raw_list[i];
                for (int j = 0; j < mass_error_raw_obj.Target_MassError_Scores.Count; j++)
                {
                    x_score_target.Add(mass_error_raw_obj.Target_MassError_Scores[j].Score);
                    if (score_max < mass_error_raw_obj.Target_MassError_Scores[j].Score && !double.IsInfinity(mass_error_raw_obj.Target_MassError_Scores[j].Score))
                    {
                        score_max = mass_error_raw_obj.Target_MassError_Scores[j].Score;
                    }
                }
                for (int j = 0; j < mass_error_raw_obj.Decoy_MassError_Scores.Count; j++)
                {
                    x_score_decoy.Add(mass_error_raw_obj.Decoy_MassError_Scores[j].Score);
                    if (score_max < mass_error_raw_obj.Decoy_MassError_Scores[j].Score && !double.IsInfinity(mass_error_raw_obj.Decoy_MassError_Scores[j].Score))
                    {
                        score_max = mass_error_raw_obj.Decoy_MassError_Scores[j].Score;
                    }
                }
            }
            // Spreads the range 0..score_max over 50 grid points, 49 intervals. For example,
            // score_max 9.8 gives an interval of 0.2. An infinite score (a raw score of 0) does not
            // widen the range, and falls past the last grid point below.
            double score_interval = score_max / (50 - 1);
            List<double> score_x = new List<double>();
            List<int> n_target_spectra = new List<int>();
            List<int> n_decoy_spectra = new List<int>();
            // With no positive finite score, no grid point is made, so every bin test below fails
            // and the histogram stays empty. Repeated floating-point addition can leave the last
            // point just short of score_max.
            for (double i = 0; (score_max > 0 && i <= score_max); i += score_interval)
            {
                score_x.Add(i);
                n_target_spectra.Add(0);
                n_decoy_spectra.Add(0);
            }
            for (int i = 0; i < x_score_target.Count; i++)
            {
                // Casting to int truncates toward zero, so with an interval of 0.2 a score of 0.39
                // goes to bin 1 and a score of exactly score_max to the last bin.
                int x = (int)(x_score_target[i] / score_interval);
                if (x < n_target_spectra.Count)
                {
                    n_target_spectra[x]++;
                }
            }
            for (int i = 0; i < x_score_decoy.Count; i++)
            {
                int x = (int)(x_score_decoy[i] / score_interval);
                if (x < n_decoy_spectra.Count)
                {
                    n_decoy_spectra[x]++;
                }
            }
            // The largest count in either series, passed to Display_Help with both.
            int max_spectra = 0;
            for (int i = 0; i < n_target_spectra.Count; i++)
            {
                if (max_spectra < n_target_spectra[i])
                {
                    max_spectra = n_target_spectra[i];
                }
            }
            for (int i = 0; i < n_decoy_spectra.Count; i++)
            {
                if (max_spectra < n_decoy_spectra[i])
                {
                    max_spectra = n_decoy_spectra[i];
                }
            }
            dis_help = new Display_Help(score_x, n_target_spectra, n_decoy_spectra, max_spectra);
            Model_Score = dis_help.display_score();
            #endregion
            #region display_mixed_spectra
            List<Mixed_Spectra> mixed_sp = new List<Mixed_Spectra>();
            // Copies the mixed-spectra entries into a new list for Display_Help.
            for (int i = 0; i < summary_result_information.mixed_spectra.Count; i++)
            {
                mixed_sp.Add(summary_result_information.mixed_spectra[i]);
            }
            dis_help = new Display_Help(mixed_sp, this);
            Model_Mixed_Spectra = dis_help.display_mixed_spectra();
            #endregion
            #region display_specific
            // The order is Specific, C-terminal specific, N-terminal specific, then non-specific.
            List<double> specific_value = new List<double>();
            specific_value.Add(summary_result_information.Specific);
            specific_value.Add(summary_result_information.C_term_specific);
            specific_value.Add(summary_result_information.N_term_specific);
            specific_value.Add(summary_result_information.Non_specific);
            dis_help = new Display_Help(specific_value, this);
            Model_Specific = dis_help.display_specific();
            #endregion
            #region display_modification
            List<Identification_Modification> display_modif = new List<Identification_Modification>();
            // Only the first ten modifications, in their stored order, are charted.
            for (int i = 0; i < 10 && i < summary_result_information.modifications.Count; i++)
            {
                display_modif.Add(summary_result_information.modifications[i]);
            }
            dis_help = new Display_Help(display_modif, this);
            Model_Modification = dis_help.display_modification();
            #endregion
            #region display_length;
            dis_help = new Display_Help(summary_result_information.length_distribution, this);
            Model_Length = dis_help.display_length();
            #endregion
            #region display_missed_cleavage
            dis_help = new Display_Help(summary_result_information.missed_cleavage_distribution, this);
            Model_Missed_Cleavage = dis_help.display_missed_cleavage();
            #endregion
            #region display Raw rate
            dis_help = new Display_Help(summary_result_information.raw_rates, this);
            Model_RawRate = dis_help.display_raw_rate();
            // With ten or more raw files the raw-rate chart takes both columns, and the
            // quantification chart moves to the row below it, into column 0.
            if (summary_result_information.raw_rates.Count >= 10)
            {
                summary_raw_rate_grid.SetValue(Grid.ColumnSpanProperty, 2);
                summary_quantification_grid.SetValue(Grid.RowProperty, (int)summary_raw_rate_grid.GetValue(Grid.RowProperty) + 1);
                summary_quantification_grid.SetValue(Grid.ColumnProperty, 0);
            }
            #endregion
            #region display_quantification
            // Histogram of ratios on a log2 scale from -10 to 10 in 40 steps of 0.5, giving 41
            // points. read_Ratio receives the linear bounds 2^-10 and 2^10.
            List<double> x_patio = new List<double>();
            List<int> n_ratio = new List<int>();
            double start = -10;
            double end = 10;
            List<double> ratios = read_Ratio(Math.Pow(2, start), Math.Pow(2, end));
            // With no ratios, Model_Quantification is not reassigned and keeps its earlier model.
            if (ratios.Count != 0)
            {
                ratios.Sort();
                double interval = (end - start) / 40;
                for (double i = start; i <= end; i += interval)
                {
                    x_patio.Add(i);
                    n_ratio.Add(0);
                }
                for (int i = 0; i < ratios.Count; i++)
                {
                    // A value of 1.3 gives (1.3 + 10) / 0.5 = 22.6, truncated to bin 22, whose x
                    // is 1.0.
                    int x = (int)((ratios[i] - start) / interval);
                    if (x < n_ratio.Count)
                    {
                        n_ratio[x]++;
                    }
                }
                int max_ratio = 0;
                for (int i = 0; i < n_ratio.Count; i++)
                {
                    if (max_ratio < n_ratio[i])
                    {
                        max_ratio = n_ratio[i];
                    }
                }
                dis_help = new Display_Help(x_patio, n_ratio, max_ratio);
                Model_Quantification = dis_help.display_quantification();
            }
            #endregion
            // get_FDR_bin supplies the bins, and the chart is drawn with the current
            // Config_Help.fdr_value as the starting threshold.
            int[] scores_bin = get_FDR_bin();
            dis_help = new Display_Help(scores_bin);
            Model_FDR = dis_help.display_FDR(Config_Help.fdr_value);
            // Each display call builds a new Model_FDR, so this handler is attached to the new
            // model's last annotation every time. On mouse-up it writes the line's Y as a
            // percentage into the TextBox added fourth to fdr_btn and shrinks the line's stroke
            // and font.
            LineAnnotation fdr_line = Model_FDR.Annotations.Last() as LineAnnotation;
            fdr_line.MouseUp += (s, e) =>
            {
                TextBox tb = (this.fdr_btn.Children[this.fdr_btn.Children.Count - 2] as TextBox);
                tb.Text = fdr_line.Y.ToString("P2");
                fdr_line.StrokeThickness /= 3;
                fdr_line.FontSize -= 4;
                Model_FDR.InvalidatePlot(false);
                e.Handled = true;
            };
            // The buttons and the TextBox are created only on the first call. Their handlers keep
            // the textbox and filter_btn from that call, and update_FDR_Line always reads the
            // current Model_FDR.
            if (this.fdr_btn.Children.Count != 0)
            {
                return;
            }
            TextBox textbox = null;
            // Three preset buttons. A click parses the text before '%', e.g. "2.00%" gives 0.02,
            // moves the line with update_FDR_Line and copies the label into the TextBox; it does
            // not rerun the filtering.
            for (int i = 0; i < 3; i++)
            {
                Button btn = new Button();
                switch (i)
                {
                    case 0: btn.Content = "1.00%"; break;
                    case 1: btn.Content = "2.00%"; break;
                    case 2: btn.Content = "5.00%"; break;
                }
                btn.Margin = new Thickness(10);
                btn.Click += (s, e) =>
                {
                    string[] para = ((string)btn.Content).Split('%');
                    double fdr_value = double.Parse(para[0]) * 0.01;
                    update_FDR_Line(fdr_value);
                    // The lambda captures the variable, not its value, so the TextBox assigned
                    // after this loop is visible to every later click.
                    if (textbox != null)
                    {
                        textbox.Text = (string)btn.Content;
                    }
                };
                this.fdr_btn.Children.Add(btn);
            }
            textbox = new TextBox();
            textbox.Text = Config_Help.fdr_value.ToString("P2");
            textbox.Margin = new Thickness(10);
            // Clicking selects the number before '%', so typing replaces the value but keeps the
            // percent sign.
            textbox.PreviewMouseLeftButtonUp += (s, e) =>
            {
                int index = textbox.Text.IndexOf('%');
                if (index != -1)
                {
                    textbox.Select(0, index);
                }
            };
            Button filter_btn = new Button();
            // filter_btn is declared before this handler so the handler can disable it.
            textbox.KeyDown += (s, e) =>
            {
                // Enter does the same as the Filter button. The text must contain exactly one '%',
                // e.g. "1.5%" splits into two parts and gives 0.015, while "1.5" is rejected with
                // a message.
                if (e.Key == Key.Return)
                {
                    string[] para = textbox.Text.Split('%');
                    if (para.Length == 2)
                    {
                        try
                        {
                            // The new value is stored in Config_Help.fdr_value before the worker
                            // starts and is also passed to it. The button stays disabled and the
                            // cursor waits until code outside this method resets them.
                            this.other_psms_cbx.IsChecked = false;
                            filter_btn.IsEnabled = false;
                            double fdr_value = double.Parse(para[0]) * 0.01;
                            Config_Help.fdr_value = fdr_value;
                            this.progressBar.Value = 0;
                            this.progressBar.Visibility = Visibility.Visible;
                            protein_panel = null;
                            this.Cursor = Cursors.Wait;
                            backgroundWorker_fdr.RunWorkerAsync(Config_Help.fdr_value);
                        }
                        catch (System.Exception ex)
                        {
                            filter_btn.IsEnabled = true;
                            MessageBox.Show(Message_Help.FDR_BE_NUMBER + "\r\n" + ex.ToString());
                        }
                    }
                    else
                    {
                        MessageBox.Show(Message_Help.FDR_END_BY_PERCENT);
                    }
                }
            };
            fdr_btn.Children.Add(textbox);
            filter_btn.Content = "  Filter  ";
            filter_btn.Margin = new Thickness(20);
            // Same steps as the Enter key in the TextBox: parse the percent, store it, reset the
            // checkbox, panel and progress bar, then start backgroundWorker_fdr.
            filter_btn.Click += (s, e) =>
            {
                string[] para = textbox.Text.Split('%');
                if (para.Length == 2)
                {
                    try
                    {
                        this.other_psms_cbx.IsChecked = false;
                        filter_btn.IsEnabled = false;
                        double fdr_value = double.Parse(para[0]) * 0.01;
                        Config_Help.fdr_value = fdr_value;
                        this.progressBar.Value = 0;
                        this.progressBar.Visibility = Visibility.Visible;
                        protein_panel = null;
                        this.Cursor = Cursors.Wait;
                        backgroundWorker_fdr.RunWorkerAsync(Config_Help.fdr_value);
                    }
                    catch (System.Exception ex)
                    {
                        filter_btn.IsEnabled = true;
                        MessageBox.Show(Message_Help.FDR_BE_NUMBER + "\r\n" + ex.ToString());
                    }
                }
                else
                {
                    MessageBox.Show(Message_Help.FDR_END_BY_PERCENT);
                }
            };
            fdr_btn.Children.Add(filter_btn);
        }
        //Change FDR line
        private void update_FDR_Line(double fdr_ratio)
        {
            // Moves the first annotation of the FDR chart to the given ratio and relabels it with
            // the matching series point. Up to 4.5% the label sits below the line, above 4.5%
            // above it.
            LineAnnotation fdr_ratio_line = (LineAnnotation)Model_FDR.Annotations[0];
            if (fdr_ratio <= 0.045)
            {
                fdr_ratio_line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
            }
            else
            {
                fdr_ratio_line.TextVerticalAlignment = OxyPlot.VerticalAlignment.Top;
            }
            LineSeries lineseries = (LineSeries)Model_FDR.Series[0];
            fdr_ratio_line.Y = fdr_ratio;
            // The series is indexed as if its points were 0.0001 apart, and subtracting half a
            // step then adding one rounds to the nearest step. For example, 0.01 gives 99.5,
            // truncated to 99, plus 1 is 100. The result is clamped to the series range.
            int index = (int)((fdr_ratio_line.Y - 0.00005) / 0.0001) + 1;
            if (index < 0)
            {
                index = 0;
            }
            if (index >= lineseries.Points.Count)
            {
                index = lineseries.Points.Count - 1;
            }
            // The label reads the percentage, a colon, then the X value of that point formatted
            // with thousands separators and no decimals.
            fdr_ratio_line.Text = fdr_ratio_line.Y.ToString("P2") + ":" + lineseries.Points[index].X.ToString("N0");
            Model_FDR.InvalidatePlot(true);
        }
        //Initial Statistics
        private void initial_Summary()
        {
            // Clears the PSM selection, reads the summary with an empty argument and redraws the
            // charts. Exceptions are shown in a message box.
            try
            {
                this.selected_psm = null;
                read_summary_txt("");
                display();
                // backgroundWorker_cand is started at most once. The flag is set even when the
                // worker is null, so a worker created later is not started here.
                if (!backgroudWorker_cand_flag)
                {
                    if (this.backgroundWorker_cand != null)
                    {
                        backgroundWorker_cand.RunWorkerAsync();
                    }
                    backgroudWorker_cand_flag = true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
        }
        //Compute the quantification parameters
        private void read_Summary_Quant(ref Summary_Result_Information summary_result_information)
        {
            // Fills NaN_number, Mean, Median and Standard_Deviation of the referenced summary from
            // target, non-contaminant PSM ratios on a log2 scale, computed as log10(r) / log10(2).
            // A ratio of 0 becomes negative infinity and falls in the low trimmed tail.
            if (psms.Count == 0)
            {
                return;
            }
            List<double> log2_ratio = new List<double>();
            for (int i = 0; i < psms.Count; i++)
            {
                if (psms[i].Is_target_flag)
                {
                    if (psms[i].is_Contaminant())
                    {
                        continue;
                    }
                    log2_ratio.Add(Math.Log10(psms[i].Ratio) / Math.Log10(2));
                }
            }
            // With no target PSM left there is nothing to summarise, as with no PSM at all.
            if (log2_ratio.Count == 0)
            {
                return;
            }
            log2_ratio.Sort();
            int start_position = 0;
            // After sorting, values at or below log2(0.001), about -9.97, are skipped from the
            // front, and values at or above log2(1024) = 10 from the back.
            for (; start_position < log2_ratio.Count && log2_ratio[start_position] <= Math.Log10(0.001) / Math.Log10(2); start_position++)
            {
            }
            int end_position = log2_ratio.Count - 1;
            for (; end_position >= 0 && log2_ratio[end_position] >= Math.Log10(1024) / Math.Log10(2); end_position--)
            {
            }
            // Counts both trimmed tails together, e.g. 30 of 1000 values gives "3.00% (30/1,000)".
            int bad_data = log2_ratio.Count - (end_position - start_position + 1);
            double value = ((double)(bad_data)) / log2_ratio.Count;
            summary_result_information.NaN_number = value.ToString("P2") + " (" + bad_data.ToString("N0") + "/" + log2_ratio.Count.ToString("N0") + ")";
            double mean = 0;
            double error = 0;
            for (int i = start_position; i <= end_position; i++)
            {
                mean += log2_ratio[i];
            }
            // If every ratio is trimmed, end_position - start_position + 1 is 0 and the mean becomes
            // NaN.
            mean /= (end_position - start_position + 1);
            // Averaging in log2 and raising 2 to the result gives the geometric mean of the kept
            // ratios.
            summary_result_information.Mean = Math.Pow(2, mean);
            // Takes the middle index of the kept range, the lower middle for an even count, e.g.
            // positions 2..7 give index 4. The value is transformed back to a ratio.
            summary_result_information.Median = Math.Pow(2, log2_ratio[(start_position + end_position) / 2]);
            for (int i = start_position; i <= end_position; i++)
            {
                error += (log2_ratio[i] - mean) * (log2_ratio[i] - mean);
            }
            // Population standard deviation (divided by n) of the kept log2 values. Unlike Mean
            // and Median, it is left on the log2 scale.
            error = Math.Sqrt(error / (end_position - start_position + 1));
            summary_result_information.Standard_Deviation = error;
        }
        #endregion
    }
}
