/*
 * Starts the application only after the licence check passes; a failed check shows its exception
 * message and exits before any window opens.
 */
using System;
using System.Windows.Forms;

namespace DisableContextMenuItems
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            try
            {
                Licensing.LicenseChecker.ValidateLicense();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            Application.Run(new frmAbout());
        }
    }
}
