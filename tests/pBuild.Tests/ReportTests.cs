/*
 * Checks the report writers by reading back what they produce. The Word report is opened with the
 * OpenXml SDK, the ion report is checked line by line, and each PSM and Protein tab-separated
 * header is matched against its row. A .dta file is checked for its MH+ line and scaled peaks.
 * Files go under the system temp path and are deleted at the end of each test, but a failing
 * assertion skips the deletion. The ion test writes residue masses into Config_Help, hence the
 * shared collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using pBuild;
using pBuild.Report;
using pBuild.Similarity;
using Xunit;

[Collection("Config_Help")]
public class ReportTests
{
    [Fact]
    public void Word_report_counts_the_target_psms_and_lists_every_psm_with_its_ratio()
    {
        string file = Path.Combine(Path.GetTempPath(), "pBuild_report_test.docx");
        List<PSM> psms = new List<PSM>
        {
            // No specificity given: the char 0 it writes must not break the document.
            new PSM { Id = 1, Title = "R.1.1.2.0.dta", Sq = "PEPTMDE", Ratio = 2 },
            new PSM { Id = 2, Title = "R.2.2.2.0.dta", Sq = "PEPTMDE", Mod_sites = "5,Oxidation[M]#0;" },
            new PSM { Id = 3, Title = "R.3.3.2.0.dta", Sq = "PEPTMDE", Mod_sites = "5,Oxidation[M]#0;" },
            new PSM { Id = 4, Title = "R.4.4.2.0.dta", Sq = "KEDTPEP", Is_target_flag = false },
        };
        Summary_Result_Information summary = new Summary_Result_Information { Specific = 0.75, Mean = 1.5 };

        // has_ratio true selects the header and rows with a ratio column. The 5 passed here is
        // reported as the protein count.
        Report_Help.write_report(file, new Task { folder_path = "T", has_ratio = true }, "pFind", psms, 5, summary);

        using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
        {
            List<Table> tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToList();
            // The first table is read as key and value pairs, from each row's first cell to its
            // last.
            Dictionary<string, string> values = tables[0].Elements<TableRow>().ToDictionary(r => r.Elements<TableCell>().First().InnerText, r => r.Elements<TableCell>().Last().InnerText);
            // Decoys are counted apart; the two oxidised PSMs are one peptide, all three one sequence.
            Assert.Equal(new[] { "3", "1", "2", "1", "5" }, new[] { "PSMs", "Decoy PSMs", "Peptides", "Sequences", "Proteins" }.Select(k => values[k]));
            // The summary's doubles print with no fixed decimals.
            Assert.Equal(("0.75", "1.5"), (values["Specific"], values["Ratio mean"]));
            List<string[]> rows = tables[1].Elements<TableRow>().Select(r => r.Elements<TableCell>().Select(c => c.InnerText).ToArray()).ToList();
            Assert.Equal(PSM.ToHeaderWithRatio().Split('\t'), rows[0]);
            // One row a PSM, decoys too, its ratio in the ratio column.
            Assert.Equal(psms.Select(p => p.Title), rows.Skip(1).Select(r => r[1]));
            // Column 16 of the first data row is its ratio column and holds 2.
            Assert.Equal("2", rows[1][16]);
        }
        File.Delete(file);
    }

    [Fact]
    public void Ion_report_lists_every_ion_with_the_peak_it_matches_in_a_folder_it_makes()
    {
        Config_Help.mass_index[1, 'G' - 'A'] = 57.02146;
        Config_Help.mass_index[1, 'K' - 'A'] = 128.09496;
        PSM_Help psm_help = new PSM_Help("HCD");
        psm_help.Switch_PSM_Help(new Spectra("R.1.1.2.0.dta", 2, 0, new ObservableCollection<PEAK> { new PEAK(147.1129, 40, 0, false) }, 1E6), new Peptide("GK") { Tag_Flag = 1 });
        string file = Path.Combine(Path.GetTempPath(), "pBuild_ion_test", "ion.txt");

        // The target folder does not exist beforehand, so write_file must create it.
        new Report_Ion(psm_help).write_file(file);

        // After the title line, each ion gives a leading 1, its name, its theoretical m/z to 5
        // decimals, then the matched peak's m/z and intensity. b1 at 58.02874 has no peak, so it
        // shows zeros. y1 at 147.11280 matches the peak at 147.11290 with 40.
        Assert.Equal(new[] { "#R.1.1.2.0.dta", "1\tb1\t58.02874\t0.00000\t0.00", "1\ty1\t147.11280\t147.11290\t40.00" }, File.ReadAllLines(file));
        Directory.Delete(Path.GetDirectoryName(file), true);
    }

    [Fact]
    public void Psm_text_export_rows_line_up_with_their_header()
    {
        PSM psm = new PSM { Id = 3, Title = "R.1.1.2.0.dta", Sq = "PEPK", Spectra_mass = 500.123456, Is_target_flag = false, Ratio = 1.5 };

        // All four header and row formats must split into the same number of tab-separated fields.
        foreach ((string header, string row) in new[] { (PSM.ToHeaderNoRatio(), psm.ToStringNoRatio()), (PSM.ToHeaderWithRatio(), psm.ToStringWithRatio()),
            (PSM.ToHeaderWithRatio2(), psm.ToStringWithRatio2()), (PSM.ToHeaderNovo(), psm.ToStringNovo()) })
            Assert.Equal(header.Split('\t').Length, row.Split('\t').Length);
        string[] columns = PSM.ToHeaderWithRatio().Split('\t'), values = psm.ToStringWithRatio().Split('\t');
        // 500.123456 is rounded to 5 decimals, and Is_target_flag false is written as decoy.
        Assert.Equal(("500.12346", "decoy", "1.5"), (values[Array.IndexOf(columns, "Spectrum_MH+")], values[Array.IndexOf(columns, "Target/Decoy")], values[Array.IndexOf(columns, "Ratio")]));
    }

    [Fact]
    public void Protein_text_export_rows_line_up_with_their_header()
    {
        Protein protein = new Protein { ID = 1, AC = "P1", SQ = "MAPK", Ratio = 2, psm_index = new List<int> { 0, 4 } };

        foreach ((string header, string row) in new[] { (Protein.ToHeaderNoRatio(), protein.ToStringNoRatio()),
            (Protein.ToHeaderWithRatio(), protein.ToStringWithRatio()), (Protein.ToHeaderWithRatio2(), protein.ToStringWithRatio2()) })
            Assert.Equal(header.Split('\t').Length, row.Split('\t').Length);
        string[] columns = Protein.ToHeaderWithRatio().Split('\t'), values = protein.ToStringWithRatio().Split('\t');
        // SQ Length comes from MAPK, and PSM Count from the two psm_index entries. A protein with
        // no flag set prints Group.
        Assert.Equal(("4", "2", "2", "Group"), (values[Array.IndexOf(columns, "SQ Length")], values[Array.IndexOf(columns, "PSM Count")],
            values[Array.IndexOf(columns, "Ratio")], values[Array.IndexOf(columns, "Flag")]));
    }

    [Fact]
    public void Dta_file_gives_the_MH_and_charge_then_the_peaks_at_absolute_intensity()
    {
        // A GUID in the name keeps the folder unique from run to run.
        string folder = Path.Combine(Path.GetTempPath(), "pbuild_dta_" + Guid.NewGuid().ToString("N"));
        Spectra spec = new Spectra("R.1.1.2.0.dta", 2, 250.5, new ObservableCollection<PEAK> { new PEAK(147.11, 50, 0, false) }, 2000);

        string path = File_Help.write_dta_file(folder, spec);

        // MH+ = 250.5 * 2 - one proton.
        Assert.Equal(new[] { "499.99272 2", "147.11000 1000.00" }, File.ReadAllLines(path));
        Directory.Delete(folder, true);
    }
}
