using System.Collections.Generic;
using System.Linq;

namespace pBuild
{
    public partial class Getlist
    {
        /// <summary>
        /// Evidence from the theoretical envelopes of ch: every isotope peak's MS1 chromatogram
        /// around the selected scan (MainWindow.get_List). StartTime/EndTime are the first and
        /// last scans inside ch.start_scan..ch.end_scan.
        /// </summary>
        public void GetEvidenceFromChrom(Chrome_Help ch, MainWindow mainW)
        {
            evi = new Evidence();
            foreach (Theory_IOSTOPE isotope in ch.theory_isotopes)
            {
                List<List<double>> actual = new List<List<double>>();
                foreach (double mz in isotope.mz)
                {
                    List<PEAK_MS1> chrom = mainW.get_List(mz);
                    if (evi.ScanTime.Count == 0)
                    {
                        evi.ScanTime = chrom.Select(peak => peak.scan).ToList();
                    }
                    actual.Add(chrom.Select(peak => peak.intensity).ToList());
                }
                evi.TheoricalIsotopicMZList.Add(isotope.mz);
                evi.TheoricalIsotopicPeakList.Add(isotope.intensity);
                evi.ActualIsotopicPeakList.Add(actual);
                evi.Number++;
            }
            evi.StartTime = System.Math.Max(0, evi.ScanTime.FindIndex(scan => scan >= ch.start_scan));
            evi.EndTime = System.Math.Max(0, evi.ScanTime.FindLastIndex(scan => scan <= ch.end_scan));
        }
    }
}
