using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using InverterEdgeV32netcore;
using UssStandIn;
using Xunit;
using static InverterEdgeV32netcore.InverterEdgeV32;

namespace InverterEdge.Tests
{
    /// <summary>USS collection (USS.USSMain) from just behind the licence, against USS drive stand-ins on loopback ports.</summary>
    public class UssCollectionTests
    {
        // every parameter the USS job reads: number, how many indices, w word / d double word / f float
        private static readonly (int, int, char)[] Reads =
        {
            (203, 1, 'w'), (200, 1, 'w'), (300, 1, 'w'), (301, 1, 'w'), (304, 1, 'f'), (305, 1, 'f'), (307, 1, 'f'), (310, 1, 'f'), (311, 1, 'f'), (400, 1, 'w'), (964, 7, 'w'),
            (296, 1, 'w'), (297, 1, 'w'), (18, 1, 'd'), (251, 1, 'd'), (252, 1, 'd'), (650, 1, 'd'), (651, 1, 'd'), (39, 3, 'f'), (207, 1, 'f'), (67, 1, 'f'), (333, 1, 'f'),
            (1084, 1, 'f'), (1087, 1, 'f'), (1530, 1, 'f'), (1531, 1, 'f'), (1538, 1, 'f'), (1539, 1, 'f'), (1800, 1, 'f'), (210, 1, 'w'), (9976, 1, 'f'),
            (505, 1, 'w'), (2000, 1, 'f'), (2001, 1, 'f'), (2002, 1, 'f'), (2003, 1, 'f'), (2004, 1, 'f'),
            (2, 1, 'w'), (2131, 1, 'w'), (2132, 1, 'w'), (898, 1, 'w'), (899, 1, 'w'), (70, 1, 'f'), (62, 1, 'f'), (63, 1, 'f'), (68, 1, 'f'), (31, 1, 'f'), (33, 1, 'f'),
            (37, 4, 'f'), (35, 1, 'f'), (32, 1, 'f'), (76, 1, 'f'), (78, 1, 'f'), (1801, 1, 'f'),
            (945, 8, 'w'), (949, 8, 'd'), (948, 8, 'd'), (2130, 8, 'w'), (2109, 8, 'd'), (2136, 8, 'w'), (3120, 8, 'd'), (3122, 8, 'd'),
            (2122, 1, 'w'), (2123, 1, 'd'), (2145, 1, 'w'), (952, 1, 'w'), (2111, 1, 'w'), (2114, 2, 'd')
        };

        private static string Month => DateTime.Now.ToString("yyyy_MM");

        /// <summary>A running G120 drive: p505 as given, p2001 = 20 V, p2002 = 30 A, r70 = 50, r67 = 50, drive clock at day 812 12:00.</summary>
        private static UssDrive NewDrive(int p505)
        {
            var d = new UssDrive();
            foreach (var (p, n, k) in Reads)
                for (int i = 0; i < n; i++)
                {
                    if (k == 'w') d.SetWord(p, i, 0);
                    else if (k == 'd') d.SetDoubleWord(p, i, 0);
                    else d.SetFloat(p, i, 0);
                }
            d.SetWord(203, 0, 114);
            d.SetWord(300, 0, 1);
            d.SetFloat(304, 0, 400); d.SetFloat(305, 0, 10); d.SetFloat(307, 0, 5.5f); d.SetFloat(310, 0, 50); d.SetFloat(311, 0, 1450);
            int[] r964 = { 42, 6213, 47, 7, 1203, 0, 1000 };
            for (int i = 0; i < r964.Length; i++) d.SetWord(964, i, r964[i]);
            d.SetWord(505, 0, p505);
            d.SetFloat(2001, 0, 20);
            d.SetFloat(2002, 0, 30);
            d.SetFloat(70, 0, 50);
            d.SetFloat(67, 0, 50);
            d.SetWord(898, 0, 0x047F);
            d.SetDoubleWord(2114, 0, 43200000u);
            d.SetDoubleWord(2114, 1, 812u);
            return d;
        }

        /// <summary>Puts a fault in history slot 0 (the older ones move down): came a minute ago, went 30 s later.</summary>
        private static void AddFault(UssDrive d, Dictionary<(int, int), uint> history, int code, uint comeMs)
        {
            int[] ps = { 945, 949, 948, 2130, 2109, 2136, 3120, 3122 };
            for (int slot = 7; slot > 0; slot--)
                foreach (int p in ps) history[(p, slot)] = history.TryGetValue((p, slot - 1), out uint v) ? v : 0;
            uint[] values = { (uint)code, 3, comeMs, 812, comeMs + 30000, 812, 0, 0 };
            for (int c = 0; c < 8; c++) history[(ps[c], 0)] = values[c];
            foreach (var ((p, i), v) in history)
                if (p == 945 || p == 2130 || p == 2136) d.SetWord(p, i, (int)v); else d.SetDoubleWord(p, i, v);
        }

        /// <summary>
        /// Configures the drives as the web does (one inverterconfig row each, address host:port), as the licence
        /// check hands them on in inverterconfigfilter, then runs what ThreadMain runs behind the licence for rows
        /// with a colon: USS.USSMain, then the monthly tables. Its worker threads keep running.
        /// </summary>
        private static void RunUss(string device, params UssDrive[] drives)
        {
            Edge.StartOnce();
            Assert.True(Edge.Until(() => MySQL.Logpath != null, 10000));
            foreach (string table in new[] { "inverterconfigfilter", "assetrecord", "inverterparameter", "faultrecord", "inforecord" })
                Db.Exec($"DELETE FROM {table} WHERE 设备名称 LIKE @d", ("@d", device + "-%"));
            for (int i = 0; i < drives.Length; i++)
                Db.Exec("INSERT INTO inverterconfigfilter VALUES (@d, 'G120', @ip, @cu, '', @inv, '', '', '', '', '', '0', '', '', '', '0', '0', '1', null)",
                    ("@d", $"{device}-{i}"), ("@ip", "127.0.0.1:" + drives[i].Port), ("@cu", $"CU{i}"), ("@inv", $"G120_{i}"));

            DataTable allip = MySQL.ReadDataFromSQL(Program.SQLname, Program.SQLInverterConfigKey);
            DataTable uss = allip.Clone();
            foreach (DataRow row in allip.Rows)
                if (row[2].ToString().Contains(":") && row[0].ToString().StartsWith(device + "-")) uss.Rows.Add(row.ItemArray);
            // on a plain thread, as the program runs it: no test synchronization context for its async uploads
            var main = new System.Threading.Thread(() => { USS.USSMain(uss); Program.CreatNewAllTableOneYear(); });
            main.Start();
            main.Join();
        }

        private static object Realdata(string device, string column) =>
            Db.Scalar($"SELECT {column} FROM realdata{Month} WHERE 设备名称 = @d ORDER BY Id DESC LIMIT 1", ("@d", device));

        /// <summary>The workers loop for ever: the stand-ins stop answering, so they go on at one slow pass a second.</summary>
        private static void Quiet(IEnumerable<UssDrive> drives)
        {
            foreach (UssDrive d in drives) d.Answers = false;
        }

        [Fact]
        public void UssMainRecordsAssetFixedParametersFaultsAndRealData()
        {
            UssDrive a = NewDrive(2), b = NewDrive(1);
            AddFault(a, new Dictionary<(int, int), uint>(), 7860, 43140000);
            try
            {
                RunUss("USSJOB", a, b);

                Assert.True(Edge.Until(() => Realdata("USSJOB-0", "Id") != null && Realdata("USSJOB-1", "Id") != null, 20000), "no real data rows");
                Assert.Equal("10.00", Realdata("USSJOB-0", "直流母线电压"));   // 50 % × p2001 20 V / 100
                Assert.Equal("50.00", Realdata("USSJOB-1", "直流母线电压"));   // p505 1: as read
                Assert.Equal("G120_0", Realdata("USSJOB-0", "变频器名称"));
                // a change of r2 (operating display) becomes an event
                a.SetWord(2, 0, 10);
                Assert.True(Edge.Until(() => Db.Scalar($"SELECT 事件类型_en FROM eventrecord{Month} WHERE 设备名称 = 'USSJOB-0' ORDER BY Id DESC LIMIT 1") is string e && e.StartsWith("Operation - set"), 10000), "no event");

                Assert.Equal("CU240E-2", Db.Scalar("SELECT 控制单元型号 FROM assetrecord WHERE 设备名称 = 'USSJOB-0'"));
                Assert.Equal("PM240 (SINAMICS G120/S120)", Db.Scalar("SELECT 装置订货号 FROM assetrecord WHERE 设备名称 = 'USSJOB-1'"));
                Assert.Equal("400.00V/10.00A/5.50KW/50.00Hz/1450.00rpm", Db.Scalar("SELECT 电机型号 FROM assetrecord WHERE 设备名称 = 'USSJOB-0'"));

                Assert.Equal("15.00", Db.Scalar("SELECT data10 FROM inverterparameter WHERE 设备名称 = 'USSJOB-0'"));   // p67 50 % × p2002 30 A
                Assert.Equal("50.00", Db.Scalar("SELECT data10 FROM inverterparameter WHERE 设备名称 = 'USSJOB-1'"));
                Assert.Equal("500", Db.Scalar("SELECT data21 FROM inverterparameter WHERE 设备名称 = 'USSJOB-1'"));

                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM faultrecord WHERE 设备名称 = 'USSJOB-0' AND data1 = '7860' AND data2 = '3' AND data7 = '0.50'"));
                Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM faultrecord WHERE 设备名称 = 'USSJOB-1'"));
                Assert.Equal("7860", Db.Scalar("SELECT data1 FROM inforecord WHERE 设备名称 = 'USSJOB-0'"));
            }
            finally { Quiet(new[] { a, b }); }
        }

        [Fact]
        public void MoreThanTenDrivesAreGroupedByGatewayIntoWorkersEachWithItsOwnP505()
        {
            MethodInfo reorganize = typeof(USS).GetMethod("ReorganizeArrayByUSS", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string[], List<USSClientStruct>[]> group = ips => (List<USSClientStruct>[])reorganize.Invoke(null,
                new object[] { ips.Select((ip, i) => new USSClientStruct { HostIP = ip, InverterName = "D" + i }).ToArray() });

            // 6, 5 and 3 drives behind three gateways: the two largest share a worker until it holds 10 or more
            string[] ips = Enumerable.Repeat("127.0.0.2", 6).Concat(Enumerable.Repeat("127.0.0.3", 3)).Concat(Enumerable.Repeat("127.0.0.4", 5)).ToArray();
            var workers = group(ips).Where(w => w != null).ToArray();
            Assert.Equal(2, workers.Length);
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.4" }, workers[0].Select(d => d.HostIP).Distinct());
            Assert.Equal(11, workers[0].Count);
            Assert.All(workers[1], d => Assert.Equal("127.0.0.3", d.HostIP));
            // ten or fewer: one worker a drive, whatever the gateway
            Assert.Equal(3, group(new[] { "127.0.0.2", "127.0.0.2", "127.0.0.2" }).Count(w => w.Count == 1));

            // eleven drives behind one gateway are polled by one worker; each keeps its own P505
            UssDrive[] drives = Enumerable.Range(0, 11).Select(i => NewDrive(i == 0 ? 2 : 1)).ToArray();
            try
            {
                RunUss("USSGRP", drives);

                Assert.True(Edge.Until(() => Realdata("USSGRP-0", "Id") != null && Realdata("USSGRP-10", "Id") != null, 20000), "no real data rows");
                Assert.Equal("10.00", Realdata("USSGRP-0", "直流母线电压"));
                Assert.Equal("50.00", Realdata("USSGRP-10", "直流母线电压"));
            }
            finally { Quiet(drives); }
        }

        [Fact]
        public void DriveWhoseGatewayDoesNotAnswerIsLoggedAndTheOthersGoOn()
        {
            UssDrive dead = NewDrive(1), alive = NewDrive(1);
            dead.Answers = false;
            AddFault(alive, new Dictionary<(int, int), uint>(), 7860, 43140000);
            long from = Edge.LogLength;
            try
            {
                RunUss("USSDEAD", dead, alive);

                Assert.True(Edge.LogHas(from, "记录故障数据出错"));
                Assert.True(Edge.Until(() => Realdata("USSDEAD-1", "Id") != null, 20000), "no real data rows of the drive that answers");
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM assetrecord WHERE 设备名称 = 'USSDEAD-1'"));
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM inverterparameter WHERE 设备名称 = 'USSDEAD-1'"));
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM faultrecord WHERE 设备名称 = 'USSDEAD-1' AND data1 = '7860'"));
                Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM assetrecord WHERE 设备名称 = 'USSDEAD-0'"));
                Assert.Null(Realdata("USSDEAD-0", "Id"));
            }
            finally { Quiet(new[] { dead, alive }); }
        }

        [Fact]
        public void FaultAppearingInTheFaultBufferBecomesAFaultRecord()
        {
            UssDrive d = NewDrive(1);
            var history = new Dictionary<(int, int), uint>();
            AddFault(d, history, 7800, 43000000);
            try
            {
                RunUss("USSFLT", d);
                Assert.True(Edge.Until(() => Realdata("USSFLT-0", "Id") != null, 20000), "no real data rows");
                // the stored last fault is found again, so the history already recorded is not recorded twice
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM faultrecord WHERE 设备名称 = 'USSFLT-0' AND data1 = '7800'"));
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM inforecord WHERE 设备名称 = 'USSFLT-0'"));

                // fault 7900 comes (the drive shows it as its current fault), then is acknowledged
                AddFault(d, history, 7900, 43100000);
                d.SetWord(2131, 0, 7900);
                Assert.True(Edge.Until(() => (Realdata("USSFLT-0", "故障代码") as string ?? "").StartsWith("7900-11/3/3"), 10000), "current fault not shown");
                d.SetWord(2131, 0, 0);

                Assert.True(Edge.Until(() => (long)Db.Scalar("SELECT COUNT(*) FROM faultrecord WHERE 设备名称 = 'USSFLT-0' AND data1 = '7900' AND data7 = '0.50'") == 1, 10000), "no fault record of 7900");
                Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM inforecord WHERE 设备名称 = 'USSFLT-0'"));
                Assert.Equal("7900", Db.Scalar("SELECT data1 FROM inforecord WHERE 设备名称 = 'USSFLT-0'"));
            }
            finally { Quiet(new[] { d }); }
        }
    }
}
