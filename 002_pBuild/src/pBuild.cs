/*
 * Builds per-ion feature vectors for the b and y fragments of a peptide, and parses pNovo-style
 * sequence strings into a Peptide with its Modification list. ION.addB and ION.addY each add at
 * most one ION to a list the caller owns, and only when the mass lies in [0, 2000]. parseBySQ
 * sends strings containing '{' to getOpen and others straight to getNonOpen. getOpen also calls
 * getNonOpen, and both read the static AA_Modification table, so that table must be filled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;

namespace pBuild
{
    /// <summary>
    /// A single fragment ion; each add call fills one 193-slot region of feature and leaves the
    /// rest at zero.
    /// </summary>
    public class ION
    {
        /// <summary>
        /// Index 0 is never written. b-ion features use 1..193 and y-ion features use 194..386, in
        /// 19-wide residue blocks starting at offset 4; flag 1 puts them at 387..579 and 580..772.
        /// </summary>
        public double[] feature = new double[193 * 4 + 1];//谱线划分与特征提取

        /// <summary>
        /// Adds a b-ion vector for position j of sq and returns true, or adds nothing and returns
        /// false when mass is outside [0, 2000]. Residues are looked up as aa_int[c - 'A'], so sq
        /// must hold uppercase letters, and each mapped value must stay below 19 to remain in its
        /// block.
        /// </summary>
        public static bool addB(List<ION> ions, double mass, string sq, int j, int flag,int[] aa_int)//aa_int已经进行转换，存储为索引值
        {
            int feature_i = 0;
            if (flag == 1)
            {
                feature_i = 2;
            }
            ION ion = new ION();
            if ((mass >= 0) && (mass <= 2000))
            {
                //质荷比归一化
                ion.feature[feature_i*193+ 1] = (mass - 0) / (2000 - 0);
                //质荷比的绝对值
                if ((mass - 0) < (2000 - mass))
                {
                    // Only one of slots 2 and 3 is set, holding the distance to the nearer end of
                    // the range: mass 500 gives slot 1 = 0.25 and slot 2 = 500, while mass 1500
                    // gives slot 3 = 500.
                    ion.feature[feature_i*193+ 2] = (mass - 0);
                }
                else
                {
                    ion.feature[feature_i*193+ 3] = (2000 - mass);
                }
                //串联单个氨基酸
                if (j - 2 >= 0)
                {
                    // One-hot window from j-2 to j+3, with one 19-wide block per position;
                    // positions past either end of sq stay zero.
                    ion.feature[feature_i*193+ aa_int[sq[j - 2] - 'A'] + 4] = 1;
                }
                if (j - 1 >= 0)
                {
                    ion.feature[feature_i*193+ aa_int[sq[j - 1] - 'A'] + 23] = 1;
                }
                ion.feature[feature_i*193+ aa_int[sq[j] - 'A'] + 42] = 1;
                if (j + 1 < sq.Length)
                {
                    ion.feature[feature_i*193+ aa_int[sq[j + 1] - 'A'] + 61] = 1;
                }
                if (j + 2 < sq.Length)
                {
                    ion.feature[feature_i*193+ aa_int[sq[j + 2] - 'A'] + 80] = 1;
                }
                if (j + 3 < sq.Length)
                {
                    ion.feature[feature_i*193+ aa_int[sq[j + 3] - 'A'] + 99] = 1;
                }
                //串联氨基酸
                for (int i = j - 3; i >= 0; i--)
                {
                    // Residues before the window are counted rather than flagged, so a repeated
                    // residue raises its slot above 1.
                    ion.feature[feature_i*193+ aa_int[sq[i] - 'A'] + 118]++;
                }
                //首尾AA
                ion.feature[feature_i*193+ aa_int[sq[0] - 'A'] + 156] = 1;                
                // Flags the last residue, as the previous line flags the first, whatever j is.
                ion.feature[feature_i*193+ aa_int[sq[sq.Length - 1] - 'A'] + 175] = 1;
                ions.Add(ion);
                return true;
            }
            return false;
        }       

        /// <summary>
        /// Same contract as addB, but it writes 193 slots further on and moves the window one
        /// residue left, to j-3 through j+2.
        /// </summary>
        public static bool addY(List<ION> ions, double mass, string sq, int j, int flag, int[] aa_int)//aa_int已经进行了转换
        {
            int feature_i = 0;
            if (flag == 1)
            {
                feature_i = 2;
            }

            ION ion = new ION();
            if ((mass >= 0) && (mass <= 2000))
            {
                //质荷比归一化
                ion.feature[193 + feature_i * 193 + 1] = (mass - 0) / (2000 - 0);
                //质荷比的绝对值
                if ((mass - 0) < (2000 - mass))
                {
                    ion.feature[193 + feature_i * 193 + 2] = (mass - 0);
                }
                else
                {
                    ion.feature[193 + feature_i * 193 + 3] = (2000 - mass);
                }
                //串联单个氨基酸
                if (j - 3 >= 0)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[j - 3] - 'A'] + 4] = 1;
                }
                if (j - 2 >= 0)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[j - 2] - 'A'] + 23] = 1;
                }
                if (j - 1 >= 0)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[j - 1] - 'A'] + 42] = 1;
                }
                ion.feature[193 + feature_i * 193 + aa_int[sq[j] - 'A'] + 61] = 1;
                if (j + 1 < sq.Length)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[j + 1] - 'A'] + 80] = 1;
                }
                if (j + 2 < sq.Length)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[j + 2] - 'A'] + 99] = 1;
                }
                //串联氨基酸
                for (int i = j - 4; i >= 0; i--)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[i] - 'A'] + 118]++;
                }
                // Unlike addB, this also counts the residues after the window, in the block at
                // offset 137.
                for (int i = j + 3; i < sq.Length; i++)
                {
                    ion.feature[193 + feature_i * 193 + aa_int[sq[i] - 'A'] + 137]++;
                }
                ion.feature[193 + feature_i * 193 + aa_int[sq[0] - 'A'] + 156] = 1;                
                ion.feature[193 + feature_i * 193 + aa_int[sq[sq.Length - 1] - 'A'] + 175] = 1;
                ions.Add(ion);
                return true;
            }
            return false;
        }
    }    

    public class Config_Help_pNovo
    {
        /// <summary>
        /// Keyed by a single sequence character; each value is "residue,modification name", and the
        /// name decides whether the mod is N-term, C-term or residue-level.
        /// </summary>
        public static Hashtable AA_Modification = new Hashtable();

        /// <summary>
        /// Either path returns the plain sequence and fills the modification list, and both are
        /// stored on a new Peptide.
        /// </summary>
        public static Peptide parseBySQ(string sq)
        {
            Peptide peptide = new Peptide();
            string seq = "";
            ObservableCollection<Modification> modifications = new ObservableCollection<Modification>() ;
            if (!sq.Contains('{'))
            {
                seq = getNonOpen(sq,ref modifications);
            }
            else
            {
                seq =  getOpen(sq,ref modifications);
            }
            peptide.Sq = seq;
            peptide.Mods = modifications;
            return peptide;
        }

        /// <summary>
        /// Copies plain characters and replaces each AA_Modification key with its residue while
        /// recording a Modification; the passed collection is replaced with a new one.
        /// </summary>
        private static string getNonOpen(string sq, ref ObservableCollection<Modification> modifications)
        {
            modifications = new ObservableCollection<Modification>();
            string seq = "";
            for (int i = 0; i < sq.Length; i++)
            {
                if (AA_Modification.Contains(sq[i]))
                {
                    string aa_name = (String)AA_Modification[sq[i]];
                    string[] aa_split = aa_name.Split(',');
                    if (aa_split[1].Contains("N-term"))
                    {
                        // An N-term key counts only at position 0: it records index 0, skips to
                        // the next character and appends that character uppercased. Anywhere else
                        // the key is dropped.
                        if (i == 0)
                        {
                            Modification mod = new Modification(0, aa_split[1]);
                            modifications.Add(mod);
                            i++;
                            seq += ("" + sq[i]).ToUpper();
                        }
                    }
                    else if (aa_split[1].Contains("C-term"))
                    {
                        // A C-term key counts only as the final character: its index is one past
                        // the sequence, and the last sequence character is swapped for the
                        // uppercased character before the key.
                        if (i == (sq.Length - 1))
                        {
                            Modification mod = new Modification((seq.Length + 1), aa_split[1]);
                            modifications.Add(mod);
                            seq = seq.Substring(0, seq.Length - 1) + ("" + sq[i-1]).ToUpper();
                        }
                    }
                    else
                    {
                        // Positions are 1-based, and seq.Length + 1 is where the substituted
                        // residue is about to land.
                        Modification mod = new Modification(seq.Length + 1, aa_split[1]);
                        modifications.Add(mod);
                        seq += aa_split[0].Trim()[0];
                    }
                }
                else
                {
                    seq += sq[i];
                }
            }
            return seq;
        }

        /// <summary>
        /// Parses A{residues@modname;}C. The surrounding text and the braced residues go through
        /// getNonOpen together, and the braced open-search mod is then merged into that list.
        /// </summary>
        private static string getOpen(string sq, ref ObservableCollection<Modification> modifications)
        {
            modifications = new ObservableCollection<Modification>();
            string[] split = sq.Split(new char[] { '{', '}' });
            string seq = "";
            String A = split[0];
            String B = split[1];
            String C = split[2];
            int index = A.Length;
            string[] split1 = B.Split(new char[] { '@', ';' });
            // Braced text without '@' gives an empty sequence and an empty modification list.
            if (split1.Length < 2)
            {
                return "";
            }
            if (split1[1].EndsWith("N-term]"))
            {
                index = 0;
            }
            else if (split1[1].EndsWith("C-term]"))
            {
                index = A.Length + split1[0].Length + C.Length + 1;
            }
            else if (split1[1].Length >= 2)
            {
                // Takes the residue letter just before the closing bracket of the mod name and
                // finds its first occurrence in the braced residues. With no AA_Modification keys
                // present, "PE{ST@Phospho[S];}K" gives c = 'S', u = 0, index 2 + 0 + 1 = 3 and seq
                // "PESTK". An absent letter leaves u at 0.
                char c = split1[1][split1[1].Length - 2];
                int u = 0;
                for (int i = 0; i < split1[0].Length; i++)
                {
                    if (split1[0][i] == c)
                    {
                        u = i;
                        break;
                    }
                }
                index += u+1;
            }
            seq = A + split1[0] + C;
            seq = getNonOpen(seq, ref modifications);
            modifications.Add(new Modification(index, split1[1]));
            List<Modification> list = new List<Modification>();
            foreach (Modification m in modifications)
            {
                list.Add(m);
            }
            // The open mod was appended last, so the merged list is re-sorted with Index_Less
            // before the collection is rebuilt.
            list.Sort(new Index_Less());
            modifications = new ObservableCollection<Modification>();
            for (int i = 0; i < list.Count; i++)
            {
                // Carbamidomethyl[C] entries inside the braced span, A.Length + 1 through A.Length
                // + split1[0].Length, are left out of the result.
                if (list[i].Index > A.Length && list[i].Index <= (A.Length + split1[0].Length) && list[i].Mod_name == "Carbamidomethyl[C]")
                {
                    continue;
                }
                modifications.Add(list[i]);
            }
            return seq;
        }
    }

}
