using System.Reflection;
using System.Windows;

namespace pBuild
{
    /// <summary>
    /// The program's name and the version of this build.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            version_txt.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void ok_clk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
