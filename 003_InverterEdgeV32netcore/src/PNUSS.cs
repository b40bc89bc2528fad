// 003's own USS client: USS parameter reads (PKW) over TCP to a serial gateway, one drive per gateway port.
// Telegram: STX, LGE, ADR, 4 PKW words (PKE, IND, PWE1, PWE2), 2 PZD words, BCC (XOR of all bytes before it).
// PKE = task/reply code (4 bits) + parameter number modulo 2000; IND = page (parameter number / 2000) in the
// high nibble of its high byte, index in its low byte. Request 6 reads an array element; reply 4 is a word,
// 5 a double word, 7 an error (number in PWE2).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Net.Sockets;

namespace InverterEdgeV32netcore
{
    public struct USSClientStruct
    {
        public string HostIP;
        public string HostPort;
        public string InverterType;
        public string DeviceName;
        public string InverterName;
        public string CUName;
        public bool Connected;
        public bool InforDone;
        public PNUSS USSpro;
    }

    public class PNUSS
    {
        // One lock per gateway port: a request and its reply are never interleaved with another's.
        static readonly ConcurrentDictionary<string, object> gatewayLocks = new ConcurrentDictionary<string, object>();
        const int TimeoutMs = 1000;
        const byte STX = 0x02, ADR = 0;
        readonly string type;
        string ip, port;
        TcpClient client;
        NetworkStream stream;

        public PNUSS(string type, string ip, string port)
        {
            this.type = type;
            ConnectToDevice(ip, port);
        }

        public string ConnectToDevice(string ip, string port)
        {
            this.ip = ip;
            this.port = port;
            lock (Gateway)
            {
                try
                {
                    Close();
                    client = new TcpClient();
                    if (!client.ConnectAsync(ip, Convert.ToInt32(port)).Wait(TimeoutMs)) throw new TimeoutException("USS网关连接超时 " + ip + ":" + port);
                    client.ReceiveTimeout = TimeoutMs;
                    client.SendTimeout = TimeoutMs;
                    stream = client.GetStream();
                    return "0";
                }
                catch (Exception ex)
                {
                    Close();
                    return (ex.InnerException ?? ex).Message;
                }
            }
        }

        public void DisconnectDevice()
        {
            if (ip == null) return;
            lock (Gateway) { Close(); }
        }

        object Gateway { get { return gatewayLocks.GetOrAdd(ip + ":" + port, k => new object()); } }

        void Close()
        {
            stream?.Dispose();
            client?.Dispose();
            stream = null;
            client = null;
        }

        /// <summary>Reads one parameter element; dataType is u16, i16, u32, i32 or float.</summary>
        string Read(int parameter, int index, string dataType)
        {
            byte[] request = new byte[16];
            request[0] = STX;
            request[1] = 14;
            request[2] = ADR;
            SetWord(request, 3, (6 << 12) | (parameter % 2000));
            SetWord(request, 5, ((parameter / 2000) << 12) | (index & 0xFF));
            request[15] = Bcc(request, 15);
            byte[] reply = new byte[16];
            lock (Gateway)
            {
                try
                {
                    if (stream == null && ConnectToDevice(ip, port) != "0") throw new System.IO.IOException("USS网关未连接 " + ip + ":" + port);
                    stream.Write(request, 0, request.Length);
                    for (int got = 0, n; got < reply.Length; got += n)
                    {
                        n = stream.Read(reply, got, reply.Length - got);
                        if (n == 0) throw new System.IO.IOException("USS网关断开 " + ip + ":" + port);
                    }
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
            }
            if (reply[0] != STX || reply[15] != Bcc(reply, 15)) throw new System.IO.IOException("USS应答校验错误 p" + parameter + "[" + index + "]");
            int pke = GetWord(reply, 3), code = pke >> 12;
            if (code == 7) throw new InvalidOperationException("USS参数读取错误 p" + parameter + "[" + index + "] 错误号" + GetWord(reply, 9));
            if ((pke & 0x7FF) != parameter % 2000 || GetWord(reply, 5) != GetWord(request, 5)) throw new System.IO.IOException("USS应答不符 p" + parameter + "[" + index + "]");
            uint value = code == 5 || code == 2 ? (uint)(GetWord(reply, 7) << 16 | GetWord(reply, 9)) : (uint)GetWord(reply, 9);
            switch (dataType)
            {
                case "i16": return ((short)value).ToString();
                case "u16": return ((ushort)value).ToString();
                case "i32": return ((int)value).ToString();
                case "float": return BitConverter.Int32BitsToSingle((int)value).ToString("0.00");
                default: return value.ToString();
            }
        }

        static void SetWord(byte[] b, int at, int w) { b[at] = (byte)(w >> 8); b[at + 1] = (byte)w; }
        static int GetWord(byte[] b, int at) { return b[at] << 8 | b[at + 1]; }
        static byte Bcc(byte[] b, int count) { byte x = 0; for (int i = 0; i < count; i++) x ^= b[i]; return x; }

        /// <summary>Reads rows of { parameter, type, index } in order.</summary>
        string[] ReadList(string[,] list)
        {
            string[] result = new string[list.GetLength(0)];
            for (int i = 0; i < result.Length; i++)
                result[i] = Read(Convert.ToInt32(list[i, 0]), Convert.ToInt32(list[i, 2]), list[i, 1]);
            return result;
        }

        /// <summary>Reads indices from..from+count-1 of each parameter, column by column.</summary>
        string[] ReadColumns(string[,] list, int from, int count)
        {
            string[] result = new string[list.GetLength(0) * count];
            for (int c = 0; c < list.GetLength(0); c++)
                for (int j = 0; j < count; j++)
                    result[c * count + j] = Read(Convert.ToInt32(list[c, 0]), from + j, list[c, 1]);
            return result;
        }

        static readonly string[,] assetInfo = { { "203", "i16", "0" }, { "200", "u16", "0" }, { "300", "i16", "0" }, { "301", "u16", "0" }, { "304", "float", "0" }, { "305", "float", "0" }, { "307", "float", "0" }, { "310", "float", "0" }, { "311", "float", "0" }, { "400", "i16", "0" }, { "964", "u16", "0" }, { "964", "u16", "1" }, { "964", "u16", "2" }, { "964", "u16", "3" }, { "964", "u16", "4" }, { "964", "u16", "5" }, { "964", "u16", "6" } };
        static readonly string[,] fixedParameter = { { "296", "u16", "0" }, { "297", "u16", "0" }, { "18", "u32", "0" }, { "251", "u32", "0" }, { "252", "u32", "0" }, { "650", "u32", "0" }, { "651", "u32", "0" }, { "39", "float", "0" }, { "207", "float", "0" }, { "67", "float", "0" }, { "305", "float", "0" }, { "333", "float", "0" }, { "1084", "float", "0" }, { "1087", "float", "0" }, { "1530", "float", "0" }, { "1531", "float", "0" }, { "1538", "float", "0" }, { "1539", "float", "0" }, { "2002", "float", "0" }, { "2003", "float", "0" }, { "1800", "float", "0" }, { "210", "u16", "0" }, { "9976", "float", "0" } };
        static readonly string[,] parameterP500 = { { "505", "i16", "0" }, { "2000", "float", "0" }, { "2001", "float", "0" }, { "2002", "float", "0" }, { "2003", "float", "0" }, { "2004", "float", "0" } };
        static readonly string[,] realTimeData = { { "2", "i16", "0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float", "0" }, { "62", "float", "0" }, { "63", "float", "0" }, { "68", "float", "0" }, { "31", "float", "0" }, { "33", "float", "0" }, { "37", "float", "3" }, { "35", "float", "0" }, { "37", "float", "0" }, { "32", "float", "0" }, { "76", "float", "0" }, { "78", "float", "0" }, { "251", "u32", "0" }, { "37", "float", "0" }, { "207", "float", "0" }, { "305", "float", "0" }, { "1801", "float", "0" }, { "39", "float", "1" }, { "39", "float", "2" } };
        static readonly string[,] lastFaultPro = { { "945", "u16", "0" }, { "948", "u32", "0" }, { "2130", "u16", "0" }, { "2122", "u16", "0" }, { "2123", "u32", "0" }, { "2145", "u16", "0" }, { "952", "u16", "0" }, { "2111", "u16", "0" } };
        static readonly string[,] faultColumns = { { "945", "u16" }, { "949", "u32" } };
        static readonly string[,] faultCase = { { "945", "u16" }, { "948", "u32" } };

        /// <summary>p7758[0..19]: serial number, one character code each.</summary>
        public string[] SerialNo(string type) { return ReadColumns(new string[,] { { "7758", "u16" } }, 0, 20); }
        /// <summary>0–1 order number (p203, p200), 2–9 motor data (p300 … p400), 10–16 r964[0..6].</summary>
        public string[] AssetInfo(string type) { return ReadList(assetInfo); }
        /// <summary>The 23 fixed parameters of a G120 row, S7 order, the sampling time left to the caller.</summary>
        public string[] FixedParameter(string type) { return ReadList(fixedParameter); }
        /// <summary>p505 (unit system, "2" = percent) then the reference values p2000 … p2004 (speed, voltage, current, torque, power).</summary>
        public string[] ParameterP500(string type) { return ReadList(parameterP500); }
        /// <summary>24 values: status, fault/alarm numbers, control words, actual values, quality, references.</summary>
        public string[] RealTimeData(string type) { return ReadList(realTimeData); }
        /// <summary>Codes r945[0..7] then values r949[0..7] of the current fault case.</summary>
        public string[] FaultCurrent(string type) { return ReadColumns(faultColumns, 0, 8); }
        /// <summary>Latest fault code, time ms, days; latest alarm code, time ms, days; fault and alarm counters.</summary>
        public string[] LastFaultPro(string type) { return ReadList(lastFaultPro); }
        /// <summary>Codes r945[0..6] then times r948[0..6] of the seven latest faults.</summary>
        public string[] LastFault(string type) { return ReadColumns(faultCase, 0, 7); }
        /// <summary>r2114[0] ms and r2114[1] days of the drive clock.</summary>
        public string[] CUTime(string type) { return ReadColumns(new string[,] { { "2114", "u32" } }, 0, 2); }

        /// <summary>count / 8 fault records of 8 entries: code, value, come ms, come day, go ms, go day, component, attribute.</summary>
        public string[] FaultToRecord(int count, string type)
        {
            string[,] record = { { "945", "u16" }, { "949", "u32" }, { "948", "u32" }, { "2130", "u16" }, { "2109", "u32" }, { "2136", "u16" }, { "3120", "u32" }, { "3122", "u32" } };
            string[] result = new string[count / 8 * 8];
            for (int i = 0; i < count / 8; i++)
                for (int c = 0; c < 8; c++)
                    result[i * 8 + c] = Read(Convert.ToInt32(record[c, 0]), i, record[c, 1]);
            return result;
        }

        /// <summary>count alarms, column by column (entry j of column c at count*c + j): code, value, come ms, come day, go ms, go day, component, attribute.</summary>
        public string[] LastAlarm(int count, string type)
        {
            return ReadColumns(new string[,] { { "2122", "u16" }, { "2124", "i32" }, { "2123", "u32" }, { "2145", "u16" }, { "2125", "u32" }, { "2146", "u16" }, { "3121", "u32" }, { "3123", "u32" } }, 0, count);
        }

        /// <summary>A fault has gone: stores the drive's latest fault and alarm summary in the last-fault table.</summary>
        public void FaultToLastFaultrecord(USSClientStruct aa)
        {
            LastFaultToSQL(this, type, aa);
        }

        /// <summary>An alarm has gone: stores the latest fault and alarm summary of aa's drive in the last-fault table.</summary>
        public static void AlarmToLastFaultrecord(USSClientStruct aa)
        {
            LastFaultToSQL(aa.USSpro, aa.InverterType, aa);
        }

        static void LastFaultToSQL(PNUSS pro, string type, USSClientStruct aa)
        {
            try
            {
                string[] lastfault = pro.LastFaultPro(type);
                ArrayList row = new ArrayList { aa.DeviceName, aa.InverterName, string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now.ToLocalTime()) };
                row.AddRange(lastfault);
                row.Add("0");
                row.Add("0");
                EventPublish.DataToProtocolStruct data = new EventPublish.DataToProtocolStruct();
                data.SQLname = InverterEdgeV32.Program.SQLname;
                data.SQLTableName = InverterEdgeV32.Program.SQLLastFaultSheetName;
                data.DatatoMySQL = row;
                data.DeviceName = aa.DeviceName;
                data.InverterName = aa.InverterName;
                DataTable dt = MySQL.ReadDataFromSQL(data.SQLname, data.SQLTableName);
                data.Update = dt.Select("设备名称 = '" + aa.DeviceName?.Replace("'", "''") + "' and 变频器名称 = '" + aa.InverterName?.Replace("'", "''") + "'").Length > 0;
                EventPublish.DataToProtocols(data);
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "USS最后故障记录出错" + ex);
            }
        }
    }
}
