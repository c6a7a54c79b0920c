/*
 * Runs one external executable as several parallel worker processes, each on a share of its input.
 * MultiProcess picks a prepare step by type. That step reads the user's config, splits its
 * spectrum files into per-worker config files, and reports their paths and output directories;
 * each config path becomes the argument of one job. EXEProcess creates a pool of Process objects,
 * queues the jobs and polls the pool, relaying each worker's standard output through a print
 * delegate and giving a finished worker the next queued job. After the workers exit, a finalize
 * step built from the prepare step's directories merges their results, and a console control
 * handler launches a killer executable with this process's id before exiting.
 */
using System.Diagnostics;    //for Process class
using System.Text;           // for StringBuilder
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace pGlycoMultiProcess
{
    public class pGlycoPrinter
    {
        /// <summary>
        /// Progress-style lines (angle brackets, a slash, or a "[I.D.]" prefix) that also contain
        /// '%' end with a carriage return instead of a newline, so the next line printed overwrites
        /// them; for worker index 0, "[I.D.] 45%" is shown as "Process 1: [I.D.] 45%" followed by
        /// '\r'. All other lines get their own line, and the zero-based index i is shown one-based.
        /// </summary>
        public static void Printer(string print_line, int i)
        {
            if ((print_line.Contains("<") && print_line.Contains(">")) || (print_line.Contains("/") || print_line.StartsWith("[I.D.]")))
            {
                if (print_line.Contains("%"))
                {
                    Console.Write("Process " + (i + 1).ToString() + ": " + print_line + "\r");
                    return;
                }
            }
            Console.WriteLine("Process " + (i + 1).ToString() + ": " + print_line);
        }
    }

    //event handler for C-x C-c kill
    public class ExitEventHandler
    {
        /// <summary>
        /// The EXEProcess whose Exit is called when a console control signal arrives.
        /// </summary>
        private EXEProcess exe;

        /// <summary>
        /// Static so the delegate handed to native code stays referenced for the life of the
        /// program; a collected delegate would leave the native handler pointing at nothing.
        /// </summary>
        private static EventHandler _handler;

        /// <summary>
        /// Windows console API that adds (add true) a routine called when a control signal such as
        /// Ctrl+C, Ctrl+Break, console close, logoff or shutdown reaches the process.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        private static extern bool SetConsoleCtrlHandler(EventHandler handler, bool add);
        /// <summary>
        /// Values match the signal codes Windows passes to the handler; Handler does not look at
        /// which one arrived.
        /// </summary>
        private enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }
        private delegate bool EventHandler(CtrlType sig);

        public ExitEventHandler(EXEProcess exe)
        {
            this.exe = exe;
            BindHandler();
        }

        /// <summary>
        /// Every signal is handled the same way: exe.Exit starts the killer for the child
        /// processes, then this process ends with exit code -1.
        /// </summary>
        private bool Handler(CtrlType sig)
        {
            Console.WriteLine("Exiting system due to external CTRL-C, or process kill, or shutdown");

            //do clean up actions here
            exe.Exit();

            System.Environment.Exit(-1);
            return true;
        }

        /// <summary>
        /// Each new instance appends its Handler to the shared static delegate and registers that
        /// delegate again.
        /// </summary>
        private void BindHandler()
        {
            _handler += new EventHandler(Handler);
            SetConsoleCtrlHandler(_handler, true);
        }
    }
    /**
     * EXEProcess class is used to control exe process lifecycle.
     * Other classes could use <see cref="EXEProcess"/> to start a new process in an efficient way.
     * The parallel of multiprocess is supported.
     * The <see cref="EXEProcess"/> handles the process's launch, log output and data processing.
     */
    public class EXEProcess
    {
        /// <summary>
        /// Created in the constructor, so every EXEProcess installs a console control handler.
        /// </summary>
        private ExitEventHandler Ctrl_C_Event;
        /// <summary>
        /// this is a delegate type for custom print the exe outputs.
        /// 
        /// If no delegate is given, each line of the output will be print with a line number.
        /// </summary>
        /// <param name="print_line"></param>
        /// <param name="i"></param>
        public delegate void Printer(string print_line, int i);
        /// <summary>
        /// Defaults to pGlycoPrinter.Printer; assigning another method changes how Run shows each
        /// worker line, which it receives along with the worker's zero-based index.
        /// </summary>
        public Printer _print_process = pGlycoPrinter.Printer;
        /// <summary>
        /// Worker pool; a Process whose StartInfo.FileName is still empty has never been given a
        /// job, and Run and IsProcessAlive use that as the idle marker.
        /// </summary>
        private List<Process> _process_list = new List<Process>();
        /// <summary>
        /// Pending jobs as (executable path, argument string), started in first-in, first-out
        /// order.
        /// </summary>
        private Queue<Tuple<string, string> > _job_queue = new Queue<Tuple<string, string>>();

        public EXEProcess()
        {
            Ctrl_C_Event = new ExitEventHandler(this);
        }

        /// <summary>
        /// Launches MultiProcessKiller.exe with this process's id as its only argument and returns
        /// without waiting for it.
        /// </summary>
        public void Exit()
        {
            string ID = Process.GetCurrentProcess().Id.ToString();
            Console.WriteLine("using MultiProcessKiller to kill all subprocesses");
            RunOneProcess(new Process(), "MultiProcessKiller.exe", ID);
        }

        public void AddJob(string exepath, string arguments)
        {
            _job_queue.Enqueue(new Tuple<string, string>(exepath, arguments));
        }

        /// <summary>
        /// True as soon as any pool process that has been given a job has not exited; processes
        /// with an empty FileName are skipped because they were never started. An empty pool gives
        /// false.
        /// </summary>
        public bool IsProcessAlive()
        {
            foreach (Process item in _process_list)
            {
                //process_.Responding is a slow blocking method, so changed it to HasExited
                //while Process not started, HasExited would also be true, so require start before calling this function
                if (item.StartInfo.FileName.Length != 0)
                {
                    if (!item.HasExited) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the pool with nProcess fresh, unstarted Process objects only when no worker is
        /// running; otherwise the existing pool and its size are kept and nProcess is ignored.
        /// </summary>
        public void CreateProcessQueue(int nProcess)
        {
            //if not exists or all process are countered
            if (!IsProcessAlive())
            {
                _process_list.Clear();
                _process_list = new List<Process>();
                for (int i = 0; i < nProcess; ++i)
                {
                    //create At the beginning
                    _process_list.Add(new Process());
                }
            }
        }

        /// <summary>
        /// Pops the oldest job and starts it on process_, reusing that Process object; returns
        /// false without touching process_ when the queue is empty.
        /// </summary>
        public bool StartNewJob(Process process_)
        {
            if (_job_queue.Count != 0)
            {
                Tuple<string, string> job = _job_queue.Dequeue();
                RunOneProcess(process_, job.Item1, job.Item2);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Output is redirected so Run can relay it line by line; UseShellExecute must be false for
        /// redirection to work. Error output goes straight to this console, so no unread pipe fills.
        /// </summary>
        public void RunOneProcess(Process process_, string exe_path, string arguments)
        {
            process_.StartInfo.FileName = exe_path;
            process_.StartInfo.Arguments = arguments;

            process_.StartInfo.UseShellExecute = false;
            process_.StartInfo.CreateNoWindow = true;
            process_.StartInfo.RedirectStandardOutput = true;
            process_.StartInfo.RedirectStandardError = false;
            process_.Start();
        }

        /// <summary>
        /// Polls the pool until one full pass finds no worker running and no job started. On each
        /// pass an idle worker takes a queued job, a running worker has one output line relayed,
        /// and an exited worker has its remaining output drained before taking the next job. For
        /// example, with 2 workers and 3 jobs, whichever worker is first seen exited runs the third
        /// job, and the loop ends on the first pass after all three have exited.
        /// </summary>
        public void Run()
        {
            bool is_all_process_finished = false;
            while (!is_all_process_finished)
            {
                // Assume done; any branch below that finds work clears the flag, so a single
                // running or newly started worker keeps the loop going.
                is_all_process_finished = true;
                for (int i = 0; i < _process_list.Count; ++i)
                {
                    //inital step
                    if (_process_list[i].StartInfo.FileName.Length == 0)
                    {
                        // A worker with no job that finds the queue empty stays idle and does not
                        // hold the loop open.
                        if (StartNewJob(_process_list[i]))
                        {
                            is_all_process_finished = false;
                        }
                    }
                    else if (!_process_list[i].HasExited)
                    {
                        is_all_process_finished = false;
                        //handle output
                        // ReadLine blocks until this worker prints a line or closes its output, so
                        // one quiet worker pauses the relay for all the others.
                        string line = _process_list[i].StandardOutput.ReadLine();
                        // Null means the worker closed its output, which can happen just before
                        // HasExited turns true.
                        if (line != null)
                        {
                            _print_process(line, i);
                        }
                    }
                    else
                    {
                        //print the lines still buffered, then replenish the process
                        string line;
                        // Drains to end of stream so output written just before exit is printed
                        // before StartNewJob reuses the Process object.
                        while ((line = _process_list[i].StandardOutput.ReadLine()) != null)
                        {
                            _print_process(line, i);
                        }
                        if (StartNewJob(_process_list[i]))
                        {
                            is_all_process_finished = false;
                        }
                    }
                }
            }
        }
    }

    public class DataFinalizeFactory
    {
        /// <summary>
        /// Maps a registration key to a concrete finalize type; keys are case-sensitive under the
        /// Dictionary's default comparer.
        /// </summary>
        private static Dictionary<string, Type> _type_dict = new Dictionary<string, Type>();
        /// <summary>
        /// Activator.CreateInstance picks a public constructor matching args; an unknown key throws
        /// before anything is constructed.
        /// </summary>
        public static object GetObject(string type, params object[] args)
        {
            if (!_type_dict.ContainsKey(type))
            {
                throw new Exception(string.Format("Type {0} is not registered in DataFinalizeFactory.", type));
            }
            return Activator.CreateInstance(_type_dict[type], args);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already registered.
        /// </summary>
        public static void RegisterType(string type, Type typename)
        {
            _type_dict.Add(type, typename);
        }
    }
    public abstract class MultiProcessFinalize
    {
        public abstract void MergeResults();
    }
    public abstract class DataFinalizeCreator
    {
        public abstract MultiProcessFinalize GetFinalize();
    }
    public class NoDataFinalize : MultiProcessFinalize
    {
        /// <summary>
        /// Registration runs only when the runtime initializes NoDataFinalize on its first use, not
        /// at program start.
        /// </summary>
        static NoDataFinalize()
        {
            DataFinalizeFactory.RegisterType("null", typeof(NoDataFinalize));
        }

        /// <summary>
        /// The arguments are not stored.
        /// </summary>
        public NoDataFinalize(string cfg, string output_dir, string[] subprocess_output_dirs){}

        public override void MergeResults()
        {
            return;
        }
    }

    /// <summary>
    /// Holds the constructor arguments so GetFinalize can build a NoDataFinalize later.
    /// </summary>
    public class NoFinalizeCreator : DataFinalizeCreator
    {
        private string _cfg;
        private string _output_dir;
        private string[] _subprocess_output_dirs;

        public NoFinalizeCreator(string cfg, string output_dir, string[] subprocess_output_dirs)
        {
            _cfg = cfg;
            _output_dir = output_dir;
            _subprocess_output_dirs = subprocess_output_dirs;
        }

        public override MultiProcessFinalize GetFinalize()
        {
            return new NoDataFinalize(_cfg, _output_dir, _subprocess_output_dirs);
        }
    }

    public class DataPrepareFactory
    {
        /// <summary>
        /// Key-to-Type registry built the same way as DataFinalizeFactory's.
        /// </summary>
        private static Dictionary<string, Type> _type_dict = new Dictionary<string, Type>();
        public static object GetObject(string type, params object [] args)
        {
            if (!_type_dict.ContainsKey(type))
            {
                throw new Exception(string.Format("Type {0} is not registered in DataPrepareFactory.", type));
            }
            return Activator.CreateInstance(_type_dict[type], args);
        }

        public static void RegisterType(string type, Type typename)
        {
            _type_dict.Add(type, typename);
        }
    }

    /// <summary>
    /// A prepare step supplies one argument string per worker, the per-worker output directories
    /// and the shared output directory; MultiProcess uses the first for jobs and the other two to
    /// build the finalize step.
    /// </summary>
    public abstract class MultiProcessPrepare
    {
        public abstract string[] GetOutputSubDirs();
        public abstract string GetOutputDir();
        public abstract string[] GetCommandLets();
    }

    public abstract class DataPrepareCreator
    {
        public abstract MultiProcessPrepare GetPrepare();
    }

    public class MultiProcess
    {
        /// <summary>
        /// Executable path run once per job.
        /// </summary>
        private string exe;
        private string cfg;
        /// <summary>
        /// Requested worker count; _run_multi overwrites it with the number of argument strings the
        /// prepare step produced.
        /// </summary>
        private int process_num = 1;
        private string type = "pGlyco";
        private EXEProcess ep = new EXEProcess();
        private MultiProcessPrepare _prepare;
        private MultiProcessFinalize _finalize;

        private MultiProcess(string type, int nProcess, string exe, string cfg)
        {
            this.type = type;
            this.exe = exe;
            this.cfg = cfg;
            this.process_num = nProcess;
        }

        /// <summary>
        /// Chooses the creator from the lowercased type, so "pGlyco" and "PGLYCO" both match; any
        /// other type reaches the throw. Building the prepare object reads the config and writes
        /// the per-worker config files at once.
        /// </summary>
        private MultiProcessPrepare GetDataPrepare()
        {
            DataPrepareCreator prepare_ = null;
            switch (this.type.ToLower())
            {
                case "pglyco":
                    prepare_ = new pGlycoPrepareCreator(process_num, cfg);
                    break;
                case "pparse":
                    prepare_ = new pParsePrepareCreator(process_num, cfg);
                    break;
            }
            if (prepare_ != null)
            {
                return prepare_.GetPrepare();
            }
            throw new Exception(string.Format("No DataPrepareCreator for type '{0}'", this.type));
        }

        /// <summary>
        /// Mirrors GetDataPrepare but reads _prepare, so it can only run after GetDataPrepare has
        /// set it.
        /// </summary>
        private MultiProcessFinalize GetDataFinalize()
        {
            DataFinalizeCreator finalize_ = null;
            switch (this.type.ToLower())
            {
                case "pglyco":
                    // Has to run after the prepare step, because the output directory and
                    // subdirectories come from _prepare.
                    finalize_ = new pGlycoFinalizeCreator(this.cfg, this._prepare.GetOutputDir(), this._prepare.GetOutputSubDirs());
                    break;
                case "pparse":
                    finalize_ = new pParseFinalizeCreator(this.cfg, this._prepare.GetOutputDir(), this._prepare.GetOutputSubDirs());
                    break;
            }
            if (finalize_ != null)
            {
                return finalize_.GetFinalize();
            }
            throw new Exception(string.Format("No DataFinalizeCreator for type '{0}'", this.type));
        }

        private void _run_multi()
        {
            string[] cfgs = _prepare.GetCommandLets();
            // The prepare step may lower the count; for example, 8 requested workers with 3
            // spectrum files give 3 cfgs, so the loop below matches the files actually written.
            process_num = cfgs.Length;           // correct the process number
            // With a fresh pool, pool size equals job count, so each worker starts exactly one job
            // in Run's first pass.
            ep.CreateProcessQueue(process_num);
            for (int i = 0; i < process_num; ++i)
            {
                ep.AddJob(this.exe, cfgs[i]);
            }
            ep.Run();
        }

        /// <summary>
        /// Order matters: prepare writes the per-worker configs, the workers run to completion, and
        /// only then is finalize built from the prepare step's directories and the results merged.
        /// </summary>
        public void Run()
        {
            _prepare = GetDataPrepare();
            _run_multi();
            _finalize = GetDataFinalize();
            _finalize.MergeResults();
        }


        /// <summary>
        /// Expects type, worker count, executable and config path; extra arguments are ignored. A
        /// non-numeric count makes int.Parse throw, and zero or negative counts become 1.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: MultiProcess.exe type #process exeutable cfg_file\n"
                + " -- type could be pParse, pFind, pGlyco, and other registered type\n"
                + " -- #process is the process number, set as 3 for example");
                return;
            }
            int nProcess = int.Parse(args[1]);
            if (nProcess <= 0)
            {
                nProcess = 1;
            }
            MultiProcess m = new MultiProcess(args[0], nProcess, args[2], args[3]);
            m.Run();
        }
    }
}
