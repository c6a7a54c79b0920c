/*
 * Rescores de novo peptide results with LibSVM. load_feature pairs each spectrum's first and last
 * candidate blocks from the best-result file with score lines from the output file, then groups
 * spectra by the title text before the first dot, folding them all into one group when groups
 * average 100 or fewer spectra. run saves a deduplicated copy of the output file and starts up to
 * m_nThreadNum BackgroundWorkers, each taking one group at a time: write training lines, train
 * with LibSVM.exe, and, if the model has support vectors, write per-residue test lines, predict,
 * and rewrite each line's score columns. The completion handler gives the next unprocessed group
 * to the worker that just finished; once no worker is busy it overwrites the output file with
 * every group's result in group order, removes temporary files and records the elapsed time.
 * load_feature must run before run, and the first failing group stops all further dispatch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using pNovo3_Search.Bean;

namespace pNovo3_Search.Helper
{    

    // SVM算法

    public class SVM_Helper
    {

        /// <summary>
        /// Upper bound on spectra used for training per group; _writeTrainData takes the lesser of
        /// this and 5 percent of the group.
        /// </summary>
        public const int TRAINING_PSM_COUNT = 3000;         // Training PSM num

        /// <summary>
        /// Most workers running at once; also the starting value of the next-group index in
        /// _initBackgroundWorkder.
        /// </summary>
        public int m_nThreadNum;                                
        /// <summary>
        /// Number of groups to process; set by load_feature and forced to 1 when groups are folded
        /// together.
        /// </summary>
        public int m_nRawNum;                               
        /// <summary>
        /// Index of the next group to hand to a free worker; each dispatch in
        /// backgroundWorker_RunWorkerCompleted increments it.
        /// </summary>
        public int m_nId;

        /// <summary>
        /// Tab-separated result file: load_feature reads one line per candidate block from it,
        /// _copyOldRes saves it as an "_ori" copy, and _mergeResult overwrites it with the rescored
        /// lines.
        /// </summary>
        public string m_strOutputPath;                   
        /// <summary>
        /// File of "===" headers, each followed by one feature line per residue, read by
        /// load_feature in step with m_strOutputPath.
        /// </summary>
        public string m_strBestResPath;                         
        private MainWindow mainW;

        /// <summary>
        /// One list of spectra per group, indexed by group; a worker sorts and reads only its own
        /// group's list.
        /// </summary>
        public List<List<Pep_Feature>> m_vvFeatures = new List<List<Pep_Feature>>();
        /// <summary>
        /// Maps the text before the first '.' of a title to its group index, assigned in order of
        /// first appearance.
        /// </summary>
        public Hashtable m_mRawHash = new Hashtable();

        /// <summary>
        /// Per group, the temporary files its worker creates; _mergeResult and _deleteFile read
        /// them after all groups finish.
        /// </summary>
        public List<Path_Bean> m_vPaths = new List<Path_Bean>();

        /// <summary>
        /// Indexed by worker id; a finished worker is rerun on the next group rather than replaced.
        /// </summary>
        public List<BackgroundWorker> m_vAllWorkers = new List<BackgroundWorker>();

        public List<List<string>> m_vvModelPaths = new List<List<string>>();

        private bool m_bFailed = false;                        // a group's training or prediction threw


        public SVM_Helper( MainWindow mainW, int number, string outputPath, string bestPath)
        {
            // 初始化数据
            this.mainW = mainW;

            m_nThreadNum = number;
            m_strOutputPath = outputPath;
            m_strBestResPath = bestPath;
        }

        public void load_feature()
        {
            // Both files are read in step: each "===" block consumes exactly one line of the
            // output file, so that file must hold one line per block, in the same order.
            string filePath = m_strOutputPath;
            string bestResPath = m_strBestResPath;

            List<Pep_Feature> res = new List<Pep_Feature>();
            using StreamReader sr = new StreamReader(filePath);
            using StreamReader bestRD = new StreamReader(bestResPath);
            Hashtable hash = new Hashtable();
            int rawId = 0;
            int id = 0;
            while (!bestRD.EndOfStream)
            {
                string line = bestRD.ReadLine();
                // Non-header lines are skipped here; the per-residue lines are consumed inside the
                // block loop below.
                if(line.StartsWith("==="))
                {
                    string[] vs = line.Split(new char[] { '=', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    string title = vs[0];
                    string sq = vs[1];                  
                    List<string> features = new List<string>();
                    for(int i=0;i<sq.Length;i++)
                    {
                        line = bestRD.ReadLine();
                        int index = line.IndexOf('\t');
                        line = line.Substring(index + 1);
                        index = line.IndexOf(' ');
                        // Each feature keeps the text after the first tab and then after the first
                        // space.
                        features.Add(line.Substring(index+1));
                    }
                    string line1 = sr.ReadLine();
                    string[] vs1 = line1.Split('\t');
                    // The score is the fifth tab-separated field of the matching output line.
                    double score = double.Parse(vs1[4]);
                    Pep_Bean pepBest = new Pep_Bean(line1, sq, score, features);
                    // The first block for a title becomes the first candidate and the rival gets
                    // an empty sequence, which _writeTrainData reads as "no rival"; any later
                    // block for the same title replaces the rival, so the last one is kept.
                    if (hash[title] == null)
                    {
                        hash[title] = res.Count;
                        Pep_Feature fe = new Pep_Feature(id++);
                        fe.m_strTitle = title;
                        fe.m_pFirst = pepBest;
                        fe.m_pTenth.m_strSq = "";
                        res.Add(fe);
                        if (m_mRawHash[title.Split('.')[0]] == null)
                        {
                          m_mRawHash[title.Split('.')[0]] = rawId++;
                        }                     
                    }
                    else
                    {
                        res[(int)hash[title]].m_pTenth = pepBest;
                    }
                    
                }
            }
            sr.Close();
            bestRD.Close();

            int count = m_mRawHash.Count;
            for(int i=0;i<count;i++)
            {
                m_vvFeatures.Add(new List<Pep_Feature>());
                m_vPaths.Add(new Path_Bean());
            }
            // Spectra keep their load order inside each group.
            for(int i=0;i<res.Count;i++)
            {
                string rawKey = res[i].m_strTitle.Split('.')[0];
                int rawIndex = (int)m_mRawHash[rawKey];
                m_vvFeatures[rawIndex].Add(res[i]);
            }
            m_nRawNum = count;
            m_nId = 0;
            double avgNum = 0;
            for(int i=0;i<count;i++)
            {
                avgNum += m_vvFeatures[i].Count;
            }
            // E.g. groups of 50, 80 and 200 spectra average 110 and stay separate, while 50, 80
            // and 150 average about 93.3 and are folded into one.
            avgNum /= count;
            // Groups too small on average for their own model are replaced by a single group
            // holding every spectrum, with a single Path_Bean.
            if(avgNum <= 100)
            {
                for(int i=0;i<count;i++)
                {
                    m_vvFeatures[i].Clear();
                }
                m_vvFeatures.Clear();
                m_vvFeatures.Add(new List<Pep_Feature>());
                for (int i = 0; i < res.Count; i++)
                {
                    m_vvFeatures[0].Add(res[i]);
                }
                m_vPaths.RemoveRange(1, m_vPaths.Count - 1);
                m_nRawNum = 1;
            }
        }


        // 进行SVM训练 获得分数提升结果
        public void run()
        {
            // The copy is written before any worker starts, so the unmodified output file survives
            // the later overwrite by _mergeResult.
            _copyOldRes();
            _initBackgroundWorkder();
        }

        //**************************************** 拷贝老结果
        private void _copyOldRes()
        {
            string filePath = m_strOutputPath;
            int index = filePath.LastIndexOf('.');
            // Only the last '.' splits the name: "res.txt" becomes "res_ori.txt".
            string newFile = filePath.Substring(0, index) + "_ori." + filePath.Substring(index + 1);
            Hashtable hash = new Hashtable();
            StreamReader sr = new StreamReader(filePath);
            StreamWriter sw = new StreamWriter(newFile);
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if (line.Trim() == "")
                    continue;
                string[] vs = line.Split('\t');
                // Keeps the first line for each value of the first tab-separated column and drops
                // blank lines.
                if (hash[vs[0]] == null)
                {
                    hash[vs[0]] = 1;
                    sw.WriteLine(line);
                }
            }
            sr.Close();
            sw.Close();
        }

        //**************************************** 初始化多线程
        private void _initBackgroundWorkder()
        {
            // The first min(m_nThreadNum, m_nRawNum) groups start here, so the next group has that
            // index; e.g. 4 threads and 10 groups start groups 0-3 and leave m_nId at 4.
            m_nId = m_nThreadNum;
            if (m_nId > m_nRawNum)
            {
                m_nId = m_nRawNum;
            }
            for (int i = 0; i < m_nThreadNum && i < m_nRawNum; i++)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                m_vAllWorkers.Add(worker);
                // The argument "workerId rawId" starts worker i on group i; later runs pair the
                // same worker id with other groups.
                worker.RunWorkerAsync(i + " " + i);
            }
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string param = e.Argument as string;
            int index = param.IndexOf(' ');
            int workerId = int.Parse(param.Substring(0, index));
            int rawId = int.Parse(param.Substring(index + 1));
            // Returning the worker id lets the completion handler restart this same worker on the
            // next group.
            e.Result = workerId;

            // 训练数据
            m_vPaths[rawId].train_path = _writeTrainData(m_vvFeatures[rawId], rawId);
            // Each run writes only its own group's m_vPaths entry and feature list, so concurrent
            // workers touch different data.
            List<string> temp = _trainSVM(m_vPaths[rawId].train_path, rawId);
            m_vPaths[rawId].train_rangePath = temp[0];
            m_vPaths[rawId].train_scalePath = temp[1];
            m_vPaths[rawId].train_modelPath = temp[2];
            // A model with zero support vectors is not used: the group keeps its original lines
            // via the one-argument _writeResult, and _deleteFile skips the predict files that were
            // never created.
            m_vPaths[rawId].use_retrain_model = _checkModel(m_vPaths[rawId].train_modelPath);
            if (m_vPaths[rawId].use_retrain_model) {
                // Test lines and prediction lines come out in the same order, spectrum by spectrum
                // and residue by residue, which _writeResult relies on to pair them.
                m_vPaths[rawId].predict_path = _writeTestData(m_vvFeatures[rawId], rawId);
                temp = _predictSVM(rawId, m_vPaths[rawId].train_rangePath, m_vPaths[rawId].train_modelPath, m_vPaths[rawId].predict_path);
                m_vPaths[rawId].predict_scalePath = temp[0];
                m_vPaths[rawId].predict_resPath = temp[1];
                m_vPaths[rawId].res_path = _writeResult(m_vvFeatures[rawId], rawId, m_vPaths[rawId].predict_resPath);
            } else {
                m_vPaths[rawId].res_path = _writeResult(m_vvFeatures[rawId], rawId);
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A group that threw (e.g. LibSVM wrote no model) ends the rescoring: its error is
            // shown once, no further group starts and nothing is merged.
            if (e.Error != null && !m_bFailed)
            {
                m_bFailed = true;
                MessageBox.Show(e.Error.ToString());
                mainW.search_btn.IsEnabled = true;
            }
            if (m_bFailed)
                return;
            // The failure check must come first, because reading e.Result when e.Error is set
            // throws. While groups remain, the worker that just finished is restarted on the next
            // one.
            if (m_nId < m_nRawNum)
            {
                int workerId = (int)e.Result;
                m_vAllWorkers[workerId].RunWorkerAsync(workerId + " " + (m_nId++));
                return;
            }
            // The worker whose completion is being handled already reports not busy, so the last
            // worker to finish is the one that merges.
            bool isOver = true;
            for (int i = 0; i < m_vAllWorkers.Count; i++)
            {
                if (m_vAllWorkers[i].IsBusy)
                {
                    isOver = false;
                    break;
                }
            }
            if (!isOver)
                return;
            // Merging must precede deletion because it reads each group's res_path.
            _mergeResult();

            _deleteFile();
            //写出时间
            string filePath = mainW.output_path + @"\result";
            mainW.endTime = DateTime.Now;
            string time = MainWindow.ExecDateDiff(mainW.beginTime, mainW.endTime);
            File_Helper.writeTime(filePath + @"\time.txt", time);

           MessageBox.Show("Search completed!");
           mainW.search_btn.IsEnabled = true;

            // pBuild is launched only when its executable sits in the working directory.
            if (File.Exists("pBuild.exe"))
                mainW.run_pBuild_Clk(null, null);
        }

        private bool _checkModel(string path)
        {
            // Scans the model for a "total_sv N" line; returns false only when N is 0, and true
            // when no such line exists.
            StreamReader sr = new StreamReader(path);
            while(!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if(line.StartsWith("total_sv"))
                {
                    int svCount = int.Parse(line.Split(' ')[1]);
                    sr.Close();
                    if (svCount == 0)
                        return false;
                    return true;
                }
            }
            sr.Close();
            return true;
        }
        //**************************************** 将结果进行归并
        private void _mergeResult()
        {
            // Group results are concatenated in group index order with blank lines skipped; after
            // folding this is the single group in load order.
            StreamWriter resource = new StreamWriter(m_strOutputPath);
            for (int i = 0; i < m_vPaths.Count; i++)
            {
                Path_Bean path = m_vPaths[i];
                StreamReader temp = new StreamReader(path.res_path);
                while (!temp.EndOfStream)
                {
                    string line = temp.ReadLine();
                    if (line.Trim() == "")
                        continue;
                    resource.WriteLine(line);
                }
                temp.Close();
            }
            resource.Close();
        }
        //**************************************** 删除文件
        private void _deleteFile()
        {
            // The first exception ends the loop and is swallowed, so files after it stay on disk.
            try
            {
                for (int i = 0; i < m_vPaths.Count; i++)
                {
                    File.Delete(m_vPaths[i].train_path);
                    File.Delete(m_vPaths[i].train_rangePath);
                    File.Delete(m_vPaths[i].train_scalePath);
                    File.Delete(m_vPaths[i].train_modelPath);
                    if (m_vPaths[i].use_retrain_model)
                    {                        
                        File.Delete(m_vPaths[i].predict_path);
                        File.Delete(m_vPaths[i].predict_scalePath);
                        File.Delete(m_vPaths[i].predict_resPath);                        
                    }                    
                    File.Delete(m_vPaths[i].res_path);
                }
            }
            catch (Exception)
            {
            }
        }
        //**************************************** 写结果
        private string _writeResult(List<Pep_Feature> features, int id)
        {
            // Group index 0 writes predictRes1.txt; each spectrum's first-candidate line is
            // written unchanged.
            string resPath= mainW.output_path + @"\result\predictRes" + (id + 1) + ".txt";
            StreamWriter sw = new StreamWriter(resPath);
            for(int i=0;i<features.Count;i++)
            {
                sw.WriteLine(features[i].m_pFirst.m_strLine);
            }
            sw.Close();
            return resPath;
        }

        /// <summary>
        /// Rewrites each spectrum's first-candidate line with scores from the prediction file,
        /// reading one prediction line per residue in the order _writeTestData wrote them.
        /// </summary>
        private string _writeResult(List<Pep_Feature> features, int id, string predictPath)
        {
            string resPath = mainW.output_path + @"\result\predictRes" + (id + 1) + ".txt";
            StreamWriter sw = new StreamWriter(resPath);
            StreamReader sr = new StreamReader(predictPath);
            int k = 1;
            string line = sr.ReadLine();
            // With the header "labels -1 1" the class 1 value is the third field of each line,
            // otherwise the second.
            if (line == "labels -1 1")
                k = 2;
            for (int i = 0; i < features.Count; i++)
            {
                Pep_Bean temp = features[i].m_pFirst;
                List<double> scoreList = new List<double>();
                for (int j = 0; j < temp.m_strSq.Length; j++)
                {
                    line = sr.ReadLine();
                    string[] vs = line.Split(' ');
                    // Values are scaled by 100; e.g. residue values 0.9, 0.75 and 0.6 give
                    // "90.0000,75.0000,60.0000" and an average of 75.0000.
                    double dif = double.Parse(vs[k]) * 100;
                    scoreList.Add(dif);
                }
                double avgDif = scoreList[0];
                string scoreDiff = scoreList[0].ToString("F4");
                for(int j=1;j<scoreList.Count;j++)
                {
                    scoreDiff += "," + scoreList[j].ToString("F4");
                    avgDif += scoreList[j];
                }
                avgDif /= scoreList.Count;
                string[] vs1 = temp.m_strLine.Split('\t');
                string strLine = vs1[0];
                // Field 3 becomes the average and field 5 the per-residue list; every other field,
                // including the score load_feature parsed, is copied unchanged.
                for (int j = 1; j < vs1.Length; j++)
                {
                    if (j == 3)
                        strLine += "\t" + avgDif.ToString("F4");
                    else if (j == 5)
                        strLine += "\t" + scoreDiff;
                    else
                        strLine += "\t" + vs1[j];
                }
                sw.WriteLine(strLine);
            }
            sr.Close();
            sw.Close();
            return resPath;
        }

        private List<string> _predictSVM(int id, string rangePath, string modelPath, string predictPath)
        {
            List<string> paths = new List<string>();
            paths.Add(mainW.output_path + @"\result\predict" + (id + 1) + ".scale");
            paths.Add(mainW.output_path + @"\result\predict" + (id + 1) + ".predict");
            Process p = new Process();
            p.StartInfo.FileName = "LibSVM.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            // Runs LibSVM.exe predict with the training range and model plus the test file, naming
            // the outputs predict{n}.scale and predict{n}.predict for group n-1; WaitForExit
            // blocks this worker until it ends.
            p.StartInfo.Arguments = "predict \"" + rangePath + "\" \"" + modelPath + "\" \"" + predictPath + "\" \"" + paths[0] + "\" \"" + paths[1] + "\"";
            p.Start();
            p.WaitForExit();
            return paths;
        }

        private string _writeTestData(List<Pep_Feature> features, int id)
        {
            // Every line is labelled 1; the lines per spectrum follow its feature list, which
            // load_feature fills with one entry per residue.
            string path = mainW.output_path + @"\result\testData_" + (id + 1) + ".txt";
            StreamWriter sw = new StreamWriter(path);
            for (int i = 0; i < features.Count; i++)
            {
                for(int j=0;j<features[i].m_pFirst.m_vFeatures.Count;j++)
                {
                    sw.WriteLine("1 " + features[i].m_pFirst.m_vFeatures[j]);
                }
            }
            sw.Close();
            return path;
        }

        //**************************************** 训练SVM
        private List<string> _trainSVM(string trainPath, int id)
        {
            List<string> paths = new List<string>();
            paths.Add(mainW.output_path + @"\result\range" + (id + 1));
            paths.Add(mainW.output_path + @"\result\train" + (id + 1) + ".scale");
            // The model path is built here as the scale path plus ".model" rather than reported by
            // LibSVM.exe, so it must match the name the tool writes.
            paths.Add(paths[paths.Count - 1] + ".model");
       
            Process p=new Process();
            p.StartInfo.FileName = "LibSVM.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            // Training reads trainPath and writes the range and scaled files named above.
            p.StartInfo.Arguments = "train \"" +  paths[0] + "\" \"" + paths[1] + "\" \"" + trainPath + "\"";
            p.Start();
            p.WaitForExit();
            return paths;
        }

        //**************************************** 写入训练数据
        private string _writeTrainData(List<Pep_Feature> features, int id, double ratio = 0.05)
        {
            // Positive lines come from every residue of a top-scoring spectrum's first candidate;
            // negatives from rival residues the first candidate does not share. E.g. 10,000
            // spectra give 500 training spectra, 80,000 give 3,000, and 19 give 0.
            string path = mainW.output_path +@"\result\trainData_" + (id + 1) + ".txt";
            // The list is re-sorted with Pep_Feautre_Id_Less before returning; ids were handed out
            // in load order.
            features.Sort(new Pep_Feautre_Score_Greater());
            int trainCount = (int)(ratio * features.Count());
            if (trainCount > features.Count())
                trainCount = features.Count();
            if (trainCount > TRAINING_PSM_COUNT)
                trainCount = TRAINING_PSM_COUNT;
            StreamWriter sw = new StreamWriter(path);
            for (int i = 0; i < trainCount; i++)
            {
                Pep_Bean pBest = features[i].m_pFirst;
                Pep_Bean pTenth = features[i].m_pTenth;
                // Spectra without a rival add nothing, so fewer than trainCount spectra may
                // contribute.
                if (pTenth.m_strSq == "")
                    continue;
                for (int j = 0; j < pBest.m_vFeatures.Count(); j++)
                {               
                    sw.WriteLine("1 " + pBest.m_vFeatures[j]);
                }                               
                string sq1 = pBest.m_strSq;
                string sq2 = pTenth.m_strSq;
                // Negatives are written only when both sequences are plain uppercase letters,
                // since masses are indexed by letter minus 'A'.
                if(!_containMod(sq1) && !_containMod(sq2))
                {
                    Hashtable hash = new Hashtable();
                    double mass = 0;
                    // Maps the truncated prefix mass before each residue of the first candidate to
                    // that residue.
                    for(int j=0;j<sq1.Length;j++)
                    {
                        hash[(int)mass] = sq1[j];
                        mass += Config_Helper.m_lfMass[sq1[j] - 'A'];
                    }
                    mass = 0;
                    for(int j=0;j<sq2.Length;j++)
                    {
                        int key = (int)mass;
                        // A rival residue counts as shared only when the same truncated prefix
                        // mass precedes the same letter in the first candidate; identical leading
                        // residues therefore match, and a residue after a differing position is
                        // written as a negative whenever its prefix mass has no such entry.
                        if(hash[key] == null || (char)hash[key] != sq2[j] )
                        {
                            sw.WriteLine("-1 " + pTenth.m_vFeatures[j]);
                        }
                        mass += Config_Helper.m_lfMass[sq2[j] - 'A'];
                    }
                }               
            }
            sw.Close();
            features.Sort(new Pep_Feautre_Id_Less());
            return path;
        }

        /// <summary>
        /// True when any character lies outside 'A'..'Z'; an empty sequence gives false.
        /// </summary>
        private bool _containMod(string sq)
        {
            for(int i=0;i<sq.Length;i++)
            {
                if (sq[i] < 'A' || sq[i] > 'Z')
                    return true;
            }
            return false;
        }
    }
}
