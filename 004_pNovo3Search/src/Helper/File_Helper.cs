using pNovo3_Search.Bean;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace pNovo3_Search.Helper
{
    public class File_Helper
    {
        /// <summary>
        /// The licence file holds the licence code (32 hex digits) on line 1 and the date it holds
        /// until on line 2 (Time_Helper). real_validate turns false when it is not so.
        /// </summary>
        public static string get_license(string path, ref bool real_validate)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length < 2 || lines[0].Trim().Length != 32 || Time_Helper.read_date(path, 1) == DateTime.MinValue)
                real_validate = false;
            return lines.Length > 0 ? lines[0].Trim() : "";
        }

        /// <summary>
        /// modification.ini holds per modification a line "name&lt;k&gt;=&lt;Name&gt; &lt;1 if common, else 0&gt;" and
        /// then "&lt;Name&gt;=&lt;residue&gt; &lt;position&gt; &lt;mono mass&gt; &lt;average mass&gt;" (Analysis.initMod).
        /// Config_Helper.str_to_mod gets the same instances.
        /// </summary>
        public static ObservableCollection<Modification> load_Modification(string path)
        {
            ObservableCollection<Modification> mods = new ObservableCollection<Modification>();
            Config_Helper.str_to_mod.Clear();
            foreach (string line in File.ReadLines(path))
            {
                if (!line.StartsWith("name"))
                    continue;
                string[] name_common = line.Substring(line.IndexOf('=') + 1).Split(' ');
                Modification mod = new Modification(name_common[0], name_common.Length > 1 && name_common[1] == "1");
                mods.Add(mod);
                Config_Helper.str_to_mod[mod.Name] = mod;
            }
            return mods;
        }

        /// <summary>
        /// One enzyme a line: "&lt;name&gt; &lt;cleaved after&gt; &lt;not before&gt; &lt;C|N terminal&gt;"; '#' lines are comments.
        /// </summary>
        public static List<string> load_enzyme_file(string path)
        {
            return File.ReadLines(path).Where(line => line.Trim() != "" && !line.StartsWith("#")).ToList();
        }

        /// <summary>
        /// Deals the spectra of files in turn into exactly fileNumber MGF chunks in a temporary folder,
        /// named &lt;index&gt;.mgf: 0 to fileNumber-1 for the main files (flag true), fileNumber to
        /// 2*fileNumber-1 for the ETD files, so that each chunk has its own result index.
        /// </summary>
        public static List<string> splitMGF(ObservableCollection<Data_File> files, int fileNumber, string fileType, bool flag)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pNovo3_" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            List<string> chunks = new List<string>();
            List<StreamWriter> writers = new List<StreamWriter>();
            for (int i = 0; i < fileNumber; ++i)
            {
                chunks.Add(Path.Combine(folder, (flag ? i : fileNumber + i) + ".mgf"));
                writers.Add(new StreamWriter(chunks[i]));
            }
            int count = 0;
            foreach (Data_File file in files)
            {
                foreach (Spectrum s in read_spectra(file.FilePath, fileType))
                {
                    StreamWriter sw = writers[count++ % fileNumber];
                    sw.WriteLine("BEGIN IONS");
                    sw.WriteLine("TITLE=" + s.m_strTitle);
                    sw.WriteLine("CHARGE=" + s.m_nCharge + "+");
                    sw.WriteLine("PEPMASS=" + s.m_lfPrecursor.ToString(CultureInfo.InvariantCulture));
                    foreach (PEAK peak in s.m_vPeaks)
                    {
                        sw.WriteLine(peak.m_lfMz.ToString(CultureInfo.InvariantCulture) + " " + peak.m_lfInten.ToString(CultureInfo.InvariantCulture));
                    }
                    sw.WriteLine("END IONS");
                }
            }
            foreach (StreamWriter sw in writers)
            {
                sw.Close();
            }
            return chunks;
        }

        /// <summary>
        /// The spectra of an MGF, MS2 or DTA file. An MS2 spectrum is titled
        /// &lt;file&gt;.&lt;scan&gt;.&lt;scan&gt;.&lt;charge&gt;.0.dta, one for each of its Z lines; a DTA file
        /// ("&lt;MH+&gt; &lt;charge&gt;", then its peaks) by its file name.
        /// </summary>
        private static IEnumerable<Spectrum> read_spectra(string path, string fileType)
        {
            List<Spectrum> block = new List<Spectrum>();    //the spectra of the current block
            List<PEAK> peaks = new List<PEAK>();
            string scan = "";
            foreach (string line in File.ReadLines(path).Append("END IONS"))
            {
                string[] vs = line.Split(new char[] { ' ', '\t', '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (vs.Length == 0)
                    continue;
                if (line.StartsWith("END IONS") || (line.StartsWith("S") && fileType == "MS2"))
                {
                    peaks.Sort(new MZ_Less());
                    foreach (Spectrum s in block)
                    {
                        yield return s;
                    }
                    block.Clear();
                    peaks = new List<PEAK>();
                    scan = vs.Length > 1 ? vs[1] : "";
                }
                else if (line.StartsWith("BEGIN IONS"))
                {
                    block.Add(new Spectrum() { m_vPeaks = peaks });
                }
                else if (block.Count > 0 && line.StartsWith("TITLE="))
                {
                    block[0].m_strTitle = line.Substring(6);
                }
                else if (block.Count > 0 && line.StartsWith("CHARGE="))
                {
                    block[0].m_nCharge = (int)Tool_Helper.getDouble(vs[1].TrimEnd('+'));
                }
                else if (block.Count > 0 && line.StartsWith("PEPMASS="))
                {
                    block[0].m_lfPrecursor = Tool_Helper.getDouble(vs[1]);
                }
                else if (line.StartsWith("Z") || (fileType == "DTA" && block.Count == 0))
                {
                    int z = (int)Tool_Helper.getDouble(vs[1]);
                    double mh = Tool_Helper.getDouble(vs[line.StartsWith("Z") ? 2 : 0]);
                    string title = fileType == "DTA" ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path) + "." + scan + "." + scan + "." + z + ".0.dta";
                    block.Add(new Spectrum() { m_strTitle = title, m_nCharge = z, m_lfPrecursor = (mh + (z - 1) * Config_Helper.ATOM_MASS_P) / z, m_vPeaks = peaks });
                }
                else if (char.IsDigit(line[0]) && vs.Length > 1)
                {
                    peaks.Add(new PEAK(Tool_Helper.getDouble(vs[0]), Tool_Helper.getDouble(vs[1])));
                }
            }
        }

        /// <summary>
        /// Writes the pNovo3 param of chunk index, &lt;out&gt;\param\pNovo&lt;index&gt;.param. The engine
        /// writes the chunk's result, S/P lines, to &lt;out&gt;\result\&lt;index&gt;.res.
        /// </summary>
        public static string write_param_file(string templatePath, MainWindow w, string mgfFile, string ms2File, int index)
        {
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "activation_type", w.fragment_type }, { "spec_type", "MGF" }, { "spec_num", "1" }, { "spec_path1", mgfFile },
                { "etd_num", ms2File == "" ? "0" : "1" }, { "etd_path1", ms2File }, { "enzyme", w.enzyme_type },
                { "pep_tol", w.ms1_tol.ToString(CultureInfo.InvariantCulture) }, { "pep_tol_type", w.ms1_isPPM ? "ppm" : "Da" },
                { "frag_tol", w.ms2_tol.ToString(CultureInfo.InvariantCulture) }, { "frag_tol_type", w.ms2_isPPM ? "ppm" : "Da" },
                { "open_search", w.isOpen_Search ? "true" : "false" }, { "top1", w.isAcc_Search ? "true" : "false" },
                { "result_path", Path.Combine(w.output_path, "result", index + ".res") }
            };
            return write_param(templatePath, Path.Combine(w.output_path, "param", "pNovo" + index + ".param"), values, w);
        }

        /// <summary>
        /// Writes the pPredictAA param of chunk index and returns it with the files the run writes:
        /// the candidates it predicts, its temporary file and their features. The run reads the
        /// chunk's spectra (HCD when flag, else ETD) and their candidates in &lt;out&gt;\result\pNovo.res.
        /// </summary>
        public static List<string> write_param_file_predict(string templatePath, MainWindow w, string mgfFile, int index, bool flag)
        {
            string result = Path.Combine(w.output_path, "result");
            List<string> paths = new List<string> { Path.Combine(w.output_path, "param", "pSite" + index + ".param"),
                Path.Combine(result, "predict" + index + ".res"), Path.Combine(result, "predict" + index + ".tmp"), Path.Combine(result, "feature" + index + ".res") };
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "activation_type", flag ? "HCD" : "ETD" }, { "spec_path", mgfFile }, { "result_path", Path.Combine(result, "pNovo.res") },
                { "frag_tol", w.ms2_tol.ToString(CultureInfo.InvariantCulture) }, { "frag_tol_type", w.ms2_isPPM ? "ppm" : "Da" },
                { "predict_path", paths[1] }, { "tmp_path", paths[2] }, { "feature_path", paths[3] }
            };
            write_param(templatePath, paths[0], values, w);
            return paths;
        }

        /// <summary>
        /// Copies the template, giving each "key=" line in values its value, then adds one line per
        /// chosen modification: the variable ones take the lower-case letters a, b, ... in their
        /// order, Oxidation[M] first, as Analysis counts a as Oxidation[M] ("a=M,Oxidation[M]");
        /// a fixed one on a residue is written as that residue
        /// ("C=C,Carbamidomethyl[C]") and a fixed terminal one takes the next letter.
        /// </summary>
        private static string write_param(string templatePath, string paramPath, Dictionary<string, string> values, MainWindow w)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(paramPath));
            Directory.CreateDirectory(Path.Combine(w.output_path, "result"));
            List<string> lines = new List<string>();
            foreach (string line in File.ReadLines(templatePath))
            {
                string key = line.Split('=')[0];
                lines.Add(values.ContainsKey(key) ? key + "=" + values[key] : line);
            }
            char letter = 'a';
            List<Modification> mods = w.selected_variable_modifications.OrderBy(m => m.Name != "Oxidation[M]").Concat(w.selected_fixed_modifications).ToList();
            for (int i = 0; i < mods.Count; ++i)
            {
                Modification mod = mods[i];
                char aa = mod.Name.Contains("-term") ? 'X' : mod.Name[mod.Name.Length - 2];
                char key = (aa != 'X' && i >= w.selected_variable_modifications.Count) ? aa : letter++;
                lines.Add(key + "=" + aa + "," + mod.Name);
            }
            File.WriteAllLines(paramPath, lines);
            return paramPath;
        }

        /// <summary>
        /// Joins the chunk results &lt;resultDir&gt;\&lt;index&gt;.res in the order of indexes into
        /// &lt;resultDir&gt;\pNovo.res and deletes them; "" when there is none.
        /// </summary>
        public static string updateResultFile(string resultDir, List<string> indexes)
        {
            List<string> parts = indexes.Select(index => Path.Combine(resultDir, index + ".res")).Where(File.Exists).ToList();
            if (parts.Count == 0)
                return "";
            string merged = Path.Combine(resultDir, "pNovo.res");
            mergeResult(merged, parts);
            deleteFiles(parts);
            return merged;
        }

        /// <summary>
        /// Re-ranks the candidates of a pNovo result in place. Spectra of one charge within 5 ppm whose
        /// top candidate explains another spectrum (PSM_RT.isSamePepCharge) count as the same peptide:
        /// each candidate of a spectrum scores meanScore * count over the spectra that back it.
        /// </summary>
        public static void mergeResultFiles_ByMass(string resultFile, string paramFile, List<string> mgfFiles, double fragTol, bool fragIsPPM)
        {
            Tool_Helper tool_helper = new Tool_Helper(paramFile);
            Dictionary<string, Spectrum> spectra = new Dictionary<string, Spectrum>();
            foreach (string path in mgfFiles)
            {
                foreach (Spectrum s in read_spectra(path, Path.GetExtension(path).TrimStart('.').ToUpper()))
                {
                    spectra[s.m_strTitle] = s;
                }
            }
            List<PSM_RT> psms = new List<PSM_RT>();
            List<string> sLines = new List<string>();
            foreach (string line in File.ReadLines(resultFile))
            {
                string[] vs = line.Split('\t');
                if (line.StartsWith("S"))
                {
                    Spectrum s;
                    spectra.TryGetValue(vs[1], out s);
                    psms.Add(new PSM_RT(vs[1], int.Parse(vs[3]), Tool_Helper.getDouble(vs[2]), s) { cands = new List<PSM_RT_Bean>() });
                    sLines.Add(line);
                }
                else if (line.StartsWith("P"))
                {
                    psms[psms.Count - 1].cands.Add(new PSM_RT_Bean(vs[1], Tool_Helper.getDouble(vs[2]), line));
                }
            }
            List<PSM_RT> sorted = psms.Where(p => p.spec != null && p.cands.Count > 0).ToList();
            Spectrum_MZ_Less mz_less = new Spectrum_MZ_Less();
            sorted.Sort((p1, p2) => mz_less.Compare(p1.spec, p2.spec));
            Func<int, double> mz_z = k => sorted[k].spec.m_lfPrecursor * sorted[k].spec.m_nCharge;
            Dictionary<PSM_RT, List<string>> ranked = new Dictionary<PSM_RT, List<string>>();
            for (int i = 0; i < sorted.Count; ++i)
            {
                List<SamePepCharge> cands = sorted[i].cands.Select(c => new SamePepCharge(c.sq, c.score, c.line)).ToList();
                // Spectra sorted by m/z * charge; a window of 10 ppm holds every one within 5 ppm of mass.
                double mass = mz_z(i);
                int j = i;
                while (j > 0 && mass - mz_z(j - 1) <= mass * 1e-5)
                    --j;
                for (; j < sorted.Count && mz_z(j) - mass <= mass * 1e-5; ++j)
                {
                    if (j == i || !PSM_RT.isSamePepCharge(sorted[i], sorted[j], fragTol, fragIsPPM, tool_helper))
                        continue;
                    PSM_RT_Bean top = sorted[j].cands[0];
                    SamePepCharge same = cands.Find(c => c.sq == top.sq);
                    if (same == null)
                    {
                        cands.Add(new SamePepCharge(top.sq, top.score, top.line));
                    }
                    else
                    {
                        same.meanScore = (same.meanScore * same.count + top.score) / (same.count + 1);
                        same.count++;
                    }
                }
                foreach (SamePepCharge c in cands)
                {
                    c.finalScore = c.meanScore * c.count;
                }
                ranked[sorted[i]] = cands.OrderBy(c => c, new SamePepCharge_Score_Greater()).Select(c => c.line).ToList();
            }
            StreamWriter sw = new StreamWriter(resultFile);
            for (int i = 0; i < psms.Count; ++i)
            {
                sw.WriteLine(sLines[i]);
                List<string> lines = ranked.ContainsKey(psms[i]) ? ranked[psms[i]] : psms[i].cands.Select(c => c.line).ToList();
                for (int k = 0; k < lines.Count; ++k)
                {
                    sw.WriteLine("P" + (k + 1) + lines[k].Substring(lines[k].IndexOf('\t')));
                }
                sw.WriteLine();
            }
            sw.Close();
        }

        /// <summary>
        /// Writes &lt;paramPath&gt;\pNovo.param, the param of chunk 0 naming the original input files
        /// instead of the chunk and its result, and the task file &lt;out&gt;\pNovo.tsk that pBuild opens.
        /// </summary>
        public static void updateParamFile(string paramPath, List<string> mgfFiles, List<string> ms2Files)
        {
            List<string> lines = new List<string>();
            lines.Add("spec_type=" + (mgfFiles.Count > 0 ? Path.GetExtension(mgfFiles[0]).TrimStart('.').ToUpper() : "MGF"));
            lines.Add("spec_num=" + mgfFiles.Count);
            for (int i = 0; i < mgfFiles.Count; ++i)
            {
                lines.Add("spec_path" + (i + 1) + "=" + mgfFiles[i]);
            }
            lines.Add("etd_num=" + ms2Files.Count);
            for (int i = 0; i < ms2Files.Count; ++i)
            {
                lines.Add("etd_path" + (i + 1) + "=" + ms2Files[i]);
            }
            lines.AddRange(File.ReadLines(Path.Combine(paramPath, "pNovo0.param")).Where(line => !line.StartsWith("spec_") && !line.StartsWith("etd_") && !line.StartsWith("result_path")));
            File.WriteAllLines(Path.Combine(paramPath, "pNovo.param"), lines);
            File.WriteAllLines(Path.Combine(Path.GetDirectoryName(paramPath), Config_Helper.TSK_NAME), new string[] { Config_Helper.TSK_CONTENT1, Config_Helper.TSK_CONTENT2 });
        }

        /// <summary>
        /// Joins the parts that exist into outFile, in list order.
        /// </summary>
        public static void mergeResult(string outFile, List<string> parts)
        {
            StreamWriter sw = new StreamWriter(outFile);
            foreach (string part in parts.Where(File.Exists))
            {
                foreach (string line in File.ReadLines(part))
                {
                    sw.WriteLine(line);
                }
            }
            sw.Close();
        }

        public static void deleteFiles(List<string> files)
        {
            foreach (string file in files)
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// SVM_Helper reads one line of results.res per block of features.res: throws when the two
        /// do not match, or hold nothing.
        /// </summary>
        public static void checkFiles(string dir)
        {
            int results = File.ReadLines(Path.Combine(dir, Config_Helper.OUTPUT_PATH)).Count(line => line.Trim() != "");
            int features = File.ReadLines(Path.Combine(dir, Config_Helper.OUTPUT_BEST_PATH)).Count(line => line.StartsWith("==="));
            if (results == 0 || results != features)
                throw new Exception("Nothing to rescore in " + dir + ": " + results + " results for " + features + " feature blocks.");
        }

        public static void writeTime(string path, string time)
        {
            File.WriteAllText(path, time);
        }
    }
}
