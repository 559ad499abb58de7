/*
 * Connects to a reader on the port and baud rate given on the command line, defaulting to COM1 and
 * 9600, and prints its module and firmware version. It then selects a card, logs into sector 0
 * (which holds block 1) with transport key A, and reads that block. The exit code is 0 only when
 * the block reads; every failure returns 1, and the finally disconnects on all paths.
 */
using System;
using MultiISO;

namespace MultiISOExample
{
    /// <summary>
    /// Reads block 1 of a Mifare Classic card with the transport key A:
    /// Example.exe [port] [baudrate]
    /// </summary>
    class Example
    {
        static int Main(string[] args)
        {
            // A non-numeric baud rate makes Convert.ToInt32 throw before the try, so it escapes
            // the ApplicationException handler.
            CommandSet cmd = new CommandSet(args.Length > 0 ? args[0] : "COM1", args.Length > 1 ? Convert.ToInt32(args[1]) : 9600);
            try
            {
                cmd.Connect();
                ReaderModule mod = cmd.GetFirmwareVersion();
                Console.WriteLine("Reader: " + mod.Module + " " + mod.FirmwareVersionMajor + "." + mod.FirmwareVersionMinor);

                byte[] uid = cmd.Select();
                if (uid == null)
                {
                    Console.WriteLine("No card found.");
                    return 1;
                }
                Console.WriteLine("Card: " + BitConverter.ToString(uid));

                if (!cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA))
                {
                    Console.WriteLine("Login failed.");
                    return 1;
                }
                byte[] data = cmd.ReadDataBlock(1);
                Console.WriteLine("Block 1: " + (data == null ? "read failed" : BitConverter.ToString(data)));
                return data == null ? 1 : 0;
            }
            catch (ApplicationException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                cmd.Disconnect();
            }
        }
    }
}
