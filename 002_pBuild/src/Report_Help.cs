/*
 * Builds a Word report for the open task and lists its PSMs, then opens it. report_word does
 * nothing without a task. It picks a time-stamped file in the task's result folder and passes the
 * main window's PSMs, task kind, protein count and summary to write_report. write_report first
 * turns everything into rows of strings. heading and table then turn those rows into Open XML
 * paragraphs and tables in one document body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace pBuild.Report
{
    /// <summary>
    /// The Word report of the open task: its summary and its PSMs, written as a .docx where the
    /// other exports go, then opened.
    /// </summary>
    public class Report_Help
    {
        private MainWindow mainW = null;

        public Report_Help(MainWindow mainW)
        {
            this.mainW = mainW;
        }

        public void report_word()
        {
            // Without an open task there is nothing to report, so no file is made or opened.
            if (mainW.task == null)
            {
                return;
            }
            string folder = mainW.task.folder_result_path + File_Help.pBuild_tmp_file;
            // CreateDirectory does nothing when the folder already exists, so later reports reuse
            // it.
            Directory.CreateDirectory(folder);
            // The time stamp, to the second, gives each report its own file name.
            string file = Path.Combine(folder, "report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".docx");
            int protein_number = mainW.protein_panel == null ? 0 : mainW.protein_panel.identification_proteins.Count;
            write_report(file, mainW.task, mainW.task_flag, mainW.psms, protein_number, mainW.summary_result_information);
            // With UseShellExecute the .docx opens in whatever program the system links to that
            // file type.
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }

        /// <summary>
        /// The summary counts the target PSMs, their peptides (sequence and modifications) and
        /// sequences, the decoy PSMs and the proteins; the PSM table has the columns of the text
        /// export for the task's kind.
        /// </summary>
        public static void write_report(string file, Task task, string task_flag, IList<PSM> psms, int protein_number, Summary_Result_Information summary)
        {
            // Only targets feed the counts below, but the PSM table further down is built from
            // every PSM, decoys included.
            List<PSM> targets = psms.Where(p => p.Is_target_flag).ToList();
            List<string[]> rows = new List<string[]>();
            rows.Add(new string[] { "Task", task.folder_path });
            // fdr_value is a fraction, so 0.01 prints as 1%.
            rows.Add(new string[] { "FDR", (Config_Help.fdr_value * 100) + "%" });
            rows.Add(new string[] { "PSMs", targets.Count.ToString() });
            rows.Add(new string[] { "Decoy PSMs", (psms.Count - targets.Count).ToString() });
            // A peptide is a sequence joined by '|' to its Mod_sites. Two PSMs of the same
            // sequence, one unmodified and one modified, count as 2 peptides but 1 sequence.
            rows.Add(new string[] { "Peptides", targets.Select(p => p.Sq + "|" + p.Mod_sites).Distinct().Count().ToString() });
            rows.Add(new string[] { "Sequences", targets.Select(p => p.Sq).Distinct().Count().ToString() });
            rows.Add(new string[] { "Proteins", protein_number.ToString() });
            if (summary != null)
            {
                rows.Add(new string[] { "Specific", summary.Specific.ToString() });
                rows.Add(new string[] { "N-term specific", summary.N_term_specific.ToString() });
                rows.Add(new string[] { "C-term specific", summary.C_term_specific.ToString() });
                rows.Add(new string[] { "Non-specific", summary.Non_specific.ToString() });
                // The ratio rows appear only when a summary exists and the task has ratios.
                if (task.has_ratio)
                {
                    rows.Add(new string[] { "Ratio mean", summary.Mean.ToString() });
                    rows.Add(new string[] { "Ratio median", summary.Median.ToString() });
                    rows.Add(new string[] { "Ratio standard deviation", summary.Standard_Deviation.ToString() });
                }
            }

            bool novo = task_flag == "pNovo";
            // The task kind picks the header and each row's format together, pNovo first, so the
            // columns line up. Split('\t') then makes one cell per field.
            string header = novo ? PSM.ToHeaderNovo() : task.has_ratio ? PSM.ToHeaderWithRatio() : PSM.ToHeaderNoRatio();
            List<string[]> psm_rows = new List<string[]>() { header.Split('\t') };
            psm_rows.AddRange(psms.Select(p => (novo ? p.ToStringNovo() : task.has_ratio ? p.ToStringWithRatio() : p.ToStringNoRatio()).Split('\t')));

            // Leaving the using block saves and closes the package, so the main part must be set
            // inside it.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                Body body = new Body();
                body.Append(heading("pBuild Report"));
                // This line is the time of writing, in the current culture's format.
                body.Append(new Paragraph(new Run(new Text(DateTime.Now.ToString()))));
                body.Append(heading("Summary"));
                body.Append(table(rows, false));
                body.Append(heading("PSMs"));
                body.Append(table(psm_rows, true));
                doc.AddMainDocumentPart().Document = new Document(body);
            }
        }

        private static Paragraph heading(string text)
        {
            // Word font sizes are in half-points, so 28 here is 14 pt, and 14 in the PSM table is
            // 7 pt.
            return new Paragraph(new Run(new RunProperties(new Bold(), new FontSize { Val = "28" }), new Text(text)));
        }

        /// <summary>
        /// A bordered table of rows; with has_header the first row is bold, in small print.
        /// </summary>
        private static Table table(List<string[]> rows, bool has_header)
        {
            // Border sizes are in eighths of a point, so 4 draws a half-point line on every edge
            // and between all cells.
            Table table = new Table(new TableProperties(new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4 }, new BottomBorder { Val = BorderValues.Single, Size = 4 },
                new LeftBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })));
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = new TableRow();
                foreach (string value in rows[i])
                {
                    RunProperties properties = new RunProperties();
                    // In the PSM table every cell is small print and only the header row is bold;
                    // the summary table keeps the default text.
                    if (has_header && i == 0)
                    {
                        properties.Append(new Bold());
                    }
                    if (has_header)
                    {
                        properties.Append(new FontSize { Val = "14" });
                    }
                    // A PSM given no specificity (pLink, MGF) writes the char 0, which XML cannot hold.
                    row.Append(new TableCell(new Paragraph(new Run(properties, new Text(new string(value.Where(XmlConvert.IsXmlChar).ToArray()))))));
                }
                table.Append(row);
            }
            return table;
        }
    }
}
