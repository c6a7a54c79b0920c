using pNovo3_Search.Helper;
using System.IO;
using System.Windows;

namespace pNovo3_Search
{
    /// <summary>
    /// Shows the machine code to apply for a licence with, and where the licence file goes.
    /// </summary>
    public partial class License_Dialog : Window
    {
        public License_Dialog()
        {
            this.InitializeComponent();
            this.machine_code_tbx.Text = new MachineCode().Get_Code();
            this.license_path_tbk.Text = "Send this machine code to apply for a licence, then save the licence file as:\n"
                + Path.GetFullPath(Bean.Task.pNovoLicense);
        }
    }
}
