using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The labelled fragment pairs of the selected PSM (PSM_Help.Match2): one row per fragment with
    /// its ion name, the m/z and intensity of each channel, and each channel's ratio to the first.
    /// </summary>
    public partial class Display_ms2_ratio_table : Window
    {
        public Display_ms2_ratio_table(MainWindow mainW, List<List<PEAK>> pairPeaks, List<string> annotations)
        {
            InitializeComponent();
            if (mainW.selected_psm != null)
            {
                this.Title = "Ratio Pairs - " + mainW.selected_psm.Title;
            }
            DataTable table = new DataTable();
            table.Columns.Add("Ion");
            for (int k = 0; k < pairPeaks.Count; k++)
            {
                table.Columns.Add("Channel " + (k + 1) + " mz", typeof(double));
                table.Columns.Add("Channel " + (k + 1) + " Intensity", typeof(double));
            }
            for (int k = 1; k < pairPeaks.Count; k++)
            {
                table.Columns.Add("Ratio " + (k + 1) + " to 1", typeof(double));
            }
            int rows = pairPeaks.Count == 0 ? 0 : pairPeaks[0].Count;
            for (int j = 0; j < rows; j++)
            {
                DataRow row = table.NewRow();
                row[0] = j < annotations.Count ? annotations[j] : "";
                for (int k = 0; k < pairPeaks.Count; k++)
                {
                    row[1 + 2 * k] = pairPeaks[k][j].Mass;
                    row[2 + 2 * k] = pairPeaks[k][j].Intensity;
                    // A fragment whose first channel is missing has no ratio.
                    if (k > 0 && pairPeaks[0][j].Intensity != 0)
                    {
                        row[2 * pairPeaks.Count + k] = pairPeaks[k][j].Intensity / pairPeaks[0][j].Intensity;
                    }
                }
                table.Rows.Add(row);
            }
            pair_data.ItemsSource = table.DefaultView;
        }
    }
}
