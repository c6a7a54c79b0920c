using System.Collections.Generic;

namespace pBuild
{
    /// <summary>
    /// One theoretical isotope envelope: the m/z of its peaks and their relative abundance.
    /// </summary>
    public class Theory_IOSTOPE
    {
        public List<double> mz = new List<double>();
        public List<double> intensity = new List<double>();
    }
}
