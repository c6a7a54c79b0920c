/*
 * Exercises the MultiProcess executable end to end as a child process, and calls pGlycoPrepare and
 * pParsePrepare directly to check how input files are split among workers. Because xUnit makes a
 * new class instance for each test, every test gets its own temporary directory for configs,
 * worker scripts and outputs, and Dispose deletes it recursively. Start launches the executable
 * from the test binaries' folder with both output streams redirected. Run drains both streams and
 * returns the exit code with the combined text. Worker writes an executable shell script, and the
 * interrupt test reads /proc and sends signals with kill, so these tests need a Unix system.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using pGlycoMultiProcess;
using Xunit;

public class MultiProcessTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("multiprocess").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private static string Stub(string name) => Path.Combine(AppContext.BaseDirectory, name);

    private static Process Start(params string[] args)
    {
        // ArgumentList passes each argument as one item with no quoting, so paths containing
        // spaces stay whole.
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "MultiProcess")) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in args) start.ArgumentList.Add(arg);
        return Process.Start(start);
    }

    private static (int, string) Run(params string[] args)
    {
        using Process p = Start(args);
        // Stderr is read in the background while stdout is read to its end. Reading one stream
        // fully before touching the other could deadlock once the child fills the unread pipe. The
        // returned text puts all of stdout before all of stderr, so it does not keep their
        // interleaving.
        var error = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd() + error.Result;
        // Both streams are already at end here, so this only waits for the process to exit and
        // makes ExitCode readable.
        p.WaitForExit();
        return (p.ExitCode, output);
    }

    private string WriteCfg(string name, params string[] lines)
    {
        string cfg = Path.Combine(dir, name);
        File.WriteAllLines(cfg, lines);
        return cfg;
    }

    /// <summary>
    /// For 3 files this writes [search], spectrum_total=3, file1 to file3 pointing at s1.mgf to
    /// s3.mgf in the temp directory, then output_dir. The .mgf files are never created.
    /// </summary>
    private string PGlycoCfg(int files, string output_dir) =>
        WriteCfg("pGlyco.cfg", new[] { "[search]", "spectrum_total=" + files }
            .Concat(Enumerable.Range(1, files).Select(i => $"file{i}={dir}/s{i}.mgf"))
            .Append("output_dir=" + output_dir).ToArray());

    [Fact]
    public void PGlyco_RunsWorkersAndMergesTheirTablesUnderOneHeader()
    {
        // Three spectrum files go to two workers. Every line of each merged table must start with
        // the header RawName, followed by one row each for s1, s2 and s3 in file order. The second
        // worker's header therefore must not appear again.
        string cfg = PGlycoCfg(3, Path.Combine(dir, "out"));
        (int code, string output) = Run("pGlyco", "2", Stub("pGlyco.sh"), cfg);

        Assert.Equal(0, code);
        Assert.Contains("Process 2: ", output);
        foreach (string table in new[] { "pGlycoDB-GP-FDR.txt", "pGlycoDB-GP-FDR-Pro.txt", "pGlycoDB-GP-FDR-Pro-Quant.txt" })
        {
            string[] lines = File.ReadAllLines(Path.Combine(dir, "out", table));
            Assert.Equal(new[] { "RawName", "s1", "s2", "s3" }, lines.Select(l => l.Split('\t')[0]));
        }
    }

    [Fact]
    public void PParse_WritesOneCfgPerWorkerBesideTheInputAndMergesNothing()
    {
        string log = Path.Combine(dir, "parse.log");
        // The unrelated mz=1 line sits between the data paths to check that only datapath lines
        // move to the workers.
        string cfg = WriteCfg("pParse.cfg", "[Basic Options]", "datanum=3", $"datapath1={dir}/a.raw", "mz=1", $"datapath2={dir}/b.raw", $"datapath3={dir}/c.raw", "logfilepath=" + log);
        (int code, _) = Run("pparse", "2", Stub("pParse.sh"), cfg);

        Assert.Equal(0, code);
        string[] cfg1 = File.ReadAllLines(Path.Combine(dir, "pParse_subproc1.cfg"));
        // Three paths over two workers gives two and one. The first worker's config starts with
        // its own section holding the log path plus .proc1. The original section follows, with
        // datanum=2 and the paths renumbered from 1. The mz=1 line is not carried over.
        Assert.Equal(new[] { "[Basic Options]", "logfilepath=" + log + ".proc1", "[Basic Options]", "datanum=2", $"datapath1={dir}/a.raw", $"datapath2={dir}/b.raw" }, cfg1);
        Assert.Contains($"datapath1={dir}/c.raw", File.ReadAllLines(Path.Combine(dir, "pParse_subproc2.cfg")));
        // The .proc2 log must name c.raw, which shows the second worker ran with its own config
        // and log path.
        Assert.Contains($"{dir}/c.raw", File.ReadAllLines(log + ".proc2"));
        // The five files are pParse.cfg, two worker configs and the .proc1 and .proc2 logs. No
        // parse.log is made, because pParse output is not merged. GetFiles counts only files
        // directly in the folder.
        Assert.Equal(5, Directory.GetFiles(dir).Length);
    }

    [Fact]
    public void FewArgumentsPrintUsageAndAnUnknownTypeFailsWithItsMessage()
    {
        (int code, string output) = Run("pGlyco", "2", "engine");
        // Three arguments are too few, so usage is printed and the exit code is still 0.
        Assert.Equal(0, code);
        Assert.StartsWith("Usage: MultiProcess.exe type #process", output);

        (code, output) = Run("pFind", "2", "engine", PGlycoCfg(1, dir));
        // With enough arguments, an unknown type name is an error with a nonzero exit.
        Assert.NotEqual(0, code);
        Assert.Contains("No DataPrepareCreator for type 'pFind'", output);
    }

    private string Worker(string script)
    {
        string worker = Path.Combine(dir, "worker.sh");
        File.WriteAllText(worker, "#!/bin/sh\n" + script + "\n");
        // 0b111_101_101 is octal 755: the owner can read, write and execute, and group and others
        // can read and execute.
        File.SetUnixFileMode(worker, (UnixFileMode)0b111_101_101);
        return worker;
    }

    [Fact]
    public void AWorkersErrorTextAndLastLinesAreShownWithoutAHang()
    {
        // The worker writes 100000 bytes to stderr, more than the default 64 KiB Linux pipe
        // buffer. A parent that did not drain stderr would block the worker before it reached its
        // stdout lines.
        string worker = Worker("head -c 100000 /dev/zero | tr '\\0' e >&2\necho one\necho two\necho last");
        using Process p = Start("pGlyco", "1", worker, PGlycoCfg(1, Path.Combine(dir, "out")));
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        // The test reads both streams in the background, so only MultiProcess can hang here. After
        // 10 s the whole process tree is killed, so the test fails instead of stalling.
        bool exited = p.WaitForExit(10000);
        if (!exited) p.Kill(true);

        Assert.True(exited);
        Assert.Contains("Process 1: last", output.Result);
        Assert.Contains(new string('e', 100000), error.Result);
    }

    [Fact]
    public void Interrupt_EndsTheWorkersAndExitsWithMinusOne()
    {
        // $1 is the worker's config path, so each worker writes its shell PID beside its config in
        // out/processN. exec replaces the shell with sleep under the same PID, so that PID stays
        // the one to check later.
        string worker = Worker("echo $$ > \"$(dirname \"$1\")/pid\"\necho started\nexec sleep 60");
        string cfg = PGlycoCfg(2, Path.Combine(dir, "out"));
        using Process p = Start("pGlyco", "2", worker, cfg);
        string[] pids = Enumerable.Range(1, 2).Select(i => Path.Combine(dir, "out", "process" + i, "pid")).ToArray();
        while (!pids.All(f => File.Exists(f) && File.ReadAllText(f).EndsWith("\n"))) Thread.Sleep(50);

        Process.Start("kill", "-INT " + p.Id).WaitForExit();

        Assert.True(p.WaitForExit(10000));
        // The program exits with -1, which Unix reports as 255 because an exit status is one byte.
        Assert.Equal(255, p.ExitCode);
        Thread.Sleep(500);
        foreach (string pid in pids.Select(f => File.ReadAllText(f).Trim()))
        {
            string stat = "/proc/" + pid + "/stat";
            // In /proc/PID/stat the text after the command name's closing ") " begins with the
            // state letter. A worker counts as ended if its entry is gone or its state is Z, a
            // zombie not yet reaped.
            Assert.True(!File.Exists(stat) || File.ReadAllText(stat).Split(") ")[1].StartsWith("Z"), "worker " + pid + " still runs");
        }
    }

    [Fact]
    public void SplitGivesTheFirstWorkersOneFileMoreAndNeverMoreWorkersThanFiles()
    {
        var prepare = new pGlycoPrepare(3, PGlycoCfg(7, Path.Combine(dir, "out")));
        // 7 files over 3 workers is 2 each with 1 left over, and the first worker takes the extra
        // one: 3, 2, 2. Worker configs list files as plain file= lines.
        Assert.Equal(new[] { 3, 2, 2 }, prepare.GetCommandLets().Select(c => File.ReadAllLines(c).Count(l => l.StartsWith("file="))));
        // The second worker starts at s4, right after the first worker's s1 to s3.
        Assert.Equal("file=" + dir + "/s4.mgf", File.ReadAllLines(prepare.GetCommandLets()[1])[^3]);

        // Asking for 5 workers with 2 files yields only 2 configs.
        Assert.Equal(2, new pGlycoPrepare(5, PGlycoCfg(2, Path.Combine(dir, "out2"))).GetCommandLets().Length);
    }

    [Fact]
    public void PParseWithoutALogPathLogsBesideTheWorkersFirstFile()
    {
        string cfg = WriteCfg("pParse.cfg", "logfilepath=", "datanum=2", "datapath1=/data/x/a.raw", "datapath2=/data/y/b.raw");
        string[] cfgs = new pParsePrepare(2, cfg).GetCommandLets();
        // With b.raw as its only file, the second worker keeps the original empty logfilepath
        // line. It also gains one built from b.raw's folder /data/y/ plus .proc2.
        Assert.Equal(new[] { "logfilepath=", "logfilepath=/data/y/.proc2" }, File.ReadAllLines(cfgs[1]).Where(l => l.StartsWith("logfilepath")));
    }
}
