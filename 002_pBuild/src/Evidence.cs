using System.Collections.Generic;

namespace pBuild
{
    /// <summary>
    /// Chromatogram evidence of one precursor: Number envelopes (one per label), each a list of
    /// isotope peaks with their theoretical m/z and abundance and their intensity at every scan
    /// of ScanTime. StartTime/EndTime are indices into ScanTime bounding the elution, and
    /// StartTimes/EndTimes the same per envelope (empty when not known).
    /// </summary>
    public class Evidence
    {
        public int Number;
        public List<int> ScanTime = new List<int>();
        public int StartTime;
        public int EndTime;
        public List<int> StartTimes = new List<int>();
        public List<int> EndTimes = new List<int>();
        public List<List<double>> TheoricalIsotopicMZList = new List<List<double>>();
        public List<List<double>> TheoricalIsotopicPeakList = new List<List<double>>();
        public List<List<List<double>>> ActualIsotopicPeakList = new List<List<List<double>>>();
    }
}
