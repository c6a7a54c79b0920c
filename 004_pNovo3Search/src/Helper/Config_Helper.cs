/*
 * Holds shared static settings: relative file names and task-file header strings, atomic and
 * molecular mass constants, and two 26-entry mass tables. Every member is a mutable public static,
 * so any code can change a value for the whole program.
 */
using System;
using pNovo3_Search.Helper;

using System.Collections;
using System.IO;
using System.Management;
namespace pNovo3_Search.Helper
{
    public class Config_Helper
    {
        public Config_Helper()
        {
        }
        /// <summary>
        /// Starts empty, and nothing in this class fills it.
        /// </summary>
        public static Hashtable str_to_mod = new Hashtable();

        /// <summary>
        /// These paths use backslash separators and are relative, so they resolve against the
        /// current working directory.
        /// </summary>
        public static string PARAM_PATH = "pNovo-template\\param.txt";   //参数路径
        public static string PARAM_AA_PATH = "pNovo-template\\param_pSite.txt";   //参数路径
        public static string TSK_NAME = "pNovo.tsk";    //任务文件名
        public static string TSK_CONTENT1 = "pNovo Studio Task File, Format Version 3.0";  //任务文件内容头
        public static string TSK_CONTENT2 = "# pNovo 3.0";
        public static string MERGE_TRAIN_PATH = "train\\model_merge_c300.txt";
        public static string OUTPUT_PATH = "results.res";
        public static string OUTPUT_BEST_PATH = "features.res"; 

        //Atom mass
        public static double ATOM_MASS_C = 12.000000000;//The exact mass of carbon
        public static double ATOM_MASS_H = 1.007825035;
        public static double ATOM_MASS_P = 1.00727647012;
        public static double ATOM_MASS_O = 15.99491463;
        public static double ATOM_MASS_N = 14.003074;
        public static double ATOM_MASS_C13 = 13.00335;
        public static double ATOM_MASS_S = 31.972072;

        //分子的质量
        public static double MOLECULE_MASS_H2O = ATOM_MASS_H * 2 + ATOM_MASS_O;
        /// <summary>
        /// Derived from the atom fields when the class is initialised, which works because static
        /// initialisers run in textual order. This gives 14.003074 + 3 × 1.007825035 =
        /// 17.026549105, and the H2O field above gives 2 × 1.007825035 + 15.99491463 = 18.0105647.
        /// </summary>
        public static double MOLECULE_MASS_NH3 = ATOM_MASS_N + ATOM_MASS_H * 3;

        /// <summary>
        /// Holds 26 entries, some of them zero. m_lfOriMass starts with identical values but is a
        /// separate array, so writing into one leaves the other unchanged.
        /// </summary>
        public static double[] m_lfMass = new double[] {
		  71.03711,  0,103.00919,115.02694,129.04259,147.06841,
		  57.02146,137.05891,  0,  0,128.09496,113.08406,131.04049,
		  114.04293,  0, 97.05276,128.05858,156.10111, 87.03203,
		  101.04768,  0, 99.06841,186.07931,  0,163.06333,  0
	    };
        public static double[] m_lfOriMass = new double[] {
		  71.03711,  0,103.00919,115.02694,129.04259,147.06841,
		  57.02146,137.05891,  0,  0,128.09496,113.08406,131.04049,
		  114.04293,  0, 97.05276,128.05858,156.10111, 87.03203,
		  101.04768,  0, 99.06841,186.07931,  0,163.06333,  0
	    };

    }
}
