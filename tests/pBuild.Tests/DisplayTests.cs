/*
 * Builds OxyPlot models through Display_Help for an MS2 match, a cross-linked MS2 match, a score
 * histogram, an FDR curve, a modification bar chart and an MS1 window, then checks their series,
 * tagged annotations and axis keys. The tests write residue masses into the static Config_Help
 * table. The shared collection keeps them from running in parallel with other classes that change
 * it. The constructor runs before each test, so G, A and K of label row 1 are always set.
 */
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
    // Residue masses of label row 1.
    public DisplayTests()
    {
        // The table is indexed by label row and by letter offset from 'A', so G is column 6.
        Config_Help.mass_index[1, 'G' - 'A'] = 57.02146;
        Config_Help.mass_index[1, 'A' - 'A'] = 71.03711;
        Config_Help.mass_index[1, 'K' - 'A'] = 128.09496;
    }

    [Fact]
    public void Ms2_labels_the_peaks_matched_by_b_and_y_ions_and_marks_them_on_the_ladder()
    {
        // GAK at charge 2 gives b2 129.06585 and y1 147.11280.
        ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>
        {
            new PEAK(129.0659, 100, 0, false), new PEAK(147.1128, 50, 0, false), new PEAK(200.0, 80, 0, false),
        };
        PSM_Help psm_help = new PSM_Help("HCD");
        // Tag_Flag 1 ties the peptide to label row 1, whose masses the constructor set. The .2. in
        // the title matches the charge 2 argument.
        psm_help.Switch_PSM_Help(new Spectra("F1.10.10.2.0.dta", 2, 110.6, peaks, 1E6), new Peptide("GAK") { Tag_Flag = 1 });

        PlotModel model = new Display_Help(psm_help, new Display_Detail_Help(), new Display_Detail_Help_MS1()).display_ms2(1);

        List<TextAnnotation> labels = model.Annotations.OfType<TextAnnotation>().Where(a => "ion".Equals(a.Tag)).ToList();
        // b2 = 57.02146 + 71.03711 + 1.00728 = 129.06585, and y1 = 128.09496 + 18.01056 + 1.00728
        // = 147.11280. Both lie within a fraction of a ppm of the peaks. Labels come b before y.
        Assert.Equal(new[] { "b2", "y1" }, labels.Select(a => a.Text));
        // Labels sit at the measured m/z, not at the theoretical ion m/z.
        Assert.Equal(new[] { 129.0659, 147.1128 }, labels.Select(a => a.TextPosition.X));
        Assert.Equal(new[] { "MZ", "Ladder", "Error" }, new[] { model.Axes[1].Key, model.Axes[2].Key, model.Axes[3].Key });
        // The unmatched peak is drawn grey, and the deviations of both matches are plotted.
        StemSeries unmatched = model.Series.OfType<StemSeries>().First();
        Assert.Equal(new[] { 200.0 }, unmatched.Points.Select(p => p.X));
        // One error point is plotted for each matched peak, across all scatter series.
        Assert.Equal(2, model.Series.OfType<ScatterSeries>().Sum(s => s.Points.Count));
        // Ladder: the three residues, the b2 and y1 hooks both at the A-K cleavage.
        List<Annotation> ladder = model.Annotations.Where(a => "ladder".Equals(a.Tag)).ToList();
        // The first three ladder texts are the residues in order. b2 covers GA and y1 covers K, so
        // both hooks fall at the same A-K cleavage.
        Assert.Equal("GAK", string.Concat(ladder.OfType<TextAnnotation>().Take(3).Select(a => a.Text)));
        Assert.Equal(2, ladder.OfType<PolylineAnnotation>().Count());
    }

    [Fact]
    public void Ms2_of_a_cross_linked_pair_adds_the_partner_and_linker_to_the_ions_holding_the_link_site()
    {
        // GK and AK linked K to K: y1 of GK holds the site and carries AK and the linker, b1 does not.
        double linker = 138.06808;
        // With these masses y1_linked comes to about 502.32352. The unlinked y1 peak at 147.1128
        // stays in the list and must not be labelled, because y1 of GK holds the link site.
        double y1_linked = 128.09496 + 18.0105646863 + 1.00727647012 + (71.03711 + 128.09496 + 18.0105646863) + linker;
        ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>
        {
            new PEAK(58.0287, 100, 0, false), new PEAK(147.1128, 50, 0, false), new PEAK(y1_linked, 80, 0, false),
        };
        // Site 2 is the K in both GK and AK.
        pBuild.pLink.PSM_Help_2 help = new pBuild.pLink.PSM_Help_2("HCD") { Link_site1 = 2, Link_site2 = 2, Link_mass = linker };
        help.Switch_PSM_Help(new Spectra("F1.10.10.2.0.dta", 2, 400, peaks, 1E6),
            new List<Peptide> { new Peptide("GK") { Tag_Flag = 1 }, new Peptide("AK") { Tag_Flag = 1 } }, new List<double>(), new List<int> { 2, 2 });

        PlotModel model = new Display_Help(help, new Display_Detail_Help(), new Display_Detail_Help_MS1()).display_ms2(2);

        List<TextAnnotation> labels = model.Annotations.OfType<TextAnnotation>().Where(a => "ion".Equals(a.Tag)).ToList();
        Assert.Equal(new[] { "b1", "y1" }, labels.Select(a => a.Text));
        // b1 = 57.02146 + 1.00728 = 58.02874 and needs no partner mass, since G is not the linked
        // residue.
        Assert.Equal(new[] { 58.0287, y1_linked }, labels.Select(a => a.TextPosition.X));
    }

    [Fact]
    public void Score_histogram_has_a_bar_per_bin_and_room_above_the_highest()
    {
        // Bins start at 0, 0.5 and 1, with target counts 4, 0, 1 and decoy counts 2, 3, 0.
        PlotModel model = new Display_Help(new List<double> { 0, 0.5, 1 }, new List<int> { 4, 0, 1 }, new List<int> { 2, 3, 0 }, 4).display_score();

        RectangleBarSeries target = (RectangleBarSeries)model.Series[0];
        RectangleBarSeries decoy = (RectangleBarSeries)model.Series[1];
        Assert.Equal(new[] { 4.0, 0, 1 }, target.Items.Select(b => b.Y1));
        Assert.Equal(new[] { 2.0, 3, 0 }, decoy.Items.Select(b => b.Y1));
        // Each bar spans from its bin start to the next start. The last bin has no next start, yet
        // it still gets the 0.5 width, giving 1.0 to 1.5.
        Assert.Equal((1.0, 1.5), (target.Items[2].X0, target.Items[2].X1));
        Assert.Equal(1.5, model.Axes[0].Maximum);
        // 4.4 is 10% above the tallest bar of 4.
        Assert.Equal(4.4, model.Axes[1].Maximum, 6);
    }

    [Fact]
    public void Fdr_curve_accumulates_the_bins_and_the_line_shows_the_psms_kept()
    {
        PlotModel model = new Display_Help(new[] { 5, 3, 0, 2 }).display_FDR(0.0002);

        LineSeries curve = (LineSeries)model.Series[0];
        // X is the running total of the counts 5, 3, 0, 2, which gives 5, 8, 8, 10.
        Assert.Equal(new[] { 5.0, 8, 8, 10 }, curve.Points.Select(p => p.X));
        Assert.Equal(0.0003, curve.Points[3].Y, 10);
        LineAnnotation line = (LineAnnotation)model.Annotations.Single();
        Assert.Equal(0.0002, line.Y);
        // The line at FDR 0.0002 is labelled with 8 PSMs kept.
        Assert.EndsWith(":8", line.Text);
        Assert.Equal(VerticalAlignment.Bottom, line.TextVerticalAlignment);
        Assert.Equal(0.0003, model.Axes[1].Maximum, 10);
    }

    [Fact]
    public void Modification_nan_rate_shows_the_most_frequent_modifications_first()
    {
        PlotModel model = new Display_Help().display_modification_nan_rate(
            new List<int> { 1, 5, 0 }, new List<int> { 4, 10, 0 }, new List<string> { "Oxidation[M]", "Acetyl[K]", "Phospho[S]" }, 2);

        // Only the top 2 by the second list are shown, highest first: Acetyl with 10, then
        // Oxidation with 4. Phospho with 0 is dropped.
        Assert.Equal(new[] { "Acetyl[K] (10)", "Oxidation[M] (4)" }, ((CategoryAxis)model.Axes[0]).Labels);
        // Each bar is the first count over the second: 5/10 = 0.5 and 1/4 = 0.25.
        Assert.Equal(new[] { 0.5, 0.25 }, ((BarSeries)model.Series[0]).Items.Select(b => b.Value));
    }

    [Fact]
    public void Ms1_keeps_the_axes_the_window_indexes_and_marks_the_tallest_peak_within_20_ppm_of_the_precursor()
    {
        ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>
        {
            new PEAK(499.0, 30, 0, false), new PEAK(500.004, 60, 0, false), new PEAK(500.006, 100, 0, false),
            new PEAK(500.02, 80, 0, false), new PEAK(510.0, 10, 0, false),
        };
        // Theoretical m/z 500: 500.004 (8 ppm) and 500.006 (12 ppm) are within 20 ppm, 500.02 is not.
        Spectra_MS1 ms1 = new Spectra_MS1(peaks, 100, 0, 500.01, 500.0, 2, 1E7);
        double pepmass = 0;
        int index = -1;
        // The window runs from 497 to 503. The two ref arguments return the chosen peak's m/z and
        // its index in the peak list.
        PlotModel model = new Display_Help(ms1, null, new Display_Detail_Help(), new Display_Detail_Help_MS1()).display_ms1(497, 503, ref pepmass, ref index);

        Assert.Equal(new[] { "Intensity", "MZ", "ChromX", "Header", "ChromY" }, model.Axes.Select(a => a.Key));
        // 500.004 is 8 ppm and 500.006 is 12 ppm from 500. The taller of the two is 500.006 with
        // 100, at index 2. 500.02 is 40 ppm away, so it loses despite its 80.
        Assert.Equal((500.006, 2), (pepmass, index));
        // One line per peak in the window, from 0 up to its intensity, the precursor in red.
        List<LineSeries> lines = model.Series.Cast<LineSeries>().ToList();
        // Points[1] is the top of each stem. 510.0 is outside the window and gets no line.
        Assert.Equal(new[] { 499.0, 500.004, 500.006, 500.02 }, lines.Select(s => s.Points[1].X));
        Assert.All(lines, s => Assert.Equal(0, s.Points[0].Y));
        Assert.Equal(OxyColors.Red, lines[2].Color);
    }
}
