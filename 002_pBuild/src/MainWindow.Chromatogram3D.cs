/*
 * Switches the main window between its MS1, MS2 and 3D chromatogram tabs for the selected PSM,
 * draws the 3D chromatogram, and edits or copies rows of the PSM grid. display_ms1Or2 branches on
 * the tab index: tab 0 plots an MS1 window around the precursor or the theoretical isotope range,
 * tab 1 rebuilds the MS2 plot, and tab 2 loads chromatogram evidence into the shared field
 * `function`. For tab 2, quant_init then turns that evidence into scale fields (intense_factor,
 * mz_factor, scan_factor, min_scan, max_scan). UseGeometry or UseWirePolyLine read those fields to
 * place points, so quant_init must run first. The IsInnerChange flag lets the handler move the tab
 * itself without re-running its own checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Net;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Petzold.Media3D;
using PdfSharp;

namespace pBuild
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 切换tab时，查看目前展示页面类镀
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void display_ms1Or2(Object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so changes from selectors inside the
            // tabs (such as the PSM grid) also arrive here; only the tab control's own changes are
            // handled.
            if (e.OriginalSource == display_tab)
            {
                // Setting display_tab.SelectedIndex below re-enters this handler. The flag is set
                // just before that and consumed here once, so the forced switch is not validated
                // again.
                if (IsInnerChange)
                {
                    IsInnerChange = false;
                    return;
                }
                if (display_tab.SelectedIndex == 0)//切换Tab前的验证
                {
                    // Without spectrum data the MS1 view can't be shown; the user is told and the
                    // tab goes back to index 1, with IsInnerChange set so the re-entrant call
                    // returns at once.
                    if (!isnot_mgf)
                    {
                        MessageBox.Show(Message_Help.NO_DATA);
                        IsInnerChange = true;
                        display_tab.SelectedIndex = 1;
                        return;
                    }
                    // With no MS1 scan or PSM there is nothing to plot, so the plot model is
                    // cleared.
                    if (selected_ms1 == null || selected_psm == null)
                    {
                        Model1 = null;
                        return;
                    }

                    update_ms1_mz_tbx();

                    // Builds a new helper for the current MS1 scan while carrying over the PSM
                    // helper and the two ddh objects from the previous one.
                    dis_help = new Display_Help(selected_ms1, dis_help.Psm_help,
                        dis_help.ddh, dis_help.ddhms1);
                    this.DataContext = this;

                    double pepmass = 0.0;
                    int index = -1;
                    // With no quantification file the plotted m/z window is the MS2 precursor mass
                    // ±3; for example, 500.25 gives 497.25 to 503.25. display_ms1 returns the
                    // chosen peak's mass and index through the ref arguments.
                    if (task.quantification_file == "")
                    {
                        Model1 = dis_help.display_ms1(selected_ms1.Pepmass_ms2 - 3, selected_ms1.Pepmass_ms2 + 3, ref pepmass, ref index);
                    }
                    else
                    {
                        // The title is split on '.' and ' '. Field 1 is parsed as the scan number
                        // and field 4 as the offset; a non-numeric field 4 leaves off at 0.
                        string[] temp = selected_psm.Title.Split(new char[] { '.', ' ' });
                        var scanNum = int.Parse(temp[1]);
                        int off = 0;
                        try
                        {
                            // If the title has fewer than five fields, indexing temp[4] throws,
                            // the catch returns, and nothing is plotted.
                            int.TryParse(temp[4], out off);
                        }
                        catch (Exception)
                        {
                            return;
                        }

                        List<string> list = new List<string>();
                        // The lookup key is the raw-file number from title_hash (keyed by the
                        // title text before the first '.'), then scan, then offset, e.g.
                        // "3.1520.0". A Hashtable returns null for a missing key, which selects
                        // the ±3 fallback below.
                        if (qut_scan_hash[(int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scanNum + "." + off] != null)
                        {
                            // Reads the evidence lines for this PSM from the quantification file,
                            // at the position stored under the key, bounded by the start and end
                            // fields.
                            File_Help.read_3D_List(task.quantification_file, osType, (int)qut_scan_hash[(int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scanNum + "." + off],
                                start, end, ref list);
                            function = new Getlist();
                            // 解析这个列表
                            function.GetEvidenceFromList(list);
                            // The MS1 window spans from 2.5 below the first theoretical isotope
                            // m/z of the first isotope list to 2.5 above the last one of the last
                            // list.
                            double lowBound = function.evi.TheoricalIsotopicMZList.First().First() - 2.5;
                            double upBound = function.evi.TheoricalIsotopicMZList.Last().Last() + 2.5;
                            Model1 = dis_help.display_ms1(lowBound, upBound, ref pepmass, ref index);
                        }
                        else
                        {
                            Model1 = dis_help.display_ms1(selected_ms1.Pepmass_ms2 - 3, selected_ms1.Pepmass_ms2 + 3, ref pepmass, ref index);
                        }
                    }
                    if (Model1 == null)
                        return;

                    //设置缩放后图表xaxis动态变化
                    Model1.Axes[1].Reset();
                    // Every zoom or pan of the x axis recomputes the MS1 annotations through
                    // window_sizeChg_Or_ZommPan_ms1.
                    Model1.Axes[1].AxisChanged += (s, er) =>
                     {
                         window_sizeChg_Or_ZommPan_ms1();
                     };

                    // Stores the precursor peak that display_ms1 matched, so later code can read
                    // it from the scan.
                    selected_ms1.Pepmass = pepmass;
                    selected_ms1.Fragment_index = index;
                    // The chromatogram timer runs while this tab shows an MS1 scan; the other
                    // tabs stop it.
                    if (timer != null)
                    {
                        timer.Start();
                    }

                    if (Model1 != null)
                    {
                        Model1.InvalidatePlot(true);
                        // Setting the row to its current pixel height plus a negligible amount
                        // changes the value and so forces a layout pass, while the visible height
                        // stays the same.
                        data_RD.Height = new GridLength(data_RD.ActualHeight + 0.0000000001, GridUnitType.Pixel);
                    }
                }
                else if (display_tab.SelectedIndex == 2)
                {
                    // The 3D view needs a selected grid row. Without one the tab goes back to
                    // index 1; IsInnerChange is not set here, so the re-entrant call runs the MS2
                    // branch.
                    if (data.SelectedItem == null)
                    {
                        display_tab.SelectedIndex = 1;
                        return;
                    }
                    //只有pFind和pLink有3d图
                    if (task_flag != "pFind" && task_flag != "pLink") return;

                    // Same data check as the MS1 tab: the user is told and the tab goes back to
                    // index 1 without re-entering the checks.
                    if (!isnot_mgf)
                    {
                        MessageBox.Show(Message_Help.NO_DATA);
                        IsInnerChange = true;
                        display_tab.SelectedIndex = 1;
                        return;
                    }

                    // The MS1 timer must not keep running while the 3D view is shown.
                    if (timer != null)
                    {
                        timer.Stop();
                    }

                    if (selected_psm != null)
                    {
                        // Parses the title in the same way as the MS1 branch: field 1 is the scan,
                        // field 4 the offset.
                        string[] temp = selected_psm.Title.Split(new char[] { '.', ' ' });
                        var scanNum = int.Parse(temp[1]);
                        int off = 0;
                        try
                        {
                            int.TryParse(temp[4], out off);
                        }
                        catch (Exception)
                        {
                            return;
                        }

                        List<string> list = new List<string>();
                        // A new evidence holder replaces the one from any previous 3D or MS1 view.
                        function = new Getlist();

                        // Stored evidence is used only when the quantification file has a record
                        // for this scan and no new_peptide has been set. Otherwise the theoretical
                        // isotopes are computed and evidence is built from the chromatogram, with
                        // new_peptide defaulting to the PSM's peptide.
                        if (qut_scan_hash[(int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scanNum + "." + off] != null && new_peptide == null)
                        {
                            File_Help.read_3D_List(task.quantification_file, osType, (int)qut_scan_hash[(int)title_hash[selected_psm.Title.Split('.')[0]] + "." + scanNum + "." + off], start, end, ref list);
                            function.GetEvidenceFromList(list);
                        }
                        else
                        {
                            Chrome_help = get_theory_iostope();
                            if (new_peptide == null)
                            {
                                new_peptide = Dis_help.Psm_help.Pep;
                            }
                            function.GetEvidenceFromChrom(Chrome_help, this);
                        }
                        // With no scan times there is nothing to plot; the scene is left as it
                        // was.
                        if (function.evi.ScanTime.Count == 0)
                        {
                            return;
                        }
                        AddAxis();
                        TrackMouse();

                        // The scale fields are set from the fresh evidence before any geometry is
                        // generated. The viewport and text canvas are then cleared so models and
                        // labels of the previous peptide don't remain.
                        quant_init();
                        viewport3D.Children.Clear();
                        text_canvas.Children.Clear();
                        TextPoints.Clear();
                        GenerateBackgroundGrid();
                        AddAxis2();
                        ChangeAxisTextPosition();
                        ChangeTextPosition();

                        // The checkbox chooses between filled, gradient-shaded ribbons and plain
                        // polylines for each isotope trace.
                        if (chrom_3D.IsChecked.Value)
                        {
                            UseGeometry();
                        }
                        else
                        {
                            UseWirePolyLine();
                        }
                    }
                }
                else if (display_tab.SelectedIndex == 1)
                {
                    // The MS1 timer is stopped because the MS2 tab doesn't use it.
                    if (timer != null)
                    {
                        timer.Stop();
                    }

                    if (selected_psm != null)
                    {
                        // The MS2 plot is rebuilt for the current peptide number each time this
                        // tab is opened.
                        Model2 = dis_help.display_ms2(dis_help.Psm_help.Peptide_Number);
                        if (Model2 == null)
                            return;
                        // The helper takes the current ladder scale and the frame and tab sizes,
                        // which it uses to place annotations.
                        MS2_Help myms2_help = new MS2_Help(Model2, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, frame_right.ActualWidth, display_tab.ActualHeight, this);

                        // Resetting axes 1 and 3 undoes any earlier zoom. The handler on axis 1
                        // builds a new helper on each change, so the sizes it reads are current at
                        // that moment.
                        Model2.Axes[1].Reset();
                        Model2.Axes[3].Reset();
                        Model2.Axes[1].AxisChanged += (s, er) =>
                        {
                            MS2_Help my_ms2_help = new MS2_Help(Model2, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, frame_right.ActualWidth, display_tab.ActualHeight, this);

                            my_ms2_help.window_sizeChg_Or_ZoomPan();
                        };

                        if (selected_psm != null)
                        {
                            //确保数据已展示后才修改Xaxis，化解因axis变化而引起的数据漂移
                            myms2_help.window_sizeChg_Or_ZoomPan();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives the scale fields that map evidence onto the 3D scene. Intensity is mapped to
        /// 0–10, the m/z rows to a depth of about 25, and scans to a width of about 10.
        /// </summary>
        private void quant_init()
        {
            max_intense = 0;
            // Finds the highest actual isotope intensity over all isotope groups. For a group, an
            // empty inner list sets its running value back to 0.
            foreach (List<List<double>> preScan in function.evi.ActualIsotopicPeakList)
            {
                double temp = 0;
                foreach (List<double> aa in preScan)
                {
                    if (aa.Count == 0)
                    {
                        temp = 0;
                    }
                    else
                    {
                        temp = temp > aa.Max() ? temp : aa.Max();
                    }
                }
                if (max_intense < temp)
                {
                    max_intense = temp;
                }
            }
            // Scales intensity so the highest peak is drawn 10 units tall; e.g. a maximum of
            // 2,000,000 gives 5e-6.
            intense_factor = 10 / max_intense;
            // The m/z range runs from the first entry of the first theoretical list to the last
            // entry of the list at index Number - 1.
            max_mz = function.evi.TheoricalIsotopicMZList[function.evi.Number - 1].Last();
            min_mz = function.evi.TheoricalIsotopicMZList[0].First();
            int sum = 0;
            foreach (List<double> preScan in function.evi.TheoricalIsotopicMZList)
            {
                sum += preScan.Count;
            }
            // Each isotope trace gets its own depth row: two groups of three isotopes give sum 6
            // and a spacing of 25/7 ≈ 3.57. The +1 leaves room for the gap rows that the drawing
            // methods skip between groups.
            mz_factor = 25.0 / (sum + 1);
            // The last drawn scan index is ScanTime.Count - 2. For 12 scan times, max_scan is 10,
            // scan_factor is 10/10 = 1.0, and columns sit at x = 1 to 11.
            max_scan = function.evi.ScanTime.Count - 2;
            min_scan = 0;
            scan_factor = 10.0 / (max_scan - min_scan);
        }

        /// <summary>
        /// Builds one filled ribbon mesh per isotope trace. The mesh rises from a base at y = 0 to
        /// each scan's scaled intensity and is shaded by height with a horizontal gradient.
        /// </summary>
        private void UseGeometry()
        {
            double alpha = d3_alpha_slider.Value;
            ModelVisual3D modelsVisual = new ModelVisual3D();
            Model3DGroup modelsGroup = new Model3DGroup();
            //设置光源
            DirectionalLight myDirectionalLight = new DirectionalLight(Colors.Black, new Vector3D(10, 25, -1.0));
            modelsGroup.Children.Add(myDirectionalLight);
            int sum = 0;
            for (int i = 0; i < function.evi.Number; i++)
            {
                sum += function.evi.TheoricalIsotopicMZList[i].Count;
            }
            // Adds one slot per group and one more, because generateIndex skips an index after
            // each group. The skipped slots stay null and are never added to the scene.
            sum += function.evi.Number + 1;
            GeometryModel3D[] dimensionAModels = new GeometryModel3D[sum];
            MeshGeometry3D[] geometryAMeshs = new MeshGeometry3D[sum];
            modelsVisual.Content = modelsGroup;
            viewport3D.Children.Add(modelsVisual);
            Point3DCollection[] point3D_Collection = new Point3DCollection[sum];
            Int32Collection[] int32_Collection = new Int32Collection[sum];
            PointCollection[] point_Collection = new PointCollection[sum];
            LinearGradientBrush[] lgBrush = new LinearGradientBrush[sum];
            int generateIndex = 0;
            for (int i = 0; i < function.evi.Number; i++)
            {
                for (int j = 0; j < function.evi.TheoricalIsotopicMZList[i].Count; j++)
                {
                    dimensionAModels[generateIndex] = new GeometryModel3D();
                    geometryAMeshs[generateIndex] = new MeshGeometry3D();
                    dimensionAModels[generateIndex].Geometry = geometryAMeshs[generateIndex];
                    modelsGroup.Children.Add(dimensionAModels[generateIndex]);

                    point3D_Collection[generateIndex] = new Point3DCollection();
                    point3D_Collection[generateIndex].Clear();
                    int32_Collection[generateIndex] = new Int32Collection();
                    int32_Collection[generateIndex].Clear();
                    point_Collection[generateIndex] = new PointCollection();
                    point_Collection[generateIndex].Clear();
                    lgBrush[generateIndex] = new LinearGradientBrush();

                    int distance = 0;
                    // Each scan adds three vertices: two base points and the peak top. The x
                    // position is (scan + 1) × scan_factor, since distance equals scan when
                    // min_scan is 0.
                    for (int scan = min_scan; scan <= max_scan; scan++)
                    {
                        //绘制柱形
                        double x = (distance + 1) * scan_factor;
                        double y = function.evi.ActualIsotopicPeakList[i][j][scan] * intense_factor;
                        double z = (generateIndex + 1) * mz_factor;
                        distance++;
                        // A non-zero peak gets a base 0.6 wide in depth (z ± 0.3). At zero
                        // intensity both base points collapse onto the trace line, so flat
                        // stretches have no width.
                        if (y > 0)
                        {
                            point3D_Collection[generateIndex].Add(new Point3D(x, 0, z + 0.3));
                            point3D_Collection[generateIndex].Add(new Point3D(x, 0, z - 0.3));
                        }
                        else
                        {
                            point3D_Collection[generateIndex].Add(new Point3D(x, 0, z));
                            point3D_Collection[generateIndex].Add(new Point3D(x, 0, z));
                        }
                        point3D_Collection[generateIndex].Add(new Point3D(x, y, z));
                    }

                    //生成Mesh
                    for (int point = 0; point < point3D_Collection[generateIndex].Count; point += 3)
                    {
                        point_Collection[generateIndex].Add(new System.Windows.Point(0, 0));
                        point_Collection[generateIndex].Add(new System.Windows.Point(0, 0));
                        point_Collection[generateIndex].Add(new System.Windows.Point(point3D_Collection[generateIndex][point + 2].Y / 10, 0));
                    }
                    point_Collection[generateIndex].Freeze();
                    geometryAMeshs[generateIndex].TextureCoordinates = point_Collection[generateIndex];

                    point3D_Collection[generateIndex].Freeze();
                    geometryAMeshs[generateIndex].Positions = point3D_Collection[generateIndex];
                    // Starting at 5 pairs each scan's triple (p-2, p-1, p) with the previous one
                    // (p-5, p-4, p-3). Four triangles join the two z+0.3 base points to both tops
                    // and the two z-0.3 base points to both tops, forming a tent-shaped strip. A
                    // trace with one scan gets no triangles.
                    for (int point = 5; point < point3D_Collection[generateIndex].Count; point += 3)
                    {
                        int32_Collection[generateIndex].Add(point - 2);
                        int32_Collection[generateIndex].Add(point - 3);
                        int32_Collection[generateIndex].Add(point - 5);
                        int32_Collection[generateIndex].Add(point - 4);
                        int32_Collection[generateIndex].Add(point - 3);
                        int32_Collection[generateIndex].Add(point - 1);
                        int32_Collection[generateIndex].Add(point - 3);
                        int32_Collection[generateIndex].Add(point - 2);
                        int32_Collection[generateIndex].Add(point);
                        int32_Collection[generateIndex].Add(point);
                        int32_Collection[generateIndex].Add(point - 1);
                        int32_Collection[generateIndex].Add(point - 3);
                    }
                    int32_Collection[generateIndex].Freeze();
                    geometryAMeshs[generateIndex].TriangleIndices = int32_Collection[generateIndex];
                    lgBrush[generateIndex].StartPoint = new System.Windows.Point(0, 0);
                    lgBrush[generateIndex].EndPoint = new System.Windows.Point(1, 0);
                    // Even isotope groups use the full gradient colours and odd groups use every
                    // channel halved, so neighbouring groups are told apart by shade. The slider
                    // value becomes the alpha of every stop.
                    if (i % 2 == 0)
                    {
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, Colors.DarkBlue.R, Colors.DarkBlue.G, Colors.DarkBlue.B), 0));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, Colors.SkyBlue.R, Colors.SkyBlue.G, Colors.SkyBlue.B), 0.1));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, Colors.Lime.R, Colors.Lime.G, Colors.Lime.B), 0.25));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, Colors.Gold.R, Colors.Gold.G, Colors.Gold.B), 0.5));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, Colors.Red.R, Colors.Red.G, Colors.Red.B), 1));
                    }
                    else
                    {
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, (byte)(Colors.DarkBlue.R / 2.0), (byte)(Colors.DarkBlue.G / 2.0), (byte)(Colors.DarkBlue.B / 2.0)), 0));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, (byte)(Colors.SkyBlue.R / 2.0), (byte)(Colors.SkyBlue.G / 2.0), (byte)(Colors.SkyBlue.B / 2.0)), 0.1));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, (byte)(Colors.Lime.R / 2.0), (byte)(Colors.Lime.G / 2.0), (byte)(Colors.Lime.B / 2.0)), 0.25));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, (byte)(Colors.Gold.R / 2.0), (byte)(Colors.Gold.G / 2.0), (byte)(Colors.Gold.B / 2.0)), 0.5));
                        lgBrush[generateIndex].GradientStops.Add(new GradientStop(Color.FromArgb((byte)alpha, (byte)(Colors.Red.R / 2.0), (byte)(Colors.Red.G / 2.0), (byte)(Colors.Red.B / 2.0)), 1));
                    }

                    // The same gradient goes on both faces, so a ribbon seen from behind is
                    // coloured and not black.
                    MaterialGroup frontMaterial = new MaterialGroup();
                    MaterialGroup backMaterial = new MaterialGroup();
                    frontMaterial.Children.Add(new DiffuseMaterial(lgBrush[generateIndex]));
                    frontMaterial.Children.Add(new EmissiveMaterial(lgBrush[generateIndex]));
                    backMaterial.Children.Add(new DiffuseMaterial(lgBrush[generateIndex]));
                    backMaterial.Children.Add(new EmissiveMaterial(lgBrush[generateIndex]));
                    dimensionAModels[generateIndex].Material = frontMaterial;
                    dimensionAModels[generateIndex].BackMaterial = backMaterial;
                    generateIndex++;
                }
                // Skips one depth row after each group, leaving a visible gap between isotope
                // groups.
                generateIndex++;
            }
            Petzold.Media3D.WireLine myLineS = new Petzold.Media3D.WireLine();
            // Marks the overall start scan with a line on the floor that runs the full depth.
            // (StartTime + 1) × scan_factor matches the x of that scan's column; e.g. StartTime 4
            // with factor 1.0 gives x = 5.
            double x1 = (function.evi.StartTime + 1) * scan_factor;
            double y1 = 0;
            double z1 = 0;
            double z2 = (generateIndex + 1) * mz_factor;
            Point3D s1 = new Point3D(x1, y1, z1);
            Point3D s2 = new Point3D(x1, y1, z2);
            myLineS.Point1 = s1;
            myLineS.Point2 = s2;
            myLineS.Color = Colors.Black;
            myLineS.Thickness = 1.0;
            viewport3D.Children.Add(myLineS);

            myLineS = new Petzold.Media3D.WireLine();
            // The matching line at the overall end scan.
            x1 = (function.evi.EndTime + 1) * scan_factor;
            s1 = new Point3D(x1, y1, z1);
            s2 = new Point3D(x1, y1, z2);
            myLineS.Point1 = s1;
            myLineS.Point2 = s2;
            myLineS.Color = Colors.Black;
            myLineS.Thickness = 1.0;
            viewport3D.Children.Add(myLineS);
        }

        /// <summary>
        /// Draws each isotope trace as a polyline through its scaled intensities, using the same x
        /// and z layout as UseGeometry, with start and end markers.
        /// </summary>
        private void UseWirePolyLine()
        {
            //方法2.使用WirePolyline画图
            Color[,] _color = new Color[2, 4];
            // The colour row follows the group (i % 2) and the column follows the isotope within
            // the group.
            _color[0, 0] = Color.FromRgb(16, 37, 63);
            _color[0, 1] = Color.FromRgb(22, 55, 94);
            _color[0, 2] = Color.FromRgb(85, 142, 213);
            _color[0, 3] = Color.FromRgb(142, 180, 227);
            _color[1, 0] = Color.FromRgb(99, 36, 35);
            _color[1, 1] = Color.FromRgb(149, 55, 52);
            _color[1, 2] = Color.FromRgb(217, 150, 148);
            _color[1, 3] = Color.FromRgb(229, 185, 183);
            int sum = 0;
            foreach (List<double> temp in function.evi.TheoricalIsotopicMZList)
            {
                sum += temp.Count;
            }
            Petzold.Media3D.WirePolyline[] myLine = new Petzold.Media3D.WirePolyline[sum];
            int lineIndex = 0;
            int generateIndex = 0;
            int distance;
            double x;
            double y;
            for (int i = 0; i < function.evi.Number; i++)
            {
                // When per-group bounds exist, StartTimes and EndTimes are indexed by group, so
                // each needs at least Number entries. Each thick line spans only its own group's
                // rows; e.g. with generateIndex 0 and three isotopes, the traces sit in rows 1–3
                // and the line runs from row 0.5 to row 3.5.
                if (function.evi.StartTimes.Count > 0)
                {
                    //画起始线，绘制图例
                    Petzold.Media3D.WireLine myLineS = new Petzold.Media3D.WireLine();
                    double x1 = (function.evi.StartTimes[i] + 1) * scan_factor;
                    double y1 = 0;
                    double z1 = (generateIndex + 0.5) * mz_factor;
                    double z2 = (generateIndex + function.evi.TheoricalIsotopicMZList[i].Count + 0.5) * mz_factor;
                    Point3D s1 = new Point3D(x1, y1, z1);
                    Point3D s2 = new Point3D(x1, y1, z2);
                    myLineS.Point1 = s1;
                    myLineS.Point2 = s2;
                    myLineS.Color = Colors.Black;
                    myLineS.Thickness = 4.0;
                    viewport3D.Children.Add(myLineS);

                    myLineS = new Petzold.Media3D.WireLine();
                    x1 = (function.evi.EndTimes[i] + 1) * scan_factor;
                    s1 = new Point3D(x1, y1, z1);
                    s2 = new Point3D(x1, y1, z2);
                    myLineS.Point1 = s1;
                    myLineS.Point2 = s2;
                    myLineS.Color = Colors.Black;
                    myLineS.Thickness = 4.0;
                    viewport3D.Children.Add(myLineS);
                }
                for (int j = 0; j < function.evi.TheoricalIsotopicMZList[i].Count; j++)
                {
                    Point3DCollection points = new Point3DCollection();
                    distance = 0;
                    // Unlike the mesh, every scan adds one point at its actual height, zeros
                    // included.
                    for (int scan = min_scan; scan <= max_scan; scan++)
                    {
                        x = (distance + 1) * scan_factor;
                        y = function.evi.ActualIsotopicPeakList[i][j][scan] * intense_factor;
                        double z = (generateIndex + 1) * mz_factor;
                        distance++;
                        points.Add(new Point3D(x, y, z));
                    }
                    generateIndex++;

                    myLine[lineIndex] = new Petzold.Media3D.WirePolyline();
                    myLine[lineIndex].Points = points;
                    // The fifth and later isotopes of a group (j ≥ 4) all reuse the last colour of
                    // the group's row.
                    if (j / 4 >= 1)
                    {
                        myLine[lineIndex].Color = _color[i % 2, 3];
                    }
                    else
                    {
                        myLine[lineIndex].Color = _color[i % 2, j % 4];
                    }

                    myLine[lineIndex].Thickness = 3.0;
                    viewport3D.Children.Add(myLine[lineIndex]);
                    lineIndex++;
                }
                //由于两个同位素分布图之间有间距，因此generateIndex自增1多次
                generateIndex++;
            }
            //绘制起始线end
            Petzold.Media3D.WireLine myLineS2 = new Petzold.Media3D.WireLine();
            // The overall start and end scans are drawn as thin lines across the full depth, in a
            // different colour from the per-group bounds above.
            x = (function.evi.StartTime + 1) * scan_factor;
            y = 0;
            double z3 = 0;
            double z4 = (generateIndex + 1) * mz_factor;
            Point3D s3 = new Point3D(x, y, z3);
            Point3D s4 = new Point3D(x, y, z4);
            myLineS2.Point1 = s3;
            myLineS2.Point2 = s4;
            myLineS2.Color = Colors.ForestGreen;
            myLineS2.Thickness = 1.0;
            viewport3D.Children.Add(myLineS2);

            myLineS2 = new Petzold.Media3D.WireLine();
            x = (function.evi.EndTime + 1) * scan_factor;
            s3 = new Point3D(x, y, z3);
            s4 = new Point3D(x, y, z4);
            myLineS2.Point1 = s3;
            myLineS2.Point2 = s4;
            myLineS2.Color = Colors.ForestGreen;
            myLineS2.Thickness = 1.0;
            viewport3D.Children.Add(myLineS2);
        }
        private void show_all_clk(Object sender, RoutedEventArgs e)
        {
            // Restores the full list: the PSMs are refiltered with threshold 0.01 and the manual
            // subset is discarded.
            update_psms_By_FDR(0.01);
            display_psms = null;           
            // If the checkbox is on, it is turned off and its handler is run with null arguments,
            // so the handler acts on the unchecked state before the peptides are rebuilt.
            if (other_psms_cbx.IsChecked.Value)
            {
                other_psms_cbx.IsChecked = false;
                other_psms_cbx_clk(null, null);
            }
           
            initial_Peptide();
        }

        /// <summary>
        /// Copies the grid's current selection into selected_psms, casting each row to PSM; the
        /// list keeps the grid's selection order.
        /// </summary>
        private void update_selected_psms()
        {
            selected_psms.Clear();
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                selected_psms.Add((PSM)data.SelectedItems[i]);
            }
        }

        /// <summary>
        /// Keeps only the selected rows. A new collection becomes the grid source, so later
        /// removals work on this subset.
        /// </summary>
        private void remove_others_clk(Object sender, RoutedEventArgs e)
        {
            update_selected_psms();
            display_psms = new ObservableCollection<PSM>(selected_psms);
            data.ItemsSource = display_psms;
            display_size.Text = "" + display_psms.Count;
        }

        /// <summary>
        /// Drops every displayed PSM whose Id was selected and keeps the rest in their display
        /// order. For example, displayed Ids 1, 2, 3 with 2 selected leave 1 and 3 and show "2".
        /// </summary>
        private void remove_selected_clk(Object sender, RoutedEventArgs e)
        {
            update_selected_psms();
            int i;
            Hashtable hash = new Hashtable();
            for (i = 0; i < selected_psms.Count; i++)
            {
                hash[selected_psms[i].Id] = 1;
            }
            ObservableCollection<PSM> temp = new ObservableCollection<PSM>();
            for (i = 0; i < display_psms.Count; i++)
            {
                // A Hashtable returns null for an Id that was never added, which marks a row to
                // keep.
                if (hash[display_psms[i].Id] == null)
                {
                    temp.Add(display_psms[i]);
                }
            }
            display_psms = temp;
            data.ItemsSource = display_psms;
            display_size.Text = "" + display_psms.Count;
            // No row remains selected once the grid source is replaced.
            selected_size.Text = "0";
        }

        /// <summary>
        /// Copies the titles of the selected rows, one per line with no trailing newline; with no
        /// selection nothing is copied.
        /// </summary>
        private void copy_title_clk(Object sender, RoutedEventArgs e)
        {
            selected_psms.Clear();
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                selected_psms.Add((PSM)data.SelectedItems[i]);
            }
            if (selected_psms == null || selected_psms.Count == 0) return;
            string str = "";
            for (int i = 0; i < selected_psms.Count - 1; i++)
            {
                str += selected_psms[i].Title + "\n";
            }
            str += selected_psms.Last().Title;
            copyToClipboard(str);
        }

        /// <summary>
        /// Any exception from setting clipboard text is caught and ignored, so a failed copy shows
        /// no message and leaves the window running.
        /// </summary>
        private void copyToClipboard(string txt)
        {
            try
            {
                Clipboard.SetData(DataFormats.Text, txt);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Copies the Sq value of each selected row in the same one-per-line format as the title
        /// copy.
        /// </summary>
        private void copy_SQ_clk(Object sender, RoutedEventArgs e)
        {
            selected_psms.Clear();
            for (int i = 0; i < data.SelectedItems.Count; i++)
            {
                selected_psms.Add((PSM)data.SelectedItems[i]);
            }
            if (selected_psms == null || selected_psms.Count == 0) return;
            string str = "";
            for (int i = 0; i < selected_psms.Count - 1; i++)
            {
                str += selected_psms[i].Sq + "\n";
            }
            str += selected_psms.Last().Sq;
            copyToClipboard(str);
        }

    }
}
