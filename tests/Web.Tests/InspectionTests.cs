/*
 * Checks the AIInteractive knowledge lookup and the Inspection flow. That flow covers the axes
 * listed from userdataconfig, the current-values table built from this month's realdata, and
 * saving, searching and deleting inspection tables. The inspection test logs in as "inspector" on
 * the same client before saving, and the saved rows are expected to carry that name.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Web.Tests
{
    public class InspectionTests
    {
        private const string Db = "inverteredge_v4_0_1";

        [Fact]
        public void KnowledgeAnswersComeByCaseId()
        {
            // Deleting the three ids first lets the insert run again without duplicate keys.
            WebHost.Sql(Db, "DELETE FROM knowledgepool WHERE 知识编号 IN ('K1','K2','K3')");
            WebHost.Sql(Db, "INSERT INTO knowledgepool (知识编号,问题,回答) VALUES ('K1','q1','Check the fan'), ('K2','q2','Clean the filter'), ('K3','q3','Replace the fuse')");
            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["caseId"] = "K1,K3", ["sysLan"] = "1" };
            // caseId is a comma list, and each matched id gives one object holding only the answer
            // field.
            Assert.Equal("[{\"回答\":\"Check the fan\"},{\"回答\":\"Replace the fuse\"}]", WebHost.Post(client, "/AIInteractive/sendCaseId", form));
            form["caseId"] = "K9";
            Assert.Equal("no Data", WebHost.Post(client, "/AIInteractive/sendCaseId", form));
        }

        [Fact]
        public void InspectionTableIsFilledFromRealDataSavedSearchedAndDeleted()
        {
            string month = "realdata" + DateTime.Now.ToString("yyyy_MM");
            // The table name comes from the current date, so the rows' own 2026/01/01 date does
            // not pick the table.
            WebHost.Sql(Db, "CREATE TABLE IF NOT EXISTS " + month + " LIKE realdata");
            WebHost.Sql(Db, "INSERT INTO " + month + " (设备名称,变频器名称,日期,时间,直流母线电压,实际电流) VALUES ('LineI','AxisI','2026/01/01','00:00:00','580','10'), ('LineI','AxisI','2026/01/01','00:00:01','600','12'), ('LineI','AxisJ','2026/01/01','00:00:01','590','9')");
            // Only these three config rows remain, so the expected list is the two axes that have
            // rows, each listed once though AxisI has two.
            WebHost.Sql(Db, "TRUNCATE TABLE userdataconfig");
            WebHost.Sql(Db, "INSERT INTO userdataconfig (设备名称,变频器名称,参数号) VALUES ('LineI','AxisI','63'), ('LineI','AxisI','27'), ('LineI','AxisJ','63')");
            // Truncation restarts the ids, so the first save is expected as id 1 and tableid 1.
            WebHost.Sql(Db, "TRUNCATE TABLE inspectionrecords");
            WebHost.Sql(Db, "DELETE FROM usermanagement WHERE username='inspector'");
            WebHost.Sql(Db, "INSERT INTO usermanagement (username,password,userrights,realname,phone) VALUES ('inspector','pw','仅查看','Ins','1')");
            var client = WebHost.NewClient();
            Assert.Equal("LineI:AxisI;LineI:AxisJ", WebHost.Get(client, "/Inspection/loadUserDefinedFromDB"));

            // Values are looked up by each parameter's recordname column; AxisK has no realdata
            // rows at all.
            var now = new Dictionary<string, string>
            {
                ["axisList"] = "[{\"deviceName\":\"LineI\",\"axisName\":\"AxisI\",\"DOType\":\"SERVO_MM\",\"configuredMachines\":\"\",\"hasUserDefined\":\"0\"},{\"deviceName\":\"LineI\",\"axisName\":\"AxisK\",\"DOType\":\"SERVO_MM\",\"configuredMachines\":\"\",\"hasUserDefined\":\"0\"}]",
                ["paraList"] = "[{\"recordname\":\"直流母线电压\",\"variablename\":\"DC link\",\"devicetype\":\"MOMO\"},{\"recordname\":\"实际电流\",\"variablename\":\"Current\",\"devicetype\":\"MOMO\"}]",
            };
            // the newest row of each axis; an axis without rows gets "-"
            Assert.Equal("600;12\r\n-;-", WebHost.Post(client, "/Inspection/loadInspectionNowTable", now));

            // Logging in on the same client ties the saves below to "inspector"; the answer is not
            // checked.
            WebHost.Post(client, "/Login/CheckLoginLevel", new Dictionary<string, string> { ["username"] = "inspector", ["password"] = "pw", ["userrights"] = "", ["realname"] = "", ["phone"] = "", ["sc"] = "s", ["lk"] = "l" });
            var save = new Dictionary<string, string> { ["saveTable"] = "[{\"devicename\":\"LineI\",\"axisname\":\"AxisI\",\"data1\":\"600\",\"data2\":\"12\"}]" };
            Assert.Equal("Save OK", WebHost.Post(client, "/Inspection/saveInspectionTable", save));
            // Saving twice makes two tables, tableid 1 and 2, which the delete below tells apart.
            Assert.Equal("Save OK", WebHost.Post(client, "/Inspection/saveInspectionTable", save));
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            string found = WebHost.Post(client, "/Inspection/searchInspectionHistory", new Dictionary<string, string> { ["insName"] = "inspector", ["insDate"] = today });
            Assert.StartsWith("[{\"id\":\"1\",\"tableid\":\"1\",\"date\":\"" + today + "\",", found);
            Assert.Contains("\"inspector\":\"inspector\",\"devicename\":\"LineI\",\"axisname\":\"AxisI\",\"data1\":\"600\",\"data2\":\"12\",\"data3\":\"\"", found);
            Assert.Contains("\"tableid\":\"2\"", found);
            // An empty name and date, or a name with no records, both give "no Data".
            Assert.Equal("no Data", WebHost.Post(client, "/Inspection/searchInspectionHistory", new Dictionary<string, string> { ["insName"] = "", ["insDate"] = "" }));
            Assert.Equal("no Data", WebHost.Post(client, "/Inspection/searchInspectionHistory", new Dictionary<string, string> { ["insName"] = "other", ["insDate"] = "" }));

            Assert.Equal("The inspection table is deleted successfully!", WebHost.Post(client, "/Inspection/deleteInsTable", new Dictionary<string, string> { ["Tableid"] = "1", ["sysLan"] = "1" }));
            // After table 1 is deleted, only tableid 2 remains.
            Assert.Equal(new object[] { "2" }, Rows.Read(Db, "SELECT DISTINCT tableid FROM inspectionrecords").Rows[0].ItemArray);
        }
    }
}
