/*
 * Checks the report endpoints end to end. Each test seeds rows for its own devices through Seed,
 * posts a month-and-device form with WebHost, and compares single rows of the JSON answer cell by
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Turns row i of the rows array into strings and keeps JSON null as null, so an empty cell
        /// and a cell with no figure can be told apart.
        /// </summary>
        private static string[] Row(string json, int i) =>
            JsonDocument.Parse(json).RootElement.GetProperty("rows")[i].EnumerateArray().Select(e => e.ValueKind == JsonValueKind.Null ? null : e.GetString()).ToArray();

        [Fact]
        public void ReportsSumUpTheChosenMonth()
        {
            Seed.Clear("RpDev", "assetrecord", "datarecord", "faultrecord");
            Seed.Row("assetrecord", ("设备名称", "RpDev"), ("变频器名称", "Ax1"), ("设备类型", "S120"), ("firmware版本", "5.2"), ("传动对象类型", "S120MM"),
                ("装置订货号", "6SL3120"), ("装置序列号", "ST-T3N12345"));
            // The February row lies outside the chosen month, so March's average is (0.8 + 0.9) /
            // 2 = 0.85.
            foreach (var (day, kpi) in new[] { ("2025/02/10", 0.9), ("2025/03/01", 0.8), ("2025/03/02", 0.9) })
                Seed.Row("datarecord", ("设备名称", "RpDev"), ("变频器名称", "Ax1"), ("日期", day), ("data54", kpi), ("data55", 0.5), ("data56", 0.5), ("data57", 0.5));
            // For March, F1 sums to 5 + 5 = 10 minutes and F2 to 3. The April F2 row of 60 must be
            // left out, or F2 would come first with 63.
            foreach (var (code, day, minutes) in new[] { ("F1", "2025/03/03", "5"), ("F2", "2025/03/04", "3"), ("F1", "2025/03/05", "5"), ("F2", "2025/04/01", "60") })
                Seed.Row("faultrecord", ("设备名称", "RpDev"), ("变频器名称", "Ax1"), ("日期", day), ("data1", code), ("data7", minutes));
            // Deleting earlier F1 solutions first leaves one solution row, whose type matches the
            // drive object type on the asset row above.
            WebHost.Sql(Seed.Db, "DELETE FROM faultsolution_en WHERE 故障报警代码='F1'");
            Seed.Row("faultsolution_en", ("设备类型", "S120MM"), ("故障报警代码", "F1"), ("故障报警原因", "heat"), ("故障报警解决措施", "clean filter"), ("备件建议", "filter"));

            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["sysLan"] = "1", ["tYear"] = "2025", ["tMonth"] = "03", ["allDevice"] = "RpDev:Ax1" };
            // the production date comes from the serial number: T = 2025, 3 = March
            Assert.Equal(new[] { "1", "Ax1", "S120", "5.2", "6SL3120", "ST-T3N12345", "2025/03" }, Row(WebHost.Post(client, "/Report/loadBasicInfo", form), 0));
            // March's average health 85 %, marked against February's 90 %
            Assert.Equal(new[] { "1", "RpDev:Ax1", "u^85%", "u^50%", "u^50%", "u^50%" }, Row(WebHost.Post(client, "/Report/loadStatusOverview", form), 0));
            string faults = WebHost.Post(client, "/Report/loadTop2Faults", form);
            Assert.Equal(new[] { "1", "RpDev:Ax1", "F1", "10", "heat", "clean filter", "filter" }, Row(faults, 0));
            // F2 has no seeded solution, so its cells come back as dashes, and a second row for
            // the same device leaves the first two columns blank.
            Assert.Equal(new[] { "", "", "F2", "3", "-", "-", "-" }, Row(faults, 1));
        }

        [Fact]
        public void ADeviceWhoseFiguresFailLeavesTheAnswerReadableWithTheOtherDevicesRows()
        {
            Seed.Clear("RpBad", "faultrecord");
            Seed.Clear("RpGood", "faultrecord");
            // a fault record with no downtime: summing it throws for that device
            Seed.Row("faultrecord", ("设备名称", "RpBad"), ("变频器名称", "Ax1"), ("日期", "2025/03/03"), ("data1", "F1"), ("data7", ""));
            Seed.Row("faultrecord", ("设备名称", "RpGood"), ("变频器名称", "Ax1"), ("日期", "2025/03/03"), ("data1", "F1"), ("data7", "5"));
            // Devices are joined with ^, and the failing one is listed first.
            var form = new Dictionary<string, string> { ["sysLan"] = "1", ["tYear"] = "2025", ["tMonth"] = "03", ["allDevice"] = "RpBad:Ax1^RpGood:Ax1" };
            string kpi = WebHost.Post(WebHost.NewClient(), "/Report/loadKPIInfo", form);
            Assert.Equal(new[] { "2", "RpGood:Ax1", "1", "5" }, Row(kpi, 1).Take(4));
            // RpBad keeps its place as row 0, with null where its figures would be.
            Assert.Equal(new[] { "1", "RpBad:Ax1", null }, Row(kpi, 0).Take(3));
        }
    }
}
