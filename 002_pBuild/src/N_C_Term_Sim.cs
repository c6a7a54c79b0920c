using System;
using System.Collections.Generic;
using System.Linq;

namespace pBuild.Similarity
{
    /// <summary>
    /// Cosine similarity of two PSMs' fragment intensities.
    /// </summary>
    public class N_C_Term_Sim
    {
        private N_C_Term_Intensity inten1;
        private N_C_Term_Intensity inten2;

        public N_C_Term_Sim(N_C_Term_Intensity inten1, N_C_Term_Intensity inten2)
        {
            this.inten1 = inten1;
            this.inten2 = inten2;
        }

        /// <summary>
        /// Cosine of the N-terminal and C-terminal vectors taken as one, site by site; a site
        /// one of them lacks counts as 0. 0 when either vector is all zero.
        /// </summary>
        public double Get_Cos_Sim()
        {
            int n = Math.Max(inten1.N_term.Count, inten2.N_term.Count);
            int c = Math.Max(inten1.C_term.Count, inten2.C_term.Count);
            List<double> v1 = pad(inten1.N_term, n).Concat(pad(inten1.C_term, c)).ToList();
            List<double> v2 = pad(inten2.N_term, n).Concat(pad(inten2.C_term, c)).ToList();
            return cos(v1, v2);
        }

        /// <summary>
        /// Cosine of two ion reports, ion by ion name; an ion one of them lacks counts as 0.
        /// </summary>
        public static double Get_Cos_Sim(Report_Ion ion1, Report_Ion ion2)
        {
            List<string> names = ion1.names.Union(ion2.names).ToList();
            return cos(names.Select(name => ion1.intensity_of(name)).ToList(), names.Select(name => ion2.intensity_of(name)).ToList());
        }

        private static IEnumerable<double> pad(List<double> v, int count)
        {
            return v.Concat(Enumerable.Repeat(0.0, count - v.Count));
        }

        private static double cos(List<double> v1, List<double> v2)
        {
            double dot = 0, norm1 = 0, norm2 = 0;
            for (int i = 0; i < v1.Count; i++)
            {
                dot += v1[i] * v2[i];
                norm1 += v1[i] * v1[i];
                norm2 += v2[i] * v2[i];
            }
            if (norm1 == 0 || norm2 == 0)
            {
                return 0;
            }
            return dot / Math.Sqrt(norm1 * norm2);
        }
    }
}
