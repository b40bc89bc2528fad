/*
 * Checks that the CU gauge and label pages aggregate only the chosen month of datarecord for one
 * axis. The February row's large values must not leak into March's figures.
 */
using Xunit;

namespace Web.Tests
{
    public class CUDataTests
    {
        [Fact]
        public void CuGaugeAndLabelsAggregateTheChosenMonth()
        {
            Seed.Clear("CuDev", "datarecord", "inverterparameter");
            Seed.Row("datarecord", ("设备名称", "CuDev"), ("变频器名称", "Ax1"), ("日期", "2025/02/01"), ("data39", 99), ("data34", 99), ("data44", 0.99), ("data49", 0.99));
            Seed.Row("datarecord", ("设备名称", "CuDev"), ("变频器名称", "Ax1"), ("日期", "2025/03/01"), ("data39", 9), ("data34", 2), ("data44", 0.5), ("data49", 0.25),
                ("data1", 9), ("data4", 3), ("data9", 1), ("data21", 2), ("data24", 5), ("data29", 600), ("data60", 1), ("data59", 2), ("data62", 3));
            // Taking the maxima over the two March rows gives data39 10, data34 2, data44 0.75 and
            // data49 0.25, which the gauge returns as 10;2;75;25. This newest row's data62 of
            // 13.456 shows in the labels rounded to 13.46.
            Seed.Row("datarecord", ("设备名称", "CuDev"), ("变频器名称", "Ax1"), ("日期", "2025/03/02"), ("data39", 10), ("data34", 1), ("data44", 0.75), ("data49", 0.1),
                ("data1", 10), ("data4", 4), ("data9", 2), ("data21", 1), ("data24", 4), ("data29", 610), ("data60", 11), ("data59", 12), ("data62", 13.456));
            // The inverterparameter row's data4 of 380 is the rated value that appears fourth in
            // the label answer.
            Seed.Row("inverterparameter", ("设备名称", "CuDev"), ("变频器名称", "Ax1"), ("data4", "380"));

            var client = WebHost.NewClient();
            // maxima of March, the load rates as percentages
            Assert.Equal("10;2;75;25", WebHost.Get(client, "/CUData/readGaugeData?axisName=CuDev:Ax1&tYear=2025&tMonth=03&tWeek=0"));
            // newest row of the axis, its rated value, then March's maxima and minima
            Assert.Equal("11;12;13.46;380;10;3;2;2;4;610", WebHost.Get(client, "/CUData/readLabelData?axisName=CuDev:Ax1&tYear=2025&tMonth=03&tWeek=0"));
        }
    }
}
