/*
 * Each test starts socat, which links a pseudo-terminal named COM5 in the working folder to the
 * P109Unit program. That program keeps its memories as files in a fresh temporary folder. The
 * constructor waits for the link, enters COM5 as the only bridge port and shows a new frmMain on
 * it. Tests click a button and give the file names its job asks for, then compare the memory files
 * with what was sent or read. Dispose closes the form, kills socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SOLNOMEX.Tests
{
    // The five jobs through frmMain's buttons, against the unit stand-in on port COM5.
    public class TransferTests : IDisposable
    {
        readonly string memory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process unit;
        readonly frmMain main;

        public TransferTests()
        {
            Directory.CreateDirectory(memory);
            // A COM5 link left from an earlier run would end the wait below before socat has made
            // its own.
            File.Delete("COM5");
            unit = Process.Start(new ProcessStartInfo("socat", "pty,link=COM5,raw,echo=0 \"EXEC:mono P109Unit.exe " + memory + "\"") { UseShellExecute = false });
            // The wait is at most 50 × 100 ms = 5 s, and the test goes on even if the link never
            // appears.
            for (int i = 0; i < 50 && !File.Exists("COM5"); i++)
                Thread.Sleep(100);
            Dialogs.EnterSerialPorts("COM5", Dialogs.Bridge + "0005");
            main = new frmMain();
            main.Show();
        }

        public void Dispose()
        {
            main.Close();
            unit.Kill();
            unit.WaitForExit();
            Directory.Delete(memory, true);
        }

        // More than one frame, with bytes that go DLE-escaped
        static byte[] Content(string header, int size = 1900)
        {
            // With header "TIPA" and size 1900, 190 lines of at least 11 characters each give over
            // 2090 characters, so Substring can always cut to 1900. Every line carries SOH, EOT
            // and DLE.
            return Encoding.ASCII.GetBytes((header + string.Concat(Enumerable.Range(0, size / 10).Select(line => "\r\nline " + line + "\x01\x04\x10"))).Substring(0, size));
        }

        string Saved(string name, byte[] content)
        {
            string path = Path.Combine(memory, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        string Click(string button, params string[] fileNames)
        {
            // PerformClick runs the job on this thread. The names answer its file dialogs, with
            // null standing for a cancelled one, and the result is joined so that tests can use
            // Contains.
            return string.Join("\n", Dialogs.Answer(((Button)main.Controls[button]).PerformClick, fileNames));
        }

        // Each file as large as its job takes
        [Theory]
        [InlineData("btnDSP_Program", "TIPA", "DSP.bin", 800000)]
        [InlineData("btnMACRO_Program", "[VERSION]", "MeasuringSettings.txt", 132000)]
        [InlineData("btnMachineGuard", "global_set", "MachineGuard.txt", 140000)]
        public void ProgrammingLeavesTheFileInTheUnitsMemory(string button, string header, string unitMemory, int size)
        {
            byte[] content = Content(header, size);
            Click(button, Saved("file", content));
            // P109Unit appends each write frame's payload to the emptied file as it is. So the
            // trailing zero byte has to come from the program's own last frame.
            Assert.Equal(content.Concat(new byte[] { 0 }), File.ReadAllBytes(Path.Combine(memory, unitMemory)));
        }

        [Theory]
        [InlineData("btnMACRO_GetFile", "[VERSION]", "MeasuringSettings.txt")]
        [InlineData("btnMachineGuard_GetFile", "global_set", "MachineGuard.txt")]
        public void ReadBackSavesTheUnitsFile(string button, string header, string unitMemory)
        {
            byte[] content = Content(header);
            // Content holds no zero byte, and P109Unit sends back only what comes before the first
            // zero. So the saved copy must equal content without the terminator.
            Saved(unitMemory, content.Concat(new byte[] { 0 }).ToArray());
            string copy = Path.Combine(memory, "copy.bak");
            Assert.Contains("saved in", Click(button, copy));
            Assert.Equal(content, File.ReadAllBytes(copy));
        }

        [Theory]
        [InlineData("btnDSP_Program", "DSP.bin")]
        [InlineData("btnMACRO_Program", "MeasuringSettings.txt")]
        [InlineData("btnMachineGuard", "MachineGuard.txt")]
        [InlineData("btnMachineGuard", "MachineGuard.txt", "global_set", 140001)]
        public void FileWithTheWrongHeaderOrSizeLeavesTheMemory(string button, string unitMemory, string header = "header", int size = 1900)
        {
            byte[] stored = Content("stored");
            Saved(unitMemory, stored);
            Assert.Contains("is not a", Click(button, Saved("file", Content(header, size))));
            // The memory must be unchanged byte for byte, since an erase frame alone would empty
            // the file.
            Assert.Equal(stored, File.ReadAllBytes(Path.Combine(memory, unitMemory)));
        }

        [Fact]
        public void CancelledFileDialogSendsNothing()
        {
            byte[] stored = Content("TIPA");
            Saved("DSP.bin", stored);
            Assert.Equal("File load Cancelled", Click("btnDSP_Program", (string)null));
            Assert.Equal(stored, File.ReadAllBytes(Path.Combine(memory, "DSP.bin")));
        }

        [Fact]
        public void ReadBackFromAnEmptyMemorySaysTheFileWasNotReceived()
        {
            string copy = Path.Combine(memory, "copy.bak");
            // With no MeasuringSettings.txt, P109Unit answers with no bytes, and the job must then
            // write no copy.
            Assert.Contains("not received", Click("btnMACRO_GetFile", copy));
            Assert.False(File.Exists(copy));
        }
    }
}
