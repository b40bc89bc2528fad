/*
 * Exercises the Simotion collector end to end against a simulated OPC UA server and the test
 * database. Each test first shapes the inverterconfigfilter table (Configure leaves one Simotion
 * row, or none), then calls Start, which runs OPCUAThreadMain with a passed licence on a separate
 * thread and returns its result. SimotionCu fills the simulated CU before Start so the collector's
 * first reads find values. Because the collector keeps running in the background, checks mostly
 * poll the database with Edge.Until instead of reading once. The database and the static
 * Simotion.DataToThread are shared between tests, so every test removes its configuration row in a
 * finally block.
 */
using System;
using System.Threading;
using InverterEdgeV32netcore;
using MySqlConnector;
using OpcUaHelper;
using Xunit;
using Simotion = InverterEdgeV32netcore.SimotionOPCUA.Prgram;

namespace InverterEdge.Tests
{
    /// <summary>
    /// Simotion collection over OPC UA (SimotionOPCUA.Prgram.OPCUAThreadMain) from just behind the licence,
    /// against a simulated Simotion CU: CU_I with an infeed ALM_1 (object 2) and two drives (objects 3, 4).
    /// </summary>
    public class SimotionTests
    {
        private const string Device = "OPC-Line1";
        /// <summary>
        /// P and Get append the object name, ".Params." and the parameter, so P(s, "Drive_1",
        /// "2[0]", …) writes node "ns=2;s=drv/SINAMICS_Integrated/Drive_1.Params.2[0]".
        /// </summary>
        private const string Ua = "ns=2;s=drv/SINAMICS_Integrated/";
        /// <summary>
        /// Static readonly, so it is computed once; every monthly table name below uses this same
        /// suffix.
        /// </summary>
        private static readonly string Month = DateTime.Now.ToString("yyyy_MM");

        /// <summary>A licence as a passed check leaves it (the test's own value; nothing is stored).</summary>
        private static CheckLisence.Licesences Passed => new CheckLisence.Licesences { LicesenceOK = true };

        /// <summary>
        /// Runs the program's code on a thread of its own, as the program does, off the test's synchronization
        /// context: the uploads it starts (async void, waiting out the upload interval) must not hold the test open.
        /// </summary>
        private static void Run(Action action)
        {
            // A fresh thread has no synchronization context, so async void continuations started
            // by the collector go to the thread pool; Join still blocks until the action itself
            // returns.
            var thread = new Thread(() => action()) { IsBackground = true };
            thread.Start();
            thread.Join();
        }

        private static bool Start()
        {
            // Overwritten with OPCUAThreadMain's result once Join returns.
            bool simotion = true;
            Run(() => simotion = Simotion.OPCUAThreadMain(Passed));
            return simotion;
        }

        private static void P(SimulatedOpcUaServer s, string obj, string param, object value) => s.Set(Ua + obj + ".Params." + param, value);

        private static object Get(SimulatedOpcUaServer s, string obj, string param) => s.Get(Ua + obj + ".Params." + param);

        private static void Configure(string device, string address)
        {
            // Deleting every Simotion row first means the collector finds exactly the one row
            // inserted here.
            Db.Exec("DELETE FROM inverterconfigfilter WHERE deviceType = 'Simotion'");
            Db.Exec("INSERT INTO inverterconfigfilter (设备名称, deviceType, deviceIP, 控制单元名称, 整流单元名称, 逆变器1名称, 逆变器2名称, isRegenerating, trace1AxisName) " +
                    "VALUES (@d, 'Simotion', @a, 'CU_I', 'ALM_1', 'Drive_1', 'Drive_2', 'no', 'roll')", ("@d", device), ("@a", address));
        }

        private static void Clear(string device)
        {
            // Only the per-device tables; monthly tables may not exist yet and are cleared with a
            // try in the test itself.
            foreach (string table in new[] { "assetrecord", "inverterparameter", "inforecord", "faultrecord" })
                Db.Exec("DELETE FROM " + table + " WHERE 设备名称 = @d", ("@d", device));
        }

        private static long Count(string sql, params (string, object)[] p) => Convert.ToInt64(Db.Scalar(sql, p));

        /// <summary>The CU, its infeed and drives as the collector reads them; 9206/9208 and the trace answer like the device.</summary>
        private static SimulatedOpcUaServer SimotionCu(string url)
        {
            SimulatedOpcUaServer s = SimulatedOpcUaServer.Start(url);
            // Type 10 is the infeed and 11 a motor module, so objects 2, 3 and 4 become ALM_1,
            // Drive_1 and Drive_2; the zero entries after them end the list.
            int[] types = { 10, 11, 11 }, numbers = { 2, 3, 4 };
            for (int i = 0; i < 24; i++)
            {
                P(s, "CU_I", $"107[{i}]", i < 3 ? types[i] : 0);
                P(s, "CU_I", $"101[{i}]", i < 3 ? numbers[i] : 0);
            }
            string sn = "SNOPC0815";
            for (int i = 0; i < 20; i++) P(s, "CU_I", $"7758[{i}]", i < sn.Length ? (int)sn[i] : 0);
            for (int i = 0; i < 21; i++) P(s, "CU_I", $"7843[{i}]", 0);
            P(s, "CU_I", "2114[1]", 4321);
            // The r964 words feed the software version and production date asserted later; 9206,
            // 3102 and 4700 are stored as uint, the type the collector reads them back as.
            foreach (var (p, v) in new (string, object)[] { ("2", 10), ("2131", 0), ("2132", 0), ("9976", 35.5f), ("18", 4711),
                ("964[2]", 48), ("964[3]", 2024), ("964[4]", 1503), ("964[6]", 1504), ("9206[1]", 0u), ("9206[2]", 0u),
                ("3102[0]", 50000000u), ("3102[1]", 9000u), ("4700", 0u), ("4705", 0) })
                P(s, "CU_I", p, v);
            foreach (string p in new[] { "4710", "4711", "4715", "4716", "4720", "4721", "4722", "4723", "4730", "4731", "4732", "4733", "4734", "4735", "4736", "4737" })
                P(s, "CU_I", p, "0");
            // Eight trace channels, r4740 to r4747, of 1024 samples each, all zero until the trace
            // is reported done.
            for (int ch = 0; ch < 8; ch++)
                for (int j = 0; j < 1024; j++) P(s, "CU_I", $"{4740 + ch}[{j}]", 0f);

            foreach (string obj in new[] { "ALM_1", "Drive_1", "Drive_2" })
            {
                P(s, obj, "505[0]", 1);
                // "200" + j names parameters 2000 to 2006.
                for (int j = 0; j < 7; j++) P(s, obj, "200" + j, 100f);
                // Every fault and alarm buffer entry starts at zero, so only the entries set below
                // count as recorded cases.
                foreach (string p in new[] { "945", "949", "948", "2109", "3120", "3122", "2130", "2136", "2122", "2124", "2123", "2125", "3121", "3123", "2145", "2146" })
                    for (int k = 0; k < 64; k++) P(s, obj, $"{p}[{k}]", 0);
                for (int k = 0; k < 8; k++) P(s, obj, $"947[{k}]", 0);
            }
            // Values in almParams order: r70 600 and r899 60217 are what the realdata_alm assert
            // expects.
            float[] alm = { 10, 0, 0, 1151, 60217, 600, 50, 120, 70, 0, 0, 0, 0, 0 };
            string[] almParams = { "2", "2131", "2132", "898", "899", "70", "66", "68", "82", "3405", "3661", "3662", "74", "88" };
            for (int i = 0; i < alm.Length; i++) P(s, "ALM_1", almParams[i], alm[i]);
            // last acknowledged fault case (index 8): F30005, came at 40 000 000 ms, went at 45 000 000 ms of day 9000
            P(s, "ALM_1", "945[8]", 30005);
            P(s, "ALM_1", "948[8]", 40000000u);
            P(s, "ALM_1", "2130[8]", 9000u);
            P(s, "ALM_1", "2109[8]", 45000000u);
            P(s, "ALM_1", "2136[8]", 9000u);

            for (int d = 1; d <= 2; d++)
            {
                string obj = "Drive_" + d;
                string[] rt = { "2[0]", "2131[0]", "2132[0]", "898[0]", "899[0]", "70[0]", "62[0]", "63[0]", "68[0]", "79[0]", "80[0]", "37[3]", "35[0]", "37[1]", "32[0]", "76[0]", "78[0]", "251[0]", "37[0]", "207[0]", "305[0]", "1801[0]", "39[1]", "39[2]" };
                // Distinct values per drive and slot, 10·d + i; the following lines override the
                // status, fault, control word and DC link entries.
                for (int i = 0; i < rt.Length; i++) P(s, obj, rt[i], 10f * d + i);
                P(s, obj, "2[0]", 10);
                P(s, obj, "2131[0]", 0);
                P(s, obj, "2132[0]", 0);
                P(s, obj, "898[0]", 1151);
                P(s, obj, "70[0]", 600f + d);
                foreach (string p in new[] { "300", "301", "304", "305", "307", "310", "311", "400" }) P(s, obj, p, 1);
                string[] fix = { "296", "297", "251", "252", "650", "651", "39", "207", "67", "305", "333", "1084", "1087", "1530", "1531", "1538", "1539", "2002", "2003", "115", "1800", "210" };
                // 100·d + i per slot: Drive_2 gets p296 200 and p251 202, the data1 and data4
                // checked in inverterparameter.
                for (int i = 0; i < fix.Length; i++) P(s, obj, fix[i], 100f * d + i);
            }

            // 9206[1] picks the drive object, 9206[2] what 9208 shows (23 order number, 24 serial number)
            s.Written += (node, value) =>
            {
                if (node == Ua + "CU_I.Params.9206[2]")
                {
                    // Reads 9206[1] at the moment 9206[2] is written, so the collector must select
                    // the object first; for object 2 this yields "6SL-2" or "T-2".
                    string text = (Convert.ToUInt32(value) == 23 ? "6SL-" : "T-") + Get(s, "CU_I", "9206[1]");
                    // One character code per index, zero-padded to 50 entries.
                    for (int i = 0; i < 50; i++) P(s, "CU_I", $"9208[{i}]", i < text.Length ? (int)text[i] : 0);
                }
                if (node == Ua + "CU_I.Params.4700")
                    P(s, "CU_I", "4705", Convert.ToUInt32(value) == 1 ? 2 : 0);
            };
            return s;
        }

        [Fact]
        public void CollectsAssetsParametersFaultsRealDataEventsAndTraceFromSimotionCu()
        {
            // An address of its own, so this server does not collide with the other tests'
            // devices.
            const string url = "opc.tcp://127.0.8.1:4840";
            Clear(Device);
            Configure(Device, "127.0.8.1:diag1");
            SimulatedOpcUaServer s = SimotionCu(url);
            string realdata = "realdata" + Month, cu = "realdata_cu" + Month, lm = "realdata_alm" + Month, events = "eventrecord" + Month, trace = "infeedfaultrecord" + Month;
            foreach (string table in new[] { realdata, cu, lm, trace })
                try { Db.Exec($"DELETE FROM {table} WHERE 设备名称=@d", ("@d", Device)); } catch (MySqlException) { } // month not made yet
            try
            {
                Start();
                // The monthly tables are created before the reader's rows are awaited.
                InverterEdgeV32.Program.CreatNewAllTableOneYear(); // as ThreadMain does next

                Assert.Equal(1, Count("SELECT COUNT(*) FROM assetrecord WHERE 设备名称=@d AND 变频器名称='CU_I' AND 传动对象类型='S120CU' AND 软件版本='V4.8.15.04' AND 生产日期='2024-03-15'", ("@d", Device)));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM assetrecord WHERE 设备名称=@d AND 变频器名称='ALM_1' AND 传动对象类型='ALM' AND 装置序列号='6SL-2' AND SN编号='T-2'", ("@d", Device)));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM assetrecord WHERE 设备名称=@d AND 变频器名称='Drive_2' AND 传动对象类型='S120MM' AND 装置序列号='6SL-4' AND SN编号='T-4'", ("@d", Device)));
                // data3 4711 comes from the CU's p18 and data24 35.5 from its r9976.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM inverterparameter WHERE 设备名称=@d AND 变频器名称='Drive_2' AND data1='200' AND data3='4711' AND data4='202' AND data24='35.5'", ("@d", Device)));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM inforecord WHERE 设备名称=@d AND 变频器名称='ALM_1' AND data1='30005' AND data2='40000000'", ("@d", Device)));

                // Drive_2's r70 is 600 + 2 = 602.
                Assert.True(Edge.Until(() => Count($"SELECT COUNT(*) FROM {realdata} WHERE 设备名称=@d AND 变频器名称='Drive_2' AND 直流母线电压='602' AND 控制字='1151'", ("@d", Device)) > 0, 15000));
                Assert.True(Count($"SELECT COUNT(*) FROM {cu} WHERE 设备名称=@d AND 变频器名称='CU_I' AND 控制单元负荷率='35.5'", ("@d", Device)) > 0);
                Assert.True(Count($"SELECT COUNT(*) FROM {lm} WHERE 设备名称=@d AND 变频器名称='ALM_1' AND 直流母线电压='600' AND 状态字='60217'", ("@d", Device)) > 0);

                // the drive's status r2 changes: one event with its meaning
                string running = $"SELECT COUNT(*) FROM {events} WHERE 设备名称=@d AND 变频器名称='Drive_1' AND 事件类型_en='Running'";
                long before = Count(running, ("@d", Device));
                P(s, "Drive_1", "2[0]", 0);
                Assert.True(Edge.Until(() => Count(running, ("@d", Device)) == before + 1, 10000));

                // the trace is armed (4700 = 1, the CU answers 4705 = 2); once the reader has seen it armed, the CU fills and ends it
                Assert.True(Edge.Until(() => "2".Equals(Get(s, "CU_I", "4705")?.ToString()), 10000));
                // on the infeed's drive object (2): signal r62 in bits 16…, the object in bits 10…
                Assert.Equal((62 << 16 | 2 << 10).ToString(), Get(s, "CU_I", "4730")?.ToString());
                string cuRows = $"SELECT COUNT(*) FROM {cu} WHERE 设备名称=@d";
                long armed = Count(cuRows, ("@d", Device));
                // Two more CU rows guarantee at least one full reader pass after the armed state
                // was seen.
                Assert.True(Edge.Until(() => Count(cuRows, ("@d", Device)) >= armed + 2, 10000));
                for (int ch = 0; ch < 8; ch++)
                    for (int j = 0; j < 1024; j++) P(s, "CU_I", $"{4740 + ch}[{j}]", ch * 1000f + j);
                P(s, "CU_I", "4705", 4);
                Assert.True(Edge.Until(() => Count($"SELECT COUNT(*) FROM {trace} WHERE 设备名称=@d AND 变频器名称='ALM_1'", ("@d", Device)) == 1024, 15000));
                Assert.Equal(1, Count($"SELECT COUNT(*) FROM {trace} WHERE 设备名称=@d AND data1='5' AND data2='1005' AND data8='7005'", ("@d", Device)));

                // a new fault case on the infeed: the last one moves to index 16, F30012 is recorded with its duration
                foreach (var (p, v) in new (string, object)[] { ("945[16]", 30005), ("948[16]", 40000000u), ("2130[16]", 9000u), ("2109[16]", 45000000u), ("2136[16]", 9000u),
                    ("945[8]", 30012), ("949[8]", 7), ("948[8]", 46000000u), ("2130[8]", 9000u), ("2109[8]", 46600000u), ("2136[8]", 9000u),
                    ("947[0]", 30012), ("949[0]", 7) })
                    P(s, "ALM_1", p, v);
                // Setting the current fault code r2131 is what makes the reader look at the fault
                // buffer again.
                P(s, "ALM_1", "2131", 30012f);
                // data7 is the duration in minutes: 46 600 000 − 46 000 000 ms on the same day is
                // 600 s, so 10.
                Assert.True(Edge.Until(() => Count("SELECT COUNT(*) FROM faultrecord WHERE 设备名称=@d AND 变频器名称='ALM_1' AND data1='F30012' AND data2='7' AND data7='10'", ("@d", Device)) == 1, 10000));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM inforecord WHERE 设备名称=@d AND 变频器名称='ALM_1' AND data1='30012'", ("@d", Device)));
                Assert.True(Edge.Until(() => Count($"SELECT COUNT(*) FROM {lm} WHERE 设备名称=@d AND 故障代码='F30012-111/7/7'", ("@d", Device)) > 0, 10000));

                // the 12 h timer's pass, under the licence it was started with: an event of the infeed's fault
                long faults = Count($"SELECT COUNT(*) FROM {events} WHERE 设备名称=@d AND 变频器名称='ALM_1' AND 故障代码='30012'", ("@d", Device));
                // Calls the aux pass directly with the drives Start found, instead of waiting for
                // the timer to fire.
                var timer = new InverterEdgeV32.MyTimer(1) { Tag = new Simotion.ThreadAuxSetOPC { DataToAux = Simotion.DataToThread } };
                Run(() => new Simotion.OPCUAThreadStruct().AuxThread1OPC(timer, null));
                Assert.Equal(faults + 1, Count($"SELECT COUNT(*) FROM {events} WHERE 设备名称=@d AND 变频器名称='ALM_1' AND 故障代码='30012'", ("@d", Device)));
            }
            finally
            {
                // Stopping the server lets the collector's connections fail rather than keep
                // reading a later test's data.
                SimulatedOpcUaServer.Stop(url);
                Db.Exec("DELETE FROM inverterconfigfilter WHERE 设备名称 = @d", ("@d", Device));
            }
        }

        [Fact]
        public void CuThatDoesNotAnswerStartsNothing()
        {
            const string device = "OPC-Silent";
            Clear(device);
            Configure(device, "127.0.8.2:diag1");
            long from = Edge.LogLength;
            try
            {
                Assert.False(Start());
                Assert.True(Edge.LogHas(from, "连接失败：opc.tcp://127.0.8.2:4840", 5000));
                // A failed start leaves no drive list behind.
                Assert.Empty(Simotion.DataToThread);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM assetrecord WHERE 设备名称=@d", ("@d", device)));
            }
            finally
            {
                Db.Exec("DELETE FROM inverterconfigfilter WHERE 设备名称 = @d", ("@d", device));
            }
        }

        [Fact]
        public void ConfigurationWithoutSimotionRowStartsNothing()
        {
            Db.Exec("DELETE FROM inverterconfigfilter WHERE deviceType = 'Simotion'");
            long from = Edge.LogLength;

            // Start returns false when no Simotion row is configured.
            Assert.False(Start());
            Assert.Empty(Simotion.DataToThread);
            // Waits 500 ms to show that no asset write was ever logged.
            Assert.False(Edge.LogHas(from, "写入资产信息", 500));
        }
    }
}
