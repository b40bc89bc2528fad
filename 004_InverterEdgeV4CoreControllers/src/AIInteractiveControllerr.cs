/*
 * Serves as the configuration back end of an inverter monitoring web page: ASP.NET Core actions
 * under AIInteractive/{action} read and rewrite MySQL tables for the license key, device layout,
 * data-collection switches, protocol options, user-defined parameters, limit thresholds, system
 * settings, inspection items and knowledge-pool answers. Most write actions either truncate a
 * table and re-insert every row in one multi-row INSERT, or issue one UPDATE whose columns are
 * chosen per row by CASE on the row ID. Either way, posted values are bound as parameters through
 * addPara and setParas, which must share one list per command. Every action answers with a plain
 * string: a message from nameArr.titles picked by the posted sysLan column, a caught exception
 * message, "no Data", or JSON built by ToJson or Join2TableToJson. Each action opens and closes
 * its own connections, so no per-request state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using System.Data;
using Newtonsoft.Json;

namespace InverterEdgeV4Core.Controllers {
    /// <summary>
    /// The [action] token maps each public method name to the URL, so a page posts to
    /// AIInteractive/updateConfig to reach updateConfig.
    /// </summary>
    [Route("AIInteractive/[action]")]
    [ApiController]
    public class AIInteractiveControllerr : Controller {
        /// <summary>
        /// Bilingual result messages shared by the update actions: the first index is the message
        /// row chosen by the caller, the second is the posted sysLan (0 for the first text, 1 for
        /// the second). Any sysLan other than 0 or 1 makes the lookup throw
        /// IndexOutOfRangeException.
        /// </summary>
        static class nameArr {
            /// <summary>
            /// The trailing index comments mark row numbers that callers pass as the first index,
            /// so inserting or reordering rows here shifts every message returned by the actions
            /// below.
            /// </summary>
            public static string[,] titles = {
                {"授权码已经录入！", "The license code has been entered!"},      //0
                {"授权码录入错误！", "License code input error!"},
                {"更新设备配置表失败！", "Failed to update device configuration table!"},
                {"清空设备配置表失败！", "Failed to clear device configuration table!"},
                {"更新asset配置表失败！", "Failed to update the asset configuration table!"},
                {"更新ip_address配置表失败！", "Update iP_ address configuration table failed!"},
                {"设备配置成功！", "Device configuration successful!"},
                {"Trace配置成功！", "Trace configuration successful!"},         //7
                {"Trace配置错误！", "Trace configuration error!"},
                {"启动数据采集", "Start data collection "},
                {"停止数据采集", "Stop data collection "},
                {"命令发送失败！", ": command sending failed!"},
                {"命令发送成功！", ": command sent successfully!"},
                {"通信协议配置错误！", "Communication protocol configuration error!"},
                {"通信协议配置成功！", "Communication protocol configuration successful!<br>"},
                {"通信参数配置成功！", "Successfully configured communication parameters!"},   //15
                {"通信参数配置错误！", "Communication parameter configuration error!"},
                {"自定义参数配置成功！", "Successfully configured user-defined parameters!"},
                {"自定义参数配置失败！", "User-defined parameter configuration failed!"},
                {"自定义参数配置错误！无法更新UpdateFlag.", "User-defined parameter configuration error! Unable to update UpdateFlag"},
                {"自定义参数配置错误！", "User-defined parameter configuration error!"},
                {"清空配置数据错误！", "Error clearing configuration data!"},
                {"超限阈值配置成功！", "Successfully configured limit threshold!"},
                {"超限阈值配置错误！", "Configuration error in limit threshold!"},   //23
                {"系统语言设置成功！", "Successfully set the system language!"},
                {"系统语言设置错误！", "System language setting error!"},
                {"更新motor.asset配置表失败！", "Failed to update the motor.asset configuration table!"},
                {"清空motor.asset配置表失败！", "Failed to clear motor.asset configuration table!"},
                {"保存设置项成功！", "Successfully save the settings!"},   //28
                {"保存设置项错误！", "Can not save the settings!"},
                {"更新设置项成功！", "Successfully update the settings!"},
                {"更新设置项错误！", "Can not update the settings!"},
                {"点检参数配置成功！", "Successfully configured inspection parameters!"},   //32
                {"点检参数配置错误！", "Inspection parameter configuration error!"}
            };
        }

        /// <summary>
        /// Replaces the stored license key: clears licensekey, then inserts the posted key as a
        /// single row with isvalidate '0'. The response is message 0 or 1, an exception message, or
        /// an empty string when the truncate reports a nonzero count and the insert is skipped.
        /// </summary>
        [HttpPost]
        public string updateLicense()
        {
            string licensekey = HttpContext.Request.Form["licenseKey"].ToString();
            // Parsed outside the try block, so a missing or non-numeric sysLan throws out of the
            // action before any table is touched.
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            StringBuilder sb = new StringBuilder();

            string connectionString = WebConStr.GetConnStr();
            // TRUNCATE is expected to report zero affected rows; that zero is the only condition
            // under which the insert below runs.
            string sqlText = "TRUNCATE TABLE licensekey";
            MySqlConnection myUpdateDTConn = new MySqlConnection(connectionString);
            try
            {
                myUpdateDTConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateDTConn);
                int rows = myCommand.ExecuteNonQuery();

                // The same connection object is closed after each command and reopened for the
                // next, so each statement runs on a freshly opened connection.
                myUpdateDTConn.Close();
                myCommand.Dispose();

                if (rows == 0)
                {
                    // Only the key text is parameterised; isvalidate is fixed to '0', and
                    // loadSystemStatus reports licensed only when the third column of the first
                    // licensekey row reads "1".
                    sqlText = "INSERT INTO licensekey (keystring, isvalidate) VALUES (@keystring,'0')";
                    myUpdateDTConn.Open();
                    MySqlCommand myCommand2 = new MySqlCommand(sqlText, myUpdateDTConn);
                    myCommand2.Parameters.AddWithValue("@keystring", licensekey);
                    rows = myCommand2.ExecuteNonQuery();
                    myUpdateDTConn.Close();
                    myCommand2.Dispose();

                    if (rows > 0)
                    {
                        sb.Append(nameArr.titles[0, sysLan]);
                    }
                    else
                    {
                        sb.Append(nameArr.titles[1, sysLan]);
                    }
                }

            }
            catch (Exception except)
            {
                // Errors from opening, truncating or inserting are not rethrown; the exception
                // text becomes the whole response.
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Saves the device layout in up to three databases. It collects cuCount numbered blocks of
        /// form fields, then truncates and re-inserts inverterconfig. Next it rewrites asset and
        /// ip_address through the _cap connection. When isDT is "1", it also rebuilds the asset
        /// table reached through the _DT connection from per-axis motor, coupling, gear and load
        /// fields. Each failing step adds to error and appends its own message, and the success
        /// message is added only when nothing failed.
        /// </summary>
        [HttpPost]
        public string updateConfig()
        {
            // Counts failed steps across all blocks; the final success message depends on it
            // staying at zero.
            int error = 0;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string isDT = HttpContext.Request.Form["isDT"].ToString();

            // The order of this list fixes the column order of each inserted inverterconfig row,
            // because the INSERT below has no column list. Position 5 through 10 hold
            // inverter1Name to inverter6Name, which the isDT block reads as j + 5, and position 17
            // is dataon, which loadDataonStatus reads back as column index 17.
            string[] postNameList1 = {
                "deviceName", "deviceType", "deviceIP", "cuName", "rectifierName", "inverter1Name", "inverter2Name",
                "inverter3Name", "inverter4Name", "inverter5Name", "inverter6Name", "isRegenerating", "trace1AxisName",
                "trace2AxisName", "trace2Speed", "updateFlag", "traceon", "dataon"
            };
            // Positions in this list map to the asset columns updated below: 0 ip_address, 1
            // bus_number, 2 device_name, 3 cu_name, 4 rect_name, 5 device_12, and 6 to 11
            // axis0_name to axis5_name.
            string[] postNameList2 = {
                "deviceIP", "busNumber", "deviceName", "cuName", "rectifierName", "is12Pulses", "inverter1Name", "inverter2Name",
                "inverter3Name", "inverter4Name", "inverter5Name", "inverter6Name"
            };

            // Form fields are numbered from 1, so cuCount 2 reads deviceName1 and deviceName2,
            // busNumber1 and busNumber2, and so on.
            int cuCount = int.Parse(HttpContext.Request.Form["cuCount"].ToString());
            int i, j;
            // The second dimensions, 18 and 12, equal the lengths of the two name lists, so every
            // list entry has a slot per device.
            string[,] postInverterData = new string[cuCount, 18];
            string[,] postDTData = new string[cuCount, 12];
            string[] postip = new string[cuCount];

            for (i = 0; i < cuCount; i++)
            {
                string num = (i + 1).ToString();
                for (j = 0; j < postNameList1.Length; j++)
                {
                    string endStr = postNameList1[j] + num;
                    // Casting the form value to string yields null for an absent field; addPara
                    // later stores such nulls as empty strings.
                    postInverterData[i, j] = (string)HttpContext.Request.Form[endStr];
                }
                for (j = 0; j < postNameList2.Length; j++)
                {
                    string endStr = postNameList2[j] + num;
                    postDTData[i, j] = (string)HttpContext.Request.Form[endStr];
                }

                // deviceIP is read a third time here for the ip_address update. If a deviceIPn
                // field is missing, the null value makes the later Contains call throw, and the
                // catch below reports it.
                string ipnum = "deviceIP" + num;
                postip[i] = (string)HttpContext.Request.Form[ipnum];
            }

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            // Two connection strings are used. inverterconfig is written through the first, and
            // asset and ip_address through the _cap one, each on its own connection object.
            string connectionString_cap = WebConStr.GetConnStr_cap();

            string sqlText = "TRUNCATE TABLE inverterconfig";
            MySqlConnection myUpdate1Conn = new MySqlConnection(connectionString);
            MySqlConnection myUpdate2Conn = new MySqlConnection(connectionString_cap);

            //更新配置表信息
            try
            {
                myUpdate1Conn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdate1Conn);
                // The truncate count must be zero for the insert to run; any other count is
                // recorded as error 3, yet the asset and ip_address updates still proceed.
                int rows = myCommand.ExecuteNonQuery();

                myUpdate1Conn.Close();
                myCommand.Dispose();

                if (rows == 0)
                {
                    var bulider = new StringBuilder();
                    List<string> insertParas = new List<string>();
                    // With no column list, each tuple must match the full inverterconfig column
                    // order: 18 posted values followed by a literal null for the last column. For
                    // cuCount 2 the text becomes "(@p0,…,@p17,null), (@p18,…,@p35,null)".
                    bulider.Append("INSERT INTO inverterconfig VALUES ");
                    for (i = 0; i < cuCount; i++)
                    {
                        bulider.Append('(');
                        for (j = 0; j < postNameList1.Length; j++)
                        {
                            bulider.Append(addPara(insertParas, postInverterData[i, j]) + ",");
                        }
                        bulider.Append("null)");

                        // A separator is added between tuples but not after the last, keeping the
                        // statement valid for any cuCount of at least 1.
                        if (i != cuCount - 1)
                        {
                            bulider.Append(", ");
                        }
                    }

                    sqlText = bulider.ToString();

                    myUpdate1Conn.Open();
                    MySqlCommand myCommand2 = new MySqlCommand(sqlText, myUpdate1Conn);
                    setParas(myCommand2, insertParas);
                    rows = myCommand2.ExecuteNonQuery();

                    myUpdate1Conn.Close();
                    myCommand2.Dispose();

                    // A zero count from the insert is treated as failure and reported with message
                    // 2.
                    if (rows <= 0)
                    {
                        error++;
                        sb.Append(nameArr.titles[2, sysLan]);
                    }

                }
                else
                {
                    error++;
                    sb.Append(nameArr.titles[3, sysLan]);
                }

                //更新asset表
                StringBuilder assetBuilder = new StringBuilder();
                // One parameter list serves all twelve CASE blocks, so numbering keeps rising
                // across columns. With cuCount 2, ip_address uses @p0 and @p1, bus_number @p2 and
                // @p3, and the last block ends at @p23.
                List<string> assetParas = new List<string>();
                // The statement has no WHERE, so every asset row is updated. A row whose number is
                // not 1 to cuCount falls through a CASE with no ELSE and gets NULL in each of
                // these columns.
                assetBuilder.Append("UPDATE asset SET ip_address=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    string str;
                    // Any ":port" suffix is dropped so only the host part is stored; for example
                    // "host:8080" becomes "host", and a value without a colon is stored unchanged.
                    if (postDTData[i, 0].Contains(":"))
                        str = postDTData[i, 0].Split(":")[0];
                    else
                        str = postDTData[i, 0];
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, str))
                    );
                }

                // Each further SET column repeats the same pattern: a CASE on number with one WHEN
                // per device, taking the matching position from postDTData.
                assetBuilder.Append("END, bus_number=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 1]))
                    );
                }

                assetBuilder.Append("END, device_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 2]))
                    );
                }

                assetBuilder.Append("END, cu_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 3]))
                    );
                }

                assetBuilder.Append("END, rect_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 4]))
                    );
                }

                assetBuilder.Append("END, device_12=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 5]))
                    );
                }

                assetBuilder.Append("END, axis0_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 6]))
                    );
                }

                assetBuilder.Append("END, axis1_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 7]))
                    );
                }

                assetBuilder.Append("END, axis2_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 8]))
                    );
                }

                assetBuilder.Append("END, axis3_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 9]))
                    );
                }

                assetBuilder.Append("END, axis4_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 10]))
                    );
                }

                assetBuilder.Append("END, axis5_name=CASE number ");
                for (i = 0; i < cuCount; i++)
                {
                    assetBuilder.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(assetParas, postDTData[i, 11]))
                    );
                }
                // Closes the last CASE; the statement ends here with no WHERE clause.
                assetBuilder.Append("END");
                sqlText = assetBuilder.ToString();

                myUpdate2Conn.Open();
                MySqlCommand myCommand3 = new MySqlCommand(sqlText, myUpdate2Conn);
                setParas(myCommand3, assetParas);
                // A zero count is reported as message 4. It is not separated from a successful run
                // that finds no asset rows.
                rows = myCommand3.ExecuteNonQuery();

                myUpdate2Conn.Close();
                myCommand3.Dispose();

                if (rows <= 0)
                {
                    error++;
                    sb.Append(nameArr.titles[4, sysLan]);
                }


                //数采IP
                StringBuilder ipBuilder = new StringBuilder();
                List<string> ipParas = new List<string>();
                // ip_control is written as the literal '1' through string formatting; only the IP
                // values go through parameters.
                ipBuilder.Append(string.Format("UPDATE ip_address SET ip_control='{0}'", 1));

                for (i = 0; i < cuCount; i++)
                {
                    string str;
                    // The same port-stripping rule as for asset is applied to the copy of deviceIP
                    // read into postip.
                    if (postip[i].Contains(":"))
                        str = postip[i].Split(":")[0];
                    else
                        str = postip[i];

                    // Column suffixes here start at 0, unlike the 1-based form fields, so device 1
                    // writes ip_cu0 and device 2 writes ip_cu1.
                    ipBuilder.Append(string.Format(", ip_cu{0}={1}", i, addPara(ipParas, str)));
                }
                // Only the ip_address row whose ip_addresscol is '1' is changed; if none exists
                // the count is zero and message 5 is appended.
                ipBuilder.Append(" WHERE ip_addresscol='1'");
                sqlText = ipBuilder.ToString();

                myUpdate2Conn.Open();
                MySqlCommand myCommand4 = new MySqlCommand(sqlText, myUpdate2Conn);
                setParas(myCommand4, ipParas);
                rows = myCommand4.ExecuteNonQuery();

                myUpdate2Conn.Close();
                myCommand4.Dispose();

                if (rows <= 0)
                {
                    error++;
                    sb.Append(nameArr.titles[5, sysLan]);
                }

            }
            catch (System.Exception ex)
            {
                // An exception skips the remaining statements of this block but not the isDT block
                // below, which runs with its own try.
                error++;
                string strCatch = ex.Message;
                sb.Append(strCatch);
            }

            // The per-axis asset rebuild runs only when the page posts isDT as exactly "1".
            if (isDT == "1")
            {
                //创建二维数组
                string[,] postmotortroAll = new string[cuCount * 24, 10];

                // Rows are laid out as 24 per device, four per axis for six axes. The row index is
                // i*24 + j*4 + k with k = 0 motor, 1 coupling, 2 gear and 3 load; device 2 (i =
                // 1), axis 3 (j = 2), gear gives 24 + 8 + 2 = 34.
                for (i = 0; i < cuCount; i++)
                {
                    for (j = 0; j < 6; j++)
                    {
                        // Field names combine the 1-based device and axis numbers, for example
                        // device1motor1IP or device2load6channel3.
                        string motor = "device" + (i + 1).ToString() + "motor" + (j + 1).ToString();
                        string motorIP = motor + "IP";
                        string motorchannel1 = motor + "channel1";
                        string motorchannel2 = motor + "channel2";
                        string motorchannel3 = motor + "channel3";
                        string motorchannel4 = motor + "channel4";
                        string motorType = motor + "type";
                        string motorSerial = motor + "serial";

                        string coupling = "device" + (i + 1).ToString() + "coupling" + (j + 1).ToString();
                        string couplingIP = coupling + "IP";
                        string couplingchannel1 = coupling + "channel1";
                        string couplingchannel2 = coupling + "channel2";
                        string couplingchannel3 = coupling + "channel3";
                        string couplingchannel4 = coupling + "channel4";

                        string gear = "device" + (i + 1).ToString() + "gear" + (j + 1).ToString();
                        string gearIP = gear + "IP";
                        string gearchannel1 = gear + "channel1";
                        string gearchannel2 = gear + "channel2";
                        string gearchannel3 = gear + "channel3";
                        string gearchannel4 = gear + "channel4";

                        string load = "device" + (i + 1).ToString() + "load" + (j + 1).ToString();
                        string loadIP = load + "IP";
                        string loadchannel1 = load + "channel1";
                        string loadchannel2 = load + "channel2";
                        string loadchannel3 = load + "channel3";
                        string loadchannel4 = load + "channel4";

                        // Columns 0 and 1 copy deviceName and the name of inverter j+1 from the
                        // block read earlier, so all four parts of an axis share the same two
                        // names.
                        postmotortroAll[i * 24 + j * 4, 0] = postInverterData[i, 0];  //产线名称
                        postmotortroAll[i * 24 + j * 4, 1] = postInverterData[i, j + 5];  //设备名称
                        postmotortroAll[i * 24 + j * 4, 2] = (string)HttpContext.Request.Form[motorIP];   //模块IP
                        postmotortroAll[i * 24 + j * 4, 3] = (string)HttpContext.Request.Form[motorchannel1];   //通道1
                        postmotortroAll[i * 24 + j * 4, 4] = (string)HttpContext.Request.Form[motorchannel2];   //通道2
                        postmotortroAll[i * 24 + j * 4, 5] = (string)HttpContext.Request.Form[motorchannel3];   //通道3
                        postmotortroAll[i * 24 + j * 4, 6] = (string)HttpContext.Request.Form[motorchannel4];   //通道4
                        postmotortroAll[i * 24 + j * 4, 7] = (string)HttpContext.Request.Form[motorType];   //电机型号
                        postmotortroAll[i * 24 + j * 4, 8] = (string)HttpContext.Request.Form[motorSerial];   //电机序列号
                        postmotortroAll[i * 24 + j * 4, 9] = "M";   //机械类型编号

                        postmotortroAll[i * 24 + j * 4 + 1, 0] = postInverterData[i, 0];  //产线名称
                        postmotortroAll[i * 24 + j * 4 + 1, 1] = postInverterData[i, j + 5];  //设备名称
                        postmotortroAll[i * 24 + j * 4 + 1, 2] = (string)HttpContext.Request.Form[couplingIP];   //模块IP
                        postmotortroAll[i * 24 + j * 4 + 1, 3] = (string)HttpContext.Request.Form[couplingchannel1];   //通道1
                        postmotortroAll[i * 24 + j * 4 + 1, 4] = (string)HttpContext.Request.Form[couplingchannel2];   //通道2
                        postmotortroAll[i * 24 + j * 4 + 1, 5] = (string)HttpContext.Request.Form[couplingchannel3];   //通道3
                        postmotortroAll[i * 24 + j * 4 + 1, 6] = (string)HttpContext.Request.Form[couplingchannel4];   //通道4
                        // Coupling, gear and load have no model or serial fields, so those columns
                        // are set to empty strings rather than left null.
                        postmotortroAll[i * 24 + j * 4 + 1, 7] = "";   //电机型号
                        postmotortroAll[i * 24 + j * 4 + 1, 8] = "";   //电机序列号
                        postmotortroAll[i * 24 + j * 4 + 1, 9] = "C";   //机械类型编号

                        postmotortroAll[i * 24 + j * 4 + 2, 0] = postInverterData[i, 0];  //产线名称
                        postmotortroAll[i * 24 + j * 4 + 2, 1] = postInverterData[i, j + 5];  //设备名称
                        postmotortroAll[i * 24 + j * 4 + 2, 2] = (string)HttpContext.Request.Form[gearIP];   //模块IP
                        postmotortroAll[i * 24 + j * 4 + 2, 3] = (string)HttpContext.Request.Form[gearchannel1];   //通道1
                        postmotortroAll[i * 24 + j * 4 + 2, 4] = (string)HttpContext.Request.Form[gearchannel2];   //通道2
                        postmotortroAll[i * 24 + j * 4 + 2, 5] = (string)HttpContext.Request.Form[gearchannel3];   //通道3
                        postmotortroAll[i * 24 + j * 4 + 2, 6] = (string)HttpContext.Request.Form[gearchannel4];   //通道4
                        postmotortroAll[i * 24 + j * 4 + 2, 7] = "";   //电机型号
                        postmotortroAll[i * 24 + j * 4 + 2, 8] = "";   //电机序列号
                        postmotortroAll[i * 24 + j * 4 + 2, 9] = "G";   //机械类型编号

                        postmotortroAll[i * 24 + j * 4 + 3, 0] = postInverterData[i, 0];  //产线名称
                        postmotortroAll[i * 24 + j * 4 + 3, 1] = postInverterData[i, j + 5];  //设备名称
                        postmotortroAll[i * 24 + j * 4 + 3, 2] = (string)HttpContext.Request.Form[loadIP];   //模块IP
                        postmotortroAll[i * 24 + j * 4 + 3, 3] = (string)HttpContext.Request.Form[loadchannel1];   //通道1
                        postmotortroAll[i * 24 + j * 4 + 3, 4] = (string)HttpContext.Request.Form[loadchannel2];   //通道2
                        postmotortroAll[i * 24 + j * 4 + 3, 5] = (string)HttpContext.Request.Form[loadchannel3];   //通道3
                        postmotortroAll[i * 24 + j * 4 + 3, 6] = (string)HttpContext.Request.Form[loadchannel4];   //通道4
                        postmotortroAll[i * 24 + j * 4 + 3, 7] = "";   //电机型号
                        postmotortroAll[i * 24 + j * 4 + 3, 8] = "";   //电机序列号
                        postmotortroAll[i * 24 + j * 4 + 3, 9] = "L";   //机械类型编号
                    }
                }


                //更新点表信息
                int motorCount = 0;
                // Only rows with a non-blank module IP (column 2) are counted, and only those rows
                // are inserted below; null and whitespace-only IPs count as blank.
                for (i = 0; i < cuCount * 24; i++)
                {
                    if ((postmotortroAll[i, 2] ?? "").Trim() != "")
                    {
                        motorCount++;
                    }
                }

                // A third connection string is used. Its asset table receives the ten columns
                // named in the INSERT below, not the ip_address and name columns updated above.
                string connectionString_DT = WebConStr.GetConnStr_DT();
                string sqlText_DT = "TRUNCATE TABLE asset";
                MySqlConnection myUpdateDTConn = new MySqlConnection(connectionString_DT);

                try
                {
                    myUpdateDTConn.Open();
                    MySqlCommand myCommand = new MySqlCommand(sqlText_DT, myUpdateDTConn);
                    int rows = myCommand.ExecuteNonQuery();

                    myUpdateDTConn.Close();
                    myCommand.Dispose();

                    if (rows == 0)
                    {
                        // When every IP is blank, the table is left empty after the truncate and
                        // no error is counted.
                        if (motorCount > 0)
                        {
                            var bulider = new StringBuilder();
                            List<string> dtParas = new List<string>();
                            bulider.Append("INSERT INTO asset (产线名称, 设备名称, 模块IP, 通道1名称, 通道2名称, 通道3名称, 通道4名称, 电机型号, 电机序列号, 机械类型) VALUES ");
                            // countr tracks how many tuples have been written so that ", " follows
                            // every tuple except the last counted one. With motorCount 3,
                            // separators follow the first and second included rows only.
                            int countr = 1;

                            for (i = 0; i < cuCount * 24; i++)
                            {
                                if ((postmotortroAll[i, 2] ?? "").Trim() != "")
                                {
                                    bulider.Append('(');

                                    for (j = 0; j < 10; j++)
                                    {
                                        // Ten values per row, in the order of the explicit column
                                        // list above, each as its own parameter.
                                        bulider.Append(addPara(dtParas, postmotortroAll[i, j]));
                                        if (j < 9)
                                            bulider.Append(',');
                                    }

                                    bulider.Append(")");

                                    if (countr < motorCount)
                                    {
                                        bulider.Append(", ");
                                        countr++;
                                    }

                                }
                            }

                            sqlText_DT = bulider.ToString();

                            myUpdateDTConn.Open();
                            MySqlCommand myCommand2 = new MySqlCommand(sqlText_DT, myUpdateDTConn);
                            setParas(myCommand2, dtParas);
                            rows = myCommand2.ExecuteNonQuery();

                            myUpdateDTConn.Close();
                            myCommand2.Dispose();

                            // An insert count of zero is reported as message 26; a truncate that
                            // reports a nonzero count is reported as message 27.
                            if (rows <= 0)
                            {
                                error++;
                                sb.Append(nameArr.titles[26, sysLan]);
                            }

                        }

                    }
                    else
                    {
                        error++;
                        sb.Append(nameArr.titles[27, sysLan]);
                    }


                }
                catch (Exception except)
                {
                    error++;
                    string strCatch = except.Message;
                    sb.Append(strCatch);
                }
            }


            // Without failures the response is message 6 alone; otherwise it is the concatenation
            // of every failure message appended above.
            if (error == 0)
            {
                sb.Append(nameArr.titles[6, sysLan]);
            }


            return sb.ToString();
        }


        /// <summary>
        /// Rewrites the trace settings of the first cuCount inverterconfig rows in one UPDATE,
        /// without truncating the table. Success means at least one row was reported changed
        /// (message 7); otherwise message 8 or an exception message is returned.
        /// </summary>
        [HttpPost]
        public string updateTraceConfig()
        {
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            // Positions map to the columns set below: traceon, Trace1AxisName, Trace2AxisName,
            // Trace2Speed and UpdateFlag. The form names for the two axis columns end in Options
            // rather than Name.
            string[] postNameList = {
                "traceon", "trace1AxisOptions", "trace2AxisOptions", "trace2Speed", "updateFlag"
            };

            StringBuilder sb = new StringBuilder();
            //解析数据个数
            int cuCount = int.Parse(HttpContext.Request.Form["cuCount"].ToString());
            int i, j;

            //创建二维数组
            string[,] postTrace = new string[cuCount, 5];

            // Field names carry the 1-based device number, for example traceon1 and
            // trace1AxisOptions1.
            for (i = 0; i < cuCount; i++)
            {
                for (j = 0; j < postNameList.Length; j++)
                {
                    string endStr = postNameList[j] + (i + 1).ToString();
                    postTrace[i, j] = (string)HttpContext.Request.Form[endStr];
                }
            }

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myUpdateTraceConn = new MySqlConnection(connectionString);
            //开始保存
            try
            {
                // Builds, for cuCount 2, "UPDATE inverterconfig SET traceon=CASE ID WHEN 1 THEN
                // @p0 WHEN 2 THEN @p1 END, Trace1AxisName=CASE ID WHEN 1 THEN @p2 …", ending at
                // @p9. With no WHERE clause, rows with an ID above cuCount get NULL in all five
                // columns.
                StringBuilder bulider = new StringBuilder();
                List<string> paras = new List<string>();
                bulider.Append("UPDATE inverterconfig SET traceon=CASE ID ");
                for (int i1 = 0; i1 < cuCount; i1++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i1 + 1), addPara(paras, postTrace[i1, 0]))
                    );
                }
                bulider.Append("END, Trace1AxisName=CASE ID ");
                for (int i1 = 0; i1 < cuCount; i1++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i1 + 1), addPara(paras, postTrace[i1, 1]))
                    );
                }
                bulider.Append("END, Trace2AxisName=CASE ID ");
                for (int i1 = 0; i1 < cuCount; i1++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i1 + 1), addPara(paras, postTrace[i1, 2]))
                    );
                }
                bulider.Append("END, Trace2Speed=CASE ID ");
                for (int i1 = 0; i1 < cuCount; i1++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i1 + 1), addPara(paras, postTrace[i1, 3]))
                    );
                }
                bulider.Append("END, UpdateFlag=CASE ID ");
                for (int i1 = 0; i1 < cuCount; i1++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i1 + 1), addPara(paras, postTrace[i1, 4]))
                    );
                }
                bulider.Append("END");

                string sqlText = bulider.ToString();

                myUpdateTraceConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateTraceConn);
                setParas(myCommand, paras);
                int rows = myCommand.ExecuteNonQuery();

                myUpdateTraceConn.Close();
                myCommand.Dispose();

                // Success is judged by a nonzero affected count for the whole statement, not per
                // row.
                if (rows > 0)
                {
                    sb.Append(nameArr.titles[7, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[8, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();

        }


        /// <summary>
        /// Returns inverterconfig rows as a JSON array, each object extended with bus_number and
        /// device_12 from the asset row in the same position under the _cap connection. The
        /// response is "no Data" when inverterconfig is empty and "no Data_cap" when asset is.
        /// </summary>
        [HttpGet]
        public string loadConfig()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM inverterconfig ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int colInverter = ds.Tables[0].Columns.Count;
                int rowInverter = ds.Tables[0].Rows.Count;
                if (rowInverter <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    string connectionString_cap = WebConStr.GetConnStr_cap();
                    MySqlConnection myLoadConn_cap = new MySqlConnection(connectionString_cap);
                    // Rows are paired by position, not by key: the i-th inverterconfig row by ID
                    // meets the i-th asset row by number. If asset has fewer rows, the index
                    // lookup in Join2TableToJson throws and the exception message becomes the
                    // response.
                    string sqlText1 = "SELECT bus_number, device_12 FROM asset ORDER BY number";

                    myLoadConn_cap.Open();
                    MySqlDataAdapter da1 = new MySqlDataAdapter(sqlText1, myLoadConn_cap);
                    DataSet ds1 = new DataSet();
                    da1.Fill(ds1);
                    myLoadConn_cap.Close();

                    int col = ds1.Tables[0].Columns.Count;
                    int row = ds1.Tables[0].Rows.Count;
                    if (row <= 0)
                    {
                        sb.Append("no Data_cap");
                    }
                    else
                    {
                        sb.Append(Join2TableToJson(ds.Tables[0], ds1.Tables[0]));
                    }
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a JSON object with four status strings: licenseStatus and licenseDays from
        /// licensekey, configStatus from inverterconfig, and dataStatus from CheckAppRunning. The
        /// sorted dictionary serialises the keys in the order configStatus, dataStatus,
        /// licenseDays, licenseStatus.
        /// </summary>
        [HttpGet]
        public string loadSystemStatus()
        {
            string str1, str2, str3, str4;

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM licensekey LIMIT 1";

            //读授权情况
            try
            {
                // Columns are read by position. The third column must equal "1" for a licensed
                // status, and only then is the fourth column returned as licenseDays; an empty
                // table or any other value gives "0" for both.
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int rowInverter = ds.Tables[0].Rows.Count;
                if (rowInverter <= 0)
                {
                    str1 = "0";
                    str2 = "0";
                }
                else
                {
                    if (ds.Tables[0].Rows[0][2].ToString() == "1")
                    {
                        str1 = "1";
                        str2 = ds.Tables[0].Rows[0][3].ToString();
                    }
                    else
                    {
                        str1 = "0";
                        str2 = "0";
                    }
                }
            }
            catch (Exception e)
            {
                // On failure licenseStatus carries the exception text instead of "0" or "1", so
                // the page must accept a non-numeric value there.
                str1 = e.Message;
                str2 = "0";
            }


            //读Config表情况
            sqlText = "SELECT * FROM inverterconfig";
            // configStatus is "1" when inverterconfig holds at least one row and "0" when it is
            // empty; an exception puts its message there instead.
            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int rowInverter = ds.Tables[0].Rows.Count;
                if (rowInverter <= 0)
                {
                    str3 = "0";
                }
                else
                {
                    str3 = "1";
                }
            }
            catch (Exception e)
            {
                str3 = e.Message;
            }


            //判断APP是否运行
            str4 = CheckAppRunning();
            // CheckAppRunning waits about one second in total, so this action takes at least that
            // long to answer.
            SortedDictionary<string, string> sd = new SortedDictionary<string, string>();
            sd.Add("licenseStatus", str1);
            sd.Add("licenseDays", str2);
            sd.Add("configStatus", str3);
            sd.Add("dataStatus", str4);

            string JsonStr = JsonConvert.SerializeObject(sd);
            return JsonStr;
        }

        /// <summary>
        /// Returns the dataon value of the first inverterconfig row as text, or "false" when the
        /// table is empty. Index 17 is the column filled from dataon by updateConfig's column-order
        /// insert.
        /// </summary>
        [HttpGet]
        public string loadDataonStatus()
        {
            string str = "false";
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM inverterconfig";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int rowInverter = ds.Tables[0].Rows.Count;
                if (rowInverter <= 0)
                {
                    str = "false";
                }
                else
                {
                    str = ds.Tables[0].Rows[0][17].ToString();
                }
            }
            catch (Exception e)
            {
                str = e.Message;
            }

            return str;
        }

        /// <summary>
        /// Writes the posted dataon text to inverterconfig row ID 1 only, and answers with a start
        /// or stop phrase followed by a sent or failed suffix. For sysLan 1 and dataon "true" with
        /// one row changed, the reply is "Start data collection : command sent successfully!".
        /// </summary>
        [HttpPost]
        public string updateDataon()
        {
            StringBuilder sb = new StringBuilder();
            int rows;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string startFlag = HttpContext.Request.Form["dataon"].ToString();

            // Only the exact text "true" selects the start phrase; anything else, including
            // "True", selects the stop phrase, while the raw text is still stored.
            string str1 = (startFlag == "true") ? nameArr.titles[9, sysLan] : nameArr.titles[10, sysLan];

            string connectionString = WebConStr.GetConnStr();
            string sqlText = "UPDATE inverterconfig SET dataon=@dataon WHERE ID=1";
            MySqlConnection myUpdateDTConn = new MySqlConnection(connectionString);
            try
            {
                myUpdateDTConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateDTConn);
                myCommand.Parameters.AddWithValue("@dataon", startFlag);
                rows = myCommand.ExecuteNonQuery();

                myUpdateDTConn.Close();
                myCommand.Dispose();

                if (rows <= 0)
                {
                    sb.Append(str1 + nameArr.titles[11, sysLan]);
                }
                else
                {
                    sb.Append(str1 + nameArr.titles[12, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the whole protocolpost table, ordered by ID, as a JSON array of string-valued
        /// objects, or "no Data" when it is empty.
        /// </summary>
        [HttpGet]
        public string loadProtocolData()
        {
            string protocol = HttpContext.Request.Query["protocolName"].ToString();

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string strName = "protocolpost";
            string sqlText = "SELECT * FROM " + strName + " ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the whole protocoloptions table, ordered by ID, as JSON in the same shape as
        /// loadProtocolData, or "no Data" when it is empty.
        /// </summary>
        [HttpGet]
        public string loadProtocolOptions()
        {
            string protocol = HttpContext.Request.Query["protocolName"].ToString();

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string strName = "protocoloptions";
            string sqlText = "SELECT * FROM " + strName + " ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Saves one protocol's options and the variable list. Steps run in order: optionally clear
        /// isactive on every protocol, update the named protocol's row, then rewrite protocolpost
        /// names and flags with one CASE UPDATE. Only if every step succeeded is UpdateFlag set to
        /// '1' on inverterconfig row 1. Messages from all steps are concatenated in that order.
        /// </summary>
        [HttpPost]
        public string updateProtocolData()
        {
            bool success = true;
            StringBuilder sb = new StringBuilder();
            int rows;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            int i, j;
            // paraTotal must be between 0 and 10: the array below has exactly ten slots, one per
            // parameterN column.
            int paraTotal = int.Parse(HttpContext.Request.Form["paraTotal"].ToString());

            string protocol = HttpContext.Request.Form["select-protocol"].ToString();
            string isactive = HttpContext.Request.Form["isActiveProtocol0"].ToString();
            string input_cycle = HttpContext.Request.Form["input-cycle"].ToString();
            string cycleUnit = HttpContext.Request.Form["select-cycleUnit"].ToString();

            string[] input_paraList = new string[10];
            // The cycle is stored as the number and unit joined with no separator, so "5" and "s"
            // become "5s".
            string input_cycleAll = input_cycle + cycleUnit;

            for (i = 0; i < paraTotal; i++)
            {
                string postStr = "input-para" + (i + 1).ToString();
                input_paraList[i] = HttpContext.Request.Form[postStr].ToString();
            }
            // Slots beyond paraTotal are set to empty strings so the matching parameterN columns
            // are cleared rather than keeping older values.
            for (i = paraTotal; i < 10; i++)
            {
                input_paraList[i] = "";
            }

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myUpdateDTConn = new MySqlConnection(connectionString);

            //活动协议
            if (isactive == "1")
            {
                // When the posted protocol is marked active, every protocol is first set inactive,
                // so after the next statement only the posted one carries isactive '1'. A zero
                // count here is reported as message 13.
                string sqlText = "UPDATE protocoloptions SET isactive='0'";
                try
                {
                    myUpdateDTConn.Open();
                    MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateDTConn);
                    rows = myCommand.ExecuteNonQuery();

                    myUpdateDTConn.Close();
                    myCommand.Dispose();

                    if (rows <= 0)
                    {
                        sb.Append(nameArr.titles[13, sysLan]);
                        success = false;
                    }
                }
                catch (Exception except)
                {
                    string strCatch = except.Message;
                    sb.Append(strCatch);
                    success = false;
                }

            }

            // The addPara calls run left to right as the string is built, so isactive is @p0,
            // cycle @p1, parameter1 to parameter10 are @p2 to @p11, and the protocol name in WHERE
            // is @p12.
            List<string> optionParas = new List<string>();
            string sqlText2 = "UPDATE protocoloptions SET isactive= " + addPara(optionParas, isactive) + ", cycle=" + addPara(optionParas, input_cycleAll) + ", parameter1= " + addPara(optionParas, input_paraList[0]) + ", parameter2= " + addPara(optionParas, input_paraList[1]) +
                              ", parameter3= " + addPara(optionParas, input_paraList[2]) + ", parameter4= " + addPara(optionParas, input_paraList[3]) + ", parameter5= " + addPara(optionParas, input_paraList[4]) +
                              ", parameter6= " + addPara(optionParas, input_paraList[5]) + ", parameter7= " + addPara(optionParas, input_paraList[6]) + ", parameter8= " + addPara(optionParas, input_paraList[7]) +
                              ", parameter9= " + addPara(optionParas, input_paraList[8]) + ", parameter10= " + addPara(optionParas, input_paraList[9]) + " WHERE protocol = " + addPara(optionParas, protocol);
            try
            {
                myUpdateDTConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText2, myUpdateDTConn);
                setParas(myCommand, optionParas);
                rows = myCommand.ExecuteNonQuery();

                myUpdateDTConn.Close();
                myCommand.Dispose();

                // Message 14 ends in a line break tag so the next appended message starts on a new
                // line in the page.
                if (rows > 0)
                {
                    sb.Append(nameArr.titles[14, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[13, sysLan]);
                    success = false;
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
                success = false;
            }

            //更新协议点表
            string[] postNameList = { "variableName", "variableCheck" };
            // Variable fields are numbered from 0 (variableName0, variableCheck0) while the CASE
            // branches below use ID i + 1, so variableName0 updates the protocolpost row with ID
            // 1.
            int recordTotal = int.Parse(HttpContext.Request.Form["recordTotal"].ToString());
            //创建二维数组
            string[,] posttableAll = new string[recordTotal, 2];

            for (i = 0; i < recordTotal; i++)
            {
                for (j = 0; j < 2; j++)
                {
                    string endStr = postNameList[j] + i.ToString();
                    posttableAll[i, j] = (string)HttpContext.Request.Form[endStr];
                }
            }

            try
            {
                StringBuilder bulider = new StringBuilder();
                List<string> postParas = new List<string>();
                // With no WHERE clause, protocolpost rows whose ID exceeds recordTotal receive
                // NULL for variablename and isactive.
                bulider.Append("UPDATE protocolpost SET variablename=CASE ID ");
                for (i = 0; i < recordTotal; i++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(postParas, posttableAll[i, 0]))
                    );
                }
                bulider.Append("END, isactive=CASE ID ");
                for (i = 0; i < recordTotal; i++)
                {
                    bulider.Append(
                        string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(postParas, posttableAll[i, 1]))
                    );
                }
                bulider.Append("END");

                string sqlText = bulider.ToString();

                myUpdateDTConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateDTConn);
                setParas(myCommand, postParas);
                rows = myCommand.ExecuteNonQuery();

                myUpdateDTConn.Close();
                myCommand.Dispose();

                if (rows > 0)
                {
                    sb.Append(nameArr.titles[15, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[16, sysLan]);
                    success = false;
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
                success = false;
            }

            //更新UpdateFlag
            if (success == true)
            {
                // Reached only when every earlier step left success true. A failed or zero-count
                // flag update appends message 13 but does not change the rest of the response.
                string sqlText = "UPDATE inverterconfig SET UpdateFlag='1' WHERE ID='1'";
                try
                {
                    myUpdateDTConn.Open();
                    MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateDTConn);
                    rows = myCommand.ExecuteNonQuery();

                    myUpdateDTConn.Close();
                    myCommand.Dispose();

                    if (rows <= 0)
                    {
                        sb.Append(nameArr.titles[13, sysLan]);
                    }
                }
                catch (Exception except)
                {
                    string strCatch = except.Message;
                    sb.Append(strCatch);
                }
            }

            return sb.ToString();

        }

        //查询APP是否运行
        private string CheckAppRunning()
        {
            // Reports whether data is still being written by reading the newest Id of the current
            // month's realdata table three times, 500 ms apart. "0" means all three readings
            // matched, including three "no Data" readings on an empty table. "1" means the Id
            // changed between readings, and any exception, such as a missing month table, returns
            // its message.
            string returnStr;

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);

            string sqlText = "";
            string yearMonth = currentYearMonth();
            // The table name is "realdata" followed by the year_month text from currentYearMonth,
            // so the check always looks at the table for the server's current local month.
            sqlText = "SELECT Id FROM realdata" + yearMonth + " ORDER BY Id DESC LIMIT 1";

            string Time1 = "";
            string Time2 = "";
            string Time3 = "";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da1 = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds1 = new DataSet();
                da1.Fill(ds1);
                myLoadConn.Close();

                int row = ds1.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    Time1 = "no Data";
                }
                else
                {
                    Time1 = ds1.Tables[0].Rows[0][0].ToString();
                }

                // The pause between samples gives a running collector time to insert a row; a
                // collector that writes less often than every half second can appear stopped.
                delay_ms(500);

                myLoadConn.Open();
                MySqlDataAdapter da2 = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds2 = new DataSet();
                da2.Fill(ds2);
                myLoadConn.Close();

                int row2 = ds2.Tables[0].Rows.Count;
                if (row2 <= 0)
                {
                    Time2 = "no Data";
                }
                else
                {
                    Time2 = ds2.Tables[0].Rows[0][0].ToString();
                }

                delay_ms(500);

                myLoadConn.Open();
                MySqlDataAdapter da3 = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds3 = new DataSet();
                da3.Fill(ds3);
                myLoadConn.Close();

                int row3 = ds3.Tables[0].Rows.Count;
                if (row3 <= 0)
                {
                    Time3 = "no Data";
                }
                else
                {
                    Time3 = ds3.Tables[0].Rows[0][0].ToString();
                }

                // All three samples must be equal for "0"; any change at all, even one that
                // repeats a value, yields "1".
                if (Time1 == Time2 && Time2 == Time3)
                {
                    returnStr = "0";
                }
                else
                {
                    returnStr = "1";
                }
            }
            catch (Exception e)
            {
                string strCatch = e.Message;
                returnStr = strCatch;
            }

            return returnStr;

        }


        /// <summary>
        /// Returns the rows of the asset table reached through the _DT connection as JSON. The
        /// first two columns are replaced by positions in inverterconfig: the 1-based row whose
        /// first column equals the asset row's first column, and the 1-based inverter column (1 to
        /// 6) whose name equals its second column. For example, a match with the third inverter
        /// name of the second inverterconfig row becomes "2" and "3", and no match gives "0" and
        /// "0".
        /// </summary>
        [HttpGet]
        public string loadDTconfig()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称 FROM inverterconfig ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int i, j, k;
                int colInverter = ds.Tables[0].Columns.Count;
                int rowInverter = ds.Tables[0].Rows.Count;
                if (rowInverter <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    string connectionString_DT = WebConStr.GetConnStr_DT();
                    MySqlConnection myLoadConn_DT = new MySqlConnection(connectionString_DT);
                    string sqlText1 = "SELECT 产线名称,设备名称,模块IP,通道1名称,通道2名称,通道3名称,通道4名称,电机型号,电机序列号,机械类型 FROM asset ORDER BY Id";

                    myLoadConn_DT.Open();
                    MySqlDataAdapter da1 = new MySqlDataAdapter(sqlText1, myLoadConn_DT);
                    DataSet ds1 = new DataSet();
                    da1.Fill(ds1);
                    myLoadConn_DT.Close();

                    int col = ds1.Tables[0].Columns.Count;
                    int row = ds1.Tables[0].Rows.Count;
                    if (row <= 0)
                    {
                        sb.Append("no Data");
                    }
                    else
                    {
                        for (i = 0; i < row; i++)
                        {
                            int indexCU = 0, indexAxis = 0;
                            // The scan stops at the first inverterconfig row where both the line
                            // and the inverter name match. If names match on some rows but no
                            // inverter does, indexCU keeps the last such row and indexAxis stays
                            // 0.
                            for (j = 0; j < rowInverter; j++)
                            {
                                if (ds1.Tables[0].Rows[i][0].ToString() == ds.Tables[0].Rows[j][0].ToString())
                                {
                                    indexCU = j + 1;
                                    for (k = 1; k <= 6; k++)
                                    {
                                        if (ds1.Tables[0].Rows[i][1].ToString() == ds.Tables[0].Rows[j][k].ToString())
                                        {
                                            indexAxis = k;
                                            break;
                                        }
                                    }
                                    if (indexAxis != 0)
                                    {
                                        break;
                                    }
                                }

                            }
                            // The looked-up indices overwrite the name cells in the filled table
                            // itself, and ToJson then serialises those values.
                            ds1.Tables[0].Rows[i][0] = indexCU.ToString();
                            ds1.Tables[0].Rows[i][1] = indexAxis.ToString();
                        }

                        sb.Append(ToJson(ds1.Tables[0]));
                    }

                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        //毫秒延时函数
        private void delay_ms(int ms)
        {
            // Waits by repeatedly reading DateTime.Now until more than ms milliseconds have
            // passed. It does not sleep, so the calling request thread stays busy for the whole
            // wait, and a change of the system clock shortens or lengthens it.
            DateTime a = DateTime.Now;
            TimeSpan b;
            do
            {
                b = DateTime.Now - a;
            }
            while (b.TotalMilliseconds <= ms);
        }

        //转成Json
        string ToJson(DataTable dt)
        {
            // Produces a JSON array with one object per row, keyed by column name, with every
            // value turned into a string. A database NULL therefore appears as "" and numbers as
            // their text, for example [{"ID":"1","name":"a"}].
            ArrayList arrayList = new ArrayList();
            foreach (DataRow dataRow in dt.Rows)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (DataColumn dataColumn in dt.Columns)
                {
                    dictionary.Add(dataColumn.ColumnName, dataRow[dataColumn.ColumnName].ToString());
                }
                arrayList.Add(dictionary);
            }
            return JsonConvert.SerializeObject(arrayList);

        }

        //添加表数据至Json
        string Join2TableToJson(DataTable dt1, DataTable dt2)
        {
            // Merges two tables row by row by position into one JSON array of string-valued
            // objects. The second table must have at least as many rows as the first, and a column
            // name present in both makes Dictionary.Add throw an ArgumentException.
            ArrayList arrayList = new ArrayList();

            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();

                for (int j = 0; j < dt1.Columns.Count; j++)
                {
                    dictionary.Add(dt1.Columns[j].ColumnName, dt1.Rows[i][j].ToString());
                }
                for (int j = 0; j < dt2.Columns.Count; j++)
                {
                    dictionary.Add(dt2.Columns[j].ColumnName, dt2.Rows[i][j].ToString());
                }
                arrayList.Add(dictionary);
            }
            return JsonConvert.SerializeObject(arrayList);
        }

        //SQL参数占位
        string addPara(List<string> paras, string value)
        {
            // Stores the value (null becomes "") and returns the placeholder for its position, so
            // the first call on a new list returns "@p0" and the third "@p2". The list passed here
            // must be the one later given to setParas for the same command.
            paras.Add(value ?? "");
            return "@p" + (paras.Count - 1).ToString();
        }

        /// <summary>
        /// Binds every collected value as a string parameter named after its list index, matching
        /// the placeholders that addPara returned while the SQL was built.
        /// </summary>
        void setParas(MySqlCommand cmd, List<string> paras)
        {
            for (int p = 0; p < paras.Count; p++)
            {
                cmd.Parameters.AddWithValue("@p" + p.ToString(), paras[p]);
            }
        }


        /// <summary>
        /// Lists every non-empty inverter and rectifier name with its device name, then appends one
        /// final object mapping CU1, CU2 and onward to each row's control unit name. Columns 1 up
        /// to col - 2 are scanned, so the six inverter columns and 整流单元名称 produce entries, while
        /// the last column feeds only the CU object.
        /// </summary>
        [HttpGet]
        public string loadUserDataOnload()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称,整流单元名称,控制单元名称 FROM inverterconfig ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int i, j;
                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                string[] cuName = new string[row];
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    ArrayList arrayList = new ArrayList();

                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    for (i = 0; i < row; i++)
                    {
                        for (j = 1; j < col - 1; j++)
                        {
                            string Axis = ds.Tables[0].Rows[i][j].ToString();
                            // Both an empty cell (including a database NULL, which ToString turns
                            // into "") and the literal text "null" are skipped.
                            if (Axis != "" && Axis != "null")
                            {
                                Dictionary<string, object> dict1 = new Dictionary<string, object>();
                                dict1.Add("设备名称", ds.Tables[0].Rows[i][0].ToString());
                                dict1.Add("变频器名称", Axis);
                                arrayList.Add(dict1);
                            }

                        }
                        // CU keys use the 1-based position of the row in ID order, not the row's
                        // ID value.
                        string CU = ds.Tables[0].Rows[i][col - 1].ToString();
                        dict.Add("CU" + (i + 1).ToString(), CU);
                    }
                    arrayList.Add(dict);
                    sb.Append(JsonConvert.SerializeObject(arrayList));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the whole userdataconfig table, ordered by ID, as JSON, or "no Data" when it is
        /// empty.
        /// </summary>
        [HttpGet]
        public string loadUserDataConfig()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM userdataconfig ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));

                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }


            return sb.ToString();
        }

        /// <summary>
        /// Replaces all user-defined parameter rows. A paraTotal of 0 only truncates the table and
        /// answers message 17 when the truncate reports zero rows, or 18 otherwise. Otherwise, 11
        /// values per row are taken in form order through getParaList, the table is truncated and
        /// refilled in one INSERT, and UpdateFlag is set on inverterconfig row 1, with messages 17,
        /// 19, 20 or 21 describing where it stopped.
        /// </summary>
        [HttpPost]
        public string updateUserDefinedConfig()
        {
            int rows;
            string[,] userdefined;
            int rowNumber = int.Parse(HttpContext.Request.Form["paraTotal"].ToString());
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            int i, j;

            //清空配置表
            if (rowNumber == 0)
            {
                string connectionString = WebConStr.GetConnStr();
                string sqlText = "TRUNCATE TABLE userdataconfig";
                MySqlConnection myDelete2Conn = new MySqlConnection(connectionString);
                try
                {
                    myDelete2Conn.Open();
                    MySqlCommand myCommand2 = new MySqlCommand(sqlText, myDelete2Conn);
                    rows = myCommand2.ExecuteNonQuery();

                    myDelete2Conn.Close();
                    myCommand2.Dispose();

                    if (rows == 0)
                    {
                        return nameArr.titles[17, sysLan];
                    }
                    else
                    {
                        return nameArr.titles[18, sysLan];
                    }
                }
                catch (Exception except)
                {
                    string strCatch = except.Message;
                    return strCatch;
                }
            }
            else
            {
                userdefined = new string[rowNumber, 11];
                // Values are picked by position in the form, not by name, so the page must post
                // the rowNumber × 11 values in row order inside the range getParaList reads.
                string[] userdefinedList = getParaList(HttpContext.Request.Form);

                //把所有参数读入到二维数组
                for (i = 0; i < rowNumber; i++)
                {
                    for (j = 0; j < 11; j++)
                    {
                        // Row-major flattening: row 2, column 3 comes from entry 2 × 11 + 3 = 25
                        // of the list.
                        int index = i * 11 + j;
                        userdefined[i, j] = userdefinedList[index];
                    }
                }

                StringBuilder sb = new StringBuilder();
                string connectionString = WebConStr.GetConnStr();

                //更新自定义配置表
                string sqlText = "TRUNCATE TABLE userdataconfig";
                MySqlConnection myUpdateConn = new MySqlConnection(connectionString);

                try
                {
                    myUpdateConn.Open();
                    MySqlCommand myCommand = new MySqlCommand(sqlText, myUpdateConn);
                    int rows1 = myCommand.ExecuteNonQuery();

                    myUpdateConn.Close();
                    myCommand.Dispose();

                    if (rows1 == 0)
                    {
                        var bulider = new StringBuilder();
                        List<string> paras = new List<string>();
                        bulider.Append("INSERT INTO userdataconfig VALUES ");
                        for (i = 0; i < rowNumber; i++)
                        {
                            // The leading null fills the table's first column, followed by the
                            // eleven posted values of the row.
                            bulider.Append("(null,");
                            for (j = 0; j < 11; j++)
                            {
                                bulider.Append(addPara(paras, userdefined[i, j]));
                                if (j != 10)
                                {
                                    bulider.Append(',');
                                }
                            }
                            bulider.Append(")");

                            if (i != rowNumber - 1)
                            {
                                bulider.Append(", ");
                            }
                        }

                        sqlText = bulider.ToString();

                        myUpdateConn.Open();
                        MySqlCommand myCommand2 = new MySqlCommand(sqlText, myUpdateConn);
                        setParas(myCommand2, paras);
                        rows1 = myCommand2.ExecuteNonQuery();

                        myUpdateConn.Close();
                        myCommand2.Dispose();

                        if (rows1 > 0)
                        {
                            //更新UpdateFlag
                            string sqlText1 = "UPDATE inverterconfig SET UpdateFlag='1' WHERE ID=1";

                            // The flag update runs only after the insert reported rows; it targets
                            // inverterconfig row ID 1 only.
                            myUpdateConn.Open();
                            MySqlCommand myCommand1 = new MySqlCommand(sqlText1, myUpdateConn);
                            int rows2 = myCommand1.ExecuteNonQuery();

                            myUpdateConn.Close();
                            myCommand1.Dispose();

                            if (rows2 > 0)
                            {
                                sb.Append(nameArr.titles[17, sysLan]);
                            }
                            else
                            {
                                sb.Append(nameArr.titles[19, sysLan]);
                            }

                        }
                        else
                        {
                            sb.Append(nameArr.titles[20, sysLan]);
                        }
                    }
                    else
                    {
                        sb.Append(nameArr.titles[21, sysLan]);
                    }
                }
                catch (Exception except)
                {
                    string strCatch = except.Message;
                    sb.Append(strCatch);
                }

                return sb.ToString();
            }
        }

        //参数列表
        string[] getParaList(IFormCollection form)
        {
            // Returns form values by position: it skips the first posted field and takes the next
            // form.Count - 3 values, leaving out the last two fields. With 25 posted fields it
            // returns the values of fields 2 to 23. Fewer than three fields makes the array size
            // negative, which throws.
            int countValue = form.Count - 3;

            int i = 0;
            string[] userdefinedList = new string[countValue];
            foreach (var item in form)
            {
                if (i == 0)
                {
                    i++;
                }
                else
                {
                    userdefinedList[i - 1] = (string)item.Value;
                    i++;
                    // The loop stops once the last slot has been filled, so fields after it are
                    // never read.
                    if (i == countValue + 1)
                    {
                        break;
                    }
                }
            }

            return userdefinedList;
        }

        /// <summary>
        /// Lists each non-empty inverter name across the six inverter columns together with its
        /// device name, as a flat JSON array for threshold entry. Unlike loadUserDataOnload, it
        /// adds no rectifier or control unit entries.
        /// </summary>
        [HttpGet]
        public string loadThresholdOnload()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称 FROM inverterconfig ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int i, j;
                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                string[] cuName = new string[row];
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    ArrayList arrayList = new ArrayList();


                    for (i = 0; i < row; i++)
                    {
                        for (j = 1; j < col; j++)
                        {
                            string Axis = ds.Tables[0].Rows[i][j].ToString();
                            if (Axis != "" && Axis != "null")
                            {
                                Dictionary<string, object> dict1 = new Dictionary<string, object>();
                                dict1.Add("设备名称", ds.Tables[0].Rows[i][0].ToString());
                                dict1.Add("变频器名称", Axis);
                                arrayList.Add(dict1);
                            }

                        }

                    }



                    sb.Append(JsonConvert.SerializeObject(arrayList));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the whole monitoringthreshold table, ordered by ID, as JSON, or "no Data" when
        /// it is empty.
        /// </summary>
        [HttpGet]
        public string loadThresholdValue()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM monitoringthreshold ORDER BY ID";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));

                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }


            return sb.ToString();
        }

        /// <summary>
        /// Replaces every limit threshold row with trCount posted rows of four values, taken by
        /// form position through getParaList. The first value of each row holds a unit and axis
        /// joined by ':'; the other three are stored as they are. The table is truncated and
        /// refilled with one INSERT that also records today's date, answering message 22, 23 or 21.
        /// </summary>
        [HttpPost]
        public string updateThreshold()
        {
            int i, j, index;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            int trCount = int.Parse(HttpContext.Request.Form["trCount"].ToString());
            string[,] thresholdvalues = new string[trCount, 4];
            string[] userdefinedList = getParaList(HttpContext.Request.Form);

            //把所有参数读入到二维数组
            for (i = 0; i < trCount; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    index = i * 4 + j;
                    // Row-major flattening with four values per row: row 1, value 2 is list entry
                    // 1 × 4 + 2 = 6.
                    thresholdvalues[i, j] = userdefinedList[index];
                }
            }

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();

            //更新超限阈值表
            string sqlText = "TRUNCATE TABLE monitoringthreshold";
            // The truncate must report zero rows for the insert to run; any other count answers
            // message 21 without inserting.
            MySqlConnection myUserDefineConn = new MySqlConnection(connectionString);

            try
            {
                myUserDefineConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myUserDefineConn);
                int rows1 = myCommand.ExecuteNonQuery();

                myUserDefineConn.Close();
                myCommand.Dispose();

                if (rows1 == 0)
                {
                    var bulider = new StringBuilder();
                    List<string> paras = new List<string>();
                    bulider.Append("INSERT INTO monitoringthreshold VALUES ");

                    for (i = 0; i < trCount; i++)
                    {
                        // "CU1:Axis2" splits into CU1 and Axis2; extra ':' parts are ignored, and
                        // a value with no ':' makes index 1 throw, which the catch reports.
                        var cuName = thresholdvalues[i, 0].Split(':')[0];
                        var axisName = thresholdvalues[i, 0].Split(':')[1];
                        // In a custom format the '/' is replaced by the current culture's date
                        // separator, so the stored text depends on the server's culture settings.
                        var readTime = DateTime.Now.ToString("yyyy/MM/dd");
                        // Each tuple begins with null for the first column, then the unit name,
                        // axis name and date, followed by the three threshold values.
                        bulider.Append("(null," + addPara(paras, cuName) + "," + addPara(paras, axisName) + "," + addPara(paras, readTime) + ",");
                        for (j = 1; j < 4; j++)
                        {
                            bulider.Append(addPara(paras, thresholdvalues[i, j]));
                            if (j != 3)
                            {
                                bulider.Append(',');
                            }
                        }
                        bulider.Append(")");

                        if (i != trCount - 1)
                        {
                            bulider.Append(", ");
                        }
                    }

                    sqlText = bulider.ToString();

                    myUserDefineConn.Open();
                    MySqlCommand myCommand1 = new MySqlCommand(sqlText, myUserDefineConn);
                    setParas(myCommand1, paras);
                    int rows2 = myCommand1.ExecuteNonQuery();

                    myUserDefineConn.Close();
                    myCommand1.Dispose();

                    if (rows2 > 0)
                    {
                        sb.Append(nameArr.titles[22, sysLan]);
                    }
                    else
                    {
                        sb.Append(nameArr.titles[23, sysLan]);
                    }

                }
                else
                {
                    sb.Append(nameArr.titles[21, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gives the local year and month as "yyyy_MM", used by CheckAppRunning as the suffix of
        /// the month's realdata table name.
        /// </summary>
        private string currentYearMonth()
        {
            DateTime dt = DateTime.Now;
            return dt.ToString("yyyy_MM");
        }

        /// <summary>
        /// Returns the configvalue of the lowest-ID systemconfig row named languageoption as plain
        /// text, or "no Data" when none exists.
        /// </summary>
        [HttpGet]
        public string loadLanguageOnload()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT configvalue FROM systemconfig WHERE configname='languageoption' ORDER BY ID LIMIT 1";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ds.Tables[0].Rows[0][0].ToString());
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        [HttpPost]
        public string updateLanguage()
        {
            string systemLanguage = HttpContext.Request.Form["systemLanguage"].ToString();
            // The message language comes from the field sysLanInt here rather than sysLan, while
            // the stored value comes from systemLanguage.
            int sysLan = int.Parse(HttpContext.Request.Form["sysLanInt"].ToString());

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            // Every row named languageoption is updated; success (message 24) only needs at least
            // one row reported changed.
            string sqlText = "UPDATE systemconfig SET configvalue=@language WHERE configname='languageoption'";

            try
            {
                myLoadConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myLoadConn);
                myCommand.Parameters.AddWithValue("@language", systemLanguage);
                int rows = myCommand.ExecuteNonQuery();

                myLoadConn.Close();
                myCommand.Dispose();

                if (rows > 0)
                {
                    sb.Append(nameArr.titles[24, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[25, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        //读取DT授权个数、关键字和授权时间
        [HttpGet]
        public string readLicenseNumber()
        {
            // Answers "units;keytype;licensetype" from licensekey row id 1, or "0;0" when that row
            // is missing. A numeric CUnumber is echoed, "A" becomes 10 and any other text 0, so
            // CUnumber "4" with two other fields gives "4;" followed by them separated by ';'.
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT CUnumber,keytype,licensetype FROM licensekey WHERE id='1'";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("0;0");
                }
                else
                {
                    int n;
                    string CUStr = ds.Tables[0].Rows[0][0].ToString();
                    // TryParse accepts an optional sign and surrounding whitespace, so " 4" is
                    // echoed as "4".
                    bool isNumber = int.TryParse(CUStr, out n);
                    if (isNumber == false)
                    {
                        if (CUStr == "A")
                        {
                            sb.Append("10;");
                        }
                        else
                        {
                            sb.Append("0;");
                        }
                    }
                    else
                    {
                        sb.Append(n.ToString()).Append(";");
                    }
                    sb.Append(ds.Tables[0].Rows[0][1].ToString()).Append(";");
                    sb.Append(ds.Tables[0].Rows[0][2].ToString());
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }


        [HttpPost]
        public string sendCaseId()
        {
            // A comma-separated list of knowledge numbers; each piece becomes its own parameter
            // without trimming, so "3, 7" binds "3" and " 7".
            string caseId = HttpContext.Request.Form["caseId"].ToString();
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();

            List<string> paras = new List<string>();
            // For "3,7" the placeholders are @p0 and @p1, giving IN (@p0,@p1). An empty caseId
            // still yields one empty-string parameter.
            var values = caseId.Split(',').Select(c => addPara(paras, c)).ToList();

            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT 回答 FROM knowledgepool WHERE 知识编号 in (" + string.Join(",", values) + ")";

            try
            {
                myLoadConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myLoadConn);
                setParas(myCommand, paras);
                // The adapter is built from the command so the bound parameters are used when Fill
                // runs the query.
                MySqlDataAdapter da = new MySqlDataAdapter(myCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    // Only the 回答 column is returned, as a JSON array with one object per matching
                    // row.
                    sb.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        #region 自然语言数据库设置部分

        /// <summary>
        /// Header text for the four selected systemconfig columns, by column position and then by
        /// language index.
        /// </summary>
        static string[,] settingHeaders = new string[,] {
            {"ID", "ID"}, {"名称", "Setting Name"}, {"值", "Setting Value"}, {"描述", "Setting Text"} };

        /// <summary>
        /// Returns systemconfig rows with id above 1 as {"titles": [...], "rows": [[...]]}, with
        /// headers in the language given by sysLan from the request. sysLan must be 0 or 1, and the
        /// query must keep its four columns, because each is matched to a settingHeaders row by
        /// position.
        /// </summary>
        [HttpGet]
        public string loadSettingTable(int sysLan)
        {
            StringBuilder sb = new StringBuilder();

            string sqlStr = "SELECT id,configname,configvalue,configtext FROM systemconfig WHERE id>1 ORDER BY id";

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionString);

            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlStr, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    int j;
                    int i;
                    //列头,界面显示
                    string[] titles = new string[col];
                    //内容集合
                    string[][] contents = new string[row][];
                    for (j = 0; j < col; j++)
                    {
                        titles[j] = settingHeaders[j, sysLan];
                    }


                    for (i = 0; i < row; i++)
                    {
                        contents[i] = new string[col];
                        //加保护，管理密码不显示
                        if (ds.Tables[0].Rows[i][3].ToString() == "password")
                        {
                            // The value is masked only when the description column equals
                            // "password" exactly; the stored value itself is not changed.
                            ds.Tables[0].Rows[i][2] = "***";
                        }
                        for (j = 0; j < col; j++)
                        {
                            contents[i][j] = ds.Tables[0].Rows[i][j].ToString();
                        }
                    }

                    Dictionary<String, Object> datajson = new Dictionary<String, Object>();
                    datajson.Add("titles", titles);
                    datajson.Add("rows", contents);
                    sb.Append(JsonConvert.SerializeObject(datajson));
                }
            }
            catch (Exception e)
            {
                string Mess = e.Message;
                sb.Append(Mess);
            }

            return sb.ToString();
        }

        [HttpPost]
        public string deleteSetting()
        {
            // Local bilingual messages, indexed like nameArr.titles: row 0 success, row 1 failure,
            // column sysLan.
            string[,] states = new string[,] {{"删除设置项成功！", "The setting is deleted successfully!" },
                {"删除设置项失败！", "Failed to delete the setting!" } };

            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            //获取表的主关键字，id
            String idStr = HttpContext.Request.Form["itemID"].ToString();
            // sb is only filled when an exception occurs; the normal path returns a message
            // directly from the try block.
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            string sqlText = "DELETE FROM systemconfig WHERE id=@id";
            MySqlConnection myConn = new MySqlConnection(connectionString);


            try
            {

                myConn.Open();
                MySqlCommand myCommand = new MySqlCommand(sqlText, myConn);
                // The id is bound as the posted text, and the database compares it with the id
                // column.
                myCommand.Parameters.AddWithValue("@id", idStr);
                int rows = myCommand.ExecuteNonQuery();

                myConn.Close();
                myCommand.Dispose();

                //更新信息
                if (rows >= 0)
                {
                    // Any non-negative count returns the success text, so a delete that matched no
                    // row also reports success.
                    return states[0, sysLan];
                }
                else
                {
                    return states[1, sysLan];
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        [HttpPost]
        public string updateSetting()
        {
            // All three fields are written together to the row whose id equals cid; an empty field
            // stores an empty string.
            string settingName = HttpContext.Request.Form["settingName"].ToString();
            string settingValue = HttpContext.Request.Form["settingValue"].ToString();
            string settingText = HttpContext.Request.Form["settingText"].ToString();
            string cid = HttpContext.Request.Form["cid"].ToString();
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            StringBuilder sb = new StringBuilder();

            string sqlText;

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myConn = new MySqlConnection(connectionString);


            try
            {
                sqlText = "UPDATE systemconfig SET configname=@name, configvalue=@value, configtext=@text WHERE id=@id";
                myConn.Open();
                int rows;

                MySqlCommand myCommand = new MySqlCommand(sqlText, myConn);
                myCommand.Parameters.AddWithValue("@name", settingName);
                myCommand.Parameters.AddWithValue("@value", settingValue);
                myCommand.Parameters.AddWithValue("@text", settingText);
                myCommand.Parameters.AddWithValue("@id", cid);
                rows = myCommand.ExecuteNonQuery();

                myConn.Close();
                myCommand.Dispose();

                //更新信息
                if (rows > 0)
                {
                    sb.Append(nameArr.titles[30, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[31, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }


        #endregion


        #region 自动化点检设置部分

        /// <summary>
        /// Returns the whole inspectionconfig table, ordered by id, as JSON, or "no Data" when it
        /// is empty.
        /// </summary>
        [HttpGet]
        public string loadInspectionToSelect()
        {
            StringBuilder sb = new StringBuilder();
            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myLoadConn = new MySqlConnection(connectionString);
            string sqlText = "SELECT * FROM inspectionconfig ORDER BY id";

            try
            {
                myLoadConn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlText, myLoadConn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                myLoadConn.Close();

                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;
                if (row <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rewrites the variablename and isactive columns of inspectionconfig in one CASE UPDATE,
        /// in the same way protocolpost is handled in updateProtocolData. Form fields are numbered
        /// from 0 (inspectionName0, inspectionCheck0) and mapped to ID i + 1.
        /// </summary>
        [HttpPost]
        public string updateInspectionData()
        {
            StringBuilder sb = new StringBuilder();

            int updateRows;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string[] postNameList = { "inspectionName", "inspectionCheck" };
            int recordTotal = int.Parse(HttpContext.Request.Form["recordTotal"].ToString());
            //创建二维数组
            string[,] posttableAll = new string[recordTotal, 2];

            int i, j;
            for (i = 0; i < recordTotal; i++)
            {
                for (j = 0; j < 2; j++)
                {
                    string endStr = postNameList[j] + i.ToString();
                    posttableAll[i, j] = (string)HttpContext.Request.Form[endStr];
                }
            }

            StringBuilder bulider = new StringBuilder();
            List<string> paras = new List<string>();
            // With no WHERE clause, rows whose ID exceeds recordTotal get NULL in both columns,
            // and recordTotal 0 would leave the CASE with no WHEN branch.
            bulider.Append("UPDATE inspectionconfig SET variablename=CASE ID ");
            for (i = 0; i < recordTotal; i++)
            {
                bulider.Append(
                    string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(paras, posttableAll[i, 0]))
                );
            }
            bulider.Append("END, isactive=CASE ID ");
            for (i = 0; i < recordTotal; i++)
            {
                bulider.Append(
                    string.Format("WHEN {0} THEN {1} ", (i + 1), addPara(paras, posttableAll[i, 1]))
                );
            }
            bulider.Append("END");
            // The statement is built before the try block, so only the database steps below report
            // errors as messages; a bad recordTotal throws out of the action.
            string mysqlSentence = bulider.ToString();

            string connectionString = WebConStr.GetConnStr();
            MySqlConnection myConn = new MySqlConnection(connectionString);
            //开始保存
            try
            {
                myConn.Open();
                MySqlCommand myCommand = new MySqlCommand(mysqlSentence, myConn);
                setParas(myCommand, paras);
                updateRows = myCommand.ExecuteNonQuery();

                myConn.Close();
                myCommand.Dispose();

                //更新信息
                if (updateRows > 0)
                {
                    // Message 32 when at least one row was reported changed, otherwise 33.
                    sb.Append(nameArr.titles[32, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[33, sysLan]);
                }
            }
            catch (Exception except)
            {
                string strCatch = except.Message;
                sb.Append(strCatch);
            }

            return sb.ToString();
        }

        #endregion


    }
}
