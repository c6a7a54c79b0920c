/*
 * Keeps the main window's PSMs whose AC contains the typed text, then shows them in the main
 * window's grid along with their count. Pressing Return runs the same filter, and closing the
 * dialog clears the main window's reference to it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace pBuild
{
	/// <summary>
	/// ac_filter_dialog.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class AC_filter_Dialog : Window
	{
		MainWindow mainW = null;
		public AC_filter_Dialog(MainWindow mainW)
		{
			InitializeComponent();
			this.mainW = mainW;
		}

		private void ac_filter_clk(object sender, RoutedEventArgs e)
		{
			string filter = AC_txt.Text;
			System.Collections.ObjectModel.ObservableCollection<PSM> temp_psms = new System.Collections.ObjectModel.ObservableCollection<PSM>();

			for (int i = 0; i < mainW.psms.Count; i++)
			{
				// Contains is case-sensitive, so an empty filter matches every PSM.
				if (mainW.psms[i].AC.Contains(filter))
				{
					temp_psms.Add(mainW.psms[i]);
				}
			}
			mainW.display_psms = temp_psms;

			mainW.data.ItemsSource = mainW.display_psms;
			mainW.display_size.Text = mainW.display_psms.Count.ToString();
		}


		void enter_keyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Null arguments are fine because the filter handler never reads them.
				this.ac_filter_clk(null, null);
			}
		}

		

		void closed_event(object sender, EventArgs e)
		{
			// Drops the main window's reference to this closed dialog.
			mainW.ac_filter_dialog = null;
		}

	}
}
