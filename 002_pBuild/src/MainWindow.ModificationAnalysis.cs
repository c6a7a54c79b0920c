/*
 * Measures how often target, non-contaminant PSMs have an extreme quantification ratio (at most
 * 0.001 or at least 1024). It breaks this down by modification, modification presence, cleavage
 * specificity, mass deviation, score, raw file, peptide flag and missed cleavages, and writes each
 * breakdown to a text file in the working directory. The get_ratio_* helpers share one pattern
 * over this.psms: reset the ref counters, count matching PSMs into fm and extreme ones into fz,
 * and return fz/fm as a double, which is NaN when nothing matches. mod_ana_clk drives every report
 * and then opens a plot window. ana_clk clamps the values of a two-column text file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using OxyPlot;
using OxyPlot.Axes;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Timers;
using OxyPlot.Series;
using Microsoft.Win32;
using TextBox = System.Windows.Controls.TextBox;

namespace pBuild
{
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Builds a scatter plot with mass deviation in ppm on x and -log10(score) on y. Targets
		/// are drawn blue and decoys red. The vertical axis cannot be panned or zoomed.
		/// </summary>
		private PlotModel display_me()
		{
			PlotModel model1 = new PlotModel();
			LinearAxis valueAxis1 = new LinearAxis();
			valueAxis1.Title = "-log(Score)";
			valueAxis1.TitleFontWeight = 700;
			valueAxis1.TitleFontSize = 15;
			valueAxis1.AxisTitleDistance = 0;
			valueAxis1.IsPanEnabled = false;
			valueAxis1.IsZoomEnabled = false;

			model1.Axes.Add(valueAxis1);

			LinearAxis valueAxis2 = new LinearAxis();
			valueAxis2.Position = AxisPosition.Bottom;
			valueAxis2.Title = "Mass Deviation (ppm)";
			valueAxis2.TitleFontWeight = 700;
			valueAxis2.TitleFontSize = 15;
			valueAxis2.AxisTitleDistance = 3;
			model1.Axes.Add(valueAxis2);

			ScatterSeries t1 = new ScatterSeries();
			t1.MarkerFill = OxyColors.Blue;
			t1.MarkerSize = 1;

			List<ScatterPoint> points1 = new List<ScatterPoint>();
			for(int i=0;i<this.display_psms.Count;i++)
			{
				if (this.display_psms[i].Is_target_flag)
				{
					// A score of 0.01 plots at y = 2. A score of 0 gives positive infinity.
					points1.Add(new ScatterPoint(this.display_psms[i].Delta_mass_PPM, -Math.Log10(this.display_psms[i].Score)));
				}
			}
			t1.Points.AddRange(points1);
			model1.Series.Add(t1);

			ScatterSeries t2 = new ScatterSeries();
			t2.MarkerFill = OxyColors.Red;
			t2.MarkerSize = 1;
			List<ScatterPoint> points2 = new List<ScatterPoint>();
			for (int i = 0; i < this.display_psms.Count; i++)
			{
				if (this.display_psms[i].Is_target_flag==false)
				{
					points2.Add(new ScatterPoint(this.display_psms[i].Delta_mass_PPM, -Math.Log10(this.display_psms[i].Score)));
				}
			}
			t2.Points.AddRange(points2);
			model1.Series.Add(t2);

			return model1;
		}


		/// <summary>
		/// Counts modified target, non-contaminant PSMs whose Mod_sites contains the name. Because
		/// Contains is a substring test, a name embedded in a longer one also matches. Low (fz1)
		/// and high (fz2) extremes are kept apart. For example, 10 matches with 2 low and 1 high
		/// return 0.3.
		/// </summary>
		private double get_ratio_modification(string modification, ref int fz1, ref int fz2, ref int fm)
        {
			fz1 = 0;fz2 = 0;fm = 0;

			for(int i=0;i<this.psms.Count;i++)
            {
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					if (this.psms[i].Mod_sites.Contains(modification))
					{
						fm++;
						if (this.psms[i].Ratio <= 0.001)
						{
							fz1++;
						}
						else if (this.psms[i].Ratio >= 1024)
						{
							fz2++;
						}
					}
				}
			}

			return (fz1 + fz2) * 1.0 / fm;
        }

		/// <summary>
		/// Bins on -log10(score) over the half-open range [score1, score2), so adjacent bins never
		/// count a PSM twice.
		/// </summary>
		private double get_ratio_score(double score1, double score2,ref int fz,ref int fm)
        {
			fz = 0;fm = 0;

			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].is_Contaminant()==false && this.psms[i].Is_target_flag)
				{
					double score = -Math.Log10(this.psms[i].Score);
					if (score >= score1 && score < score2)
					{
						fm++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio>=1024)
						{
							fz++;
						}
					}
				}
			}

			return fz * 1.0 / fm;
        }

		/// <summary>
		/// Same counting as get_ratio_score, but the half-open bin is on Delta_mass_PPM.
		/// </summary>
		private double get_ratio_mass(double mass1,double mass2,ref int fz,ref int fm)
        {
			fz = 0;fm = 0;

			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].is_Contaminant()==false && this.psms[i].Is_target_flag)
				{
					if (psms[i].Delta_mass_PPM >= mass1 && psms[i].Delta_mass_PPM < mass2)
					{
						fm++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz++;
						}
					}
				}
			}

			return fz * 1.0 / fm;
		}
		/// <summary>
		/// Writes nine report files, then a tenth for per-site counts. Each report line has the
		/// form "label fz / fm = rate". A group with no PSMs prints NaN rather than throwing.
		/// </summary>
		private void mod_ana_clk(object sender, RoutedEventArgs e)
        {
			using StreamWriter sw1 = new StreamWriter("Statistical_modification.txt");
			using StreamWriter sw2 = new StreamWriter("Statistical_modificatin2.txt");
			using StreamWriter sw3 = new StreamWriter("Statistical_specific.txt");
			using StreamWriter sw4 = new StreamWriter("Statistical_masserror.txt");
			using StreamWriter sw5 = new StreamWriter("Statistical_all.txt");
			using StreamWriter sw6 = new StreamWriter("Statistical_low_high.txt");
			using StreamWriter sw7 = new StreamWriter("Statistical_raw.txt");
			using StreamWriter sw8 = new StreamWriter("Statistical_score.txt");
			using StreamWriter sw9 = new StreamWriter("Statistical_missing_enzyme.txt");

			List<Identification_Modification> li_mod = this.summary_result_information.modifications;
			List<int> list1 = new List<int>();
			List<int> list2 = new List<int>();
			List<string> mod_name = new List<string>();

			List<int> fz = new List<int>();List<int> fz2 = new List<int>();List<int> fm = new List<int>();
			List<string> raw_name = new List<string>();
			// title_hash maps a raw name to an index. The first pass sizes the per-raw lists, and
			// the second places each name at its index. This requires the indices to be exactly
			// 0..Count-1, otherwise the indexer throws.
			foreach (string raw in this.title_hash.Keys)
			{
				fz.Add(0);fz2.Add(0);fm.Add(0);
				raw_name.Add("");
			}
			foreach (string raw in this.title_hash.Keys)
			{
				raw_name[(int)this.title_hash[raw]] = raw;
			}

			for (int i = 0; i < li_mod.Count; i++)
            {
				int fz1=0,fz_high=0, fm_mod = 0;
				this.get_ratio_modification(li_mod[i].modification_name, ref fz1,ref fz_high, ref fm_mod);
				list1.Add(fz1+fz_high);
				list2.Add(fm_mod);
				mod_name.Add(li_mod[i].modification_name);

				// Recomputes the value get_ratio_modification already returned, so the file can
				// show the low and high parts separately.
				double res = (fz1 + fz_high) * 1.0 / fm_mod;
				sw1.WriteLine(li_mod[i].modification_name + "\t(" + fz1 + " + " + fz_high + ") / " + fm_mod + " = " + res.ToString("F3"));
			}

			Display_Help display_help = new Display_Help();
			// A non-integer count ends the handler here, after the modification report loop; the
			// writers are closed on the way out.
			if (!Config_Help.IsIntegerAllowed(this.mod_number_tb.Text))
			{
				return;
			}
			// These counters are reused and reset between the later report blocks, so their
			// meaning changes from block to block.
			int fz11=0, fz22=0,fm11=0, fz33=0,fz44=0,fm22=0, fm44=0,fm33=0, fm55=0;

			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					// An empty Mod_sites string means an unmodified PSM.
					if(this.psms[i].Mod_sites=="")
                    {
						fm22++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz11++;
						}
                    }
					else
					{
						fm33++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz22++;
						}
					}

					// The raw name is the title up to the first '.'. A title whose prefix is not
					// in title_hash unboxes null and throws.
					int index = (int)this.title_hash[this.psms[i].Title.Split('.')[0]];
					fm[index]++;
					if (this.psms[i].Ratio <= 0.001)
					{
						fz[index]++;
					}
					else if (this.psms[i].Ratio >= 1024)
					{
						fz2[index]++;
					}
                }
            }
			sw2.WriteLine("Non-modification\t" + fz11 + " / " + fm22 + " = " + (fz11 * 1.0 / fm22).ToString("F3"));
			sw2.WriteLine("Modification\t" + fz22 + " / " + fm33 + " = " + (fz22 * 1.0 / fm33).ToString("F3"));

			// The counters are reset here because the specificity block below reuses them.
			fz11 = 0;fz22 = 0;fz33 = 0;
			fm11 = 0;fm22=0;fm33 = 0;
			fm44 = 0;fm55 = 0;


			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					// 'S', 'N' and 'C' are counted as specific, N-semi and C-semi. Any other flag
					// falls into the nonspecific group.
					if (this.psms[i].Specific_flag == 'S')
					{
						fm22++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz11++;
						}
					}
					else if (this.psms[i].Specific_flag == 'N')
					{
						fm33++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz22++;
						}
					}
					else if (this.psms[i].Specific_flag == 'C')
					{
						fm44++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz33++;
						}
					}
					else
					{
						fm55++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz44++;
						}
					}
                }
			}
			sw3.WriteLine("Specific\t" + fz11 + " / " + fm22 + " = " + (fz11 * 1.0 / fm22).ToString("F3"));
			sw3.WriteLine("N-SemiSpecific\t" + fz22 + " / " + fm33 + " = " + (fz22 * 1.0 / fm33).ToString("F3"));
			sw3.WriteLine("C-SemiSpecific\t" + fz33 + " / " + fm44 + " = " + (fz33 * 1.0 / fm44).ToString("F3"));
			sw3.WriteLine("NonSpecific\t" + fz44 + " / " + fm55 + " = " + (fz44 * 1.0 / fm55).ToString("F3"));

			// Uses 2 ppm bins starting at -20 while the lower edge is at most 20. That gives 21
			// bins, the last one [20, 22).
			double i1 = -20, j1 = 2;
			while (i1 <= 20)
			{
				int fzz = 0, fmm = 0;
				this.get_ratio_mass(i1, i1 + j1, ref fzz, ref fmm);
				sw4.WriteLine("[" + i1 + " , " + (i1 + j1) + ")\t" + fzz + " / " + fmm + " = " + (fzz * 1.0 / fmm).ToString("F3"));
				i1 += j1;
			}

			// Uses unit score bins from [0, 1) to [20, 21), which is 21 bins.
			i1 = 0;double j2 = 1;
			while (i1 <= 20)
			{
				int fzz = 0, fmm = 0;
				double mm = this.get_ratio_score(i1, i1 + j2, ref fzz, ref fmm);
				sw8.WriteLine("["+i1+", "+(i1+j2)+")\t"+fzz+" / "+fmm+" = "+mm.ToString("F3"));
				i1 += j2;
			}



			fz11 = 0;fm11 = 0;
			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					fm11++;
					if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
					{
						fz11++;
					}
                }
			}
			sw5.WriteLine("NaN\t" + fz11 + " / " + fm11 + " = " + (fz11 * 1.0 / fm11).ToString("F3"));


			fz11 = 0;fm11 = 0;fz33 = 0;fm44=0;
			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					// Only Pep_flag "1" (Low) and "2" (High) are counted. PSMs with any other flag
					// are left out of both lines.
					if(this.psms[i].Pep_flag=="1")
                    {
						fm11++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz11++;
						}
					}
					else if (this.psms[i].Pep_flag == "2")
					{
						fm44++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fz33++;
						}
					}
                }
			}
			sw6.WriteLine("Low\t" + fz11 + " / " + fm11 + " = " + (fz11 * 1.0 / fm11).ToString("F3"));
			sw6.WriteLine("High\t" + fz33 + " / " + fm44 + " = " + (fz33 * 1.0 / fm44).ToString("F3"));

			// Each raw line shows low plus high extremes over that raw file's total. A raw file
			// with no PSMs prints NaN.
			for(int i=0;i<fz.Count;i++)
            {
				sw7.WriteLine(raw_name[i]+"\t( "+fz[i]+" + "+fz2[i]+" ) / "+fm[i]+" = "+((fz[i] + fz2[i]) * 1.0 / fm[i]).ToString("F3"));
            }

			// Here fzs holds the totals per missed-cleavage count and fms holds the extremes, so
			// the output is fms/fzs. PSMs with 10 or more missed cleavages are ignored. The rate
			// prints as a percentage.
			int[] fzs = new int[10];
			int[] fms = new int[10];
			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && this.psms[i].is_Contaminant()==false)
				{
					if (this.psms[i].Missed_cleavage_number < fzs.Length)
					{
						fzs[this.psms[i].Missed_cleavage_number]++;
						if (this.psms[i].Ratio <= 0.001 || this.psms[i].Ratio >= 1024)
						{
							fms[this.psms[i].Missed_cleavage_number]++;
						}
					}
                }
			}
			for(int i=0;i<fzs.Length;i++)
            {
				sw9.WriteLine(i+"\t"+fms[i]+" / "+fzs[i]+" = "+(fms[i]*1.0/fzs[i]).ToString("P2"));
            }


			// Closing here makes the files complete before the plot window opens. The using
			// declarations dispose them again at method exit.
			sw1.Flush();
			sw1.Close();
			sw2.Flush();
			sw2.Close();
			sw3.Flush();
			sw3.Close();
			sw4.Flush();
			sw4.Close();
			sw5.Flush();
			sw5.Close();
			sw6.Flush();
			sw6.Close();
			sw7.Flush();
			sw7.Close();
			sw8.Flush();
			sw8.Close();
			sw9.Flush();
			sw9.Close();



			// Parsing cannot fail here, because the text was already checked as an integer above.
			PlotModel model1 = display_help.display_modification_nan_rate(list1, list2, mod_name,int.Parse(this.mod_number_tb.Text));
			Model_Window wi2 = new Model_Window(model1, "Modification Nan Rate", true);
			wi2.Show();



			// This writer is not in a using block, so an exception in the loop would leave it
			// unclosed until finalization.
			StreamWriter sw = new StreamWriter("Statistical_modificatin_LH.txt");
			Hashtable hashtable = new Hashtable();
			for (int i = 0; i < this.psms.Count; i++)
			{
				if (this.psms[i].Is_target_flag && !this.psms[i].is_Contaminant())
				{
					// Flags "0" and "1" are skipped, so only the other peptide flags contribute.
					if (this.psms[i].Pep_flag == "0" || this.psms[i].Pep_flag == "1") continue;
					string s = this.psms[i].Mod_sites;
					if (s == "") continue;
					// Reads the tokens in triples starting at index 1. ss[j] is the key, and
					// ss[j+1] must parse to 0, 1 or 2 to index the counter array. For example,
					// tokens a,b,1,c add one to f[1] under key "b". A missing or out-of-range
					// value throws.
					string[] ss = s.Split(new char[] {',', '#', ';'}, StringSplitOptions.RemoveEmptyEntries);
					for (int j = 1; j < ss.Length; j += 3)
					{
						string t = ss[j];
						if (hashtable[t] == null)
						{
							int[] f = new int[3];
							f[int.Parse(ss[j + 1])] = 1;
							hashtable[t] = f;
						}
						else
						{
							int[] f = hashtable[t] as int[];
							f[int.Parse(ss[j + 1])]++;
							hashtable[t] = f;
						}
					}
				}
			}
			// Hashtable enumeration order is unspecified, so the file's line order can vary
			// between runs.
			foreach (string s in hashtable.Keys)
			{
				int[] f = hashtable[s] as int[];
				sw.WriteLine(s + ":\t" + f[0] + "\t" + f[1] + "\t" + f[2]);
			}
			sw.Flush();
			sw.Close();
		}

        /// <summary>
        /// Reads ppm and score pairs, tab-separated, from ppm_nan.txt and rewrites them to
        /// ppm_nan2.txt in the system default encoding. A malformed line makes double.Parse throw.
        /// </summary>
        private void ana_clk(object sender, RoutedEventArgs e)
        { 
			using StreamReader sr = new StreamReader("ppm_nan.txt");
			using FileStream fs1 = new FileStream("ppm_nan2.txt", FileMode.Create);
			using StreamWriter sw = new StreamWriter(fs1, System.Text.Encoding.Default);
			while (!sr.EndOfStream)
            {
				string line = sr.ReadLine();
				string[] ss = line.Split('\t');
				double ppm = (double.Parse(ss[0]));
				double score = ((double.Parse(ss[1])));
				// Any value outside [-20, 20] becomes +20, including negative ones, so -25 is
				// written as 20.
				if (ppm > 20 || ppm < -20)
				{
					ppm = 20;
					
				}
				if (score > 20 || score < -20)
				{
					score = 20;
				}
				sw.WriteLine((ppm)+"\t"+(score));
			}
			sr.Close();
			sw.Flush();sw.Close();fs1.Close();
        }
    }
}
