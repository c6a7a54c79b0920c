using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;

namespace pBuild
{
    /// <summary>
    /// Builds the PlotModels the main window shows. Each constructor takes the data of one kind of
    /// chart and the matching display_* method draws it. This part touches no WPF type; the parts
    /// built with the MainWindow are in Display_Help.Window.cs.
    ///
    /// The spectrum models keep their axes in a fixed order that the callers index:
    /// MS2: [0] intensity (Key "Intensity"), [1] m/z ("MZ"), [2] ladder band ("Ladder"), [3] mass
    /// deviation of the matched ions ("Error").
    /// MS1: [0] intensity, [1] m/z, [2] chromatogram scans ("ChromX"), [3] header band ("Header",
    /// the caller writes its texts at Y = 0), [4] chromatogram intensity ("ChromY").
    /// </summary>
    public partial class Display_Help
    {
        public PSM_Help Psm_help;
        public Display_Detail_Help ddh = new Display_Detail_Help();
        public Display_Detail_Help_MS1 ddhms1 = new Display_Detail_Help_MS1();

        private Spectra_MS1 ms1;
        /// <summary>
        /// Two chromatograms (display_chromatogram), or one summary distribution in peaks1 as
        /// (x = mz, y = intensity) points.
        /// </summary>
        private List<PEAK_MS1> peaks1;
        private List<PEAK_MS1> peaks2;
        /// <summary>
        /// Bin starts and counts of a histogram (score: target in n_values, decoy in n_values2).
        /// </summary>
        private List<double> x_values;
        private List<int> n_values;
        private List<int> n_values2;
        private int max_value;
        private int[] fdr_bins;

        /// <summary>
        /// The peptides of the last display_ms2 and which of their N- and C-terminal fragments
        /// (index = fragment length) matched, for the ladder.
        /// </summary>
        private List<Peptide> ladder_peps = new List<Peptide>();
        private List<bool[]> n_matched = new List<bool[]>();
        private List<bool[]> c_matched = new List<bool[]>();

        /// <summary>
        /// Colours of the ion series (peptide k: C-terminal 2k, N-terminal 2k+1), of the
        /// chromatograms and of the modifications (get_brush_color).
        /// </summary>
        internal static readonly OxyColor[] colors = new OxyColor[] { OxyColors.Red, OxyColors.Blue, OxyColors.Green, OxyColors.DarkOrange,
            OxyColors.Purple, OxyColors.Brown, OxyColors.Magenta, OxyColors.Teal, OxyColors.Olive, OxyColors.Navy };

        public Display_Help()
        {
        }

        public Display_Help(Spectra_MS1 ms1, PSM_Help psm_help, Display_Detail_Help ddh, Display_Detail_Help_MS1 ddhms1) : this(psm_help, ddh, ddhms1)
        {
            this.ms1 = ms1;
        }

        public Display_Help(PSM_Help psm_help, Display_Detail_Help ddh, Display_Detail_Help_MS1 ddhms1)
        {
            this.Psm_help = psm_help;
            this.ddh = ddh;
            this.ddhms1 = ddhms1;
        }

        public Display_Help(List<PEAK_MS1> peaks1, List<PEAK_MS1> peaks2)
        {
            this.peaks1 = peaks1;
            this.peaks2 = peaks2;
        }

        public Display_Help(List<double> score_x, List<int> n_target, List<int> n_decoy, int max_spectra)
        {
            this.x_values = score_x;
            this.n_values = n_target;
            this.n_values2 = n_decoy;
            this.max_value = max_spectra;
        }

        public Display_Help(List<double> x, List<int> n, int max)
        {
            this.x_values = x;
            this.n_values = n;
            this.max_value = max;
        }

        /// <summary>
        /// scores_bin[k] counts the target PSMs whose FDR (q-value) falls in bin k, that is above
        /// (k - 1) * 0.0001 and at most k * 0.0001; bin 0 holds the q-values of 0.
        /// </summary>
        public Display_Help(int[] scores_bin)
        {
            this.fdr_bins = scores_bin;
        }

        private static LinearAxis axis(AxisPosition position, string title, double min, double max)
        {
            LinearAxis a = new LinearAxis();
            a.Position = position;
            a.Title = title;
            a.Minimum = min;
            a.Maximum = max;
            return a;
        }

        private static LinearAxis band_axis(string key, double start, double end)
        {
            LinearAxis a = axis(AxisPosition.Left, "", 0, 1);
            a.Key = key;
            a.StartPosition = start;
            a.EndPosition = end;
            a.IsAxisVisible = false;
            a.IsZoomEnabled = false;
            a.IsPanEnabled = false;
            return a;
        }

        /// <summary>
        /// Bars [x[i], x[i] + width] of height n[i].
        /// </summary>
        private static RectangleBarSeries bars(List<double> x, List<int> n, string title, OxyColor color)
        {
            RectangleBarSeries series = new RectangleBarSeries();
            series.Title = title;
            series.FillColor = OxyColor.FromAColor(160, color);
            series.StrokeColor = color;
            double width = x.Count > 1 ? x[1] - x[0] : 1;
            for (int i = 0; i < x.Count && i < n.Count; i++)
            {
                series.Items.Add(new RectangleBarItem(x[i], 0, x[i] + width, n[i]));
            }
            return series;
        }

        /// <summary>
        /// Histogram of the -lg(Score) of target and decoy PSMs, bins starting at score_x.
        /// </summary>
        public PlotModel display_score()
        {
            PlotModel model = new PlotModel();
            double width = x_values.Count > 1 ? x_values[1] - x_values[0] : 1;
            model.Axes.Add(axis(AxisPosition.Bottom, "-lg(Score)", 0, x_values.Count == 0 ? 1 : x_values.Last() + width));
            model.Axes.Add(axis(AxisPosition.Left, "#Spectra", 0, Math.Max(1, max_value * 1.1)));
            model.Series.Add(bars(x_values, n_values, "Target", OxyColors.Blue));
            model.Series.Add(bars(x_values, n_values2, "Decoy", OxyColors.Red));
            model.Legends.Add(new Legend());
            return model;
        }

        /// <summary>
        /// Histogram of the log2 ratios, bins starting at x.
        /// </summary>
        public PlotModel display_quantification()
        {
            PlotModel model = new PlotModel();
            double width = x_values.Count > 1 ? x_values[1] - x_values[0] : 1;
            model.Axes.Add(axis(AxisPosition.Bottom, "log2(Ratio)", x_values.Count == 0 ? 0 : x_values[0], x_values.Count == 0 ? 1 : x_values.Last() + width));
            model.Axes.Add(axis(AxisPosition.Left, "#PSMs", 0, Math.Max(1, max_value * 1.1)));
            model.Series.Add(bars(x_values, n_values, "", OxyColors.SteelBlue));
            return model;
        }

        /// <summary>
        /// Number of PSMs (X) kept at each FDR (Y), one point per 0.0001 of FDR from 0, and the
        /// draggable line at fdr_value. The line is the only annotation: the window reads it as
        /// Annotations[0] and Annotations.Last(), and shrinks it back when the mouse is released.
        /// </summary>
        public PlotModel display_FDR(double fdr_value)
        {
            PlotModel model = new PlotModel();
            LinearAxis x = axis(AxisPosition.Bottom, "#PSMs", 0, double.NaN);
            x.StringFormat = "N0";
            model.Axes.Add(x);
            LinearAxis y = axis(AxisPosition.Left, "FDR", 0, Math.Max((fdr_bins.Length - 1) * 0.0001, fdr_value * 1.5));
            y.StringFormat = "P1";
            y.IsZoomEnabled = false;
            y.IsPanEnabled = false;
            model.Axes.Add(y);
            LineSeries curve = new LineSeries();
            curve.Color = OxyColors.Blue;
            curve.TrackerFormatString = "#PSMs: {2:N0}\nFDR: {4:P2}";
            int count = 0;
            for (int k = 0; k < fdr_bins.Length; k++)
            {
                count += fdr_bins[k];
                curve.Points.Add(new DataPoint(count, k * 0.0001));
            }
            model.Series.Add(curve);

            LineAnnotation line = new LineAnnotation();
            line.Type = LineAnnotationType.Horizontal;
            line.Color = OxyColors.Red;
            line.StrokeThickness = 1;
            line.FontSize = 12;
            line.Y = fdr_value;
            line.TextVerticalAlignment = fdr_value <= 0.045 ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            line.Text = fdr_label(line.Y, curve);
            // Dragging: the line grows while the mouse is down and follows it; the window's
            // MouseUp handler takes the new FDR and shrinks it back.
            line.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left)
                {
                    return;
                }
                line.StrokeThickness *= 3;
                line.FontSize += 4;
                model.InvalidatePlot(false);
                e.Handled = true;
            };
            line.MouseMove += (s, e) =>
            {
                line.Y = Math.Min(Math.Max(line.InverseTransform(e.Position).Y, 0), y.Maximum);
                line.Text = fdr_label(line.Y, curve);
                model.InvalidatePlot(false);
                e.Handled = true;
            };
            model.Annotations.Add(line);
            return model;
        }

        /// <summary>
        /// "FDR:#PSMs" with the point index the window's update_FDR_Line also uses.
        /// </summary>
        private static string fdr_label(double fdr, LineSeries curve)
        {
            int index = (int)((fdr - 0.00005) / 0.0001) + 1;
            index = Math.Min(Math.Max(index, 0), curve.Points.Count - 1);
            return fdr.ToString("P2") + ":" + (index < 0 ? 0 : curve.Points[index].X).ToString("N0");
        }

        /// <summary>
        /// Share of PSMs without a usable ratio (nan_counts[i] / counts[i]) of the number
        /// modifications with the most PSMs, most first.
        /// </summary>
        public PlotModel display_modification_nan_rate(List<int> nan_counts, List<int> counts, List<string> mod_names, int number)
        {
            List<int> order = Enumerable.Range(0, Math.Min(counts.Count, mod_names.Count)).OrderByDescending(i => counts[i]).Take(number).ToList();
            PlotModel model = new PlotModel();
            CategoryAxis names = new CategoryAxis();
            names.Position = AxisPosition.Left;
            names.StartPosition = 1;
            names.EndPosition = 0;
            LinearAxis rate = axis(AxisPosition.Bottom, "NaN rate", 0, 1);
            rate.StringFormat = "P0";
            BarSeries series = new BarSeries();
            series.FillColor = OxyColors.SteelBlue;
            series.LabelFormatString = "{0:P1}";
            foreach (int i in order)
            {
                names.Labels.Add(mod_names[i] + " (" + counts[i] + ")");
                series.Items.Add(new BarItem(counts[i] == 0 ? 0 : (double)nan_counts[i] / counts[i]));
            }
            model.Axes.Add(names);
            model.Axes.Add(rate);
            model.Series.Add(series);
            return model;
        }

        /// <summary>
        /// Predicted fragment intensities upwards against the observed ones downwards, each in
        /// percent of its largest, labelled with flags (the ion names). The three lists are
        /// parallel; an observed intensity of 0 means the ion was not found.
        /// </summary>
        public PlotModel display_predict_model(List<PEAK> predict, List<PEAK> observed, List<string> flags)
        {
            PlotModel model = new PlotModel();
            model.Axes.Add(axis(AxisPosition.Bottom, "m/z", double.NaN, double.NaN));
            model.Axes.Add(axis(AxisPosition.Left, "Predicted / Observed (%)", -110, 110));
            double max_predict = predict.Count == 0 ? 0 : predict.Max(p => Math.Abs(p.Intensity));
            double max_observed = observed.Count == 0 ? 0 : observed.Max(p => p.Intensity);
            StemSeries up = new StemSeries();
            up.Color = OxyColors.Blue;
            up.Title = "Predicted";
            StemSeries down = new StemSeries();
            down.Color = OxyColors.Red;
            down.Title = "Observed";
            for (int i = 0; i < predict.Count; i++)
            {
                double y = max_predict == 0 ? 0 : 100 * predict[i].Intensity / max_predict;
                up.Points.Add(new DataPoint(predict[i].Mass, y));
                TextAnnotation label = new TextAnnotation();
                label.Text = i < flags.Count ? flags[i] : "";
                label.TextPosition = new DataPoint(predict[i].Mass, y);
                label.TextVerticalAlignment = y >= 0 ? VerticalAlignment.Bottom : VerticalAlignment.Top;
                label.Stroke = OxyColors.Transparent;
                label.TextColor = OxyColors.Blue;
                model.Annotations.Add(label);
            }
            for (int i = 0; i < observed.Count; i++)
            {
                down.Points.Add(new DataPoint(observed[i].Mass, max_observed == 0 ? 0 : -100 * observed[i].Intensity / max_observed));
            }
            model.Series.Add(up);
            model.Series.Add(down);
            model.Legends.Add(new Legend());
            return model;
        }

        /// <summary>
        /// The extracted ion chromatograms of mz1 (peaks1) and mz2 (peaks2): intensity by scan.
        /// </summary>
        public PlotModel display_chromatogram(double mz1, double mz2)
        {
            PlotModel model = new PlotModel();
            model.Axes.Add(axis(AxisPosition.Bottom, "Scan", double.NaN, double.NaN));
            model.Axes.Add(axis(AxisPosition.Left, "Intensity", 0, double.NaN));
            List<PEAK_MS1>[] lists = new List<PEAK_MS1>[] { peaks1, peaks2 };
            double[] mzs = new double[] { mz1, mz2 };
            for (int i = 0; i < 2; i++)
            {
                LineSeries series = new LineSeries();
                series.Title = "m/z " + mzs[i].ToString("F5");
                series.Color = colors[i];
                series.MarkerType = MarkerType.Circle;
                series.MarkerFill = colors[i];
                foreach (PEAK_MS1 peak in lists[i])
                {
                    series.Points.Add(new DataPoint(peak.scan, peak.intensity));
                }
                model.Series.Add(series);
            }
            model.Legends.Add(new Legend());
            return model;
        }

        /// <summary>
        /// The MS1 scan between min and max m/z: one two-point line series per peak (the window's
        /// MS1 code reads them that way), the precursor peak in red. Gives back the m/z and index
        /// in ms1.Peaks of the most intense peak within 20 ppm of the theoretical precursor m/z,
        /// or 0 and -1.
        /// </summary>
        public PlotModel display_ms1(double min, double max, ref double pepmass, ref int index)
        {
            if (ms1 == null)
            {
                return null;
            }
            PlotModel model = new PlotModel();
            LinearAxis y = axis(AxisPosition.Left, "Relative Intensity (%)", 0, 110);
            y.Key = "Intensity";
            y.EndPosition = 0.9;
            y.IsZoomEnabled = false;
            y.IsPanEnabled = false;
            LinearAxis x = axis(AxisPosition.Bottom, "m/z", min, max);
            x.Key = "MZ";
            x.AbsoluteMinimum = ms1.Peaks.Count == 0 ? min : Math.Min(min, ms1.Peaks[0].Mass);
            x.AbsoluteMaximum = ms1.Peaks.Count == 0 ? max : Math.Max(max, ms1.Peaks[ms1.Peaks.Count - 1].Mass);
            LinearAxis chrom_x = axis(AxisPosition.Top, "Scan", double.NaN, double.NaN);
            chrom_x.Key = "ChromX";
            chrom_x.StartPosition = 0.6;
            chrom_x.EndPosition = 0.98;
            chrom_x.IsAxisVisible = false;
            chrom_x.IsZoomEnabled = false;
            chrom_x.IsPanEnabled = false;
            LinearAxis chrom_y = band_axis("ChromY", 0.5, 0.85);
            chrom_y.Position = AxisPosition.Right;
            chrom_y.Maximum = double.NaN;
            model.Axes.Add(y);
            model.Axes.Add(x);
            model.Axes.Add(chrom_x);
            model.Axes.Add(band_axis("Header", 0.9, 1));
            model.Axes.Add(chrom_y);

            index = PSM_Help.most_intense(ms1.Peaks, ms1.Pepmass_theory, ms1.Pepmass_theory * 2E-05);
            pepmass = index == -1 ? 0 : ms1.Peaks[index].Mass;
            for (int i = 0; i < ms1.Peaks.Count; i++)
            {
                if (ms1.Peaks[i].Mass < min || ms1.Peaks[i].Mass > max)
                {
                    continue;
                }
                LineSeries peak = new LineSeries();
                peak.Points.Add(new DataPoint(ms1.Peaks[i].Mass, 0));
                peak.Points.Add(new DataPoint(ms1.Peaks[i].Mass, ms1.Peaks[i].Intensity));
                peak.Color = i == index ? OxyColors.Red : OxyColors.Black;
                peak.StrokeThickness = ddhms1.peak_size;
                peak.YAxisKey = y.Key;
                peak.XAxisKey = x.Key;
                peak.TrackerFormatString = "m/z: {2:0.000}\nIntensity: {4:0.00}%";
                model.Series.Add(peak);
            }
            return model;
        }

        /// <summary>
        /// Runs on the thinned MS1 peaks (the leading line series of model). With is_refresh the
        /// peaks are rescaled by multiply so that the tallest in view is 100. The precursor's
        /// isotope peaks, from ms1.Pepmass up in steps of 1.00335 / charge within 20 ppm, are drawn
        /// in red; with is_addCharge every peak that starts an isotope cluster (PEAK.parse_charge)
        /// gets its charge written above it.
        /// </summary>
        public void get_actual_isotope(bool is_refresh, bool is_addCharge, double multiply, PlotModel model, Spectra_MS1 ms1, Display_Help dis_help)
        {
            List<LineSeries> peaks = model.Series.TakeWhile(s => s is LineSeries).Cast<LineSeries>().ToList();
            if (is_refresh && !double.IsInfinity(multiply) && !double.IsNaN(multiply))
            {
                foreach (LineSeries peak in peaks)
                {
                    peak.Points[1] = new DataPoint(peak.Points[1].X, peak.Points[1].Y * multiply);
                }
            }
            if (ms1.Pepmass > 0 && ms1.Charge > 0)
            {
                for (int k = 0; ; k++)
                {
                    double mz = ms1.Pepmass + k * 1.00335 / ms1.Charge;
                    LineSeries found = peaks.FirstOrDefault(p => Math.Abs(p.Points[0].X - mz) <= mz * 2E-05);
                    if (found == null)
                    {
                        break;
                    }
                    found.Color = OxyColors.Red;
                    found.StrokeThickness = dis_help.ddhms1.peak_size * 2;
                }
            }
            if (!is_addCharge)
            {
                return;
            }
            Dictionary<double, int> charges = new Dictionary<double, int>();
            foreach (PEAK peak in ms1.Peaks)
            {
                if (peak.Charge > 0)
                {
                    charges[peak.Mass] = peak.Charge;
                }
            }
            foreach (LineSeries peak in peaks)
            {
                int charge;
                if (charges.TryGetValue(peak.Points[1].X, out charge))
                {
                    TextAnnotation text = new TextAnnotation();
                    text.Text = charge + "+";
                    text.TextPosition = peak.Points[1];
                    text.TextVerticalAlignment = VerticalAlignment.Bottom;
                    text.Stroke = OxyColors.Transparent;
                    text.TextColor = OxyColors.Green;
                    text.YAxisKey = peak.YAxisKey;
                    text.XAxisKey = peak.XAxisKey;
                    model.Annotations.Add(text);
                }
            }
        }

        /// <summary>
        /// The MS2 spectrum of Psm_help.Spec with the fragment ions of the first number peptides
        /// (Psm_help.Pep, or those of a mixed spectrum) that match a peak labelled in the colour of
        /// their series, the mass deviations of those matches, and the peptide ladder. null
        /// without a spectrum.
        /// </summary>
        public PlotModel display_ms2(int number)
        {
            if (Psm_help == null || Psm_help.Spec == null)
            {
                return null;
            }
            Spectra spec = Psm_help.Spec;
            PlotModel model = new PlotModel();
            model.Title = spec.Title;
            model.TitleFontSize = 12;
            LinearAxis y = axis(AxisPosition.Left, "Relative Intensity (%)", 0, 115);
            y.Key = "Intensity";
            y.StartPosition = 0.25;
            y.EndPosition = 0.78;
            y.IsZoomEnabled = false;
            y.IsPanEnabled = false;
            double max_mz = spec.Peaks.Count == 0 ? 100 : spec.Peaks.Max(p => p.Mass) + 50;
            LinearAxis x = axis(AxisPosition.Bottom, "m/z", 0, max_mz);
            x.Key = "MZ";
            x.AbsoluteMinimum = 0;
            x.AbsoluteMaximum = max_mz;
            bool ppm = Psm_help.match_mode() == 1;
            double tolerance = ppm ? Psm_help.Ppm_mass_error * 1E6 : Psm_help.Da_mass_error;
            LinearAxis error = axis(AxisPosition.Left, ppm ? "Dev. (ppm)" : "Dev. (Da)", -tolerance, tolerance);
            error.Key = "Error";
            error.StartPosition = 0;
            error.EndPosition = 0.2;
            model.Axes.Add(y);
            model.Axes.Add(x);
            model.Axes.Add(band_axis("Ladder", 0.8, 1));
            model.Axes.Add(error);

            List<Peptide> peps = new List<Peptide>();
            List<int> charges = new List<int>();
            for (int k = 0; k < number; k++)
            {
                if (Psm_help.Mix_Flag == 1 && k < Psm_help.peps.Count)
                {
                    peps.Add(Psm_help.peps[k]);
                    charges.Add(k < Psm_help.charges.Count ? Psm_help.charges[k] : spec.Charge);
                }
                else if (k == 0 && Psm_help.Pep != null)
                {
                    peps.Add(Psm_help.Pep);
                    charges.Add(spec.Charge);
                }
            }
            ladder_peps = peps;
            n_matched = new List<bool[]>();
            c_matched = new List<bool[]>();
            add_spectrum(model, Psm_help, peps, charges, 1, ddh.FontSize_BY > 0 ? ddh.FontSize_BY : 10, "Error", n_matched, c_matched);
            draw_ladder(model, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, Ladder_Help.Width, Ladder_Help.Height);
            return model;
        }

        /// <summary>
        /// Draws the peaks of psm_help.Spec as stems, upwards for sign 1 and downwards for -1, and
        /// labels each peak matched by a fragment ion of peps[k] (at precursor charge charges[k])
        /// with the ion names, in the colour of the ion's series. With error_key the deviations of
        /// the matches go on that axis. n_matched and c_matched get, per peptide, which fragment
        /// lengths matched.
        /// </summary>
        internal static void add_spectrum(PlotModel model, PSM_Help psm_help, List<Peptide> peps, List<int> charges, int sign, int font_size, string error_key, List<bool[]> n_matched, List<bool[]> c_matched)
        {
            Spectra spec = psm_help.Spec;
            int mode = psm_help.match_mode();
            string[] labels = new string[spec.Peaks.Count];
            int[] peak_colors = Enumerable.Repeat(-1, spec.Peaks.Count).ToArray();
            Dictionary<int, ScatterSeries> errors = new Dictionary<int, ScatterSeries>();
            // A cross-linked pair: an ion holding the link site also carries the other peptide
            // and the linker.
            pLink.PSM_Help_2 link = peps.Count == 2 ? psm_help as pLink.PSM_Help_2 : null;
            for (int k = 0; k < peps.Count; k++)
            {
                bool[] n_term = new bool[peps[k].Sq.Length + 1];
                bool[] c_term = new bool[peps[k].Sq.Length + 1];
                double partner_mass = link == null ? 0 : PSM_Help.peptide_mass(peps[1 - k], peps[1 - k].Tag_Flag) + link.Link_mass;
                foreach (PSM_Help.Ion ion in PSM_Help.get_ions(peps[k], peps[k].Tag_Flag, charges[k], psm_help.ion_types))
                {
                    double mz = link == null ? ion.Mz : ion.Mz + pLink.PSM_Help_2.link_shift(ion, peps[k].Sq.Length, k == 0 ? link.Link_site1 : link.Link_site2, partner_mass);
                    int index = psm_help.match_peak(mz, mode);
                    if (index == -1)
                    {
                        continue;
                    }
                    int color = (2 * k + (ion.N_term ? 1 : 0)) % colors.Length;
                    (ion.N_term ? n_term : c_term)[ion.Position] = true;
                    labels[index] = labels[index] == null ? ion.Name : labels[index] + "," + ion.Name;
                    if (peak_colors[index] == -1)
                    {
                        peak_colors[index] = color;
                    }
                    if (error_key != null)
                    {
                        if (!errors.ContainsKey(color))
                        {
                            errors[color] = new ScatterSeries();
                            errors[color].MarkerType = MarkerType.Circle;
                            errors[color].MarkerSize = 2;
                            errors[color].MarkerFill = colors[color];
                            errors[color].YAxisKey = error_key;
                            errors[color].XAxisKey = "MZ";
                        }
                        double deviation = spec.Peaks[index].Mass - mz;
                        errors[color].Points.Add(new ScatterPoint(mz, mode == 1 ? deviation * 1E6 / mz : deviation));
                    }
                }
                n_matched.Add(n_term);
                c_matched.Add(c_term);
            }
            StemSeries unmatched = stems(OxyColors.Gray);
            Dictionary<int, StemSeries> matched = new Dictionary<int, StemSeries>();
            for (int i = 0; i < spec.Peaks.Count; i++)
            {
                DataPoint top = new DataPoint(spec.Peaks[i].Mass, sign * spec.Peaks[i].Intensity);
                if (labels[i] == null)
                {
                    unmatched.Points.Add(top);
                    continue;
                }
                if (!matched.ContainsKey(peak_colors[i]))
                {
                    matched[peak_colors[i]] = stems(colors[peak_colors[i]]);
                }
                matched[peak_colors[i]].Points.Add(top);
                TextAnnotation label = new TextAnnotation();
                label.Text = labels[i];
                label.TextPosition = top;
                label.TextColor = colors[peak_colors[i]];
                label.FontSize = font_size;
                label.Font = Display_Detail_Help.font_type;
                label.Stroke = OxyColors.Transparent;
                label.TextVerticalAlignment = sign > 0 ? VerticalAlignment.Bottom : VerticalAlignment.Top;
                label.XAxisKey = "MZ";
                label.YAxisKey = "Intensity";
                label.Tag = "ion";
                model.Annotations.Add(label);
            }
            model.Series.Add(unmatched);
            foreach (StemSeries series in matched.Values)
            {
                model.Series.Add(series);
            }
            foreach (ScatterSeries series in errors.Values)
            {
                model.Series.Add(series);
            }
        }

        private static StemSeries stems(OxyColor color)
        {
            StemSeries series = new StemSeries();
            series.Color = color;
            series.XAxisKey = "MZ";
            series.YAxisKey = "Intensity";
            series.TrackerFormatString = "m/z: {2:0.000}\nIntensity: {4:0.00}%";
            return series;
        }

        /// <summary>
        /// Lays out the peptide ladder of the last display_ms2 in the ladder band of model: one row
        /// of residues per peptide, scale_width pixels apart and scale_height pixels high, the rows
        /// centred in the band and in the visible m/z range of a plot width pixels wide and height
        /// high, with a hook under each matched N-terminal fragment and over each matched
        /// C-terminal one. Font sizes of 0 in ddh are worked out from height first. Does nothing
        /// for a model this Display_Help did not draw.
        /// </summary>
        internal void draw_ladder(PlotModel model, double scale_width, double scale_height, double width, double height)
        {
            if (model == null || ladder_peps.Count == 0)
            {
                return;
            }
            if (ddh.FontSize_SQ == 0)
            {
                ddh.FontSize_SQ = Math.Max(10, (int)(height / 35));
            }
            if (ddh.FontSize_BY == 0)
            {
                ddh.FontSize_BY = Math.Max(8, (int)(height / 60));
            }
            foreach (Annotation old in model.Annotations.Where(a => "ladder".Equals(a.Tag)).ToList())
            {
                model.Annotations.Remove(old);
            }
            foreach (TextAnnotation label in model.Annotations.OfType<TextAnnotation>().Where(a => "ion".Equals(a.Tag)))
            {
                label.FontSize = ddh.FontSize_BY;
            }
            Axis x = model.Axes[1];
            double min = x.ActualMinimum, max = x.ActualMaximum;
            if (!(max > min))
            {
                min = x.Minimum;
                max = x.Maximum;
            }
            double pixels = x.ScreenMax.X - x.ScreenMin.X;
            if (pixels <= 0)
            {
                pixels = width > 0 ? width * 0.9 : 800;
            }
            double step = scale_width * (max - min) / pixels;
            double band = Math.Max(1, (height > 0 ? height : 500) * 0.2);
            double row = Math.Min(scale_height / band, 1.0 / ladder_peps.Count);
            for (int k = 0; k < ladder_peps.Count; k++)
            {
                string sq = ladder_peps[k].Sq;
                double y = 0.5 + (ladder_peps.Count / 2.0 - k - 0.5) * row;
                double x0 = (min + max) / 2 - (sq.Length - 1) * step / 2;
                for (int i = 0; i < sq.Length; i++)
                {
                    TextAnnotation letter = ladder_text(sq[i].ToString(), x0 + i * step, y, ddh.FontSize_SQ, OxyColors.Black, VerticalAlignment.Middle);
                    if (ladder_peps[k].Mods != null && ladder_peps[k].Mods.Any(m => PSM_Help.residue_of(m, sq.Length) == i))
                    {
                        letter.TextColor = OxyColors.Purple;
                        letter.FontWeight = FontWeights.Bold;
                    }
                    model.Annotations.Add(letter);
                }
                for (int i = 1; i < sq.Length; i++)
                {
                    double cut = x0 + (i - 0.5) * step;
                    if (n_matched[k][i])
                    {
                        add_hook(model, cut, y, -row * 0.4, -step * 0.3, colors[(2 * k + 1) % colors.Length], i.ToString());
                    }
                    if (c_matched[k][sq.Length - i])
                    {
                        add_hook(model, cut, y, row * 0.4, step * 0.3, colors[(2 * k) % colors.Length], (sq.Length - i).ToString());
                    }
                }
            }
        }

        private TextAnnotation ladder_text(string text, double x, double y, double font_size, OxyColor color, VerticalAlignment alignment)
        {
            TextAnnotation a = new TextAnnotation();
            a.Text = text;
            a.TextPosition = new DataPoint(x, y);
            a.FontSize = font_size;
            a.Font = Display_Detail_Help.font_type;
            a.TextColor = color;
            a.Stroke = OxyColors.Transparent;
            a.TextVerticalAlignment = alignment;
            a.XAxisKey = "MZ";
            a.YAxisKey = "Ladder";
            a.Tag = "ladder";
            return a;
        }

        /// <summary>
        /// A hook at the cleavage between two residues: up or down by dy, then sideways by dx, with
        /// the fragment length beside it.
        /// </summary>
        private void add_hook(PlotModel model, double x, double y, double dy, double dx, OxyColor color, string number)
        {
            PolylineAnnotation hook = new PolylineAnnotation();
            hook.Points.Add(new DataPoint(x, y));
            hook.Points.Add(new DataPoint(x, y + dy));
            hook.Points.Add(new DataPoint(x + dx, y + dy));
            hook.Color = color;
            hook.LineStyle = LineStyle.Solid;
            hook.XAxisKey = "MZ";
            hook.YAxisKey = "Ladder";
            hook.Tag = "ladder";
            model.Annotations.Add(hook);
            model.Annotations.Add(ladder_text(number, x + dx, y + dy, ddh.FontSize_BY, color, dy < 0 ? VerticalAlignment.Top : VerticalAlignment.Bottom));
        }
    }
}
