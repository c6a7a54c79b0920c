/*
 * Checks the pNovo3 search helpers with spectra built in code: splitting an MGF into chunks,
 * joining chunk results, reranking candidates by nearby spectra, rewriting the parameter file,
 * peak lookup and residue masses. Spec builds a spectrum from the b-ion masses of a sequence, and
 * Mgf writes it as an MGF block, so a sequence always explains its own spectrum. xUnit makes a new
 * instance per test, so each test gets its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using pNovo3_Search.Bean;
using pNovo3_Search.Helper;
using Xunit;

public class pNovo3Tests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("pnovo3").FullName;

    // Tool_Helper reads modification.ini from the working directory, as the program does.
    public pNovo3Tests() => Environment.CurrentDirectory = AppContext.BaseDirectory;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Added once per charge to the precursor and once to each b ion in Spec.
    /// </summary>
    private static double P => Config_Helper.ATOM_MASS_P;

    /// <summary>
    /// Sums residue masses from m_lfMass, indexed by letter minus 'A'.
    /// </summary>
    private static double Residues(string sq) => sq.Sum(c => Config_Helper.m_lfMass[c - 'A']);

    // A spectrum holding the b ions of sq.
    private static Spectrum Spec(string sq, int charge) => new Spectrum
    {
        m_nCharge = charge,
        m_lfPrecursor = (Residues(sq) + Config_Helper.MOLECULE_MASS_H2O + charge * P) / charge,
        m_vPeaks = Enumerable.Range(1, sq.Length - 1).Select(k => new PEAK(Residues(sq.Substring(0, k)) + P, 100)).ToList()
    };

    /// <summary>
    /// Writes one MGF block: TITLE, CHARGE with a trailing plus and PEPMASS, then one line per peak
    /// with m/z and intensity.
    /// </summary>
    private static string Mgf(string title, Spectrum s) =>
        $"BEGIN IONS\nTITLE={title}\nCHARGE={s.m_nCharge}+\nPEPMASS={s.m_lfPrecursor}\n"
        + string.Concat(s.m_vPeaks.Select(p => $"{p.m_lfMz} {p.m_lfInten}\n")) + "END IONS\n";

    private string Write(string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Builds a PSM_RT whose only candidate is top with score 50. The candidate text starts with P1
    /// and a tab, like a result line.
    /// </summary>
    private static PSM_RT Psm(string title, double mass, Spectrum s, string top) =>
        new PSM_RT(title, s.m_nCharge, mass, s) { cands = new List<PSM_RT_Bean> { new PSM_RT_Bean(top, 50, "P1\t" + top) } };

    [Fact]
    public void SplitMGF_DealsEverySpectrumOnceIntoTheRequestedChunks()
    {
        string mgf = Write("in.mgf", string.Concat(Enumerable.Range(1, 5).Select(i => Mgf("raw." + i + "." + i + ".2.0.dta", Spec("PEPTK", 2)))));
        var files = new ObservableCollection<Data_File> { new Data_File(mgf) };

        // With the flag true, the three chunks are numbered 0 to 2. With false, numbering
        // continues at 3.
        List<string> chunks = File_Helper.splitMGF(files, 3, "MGF", true);
        List<string> etd = File_Helper.splitMGF(files, 3, "MGF", false);

        Assert.Equal(new[] { "0.mgf", "1.mgf", "2.mgf" }, chunks.Select(Path.GetFileName));
        Assert.Equal(new[] { "3.mgf", "4.mgf", "5.mgf" }, etd.Select(Path.GetFileName));
        // Each title appears exactly once across the chunks.
        string[] titles = chunks.SelectMany(File.ReadLines).Where(l => l.StartsWith("TITLE=")).OrderBy(t => t).ToArray();
        Assert.Equal(Enumerable.Range(1, 5).Select(i => "TITLE=raw." + i + "." + i + ".2.0.dta"), titles);
        // Each PEPTK spectrum has four b-ion lines, so five spectra give 20 peak lines, counted as
        // the lines starting with a digit.
        Assert.Equal(4 * 5, chunks.SelectMany(File.ReadLines).Count(l => char.IsDigit(l[0])));
        // The chunk folder is deleted here, since Dispose removes only dir.
        Directory.Delete(Path.GetDirectoryName(chunks[0]), true);
    }

    [Fact]
    public void ChunkResults_AreJoinedInIndexOrder_SkippingMissingOnes()
    {
        // Written out of order, so the join follows the index list rather than the order the files
        // were written.
        Write("1.res", "S\tb\n");
        Write("0.res", "S\ta\n");

        // Index 2 has no file and is skipped. The chunk files are deleted once joined.
        string merged = File_Helper.updateResultFile(dir, new List<string> { "0", "1", "2" });

        Assert.Equal(new[] { "S\ta", "S\tb" }, File.ReadAllLines(merged));
        Assert.False(File.Exists(Path.Combine(dir, "0.res")));
        // With no chunk file left, the result is an empty string.
        Assert.Equal("", File_Helper.updateResultFile(dir, new List<string> { "0" }));
    }

    [Fact]
    public void MergeByMass_RanksFirstTheCandidateThatASecondSpectrumBacks()
    {
        Spectrum pep = Spec("PEPTK", 2), other = Spec("GAGAK", 2);
        // t2 is 2 ppm above this neutral mass and t3 14 Da below, so only t1 and t2 fall within
        // the 20 ppm window.
        double mass = Residues("PEPTK") + Config_Helper.MOLECULE_MASS_H2O;
        string mgf = Write("in.mgf", Mgf("t1", pep) + Mgf("t2", pep) + Mgf("t3", other));
        string param = Write("p.param", "C=C,Carbamidomethyl[C]\n");
        string result = Write("r.res", $"S\tt1\t{mass}\t2\nP1\tHHHK\t30\t0\nP2\tPEPTK\t20\t0\n\n"
            + $"S\tt2\t{mass * (1 + 2e-6)}\t2\nP1\tPEPTK\t40\t0\n\nS\tt3\t{mass - 14}\t2\nP1\tGAGAK\t50\t0\n\n");

        // t1's second candidate PEPTK matches t2's top, so it moves ahead of HHHK with its score
        // kept and ranks renumbered, while t2 and t3 stay unchanged.
        File_Helper.mergeResultFiles_ByMass(result, param, new List<string> { mgf }, 20, true);

        Assert.Equal(new[] { $"S\tt1\t{mass}\t2", "P1\tPEPTK\t20\t0", "P2\tHHHK\t30\t0", "",
            $"S\tt2\t{mass * (1 + 2e-6)}\t2", "P1\tPEPTK\t40\t0", "", $"S\tt3\t{mass - 14}\t2", "P1\tGAGAK\t50\t0", "" },
            File.ReadAllLines(result));
    }

    [Fact]
    public void UpdateParamFile_LeavesTheTaskPBuildOpens_NamingTheOriginalInputs()
    {
        string param = Path.Combine(dir, "param");
        Directory.CreateDirectory(param);
        File.WriteAllText(Path.Combine(param, "pNovo0.param"), "activation_type=HCD\nspec_path1=0.mgf\netd_num=0\nresult_path=0.res\nC=C,Carbamidomethyl[C]\na=M,Oxidation[M]\n");

        // Writes pNovo.tsk in the parent of the param folder. pNovo.param names a.mgf and b.mgf in
        // place of the chunk path, drops result_path and keeps the modification lines.
        File_Helper.updateParamFile(param, new List<string> { "a.mgf", "b.mgf" }, new List<string>());

        Assert.Equal(new[] { Config_Helper.TSK_CONTENT1, Config_Helper.TSK_CONTENT2 }, File.ReadAllLines(Path.Combine(dir, "pNovo.tsk")));
        Assert.Equal(new[] { "spec_type=MGF", "spec_num=2", "spec_path1=a.mgf", "spec_path2=b.mgf", "etd_num=0",
            "activation_type=HCD", "C=C,Carbamidomethyl[C]", "a=M,Oxidation[M]" }, File.ReadAllLines(Path.Combine(param, "pNovo.param")));
    }

    [Fact]
    public void IsSamePepCharge_NeedsOneChargeAMassWithin5ppmAndTheOtherTopCandidateToExplainTheSpectrum()
    {
        Spectrum s = Spec("PEPTK", 2);
        Tool_Helper tool = new Tool_Helper(Write("p.param", ""));
        PSM_RT p1 = Psm("a", 1000, s, "PEPTK");

        // 1000.004 is 4 ppm from 1000 and passes; 1000.006 is 6 ppm and fails even though 20 is
        // passed. A different top candidate or charge 3 also fails.
        Assert.True(PSM_RT.isSamePepCharge(p1, Psm("b", 1000.004, s, "PEPTK"), 20, true, tool));
        Assert.False(PSM_RT.isSamePepCharge(p1, Psm("b", 1000.004, s, "HHHK"), 20, true, tool));
        Assert.False(PSM_RT.isSamePepCharge(p1, Psm("b", 1000.006, s, "PEPTK"), 20, true, tool));
        Assert.False(PSM_RT.isSamePepCharge(p1, Psm("b", 1000.004, Spec("PEPTK", 3), "PEPTK"), 20, true, tool));
    }

    [Fact]
    public void QueryPeaks_FindsAPeakWithinPpmOrDa_ElseMinusOne()
    {
        Spectrum s = new Spectrum { m_vPeaks = new List<PEAK> { new PEAK(100, 1), new PEAK(500, 1), new PEAK(900, 1) } };

        // 500.009 is 18 ppm from 500 and is found, while 500.011 is 22 ppm and is not. With false
        // the tolerance is in Da: 900.4 is within 0.5 of 900, but 899.4 is 0.6 away.
        Assert.Equal(1, s.QueryPeaks(500.009, 20, true));
        Assert.Equal(-1, s.QueryPeaks(500.011, 20, true));
        Assert.Equal(2, s.QueryPeaks(900.4, 0.5, false));
        Assert.Equal(-1, s.QueryPeaks(899.4, 0.5, false));
    }

    [Fact]
    public void GetAAMass_AddsEachModificationToItsResidue()
    {
        Tool_Helper tool = new Tool_Helper(Write("p.param", "spec_path1=x.mgf\nC=C,Carbamidomethyl[C]\na=M,Oxidation[M]\nb=X,Acetyl[ProteinN-term]\n"));

        // b is a protein N-terminal modification with no residue of its own, so its mass goes onto
        // the next residue P, giving four masses for five letters. a stands for M with Oxidation,
        // and C carries Carbamidomethyl.
        List<double> masses = tool.getAAMass("bPCaK");

        double[] expected = { 97.05276 + 42.010565, 103.00919 + 57.021464, 131.04049 + 15.994915, 128.09496 };
        Assert.Equal(expected.Length, masses.Count);
        for (int i = 0; i < expected.Length; ++i) Assert.Equal(expected[i], masses[i], 6);
    }

    [Fact]
    public void LoadModification_FillsStrToModWithTheSameInstances()
    {
        // Reads modification.ini from the working directory set in the constructor.
        ObservableCollection<Modification> mods = File_Helper.load_Modification("modification.ini");

        Modification cam = mods.Single(m => m.Name == "Carbamidomethyl[C]");
        // str_to_mod holds the same instances as the returned list, one entry per modification.
        Assert.Same(cam, Config_Helper.str_to_mod["Carbamidomethyl[C]"]);
        Assert.Equal(mods.Count, Config_Helper.str_to_mod.Count);
        Assert.True(cam.Is_common);
        Assert.False(mods.Single(m => m.Name == "Methyl[K]").Is_common);
        // A modification chosen before Configure reloads the file is found among the new instances.
        Assert.Contains(cam, File_Helper.load_Modification("modification.ini"));
    }
}
