/*
 * Holds the texts pBuild shows the user as public static string fields, read by name wherever a
 * status line or message box needs one. They are fields rather than constants, so any code can
 * assign a different text at run time and every later read gets that text.
 */
namespace pBuild
{
    /// <summary>
    /// The texts pBuild shows to the user.
    /// </summary>
    public class Message_Help
    {
        public static string DATE_OVER = "This copy of pBuild has expired.";
        public static string PATH_INVALID = "This folder is not a valid task: its .tsk file or its result files are missing.";
        public static string TSK_FOLDER_NOT_EXIST = "The task is no longer valid and has been removed from the recent tasks.";
        public static string FOLDER_NOT_EXIST = "The task folder does not exist and has been removed from the recent tasks.";
        /// <summary>
        /// The LOAD_ texts each describe a loading step still in progress, ending in an ellipsis;
        /// LOAD_OK is the matching completion text.
        /// </summary>
        public static string LOAD_INI_START = "Loading the configuration...";
        public static string LOAD_PSMS_START = "Loading the PSMs...";
        public static string LOAD_SS_START = "Loading the spectra...";
        public static string LOAD_PARSE_QUANT_START = "Loading the quantification...";
        public static string LOAD_RATIO_START = "Loading the ratios...";
        public static string LOAD_CAND_START = "Indexing the PSMs...";
        public static string LOAD_OK = "Loaded.";
        public static string FILTER_OK = "The PSMs have been filtered.";
        /// <summary>
        /// The two FDR texts spell out the accepted input form: a number followed by a percent
        /// sign, as in 1%.
        /// </summary>
        public static string FDR_BE_NUMBER = "The FDR must be a number.";
        public static string FDR_END_BY_PERCENT = "The FDR must end with '%', for example 1%.";
        public static string MZ_BE_DOUBLE = "The m/z values must be numbers.";
        public static string MZ_INPUT_WRONG = "The m/z range must be non-empty and lie inside the spectrum.";
        public static string NULL_SELECT_PSM = "Please select a PSM first.";
        public static string OTHER_CHECKED_ERROR = "Please uncheck \"Other PSMs\" first.";
        /// <summary>
        /// SCAN_IS_FIRST and SCAN_IS_LAST report stepping past either end of the MS1 scans.
        /// </summary>
        public static string SCAN_IS_FIRST = "This is the first MS1 scan.";
        public static string SCAN_IS_LAST = "This is the last MS1 scan.";
        public static string NO_DATA = "There are no MS1 data for these spectra.";
        public static string NO_RATIO = "Please run the MS2 quantification first.";
        public static string Quant_Wrong = "The quantification file could not be read.";
        public static string SHOW_GROUP_PROTEIN_WRONG = "This protein is not in a group.";
        public static string MODEL_OPEN_WRONG = "There is no plot to export.";
        public static string PDF_OPEN_WRONG = "The PDF could not be written. Is it open in another program?";
    }
}
