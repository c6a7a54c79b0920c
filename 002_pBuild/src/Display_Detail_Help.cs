using OxyPlot;

namespace pBuild
{
    /// <summary>
    /// How the MS2 spectrum is drawn. A font size of 0 (the window sets it so when the plot height
    /// changes) is worked out again from the plot height at the next redraw.
    /// </summary>
    public class Display_Detail_Help
    {
        public static string font_type = "Arial";
        /// <summary>
        /// Colours of the keys and values in the header of the MS1 spectrum.
        /// </summary>
        public static OxyColor title_color = OxyColors.Black;
        public static OxyColor value_color = OxyColors.Blue;
        /// <summary>
        /// Font size of the ion labels and of the peptide ladder's residues.
        /// </summary>
        public int FontSize_BY = 0;
        public int FontSize_SQ = 0;
    }

    /// <summary>
    /// How the MS1 spectrum and its chromatogram are drawn.
    /// </summary>
    public class Display_Detail_Help_MS1
    {
        /// <summary>
        /// MS1 scans taken for a chromatogram before (counting the selected one) and after the
        /// selected scan.
        /// </summary>
        public static int Start_Scan = 20;
        public static int End_Scan = 20;
        /// <summary>
        /// Line thickness of the MS1 peaks.
        /// </summary>
        public double peak_size = 1;
    }
}
