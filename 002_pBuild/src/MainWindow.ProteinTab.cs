/*
 * Drives the protein view. A selection change refreshes the count and calls display_protein. That
 * method resolves the selected protein from the list or group tab into selected_protein and
 * rebuilds its fragments and coverage text. It then draws the sequence and a legend of
 * modifications. Each legend row carries a context menu: one item filters the PSM table to that
 * modification, the other copies its name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace pBuild
{
    public partial class MainWindow : Window
    {
        private void protein_txt_sizeChd(object sender, SizeChangedEventArgs e)
        {
        }
        private void protein_sch(object sender, SelectionChangedEventArgs e)
        {
            // Shows how many proteins are selected in the list.
            selected_size.Text = protein_data.SelectedItems.Count.ToString();
            display_protein();
        }
        public void display_protein()
        {
            // Tab index 0 is the plain protein list; any other index reads the protein from the
            // selected group.
            if (protein_control.SelectedIndex == 0)
            {
                selected_protein = protein_data.SelectedItem as Protein;
            }
            else
            {
                var selected_group = protein_group_data.SelectedItem as Protein_Group;
                selected_protein = selected_group == null ? null : selected_group.Protein;
            }
            // With no selection it returns without clearing what was drawn before.
            if (selected_protein == null)
            {
                return;
            }
            int alphabet_num = protein_panel.pddh.alphabet_num_per_row;
            // Fragments are recomputed on each display, using the panel's letters per row.
            selected_protein.fragments = Protein_Help.split(selected_protein, psms, alphabet_num);
            // Formats the coverage as a percentage with one decimal, so 0.4567 shows as about
            // 45.7%.
            protein_coverage_tb.Text = selected_protein.Coverage.ToString("P1");
            double font_size_protein = 15;
            double font_size_modification = 12;
            // The protein font size is passed by ref, so display_protein_Sq may change it.
            display_protein_Sq(selected_protein, alphabet_num, ref font_size_protein);
            display_protein_modification_canvas(font_size_modification);
        }
        private void display_protein_modification_canvas(double font_size)
        {
            // Clears the grid first so legend rows do not pile up across selections.
            protein_SQ_cavas_grid.RowDefinitions.Clear();
            protein_SQ_cavas_grid.Children.Clear();
            var modifications = selected_protein.modification;
            for (int i = 0; i < modifications.Count; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                protein_SQ_cavas_grid.RowDefinitions.Add(rd);
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                Grid.SetRow(sp, protein_SQ_cavas_grid.RowDefinitions.Count - 1);
                protein_SQ_cavas_grid.Children.Add(sp);
                // The swatch and the text share a color chosen by the modification's index.
                Color c = Display_Help.get_brush_color(i);
                Rectangle rect = new Rectangle();
                rect.Fill = new SolidColorBrush(c);
                rect.Height = font_size;
                rect.Width = font_size;
                rect.Margin = new Thickness(5);
                sp.Children.Add(rect);
                Border border = new Border();
                border.BorderBrush = new SolidColorBrush(Colors.Blue);
                // Zero thickness, so this border only wraps the text and draws nothing.
                border.BorderThickness = new Thickness(0);
                sp.Children.Add(border);
                TextBlock tb = new TextBlock();
                tb.Text = modifications[i].modification;
                tb.Text += ": " + modifications[i].mod_count;
                tb.FontSize = font_size;
                tb.Foreground = new SolidColorBrush(c);
                tb.VerticalAlignment = VerticalAlignment.Center;
                ContextMenu cm = new ContextMenu();
                MenuItem show_spectra = new MenuItem();
                show_spectra.Header = "Show Spectra";
                show_spectra.Click += (s, e) =>
                {
                    // The modification name is read back as the text before the first colon of
                    // "name: count".
                    string mod = tb.Text;
                    int idx = mod.IndexOf(':');
                    string mod_str = mod.Substring(0, idx);
                    ObservableCollection<PSM> mod_psms = new ObservableCollection<PSM>();
                    for (int j = 0; j < selected_protein.psm_index.Count; j++)
                    {
                        // Keeps only this protein's PSMs whose Mod_sites contains the name.
                        if (psms[selected_protein.psm_index[j]].Mod_sites.Contains(mod_str))
                        {
                            mod_psms.Add(psms[selected_protein.psm_index[j]]);
                        }
                    }
                    // Replaces the PSM table's source and count, then switches to summary tab 1.
                    display_psms = mod_psms;
                    data.ItemsSource = display_psms;
                    display_size.Text = display_psms.Count().ToString();
                    summary_tab.SelectedIndex = 1;
                };
                cm.Items.Add(show_spectra);

                MenuItem copy_modification = new MenuItem();
                copy_modification.Header = "Copy Modification";
                copy_modification.Click += (s, e) =>
                {
                    string mod = tb.Text;
                    int idx = mod.IndexOf(':');
                    string mod_str = mod.Substring(0, idx);
                    // Copies just the name, without the count.
                    copyToClipboard(mod_str);
                };
                cm.Items.Add(copy_modification);
                tb.ContextMenu = cm;
                border.Child = tb;
            }
        }
    }
}
