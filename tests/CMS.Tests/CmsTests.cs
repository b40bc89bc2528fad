/*
 * Runs the CMS program end to end and checks what it writes. Two tests start the built program as
 * a child process and read only what the day's log file gains after its length at start. The
 * others set node values on the simulated OPC UA servers of module A or B, or insert rows
 * directly, then read the motoredge_v1 and inverteredge_v4_0_1 databases through the statically
 * imported Pipeline members. SimulatedOpcUaServer.Start returns the same server for a URL, so a
 * node value set by one test stays in place for the tests after it unless it is set back.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using OpcUaHelper;
using Xunit;
using static CMS.Tests.Pipeline;

namespace CMS.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one Pipeline for all tests of this class. The static import
    /// puts its members (UrlA, UrlB, Month, Today, Sql, Rows, WaitRows, NoTrigger) in scope
    /// unqualified.
    /// </summary>
    public class CmsTests : IClassFixture<Pipeline>
    {
        [Fact]
        public void StartReachesTheLicenceCheckAndStaysThere()
        {
            // The log path carries today's date.
            string log = "/mnt/CMS/20_log/Data_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            // Only text appended after this offset is searched, so lines left by earlier runs
            // cannot satisfy the checks. A file that does not exist yet gives 0, and all of it
            // counts as new.
            long from = File.Exists(log) ? new FileInfo(log).Length : 0;
            // Location of the assembly holding CMSOPC, launched through the dotnet host as a
            // separate process with its standard output redirected.
            string dll = typeof(CMSOPC).Assembly.Location;
            using Process cms = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
            try
            {
                string written = "";
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 300 ms, for at most 30 s, until the new part of the log contains the
                // text this test treats as the licence check. Each poll rereads the whole tail
                // from the same offset.
                while (!written.Contains("授权验证"))
                {
                    Assert.True(sw.Elapsed.TotalSeconds < 30, "no licence check in the log: " + written);
                    Thread.Sleep(300);
                    written = ReadFrom(log, from);
                }
                // After the marker appears, the test waits 3 s more and reads the log again. The
                // process must still be running, must have logged the initialisation error text,
                // and must not have logged "授权True".
                Thread.Sleep(3000);
                written = ReadFrom(log, from);
                Assert.False(cms.HasExited);
                Assert.Contains("初始化出错", written);        // its module does not answer
                Assert.DoesNotContain("授权True", written);
            }
            finally
            {
                // Kill sits in finally so a failed assertion does not leave the child running; the
                // using declaration disposes the Process object afterwards.
                cms.Kill();
            }
        }

        [Fact]
        public void ASecondCopyEndsTheFirstButNoOtherProcessWithCmsInItsName()
        {
            string log = "/mnt/CMS/20_log/Data_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            long from = File.Exists(log) ? new FileInfo(log).Length : 0;
            // The apphost named CMS, next to the assembly, is started directly, so the process
            // itself carries that name.
            string cms = Path.Combine(Path.GetDirectoryName(typeof(CMSOPC).Assembly.Location), "CMS");
            // A copy of /bin/sleep named CMSviewer gives an unrelated process whose name also
            // contains CMS. Passing true to File.Copy overwrites a copy left by an earlier run.
            string viewer = Path.Combine(Path.GetTempPath(), "CMSviewer");
            File.Copy("/bin/sleep", viewer, true);
            using Process other = Process.Start(viewer, "60");
            using Process first = Process.Start(new ProcessStartInfo(cms) { RedirectStandardOutput = true, UseShellExecute = false });
            Process second = null;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                // The second copy is started only once the first has logged its licence check, so
                // the first copy is known to be up.
                while (!ReadFrom(log, from).Contains("授权验证"))
                {
                    Assert.True(sw.Elapsed.TotalSeconds < 30, "the first copy did not reach its licence check");
                    Thread.Sleep(300);
                }
                second = Process.Start(new ProcessStartInfo(cms) { RedirectStandardOutput = true, UseShellExecute = false });
                // The first copy must end within 20 s of the second one starting. The CMSviewer
                // process, sleeping for 60 s, must still be alive.
                Assert.True(first.WaitForExit(20000));
                Assert.False(other.HasExited);
            }
            finally
            {
                // Kills whatever is still running, in every outcome. The second process is
                // assigned inside try and has no using, so it is disposed by hand.
                foreach (Process p in new[] { first, second, other }) { if (p != null && !p.HasExited) p.Kill(); }
                second?.Dispose();
            }
        }

        [Fact]
        public void APassThatFailsStillWaitsForTheNextScan()
        {
            // module B answers no message list: each process data pass fails on it, just after reading its speed
            SimulatedOpcUaServer b = SimulatedOpcUaServer.Start(UrlB);
            // The speed node's value is a Counted object. DataValue.ToString goes through
            // Convert.ToString, which calls Counted.ToString, so every read of the speed as text
            // is counted.
            Counted speed = new Counted();
            b.Set("ns=2;s=General.CurrentSpeed", speed);
            // A null value makes Get return null, exactly as for a node that does not exist.
            b.Set("ns=2;s=General.Messages", null);
            try
            {
                // In 2.5 s, between 1 and 4 reads of the speed show that a failed pass waits for
                // the next scan. A pass retried at once would read the speed far more often.
                Thread.Sleep(2500);
                Assert.InRange(speed.Reads, 1, 4);
            }
            finally
            {
                // Sets an empty message list and a plain zero speed for the tests that follow.
                // Replacing the Counted object also stops the counting.
                b.Set("ns=2;s=General.Messages", new string[0]);
                b.Set("ns=2;s=General.CurrentSpeed", 0f);
            }
        }

        /// <summary>A value that counts how often it is read as text.</summary>
        private class Counted
        {
            /// <summary>
            /// Incremented with Interlocked because reads can happen on threads other than the
            /// test's.
            /// </summary>
            public int Reads;

            public override string ToString()
            {
                Interlocked.Increment(ref Reads);
                // Always "0", so the program sees a speed of zero.
                return "0";
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the log be read while another process holds it open for
        /// writing. The method returns the text from offset from to the current end.
        /// </summary>
        private static string ReadFrom(string path, long from)
        {
            using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fs.Position = from;
            return new StreamReader(fs).ReadToEnd();
        }

        [Fact]
        public void RealDataAndMessagesOfAModuleAreStored()
        {
            // Indexes 5 to 20 are sixteen measurement columns. Expected here are values for the
            // first and third group of four, and -1 for the second and fourth.
            DataRow row = WaitRows("motoredge_v1", "SELECT * FROM realdata" + Month + " WHERE 产线名称='LineA'", 2).Rows[0];
            Assert.Equal(Today, row["日期"]);
            Assert.Equal(new float[] { 1.25f, 2.25f, 3.25f, 4.25f, -1, -1, -1, -1, 3.75f, 4.75f, 5.75f, 6.75f, -1, -1, -1, -1 },
                Enumerable.Range(5, 16).Select(i => (float)row[i]).ToArray());
            Assert.Equal("M", row["机械类型"]);

            DataRow message = WaitRows("motoredge_v1", "SELECT * FROM message WHERE 产线名称='LineA'").Rows[0];
            // 信息日期 is text in yyyy/MM/dd form for today.
            Assert.Equal(DateTime.Now.ToString("yyyy/MM/dd"), message["信息日期"]);
            Assert.Equal("Warning", message["信息类型"]);
            Assert.Equal("Ch.1: DKW warning", message["信息内容"]);
            // the history table gets the message once, not on every pass
            Assert.Single(Rows("motoredge_v1", "SELECT * FROM message" + Month + " WHERE 产线名称='LineA'").Rows);
        }

        [Fact]
        public void ProcessDataOfAModuleIsStored()
        {
            // The speed is stored as a float, while the status and level columns are stored as
            // text, with "-1" where a channel gives no value.
            DataRow row = WaitRows("motoredge_v1", "SELECT * FROM processdata" + Month + " WHERE 产线名称='LineA'").Rows[0];
            Assert.Equal(1480.5f, row["当前速度"]);
            Assert.EndsWith("Warning\tCh.1: DKW warning", (string)row["信息"]);
            Assert.Equal("2", row["DKW状态Channel1"]);
            Assert.Equal("9.5", row["aRMS报警等级Channel1"]);
            Assert.Equal("6.25", row["vRMS警告等级Channel3"]);
            Assert.Equal("-1", row["DKW状态Channel2"]);
            Assert.Equal("1", row["加速度频谱状态Channel3"]);
            Assert.Equal("3", row["速度频谱状态Channel1"]);
            Assert.Equal("-1", row["包络频谱状态Channel4"]);
        }

        [Fact]
        public void AModuleWithNoChannelIsPaddedAndTheOthersGoOn()
        {
            DataRow real = WaitRows("motoredge_v1", "SELECT * FROM realdata" + Month + " WHERE 产线名称='LineB'").Rows[0];
            // LineB's module has no channel, so all sixteen realdata figures are -1. In
            // processdata, 信息 is "0" and the 60 columns from index 7 are "-1".
            Assert.All(Enumerable.Range(5, 16), i => Assert.Equal(-1f, real[i]));
            DataRow process = WaitRows("motoredge_v1", "SELECT * FROM processdata" + Month + " WHERE 产线名称='LineB'").Rows[0];
            Assert.Equal("0", process["信息"]);
            Assert.All(Enumerable.Range(7, 60), i => Assert.Equal("-1", process[i]));
            // LineA's process data must still arrive, so the module with no channel does not stop
            // the other.
            WaitRows("motoredge_v1", "SELECT * FROM processdata" + Month + " WHERE 产线名称='LineA'");
        }

        [Fact]
        public void MonthlyTablesAreMadeAndPrunedAndATriggerRecordsASpectrum()
        {
            // Tables for six and seven months back are created empty with realdata's layout. After
            // CreatNewAllTableOneYear, the six-month table must remain, the seven-month table must
            // be gone, and each listed kind must have a table for this month and each of the next
            // five.
            string old6 = DateTime.Now.AddMonths(-6).ToString("yyyy_MM"), old7 = DateTime.Now.AddMonths(-7).ToString("yyyy_MM");
            Sql("motoredge_v1", "CREATE TABLE realdata" + old7 + " LIKE realdata");
            Sql("motoredge_v1", "CREATE TABLE realdata" + old6 + " LIKE realdata");
            CMSOPC.CreatNewAllTableOneYear();
            string tables = string.Join(",", Rows("motoredge_v1", "SHOW TABLES").AsEnumerable().Select(r => (string)r[0]));
            for (int i = 0; i < 6; i++)
            {
                string m = DateTime.Now.AddMonths(i).ToString("yyyy_MM");
                foreach (string t in new[] { "realdata", "processdata", "message", "acceleration_channel1", "envelope_channel2", "velocity_channel4" })
                {
                    Assert.Contains(t + m, tables);
                }
            }
            Assert.Contains("realdata" + old6, tables);
            Assert.DoesNotContain("realdata" + old7, tables);

            // The highest Id before the trigger, so only rows written for this trigger match.
            // IFNULL gives 0 for an empty table.
            object last = Rows("motoredge_v1", "SELECT IFNULL(MAX(Id),0) FROM acceleration_channel3" + Month).Rows[0][0];
            // a trigger id past 32767, as in long operation
            Sql("motoredge_v1", "INSERT INTO spetrigger (Id,产线名称,设备名称,日期,时间,事件类型,通道号,状态) VALUES (40000,'LineA','MotorA',@d,'08:00:00','aRMS警告','3','0')", ("@d", Today));
            // Three spectrum lines with Id above that mark are expected, X 0, 0.5, 1 and Y 0.1,
            // 0.2, 0.3, each numbered 1. The trigger row must then be gone from spetrigger.
            DataTable lines = WaitRows("motoredge_v1", "SELECT * FROM acceleration_channel3" + Month + " WHERE 产线名称='LineA' AND Id>@id ORDER BY Id", 3, 40, ("@id", last));
            Assert.Equal(new[] { 0f, 0.5f, 1f }, lines.AsEnumerable().Select(r => (float)r["X"]).ToArray());
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, lines.AsEnumerable().Select(r => (float)r["Y"]).ToArray());
            Assert.All(lines.AsEnumerable(), r => Assert.Equal(1, r["编号"]));
            Thread.Sleep(500);
            Assert.Empty(Rows("motoredge_v1", "SELECT * FROM spetrigger").Rows);
        }

        [Fact]
        public void AWarningThenAFaultOnAChannelRecordItsSpectrumNumbered1Then2()
        {
            // channel 1's acceleration spectrum status turns from 1 to warning (2), then to fault (3)
            SimulatedOpcUaServer a = SimulatedOpcUaServer.Start(UrlA);
            // A two-point spectrum. Its stored lines are expected at X 0 and 0.5 with Y 1.5 and
            // 2.5. The filter Y>1 keeps out lines stored earlier with smaller Y.
            a.Set("ns=2;s=Spectra.Channel1.Acceleration", new[] { 1.5, 2.5 });
            foreach (int number in new[] { 1, 2 })
            {
                // The status is number + 1: first 2 with lines numbered 1, then 3 with lines
                // numbered 2.
                a.Set("ns=2;s=Spectra.Channel1.Acceleration.Monitoring Status", number + 1f);
                DataTable lines = WaitRows("motoredge_v1", "SELECT * FROM acceleration_channel1" + Month + " WHERE 产线名称='LineA' AND 编号=@n AND Y>1 ORDER BY Id", 2, 60, ("@n", number));
                Assert.Equal(new object[] { 0f, 0.5f, 1.5f, 2.5f }, new[] { lines.Rows[0]["X"], lines.Rows[1]["X"], lines.Rows[0]["Y"], lines.Rows[1]["Y"] });
            }
            WaitRows("motoredge_v1", NoTrigger);
        }

        [Fact]
        public void ANewOnsetOfAnOpenEventAddsToItsCount()
        {
            // A's channel 1 DKW warning, served from the start, is an open event with one onset
            string count = "SELECT * FROM eventdatacalcu WHERE 产线名称='LineA' AND 事件类型='DKW警告' AND 通道号='1' AND 事件确认='0' AND 事件次数";
            // First, one open DKW warning event for channel 1 with count 1.
            WaitRows("motoredge_v1", count + "=1");
            SimulatedOpcUaServer a = SimulatedOpcUaServer.Start(UrlA);
            a.Set("ns=2;s=Vibration.Channel1.DKW.Monitoring Status", 1f);
            // Waiting for status 1 to reach processdata makes sure the drop is seen before the
            // status rises to 2 again. That new onset must raise the count to at least 2.
            WaitRows("motoredge_v1", "SELECT * FROM processdata" + Month + " WHERE 产线名称='LineA' AND DKW状态Channel1='1'");
            a.Set("ns=2;s=Vibration.Channel1.DKW.Monitoring Status", 2f);
            WaitRows("motoredge_v1", count + ">=2", 1, 60);
        }

        private static DateTime Day(int offset)
        {
            return DateTime.UtcNow.AddHours(8).Date.AddDays(offset);   // 001 counts days in UTC+8
        }

        /// <summary>
        /// Inserts one LineC row for the day into that day's month table, creating the table if
        /// needed. Only channel 1's bearing figure and channel 2's velocity are set; all other
        /// figures are 0.
        /// </summary>
        private static void RealData(DateTime day, float dkw1, float velocity2)
        {
            string table = "realdata" + day.ToString("yyyy_MM");
            Sql("motoredge_v1", "CREATE TABLE IF NOT EXISTS " + table + " LIKE realdata");
            Sql("motoredge_v1", "INSERT INTO " + table + " (产线名称,设备名称,日期,时间,轴承指标Channel1,振动加速度Channel1,振动速度Channel1,振动加速度峰值Channel1," +
                "轴承指标Channel2,振动加速度Channel2,振动速度Channel2,振动加速度峰值Channel2,轴承指标Channel3,振动加速度Channel3,振动速度Channel3,振动加速度峰值Channel3," +
                "轴承指标Channel4,振动加速度Channel4,振动速度Channel4,振动加速度峰值Channel4,机械类型) VALUES ('LineC','MotorC',@d,'10:00:00',@a,0,0,0,0,0,@v,0,0,0,0,0,0,0,0,0,'M')",
                ("@d", day.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)), ("@a", dkw1), ("@v", velocity2));
        }

        [Fact]
        public void AnalysisWritesDailyFiguresAndTurnsMessagesIntoEvents()
        {
            // A is calculated up to yesterday; C, listed after it, resumes after its last day.
            Sql("motoredge_v1", "INSERT INTO realdatacalcu (产线名称,设备名称,日期,机械类型) VALUES ('LineA','MotorA',@d,'M')", ("@d", Day(-1).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)));
            RealData(Day(-3), 100, 100);
            // Day(-2) bearing values 1, 3, 5 give maximum 5, minimum 1, mean 3, and velocities 2,
            // 4, 9 give 9, 2, 5. Day(-1)'s single row gives 7, 7, 7.
            RealData(Day(-2), 1, 2);
            RealData(Day(-2), 3, 4);
            RealData(Day(-2), 5, 9);
            RealData(Day(-1), 7, 8);
            Sql("motoredge_v1", "INSERT INTO realdatacalcu (产线名称,设备名称,日期,机械类型) VALUES ('LineC','MotorC',@d,'M')", ("@d", Day(-3).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)));

            // Only Day(-2) and Day(-1) get figures, in date order.
            DataTable days = WaitRows("motoredge_v1", "SELECT * FROM realdatacalcu WHERE 产线名称='LineC' AND 轴承指标最大值Channel1 IS NOT NULL ORDER BY 日期", 2);
            Assert.Equal(2, days.Rows.Count);
            DataRow d2 = days.Rows[0], d1 = days.Rows[1];
            Assert.Equal(Day(-2).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), d2["日期"]);
            Assert.Equal(new object[] { 5f, 1f, 3f }, new[] { d2["轴承指标最大值Channel1"], d2["轴承指标最小值Channel1"], d2["轴承指标平均值Channel1"] });
            Assert.Equal(new object[] { 9f, 2f, 5f }, new[] { d2["振动速度最大值Channel2"], d2["振动速度最小值Channel2"], d2["振动速度平均值Channel2"] });
            Assert.Equal(new object[] { 7f, 7f, 7f }, new[] { d1["轴承指标最大值Channel1"], d1["轴承指标最小值Channel1"], d1["轴承指标平均值Channel1"] });

            // the module's warning, stored by RealThread, becomes an event in both databases and a fault record
            DataRow ev = WaitRows("motoredge_v1", "SELECT * FROM eventrecord WHERE 设备名称='LineA'").Rows[0];
            // 设备名称 holds the line and 变频器名称 the motor. "Ch.1: DKW warning" becomes "DE: DKW
            // warning" with alarm code M0001 at level 1. The fault record carries the code and the
            // text "DE:DKW警告".
            Assert.Equal(new object[] { "MotorA", "DE: DKW warning", DBNull.Value, "M0001", "1" }, new[] { ev["变频器名称"], ev["事件类型"], ev["故障代码"], ev["报警代码"], ev["事件等级"] });
            WaitRows("inverteredge_v4_0_1", "SELECT * FROM eventrecord" + Month + " WHERE 设备名称='LineA' AND 事件类型='DE: DKW warning'");
            DataRow fault = WaitRows("inverteredge_v4_0_1", "SELECT * FROM faultrecord WHERE 设备名称='LineA'").Rows[0];
            Assert.Equal(new object[] { "M0001", "DE:DKW警告" }, new[] { fault["data1"], fault["data2"] });
        }

        [Fact]
        public void AlarmsAndOtherMessagesBecomeEventsByTheirType()
        {
            // The month suffix is taken in UTC+8, as Day does.
            string table = "message" + DateTime.UtcNow.AddHours(8).ToString("yyyy_MM");
            Sql("motoredge_v1", "CREATE TABLE IF NOT EXISTS " + table + " LIKE message");
            // Three messages, one second apart. Alarm becomes fault code M0004 at level 2, Info
            // becomes level 0, and type 报警 becomes M0012 at level 2. The "Ch.n" prefix turns into
            // "Cn".
            foreach (var (time, type, text) in new[] { ("09:00:00", "Alarm", "Ch.3: aRMS alarm"), ("09:00:01", "Info", "Ch.2: Acquisition started"), ("09:00:02", "报警", "Ch.4: velocity spectrum") })
            {
                Sql("motoredge_v1", "INSERT INTO " + table + " (产线名称,设备名称,日期,时间,信息日期,信息时间,信息类型,信息内容,机械类型) VALUES ('LineC','MotorC',@d,@t,@d,@t,@y,@x,'M')",
                    ("@d", Today), ("@t", time), ("@y", type), ("@x", text));
            }
            DataTable events = WaitRows("motoredge_v1", "SELECT * FROM eventrecord WHERE 设备名称='LineC' ORDER BY 时间", 3);
            Assert.Equal(new object[] { "C3: aRMS alarm", "M0004", DBNull.Value, "2" }, new[] { events.Rows[0]["事件类型"], events.Rows[0]["故障代码"], events.Rows[0]["报警代码"], events.Rows[0]["事件等级"] });
            Assert.Equal(new object[] { "C2: Acquisition started", "0" }, new[] { events.Rows[1]["事件类型"], events.Rows[1]["事件等级"] });
            Assert.Equal(new object[] { "M0012", "2" }, new[] { events.Rows[2]["故障代码"], events.Rows[2]["事件等级"] });
            // The two level-2 messages give fault records in time order, with data1 holding their
            // codes.
            DataTable faults = WaitRows("inverteredge_v4_0_1", "SELECT * FROM faultrecord WHERE 设备名称='LineC' ORDER BY 时间", 2);
            Assert.Equal(new object[] { "M0004", "M0012" }, faults.AsEnumerable().Select(r => r["data1"]).ToArray());
            Assert.Equal("C3:aRMS故障", faults.Rows[0]["data2"]);
        }
    }
}
