using OxyPlot;

namespace pBuild
{
    /// <summary>
    /// Lays the MS2 spectrum out again for the current plot size and zoom: the peptide ladder and
    /// the font sizes. The window makes a new one with the current sizes at every change.
    /// </summary>
    public class MS2_Help
    {
        private PlotModel model;
        private Display_Help dis_help;
        private double scale_width;
        private double scale_height;
        private double width;
        private double height;

        /// <summary>
        /// scale_width and scale_height are the ladder sizes of Ladder_Help, width and height those
        /// of the spectrum panel.
        /// </summary>
        public MS2_Help(PlotModel model, Display_Help dis_help, double scale_width, double scale_height, double width, double height, MainWindow mainW)
        {
            this.model = model;
            this.dis_help = dis_help;
            this.scale_width = scale_width;
            this.scale_height = scale_height;
            this.width = width;
            this.height = height;
        }

        public void window_sizeChg_Or_ZoomPan()
        {
            if (model == null || dis_help == null)
            {
                return;
            }
            dis_help.draw_ladder(model, scale_width, scale_height, width, height);
            model.InvalidatePlot(false);
        }
    }
}
