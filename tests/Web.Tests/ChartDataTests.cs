/*
 * Checks that the chart pages return only rows of the requested month. April rows sit beside the
 * March ones and must stay out of March's answers, while the April fault table shows only April's
 * fault. It also covers the real-data and trace exports for one day. Finally, it checks that a
 * month with no table is neither listed nor readable.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Xunit;

namespace Web.Tests
{
    public class ChartDataTests
    {
        [Fact]
        public void ChartsHoldTheChosenMonthsRowsOnly()
        {
            // Seed.Month returns the month table's name. March's name is kept for seeding, and
            // April's table gets no ChDev rows.
            string march = Seed.Month("realdata", new DateTime(2025, 3, 1));
            Seed.Month("realdata", new DateTime(2025, 4, 1));
            string trace = Seed.Month("inverterfaultrecord", new DateTime(2025, 3, 1));
            Seed.Clear("ChDev", "datarecord", "faultrecord", march, trace);
            Seed.Row(trace, ("设备名称", "ChDev"), ("变频器名称", "Ax1"), ("日期", "2025/03/05"), ("时间", "10:00:00 5ms"), ("data1", "1500"), ("data2", "1499"), ("data3", "600"),
                ("data4", "20"), ("data5", "12"), ("data6", "7801"), ("data7", "3"), ("data8", "11"));
            Seed.Row(march, ("设备名称", "ChDev"), ("变频器名称", "Ax1"), ("日期", "2025/03/05"), ("时间", "10:00:00"), ("速度给定值", "1500"), ("速度实际值", "1498"),
                ("转矩给定", "20"), ("转矩实际值", "19"), ("实际电流", "12"), ("实际功率", "3"), ("直流母线电压", "600"), ("状态", "运行"));
            // The values 0.5, 0.25, 0.125 and 1 in data54 to data57 appear in readTrend as 50, 25,
            // 12.5 and 100, so the page scales them by 100. The April row's 0.9s must not appear.
            Seed.Row("datarecord", ("设备名称", "ChDev"), ("变频器名称", "Ax1"), ("日期", "2025/03/01"), ("data54", "0.5"), ("data55", "0.25"), ("data56", "0.125"), ("data57", "1"));
            Seed.Row("datarecord", ("设备名称", "ChDev"), ("变频器名称", "Ax1"), ("日期", "2025/04/01"), ("data54", "0.9"), ("data55", "0.9"), ("data56", "0.9"), ("data57", "0.9"));
            // March gets F1 twice, with durations 1.5 and 2 for a total of 3.5, and F2 once with
            // 3. The April F1 with duration 7 is the only row readFaultTable returns for month 04.
            foreach (var (code, date, duration) in new[] { ("F1", "2025/03/02", "1.5"), ("F1", "2025/03/03", "2"), ("F2", "2025/03/04", "3"), ("F1", "2025/04/01", "7") })
                Seed.Row("faultrecord", ("设备名称", "ChDev"), ("变频器名称", "Ax1"), ("日期", date), ("时间", "09:00:00 1ms"), ("data1", code), ("data2", "0"),
                    ("data3", date + " 09:00:00"), ("data4", date + " 09:10:00"), ("data7", duration), ("机械类型", "-"));

            var client = WebHost.NewClient();
            Assert.Equal("日期;综合健康度;利用率;运行质量;运行性能\r\n2025/03/01;50;25;12.5;100",
                WebHost.Get(client, "/ChartData/readTrend?taskId=21&axisName=ChDev:Ax1&tYear=2025&tMonth=03&tWeek=0&sysLan=0"));
            // count;total duration;code, the most recent code first
            Assert.Equal("1;3;F2\r\n2;3.5;F1", WebHost.Get(client, "/ChartData/readFaultAllData?axisName=ChDev:Ax1&tYear=2025&tMonth=03&tWeek=0"));
            var faults = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
                WebHost.Get(client, "/ChartData/readFaultTable?axisName=ChDev:Ax1&tYear=2025&tMonth=04&tWeek=0"));
            Assert.Equal("7", Assert.Single(faults)["FaultDuration"]);
            // The Id range from 0 to 2000000000 covers whatever Id the seeded row received, and
            // the assertions below leave the Id field unchecked.
            string big = WebHost.Get(client, "/ChartData/readRealBigData?taskId=11&axisName=ChDev:Ax1&YearMonth=2025_03&tDay=2025/03/05&openId=0&endId=2000000000&tHour=0&openHour=0&endHour=0&sysLan=1&AIDI=0");
            Assert.EndsWith(";2025/03/05;10:00:00;1500;1498;20;19;12;3;600;运行", big);
            Assert.StartsWith("ID;Date;Time;", big);
            // The trace answer gives data1 to data8 in column order after the name, date and time
            // columns.
            string traceAnswer = WebHost.Get(client, "/ChartData/readTraceData?taskId=15&axisName=ChDev:Ax1&YearMonth=2025_03&tDay=2025/03/05&openId=0&endId=2000000000&sysLan=1");
            Assert.StartsWith("Id;Device Name;Inverter Name;Date;Time;Setpoing_r62;", traceAnswer);
            Assert.EndsWith(";ChDev;Ax1;2025/03/05;10:00:00 5ms;1500;1499;600;20;12;7801;3;11", traceAnswer);
        }

        [Fact]
        public void MonthWithoutTableIsNotListedAndAnswersWithTheError()
        {
            var client = WebHost.NewClient();
            // 1999/01 has no realdata table, so it must be missing from the month list, and
            // reading it returns the "doesn't exist" error text.
            Assert.DoesNotContain("1999/01", WebHost.Get(client, "/AlarmInfor/readYearMonth?taskId=12&axisName=ChDev:Ax1"));
            Assert.Contains("doesn't exist", WebHost.Get(client, "/ChartData/readRealBigData?taskId=11&axisName=ChDev:Ax1&YearMonth=1999_01&tDay=1999/01/05&openId=0&endId=10&tHour=0&openHour=0&endHour=0&sysLan=1&AIDI=0"));
        }
    }
}
