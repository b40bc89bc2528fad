/*
 * Exercises the AlarmInfor pages against the seeded database: the month and day lists of real
 * data, the stored solution for a fault code, and a maintenance record's full cycle of create,
 * read, update and delete. Each test first deletes the rows it is about to write, so it can run
 * again on the same database. It then seeds the rows it needs and calls the pages through a
 * logged-in client. The second test checks that a user with the view-only role is refused create,
 * update and delete, but can still read a record an administrator created.
 */
using System.Collections.Generic;
using Xunit;

namespace Web.Tests
{
    public class AlarmInforTests
    {
        /// <summary>
        /// Builds the form that both createMaintenanceRecord and updateMaintenanceRecord accept.
        /// Calling it with the same record id and a different cause, such as "fan worn" and then
        /// "fan broken", makes the update visible in readUserSolution's 故障报警最终原因 field.
        /// </summary>
        private static Dictionary<string, string> Maintenance(string recordId, string cause)
        {
            // a leading field, the twelve values in the order the page posts them, then sysLan and axisType
            return new Dictionary<string, string>
            {
                ["op"] = "x", ["p0"] = recordId, ["p1"] = "AlDev", ["p2"] = "Ax1", ["p3"] = "2025/03/05", ["p4"] = "10:00:00", ["p5"] = "F7801",
                ["p6"] = cause, ["p7"] = "replaced fan", ["p8"] = "ok", ["p9"] = "2025/03/06", ["p10"] = "Li", ["p11"] = "555",
                ["sysLan"] = "0", ["axisType"] = "S120MM"
            };
        }

        [Fact]
        public void AlarmPagesListMonthsAndDaysAndKeepMaintenanceRecords()
        {
            // The March realdata month gives readYearMonth the entry 2025/03 to list. The datelist
            // row below supplies day 2025/03/05, whose data1 11 and data2 42 come back from
            // readDatesFromYM as openId and endId.
            Seed.Month("realdata", new System.DateTime(2025, 3, 1));
            WebHost.Sql(Seed.Db, "DELETE FROM datelist WHERE data3='0' AND 日期 LIKE '2025/03/%'");
            Seed.Row("datelist", ("日期", "2025/03/05"), ("data1", "11"), ("data2", "42"), ("data3", "0"));
            WebHost.Sql(Seed.Db, "DELETE FROM faultsolution WHERE 故障报警代码='F7801'");
            Seed.Row("faultsolution", ("设备类型", "S120MM"), ("故障报警代码", "F7801"), ("故障报警描述", "fan"), ("故障报警原因", "dust"),
                ("故障报警解决措施", "clean"), ("找答案链接", "-"), ("备件建议", "fan kit"));
            WebHost.Sql(Seed.Db, "DELETE FROM maintenancerecord WHERE 故障记录Id IN ('901','902')");

            var client = Seed.LoggedIn("almadmin", "管理员");
            Assert.Contains("2025/03", WebHost.Get(client, "/AlarmInfor/readYearMonth?taskId=12&axisName=AlDev:Ax1").Split(';'));
            Assert.Equal("[{\"distinctDate\":\"2025/03/05\",\"endId\":\"42\",\"openId\":\"11\"}]",
                WebHost.Get(client, "/AlarmInfor/readDatesFromYM?taskId=12&axisName=AlDev:Ax1&YearMonth=2025_03"));
            // The fault code, language and axisType match the faultsolution row seeded above, and
            // FaultRemedy carries that row's 故障报警解决措施 value "clean".
            Assert.Contains("\"FaultRemedy\":\"clean\"", WebHost.Get(client, "/AlarmInfor/readCSSolution?FaultCode=F7801&sysLan=0&axisType=S120MM"));

            Assert.Equal("添加处理记录成功！", WebHost.Post(client, "/AlarmInfor/createMaintenanceRecord", Maintenance("901", "fan worn")));
            string record = WebHost.Get(client, "/AlarmInfor/readUserSolution?Id=901");
            Assert.Contains("\"故障报警最终原因\":\"fan worn\"", record);
            // The description "fan" matches the faultsolution row for F7801, not any value in the
            // posted form, so the record is read together with that fault's solution row.
            Assert.Contains("\"故障报警描述\":\"fan\"", record);
            Assert.Equal("修改处理记录成功！", WebHost.Post(client, "/AlarmInfor/updateMaintenanceRecord", Maintenance("901", "fan broken")));
            Assert.Contains("\"故障报警最终原因\":\"fan broken\"", WebHost.Get(client, "/AlarmInfor/readUserSolution?Id=901"));
            Assert.Equal("删除用户记录成功！", WebHost.Post(client, "/AlarmInfor/deleteUserRecord", new Dictionary<string, string> { ["sysLan"] = "0", ["Id"] = "901" }));
            // Once the record is deleted, the page answers with the literal text "no Data" rather
            // than an empty JSON list.
            Assert.Equal("no Data", WebHost.Get(client, "/AlarmInfor/readUserSolution?Id=901"));
        }

        [Fact]
        public void ViewOnlyUserCannotAddEditOrDeleteMaintenance()
        {
            WebHost.Sql(Seed.Db, "DELETE FROM maintenancerecord WHERE 故障记录Id IN ('902','903')");
            var viewer = Seed.LoggedIn("almviewer", "仅查看");
            Assert.Equal("无操作权限！", WebHost.Post(viewer, "/AlarmInfor/createMaintenanceRecord", Maintenance("902", "x")));
            Assert.Equal("无操作权限！", WebHost.Post(viewer, "/AlarmInfor/updateMaintenanceRecord", Maintenance("902", "x")));
            // The refused create wrote nothing, so record 902 still does not exist.
            Assert.Equal("no Data", WebHost.Get(viewer, "/AlarmInfor/readUserSolution?Id=902"));

            Assert.Equal("添加处理记录成功！", WebHost.Post(Seed.LoggedIn("almadmin", "管理员"), "/AlarmInfor/createMaintenanceRecord", Maintenance("903", "fan worn")));
            Assert.Equal("无操作权限！", WebHost.Post(viewer, "/AlarmInfor/deleteUserRecord", new Dictionary<string, string> { ["sysLan"] = "0", ["Id"] = "903" }));
            // The refused delete left the administrator's record 903 in place, and the view-only
            // user can still read it.
            Assert.Contains("\"故障报警最终原因\":\"fan worn\"", WebHost.Get(viewer, "/AlarmInfor/readUserSolution?Id=903"));
        }
    }
}
