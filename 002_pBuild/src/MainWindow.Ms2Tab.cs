/*
 * Post-processes OxyPlot SVG exports and copies chart panels to the clipboard as WMF images.
 * export_svg writes the plot model to a fixed intermediate file. convert_svg then rewrites that
 * file line by line into a timestamped copy, nudging the vertical position of peak-label text and
 * blanking white elements. The intermediate is deleted and the result opened with iexplore.exe.
 * exp_clipboard routes button clicks, menu clicks and commands to the right border element.
 * chk_click recomputes the MS1 axis's data-units-per-pixel and redraws through ms1_draw_speedUp.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace pBuild
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Streams old_file_name into new_file_name one line at a time and writes exactly one
        /// output line per input line, so line order and count are preserved. Only text elements
        /// whose opening tag has dominant-baseline="baseline" get their translate y changed, and
        /// match_line_height carries state from earlier lines to later ones.
        /// </summary>
        private void convert_svg(string old_file_name, string new_file_name)
        {
            using StreamReader sr = new StreamReader(old_file_name);
            using StreamWriter sw = new StreamWriter(new_file_name);
            // Holds the y of the most recent label ending in '+'. It starts at 0, so before any
            // such label every positive integer label counts as lower and moves up by 5.
            double match_line_height = 0;
            while (!sr.EndOfStream)
            {
                // Output lines are trimmed too, so indentation is lost. Splitting on angle
                // brackets makes items[0] the tag body and items[1] the text between tags; for
                // example "<text ... translate(120.5,300)\">b</text>" gives "text ...", "b",
                // "/text".
                string line = sr.ReadLine().Trim();
                string tmp_line = line;
                string[] items = line.Split(new char[] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 1 && items[0].StartsWith("text") && items[0].Contains("dominant-baseline=\"baseline\""))
                {
                    // A single capital letter label is moved up by 5 units. This test runs first,
                    // so such a label never reaches the later branches.
                    if (items[1].Length == 1 && items[1][0] >= 'A' && items[1][0] <= 'Z')
                    {
                        // Takes the text between "translate(" and the next ')' as "x,y" and parses
                        // y invariantly. The y is lowered by 5, so "120.5,300" becomes
                        // "120.5,295.0000", and that text is replaced in the line.
                        int idx = items[0].IndexOf("translate(");
                        int tmp_index = idx + "translate(".Length;
                        string tmp2 = items[0].Substring(tmp_index);
                        int tmp3_index = tmp2.IndexOf(')');
                        string str = tmp2.Substring(0, tmp3_index);
                        string[] tmp = str.Split(new char[] { ',' });
                        double label_y = double.Parse(tmp[1], CultureInfo.InvariantCulture);
                        label_y = label_y - 5;
                        string str2 = tmp[0] + "," + label_y.ToString("F4", CultureInfo.InvariantCulture);
                        tmp_line = line.Replace(str, str2);
                    }
                    else if (items[1].Last() == '+') //record charge positive line 
                    {
                        int idx = items[0].IndexOf("translate(");
                        int tmp_index = idx + "translate(".Length;
                        string tmp2 = items[0].Substring(tmp_index);
                        int tmp3_index = tmp2.IndexOf(')');
                        string str = tmp2.Substring(0, tmp3_index);
                        string[] tmp = str.Split(new char[] { ',' });
                        // Only records the y of a '+' label and leaves its line unchanged; later
                        // integer labels are compared against it.
                        match_line_height = double.Parse(tmp[1], CultureInfo.InvariantCulture);
                    }
                    else if (Config_Help.IsIntegerAllowed(items[1]))
                    {
                        int idx = items[0].IndexOf("translate(");
                        int tmp_index = idx + "translate(".Length;
                        string tmp2 = items[0].Substring(tmp_index);
                        int tmp3_index = tmp2.IndexOf(')');
                        string str = tmp2.Substring(0, tmp3_index);
                        string[] tmp = str.Split(new char[] { ',' });
                        double label_y = double.Parse(tmp[1], CultureInfo.InvariantCulture);
                        // SVG y grows downward, so a larger y means the label sits below the
                        // recorded '+' line and moves 5; others move 3. Example: with 80 recorded,
                        // y 100 becomes 95.0000 and y 60 becomes 57.0000.
                        if (label_y > match_line_height)
                        {
                            label_y = label_y - 5;
                            string str2 = tmp[0] + "," + label_y.ToString("F4", CultureInfo.InvariantCulture);
                            tmp_line = line.Replace(str, str2);
                        }
                        else
                        {
                            label_y = label_y - 3;
                            string str3 = tmp[0] + "," + label_y.ToString("F4", CultureInfo.InvariantCulture);
                            tmp_line = line.Replace(str, str3);
                        }
                    }
                    else if (items[1] == "b")
                    {
                        // The "b" and "y" labels are reached only when the text is not a single
                        // capital, does not end in '+' and fails Config_Help.IsIntegerAllowed. "b"
                        // moves up 5 and "y" moves up 3.
                        int idx = items[0].IndexOf("translate(");
                        int tmp_index = idx + "translate(".Length;
                        string tmp2 = items[0].Substring(tmp_index);
                        int tmp3_index = tmp2.IndexOf(')');
                        string str = tmp2.Substring(0, tmp3_index);
                        string[] tmp = str.Split(new char[] { ',' });
                        double label_y = double.Parse(tmp[1], CultureInfo.InvariantCulture);
                        label_y = label_y - 5;
                        string str2 = tmp[0] + "," + label_y.ToString("F4", CultureInfo.InvariantCulture);
                        tmp_line = line.Replace(str, str2);
                    }
                    else if (items[1] == "y")
                    {
                        int idx = items[0].IndexOf("translate(");
                        int tmp_index = idx + "translate(".Length;
                        string tmp2 = items[0].Substring(tmp_index);
                        int tmp3_index = tmp2.IndexOf(')');
                        string str = tmp2.Substring(0, tmp3_index);
                        string[] tmp = str.Split(new char[] { ',' });
                        double label_y = double.Parse(tmp[1], CultureInfo.InvariantCulture);
                        label_y = label_y - 3;
                        string str2 = tmp[0] + "," + label_y.ToString("F4", CultureInfo.InvariantCulture);
                        tmp_line = line.Replace(str, str2);
                    }
                }
                else if (items.Length > 1 && items[0].Contains("rgb(255,255,255)"))//drop white elements
                {
                    // Non-baseline elements whose tag contains white fill or stroke become empty
                    // lines instead of being dropped. Single-item lines are kept as they are.
                    tmp_line = "";
                }
                sw.WriteLine(tmp_line);
            }
            sr.Close();
            sw.Flush();
            sw.Close();
        }
        /// <summary>
        /// Does nothing until Model1 exists. Only the is_switch checkbox changes
        /// is_display_animation, but every checkbox triggers the redraw.
        /// </summary>
        private void chk_click(object sender, RoutedEventArgs e)
        {
            if (Model1 == null)
            {
                return;
            }
            CheckBox item = sender as CheckBox;
            if (item == is_switch)
            {
                is_display_animation = item.IsChecked.Value;
            }
            // Data units per screen pixel on axis 1, with screen ends truncated to int. Example: a
            // range of 400–1400 over pixels 100–1100 gives 1.0.
            one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum) / ((int)Model1.Axes[1].ScreenMax.X - (int)Model1.Axes[1].ScreenMin.X);
            ms1_draw_speedUp(one_width);
        }
        /// <summary>
        /// The folder is the shared temp folder, or that folder under the task's result path when a
        /// task is loaded. It is created if missing.
        /// </summary>
        public void export_svg(OxyPlot.Wpf.Plot plot)
        {
            String pic_file_path = "one.svg";
            string folder = File_Help.pBuild_tmp_file;
            if (task != null)
            {
                folder = task.folder_result_path + File_Help.pBuild_tmp_file;
            }
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The intermediate always has the same name, so each export overwrites the previous
            // one before conversion.
            pic_file_path = folder + "\\" + pic_file_path;
            using (FileStream stm = File.Create(pic_file_path))
            {
                // The SVG size is taken from the plot's current rendered size, so the output
                // matches what is on screen.
                SvgExporter exporter = new SvgExporter { Width = plot.ActualWidth, Height = plot.ActualHeight };
                exporter.Export(plot.Model, stm);
            }
            string new_file_path = folder + "\\" + get_time() + ".svg";
            // convert_svg must finish before the delete, because it reads the intermediate. The
            // final file is named from get_time().
            convert_svg(pic_file_path, new_file_path);
            File.Delete(pic_file_path);
            // UseShellExecute lets the shell resolve iexplore.exe and open the converted file.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("iexplore.exe", new_file_path) { UseShellExecute = true });
        }
        /// <summary>
        /// Shows a wait cursor for the duration of the call. Buttons are matched by identity. Any
        /// other sender is treated as a menu item or routed command.
        /// </summary>
        private void exp_clipboard(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            if (sender is Button)
            {
                var item = sender as Button;
                if (item == export_ms2_clipboard_btn)
                {
                    if (Model2 != null)
                    {
                        export_svg(ms2_plot);
                        // The MS2 button writes and opens an SVG first, then copies model2_border
                        // to the clipboard.
                        EMFCopy.CopyVisualToWmfClipboard(model2_border, Window.GetWindow(this));
                        // Setting the row to its current pixel height plus a negligible amount
                        // changes nothing visible, but the new GridLength makes WPF re-run layout.
                        data_RD.Height = new GridLength(data_RD.ActualHeight + 0.0000000001, GridUnitType.Pixel);
                    }
                    else
                    {
                        MessageBox.Show(Message_Help.MODEL_OPEN_WRONG);
                    }
                }
                else if (item == export_ms1_clipboard_btn)
                {
                    if (Model1 != null)
                    {
                        EMFCopy.CopyVisualToWmfClipboard(model1_border, Window.GetWindow(this));
                        data_RD.Height = new GridLength(data_RD.ActualHeight + 0.0000000001, GridUnitType.Pixel);
                    }
                    else
                    {
                        MessageBox.Show(Message_Help.MODEL_OPEN_WRONG);
                    }
                }
            }
            else
            {
                // For a command the sender may not be a MenuItem, so item is null and the
                // parameter string "0" to "9" picks the panel. If nothing matches, nothing is
                // copied.
                var item = sender as MenuItem;
                var ev = e as ExecutedRoutedEventArgs;
                string s = "";
                if (ev != null)
                {
                    s = ev.Parameter as string;
                }
                if (item == export_fdr_mi || s == "0")
                {
                    EMFCopy.CopyVisualToWmfClipboard(FDR_border, GetWindow(this));
                    // The same negligible size change as for data_RD, applied to the right
                    // column's width after each copy.
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_me_Da_mi || s == "1")
                {
                    EMFCopy.CopyVisualToWmfClipboard(me_Da_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_me_ppm_mi || s == "2")
                {
                    EMFCopy.CopyVisualToWmfClipboard(me_ppm_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_score_mi || s == "3")
                {
                    EMFCopy.CopyVisualToWmfClipboard(score_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_mix_spectra_mi || s == "4")
                {
                    EMFCopy.CopyVisualToWmfClipboard(mixed_spectra_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_specific_mi || s == "5")
                {
                    EMFCopy.CopyVisualToWmfClipboard(specific_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_modification_mi || s == "6")
                {
                    EMFCopy.CopyVisualToWmfClipboard(modification_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_length_mi || s == "7")
                {
                    EMFCopy.CopyVisualToWmfClipboard(length_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_raw_rate_mi || s == "8")
                {
                    EMFCopy.CopyVisualToWmfClipboard(raw_rate_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
                else if (item == export_ratio_mi || s == "9")
                {
                    // Returns before the copy when no task or no quantification file is set; the
                    // cursor is reset here because the shared reset at the end is skipped.
                    if (task == null || task.quantification_file == "")
                    {
                        MessageBox.Show(Message_Help.MODEL_OPEN_WRONG);
                        this.Cursor = null;
                        return;
                    }
                    EMFCopy.CopyVisualToWmfClipboard(quantification_border, GetWindow(this));
                    frame_right.Width = new GridLength(frame_right.ActualWidth + 0.0000000001, GridUnitType.Pixel);
                }
            }
            this.Cursor = null;
        }
    }
}
