/*
 * Checks the capacitor monitor pages against the capacitor database. These are the gauge's latest
 * scores, the chart text for a month, a week or a whole year, the "no such axis" answer for an
 * unmapped axis, and the KPI solution lookup. The test maps CapDev:Ax1 onto asset number 4 and
 * writes its scores into score_info_cu3_axis1, so each answer shows the page reading that table
 * through the asset row.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    public class CapacitorMonitorTests
    {
        private const string Cap = "capacitor";

        [Fact]
        public void GaugeShowsLatestScoreAndChartsHoldTheChosenPeriod()
        {
            // drive number 4 is cu 3; its axis1 is the axis asked for
            WebHost.Sql(Cap, "UPDATE asset SET device_name='', axis1_name='' WHERE device_name='CapDev'");
            // The update just before this clears any earlier CapDev mapping, leaving asset number
            // 4 as the only row that names CapDev.
            WebHost.Sql(Cap, "UPDATE asset SET device_name='CapDev', axis1_name='Ax1' WHERE number=4");
            // Removes the rows earlier runs inserted while keeping record_num 1, so each run
            // starts with the same rows.
            WebHost.Sql(Cap, "DELETE FROM score_info_cu3_axis1 WHERE record_num > 1");
            foreach (var (day, sum) in new[] { ("2025/03/01", 90.0), ("2025/03/10", 88.0), ("2025/04/01", 87.456) })
                WebHost.Sql(Cap, "INSERT INTO score_info_cu3_axis1 (rc_score,temp_score,ripple_score,sum_score,date_info) VALUES (99,98,97,@s,@d)", ("@s", sum), ("@d", day));
            WebHost.Sql(Cap, "DELETE FROM indicator WHERE indicator_num IN ('K1','K2')");
            WebHost.Sql(Cap, "INSERT INTO indicator VALUES ('K1','低','检查电容'),('K2','高','-')");

            var client = WebHost.NewClient();
            var gauge = JsonDocument.Parse(WebHost.Get(client, "/CapacitorMonitor/readgaugeData?axisName=CapDev:Ax1")).RootElement;
            Assert.Equal(new[] { "sum_score", "rc_score", "temp_score", "ripple_score" }, gauge.GetProperty("titles").EnumerateArray().Select(e => e.GetString()));
            // The gauge takes the newest row, 2025/04/01, and returns its sum 87.456 as the text
            // 87.46.
            Assert.Equal("87.46", gauge.GetProperty("ydata")[0][0].GetString());

            Assert.Equal("Date;Health Level;Capacitor Factor;Temperature Factor;Ripple Factor\r\n2025/03/01;90;99;98;97\r\n2025/03/10;88;99;98;97",
                WebHost.Get(client, "/CapacitorMonitor/readCapChart?axisName=CapDev:Ax1&tYear=2025&tMonth=03&tWeek=0&sysLan=1"));
            // tWeek=2025/03/08 leaves out the 03/01 row and keeps 03/10, and sysLan 0 gives the
            // Chinese header.
            Assert.Equal("日期;健康度;电容系数;温度系数;纹波系数\r\n2025/03/10;88;99;98;97", WebHost.Get(client, "/CapacitorMonitor/readCapChart?axisName=CapDev:Ax1&tYear=2025&tMonth=03&tWeek=2025/03/08&sysLan=0"));
            // With tMonth=0 and tWeek=0 the chart covers all of 2025, which is three data lines
            // after the header.
            Assert.Equal(3, WebHost.Get(client, "/CapacitorMonitor/readCapChart?axisName=CapDev:Ax1&tYear=2025&tMonth=0&tWeek=0&sysLan=0").Split("\r\n").Length - 1);
            Assert.Equal("no such axis", WebHost.Get(client, "/CapacitorMonitor/readgaugeData?axisName=NoCap:Ax1"));

            // Both KPI values are 低. solution0 is K1's stored solution, and solution1 is K2's,
            // which is "-".
            var kpi = JsonDocument.Parse(WebHost.Get(client, "/CapacitorMonitor/readKPIData?KPI_1=低&KPI_2=低&sysLan=0")).RootElement;
            Assert.Equal("检查电容", kpi.GetProperty("solution0").GetString());
            Assert.Equal("-", kpi.GetProperty("solution1").GetString());
        }
    }
}
