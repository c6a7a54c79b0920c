using System.Collections.Generic;

namespace pBuild
{
    /// <summary>
    /// The theoretical envelopes of the selected PSM for the MS1 chromatogram, the scan range it
    /// spans, and the isotope peak the animation is at (index of all_index peaks).
    /// </summary>
    public class Chrome_Help
    {
        public List<Theory_IOSTOPE> theory_isotopes = new List<Theory_IOSTOPE>();
        public int start_scan;
        public int end_scan;
        public int index;
        public int all_index;
    }
}
