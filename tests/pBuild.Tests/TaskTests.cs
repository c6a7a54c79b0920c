/*
 * Checks the pBuild readers against small files: configuration tables, task folders for pFind,
 * pNovo and pLink, spectra, PSM and quantification files, and the recent-task list. Most tests
 * that write a temporary file or folder delete it in finally, so a failed assertion leaves nothing
 * behind. The readers fill static tables in Config_Help and Config_Help_pNovo. A test that reads
 * masses or modification letters therefore calls load_config first. The cross-linker and heavy
 * amino acid files are read on top of that base configuration in the first test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using pBuild;
using Xunit;

// The readers fill the static tables of Config_Help that other tests read: run the tests one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TaskTests
{
    /// <summary>
    /// Resolves a file under data/task next to this source file. CallerFilePath supplies this
    /// file's compile-time path, so the lookup does not depend on the working directory.
    /// </summary>
    private static string data(string name, [CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "data", "task", name);
    }

    /// <summary>
    /// Reads the element, modification and amino acid files that Task names, filling the static
    /// Config_Help tables. Call it before reading masses, since other tests may have loaded
    /// different tables first.
    /// </summary>
    private static void load_config()
    {
        File_Help.read_ElementINI(Task.element_ini_file);
        File_Help.read_ModifyINI(Task.modify_ini_file, 1);
        File_Help.read_AAINI(Task.aa_ini_file);
    }

    [Fact]
    public void Config_files_give_monoisotopic_masses_and_labels()
    {
        load_config();
        // mass_index is indexed by row and by letter minus 'A', so 'G' is column 6 and 'W' column
        // 22. The last argument is the number of decimals compared.
        Assert.Equal(57.02146, Config_Help.mass_index[1, 'G' - 'A'], 5);
        Assert.Equal(186.07931, Config_Help.mass_index[1, 'W' - 'A'], 5);
        Assert.Equal(103.009185, Config_Help.mass_index[0, 'C' - 'A'], 6);
        // Row 2 has no entry for K until update_AA_Mass reads a second amino acid file below.
        Assert.Null(Config_Help.aas[2, 'K' - 'A']);
        // Every shipped modification and linker mass agrees with its composition.
        foreach (DictionaryEntry mod in Config_Help.mod_hash)
            Assert.Equal((double)mod.Value, Config_Help.composition_mass((string)Config_Help.mod_composition_hash[mod.Key]), 1e-5);
        // The cross-linker file is read only here, and its link_hash masses are checked against
        // link_composition_hash the same way as the modifications.
        pBuild.pLink.File_Help.load_xlink(Task.pLink_ini_file);
        foreach (DictionaryEntry link in Config_Help.link_hash)
            Assert.Equal((double)link.Value, Config_Help.composition_mass((string)Config_Help.link_composition_hash[link.Key]), 1e-5);
        // The second listed file, aa_heavy.ini, fills row 2. K there is expected at its row 1 mass
        // plus 8.01420, while G keeps the same mass as in row 1.
        File_Help.update_AA_Mass(new List<string> { Task.aa_ini_file, Path.Combine(Path.GetDirectoryName(Task.aa_ini_file), "aa_heavy.ini") });
        Assert.Equal(128.09496 + 8.01420, Config_Help.mass_index[2, 'K' - 'A'], 4);
        Assert.Equal(Config_Help.mass_index[1, 'G' - 'A'], Config_Help.mass_index[2, 'G' - 'A']);
        // Only two files were listed, so row 3 stays empty.
        Assert.Null(Config_Help.aas[3, 0]);
        List<int> features = null;
        List<double> weights = null;
        List<List<Interv>> intervals = null;
        // read_model fills the three ref lists. With 386 passed, the test expects 387 weights, and
        // intervals[1] holds the split points 0, 0.15 and 0.5.
        File_Help.read_model(Task.model_path, 386, ref features, ref weights, ref intervals);
        Assert.Equal(387, weights.Count);
        Assert.Equal(40, weights[265]);
        Assert.Equal(new double[] { 0, 0.15, 0.5 }, intervals[1].Select(i => i.split));
    }

    [Fact]
    public void PFind_task_gives_paths_and_scan_indexes()
    {
        // A fresh folder named with a GUID keeps runs from reading each other's files. It is
        // removed in finally.
        string folder = Path.Combine(Path.GetTempPath(), "pbuild_task_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "result"));
        Directory.CreateDirectory(Path.Combine(folder, "msdata"));
        // spec_path1 is relative, so get_pf2_path must resolve raw1 against the task folder to
        // give the full path asserted below.
        File.WriteAllText(Path.Combine(folder, "t.tsk"), "pFind Task File\nactivation_type=HCD+ETD\nspec_path1=msdata/raw1.pf2\n");
        string pf2 = Path.Combine(folder, "msdata", "raw1.pf2");
        // Each index line pairs a scan number with a value after a tab; read_ms2_index is expected
        // to map scan 20 to 40.
        File.WriteAllLines(Path.Combine(folder, "msdata", "raw1.pf2idx"), new string[] { "10\t0", "20\t40" });
        File.WriteAllLines(Path.Combine(folder, "msdata", "raw1.pf1idx"), new string[] { "9\t0", "19\t64" });
        try
        {
            Task task = new Task(Path.Combine(folder, "t.tsk"), "pFind");
            // check_task_path accepts this folder for pFind but rejects the same folder for pNovo.
            Assert.True(new Task().check_task_path(folder, "pFind"));
            Assert.False(new Task().check_task_path(folder, "pNovo"));
            Assert.Equal("HCD+ETD", task.HCD_ETD_Type);
            Assert.Equal(folder, task.folder_path);
            Assert.Equal(pf2, task.get_pf2_path("raw1"));
            // No quantification output exists here, so has_ratio is false and quantification_file
            // is empty. all_aa_files holds only the base amino acid file.
            Assert.False(task.has_ratio);
            Assert.Equal("", task.quantification_file);
            Assert.Equal(new List<string> { Task.aa_ini_file }, task.all_aa_files);
            Assert.Equal(40L, File_Help.read_ms2_index(task.get_pf2Index_path("raw1"))[20]);
            int min = int.MaxValue, max = int.MinValue;
            // read_ms1_index returns one entry per index line and moves min and max, which start
            // at the opposite extremes, to the smallest and largest scan: 9 and 19.
            Assert.Equal(2, File_Help.read_ms1_index(task.get_pf1Index_path("raw1"), ref min, ref max).Count);
            Assert.Equal(9, min);
            Assert.Equal(19, max);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void MGF_spectra_get_relative_intensities()
    {
        // The strongest peak of the first spectrum reads 100 and the other 25, while Max_inten_E
        // keeps 2000.
        ObservableCollection<Spectra> spectra = File_Help.readMGF(data("spectra.mgf"));
        Assert.Equal(2, spectra.Count);
        Assert.Equal("raw1.20.20.2.0.dta", spectra[0].Title);
        Assert.Equal(2, spectra[0].Charge);
        Assert.Equal(250.12345, spectra[0].Pepmass);
        Assert.Equal(2000, spectra[0].Max_inten_E);
        Assert.Equal(new double[] { 25, 100 }, spectra[0].Peaks.Select(p => p.Intensity));
        Assert.Equal(147.11, spectra[1].Peaks[0].Mass);
        // The ref overload appends to the given collection rather than replacing it, so reading
        // the same file again takes the count from 2 to 4.
        File_Help.readMGF(data("spectra.mgf"), ref spectra);
        Assert.Equal(4, spectra.Count);
    }

    [Fact]
    public void PNovo_task_folder_gives_its_spectra_modification_letters_and_results()
    {
        load_config();
        string folder = data("pnovo");
        // Here the task path is the folder itself rather than a .tsk file. The constructor locates
        // the MGF, parameter and result paths used below from it.
        Assert.True(new Task().check_task_path(folder, "pNovo"));
        Task task = new Task(folder, "pNovo");
        Assert.Equal("HCD", task.HCD_ETD_Type);
        Assert.Equal("raw1.20.20.2.0.dta", File_Help.readMGF(task.mgf_file_paths.Single())[0].Title);
        File_Help.load_pNovo_param(task.pNovo_param_path);
        // After load_pNovo_param, the letter 'a' maps to a residue and a modification name: M with
        // Oxidation[M].
        Assert.Equal("M,Oxidation[M]", Config_Help_pNovo.AA_Modification['a']);
        // The pPredict output is read together with the result. AA_Score is expected with one
        // value per residue, four for PEMK.
        ObservableCollection<PSM> psms = File_Help.load_pNovo_result(task.pNovo_result_path, task.pNovo_pPredict_result_path);
        Assert.Equal(2, psms.Count);
        Assert.Equal("raw1.20.20.2.0.dta", psms[0].Title);
        Assert.Equal("PEMK", psms[0].Sq);
        // Mod sites count residues from 1, so Oxidation[M] at index 3 is the M of PEMK.
        Assert.Equal("3,Oxidation[M]", Modification.get_modSites(psms[0].Mod_sites).Select(m => m.Index + "," + m.Mod_name).Single());
        Assert.Equal(12.5, psms[0].Score);
        Assert.Equal(3.2, psms[0].Delta_mass_PPM);
        Assert.Equal("0.9,0.8,0.7,0.9", psms[0].AA_Score);
        Assert.Equal("GCDK", psms[1].Sq);
        Assert.Equal("Carbamidomethyl[C]", Modification.get_modSites(psms[1].Mod_sites).Single().Mod_name);
        Assert.Equal(0, psms[1].Delta_mass_PPM);
    }

    [Fact]
    public void PLink_task_reads_cross_linked_PSMs_labels_and_ratios()
    {
        // The pLink task is built from the folder, and get_pf2Index_path points into its msdata
        // subfolder.
        Task task = new Task(data("plink"), "pLink");
        Assert.True(task.check_task_path(data("plink"), "pLink"));
        List<string> fids = new List<string>();
        Hashtable title_hash = new Hashtable();
        // load_xlink_name returns the linker names. Through the ref arguments it also lists the
        // raw file names and maps each to its position, raw1 to 0.
        Assert.Equal(new List<string> { "DSS" }, pBuild.pLink.File_Help.load_xlink_name(task.pLink_param_path, task, ref fids, ref title_hash));
        Assert.Equal("raw1", fids.Single());
        Assert.Equal(0, title_hash["raw1"]);
        Assert.Equal(Path.Combine(data("plink"), "msdata", "raw1.pf2idx"), task.get_pf2Index_path("raw1"));
        pLink_Label label = new pLink_Label();
        pBuild.pLink.File_Help.load_label_information(task.pQuant_param_file, label);
        Assert.Equal(1, label.Flag);
        ObservableCollection<PSM> psms = pBuild.pLink.File_Help.readPSM_pLink(task.pLink_result_path);
        pBuild.pLink.PSM psm = Assert.IsType<pBuild.pLink.PSM>(psms.Single());
        Assert.Equal("AKMR", psm.Sq);
        Assert.Equal("PEKR", psm.Sq2);
        Assert.Equal(2, psm.Link_site1);
        Assert.Equal(3, psm.Link_site2);
        Assert.Equal("1|1", psm.Pep_flag);
        Assert.Equal(3, psm.Charge);
        Assert.Equal(45.2, psm.Score);
        Assert.Equal("P1/P2/", psm.AC);
        // has_ratio is expected true for this folder, unlike the pFind task. getPSM_Ratio then
        // sets Ratio on the PSM read above.
        Assert.True(task.has_ratio);
        pBuild.pLink.File_Help.getPSM_Ratio(task.quantification_list_file, psms);
        Assert.Equal(1.5, psm.Ratio);
    }

    [Fact]
    public void Plabel_file_gives_its_spectra_linker_and_PSMs()
    {
        ObservableCollection<Spectra> spectra = new ObservableCollection<Spectra>();
        Hashtable title_index = new Hashtable();
        string link_name = "";
        // load_plabel_file returns the PSMs and fills the spectra, a title-to-position table and
        // the linker name through its ref arguments; title_index gives the second spectrum
        // position 1.
        ObservableCollection<PSM> psms = pBuild.pLink.File_Help.load_plabel_file(data("link.plabel"), ref spectra, ref title_index, ref link_name);
        Assert.Equal("DSS", link_name);
        Assert.Equal(2, spectra.Count);
        Assert.Equal(1, title_index["raw1.30.30.2.0.dta"]);
        Assert.Equal("KR", ((pBuild.pLink.PSM)psms.Single()).Sq2);
    }

    [Fact]
    public void Recent_tasks_keep_the_latest_first_and_hand_over_is_read_once()
    {
        string file = Path.GetTempFileName();
        try
        {
            // Adding a path already in the list moves it to the front instead of adding it twice,
            // so a, b, a leaves a then b.
            File_Help.update_recent_task(file, "/data/a");
            File_Help.update_recent_task(file, "/data/b");
            File_Help.update_recent_task(file, "/data/a");
            ObservableCollection<TaskInfo> tasks = File_Help.load_all_recent_taskInfo(file);
            Assert.Equal(new string[] { "/data/a", "/data/b" }, tasks.Select(t => t.tpath));
            // tname is the path's last segment, so /data/a gives a.
            Assert.Equal("a", tasks[0].tname);
            // Remove matches by TaskInfo equality. An instance with an empty name still removes
            // the /data/a entry, as the single remaining entry shows.
            tasks.Remove(new TaskInfo("", "/data/a"));
            File_Help.write_recent_task(file, tasks);
            Assert.Equal("/data/b", File_Help.load_all_recent_taskInfo(file).Single().tpath);
            File.WriteAllText(file, "/data/c.tsk\r\n");
            // The hand-over file is read once: the trailing CRLF is dropped from the path, and a
            // second read gives an empty string.
            Assert.Equal("/data/c.tsk", File_Help.read_task_path_Process(file));
            Assert.Equal("", File_Help.read_task_path_Process(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void PFind_spectra_gives_a_PSM_per_full_line_after_the_header()
    {
        string file = Path.GetTempFileName();
        // The header line and the two-field line are skipped, and only the fifteen-field line
        // becomes a PSM.
        File.WriteAllLines(file, new string[] { "Title\tCharge", "short\tline",
            "raw1.20.20.2.0.dta\t2\t1000.5\t0.004\t1E-05\tPEPMK\t1000.49\t0.01\t10\t1\t4,Oxidation[M]#0;\tN\tP1/P2/\tdecoy\t2|x" });
        try
        {
            PSM psm = File_Help.readPSM_pFind(file).Single();
            // Fields map in order with conversions: Id is 1 for the first PSM, 10 becomes a
            // double, N a char, and decoy a false target flag, while Pep_flag keeps only 2 from
            // 2|x.
            Assert.Equal(new object[] { 1, "raw1.20.20.2.0.dta", 2, 1000.5, 0.004, 1E-05, "PEPMK", 1000.49, 0.01, 10.0, 1, "4,Oxidation[M]#0;", 'N', "P1/P2/", false, "2" },
                new object[] { psm.Id, psm.Title, psm.Charge, psm.Spectra_mass, psm.Q_value, psm.Score, psm.Sq, psm.Theory_sq_mass, psm.Delta_mass, psm.Delta_mass_PPM,
                    psm.Missed_cleavage_number, psm.Mod_sites, psm.Specific_flag, psm.AC, psm.Is_target_flag, psm.Pep_flag });
            // A missing file gives an empty collection rather than an exception.
            Assert.Empty(File_Help.readPSM_pFind(file + ".none"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void UpdatePSM_links_PSMs_of_the_same_peptide_and_sequence()
    {
        ObservableCollection<PSM> psms = new ObservableCollection<PSM>();
        // Four PSMs: a and d share PEK without modifications, c has PEK with a modification, and b
        // has MK.
        foreach (string[] p in new string[][] { new[] { "a", "PEK", "" }, new[] { "b", "MK", "" }, new[] { "c", "PEK", "1,X#0;" }, new[] { "d", "PEK", "" } })
            psms.Add(new PSM { Title = p[0], Sq = p[1], Mod_sites = p[2] });
        ObservableCollection<int> next = null, first = null, next_sq = null, first_sq = null;
        Hashtable title_index = null, sq_index = null;
        File_Help.updatePSM("", psms, ref next, ref first, ref next_sq, ref first_sq, ref title_index, ref sq_index);
        // next chains PSMs with the same sequence and modifications, so a links to d at 3 and
        // every chain ends with -1. first points each PSM to the head of its chain, so d points to
        // 0.
        Assert.Equal(new int[] { 3, -1, -1, -1 }, next);
        Assert.Equal(new int[] { 0, 1, 2, 0 }, first);
        // next_sq and first_sq ignore modifications: all three PEK PSMs chain 0 to 2 to 3 and
        // share head 0.
        Assert.Equal(new int[] { 2, -1, 3, -1 }, next_sq);
        Assert.Equal(new int[] { 0, 1, 0, 0 }, first_sq);
        Assert.Equal(2, title_index["c"]);
        // title_index maps each title to its position, and sq_index maps each sequence to all its
        // positions in order.
        Assert.Equal(new List<int> { 0, 2, 3 }, sq_index["PEK"]);
    }

    [Fact]
    public void Quantification_records_are_indexed_and_read_back_as_evidence()
    {
        string file = Path.GetTempFileName();
        // Two records with mixed CRLF and LF line endings; only the second has ENVELOPE and PEAK
        // lines.
        File.WriteAllText(file, "RECORD\traw1\t20\t2\r\nSCANS\t18\t19\t20\nRANGE\t0\t2\n"
            + "RECORD\traw1\t30\t3\nSCANS\t29\t30\nRANGE\t0\t1\nENVELOPE\t0\t1\nPEAK\t500.1\t0.6\t10\t20\n");
        try
        {
            Hashtable title_hash = new Hashtable { { "raw1", 0 } };
            ObservableCollection<long> start = new ObservableCollection<long>(), end = new ObservableCollection<long>();
            Hashtable qut_scan_hash = new Hashtable();
            // create_3D_index records where each record starts and ends and keys it by raw file
            // position, scan and charge. raw1 is 0 in title_hash, so the second record is found
            // under 0.30.3 as index 1.
            Assert.True(File_Help.create_3D_index(file, 1, title_hash, ref start, ref end, ref qut_scan_hash));
            Assert.Equal(1, qut_scan_hash[title_hash["raw1"] + ".30.3"]);
            List<string> list = new List<string>();
            File_Help.read_3D_List(file, 1, (int)qut_scan_hash["0.30.3"], start, end, ref list);
            // read_3D_List reads the lines of one record: here five lines, from RECORD to PEAK.
            Assert.Equal(5, list.Count);
            Getlist getlist = new Getlist();
            getlist.GetEvidenceFromList(list);
            // EndTime indexes the record's scan list and lands on scan 30, and the PEAK m/z 500.1
            // becomes the first theoretical isotope m/z.
            Assert.Equal(30, getlist.evi.ScanTime[getlist.evi.EndTime]);
            Assert.Equal(500.1, getlist.evi.TheoricalIsotopicMZList[0][0]);
            // A missing file makes create_3D_index return false.
            Assert.False(File_Help.create_3D_index(file + ".none", 1, title_hash, ref start, ref end, ref qut_scan_hash));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
