using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using pBuild;
using Xunit;

[Collection("Config_Help")]
public class DisplayTests
{
    [Fact]
    public void Ms2_labels_the_peaks_matched_by_b_and_y_ions_and_marks_them_on_the_ladder()
    {
        // Residue masses of label row 1; GAK at charge 2 gives b2 129.06585 and y1 147.11280.
        Config_Help.mass_index[1, 'G' - 'A'] = 57.02146;
        Config_Help.mass_index[1, 'A' - 'A'] = 71.03711;
        Config_Help.mass_index[1, 'K' - 'A'] = 128.09496;
        ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>
        {
            new PEAK(129.0659, 100, 0, false), new PEAK(147.1128, 50, 0, false), new PEAK(200.0, 80, 0, false),
        };
        PSM_Help psm_help = new PSM_Help("HCD");
        psm_help.Switch_PSM_Help(new Spectra("F1.10.10.2.0.dta", 2, 110.6, peaks, 1E6), new Peptide("GAK") { Tag_Flag = 1 });

        PlotModel model = new Display_Help(psm_help, new Display_Detail_Help(), new Display_Detail_Help_MS1()).display_ms2(1);

        List<TextAnnotation> labels = model.Annotations.OfType<TextAnnotation>().Where(a => "ion".Equals(a.Tag)).ToList();
        Assert.Equal(new[] { "b2", "y1" }, labels.Select(a => a.Text));
        Assert.Equal(new[] { 129.0659, 147.1128 }, labels.Select(a => a.TextPosition.X));
        Assert.Equal(new[] { "MZ", "Ladder", "Error" }, new[] { model.Axes[1].Key, model.Axes[2].Key, model.Axes[3].Key });
        // The unmatched peak is drawn grey, and the deviations of both matches are plotted.
        StemSeries unmatched = model.Series.OfType<StemSeries>().First();
        Assert.Equal(new[] { 200.0 }, unmatched.Points.Select(p => p.X));
        Assert.Equal(2, model.Series.OfType<ScatterSeries>().Sum(s => s.Points.Count));
        // Ladder: the three residues, the b2 and y1 hooks both at the A-K cleavage.
        List<Annotation> ladder = model.Annotations.Where(a => "ladder".Equals(a.Tag)).ToList();
        Assert.Equal("GAK", string.Concat(ladder.OfType<TextAnnotation>().Take(3).Select(a => a.Text)));
        Assert.Equal(2, ladder.OfType<PolylineAnnotation>().Count());
    }

    [Fact]
    public void Score_histogram_has_a_bar_per_bin_and_room_above_the_highest()
    {
        PlotModel model = new Display_Help(new List<double> { 0, 0.5, 1 }, new List<int> { 4, 0, 1 }, new List<int> { 2, 3, 0 }, 4).display_score();

        RectangleBarSeries target = (RectangleBarSeries)model.Series[0];
        RectangleBarSeries decoy = (RectangleBarSeries)model.Series[1];
        Assert.Equal(new[] { 4.0, 0, 1 }, target.Items.Select(b => b.Y1));
        Assert.Equal(new[] { 2.0, 3, 0 }, decoy.Items.Select(b => b.Y1));
        Assert.Equal((1.0, 1.5), (target.Items[2].X0, target.Items[2].X1));
        Assert.Equal(1.5, model.Axes[0].Maximum);
        Assert.Equal(4.4, model.Axes[1].Maximum, 6);
    }

    [Fact]
    public void Fdr_curve_accumulates_the_bins_and_the_line_shows_the_psms_kept()
    {
        PlotModel model = new Display_Help(new[] { 5, 3, 0, 2 }).display_FDR(0.0002);

        LineSeries curve = (LineSeries)model.Series[0];
        Assert.Equal(new[] { 5.0, 8, 8, 10 }, curve.Points.Select(p => p.X));
        Assert.Equal(0.0003, curve.Points[3].Y, 10);
        LineAnnotation line = (LineAnnotation)model.Annotations.Single();
        Assert.Equal(0.0002, line.Y);
        Assert.EndsWith(":8", line.Text);
        Assert.Equal(VerticalAlignment.Bottom, line.TextVerticalAlignment);
        Assert.Equal(0.0003, model.Axes[1].Maximum, 10);
    }

    [Fact]
    public void Modification_nan_rate_shows_the_most_frequent_modifications_first()
    {
        PlotModel model = new Display_Help().display_modification_nan_rate(
            new List<int> { 1, 5, 0 }, new List<int> { 4, 10, 0 }, new List<string> { "Oxidation[M]", "Acetyl[K]", "Phospho[S]" }, 2);

        Assert.Equal(new[] { "Acetyl[K] (10)", "Oxidation[M] (4)" }, ((CategoryAxis)model.Axes[0]).Labels);
        Assert.Equal(new[] { 0.5, 0.25 }, ((BarSeries)model.Series[0]).Items.Select(b => b.Value));
    }
}
