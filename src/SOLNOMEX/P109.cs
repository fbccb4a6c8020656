/*
 * Talks to a unit over a serial port: it sends erase commands, streams DSP, macro and MachineGuard
 * images to the unit as framed packets, and reads stored settings files back to disk. Each
 * transfer first calls ReadSetup to load a default folder into swPath, lets the user pick a file,
 * and configures the shared SerialPort from portName through OpenPort before opening it. Each
 * programming method calls its matching erase first and sends data only if that erase was answered
 * with ACK. Progress is published through progStatus and sizeOfFile. portName must be set through
 * PortName before any transfer.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;

namespace SOLNOMEX
{
    class P109
    {
        /// <summary>
        /// Packet limit, checked before each data byte is added. An escaped byte takes two slots,
        /// so a packet can reach index 513 before its EOT, 514 bytes in all, which still fits the
        /// 1024-byte send buffers.
        /// </summary>
        const int BUFFER_SIZE = 512;
        /// <summary>
        /// Frame markers: a packet starts with SOH and ends with EOT. Any data byte equal to SOH,
        /// EOT or DLE is sent with a DLE in front of it, so it cannot be mistaken for a marker.
        /// </summary>
        const byte SOH = 1;
        const byte EOT = 4;
        const byte DLE = 16;
        /// <summary>
        /// The single reply byte that counts as success after a command or packet; any other byte
        /// read is treated as a failure.
        /// </summary>
        const byte ACK = 6;
        const byte NACK = 21;

        //Generals
        long sizeOfFile;
        /// <summary>
        /// Progress counter. The programming loops add one per packet and the file reads add two
        /// per wait step; each transfer that changes it sets it back to zero when it ends.
        /// </summary>
        int progStatus;
        /// <summary>
        /// Applied by OpenPort at the start of each transfer, so a new name set through PortName
        /// takes effect at the next operation.
        /// </summary>
        string portName;
        /// <summary>
        /// Holds the folder read from Setup.ini, used as the dialogs' initial directory. The
        /// GetFile methods overwrite it with the chosen file name, and the next ReadSetup loads it
        /// from Setup.ini again.
        /// </summary>
        string swPath;

        #region properties
        public int ProgStatus
        {
            get { return progStatus; }
        }

        /// <summary>
        /// Holds the byte length of the file being programmed, or a fixed 100000 while a file is
        /// being read back.
        /// </summary>
        public long SizeOfFile
        {
            get { return sizeOfFile; }
        }

        #endregion
        /// <summary>
        /// Write-only; the value is used by the next OpenPort call.
        /// </summary>
        public string PortName
        {
            set { portName = value; }
        }
        public string SwPath
        {
            set { swPath = value; }
        }
        //Class instantiation
        DB.Database DATA = new DB.Database();
        /// <summary>
        /// A single SerialPort is shared by every transfer. Each method configures it through
        /// OpenPort and closes it when done, so two transfers must not run at the same time.
        /// </summary>
        SerialPort P109_Connection = new SerialPort();

        //------------------------Class-constructor- (Public interface)
        public P109()
        {
            // swPath is loaded here and loaded again at the start of each transfer.
            ReadSetup();
        }

        /// <summary>
        /// Sets the line parameters only: 115200 baud, 8 data bits, one stop bit. It does not open
        /// the port. It must run while the port is closed, because SerialPort refuses a PortName
        /// change on an open port.
        /// </summary>
        private void OpenPort()
        {
            P109_Connection.PortName = portName;
            P109_Connection.BaudRate = 115200;
            P109_Connection.DataBits = 8;
            P109_Connection.StopBits = System.IO.Ports.StopBits.One;
            // With ten-second timeouts, a unit that never answers makes ReadByte throw a
            // TimeoutException, which the callers' catch blocks show in a message box.
            P109_Connection.ReadTimeout = 10000;
            P109_Connection.WriteTimeout = 10000;
        }

        /// <summary>
        /// Loads swPath from Setup.ini in the application folder: the first two lines are skipped
        /// and the third line becomes swPath. If there is no third line, ReadLine returns null and
        /// appending it gives an empty string, which the dialogs treat as the startup folder. If
        /// the file cannot be opened, a message is shown and swPath keeps its previous value.
        /// </summary>
        private void ReadSetup()
        {
            StringBuilder sb = new StringBuilder();
            FileStream FS = null;
            StreamReader SR = null;

            try
            {
                FS = new FileStream(Application.StartupPath + @"\Setup.ini", FileMode.Open);
                SR = new StreamReader(FS);
                SR.ReadLine();
                SR.ReadLine();
                swPath = sb.Append(SR.ReadLine()).ToString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                // Closing the reader also closes its stream. The second check covers a failure
                // after the stream was opened but before the reader was created.
                if (SR != null)
                    SR.Close();
                if (FS != null)
                    FS.Close();
            }
        }


        private void OnTimedEvent_Timer(System.Object source, ElapsedEventArgs e)
        {

        }

        /// <summary>
        /// Queries WMI for serial ports with Status OK and keeps those whose caption contains
        /// "(COM" and whose Plug and Play ID contains the given USB VID/PID string. Each match
        /// overwrites USB_UART, so the last match found wins; it also sets status to true and adds
        /// one to UART_Items. With no match, all three refs are left unchanged. Only
        /// ManagementException is caught and shown.
        /// </summary>
        public void UART_Bridge(ref string USB_UART, ref bool status, ref int UART_Items)
        {
            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE Status='OK'");

                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Caption"].ToString().Contains("(COM"))
                    {
                        string deviceId = queryObj.GetPropertyValue("PnPDeviceID").ToString();
                        string PortId = queryObj.GetPropertyValue("DeviceID").ToString();
                        if (deviceId.Contains(@"USB\VID_10C4&PID_EA60\"))
                        {
                            USB_UART = PortId;
                            status = true;
                            UART_Items = UART_Items + 1;
                        }
                    }
                }
            }
            catch (System.Management.ManagementException err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Sends the DSP erase command and waits up to ten seconds for one reply byte. The caller
        /// sets status to true beforehand; this method sets it to false if the reply is not ACK or
        /// any exception occurs. DSP_Program streams data only if status stays true. The port is
        /// closed in finally on every path.
        /// </summary>
        private void DSP_Erase(ref bool status)
        {
            int myIndex = 0;
            byte[] buffer = new byte[255];
            int receiveChar = 0;

            OpenPort();

            try
            {
                if (!P109_Connection.IsOpen)
                    P109_Connection.Open();

                // The erase frame wraps a command code in SOH and EOT markers. MACRO_Erase uses
                // the same layout with code 0x11, and MachineGuard_Erase uses it with code 0x41.
                buffer[myIndex++] = SOH;
                buffer[myIndex++] = DLE;
                buffer[myIndex++] = 0x01;
                buffer[myIndex++] = EOT;
                buffer[myIndex++] = 0x00;
                buffer[myIndex++] = EOT;

                P109_Connection.Write(buffer, 0, myIndex - 1);
                receiveChar = P109_Connection.ReadByte();
                if (receiveChar != ACK)
                {
                    status = false;
                    MessageBox.Show("No ACK from unit");
                }
            }
            catch (Exception err)
            {
                status = false;
                if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    return;
            }
            finally
            {
                P109_Connection.Close();
            }
        }
// Recover Measuring Settings file from memory
        public void MACRO_GetFile(object sender, EventArgs e)
        {
            // Reads the Measuring Settings file back from the unit. After the user picks a save
            // path, it sends one request frame and waits a fixed five seconds (100 steps of 50
            // ms), then takes whatever bytes have arrived as text. The reply must be complete
            // within that window: if bytes are still arriving 50 ms later, a transmission error is
            // reported, and if no bytes arrived, "not received" is reported. Only otherwise is the
            // text written to the chosen file.
            int byteToRead = 0;
            byte[] buffer = new byte[1024];
            ReadSetup();
            FileStream FS = null;
            StreamWriter SW;
            SaveFileDialog SaveFileDialog = new SaveFileDialog();
            SaveFileDialog.InitialDirectory = (swPath == "") ? Application.StartupPath : swPath;
            SaveFileDialog.Filter = "Measuring Settings file (*.txt)|*.txt|All files (*.*)|*.* ";
            SaveFileDialog.FileName = "Measuring Settings file.bak";

            if (SaveFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                swPath = SaveFileDialog.FileName;
                OpenPort();

                if (!P109_Connection.IsOpen)
                    P109_Connection.Open();

                // The request frame uses command byte 0x13; MachineGuard_GetFile uses the same
                // layout with 0x43.
                buffer[0] = SOH;
                buffer[1] = 0x13;
                buffer[2] = EOT;
                buffer[3] = 0x00;
                buffer[4] = EOT;

                P109_Connection.Write(buffer, 0, 6);
                //fill sizeOfFile with some arbitrary number to activate progress bar
                sizeOfFile = 100000;
                // The wait gives the unit time to answer, and DoEvents keeps the UI responsive
                // meanwhile. progStatus rises by 200 (100 steps × 2) from its current value before
                // it is reset to 0.
                for (int i = 0; i < 100; i++)
                {
                    progStatus += 2;
                    System.Threading.Thread.Sleep(50);
                    Application.DoEvents();
                }
                byteToRead = P109_Connection.BytesToRead;
                // ReadExisting decodes the received bytes with the port's Encoding, ASCII by
                // default, so bytes above 0x7F come out as '?'. The saved file is text, not a raw
                // byte copy.
                string strBuffer = (byteToRead == 0) ? "" : P109_Connection.ReadExisting();
                progStatus = 0;
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);

                // After a second 50 ms pause, any newly arrived byte is taken to mean that the
                // fixed wait cut the reply short.
                if (P109_Connection.BytesToRead > 0)
                    MessageBox.Show("Transmission Error, Byte Fail", "Measuring Settings file Upload Fail", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                else if (byteToRead == 0)
                    MessageBox.Show("Measurings Settings file not received", "Measuring Settings file transfer", MessageBoxButtons.OK, MessageBoxIcon.Error);

                else
                {
                    // write file to disk
                    try
                    {
                        // FileMode.Create overwrites an existing file. Only IOException is caught.
                        // The second Close in finally does nothing on a stream that is already
                        // closed.
                        FS = new FileStream(swPath, FileMode.Create);
                        SW = new StreamWriter(FS);
                        SW.Write(strBuffer);
                        SW.Close();
                        FS.Close();
                        MessageBox.Show("Copy of Measuring Settings file saved in\n" + swPath, "Read of Measuring Settings file", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    catch (IOException io)
                    {
                        MessageBox.Show(io.Message + " No file created", "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        if (FS != null)
                            FS.Close();
                    }
                }
            }
            else
                MessageBox.Show("Save file interrupted", "Save Measuring Settings file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Runs on every path, including a cancelled dialog where the port was never opened;
            // closing a SerialPort that is not open does nothing.
            P109_Connection.Close();
        }
// Recover Machineguard file from memory
        public void MachineGuard_GetFile(object sender, EventArgs e)
        {
            // Follows the same sequence as MACRO_GetFile, with request code 0x43 and a ten-second
            // wait (100 steps of 100 ms) before the received text is checked and saved.
            int byteToRead = 0;
            byte[] buffer = new byte[1024];
            ReadSetup();
            FileStream FS = null;
            StreamWriter SW;
            SaveFileDialog SaveFileDialog = new SaveFileDialog();
            SaveFileDialog.InitialDirectory = (swPath == "") ? Application.StartupPath : swPath;
            SaveFileDialog.Filter = "MachineGuard file (*.txt)|*.txt|All files (*.*)|*.* ";
            SaveFileDialog.FileName = "MachineGuard.bak";

            if (SaveFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                swPath = SaveFileDialog.FileName;
                OpenPort();

                if (!P109_Connection.IsOpen)
                    P109_Connection.Open();

                buffer[0] = SOH;
                buffer[1] = 0x43;
                buffer[2] = EOT;
                buffer[3] = 0x00;
                buffer[4] = EOT;

                P109_Connection.Write(buffer, 0, 6);
                //fill sizeOfFile with some arbitrary number to activate progress bar
                sizeOfFile = 100000;
                for (int i = 0; i < 100; i++)
                {
                    progStatus += 2;
                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
                byteToRead = P109_Connection.BytesToRead;
                string strBuffer = (byteToRead == 0) ? "" : P109_Connection.ReadExisting();
                progStatus = 0;
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);

                if (P109_Connection.BytesToRead > 0)
                    MessageBox.Show("Transmission Error, Byte Fail", "MachineGuard Upload Fail", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                else if (byteToRead == 0)
                    MessageBox.Show("MachineGuard file not received", "MachineGuard file transfer", MessageBoxButtons.OK, MessageBoxIcon.Error);

                else
                {
                    // write file to disk
                    try
                    {
                        FS = new FileStream(swPath, FileMode.Create);
                        SW = new StreamWriter(FS);
                        SW.Write(strBuffer);
                        SW.Close();
                        FS.Close();
                        MessageBox.Show("Copy of MachineGuard saved in\n" + swPath, "Read of MachineGuard file", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    catch (IOException io)
                    {
                        MessageBox.Show(io.Message + " No file created", "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        if (FS != null)
                            FS.Close();
                    }
                }
            }
            else
                MessageBox.Show("Save file interrupted", "Save MachineGuard file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            P109_Connection.Close();
        }

        /// <summary>
        /// Programs a MachineGuard file into the unit. The file is read whole into binMemory and is
        /// accepted only if it starts with "global_set" and is at most 140000 bytes long.
        /// MachineGuard_Erase then runs, and if it was answered with ACK, the bytes are sent in
        /// escaped packets with command 0x42, each packet answered by one byte. A file that fails
        /// the check is rejected with a message and nothing is sent.
        /// </summary>
        public void MachineGuard(object sender, EventArgs e)
        {
            OpenPort();

            int receiveChar = 0;
            int myIndex = 0;																// Local RAM array index
            int addressPointer = 0;														// Actual pointer in RAM array
            long memoryFileSize = 0;														// Size of file
            // The send loop runs while addressPointer <= memoryFileSize, so it also sends index
            // memoryFileSize. The file never fills that index, so it stays 0x00.
            byte[] binMemory = new byte[140000 + 1];                        //We never have more than 140000 bytes, and the 0x00 sent after them
            ReadSetup();
            FileStream FS = null;
            StreamReader SR = null;
            byte[] buffer = new byte[1024];

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
            OpenFileDialog.InitialDirectory = (swPath == "") ? Application.StartupPath : swPath;
            OpenFileDialog.FileName = "Machineguard.txt";

            if (OpenFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                FS = new FileStream(OpenFileDialog.FileName, FileMode.Open);
                SR = new StreamReader(FS);

                memoryFileSize = SR.BaseStream.Length;
                sizeOfFile = memoryFileSize;
                // Math.Min keeps the read inside binMemory even for an oversized file; the size
                // test below then rejects that file. A file shorter than ten bytes leaves zeros in
                // the header positions, so the header test fails.
                SR.BaseStream.Read(binMemory, 0x00, (int)Math.Min(memoryFileSize, binMemory.Length));
                SR.Close();

                if (binMemory[0] == 'g' && binMemory[1] == 'l' && binMemory[2] == 'o' && binMemory[3] == 'b' && binMemory[4] == 'a' &&
                    binMemory[5] == 'l' && binMemory[6] == '_' && binMemory[7] == 's' && binMemory[8] == 'e' && binMemory[9] == 't' &&
                    memoryFileSize <= 140000)
                {

                    bool status = true;

                    // MachineGuard_Erase closes the port before returning, which is why the port
                    // is opened again below.
                    MachineGuard_Erase(ref status);

                    if (status == true)
                    {
                        try // programing loop
                        {
                            if (!P109_Connection.IsOpen)
                                P109_Connection.Open();
                            // Sends one packet per pass. Example: a 1000-byte file with no bytes
                            // to escape gives 1001 bytes to send. The first packet fills myIndex 3
                            // to 511 with indices 0–508 (509 bytes), and the second carries
                            // indices 509–1000 (492 bytes), so progStatus rises by 2.
                            while (addressPointer <= memoryFileSize)
                            {
                                try // send buffer
                                {
                                    buffer[0x00] = SOH;
                                    buffer[0x01] = 0x42;
                                    buffer[0x02] = 0xFF;
                                    myIndex = 0x03;
                                    while (myIndex < BUFFER_SIZE && addressPointer <= memoryFileSize)
                                    {                // fill buffer with DLE where needed
                                        // Byte stuffing: a DLE goes in front of any data byte that
                                        // equals a frame marker or DLE itself.
                                        if (binMemory[addressPointer] == SOH || binMemory[addressPointer] == EOT || binMemory[addressPointer] == DLE)
                                            buffer[myIndex++] = DLE;
                                        buffer[myIndex++] = binMemory[addressPointer++];
                                    }
                                    // progStatus counts packets, not bytes.
                                    progStatus++;
                                    Application.DoEvents();
                                    buffer[myIndex++] = EOT;
                                    P109_Connection.Write(buffer, 0, myIndex);
                                    System.Threading.Thread.Sleep(1); //_Machine
                                    // Blocks for up to ten seconds waiting for the unit's reply to
                                    // this packet.
                                    receiveChar = P109_Connection.ReadByte();
                                    if (receiveChar != ACK)
                                    {
                                        // A reply other than ACK only shows a message; the loop
                                        // goes on with the next packet.
                                        MessageBox.Show("No ACK from unit");
                                    }
                                }
                                catch (Exception err)
                                {
                                    // Choosing OK resumes with the next packet, because
                                    // addressPointer has already moved past the bytes just sent.
                                    // Choosing Cancel returns, and the outer finally still resets
                                    // progress and closes the port.
                                    if (MessageBox.Show(err.Message, "Read of MachineGuard file", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                        return;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            if (MessageBox.Show(err.Message, "Read of MachineGuard file", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                return;
                        }
                        finally
                        {
                            // This block also runs when an inner Cancel returns.
                            progStatus = 0;
                            if (SR != null)
                                SR.Close();
                            if (FS != null)
                                FS.Close();
                            P109_Connection.Close();
                        }
                    }
                }
                else
                {
                    // Reached both when the header does not match and when the file is larger than
                    // 140000 bytes.
                    MessageBox.Show("The selected file is not a Machineguard file.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

            }
            else
                MessageBox.Show("File load Cancelled", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Follows the same steps as MachineGuard with a different file type: header "[VERSION]", a
        /// 132000-byte limit, MACRO_Erase, and packet command 0x12. For example, a 132000-byte file
        /// with no bytes to escape gives 132001 bytes to send, which takes 260 packets of up to 509
        /// data bytes.
        /// </summary>
        public void MACRO_Program(object sender, EventArgs e)
        {
            ReadSetup();
            OpenPort();

            int receiveChar = 0;
            int myIndex = 0;																// Local RAM array index
            int addressPointer = 0;														// Actual pointer in RAM array
            long memoryFileSize = 0;														// Size of file
            byte[] binMemory = new byte[132000 + 1];                        //We never have more than 132000 bytes, and the 0x00 sent after them
            FileStream FS = null;
            StreamReader SR = null;
            byte[] buffer = new byte[1024];

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
            OpenFileDialog.InitialDirectory = (swPath == "") ? Application.StartupPath : swPath;
            OpenFileDialog.FileName = "Macro.txt";

            if (OpenFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                FS = new FileStream(OpenFileDialog.FileName, FileMode.Open);
                SR = new StreamReader(FS);

                memoryFileSize = SR.BaseStream.Length;
                sizeOfFile = memoryFileSize;
                SR.BaseStream.Read(binMemory, 0x00, (int)Math.Min(memoryFileSize, binMemory.Length));
                SR.Close();

                if (binMemory[0] == '[' && binMemory[1] == 'V' && binMemory[2] == 'E' && binMemory[3] == 'R' && binMemory[4] == 'S' &&
                    binMemory[5] == 'I' && binMemory[6] == 'O' && binMemory[7] == 'N' && binMemory[8] == ']' &&
                    memoryFileSize <= 132000)
                {

                    bool status = true;

                    MACRO_Erase(ref status);

                    if (status == true)
                    {
                        // MACRO_Erase leaves the port closed, so it is opened unconditionally
                        // here. This call is outside the try, so an exception from Open reaches
                        // the caller.
                        P109_Connection.Open();
                        try // programing loop
                        {
                            while (addressPointer <= memoryFileSize)
                            {
                                try // send buffer
                                {
                                    buffer[0x00] = SOH;
                                    buffer[0x01] = 0x12;
                                    buffer[0x02] = 0xFF;
                                    myIndex = 0x03;
                                    while (myIndex < BUFFER_SIZE && addressPointer <= memoryFileSize)
                                    {                // fill buffer with DLE where needed
                                        if (binMemory[addressPointer] == SOH || binMemory[addressPointer] == EOT || binMemory[addressPointer] == DLE)
                                            buffer[myIndex++] = DLE;
                                        buffer[myIndex++] = binMemory[addressPointer++];
                                    }
                                    progStatus++;
                                    Application.DoEvents();
                                    buffer[myIndex++] = EOT;
                                    P109_Connection.Write(buffer, 0, myIndex);
                                    System.Threading.Thread.Sleep(1);    //_Macro
                                    receiveChar = P109_Connection.ReadByte();
                                    if (receiveChar != ACK)
                                    {
                                        MessageBox.Show("No ACK from unit");
                                    }
                                }
                                catch (Exception err)
                                {
                                    if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                        return;
                                }

                            }
                        }
                        catch (Exception err)
                        {
                            if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                return;
                        }
                        finally
                        {
                            progStatus = 0;
                            if (SR != null)
                                SR.Close();
                            if (FS != null)
                                FS.Close();
                            P109_Connection.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The selected file is not a Configurations file", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }
            else
                MessageBox.Show("File load Cancelled", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Sends erase code 0x11 and reports through status in the same way as DSP_Erase. The port
        /// is closed inside the try and again in finally.
        /// </summary>
        private void MACRO_Erase(ref bool status)
        {
            int myIndex = 0;
            byte[] buffer = new byte[255];
            int receiveChar = 0;
            OpenPort();

            try
            {
                if (!P109_Connection.IsOpen)
                    P109_Connection.Open();

                buffer[myIndex++] = SOH;
                buffer[myIndex++] = DLE;
                buffer[myIndex++] = 0x11;
                buffer[myIndex++] = EOT;
                buffer[myIndex++] = 0x00;
                buffer[myIndex++] = EOT;

                P109_Connection.Write(buffer, 0, myIndex - 1);
                receiveChar = P109_Connection.ReadByte();
                if (receiveChar != ACK)
                {
                    status = false;
                    MessageBox.Show("No ACK from unit");
                }
                P109_Connection.Close();
            }
            catch (Exception err)
            {
                status = false;
                if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    return;
            }
            finally
            {
                P109_Connection.Close();
            }
        }

        /// <summary>
        /// Sends erase code 0x41 and reports through status in the same way as DSP_Erase, for use
        /// before MachineGuard programming.
        /// </summary>
        private void MachineGuard_Erase(ref bool status)
        {
            int myIndex = 0;
            byte[] buffer = new byte[255];
            int receiveChar = 0;
            OpenPort();
            try
            {
                if (!P109_Connection.IsOpen)
                    P109_Connection.Open();

                buffer[myIndex++] = SOH;
                buffer[myIndex++] = DLE;
                buffer[myIndex++] = 0x41;
                buffer[myIndex++] = EOT;
                buffer[myIndex++] = 0x00;
                buffer[myIndex++] = EOT;

                P109_Connection.Write(buffer, 0, myIndex - 1);
                receiveChar = P109_Connection.ReadByte();

                if (receiveChar != ACK)
                {
                    status = false;
                    MessageBox.Show("No ACK from unit");
                }
                P109_Connection.Close();
            }
            catch (Exception err)
            {
                status = false;
                if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    return;
            }
            finally
            {
                P109_Connection.Close();
            }
        }

        /// <summary>
        /// Programs a DSP image in the same way as MachineGuard: the header is "TIPA", the limit is
        /// 800000 bytes, DSP_Erase runs first, and packets use command 0x02. For example, an
        /// 800000-byte file with no bytes to escape gives 800001 bytes to send, which takes 1572
        /// packets (1571 full packets of 509 bytes plus 362 bytes), so progStatus reaches 1572
        /// before it is reset.
        /// </summary>
        public void DSP_Program(object sender, EventArgs e)
        {
            ReadSetup();
            OpenPort();

            int receiveChar = 0;
            int myIndex = 0;																// Local RAM array index
            int addressPointer = 0;														// Actual pointer in RAM array
            long memoryFileSize = 0;														// Size of file
            byte[] binMemory = new byte[800000 + 1];                        //We never have more than 800KB, and the 0x00 sent after them
            FileStream FS = null;
            StreamReader SR = null;
            byte[] buffer = new byte[1024];

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Filter = "bin file (*.bin)|*.bin|All files (*.*)|*.*";
            OpenFileDialog.InitialDirectory = (swPath == "") ? Application.StartupPath : swPath;
            OpenFileDialog.FileName = "dspboot1.bin";

            if (OpenFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                FS = new FileStream(OpenFileDialog.FileName, FileMode.Open);
                SR = new StreamReader(FS);

                memoryFileSize = SR.BaseStream.Length;
                sizeOfFile = memoryFileSize;
                SR.BaseStream.Read(binMemory, 0x00, (int)Math.Min(memoryFileSize, binMemory.Length));
                SR.Close();

                // Only the first four bytes are checked as the header.
                if (binMemory[0] == 'T' && binMemory[1] == 'I' && binMemory[2] == 'P' && binMemory[3] == 'A' && memoryFileSize <= 800000)
                {
                    bool status = true;

                    DSP_Erase(ref status);

                    if (status == true)
                    {
                        if (!P109_Connection.IsOpen)
                            P109_Connection.Open();
                        try // programing loop
                        {
                            while (addressPointer <= memoryFileSize)
                            {
                                try // send buffer
                                {
                                    buffer[0x00] = SOH;
                                    buffer[0x01] = 0x02;
                                    buffer[0x02] = 0xFF;
                                    myIndex = 0x03;
                                    while (myIndex < BUFFER_SIZE && addressPointer <= memoryFileSize)
                                    {                // fill buffer with DLE where needed
                                        if (binMemory[addressPointer] == SOH || binMemory[addressPointer] == EOT || binMemory[addressPointer] == DLE)
                                            buffer[myIndex++] = DLE;
                                        buffer[myIndex++] = binMemory[addressPointer++];
                                    }
                                    progStatus++;
                                    Application.DoEvents();
                                    buffer[myIndex++] = EOT;
                                    P109_Connection.Write(buffer, 0, myIndex);
                                    System.Threading.Thread.Sleep(1);
                                    receiveChar = P109_Connection.ReadByte();
                                    if (receiveChar != ACK)
                                    {
                                        MessageBox.Show("No ACK from unit");
                                    }

                                }
                                catch (Exception err)
                                {
                                    if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                        return;
                                }

                            }
                        }
                        catch (Exception err)
                        {
                            if (MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                                return;
                        }
                        finally
                        {
                            progStatus = 0;
                            if (SR != null)
                                SR.Close();
                            if (FS != null)
                                FS.Close();
                            P109_Connection.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("The selected file is not a DSP file", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }
            else
                MessageBox.Show("File load Cancelled", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }


    }
}
