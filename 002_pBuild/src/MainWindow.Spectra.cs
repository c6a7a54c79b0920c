/*
 * Loads MS2 spectra from binary pf2 files and pairs them with peptides built from a PSM, then
 * drives the MS2 plot. A PSM title is split on '.' and ' ' into filename, scan number, charge and
 * an optional precursor index. The filename picks a scan-offset table through title_hash and
 * ms2_scan_hash, and read_peaks seeks to that scan's offset to read its peaks, precursor mass and
 * charge. get_spectra and parse_PSM share this path. display_one_psm_ms2 uses it for pFind tasks
 * and an in-memory spectra list for pNovo, then rebuilds the display helpers and redoes the plot
 * layout on every axis change.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Petzold.Media3D;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Windows.Media.Animation;
using OxyPlot.Wpf;
using System.Windows.Interop;
using System.Windows.Threading;

namespace pBuild
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region functions

        #region read spectra
        /// <summary>
        /// Reads one scan record laid out as two ints (the second is the peak count), then that
        /// many pairs of double m/z and intensity, then an int precursor count, then pairs of
        /// double mass and int charge. Peaks are appended to the caller's collection, which is not
        /// cleared first. Returns the largest raw intensity, or 0 when the file is missing or
        /// pre_num is out of range.
        /// </summary>
        public double read_peaks(string path, Hashtable scan_hash, int scan_num, int pre_num, ref ObservableCollection<PEAK> peaks, ref double pep_mass, ref int charge)
        {
            if (!File.Exists(path))
            {
                return 0.0;
            }
            using FileStream fs = new FileStream(path, FileMode.Open);
            if (fs == null)
            {
                return 0.0;
            }
            using BinaryReader br = new BinaryReader(fs);
            // Convert.ToInt64 turns a missing key (null) into 0, so an unknown scan seeks to the
            // start of the file.
            long pos = Convert.ToInt64(scan_hash[scan_num]);
            fs.Seek(pos, SeekOrigin.Begin);
            // n1 is read only to step past it to the peak count.
            int n1 = br.ReadInt32();
            int n2 = br.ReadInt32();
            double max_int = 0;
            for (int j = 0; j < n2; j++)
            {
                double mz = br.ReadDouble();
                double inte = br.ReadDouble();
                if (inte > max_int)
                {
                    max_int = inte;
                }
                peaks.Add(new PEAK(mz, inte, 0, false));
            }
            // Scales intensities to percent of the largest, e.g. raw 50 and 200 become 25 and 100.
            for (int j = 0; j < peaks.Count; j++)
            {
                peaks[j].Intensity = 100.0 * peaks[j].Intensity / max_int;
            }
            int pre = br.ReadInt32();
            // pre_num is zero-based, so it must be below the stored count. On this early return
            // the peaks are already added and scaled.
            if (pre_num >= pre)
            {
                br.Close();
                fs.Close();
                return 0.0;
            }
            // Reads pre_num+1 pairs and keeps only the last, so pre_num 2 leaves the third pair in
            // pep_mass and charge.
            for (int j = 0; j <= pre_num; j++)
            {
                pep_mass = br.ReadDouble();
                charge = br.ReadInt32();
            }
            br.Close();
            fs.Close();
            return max_int;
        }
        #endregion

        #region get peptide/spectra by psm.title
        /// <summary>
        /// Returns the edited peptide when one exists. Otherwise it builds one from the selected
        /// PSM's sequence, mod sites and Pep_flag, and get_modSites fills in the theoretical mass
        /// through the ref argument.
        /// </summary>
        private Peptide get_peptide()
        {
            if (selected_psm == null)
            {
                return null;
            }
            if (new_peptide != null)        // after modifacation, new_pep is not null
            {
                return new_peptide;
            }
            Peptide pep = new Peptide(selected_psm.Sq);
            double pepmass_theory = 0;
            pep.Mods = Modification.get_modSites(selected_psm.Sq, selected_psm.Mod_sites, int.Parse(selected_psm.Pep_flag), ref pepmass_theory);
            pep.Pepmass = pepmass_theory;
            pep.Tag_Flag = int.Parse(selected_psm.Pep_flag);
            return pep;
        }
        private Spectra get_spectra()
        {
            ObservableCollection<PEAK> spec_peaks = new ObservableCollection<PEAK>();
            double pep_mass = 0.0;
            if (selected_psm == null)
            {
                return null;
            }
            string title = selected_psm.Title;
            // For a title like "f.100.100.2.1.dta" the parts are f, 100, 100, 2, 1, dta: index 1
            // is the scan, 3 is the charge and 4 is the precursor index unless it is "dta".
            string[] parts = title.Split(new char[2] { '.', ' ' });
            string filename = parts[0];
            int scan_num = Int32.Parse(parts[1]);
            // This charge is overwritten by read_peaks whenever a precursor pair is read.
            int charge = Int32.Parse(parts[3]);
            int pre_num = 0;
            if (parts.Length > 4 && parts[4] != "dta") Int32.TryParse(parts[4], out pre_num);
            string path = task.get_pf2_path(filename);
            int scan_index = 0;
            // An unknown filename falls back to the first scan table.
            if (title_hash[filename] != null) scan_index = (int)title_hash[filename];       // use index in ms2_scan_hash
            double max_intensity = read_peaks(path, ms2_scan_hash[scan_index], scan_num, pre_num, ref spec_peaks, ref pep_mass, ref charge);      //read .pf2 file
            return new Spectra(title, charge, pep_mass, spec_peaks, max_intensity);
        }
        private void display_one_psm_ms2()
        {
            if (task_flag != "pFind" && task_flag != "pNovo")      // pNovo/pfind
            {
                return;
            }
            Spectra one_spectra = null;
            if (task_flag == "pFind")
            {
                one_spectra = get_spectra();
            }
            else
            {
                // pNovo spectra are already in memory, looked up by title through spectra_hash.
                one_spectra = spectra[(int)spectra_hash[selected_psm.Title]];
            }
            Peptide one_pep = new Peptide(selected_psm.Sq);
            double pepmass_theory = 0;
            one_pep.Mods = Modification.get_modSites(selected_psm.Sq, selected_psm.Mod_sites, int.Parse(selected_psm.Pep_flag), ref pepmass_theory);
            one_pep.Pepmass = pepmass_theory;
            psm_help.Switch_PSM_Help(one_spectra, one_pep);
            psm_help.Pep.Tag_Flag = int.Parse(selected_psm.Pep_flag);
            // The new Display_Help keeps the previous helper's ddh and ddhms1.
            dis_help = new Display_Help(psm_help, dis_help.ddh, dis_help.ddhms1);
            Model2 = dis_help.display_ms2(1);
            MS2_Help h = new MS2_Help(Model2, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, frame_right.ActualWidth, display_tab.ActualHeight, this);
            // Resets zoom on axes 1 and 3 so the new spectrum starts unzoomed.
            Model2.Axes[1].Reset();
            Model2.Axes[3].Reset();


            // On each change to axis 1, MS2_Help is rebuilt with the current window sizes so the
            // overlay follows zoom and pan.
            Model2.Axes[1].AxisChanged += (s, er) =>
            {
                h = new MS2_Help(Model2, dis_help, Ladder_Help.Scale_Width, Ladder_Help.Scale_Height, frame_right.ActualWidth, display_tab.ActualHeight, this);
                h.window_sizeChg_Or_ZoomPan();
            };
            this.DataContext = this;
            Model2.InvalidatePlot(true);
            if (selected_psm != null)
            {
                h.window_sizeChg_Or_ZoomPan();
            }
        }
        #endregion

        #region update generalinfo
        private void update_ms1_mz_tbx()
        {
            // The third box shows the mass only when the first PSM has a nonzero Ratio2, and
            // otherwise shows a zero placeholder.
            ms1_mz1_txt.Text = selected_ms1.Pepmass_theory.ToString("F5");
            ms1_mz2_txt.Text = selected_ms1.Pepmass_theory.ToString("F5");
            if (all_psms.Count == 0)
            {
                return;
            }
            if (all_psms[0].Ratio2 != 0)
            {
                ms1_mz3_txt.Text = selected_ms1.Pepmass_theory.ToString("F5");
            }
            else
            {
                ms1_mz3_txt.Text = "0.00000Th/0.00ppm";
            }
        }
        #endregion

        #region parse PSM
        /// <summary>
        /// Works like get_spectra plus the peptide build, but for any PSM, and returns both results
        /// through the ref parameters. A null PSM leaves spec and pep untouched.
        /// </summary>
        public void parse_PSM(PSM psm, ref Spectra spec, ref Peptide pep)
        {
            ObservableCollection<PEAK> spec_peaks = new ObservableCollection<PEAK>();
            double pep_mass = 0.0;
            if (psm == null)
            {
                return;
            }
            string title = psm.Title;
            string[] parts = title.Split(new char[2] { '.', ' ' });
            string filename = parts[0];
            int scan_num = Int32.Parse(parts[1]);
            int charge = Int32.Parse(parts[3]);
            int pre_num = 0;
            if (parts.Length > 4 && parts[4] != "dta") Int32.TryParse(parts[4], out pre_num);
            string path = task.get_pf2_path(filename);
            int scan_index = 0;
            if (title_hash[filename] != null) scan_index = (int)title_hash[filename];       // use index in ms2_scan_hash
            double max_intensity = read_peaks(path, ms2_scan_hash[scan_index], scan_num, pre_num, ref spec_peaks, ref pep_mass, ref charge);      //read .pf2 file
            pep = new Peptide(psm.Sq);
            double pepmass_theory = 0;
            pep.Mods = Modification.get_modSites(psm.Sq, psm.Mod_sites, int.Parse(psm.Pep_flag), ref pepmass_theory);
            pep.Pepmass = pepmass_theory;
            pep.Tag_Flag = int.Parse(psm.Pep_flag);
            spec = new Spectra(title, charge, pep_mass, spec_peaks, max_intensity);
        }
        #endregion

        #endregion
    }
}
