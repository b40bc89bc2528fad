/*
 * Drives the configuration pages of the Configurator and AIInteractive controllers with the same
 * forms. It checks what each save leaves in the tables other programs read: inverterconfig by
 * column position, the capacitor database's ip_address and asset rows, and motoredge_v1's asset
 * table. Each Theory runs once per controller and truncates inverterconfig first, so row positions
 * are fixed. The second test then walks through protocol options, user-defined parameters,
 * thresholds, language, system settings and inspection parameters, reading each back through its
 * load page.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Web.Tests
{
    public class ConfigurationTests
    {
        private const string Db = "inverteredge_v4_0_1";

        /// <summary>The configurator's form for one CU with two axes, a motor and a gearbox module.</summary>
        private static Dictionary<string, string> ConfigForm()
        {
            // The form describes one CU (cuCount 1), so every field name ends in 1.
            var f = new Dictionary<string, string>
            {
                ["sysLan"] = "1", ["isDT"] = "1", ["cuCount"] = "1",
                ["deviceName1"] = "Line1", ["deviceType1"] = "S120", ["deviceIP1"] = "127.0.0.5", ["cuName1"] = "CU1",
                ["rectifierName1"] = "ALM1", ["inverter1Name1"] = "Axis1", ["inverter2Name1"] = "Axis2", ["isRegenerating1"] = "1",
                ["trace1AxisName1"] = "Axis1", ["trace2AxisName1"] = "Axis2", ["trace2Speed1"] = "1500", ["updateFlag1"] = "1",
                ["traceon1"] = "true", ["dataon1"] = "true", ["busNumber1"] = "2", ["is12Pulses1"] = "0",
            };
            // Every motor, coupling, gear and load slot from 1 to 6 starts with an empty IP. Only
            // motor1 and gear1 are then given IPs, and the CMS check below expects exactly those
            // two asset rows.
            foreach (string part in new[] { "motor", "coupling", "gear", "load" })
                for (int j = 1; j <= 6; j++)
                    f["device1" + part + j + "IP"] = "";
            f["device1motor1IP"] = "127.0.0.6";
            // Motor1's channel1 "DE" is what loadDTconfig returns first.
            f["device1motor1channel1"] = "DE"; f["device1motor1channel2"] = "NDE"; f["device1motor1type"] = "1LE1"; f["device1motor1serial"] = "SN1";
            f["device1gear1IP"] = "127.0.0.7";
            f["device1gear1channel1"] = "G-in";
            return f;
        }

        [Theory]
        [InlineData("Configurator")]
        [InlineData("AIInteractive")]
        public void UpdateConfigIsWhat003CapacitorAndCmsRead(string controller)
        {
            WebHost.Sql(Db, "TRUNCATE TABLE inverterconfig");
            var client = WebHost.NewClient();
            var form = ConfigForm();
            form.Remove("inverter3Name1");   // a field the form leaves out goes in as empty text
            Assert.Equal("Device configuration successful!", WebHost.Post(client, "/" + controller + "/updateConfig", form));

            // 003 reads inverterconfig by position
            DataRow cfg = Rows.Read(Db, "SELECT * FROM inverterconfig").Rows[0];
            // The row holds device, type, IP, CU, rectifier and the two inverter names. Four empty
            // strings stand where the form sends nothing. Then come isRegenerating, the two trace
            // axes, the speed, the update flag, traceon and dataon, and the integer 1 last.
            Assert.Equal(new object[] { "Line1", "S120", "127.0.0.5", "CU1", "ALM1", "Axis1", "Axis2", "", "", "", "", "1", "Axis1", "Axis2", "1500", "1", "true", "true", 1 }, cfg.ItemArray);
            // 002 reads the drive IPs from ip_address row 1 and the bus numbers from asset by number
            DataRow ip = Rows.Read("capacitor", "SELECT ip_control, ip_cu0 FROM ip_address WHERE ip_addresscol='1'").Rows[0];
            // ip_control reads "1" and ip_cu0 holds the CU's deviceIP 127.0.0.5.
            Assert.Equal(new object[] { "1", "127.0.0.5" }, ip.ItemArray);
            DataRow asset = Rows.Read("capacitor", "SELECT number, bus_number, device_name, cu_name, axis0_name, axis1_name FROM asset WHERE number=1").Rows[0];
            // number comes back as an integer, while bus_number is the text "2" from busNumber1.
            Assert.Equal(new object[] { 1, "2", "Line1", "CU1", "Axis1", "Axis2" }, asset.ItemArray);
            // CMS reads line [1], motor [2], module IP [3] by position and the machine type by name
            DataTable dt = Rows.Read("motoredge_v1", "SELECT * FROM asset ORDER BY Id");
            // There is one CMS row per module given an IP: the motor first with type M, then the
            // gear with G, both under Line1 and Axis1. The empty-IP slots add no rows.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new[] { "Line1", "Axis1", "127.0.0.6", "M" }, new[] { dt.Rows[0][1].ToString(), dt.Rows[0][2].ToString(), dt.Rows[0][3].ToString(), dt.Rows[0]["机械类型"].ToString() });
            Assert.Equal(new[] { "Line1", "Axis1", "127.0.0.7", "G" }, new[] { dt.Rows[1][1].ToString(), dt.Rows[1][2].ToString(), dt.Rows[1][3].ToString(), dt.Rows[1]["机械类型"].ToString() });

            string loaded = WebHost.Get(client, "/" + controller + "/loadConfig");
            Assert.StartsWith("[{\"设备名称\":\"Line1\",\"deviceType\":\"S120\"", loaded);
            Assert.EndsWith("\"bus_number\":\"2\",\"device_12\":\"0\"}]", loaded);
            string dtConfig = WebHost.Get(client, "/" + controller + "/loadDTconfig");
            // loadDTconfig answers 产线名称 and 设备名称 as "1" rather than Line1 and Axis1, followed by
            // the motor's module IP and channel.
            Assert.StartsWith("[{\"产线名称\":\"1\",\"设备名称\":\"1\",\"模块IP\":\"127.0.0.6\",\"通道1名称\":\"DE\"", dtConfig);

            // The trace form swaps the axes and changes both the speed and traceon, so columns 12
            // to 16 all differ from what updateConfig wrote.
            var trace = new Dictionary<string, string> { ["sysLan"] = "1", ["cuCount"] = "1", ["traceon1"] = "false", ["trace1AxisOptions1"] = "Axis2", ["trace2AxisOptions1"] = "Axis1", ["trace2Speed1"] = "900", ["updateFlag1"] = "1" };
            Assert.Equal("Trace configuration successful!", WebHost.Post(client, "/" + controller + "/updateTraceConfig", trace));
            cfg = Rows.Read(Db, "SELECT * FROM inverterconfig").Rows[0];
            Assert.Equal(new object[] { "Axis2", "Axis1", "900", "1", "false" }, new[] { cfg[12], cfg[13], cfg[14], cfg[15], cfg[16] });

            var dataon = new Dictionary<string, string> { ["sysLan"] = "1", ["dataon"] = "false" };
            Assert.Equal("Stop data collection : command sent successfully!", WebHost.Post(client, "/" + controller + "/updateDataon", dataon));
            // After the stop command, loadDataonStatus reads back the text "false".
            Assert.Equal("false", WebHost.Get(client, "/" + controller + "/loadDataonStatus"));
        }
            /// <summary>
            /// Builds the form as an ordered list of name and value pairs, which Rows.PostInOrder
            /// sends in that order. A Dictionary does not promise enumeration order. The arguments
            /// must alternate name and value, because an odd count makes the last i + 1 index
            /// throw.
            /// </summary>
            private static List<KeyValuePair<string, string>> Positional(params string[] namesAndValues)
        {
            var list = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < namesAndValues.Length; i += 2) list.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            return list;
        }

        [Theory]
        [InlineData("Configurator")]
        [InlineData("AIInteractive")]
        public void ProtocolUserParametersThresholdsLanguageSettingsAndInspectionAreSaved(string controller)
        {
            string c = "/" + controller + "/";
            WebHost.Sql(Db, "TRUNCATE TABLE inverterconfig");
            // A single inverterconfig row with UpdateFlag "0" lets the test see the protocol save
            // set it to "1".
            WebHost.Sql(Db, "INSERT INTO inverterconfig (设备名称,deviceIP,控制单元名称,逆变器1名称,逆变器2名称,整流单元名称,UpdateFlag) VALUES ('Line1','127.0.0.5','CU1','Axis1','Axis2','ALM1','0')");
            WebHost.Sql(Db, "TRUNCATE TABLE protocolpost");
            // Two KPI rows are prepared to receive the variable names and checks posted below.
            WebHost.Sql(Db, "INSERT INTO protocolpost (recordname,devicetype,variablename,variabletype,isactive) VALUES ('data54','S120','','KPI','0'), ('data55','S120','','KPI','0')");
            var client = WebHost.NewClient();

            var protocol = new Dictionary<string, string>
            {
                ["sysLan"] = "1", ["paraTotal"] = "2", ["select-protocol"] = "HTTP", ["isActiveProtocol0"] = "1", ["input-cycle"] = "5",
                ["select-cycleUnit"] = "m", ["input-para1"] = "http://127.0.0.1:1/post", ["input-para2"] = "edge01",
                ["recordTotal"] = "2", ["variableName0"] = "Availability", ["variableCheck0"] = "1", ["variableName1"] = "Load", ["variableCheck1"] = "0",
            };
            Assert.Equal("Communication protocol configuration successful!<br>Successfully configured communication parameters!", WebHost.Post(client, c + "updateProtocolData", protocol));
            // 003 and CMS: the row with [2] = "1" picks the protocol by position, [3] is the cycle, [4] the URL, [5] the edge id
            DataTable options = Rows.Read(Db, "SELECT * FROM protocoloptions ORDER BY ID");
            // Row 1 is HTTP, active through isActiveProtocol0. Cycle 5 with unit m is stored as
            // "5m", followed by the URL and the edge id. The second row stays inactive.
            Assert.Equal(new[] { "1", "5m", "http://127.0.0.1:1/post", "edge01" }, new[] { options.Rows[0][2].ToString(), options.Rows[0][3].ToString(), options.Rows[0][4].ToString(), options.Rows[0][5].ToString() });
            Assert.Equal("0", options.Rows[1][2].ToString());
            DataTable post = Rows.Read(Db, "SELECT * FROM protocolpost ORDER BY ID");
            // variableName0 and variableCheck0 land in columns 3 and 5 of the first protocolpost
            // row, and index 1 lands in the second row.
            Assert.Equal(new[] { "Availability", "1", "Load", "0" }, new[] { post.Rows[0][3].ToString(), post.Rows[0][5].ToString(), post.Rows[1][3].ToString(), post.Rows[1][5].ToString() });
            Assert.Equal("1", Rows.Read(Db, "SELECT UpdateFlag FROM inverterconfig").Rows[0][0].ToString());
            Assert.Contains("\"protocol\":\"HTTP\",\"isactive\":\"1\",\"cycle\":\"5m\"", WebHost.Get(client, c + "loadProtocolOptions"));
            Assert.Contains("\"variablename\":\"Availability\"", WebHost.Get(client, c + "loadProtocolData"));

            // user-defined parameters: the values come by position between the first field and sysLan, paraTotal
            WebHost.Sql(Db, "UPDATE inverterconfig SET UpdateFlag='0'");
            // The values v0 to v10 are eleven in all. Only v0, v1 and v4 to v8 are checked, as
            // columns 1, 2 and 5 to 9 of userdataconfig.
            var user = Positional("P2c", "x", "v0", "Line1", "v1", "Axis1", "v2", "Speed", "v3", "rpm", "v4", "CU1", "v5", "2", "v6", "63", "v7", "0", "v8", "Float", "v9", "0", "v10", "", "sysLan", "1", "paraTotal", "1");
            Assert.Equal("Successfully configured user-defined parameters!", Rows.PostInOrder(client, c + "updateUserDefinedConfig", user));
            DataRow ud = Rows.Read(Db, "SELECT * FROM userdataconfig").Rows[0];
            Assert.Equal(new[] { "Line1", "Axis1", "CU1", "2", "63", "0", "Float" }, new[] { ud[1].ToString(), ud[2].ToString(), ud[5].ToString(), ud[6].ToString(), ud[7].ToString(), ud[8].ToString(), ud[9].ToString() });
            // UpdateFlag was reset to "0" just before this save, so "1" here comes from the
            // user-defined save.
            Assert.Equal("1", Rows.Read(Db, "SELECT UpdateFlag FROM inverterconfig").Rows[0][0].ToString());
            // The onload list holds both inverters and the rectifier of Line1, then the CU under
            // its own name as key.
            Assert.Equal("[{\"设备名称\":\"Line1\",\"变频器名称\":\"Axis1\"},{\"设备名称\":\"Line1\",\"变频器名称\":\"Axis2\"},{\"设备名称\":\"Line1\",\"变频器名称\":\"ALM1\"},{\"CU1\":\"CU1\"}]", WebHost.Get(client, c + "loadUserDataOnload"));
            Assert.Contains("\"参数号\":\"63\"", WebHost.Get(client, c + "loadUserDataConfig"));

            // t0 names the axis as device:inverter, and t1 to t3 become 阈值1 to 阈值3.
            var threshold = Positional("P3c", "x", "t0", "Line1:Axis1", "t1", "80", "t2", "90", "t3", "100", "sysLan", "1", "trCount", "1");
            Assert.Equal("Successfully configured limit threshold!", Rows.PostInOrder(client, c + "updateThreshold", threshold));
            Assert.Contains("\"设备名称\":\"Line1\",\"变频器名称\":\"Axis1\",", WebHost.Get(client, c + "loadThresholdValue"));
            Assert.Contains("\"阈值1\":\"80\",\"阈值2\":\"90\",\"阈值3\":\"100\"", WebHost.Get(client, c + "loadThresholdValue"));
            // The threshold list offers the two inverters but not the rectifier ALM1.
            Assert.Equal("[{\"设备名称\":\"Line1\",\"变频器名称\":\"Axis1\"},{\"设备名称\":\"Line1\",\"变频器名称\":\"Axis2\"}]", WebHost.Get(client, c + "loadThresholdOnload"));

            var language = new Dictionary<string, string> { ["systemLanguage"] = "English", ["sysLanInt"] = "1" };
            Assert.Equal("Successfully set the system language!", WebHost.Post(client, c + "updateLanguage", language));
            Assert.Equal("English", WebHost.Get(client, c + "loadLanguageOnload"));
            language["systemLanguage"] = "中文";
            // Sets the language back to 中文; the answer is not checked.
            WebHost.Post(client, c + "updateLanguage", language);

            // Keeps the systemconfig rows with id 1 and 2 and adds a password entry, whose value
            // the setting table must mask.
            WebHost.Sql(Db, "DELETE FROM systemconfig WHERE id>2");
            WebHost.Sql(Db, "INSERT INTO systemconfig (configname,configvalue,configtext) VALUES ('mqttpassword','secret','password')");
            var setting = new Dictionary<string, string> { ["settingName"] = "概览页事件等级", ["settingValue"] = "1,2", ["settingText"] = "level", ["sysLan"] = "1" };
            if (controller == "Configurator")   // only the configurator adds settings
                Assert.Equal("Successfully save the settings!", WebHost.Post(client, c + "saveSetting", setting));
            else
                WebHost.Sql(Db, "INSERT INTO systemconfig (configname,configvalue,configtext) VALUES ('概览页事件等级','1,2','level')");
            // The new setting's id is read back and posted as cid to name the row that
            // updateSetting changes.
            string id = Rows.Read(Db, "SELECT id FROM systemconfig WHERE configname='概览页事件等级'").Rows[0][0].ToString();
            setting["settingValue"] = "1,2,3";
            setting["cid"] = id;
            Assert.Equal("Successfully update the settings!", WebHost.Post(client, c + "updateSetting", setting));
            string table = WebHost.Get(client, c + "loadSettingTable?sysLan=1");
            // The password value comes back as *** while other values show as stored, and the
            // languageoption entry is left out of the table.
            Assert.Contains("\"mqttpassword\",\"***\",\"password\"]", table);
            Assert.Contains("\"概览页事件等级\",\"1,2,3\",\"level\"]", table);
            Assert.DoesNotContain("languageoption", table);
            Assert.Equal("The setting is deleted successfully!", WebHost.Post(client, c + "deleteSetting", new Dictionary<string, string> { ["itemID"] = id, ["sysLan"] = "1" }));
            Assert.Equal(0, Rows.Read(Db, "SELECT id FROM systemconfig WHERE configname='概览页事件等级'").Rows.Count);

            var inspection = new Dictionary<string, string> { ["sysLan"] = "1", ["recordTotal"] = "6" };
            string[] names = { "DC link", "Current", "Motor temperature", "Drive temperature", "Line frequency", "Line voltage" };
            // Six inspection rows are posted, and only the first two (DC link and Current) are
            // checked.
            for (int i = 0; i < 6; i++) { inspection["inspectionName" + i] = names[i]; inspection["inspectionCheck" + i] = i < 2 ? "1" : "0"; }
            Assert.Equal("Successfully configured inspection parameters!", WebHost.Post(client, c + "updateInspectionData", inspection));
            Assert.Contains("{\"id\":\"2\",\"recordname\":\"实际电流\",\"variablename\":\"Current\",\"devicetype\":\"MOMO\",\"isactive\":\"1\"}", WebHost.Get(client, c + "loadInspectionToSelect"));
            // loadParaFromDB returns just the two checked rows, in id order, each with its
            // recordname and devicetype MOMO.
            Assert.Equal("[{\"recordname\":\"直流母线电压\",\"variablename\":\"DC link\",\"devicetype\":\"MOMO\"},{\"recordname\":\"实际电流\",\"variablename\":\"Current\",\"devicetype\":\"MOMO\"}]", WebHost.Get(client, "/Inspection/loadParaFromDB"));
        }
    }
}
