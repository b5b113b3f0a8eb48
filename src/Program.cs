/*
 * Starts the WinForms application and passes the raw command-line arguments to the installer
 * status form.
 */
using System;
using System.Windows.Forms;

namespace zaldatix.RalviRio.ServiceInstaller
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args_)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ServiceInstallerForm(args_));
        }
    }
}
