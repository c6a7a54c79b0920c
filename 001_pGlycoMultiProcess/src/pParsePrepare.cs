/*
 * Splits a pParse run into per-worker config files placed beside the user's config. The
 * constructor reads the config, collects the datapath entries listed after datanum and keeps the
 * other lines. It divides the files into near-equal contiguous groups and writes one
 * pParse_subprocN.cfg per group. Each worker config gets its own log path and a closing [Basic
 * Options] section listing its files. All workers report the config's directory as their output
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pGlycoMultiProcess
{
    /**
     * This class is used for initializing pParse multiprocess, providing input for <see cref="MultiProcess"/>
     */
    public class pParsePrepare : MultiProcessPrepare
    {
        private string global_cfg;
        private string[] global_lines;
        private List<string> static_lines = new List<string>();
        private List<string> msms_files = new List<string>();
        private int process_num = 1;
        private List<List<string>> multi_msms_files = new List<List<string>>();
        private string output_dir;
        private List<string> multi_output_dir = new List<string>();
        private List<string> multi_cfg = new List<string>();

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

        /// <summary>
        /// pParsePrepare class is for generating temporary cfg files for each multiprocess.
        /// 
        /// It will generate #process cfg, each has a portion of spectrum file {1/#process} 
        /// </summary>
        /// <param name="nProcess"></param>
        /// <param name="cfg"></param>
        public pParsePrepare(int nProcess, string cfg)
        {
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
            // The output directory is the config's own folder; GetDirectoryName on a bare file
            // name yields an empty string, so configs are then written relative to the current
            // directory.
            output_dir = Path.GetDirectoryName(global_cfg);
            global_lines = File.ReadAllLines(global_cfg);
            for (int i = 0; i < global_lines.Length; ++i)
            {
                string line = global_lines[i];
                if (line.StartsWith("datanum"))
                {
                    int spectrum_num = int.Parse(line.Split('=')[1].Trim());
                    int j = 1;
                    // Scans forward from the datanum line, keeping only lines that start with
                    // "datapath", until N files are found; other lines in that stretch are
                    // skipped. If fewer than N datapath lines follow, indexing runs past the end
                    // and throws.
                    while(msms_files.Count < spectrum_num)
                    {
                        if (global_lines[i + j].StartsWith("datapath"))
                        {
                            msms_files.Add(global_lines[i + j].Split('=')[1]);
                        }
                        j++;
                    }
                    // Skips every scanned line, so lines between datanum and the Nth datapath are
                    // left out of static_lines along with the datapath lines.
                    i += (j - 1);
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
                process_num = msms_files.Count;
            }
            // Same grouping as pGlycoPrepare: 5 files over 2 workers give groups of 3 and 2.
            int quotient = msms_files.Count() / process_num;
            int remainder = msms_files.Count() % process_num;
            int current = 0;
            for (int i = 0; i < process_num; ++i)
            {
                // Every worker shares the config's directory; only the config file names differ.
                multi_output_dir.Add(output_dir);
                multi_msms_files.Add(new List<string>());
                for (int j = current; j < current+quotient; ++j)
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
                List<string> one_cfg = new List<string>(static_lines);
                //
                // spectrum_total= x and spectrum path= x
                //
                bool have_logfilepath = false;
                // Only the first logfilepath line with a non-empty value is changed, by appending
                // ".procN"; for example, "logfilepath=run.log" becomes "logfilepath=run.log.proc2"
                // for the second worker.
                for (int k = 0; k < one_cfg.Count; ++k)
                {
                    if (one_cfg[k].StartsWith("logfilepath"))
                    {
                        if (one_cfg[k].Split('=')[1].Trim().Length > 0)
                        {
                            have_logfilepath = true;
                            one_cfg[k] = one_cfg[k] + ".proc" + (i + 1);
                            break;
                        }
                    }
                }
                // Without a usable log path, one named ".procN" is added in the folder of the
                // worker's first spectrum file; every group has at least one file, so index 0
                // exists.
                if (!have_logfilepath)
                {
                    one_cfg.Add(string.Format("logfilepath={0}",
                        Path.Combine(Path.GetDirectoryName(multi_msms_files[i][0]), ".proc" + (i + 1))));
                }
                // The section header and data lines go last, so datanum and the
                // datapath1..datapathN entries for this worker's files follow a fresh [Basic
                // Options] line.
                one_cfg.Add("[Basic Options]");
                one_cfg.Add(string.Format("datanum={0}", multi_msms_files[i].Count));
                for (int j = 0; j < multi_msms_files[i].Count; ++j)
                {
                    one_cfg.Add(string.Format("datapath{0}={1}", j + 1, multi_msms_files[i][j]));
                }
                //
                // write to file
                // 
                multi_cfg.Add(Path.Combine(multi_output_dir[i], string.Format("pParse_subproc{0}.cfg", i + 1)));
                File.WriteAllLines(multi_cfg.Last(), one_cfg);
            }
        }
    }

    public class pParsePrepareCreator : DataPrepareCreator
    {
        private string _cfg;
        private int _process;

        public pParsePrepareCreator(int process, string cfg)
        {
            this._cfg = cfg;
            this._process = process;
        }

        public override MultiProcessPrepare GetPrepare()
        {
            return new pParsePrepare(this._process, this._cfg);
        }
    }
}
