/*
 * The main window offers the ports of the USB-to-UART bridges found at start and preselects the
 * port saved in the database. It passes the chosen port name to the P109 object that all five
 * buttons call. Each committed pick is saved for the next start, and a timer keeps the progress
 * bar in step with the P109 object's counters.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SOLNOMEX
{
    public partial class frmMain : Form
    {
        P109 P109_Unit = new P109();
        DB.Database DATA = new DB.Database();

        public frmMain()
        {
            InitializeComponent();

            string[] USB_UART = new string[256];
            bool status = false;
            int items = 0;
            new USB_UART_Bridge().UART_Bridge(ref USB_UART, ref status, ref items);
            // Only the first items entries are listed, so unused slots of the 256-entry array
            // never appear.
            cmbPort.Items.AddRange(USB_UART.Take(items).ToArray());
            if (status)
            {
                string port = "";
                int baudrate = 0, databits = 0, stopbits = 0, r_timeout = 0, w_timeout = 0;
                DATA.ReadSettings(ref port, ref baudrate, ref databits, ref stopbits, ref r_timeout, ref w_timeout);
                // IndexOf gives -1 for a saved port that is no longer listed, which Math.Max turns
                // into 0, the first port. Setting SelectedIndex also raises SelectedIndexChanged,
                // so PortName is set at start.
                cmbPort.SelectedIndex = Math.Max(0, cmbPort.Items.IndexOf(port));
            }
            else
                lblPort.Text = "No CP210x USB to UART bridge found";

            btnDSP_Program.Click += P109_Unit.DSP_Program;
            btnMACRO_Program.Click += P109_Unit.MACRO_Program;
            btnMachineGuard.Click += P109_Unit.MachineGuard;
            btnMACRO_GetFile.Click += P109_Unit.MACRO_GetFile;
            btnMachineGuard_GetFile.Click += P109_Unit.MachineGuard_GetFile;
        }

        private void cmbPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            P109_Unit.PortName = cmbPort.Text;
        }

        private void cmbPort_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The table is emptied first, so only the newest pick is left for ReadSettings.
            DATA.DeleteData("DELETE FROM SETTING");
            DATA.SaveSettings(1, cmbPort.SelectedItem.ToString(), 115200, 8, 1, 10000, 10000);
        }

        private void tmrProgress_Tick(object sender, EventArgs e)
        {
            // one step of ProgStatus for each 500 bytes of the file
            progressBar.Maximum = (int)(P109_Unit.SizeOfFile / 500) + 1;
            // For example, with SizeOfFile 1900 the Maximum is 1900/500 + 1 = 4. The Math.Min
            // clamp is needed because a ProgressBar throws when Value exceeds Maximum.
            progressBar.Value = Math.Min(P109_Unit.ProgStatus, progressBar.Maximum);
        }
    }
}
