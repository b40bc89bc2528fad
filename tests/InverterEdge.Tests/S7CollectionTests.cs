using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InverterEdgeV32netcore;
using MySqlConnector;
using Sharp7;
using Xunit;
using Program = InverterEdgeV32netcore.InverterEdgeV32.Program;

namespace InverterEdge.Tests
{
    /// <summary>
    /// One S7 start behind the licence, shared by the S7 tests: a configured control unit (drive
    /// object 1) with an infeed (object 3) and a motor module (object 2), a configured drive that
    /// does not answer, a customer-defined row and a capacitor drive; then the program's own steps
    /// in the order ThreadMain calls them after a licence pass.
    /// </summary>
    public static class S7Edge
    {
        public const string Device = "S7Line", Cu = "S7CU", Lm = "S7ALM", Axis = "S7Axis1", Ip = "127.0.6.1";
        public const string OffDevice = "S7Off", OffIp = "127.0.6.2", CapacitorIp = "127.0.6.3";
        public static SimulatedDrive Drive;
        public static long LogFrom, CapacitorLogFrom;
        public static string Month => DateTime.Now.ToString("yyyy_MM");
        public static string CapacitorLog => Path.Combine(capacitor_alone_dll.Capacitor.LogPath, "capacitor.txt");
        static readonly object Gate = new object();
        static bool started;

        public static void Start()
        {
            lock (Gate)
            {
                if (started) return;
                started = true;
                Edge.StartOnce();
                // ThreadMain sets the database log path once it has looked for older copies
                Assert.True(Edge.Until(() => MySQL.Logpath != null, 10000));
                Drive = SimulatedDrive.Add(Ip);
                Fill(Drive);
                SimulatedDrive.Remove(OffIp);
                Db.Exec("DELETE FROM inverterconfigfilter");
                Db.Exec("DELETE FROM userdataconfig");
                // the config watch restarts the program on UpdateFlag 1; no test sets it
                Db.Exec("UPDATE inverterconfig SET UpdateFlag='0'");
                foreach (string table in new[] { "assetrecord", "inverterparameter", "faultrecord", "inforecord", "realdata" + Month, "realdata_alm" + Month,
                    "realdata_cu" + Month, "eventrecord" + Month, "userdefined" + Month, "infeedfaultrecord" + Month, "currentrecord" })
                {
                    try { Db.Exec($"DELETE FROM {table} WHERE 设备名称 IN (@a, @b)", ("@a", Device), ("@b", OffDevice)); }
                    catch (MySqlException) { } // month not made yet
                }
                // an asset row the drive that does not answer left on an earlier start
                Db.Exec("INSERT INTO assetrecord (设备名称, 变频器名称, 装置序列号, 功率单元类型) VALUES (@off, 'S7OffAxis', 'T-OFF0001', '0')", ("@off", OffDevice));
                // by position: device, type, address, CU, LM, axis 1 … 6, brake, trace 1/2 axis, speed, UpdateFlag, trace on, data on
                Db.Exec("INSERT INTO inverterconfigfilter VALUES (@d, 'S120', @ip, @cu, @lm, @ax, '', '', '', '', '', '0', '', '', '', '0', 'false', 'true', NULL)," +
                        " (@off, 'S120', @offip, 'S7OffCU', '', 'S7OffAxis', '', '', '', '', '', '0', '', '', '', '0', 'false', 'true', NULL)",
                    ("@d", Device), ("@ip", Ip), ("@cu", Cu), ("@lm", Lm), ("@ax", Axis), ("@off", OffDevice), ("@offip", OffIp));
                // as the web writes it, by position: device, inverter, name, unit, CU, drive object, parameter, index, type, remark, bit
                Db.Exec("INSERT INTO userdataconfig VALUES (NULL, @d, @ax, 'speed', 'rpm', @cu, '2', '63', '0', 'Float', '', '0')," +
                        " (NULL, @d, @ax, 'hours', 'h', @cu, '2', '251', '0', 'Uint32', '', '0'), (NULL, @d, @ax, 'ready', '', @cu, '2', '899', '0', 'Bool', '', '4')",
                    ("@d", Device), ("@ax", Axis), ("@cu", Cu));
                Db.Exec("UPDATE capacitor.ip_address SET ip_control='0', ip_cu0=@ip WHERE ip_addresscol='1'", ("@ip", CapacitorIp));
                LogFrom = Edge.LogLength;
                CapacitorLogFrom = File.Exists(CapacitorLog) ? new FileInfo(CapacitorLog).Length : 0;

                Run(() =>
                {
                    Program.CreatNewAllTableOneYear();
                    Program.Backup();
                    Program.DataToThread = Program.Intialization();
                    Assert.True(Program.dataon && Program.DataToThread[0] != null, "Intialization found no drive");
                    Assert.True(MySQL.MySQLStatus(Program.SQLname));
                    Program.AessettoMySQL(Program.DataToThread);
                    Program.FixParameters(Program.DataToThread);
                    Program.FaultAlarmRecord(Program.DataToThread);
                    Program.DataToThread = (InverterEdgeV32.ThreadParameterStruct[][])typeof(Program)
                        .GetMethod("ReorganizeArray", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Program.DataToThread });
                    new Thread(() => Program.Thread(Program.hourstart, Program.minitestart, 0)) { IsBackground = true }.Start();
                });
            }
        }

        /// <summary>Runs program steps as on ThreadMain's own thread: the program's async void uploads are not xunit's to wait for.</summary>
        public static void Run(Action steps)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try { steps(); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        /// <summary>Sets a parameter of a drive object: a float as a real, any other value as a (16 or 32 bit) word.</summary>
        public static void Set(SimulatedDrive d, int driveObject, int parameter, int index, object value)
        {
            if (value is float f) d.SetReal(parameter, driveObject, index, f);
            else d.SetDWord(parameter, driveObject, index, unchecked((uint)Convert.ToInt32(value)));
        }

        public static void Fill(SimulatedDrive d)
        {
            // control unit: drive object list (p107 type, p101 number), r964 identity, serial numbers, RTC, CU data
            int[] types = { 1, 10, 11, 0 }, numbers = { 1, 3, 2, 0 };
            for (int i = 0; i < 14; i++)
            {
                Set(d, 1, 107, i, i < types.Length ? types[i] : 0);
                Set(d, 1, 101, i, i < numbers.Length ? numbers[i] : 0);
            }
            int[] r964 = { 42, 5001, 501, 2019, 1203, 7, 1700 };
            for (int i = 0; i < r964.Length; i++) Set(d, 1, 964, i, r964[i]);
            string sn = "T-S7CU000001";
            for (int i = 0; i < 20; i++)
            {
                Set(d, 1, 7758, i, i < sn.Length ? sn[i] : 0);
                Set(d, 1, 7843, i, 0);
                Set(d, 1, 9208, i, i < sn.Length ? sn[i] : 0);
            }
            Set(d, 1, 2114, 1, 3600);
            Set(d, 1, 3102, 0, 43200000);
            Set(d, 1, 3102, 1, 20000);
            foreach (var (p, v) in new (int, object)[] { (2, 10), (2131, 0), (2132, 0), (9976, 2345f), (18, 4711), (4705, 1), (4710, 0) })
                Set(d, 1, p, 0, v);
            Set(d, 1, 4705, 1, 0); // traces: 1 waiting, none recorded

            // infeed (ALM): real-time data, p505, power unit codes
            foreach (var (p, v) in new (int, object)[] { (2, 0), (2131, 0), (2132, 0), (898, 1151), (899, 61239), (70, 600.5f), (66, 50f), (68, 20.5f),
                (82, 15.5f), (3405, 3), (3661, 400f), (3662, 398.5f), (74, 0.95f), (88, 600f), (505, 1), (203, 100), (200, 16001) })
                Set(d, 3, p, 0, v);

            // motor module: real-time data (S120MMParamters), power unit and motor, fixed parameters
            foreach (var (p, v) in new (int, object)[] { (2, 0), (2131, 0), (2132, 0), (898, 1151), (899, 61239), (70, 600.5f), (62, 1450f), (63, 1448.25f),
                (68, 12.5f), (79, 11f), (80, 4.75f), (35, 65.25f), (32, 3.5f), (76, 2.5f), (78, 12.25f), (251, 123456), (207, 20.5f), (305, 10f),
                (1801, 4f), (505, 1), (252, 7890), (1300, 21), (203, 100), (200, 10015), (300, 1), (301, 17), (304, 400f), (307, 5.5f), (310, 50f),
                (311, 1450f), (400, 2051), (296, 3), (297, 4), (650, 8760), (651, 12), (67, 25f), (333, 50f), (1084, 1500f), (1087, -1500f),
                (1530, 100f), (1531, -100f), (1538, 50f), (1539, -50f), (2002, 20f), (2003, 30f), (115, 4000f), (1800, 4f), (210, 600) })
                Set(d, 2, p, 0, v);
            Set(d, 2, 37, 0, 48f);
            Set(d, 2, 37, 1, 45.5f);
            Set(d, 2, 37, 3, 41.2f);
            Set(d, 2, 39, 0, 1500.5f);
            Set(d, 2, 39, 1, 1234.5f);
            Set(d, 2, 39, 2, 0.25f);

            // motor module fault buffer (952 cases, then per case: code, value, come ms, go ms, component, attribute, come day, go day)
            Set(d, 2, 952, 0, 3);
            int[][] faults = { new[] { 7860, 5, 36000000, 37800000, 1, 11, 20000, 20000 }, new[] { 30001, 6, 80000000, 80600000, 2, 12, 19999, 19999 },
                new[] { 7900, 7, 1000000, 1090000, 3, 13, 19998, 19998 } };
            int[] faultParameters = { 945, 949, 948, 2109, 3120, 3122, 2130, 2136 };
            for (int c = 0; c < faults.Length; c++)
                for (int p = 0; p < faultParameters.Length; p++) Set(d, 2, faultParameters[p], 8 * c, faults[c][p]);
            // alarm buffer: counter, then code, value, come ms, go ms, component, attribute, come day, go day
            Set(d, 2, 2111, 0, 1);
            int[] alarm = { 7965, 99, 40000000, 40060000, 4, 14, 20000, 20000 };
            int[] alarmParameters = { 2122, 2124, 2123, 2125, 3121, 3123, 2145, 2146 };
            for (int p = 0; p < alarmParameters.Length; p++) Set(d, 2, alarmParameters[p], 0, alarm[p]);
        }

        public static DataTable Rows(string sql, params (string, object)[] parameters)
        {
            using var conn = new MySqlConnection("server=datamysql;user=root;database=" + Db.Name);
            using var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
            var table = new DataTable();
            new MySqlDataAdapter(cmd).Fill(table);
            return table;
        }

        /// <summary>Values of a row from column 1 on (the Id left out).</summary>
        public static string[] Values(DataRow row) => row.ItemArray.Skip(1).Select(v => v.ToString()).ToArray();
    }

    public class S7CollectionTests
    {
        [Fact]
        public void StartUpWritesAssetsParametersFaultsAndReaderWritesRealDataAndEvents()
        {
            S7Edge.Start();
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            DataTable assets = S7Edge.Rows("SELECT * FROM assetrecord WHERE 设备名称=@d ORDER BY Id", ("@d", S7Edge.Device));
            Assert.Equal(3, assets.Rows.Count);
            string[] identity = { S7Edge.Ip, S7Edge.Cu, S7Edge.Lm };
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Cu, today }.Concat(identity).Concat(new[] { "S120CU", "CU320-2 PN", "V5.01.17.00", "2019-12-03", "7", "-", "6SL3040-1MA01-0AA0", "T-S7CU000001", "-", "-", "-", "-", "0" }), S7Edge.Values(assets.Rows[0]));
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Lm, today }.Concat(identity).Concat(new[] { "ALM", "CU320-2 PN", "V5.01.17.00", "2019-12-03", "7", "SINAMICS S", "6SL3330-7TE32-1AAX", "T-S7CU000001", "-", "-", "-", "-", "0" }), S7Edge.Values(assets.Rows[1]));
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Axis, today }.Concat(identity).Concat(new[] { "S120MM", "CU320-2 PN", "V5.01.17.00", "2019-12-03", "7", "SINAMICS S", "6SL3130-7TE21-6AXX", "T-S7CU000001", "异步电机", "17", "400.00V/10.00A/5.50KW/50.00Hz/1450.00rpm", "2048 1 Vpp A/B EnDat 多圈 4096", "0" }), S7Edge.Values(assets.Rows[2]));

            // fixed parameters of the motor module: p296, p297, CU p18, p251 … p1800, p210, CU p9976
            DataTable parameters = S7Edge.Rows("SELECT * FROM inverterparameter WHERE 设备名称=@d", ("@d", S7Edge.Device));
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Axis, today, "3", "4", "4711", "123456", "7890", "8760", "12", "1500.50", "20.50", "25.00", "10.00", "50.00", "1500.00", "-1500.00", "100.00", "-100.00", "50.00", "-50.00", "20.00", "30.00", "4000.00", "4.00", "600", "2345.00" }, S7Edge.Values(parameters.Rows.Cast<DataRow>().Single()));

            // fault history (cases 0, 8, 16 of the buffer) and the newest alarm, timed against the drive's clock
            DataTable faults = S7Edge.Rows("SELECT * FROM faultrecord WHERE 设备名称=@d ORDER BY Id", ("@d", S7Edge.Device));
            Assert.Equal(new[] { "F7860|5|1|11|30.00", "F30001|6|2|12|10.00", "F7900|7|3|13|1.50", "A7965|99|4|14|1.00" },
                faults.Rows.Cast<DataRow>().Select(r => string.Join("|", r["data1"], r["data2"], r["data5"], r["data6"], r["data7"])));
            DateTime come = DateTime.Parse(faults.Rows[0]["data3"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now.AddHours(-2) - come).TotalSeconds, -5, 30);
            Assert.Equal(new[] { "30001", "80000000", "19999", "7965", "40000000", "20000", "3", "1", "0", "0" },
                S7Edge.Values(S7Edge.Rows("SELECT * FROM inforecord WHERE 设备名称=@d", ("@d", S7Edge.Device)).Rows[0]).Skip(3));

            // a reader thread: real data of the motor module, the infeed and the control unit
            string realdata = "realdata" + S7Edge.Month;
            Assert.True(Edge.Until(() => S7Edge.Rows($"SELECT * FROM {realdata} WHERE 设备名称=@d", ("@d", S7Edge.Device)).Rows.Count > 0, 15000));
            Assert.Equal(new[] { "0", "0", "0", "1151", "61239", "600.50", "1450.00", "1448.25", "12.50", "11.00", "4.75", "41.20", "65.25", "45.50", "3.50", "2.50", "12.25", "123456", "48.00", "0.61", "1.25", "4.00", "1234.50", "0.25" },
                S7Edge.Values(S7Edge.Rows($"SELECT * FROM {realdata} WHERE 设备名称=@d AND 变频器名称=@a LIMIT 1", ("@d", S7Edge.Device), ("@a", S7Edge.Axis)).Rows[0]).Skip(4));
            Assert.Equal(new[] { "0", "0", "0", "1151", "61239", "600.50", "50.00", "20.50", "15.50", "3", "400.00", "398.50", "0.95", "600.00" },
                S7Edge.Values(S7Edge.Rows($"SELECT * FROM realdata_alm{S7Edge.Month} WHERE 设备名称=@d LIMIT 1", ("@d", S7Edge.Device)).Rows[0]).Skip(4));
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Cu, today }.Concat(new[] { "10", "0", "0", "23.45" }),
                S7Edge.Values(S7Edge.Rows($"SELECT * FROM realdata_cu{S7Edge.Month} WHERE 设备名称=@d LIMIT 1", ("@d", S7Edge.Device)).Rows[0]).Where((v, i) => i != 3));

            // a change of the motor module's state r2 writes an event
            string events = "eventrecord" + S7Edge.Month;
            Assert.True(Edge.Until(() => S7Edge.Rows($"SELECT * FROM {events} WHERE 设备名称=@d AND 变频器名称=@a", ("@d", S7Edge.Device), ("@a", S7Edge.Axis)).Rows.Count > 0, 5000));
            S7Edge.Set(S7Edge.Drive, 2, 2, 0, 41);
            Assert.True(Edge.Until(() => S7Edge.Rows($"SELECT * FROM {events} WHERE 设备名称=@d AND 变频器名称=@a AND 事件类型_en LIKE '%Switching on inhibited - set （ON/OFF1 ）=0%'", ("@d", S7Edge.Device), ("@a", S7Edge.Axis)).Rows.Count == 1, 5000));

            // the drive that does not answer is logged and left out; its stored asset row is kept
            Assert.True(Edge.LogHas(S7Edge.LogFrom, "S7建立连接失败", 1000));
            Assert.Equal("T-OFF0001", S7Edge.Rows("SELECT * FROM assetrecord WHERE 设备名称=@d", ("@d", S7Edge.OffDevice)).Rows.Cast<DataRow>().Single()["装置序列号"]);
            Assert.Equal(0, S7Edge.Rows($"SELECT * FROM {realdata} WHERE 设备名称=@d", ("@d", S7Edge.OffDevice)).Rows.Count);
        }

        [Fact]
        public void CustomerDefinedRowsCarryTheConfiguredParametersThenTheBits()
        {
            S7Edge.Start();
            string table = "userdefined" + S7Edge.Month;
            Assert.True(Edge.Until(() => S7Edge.Rows($"SELECT * FROM {table} WHERE 设备名称=@d", ("@d", S7Edge.Device)).Rows.Count > 0, 10000));
            // r63 (Float), r251 (Uint32), padding to eight values, then bit 4 of r899 (0xEF37) and padding
            string[] row = S7Edge.Values(S7Edge.Rows($"SELECT * FROM {table} WHERE 设备名称=@d LIMIT 1", ("@d", S7Edge.Device)).Rows[0]);
            Assert.Equal(new[] { S7Edge.Device, S7Edge.Axis, DateTime.Now.ToString("yyyy/MM/dd") }, row.Take(3));
            Assert.Equal(new[] { "1448.25", "123456", "0", "0", "0", "0", "0", "0", "1", "0", "0", "0", "0", "0", "0", "0" }, row.Skip(4));
        }

        [Fact]
        public void CapacitorThreadRunsMainEntryOnTheCapacitorDrives()
        {
            S7Edge.Start();
            try
            {
                Assert.True(Edge.LogHas(S7Edge.LogFrom, "电容辅助线程", 5000));
                Assert.True(Edge.Until(() =>
                {
                    using var fs = new FileStream(S7Edge.CapacitorLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    fs.Seek(S7Edge.CapacitorLogFrom, SeekOrigin.Begin);
                    string text = new StreamReader(fs).ReadToEnd();
                    return text.Contains("_ip:" + S7Edge.CapacitorIp + ",") && text.Contains("_驱动系统0_" + S7Edge.CapacitorIp + ":Connection failed");
                }, 10000));
            }
            finally
            {
                Db.Exec("UPDATE capacitor.ip_address SET ip_control='1', ip_cu0='' WHERE ip_addresscol='1'");
            }
        }

        [Fact]
        public void TracesAreRecordedWhenTheDriveReportsThemDone()
        {
            S7Edge.Start();
            SimulatedDrive d = S7Edge.Drive;
            for (int t = 0; t < 1024; t++)
                for (int i = 0; i < 8; i++)
                {
                    d.SetReal(4740 + i, 1, t, i * 10 + t % 10);
                    if (i < 4) d.SetReal(4750 + i, 1, t, i + t);
                }
            string fault = "infeedfaultrecord" + S7Edge.Month, cu = $"SELECT COUNT(*) FROM realdata_cu{S7Edge.Month} WHERE 设备名称=@d";
            // fault trace armed (r4705 2 with p4710 8), then done (4): 1024 samples of r4740 … r4747 of the traced infeed
            S7Edge.Set(d, 1, 4710, 0, 8);
            S7Edge.Set(d, 1, 4705, 0, 2);
            long passes = Convert.ToInt64(Db.Scalar(cu, ("@d", S7Edge.Device)));
            Assert.True(Edge.Until(() => Convert.ToInt64(Db.Scalar(cu, ("@d", S7Edge.Device))) > passes + 1, 5000));
            S7Edge.Set(d, 1, 4705, 0, 4);
            Assert.True(Edge.Until(() => Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {fault} WHERE 设备名称=@d", ("@d", S7Edge.Device))) == 1024, 15000));
            S7Edge.Set(d, 1, 4705, 0, 1);
            DataTable samples = S7Edge.Rows($"SELECT * FROM {fault} WHERE 设备名称=@d ORDER BY Id", ("@d", S7Edge.Device));
            Assert.Equal(new[] { S7Edge.Lm, "0.0000", "10.0000", "20.0000", "30.0000", "40.0000", "50.0000", "60.0000", "70.0000" }, S7Edge.Values(samples.Rows[0]).Skip(1).Where((v, i) => i > 2 || i == 0));
            Assert.Equal("73.0000", samples.Rows[1023]["data8"].ToString());

            // current trace done (r4705[1] 4): 1024 samples of r4750 … r4753, then the trace is stopped (p4700[1] 0)
            S7Edge.Set(d, 1, 4700, 1, 1);
            S7Edge.Set(d, 1, 4705, 1, 4);
            Assert.True(Edge.Until(() => d.GetDWord(4700, 1, 1) == 0, 10000));
            S7Edge.Set(d, 1, 4705, 1, 0);
            Assert.True(Edge.Until(() => Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM currentrecord WHERE 设备名称=@d", ("@d", S7Edge.Device))) >= 1024, 5000));
            DataRow last = S7Edge.Rows("SELECT * FROM currentrecord WHERE 设备名称=@d ORDER BY Id LIMIT 1023, 1", ("@d", S7Edge.Device)).Rows[0];
            Assert.Equal(new[] { S7Edge.Lm, "1023.00", "1024.00", "1025.00", "1026.00" }, new[] { last["变频器名称"], last["data1"], last["data2"], last["data3"], last["data4"] }.Select(v => v.ToString()));
        }

        [Fact]
        public void TraceOfAMotorModuleIsSetUpOnTheControlUnitThenStarted()
        {
            S7Edge.Start();
            // a drive of its own, so the reader's isn't touched; it reports the trace waiting for its trigger
            SimulatedDrive d = SimulatedDrive.Add("127.0.6.4");
            S7Edge.Set(d, 1, 4705, 0, 1);
            var client = new MethodLibrary.S7Struct { client = new S7Client() };
            client.client.ConnectTo("127.0.6.4", 0, 0);
            client.s7multivar = new S7MultiVar(client.client);

            Assert.True(Program.Trace1Active(client, 2, "S120MM", S7Edge.Axis));

            // signals r62, r63, r70 … of drive object 2 (signal × 65536 + object × 1024), settings, trigger r2139.3, started
            Assert.Equal(new uint[] { 62 * 65536 + 2048, 63 * 65536 + 2048, 70 * 65536 + 2048, 77 * 65536 + 2048 }, new[] { 4730, 4731, 4732, 4737 }.Select(p => d.GetDWord(p, 1, 0)));
            Assert.Equal(new uint[] { 6, 8, 8 }, new[] { 4710, 4715, 4716 }.Select(p => d.GetDWord(p, 1, 0)));
            Assert.Equal(new[] { 4f, 4096f, -2048f, 4f }, new[] { 4720, 4721, 4722, 4723 }.Select(p => d.GetReal(p, 1, 0)));
            Assert.Equal(2139u * 65536 + 2048 + 3, d.GetDWord(4711, 1, 0));
            Assert.Equal(1u, d.GetDWord(4700, 1, 0));
            SimulatedDrive.Remove("127.0.6.4");
        }

        [Fact]
        public void DailyPassRecordsEachDriveObjectsStateAndDropsRowsWithStatusWordZero()
        {
            S7Edge.Start();
            string events = "eventrecord" + S7Edge.Month, realdata = "realdata" + S7Edge.Month;
            S7Edge.Set(S7Edge.Drive, 1, 2132, 0, 7965);
            long running = Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {events} WHERE 变频器名称=@l AND 事件类型_en='Running'", ("@l", S7Edge.Lm)));
            // DelValidData takes the day from the month's first and last rows; rows without a date (other tests') stop it
            Db.Exec($"DELETE FROM {realdata} WHERE 日期 IS NULL OR 日期=''");
            Db.Exec($"INSERT INTO {realdata} (设备名称, 变频器名称, 日期, 时间, 状态字) VALUES (@d, 'S7Stale', @day, '00:00:00 0ms', '0')", ("@d", S7Edge.Device), ("@day", DateTime.Now.ToString("yyyy/MM/dd")));
            try
            {
                S7Edge.Run(() =>
                {
                    Program.AuxEvent(Program.DataToThread);
                    Program.DelValidData();
                });
            }
            finally
            {
                S7Edge.Set(S7Edge.Drive, 1, 2132, 0, 0);
            }

            Assert.Equal(1L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {events} WHERE 变频器名称=@c AND 事件类型='报警' AND 报警代码='A7965' AND 事件等级='1'", ("@c", S7Edge.Cu))));
            Assert.Equal(running + 1, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {events} WHERE 变频器名称=@l AND 事件类型_en='Running'", ("@l", S7Edge.Lm))));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {realdata} WHERE 变频器名称='S7Stale'")));
            Assert.True(Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {realdata} WHERE 变频器名称=@a", ("@a", S7Edge.Axis))) > 0);
        }

        [Fact]
        public void CollectionSwitchedOffInTheConfigurationConnectsNothing()
        {
            S7Edge.Start();
            long from = Edge.LogLength;
            // the first configured row's data switch (column 17) decides for all drives
            Db.Exec("UPDATE inverterconfigfilter SET dataon='false' WHERE 设备名称=@d", ("@d", S7Edge.Device));
            try
            {
                InverterEdgeV32.ThreadParameterStruct[][] drives = null;
                S7Edge.Run(() => drives = Program.Intialization());
                Assert.False(Program.dataon);
                Assert.Null(drives[0]);
                Assert.True(Edge.LogHas(from, "系统状态设置中未激活数据采集", 2000));
            }
            finally
            {
                Db.Exec("UPDATE inverterconfigfilter SET dataon='true' WHERE 设备名称=@d", ("@d", S7Edge.Device));
            }
        }

        [Fact]
        public void ADriveListThatCannotBeScannedLeavesNoDriveSoTheStartReadsTheConfigurationAgain()
        {
            S7Edge.Start();
            // a motor module listed before any control unit: its slot has no row to go in
            SimulatedDrive d = SimulatedDrive.Add("127.0.6.5");
            S7Edge.Set(d, 1, 107, 0, 11);
            S7Edge.Set(d, 1, 101, 0, 2);
            Db.Exec("INSERT INTO inverterconfigfilter VALUES ('S7Odd', 'S120', '127.0.6.5', 'OddCU', '', 'OddAxis', '', '', '', '', '', '0', '', '', '', '0', 'false', 'true', NULL)");
            int drives = Program.CUnumber;
            try
            {
                InverterEdgeV32.ThreadParameterStruct[][] found = null;
                S7Edge.Run(() => found = Program.Intialization());
                Assert.Null(found[0]);
            }
            finally
            {
                Program.CUnumber = drives;
                Db.Exec("DELETE FROM inverterconfigfilter WHERE 设备名称='S7Odd'");
                SimulatedDrive.Remove("127.0.6.5");
            }
        }

        [Fact]
        public void ReaderReconnectsWhenTheDriveIsBack()
        {
            S7Edge.Start();
            string realdata = "realdata" + S7Edge.Month, count = $"SELECT COUNT(*) FROM {realdata} WHERE 变频器名称=@a";
            // the customer-defined thread has no reconnect: let it store its rows first
            Assert.True(Edge.Until(() => S7Edge.Rows($"SELECT * FROM userdefined{S7Edge.Month} WHERE 设备名称=@d", ("@d", S7Edge.Device)).Rows.Count > 0, 10000));
            long from = Edge.LogLength;
            SimulatedDrive.Remove(S7Edge.Ip);
            Assert.True(Edge.LogHas(from, "断线重新连接" + S7Edge.Ip, 5000));
            long rows = Convert.ToInt64(Db.Scalar(count, ("@a", S7Edge.Axis)));
            Thread.Sleep(300);
            Assert.Equal(rows, Convert.ToInt64(Db.Scalar(count, ("@a", S7Edge.Axis))));

            SimulatedDrive back = SimulatedDrive.Add(S7Edge.Ip);
            S7Edge.Fill(back);
            S7Edge.Drive = back;
            Assert.True(Edge.Until(() => Convert.ToInt64(Db.Scalar(count, ("@a", S7Edge.Axis))) > rows, 5000));
        }

        [Fact]
        public void AlarmFoundPastTheNewestEightUpdatesItsOwnLastFaultRowAndAnActiveAlarmHasNoWrappedDuration()
        {
            S7Edge.Start();
            SimulatedDrive d = S7Edge.Drive;
            // the infeed: a fault count, so its last fault is read, and one alarm, still active (go day 0), at buffer index 8 only;
            // its alarm counter 2 (the motor module read after it has 1)
            int[] alarm = { 7966, 98, 40000000, 0, 4, 14, 20000, 0 };
            int[] alarmParameters = { 2122, 2124, 2123, 2125, 3121, 3123, 2145, 2146 };
            S7Edge.Set(d, 3, 952, 0, 1);
            S7Edge.Set(d, 3, 2111, 0, 2);
            for (int p = 0; p < alarm.Length; p++) S7Edge.Set(d, 3, alarmParameters[p], 8, alarm[p]);
            try
            {
                S7Edge.Run(() => Program.FaultAlarmRecord(Program.DataToThread));
                DataRow last = S7Edge.Rows("SELECT * FROM inforecord WHERE 设备名称=@d AND 变频器名称=@l", ("@d", S7Edge.Device), ("@l", S7Edge.Lm)).Rows[0];
                Assert.Equal(new object[] { "7966", "2" }, new[] { last["data4"], last["data8"] });
                Assert.StartsWith("-", S7Edge.Rows("SELECT data7 FROM faultrecord WHERE 变频器名称=@l AND data1='A7966'", ("@l", S7Edge.Lm)).Rows[0][0].ToString());
            }
            finally
            {
                foreach (int p in alarmParameters) S7Edge.Set(d, 3, p, 8, 0);
                S7Edge.Set(d, 3, 952, 0, 0);
                S7Edge.Set(d, 3, 2111, 0, 0);
                Db.Exec("DELETE FROM inforecord WHERE 变频器名称=@l", ("@l", S7Edge.Lm));
                Db.Exec("DELETE FROM faultrecord WHERE 变频器名称=@l", ("@l", S7Edge.Lm));
            }
        }

        [Fact]
        public void AssetNamesNoLongerConfiguredAreTheOnesToDelete()
        {
            // more configured names than stored ones: still the stored name that is no longer configured
            Assert.Equal(new[] { "M3" }, Program.Assetisrepeat(new() { "M1", "M 2", "M4" }, new() { "M1", "M3" }));
        }

        [Fact]
        public void FaultRecordRunAgainWithNoNewFaultWritesNothing()
        {
            S7Edge.Start();
            string count = "SELECT (SELECT COUNT(*) FROM faultrecord WHERE 设备名称=@d) * 100 + (SELECT COUNT(*) FROM inforecord WHERE 设备名称=@d)";
            Assert.Equal(401L, Convert.ToInt64(Db.Scalar(count, ("@d", S7Edge.Device))));
            // the daily pass finds the stored last fault and alarm unchanged
            S7Edge.Run(() => Program.FaultAlarmRecord(Program.DataToThread));
            Assert.Equal(401L, Convert.ToInt64(Db.Scalar(count, ("@d", S7Edge.Device))));
        }
    }
}
