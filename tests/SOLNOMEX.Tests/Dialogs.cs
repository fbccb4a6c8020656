/*
 * Test helpers that set up the environment and play the user. One writes serial port entries to
 * wmi.txt beside the program. The other runs an action while a 100 ms timer finds the modal forms
 * it opens and fills in or clicks them. The timer's ticks arrive through the message loop that a
 * modal dialog runs, so they fire while the action is blocked inside that dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SOLNOMEX.Tests
{
    static class Dialogs
    {
        public const string Bridge = @"USB\VID_10C4&PID_EA60\";

        // Enters serial ports in the WMI stand-in's repository: pairs of DeviceID and PnPDeviceID.
        public static void EnterSerialPorts(params string[] ports)
        {
            List<string> lines = new List<string>();
            // Ports are read in pairs, so an odd count throws on ports[i + 1]; each pair gives one
            // six-line section.
            for (int i = 0; i < ports.Length; i += 2)
                lines.AddRange(new[] { "[Win32_SerialPort]", "Caption=Serial port (" + ports[i] + ")", "DeviceID=" + ports[i],
                                       "Name=Serial port (" + ports[i] + ")", "PnPDeviceID=" + ports[i + 1], "Status=OK" });
            File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.txt"), lines);
        }

        // Runs action, answering the modal dialogs it opens: each file dialog gets the next of
        // fileNames (null cancels it), each message box Cancel where it has one (that stops the job
        // after an error), else OK. Returns the message boxes' texts.
        public static List<string> Answer(Action action, params string[] fileNames)
        {
            List<string> messages = new List<string>();
            Queue<string> files = new Queue<string>(fileNames);
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The list is copied first because clicking a button closes its form, which
                    // changes Application.OpenForms during the loop.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        List<Control> controls = All(dialog).ToList();
                        if (dialog.GetType().Name == "DialogForm")
                        {
                            // Dequeue throws once more file dialogs open than fileNames were
                            // given.
                            string file = files.Dequeue();
                            if (file != null)
                                controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                            controls.OfType<Button>().First(button => file == null ? button.Text == "Cancel" : button.Text == "Open" || button.Text == "Save").PerformClick();
                        }
                        else
                        {
                            messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                            // Ordering by text puts "Cancel" before "OK", so Cancel is clicked
                            // wherever the box has it.
                            controls.OfType<Button>().OrderBy(button => button.Text).First(button => button.Text == "Cancel" || button.Text == "OK").PerformClick();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Yields each control before its descendants, depth first.
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
        }
    }
}
