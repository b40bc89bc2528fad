// Stand-in for a USS drive behind a serial-to-TCP gateway port (a device, not rebuilt): a loopback TCP
// server that answers USS parameter read telegrams (PKW task 6, array element) from a parameter table
// that tests fill. Telegram as 003's PNUSS sends it: STX, LGE, ADR, PKE, IND, PWE1, PWE2, 2 PZD words, BCC;
// page (parameter / 2000) in the high nibble of IND, index in its low byte. Replies 4 (word), 5 (double
// word) or 7 (error: 0 = no such parameter, 101 = task not supported). See README (stubs/).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UssStandIn
{
    public class UssDrive : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly ConcurrentDictionary<(int, int), (uint, bool)> table = new ConcurrentDictionary<(int, int), (uint, bool)>();

        /// <summary>False: telegrams are taken and never answered (a drive that is off the bus).</summary>
        public bool Answers = true;
        public int Port { get; }

        public UssDrive()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void SetWord(int parameter, int index, int value) { table[(parameter, index)] = ((uint)(ushort)value, false); }
        public void SetDoubleWord(int parameter, int index, uint value) { table[(parameter, index)] = (value, true); }
        public void SetFloat(int parameter, int index, float value) { SetDoubleWord(parameter, index, (uint)BitConverter.SingleToInt32Bits(value)); }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                byte[] t = new byte[16];
                try
                {
                    while (true)
                    {
                        for (int got = 0, n; got < t.Length; got += n)
                            if ((n = stream.Read(t, got, t.Length - got)) == 0) return;
                        if (t[0] != 0x02 || t[15] != Bcc(t) || !Answers) continue;
                        int pke = t[3] << 8 | t[4], ind = t[5] << 8 | t[6];
                        int parameter = (ind >> 12) * 2000 + (pke & 0x7FF), index = ind & 0xFF;
                        int reply = 7;
                        uint value = 0;
                        if (pke >> 12 != 6) value = 101;
                        else if (table.TryGetValue((parameter, index), out (uint, bool) v)) { value = v.Item1; reply = v.Item2 ? 5 : 4; }
                        t[3] = (byte)(reply << 4 | (pke >> 8 & 0x07));
                        t[7] = (byte)(value >> 24); t[8] = (byte)(value >> 16); t[9] = (byte)(value >> 8); t[10] = (byte)value;
                        for (int i = 11; i < 15; i++) t[i] = 0;
                        t[15] = Bcc(t);
                        stream.Write(t, 0, t.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        static byte Bcc(byte[] t) { byte x = 0; for (int i = 0; i < 15; i++) x ^= t[i]; return x; }

        public void Dispose() { listener.Stop(); }
    }
}
