/*
 * Reports the local host's addresses over a serial port, one address per pass, with passes a
 * second apart. Main configures the shared port and drives the loop. DoIP resolves the host, walks
 * its address list backwards using the shared index count, tracks whether the last IPv4 address
 * chosen was loopback, opens the port on first use and writes the address. A failed open sets err,
 * which ends the loop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO.Ports;

namespace IPConsole
{
    class Program
    {
        private const int BAUD = 115200;

        private static int NUMLoops = 10;

        private static SerialPort SerialPort1;

        public static bool IsLoopback = false;
        private static int count;

        private static int cntr;

        private static bool err = false;

        static void Main(string[] args)
        {
            IsLoopback = false;
            SerialPort1 = new SerialPort();
            SerialPort1.DataBits = 8;
            SerialPort1.Handshake = Handshake.None;
            SerialPort1.Parity = Parity.None;
            SerialPort1.StopBits = StopBits.One;
            SerialPort1.BaudRate = BAUD;
            count = 0;
            // NUMLoops is copied so the loop runs exactly that many passes.
            int n = NUMLoops;
            while (n-- != 0)
            {
                DoIP();
                if (err)
                {
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        private static void DoIP()
        {
            IPHostEntry myIPs = Dns.GetHostEntry(Dns.GetHostName());
            // Resets an index left past the end if the list has shrunk since the last call.
            if (count > myIPs.AddressList.Count() - 1)
            {
                count = 0;
            }
            // Steps backwards with wraparound: with three addresses, count goes 0, then 2, 1, 0,
            // 2.
            count--;
            if (count == -1)
            {
                count = myIPs.AddressList.Count() - 1;
            }
            IPAddress addr = myIPs.AddressList[count];
            if (addr.AddressFamily == AddressFamily.InterNetwork)
            {
                if (addr.ToString() == "127.0.0.1")
                {
                    // The two-second pause happens only on the switch into loopback, not on
                    // repeats.
                    if (!IsLoopback)
                    {
                        cntr = 20;
                        Thread.Sleep(2000);
                        IsLoopback = true;
                    }
                }
                else
                {
                    if (IsLoopback)
                    {
                        cntr = 6;
                        IsLoopback = false;
                    }
                }
            }
            if (!SerialPort1.IsOpen)
            {
                try
                {
                    SerialPort1.Open();
                }
                catch (Exception)
                {
                    err = true;
                }
            }
            // Checked again because the open attempt above may have failed.
            if (SerialPort1.IsOpen)
            {
                SerialPort1.WriteLine("\r\n IPAddress = " + addr.ToString() + "\r\n");
            }
        }
    }
}
