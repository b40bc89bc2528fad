// Stand-in for the Sharp7 S7 client library (not served here): S7Client, S7MultiVar, S7, S7Drv with
// the members the parts call. A SINAMICS drive is a device: it is not rebuilt; each IP has an
// in-process simulated drive (SimulatedDrive) whose parameter memory the tests fill.
using System;
using System.Collections.Generic;

namespace Sharp7
{
    /// <summary>
    /// Parameter memory of one simulated drive: parameter number and address (drive object × 1024 +
    /// index), each slot one 4-byte big-endian word. A parameter exists on a drive object once it has
    /// been set or written; reading one that does not exist fails.
    /// </summary>
    public class SimulatedDrive
    {
        static readonly Dictionary<string, SimulatedDrive> drives = new Dictionary<string, SimulatedDrive>();
        readonly Dictionary<(int, int), byte[]> slots = new Dictionary<(int, int), byte[]>();
        readonly HashSet<(int, int)> parameters = new HashSet<(int, int)>();

        /// <summary>Puts a new, empty drive at the IP (replacing any there).</summary>
        public static SimulatedDrive Add(string ip)
        {
            lock (drives) { return drives[ip] = new SimulatedDrive(); }
        }

        public static void Remove(string ip)
        {
            lock (drives) { drives.Remove(ip); }
        }

        public static SimulatedDrive At(string ip)
        {
            lock (drives) { return ip != null && drives.TryGetValue(ip, out SimulatedDrive d) ? d : null; }
        }

        public void SetReal(int parameter, int driveObject, int index, float value)
        {
            byte[] b = new byte[4];
            S7.SetRealAt(b, 0, value);
            Write(parameter, driveObject * 1024 + index, b, 0, 4);
        }

        public void SetDWord(int parameter, int driveObject, int index, uint value)
        {
            byte[] b = new byte[4];
            S7.SetUDIntAt(b, 0, value);
            Write(parameter, driveObject * 1024 + index, b, 0, 4);
        }

        public float GetReal(int parameter, int driveObject, int index)
        {
            return S7Drv.GetRealAt(Slot(parameter, driveObject * 1024 + index), 0);
        }

        public uint GetDWord(int parameter, int driveObject, int index)
        {
            byte[] b = Slot(parameter, driveObject * 1024 + index);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        byte[] Slot(int parameter, int address)
        {
            lock (slots) { return slots.TryGetValue((parameter, address), out byte[] b) ? (byte[])b.Clone() : new byte[4]; }
        }

        /// <summary>Writes size bytes from buffer[offset]: whole words slot by slot, a shorter value
        /// right-aligned in its word (as a 16-bit value stands in a 32-bit word).</summary>
        internal void Write(int parameter, int address, byte[] buffer, int offset, int size)
        {
            lock (slots)
            {
                for (int done = 0; done < size; done += 4, address++)
                {
                    int n = Math.Min(4, size - done);
                    byte[] word = new byte[4];
                    Array.Copy(buffer, offset + done, word, 4 - n, n);
                    slots[(parameter, address)] = word;
                    parameters.Add((parameter, address / 1024));
                }
            }
        }

        /// <summary>Reads size bytes into buffer[offset]; false when the parameter does not exist.</summary>
        internal bool Read(int parameter, int address, byte[] buffer, int offset, int size)
        {
            lock (slots)
            {
                if (!parameters.Contains((parameter, address / 1024)))
                {
                    return false;
                }
                for (int done = 0; done < size; done += 4, address++)
                {
                    int n = Math.Min(4, size - done);
                    Array.Copy(Slot(parameter, address), 4 - n, buffer, offset + done, n);
                }
                return true;
            }
        }
    }

    public class S7Client
    {
        internal const int errConnect = 1, errNotConnected = 2, errNoParameter = 3, errBuffer = 4;
        SimulatedDrive connected;
        string address;

        /// <summary>The connected drive; null once it is removed from its IP (the line is lost).</summary>
        internal SimulatedDrive drive
        {
            get { return connected != null && SimulatedDrive.At(address) == connected ? connected : null; }
        }

        public bool Connected
        {
            get { return drive != null; }
        }

        /// <summary>Connects to the simulated drive at the IP; an IP without one fails.</summary>
        public int ConnectTo(string Address, int Rack, int Slot)
        {
            address = Address;
            connected = SimulatedDrive.At(Address);
            return connected == null ? errConnect : 0;
        }

        public int Disconnect()
        {
            connected = null;
            return 0;
        }

        public string ErrorText(int Error)
        {
            switch (Error)
            {
                case 0: return "OK";
                case errConnect: return "Connection failed";
                case errNotConnected: return "Not connected";
                case errNoParameter: return "Parameter not available";
                case errBuffer: return "Buffer too small";
                default: return "Error " + Error.ToString();
            }
        }

        internal static int WordSize(int WordLen)
        {
            return WordLen == 8 || WordLen == 6 ? 4 : WordLen == 4 ? 2 : 1;
        }

        /// <summary>Reads Amount elements of parameter ParameterNumber of drive object DONumber from
        /// index Start (WordLen 8: reals, big-endian, 4 bytes each).</summary>
        public int ReadDrvArea(int DONumber, int ParameterNumber, int Start, int Amount, int WordLen, byte[] Buffer)
        {
            int size = Amount * WordSize(WordLen);
            SimulatedDrive drive = this.drive;
            if (drive == null) return errNotConnected;
            if (Buffer.Length < size) return errBuffer;
            return drive.Read(ParameterNumber, DONumber * 1024 + Start, Buffer, 0, size) ? 0 : errNoParameter;
        }

        /// <summary>Writes Size bytes to parameter DBNumber at address Start (drive object × 1024 + index).</summary>
        public int DBWrite(int DBNumber, int Start, int Size, byte[] Buffer)
        {
            SimulatedDrive drive = this.drive;
            if (drive == null) return errNotConnected;
            if (Buffer.Length < Size) return errBuffer;
            drive.Write(DBNumber, Start, Buffer, 0, Size);
            return 0;
        }
    }

    /// <summary>One request of many items: Add… then Read or Write; the items are then cleared.</summary>
    public class S7MultiVar
    {
        readonly S7Client client;
        readonly List<(int db, int start, int size, byte[] buffer)> items = new List<(int, int, int, byte[])>();
        public int[] Results = new int[0];

        public S7MultiVar(S7Client Client)
        {
            client = Client;
        }

        public bool Add<T>(int Area, int WordLen, int DBNumber, int Start, int Amount, ref T[] Buffer)
        {
            items.Add((DBNumber, Start, Amount * S7Client.WordSize(WordLen), Buffer as byte[]));
            return true;
        }

        public int Read()
        {
            return Run(false);
        }

        public int Write()
        {
            return Run(true);
        }

        int Run(bool write)
        {
            Results = new int[items.Count];
            SimulatedDrive drive = client.drive;
            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                if (drive == null) Results[i] = S7Client.errNotConnected;
                else if (it.buffer == null || it.buffer.Length < it.size) Results[i] = S7Client.errBuffer;
                else if (write) drive.Write(it.db, it.start, it.buffer, 0, it.size);
                else if (!drive.Read(it.db, it.start, it.buffer, 0, it.size)) Results[i] = S7Client.errNoParameter;
            }
            items.Clear();
            return drive == null ? S7Client.errNotConnected : 0;
        }
    }

    /// <summary>Big-endian helpers.</summary>
    public static class S7
    {
        public static void SetIntAt(byte[] Buffer, int Pos, short Value)
        {
            Buffer[Pos] = (byte)(Value >> 8);
            Buffer[Pos + 1] = (byte)Value;
        }

        public static void SetUDIntAt(byte[] Buffer, int Pos, uint Value)
        {
            Buffer[Pos] = (byte)(Value >> 24);
            Buffer[Pos + 1] = (byte)(Value >> 16);
            Buffer[Pos + 2] = (byte)(Value >> 8);
            Buffer[Pos + 3] = (byte)Value;
        }

        public static void SetRealAt(byte[] Buffer, int Pos, float Value)
        {
            SetUDIntAt(Buffer, Pos, BitConverter.SingleToUInt32Bits(Value));
        }
    }

    public static class S7Drv
    {
        public static float GetRealAt(byte[] Buffer, int Pos)
        {
            uint v = (uint)(Buffer[Pos] << 24 | Buffer[Pos + 1] << 16 | Buffer[Pos + 2] << 8 | Buffer[Pos + 3]);
            return BitConverter.UInt32BitsToSingle(v);
        }
    }
}
