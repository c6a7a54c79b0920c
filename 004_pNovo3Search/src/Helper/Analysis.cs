/*
 * Tallies how often each modification name occurs on candidate lines of result files, then uses
 * those tallies either to rewrite one result file or to write a summary. initMod fills the shared
 * modHash from modification.ini, and neither of the other two methods reads modHash.
 * analysisModification reads one file twice. Its first pass counts names on top-ranked P1 lines.
 * Its second pass runs after the file is moved to a backup and rewrites each spectrum block so
 * that a candidate with several alternatives keeps only those seen most often.
 * analysisModification2 counts names across many files, using P1 and P2 lines of the best-scoring
 * spectrum per title key, and writes the totals to mod.txt.
 */
using pNovo3_Search.Bean;
using pNovo3_Search.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace pNovo3_Search.Helper
{
    public class Analysis
    {
        

        /// <summary>
        /// Maps a modification name to the getDouble value of the fourth field of its definition
        /// line. A repeated name keeps the last value read. It starts empty, and only initMod fills
        /// it.
        /// </summary>
        public static Hashtable modHash = new Hashtable();
        /// <summary>
        /// Scans modification.ini, resolved against the current working directory, for lines
        /// starting with "name" and parses the line after each one. That line is split on spaces
        /// and '=' with empty parts dropped, so "K = p q 2.5" gives ["K","p","q","2.5"] and stores
        /// the getDouble result for "2.5" under "K".
        /// </summary>
        public static void initMod()
        {
            StreamReader sr = new StreamReader("modification.ini");
            while (!sr.EndOfStream)
            {
                string str = sr.ReadLine();
                if (str.StartsWith("name"))
                {
                    // The definition line is consumed here, so the outer loop never tests it for
                    // "name".
                    str = sr.ReadLine();
                    string[] ss = str.Split(new char[] { ' ','=' }, StringSplitOptions.RemoveEmptyEntries);
                    modHash[ss[0]] = Tool_Helper.getDouble(ss[3]);
                }
            }
            sr.Close();
        }
        /// <summary>
        /// Rewrites the result file at path in place after a counting pass. The path must contain a
        /// '.', because the backup name is built from the text before the last one.
        /// </summary>
        public static void analysisModification(string path)
        {
            StreamReader re = new StreamReader(path);
            int count = 0;
            Hashtable ht = new Hashtable();
            while (!re.EndOfStream)
            {
                string line = re.ReadLine();
                if (line.Trim() == "")
                    continue;
                // Only top-ranked candidates feed the counts. The per-line hash makes each name
                // count at most once per line, even if the line lists it twice.
                if (line.StartsWith("P1\t"))
                {
                    count++;
                    Hashtable hash = new Hashtable();
                    string mod = line.Split('\t')[1];
                    // Any lowercase 'a' in the candidate field counts as one Oxidation[M].
                    if (mod.Contains('a'))
                    {
                        hash["Oxidation[M]"] = 1;
                    }
                    // The braces hold entries separated by ';', each of the form X@name, so
                    // splitting on both '@' and ';' puts names at odd indices. For
                    // "{3@Foo;5@Bar}", mm is ["3","Foo","5","Bar"], and Foo and Bar are counted.
                    if (mod.Contains('{')&&mod.Contains('@'))
                    {
                        int a = mod.IndexOf('{');
                        mod = mod.Substring(a+1);
                        int b = mod.IndexOf('}');
                        string xx=mod.Substring(0,b);
                        string[] mm = xx.Split(new char[] { '@', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 1; i < mm.Length; i += 2)
                        {
                            hash[mm[i]] = 1;
                        }
                        
                    }
                    foreach (string key in hash.Keys)
                    {
                        int num = 0;
                        if (ht[key] != null)
                        {
                            num = (int)ht[key];
                        }
                        num++;
                        ht[key] = num;
                    }
                }
                
            }
            re.Close();
            
                List<Open_Modification> pp = new List<Open_Modification>();
                foreach (string pp1 in ht.Keys)
                {
                    pp.Add(new Open_Modification(pp1, (int)ht[pp1]));
                }
                pp.Sort(new Count_Greater());
                
                // For "run.res" the backup is "run_original.res". An existing backup is deleted
                // first because File.Move throws when the destination exists.
                string path2 = path.Substring(0, path.LastIndexOf('.')) + "_original.res";
                if (File.Exists(path2))
                {
                    File.Delete(path2);
                }
                
                // The writer recreates the original path and the backup is read back, so the
                // second pass sees the unchanged text.
                File.Move(path, path2);
                StreamWriter sw2 = new StreamWriter(path);
                re = new StreamReader(path2);
                while (!re.EndOfStream)
                {
                    string  line  = re.ReadLine();
                    if (line.Trim() == "")
                    {
                        sw2.WriteLine(line);
                        continue;
                    }
                        
                    // A line starting with 'S' opens a spectrum block that runs to the next blank
                    // line or to end of file. Non-blank lines outside such blocks are not copied.
                    if (line[0] == 'S')
                    {
                        sw2.WriteLine(line);
                        int pcount = 0;
                        while (true)
                        {
                            line = re.ReadLine();
                            // At end of file line is null and WriteLine writes only a line
                            // terminator, so each block still ends with an empty line.
                            if (line == null || line.Trim()=="")
                            {
                                sw2.WriteLine(line);
                                break;
                            }
                            // Output lines are renumbered from P1 by pcount, because one input
                            // line can yield zero, one or several output lines.
                            string[] ss = line.Split('\t');
                            string mod = ss[1];
                            
                            // novo is the text before '{', zhushi the text inside the braces and
                            // ah the text after '}'. spp holds the third and later tab columns,
                            // rejoined with tabs.
                            if (mod.Contains('{') && mod.Contains('@'))
                            {
                                int a = mod.IndexOf('{');
                                string novo = mod.Substring(0, a);
                                mod = mod.Substring(a + 1);
                                int b = mod.IndexOf('}');
                                string zhushi = mod.Substring(0, b);
                                string ah = mod.Substring(b + 1);
                                string spp = "";
                                for (int i = 2; i < ss.Length; i++)
                                {
                                    spp += "\t" + ss[i];
                                }
                                string[] mm = zhushi.Split(new char[] { '@', ';' }, StringSplitOptions.RemoveEmptyEntries);
                                List<string> pp3 = new List<string>();
                                // max is the highest first-pass count among this line's names, and
                                // every entry whose name reaches it is kept. With counts Foo=10
                                // and Bar=4, "{3@Foo;5@Bar}" becomes one line with "{3@Foo}",
                                // while a tie gives each tied entry a line of its own. If no name
                                // here was ever seen on a P1 line, no entry matches and the
                                // candidate is dropped.
                                int max=0;
                                for (int i = 1; i < mm.Length; i += 2)
                                {
                                    if (ht[mm[i]]!=null&& (int)ht[mm[i]] > max)
                                    {
                                        max = (int)ht[mm[i]];
                                    }
                                }
                                for (int i = 1; i < mm.Length; i += 2)
                                {
                                    if (ht[mm[i]] != null && (int)ht[mm[i]] == max)
                                    {
                                        pp3.Add(mm[i - 1] + "@" + mm[i]);
                                    }
                                }
                                for (int i = 0; i < pp3.Count; i++)
                                {
                                    string pp4 = novo + "{" + pp3[i] + "}" + ah;
                                    sw2.WriteLine("P" + (++pcount) + "\t" + pp4 + spp);
                                }

                            }
                            else
                            {
                                // Without a brace list, only the old rank column is removed and
                                // the rest of the line is kept as is.
                                line = line.Substring(line.IndexOf('\t') + 1);
                                sw2.WriteLine("P" + (++pcount) + "\t" + line);
                            }
                        }
                    }
                }
                re.Close();
                sw2.Close();


            
        }
        /// <summary>
        /// Sums modification counts over several result files. In each file it uses only the
        /// best-scoring spectrum for each title key, and only P1 and P2 lines scoring at least
        /// score. Totals from all files add up in hash2 and are written to mod.txt in the working
        /// directory, one name and count per line, in Hashtable enumeration order.
        /// </summary>
        public static void analysisModification2(List<string> paths,double score)
        {
            StreamReader re = null;
            try
            {
                Hashtable hash2 = new Hashtable();
                for (int i = 0; i < paths.Count; i++)
                {
                    re = new StreamReader(paths[i]);
                    // ht keeps the best P1 score per key and ht2 keeps the full spectrum title
                    // that reached it. Both are reset for each file.
                    Hashtable ht = new Hashtable();
                    Hashtable ht2 = new Hashtable();
                    string spectra = "";
                    while (!re.EndOfStream)
                    {
                        string line = re.ReadLine();
                        if (line.Trim() == "")
                            continue;
                        if (line.StartsWith("S"))
                        {
                            spectra = line.Split('\t')[1];

                        }
                        else if (line.StartsWith("P1\t"))
                        {
                            string[] ss = line.Split('\t');
                            double score2 = Tool_Helper.getDouble(ss[2]);
                            // The key is the first two '.'-separated fields of the title, so
                            // "A.7.x" and "A.7.y" compete under "A.7". int.Parse throws when the
                            // second field is not an integer, which ends the whole run in the
                            // catch below.
                            int scan = int.Parse(spectra.Split('.')[1]);
                            string[] ss2 = spectra.Split('.');
                            string key = ss2[0] + "." + ss2[1];
                            double scoreold = 0;
                            if (ht[key] != null)
                            {
                                scoreold = (double)ht[key];
                            }
                            // Only a strictly higher score replaces the stored one, so on a tie
                            // the earlier title wins. A P1 score of 0 or less is never recorded,
                            // because scoreold starts at 0.
                            if (score2 > scoreold)
                            {
                                ht[key] = score2;
                                ht2[key] = spectra;
                            }
                        }
                    }
                    // pp is the set of winning titles, and the second pass looks up full titles in
                    // it.
                    Hashtable pp = new Hashtable();
                    foreach (string key in ht2.Keys)
                    {
                        pp[(string)ht2[key]] = 1;
                    }
                    re.Close();
                    {
                        re = new StreamReader(paths[i]);
                        int count = 0;

                        while (!re.EndOfStream)
                        {
                            string line = re.ReadLine();
                            if (line.Trim() == "")
                                continue;
                            if (line.StartsWith("S"))
                            {
                                spectra = line.Split('\t')[1];

                            }
                            else if (line.StartsWith("P1\t") || line.StartsWith("P2\t"))
                            {
                                string mod = line.Split('\t')[1];
                                double score2 = Tool_Helper.getDouble(line.Split('\t')[2]);
                                // A line is skipped unless it scores at least score and belongs to
                                // a winning title.
                                if (score2 < score)
                                    continue;
                                if (pp[spectra] == null)
                                    continue;
                                {

                                    count++;
                                    Hashtable hash = new Hashtable();
                                    if (mod.Contains('a'))
                                    {
                                        hash["Oxidation[M]"] = 1;
                                    }
                                    if (mod.Contains('{') && mod.Contains('@'))
                                    {
                                        int a = mod.IndexOf('{');
                                        mod = mod.Substring(a + 1);
                                        int b = mod.IndexOf('}');
                                        string xx = mod.Substring(0, b);
                                        string[] mm = xx.Split(new char[] { '@', ';' }, StringSplitOptions.RemoveEmptyEntries);
                                        for (int j = 1; j < mm.Length; j += 2)
                                        {
                                            hash[mm[j]] = 1;
                                        }

                                    }
                                    // Each name adds one per qualifying line, so hash2 counts
                                    // lines, not positions.
                                    foreach (string key in hash.Keys)
                                    {
                                        int a = 0;
                                        if (hash2[key] != null)
                                        {
                                            a = (int)hash2[key];
                                        }
                                        a++;
                                        hash2[key] = a;
                                    }
                                }
                            }
                        }
                        re.Close();
                    }
                }
                {
                    // mod.txt is overwritten on every call that reaches this point.
                    StreamWriter sw2 = new StreamWriter("mod.txt");
                    foreach (string key in hash2.Keys)
                    {
                        sw2.WriteLine(key + "\t" + hash2[key]);
                    }
                    sw2.Close();
                }
            }
            catch(Exception x)
            {
                // Any failure, such as a missing file or a malformed line, is shown in a dialog.
                // The mod.txt write is skipped, and the file being read is closed.
                re?.Close();
                MessageBox.Show(x.ToString());
            }
        }
    }
}
