using System.Collections.Generic;

namespace pBuild.Similarity
{
    /// <summary>
    /// Matched fragment intensity of one PSM at every cleavage site (PSM_Help.Match_SIM).
    /// </summary>
    public class N_C_Term_Intensity
    {
        public string Title;
        public int Charge;
        /// <summary>
        /// The peptide's label (Tag_Flag).
        /// </summary>
        public int Flag;
        public List<double> N_term = new List<double>();
        public List<double> C_term = new List<double>();
    }
}
