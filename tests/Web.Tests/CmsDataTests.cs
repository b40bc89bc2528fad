/*
 * Checks the pages that read the CMS vibration tables in motoredge_v1. These cover channel names,
 * monthly vRSM trends, the month, day and time lists of a spectrum table, a spectrum itself, the
 * alarm time curve and the machine column of the configuration page. Most tests first delete the
 * rows of the line they own, then insert rows directly with Seed.RowIn. One test instead writes
 * through CMS.EventPublish.DataToProtocols and checks that the day list reports the Ids that
 * writer produced.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    /// <summary>Pages over the CMS tables in motoredge_v1 (GetConnStr_DT).</summary>
    public class CmsDataTests
    {
        private const string Dt = "motoredge_v1";

        /// <summary>
        /// Adds an asset row for one machine with only channel 1 named. The pages below build their
        /// titles from that name, so "DE" gives DE_vRSM_Max and DE_vRSM_Avg.
        /// </summary>
        private static void Asset(string line, string device, string machine, string channel1)
        {
            Seed.RowIn(Dt, "asset", ("产线名称", line), ("设备名称", device), ("通道1名称", channel1), ("通道2名称", ""), ("通道3名称", ""), ("通道4名称", ""), ("机械类型", machine));
        }

        /// <summary>
        /// Turns a JSON array of strings into a string array; titles, xdata and each ydata row have
        /// this shape.
        /// </summary>
        private static string[] Strings(JsonElement e) => e.EnumerateArray().Select(x => x.GetString()).ToArray();

        [Fact]
        public void VibrationTrendsAndSpectraComeFromTheCmsTables()
        {
            WebHost.Sql(Dt, "DELETE FROM asset WHERE 产线名称='VbLine'");
            WebHost.Sql(Dt, "DELETE FROM realdatacalcu WHERE 产线名称='VbLine'");
            Asset("VbLine", "M1", "Motor", "DE");
            Seed.RowIn(Dt, "realdatacalcu", ("产线名称", "VbLine"), ("设备名称", "M1"), ("日期", "2025/03/01"), ("振动速度最大值Channel1", 2.5), ("振动速度平均值Channel1", 1.25), ("机械类型", "Motor"));
            // This April row's 9s must stay out of the March trend, which holds only 2.5 from
            // 2025/03/01.
            Seed.RowIn(Dt, "realdatacalcu", ("产线名称", "VbLine"), ("设备名称", "M1"), ("日期", "2025/04/01"), ("振动速度最大值Channel1", 9), ("振动速度平均值Channel1", 9), ("机械类型", "Motor"));
            // the spectrum month tables are all made LIKE acceleration_channel
            string table = "velocity_channel12025_03";
            // The month table's name is velocity_channel1 followed by 2025_03, which is why
            // readYearMonth below, asked for that prefix, lists 2025/03.
            WebHost.Sql(Dt, "CREATE TABLE IF NOT EXISTS " + table + " LIKE acceleration_channel");
            WebHost.Sql(Dt, "DELETE FROM " + table + " WHERE 产线名称='VbLine'");
            foreach (var (x, y) in new[] { (10.0, 0.5), (20.0, 0.25) })
                Seed.RowIn(Dt, table, ("产线名称", "VbLine"), ("设备名称", "M1"), ("日期", "2025/03/05"), ("时间", "10:00:00 0ms"), ("X", x), ("Y", y), ("编号", 0), ("故障次数", 0), ("机械类型", "Motor"));

            var client = WebHost.NewClient();
            // Only 通道1名称 is non-empty, so the answer carries channel1 alone.
            Assert.Equal("{\"channel1\":\"DE\"}", WebHost.Get(client, "/CUData/readChannel?taskId=0&axisName=VbLine:M1&MachineType=Motor"));
            var trend = JsonDocument.Parse(WebHost.Get(client, "/CUData/readvRSM?axisName=VbLine:M1&tYear=2025&tMonth=03&tWeek=0&MachineType=Motor")).RootElement;
            Assert.Equal(new[] { "DE_vRSM_Max", "DE_vRSM_Avg" }, Strings(trend.GetProperty("titles")));
            Assert.Equal(new[] { "2025/03/01" }, Strings(trend.GetProperty("xdata")));
            Assert.Equal(new[] { "2.5" }, Strings(trend.GetProperty("ydata")[0]));
            // a channel name the configuration allows, but not a bare SQL name
            WebHost.Sql(Dt, "UPDATE asset SET 通道1名称='G-in' WHERE 产线名称='VbLine'");
            // The hyphenated name must come back unchanged in the titles, and the values must
            // still read 2.5.
            trend = JsonDocument.Parse(WebHost.Get(client, "/CUData/readvRSM?axisName=VbLine:M1&tYear=2025&tMonth=03&tWeek=0&MachineType=Motor")).RootElement;
            Assert.Equal(new[] { "G-in_vRSM_Max", "G-in_vRSM_Avg" }, Strings(trend.GetProperty("titles")));
            Assert.Equal(new[] { "2.5" }, Strings(trend.GetProperty("ydata")[0]));

            Assert.Contains("2025/03", WebHost.Get(client, "/CUData/readYearMonth?taskId=0&axisName=VbLine:M1&tableNamePrefix=velocity_channel1").Split(';'));
            // Both spectrum rows share one date and one time, so the day list and the time list
            // each hold a single entry.
            Assert.Equal("[\"2025/03/05\"]", WebHost.Get(client, "/CUData/readDatesFromYM?taskId=0&axisName=VbLine:M1&tableName=" + table + "&machineType=Motor"));
            Assert.Equal("[\"10:00:00 0ms\"]", WebHost.Get(client, "/CUData/readTimes?taskId=0&axisName=VbLine:M1&tableName=" + table + "&date=2025/03/05&machineType=Motor"));
            // time=10:00:00%200ms is the URL-encoded form of "10:00:00 0ms". The spectrum returns
            // X as xdata and Y as the first ydata row, in insertion order.
            var vae = JsonDocument.Parse(WebHost.Get(client, "/CUData/readVAE?taskChannel=14&axisName=VbLine:M1&tableName=" + table + "&date=2025/03/05&time=10:00:00%200ms&machineType=Motor&sysLan=1")).RootElement;
            Assert.Equal(new[] { "10", "20" }, Strings(vae.GetProperty("xdata")));
            Assert.Equal(new[] { "0.5", "0.25" }, Strings(vae.GetProperty("ydata")[0]));
        }

        [Fact]
        public void AlarmTimeCurveShowsTheMachinesChannelsOfThatMonth()
        {
            // Passing Dt as the third argument points Seed.Month at motoredge_v1 and returns that
            // month table's name.
            string month = Seed.Month("realdata", new DateTime(2025, 3, 1), Dt);
            WebHost.Sql(Dt, "DELETE FROM asset WHERE 产线名称='TcLine'");
            WebHost.Sql(Dt, "DELETE FROM " + month + " WHERE 产线名称='TcLine'");
            Asset("TcLine", "M1", "Motor", "NDE");
            // On the curve the value 1.234 shows as 1.23, and the 250 ms in the time carries into
            // the x value.
            Seed.RowIn(Dt, month, ("产线名称", "TcLine"), ("设备名称", "M1"), ("日期", "2025/03/05"), ("时间", "10:00:00 250ms"), ("振动速度Channel1", 1.234), ("机械类型", "Motor"));

            var curve = JsonDocument.Parse(WebHost.Get(WebHost.NewClient(),
                "/AlarmInfor/readTimeCurve1?axisName=TcLine:M1&YearMonth=2025_03&tDay=2025/03/05&openId=0&endId=2000000000&sysLan=0&MOption=Motor")).RootElement;
            Assert.Equal(new[] { "NDE_vRSM" }, Strings(curve.GetProperty("titles")));
            Assert.Equal(new[] { "1.23" }, Strings(curve.GetProperty("ydata")[0]));
            // xdata holds a millisecond count as text. Checking only its remainder by 1000 keeps
            // the assertion independent of how the date and hour convert.
            long ms = long.Parse(curve.GetProperty("xdata")[0].GetString());
            Assert.Equal(250, ms % 1000);
        }

        [Fact]
        public void DaysOfCmsRealDataAreListedWithTheIdRangesCmsWrote()
        {
            // what CMS's Main sets before its writers run (Linux)
            InverterEdgeV32netcore.MySQL.SQLname = CMS.CMSOPC.SQLnameCMS;
            InverterEdgeV32netcore.MySQL.SQLhost = "datamysql";
            InverterEdgeV32netcore.MySQL.SQLpassword = CMS.CMSOPC.SQLpassword;
            InverterEdgeV32netcore.MySQL.Logpath = "/mnt/CMS/20_log";
            WebHost.Sql(Dt, "DELETE FROM asset WHERE 产线名称='DlLine'");
            // Dropping the February table means the writes below have to create it again. Clearing
            // February days from datelist means only this run's days can be listed.
            WebHost.Sql(Dt, "DROP TABLE IF EXISTS realdata2025_02");
            WebHost.Sql(Dt, "DELETE FROM datelist WHERE 日期 LIKE '2025/02/%'");
            Asset("DlLine", "M1", "Motor", "DE");
            // Two rows per day are written: 2025/02/03 with 1.5 and 1.75, and 2025/02/04 with 2.5
            // and 2.75.
            foreach (var (day, v) in new[] { ("2025/02/03", "1.5"), ("2025/02/03", "1.75"), ("2025/02/04", "2.5"), ("2025/02/04", "2.75") })
            {
                // Each row is the line, machine, day and time, then sixteen copies of the value,
                // then the machine type.
                var data = new ArrayList { "DlLine", "M1", day, "10:00:00 0ms" };
                data.AddRange(Enumerable.Repeat(v, 16).ToArray());
                data.Add("Motor");
                CMS.EventPublish.DataToProtocols(new CMS.EventPublish.DataToProtocolStruct { SQLname = Dt, SQLTableName = "realdata2025_02", DatatoMySQL = data });
            }
            // The Ids are read back rather than assumed, in Id order, so id[0] and id[1] belong to
            // 2025/02/03 and id[2] and id[3] to 2025/02/04.
            string[] id = Rows.Read(Dt, "SELECT Id FROM realdata2025_02 ORDER BY Id").AsEnumerable().Select(r => r[0].ToString()).ToArray();

            var client = WebHost.NewClient();
            // Days come newest first. Each day's openId is its lower Id and its endId its higher
            // one.
            Assert.Equal($"[{{\"distinctDate\":\"2025/02/04\",\"endId\":\"{id[3]}\",\"openId\":\"{id[2]}\"}},{{\"distinctDate\":\"2025/02/03\",\"endId\":\"{id[1]}\",\"openId\":\"{id[0]}\"}}]",
                WebHost.Get(client, "/AlarmInfor/readDatesFromYMDT?taskId=101&axisName=DlLine:M1&YearMonth=2025_02"));
            // The Id range of 2025/02/03 limits the curve to that day's two rows, 1.5 and 1.75.
            var curve = JsonDocument.Parse(WebHost.Get(client,
                $"/AlarmInfor/readTimeCurve1?axisName=DlLine:M1&YearMonth=2025_02&tDay=2025/02/03&openId={id[0]}&endId={id[1]}&sysLan=0&MOption=Motor")).RootElement;
            Assert.Equal(new[] { "1.5", "1.75" }, Strings(curve.GetProperty("ydata")[0]));
        }

        [Fact]
        public void AxisWithoutCmsAssetShowsNoMachines()
        {
            Seed.Clear("NaDev", "assetrecord");
            WebHost.Sql(Dt, "DELETE FROM asset WHERE 产线名称='NaDev'");
            Seed.Row("assetrecord", ("设备名称", "NaDev"), ("变频器名称", "Ax1"), ("传动对象类型", "S120MM"));
            Seed.Row("assetrecord", ("设备名称", "NaDev"), ("变频器名称", "Ax2"), ("传动对象类型", "S120MM"));
            // NaDev appears as both the assetrecord device and the CMS line name, and Ax1 as the
            // CMS device name. The two machines on Ax1 come back joined as Motor+Pump, while Ax2
            // has no CMS row and shows "-".
            Asset("NaDev", "Ax1", "Motor", "DE");
            Asset("NaDev", "Ax1", "Pump", "DE");

            // The configuration answer is one line per axis, separated by CRLF, and with isDT=1
            // each line ends with the axis's machine types.
            string[] lines = WebHost.Get(WebHost.NewClient(), "/Overview/readConfiguration?isDT=1").Split("\r\n");
            Assert.EndsWith(";Motor+Pump", lines.Single(l => l.Contains(";NaDev;Ax1;")));
            Assert.EndsWith(";-", lines.Single(l => l.Contains(";NaDev;Ax2;")));
        }
    }
}
