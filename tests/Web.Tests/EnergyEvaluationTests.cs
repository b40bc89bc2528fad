/*
 * Checks the EnergyManagement and Evaluation endpoints against datarecord and ohirecord rows
 * inserted for device LineE. Record maps a comma list of twelve numbers onto fixed data columns in
 * order, so each value string is read by position. The first four values feed the KPI gauges; the
 * last two feed the daily power and CO2 bars. Each data test deletes LineE's rows first, so its
 * results depend only on its own inserts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Web.Tests
{
    public class EnergyEvaluationTests
    {
        private const string Db = "inverteredge_v4_0_1";

        /// <summary>
        /// The value count must match the twelve listed columns, data54 through data79, or the
        /// insert fails.
        /// </summary>
        private static void Record(string axis, string date, string values)
        {
            string[] v = values.Split(',');
            var args = new List<(string, object)> { ("@a", axis), ("@d", date) };
            // Parsing with the invariant culture reads "0.5" the same whatever the machine's
            // culture is.
            for (int i = 0; i < v.Length; i++) args.Add(("@v" + i, double.Parse(v[i].Trim(), CultureInfo.InvariantCulture)));
            WebHost.Sql(Db, "INSERT INTO datarecord (设备名称,变频器名称,日期,data54,data55,data56,data57,data68,data70,data71,data72,data73,data74,data75,data79) VALUES ('LineE',@a,@d,"
                + string.Join(",", v.Select((_, i) => "@v" + i)) + ")", args.ToArray());
        }

        [Fact]
        public void EnergySumsTheNewestRecordsAndBarsByMonthAndDay()
        {
            WebHost.Sql(Db, "DELETE FROM datarecord WHERE 设备名称='LineE'");
            Record("E1", "2025/03/01", "0,0,0,0, 100,10,5,2,20,1, 7,0.5");
            Record("E1", "2025/03/02", "0,0,0,0, 200,50,6,3,30,2, 8,0.25");
            Record("E2", "2025/04/02", "0,0,0,0, 300,100,4,1,10,3, 9,1");
            var client = WebHost.NewClient();
            // The heading carries the current year and month, not the seeded dates, so it is built
            // from DateTime.Now.
            string head = "截止：" + DateTime.Now.ToString("yyyy年MM月");
            // Only each axis's newest row counts: 500 is 200 from E1's 2025/03/02 row plus 300
            // from E2, E1's 03/01 row is ignored, and 30 % is 150 / 500.
            Assert.Equal(head + ";" + head + ";500 kWh;150 kWh;30 %;10 kWh;4 kg CO<sub>2</sub>;40 kg CO<sub>2</sub>;1000 %;5 kg CO<sub>2</sub>",
                WebHost.Get(client, "/EnergyManagement/readEnergyData?axisName=" + Uri.EscapeDataString("LineE:E1^LineE:E2")));

            string bars = WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=1&axisName=" + Uri.EscapeDataString("LineE:E1^LineE:E2") + "&tYear=2025&tMonth=0&tWeek=0&sysLan=1");
            // With tMonth=0 there is one bar per month of tYear, January to December. March is 7 +
            // 8 from E1's data75, April is 9 from E2, and months without rows show 0.
            Assert.StartsWith("Date;Power Consumption(kWh)\r\n2025/01;0\r\n2025/02;0\r\n2025/03;15\r\n2025/04;9\r\n2025/05;0", bars);
            Assert.EndsWith("2025/12;0", bars);
            // Naming a month gives one bar per day, taskId=2 switches to the data79 column, and
            // sysLan=0 gives the Chinese header.
            Assert.Equal("日期;CO2 排放(kg)\r\n2025/03/01;0.5\r\n2025/03/02;0.25",
                WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=2&axisName=LineE:E1&tYear=2025&tMonth=03&tWeek=0&sysLan=0"));
            // With tWeek given, only days that have rows appear, so the two March rows are the
            // whole answer.
            Assert.Equal("Date;Power Consumption(kWh)\r\n2025/03/01;7\r\n2025/03/02;8",
                WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=1&axisName=LineE:E1&tYear=2025&tMonth=03&tWeek=" + Uri.EscapeDataString("2025/2/28") + "&sysLan=1"));
        }

        [Fact]
        public void EnergyFiltersAndTaskAreChecked()
        {
            var client = WebHost.NewClient();
            // An unknown taskId gets its own message, distinct from the filter error.
            Assert.Equal("Wrong taskId!", WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=3&axisName=LineE:E1&tYear=2025&tMonth=0&tWeek=0&sysLan=1"));
            // A year of 0, or one after the current year, counts as a bad filter.
            Assert.Equal("Wrong filter", WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=1&axisName=LineE:E1&tYear=0&tMonth=0&tWeek=0&sysLan=1"));
            Assert.Equal("Wrong filter", WebHost.Get(client, "/EnergyManagement/readEnergyBarData?taskId=1&axisName=LineE:E1&tYear=" + (DateTime.Now.Year + 1) + "&tMonth=0&tWeek=0&sysLan=1"));
            // A tWeek given while tMonth is 0 is rejected by the Evaluation gauge.
            Assert.Equal("Wrong filter", WebHost.Get(client, "/Evaluation/readGaugeData?axisName=LineE:E1&tYear=2025&tMonth=0&tWeek=" + Uri.EscapeDataString("2025/3/1")));
            Assert.Equal("Wrong filter", WebHost.Get(client, "/Evaluation/readKPIRateData?axisName=LineE:E1&tYear=0&tMonth=0&tWeek=0"));
        }

        [Fact]
        public void EvaluationAveragesKpisAndPicksAdviceByLevel()
        {
            WebHost.Sql(Db, "DELETE FROM datarecord WHERE 设备名称='LineE'");
            // This February row lies outside March and stays out of the gauge averages. It is the
            // previous month that the rate comparison below measures against.
            Record("E1", "2025/02/10", "0.5,0.4,0.8,0.2, 0,0,0,0,0,0, 0,0");
            Record("E1", "2025/03/01", "0.9,0.6,0.8,0.5, 0,0,0,0,0,0, 0,0");
            Record("E1", "2025/03/02", "0.7,0.6,0.8,0.5, 0,0,0,0,0,0, 0,0");
            WebHost.Sql(Db, "DELETE FROM ohirecord WHERE 设备名称='LineE'");
            WebHost.Sql(Db, "INSERT INTO ohirecord (设备名称,变频器名称,日期,data1,data2) VALUES ('LineE','E1','2025/03/01','0.9','0.6'), ('LineE','E1','2025/03/02','0.9','0.6')");
            WebHost.Sql(Db, "TRUNCATE TABLE ohisolution_en");
            // ids 1-4 and 9-16 hold the KPI advice; the others, four levels per indicator from best to worst
            for (int id = 1; id <= 76; id++)
            {
                // For KPI rows, id % 4 + 1 gives the number, so ids 1-4 are KPI_2, KPI_3, KPI_4,
                // KPI_1 and id 4 is the first KPI_1 "low" row expected below as measure 4.
                bool kpi = id <= 4 || (id >= 9 && id <= 16);
                WebHost.Sql(Db, "INSERT INTO ohisolution_en (Id,指标序号,指标结果,评价结果,解决措施) VALUES (@id,@n,@r,@e,@s)", ("@id", id),
                    ("@n", kpi ? "KPI_" + (id % 4 + 1) : "OHI"), ("@r", kpi ? "low" : ""), ("@e", "assessment " + id), ("@s", "measure " + id));
            }
            var client = WebHost.NewClient();
            string q = "axisName=LineE:E1&tYear=2025&tMonth=03&tWeek=0";
            // Each gauge is a column's March average times 100, for example (0.9 + 0.7) / 2 = 0.8
            // giving 80.
            Assert.Equal("80;60;80;50", WebHost.Get(client, "/Evaluation/readGaugeData?" + q));
            Assert.Equal("90;60;-;-;-;-;-;-;-;-;-;-;-;-;-;-", WebHost.Get(client, "/Evaluation/readHealthData?" + q));
            // 90 is the best level (row 0 of indicator 1: id 5); 60 is the third level of indicator 2 (row 6: id 19)
            Assert.StartsWith("[\"assessment 5\",\"measure 5\",\"assessment 19\",\"measure 19\",\"-\",\"-\"", WebHost.Get(client, "/Evaluation/readEvaluationData?" + q + "&sysLan=1"));
            // Only KPI_1=low matches a seeded result; the other values find no row and give "-".
            Assert.Equal("{\"solution0\":\"measure 4\",\"solution1\":\"-\",\"solution2\":\"-\",\"solution3\":\"-\"}", WebHost.Get(client, "/Evaluation/readKPIData?KPI_1=low&KPI_2=high&KPI_3=x&KPI_4=y&sysLan=1"));
            // this month against last month (0.5 → 0.8 is +60 %) and against the same month last year (none)
            Assert.Equal("80;60;-;月\n60;50;-;月\n80;0;-;月\n50;150;-;月", WebHost.Get(client, "/Evaluation/readKPIRateData?" + q));
        }
    }
}
