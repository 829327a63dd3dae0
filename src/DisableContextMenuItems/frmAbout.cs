/*
 * Shows LDT in an auto-sized label; set LDT before constructing the form.
 */
using System.Windows.Forms;

namespace DisableContextMenuItems
{
    public class frmAbout : Form
    {
        public static string LDT = "";

        public frmAbout()
        {
            Text = "About";
            Controls.Add(new Label { Text = LDT, AutoSize = true });
        }
    }
}
