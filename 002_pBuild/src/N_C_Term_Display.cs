/*
 * Builds OxyPlot models that compare PSMs: a colour-coded matrix of pairwise cosine similarities,
 * and a mirror plot of two spectra with their matched ions. The heat map reads the titles and
 * matrix that only the five-argument constructor stores. The mirror plot needs only the main
 * window, whose parse_PSM reads each spectrum and peptide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace pBuild.Similarity
{
    /// <summary>
    /// Plots comparing PSMs: the cosine similarity matrix of several, and two spectra mirrored.
    /// </summary>
    public class N_C_Term_Display
    {
        private MainWindow mainW;
        private List<string> title_list;
        private List<List<double>> sim_list;

        /// <summary>
        /// sim_list[i][j] is the cosine of the PSMs titled title_list[i] and title_list[j].
        /// </summary>
        public N_C_Term_Display(MainWindow mainW, Hashtable psm_hash, List<N_C_Term_Intensity> sim_inten_list, List<string> title_list, List<List<double>> sim_list) : this(mainW)
        {
            this.title_list = title_list;
            this.sim_list = sim_list;
        }

        public N_C_Term_Display(MainWindow mainW)
        {
            this.mainW = mainW;
        }

        public PlotModel display_heatMap()
        {
            int n = title_list.Count;
            PlotModel model = new PlotModel();
            // The colour scale is fixed at 0..1 rather than fitted to the data, so a colour means
            // the same cosine in every matrix.
            model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(100), Minimum = 0, Maximum = 1 });
            model.Axes.Add(title_axis(AxisPosition.Bottom, n));
            model.Axes.Add(title_axis(AxisPosition.Left, n));
            HeatMapSeries series = new HeatMapSeries();
            // With X0..X1 and Y0..Y1 at 0..n-1, cell k is centred on integer k, and the axes'
            // -0.5..n-0.5 span gives each cell one full unit; for n = 3, cells centre on 0, 1 and
            // 2.
            series.X0 = 0;
            series.X1 = n - 1;
            series.Y0 = 0;
            series.Y1 = n - 1;
            series.Interpolate = false;
            series.Data = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    series.Data[i, j] = sim_list[i][j];
                }
            }
            series.TrackerFormatString = "{1}: {2}\n{3}: {4}\nCos: {6:0.00}";
            model.Series.Add(series);
            return model;
        }

        private LinearAxis title_axis(AxisPosition position, int n)
        {
            LinearAxis axis = new LinearAxis();
            axis.Position = position;
            axis.Minimum = -0.5;
            axis.Maximum = n - 0.5;
            axis.MajorStep = 1;
            axis.MinorStep = 1;
            // Only integer ticks inside 0..n-1 get a title, and steps of 1 put a tick on each
            // cell; any other position, as after zooming, gets no text.
            axis.LabelFormatter = v => v >= 0 && v < n && v == (int)v ? title_list[(int)v] : "";
            return axis;
        }

        /// <summary>
        /// The spectrum of psm1 upwards and that of psm2 downwards, each with its matched fragment
        /// ions (labelled when is_label).
        /// </summary>
        public PlotModel display_TwoMS2(PSM psm1, PSM psm2, bool is_label)
        {
            PlotModel model = new PlotModel();
            model.Title = psm1.Title + " / " + psm2.Title;
            model.TitleFontSize = 12;
            // Intensity is fixed at ±115 with zoom and pan off, leaving room beyond ±100% for both
            // spectra; only m/z can be zoomed.
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Key = "Intensity", Title = "Relative Intensity (%)", Minimum = -115, Maximum = 115, IsZoomEnabled = false, IsPanEnabled = false });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Key = "MZ", Title = "m/z", AbsoluteMinimum = 0 });
            PSM[] psms = new PSM[] { psm1, psm2 };
            for (int i = 0; i < 2; i++)
            {
                Spectra spec = null;
                Peptide pep = null;
                mainW.parse_PSM(psms[i], ref spec, ref pep);
                pep.Tag_Flag = int.Parse(psms[i].Pep_flag);
                // A new PSM_Help built from the shared one is switched to this PSM's spectrum and
                // peptide, so this call does not switch mainW.psm_help; direction 1 draws psm1
                // upwards and -1 draws psm2 downwards.
                PSM_Help psm_help = new PSM_Help(mainW.psm_help);
                psm_help.Switch_PSM_Help(spec, pep);
                Display_Help.add_spectrum(model, psm_help, new List<Peptide>() { pep }, new List<int>() { spec.Charge }, i == 0 ? 1 : -1, 10, null, new List<bool[]>(), new List<bool[]>());
            }
            if (!is_label)
            {
                // Labels are dropped by their "ion" tag only after both spectra are drawn; ToList
                // takes a snapshot because the collection cannot change while it is being
                // enumerated.
                foreach (Annotation label in model.Annotations.Where(a => "ion".Equals(a.Tag)).ToList())
                {
                    model.Annotations.Remove(label);
                }
            }
            model.Annotations.Add(new LineAnnotation { Type = LineAnnotationType.Horizontal, Y = 0, Color = OxyColors.Black });
            return model;
        }
    }
}
