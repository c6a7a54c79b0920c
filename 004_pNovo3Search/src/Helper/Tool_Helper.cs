using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace pNovo3_Search.Helper
{
    public class Tool_Helper
    {
        private Hashtable aa_mass = new Hashtable();    //sequence char -> residue mass, modification included
        private Hashtable nterm_mass = new Hashtable(); //char of an N-terminal modification -> its mass
        private Hashtable cterm_mass = new Hashtable(); //char of a C-terminal modification -> its mass

        /// <summary>
        /// Reads the modification letters of a param file written by File_Helper ("C=C,Carbamidomethyl[C]",
        /// "a=M,Oxidation[M]"), with the masses of modification.ini (Analysis.initMod).
        /// </summary>
        public Tool_Helper(string paramFile)
        {
            Analysis.initMod();
            for (int i = 0; i < 26; ++i)
            {
                aa_mass[(char)('A' + i)] = Config_Helper.m_lfOriMass[i];
            }
            foreach (string line in File.ReadLines(paramFile))
            {
                if (line.Length < 3 || line[1] != '=' || !line.Contains(','))
                    continue;
                string[] aa_name = line.Substring(2).Split(',');
                double mod_mass = (double)Analysis.modHash[aa_name[1]];
                if (aa_name[1].Contains("N-term"))
                    nterm_mass[line[0]] = mod_mass;
                else if (aa_name[1].Contains("C-term"))
                    cterm_mass[line[0]] = mod_mass;
                else
                    aa_mass[line[0]] = Config_Helper.m_lfOriMass[aa_name[0][0] - 'A'] + mod_mass;
            }
        }

        /// <summary>
        /// Parses a number written with '.' or with the current culture's separator; 0 when it is none.
        /// </summary>
        public static double getDouble(string s)
        {
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
                return d;
            return 0;
        }

        /// <summary>
        /// One mass per residue of a pNovo sequence; a terminal modification's mass goes to the residue
        /// next to it. Example: "PEaK" with a=M,Oxidation[M] gives P, E, M+15.9949, K.
        /// </summary>
        public List<double> getAAMass(string sq)
        {
            List<double> masses = new List<double>();
            double nterm = 0;
            foreach (char c in sq)
            {
                if (nterm_mass[c] != null)
                {
                    nterm += (double)nterm_mass[c];
                }
                else if (cterm_mass[c] != null && masses.Count > 0)
                {
                    masses[masses.Count - 1] += (double)cterm_mass[c];
                }
                else if (aa_mass[c] != null)
                {
                    masses.Add((double)aa_mass[c] + nterm);
                    nterm = 0;
                }
            }
            return masses;
        }
    }
}
