/*
 * Seeds device OvDev across the asset, parameter, realdata and datarecord tables, then checks the
 * Overview endpoints: configuration line, axis status, faulty axes, KPI with its change, and
 * gauge. Seed.AxisForm builds the posted form, with each axis as a device^axis^type string between
 * a count field and a trailing field.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Web.Tests
{
    public class OverviewTests
    {
        [Fact]
        public void OverviewShowsConfigurationStatusFaultsKpiAndGaugeFromSeededRows()
        {
            DateTime now = DateTime.Now;
            string realdata = Seed.Month("realdata", now);
            Seed.Month("eventrecord", now);
            // Clearing OvDev's rows first keeps each answer limited to this run's inserts.
            Seed.Clear("OvDev", "assetrecord", "inverterparameter", "datarecord", realdata);
            Seed.Row("assetrecord", ("设备名称", "OvDev"), ("变频器名称", "Ax1"), ("设备类型", "S120"), ("firmware版本", "5.2"), ("传动对象类型", "S120MM"),
                ("控制单元名称", "CU1"), ("整流单元名称", "-"), ("装置订货号", "6SL3120"), ("装置序列号", "SN1"));
            Seed.Row("inverterparameter", ("设备名称", "OvDev"), ("变频器名称", "Ax1"), ("data10", "100"), ("data13", "1500"), ("data14", "-1500"), ("data15", "55"), ("data16", "-50"));
            Seed.Row(realdata, ("设备名称", "OvDev"), ("变频器名称", "Ax1"), ("日期", now.ToString("yyyy/MM/dd")), ("状态字", "1"), ("故障代码", "F7801"), ("报警代码", "0"));
            Seed.Row("datarecord", ("设备名称", "OvDev"), ("变频器名称", "Ax1"), ("data54", "80"), ("data55", "10"), ("data56", "10"), ("data57", "10"));
            // This second datarecord row is the latest one, and its four values are the gauge
            // answer 100;20;30;40.
            Seed.Row("datarecord", ("设备名称", "OvDev"), ("变频器名称", "Ax1"), ("data54", "100"), ("data55", "20"), ("data56", "30"), ("data57", "40"));

            var client = WebHost.NewClient();
            // Contains is used because the line has a leading field before the device name that is
            // not fixed here.
            Assert.Contains(";OvDev;Ax1;S120;5.2;S120MM;CU1;-;6SL3120;SN1;100;1500;-1500;55;-50;-", WebHost.Get(client, "/Overview/readConfiguration?isDT=0"));
            var axes = Seed.AxisForm("OvDev^Ax1^S120MM");
            // running (bit 0) and faulted (0x8)
            Assert.Equal("1;9", WebHost.Post(client, "/Overview/readAxesStatus", axes));
            Assert.Equal("OvDev^Ax1^F7801", WebHost.Post(client, "/Overview/loadFaultyAxes", axes));
            // latest KPI and its change against the one before: (100 - 80) / 80
            Assert.Equal("100;25", WebHost.Post(client, "/Overview/readAxesKPI", axes));
            var gauge = new Dictionary<string, string>(axes) { ["sysLan"] = "0" };
            Assert.Equal("100;20;30;40", WebHost.Post(client, "/Overview/loadOverviewGauge", gauge));
        }
    }
}
