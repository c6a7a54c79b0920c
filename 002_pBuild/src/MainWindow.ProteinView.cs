/*
 * Builds the protein sequence panel and handles the window's background loading, filtering and FDR
 * tasks. display_protein_Sq fills protein_SQ_grid row by row: a header, a ruler, then for each
 * fragment a sequence line, one line per interval layer and a closing ruler. The click handlers
 * find a line's Grid row from its index in Children. Clicks on intervals and modified residues
 * change Border thickness in protein_SQ_grid and protein_SQ_cavas_grid, and right clicks build
 * context menus that fill the peptide or protein tables. The BackgroundWorker handlers report
 * progress text, restart a cancelled import, and reinitialise the selected tab when work finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Globalization;
using System.Web;
using System.Diagnostics;
using System.IO.Compression;

namespace pBuild
{
    /// <summary> Description of MainWindow.</summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Protein Scene
        #region Protein Widget

        /// <summary>
        /// Redraws the sequence view for protein and returns through font_size the size that fits
        /// num + 20 Courier New characters across the grid's current width. After the two leading
        /// rows, each fragment takes Max_layer + 2 rows (sequence line, layer lines, ruler), and
        /// the selection handler below steps between fragments by that count. Any exception, such
        /// as an interval or modification site outside Sq, is caught and shown in a message box,
        /// and rows already added stay in the grid.
        /// </summary>
        private void display_protein_Sq(Protein protein,int num, ref double font_size)
        {
            try
            {
                string Sq = protein.SQ;
                List<Protein_Fragment> fragments = protein.fragments;
                // Adds 20 to the character count, so the computed font is smaller than one that
                // would fit exactly num characters.
                num += 20;
                #region clear protein_SQ
                // Both collections are cleared together so Children and RowDefinitions stay in
                // step: every row added below gets exactly one child, which makes Children[n] the
                // panel of row n.
                protein_SQ_grid.RowDefinitions.Clear();
                protein_SQ_grid.Children.Clear();
                double width = protein_SQ_grid.ActualWidth;
                #endregion

                #region Automatically set font_size
                // Measures one Courier New glyph at size 10; in a monospace font every character
                // has this width, and the width scales linearly with font size.
                FormattedText FormattedText_font_test = new FormattedText("A", new CultureInfo("en-us"),
                    FlowDirection.LeftToRight, new Typeface("Courier New"), 10, Brushes.Black);
                double font_test_width = FormattedText_font_test.WidthIncludingTrailingWhitespace;
                // Solves for the size at which num characters fill the grid. Example: width 900,
                // glyph width 6 at size 10 and num 55 (now 75) give 10*900/(6*75) = 20. font_size0
                // is also captured by the modification click handler as a row height when
                // scrolling.
                double font_size0 = 10 * width / (font_test_width * num);
                font_size = font_size0;
                #endregion
                #region Adding Console Display
                RowDefinition rowdef = new RowDefinition();
                rowdef.Height = GridLength.Auto;
                protein_SQ_grid.RowDefinitions.Add(rowdef);
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                Grid.SetRow(sp, protein_SQ_grid.RowDefinitions.Count - 1);
                protein_SQ_grid.Children.Add(sp);
                TextBlock pAC = new TextBlock();
                // The header text comes from the selected_protein field.
                pAC.Text = ">" + selected_protein.AC;
                // Two points smaller than the sequence text.
                pAC.FontSize = font_size - 2;
                pAC.FontWeight = FontWeights.Bold;
                pAC.Foreground = new SolidColorBrush(Colors.Black);
                sp.Children.Add(pAC);
                #endregion
                #region Adding Ruler
                RowDefinition rowdefruler = new RowDefinition();
                // This ruler row keeps the default row height, unlike the Auto rows around it.
                protein_SQ_grid.RowDefinitions.Add(rowdefruler);
                StackPanel spruler = new StackPanel();
                spruler.Orientation = Orientation.Horizontal;
                Grid.SetRow(spruler, protein_SQ_grid.RowDefinitions.Count - 1);
                protein_SQ_grid.Children.Add(spruler);
                Canvas canvas_ruler = new Canvas();
                canvas_ruler.Height = 10;
                // The canvas and its line span the grid width as measured when this method runs.
                canvas_ruler.Width = protein_SQ_grid.ActualWidth;
                Line line = new Line();
                line.X1 = 0;
                line.Y1 = 5;
                line.X2 = canvas_ruler.Width;
                line.Y2 = 5;
                line.StrokeThickness = 1;
                line.Stroke = new SolidColorBrush(Colors.Black);
                canvas_ruler.Children.Add(line);
                spruler.Children.Add(canvas_ruler);
                #endregion

                // One pass per fragment. The two handler variables are reset here, so each
                // fragment gets its own shared instances, and fragement_text_cm captures this
                // fragment's layer_interval.
                for (int i = 0; i < fragments.Count; i++)
                {
                    MouseButtonEventHandler clear_modification_highlight = null;
                    MouseButtonEventHandler fragement_text_cm = null;
                    #region Fragment Display
                    RowDefinition fragment_row = new RowDefinition();
                    fragment_row.Height = GridLength.Auto;
                    protein_SQ_grid.RowDefinitions.Add(fragment_row);
                    StackPanel fragment_line = new StackPanel();
                    fragment_line.Orientation = Orientation.Horizontal;
                    Grid.SetRow(fragment_line, protein_SQ_grid.RowDefinitions.Count - 1);
                    protein_SQ_grid.Children.Add(fragment_line);
                    #region Interval classification
                    // Groups the fragment's intervals by layer_number. Layers run from 1 to
                    // Max_layer and slot 0 stays null, so a layer_number of 0 or above Max_layer
                    // throws and ends the whole redraw through the catch. Within a layer,
                    // intervals keep their list order, and the drawing loop expects that order to
                    // be ascending Start.
                    List<Interval>[] layer_interval = new List<Interval>[fragments[i].Max_layer + 1];
                    for (int j = 1; j <= fragments[i].Max_layer; j++)
                    {
                        layer_interval[j] = new List<Interval>();
                    }
                    for (int j = 0; j < fragments[i].intervals.Count; j++)
                    {
                        layer_interval[fragments[i].intervals[j].layer_number].Add(fragments[i].intervals[j]);
                    }
                    #endregion
                    #region start_number
                    TextBlock fragment_start = new TextBlock();
                    fragment_start.Width = 60;
                    fragment_start.TextAlignment = TextAlignment.Left;
                    fragment_start.VerticalAlignment = VerticalAlignment.Center;
                    // Positions are stored 0-based and shown 1-based, so Start 0 displays as [1].
                    fragment_start.Text = "[" + (fragments[i].Start + 1).ToString() + "]";
                    fragment_start.FontSize = 12;
                    fragment_start.Foreground = new SolidColorBrush(Colors.Green);
                    fragment_line.Children.Add(fragment_start);
                    #endregion
                    #region fragment text
                    TextBlock fragment_text = new TextBlock();
                    // Shows Sq from Start through End inclusive, hence the +1 in the length.
                    // Example: Start 10 and End 69 give 60 characters.
                    fragment_text.Text = Sq.Substring(fragments[i].Start, fragments[i].End - fragments[i].Start + 1);
                    fragment_text.Foreground = new SolidColorBrush(Colors.Black);
                    fragment_text.FontFamily = new FontFamily("Courier New");
                    fragment_text.FontSize = font_size;
                    fragment_line.Children.Add(fragment_text);
                    #endregion
                    #region start end number
                    TextBlock fragment_end = new TextBlock();
                    fragment_end.Width = fragment_start.Width;
                    fragment_end.TextAlignment = TextAlignment.Right;
                    fragment_end.VerticalAlignment = VerticalAlignment.Center;
                    fragment_end.Text = "[" + (fragments[i].End + 1).ToString() + "]";
                    fragment_end.FontSize = fragment_start.FontSize;
                    fragment_end.Foreground = new SolidColorBrush(Colors.Green);
                    fragment_line.Children.Add(fragment_end);
                    #endregion
                    // Each layer becomes one row. Intervals are drawn under the matching residues
                    // of the sequence line above, with gaps padded by spaces in the same monospace
                    // font.
                    for (int j = 1; j <= fragments[i].Max_layer; j++)
                    {
                        #region layer line
                        RowDefinition layer_row = new RowDefinition();
                        layer_row.Height = GridLength.Auto;
                        protein_SQ_grid.RowDefinitions.Add(layer_row);
                        StackPanel layer_line = new StackPanel();
                        layer_line.Orientation = Orientation.Horizontal;
                        Grid.SetRow(layer_line, protein_SQ_grid.RowDefinitions.Count - 1);
                        #region Fragment start number
                        // Empty block with the same 60 px width as the start label. This makes
                        // child 0 of every layer line a spacer, lines the first residue up with
                        // fragment_text, and means an interval at the fragment start is
                        // Children[1], which the selection handler relies on.
                        TextBlock layer_start = new TextBlock();
                        layer_start.Width = fragment_start.Width;
                        layer_start.TextAlignment = TextAlignment.Left;
                        layer_start.VerticalAlignment = VerticalAlignment.Center;
                        layer_start.Text = "";
                        layer_start.Foreground = new SolidColorBrush(Colors.Green);
                        layer_line.Children.Add(layer_start);
                        #endregion
                        #region interval find
                        // Absolute sequence position reached so far on this layer line.
                        int point = fragments[i].Start;
                        // Added right after its RowDefinition, so its index in Children equals its
                        // row.
                        protein_SQ_grid.Children.Add(layer_line);
                        for (int k = 0; k < layer_interval[j].Count; k++)
                        {
                            #region Sq text
                            string text = "";
                            // Adds one space per skipped residue. Example: point 100 and interval
                            // Start 104 give four spaces. If intervals overlap or are out of
                            // order, the loop adds nothing.
                            for (int l = point; l < layer_interval[j][k].Start; l++)
                            {
                                text += " ";
                            }
                            TextBlock sq_text = new TextBlock();
                            sq_text.Text = text;
                            sq_text.Foreground = new SolidColorBrush(Colors.Black);
                            sq_text.FontFamily = new FontFamily("Courier New");
                            sq_text.FontSize = font_size;
                            // Empty padding is not added, so an interval that starts exactly at
                            // point sits directly after the previous child.
                            if(text!="")
                                layer_line.Children.Add(sq_text);
                            #endregion
                            #region identification_text
                            // The border starts at thickness 0; the selection handler widens it to
                            // 1 to mark the chosen interval. Its position in layer_line is
                            // recorded in the tooltip below.
                            Border ident_border = new Border();
                            layer_line.Children.Add(ident_border);
                            ident_border.BorderBrush = new SolidColorBrush(Colors.Blue);
                            ident_border.BorderThickness = new Thickness(0);
                            TextBlock layer_text = new TextBlock();
                            List<Protein_Modification> modifications = layer_interval[j][k].modification;
                            int last_mod_site = layer_interval[j][k].Start;
                            // Splits the interval text around each modified residue. Example:
                            // interval 10..15 with sites 12 and 14 gives plain 10..11, bold 12,
                            // plain 13 and bold 14, then run3 covers 15..15. Sites are absolute
                            // indices and must be ascending and inside the interval; otherwise
                            // Substring gets a negative length and throws.
                            for (int l = 0; l < modifications.Count; l++)
                            {
                                Run run1 = new Run(Sq.Substring(last_mod_site, modifications[l].mod_site - last_mod_site));
                                run1.Foreground = new SolidColorBrush(Colors.Blue);
                                run1.FontFamily = new FontFamily("Courier New");
                                run1.FontSize = font_size;
                                // Created once per fragment and attached to every plain run, so a
                                // click on unmodified residues clears the highlights in
                                // protein_SQ_cavas_grid.
                                if (clear_modification_highlight == null)
                                {
                                    clear_modification_highlight = (s, e) =>
                                    {
                                        var z = new Thickness(0);
                                        // Expects each row of protein_SQ_cavas_grid to hold a
                                        // StackPanel whose second child is a Border; only borders
                                        // that are not already 0 are reset.
                                        for (int n = 0; n < protein_SQ_cavas_grid.RowDefinitions.Count; n++)
                                        {
                                            StackPanel protein_ss_line = protein_SQ_cavas_grid.Children[n] as StackPanel;
                                            Border protein_ss_border = protein_ss_line.Children[1] as Border;
                                            if (protein_ss_border.BorderThickness != z)
                                                protein_ss_border.BorderThickness = new Thickness(0);
                                        }
                                    };
                                }
                                run1.MouseDown += clear_modification_highlight;
                                // Empty runs are skipped, as when a modification sits on the
                                // interval's first residue or directly after another; the handler
                                // is attached either way.
                                if (run1.Text.Length != 0)
                                    layer_text.Inlines.Add(run1);
                                Run run2 = new Run(Sq.Substring(modifications[l].mod_site, 1));
                                // The hidden tooltip stores mod_index so the click handler can
                                // read it back as an int.
                                ToolTip tol = new ToolTip();
                                tol.Content = modifications[l].mod_index;
                                tol.Visibility = Visibility.Hidden;
                                run2.ToolTip = tol;
                                run2.Foreground = new SolidColorBrush(Display_Help.get_brush_color(modifications[l].mod_index));
                                run2.FontFamily = new FontFamily("Courier New");
                                run2.FontSize = font_size;
                                run2.FontWeight = FontWeights.Bold;
                                // Gives row mod_index of protein_SQ_cavas_grid a 3 px border,
                                // clears the others, and scrolls to font_size0 * index, treating
                                // each row as about one font size tall. Example: index 4 with
                                // font_size0 20 scrolls to offset 80.
                                run2.MouseDown += (s, e) =>
                                {
                                    ToolTip this_tool = run2.ToolTip as ToolTip;
                                    int modification_num = (int)this_tool.Content;
                                    for (int n = 0; n < protein_SQ_cavas_grid.RowDefinitions.Count; n++)
                                    {
                                        StackPanel protein_ss_line = protein_SQ_cavas_grid.Children[n] as StackPanel;
                                        Border protein_ss_border = protein_ss_line.Children[1] as Border;
                                        if (n != modification_num)
                                        {
                                            protein_ss_border.BorderThickness = new Thickness(0);
                                        }
                                        else
                                        {
                                            protein_ss_border.BorderThickness = new Thickness(3);
                                            protein_SQ_cavas_scroll.ScrollToVerticalOffset(font_size0 * n);
                                        }
                                    }
                                };
                                layer_text.Inlines.Add(run2);
                                // The next plain run starts just after the modified residue.
                                last_mod_site = modifications[l].mod_site + 1;
                            }
                            // Remainder from the last site through End; with no modifications this
                            // is the whole interval.
                            Run run3 = new Run(Sq.Substring(last_mod_site, layer_interval[j][k].End - last_mod_site + 1));
                            run3.Foreground = new SolidColorBrush(Colors.Blue);
                            run3.FontFamily = new FontFamily("Courier New");
                            run3.FontSize = font_size;
                            if (clear_modification_highlight == null)
                            {
                                clear_modification_highlight = (s, e) =>
                                {
                                    var z = new Thickness(0);
                                    for (int n = 0; n < protein_SQ_cavas_grid.RowDefinitions.Count; n++)
                                    {
                                        StackPanel protein_ss_line = protein_SQ_cavas_grid.Children[n] as StackPanel;
                                        Border protein_ss_border = protein_ss_line.Children[1] as Border;
                                        if (protein_ss_border.BorderThickness != z)
                                            protein_ss_border.BorderThickness = new Thickness(0);
                                    }
                                };
                            }
                            run3.MouseDown += clear_modification_highlight;
                            if (run3.Text.Length != 0)
                                layer_text.Inlines.Add(run3);
                            ident_border.Child = layer_text;
                            // Selection handler: reads the hidden position strings from its own
                            // tooltip, clears every Border in protein_SQ_grid, then outlines this
                            // interval and any continuation in a neighbouring fragment.
                            layer_text.MouseDown += (s, e) =>
                            {
                                StackPanel stack_info = layer_text.ToolTip as StackPanel;
                                TextBlock layer_index_block = stack_info.Children[2] as TextBlock;
                                TextBlock layer_row_block = stack_info.Children[3] as TextBlock;
                                TextBlock fragment_index_block = stack_info.Children[4] as TextBlock;
                                // Relies on Children[n] being the StackPanel of row n; ruler rows
                                // hold only a Canvas, so no Border is found there.
                                for (int n = 0; n < protein_SQ_grid.RowDefinitions.Count; n++)
                                {
                                    StackPanel protein_ss_line = protein_SQ_grid.Children[n] as StackPanel;
                                    for (int m = 0; m < protein_ss_line.Children.Count; m++)
                                    {
                                        if (protein_ss_line.Children[m] is Border)
                                        {
                                            Border protein_ss_border = protein_ss_line.Children[m] as Border;
                                            protein_ss_border.BorderThickness = new Thickness(0);
                                        }
                                    }
                                }
                                // Parses the "row:column" written when the interval was created.
                                // Example: "7:3" selects child 3 of the panel in row 7.
                                string[] format = layer_row_block.Text.Split(':');
                                int row = int.Parse(format[0]);
                                int column = int.Parse(format[1]);
                                StackPanel selected_line = protein_SQ_grid.Children[row] as StackPanel;
                                Border selected_border = selected_line.Children[column] as Border;
                                selected_border.BorderThickness = new Thickness(1);
                                format = layer_index_block.Text.Split(':');
                                // Looks the interval up in this fragment's layer_interval,
                                // captured by the closure, using the "layer:index" string.
                                Interval select_interval = layer_interval[int.Parse(format[0])][int.Parse(format[1])];
                                int fragment_index = int.Parse(fragment_index_block.Text);
                                int row0 = row;
                                // An interval that starts at its fragment's start may continue
                                // from the previous fragment. Subtracting the previous fragment's
                                // Max_layer + 2 lands on the same layer number there; that piece
                                // is outlined if the line ends in a Border and
                                // interval_previous_index is not -1.
                                if (select_interval.Start == fragments[fragment_index].Start && fragment_index > 0)
                                {
                                    row -= (fragments[fragment_index-1].Max_layer + 2);
                                    StackPanel protein_ss_stack_line = protein_SQ_grid.Children[row] as StackPanel;
                                    if (protein_ss_stack_line.Children[protein_ss_stack_line.Children.Count-1] is Border 
                                        &&select_interval.interval_previous_index!=-1)
                                    {
                                        Border protein_ss_border = protein_ss_stack_line.Children[protein_ss_stack_line.Children.Count - 1] as Border;
                                        protein_ss_border.BorderThickness = new Thickness(1);
                                    }
                                }
                                row = row0;
                                // Adding this fragment's Max_layer + 2 gives the same layer in the
                                // next fragment, where a continuing piece would be Children[1],
                                // right after the spacer. The bounds check stops this step on the
                                // last fragment.
                                row += (fragments[fragment_index].Max_layer + 2);
                                if (select_interval.End == fragments[fragment_index].End&&row<protein_SQ_grid.Children.Count)
                                {
                                    StackPanel protein_ss_stack_line = protein_SQ_grid.Children[row] as StackPanel;
                                    if (1 < protein_ss_stack_line.Children.Count 
                                        &&protein_ss_stack_line.Children[1] is Border 
                                        && select_interval.interval_next_index != -1)
                                    {
                                        Border protein_ss_border = protein_ss_stack_line.Children[1] as Border;
                                        protein_ss_border.BorderThickness = new Thickness(1);
                                    }
                                }
                            };
                            #endregion
                            #region Identification tool tip
                            // The tooltip also serves as storage. Children 0 and 1 are visible
                            // counts, while hidden children 2, 3 and 4 hold "layer:index",
                            // "row:column" and the fragment index, which the click and context
                            // menu handlers parse by position.
                            StackPanel identification_tool = new StackPanel();
                            TextBlock identification_count = new TextBlock();
                            identification_count.Text = "psms count: " + layer_interval[j][k].Count.ToString();
                            identification_tool.Children.Add(identification_count);
                            TextBlock proteins_count = new TextBlock();
                            // Takes the protein count from the interval's first PSM, so psms_index
                            // must not be empty.
                            proteins_count.Text = "proteins count: " + psms[layer_interval[j][k].psms_index[0]].Protein_index.Count.ToString();
                            identification_tool.Children.Add(proteins_count);
                            TextBlock layer_index_text_block = new TextBlock();
                            layer_index_text_block.Text = j.ToString() + ":" + k.ToString();
                            layer_index_text_block.Visibility = Visibility.Hidden;
                            identification_tool.Children.Add(layer_index_text_block);
                            TextBlock layer_row_text_block = new TextBlock();
                            // Read now, while layer_row is the last row and ident_border is the
                            // last child of layer_line, so this records the interval's exact
                            // position.
                            layer_row_text_block.Text = (protein_SQ_grid.RowDefinitions.Count - 1).ToString() + ":" + (layer_line.Children.Count - 1).ToString();
                            layer_row_text_block.Visibility = Visibility.Hidden;
                            identification_tool.Children.Add(layer_row_text_block);
                            TextBlock fragement_index_text_block = new TextBlock();
                            fragement_index_text_block.Text = i.ToString();
                            fragement_index_text_block.Visibility = Visibility.Hidden;
                            identification_tool.Children.Add(fragement_index_text_block);
                            layer_text.ToolTip = identification_tool;
                            #endregion
                            #region Identification text contextMenu
                            // Built once per fragment and shared by all of its interval blocks; it
                            // finds the clicked block through the sender.
                            if (fragement_text_cm == null)
                                fragement_text_cm = (s, e) =>
                                {
                                    // Left presses belong to the selection handler. On a right
                                    // press, a new ContextMenu for the clicked interval replaces
                                    // the block's previous one.
                                    if (e.LeftButton == MouseButtonState.Pressed)
                                        return;
                                    if (e.RightButton == MouseButtonState.Pressed)
                                    {
                                        TextBlock tb = s as TextBlock;
                                        StackPanel sp_inf = tb.ToolTip as StackPanel;
                                        TextBlock tb_lv = sp_inf.Children[2] as TextBlock;
                                        string[] format = tb_lv.Text.Split(':');
                                        // Same lookup as the selection handler, but through the
                                        // sender's tooltip, because this handler is shared by
                                        // every block in the fragment.
                                        Interval select_interval = layer_interval[int.Parse(format[0])][int.Parse(format[1])];
                                        List<int> psms_index = select_interval.psms_index;

                                        ContextMenu contextmenu = new ContextMenu();
                                        MenuItem show_protein_menu = new MenuItem();
                                        show_protein_menu.Header = "Show Protein";
                                        show_protein_menu.Click += (s_i, e_i) =>
                                        {
                                            // The accessions of the first PSM are split on '/'.
                                            // Any that are not among
                                            // protein_panel.identification_proteins are skipped,
                                            // and the protein table shows only those that are
                                            // found.
                                            string[] acs = psms[psms_index[0]].AC.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                                            ObservableCollection<Protein> show_proteins = new ObservableCollection<Protein>();
                                            for (int ix = 0; ix < acs.Length; ix++)
                                            {
                                                Protein found_protein = Protein.getProteinByAC(protein_panel.identification_proteins, acs[ix]);
                                                if (found_protein != null)
                                                    show_proteins.Add(found_protein);
                                            }
                                            protein_data.ItemsSource = show_proteins;
                                            display_size.Text = show_proteins.Count.ToString();
                                        };
                                        contextmenu.Items.Add(show_protein_menu);
                                        MenuItem show_spectra_menu = new MenuItem();
                                        show_spectra_menu.Header = "Show Spectra";
                                        show_spectra_menu.Click += (s_i, e_i) =>
                                        {
                                            // Lists every PSM of the interval, replaces
                                            // display_psms, and switches to tab 1, the tab that
                                            // initial_Peptide fills.
                                            ObservableCollection<PSM> show_psms = new ObservableCollection<PSM>();
                                            for (int ix = 0; ix < psms_index.Count; ix++)
                                            {
                                                show_psms.Add(psms[psms_index[ix]]);
                                            }
                                            display_psms = show_psms;
                                            data.ItemsSource = display_psms;
                                            display_size.Text = display_psms.Count().ToString();
                                            summary_tab.SelectedIndex = 1;
                                        };
                                        contextmenu.Items.Add(show_spectra_menu);
                                        MenuItem copy_menu = new MenuItem();
                                        copy_menu.Header = "Copy Sq";
                                        copy_menu.Click += (s_i, e_i) =>
                                        {
                                            // Copies the sequence of the interval's first PSM.
                                            copyToClipboard(psms[psms_index[0]].Sq);
                                        };
                                        contextmenu.Items.Add(copy_menu);
                                        tb.ContextMenu = contextmenu;
                                    }
                                };
                            layer_text.MouseDown+=fragement_text_cm;
                            #endregion
                            // Moves past the interval, so the next gap is measured from here.
                            point = layer_interval[j][k].End + 1;
                        }
                        string text_end = "";
                        // Pads through the fragment's end inclusive. The block is added only if it
                        // is non-empty, and the styling set after it still applies.
                        for (int k = point; k <= fragments[i].End; k++)
                        {
                            text_end += " ";
                        }
                        TextBlock sq_text_end = new TextBlock();
                        sq_text_end.Text = text_end;
                        if(text_end!="")
                            layer_line.Children.Add(sq_text_end);
                        sq_text_end.Foreground = new SolidColorBrush(Colors.Black);
                        sq_text_end.FontFamily = new FontFamily("Courier New");
                        sq_text_end.FontSize = font_size;
                        #endregion
                        #endregion
                    }
                    #endregion
                    #region Adding_Ruler
                    // Closing ruler for this fragment. It is the last of the fragment's Max_layer
                    // + 2 rows, which the selection handler counts on.
                    RowDefinition rowdefruler1 = new RowDefinition();
                    protein_SQ_grid.RowDefinitions.Add(rowdefruler1);
                    StackPanel spruler1 = new StackPanel();
                    spruler1.Orientation = Orientation.Horizontal;
                    Grid.SetRow(spruler1, protein_SQ_grid.RowDefinitions.Count - 1);
                    protein_SQ_grid.Children.Add(spruler1);
                    Canvas canvas_ruler1 = new Canvas();
                    canvas_ruler1.Height = 10;
                    canvas_ruler1.Width = protein_SQ_grid.ActualWidth;
                    Line line1 = new Line();
                    line1.X1 = 0;
                    line1.Y1 = 5;
                    line1.X2 = canvas_ruler1.Width;
                    line1.Y2 = 5;
                    line1.StrokeThickness = 1;
                    line1.Stroke = new SolidColorBrush(Colors.Black);
                    canvas_ruler1.Children.Add(line1);
                    spruler1.Children.Add(canvas_ruler1);
                    #endregion
                }
            }
            catch(Exception e)
            {
                // Shows the exception text; rows built before the failure remain in the grid.
                MessageBox.Show(e.ToString());
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Requests shutdown of the running application; does nothing if there is no current
        /// Application.
        /// </summary>
        private void Help_Exit_Clk(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null)
                Application.Current.Shutdown();
        }
        #region Background task_import

        /// <summary>
        /// Runs the import on the worker thread: resets the PSM filter, reads the configuration,
        /// and passes the caller's tab request through to the completed handler.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            #region defalut psm_filter_bean
            // Replaced on every import, so filter settings from an earlier run do not carry over.
            Config_Help.psm_filter_bean = new PSM_Filter_Bean(0, "", 0, "", 0, "Show All", "Show All", "Show All", "Show All", 
                "Target", false, false, 1024, 0, 1024, 0, 1, 0, 0);
            #endregion
            // The completed handler reads this int[] argument as {tab index, select flag}; it is
            // passed through unchanged as the result.
            int[] show_oid = (int[])e.Argument;
            // A failed read_allINI marks the run as cancelled, which makes the completed handler
            // start the import again.
            if (read_allINI(backgroundWorker) == false)
            {
                e.Cancel = true;
            }
            e.Result = show_oid;
        }
        /// <summary>
        /// Only exact percentages change the status text; any other value just moves the progress
        /// bar.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            BackgroundWorker sd = sender as BackgroundWorker;
            int percent = e.ProgressPercentage;
            // The PSM count is refreshed at 40 percent of the import and when the FDR worker
            // reaches 100.
            if ((sd == backgroundWorker && percent == 40) || (sd == backgroundWorker_fdr && percent == 100))
            {
                display_size.Text = psms.Count.ToString();
            }
            // Status messages apply only to the import worker; the FDR worker's progress only
            // moves the bar and, at 100, updates the count.
            if (sd == backgroundWorker)
            {
                switch (percent)
                {
                    case 0:
                        {
                            progressText.Text = Message_Help.LOAD_INI_START;
                            break;
                        }
                    case 10:
                        {
                            progressText.Text = Message_Help.LOAD_PSMS_START;
                            break;
                        }
                    case 50:
                        {
                            progressText.Text = Message_Help.LOAD_SS_START;
                            break;
                        }
                    case 70:
                        {
                            //read peaklist and ss
                            progressText.Text = Message_Help.LOAD_PARSE_QUANT_START;
                            break;
                        }
                    case 90:
                        {
                            progressText.Text = Message_Help.LOAD_RATIO_START;
                            break;
                        }
                    case 100:
                        {
                            progressText.Text = Message_Help.LOAD_CAND_START;
                            break;
                        }
                }
            }
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Handles the end of an import in one of three ways: a cancelled run restarts, an error is
        /// reported, and a success rebuilds the visible tab.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                //if user cancel read ini, re-import
                if (e.Cancelled)
                {
                    //load file again
                    int[] reget_oid = new int[2];
                    reget_oid[0] = 0;
                    reget_oid[1] = 1;
                    // Restarts with {0, 1}, which on success initialises the summary tab and
                    // selects it. e.Result is not read on this path.
                    backgroundWorker.RunWorkerAsync(reget_oid);
                    return;
                }
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.ToString());
                    Cursor = null;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {

                    if (all_psms.Count == 0)
                    {
                        MessageBox.Show("Error");
                        if (Application.Current != null)
                            Application.Current.Shutdown();
                    }
                    Cursor = null;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;
                    // Rebuilds the tab currently shown, clearing display_psms or selected_protein
                    // before their tab is rebuilt.
                    if (summary_tab.SelectedIndex == 0)
                        initial_Summary();
                    else if (summary_tab.SelectedIndex == 1)
                    {
                        display_psms = null;
                        initial_Peptide();
                    }
                    else if (summary_tab.SelectedIndex == 2)
                    {
                        selected_protein = null;
                        initial_Protein();
                    }
                    // Read only on this path, because Result throws when the run was cancelled or
                    // failed.
                    int[] show_oid = (int[])e.Result;
                    // When the select flag is 1, the requested tab is initialised and selected.
                    // Example: {2, 1} runs initial_Protein and selects tab 2, while {2, 0} leaves
                    // the selection alone.
                    if (show_oid[1] == 1)
                    {
                        if (show_oid[0] == 0)
                            initial_Summary();
                        else if (show_oid[0] == 1)
                            initial_Peptide();
                        else if (show_oid[0] == 2)
                            initial_Protein();
                        TabItem window = (TabItem)summary_tab.Items[show_oid[0]];
                        window.IsSelected = true;
                    }
                }
            }
            catch(Exception excep)
            {
                // Any failure while rebuilding after the load shows the exception and requests
                // shutdown.
                MessageBox.Show(excep.ToString());
                if (Application.Current != null)
                    Application.Current.Shutdown();
            }
        }
        #endregion

        #region Background task_import_pFind_candList

        private void backgroundWorker_DoWork_cand(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the worker thread. updatePSM receives the lookup tables by ref, so it can
        /// reassign them.
        /// </summary>
        private void backgroundWorker_DoWork_filter(object sender, DoWorkEventArgs e)
        {
            File_Help.updatePSM(task.folder_result_path, psms, ref hash_next, ref hash_first,
                    ref hash_next_OnlySQ, ref hash_first_OnlySQ, ref title_index_hash, ref sq_index_hash);
        }
        /// <summary>
        /// The candidate and filter workers finish independently. Each completion handler sets the
        /// done message only if the other worker is no longer busy, so the message appears once
        /// both have ended.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted_cand(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!backgroundWorker_filter.IsBusy)
            {
                progressText.Text = Message_Help.LOAD_OK;
            }
        }
        /// <summary>
        /// Mirrors the candidate handler, with the roles of the two workers swapped.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted_filter(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!backgroundWorker_cand.IsBusy)
            {
                progressText.Text = Message_Help.LOAD_OK;
            }
        }

        #endregion
        #region Display_select_title
        /// <summary>
        /// Scrolls the table tied to the clicked button to its selected row; other senders and
        /// empty selections do nothing.
        /// </summary>
        private void display_selected_item_clk(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt == peptide_display_item_btn)
            {
                //peptide scene
                object select_item = data.SelectedItem;
                if (select_item != null)
                    data.ScrollIntoView(select_item);
            }
            else if (bt == protein_display_item_btn)
            {
                //protein scene
                object select_item = protein_data.SelectedItem;
                if (select_item != null)
                    protein_data.ScrollIntoView(select_item);
            }
        }
        #endregion
        #region Background task_fdr
        private void backgroundWorker_DoWork_fdr(object sender, DoWorkEventArgs e)
        {
            // The argument must be a boxed double q-value. The worker is passed on so
            // update_psms_And_graph can report progress through it.
            double q_value = (double)e.Argument;
            update_psms_And_graph(q_value, backgroundWorker_fdr);
        }
        /// <summary>
        /// Re-enables the last button in fdr_btn, clears the cached peptide list and selected
        /// protein, and rebuilds tab 1 or 2 if it is shown; the summary tab is not rebuilt here.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted_fdr(object sender, RunWorkerCompletedEventArgs e)
        {
            Cursor = null;
            Button btn = fdr_btn.Children[fdr_btn.Children.Count - 1] as Button;
            btn.IsEnabled = true;
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            display_psms = null;
            selected_protein = null;
            if (summary_tab.SelectedIndex == 1)
            {
                initial_Peptide();
            }
            else if (summary_tab.SelectedIndex == 2)
            {
                initial_Protein();
            }
            MessageBox.Show(Message_Help.FILTER_OK);
        }
        #endregion
        #region General Function

        /// <summary>
        /// Button welcome_btn : on the MainWindow, Switch window to welcome page.
        /// </summary>
        private void switch_welcome_page(object sender, RoutedEventArgs e)
        {
            // Closes this window and launches pBuild.exe as a new process.
            Close();
            Process.Start("pBuild.exe");
        }
        //update recent task
        private void recent_task_menu_mousedown(object sender, MouseButtonEventArgs e)
        {
            // Rebuilds the recent-task entries each time the menu is pressed, so they reflect the
            // latest list.
            Initial_Recent_Task_Menu();
        }

        #region Protein_Widget_function
        private void protein_show_all_clk(object sender, RoutedEventArgs e)
        {
            // initial_Protein runs first; the table is then replaced with all identified proteins,
            // sorted by PSM count from highest to lowest.
            initial_Protein();
            ObservableCollection<Protein> proteins = protein_panel.identification_proteins;
            proteins = new ObservableCollection<Protein>(from a in proteins orderby a.psm_index.Count descending select a);
            // IDs are renumbered 1..n in sorted order on the Protein objects themselves. Example:
            // PSM counts 5, 9 and 2 get IDs 2, 1 and 3. Ties keep their previous order, since LINQ
            // orderby is stable.
            for (int i = 0; i < proteins.Count; i++)
                proteins[i].ID = i + 1;
            protein_data.ItemsSource = proteins;
            display_size.Text = proteins.Count.ToString();
        }
        #endregion
        #endregion
    }

}
