using System.Collections.Generic;
using System.Linq;

namespace pBuild
{
    /// <summary>
    /// Builds the chromatogram evidence (evi) of one precursor, from its record of the
    /// quantification file or from the MS1 spectra around it.
    /// </summary>
    public partial class Getlist
    {
        public Evidence evi = new Evidence();

        /// <summary>
        /// Reads one record of the quantification file (the lines File_Help.read_3D_List gives).
        /// Tab-separated lines, told apart by their first field; other lines (such as the record's
        /// key line) are skipped:
        ///   SCANS     scan1  scan2 ...                 the scans of the chromatogram (ScanTime)
        ///   RANGE     start  end                       indices into SCANS bounding the elution
        ///   ENVELOPE  start  end                       opens the next envelope (one per label)
        ///   PEAK      m/z  abundance  i1  i2 ...       an isotope peak of the open envelope, its
        ///                                            intensity at every scan of SCANS
        /// </summary>
        public void GetEvidenceFromList(List<string> list)
        {
            evi = new Evidence();
            foreach (string line in list)
            {
                string[] items = line.Split('\t');
                switch (items[0])
                {
                    case "SCANS":
                        evi.ScanTime = items.Skip(1).Select(int.Parse).ToList();
                        break;
                    case "RANGE":
                        evi.StartTime = int.Parse(items[1]);
                        evi.EndTime = int.Parse(items[2]);
                        break;
                    case "ENVELOPE":
                        evi.StartTimes.Add(int.Parse(items[1]));
                        evi.EndTimes.Add(int.Parse(items[2]));
                        evi.TheoricalIsotopicMZList.Add(new List<double>());
                        evi.TheoricalIsotopicPeakList.Add(new List<double>());
                        evi.ActualIsotopicPeakList.Add(new List<List<double>>());
                        evi.Number++;
                        break;
                    case "PEAK":
                        evi.TheoricalIsotopicMZList.Last().Add(double.Parse(items[1]));
                        evi.TheoricalIsotopicPeakList.Last().Add(double.Parse(items[2]));
                        evi.ActualIsotopicPeakList.Last().Add(items.Skip(3).Select(double.Parse).ToList());
                        break;
                }
            }
        }
    }
}
