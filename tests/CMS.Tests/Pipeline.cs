/*
 * Builds the whole CMS pipeline against the shared MySQL server and in-process OPC UA servers
 * before each test of the class. The constructor first empties the tables and inserts the asset
 * rows, then fills server A's nodes with channel values, limits, statuses and spectra, and gives B
 * zero speed and no messages. It then sets the CMSOPC and MySQL statics, starts the threads, and
 * blocks on WaitRows until the analysis has produced rows. Sql, Rows and WaitRows each open their
 * own connection, so the tests can call them from any thread.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using CMS;
using MySqlConnector;
using OpcUaHelper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CMS.Tests
{
    /// <summary>
    /// CMS as its Main sets it up on Linux, from just behind the licence check: two simulated
    /// vibration modules (B with no channel, then A with channels 1 and 3), Intialization, this
    /// month's tables, then RealThread, ProcessThread and AnalyseCMS on background threads.
    /// Asset C (no module) is added after Intialization for the analysis.
    /// </summary>
    public class Pipeline
    {
        /// <summary>
        /// The hosts of these two URLs match the module IPs given to MotorA and MotorB in the asset
        /// rows.
        /// </summary>
        public const string UrlA = "opc.tcp://127.0.0.1:4840";
        public const string UrlB = "opc.tcp://127.0.0.2:4840";
        /// <summary>
        /// These are computed once per test process from local time: a slash-separated day, and a
        /// year_month that matches the suffix of the month tables.
        /// </summary>
        public static readonly string Today = DateTime.Now.ToString("yyyy/MM/dd");
        public static readonly string Month = DateTime.Now.ToString("yyyy_MM");

        public Pipeline()
        {
            // Cleaning first keeps rows left by an earlier test from satisfying the WaitRows calls
            // below.
            Clean();
            // B gets an empty channel 1 name and no other channel names, so it has no named
            // channel.
            Sql("motoredge_v1", "INSERT INTO asset (产线名称,设备名称,模块IP,通道1名称,机械类型) VALUES ('LineB','MotorB','127.0.0.2','','M')");
            Sql("motoredge_v1", "INSERT INTO asset (产线名称,设备名称,模块IP,通道1名称,通道3名称,机械类型) VALUES ('LineA','MotorA','127.0.0.1','DE','NDE','M')");
            SimulatedOpcUaServer a = SimulatedOpcUaServer.Start(UrlA);
            a.Set("ns=2;s=General.CurrentSpeed", 1480.5f);
            // A message line is date, time, severity and text, separated by tabs and stamped with
            // today's date.
            a.Set("ns=2;s=General.Messages", new[] { DateTime.Now.ToString("yyyy-MM-dd") + "\t08:00:00\tWarning\tCh.1: DKW warning" });
            foreach (int n in new[] { 1, 3 })
            {
                string[] kinds = { "DKW", "aRMS", "vRMS", "aPeak" };
                for (int k = 0; k < kinds.Length; k++)
                {
                    // Values follow n × 1.25 + k. For example, channel 1 DKW is 1.25, and channel
                    // 3 aPeak is 3.75 + 3 = 6.75, which is above the 6.25 warning level and below
                    // the 9.5 alarm level.
                    a.Set("ns=2;s=Vibration.Channel" + n + "." + kinds[k], n * 1.25f + k);
                    a.Set("ns=2;s=Vibration.Channel" + n + "." + kinds[k] + ".Monitoring Status", 2f);
                    a.Set("ns=2;s=Vibration.Channel" + n + "." + kinds[k] + ".Alarm Level", 9.5f);
                    a.Set("ns=2;s=Vibration.Channel" + n + "." + kinds[k] + ".Warning Level", 6.25f);
                    a.Set("ns=2;s=Vibration.Channel" + n + "." + kinds[k] + ".Quality", 100f);
                }
                string[] spectra = { "Acceleration", "Envelope", "Velocity" };
                for (int k = 0; k < spectra.Length; k++)
                {
                    a.Set("ns=2;s=Spectra.Channel" + n + "." + spectra[k], new[] { 0.1, 0.2, 0.3 });
                    a.Set("ns=2;s=Spectra.Channel" + n + "." + spectra[k] + ".Resolution", 0.5f);
                    // The monitoring statuses are 1 for Acceleration, 2 for Envelope and 3 for
                    // Velocity.
                    a.Set("ns=2;s=Spectra.Channel" + n + "." + spectra[k] + ".Monitoring Status", k + 1f);
                }
            }
            SimulatedOpcUaServer b = SimulatedOpcUaServer.Start(UrlB);
            b.Set("ns=2;s=General.CurrentSpeed", 0f);
            b.Set("ns=2;s=General.Messages", new string[0]);

            // What Main sets before the licence check (Linux), then what it runs after a pass.
            CMSOPC.RealScantime = 1000;
            CMSOPC.ProScantime = 1000;
            CMSOPC.Logpath = "/mnt/CMS/20_log";
            InverterEdgeV32netcore.MySQL.SQLname = CMSOPC.SQLnameCMS;
            InverterEdgeV32netcore.MySQL.SQLhost = "datamysql";
            InverterEdgeV32netcore.MySQL.SQLpassword = CMSOPC.SQLpassword;
            InverterEdgeV32netcore.MySQL.Logpath = CMSOPC.Logpath;
            CMSOPC.ThreadStructData[] data = CMSOPC.Intialization();
            CMSOPC.CreatNewAllTableOneYear();
            Sql("motoredge_v1", "INSERT INTO asset (产线名称,设备名称,模块IP,通道1名称,通道2名称,通道3名称,通道4名称,机械类型) VALUES ('LineC','MotorC','127.0.0.3','C1','C2','C3','C4','M')");
            CMSOPC.ThreadStruct threads = new CMSOPC.ThreadStruct();
            // Data reaches RealThread and ProcessThread through Thread.Start(object), while
            // AnalyseCMS starts without an argument. Background threads let the test process exit
            // while they still run.
            new Thread(threads.RealThread) { IsBackground = true }.Start(data);
            new Thread(threads.ProcessThread) { IsBackground = true }.Start(data);
            new Thread(threads.AnalyseCMS) { IsBackground = true }.Start();
            // A's statuses served from the start are onsets: wait until the analysis has indexed A and its spectra are recorded.
            WaitRows("motoredge_v1", "SELECT * FROM processdataindex WHERE 产线名称='LineA'");
            WaitRows("motoredge_v1", NoTrigger);
        }

        /// <summary>
        /// DUAL yields exactly one row while spetrigger is empty and none otherwise, so WaitRows
        /// with count 1 waits for that table to be emptied.
        /// </summary>
        public const string NoTrigger = "SELECT 1 FROM DUAL WHERE NOT EXISTS (SELECT * FROM spetrigger)";

        private static void Clean()
        {
            // The REGEXP picks out tables whose names end in four digits, an underscore and two
            // digits. These are dropped outright, not truncated like the fixed tables below.
            DataTable monthly = Rows("motoredge_v1", "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA='motoredge_v1' AND TABLE_NAME REGEXP '[0-9]{4}_[0-9]{2}$'");
            foreach (DataRow r in monthly.Rows)
            {
                Sql("motoredge_v1", "DROP TABLE `" + r[0] + "`");
            }
            foreach (string t in new[] { "asset", "realdata", "processdata", "message", "acceleration_channel", "spetrigger", "realdatacalcu", "eventrecord", "messageindex", "eventdatacalcu", "processdataindex" })
            {
                Sql("motoredge_v1", "TRUNCATE TABLE " + t);
            }
            Sql("inverteredge_v4_0_1", "TRUNCATE TABLE faultrecord");
            Sql("inverteredge_v4_0_1", "TRUNCATE TABLE eventrecord");
            // The month table InverterEdge's maintenance makes, which 001 writes events to.
            Sql("inverteredge_v4_0_1", "DROP TABLE IF EXISTS eventrecord" + Month);
            // LIKE copies eventrecord's columns and indexes into an empty table.
            Sql("inverteredge_v4_0_1", "CREATE TABLE eventrecord" + Month + " LIKE eventrecord");
        }

        public static void Sql(string database, string sql, params (string, object)[] args)
        {
            // Each call opens and disposes its own connection. The args names must match the
            // @-placeholders in sql.
            using var conn = new MySqlConnection("server=datamysql;user id=root;password=<password>;database=" + database);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
            cmd.ExecuteNonQuery();
        }

        public static DataTable Rows(string database, string sql, params (string, object)[] args)
        {
            using var conn = new MySqlConnection("server=datamysql;user id=root;password=<password>;database=" + database);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
            DataTable table = new DataTable();
            // Load reads the whole result set, so the table stays usable after the connection is
            // disposed.
            table.Load(cmd.ExecuteReader());
            return table;
        }

        /// <summary>Polls the query until it returns at least count rows, or fails after the time limit.</summary>
        public static DataTable WaitRows(string database, string sql, int count = 1, int seconds = 40, params (string, object)[] args)
        {
            // The limit is checked only after a query falls short, so a query that is satisfied on
            // its first run always returns. A failure throws from Assert.True with the query text.
            Stopwatch sw = Stopwatch.StartNew();
            DataTable table;
            while ((table = Rows(database, sql, args)).Rows.Count < count)
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "no rows in time for: " + sql);
                Thread.Sleep(300);
            }
            return table;
        }
    }
}
