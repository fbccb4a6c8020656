/*
 * These tests check the main window's port list and the port setting it remembers. Each test first
 * enters serial ports through Dialogs, each port name followed by a device string. Only ports
 * whose string starts with Dialogs.Bridge are expected in the list. Tests that write settings use
 * WithNewDatabase, so they get a database in their own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SOLNOMEX.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartOffersEveryBridgeAndNoOtherPort()
        {
            Dialogs.EnterSerialPorts("COM3", Dialogs.Bridge + "0001", "COM1", @"ACPI\PNP0501\1", "COM4", Dialogs.Bridge + "0002");
            string[] offered = null;
            // Invoking the entry point runs the message loop until the form closes. This timer on
            // the same thread reads the list and then closes the form.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    frmMain main = Application.OpenForms.OfType<frmMain>().FirstOrDefault();
                    // A tick that comes before the form is open returns and tries again 100 ms
                    // later.
                    if (main == null)
                        return;
                    offered = ((ComboBox)main.Controls["cmbPort"]).Items.Cast<string>().ToArray();
                    main.Close();
                };
                timer.Start();
                typeof(frmMain).Assembly.EntryPoint.Invoke(null, null);
            }
            // COM1, with its ACPI device string, must be left out, and the two bridges must keep
            // their order.
            Assert.Equal(new[] { "COM3", "COM4" }, offered);
        }

        [Fact]
        public void SaysSoWhenNoBridgeIsFound()
        {
            Dialogs.EnterSerialPorts("COM1", @"ACPI\PNP0501\1");
            using (frmMain main = new frmMain())
            {
                Assert.Empty(((ComboBox)main.Controls["cmbPort"]).Items);
                Assert.Contains("No CP210x", main.Controls["lblPort"].Text);
            }
        }

        [Fact]
        public void PickedPortIsOfferedAtTheNextStart()
        {
            Dialogs.EnterSerialPorts("COM3", Dialogs.Bridge + "0001", "COM4", Dialogs.Bridge + "0002");
            WithNewDatabase(() =>
            {
                using (frmMain main = new frmMain())
                {
                    ComboBox port = (ComboBox)main.Controls["cmbPort"];
                    Assert.Equal("COM3", port.Text);
                    port.SelectedIndex = 1;
                    // Setting SelectedIndex raises only SelectedIndexChanged, because ComboBox
                    // raises SelectionChangeCommitted just for user picks. The protected raiser is
                    // therefore invoked through reflection, so that frmMain saves COM4.
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(port, new object[] { EventArgs.Empty });
                }
                // A second form on the same database must start on the saved port.
                using (frmMain main = new frmMain())
                    Assert.Equal("COM4", main.Controls["cmbPort"].Text);
            });
        }

        [Fact]
        public void ReadingAnEmptyTableLeavesEverySetting()
        {
            WithNewDatabase(() =>
            {
                DB.Database database = new DB.Database();
                database.DeleteData("DELETE FROM SETTING");
                string port = "COM9";
                // Every value is distinct and none is a default, so any argument that ReadSettings
                // overwrote would show in the next assertion.
                int baudrate = 1, databits = 2, stopbits = 3, r_timeout = 4, w_timeout = 5;
                Assert.Empty(Dialogs.Answer(() => database.ReadSettings(ref port, ref baudrate, ref databits, ref stopbits, ref r_timeout, ref w_timeout)));
                Assert.Equal(("COM9", 1, 2, 3, 4, 5), (port, baudrate, databits, stopbits, r_timeout, w_timeout));
            });
        }

        static void WithNewDatabase(Action action)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // OleDbConnection's constructor resolves |DataDirectory| from this value before it
            // falls back to the program folder, so the database is created inside the temporary
            // folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            try
            {
                action();
            }
            finally
            {
                // The value is cleared again so that later tests fall back to the program folder,
                // and the folder is deleted together with its database.
                AppDomain.CurrentDomain.SetData("DataDirectory", null);
                Directory.Delete(folder, true);
            }
        }
    }
}
