using System.Windows;

namespace pBuild_WelcomePage
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // "Welcome.exe pBuild": the first argument names the product whose splash is shown.
            if (e.Args.Length > 0)
            {
                this.Properties["ArbitraryArgName"] = e.Args[0];
            }
            new MainWindow().Show();
        }
    }
}
