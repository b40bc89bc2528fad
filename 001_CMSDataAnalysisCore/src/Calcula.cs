/*
 * Turns monitoring rows kept in monthly MySQL tables into daily summaries, event counts and event
 * records, reading and writing every table through the Repository helper and logging to a dated
 * text file. RealDataCalAll and ProcessDataCalAll list the assets, find the day after each asset's
 * latest stored result, and call RealDataCalResult or ProcessDataCalResult once per month table up
 * to the current month; each of those lets its Cau method fill an instance dictionary keyed by
 * asset and day, then passes one row per day to the result table. EventDataCalAll,
 * EventRecordCalAll and EventRecordCalAll2 resume from positions kept in processdataindex and
 * messageindex and, through EventCreate and EventRecordCreate, add open-event, trigger,
 * event-record and fault-record rows. "Today" is the UTC clock plus eight hours, and every daily
 * window ends before it. LoadSQLhost has to run first, because it alone sets LogPath, which every
 * logging call needs, and Repository.SQLhost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MySqlConnector;
using System.IO;
using System.Diagnostics;
using System.Globalization;


namespace CMSDataAnalysisCore
{
    /// <summary>
    /// Holds the working state shared between paired calls: a Cau method fills realDataDict or
    /// processDataStateDict and the matching CalResult method writes it out. A Cau call and its
    /// write step must therefore run on the same instance, one after the other, and each CalResult
    /// call starts from a fresh dictionary before it calls its Cau method.
    /// </summary>
    class Calcula
    {
        /// <summary>
        /// Last message written by WriteLogMySQL, shared by every instance because it is static. A
        /// message equal to it is dropped, so only consecutive repeats are suppressed. It starts
        /// null, so a null first message is skipped while any non-null first message is written.
        /// </summary>
        public static string SQLinfo = null;
        /// <summary>
        /// Directory for the daily log files, assigned only by LoadSQLhost. Every WriteLogMySQL
        /// call in this class passes it; while it is null the logger reaches
        /// Directory.CreateDirectory(null), which throws ArgumentNullException.
        /// </summary>
        public static string LogPath;
        /// <summary>
        /// Schema holding the asset table, the monthly realdata, processdata and message tables,
        /// the calcu result tables and both progress index tables.
        /// </summary>
        public static string SQLSchemaName = "motoredge_v1";
        /// <summary>
        /// Second schema, written only by EventRecordCreate, for the monthly eventrecord copies and
        /// the faultrecord rows.
        /// </summary>
        public static string SQLSchemaName1 = "inverteredge_v4_0_1";
        private DateTime fromDate;
        private DateTime toDate;
        /// <summary>
        /// Start Id of the current EventDataCau or EventRecordCau call; EventCreate reads it to
        /// tell a resumed scan (greater than 1) from a scan that begins a table at its first Id.
        /// </summary>
        private int startId;
        /// <summary>
        /// Chooses the log directory and database host from the operating system and must run
        /// before any other method, since it is the only place LogPath is assigned. Any platform
        /// other than Linux, not only Windows, takes the second branch.
        /// </summary>
        public void LoadSQLhost()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux both the log mount and the host name are fixed; "datamysql" is also the
                // host name WebConStr.GetConnStr returns off Windows.
                LogPath = "/mnt/CMS/20_log";
                Repository.SQLhost = "datamysql";
                WriteLogMySQL(LogPath, "Linux操作系统:system:Ubuntu");
            }
            else
            {
                // The log folder sits under the application base directory and is joined with a
                // backslash, a Windows-style separator.
                LogPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\20_log";
                Repository.SQLhost = "localhost";
                WriteLogMySQL(LogPath, "windows操作系统:system:Windows");
                // Only this branch prints to the console as well as to the log.
                Console.WriteLine("system:Windows CMS已经启动，请勿关闭此窗口！");
            }
        }
        /// <summary>
        /// Computes one asset's daily statistics for the days from fromDate up to yesterday in one
        /// month table, then passes one row per day to Repository.WriteDataToMysql for
        /// realdatacalcu. The two logged timings split the time spent reading and aggregating from
        /// the time spent writing.
        /// </summary>
        public void RealDataCalResult(DateTime fromDate, string tableName, string productLineName, string deviceName, string mechnicalType)
        {
            this.fromDate = fromDate;
            // A fresh dictionary is needed because RealDataCau only adds or overwrites days;
            // without the reset, the days of the previous month table would be written again on
            // the next call in the month walk.
            realDataDict = new Dictionary<Tuple<string, DateTime>, RealData>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            RealDataCau(fromDate, tableName, productLineName, deviceName, mechnicalType);
            WriteLogMySQL(LogPath, "Calculate realdata finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();

            // Each key is one asset-day, so a month table read from day 1 while today is day 15
            // yields up to 14 rows, fewer when some days have no readings.
            foreach (var time in realDataDict.Keys)
            {
                // The 52 values follow the column order of realdatacalcu: line, device and day,
                // then twelve statistics per channel for channels 1 to 4, then the machine type.
                // RealDataCalAll reads the day back by position, so this order must not change.
                ArrayList list = new ArrayList();
                list.Add(realDataDict[time].productLineName);
                list.Add(realDataDict[time].deviceName);
                // ToString without a culture puts the current culture's date separator in place of
                // '/', while RealDataCalAll parses this column with '/' under the invariant
                // culture, so the two only agree when the process culture uses '/'.
                list.Add(realDataDict[time].Date.ToString("yyyy/MM/dd"));
                // "0.##" keeps at most two decimals and drops trailing zeros: 3.14159 becomes
                // "3.14", 2.499 becomes "2.5" and 2.0 becomes "2". The decimal separator comes
                // from the current culture.
                list.Add(realDataDict[time].DKWMaxChannel1.ToString("0.##"));
                list.Add(realDataDict[time].DKWMinChannel1.ToString("0.##"));
                list.Add(realDataDict[time].DKWAvgChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelMaxChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelMinChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelAvgChannel1.ToString("0.##"));
                list.Add(realDataDict[time].speedMaxChannel1.ToString("0.##"));
                list.Add(realDataDict[time].speedMinChannel1.ToString("0.##"));
                list.Add(realDataDict[time].speedAvgChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMaxChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMinChannel1.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakAvgChannel1.ToString("0.##"));
                list.Add(realDataDict[time].DKWMaxChannel2.ToString("0.##"));
                list.Add(realDataDict[time].DKWMinChannel2.ToString("0.##"));
                list.Add(realDataDict[time].DKWAvgChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelMaxChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelMinChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelAvgChannel2.ToString("0.##"));
                list.Add(realDataDict[time].speedMaxChannel2.ToString("0.##"));
                list.Add(realDataDict[time].speedMinChannel2.ToString("0.##"));
                list.Add(realDataDict[time].speedAvgChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMaxChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMinChannel2.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakAvgChannel2.ToString("0.##"));
                list.Add(realDataDict[time].DKWMaxChannel3.ToString("0.##"));
                list.Add(realDataDict[time].DKWMinChannel3.ToString("0.##"));
                list.Add(realDataDict[time].DKWAvgChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelMaxChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelMinChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelAvgChannel3.ToString("0.##"));
                list.Add(realDataDict[time].speedMaxChannel3.ToString("0.##"));
                list.Add(realDataDict[time].speedMinChannel3.ToString("0.##"));
                list.Add(realDataDict[time].speedAvgChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMaxChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMinChannel3.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakAvgChannel3.ToString("0.##"));
                list.Add(realDataDict[time].DKWMaxChannel4.ToString("0.##"));
                list.Add(realDataDict[time].DKWMinChannel4.ToString("0.##"));
                list.Add(realDataDict[time].DKWAvgChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelMaxChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelMinChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelAvgChannel4.ToString("0.##"));
                list.Add(realDataDict[time].speedMaxChannel4.ToString("0.##"));
                list.Add(realDataDict[time].speedMinChannel4.ToString("0.##"));
                list.Add(realDataDict[time].speedAvgChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMaxChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakMinChannel4.ToString("0.##"));
                list.Add(realDataDict[time].accelPeakAvgChannel4.ToString("0.##"));
                // Taken from the 机械类型 column of the last row read for that day, which always
                // equals the mechnicalType filter used by RealDataCau.
                list.Add(realDataDict[time].mechnicaltype);
                Repository.WriteDataToMysql(SQLSchemaName, "realdatacalcu", list);
            }
            WriteLogMySQL(LogPath, "realdata Calculate save to db finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Per-call result of RealDataCau, keyed by the concatenated line and device name plus the
        /// day. Within one call the name part is fixed, so the day alone separates the entries.
        /// </summary>
        private Dictionary<Tuple<string, DateTime>, RealData> realDataDict = new Dictionary<Tuple<string, DateTime>, RealData>();
        /// <summary>
        /// Per-call result of ProcessDataCau, keyed the same way as realDataDict.
        /// </summary>
        private Dictionary<Tuple<string, DateTime>, ProcessDataState> processDataStateDict = new Dictionary<Tuple<string, DateTime>, ProcessDataState>();
        /// <summary>
        /// Keyed by a one-string tuple and read only by EventDataWrite.
        /// </summary>
        private Dictionary<Tuple<string>, EventData> eventDataDict = new Dictionary<Tuple<string>, EventData>();
        /// <summary>
        /// One asset-day of statistics: for each of four channels, the maximum, minimum and average
        /// of four columns. As RealDataCau assigns them, the DKW fields summarise 轴承指标, the accel
        /// fields 振动加速度, the speed fields 振动速度 and the accelPeak fields 振动加速度峰值.
        /// </summary>
        private class RealData
        {
            public string productLineName;
            public string deviceName;
            public DateTime Date;
            public double DKWMaxChannel1;
            public double DKWMinChannel1;
            public double DKWAvgChannel1;
            public double accelMaxChannel1;
            public double accelMinChannel1;
            public double accelAvgChannel1;
            public double speedMaxChannel1;
            public double speedMinChannel1;
            public double speedAvgChannel1;
            public double accelPeakMaxChannel1;
            public double accelPeakMinChannel1;
            public double accelPeakAvgChannel1;

            public double DKWMaxChannel2;
            public double DKWMinChannel2;
            public double DKWAvgChannel2;
            public double accelMaxChannel2;
            public double accelMinChannel2;
            public double accelAvgChannel2;
            public double speedMaxChannel2;
            public double speedMinChannel2;
            public double speedAvgChannel2;
            public double accelPeakMaxChannel2;
            public double accelPeakMinChannel2;
            public double accelPeakAvgChannel2;

            public double DKWMaxChannel3;
            public double DKWMinChannel3;
            public double DKWAvgChannel3;
            public double accelMaxChannel3;
            public double accelMinChannel3;
            public double accelAvgChannel3;
            public double speedMaxChannel3;
            public double speedMinChannel3;
            public double speedAvgChannel3;
            public double accelPeakMaxChannel3;
            public double accelPeakMinChannel3;
            public double accelPeakAvgChannel3;

            public double DKWMaxChannel4;
            public double DKWMinChannel4;
            public double DKWAvgChannel4;
            public double accelMaxChannel4;
            public double accelMinChannel4;
            public double accelAvgChannel4;
            public double speedMaxChannel4;
            public double speedMinChannel4;
            public double speedAvgChannel4;
            public double accelPeakMaxChannel4;
            public double accelPeakMinChannel4;
            public double accelPeakAvgChannel4;

            public string mechnicaltype;
        }
        /// <summary>
        /// One asset-day of onset counts: for each channel and each of six state columns, how often
        /// the state rose to 2 and how often it rose to 3. DKW, aRMS and vRMS match the state
        /// columns of the same names; accelSpe, envelopeSpe and velocttySpe hold the counts of
        /// 加速度频谱, 包络频谱 and 速度频谱.
        /// </summary>
        private class ProcessDataState
        {
            public string productLineName;
            public string deviceName;
            public DateTime Date;
            public int DKWWarningCountChannel1;
            public int DKWFaultCountChannel1;
            public int aRMSWarningCountChannel1;
            public int aRMSFaultCountChannel1;
            public int vRMSWarningCountChannel1;
            public int vRMSFaultCountChannel1;
            public int accelSpeWarningCountChannel1;
            public int accelSpeFaultCountChannel1;
            public int envelopeSpeWarningCountChannel1;
            public int envelopeSpeFaultCountChannel1;
            public int velocttySpeWarningCountChannel1;
            public int velocttySpeFaultCountChannel1;

            public int DKWWarningCountChannel2;
            public int DKWFaultCountChannel2;
            public int aRMSWarningCountChannel2;
            public int aRMSFaultCountChannel2;
            public int vRMSWarningCountChannel2;
            public int vRMSFaultCountChannel2;
            public int accelSpeWarningCountChannel2;
            public int accelSpeFaultCountChannel2;
            public int envelopeSpeWarningCountChannel2;
            public int envelopeSpeFaultCountChannel2;
            public int velocttySpeWarningCountChannel2;
            public int velocttySpeFaultCountChannel2;

            public int DKWWarningCountChannel3;
            public int DKWFaultCountChannel3;
            public int aRMSWarningCountChannel3;
            public int aRMSFaultCountChannel3;
            public int vRMSWarningCountChannel3;
            public int vRMSFaultCountChannel3;
            public int accelSpeWarningCountChannel3;
            public int accelSpeFaultCountChannel3;
            public int envelopeSpeWarningCountChannel3;
            public int envelopeSpeFaultCountChannel3;
            public int velocttySpeWarningCountChannel3;
            public int velocttySpeFaultCountChannel3;

            public int DKWWarningCountChannel4;
            public int DKWFaultCountChannel4;
            public int aRMSWarningCountChannel4;
            public int aRMSFaultCountChannel4;
            public int vRMSWarningCountChannel4;
            public int vRMSFaultCountChannel4;
            public int accelSpeWarningCountChannel4;
            public int accelSpeFaultCountChannel4;
            public int envelopeSpeWarningCountChannel4;
            public int envelopeSpeFaultCountChannel4;
            public int velocttySpeWarningCountChannel4;
            public int velocttySpeFaultCountChannel4;

            public string mechnicaltype;
        }
        /// <summary>
        /// Row shape written by EventDataWrite, with Date and Time formatted separately.
        /// </summary>
        private class EventData
        {
            public string productLineName;
            public string deviceName;
            public DateTime Date;
            public DateTime Time;
            public string eventType;
            public int eventCount;
            public string eventConfirm;
            public string eventNote;
            public string mechnicaltype;
        }
        /// <summary>
        /// Connection strings for the direct MySqlConnection that checkChannelName opens instead of
        /// going through Repository.
        /// </summary>
        public static class WebConStr
        {
            public const string connStr = "server=localhost;user id=root;password=<password>;database=motoredge_v1;pooling=true;SslMode=none;AllowPublicKeyRetrieval=True;";
            /// <summary>
            /// Picks the host by testing for Windows: Windows gets localhost and every other
            /// platform gets datamysql, with the same database and pooling settings in both.
            /// </summary>
            public static string GetConnStr()
            {
                string constr;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {

                    constr = "server=localhost;user id=root;password=<password>;database=motoredge_v1; pooling=true;";
                }
                else
                {
                    constr = "server=datamysql;user id=root;password=<password>;database=motoredge_v1; pooling=true;";
                }
                return constr;
            }
        }
        /// <summary>
        /// Reads one month table and collects, for one asset, every reading of four columns on each
        /// channel grouped by day, then stores each day's maximum, minimum and average in
        /// realDataDict. Only days in [fromDate, today) count, today being UTC plus eight hours, so
        /// the current partial day is never summarised. It does not clear realDataDict itself;
        /// RealDataCalResult does that before calling it.
        /// </summary>
        public void RealDataCau(DateTime fromDate, string tableName, string productLineName, string deviceName, string mechnicalType)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            this.fromDate = fromDate;
            // Each of these maps an asset-day key to all readings of one column on that day. The
            // Max and Min in the names say nothing about which readings go in: every reading is
            // added and the statistics are taken afterwards.
            Dictionary<Tuple<string, DateTime>, List<double>> accelMaxDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelMinDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMaxDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMinDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMaxDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMinDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<double>>();

            Dictionary<Tuple<string, DateTime>, List<double>> accelMaxDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelMinDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMaxDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMinDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMaxDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMinDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<double>>();

            Dictionary<Tuple<string, DateTime>, List<double>> accelMaxDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelMinDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMaxDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMinDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMaxDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMinDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<double>>();

            Dictionary<Tuple<string, DateTime>, List<double>> accelMaxDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelMinDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMaxDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> speedMinDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMaxDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();
            Dictionary<Tuple<string, DateTime>, List<double>> accelPeakMinDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<double>>();

            // Adding eight hours to UtcNow fixes the calculation day to UTC+8 whatever the
            // server's zone: at 17:30 UTC the clock reads 01:30 of the next day, so toDate moves
            // forward at 16:00 UTC.
            DateTime now = DateTime.UtcNow;
            now = now.AddHours(8);
            DateTime toDate = now.Date;
            // The message names yesterday as the last day because toDate itself is excluded by the
            // filter below. The assignment inside the parentheses only alters now for this
            // message; now is read from the clock again on the next line.
            WriteLogMySQL(LogPath, "calculate " + productLineName + ":" + deviceName + " from " + fromDate.ToString("yyyy/MM/dd") + " to " + (now = toDate.AddDays(-1)).ToString("yyyy/MM/dd"));
            now = DateTime.UtcNow;
            DateTime currentTime = now.AddHours(8);
            string tableName_ = tableName;

            // The whole table is read and filtered in memory. With fromDate on day 11 and today on
            // day 15, rows dated days 11 to 14 pass. Because && short-circuits, 日期 is parsed only
            // for this asset's rows, and one of them in another format throws FormatException,
            // which ends the RealDataCalAll run in its catch.
            var rows = Repository.ReadDataFromSQL(SQLSchemaName, tableName_).AsEnumerable().Where(row =>
                row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName && row.Field<string>("机械类型") == mechnicalType
                && DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture) >= fromDate
                && DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture) < toDate).ToList();
            WriteLogMySQL(LogPath, "Calculate realdata load data takes " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();

            // Rows are taken in the order the table returned them; the statistics do not depend on
            // that order.
            for (int i = 0; i < rows.Count; i++)
            {
                DataRow row = rows[i];
                // The row's day, parsed the same way as in the filter, becomes the key shared by
                // realDataDict and every reading list.
                DateTime time_Channel1 = DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture);
                // The identity fields are rewritten on every row of the day with the same values,
                // so the entry is complete after the first row.
                if (!realDataDict.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    realDataDict.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new RealData());
                }
                realDataDict[Tuple.Create((productLineName + deviceName), time_Channel1)].productLineName = productLineName;
                realDataDict[Tuple.Create((productLineName + deviceName), time_Channel1)].deviceName = deviceName;
                realDataDict[Tuple.Create((productLineName + deviceName), time_Channel1)].Date = time_Channel1;
                realDataDict[Tuple.Create((productLineName + deviceName), time_Channel1)].mechnicaltype = row.Field<string>("机械类型");

                // Unboxing with (float) succeeds only when the column arrives as System.Single; a
                // double or DBNull value throws InvalidCastException. Every column below follows
                // the same create-list-then-add pattern.
                float accelMax_Channel1 = (float)row["轴承指标Channel1"];
                if (!accelMaxDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMaxDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMaxDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMax_Channel1);

                float accelMin_Channel1 = (float)row["振动加速度Channel1"];
                if (!accelMinDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMinDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMinDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMin_Channel1);

                float speedMax_Channel1 = (float)row["振动速度Channel1"];
                if (!speedMaxDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    speedMaxDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                speedMaxDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(speedMax_Channel1);

                float accelPeakMax_Channel1 = (float)row["振动加速度峰值Channel1"];
                if (!accelPeakMaxDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelPeakMaxDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                // Channel 2's first column is read between creating and filling channel 1's peak
                // list. The order is harmless, because every list is created under the same day
                // key before anything is added to it.
                float accelMax_Channel2 = (float)row["轴承指标channel2"];
                if (!accelMaxDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMaxDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMaxDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMax_Channel2);
                // Channel 1's peak reading lands after channel 2's first column; the same shift
                // repeats for channels 2 and 3 below and still keeps every reading in its own
                // list.
                accelPeakMaxDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelPeakMax_Channel1);

                float accelMin_Channel2 = (float)row["振动加速度Channel2"];
                if (!accelMinDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMinDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMinDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMin_Channel2);

                float speedMax_Channel2 = (float)row["振动速度Channel2"];
                if (!speedMaxDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    speedMaxDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                speedMaxDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(speedMax_Channel2);

                float accelPeakMax_Channel2 = (float)row["振动加速度峰值Channel2"];
                if (!accelPeakMaxDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelPeakMaxDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }

                float accelMax_Channel3 = (float)row["轴承指标Channel3"];
                if (!accelMaxDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMaxDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMaxDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMax_Channel3);
                accelPeakMaxDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelPeakMax_Channel2);

                float accelMin_Channel3 = (float)row["振动加速度Channel3"];
                if (!accelMinDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMinDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMinDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMin_Channel3);

                float speedMax_Channel3 = (float)row["振动速度Channel3"];
                if (!speedMaxDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    speedMaxDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                speedMaxDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(speedMax_Channel3);

                float accelPeakMax_Channel3 = (float)row["振动加速度峰值Channel3"];
                if (!accelPeakMaxDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelPeakMaxDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }

                float accelMax_Channel4 = (float)row["轴承指标Channel4"];
                if (!accelMaxDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMaxDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMaxDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMax_Channel4);
                accelPeakMaxDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelPeakMax_Channel3);

                float accelMin_Channel4 = (float)row["振动加速度Channel4"];
                if (!accelMinDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelMinDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                accelMinDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelMin_Channel4);

                float speedMax_Channel4 = (float)row["振动速度Channel4"];
                if (!speedMaxDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    speedMaxDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                speedMaxDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(speedMax_Channel4);

                float accelPeakMax_Channel4 = (float)row["振动加速度峰值Channel4"];
                if (!accelPeakMaxDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelPeakMaxDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<double>());
                }
                // Channel 4's peak reading is added inside its own block, unlike channels 1 to 3.
                accelPeakMaxDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelPeakMax_Channel4);
            }
            // Every list here holds at least one value, since a list is created only just before a
            // reading is added; Max and Min therefore never return their sentinels and Avg never
            // divides by zero. For readings 2.5, 4.0 and 3.0 the day stores 4, 2.5 and 3.1666…,
            // written later as "4", "2.5" and "3.17".
            foreach (var time in accelMaxDictChannel1.Keys)
            {
                double accelMaxChannel1 = Max(accelMaxDictChannel1[time]);
                double accelMinChannel1 = Min(accelMaxDictChannel1[time]);
                double accelAvgChannel1 = Avg(accelMaxDictChannel1[time]);
                // The row loop above already created an entry for every key that reaches this
                // point, so the assignments below always find one.
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                // The 轴承指标 readings collected under accelMaxDictChannel1 fill the DKW fields.
                realDataDict[time].DKWMaxChannel1 = accelMaxChannel1;
                realDataDict[time].DKWMinChannel1 = accelMinChannel1;
                realDataDict[time].DKWAvgChannel1 = accelAvgChannel1;
            }
            // The 振动加速度 readings collected under accelMinDictChannel1 fill the accel fields;
            // maximum, minimum and average all come from that one list.
            foreach (var time in accelMinDictChannel1.Keys)
            {
                double accelMaxChannel1 = Max(accelMinDictChannel1[time]);
                double accelMinChannel1 = Min(accelMinDictChannel1[time]);
                double accelAvgChannel1 = Avg(accelMinDictChannel1[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelMaxChannel1 = accelMaxChannel1;
                realDataDict[time].accelMinChannel1 = accelMinChannel1;
                realDataDict[time].accelAvgChannel1 = accelAvgChannel1;
            }
            // 振动速度 readings: for 1.2, 1.8 and 1.5 the day gets a maximum of 1.8, a minimum of 1.2
            // and an average of 1.5.
            foreach (var time in speedMaxDictChannel1.Keys)
            {
                double speedMaxChannel1 = Max(speedMaxDictChannel1[time]);
                double speedMinChannel1 = Min(speedMaxDictChannel1[time]);
                double speedAvgChannel1 = Avg(speedMaxDictChannel1[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].speedMaxChannel1 = speedMaxChannel1;
                realDataDict[time].speedMinChannel1 = speedMinChannel1;
                realDataDict[time].speedAvgChannel1 = speedAvgChannel1;
            }
            // 振动加速度峰值 readings fill the accelPeak fields of channel 1.
            foreach (var time in accelPeakMaxDictChannel1.Keys)
            {
                double accelPeakMaxChannel1 = Max(accelPeakMaxDictChannel1[time]);
                double accelPeakMinChannel1 = Min(accelPeakMaxDictChannel1[time]);
                double accelPeakAvgChannel1 = Avg(accelPeakMaxDictChannel1[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelPeakMaxChannel1 = accelPeakMaxChannel1;
                realDataDict[time].accelPeakMinChannel1 = accelPeakMinChannel1;
                realDataDict[time].accelPeakAvgChannel1 = accelPeakAvgChannel1;
            }
            // Channels 2 to 4 repeat the same four passes; each pass writes only its own channel's
            // three fields, so the passes could run in any order.
            foreach (var time in accelMaxDictChannel2.Keys)
            {
                double accelMaxChannel2 = Max(accelMaxDictChannel2[time]);
                double accelMinChannel2 = Min(accelMaxDictChannel2[time]);
                double accelAvgChannel2 = Avg(accelMaxDictChannel2[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].DKWMaxChannel2 = accelMaxChannel2;
                realDataDict[time].DKWMinChannel2 = accelMinChannel2;
                realDataDict[time].DKWAvgChannel2 = accelAvgChannel2;
            }
            foreach (var time in accelMinDictChannel2.Keys)
            {
                double accelMaxChannel2 = Max(accelMinDictChannel2[time]);
                double accelMinChannel2 = Min(accelMinDictChannel2[time]);
                double accelAvgChannel2 = Avg(accelMinDictChannel2[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelMaxChannel2 = accelMaxChannel2;
                realDataDict[time].accelMinChannel2 = accelMinChannel2;
                realDataDict[time].accelAvgChannel2 = accelAvgChannel2;
            }
            foreach (var time in speedMaxDictChannel2.Keys)
            {
                double speedMaxChannel2 = Max(speedMaxDictChannel2[time]);
                double speedMinChannel2 = Min(speedMaxDictChannel2[time]);
                double speedAvgChannel2 = Avg(speedMaxDictChannel2[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].speedMaxChannel2 = speedMaxChannel2;
                realDataDict[time].speedMinChannel2 = speedMinChannel2;
                realDataDict[time].speedAvgChannel2 = speedAvgChannel2;
            }
            foreach (var time in accelPeakMaxDictChannel2.Keys)
            {
                double accelPeakMaxChannel2 = Max(accelPeakMaxDictChannel2[time]);
                double accelPeakMinChannel2 = Min(accelPeakMaxDictChannel2[time]);
                double accelPeakAvgChannel2 = Avg(accelPeakMaxDictChannel2[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelPeakMaxChannel2 = accelPeakMaxChannel2;
                realDataDict[time].accelPeakMinChannel2 = accelPeakMinChannel2;
                realDataDict[time].accelPeakAvgChannel2 = accelPeakAvgChannel2;
            }
            foreach (var time in accelMaxDictChannel3.Keys)
            {
                double accelMaxChannel3 = Max(accelMaxDictChannel3[time]);
                double accelMinChannel3 = Min(accelMaxDictChannel3[time]);
                double accelAvgChannel3 = Avg(accelMaxDictChannel3[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].DKWMaxChannel3 = accelMaxChannel3;
                realDataDict[time].DKWMinChannel3 = accelMinChannel3;
                realDataDict[time].DKWAvgChannel3 = accelAvgChannel3;
            }
            foreach (var time in accelMinDictChannel3.Keys)
            {
                double accelMaxChannel3 = Max(accelMinDictChannel3[time]);
                double accelMinChannel3 = Min(accelMinDictChannel3[time]);
                double accelAvgChannel3 = Avg(accelMinDictChannel3[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelMaxChannel3 = accelMaxChannel3;
                realDataDict[time].accelMinChannel3 = accelMinChannel3;
                realDataDict[time].accelAvgChannel3 = accelAvgChannel3;
            }
            foreach (var time in speedMaxDictChannel3.Keys)
            {
                double speedMaxChannel3 = Max(speedMaxDictChannel3[time]);
                double speedMinChannel3 = Min(speedMaxDictChannel3[time]);
                double speedAvgChannel3 = Avg(speedMaxDictChannel3[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].speedMaxChannel3 = speedMaxChannel3;
                realDataDict[time].speedMinChannel3 = speedMinChannel3;
                realDataDict[time].speedAvgChannel3 = speedAvgChannel3;
            }
            foreach (var time in accelPeakMaxDictChannel3.Keys)
            {
                double accelPeakMaxChannel3 = Max(accelPeakMaxDictChannel3[time]);
                double accelPeakMinChannel3 = Min(accelPeakMaxDictChannel3[time]);
                double accelPeakAvgChannel3 = Avg(accelPeakMaxDictChannel3[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelPeakMaxChannel3 = accelPeakMaxChannel3;
                realDataDict[time].accelPeakMinChannel3 = accelPeakMinChannel3;
                realDataDict[time].accelPeakAvgChannel3 = accelPeakAvgChannel3;
            }
            // After this last pass every day in realDataDict holds all 48 statistics, because each
            // row added a reading to all sixteen filled lists.
            foreach (var time in accelMaxDictChannel4.Keys)
            {
                double accelMaxChannel4 = Max(accelMaxDictChannel4[time]);
                double accelMinChannel4 = Min(accelMaxDictChannel4[time]);
                double accelAvgChannel4 = Avg(accelMaxDictChannel4[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].DKWMaxChannel4 = accelMaxChannel4;
                realDataDict[time].DKWMinChannel4 = accelMinChannel4;
                realDataDict[time].DKWAvgChannel4 = accelAvgChannel4;
            }
            foreach (var time in accelMinDictChannel4.Keys)
            {
                double accelMaxChannel4 = Max(accelMinDictChannel4[time]);
                double accelMinChannel4 = Min(accelMinDictChannel4[time]);
                double accelAvgChannel4 = Avg(accelMinDictChannel4[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelMaxChannel4 = accelMaxChannel4;
                realDataDict[time].accelMinChannel4 = accelMinChannel4;
                realDataDict[time].accelAvgChannel4 = accelAvgChannel4;
            }
            foreach (var time in speedMaxDictChannel4.Keys)
            {
                double speedMaxChannel4 = Max(speedMaxDictChannel4[time]);
                double speedMinChannel4 = Min(speedMaxDictChannel4[time]);
                double speedAvgChannel4 = Avg(speedMaxDictChannel4[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].speedMaxChannel4 = speedMaxChannel4;
                realDataDict[time].speedMinChannel4 = speedMinChannel4;
                realDataDict[time].speedAvgChannel4 = speedAvgChannel4;
            }
            foreach (var time in accelPeakMaxDictChannel4.Keys)
            {
                double accelPeakMaxChannel4 = Max(accelPeakMaxDictChannel4[time]);
                double accelPeakMinChannel4 = Min(accelPeakMaxDictChannel4[time]);
                double accelPeakAvgChannel4 = Avg(accelPeakMaxDictChannel4[time]);
                if (!realDataDict.ContainsKey(time))
                {
                    realDataDict.Add(time, new RealData());
                }
                realDataDict[time].accelPeakMaxChannel4 = accelPeakMaxChannel4;
                realDataDict[time].accelPeakMinChannel4 = accelPeakMinChannel4;
                realDataDict[time].accelPeakAvgChannel4 = accelPeakAvgChannel4;
            }
            // The logged figure covers grouping and statistics only, since the stopwatch was
            // restarted after loading.
            WriteLogMySQL(LogPath, "Calculate realdata takes " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Brings every asset's daily statistics up to yesterday. For each distinct line, device
        /// and machine type in asset, the start is the day after its latest realdatacalcu row, or
        /// the first of the current month when it has none, and RealDataCalResult runs once per
        /// month table from there to the current month.
        /// </summary>
        public void RealDataCalAll()
        {
            WriteLogMySQL(LogPath, "Start to calculate realdata");
            try
            {
                DateTime now = DateTime.UtcNow;
                now = now.AddHours(8);
                // The current UTC+8 month as "yyyy/MM". ToString puts the current culture's date
                // separator in place of '/', and the ParseExact below expects '/', so the process
                // culture must use '/' for this to parse.
                string yearMonth1 = now.ToString("yyyy/MM");
                now = DateTime.UtcNow;
                now = now.AddHours(8);
                // The same month with an underscore, the form used in the monthly table names.
                string yearMonth2 = now.ToString("yyyy_MM");
                // First day of the current month at midnight, the default start for an asset
                // without results.
                DateTime targetMonth1 = DateTime.ParseExact(yearMonth1, "yyyy/MM", CultureInfo.InvariantCulture);
                now = DateTime.UtcNow;
                now = now.AddHours(8);
                // Today in UTC+8 at midnight; an asset whose next day to compute is today or later
                // has nothing to do.
                DateTime toDate = now.Date;
                now = DateTime.UtcNow;
                DateTime time = now.AddHours(8);
                string tableName3 = "realdata" + yearMonth2;
                // "realdata" is eight characters long, so Substring(8) leaves only the year_month
                // part; tableName4 and dateTime therefore both start as the first of the current
                // month.
                DateTime tableName4 = DateTime.ParseExact(tableName3.Substring(8), "yyyy_MM", CultureInfo.InvariantCulture);
                DateTime dateTime = DateTime.ParseExact(yearMonth2, "yyyy_MM", CultureInfo.InvariantCulture);
                // Distinct on the anonymous type compares all three fields by value, so repeated
                // asset rows collapse, while one device listed under two machine types is
                // calculated once per type.
                DataTable dataTable = Repository.ReadDataFromSQL(SQLSchemaName, "asset");
                var rows = dataTable.AsEnumerable().Select(c => new
                {
                    productLineName = c.Field<string>("产线名称"),
                    deviceName = c.Field<string>("设备名称"),
                    mechnicalType = c.Field<string>("机械类型")
                }).Distinct().ToList();
                for (int i = 0; i < rows.Count; i++)
                {
                    // Each asset starts from the current month unless it has calculated days.
                    targetMonth1 = DateTime.ParseExact(yearMonth1, "yyyy/MM", CultureInfo.InvariantCulture);
                    tableName3 = "realdata" + yearMonth2;
                    tableName4 = dateTime;
                    // The whole realdatacalcu table is read again for each asset and sorted by
                    // parsed 日期, newest first, so rows1[0] is the asset's latest calculated day;
                    // an unparsable 日期 on any of this asset's rows throws here.
                    var rows1 = Repository.ReadDataFromSQL(SQLSchemaName, "realdatacalcu").AsEnumerable().Where(c => c.Field<string>("产线名称") == rows[i].productLineName && c.Field<string>("设备名称") == rows[i].deviceName && c.Field<string>("机械类型") == rows[i].mechnicalType).OrderByDescending(c => DateTime.ParseExact(c.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture)).ToList();
                    if (rows1.Count > 0)
                    {
                        // Column 3 is cast to string, so realdatacalcu must hold the day as text
                        // in yyyy/MM/dd form.
                        DateTime newDate = DateTime.ParseExact((string)rows1[0][3], "yyyy/MM/dd", CultureInfo.InvariantCulture);
                        // The next day decides both start and table: a latest day on the last of
                        // the previous month gives the first of the current month in the current
                        // table, while a latest day on the 10th of an earlier month starts at the
                        // 11th in that month's table.
                        targetMonth1 = newDate.AddDays(1);
                        tableName3 = "realdata" + targetMonth1.ToString("yyyy_MM");
                        tableName4 = DateTime.ParseExact(targetMonth1.ToString("yyyy_MM"), "yyyy_MM", CultureInfo.InvariantCulture);
                    };
                    // An asset already calculated up to yesterday is skipped; the next one follows.
                    if (targetMonth1 >= toDate)
                    {
                        // Besides fully calculated assets, an asset without results lands here on
                        // the first day of a month, because its start is then the first of the
                        // month, equal to toDate.
                        WriteLogMySQL(LogPath, "The realdata has been calculated to the previous day, exiting the calculation.");
                        continue;
                    }
                    // Months are walked up to the current one: starting from the 11th two months
                    // back gives three calls, the first from the 11th in that month's table, the
                    // next two from the first of each later month. Past months are read to their
                    // end, since the window stops only at today.
                    while (tableName4 <= dateTime)
                    {
                        RealDataCalResult(targetMonth1, tableName3, rows[i].productLineName, rows[i].deviceName, rows[i].mechnicalType);
                        tableName4 = tableName4.AddMonths(1);
                        tableName3 = "realdata" + tableName4.ToString("yyyy_MM");
                        // After the first month, each table is read from its first day.
                        targetMonth1 = tableName4;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole run, including the assets not yet reached, and is
                // only logged.
                WriteLogMySQL(LogPath, ex.ToString() + "error_RealDataCalAll");
            }
        }
        /// <summary>
        /// Same flow as RealDataCalResult for the state columns: ProcessDataCau counts warning and
        /// fault onsets per day, and each day becomes one processdatacalcu row.
        /// </summary>
        public void ProcessDataCalResult(DateTime fromDate, string tableName, string productLineName, string deviceName, string mechnicalType)
        {
            DateTime now = DateTime.UtcNow;
            now = now.AddHours(8);
            DateTime toDate_1 = now.Date;
            this.fromDate = fromDate;
            // Reset for the same reason as realDataDict: without it, days of the previous month
            // table would be written again.
            processDataStateDict = new Dictionary<Tuple<string, DateTime>, ProcessDataState>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ProcessDataCau(fromDate, tableName, productLineName, deviceName, mechnicalType);
            WriteLogMySQL(LogPath, "Calculate processdata finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();
            // One row per asset-day in processdatacalcu column order: line, device, day, then a
            // warning and a fault count for six state columns on each of four channels, then the
            // machine type, 52 values in all.
            foreach (var time in processDataStateDict.Keys)
            {
                ArrayList list = new ArrayList();
                list.Add(processDataStateDict[time].productLineName);
                list.Add(processDataStateDict[time].deviceName);
                list.Add(processDataStateDict[time].Date.ToString("yyyy/MM/dd"));
                // Counts are passed as int, not as formatted text as in the realdata rows.
                list.Add(processDataStateDict[time].DKWWarningCountChannel1);
                list.Add(processDataStateDict[time].DKWFaultCountChannel1);
                list.Add(processDataStateDict[time].aRMSWarningCountChannel1);
                list.Add(processDataStateDict[time].aRMSFaultCountChannel1);
                list.Add(processDataStateDict[time].vRMSWarningCountChannel1);
                list.Add(processDataStateDict[time].vRMSFaultCountChannel1);
                list.Add(processDataStateDict[time].accelSpeWarningCountChannel1);
                list.Add(processDataStateDict[time].accelSpeFaultCountChannel1);
                list.Add(processDataStateDict[time].envelopeSpeWarningCountChannel1);
                list.Add(processDataStateDict[time].envelopeSpeFaultCountChannel1);
                list.Add(processDataStateDict[time].velocttySpeWarningCountChannel1);
                list.Add(processDataStateDict[time].velocttySpeFaultCountChannel1);

                list.Add(processDataStateDict[time].DKWWarningCountChannel2);
                list.Add(processDataStateDict[time].DKWFaultCountChannel2);
                list.Add(processDataStateDict[time].aRMSWarningCountChannel2);
                list.Add(processDataStateDict[time].aRMSFaultCountChannel2);
                list.Add(processDataStateDict[time].vRMSWarningCountChannel2);
                list.Add(processDataStateDict[time].vRMSFaultCountChannel2);
                list.Add(processDataStateDict[time].accelSpeWarningCountChannel2);
                list.Add(processDataStateDict[time].accelSpeFaultCountChannel2);
                list.Add(processDataStateDict[time].envelopeSpeWarningCountChannel2);
                list.Add(processDataStateDict[time].envelopeSpeFaultCountChannel2);
                list.Add(processDataStateDict[time].velocttySpeWarningCountChannel2);
                list.Add(processDataStateDict[time].velocttySpeFaultCountChannel2);

                list.Add(processDataStateDict[time].DKWWarningCountChannel3);
                list.Add(processDataStateDict[time].DKWFaultCountChannel3);
                list.Add(processDataStateDict[time].aRMSWarningCountChannel3);
                list.Add(processDataStateDict[time].aRMSFaultCountChannel3);
                list.Add(processDataStateDict[time].vRMSWarningCountChannel3);
                list.Add(processDataStateDict[time].vRMSFaultCountChannel3);
                list.Add(processDataStateDict[time].accelSpeWarningCountChannel3);
                list.Add(processDataStateDict[time].accelSpeFaultCountChannel3);
                list.Add(processDataStateDict[time].envelopeSpeWarningCountChannel3);
                list.Add(processDataStateDict[time].envelopeSpeFaultCountChannel3);
                list.Add(processDataStateDict[time].velocttySpeWarningCountChannel3);
                list.Add(processDataStateDict[time].velocttySpeFaultCountChannel3);

                list.Add(processDataStateDict[time].DKWWarningCountChannel4);
                list.Add(processDataStateDict[time].DKWFaultCountChannel4);
                list.Add(processDataStateDict[time].aRMSWarningCountChannel4);
                list.Add(processDataStateDict[time].aRMSFaultCountChannel4);
                list.Add(processDataStateDict[time].vRMSWarningCountChannel4);
                list.Add(processDataStateDict[time].vRMSFaultCountChannel4);
                list.Add(processDataStateDict[time].accelSpeWarningCountChannel4);
                list.Add(processDataStateDict[time].accelSpeFaultCountChannel4);
                list.Add(processDataStateDict[time].envelopeSpeWarningCountChannel4);
                list.Add(processDataStateDict[time].envelopeSpeFaultCountChannel4);
                list.Add(processDataStateDict[time].velocttySpeWarningCountChannel4);
                list.Add(processDataStateDict[time].velocttySpeFaultCountChannel4);
                list.Add(processDataStateDict[time].mechnicaltype);
                Repository.WriteDataToMysql(SQLSchemaName, "processdatacalcu", list);
            }
            WriteLogMySQL(LogPath, "processdata calculate save to db finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Reads the same window as RealDataCau, from fromDate up to but not including today in
        /// UTC+8, collects six state codes per channel for each day, and stores how many times each
        /// code rose to 2 and to 3 that day in processDataStateDict.
        /// </summary>
        public void ProcessDataCau(DateTime fromDate, string tableName, string productLineName, string deviceName, string mechnicalType)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            this.fromDate = fromDate;
            // Each list keeps the codes of one state column in row order, and CountWarning and
            // CountFault depend on that order.
            Dictionary<Tuple<string, DateTime>, List<int>> dKWStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> aRMSStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> vRMSStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> accelSpeStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> envelopeSpeStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> velocitySpeStateDictChannel1 = new Dictionary<Tuple<string, DateTime>, List<int>>();

            Dictionary<Tuple<string, DateTime>, List<int>> dKWStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> aRMSStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> vRMSStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> accelSpeStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> envelopeSpeStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> velocitySpeStateDictChannel2 = new Dictionary<Tuple<string, DateTime>, List<int>>();

            Dictionary<Tuple<string, DateTime>, List<int>> dKWStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> aRMSStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> vRMSStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> accelSpeStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> envelopeSpeStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> velocitySpeStateDictChannel3 = new Dictionary<Tuple<string, DateTime>, List<int>>();

            Dictionary<Tuple<string, DateTime>, List<int>> dKWStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> aRMSStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> vRMSStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> accelSpeStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> envelopeSpeStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();
            Dictionary<Tuple<string, DateTime>, List<int>> velocitySpeStateDictChannel4 = new Dictionary<Tuple<string, DateTime>, List<int>>();

            DateTime now = DateTime.UtcNow;
            now = now.AddHours(8);
            DateTime toDate = now.Date;
            WriteLogMySQL(LogPath, "Calculate " + productLineName + ":" + deviceName + " from " + fromDate.ToString("yyyy/MM/dd") + " to " + (now = toDate.AddDays(-1)).ToString("yyyy/MM/dd"));
            now = DateTime.UtcNow;
            DateTime currentTime = now.AddHours(8);
            string tableName_ = tableName;

            // The rows stay in the order the table returned them and are not sorted here, so onset
            // counts follow the table's own row order.
            var rows = Repository.ReadDataFromSQL(SQLSchemaName, tableName_).AsEnumerable().Where(row =>
                row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName && row.Field<string>("机械类型") == mechnicalType
                && DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture) >= fromDate
                && DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture) < toDate).ToList();
            WriteLogMySQL(LogPath, "Calculate processdata state data takes " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();

            for (int i = 0; i < rows.Count; i++)
            {
                DataRow row = rows[i];
                DateTime time_Channel1 = DateTime.ParseExact(row.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture);
                if (!processDataStateDict.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    processDataStateDict.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new ProcessDataState());
                }
                processDataStateDict[Tuple.Create((productLineName + deviceName), time_Channel1)].productLineName = productLineName;
                processDataStateDict[Tuple.Create((productLineName + deviceName), time_Channel1)].deviceName = deviceName;
                processDataStateDict[Tuple.Create((productLineName + deviceName), time_Channel1)].Date = time_Channel1;
                processDataStateDict[Tuple.Create((productLineName + deviceName), time_Channel1)].mechnicaltype = row.Field<string>("机械类型");

                // Convert.ToInt32 accepts both numeric values and numeric strings, so "2" and 2
                // both give 2; text that is not a number throws FormatException.
                int dKWStateChannel1 = Convert.ToInt32(row["DKW状态Channel1"]);
                if (!dKWStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    dKWStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                dKWStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(dKWStateChannel1);

                int aRMSStateChannel1 = Convert.ToInt32(row["aRMS状态Channel1"]);
                if (!aRMSStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    aRMSStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                aRMSStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(aRMSStateChannel1);

                int vRMSStateChannel1 = Convert.ToInt32(row["vRMS状态Channel1"]);
                if (!vRMSStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    vRMSStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                vRMSStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(vRMSStateChannel1);

                int accelSpeStateChannel1 = Convert.ToInt32(row["加速度频谱状态Channel1"]);
                if (!accelSpeStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelSpeStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                accelSpeStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelSpeStateChannel1);

                int envelopeSpeStateChannel1 = Convert.ToInt32(row["包络频谱状态Channel1"]);
                if (!envelopeSpeStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    envelopeSpeStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                envelopeSpeStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(envelopeSpeStateChannel1);

                int velocitySpeStateChannel1 = Convert.ToInt32(row["速度频谱状态Channel1"]);
                if (!velocitySpeStateDictChannel1.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    velocitySpeStateDictChannel1.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                velocitySpeStateDictChannel1[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(velocitySpeStateChannel1);

                int dKWStateChannel2 = Convert.ToInt32(row["DKW状态Channel2"]);
                if (!dKWStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    dKWStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                dKWStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(dKWStateChannel2);

                int aRMSStateChannel2 = Convert.ToInt32(row["aRMS状态Channel2"]);
                if (!aRMSStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    aRMSStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                aRMSStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(aRMSStateChannel2);

                int vRMSStateChannel2 = Convert.ToInt32(row["vRMS状态Channel2"]);
                if (!vRMSStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    vRMSStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                vRMSStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(vRMSStateChannel2);

                int accelSpeStateChannel2 = Convert.ToInt32(row["加速度频谱状态Channel2"]);
                if (!accelSpeStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelSpeStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                accelSpeStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelSpeStateChannel2);

                int envelopeSpeStateChannel2 = Convert.ToInt32(row["包络频谱状态Channel2"]);
                if (!envelopeSpeStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    envelopeSpeStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                envelopeSpeStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(envelopeSpeStateChannel2);

                int velocitySpeStateChannel2 = Convert.ToInt32(row["速度频谱状态Channel2"]);
                if (!velocitySpeStateDictChannel2.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    velocitySpeStateDictChannel2.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                velocitySpeStateDictChannel2[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(velocitySpeStateChannel2);

                int dKWStateChannel3 = Convert.ToInt32(row["DKW状态Channel3"]);
                if (!dKWStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    dKWStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                dKWStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(dKWStateChannel3);

                int aRMSStateChannel3 = Convert.ToInt32(row["aRMS状态Channel3"]);
                if (!aRMSStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    aRMSStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                aRMSStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(aRMSStateChannel3);

                int vRMSStateChannel3 = Convert.ToInt32(row["vRMS状态Channel3"]);
                if (!vRMSStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    vRMSStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                vRMSStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(vRMSStateChannel3);

                int accelSpeStateChannel3 = Convert.ToInt32(row["加速度频谱状态Channel3"]);
                if (!accelSpeStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelSpeStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                accelSpeStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelSpeStateChannel3);

                int envelopeSpeStateChannel3 = Convert.ToInt32(row["包络频谱状态Channel3"]);
                if (!envelopeSpeStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    envelopeSpeStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                envelopeSpeStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(envelopeSpeStateChannel3);

                int velocitySpeStateChannel3 = Convert.ToInt32(row["速度频谱状态Channel3"]);
                if (!velocitySpeStateDictChannel3.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    velocitySpeStateDictChannel3.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                velocitySpeStateDictChannel3[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(velocitySpeStateChannel3);

                int dKWStateChannel4 = Convert.ToInt32(row["DKW状态Channel4"]);
                if (!dKWStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    dKWStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                dKWStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(dKWStateChannel4);

                int aRMSStateChannel4 = Convert.ToInt32(row["aRMS状态Channel4"]);
                if (!aRMSStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    aRMSStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                aRMSStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(aRMSStateChannel4);

                int vRMSStateChannel4 = Convert.ToInt32(row["vRMS状态Channel4"]);
                if (!vRMSStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    vRMSStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                vRMSStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(vRMSStateChannel4);

                int accelSpeStateChannel4 = Convert.ToInt32(row["加速度频谱状态Channel4"]);
                if (!accelSpeStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    accelSpeStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                accelSpeStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(accelSpeStateChannel4);

                int envelopeSpeStateChannel4 = Convert.ToInt32(row["包络频谱状态Channel4"]);
                if (!envelopeSpeStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    envelopeSpeStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                envelopeSpeStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(envelopeSpeStateChannel4);

                int velocitySpeStateChannel4 = Convert.ToInt32(row["速度频谱状态Channel4"]);
                if (!velocitySpeStateDictChannel4.ContainsKey(Tuple.Create((productLineName + deviceName), time_Channel1)))
                {
                    velocitySpeStateDictChannel4.Add(Tuple.Create((productLineName + deviceName), time_Channel1), new List<int>());
                }
                velocitySpeStateDictChannel4[Tuple.Create((productLineName + deviceName), time_Channel1)].Add(velocitySpeStateChannel4);

            }
            // For a day whose states run 1, 2, 2, 1, 2, 3, this gives 2 warning onsets and 1 fault
            // onset. Each day's list starts from a previous value of 0, so a day that opens in
            // state 2 counts one onset even when the day before ended in 2.
            foreach (var time in dKWStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(dKWStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(dKWStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                // The warning count goes to the Warning field and the fault count to the Fault
                // field, whatever the Forcast local names suggest.
                processDataStateDict[time].DKWWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].DKWFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            foreach (var time in aRMSStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(aRMSStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(aRMSStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].aRMSWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].aRMSFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            foreach (var time in vRMSStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(vRMSStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(vRMSStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].vRMSWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].vRMSFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            foreach (var time in accelSpeStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(accelSpeStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(accelSpeStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].accelSpeWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].accelSpeFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            foreach (var time in envelopeSpeStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(envelopeSpeStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(envelopeSpeStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].envelopeSpeWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].envelopeSpeFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            // The velocitySpe lists fill the velocttySpe fields.
            foreach (var time in velocitySpeStateDictChannel1.Keys)
            {
                int ForcastErrorStateCountChannel1 = CountWarning(velocitySpeStateDictChannel1[time]);
                int ForcastFaultStateCountChannel1 = CountFault(velocitySpeStateDictChannel1[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].velocttySpeWarningCountChannel1 = ForcastErrorStateCountChannel1;
                processDataStateDict[time].velocttySpeFaultCountChannel1 = ForcastFaultStateCountChannel1;
            }
            // Channels 2 to 4 repeat the six passes, each writing only its own channel's pair of
            // fields.
            foreach (var time in dKWStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(dKWStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(dKWStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].DKWWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].DKWFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in aRMSStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(aRMSStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(aRMSStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].aRMSWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].aRMSFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in vRMSStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(vRMSStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(vRMSStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].vRMSWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].vRMSFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in accelSpeStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(accelSpeStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(accelSpeStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].accelSpeWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].accelSpeFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in envelopeSpeStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(envelopeSpeStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(envelopeSpeStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].envelopeSpeWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].envelopeSpeFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in velocitySpeStateDictChannel2.Keys)
            {
                int ForcastErrorStateCountChannel2 = CountWarning(velocitySpeStateDictChannel2[time]);
                int ForcastFaultStateCountChannel2 = CountFault(velocitySpeStateDictChannel2[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].velocttySpeWarningCountChannel2 = ForcastErrorStateCountChannel2;
                processDataStateDict[time].velocttySpeFaultCountChannel2 = ForcastFaultStateCountChannel2;
            }
            foreach (var time in dKWStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(dKWStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(dKWStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].DKWWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].DKWFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in aRMSStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(aRMSStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(aRMSStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].aRMSWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].aRMSFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in vRMSStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(vRMSStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(vRMSStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].vRMSWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].vRMSFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in accelSpeStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(accelSpeStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(accelSpeStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].accelSpeWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].accelSpeFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in envelopeSpeStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(envelopeSpeStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(envelopeSpeStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].envelopeSpeWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].envelopeSpeFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in velocitySpeStateDictChannel3.Keys)
            {
                int ForcastErrorStateCountChannel3 = CountWarning(velocitySpeStateDictChannel3[time]);
                int ForcastFaultStateCountChannel3 = CountFault(velocitySpeStateDictChannel3[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].velocttySpeWarningCountChannel3 = ForcastErrorStateCountChannel3;
                processDataStateDict[time].velocttySpeFaultCountChannel3 = ForcastFaultStateCountChannel3;
            }
            foreach (var time in dKWStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(dKWStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(dKWStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].DKWWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].DKWFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            foreach (var time in aRMSStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(aRMSStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(aRMSStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].aRMSWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].aRMSFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            foreach (var time in vRMSStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(vRMSStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(vRMSStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].vRMSWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].vRMSFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            foreach (var time in accelSpeStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(accelSpeStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(accelSpeStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].accelSpeWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].accelSpeFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            foreach (var time in envelopeSpeStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(envelopeSpeStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(envelopeSpeStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].envelopeSpeWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].envelopeSpeFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            foreach (var time in velocitySpeStateDictChannel4.Keys)
            {
                int ForcastErrorStateCountChannel4 = CountWarning(velocitySpeStateDictChannel4[time]);
                int ForcastFaultStateCountChannel4 = CountFault(velocitySpeStateDictChannel4[time]);
                if (!processDataStateDict.ContainsKey(time))
                {
                    processDataStateDict.Add(time, new ProcessDataState());
                }
                processDataStateDict[time].velocttySpeWarningCountChannel4 = ForcastErrorStateCountChannel4;
                processDataStateDict[time].velocttySpeFaultCountChannel4 = ForcastFaultStateCountChannel4;
            }
            WriteLogMySQL(LogPath, "Calculate processdata takes " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Mirror of RealDataCalAll for the processdata tables and processdatacalcu results, with
        /// the same start, skip and month-walk rules.
        /// </summary>
        public void ProcessDataCalAll()
        {
            WriteLogMySQL(LogPath, "Start to calculate processdata");
            try
            {
                DateTime now = DateTime.UtcNow;
                now = now.AddHours(8);
                string yearMonth1 = now.ToString("yyyy/MM");
                now = DateTime.UtcNow;
                now = now.AddHours(8);
                string yearMonth2 = now.ToString("yyyy_MM");
                DateTime targetMonth1 = DateTime.ParseExact(yearMonth1, "yyyy/MM", CultureInfo.InvariantCulture);
                now = DateTime.UtcNow;
                now = now.AddHours(8);
                DateTime toDate = now.Date;
                now = DateTime.UtcNow;
                DateTime time = now.AddHours(8);
                string tableName3 = "processdata" + yearMonth2;
                // "processdata" is eleven characters long, so Substring(11) leaves the year_month
                // part.
                DateTime tableName4 = DateTime.ParseExact(tableName3.Substring(11), "yyyy_MM", CultureInfo.InvariantCulture);
                DateTime dateTime = DateTime.ParseExact(yearMonth2, "yyyy_MM", CultureInfo.InvariantCulture);
                DataTable dataTable = Repository.ReadDataFromSQL(SQLSchemaName, "asset");
                var rows = dataTable.AsEnumerable().Select(c => new
                {
                    productLineName = c.Field<string>("产线名称"),
                    deviceName = c.Field<string>("设备名称"),
                    mechnicalType = c.Field<string>("机械类型")
                }).Distinct().ToList();
                for (int i = 0; i < rows.Count; i++)
                {
                    // Each asset starts from the current month unless it has calculated days.
                    targetMonth1 = DateTime.ParseExact(yearMonth1, "yyyy/MM", CultureInfo.InvariantCulture);
                    tableName3 = "processdata" + yearMonth2;
                    tableName4 = dateTime;
                    // processdatacalcu is read in full for each asset and sorted newest first, as
                    // realdatacalcu is for realdata.
                    var rows1 = Repository.ReadDataFromSQL(SQLSchemaName, "processdatacalcu").AsEnumerable().Where(c => c.Field<string>("产线名称") == rows[i].productLineName && c.Field<string>("设备名称") == rows[i].deviceName && c.Field<string>("机械类型") == rows[i].mechnicalType).OrderByDescending(c => DateTime.ParseExact(c.Field<string>("日期"), "yyyy/MM/dd", CultureInfo.InvariantCulture)).ToList();
                    if (rows1.Count > 0)
                    {
                        // Index 3 is the 日期 written third, as in RealDataCalAll.
                        DateTime newDate = DateTime.ParseExact((string)rows1[0][3], "yyyy/MM/dd", CultureInfo.InvariantCulture);
                        // The day after the latest processed day sets both the start and the month
                        // table, so a latest day on the last of a month moves the run to the next
                        // month's table.
                        targetMonth1 = newDate.AddDays(1);
                        tableName3 = "processdata" + targetMonth1.ToString("yyyy_MM");
                        tableName4 = DateTime.ParseExact(targetMonth1.ToString("yyyy_MM"), "yyyy_MM", CultureInfo.InvariantCulture);
                    };
                    // An asset already calculated up to yesterday is skipped; the next one follows.
                    if (targetMonth1 >= toDate)
                    {
                        WriteLogMySQL(LogPath, "The processdata has been calculated to the previous day, exiting the calculation.");
                        continue;
                    }
                    // Starting from a day in an earlier month, one call runs for that month's
                    // table and one for each later month up to the current one.
                    while (tableName4 <= dateTime)
                    {
                        ProcessDataCalResult(targetMonth1, tableName3, rows[i].productLineName, rows[i].deviceName, rows[i].mechnicalType);
                        tableName4 = tableName4.AddMonths(1);
                        tableName3 = "processdata" + tableName4.ToString("yyyy_MM");
                        targetMonth1 = tableName4;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining assets and is only logged.
                WriteLogMySQL(LogPath, ex.ToString() + "error_ProcessDataCalAll");
            }
        }
        /// <summary>
        /// Logs the window, stores both bounds, gives eventDataDict a new empty dictionary and then
        /// passes every entry it holds to eventdatacalcu as a nine-value row.
        /// </summary>
        public void EventDataWrite(DateTime fromDate, DateTime toDate, string productLineName, string deviceName)
        {
            WriteLogMySQL(LogPath, "Calculate " + productLineName + ":" + deviceName + " from " + fromDate.ToString("yyyy/MM/dd") + " to " + toDate.ToString("yyyy/MM/dd"));
            this.fromDate = fromDate;
            this.toDate = toDate;
            eventDataDict = new Dictionary<Tuple<string>, EventData>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            WriteLogMySQL(LogPath, "Calculate eventdata finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();
            foreach (var time in eventDataDict.Keys)
            {
                ArrayList list = new ArrayList();
                list.Add(eventDataDict[time].productLineName);
                list.Add(eventDataDict[time].deviceName);
                list.Add(eventDataDict[time].Date.ToString("yyyy/MM/dd"));
                // "HH:mm:ss.fff" keeps milliseconds, so 14:05:09.250 keeps its .250 part.
                list.Add(eventDataDict[time].Time.ToString("HH:mm:ss.fff"));
                list.Add(eventDataDict[time].eventType);
                list.Add(eventDataDict[time].eventCount);
                list.Add(eventDataDict[time].eventConfirm);
                list.Add(eventDataDict[time].eventNote);
                list.Add(eventDataDict[time].mechnicaltype);
                Repository.WriteDataToMysql(SQLSchemaName, "eventdatacalcu", list);
            }
            WriteLogMySQL(LogPath, "EventData calculate save to db finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Writes one fixed 20-value row of strings to memorytest and logs how long the write took.
        /// </summary>
        public void MemoryTest()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Logged right after Start, so this figure is close to zero; the Restart below makes
            // the second figure cover only the write.
            WriteLogMySQL(LogPath, "MemoryTest data write start " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Restart();
            ArrayList list = new ArrayList();
            list.Add("1");
            list.Add("2");
            list.Add("3");
            list.Add("4");
            list.Add("5");
            list.Add("6");
            list.Add("7");
            list.Add("8");
            list.Add("9");
            list.Add("10");
            list.Add("1");
            list.Add("2");
            list.Add("3");
            list.Add("4");
            list.Add("5");
            list.Add("6");
            list.Add("7");
            list.Add("8");
            list.Add("9");
            list.Add("10");
            Repository.WriteDataToMysql(SQLSchemaName, "memorytest", list);
            WriteLogMySQL(LogPath, "MemoryTest data save to db finished in " + sw.ElapsedMilliseconds.ToString() + "ms");
            sw.Stop();
        }
        /// <summary>
        /// Scans one processdata month table for one line and device from startId onward and,
        /// through EventCreate, turns warning and fault onsets into open-event, count and trigger
        /// rows, then records the last Id read in processdataindex so the next run resumes there.
        /// </summary>
        public void EventDataCau(int startId, string tableName, string productLineName, string deviceName)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            this.startId = startId;
            // The bound is inclusive, so a resumed scan starts with the row whose Id was saved
            // last time, a row already processed.
            var rows = Repository.ReadDataFromSQL(SQLSchemaName, tableName).AsEnumerable().Where(row =>
                row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName
                && row.Field<int>("Id") >= startId).ToList();
            // A resumed scan contains the saved row again, so one row means nothing new; a table
            // holding a single row for this device is also skipped when scanning from Id 1.
            if (rows.Count <= 1) { WriteLogMySQL(LogPath, "All of the state information of processdata has been calculated, exiting the calculation."); return; }
            // Forty-eight calls: six state columns on four channels, each with status 2 and status
            // 3. The calls do not depend on one another, and each one reads the full
            // eventdatacalcu table again.
            EventCreate(rows, productLineName, deviceName, "DKW", "1", "2");
            EventCreate(rows, productLineName, deviceName, "aRMS", "1", "2");
            EventCreate(rows, productLineName, deviceName, "vRMS", "1", "2");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "1", "2");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "1", "2");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "1", "2");

            EventCreate(rows, productLineName, deviceName, "DKW", "1", "3");
            EventCreate(rows, productLineName, deviceName, "aRMS", "1", "3");
            EventCreate(rows, productLineName, deviceName, "vRMS", "1", "3");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "1", "3");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "1", "3");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "1", "3");

            EventCreate(rows, productLineName, deviceName, "DKW", "2", "2");
            EventCreate(rows, productLineName, deviceName, "aRMS", "2", "2");
            EventCreate(rows, productLineName, deviceName, "vRMS", "2", "2");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "2", "2");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "2", "2");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "2", "2");

            EventCreate(rows, productLineName, deviceName, "DKW", "2", "3");
            EventCreate(rows, productLineName, deviceName, "aRMS", "2", "3");
            EventCreate(rows, productLineName, deviceName, "vRMS", "2", "3");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "2", "3");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "2", "3");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "2", "3");

            EventCreate(rows, productLineName, deviceName, "DKW", "3", "2");
            EventCreate(rows, productLineName, deviceName, "aRMS", "3", "2");
            EventCreate(rows, productLineName, deviceName, "vRMS", "3", "2");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "3", "2");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "3", "2");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "3", "2");

            EventCreate(rows, productLineName, deviceName, "DKW", "3", "3");
            EventCreate(rows, productLineName, deviceName, "aRMS", "3", "3");
            EventCreate(rows, productLineName, deviceName, "vRMS", "3", "3");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "3", "3");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "3", "3");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "3", "3");

            EventCreate(rows, productLineName, deviceName, "DKW", "4", "2");
            EventCreate(rows, productLineName, deviceName, "aRMS", "4", "2");
            EventCreate(rows, productLineName, deviceName, "vRMS", "4", "2");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "4", "2");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "4", "2");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "4", "2");

            EventCreate(rows, productLineName, deviceName, "DKW", "4", "3");
            EventCreate(rows, productLineName, deviceName, "aRMS", "4", "3");
            EventCreate(rows, productLineName, deviceName, "vRMS", "4", "3");
            EventCreate(rows, productLineName, deviceName, "加速度频谱", "4", "3");
            EventCreate(rows, productLineName, deviceName, "包络频谱", "4", "3");
            EventCreate(rows, productLineName, deviceName, "速度频谱", "4", "3");

            sw.Restart();
            WriteLogMySQL(LogPath, "Calculate eventdata takes " + sw.ElapsedMilliseconds.ToString() + "ms");
            // The last row in list order becomes the resume point; it is saved as is, not plus
            // one, which is why the next scan begins on it.
            int tableIndex = rows.Last().Field<int>("Id");
            // One processdataindex row per line and device; when several match, only the first is
            // updated.
            var result1 = Repository.ReadDataFromSQL(SQLSchemaName, "processdataindex").AsEnumerable().Where(row =>
               row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName).FirstOrDefault();
            if (result1 == null)
            {
                // Line, device, table name and last Id, stored where EventDataCalAll reads the
                // table and Id back at positions 3 and 4.
                ArrayList list = new ArrayList();
                list.Add(productLineName);
                list.Add(deviceName);
                list.Add(tableName);
                list.Add(tableIndex);//写入数据表所在的行数
                Repository.WriteDataToMysql(SQLSchemaName, "processdataindex", list);
            }
            else
            {
                // Table name and last Id sit at positions 3 and 4, the same positions
                // EventDataCalAll reads.
                result1[3] = tableName;
                result1[4] = tableIndex;//写入数据表所在的行数
                Repository.UpdateDataToMysql(result1, SQLSchemaName, "processdataindex");
            }
        }
        /// <summary>
        /// Handles one state column on one channel for one status. If any scanned row has that
        /// status, it adds the number of new onsets to the asset's open event for that type and
        /// channel, or creates one, and writes a spetrigger row when the count is above zero.
        /// </summary>
        public void EventCreate(List<DataRow> rows, string productLineName, string deviceName, string statusName, string channel, string status)
        {
            // With statusName "aRMS" and channel "2" the column is "aRMS状态Channel2", the same
            // column ProcessDataCau reads.
            string sourceDataColumnName = statusName + "状态Channel" + channel;
            string eventType = "";
            // All callers pass "2" or "3": 2 names a 警告 event and 3 a 故障 event.
            if (status == "2")
            {
                eventType = statusName + "警告";
            }
            else if (status == "3")
            {
                eventType = statusName + "故障";
            }
            // The comparison is on strings, so the state columns must come back as text;
            // Field<string> throws InvalidCastException on a numeric column.
            var rows_ = rows.Where(row => row.Field<string>(sourceDataColumnName) == status).ToList();
            if (rows_.Count > 0)
            {
                // An open event is one whose 事件确认 is "0"; only the first match for line, device,
                // type and channel is used.
                var result2 = Repository.ReadDataFromSQL(SQLSchemaName, "eventdatacalcu").AsEnumerable().Where(row =>
                row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName && row.Field<string>("事件类型") == eventType && row.Field<string>("通道号") == channel && row.Field<string>("事件确认") == "0").FirstOrDefault();
                string rowsFirstDate = (string)rows[0][3];
                // The matching row with the highest Id supplies the date and time of the latest
                // occurrence: statuses 2, 1, 2 on Ids 5, 6, 7 give the time of Id 7.
                DataRow rows0 = rows_.OrderByDescending(row => row.Field<int>("Id")).First();
                string newDate = rows0.Field<string>("日期");
                string newTime = rows0.Field<string>("时间");
                int eventCount = 0;
                if (status == "2")
                {
                    // Onsets are counted over all scanned rows, not only the matching ones, since
                    // a rise needs the rows in between; int.Parse requires every value of the
                    // column to be numeric text. Statuses 2, 2, 1, 2 give a count of 2.
                    eventCount = CountWarning(rows.Select(row => int.Parse(row.Field<string>(sourceDataColumnName))).ToList());
                }
                else if (status == "3")
                {
                    eventCount = CountFault(rows.Select(row => int.Parse(row.Field<string>(sourceDataColumnName))).ToList());
                }
                // On a resumed run (startId > 1) the first row was read last time: its status is no new onset.
                if (startId > 1 && rows[0].Field<string>(sourceDataColumnName) == status) { eventCount--; }
                // The first row counts as an onset whenever it carries the status, because the
                // counters start from 0, so the decrement above never takes eventCount below zero;
                // for the resumed sequence 2, 2, 1, 2 it leaves 1. An event row is written or
                // updated even when the count ends at zero.
                if (result2 == null)
                {
                    // Thirteen values: identity, latest date and time, type, channel and count,
                    // followed by fixed defaults ending in "M".
                    ArrayList list = new ArrayList();
                    list.Add(productLineName);
                    list.Add(deviceName);
                    list.Add(newDate);
                    list.Add(newTime);
                    list.Add(eventType);
                    list.Add(channel);
                    list.Add(eventCount);
                    list.Add("0");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("");
                    list.Add("M");
                    Repository.WriteDataToMysql(SQLSchemaName, "eventdatacalcu", list);
                }
                else
                {
                    // Table positions run one above the list indices used for the insert, so date
                    // and time sit at 3 and 4 and the count at 7; the (int) cast requires that
                    // count column to come back as int.
                    result2[3] = newDate;
                    result2[4] = newTime;
                    result2[7] = (int)result2[7] + eventCount;
                    Repository.UpdateDataToMysql(result2, SQLSchemaName, "eventdatacalcu");
                }
                // Only new onsets produce a spetrigger row, carrying the time of the latest
                // occurrence.
                if (eventCount > 0)
                {
                    ArrayList list1 = new ArrayList();
                    list1.Add(productLineName);
                    list1.Add(deviceName);
                    list1.Add(newDate);
                    list1.Add(newTime);
                    list1.Add(eventType);
                    list1.Add(channel);
                    list1.Add("0");
                    // Every element of list1 is a string, which ArrayList.ToArray(typeof(string))
                    // needs to build the array for the message.
                    WriteLogMySQL(LogPath, "WriteSpetrigger " + string.Join(",", list1.ToArray(typeof(string)) as string[]));
                    Repository.WriteDataToMysql(SQLSchemaName, "spetrigger", list1);
                }
            }
        }
        /// <summary>
        /// Brings event counts up to date for every line and device found in the current month's
        /// processdata table, resuming each from its processdataindex entry and walking the month
        /// tables up to the current one.
        /// </summary>
        public void EventDataCalAll()
        {
            WriteLogMySQL(LogPath, "Start to calculate eventdata");
            try
            {
                DateTime now = DateTime.UtcNow;
                DateTime targetMonth0 = now.AddHours(8);
                // Only assets with rows in the current month's table are visited.
                string tableName0 = "processdata" + targetMonth0.ToString("yyyy_MM");
                DataTable processdata = Repository.ReadDataFromSQL(SQLSchemaName, tableName0);
                var rows = processdata.AsEnumerable().Select(c => new
                {
                    productLineName = c.Field<string>("产线名称"),
                    deviceName = c.Field<string>("设备名称"),
                    mechmicalType = c.Field<string>("机械类型")
                }).Distinct().ToList();
                for (int i = 0; i < rows.Count; i++)
                {
                    now = DateTime.UtcNow;
                    now = now.AddHours(8);
                    string yearMonth1 = now.ToString("yyyy_MM");
                    // Without an index entry, the scan starts at Id 1 of the current month's
                    // table.
                    int startId = 1;
                    string tableName1 = "processdata" + yearMonth1;
                    DataTable dataTable = Repository.ReadDataFromSQL(SQLSchemaName, "eventdatacalcu");
                    // processdataindex is read in full for each asset and matched by line and
                    // device.
                    var rows2 = Repository.ReadDataFromSQL(SQLSchemaName, "processdataindex").AsEnumerable().Where(c => c.Field<string>("产线名称") == rows[i].productLineName && c.Field<string>("设备名称") == rows[i].deviceName).ToList();
                    if (rows2.Count > 0)
                    {
                        // Positions 3 and 4 hold the table name and last Id written by
                        // EventDataCau.
                        tableName1 = (string)rows2[0][3];
                        startId = Convert.ToInt32(rows2[0][4]);
                    }
                    // "processdata" is eleven characters long, so Substring(11) gives the month of
                    // the stored table.
                    DateTime tableName2 = DateTime.ParseExact(tableName1.Substring(11), "yyyy_MM", CultureInfo.InvariantCulture);
                    DateTime dateTime = DateTime.ParseExact(yearMonth1, "yyyy_MM", CultureInfo.InvariantCulture);
                    {
                        // The first month resumes at the saved Id; each later month begins at Id
                        // 1.
                        while (tableName2 <= dateTime)
                        {
                            EventDataCau(startId, tableName1, rows[i].productLineName, rows[i].deviceName);
                            tableName2 = tableName2.AddMonths(1);
                            tableName1 = "processdata" + tableName2.ToString("yyyy_MM");
                            startId = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing asset ends the run for all remaining assets.
                WriteLogMySQL(LogPath, ex.ToString() + "error_EventDataCalAll");
            }
        }
        /// <summary>
        /// Processes one asset's message rows from startId onward in one month table, turns each
        /// into event and fault records, and stores the table and the next Id to read in
        /// messageindex.
        /// </summary>
        public void EventRecordCau(int startId, string tableName, string productLineName, string deviceName, string mechnicalType)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            this.startId = startId;
            DataTable dataTable = Repository.ReadDataFromSQL(SQLSchemaName, tableName);
            // Taken from the last row of the whole table before filtering, so it is one past the
            // Id of that row whatever asset wrote it; Last() throws InvalidOperationException on
            // an empty table, before the empty check below runs.
            int newStartId = dataTable.AsEnumerable().Last().Field<int>("Id") + 1;
            //取当前设备的所有数据
            var rows = dataTable.AsEnumerable().Where(row =>
                  row.Field<string>("产线名称") == productLineName && row.Field<string>("设备名称") == deviceName && row.Field<string>("机械类型") == mechnicalType && row.Field<int>("Id") >= startId).ToList();
            // With nothing to do, messageindex is left as it was.
            if (rows.Count == 0) { WriteLogMySQL(LogPath, "All of the event information of message has been calculated, exiting the calculation."); return; }
            EventRecordCreate(rows, productLineName, deviceName, mechnicalType);
            sw.Restart();
            WriteLogMySQL(LogPath, "Calculate eventRecord takes " + sw.ElapsedMilliseconds.ToString() + "ms");

            // messageindex holds a single position for all assets, and unlike processdataindex it
            // stores the next Id to read rather than the last one read.
            var result1 = Repository.ReadDataFromSQL(SQLSchemaName, "messageindex").AsEnumerable().FirstOrDefault();
            if (result1 == null)
            {
                ArrayList list = new ArrayList();
                list.Add(tableName);
                list.Add(newStartId);//写入数据表的哪个Id行开始读取
                Repository.WriteDataToMysql(SQLSchemaName, "messageindex", list);
            }
            else
            {
                // Table name at position 1 and next Id at position 2, where EventRecordCalAll and
                // EventRecordCalAll2 read them.
                result1[1] = tableName;
                result1[2] = newStartId;//写入数据表的哪个Id行开始读取
                Repository.UpdateDataToMysql(result1, SQLSchemaName, "messageindex");
            }
        }
        /// <summary>
        /// Turns message rows into records: each row gives one eventrecord row in SQLSchemaName and
        /// one in the month's eventrecord table of SQLSchemaName1, and warning or alarm rows also
        /// give a faultrecord row. The channel comes from the text before the colon in 信息内容 and the
        /// measure from the first three letters or digits after it.
        /// </summary>
        public void EventRecordCreate(List<DataRow> rows, string productLineName, string deviceName, string mechnicalType)
        {
            // These are declared outside the loop, so a row that matches no branch keeps the
            // values the previous row left.
            string eventName = "";//名称，显示通道号
            string channel = "";//通道号1，通道2，通道3，通道4
            string eventInfo = "";//内容，故障，报警
            string eventCodeWarning = "";//M0000
            string eventCodeFault = "";//M0001
            string eventCodeAll = "0";//M0000,M0001
            string sourceDataColumnValue = "";//处理缓冲状态取值，1，2，3，4
            string channelName = "";
            // Channel names come from the asset table; checkChannelName throws when no asset row
            // matches.
            Dictionary<string, string> dictionary = checkChannelName(productLineName, deviceName);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            for (int i = 0; i < rows.Count; i++)
            {
                string newDate = rows[i].Field<string>("信息日期").ToString();
                string newTime = rows[i].Field<string>("信息时间").ToString();
                string messageType = rows[i].Field<string>("信息类型");
                // Both the ASCII colon and the full-width colon split the text, so either form
                // yields the same parts; parts[1] is needed, so text without a colon throws
                // IndexOutOfRangeException.
                string[] parts = rows[i].Field<string>("信息内容").Split(':', '：');
                DateTime time = DateTime.ParseExact(newDate, "yyyy/MM/dd", CultureInfo.InvariantCulture);
                string time1 = time.ToString("yyyy_MM_dd");
                string time2 = time.ToString("yyyy_MM");
                // The fourth character of the text before the colon picks the channel, so that
                // text needs at least four characters; a prefix whose fourth character is '3'
                // selects channel3.
                sourceDataColumnValue = parts[0].Substring(3, 1);
                // Everything but ASCII letters and digits is removed, Chinese characters included,
                // and the first three remaining characters are kept: " aRMS level" becomes
                // "aRMSlevel" and then "aRM". Fewer than three such characters throws
                // ArgumentOutOfRangeException.
                string messageCode = Regex.Replace(parts[1], "[^a-zA-Z0-9]", "").Substring(0, 3);
                // A value other than 1 to 4 leaves channel as the previous row set it.
                if (sourceDataColumnValue == "1")
                {
                    channel = dictionary["channel1"];
                }
                else if (sourceDataColumnValue == "2")
                {
                    channel = dictionary["channel2"];
                }
                else if (sourceDataColumnValue == "3")
                {
                    channel = dictionary["channel3"];
                }
                else if (sourceDataColumnValue == "4")
                {
                    channel = dictionary["channel4"];
                }
                // The full text after the colon is kept, prefixed with the channel name.
                eventName = channel + ":" + parts[1];

                // Both the English and the Chinese message type are accepted.
                if (messageType == "Warning" || messageType == "警告")
                {
                    eventCodeAll = "1";
                    eventCodeWarning = "";
                    // In this branch Acq sets eventCodeWarning to M0000, while the six measures
                    // put odd codes from M0001 to M0011 in eventCodeFault; eventCodeFault is not
                    // cleared before the switch, so an Acq row keeps the previous row's value
                    // there.
                    switch (messageCode)
                    {
                        case "Acq":
                            channelName = "数据采集";
                            eventCodeWarning = "M0000";
                            break;
                        case "DKW":
                            channelName = "DKW";
                            eventCodeFault = "M0001";
                            break;
                        case "aRM":
                            channelName = "aRMS";
                            eventCodeFault = "M0003";
                            break;
                        case "vRM":
                            channelName = "vRMS";
                            eventCodeFault = "M0005";
                            break;
                        case "acc":
                            channelName = "加速度频谱";
                            eventCodeFault = "M0007";
                            break;
                        case "env":
                            channelName = "包络频谱";
                            eventCodeFault = "M0009";
                            break;
                        case "vel":
                            channelName = "速度频谱";
                            eventCodeFault = "M0011";
                            break;
                        // An unknown code clears eventCodeFault but leaves channelName from the
                        // previous row.
                        default:
                            eventCodeFault = "";
                            break;
                    }
                    // eventInfo ends with 警告 in this branch.
                    eventInfo = channel + ":" + channelName + "警告";
                }
                else if (messageType == "Alarm" || messageType == "报警")
                {
                    // Alarm rows use even codes from M0002 to M0012, stored in eventCodeWarning,
                    // and eventCodeFault is cleared first.
                    eventCodeAll = "2";
                    eventCodeFault = "";
                    switch (messageCode)
                    {
                        case "DKW":
                            channelName = "DKW";
                            eventCodeWarning = "M0002";
                            break;
                        case "aRM":
                            channelName = "aRMS";
                            eventCodeWarning = "M0004";
                            break;
                        case "vRM":
                            channelName = "vRMS";
                            eventCodeWarning = "M0006";
                            break;
                        case "acc":
                            channelName = "加速度频谱";
                            eventCodeWarning = "M0008";
                            break;
                        case "env":
                            channelName = "包络频谱";
                            eventCodeWarning = "M0010";
                            break;
                        case "vel":
                            channelName = "速度频谱";
                            eventCodeWarning = "M0012";
                            break;
                        // An unknown code clears eventCodeWarning, and channelName again stays
                        // from the previous row.
                        default:
                            eventCodeWarning = "";
                            break;
                    }
                    eventInfo = channel + ":" + channelName + "故障";
                }
                else { eventCodeAll = "0"; }
                // Ten values in eventrecord column order; eventCodeAll is "1" for warnings, "2"
                // for alarms and "0" otherwise, and for any other type the two code fields keep
                // the previous row's values.
                ArrayList list1 = new ArrayList();
                list1.Add(productLineName);
                list1.Add(deviceName);
                list1.Add(newDate);
                list1.Add(newTime);
                list1.Add(eventName);
                list1.Add("");
                list1.Add(eventCodeWarning);
                list1.Add(eventCodeFault);
                list1.Add(eventCodeAll);
                list1.Add(mechnicalType);
                WriteLogMySQL(LogPath, "WriteEventRecordData " + string.Join(",", list1.ToArray(typeof(string)) as string[]));
                Repository.WriteDataToMysql(SQLSchemaName, "eventrecord", list1);//写入事件记录表
                // The monthly table is chosen by the message's own date, not by the table being
                // scanned.
                Repository.WriteDataToMysql(SQLSchemaName1, "eventrecord" + time2, list1);//写入事件记录表

                // Only the four recognised types produce a faultrecord row.
                if (messageType == "Warning" || messageType == "Alarm" || messageType == "警告" || messageType == "报警")
                {
                    ArrayList list2 = new ArrayList();
                    list2.Add(productLineName);
                    list2.Add(deviceName);
                    list2.Add(newDate);
                    list2.Add(newTime);
                    // Each branch above sets its code in a different field, so this picks that
                    // field: eventCodeFault for warnings, eventCodeWarning for alarms.
                    if (messageType == "Warning" || messageType == "警告")
                    {
                        list2.Add(eventCodeFault);
                    }
                    else
                    {
                        list2.Add(eventCodeWarning);
                    }
                    list2.Add(eventInfo);
                    // Date and time joined by one space form a single timestamp value.
                    list2.Add(newDate + " " + newTime);
                    list2.Add("");
                    list2.Add(0);
                    list2.Add(0);
                    list2.Add(0);
                    list2.Add(mechnicalType);
                    Repository.WriteDataToMysql(SQLSchemaName1, "faultrecord", list2);//写入事件记录表
                }
            }
            sw.Restart();
            WriteLogMySQL(LogPath, "Calculate EventRecord takes " + sw.ElapsedMilliseconds.ToString() + "ms");
        }

        /// <summary>
        /// Processes every message row from the stored position onward, one row at a time and
        /// across all assets, saving the next Id to messageindex after each row so an interrupted
        /// run resumes just after the last finished row.
        /// </summary>
        public void EventRecordCalAll2()
        {
            WriteLogMySQL(LogPath, "Start to calculate eventrecorddata");
            try
            {
                DateTime now = DateTime.UtcNow;
                now = now.AddHours(8);
                string yearMonth1 = now.ToString("yyyy_MM");
                now = DateTime.UtcNow;
                now = now.AddHours(8);
                string yearMonth2 = now.ToString("yyyy_MM_dd");
                now = DateTime.UtcNow;
                DateTime time = now.AddHours(8);
                // Without a stored position, scanning starts at Id 1 of the current month's table.
                string tableName1 = "message" + time.ToString("yyyy_MM");
                int startId = 1;
                var rows = Repository.ReadDataFromSQL(SQLSchemaName, "messageindex").AsEnumerable().ToList();
                if (rows.Count > 0)
                {
                    tableName1 = (string)rows[0][1];
                    startId = Convert.ToInt32(rows[0][2]);
                }
                // "message" is seven characters long, so Substring(7) gives the month of the
                // stored table.
                DateTime tableName2 = DateTime.ParseExact(tableName1.Substring(7), "yyyy_MM", CultureInfo.InvariantCulture);
                DateTime dateTime = DateTime.ParseExact(yearMonth1, "yyyy_MM", CultureInfo.InvariantCulture);
                while (tableName2 <= dateTime)
                {
                    // The stored Id is already one past the last processed row, so the inclusive
                    // bound does not read that row again.
                    var rows1 = Repository.ReadDataFromSQL(SQLSchemaName, tableName1).AsEnumerable().Where(row => row.Field<int>("Id") >= startId).ToList();
                    if (rows1.Count == 0)
                    {
                        // An empty table is only logged; the month still advances below.
                        WriteLogMySQL(LogPath, "No message need to be calculated");
                    }
                    for (int i = 0; i < rows1.Count; i++)
                    {
                        DataRow row = rows1[i];
                        // Each row is passed with its own line, device and machine type, so one
                        // scan serves every asset; checkChannelName queries the asset table once
                        // per row.
                        EventRecordCreate(new List<DataRow> { row }, row.Field<string>("产线名称"), row.Field<string>("设备名称"), row.Field<string>("机械类型"));
                        int newStartId = row.Field<int>("Id") + 1;
                        // messageindex is read and written once per processed row.
                        var result1 = Repository.ReadDataFromSQL(SQLSchemaName, "messageindex").AsEnumerable().FirstOrDefault();
                        if (result1 == null)
                        {
                            ArrayList list = new ArrayList();
                            list.Add(tableName1);
                            list.Add(newStartId);//写入数据表的哪个Id行开始读取
                            Repository.WriteDataToMysql(SQLSchemaName, "messageindex", list);
                        }
                        else
                        {
                            result1[1] = tableName1;
                            result1[2] = newStartId;//写入数据表的哪个Id行开始读取
                            Repository.UpdateDataToMysql(result1, SQLSchemaName, "messageindex");
                        }
                    }
                    // The current month's table is the last one scanned; an earlier table is
                    // followed by the next month's table from Id 1.
                    if (tableName2 == dateTime)
                    {
                        break;
                    }
                    if (tableName2 != dateTime)
                    {
                        tableName2 = tableName2.AddMonths(1);
                        tableName1 = "message" + tableName2.ToString("yyyy_MM");
                        startId = 1;
                    }
                }
                WriteLogMySQL(LogPath, "Calculate eventrecord finished");
            }
            catch (Exception ex)
            {
                // Rows finished before the failure keep their saved position.
                WriteLogMySQL(LogPath, ex.ToString() + "error_ EventRecordCalAll");
            }
        }
        /// <summary>
        /// Per-asset variant: for each line, device and machine type in the current month's message
        /// table, EventRecordCau processes that asset's rows table by table up to the current
        /// month.
        /// </summary>
        public void EventRecordCalAll()
        {
            WriteLogMySQL(LogPath, "Start to calculate eventdata");
            try
            {
                DateTime now = DateTime.UtcNow;
                DateTime targetMonth = now.AddHours(8);
                // Only assets with messages in the current month are visited.
                string tableName = "message" + targetMonth.ToString("yyyy_MM");
                var rows = Repository.ReadDataFromSQL(SQLSchemaName, tableName).AsEnumerable().Select(c => new
                {
                    productLineName = c.Field<string>("产线名称"),
                    deviceName = c.Field<string>("设备名称"),
                    mechnicalType = c.Field<string>("机械类型")
                }).Distinct().ToList();
                // Read once: every asset starts from the stored position, which the first
                // asset's EventRecordCau moves to the end of the table.
                var rows2 = Repository.ReadDataFromSQL(SQLSchemaName, "messageindex").AsEnumerable().ToList();
                for (int i = 0; i < rows.Count; i++)
                {
                    now = DateTime.UtcNow;
                    now = now.AddHours(8);
                    string yearMonth1 = now.ToString("yyyy_MM");
                    int startId = 1;
                    string tableName1 = "message" + yearMonth1;
                    DataTable dataTable = Repository.ReadDataFromSQL(SQLSchemaName, "eventrecord");
                    if (rows2.Count > 0)
                    {
                        tableName1 = (string)rows2[0][1];
                        startId = Convert.ToInt32(rows2[0][2]);
                    }
                    DateTime tableName2 = DateTime.ParseExact(tableName1.Substring(7), "yyyy_MM", CultureInfo.InvariantCulture);
                    DateTime dateTime = DateTime.ParseExact(yearMonth1, "yyyy_MM", CultureInfo.InvariantCulture);
                    // Later months start at Id 1.
                    while (tableName2 <= dateTime)
                    {
                        EventRecordCau(startId, tableName1, rows[i].productLineName, rows[i].deviceName, rows[i].mechnicalType);
                        tableName2 = tableName2.AddMonths(1);
                        tableName1 = "message" + tableName2.ToString("yyyy_MM");
                        startId = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogMySQL(LogPath, ex.ToString() + "error_ EventRecordCalAll");
            }
        }

        /// <summary>
        /// Appends one timestamped line to a daily file under path unless info equals the last
        /// message written, so "A", "A", "B", "A" writes A, B, A.
        /// </summary>
        public static void WriteLogMySQL(string path, string info)
        {
            if (SQLinfo != info)
            {
                string dir = path;
                // The file name and timestamps use the server's local clock through DateTime.Now,
                // while the calculations use UTC plus eight hours, so log file days can differ
                // from calculation days.
                string filepath = string.Format("CMSAnalyse_{0:yyyyMMdd}.txt", DateTime.Now);
                filepath = dir + "//" + filepath;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // The first message of the day creates the file; later ones open it for append
                // while letting others read and write it.
                if (!File.Exists(filepath))
                {
                    FileStream fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter = new StreamWriter(fileStream, System.Text.Encoding.Default);
                    streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "   ---   " + info);
                    streamWriter.Close();
                    fileStream.Close();
                }
                else
                {
                    FileStream fileStream = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    StreamWriter streamWriter = new StreamWriter(fileStream, System.Text.Encoding.Default);
                    streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "   ---   " + info);
                    streamWriter.Close();
                    fileStream.Close();
                }
                // Recorded only after the line is written, so a message whose write threw is not
                // suppressed on its next attempt.
                SQLinfo = info;
            }
        }
        /// <summary>
        /// Returns double.MinValue for an empty list; with &lt;=, equal values simply replace one
        /// another.
        /// </summary>
        private double Max(List<double> numbers)
        {
            double max = double.MinValue;
            foreach (double number in numbers)
            {
                if (max <= number)
                {
                    max = number;
                }
            }
            return max;
        }
        /// <summary>
        /// Returns double.MaxValue for an empty list.
        /// </summary>
        private double Min(List<double> numbers)
        {
            double min = double.MaxValue;
            foreach (double number in numbers)
            {
                if (min >= number)
                {
                    min = number;
                }
            }
            return min;
        }
        /// <summary>
        /// Sum divided by count: 2.5, 4.0 and 3.0 give 9.5 / 3 = 3.1666…, and an empty list gives
        /// 0.0 / 0, which is NaN.
        /// </summary>
        private double Avg(List<double> numbers)
        {
            double Avg = 0;
            foreach (double number in numbers)
            {
                Avg = Avg + number;
            }
            return Avg / numbers.Count;
        }
        /// <summary>
        /// Returns 0 for an empty list.
        /// </summary>
        private double Sum(List<double> numbers)
        {
            double Sum = 0;
            foreach (double number in numbers)
            {
                Sum = Sum + number;
            }
            return Sum;
        }
        /// <summary>
        /// Counts rises into 2: a value of 2 counts when the value before it was lower, starting
        /// from 0. So 1, 2, 2, 1, 2 gives 2, while 3, 2 gives 0 because a fall from 3 is not a
        /// rise.
        /// </summary>
        private int CountWarning(List<int> numbers)
        {
            int count = 0;
            int old = 0;
            foreach (int number in numbers)
            {
                if (number == 2 && number > old)
                {
                    count = count + 1;
                }
                old = number;
            }
            return count;
        }
        /// <summary>
        /// Counts rises into 3 the same way: 1, 3, 3, 2, 3 gives 2, and a list that opens with 3
        /// counts that first value.
        /// </summary>
        private int CountFault(List<int> numbers)
        {
            int count = 0;
            int old = 0;
            foreach (int number in numbers)
            {
                if (number == 3 && number > old)
                {
                    count = count + 1;
                }
                old = number;
            }
            return count;
        }
        /// <summary>
        /// Reads the four channel names of one line and device from the asset table through its own
        /// connection, keyed channel1 to channel4 as EventRecordCreate looks them up.
        /// </summary>
        public Dictionary<string, string> checkChannelName(string productLineName, string deviceName)
        {
            MySqlConnection connection = new MySqlConnection(WebConStr.GetConnStr());
            connection.Open();
            // Line and device are passed as parameters, not spliced into the SQL text.
            MySqlCommand command = new MySqlCommand("select * from asset where 产线名称=@productLineName and 设备名称=@deviceName", connection);
            command.Parameters.AddWithValue("@productLineName", productLineName);
            command.Parameters.AddWithValue("@deviceName", deviceName);
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(command);
            DataSet dataSet = new DataSet();
            mySqlDataAdapter.Fill(dataSet);
            // The connection is closed after Fill; the DataSet keeps the rows in memory.
            connection.Close();
            // Rows[0] throws IndexOutOfRangeException when nothing matches; when several rows
            // match, the first supplies the names.
            DataRow dataRow = dataSet.Tables[0].Rows[0];
            string channel1Name = dataRow.Field<string>("通道1名称");
            string channel2Name = dataRow.Field<string>("通道2名称");
            string channel3Name = dataRow.Field<string>("通道3名称");
            string channel4Name = dataRow.Field<string>("通道4名称");
            string mechnicalType = dataRow.Field<string>("机械类型");
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>(){{ "channel1", channel1Name },
            { "channel2", channel2Name },
            { "channel3", channel3Name },
            { "channel4", channel4Name },
            };
            return keyValuePairs;
        }
    }
}
