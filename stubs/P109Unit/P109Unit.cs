// Stand-in for the P109 unit, which is not on this machine. It speaks the unit's serial protocol
// (as P109.cs speaks it) on standard input and output; socat joins it to a pseudo-terminal.
// Its three memories are files in the folder named on its command line.
using System;
using System.Collections.Generic;
using System.IO;

namespace P109Unit
{
    static class Program
    {
        const int SOH = 0x01, EOT = 0x04, DLE = 0x10, ACK = 0x06, NACK = 0x15;

        static void Main(string[] args)
        {
            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            List<byte> payload = null;
            int received;

            while ((received = input.ReadByte()) != -1)
            {
                if (received == SOH)
                    payload = new List<byte>();
                else if (payload == null)
                    continue;                               // outside a frame
                else if (received == DLE)
                    payload.Add((byte)input.ReadByte());
                else if (received == EOT)
                {
                    byte[] answer = Command(args[0], payload);
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                    payload = null;
                }
                else
                    payload.Add((byte)received);
            }
        }

        // The first payload byte: its high half names the memory, its low half the operation
        // (1 erase, 2 write, 3 send back).
        static byte[] Command(string folder, List<byte> payload)
        {
            int command = payload.Count > 0 ? payload[0] : -1;
            string memory = command >> 4 == 0x0 ? "DSP.bin"
                          : command >> 4 == 0x1 ? "MeasuringSettings.txt"
                          : command >> 4 == 0x4 ? "MachineGuard.txt" : null;
            string file = Path.Combine(folder, memory ?? "");

            switch (memory == null ? -1 : command & 0x0F)
            {
                case 1:
                    File.WriteAllBytes(file, new byte[0]);
                    return new byte[] { ACK };
                case 2:
                    if (payload.Count < 2 || payload[1] != 0xFF)
                        break;
                    using (FileStream stored = new FileStream(file, FileMode.Append))
                        stored.Write(payload.ToArray(), 2, payload.Count - 2);
                    return new byte[] { ACK };
                case 3:
                    if (command == 0x03)
                        break;
                    byte[] content = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    int end = Array.IndexOf(content, (byte)0);
                    Array.Resize(ref content, end < 0 ? content.Length : end);
                    return content;
            }
            return new byte[] { NACK };
        }
    }
}
