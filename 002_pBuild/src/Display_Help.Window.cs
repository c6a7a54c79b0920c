using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace pBuild
{
    /// <summary>
    /// The parts of Display_Help that are built with the main window: the summary charts it
    /// hands itself to, the MS1 overlays that read its settings, and the WPF colour of a
    /// modification.
    /// </summary>
    public partial class Display_Help
    {
        public MainWindow mainW;

        private List<BoxPlot_Help> boxplots;
        private List<MassError_Raw> mass_errors;

        /// <summary>
        /// One box per raw file with target PSMs, in raw order (boxplots holds only those).
        /// </summary>
        public Display_Help(List<BoxPlot_Help> boxplots, List<MassError_Raw> mass_errors, List<Scan_Raw> scans, MainWindow mainW)
        {
            this.boxplots = boxplots;
            this.mass_errors = mass_errors;
            this.mainW = mainW;
        }

        private List<Mixed_Spectra> mixed_spectra;

        public Display_Help(List<Mixed_Spectra> mixed_spectra, MainWindow mainW)
        {
            this.mixed_spectra = mixed_spectra;
            this.mainW = mainW;
        }

        /// <summary>
        /// specific: the shares of specific, C-term specific, N-term specific and non-specific
        /// peptides.
        /// </summary>
        public Display_Help(List<double> specific, MainWindow mainW)
        {
            this.x_values = specific;
            this.mainW = mainW;
        }

        private List<Identification_Modification> modifications;

        public Display_Help(List<Identification_Modification> modifications, MainWindow mainW)
        {
            this.modifications = modifications;
            this.mainW = mainW;
        }

        /// <summary>
        /// A summary distribution (length, missed cleavages, raw rates) as (x = mz, y = intensity).
        /// </summary>
        public Display_Help(List<PEAK_MS1> distribution, MainWindow mainW)
        {
            this.peaks1 = distribution;
            this.mainW = mainW;
        }

        public static Color get_brush_color(int index)
        {
            OxyColor c = colors[index % colors.Length];
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Box plots of the target PSMs' mass deviations in unit ("Da" or "PPM"), one per raw file
        /// with targets, named after the raw file.
        /// </summary>
        public PlotModel display_boxplot(string unit)
        {
            PlotModel model = new PlotModel();
            CategoryAxis raws = new CategoryAxis();
            raws.Position = AxisPosition.Bottom;
            raws.Title = "Raw";
            for (int i = 0; i < mass_errors.Count; i++)
            {
                if (mass_errors[i].Target_MassError_Scores.Count == 0)
                {
                    continue;
                }
                string name = (i + 1).ToString();
                foreach (DictionaryEntry raw in mainW.title_hash)
                {
                    if ((int)raw.Value == i)
                    {
                        name = (string)raw.Key;
                    }
                }
                raws.Labels.Add(name);
            }
            double max = mass_errors.Count == 0 ? 0 : mass_errors.Max(r => unit == "Da" ? r.Max_MassError_Da : r.Max_MassError_PPM);
            max = max > 0 ? max * 1.1 : 1;
            model.Axes.Add(raws);
            model.Axes.Add(axis(AxisPosition.Left, "Mass Deviation (" + (unit == "Da" ? "Da" : "ppm") + ")", -max, max));
            BoxPlotSeries series = new BoxPlotSeries();
            series.Fill = OxyColors.LightSkyBlue;
            series.BoxWidth = 0.5;
            for (int i = 0; i < boxplots.Count; i++)
            {
                BoxPlot_Help b = boxplots[i];
                BoxPlotItem item = new BoxPlotItem(i, b.Lower_Whisker, b.Box_Bottom, b.Median, b.Box_Top, b.Upper_Whisker);
                item.Outliers = b.Outliers;
                series.Items.Add(item);
            }
            model.Series.Add(series);
            return model;
        }

        /// <summary>
        /// Number of spectra identified with 1, 2, ... peptides.
        /// </summary>
        public PlotModel display_mixed_spectra()
        {
            return distribution(mixed_spectra.Select(m => new PEAK_MS1(m.peptide_number, m.spectra_number, 0)).ToList(), "#Peptides per Spectrum", "#Spectra");
        }

        public PlotModel display_specific()
        {
            PlotModel model = new PlotModel();
            PieSeries series = new PieSeries();
            string[] names = new string[] { "Specific", "C-term Specific", "N-term Specific", "Non-Specific" };
            for (int i = 0; i < names.Length && i < x_values.Count; i++)
            {
                series.Slices.Add(new PieSlice(names[i], x_values[i]) { Fill = colors[i] });
            }
            series.InsideLabelFormat = "";
            series.OutsideLabelFormat = "{1}: {2:0.0}%";
            model.Series.Add(series);
            return model;
        }

        /// <summary>
        /// Number of target PSMs carrying each modification.
        /// </summary>
        public PlotModel display_modification()
        {
            PlotModel model = new PlotModel();
            CategoryAxis names = new CategoryAxis();
            names.Position = AxisPosition.Left;
            names.StartPosition = 1;
            names.EndPosition = 0;
            BarSeries series = new BarSeries();
            series.FillColor = OxyColors.SteelBlue;
            series.LabelFormatString = "{0:N0}";
            foreach (Identification_Modification modification in modifications)
            {
                names.Labels.Add(modification.modification_name);
                series.Items.Add(new BarItem(modification.psm_number));
            }
            model.Axes.Add(names);
            model.Axes.Add(axis(AxisPosition.Bottom, "#PSMs", 0, double.NaN));
            model.Series.Add(series);
            return model;
        }

        public PlotModel display_length()
        {
            return distribution(peaks1, "Peptide Length", "#Peptides");
        }

        public PlotModel display_missed_cleavage()
        {
            return distribution(peaks1, "#Missed Cleavages", "#Peptides");
        }

        public PlotModel display_raw_rate()
        {
            return distribution(peaks1, "Raw", "Identification Rate");
        }

        /// <summary>
        /// One bar of height intensity at each mz.
        /// </summary>
        private static PlotModel distribution(List<PEAK_MS1> points, string x_title, string y_title)
        {
            PlotModel model = new PlotModel();
            double max = points.Count == 0 ? 0 : points.Max(p => p.intensity);
            model.Axes.Add(axis(AxisPosition.Bottom, x_title, points.Count == 0 ? 0 : points.Min(p => p.mz) - 1, points.Count == 0 ? 1 : points.Max(p => p.mz) + 1));
            model.Axes.Add(axis(AxisPosition.Left, y_title, 0, max > 0 ? max * 1.1 : 1));
            RectangleBarSeries series = new RectangleBarSeries();
            series.FillColor = OxyColors.SteelBlue;
            foreach (PEAK_MS1 point in points)
            {
                series.Items.Add(new RectangleBarItem(point.mz - 0.4, 0, point.mz + 0.4, point.intensity));
            }
            model.Series.Add(series);
            return model;
        }

        /// <summary>
        /// Draws each theoretical isotope envelope over the thinned MS1 peaks of model: a marker at
        /// every theoretical m/z, scaled so that the envelope's most abundant peak stands as high as
        /// the drawn peak within the window's MS1 tolerance of it (half height when none is).
        /// </summary>
        public void display_eagle_eye(List<Theory_IOSTOPE> theory_isotopes, Spectra_MS1 ms1, PlotModel model, MainWindow mainW)
        {
            List<LineSeries> peaks = model.Series.TakeWhile(s => s is LineSeries).Cast<LineSeries>().ToList();
            for (int j = 0; j < theory_isotopes.Count; j++)
            {
                Theory_IOSTOPE isotope = theory_isotopes[j];
                if (isotope.mz.Count == 0)
                {
                    continue;
                }
                int apex = isotope.intensity.IndexOf(isotope.intensity.Max());
                double apex_mz = isotope.mz[apex];
                LineSeries observed = peaks.Where(p => Math.Abs(p.Points[0].X - apex_mz) <= apex_mz * mainW.ms1_mass_error).OrderByDescending(p => p.Points[1].Y).FirstOrDefault();
                double scale = (observed == null ? 50 : observed.Points[1].Y) / isotope.intensity[apex];
                ScatterSeries envelope = new ScatterSeries();
                envelope.MarkerType = MarkerType.Triangle;
                envelope.MarkerSize = 4;
                envelope.MarkerFill = colors[j % colors.Length];
                envelope.XAxisKey = model.Axes[1].Key;
                envelope.YAxisKey = model.Axes[0].Key;
                envelope.TrackerFormatString = "Theoretical m/z: {2:0.00000}\nIntensity: {4:0.00}";
                for (int i = 0; i < isotope.mz.Count; i++)
                {
                    envelope.Points.Add(new ScatterPoint(isotope.mz[i], isotope.intensity[i] * scale));
                }
                model.Series.Add(envelope);
            }
        }

        /// <summary>
        /// Draws the chromatograms of ms_list (one per isotope envelope, or the two m/z typed in
        /// the window when it does not animate) in the top right of the MS1 model, scans min_scan
        /// to max_scan, with the current MS1 scan marked and index the isotope peak they follow.
        /// Replaces the chromatograms drawn before, so the animation can call it again.
        /// </summary>
        public void display_chrom(List<List<PEAK_MS1>> ms_list, PlotModel model, int scan, int min_scan, int max_scan, int index)
        {
            Axis chrom_x = model.Axes.FirstOrDefault(a => a.Key == "ChromX");
            Axis chrom_y = model.Axes.FirstOrDefault(a => a.Key == "ChromY");
            if (chrom_x == null || chrom_y == null)
            {
                return;
            }
            foreach (Annotation old in model.Annotations.Where(a => "chrom".Equals(a.Tag)).ToList())
            {
                model.Annotations.Remove(old);
            }
            double max = ms_list.SelectMany(l => l).Select(p => p.intensity).DefaultIfEmpty(0).Max();
            chrom_x.IsAxisVisible = true;
            chrom_y.IsAxisVisible = true;
            chrom_x.Minimum = min_scan;
            chrom_x.Maximum = Math.Max(max_scan, min_scan + 1);
            chrom_y.Minimum = 0;
            chrom_y.Maximum = max > 0 ? max * 1.1 : 1;
            chrom_x.Reset();
            chrom_y.Reset();
            for (int i = 0; i < ms_list.Count; i++)
            {
                PolylineAnnotation line = new PolylineAnnotation();
                line.Points.AddRange(ms_list[i].Select(p => new DataPoint(p.scan, p.intensity)));
                line.Color = colors[i % colors.Length];
                line.LineStyle = LineStyle.Solid;
                chrom_annotation(line, chrom_x, chrom_y);
                model.Annotations.Add(line);
            }
            LineAnnotation current = new LineAnnotation();
            current.Type = LineAnnotationType.Vertical;
            current.X = scan;
            current.Color = OxyColors.Gray;
            current.LineStyle = LineStyle.Dash;
            chrom_annotation(current, chrom_x, chrom_y);
            model.Annotations.Add(current);
            TextAnnotation title = new TextAnnotation();
            title.Text = mainW.is_display_animation ? "M+" + index : mainW.ms1_mz1_txt.Text + " / " + mainW.ms1_mz2_txt.Text;
            title.TextPosition = new DataPoint(min_scan, chrom_y.Maximum);
            title.TextHorizontalAlignment = HorizontalAlignment.Left;
            title.TextVerticalAlignment = VerticalAlignment.Top;
            title.Stroke = OxyColors.Transparent;
            chrom_annotation(title, chrom_x, chrom_y);
            model.Annotations.Add(title);
            model.InvalidatePlot(false);
        }

        private static void chrom_annotation(TransposableAnnotation annotation, Axis chrom_x, Axis chrom_y)
        {
            annotation.XAxisKey = chrom_x.Key;
            annotation.YAxisKey = chrom_y.Key;
            annotation.Tag = "chrom";
        }
    }
}
