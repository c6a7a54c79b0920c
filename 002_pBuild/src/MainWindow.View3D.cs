/*
 * Filters the PSM grid, steps through MS1 scans, resets plot zoom, and runs a trackball-driven 3D
 * view whose axis labels are overlaid on 2D canvases. The filter handlers rebuild display_psms
 * from psms and rebind the grid. The MS1 handlers share selected_psm, selected_ms1, dis_help and
 * Model1, and each redraw produces a new Model1. The 3D code keeps camera state in _scale,
 * _rotation and _translate, which TrackMouse composes into _transform. AddAxis and AddAxis2 fill
 * AxisPoints and TextPoints in the same order as the canvas children, so each 3D anchor is
 * re-projected onto its label after every zoom, pan, rotation or first render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Text.RegularExpressions;


using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

using _3DTools;
using System.Windows.Media.Media3D;


using Petzold.Media3D;

using System.Printing;
using Microsoft.Win32;

namespace pBuild
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Does nothing while other_psms_cbx is checked. Otherwise it gathers every PSM that
        /// matches any PSM selected in the grid, using whichever filter goes with the menu item
        /// clicked. Any other sender gives an empty list.
        /// </summary>
        private void show_spec_clk(object sender, RoutedEventArgs e)
        {
            if (other_psms_cbx.IsChecked == true)
            {
                MessageBox.Show(Message_Help.OTHER_CHECKED_ERROR);
                return;
            }
            MenuItem selected_item = (sender as MenuItem);
            // selected_psms is rebuilt on each call so it mirrors the current grid selection.
            selected_psms.Clear();
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                PSM psm = (PSM)data.SelectedItems[i];
                selected_psms.Add(psm);
            }
            ObservableCollection<PSM> temp_psms = new ObservableCollection<PSM>();

            PSM_Filter_Dialog temp = new PSM_Filter_Dialog();
            if (selected_item == ss)
            {
                for (int i = 0; i < this.selected_psms.Count; i++)
                {
                    ObservableCollection<PSM> f_temp =temp.filter_byPeptide(selected_psms[i], psms);
                    for (int j = 0; j < f_temp.Count; j++)
                    {
                        // Deduplicates results across several selected PSMs. A PSM matched by two
                        // selections is kept once, in the order it was first found. Contains is a
                        // linear scan, so cost grows with the square of the result size.
                        if (!temp_psms.Contains(f_temp[j]))
                        {
                            temp_psms.Add(f_temp[j]);
                        }
                    }
                }
            }
            else if (selected_item == ssOnlySQ)
            {
                for (int i = 0; i < this.selected_psms.Count; i++)
                {
                    ObservableCollection<PSM> f_temp = temp.filter_bySQ(selected_psms[i], psms);
                    for (int j = 0; j < f_temp.Count; j++)
                    {
                        if (!temp_psms.Contains(f_temp[j]))
                        {
                            temp_psms.Add(f_temp[j]);
                        }
                    }
                }
            }
            display_psms = new ObservableCollection<PSM>(temp_psms);

            // Callers that pass a null e get display_psms rebuilt without the grid being rebound
            // or the count label changed.
            if (e != null)
            {
                data.ItemsSource = display_psms;
                display_size.Text = "" + display_psms.Count;
            }
        }
        /// <summary>
        /// Shows all PSMs whose AC contains the selected PSM's AC as a substring. For example, a
        /// selected AC of "P1" also pulls in a PSM whose AC is "P12". Returns early when no PSM is
        /// selected.
        /// </summary>
        private void show_spec_byAC_clk(object sender, RoutedEventArgs e)
        {
            if (selected_psm == null)
            {
                return;
            }
            string ac = selected_psm.AC;
            ObservableCollection<PSM> temp = new ObservableCollection<PSM>();
            for(int i = 0;i<psms.Count;i++)
            {
                if (psms[i].AC.Contains(ac))
                {
                    temp.Add(psms[i]);
                } 
            }
            display_psms = temp;
            data.ItemsSource = display_psms;
            display_size.Text = display_psms.Count.ToString();
        }
        /// <summary>
        /// Applies a whole-list removal filter chosen by the radio button, rr or rrOnlySQ. Any
        /// other sender gives an empty display.
        /// </summary>
        private void remove_rdd_clk(object sender, RoutedEventArgs e)
        {
            // Clears the other-PSM view first. Its handler is called with null arguments so its
            // state is restored before filtering.
            if (other_psms_cbx.IsChecked == true)
            {
                other_psms_cbx.IsChecked = false;
                other_psms_cbx_clk(null, null);
            }
            // The busy check comes after the checkbox reset. A click while a worker runs still
            // unchecks the box but filters nothing.
            if (backgroundWorker.IsBusy
                || backgroundWorker_fdr.IsBusy)
            {
                return;
            }
            RadioButton selected_item = (sender as RadioButton);
            PSM_Filter_Dialog temp = new PSM_Filter_Dialog();
            ObservableCollection<PSM> temp_psms = new ObservableCollection<PSM>();
            if (selected_item == rr)
            {
                temp_psms = temp.filter_removeByPeptide(psms);
            }
            else if(selected_item == rrOnlySQ)
            {
                temp_psms = temp.filter_removeBySQ(psms);
            }
            display_psms = new ObservableCollection<PSM>(temp_psms);

            data.ItemsSource = display_psms;
            display_size.Text = "" + display_psms.Count;
            
        }

        /// <summary>
        /// Up and Down move the MS1 view to the previous or next stored MS1 scan of the current raw
        /// file. This only happens when isnot_mgf is true. ms1_scan_hash[(int)title_hash[raw]] is
        /// indexed by scan number and holds null for scans with no MS1 entry.
        /// </summary>
        private void ms1_keyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!isnot_mgf)
            {
                return;
            }
            string title = selected_psm.Title;
            // The raw-file name is the part of the title before the first dot. It is the key into
            // title_hash.
            string selected_str = title.Split('.')[0];
            if (e.Key == Key.Up)
            {
                int temp_num = selected_ms1.Scan - 1;
                // The bound is checked before the array is indexed, so the search never reads
                // below Min_scan. Null slots are skipped, so scan 100 with 99 and 98 empty lands
                // on 97.
                while (temp_num >= Min_scan && ms1_scan_hash[(int)title_hash[selected_str]][temp_num] == null)
                {
                    temp_num--;
                }
                if (temp_num < Min_scan)
                {
                    System.Windows.MessageBox.Show(Message_Help.SCAN_IS_FIRST);
                    return;
                }

                ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
                double ret = 0.0;
                string pf1_path = task.get_pf1_path(selected_str);
                double pepmass_1 = read_peaks(pf1_path, ms1_scan_hash[(int)title_hash[selected_str]], temp_num, 0, ref peaks, ref ret);

                // Scan_relative moves by exactly one per key press, however many empty scans were
                // skipped. The MS2 and theoretical masses and the charge are carried over
                // unchanged.
                selected_ms1 = new Spectra_MS1(peaks, temp_num, selected_ms1.Scan_relative - 1, selected_ms1.Pepmass_ms2, selected_ms1.Pepmass_theory, selected_ms1.Charge, pepmass_1);
                selected_ms1.Retention_Time = ret;
                dis_help = new Display_Help(selected_ms1, dis_help.Psm_help, dis_help.ddh, dis_help.ddhms1);
                this.DataContext = this;
                double fragment_mz = 0.0;
                int fragment_index = -1;
                // Passes the current visible m/z range of Axes[1], so the zoom level survives the
                // change of scan. The nearest fragment m/z and its index come back through the ref
                // parameters.
                Model1 = dis_help.display_ms1(Model1.Axes[1].ActualMinimum, Model1.Axes[1].ActualMaximum, ref fragment_mz, ref fragment_index);
                // Model1 is a new object, so the zoom/pan handler is attached to its fresh axis
                // each time.
                Model1.Axes[1].AxisChanged += (object s, AxisChangedEventArgs er) =>
                {
                    window_sizeChg_Or_ZommPan_ms1();
                };
                selected_ms1.Pepmass = fragment_mz;
                selected_ms1.Fragment_index = fragment_index;
                if (Model1 != null)
                {
                    Model1.InvalidatePlot(true);
                }

                // Changes the row height by a negligible 1E-10 pixels, which is enough to make the
                // grid re-run its layout while the visible size stays the same.
                data_RD.Height = new GridLength(data_RD.ActualHeight + 1E-10, GridUnitType.Pixel);

            }
            else if (e.Key == Key.Down)
            {
                int temp_num = selected_ms1.Scan + 1;
                while(temp_num <= Max_scan && ms1_scan_hash[(int)title_hash[selected_str]][temp_num] == null)
                {
                    temp_num++;
                }
                if (temp_num > Max_scan)
                {
                    System.Windows.MessageBox.Show(Message_Help.SCAN_IS_LAST);
                    return;
                }

                ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
                double ret = 0.0;
                string pf1_path = task.get_pf1_path(selected_str);
                 double pepmass_1 = read_peaks(pf1_path, ms1_scan_hash[(int)title_hash[selected_str]], temp_num, 0, ref peaks, ref ret);
             
                selected_ms1 = new Spectra_MS1(peaks, temp_num, selected_ms1.Scan_relative + 1, selected_ms1.Pepmass_ms2, selected_ms1.Pepmass_theory, selected_ms1.Charge, pepmass_1);
                selected_ms1.Retention_Time = ret;
                dis_help = new Display_Help(selected_ms1, dis_help.Psm_help, dis_help.ddh, dis_help.ddhms1);

                this.DataContext = this;
                double fragment_mz = 0.0;
                int fragment_index = -1;
                Model1 = dis_help.display_ms1(Model1.Axes[1].ActualMinimum, Model1.Axes[1].ActualMaximum, ref fragment_mz, ref fragment_index);
                Model1.Axes[1].AxisChanged += (object s, AxisChangedEventArgs er) =>
                {
                    window_sizeChg_Or_ZommPan_ms1();
                };
                selected_ms1.Pepmass = fragment_mz;
                selected_ms1.Fragment_index = fragment_index;
                if (Model1 != null)
                {
                    Model1.InvalidatePlot(true);
                }
                data_RD.Height = new GridLength(data_RD.ActualHeight + 1E-10, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Closes any open MS1_Advance window before opening a new one, so this field refers to at
        /// most one window.
        /// </summary>
        private void ms1_advance(object sender, RoutedEventArgs e)
        {
            if (ms1_advance_dialog != null)
            {
                ms1_advance_dialog.Close();
            }

            ms1_advance_dialog = new MS1_Advance(this);
            ms1_advance_dialog.Show();
        }

        /// <summary>
        /// Restores the MS1 plot to its full m/z range and recomputes the drawing resolution.
        /// </summary>
        private void ms1_full_size_Clk(object sender, RoutedEventArgs e)
        {
            if (Model1 == null) { return; }
            Model1.Axes[1].Minimum = Model1.Axes[1].AbsoluteMinimum;
            Model1.Axes[1].Maximum = Model1.Axes[1].AbsoluteMaximum;
            Model1.Axes[1].Reset();

            // one_width is m/z per screen pixel. For example, a range of 400 to 1600 over 600
            // pixels gives 2 m/z per pixel, which ms1_draw_speedUp uses to thin the peaks drawn.
            one_width = (Model1.Axes[1].ActualMaximum - Model1.Axes[1].ActualMinimum)
                             / ((int)Model1.Axes[1].ScreenMax.X - (int)Model1.Axes[1].ScreenMin.X)
            ;
            
            ms1_draw_speedUp(one_width);



            Model1.InvalidatePlot(true);

            data_RD.Height = new GridLength(data_RD.ActualHeight + 1E-10, GridUnitType.Pixel);


        }

        /// <summary>
        /// Returns the MS1 view to the nearest MS1 scan before the PSM's own MS2 scan and resets
        /// Scan_relative to 0. The plot window is either plus or minus 3 around the MS2 precursor,
        /// or a window taken from the quantification file.
        /// </summary>
        private void ms1_ini_Clk(object sender, RoutedEventArgs e)
        {
            if (Model1 == null) { return; }
            string title = selected_psm.Title;
            // Title fields are split on '.' and ' '. Field 0 is the raw name, field 1 the scan
            // number and field 4 the charge.
            string[] title_fields = title.Split(new char[] { '.', ' ' });
            string raw_name = title_fields[0];
            int scan_current = int.Parse(title_fields[1]);
            int temp_num = scan_current - 1;
            // This backward search has no lower bound, so it requires an MS1 scan to exist
            // somewhere before the MS2 scan.
            while (ms1_scan_hash[(int)title_hash[raw_name]][temp_num] == null)
            {
                temp_num--;
            }
            double ret = 0.0;
            ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
            string pf1_path = task.get_pf1_path(raw_name);
            double pepmass_1 = read_peaks(pf1_path, ms1_scan_hash[(int)title_hash[raw_name]], temp_num, 0, ref peaks, ref ret);
            selected_ms1 = new Spectra_MS1(peaks, temp_num, 0, selected_ms1.Pepmass_ms2, selected_ms1.Pepmass_theory, selected_ms1.Charge, pepmass_1);
            selected_ms1.Retention_Time = ret;
            dis_help = new Display_Help(selected_ms1, dis_help.Psm_help, dis_help.ddh, dis_help.ddhms1);

            this.DataContext = this;
            double fragment_mz = 0.0;
            int fragment_index = -1;
            // With no quantification file, a precursor at 650.3 gives a window of 647.3 to 653.3.
            if (task.quantification_file == "")
            {
                Model1 = dis_help.display_ms1(selected_ms1.Pepmass_ms2 - 3, selected_ms1.Pepmass_ms2 + 3, ref fragment_mz, ref fragment_index);
            }
            else
            {
                string[] title_parts = selected_psm.Title.Split(new char[] { '.', ' ' });
                int scan_num = int.Parse(title_parts[1]);
                int charge = 0;
                // A charge that fails to parse stays 0, and the lookup key is then built with 0.
                int.TryParse(title_parts[4], out charge);

                //Nth_quantification_hash
                List <string> title_list = new List<string>();
                // The key is "rawIndex.scan.charge", for example "2.1234.3". If it is absent the
                // method returns here, after selected_ms1 and dis_help have already been replaced
                // but before Model1 is redrawn.
                if (qut_scan_hash["" + (int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scan_num + "." + charge] != null)
                {
                    File_Help.read_3D_List(task.quantification_file, osType, (int)qut_scan_hash[(int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scan_num + "." + charge], start, end, ref title_list);
                }
                else
                    return;

                // function.evi holds the theoretical isotopic m/z lists, one list per entry.
                // AddAxis2 later reads the same object for its labels.
                function = new Getlist();
                function.GetEvidenceFromList(title_list);
                // The window runs from 2.5 below the first m/z of the first list to 2.5 above the
                // last m/z of the last list.
                double start_pos_q = function.evi.TheoricalIsotopicMZList[0][0] - 2.5;
                double end_pos_q = function.evi.TheoricalIsotopicMZList[function.evi.TheoricalIsotopicMZList.Count - 1][function.evi.TheoricalIsotopicMZList[function.evi.TheoricalIsotopicMZList.Count - 1].Count - 1] + 2.5;

                Model1 = dis_help.display_ms1(start_pos_q, end_pos_q, ref fragment_mz, ref fragment_index);
            }
            Model1.Axes[1].AxisChanged += (object s, AxisChangedEventArgs er) =>
            {
                window_sizeChg_Or_ZommPan_ms1();
            };
            selected_ms1.Pepmass = fragment_mz;
            selected_ms1.Fragment_index = fragment_index;
            if (Model1 != null)
            {
                Model1.InvalidatePlot(true);
            }
            data_RD.Height = new GridLength(data_RD.ActualHeight + 1E-10, GridUnitType.Pixel);

        }

        /// <summary>
        /// Unlike the MS1 version, this calls Reset on axes 1 and 3, so they return to their own
        /// initial ranges rather than to explicitly set bounds.
        /// </summary>
        private void ms2_full_size_Clk(object sender, RoutedEventArgs e)
        {
            if (Model2 == null) { return; }
            Model2.Axes[1].Reset();
            Model2.Axes[3].Reset();
            Model2.InvalidatePlot(true);

            data_RD.Height = new GridLength(data_RD.ActualHeight + 1E-10, GridUnitType.Pixel);
        }
        /// <summary>
        /// Draws the box the 3D plot sits in, spanning x from -3 to 14, y from 0 to 11 and z from 0
        /// to 27. WireLines takes its points in pairs, and each consecutive pair is one segment.
        /// </summary>
        private void GenerateBackgroundGrid()
        {
            WireLines grid = new WireLines();
            grid.Lines = new Point3DCollection();
            // Floor grid

            int steps = 5;
            // Five steps over a height of 11 give lines every 2.2 units, at y = 0, 2.2, 4.4, 6.6,
            // 8.8 and 11. Each level adds one segment in the z = 0 plane and one in the x = 14
            // plane.
            double stepSize = 11 / (double)steps;
            for (int i = 0; i <= steps; i++)
            {
                Point3D p1 = new Point3D(-3, i * stepSize, 0);
                Point3D p2 = new Point3D(14, i * stepSize, 0);
                grid.Lines.Add(p1);
                grid.Lines.Add(p2);

                Point3D p3 = new Point3D(14, i * stepSize, 0);
                Point3D p4 = new Point3D(14, i * stepSize, 27);
                grid.Lines.Add(p3);
                grid.Lines.Add(p4);
            }

            // These two pairs add the vertical edges of the x = 14 plane at z = 0 and z = 27.
            Point3D p5 = new Point3D(14, 0, 0);
            Point3D p6 = new Point3D(14, 11, 0);
            grid.Lines.Add(p5);
            grid.Lines.Add(p6);

            Point3D p7 = new Point3D(14, 11, 27);
            Point3D p8 = new Point3D(14, 0, 27);
            grid.Lines.Add(p7);
            grid.Lines.Add(p8);

            viewport3D.Children.Add(grid);
            grid.Color = Colors.LightGray;
            grid.Thickness = 1.0;

            // The second wire set draws the remaining outer edges: the vertical edge at x = -3,
            // the z-direction edge at x = -3 and the x-direction edge at z = 27. No color is
            // assigned to it here.
            Petzold.Media3D.WireLines grid_2 = new WireLines();
            grid_2.Lines = new Point3DCollection();


            Point3D p9 = new Point3D(-3, 0, 0);
            Point3D p11 = new Point3D(-3, 11, 0);
            Point3D p12 = new Point3D(-3, 0, 27);
            Point3D p13 = new Point3D(14, 0, 27);

            grid_2.Lines.Add(p9);
            grid_2.Lines.Add(p11);
            grid_2.Lines.Add(p9);
            grid_2.Lines.Add(p12);

            grid_2.Lines.Add(p13);
            grid_2.Lines.Add(p12);

            viewport3D.Children.Add(grid_2);
        }

        /// <summary>
        /// Builds the camera transform as scale, then rotation, then translation, and routes mouse
        /// input on bullet into the trackball handlers. _transform must exist before the label
        /// projection includes the trackball.
        /// </summary>
        public void TrackMouse()
        {
            // 对摄像机的Transform进行track


            _transform = new Transform3DGroup();
            // The transform keeps references to _scale, _rotation and _translate, so later edits
            // to those objects move the camera without rebuilding the group.
            _transform.Children.Add(_scale);
            _transform.Children.Add(new RotateTransform3D(_rotation));
            _transform.Children.Add(_translate);
            camera.Transform = _transform;

            _eventSource = bullet;
            _eventSource.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            _eventSource.MouseUp += new MouseButtonEventHandler(OnMouseUp);
            _eventSource.MouseMove += new MouseEventHandler(OnMouseMove);
            _eventSource.MouseWheel += new MouseWheelEventHandler(OnMouseWheel);
        }

        /// <summary>
        /// The wheel delta is negated before zooming. Labels are repositioned only when Zoom
        /// accepted the change.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Zoom(-e.Delta))
            {
                ChangeAxisTextPosition();
                ChangeTextPosition();
            }
        }

        /// <summary>
        /// Relies on AxisPoints[i] and axis_canvas.Children[i] describing the same label, which
        /// holds because AddAxis adds them in matching order.
        /// </summary>
        private void ChangeAxisTextPosition()
        {
            for (int i = 0; i < AxisPoints.Count; i++)
            {
                Point axis_point = Point3DTo2D(AxisPoints[i]);
                Canvas.SetLeft(axis_canvas.Children[i], axis_point.X);
                Canvas.SetTop(axis_canvas.Children[i], axis_point.Y);
            }
        }

        /// <summary>
        /// Labels are positioned after the first render because the projection needs the canvas and
        /// viewport sizes, which are zero before layout.
        /// </summary>
        protected override void OnContentRendered(EventArgs args)
        {
            base.OnContentRendered(args);
            ChangeAxisTextPosition();
            ChangeTextPosition();
        }
        
        private void ChangeTextPosition()
        {
            for (int i = 0; i < TextPoints.Count; i++)
            {
                Point text_point = Point3DTo2D(TextPoints[i]);

                Canvas.SetLeft(text_canvas.Children[i], text_point.X);
                Canvas.SetTop(text_canvas.Children[i], text_point.Y);
            }
        }

        /// <summary>
        /// Captures the mouse so drags that leave the element keep reporting. It also records the
        /// start point in screen and trackball coordinates for the first rotate or pan step.
        /// </summary>
        private void OnMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.Capture(_eventSource, CaptureMode.Element);
            _previousPosition2D = e.GetPosition(_eventSource);
            _previousPosition3D = ProjectToTrackball(_eventSource.ActualWidth, _eventSource.ActualHeight, _previousPosition2D);
        }
        private void OnMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.Capture(_eventSource, CaptureMode.None);
        }
        /// <summary>
        /// Right drag pans and left drag rotates, and both re-project the labels. The right button
        /// wins if both are pressed.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point currentPosition = e.GetPosition(_eventSource);
            if (e.RightButton == MouseButtonState.Pressed)
            {
                TranslateTrack(currentPosition);
                ChangeAxisTextPosition();
                ChangeTextPosition();
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                RotateTrack(currentPosition);
                ChangeAxisTextPosition();
                ChangeTextPosition();
            }

            // The 2D position updates on every move, even with no button pressed, so each pan step
            // uses only the latest movement.
            _previousPosition2D = currentPosition;
        }

        /// <summary>
        /// Adds the three axis-title anchors and their labels in one order: Scan, Intensity, then
        /// m/z. ChangeAxisTextPosition depends on that order.
        /// </summary>
        public void AddAxis()
        {
            AxisPoints.Add(new Point3D(12, -2, 29));
            AxisPoints.Add(new Point3D(-5, 14, -1));
            AxisPoints.Add(new Point3D(-4, -2, 10));
            textStyle = axis_canvas.Resources["textStyle"] as Style;
            
            TextBlock textBlock_scan = new TextBlock();

            textBlock_scan.Text = "Scan";
            textBlock_scan.Style = textStyle;
            axis_canvas.Children.Add(textBlock_scan);

            TextBlock textBlock_in = new TextBlock();

            textBlock_in.Text = "Intensity";
            textBlock_in.Style = textStyle;
            axis_canvas.Children.Add(textBlock_in);

            TextBlock textBlock_mz = new TextBlock();
            textBlock_mz.Text = "m/z";
            textBlock_mz.Style = textStyle;
            axis_canvas.Children.Add(textBlock_mz);
        }

       
       
        /// <summary>
        /// Fills TextPoints and text_canvas.Children in one shared order: three intensity ticks,
        /// one label per theoretical isotope m/z, then the start and end scan times.
        /// </summary>
        public void AddAxis2()
        {
          //x铁轴 强度

            TextPoints.Add(new Point3D(-5, 1, -1));
            TextPoints.Add(new Point3D(-5, 6, -1));
            TextPoints.Add(new Point3D(-5, 11, -1));
            TextBlock textBlock_ys = new TextBlock();

            // Tick text converts scene height back to intensity by dividing by intense_factor.
            // With an intense_factor of 1e-5, the middle tick reads 5.0 / 1e-5 = 500000, shown as
            // "5.00E+005".
            textBlock_ys.Text = (0.0 / intense_factor).ToString("E2");
            TextBlock textBlock_er = new TextBlock();

            textBlock_er.Text = (5.0 / intense_factor).ToString("E2");
            TextBlock textBlock_san = new TextBlock();

            textBlock_san.Text = (10.0 / intense_factor).ToString("E2");
            text_canvas.Children.Add(textBlock_ys);
            text_canvas.Children.Add(textBlock_er);
            text_canvas.Children.Add(textBlock_san);
            //Z铁轴
            int index = 0;
            // Each isotope peak takes one slot along z at (0.5 + slot) × mz_factor. Lists of 3 and
            // 2 peaks use slots 0, 1 and 2, then 4 and 5, because slot 3 is skipped as a gap
            // between lists.
            for (int i = 0; i < function.evi.Number; i++)
            {
                for (int j = 0; j < function.evi.TheoricalIsotopicMZList[i].Count; j++)
                {
                    TextPoints.Add(new Point3D(-4.5, -1, (0.5 + index) * mz_factor));
                    index++;
                    TextBlock temp_textBlock = new TextBlock();

                    temp_textBlock.RenderTransform = new RotateTransform(-30);
                    temp_textBlock.Text = function.evi.TheoricalIsotopicMZList[i][j].ToString("F3");
                    // The first peak of each list is shown in red.
                    if (j == 0)
                    {
                        temp_textBlock.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    temp_textBlock.FontSize = 10;
                    temp_textBlock.Style = textStyle;
                    text_canvas.Children.Add(temp_textBlock);
                }
                index++;
            }

            //Y铁轴
            TextPoints.Add(new Point3D((function.evi.StartTime + 1) * scan_factor, -1, 27));
            // StartTime and EndTime serve both as the x position (offset by 1 and multiplied by
            // scan_factor) and as the index into ScanTime for the label text.
            TextPoints.Add(new Point3D((function.evi.EndTime + 1) * scan_factor, -1, 27));
            TextBlock textBlock_stime = new TextBlock();
            textBlock_stime.Text = function.evi.ScanTime[function.evi.StartTime].ToString();
            text_canvas.Children.Add(textBlock_stime);
            TextBlock textBlock_etime = new TextBlock();
            textBlock_etime.Text = function.evi.ScanTime[function.evi.EndTime].ToString();
            text_canvas.Children.Add(textBlock_etime);

        }

        /// <summary>
        /// Rotation is limited to the vertical Y axis. Both trackball points are projected into the
        /// plane perpendicular to Y through cross products, and the angle between them, in degrees,
        /// becomes the turn.
        /// </summary>
        private void RotateTrack(Point currentPosition)
        {
            try
            {
                //
                // Calculate axis and rotation angle
                //
                Vector3D currentPosition3D = ProjectToTrackball(_eventSource.ActualWidth, _eventSource.ActualHeight, currentPosition);
                Vector3D axis = new Vector3D(0, 1, 0);
                Vector3D va = Vector3D.CrossProduct(axis, currentPosition3D);
                Vector3D vb = Vector3D.CrossProduct(axis, _previousPosition3D);

                double angle = Vector3D.AngleBetween(va, vb);
                // The sign comes from the direction of the drag around Y. A result of 0, such as
                // no horizontal movement, leaves the orientation unchanged.
                int direction = Math.Sign(Vector3D.DotProduct(axis, Vector3D.CrossProduct(_previousPosition3D, currentPosition3D)));
                if (direction != 0)
                {
                    Quaternion delta = new Quaternion(axis * direction, -angle);

                    // Get the current orientantion from the RotateTransform3D
                    Quaternion q = new Quaternion(_rotation.Axis, _rotation.Angle);

                    // Compose the delta with the previous orientation
                    q *= delta;

                    // Write the new orientation back to the Rotation3D
                    _rotation.Axis = q.Axis;
                    _rotation.Angle = q.Angle;

                }
                // Any exception is swallowed, and the orientation and previous point then stay as
                // they were.
                _previousPosition3D = currentPosition3D;
            }
            catch (Exception ec)
            {
            }
        }

        /// <summary>
        /// Pans the camera by the latest mouse movement, rotated into the camera's current
        /// orientation.
        /// </summary>
        private void TranslateTrack(Point currentPosition)
        {
            // adapt this constant to your liking       
            const double speed = 20;
            // Pixels are divided by 20. A 40-pixel drag to the right gives -2 in X, and the Y
            // difference is flipped because screen Y grows downward.
            Quaternion delta = new Quaternion((_previousPosition2D.X - currentPosition.X) / speed, (currentPosition.Y - _previousPosition2D.Y) / speed, 0, 0);

            Quaternion q = new Quaternion(_rotation.Axis, _rotation.Angle);
            Quaternion qq = q;
            qq.Conjugate();
            // The q × delta × conjugate(q) product rotates the pure-vector quaternion, so panning
            // follows the view direction after rotation.
            delta = q * delta * qq;
            _translate.OffsetX += delta.X;
            _translate.OffsetY += delta.Y;
            _translate.OffsetZ += delta.Z;
        }

        /// <summary>
        /// Maps a screen point to a unit-sphere point with the element centre at (0, 0) and y
        /// pointing up. The centre maps to (0, 0, 1), and the top-left corner maps to (-1, 1, 0)
        /// because z² goes negative there and is clamped to 0.
        /// </summary>
        private Vector3D ProjectToTrackball(double width, double height, Point point)
        {
            double x = point.X / (width / 2);
            double y = point.Y / (height / 2);
            x = x - 1;
            y = 1 - y;
            double z2 = 1 - x * x - y * y;
            double z = z2 > 0 ? Math.Sqrt(z2) : 0;
            return new Vector3D(x, y, z);
        }

        /// <summary>
        /// Each wheel notch of 120 reaches here as -120, giving a scale of exp(-0.024), about
        /// 0.976. All three axes are scaled uniformly.
        /// </summary>
        private bool Zoom(double delta)
        {
            // Zoom in or zoom out            
            double scale = Math.Exp(delta / 5000);
            _scale.ScaleX *= scale;
            _scale.ScaleY *= scale;
            _scale.ScaleZ *= scale;
            // A step that takes ScaleX to 5 or more is undone and reported as rejected. There is
            // no lower limit.
            if (_scale.ScaleX >= 5)
            {
                _scale.ScaleX /= scale;
                _scale.ScaleY /= scale;
                _scale.ScaleZ /= scale;
                return false;
            }
            return true;
        }

        // 
        //  返回 3D张量'world'点在2d屏幕上的坐标值
        //
        private Point Point3DTo2D(Point3D point3D)
        {
            // Recomputes the full world-to-canvas matrix on every call and keeps only the x and y
            // of the result.
            Matrix3D xform = TryWorldToViewportTransform();
            Point3D temp = xform.Transform(point3D);
            return new Point(temp.X, temp.Y);
        }
        /// <summary>
        /// Combines the inverse of the trackball transform with the camera's view matrix. Before
        /// TrackMouse has run, _transform is null and the plain identity is returned, without the
        /// view matrix.
        /// </summary>
        private Matrix3D TryWorldToCameraTransform()
        {
            // From world's coordinate system to camera's coordinate system
            // Perspective/Orthographic camera inherit Transform property
            // from Camera class which definees how to transform camera world
            // space to local space so inverse this transform matrix.

            Matrix3D m = Matrix3D.Identity;

            // Start to calculate the world to camera tranform matrix
            //trackball deform, 对camera而言，trackBall是对其的一个逆操作deform
            if (_transform == null)
                return m;
            // The trackball moves the camera, so points are carried into camera space by the
            // inverse of that motion.
            Matrix3D m2 = _transform.Value;
            m2.Invert();
            m.Append(m2);

            // camera deform
            m.Append(_3DTools.MathUtils.GetViewMatrix(camera));
            return m;
        }
        /// <summary>
        /// Chains world-to-camera, the camera projection using the viewport3D aspect ratio, and the
        /// mapping to canvas pixels.
        /// </summary>
        private Matrix3D TryWorldToViewportTransform()
        {
            // Start to calcuate the world to camera transfrom matrix
            Matrix3D matrix = TryWorldToCameraTransform();

            // Append camera transform matirx to result matrix
            //  camera's projection matrix transform points from position relative
            // to the camera to 2D projection space.

            matrix.Append(_3DTools.MathUtils.GetProjectionMatrix(camera,
                _3DTools.MathUtils.GetAspectRatio(viewport3D.RenderSize)));

            //  Transform a point from 2D projection space to
            //  3D viewport space the inverse of camera's projection matrix
            //  transform points from position relative to the camera to 2D
            //  projection space
            matrix.Append(GetHomogeneousToViewportTransform());
            return matrix;
        }
        // get the matrix that transform from a point in projection space to
        // its relative point in the viewport.
        // First transfrom the point in projection space to homogeneous coords.
        // on the near plane then scale and translate it.在near plane 理想化为attract point
        // 视窗平面坐标中心为坐标轴原点
        private Matrix3D GetHomogeneousToViewportTransform()
        {
            // Maps projected x and y in the range -1 to 1 to canvas pixels, with y flipped. On an
            // 800 by 600 canvas, (0, 0) maps to (400, 300) and (1, 1) maps to (800, 0). The
            // text_canvas size is used for both label canvases.
            double width = text_canvas.ActualWidth / 2.0;
            double height = text_canvas.ActualHeight / 2.0;
            return new Matrix3D(width, 0.0, 0.0, 0.0, 0.0, -height, 0.0,
                0.0, 0.0, 0.0, 1.0, 0.0, width, height, 0.0, 1.0);
        }
        /// <summary>
        /// Finds the selected tree item and loads its task. A selected top-level item uses index 0,
        /// and a selected child uses its position under its parent. Only the first match is
        /// handled.
        /// </summary>
        private void task_switch(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            for (int i = 0; i < task_treeView.Items.Count; i++)
            {
                bool is_first_task = false;
                int index = 0;
                TreeViewItem tv = (TreeViewItem)task_treeView.Items[i];
                if (tv.IsSelected)
                {
                    StackPanel sp = (StackPanel)tv.Header;
                    string result = ((TextBlock)sp.Children[0]).Text;
                    // The task name is the text between the first '(' and the next ')' of the
                    // header, so "Task (run_01)" gives "run_01".
                    result = result.Split('(')[1];
                    result = result.Split(')')[0];

                    Initial_Task(result, index);
                    return;
                }
                else
                {
                    for (int j = 0; j < tv.Items.Count; j++)
                    {
                        TreeViewItem ttv = (TreeViewItem)tv.Items[j];
                        if (ttv.IsSelected)
                        {
                            is_first_task = true;
                            index = j;
                            break;
                        }
                    }

                    if (is_first_task)
                    {
                        StackPanel sp = (StackPanel)tv.Header;
                        string result = ((TextBlock)sp.Children[0]).Text;
                        result = result.Split('(')[1];
                        result = result.Split(')')[0];
                        Initial_Task(result, index);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any open MS2 table window with a new one spanning the primary screen's full
        /// width from the left edge.
        /// </summary>
        private void ms2_review(object sender, RoutedEventArgs e)
        {
            if (display_ms2_dialog != null)
            {
                display_ms2_dialog.Close();
            }
            display_ms2_dialog = new Display_ms2_table(this);
            display_ms2_dialog.Width = SystemParameters.PrimaryScreenWidth;
            display_ms2_dialog.Left = 0;
            display_ms2_dialog.Show();
        }

    }
}
