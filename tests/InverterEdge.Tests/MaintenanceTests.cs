/*
 * Tests the program's month-table upkeep and disk clean-up by calling its static steps directly,
 * after ThreadMain has been started once on a background thread. Each test first waits in Behind
 * until MySQL.Logpath is set. It then arranges tables by SQL relative to the current month, runs
 * one step, and checks the outcome through information_schema or the program's log.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using InverterEdgeV32netcore;
using Xunit;
using Program = InverterEdgeV32netcore.InverterEdgeV32.Program;

namespace InverterEdge.Tests
{
    /// <summary>The month tables and the clean-up by free disk, the first steps ThreadMain runs behind the licence.</summary>
    public class MaintenanceTests
    {
        /// <summary>
        /// Names a month table: the family plus yyyy_MM of now shifted by months, so a negative
        /// value reaches back and may cross into last year.
        /// </summary>
        static string Month(string table, int months) => table + DateTime.Now.AddMonths(months).ToString("yyyy_MM");

        /// <summary>
        /// True only when the schema holds exactly one table of that name.
        /// </summary>
        static bool Exists(string table) => Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema=@s AND table_name=@t", ("@s", Db.Name), ("@t", table))) == 1;

        /// <summary>
        /// Starts ThreadMain at most once per process and waits for MySQL.Logpath, which the tests
        /// take as the program being far enough along to call its steps.
        /// </summary>
        static void Behind()
        {
            Edge.StartOnce();
            Assert.True(Edge.Until(() => MySQL.Logpath != null, 10000));
        }

        [Fact]
        public void MonthTablesAreMadeAYearAheadAndDroppedPastSixMonths()
        {
            Behind();
            // Dropped so the creation pass has to make them again.
            foreach (string table in new[] { Month("realdata", 11), Month("eventrecord", 0), Month("userdefined", 3) })
                Db.Exec("DROP TABLE IF EXISTS " + table);
            // six months back is the boundary: older months of a family go when its boundary month is there
            foreach (string table in new[] { Month("realdata", -6), Month("realdata", -7), Month("realdata", -13), Month("realdata_alm", -6), Month("realdata_alm", -8), Month("eventrecord", -8) })
                Db.Exec($"CREATE TABLE IF NOT EXISTS {table} LIKE {Regex.Replace(table, @"\d{4}_\d{2}$", "")}");

            Program.CreatNewAllTableOneYear();

            foreach (string family in new[] { "realdata", "realdata_alm", "realdata_blm", "realdata_cu", "realdata_slm", "userdefined", "infeedfaultrecord", "inverterfaultrecord", "eventrecord" })
                for (int m = 0; m < 12; m++) Assert.True(Exists(Month(family, m)), Month(family, m));
            // A new month table must copy the base table's columns; the two column counts are
            // compared.
            Assert.Equal(Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema=@s AND table_name='userdefined'", ("@s", Db.Name))),
                Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema=@s AND table_name=@t", ("@s", Db.Name), ("@t", Month("userdefined", 3)))));
            Assert.True(Exists(Month("realdata", -6)) && Exists(Month("realdata_alm", -6)));
            Assert.False(Exists(Month("realdata", -7)) || Exists(Month("realdata", -13)) || Exists(Month("realdata_alm", -8)));
            // No eventrecord table six months back is made here, so its older month is expected to
            // stay.
            Assert.True(Exists(Month("eventrecord", -8)));
        }

        [Fact]
        public void MonthCheckMakesTheTablesWhenNextMonthsIsMissing()
        {
            Behind();
            // this year's January stands, as it does after a year's run; in December next year's is the one looked for
            Db.Exec($"CREATE TABLE IF NOT EXISTS realdata{DateTime.Now:yyyy}_01 LIKE realdata");
            Db.Exec("DROP TABLE IF EXISTS " + Month("realdata", 1));
            // Runs one month check directly, with null arguments.
            new Program.ThreadStruct().AuxThread2(null, null);
            Assert.True(Exists(Month("realdata", 1)));
        }

        [Fact]
        public void BackupMeasuresFreeDiskOfTheLogMountAndDropsOldMonthsOnlyBelowFiftyGigabytes()
        {
            Behind();
            string old = Month("userdefined", -2);
            Db.Exec($"CREATE TABLE IF NOT EXISTS {old} LIKE userdefined");
            // Log length before Backup, so only the lines it writes are searched.
            long from = Edge.LogLength;
            // Free space on the log mount in whole gigabytes, by integer division.
            long free = new DriveInfo("/mnt/InverterEdge/20_log").AvailableFreeSpace / (1024 * 1024 * 1024);

            Program.Backup();

            using var log = new FileStream(Edge.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            log.Seek(from, SeekOrigin.Begin);
            // Captures the gigabytes Backup logged beside its fixed threshold of 50.
            Match logged = Regex.Match(new StreamReader(log).ReadToEnd(), @"剩余磁盘空间(\d+)G,磁盘阈值50");
            Assert.True(logged.Success);
            // The ±1 allows for free space shifting between this reading and Backup's own.
            Assert.InRange(long.Parse(logged.Groups[1].Value), free - 1, free + 1);
            // dropping a few small tables frees too little, so below the threshold every old month goes
            Assert.Equal(free >= 50, Exists(old));
        }
    }
}
