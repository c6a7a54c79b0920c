/*
 * Checks PSM_Help ion matching on spectra built from m/z and intensity pairs: the intensity share
 * of matched ions, light and heavy channel pairs, reporter ions, cosine similarity between
 * spectra, and element-based isotope distributions. The constructor rewrites the static
 * Config_Help tables before each test. Row 2 copies row 1 and makes only K heavier by 8.014199,
 * and a Carbamidomethyl[C] mass is added. The help method turns a flat list of values into peaks
 * and loads one spectrum and peptide into a fresh PSM_Help.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using pBuild;
using pBuild.Similarity;
using Xunit;

[Collection("Config_Help")]
public class MatchTests
{
    // ACDK, residue masses of label row 1; K of label row 2 carries 13C(6)15N(2).
    public MatchTests()
    {
        Config_Help.mass_index[1, 'A' - 'A'] = 71.03711;
        Config_Help.mass_index[1, 'C' - 'A'] = 103.00919;
        Config_Help.mass_index[1, 'D' - 'A'] = 115.02694;
        Config_Help.mass_index[1, 'K' - 'A'] = 128.09496;
        for (int i = 0; i < 26; i++)
        {
            // All 26 letters are copied first, so the two label rows differ only in K.
            Config_Help.mass_index[2, i] = Config_Help.mass_index[1, i];
        }
        Config_Help.mass_index[2, 'K' - 'A'] = 128.09496 + 8.014199;
        Config_Help.mod_hash["Carbamidomethyl[C]"] = 57.021464;
    }

    private static PSM_Help help(string sq, int charge, params double[] mz_inten)
    {
        ObservableCollection<PEAK> peaks = new ObservableCollection<PEAK>();
        // Values are read in pairs, so an odd count would index past the end.
        for (int i = 0; i < mz_inten.Length; i += 2)
        {
            peaks.Add(new PEAK(mz_inten[i], mz_inten[i + 1], 0, false));
        }
        PSM_Help psm_help = new PSM_Help("HCD");
        psm_help.Switch_PSM_Help(new Spectra("F1.10.10." + charge + ".0.dta", charge, 0, peaks, 1E6), new Peptide(sq) { Tag_Flag = 1 });
        return psm_help;
    }

    [Fact]
    public void Match_gives_the_share_of_intensity_on_b_and_y_ions_with_the_modification_mass()
    {
        // By hand (charge 1 fragments): b2 = 71.03711 + 103.00919 + 57.021464 + 1.00727647 = 232.07504,
        // y1 = 128.09496 + 18.01056 + 1.00728 = 147.11280, y3 = 422.17040 with the modification,
        // 365.14893 without; 500.0 is no ion.
        PSM_Help psm_help = help("ACDK", 2, 147.1128, 25, 232.0750, 25, 422.1704, 25, 500.0, 25);
        // Position 2 of ACDK is C, so b2, y3 and every ion holding C gain 57.021464.
        psm_help.Pep.Mods.Add(new Modification(2, "Carbamidomethyl[C]"));
        // Three of the four peaks match, so 75 of 100 intensity gives 0.75.
        Assert.Equal(0.75, psm_help.Match(1), 6);

        psm_help.Pep.Mods.Clear();
        // Without the modification, b2 becomes 175.05357 and y3 becomes 365.14893. Only y1 still
        // matches, giving 25 of 100.
        Assert.Equal(0.25, psm_help.Match(1), 6);
        // 0.2 Da off: out of 20 ppm, within a 0.5 Da tolerance.
        psm_help = help("ACDK", 2, 147.3128, 50, 500.0, 50);
        // A 0.2 Da shift at 147.11 is about 1360 ppm, so y1 does not match.
        Assert.Equal(0.0, psm_help.Match(1));
        psm_help.Da_mass_error = 0.5;
        // After a 0.5 Da tolerance is set and 0 is passed instead of 1, the shifted y1 counts: 50
        // of 100 is 0.5.
        Assert.Equal(0.5, psm_help.Match(0), 6);
    }

    [Fact]
    public void Match2_pairs_the_labelled_fragment_ions_of_both_channels()
    {
        // y1 light 147.11280, heavy 155.12700; b2 carries no K and is the same in both.
        PSM_Help psm_help = help("ACDK", 2, 147.1128, 40, 155.1270, 20, 175.0536, 30);
        List<string> annotations = new List<string>();

        // The annotations list is filled by the call. Its index picks the same ion in each
        // channel's list.
        List<List<PEAK>> pairs = psm_help.Match2(1, new MS2_Quant_Help(), ref annotations);

        Assert.Equal(2, pairs.Count);
        int y1 = annotations.IndexOf("y1"), b2 = annotations.IndexOf("b2");
        Assert.Equal(new[] { 40.0, 20.0 }, pairs.Select(channel => channel[y1].Intensity));
        // The heavy y1 at 155.12700 is light y1 147.11280 plus 8.014199, the extra mass of row 2's
        // K.
        Assert.Equal(8.014199, pairs[1][y1].Mass - pairs[0][y1].Mass, 6);
        Assert.Equal(pairs[0][b2].Mass, pairs[1][b2].Mass);
        // a1 is listed even though no peak at its m/z was given.
        Assert.Contains("a1", annotations);
    }

    [Fact]
    public void Match3_reads_the_reporter_ions_the_first_being_the_reference()
    {
        PSM_Help psm_help = help("ACDK", 2, 126.1277, 10, 127.1248, 20, 175.0536, 30);

        List<PEAK> reporters = psm_help.Match3(new MS2_Quant_Help2());

        // Six reporter slots exist. Only the first two have peaks, and the rest read 0.
        Assert.Equal(new[] { 10.0, 20, 0, 0, 0, 0 }, reporters.Select(p => p.Intensity));
        // The first reporter keeps the exact mass 126.127726, not the measured 126.1277.
        Assert.Equal(126.127726, reporters[0].Mass);
    }

    [Fact]
    public void Cos_sim_is_1_for_a_spectrum_with_itself_and_0_with_an_unrelated_one()
    {
        // The first matches b2, y1 and y3; the second only b1 and y2.
        N_C_Term_Intensity one = help("ACDK", 2, 175.0536, 30, 147.1128, 40, 365.1489, 10).Match_SIM();
        // The second spectrum's peaks are b1 = 71.03711 + 1.00728 = 72.04439 and y2 = 115.02694 +
        // 128.09496 + 18.01056 + 1.00728 = 262.13974.
        N_C_Term_Intensity other = help("ACDK", 2, 72.0444, 50, 262.1397, 50).Match_SIM();

        // Each array has one slot per cleavage of the four residues, three in all. b2 175.0536
        // fills N slot 1, y1 fills C slot 0, and y3 365.1489 fills C slot 2.
        Assert.Equal(new[] { 0.0, 30, 0 }, one.N_term);
        Assert.Equal(new[] { 40.0, 0, 10 }, one.C_term);
        Assert.Equal(1.0, new N_C_Term_Sim(one, one).Get_Cos_Sim(), 9);
        // The two spectra have no nonzero slot in common, so their dot product and cosine are 0.
        Assert.Equal(0.0, new N_C_Term_Sim(one, other).Get_Cos_Sim(), 9);
    }

    [Fact]
    public void Isotope_distribution_of_glycine_from_its_elements()
    {
        Config_Help.element_mass_hash["C"] = new List<double> { 12.0, 13.0033548378 };
        Config_Help.element_abundance_hash["C"] = new List<double> { 0.9893, 0.0107 };
        Config_Help.element_mass_hash["H"] = new List<double> { 1.00782503207, 2.0141017778 };
        Config_Help.element_abundance_hash["H"] = new List<double> { 0.999885, 0.000115 };
        Config_Help.element_mass_hash["N"] = new List<double> { 14.0030740048, 15.0001088982 };
        Config_Help.element_abundance_hash["N"] = new List<double> { 0.99636, 0.00364 };
        Config_Help.element_mass_hash["O"] = new List<double> { 15.99491461956, 16.9991317, 17.999161 };
        Config_Help.element_abundance_hash["O"] = new List<double> { 0.99757, 0.00038, 0.00205 };
        // This is glycine's residue composition without its water.
        Config_Help.aas[1, 'G' - 'A'] = "C(2)H(3)N(1)O(1)";

        // Glycine with its water is C2H5NO2. Only one heavy atom makes M+1, so M+1/M is
        // the sum over the atoms of (heavy / light abundance).
        SuperAtom isotope = SuperAtom.ControlMass(new Peptide("G"), 1, new List<int>());

        // The monoisotopic mass uses the lightest isotope of every atom.
        Assert.Equal(2 * 12.0 + 5 * 1.00782503207 + 14.0030740048 + 2 * 15.99491461956, isotope.mass[0], 8);
        // 18O is two units heavy, so only 17O counts among the oxygens.
        double m1 = 2 * 0.0107 / 0.9893 + 5 * 0.000115 / 0.999885 + 0.00364 / 0.99636 + 2 * 0.00038 / 0.99757;
        Assert.Equal(m1, isotope.prop[1], 9);
        // Each one-unit-heavier isotope shifts the mass by its own amount: 0.99703 for 15N up to
        // 1.00628 for 2H. So the M+1 mass falls in this band.
        Assert.InRange(isotope.mass[1] - isotope.mass[0], 0.997, 1.007);
    }
}
