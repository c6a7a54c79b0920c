using System.Collections.Generic;

namespace pNovo3_Search.Bean {
    /// <summary>
    /// One MS2 spectrum as File_Helper reads it. The peaks are kept in m/z order (MZ_Less).
    /// </summary>
    public class Spectrum {
        public string m_strTitle;
        public double m_lfPrecursor;//precursor m/z
        public int m_nCharge;
        public List<PEAK> m_vPeaks = new List<PEAK>();

        /// <summary>
        /// Returns the index in m_vPeaks of the lowest peak within tol of mz (tol in ppm of mz when
        /// isPPM, else in Da), or -1 when there is none.
        /// </summary>
        public int QueryPeaks(double mz, double tol, bool isPPM) {
            double delta = isPPM ? mz * tol * 1e-6 : tol;
            int low = 0, high = m_vPeaks.Count;
            while (low < high) {
                int mid = (low + high) / 2;
                if (m_vPeaks[mid].m_lfMz < mz - delta) {
                    low = mid + 1;
                }
                else {
                    high = mid;
                }
            }
            if (low < m_vPeaks.Count && m_vPeaks[low].m_lfMz <= mz + delta) {
                return low;
            }
            return -1;
        }
    }
}
