/*
 * Splits a pGlyco run into per-worker config files. The constructor reads the user's config,
 * pulling out the spectrum file list and output_dir while keeping all other lines as they are. It
 * then divides the files into near-equal contiguous groups and writes one config per group into
 * its own processN subdirectory under output_dir. The config paths and subdirectories it exposes
 * become the worker arguments and the directories the finalize step merges from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pGlycoMultiProcess
{
    /**
     * This class is used for initializing pGlyco multiprocess, providing input for <see cref="MultiProcess"/>
     */
    //with static registration
    public class pGlycoPrepare : MultiProcessPrepare
    {
        static pGlycoPrepare()
        {
            DataPrepareFactory.RegisterType("pGlyco", typeof(pGlycoPrepare));
        }

        private string global_cfg;
        private string[] global_lines;
        private List<string> static_lines = new List<string>();
        private List<string> msms_files = new List<string>();
        private int process_num = 1;
        private List<List<string> > multi_msms_files = new List<List<string>>();
        private string output_dir;
        private List<string> multi_output_dir = new List<string>();
        private List<string> multi_cfg = new List<string>();

        /// <summary>
        /// pGlycoPrepare class is for generating temporary cfg files for each multiprocess.
        /// 
        /// It will generate #process cfg, each has a portion of spectrum file {1/#process} 
        /// </summary>
        /// <param name="nProcess"></param>
        /// <param name="cfg"></param>
        public pGlycoPrepare(int nProcess, string cfg)
        {
            // The three steps depend on each other's fields and must run in this order; all file
            // writing happens here, during construction.
            global_cfg = cfg;
            process_num = nProcess;
            _process_cfg();
            _split_cfg();
            _write_cfg();
        }

        /// <summary>
        /// Handel original cfg file, read all files
        /// </summary>
        private void _process_cfg()
        {
            // A spectrum_total=N line takes the next N lines as file entries, keeping the second
            // '='-separated field of each; msms_file_path lines add a single file, and output_dir
            // sets the base directory. These keys stay out of static_lines because _write_cfg
            // writes them anew.
            global_lines = File.ReadAllLines(global_cfg);
            for (int i = 0; i < global_lines.Length; ++i)
            {
                string line = global_lines[i];
                if (line.StartsWith("spectrum_total"))
                {
                    int spectrum_num = int.Parse(line.Split('=')[1].Trim());
                    int j = 1;
                    for (j = 1; j <= spectrum_num; ++j)
                    {
                        msms_files.Add(global_lines[i + j].Split('=')[1]);
                    }
                    i += (j - 1);
                }
                else if (line.StartsWith("msms_file_path"))
                {
                    msms_files.Add(line.Split('=')[1]);
                }
                else if (line.StartsWith("output_dir"))
                {
                    output_dir = line.Split('=')[1];
                }
                else
                {
                    static_lines.Add(line);
                }
            }
        }

        /// <summary>
        /// Divied the spectrum files into different groups
        /// </summary>
        private void _split_cfg()
        {
            // no more process than msms file
            if (process_num > msms_files.Count)
            {
                // Caps workers at the file count, so each group has at least one file; with no
                // files, process_num becomes 0 and the division below throws
                // DivideByZeroException.
                process_num = msms_files.Count;
            }
            // Each group gets quotient files, and the first remainder groups get one more, in file
            // order: 7 files over 3 workers give q=2, r=1 and groups of files 0-2, 3-4 and 5-6.
            int quotient = msms_files.Count() / process_num;
            int remainder = msms_files.Count() % process_num;
            int current = 0;
            for (int i = 0; i < process_num; ++i)
            {
                multi_output_dir.Add(Path.Combine(output_dir, string.Format("process{0}", i + 1)));
                multi_msms_files.Add(new List<string>());
                for (int j = current; j < current + quotient; ++j)
                {
                    multi_msms_files.Last().Add(msms_files[j]);
                }
                current += quotient;
                if (remainder > 0)
                {
                    multi_msms_files.Last().Add(msms_files[current]);
                    remainder--;
                    current++;
                }
            }
        }

        /// <summary>
        /// Write the temp cfg to file.
        /// 
        /// Modify the spectrum files and output files only
        /// </summary>
        private void _write_cfg()
        {
            // write multiple result put in cfg
            for (int i = 0; i < process_num; ++i)
            {
                Directory.CreateDirectory(multi_output_dir[i]);
                // Each worker config is the kept lines followed by spectrum_total, one file= line
                // per file, and an output_dir pointing at that worker's subdirectory, written as
                // pGlyco.cfg inside it.
                List<string> one_cfg = new List<string>(static_lines);
                //
                // spectrum_total= x and spectrum path= x
                //
                one_cfg.Add(string.Format("spectrum_total={0}", multi_msms_files[i].Count));
                for (int j = 0; j < multi_msms_files[i].Count; ++j)
                {
                    one_cfg.Add(string.Format("file={0}", multi_msms_files[i][j]));
                }
                //
                // output dir
                //
                one_cfg.Add(string.Format("output_dir={0}", multi_output_dir[i]));
                //
                // write to file
                //
                multi_cfg.Add(Path.Combine(multi_output_dir[i], "pGlyco.cfg"));
                File.WriteAllLines(multi_cfg.Last(), one_cfg);
            }
        }

        public override string[] GetCommandLets()
        {
            return multi_cfg.ToArray();
        }

        public override string[] GetOutputSubDirs()
        {
            return multi_output_dir.ToArray();
        }

        public override string GetOutputDir()
        {
            return output_dir;
        }
    }

    public class pGlycoPrepareCreator : DataPrepareCreator
    {
        private string _cfg;
        private int _process;

        public pGlycoPrepareCreator(int process, string cfg)
        {
            this._cfg = cfg;
            this._process = process;
        }

        public override MultiProcessPrepare GetPrepare()
        {
            return new pGlycoPrepare(this._process, this._cfg);
        }
    }
}
