using System.Windows;

namespace pNovo3_Search
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow mainWindow = new MainWindow();
            if (mainWindow.check_license())
            {
                mainWindow.Show();
            }
            else
            {
                // check_license has shown License_Dialog; the program ends when it is closed.
                mainWindow.Close();
            }
        }
    }
}
