using System.Collections.Generic;

namespace pBuild
{
    /// <summary>
    /// Settings of the labelled fragment-pair quantification (PSM_Help.Match2): the match
    /// tolerances and the m/z range [mz1, mz2] of the pairs that count.
    /// </summary>
    public class MS2_Quant_Help
    {
        /// <summary>
        /// A fraction of the mass: 2E-05 is 20 ppm. 0 selects Da_mass_error.
        /// </summary>
        public double Ppm_mass_error = 2E-05;
        public double Da_mass_error = 0.02;
        public int mz1 = 0;
        public int mz2 = 10000;
    }

    /// <summary>
    /// Settings of the reporter-ion quantification (PSM_Help.Match3): the reporter m/z, the
    /// first one being the reference channel. The default is the 6-plex TMT set.
    /// </summary>
    public class MS2_Quant_Help2
    {
        public List<double> report_mz = new List<double>() { 126.127726, 127.124761, 128.134436, 129.131471, 130.141145, 131.138180 };
    }
}
