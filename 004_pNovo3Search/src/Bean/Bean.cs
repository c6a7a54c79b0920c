/*
 * Holds the data types for a peptide search: input file details, modification counts, per-spectrum
 * peptide results, candidate lists, peaks and the comparers that sort them. Comparers named
 * Greater sort in descending order (by count, score, final score or intensity) and those named
 * Less sort in ascending order (by id, m/z, or precursor times charge). PSM_RT pairs a spectrum
 * with its candidate peptides and decides whether two spectra carry the same peptide and charge.
 * It first checks charge and relative precursor mass, then tests the second spectrum's first
 * candidate against the first spectrum's peaks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pNovo3_Search.Helper;

namespace pNovo3_Search.Bean {
    public class Data_File {
        public string FilePath { get; set; }
        public string FileSize { get; set; }
        public Data_File(string filePath) {
            this.FilePath = filePath;
            FileInfo fileInfo = new FileInfo(filePath);
            // Gives the size in megabytes rounded to three places. The divisor 1024.0001 makes the
            // quotient a little below the exact value, so 1048576 bytes gives about 0.9999998,
            // which rounds to 1. ToString uses the current culture, so the decimal separator can
            // differ between machines.
            this.FileSize = (Math.Round(fileInfo.Length / 1024.0001 / 1024.0001, 3)).ToString() + "MB";
        }
    }

    public class Open_Modification {
        public String name { get; set; }
        public int count { get; set; }
        public Open_Modification() { }
        public Open_Modification(String n, int c) {
            this.name = n;
            this.count = c;
        }
    }

    /// <summary>
    /// Sorts modifications by count, highest first. Equal counts compare as 0, so an unstable sort
    /// may reorder them.
    /// </summary>
    public class Count_Greater : IComparer<Open_Modification> {
        public int Compare(Open_Modification p1, Open_Modification p2) {
            if (p1.count < p2.count) {
                return 1;
            }
            else if (p1.count > p2.count) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// m_pFirst and m_pTenth start as empty beans with score 0, so comparers can read them before
    /// real results are assigned.
    /// </summary>
    public class Pep_Feature {
        public int m_nId = 0;
        public string m_strTitle;
        public Pep_Bean m_pFirst;//rank first result in pnovo
        public Pep_Bean m_pTenth;//rank tenth result in pnovo
        public Pep_Feature(int id) {
            m_nId = id;
            m_pFirst = new Pep_Bean();
            m_pTenth = new Pep_Bean();
        }
    }

    /// <summary>
    /// Orders features by ascending id.
    /// </summary>
    public class Pep_Feautre_Id_Less : IComparer<Pep_Feature> {
        public int Compare(Pep_Feature p1, Pep_Feature p2) {
            if (p1.m_nId < p2.m_nId) {
                return -1;
            }
            else if (p1.m_nId > p2.m_nId) {
                return 1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders features by the score of the first-ranked result, highest first.
    /// </summary>
    public class Pep_Feautre_Score_Greater : IComparer<Pep_Feature> {
        public int Compare(Pep_Feature p1, Pep_Feature p2) {
            if (p1.m_pFirst.m_lfScore < p2.m_pFirst.m_lfScore) {
                return 1;
            }
            else if (p1.m_pFirst.m_lfScore > p2.m_pFirst.m_lfScore) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    public class Pep_Bean {
        public String m_strLine;
        public String m_strSq;//peptide sequence
        public double m_lfScore;
        public List<String> m_vFeatures;
        public Pep_Bean() { }
        public Pep_Bean(String line, String sq, double score, List<String> features) {
            m_strLine = line;
            m_strSq = sq;
            m_lfScore = score;
            m_vFeatures = features;
        }
    }

    /// <summary>
    /// The constructor leaves cands unassigned, so it must be set before findSq or isSamePepCharge
    /// is called on this object.
    /// </summary>
    public class PSM_RT {
        public String title;
        public int charge = 0;
        public double mass = 0;
        public List<PSM_RT_Bean> cands;
        public Spectrum spec;
        public PSM_RT(String t, int c, double m, Spectrum s) {
            title = t;
            charge = c;
            mass = m;
            spec = s;
        }
        /// <summary>
        /// Linear scan that returns the index of the first candidate whose sequence is equal as a
        /// string, or -1 if there is none.
        /// </summary>
        public int findSq(string sq) {
            for (int i = 0; i < this.cands.Count; ++i) {
                if (sq == this.cands[i].sq) {
                    return i;
                }
            }
            return -1;
        }

        /*
         * check whether this PRM match the peptide, true for match, false not
         * s the peak for this
         * sq the peptide string as the candidate peptide from annotation
         * fragTol to match
         * maxNotTag the limitation of consecutive unmatched PRM. if this many or more are missed, return false, default 3
         * psmScore the value of matched peak inten/all peak inten, default 0.05
        */
        private static bool isMatchGood(Spectrum s, string sq, double fragTol, Boolean isPPM, pNovo3_Search.Helper.Tool_Helper tool_helper,int maxNotTag = 3, double psmScore = 0.05) {
            //record matched peak
            List<bool> matchPeaks = new List<bool>();
            // tempPepMass is the running sum of residue masses up to the current cleavage site,
            // and allPepMass is the total, so allPepMass - tempPepMass is the remaining suffix.
            double tempPepMass = 0;
            double allPepMass = 0;
            double tempInten = 0;
            double allInten = 0;
            //sum all peak inten
            for (int i = 0; i < s.m_vPeaks.Count; ++i) {
                allInten += s.m_vPeaks[i].m_lfInten;
            }
            List<double> sqMass = tool_helper.getAAMass(sq);
            //calculate all peptide mass
            for (int i = 0; i < sqMass.Count; ++i) {
                allPepMass += sqMass[i];
            }
            // A sequence of n residues has n-1 sites between residues, so matchPeaks gets n-1
            // entries. A single residue gives no entries, which leaves only the intensity test to
            // decide.
            for (int i = 0; i < sqMass.Count - 1; ++i) {
                tempPepMass += sqMass[i];
                //b0 as b ion, result = b+
                double TempA1 = tempPepMass + Config_Helper.ATOM_MASS_P;
                //b0/2 as b2 ion, result = (b+ + H+) / 2
                double TempA2 = (TempA1 + Config_Helper.ATOM_MASS_P) / 2;
                //y0 as y ion, result = (y+ + H2O) + H+
                double TempA3 = allPepMass - tempPepMass + Config_Helper.MOLECULE_MASS_H2O + Config_Helper.ATOM_MASS_P;
                //y0/2 as y2 ion, result = (y+ + H+) / 2
                double TempA4 = (TempA3 + Config_Helper.ATOM_MASS_P) / 2;
                //query PRM peaks
                int index1 = s.QueryPeaks(TempA1, fragTol, isPPM);
                // Each query returns a peak index, or -1 when no peak lies within fragTol (read as
                // ppm when isPPM is true). One match among the four ion forms marks the site as
                // matched.
                int index2 = s.QueryPeaks(TempA2, fragTol, isPPM);
                int index3 = s.QueryPeaks(TempA3, fragTol, isPPM);
                int index4 = s.QueryPeaks(TempA4, fragTol, isPPM);
                //match one of above
                if (index1 != -1 || index2 != -1 || index3 != -1 || index4 != -1) {
                    //record matched
                    matchPeaks.Add(true);
                    //sum the matched inten
                    if (index1 != -1) {
                        // Intensity is added once for each ion form that matched, so one peak near
                        // two ion masses is counted twice.
                        tempInten += s.m_vPeaks[index1].m_lfInten;
                    }
                    if (index2 != -1) {
                        tempInten += s.m_vPeaks[index2].m_lfInten;
                    }
                    if (index3 != -1) {
                        tempInten += s.m_vPeaks[index3].m_lfInten;
                    }
                    if (index4 != -1) {
                        tempInten += s.m_vPeaks[index4].m_lfInten;
                    }
                }
                else {
                    //not match
                    matchPeaks.Add(false);
                }
            }
            // Finds the longest run of unmatched sites. For example, true,false,false,true,false
            // has runs of 2 and 1, so nMaxTag ends at 2.
            int nMaxTag = 0;
            int nTempTag = 0;
            //find the max consecutive unmatched PRM num
            for (int i = 0; i < matchPeaks.Count; ++i) {
                if (matchPeaks[i] == true) {
                    if (nTempTag > nMaxTag) {
                        nMaxTag = nTempTag;
                    }
                    nTempTag = 0;
                }
                else {
                    nTempTag += 1;
                }
            }
            // Covers a run that reaches the last site, which the loop never closes with a true
            // entry.
            if (nTempTag > nMaxTag) {
                nMaxTag = nTempTag;
            }

            // Rejects when the longest gap reaches maxNotTag, or when matched intensity is at most
            // psmScore of the total. For example, 4 out of 100 gives 0.04, which is 0.05 or less,
            // so the result is false. With zero total intensity, 0/0 gives NaN, which compares
            // false, so only the gap test applies.
            if (nMaxTag >= maxNotTag || tempInten / allInten <= psmScore) {
                return false;
            }
            else {
                return true;
            }
        }

        /*
        * check p1 and p2 are same, this means they are same charge state and precursor mass error under the limit, and p2 match p1 well
        * p1, p2 PSM to match
        * fragTol for matching PRM
        * isPPM whether the fragTol is ppm
        * tool_helper the tool_helper instance
        * preMassError precursor mass error limit default 5e-06
        */
        public static Boolean isSamePepCharge(PSM_RT p1, PSM_RT p2, double fragTol, Boolean isPPM, pNovo3_Search.Helper.Tool_Helper tool_helper,  double preMassError = 5e-06) {
            // Returns early so that cands[0] is never read from an empty list.
            if (p2.cands.Count == 0) {
                return false;
            }
            // The mass error is relative to p1's mass, so 5e-06 means 5 ppm. For example, 1000.000
            // against 1000.004 gives 4e-06, which passes. The test is asymmetric, because swapping
            // p1 and p2 changes the denominator and which spectrum is searched.
            if (p1.charge == p2.charge && Math.Abs(p1.mass - p2.mass) / p1.mass <= preMassError) {
                // Only p2's first candidate is tried against p1's spectrum, with a gap limit of 3
                // and an intensity fraction of 0.05.
                if (isMatchGood(p1.spec, p2.cands[0].sq, fragTol, isPPM, tool_helper,3,0.05)) {
                    return true;
                }
                else {
                    return false;
                }
            }
            return false;
        }
     }

    /// <summary>
    /// One candidate peptide for a spectrum: its sequence, score and the text line it came from.
    /// </summary>
    public class PSM_RT_Bean {
        public string sq;
        public double score;
        public string line;
        public PSM_RT_Bean(string s, double sc,string l) {
            this.sq = s;
            this.score = sc;
            line = l;
        }
    }

    /// <summary>
    /// count starts at 1 in both constructors. finalScore is never set here, so it stays 0 until
    /// the caller computes it.
    /// </summary>
    public class SamePepCharge {
        public string title;
        public string sq;
        public double meanScore;
        public int count;
        //final score = meanScore * count
        public double finalScore;
        public string line;
        public SamePepCharge(string s, double m,string l) {
            this.sq = s;
            this.meanScore = m;
            this.count = 1;
            this.line = l;
        }
        public SamePepCharge(string t, string s, double m, string l) {
            this.title = t;
            this.sq = s;
            this.meanScore = m;
            this.count = 1;
            this.line = l;
        }
    }

    /// <summary>
    /// Orders grouped results by finalScore, highest first.
    /// </summary>
    public class SamePepCharge_Score_Greater : IComparer<SamePepCharge> {
        public int Compare(SamePepCharge p1, SamePepCharge p2) {
            if (p1.finalScore < p2.finalScore) {
                return 1;
            }
            else if (p1.finalScore > p2.finalScore) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// A single spectrum peak with its m/z and intensity.
    /// </summary>
    public class PEAK
    {
        public double m_lfMz {get;set;}// m/z value
        public double m_lfInten { get; set; }// peak intensity
        public PEAK() { }
        public PEAK(double m, double inten) {
            this.m_lfMz = m;
            this.m_lfInten = inten;
        }
    }

    /// <summary>
    /// Orders peaks by intensity, highest first.
    /// </summary>
    public class Inten_Greater : IComparer<PEAK> {
        public int Compare(PEAK p1, PEAK p2) {
            if (p1.m_lfInten < p2.m_lfInten) {
                return 1;
            }
            else if (p1.m_lfInten > p2.m_lfInten) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders peaks by ascending m/z.
    /// </summary>
    public class MZ_Less : IComparer<PEAK> {
        public int Compare(PEAK p1, PEAK p2) {
            if (p1.m_lfMz > p2.m_lfMz) {
                return 1;
            }
            else if (p1.m_lfMz < p2.m_lfMz) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders spectra by precursor m/z times charge, lowest first. For example, 500.0 at charge 2
    /// gives 1000 and sorts before 400.0 at charge 3, which gives 1200.
    /// </summary>
    public class Spectrum_MZ_Less : IComparer<Spectrum> {
        public int Compare(Spectrum p1, Spectrum p2) {
            if (p1.m_lfPrecursor * p1.m_nCharge > p2.m_lfPrecursor * p2.m_nCharge) {
                return 1;
            }
            else if (p1.m_lfPrecursor * p1.m_nCharge < p2.m_lfPrecursor * p2.m_nCharge) {
                return -1;
            }
            else {
                return 0;
            }
        }
    }

    /// <summary>
    /// This type's name matches System.Threading.Tasks.Task, so a file that imports both namespaces
    /// must qualify the name.
    /// </summary>
    public class Task
    {
        public Task() {}
        /// <summary>
        /// A static, writable file name, so any change to it affects every reader in the process.
        /// </summary>
        public static string pNovoLicense = "pNovo.license";
    }
}
