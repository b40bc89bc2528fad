/*
 * Seeds one device's current-month realdata and eventrecord tables and one faultsolution row, then
 * checks three DetailInfor endpoints against them on a fresh WebHost client. The gauge values come
 * from the newer of the two realdata rows. The event line comes from the single eventrecord row,
 * and fault solutions from faultsolution rows matched to the posted fault codes.
 */
using System;
using Xunit;

namespace Web.Tests
{
    public class DetailInforTests
    {
        [Fact]
        public void DetailShowsLatestRealValuesEventsAndFaultSolution()
        {
            DateTime now = DateTime.Now;
            // Seed.Month creates each table for the current month if it is missing and returns its
            // name, so the rows below land in tables named after today's month.
            string realdata = Seed.Month("realdata", now), events = Seed.Month("eventrecord", now);
            Seed.Clear("DeDev", realdata, events);
            Seed.Row(realdata, ("设备名称", "DeDev"), ("变频器名称", "Ax1"), ("速度实际值", "1400"), ("实际电流", "10"), ("电机负荷率", "50"), ("直流母线电压", "590"), ("变频器温度", "35"), ("电机温度", "50"));
            // This second row is the one readGaugeData is expected to return, its six values in
            // the order seeded.
            Seed.Row(realdata, ("设备名称", "DeDev"), ("变频器名称", "Ax1"), ("速度实际值", "1450"), ("实际电流", "12.5"), ("电机负荷率", "60"), ("直流母线电压", "600"), ("变频器温度", "40"), ("电机温度", "55"));
            Seed.Row(events, ("设备名称", "DeDev"), ("变频器名称", "Ax1"), ("日期", "2026/01/02"), ("时间", "08:00:01 5ms"), ("事件类型", "故障"), ("事件类型_en", "Fault"),
                ("故障代码", "F7801"), ("报警代码", "0"), ("事件等级", "2"), ("机械类型", "-"));
            // Deleting F7802 first keeps its solution to one row, so Assert.Single still holds
            // when the test runs again.
            WebHost.Sql(Seed.Db, "DELETE FROM faultsolution WHERE 故障报警代码='F7802'");
            Seed.Row("faultsolution", ("设备类型", "S120MM"), ("故障报警代码", "F7802"), ("故障报警描述", "overcurrent"), ("故障报警原因", "short"), ("故障报警解决措施", "check cable"), ("找答案链接", "-"));

            var client = WebHost.NewClient();
            Assert.Equal("1450;12.5;60;600;40;55", WebHost.Get(client, "/DetailInfor/readGaugeData?axisName=DeDev:Ax1&axisType=S120MM"));
            // The "5ms" part of the time is dropped, and sysLan=1 picks the English event type.
            Assert.Equal("2026/01/02 08:00:01;Fault;F7801;2", WebHost.Get(client, "/DetailInfor/readEventData?axisName=DeDev:Ax1&sysLan=1"));
            // Codes and values pair by position: F30005 with 2/2/2 and F7802 with 1/1/1.
            var solution = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>>(
                WebHost.Get(client, "/DetailInfor/readFaultSolution?faultCode=F30005,F7802&faultValue=2/2/2,1/1/1&sysLan=0&axisType=S120MM"));
            Assert.Equal("check cable", Assert.Single(solution)["故障报警解决措施"]);
            Assert.Contains("十进制：1", solution[0]["故障报警代码"]);   // F7802's own value; F30005 has no solution row
        }
    }
}
