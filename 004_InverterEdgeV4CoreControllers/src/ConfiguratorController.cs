/*
 * Reads and rewrites configuration tables over HTTP: each action takes form or query values, runs
 * MySQL statements through MySqlConnector, and returns a string. That string holds JSON, a status
 * code, "no Data", or a nameArr.titles message picked by the posted sysLan column. Table
 * replacements run TRUNCATE, take an affected count of 0 as the table emptied, then send one
 * multi-row INSERT built from named parameters. Batch updates use CASE expressions to map form
 * block n, or record n-1, to the row whose ID or number is n. Connections from three WebConStr
 * strings are opened and closed around each statement, and caught exception messages become part
 * of the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Data;
using MySqlConnector;
using System.Text;
using Newtonsoft.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// Each action is reached at Configurator/{method name}, e.g. POST Configurator/updateLicense.
    /// With [ApiController] this attribute route is required, so conventional routes do not reach
    /// these actions.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class ConfiguratorController : Controller
    {
        /// <summary>
        /// Message table indexed as titles[row, sysLan]: the row picks the message and the column
        /// picks the language, Chinese in column 0 and English in column 1. Actions refer to rows
        /// by number, so inserting or reordering a row changes the text that later indexes return.
        /// </summary>
        private class nameArr
        {
            /// <summary>
            /// Valid indexes are rows 0 to 33 and columns 0 and 1; a sysLan outside 0..1 throws
            /// IndexOutOfRangeException where the lookup happens. Row 14 ends in "&lt;br&gt;", so a
            /// message appended after it starts on a new line when the reply is shown as HTML.
            /// </summary>
            public static string[,] titles = new string[,]
            {
                { "授权码已经录入！", "The license code has been entered!" },
                { "授权码录入错误！", "License code input error!" },
                { "更新设备配置表失败！", "Failed to update device configuration table!" },
                { "清空设备配置表失败！", "Failed to clear device configuration table!" },
                { "更新asset配置表失败！", "Failed to update the asset configuration table!" },
                { "更新ip_address配置表失败！", "Update iP_ address configuration table failed!" },
                { "设备配置成功！", "Device configuration successful!" },
                { "Trace配置成功！", "Trace configuration successful!" },
                { "Trace配置错误！", "Trace configuration error!" },
                { "启动数据采集", "Start data collection " },
                { "停止数据采集", "Stop data collection " },
                { "命令发送失败！", ": command sending failed!" },
                { "命令发送成功！", ": command sent successfully!" },
                { "通信协议配置错误！", "Communication protocol configuration error!" },
                { "通信协议配置成功！", "Communication protocol configuration successful!<br>" },
                { "通信参数配置成功！", "Successfully configured communication parameters!" },
                { "通信参数配置错误！", "Communication parameter configuration error!" },
                { "自定义参数配置成功！", "Successfully configured user-defined parameters!" },
                { "自定义参数配置失败！", "User-defined parameter configuration failed!" },
                { "自定义参数配置错误！无法更新UpdateFlag.", "User-defined parameter configuration error! Unable to update UpdateFlag" },
                { "自定义参数配置错误！", "User-defined parameter configuration error!" },
                { "清空配置数据错误！", "Error clearing configuration data!" },
                { "超限阈值配置成功！", "Successfully configured limit threshold!" },
                { "超限阈值配置错误！", "Configuration error in limit threshold!" },
                { "系统语言设置成功！", "Successfully set the system language!" },
                { "系统语言设置错误！", "System language setting error!" },
                { "更新motor.asset配置表失败！", "Failed to update the motor.asset configuration table!" },
                { "清空motor.asset配置表失败！", "Failed to clear motor.asset configuration table!" },
                { "保存设置项成功！", "Successfully save the settings!" },
                { "保存设置项错误！", "Can not save the settings!" },
                { "更新设置项成功！", "Successfully update the settings!" },
                { "更新设置项错误！", "Can not update the settings!" },
                { "点检参数配置成功！", "Successfully configured inspection parameters!" },
                { "点检参数配置错误！", "Inspection parameter configuration error!" }

            };
        }

        /// <summary>
        /// Replaces the stored license key: licensekey is truncated, and when that reports 0
        /// affected rows one row with the posted licenseKey and isvalidate '0' is inserted. The
        /// reply is message 0 after an insert and message 1 when nothing was inserted. It is an
        /// empty string if TRUNCATE reported any other count, or the exception text.
        /// </summary>
        [HttpPost]
        public string updateLicense()
        {
            string licenseKey = HttpContext.Request.Form["licenseKey"].ToString();
            // Parsed before the try block, so a missing or non-numeric sysLan throws out of the
            // action instead of producing a message; the other form-posting actions parse it the
            // same way.
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            // TRUNCATE removes every row and ExecuteNonQuery then returns 0, which the check below
            // takes as the sign that the table is empty and ready for the insert.
            string sql = "TRUNCATE TABLE licensekey";
            try
            {
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                int result = comm.ExecuteNonQuery();
                // Each statement gets its own Open/Close pair on the same connection object; the
                // second Open below depends on this Close having run.
                conn.Close();
                comm.Dispose();
                // Any other count skips the insert and leaves sb empty, so the caller receives an
                // empty string rather than a message.
                if (result == 0)
                {
                    //授权码明文录入
                    sql = "INSERT INTO licensekey (keystring, isvalidate) VALUES (@keystring,'0')";
                    conn.Open();
                    MySqlCommand comm1 = new MySqlCommand(sql, conn);
                    // The key is bound as a parameter, so its text is stored exactly as posted,
                    // including quotes.
                    comm1.Parameters.AddWithValue("@keystring", licenseKey);
                    result = comm1.ExecuteNonQuery();
                    conn.Close();
                    comm1.Dispose();
                    // ExecuteNonQuery returns the inserted row count, 1 for this single-row
                    // INSERT.
                    if (result > 0)
                    {

                        sb.Append(nameArr.titles[0, sysLan]);//授权码已经录入！
                    }
                    else
                    {
                        sb.Append(nameArr.titles[1, sysLan]);//授权码录入错误！
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in open, truncate or insert ends here; when the insert fails after
                // the truncate, licensekey is left empty.
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Saves the whole device setup in up to four stages. It rewrites inverterconfig with one
        /// row per CU block, then updates asset rows by number and the ip_address row on the _cap
        /// connection. When isDT is "1", it also rebuilds the asset table on the _DT connection
        /// from per-slot motor, coupling, gear and load fields. configErrorMsg counts failed stages
        /// and the success text is added only when it stays 0, so one reply can carry several error
        /// messages.
        /// </summary>
        [HttpPost]
        public string updateConfig()
        {
            // Incremented once per failed stage or caught exception; a value of zero at the end is
            // the only condition for appending message 6.
            int configErrorMsg = 0;//判断提交数据是否正确

            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            // Only the exact string "1" enables the DT asset stage; any other value, including a
            // missing field, skips it.
            string isDT = HttpContext.Request.Form["isDT"].ToString();

            //名称列表，写入设备配置表
            string[] asset1Config = new string[18] {
            "deviceName", "deviceType", "deviceIP", "cuName", "rectifierName", "inverter1Name", "inverter2Name",
            "inverter3Name", "inverter4Name", "inverter5Name", "inverter6Name", "isRegenerating", "trace1AxisName", "trace2AxisName",
             "trace2Speed", "updateFlag","traceon","dataon"};
            //名称列表，写入asset配置表
            string[] asset2Config = new string[12] {
            "deviceIP", "busNumber", "deviceName", "cuName", "rectifierName", "is12Pulses",
            "inverter1Name", "inverter2Name", "inverter3Name", "inverter4Name", "inverter5Name", "inverter6Name" };


            // Number of CU blocks posted; each block's field names are a base name plus the
            // 1-based block number, e.g. deviceName1 and deviceName2 for two blocks.
            int cu_count = int.Parse(HttpContext.Request.Form["cuCount"].ToString());
            int i, j;
            // Row i of configView holds block i+1 in asset1Config order (18 columns), and row i of
            // assetView holds it in asset2Config order (12 columns). These orders fix both the
            // column positions in inverterconfig and the CASE targets in the asset update.
            string[,] configView = new string[cu_count, 18];
            string[,] assetView = new string[cu_count, 12];
            // The deviceIP field is read again for the ip_address update, so configView column 2,
            // assetView column 0 and traceIPs all hold the same posted value.
            string[] traceIPs = new string[cu_count];
            string key;
            for (i = 0; i < cu_count; i++)
            {
                int k = (i + 1);
                string t = k.ToString();
                // For i = 0 and j = 2 the key is "deviceIP1", whose value goes to configView[0,
                // 2].
                for (j = 0; j < asset1Config.Length; j++)
                {
                    key = asset1Config[j] + t;
                    // A key missing from the form converts to null through the
                    // StringValues-to-string conversion, which is why the parameter values below
                    // fall back to "" with ??.
                    configView[i, j] = HttpContext.Request.Form[key];
                }
                for (j = 0; j < asset2Config.Length; j++)
                {
                    key = asset2Config[j] + t;
                    assetView[i, j] = HttpContext.Request.Form[key];
                }
                key = "deviceIP" + t;
                traceIPs[i] = HttpContext.Request.Form[key];
            }

            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            // asset and ip_address are reached through this second connection string,
            // inverterconfig through the first.
            string connStr_cap = WebConStr.GetConnStr_cap();
            string sql = "TRUNCATE TABLE inverterconfig";
            MySqlConnection conn = new MySqlConnection(connStr);
            MySqlConnection conn_cap = new MySqlConnection(connStr_cap);

            //1、清空inverterconfig表
            try
            {
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                // A successful TRUNCATE reports 0 rows; the insert below runs only in that case.
                int result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();

                //inverterconfig表为空，可以插入新的数据
                if (result == 0)
                {
                    //2、准备sql语句
                    StringBuilder strAsset1 = new StringBuilder();
                    // Collects one MySqlParameter per cell, so the generated SQL contains only
                    // placeholder names and loop numbers, never posted text.
                    List<MySqlParameter> configParams = new List<MySqlParameter>();
                    strAsset1.Append("INSERT INTO inverterconfig VALUES ");
                    for (i = 0; i < cu_count; i++)
                    {
                        strAsset1.Append('(');
                        for (j = 0; j < asset1Config.Length; j++)
                        {
                            // Names encode block and field, e.g. @c1_14 is block 2's trace2Speed;
                            // the pair keeps every name unique within the statement.
                            string paraName = "@c" + i.ToString() + "_" + j.ToString();
                            strAsset1.Append(paraName + ",");
                            configParams.Add(new MySqlParameter(paraName, configView[i, j] ?? ""));
                        }
                        // The INSERT has no column list, so each tuple must follow
                        // inverterconfig's column order: the 18 asset1Config values, then null for
                        // one further column.
                        strAsset1.Append("null");
                        strAsset1.Append(")");
                        // The comma is left out after the last tuple; for two blocks the SQL is
                        // INSERT INTO inverterconfig VALUES (@c0_0,…,@c0_17,null),
                        // (@c1_0,…,@c1_17,null).
                        if (i != cu_count - 1)
                        {
                            strAsset1.Append(", ");
                        }
                    }
                    sql = strAsset1.ToString();

                    //3、插入
                    conn.Open();
                    MySqlCommand comm1 = new MySqlCommand(sql, conn);
                    comm1.Parameters.AddRange(configParams.ToArray());
                    result = comm1.ExecuteNonQuery();
                    conn.Close();
                    comm1.Dispose();
                    // A failed insert is counted, but the asset and ip_address steps still run.
                    if (result <= 0)
                    {
                        configErrorMsg++;
                        sb.Append(nameArr.titles[2, sysLan]);//更新设备配置表失败！
                    }
                }//插入2
                else
                {
                    // Reached when TRUNCATE reported a non-zero count; the inverterconfig insert
                    // is skipped and the remaining steps continue.
                    configErrorMsg++;
                    sb.Append(nameArr.titles[3, sysLan]);//清空设备配置表失败！
                }

                //asset表，整理数据：单双变频列值
                StringBuilder strAsset2 = new StringBuilder();
                List<MySqlParameter> assetParams = new List<MySqlParameter>();
                // One UPDATE with twelve CASE expressions keyed on number, so asset row n receives
                // block n's values. For two blocks the first clause reads ip_address=CASE number
                // WHEN 1 THEN @a0_0 WHEN 2 THEN @a0_1 END. With no WHERE and no ELSE, rows
                // numbered above cuCount get NULL in these columns.
                strAsset2.Append("UPDATE asset SET ip_address=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    // Keeps the text before the first colon, so a host:port value is stored as
                    // just the host; a value without a colon is stored unchanged.
                    string tempIP = assetView[i, 0].Contains(":") ? assetView[i, 0].Split(":")[0] : assetView[i, 0];
                    // Only the loop counter is formatted into the SQL; the matched number is i+1
                    // because block numbering is 1-based.
                    strAsset2.Append(string.Format("WHEN {0} THEN @a0_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a0_" + i.ToString(), tempIP));
                }
                // Each following block repeats the pattern for the next asset2Config column with
                // placeholders @a{column}_{block}, e.g. @a1_0 is block 1's busNumber.
                strAsset2.Append("END, bus_number=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a1_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a1_" + i.ToString(), assetView[i, 1] ?? ""));
                }
                strAsset2.Append("END, device_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a2_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a2_" + i.ToString(), assetView[i, 2] ?? ""));
                }
                strAsset2.Append("END, cu_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a3_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a3_" + i.ToString(), assetView[i, 3] ?? ""));
                }
                strAsset2.Append("END, rect_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a4_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a4_" + i.ToString(), assetView[i, 4] ?? ""));
                }
                // device_12 takes assetView column 5, the is12Pulses field.
                strAsset2.Append("END, device_12=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a5_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a5_" + i.ToString(), assetView[i, 5] ?? ""));
                }
                // axis0_name to axis5_name take assetView columns 6 to 11, the inverter1Name to
                // inverter6Name fields, so axis k holds inverter k+1's name.
                strAsset2.Append("END, axis0_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a6_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a6_" + i.ToString(), assetView[i, 6] ?? ""));
                }
                strAsset2.Append("END, axis1_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a7_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a7_" + i.ToString(), assetView[i, 7] ?? ""));
                }
                strAsset2.Append("END, axis2_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a8_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a8_" + i.ToString(), assetView[i, 8] ?? ""));
                }
                strAsset2.Append("END, axis3_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a9_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a9_" + i.ToString(), assetView[i, 9] ?? ""));
                }
                strAsset2.Append("END, axis4_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a10_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a10_" + i.ToString(), assetView[i, 10] ?? ""));
                }
                strAsset2.Append("END, axis5_name=CASE number ");
                for (i = 0; i < cu_count; i++)
                {
                    strAsset2.Append(string.Format("WHEN {0} THEN @a11_{1} ", i + 1, i));
                    assetParams.Add(new MySqlParameter("@a11_" + i.ToString(), assetView[i, 11] ?? ""));
                }
                strAsset2.Append("END");
                // The finished statement has one SET clause per asset2Config column, in that
                // order, and runs once for all blocks.
                sql = strAsset2.ToString();
                //3、更新操作
                conn_cap.Open();
                MySqlCommand comm2 = new MySqlCommand(sql, conn_cap);
                comm2.Parameters.AddRange(assetParams.ToArray());
                // Any non-positive count is treated as a failed asset update.
                result = comm2.ExecuteNonQuery();
                conn_cap.Close();
                comm2.Dispose();
                if(result <= 0){
                     configErrorMsg++;
                     sb.Append(nameArr.titles[4, sysLan]);//更新asset配置表失败！
                }
                //ip address表，：单双变频列值
                StringBuilder strIP = new StringBuilder();
                List<MySqlParameter> ipParams = new List<MySqlParameter>();
                // Only the row with ip_addresscol '1' changes: ip_control becomes '1' and each
                // block gets an ip_cuN column, N 0-based. For two blocks: UPDATE ip_address SET
                // ip_control='1', ip_cu0=@ip0, ip_cu1=@ip1 WHERE ip_addresscol='1'. The table
                // needs an ip_cuN column for each N below cuCount.
                strIP.Append(string.Format("UPDATE ip_address SET ip_control='{0}'", 1));
                for (i = 0; i < cu_count; i++)
                {
                    // Same host-only rule as the asset ip_address column, so both tables store the
                    // address without a port.
                    string tempIP = traceIPs[i].Contains(":") ? traceIPs[i].Split(":")[0] : traceIPs[i];
                    strIP.Append(string.Format(", ip_cu{0}=@ip{0}", i));
                    ipParams.Add(new MySqlParameter("@ip" + i.ToString(), tempIP));
                }
                strIP.Append(" WHERE ip_addresscol='1'");
                sql = strIP.ToString();
                //3、更新操作
                conn_cap.Open();
                MySqlCommand comm3 = new MySqlCommand(sql, conn_cap);
                comm3.Parameters.AddRange(ipParams.ToArray());
                result = comm3.ExecuteNonQuery();
                conn_cap.Close();
                comm3.Dispose();

                if(result <= 0){
                     configErrorMsg++;
                     sb.Append(nameArr.titles[5, sysLan]);//更新ip_address配置表失败！
                }                    
            }
            catch (Exception e)
            {
                // An exception skips the rest of this try, so a failure in the inverterconfig step
                // also skips the asset and ip_address updates; the DT stage below still runs.
                configErrorMsg++;
                string msg = e.Message;
                sb.Append(msg);
            }
            
            // Optional stage that rebuilds the asset table reached through GetConnStr_DT.
            if (isDT == "1")
            {
                // 24 rows per block: six inverter slots times four parts. A row sits at index i*24
                // + j*4 + part, with part 0 motor, 1 coupling, 2 gear and 3 load. Block 2, slot 3,
                // gear lands at 1*24 + 2*4 + 2 = 34. Each row holds the ten values of one DT asset
                // row in insert column order.
                string[,] assetView_DT = new string[24 * cu_count, 10];
                for (i = 0; i < cu_count; i++)
                {
                    for (j = 0; j < 6; j++)
                    {
                        //1---motor
                        string prefix = "device" + (i + 1).ToString() + "motor" + (j + 1).ToString();
                        // Field names combine block, part and slot, e.g. the block 1, slot 2 motor
                        // IP is "device1motor2IP"; the channel fields are channel1 to channel4.
                        string keyIP = prefix + "IP";
                        string key1 = prefix + "channel1";
                        string key2 = prefix + "channel2";
                        string key3 = prefix + "channel3";
                        string key4 = prefix + "channel4";
                        // Only motor rows have type and serial fields; the other three parts store
                        // empty strings in those two columns.
                        string keyMode = prefix + "type";
                        string keySerial = prefix + "serial";
                        //2---耦合传动
                        string prefix_coup = "device" + (i + 1).ToString() + "coupling" + (j + 1).ToString();
                        string keyIP_coup = prefix_coup + "IP";
                        string key1_coup = prefix_coup + "channel1";
                        string key2_coup = prefix_coup + "channel2";
                        string key3_coup = prefix_coup + "channel3";
                        string key4_coup = prefix_coup + "channel4";
                        //3---齿轮箱
                        string prefix_gear = "device" + (i + 1).ToString() + "gear" + (j + 1).ToString();
                        string keyIP_gear = prefix_gear + "IP";
                        string key1_gear = prefix_gear + "channel1";
                        string key2_gear = prefix_gear + "channel2";
                        string key3_gear = prefix_gear + "channel3";
                        string key4_gear = prefix_gear + "channel4";
                        //4---负载
                        string prefix_load = "device" + (i + 1).ToString() + "load" + (j + 1).ToString();
                        string keyIP_load = prefix_load + "IP";
                        string key1_load = prefix_load + "channel1";
                        string key2_load = prefix_load + "channel2";
                        string key3_load = prefix_load + "channel3";
                        string key4_load = prefix_load + "channel4";

                        //4个数据保存在四个数组的变量中
                        assetView_DT[i * 24 + j * 4, 0] = configView[i, 0];//产线名称
                        // configView column j+5 is inverter(j+1)Name, so slot j is labelled with
                        // that inverter's name, while column 0 supplies the block's deviceName.
                        assetView_DT[i * 24 + j * 4, 1] = configView[i, j + 5];//设备名称
                        assetView_DT[i * 24 + j * 4, 2] = HttpContext.Request.Form[keyIP];//IP
                        assetView_DT[i * 24 + j * 4, 3] = HttpContext.Request.Form[key1];
                        assetView_DT[i * 24 + j * 4, 4] = HttpContext.Request.Form[key2];
                        assetView_DT[i * 24 + j * 4, 5] = HttpContext.Request.Form[key3];
                        assetView_DT[i * 24 + j * 4, 6] = HttpContext.Request.Form[key4];
                        assetView_DT[i * 24 + j * 4, 7] = HttpContext.Request.Form[keyMode];
                        assetView_DT[i * 24 + j * 4, 8] = HttpContext.Request.Form[keySerial];//电机序列号
                        assetView_DT[i * 24 + j * 4, 9] = "M";//M--电机;C--耦合传动;G--齿轮箱;L--负载

                        //耦合传动
                        assetView_DT[i * 24 + j * 4 + 1, 0] = configView[i, 0];//mode平台名称
                        assetView_DT[i * 24 + j * 4 + 1, 1] = configView[i, j + 5];//设备名称
                        assetView_DT[i * 24 + j * 4 + 1, 2] = HttpContext.Request.Form[keyIP_coup];//IP
                        assetView_DT[i * 24 + j * 4 + 1, 3] = HttpContext.Request.Form[key1_coup];
                        assetView_DT[i * 24 + j * 4 + 1, 4] = HttpContext.Request.Form[key2_coup];
                        assetView_DT[i * 24 + j * 4 + 1, 5] = HttpContext.Request.Form[key3_coup];
                        assetView_DT[i * 24 + j * 4 + 1, 6] = HttpContext.Request.Form[key4_coup];
                        // Coupling rows take name, IP and channel fields like the motor row, but
                        // no model or serial.
                        assetView_DT[i * 24 + j * 4 + 1, 7] = "";
                        assetView_DT[i * 24 + j * 4 + 1, 8] = "";//电机序列号
                        assetView_DT[i * 24 + j * 4 + 1, 9] = "C";//M--电机;C--耦合传动;G--齿轮箱;L--负载

                        //齿轮箱
                        assetView_DT[i * 24 + j * 4 + 2, 0] = configView[i, 0];//mode平台名称
                        assetView_DT[i * 24 + j * 4 + 2, 1] = configView[i, j + 5];//设备名称
                        assetView_DT[i * 24 + j * 4 + 2, 2] = HttpContext.Request.Form[keyIP_gear];//IP
                        assetView_DT[i * 24 + j * 4 + 2, 3] = HttpContext.Request.Form[key1_gear];
                        assetView_DT[i * 24 + j * 4 + 2, 4] = HttpContext.Request.Form[key2_gear];
                        assetView_DT[i * 24 + j * 4 + 2, 5] = HttpContext.Request.Form[key3_gear];
                        assetView_DT[i * 24 + j * 4 + 2, 6] = HttpContext.Request.Form[key4_gear];
                        assetView_DT[i * 24 + j * 4 + 2, 7] = "";
                        assetView_DT[i * 24 + j * 4 + 2, 8] = "";//电机序列号
                        assetView_DT[i * 24 + j * 4 + 2, 9] = "G";//M--电机;C--耦合传动;G--齿轮箱;L--负载

                        //负载
                        assetView_DT[i * 24 + j * 4 + 3, 0] = configView[i, 0];//mode平台名称
                        assetView_DT[i * 24 + j * 4 + 3, 1] = configView[i, j + 5];//设备名称
                        assetView_DT[i * 24 + j * 4 + 3, 2] = HttpContext.Request.Form[keyIP_load];//IP
                        assetView_DT[i * 24 + j * 4 + 3, 3] = HttpContext.Request.Form[key1_load];
                        assetView_DT[i * 24 + j * 4 + 3, 4] = HttpContext.Request.Form[key2_load];
                        assetView_DT[i * 24 + j * 4 + 3, 5] = HttpContext.Request.Form[key3_load];
                        assetView_DT[i * 24 + j * 4 + 3, 6] = HttpContext.Request.Form[key4_load];
                        assetView_DT[i * 24 + j * 4 + 3, 7] = "";
                        assetView_DT[i * 24 + j * 4 + 3, 8] = "";//电机序列号
                        assetView_DT[i * 24 + j * 4 + 3, 9] = "L";//M--电机;C--耦合传动;G--齿轮箱;L--负载
                    }
                }

                // n counts rows whose IP field is non-blank; only those rows are inserted, and n
                // lets the insert loop know when it has written the last tuple.
                int n = 0;
                for (i = 0; i < cu_count * 24; i++)
                {
                    // Null and whitespace-only IPs both count as blank.
                    if ((assetView_DT[i, 2] ?? "").Trim() != "")//IP非空数据
                    {
                        n++;
                    }
                }

                string connStr_DT = WebConStr.GetConnStr_DT();
                // Cleared only in the DT stage, so when isDT is not "1" this table keeps its
                // earlier rows.
                string sql1 = "TRUNCATE TABLE asset";
                MySqlConnection conn1 = new MySqlConnection(connStr_DT);
                try
                {
                    conn1.Open();
                    MySqlCommand comm = new MySqlCommand(sql1, conn1);
                    int result = comm.ExecuteNonQuery();
                    conn1.Close();
                    comm.Dispose();
                    // A TRUNCATE report of 0 means emptied; with n of 0 the table is left empty
                    // and no error is counted.
                    if (result == 0)
                    {
                        if (n > 0)
                        {
                            // Unlike the inverterconfig insert, this one names its ten columns,
                            // matching assetView_DT columns 0 to 9 in order.
                            StringBuilder sb1 = new StringBuilder();
                            List<MySqlParameter> dtParams = new List<MySqlParameter>();
                            sb1.Append("INSERT INTO asset (产线名称, 设备名称, 模块IP, 通道1名称, 通道2名称, 通道3名称, 通道4名称, 电机型号, 电机序列号, 机械类型) VALUES ");
                            // m is the 1-based number of the tuple being written, and a separator
                            // follows only while m < n, so none comes after the n-th tuple. With
                            // three filled rows the pattern is (…), (…), (…).
                            int m = 1;
                            for (i = 0; i < cu_count * 24; i++)
                            {
                                // Rows without an IP are dropped, so a part whose IP is blank is
                                // not stored even if its channel names are filled.
                                if ((assetView_DT[i, 2] ?? "").Trim() == "")
                                {
                                    continue;
                                }
                                sb1.Append('(');
                                for (int k = 0; k < 10; k++)
                                {
                                    // Names use the array row i, not m, so they stay unique but
                                    // skip numbers for dropped rows, e.g. @d0_0 followed by @d4_0.
                                    string paraName = "@d" + i.ToString() + "_" + k.ToString();
                                    sb1.Append(paraName);
                                    dtParams.Add(new MySqlParameter(paraName, assetView_DT[i, k] ?? ""));
                                    // Commas go between the ten values but not after the last one.
                                    if (k < 9)
                                        sb1.Append(',');
                                }
                                sb1.Append(")");
                                if (m < n)
                                {
                                    sb1.Append(", ");
                                    m++;
                                }
                            }

                            sql1 = sb1.ToString();
                            conn1.Open();
                            MySqlCommand comm1 = new MySqlCommand(sql1, conn1);
                            comm1.Parameters.AddRange(dtParams.ToArray());
                            result = comm1.ExecuteNonQuery();
                            conn1.Close();
                            comm1.Dispose();
                            if (result <= 0)
                            {
                                configErrorMsg++;
                                // Counted like the other stages, so it suppresses the final
                                // success message.
                                sb.Append(nameArr.titles[26, sysLan]);//更新motor.asset配置表失败！
                            }
                        }
                    }
                    else
                    {
                        configErrorMsg++;
                        sb.Append(nameArr.titles[27, sysLan]);//清空motor.asset配置表失败！
                    }
                }
                catch (Exception e)
                {
                    configErrorMsg++;
                    string msg = e.Message;
                    sb.Append(msg);
                }
            }

            // The success text appears only if no stage counted an error; otherwise the reply is
            // just the collected error texts.
            if(configErrorMsg == 0){
                    sb.Append(nameArr.titles[6, sysLan]);  //设备配置成功！         
            }
            return sb.ToString();
        }

        /// <summary>
        /// Updates the trace columns of existing inverterconfig rows without inserting. Form block
        /// n feeds the row whose ID is n through one CASE per column, e.g. trace1AxisOptions1 sets
        /// Trace1AxisName of ID 1. Rows with other IDs receive NULL in these five columns, since
        /// the CASEs have no ELSE. The reply is message 7 for a positive count, message 8
        /// otherwise, or the exception text.
        /// </summary>
        [HttpPost]
        public string updateTraceConfig()
        {
            int trUpdatedLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            // Form base names in the same order as the five SET columns below, which is how
            // traceView column j pairs with the @tj_ placeholders.
            string[] names = new string[5] {
            "traceon","trace1AxisOptions", "trace2AxisOptions", "trace2Speed", "updateFlag" };

            StringBuilder sbTr = new StringBuilder();

            // A cuCount of 0 produces CASE ID END with no WHEN branch, which MySQL rejects, so the
            // exception text is returned.
            int cu_count = int.Parse(HttpContext.Request.Form["cuCount"].ToString());
            int i, j;
            string[,] traceView = new string[cu_count, 5];
            string key;
            for (i = 0; i < cu_count; i++)
            {
                for (j = 0; j < names.Length; j++)
                {
                    key = names[j] + (i + 1).ToString();
                    traceView[i, j] = HttpContext.Request.Form[key];
                }
            }

            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                StringBuilder strTrace = new StringBuilder();
                List<MySqlParameter> traceParams = new List<MySqlParameter>();
                strTrace.Append("UPDATE inverterconfig SET traceon=CASE ID ");
                for (i = 0; i < cu_count; i++)
                {
                    // Placeholders are @t{column}_{block}; @t3_1 carries block 2's trace2Speed.
                    strTrace.Append(string.Format("WHEN {0} THEN @t0_{1} ", i + 1, i));
                    traceParams.Add(new MySqlParameter("@t0_" + i.ToString(), traceView[i, 0] ?? ""));
                }
                strTrace.Append("END, Trace1AxisName=CASE ID ");
                for (i = 0; i < cu_count; i++)
                {
                    strTrace.Append(string.Format("WHEN {0} THEN @t1_{1} ", i + 1, i));
                    traceParams.Add(new MySqlParameter("@t1_" + i.ToString(), traceView[i, 1] ?? ""));
                }
                strTrace.Append("END, Trace2AxisName=CASE ID ");
                for (i = 0; i < cu_count; i++)
                {
                    strTrace.Append(string.Format("WHEN {0} THEN @t2_{1} ", i + 1, i));
                    traceParams.Add(new MySqlParameter("@t2_" + i.ToString(), traceView[i, 2] ?? ""));
                }
                strTrace.Append("END, Trace2Speed=CASE ID ");
                for (i = 0; i < cu_count; i++)
                {
                    strTrace.Append(string.Format("WHEN {0} THEN @t3_{1} ", i + 1, i));
                    traceParams.Add(new MySqlParameter("@t3_" + i.ToString(), traceView[i, 3] ?? ""));
                }
                strTrace.Append("END, UpdateFlag=CASE ID ");
                for (i = 0; i < cu_count; i++)
                {
                    strTrace.Append(string.Format("WHEN {0} THEN @t4_{1} ", i + 1, i));
                    traceParams.Add(new MySqlParameter("@t4_" + i.ToString(), traceView[i, 4] ?? ""));
                }
                strTrace.Append("END");
                string sql = strTrace.ToString();

                //更新数据
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddRange(traceParams.ToArray());
                int result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();

                if (result > 0)
                {
                    sbTr.Append(nameArr.titles[7, trUpdatedLan]);//Trace配置成功！
                }
                else
                {
                    sbTr.Append(nameArr.titles[8, trUpdatedLan]);//Trace配置错误！
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sbTr.Append(msg);
            }

            return sbTr.ToString();
        }

        /// <summary>
        /// Returns inverterconfig rows merged position by position with bus_number and device_12
        /// from the _cap asset table, as a JSON array. "no Data" means inverterconfig is empty and
        /// "no Data_cap" means asset is empty; asset is queried only when inverterconfig has rows.
        /// </summary>
        [HttpGet]
        public string loadConfig()
        {
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT * FROM inverterconfig ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else{ 
                    string connStr_cap = WebConStr.GetConnStr_cap();
                    MySqlConnection conn_cap = new MySqlConnection(connStr_cap);
                    // Ordered by number, so asset row k lines up with inverterconfig row k,
                    // matching the number-to-block rule updateConfig uses when it writes asset.
                    string sql_cap = "SELECT bus_number, device_12 FROM asset ORDER BY number";
                    conn_cap.Open();//打开通道，建立连接
                    MySqlDataAdapter mscmd_cap = new MySqlDataAdapter(sql_cap, conn_cap);
                    DataSet ds_cap = new DataSet();
                    mscmd_cap.Fill(ds_cap);
                    conn_cap.Close();
                    int cols_cap = ds_cap.Tables[0].Columns.Count;//数据表列数
                    int rows_cap = ds_cap.Tables[0].Rows.Count;//行数

                    if (rows_cap <= 0)
                    {//没有数据
                        sb.Append("no Data_cap");
                    }
                    else
                    {
                        // Join2TableToJson reads asset row i for each inverterconfig row i, so
                        // asset needs at least as many rows; with fewer, the index error lands in
                        // the catch and its message is returned.
                        sb.Append(Join2TableToJson(ds.Tables[0], ds_cap.Tables[0]));//调用ToJson函数
                    }
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a JSON object with four string fields. licenseStatus and licenseDays come from
        /// the first licensekey row, and configStatus is "1" when inverterconfig has any row, "0"
        /// otherwise. dataStatus comes from CheckAppRunning. Each part has its own catch that
        /// stores the exception message in its field, so one failure does not hide the others.
        /// </summary>
        [HttpGet]
        public string loadSystemStatus()
        {
            string stateLicense;
            string days;
            string stateConfig;
            string stateData;

            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            // Only the first row counts, and its columns are read by position, so the licensekey
            // column order matters.
            string sql = "SELECT * FROM licensekey LIMIT 1";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    // An empty licensekey table reads as unlicensed with zero days.
                    stateLicense = "0";//代表未授权
                    days = "0";//临时授权天数0天，授权码状态临时授权
                }
                else if (ds.Tables[0].Rows[0][2].ToString() == "1")
                {
                    // Column 2 equal to "1" marks the license valid, and column 3 then supplies
                    // the day count as text.
                    stateLicense = "1";//代表已经授权
                    days = ds.Tables[0].Rows[0][3].ToString();//临时授权天数30天，授权码状态临时授权
                }
                else
                {
                    stateLicense = "0";//代表未授权
                    days = "0";//临时授权天数0天，授权码状态临时授权
                }
            }
            catch (Exception e)
            {
                // The error text goes into licenseStatus and days falls back to "0".
                stateLicense = e.Message;
                days = "0";//临时授权天数0天，授权码状态临时授权
            }
            //设备配置
            sql = "SELECT * FROM inverterconfig";
            try
            {
                // Reuses the same connection object, which the first query closed on its success
                // path.
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    stateConfig = "0";//代表没有配置
                }
                else
                {
                    stateConfig = "1";//代表已经配置
                }
            }
            catch (Exception e)
            {
                stateConfig = e.Message;
            }

            // Takes about a second, because CheckAppRunning waits 500 ms twice between its three
            // reads.
            stateData = CheckAppRunning();
            //生成JSON系列数据，传给前端
            SortedDictionary<string, string> sd = new SortedDictionary<string, string>();
            // SortedDictionary serializes keys in sorted order: configStatus, dataStatus,
            // licenseDays, licenseStatus.
            sd.Add("licenseStatus", stateLicense);
            sd.Add("licenseDays", days);
            sd.Add("configStatus", stateConfig);
            sd.Add("dataStatus", stateData);
            string json = JsonConvert.SerializeObject(sd);
            return json;
        }


        /// <summary>
        /// Returns the dataon value of the first inverterconfig row as text, "false" when the table
        /// is empty, or the exception message.
        /// </summary>
        [HttpGet]
        public string loadDataonStatus()
        {
            string stateDataon = "false";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT * FROM inverterconfig";
            //从数据库获得现在的状态
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据

                    stateDataon = "false";
                }
                else
                {
                    // Column 17 is dataon because updateConfig inserts the asset1Config fields
                    // positionally and "dataon" is entry 17 of that list.
                    stateDataon = ds.Tables[0].Rows[0][17].ToString();
                }
            }
            catch (Exception e)
            {
                stateDataon = e.Message;
            }
            return stateDataon;
        }

        /// <summary>
        /// Sets dataon only on inverterconfig row ID 1 and replies with a start or stop label
        /// followed by a sent or failed suffix. For sysLan 1 and a value other than "true" this
        /// reads "Stop data collection : command sent successfully!".
        /// </summary>
        [HttpPost]//post方法用于提交表单数据，get方法用于请求数据
        public string updateDataon()
        {
            StringBuilder sb = new StringBuilder();
            int result;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            string stateDataon = HttpContext.Request.Form["dataon"].ToString();
            // Only the exact lowercase "true" counts as start; anything else, including "True",
            // picks the stop label, while the posted text itself is what gets stored.
            var startstop = (stateDataon == "true") ? nameArr.titles[9, sysLan] : nameArr.titles[10, sysLan];
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            //数据库操作
            string sql = "UPDATE inverterconfig SET dataon=@dataon WHERE ID=1";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@dataon", stateDataon);
                result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                // A count of 0 means row ID 1 was not changed, and it is reported as a failed
                // send.
                if (result <= 0)
                {//插入失败
                    sb.Append(startstop + nameArr.titles[11, sysLan]);
                }
                else
                {
                    sb.Append(startstop + nameArr.titles[12, sysLan]);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Returns every protocolpost row as JSON via ToJson, or "no Data" when the table is empty.
        /// </summary>
        [HttpGet]
        public string loadProtocolData()
        {
            string tableName = HttpContext.Request.Query["protocolName"].ToString();
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string tempTableName = "protocolpost";
            // Only the constant table name is concatenated into the SQL.
            string sql = "SELECT * FROM " + tempTableName + " ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));//调用ToJson函数
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same pattern as loadProtocolData, for the protocoloptions table that updateProtocolData
        /// writes.
        /// </summary>
        [HttpGet]
        public string loadProtocolOptions()
        {

            //当前通信协议名称
            string tableName = HttpContext.Request.Query["protocolName"].ToString();

            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string tempTableName = "protocoloptions";
            string sql = "SELECT * FROM " + tempTableName + " ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));//调用ToJson函数
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Saves one protocol's settings and its variable list in up to four statements. When this
        /// protocol is being activated, isactive is first cleared on all protocoloptions rows. Then
        /// the selected protocol's row is updated and protocolpost is batch-updated by ID.
        /// UpdateFlag '1' is set on inverterconfig ID 1 only if isOk survived every earlier step.
        /// Each step appends its own message, so the reply is their concatenation.
        /// </summary>
        [HttpPost]
        public string updateProtocolData()
        {
            bool isOk = true;
            StringBuilder sb = new StringBuilder();
            int result, recordTotal, i, j;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            //当前通信协议参数
            //当前通信协议名称
            int paraTotal = int.Parse(HttpContext.Request.Form["paraTotal"].ToString());
            string protocolName = HttpContext.Request.Form["select-protocol"].ToString();
            // The form field isActiveProtocol0 carries "1" when the protocol is being activated.
            string selActiveProtocol = HttpContext.Request.Form["isActiveProtocol0"].ToString();
            string isActiveProtocol = selActiveProtocol;//0--没激活灰色；1--点击激活，橙色；
            string cycleNumber = HttpContext.Request.Form["input-cycle"].ToString();
            string cycleUnit = HttpContext.Request.Form["select-cycleUnit"].ToString();
            // Ten slots match parameter1 to parameter10 in the UPDATE, so paraTotal must lie
            // between 0 and 10.
            string[] parameters = new string[10];
            // Number and unit are joined with no separator, e.g. "10" and "s" give "10s".
            string cycleTime = cycleNumber + cycleUnit;//通信授课间隔时间
            //通信协议参数名称
            for (i = 0; i < paraTotal; i++)
            {
                // input-para fields are 1-based, so parameters[0] comes from input-para1.
                string key = "input-para" + (i + 1).ToString();
                parameters[i] = HttpContext.Request.Form[key].ToString();
            }
            //不足10个，补足空字符
            for (i = paraTotal; i < 10; i++)
            {
                // Unused slots become "", so all ten placeholders bind a value and the surplus
                // columns are blanked.
                parameters[i] = "";
            }
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql;

            //更新 通信协议参数 表
            if (isActiveProtocol == "1")
            {//更新等于1，把其他通信协议设置修改为0：
                // Clearing every row first and then setting the chosen protocol below leaves "1"
                // only on rows of that protocol.
                sql = "UPDATE protocoloptions SET isactive='0'";
                try
                {
                    conn.Open();//打开通道，建立连接
                    MySqlCommand comm = new MySqlCommand(sql, conn);
                    result = comm.ExecuteNonQuery();
                    conn.Close();
                    comm.Dispose();
                    if (result <= 0)
                    {
                        sb.Append(nameArr.titles[13, sysLan]);//通信协议配置错误！
                        isOk = false;
                    }
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    sb.Append(msg);
                    isOk = false;
                }
            }

            //更新通信参数“激活”的设置，并且把通信协议参数设置为用户设置的
            sql = "UPDATE protocoloptions SET isactive= @isactive" +
            ", cycle=@cycle" +
            ", parameter1= @parameter1" +
            ", parameter2= @parameter2" +
            ", parameter3= @parameter3" +
            ", parameter4= @parameter4" +
            ", parameter5= @parameter5" +
            ", parameter6= @parameter6" +
            ", parameter7= @parameter7" +
            ", parameter8= @parameter8" +
            ", parameter9= @parameter9" +
            ", parameter10= @parameter10" +
            " WHERE protocol = @protocol";
            // Rows are chosen by the protocol column, so every row with that protocol name
            // receives the same values.
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@isactive", isActiveProtocol);
                comm.Parameters.AddWithValue("@cycle", cycleTime);
                for (i = 0; i < 10; i++)
                {
                    comm.Parameters.AddWithValue("@parameter" + (i + 1).ToString(), parameters[i]);
                }
                // The protocol name is matched through a parameter, so any text from
                // select-protocol is compared literally.
                comm.Parameters.AddWithValue("@protocol", protocolName);
                result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                // Message 14 ends with <br>, which separates it from the parameter message
                // appended next.
                if (result > 0)
                {
                    sb.Append(nameArr.titles[14, sysLan]);//通信协议配置成功！<br>
                }
                else
                {
                    sb.Append(nameArr.titles[13, sysLan]);//通信协议配置错误！
                    isOk = false;
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
                isOk = false;
            }

            //更新 变量配置 表：通信参数名称 与激活状态
            string[] names2 = new string[2] { "variableName", "variableCheck" };
            // Record fields are 0-based (variableName0, variableCheck0) while the rows they update
            // start at ID 1, so record i goes to ID i+1.
            recordTotal = int.Parse(HttpContext.Request.Form["recordTotal"].ToString());
            string[,] variableView = new string[recordTotal, 2];
            for (i = 0; i < recordTotal; i++)
            {
                for (j = 0; j < 2; j++)
                {
                    var key = names2[j] + i.ToString();
                    // A record field missing from the form becomes null here and is bound as ""
                    // below.
                    variableView[i, j] = HttpContext.Request.Form[key];
                }
            }
            // 批量更新
            try
            {
                StringBuilder strSql = new StringBuilder();
                List<MySqlParameter> variableParams = new List<MySqlParameter>();
                // protocolpost rows with IDs above recordTotal get NULL for variablename and
                // isactive, because the CASEs have no ELSE. For two records the first clause is
                // variablename=CASE ID WHEN 1 THEN @name0 WHEN 2 THEN @name1 END.
                strSql.Append("UPDATE protocolpost SET variablename=CASE ID ");
                for (i = 0; i < recordTotal; i++)
                {
                    strSql.Append(string.Format("WHEN {0} THEN @name{1} ", i + 1, i));
                    variableParams.Add(new MySqlParameter("@name" + i.ToString(), variableView[i, 0] ?? ""));
                }
                strSql.Append("END, isactive=CASE ID ");
                for (i = 0; i < recordTotal; i++)
                {
                    strSql.Append(string.Format("WHEN {0} THEN @check{1} ", i + 1, i));
                    variableParams.Add(new MySqlParameter("@check" + i.ToString(), variableView[i, 1] ?? ""));
                }
                strSql.Append("END");
                string sql2 = strSql.ToString();

                conn.Open();//打开通道，建立连接
                MySqlCommand comm2 = new MySqlCommand(sql2, conn);
                comm2.Parameters.AddRange(variableParams.ToArray());
                result = comm2.ExecuteNonQuery();
                conn.Close();
                comm2.Dispose();
                if (result > 0)
                {
                    sb.Append(nameArr.titles[15, sysLan]);//通信参数配置成功！
                }
                else
                {
                    sb.Append(nameArr.titles[16, sysLan]);//通信参数配置错误！
                    isOk = false;
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
                isOk = false;
            }

            //更新 动作校核 tr.UpdateFlag ：需要背台启动再生状态判断
            if (isOk)
            {
                // Runs only when all steps above succeeded; a failure here appends message 13 but
                // leaves the saved protocol settings in place.
                string sql3 = "UPDATE inverterconfig SET UpdateFlag='1' WHERE ID='1'";
                
                try
                {
                    conn.Open();//打开通道，建立连接
                    MySqlCommand comm3 = new MySqlCommand(sql3, conn);
                    result = comm3.ExecuteNonQuery();
                    conn.Close();
                    comm3.Dispose();
                    if (result <= 0)
                    {
                        sb.Append(nameArr.titles[13, sysLan]);//通信协议配置错误！
                    }
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    sb.Append(msg);
                }
            }


            return sb.ToString();
        }

        /// <summary>
        /// Decides whether rows are still being written by reading the highest Id of this month's
        /// realdata table three times, 500 ms apart. Three equal results give "0"; any difference,
        /// including a table going from empty to filled, gives "1". So Ids 1200, 1200, 1200 give
        /// "0" and 1200, 1203, 1207 give "1". If the table cannot be read, the exception message is
        /// returned instead.
        /// </summary>
        private string CheckAppRunning()
        {
            string ret;
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "";
            // The table name is "realdata" plus the yyyy_MM suffix from the server clock, so only
            // the current month's table is checked.
            string yearMonth = currentYearMonth();
            //根据最大数据Id判断数据程序是否在运行
            sql = "SELECT Id FROM realdata" + yearMonth + " ORDER BY Id DESC LIMIT 1";

            // "no Data" stands for an empty table, so three empty reads also compare equal and
            // give "0".
            string i0 = "";
            string i1 = "";
            string i2 = "";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    i0 = "no Data";
                }
                else
                {
                    i0 = ds.Tables[0].Rows[0][0].ToString();
                }
                // Blocks the request thread for the whole wait; see delay_ms.
                delay_ms(500);

                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd1 = new MySqlDataAdapter(sql, conn);
                DataSet ds1 = new DataSet();
                mscmd1.Fill(ds1);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows1 = ds1.Tables[0].Rows.Count;//行数

                if (rows1 <= 0)
                {//没有数据
                    i1 = "no Data";
                }
                else
                {
                    i1 = ds1.Tables[0].Rows[0][0].ToString();
                }
                delay_ms(500);

                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd2 = new MySqlDataAdapter(sql, conn);
                DataSet ds2 = new DataSet();
                mscmd2.Fill(ds2);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows2 = ds2.Tables[0].Rows.Count;//行数

                if (rows2 <= 0)
                {//没有数据
                    i2 = "no Data";
                }
                else
                {
                    i2 = ds2.Tables[0].Rows[0][0].ToString();
                }
                //如果三次搜索结果不一致，则就是数据程序在运行
                //或者上次搜索有数据，这次搜索无数据，则亦是如此
                if (i0 == i1 && i1 == i2)
                {
                    ret = "0";
                }
                else
                {
                    ret = "1";
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                ret = msg;
            }
            return ret;
        }


        /// <summary>
        /// Returns the DT asset rows as JSON with the first two columns rewritten from names to
        /// numbers. Column 0 becomes the 1-based position of the inverterconfig row whose device
        /// name matches. Column 1 becomes the slot 1–6 in that row whose inverter name matches. A
        /// row ("LineA", "Inv3"), where inverterconfig row 2 has device name LineA and inverter-3
        /// name Inv3, becomes ("2", "3"); unmatched values become "0".
        /// </summary>
        [HttpGet]
        public string loadDTconfig()
        {
            StringBuilder sb = new StringBuilder();
            //Q1 查询
            string sqlQ1 = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称 FROM inverterconfig ORDER BY ID";
            //Q2 查询
            string sqlQ2 = "SELECT 产线名称,设备名称,模块IP,通道1名称,通道2名称,通道3名称,通道4名称,电机型号,电机序列号,机械类型 FROM asset ORDER BY Id";

            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                //Q1 查询
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sqlQ1, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;//行数
                // Either empty table ends the action with the same "no Data" text.
                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                    return sb.ToString();
                }
                //Q2 查询
                string connStr_DT = WebConStr.GetConnStr_DT();
                MySqlConnection conn_DT = new MySqlConnection(connStr_DT);
                // Reads the asset table through GetConnStr_DT, the one updateConfig rebuilds in
                // its DT stage.
                conn_DT.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd_DT = new MySqlDataAdapter(sqlQ2, conn_DT);
                DataSet ds_DT = new DataSet();
                mscmd_DT.Fill(ds_DT);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn_DT.Close();
                int rows_DT = ds_DT.Tables[0].Rows.Count;//行数
                if (rows_DT <= 0)
                {//没有数据
                    sb.Append("no Data");
                    return sb.ToString();
                }

                //匹配搜索数据，用于asset表的数据替换
                for (int i = 0; i < rows_DT; i++)
                {
                    // cuNumber is updated on every device-name match, and the search stops at the
                    // first row where an inverter name also matches. With duplicate device names,
                    // a later row can still supply the slot. If none does, cuNumber keeps the last
                    // name match and portNumber stays 0.
                    int cuNumber = 0;
                    int portNumber = 0;
                    for (int j = 0; j < rows; j++)
                    {
                        if (ds_DT.Tables[0].Rows[i][0].ToString() == ds.Tables[0].Rows[j][0].ToString())
                        {
                            // j is 0-based over query rows, so cuNumber is the 1-based position in
                            // ID order.
                            cuNumber = j + 1;
                            // k runs over query columns 1 to 6, the six inverter names, so k is
                            // the slot number directly.
                            for (int k = 1; k <= 6; k++)
                            {
                                if (ds_DT.Tables[0].Rows[i][1].ToString() == ds.Tables[0].Rows[j][k].ToString())
                                {
                                    portNumber = k;
                                    break;
                                }
                            }
                            if (portNumber != 0)
                            {
                                break;
                            }
                        }
                    }
                    //ds_DT.Tables[0].Rows[i][0]表示第i行的第1个字段，通过数组的赋值，替换第i行的第一个字段
                    ds_DT.Tables[0].Rows[i][0] = cuNumber.ToString();
                    ds_DT.Tables[0].Rows[i][1] = portNumber.ToString();
                }
                //调用ToJson函数
                sb.Append(ToJson(ds_DT.Tables[0]));
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }
            return sb.ToString();
        }

        //辅助函数，休眠一定的毫秒
        private void delay_ms(int ms)//传入的参数是毫秒
        {
            // Spins on DateTime.Now until more than ms milliseconds have passed, keeping the
            // thread busy instead of sleeping; its accuracy follows DateTime.Now's resolution.
            DateTime current = System.DateTime.Now;
            TimeSpan span;
            do
            {
                span = DateTime.Now - current;//计算时间差
            }
            while (span.TotalMilliseconds <= ms);
        }

        //DataTable转成json格式
        private string ToJson(DataTable dt)
        {
            //创建数组List集合存储结果
            ArrayList dic = new ArrayList();
            // Each row becomes a dictionary from column name to the cell's ToString text, so
            // numbers are sent as strings and DBNull as "". The list serializes to a JSON array of
            // objects, "[]" for a table without rows.
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataColumn dc in dt.Columns)
                {
                    row.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                }
                dic.Add(row);
            }
            //序列化生成json格式，需要引入Newtonsoft.Json引用
            return JsonConvert.SerializeObject(dic);
        }

        //DataTable2转成json格式
        private string Join2TableToJson(DataTable dt1, DataTable dt2)
        {
            //创建数组List集合存储结果
            ArrayList dic = new ArrayList();
            // Pairs row i of dt1 with row i of dt2 in one object, dt1's columns first. dt2 needs
            // at least dt1.Rows.Count rows, and a column name present in both tables makes
            // Dictionary.Add throw ArgumentException.
            for(int i = 0; i < dt1.Rows.Count; i++)
            {   
                Dictionary<string, object> row = new Dictionary<string, object>();
                int j,k;
                for (j = 0; j < dt1.Columns.Count; j++)
                {
                    row.Add(dt1.Columns[j].ColumnName,dt1.Rows[i][j].ToString());
                }
                for (k = 0; k < dt2.Columns.Count; k++)
                {
                    row.Add(dt2.Columns[k].ColumnName, dt2.Rows[i][k].ToString());
                }
                dic.Add(row);
            }
            //序列化生成json格式，需要引入Newtonsoft.Json引用
            return JsonConvert.SerializeObject(dic);
        }

        //关于自定义参数设置
        [HttpGet]
        public string loadUserDataOnload()
        {
            // Lists {device name, inverter name} pairs, skipping blank values and the text "null".
            // They are followed by one object that maps CU1, CU2, … to the last selected column of
            // each inverterconfig row.
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            // Nine columns: device name at 0, the six inverter names at 1 to 6, then two unit
            // names at 7 and 8.
            string sql = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称,整流单元名称,控制单元名称 FROM inverterconfig ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数
                string[] jingBanNames = new string[rows];
                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    ArrayList dic = new ArrayList();
                    // One shared dictionary gathers the CU entries across all rows and is appended
                    // after every pair, so it is the final array element, e.g. {"CU1": row 1's
                    // value, "CU2": row 2's value}.
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < rows; i++)
                    {
                        // j stops at cols-2, so columns 1 to 7 (the six inverters and column 7)
                        // become pairs, and column 8 is kept for the CU map.
                        for (int j = 1; j < cols - 1; j++)
                        {
                            string temp = ds.Tables[0].Rows[i][j].ToString();
                            if (temp != "" && temp != "null")
                            {
                                Dictionary<string, object> row1 = new Dictionary<string, object>();
                                row1.Add("设备名称", ds.Tables[0].Rows[i][0].ToString());
                                row1.Add("变频器名称", temp);
                                dic.Add(row1);
                            }
                        }
                        // The last column goes into the CU map under the 1-based row number.
                        string jingBanName = ds.Tables[0].Rows[i][cols - 1].ToString();
                        row.Add("CU" + (i+1).ToString(), jingBanName);
                    }
                    dic.Add(row);
                    sb.Append(JsonConvert.SerializeObject(dic));
                }
            }
            catch (Exception e)
            {
                sb.Append(e.Message);
            }
            return sb.ToString();
        }

        //取得config参数
        [HttpGet]
        public string loadUserDataConfig()
        {
            // Returns all userdataconfig rows via ToJson, or "no Data" when the table is empty.
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT * FROM userdataconfig ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));//调用ToJson函数
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A paraTotal of 0 only empties userdataconfig. Otherwise the table is refilled with
        /// paraTotal rows of eleven form values taken in order through getParaList. After a
        /// successful insert, UpdateFlag '1' is written to inverterconfig ID 1. The first path
        /// returns its message directly; the second builds one message in sb.
        /// </summary>
        [HttpPost]
        public string updateUserDefinedConfig(){
            
            // paraTotal is the number of eleven-value rows posted, not the number of fields.
            int rowTotal = int.Parse(HttpContext.Request.Form["paraTotal"].ToString());
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            if (rowTotal == 0)
            {//25/09暂留，清空所有自定义参数
                string connStr = WebConStr.GetConnStr();
                string sql = "TRUNCATE TABLE userdataconfig";
                MySqlConnection conn = new MySqlConnection(connStr);
                try
                {
                    conn.Open();
                    MySqlCommand comm = new MySqlCommand(sql, conn);
                    int result = comm.ExecuteNonQuery();
                    conn.Close();
                    comm.Dispose();
                    // TRUNCATE reports 0 on success, so 0 selects the success text.
                    if (result == 0)
                    {
                        return nameArr.titles[17, sysLan];//自定义参数配置成功！
                    }
                    return nameArr.titles[18, sysLan];//自定义参数配置失败！
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    return msg;
                }
            }
            else
            {
                //通过表单获取自定义设置的数据
                string[,] userDefinedView = new string[rowTotal, 11];
                // getParaList returns the form values in enumeration order without the first and
                // the last two entries. The form must therefore list the value fields
                // contiguously, with at least paraTotal*11 of them.
                string[] paras = getParaList(HttpContext.Request.Form);
                for (int i = 0; i < rowTotal; i++)
                {
                    for (int j = 0; j < 11; j++)
                    {
                        // Row i, field j reads flat index i*11 + j, so row 2, field 3 reads
                        // paras[25].
                        int k = i * 11 + j;
                        userDefinedView[i, j] = paras[k];
                    }
                }
                //更新userdataconfig表
                StringBuilder sb = new StringBuilder();
                string connStr = WebConStr.GetConnStr();

                //先清空userdataconfig表：
                string sql = "TRUNCATE TABLE userdataconfig";
                MySqlConnection conn = new MySqlConnection(connStr);
                try
                {
                    conn.Open();
                    MySqlCommand comm = new MySqlCommand(sql, conn);
                    int result = comm.ExecuteNonQuery();//受修改影响的行数
                    conn.Close();
                    comm.Dispose();

                    //表为空，可以插入新的数据
                    if (result == 0)
                    {
                        //批量插入
                        StringBuilder strAssets = new StringBuilder();
                        // Each cell becomes @u{row}_{field}, e.g. @u1_10 for the second row's last
                        // value.
                        List<MySqlParameter> userParams = new List<MySqlParameter>();
                        strAssets.Append("INSERT INTO userdataconfig VALUES ");
                        for (int i = 0; i < rowTotal; i++)
                        {
                            // The leading null fills the first column and eleven values follow, so
                            // each tuple has twelve entries in table order.
                            strAssets.Append("(null,");
                            for (int j = 0; j < 11; j++)
                            {
                                string paraName = "@u" + i.ToString() + "_" + j.ToString();
                                strAssets.Append(paraName);
                                userParams.Add(new MySqlParameter(paraName, userDefinedView[i, j] ?? ""));
                                // j = 10 is the last value, so no comma follows it.
                                if (j != 10)
                                {
                                    strAssets.Append(',');
                                }
                            }
                            strAssets.Append(")");
                            if (i != rowTotal - 1)
                            {
                                strAssets.Append(", ");
                            }
                        }
                        sql = strAssets.ToString();
                        conn.Open();
                        MySqlCommand comm1 = new MySqlCommand(sql, conn);
                        comm1.Parameters.AddRange(userParams.ToArray());
                        result = comm1.ExecuteNonQuery();
                        conn.Close();
                        comm1.Dispose();
                        // Only a positive insert count moves on to the flag update; otherwise
                        // message 20 is returned with the new rows possibly stored.
                        if (result > 0)
                        {
                            //更新UpdateFlag = 1, 代表需要更新自定义数据
                            sql = "UPDATE inverterconfig SET UpdateFlag='1' WHERE ID=1";
                            // Marks the new configuration on inverterconfig ID 1; if that row is
                            // missing, message 19 reports that the flag was not set.
                            conn.Open();//打开通道，建立连接
                            MySqlCommand comm2 = new MySqlCommand(sql, conn);
                            result = comm2.ExecuteNonQuery();
                            conn.Close();
                            comm2.Dispose();
                            if (result > 0)
                            {
                                sb.Append(nameArr.titles[17, sysLan]);//自定义参数配置成功！
                            }
                            else
                            {
                                sb.Append(nameArr.titles[19, sysLan]);//自定义参数配置错误！无法更新UpdateFlag.
                            }
                        }
                        else
                        {
                            sb.Append(nameArr.titles[20, sysLan]);//自定义参数配置错误！
                        }
                    }
                    else
                    {
                        sb.Append(nameArr.titles[21, sysLan]);//清空数据错误！
                    }
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    sb.Append(msg);
                }

                return sb.ToString();
            }
        }
        /// <summary>
        /// Returns the form values in the collection's enumeration order, skipping the first entry
        /// and keeping Count - 3 values, so the last two entries are left out too. With eight
        /// entries, the array holds entries 2 to 6. Callers depend on the form placing its data
        /// fields between the first field and the final two.
        /// </summary>
        private string[] getParaList(Microsoft.AspNetCore.Http.IFormCollection clone)
        {
            // A Count below 3 gives a negative length, and the array allocation throws.
            int len = clone.Count - 3; //减去 P2c ,sysLan, paraTotal
            int i = 0;
            string[] paraList = new string[len];
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> p in clone)
            {
                if (i == 0)
                {//跳过第一个字段
                    i++;
                }
                else
                {
                    // StringValues converts to a single string; a key posted several times becomes
                    // its values joined by commas.
                    paraList[i - 1] = p.Value;
                    i++;
                    // Stops once len values are stored, since i is one ahead of the last index
                    // written.
                    if (i == (len+1))
                    {
                        break;
                    }
                }
            }
            return paraList;
        }

        //加载阈值设置界面
        [HttpGet]
        public string loadThresholdOnload()
        {
            // Lists a {device name, inverter name} pair for each inverter name in inverterconfig
            // that is non-blank and not the text "null"; unlike loadUserDataOnload it adds no CU
            // map.
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT 设备名称,逆变器1名称,逆变器2名称,逆变器3名称,逆变器4名称,逆变器5名称,逆变器6名称 FROM inverterconfig ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数
                string[] jingBanNames = new string[rows];
                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    ArrayList dic = new ArrayList();
                    for (int i = 0; i < rows; i++)
                    {
                        // j starts at 1 to skip the device name and runs through all six inverter
                        // columns.
                        for (int j = 1; j < cols; j++)
                        {
                            string temp = ds.Tables[0].Rows[i][j].ToString();
                            if (temp != "" && temp != "null")
                            {
                                Dictionary<string, object> row1 = new Dictionary<string, object>();
                                row1.Add("设备名称", ds.Tables[0].Rows[i][0].ToString());
                                row1.Add("变频器名称", temp);
                                dic.Add(row1);
                            }
                        }
                    }
                    sb.Append(JsonConvert.SerializeObject(dic));
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        //获取阈值表
        [HttpGet]
        public string loadThresholdValue()
        {
            // Returns all monitoringthreshold rows via ToJson, or "no Data" when the table is
            // empty.
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT * FROM monitoringthreshold ORDER BY ID";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));//调用ToJson函数
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces monitoringthreshold with trCount rows of four form values each, taken through
        /// getParaList. The first value is split at ':' into CU and device parts, the current date
        /// is added, and the other three values follow. The reply is message 22 or 23, message 21
        /// if TRUNCATE reported a count, or the exception text.
        /// </summary>
        [HttpPost]
        public string updateThreshold()
        {
            int i, j, len,k;

            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            //1、从界面上获取需要更新的总的阈值数量，每行4列，计算为len行
            len = int.Parse(HttpContext.Request.Form["trCount"].ToString());
            string[,] thresholds = new string[len, 4];

            //2、获取界面数值
            string[] array = getParaList(HttpContext.Request.Form);
            for (i = 0; i < len; i++)
            {
                for (j = 0; j < 4; j++)
                {
                     // Row i, field j reads array[i*4 + j], so row 1, field 0 is array[4].
                     k = i * 4 + j;
                    thresholds[i, j] = array[k];
                }
            }

            //3、更新数据库
            StringBuilder sb = new StringBuilder();
            //3.1清空表单
            string connStr = WebConStr.GetConnStr();
            string sql = "TRUNCATE TABLE monitoringthreshold";
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                int result = comm.ExecuteNonQuery();//清空表单
                conn.Close();
                comm.Dispose();
                //3.2开始插入
                if (result == 0)
                {//清空表单成功，则进行插入数据操作
                    //批量插入
                    StringBuilder strAssets = new StringBuilder();
                    List<MySqlParameter> thresholdParams = new List<MySqlParameter>();
                        strAssets.Append("INSERT INTO monitoringthreshold VALUES ");
                        for (i = 0; i < len; i++)
                        {
                            // The first value must contain ':'; "CU1:M2" gives cuName "CU1" and
                            // devName "M2", and a value without ':' makes [1] throw into the
                            // catch.
                            string cuName = thresholds[i,0].Split(':')[0];
                            string devName = thresholds[i,0].Split(':')[1];
                            // Formatted per row as yyyy/MM/dd from the server clock.
                            string theTime = System.DateTime.Now.ToString("yyyy/MM/dd");
                            // Tuple layout is null, CU, device, date, then the three values: seven
                            // entries in table order, since the INSERT has no column list.
                            strAssets.Append("(null,@cu" + i.ToString() + ",@dev" + i.ToString() + ",@time" + i.ToString() + ",");
                            thresholdParams.Add(new MySqlParameter("@cu" + i.ToString(), cuName));
                            thresholdParams.Add(new MySqlParameter("@dev" + i.ToString(), devName));
                            thresholdParams.Add(new MySqlParameter("@time" + i.ToString(), theTime));
                            for (j = 1; j < 4; j++)
                            {
                                // Placeholders are @v{row}_{j} with j from 1 to 3, matching the
                                // three threshold values of the row.
                                string paraName = "@v" + i.ToString() + "_" + j.ToString();
                                strAssets.Append(paraName);
                                thresholdParams.Add(new MySqlParameter(paraName, thresholds[i, j] ?? ""));
                                if (j != 3)
                                {
                                    strAssets.Append(',');
                                }
                            }
                            strAssets.Append(")");
                            if (i != len - 1)
                            {
                                strAssets.Append(", ");
                            }
                        }
                        sql = strAssets.ToString();
                        conn.Open();
                        MySqlCommand comm1 = new MySqlCommand(sql, conn);
                        comm1.Parameters.AddRange(thresholdParams.ToArray());
                        result = comm1.ExecuteNonQuery();
                        conn.Close();
                        comm1.Dispose();
                        if (result > 0)
                        {
                            sb.Append(nameArr.titles[22,sysLan]);//超限阈值配置成功！
                        }
                        else
                        {
                            sb.Append(nameArr.titles[23, sysLan]);//超限阈值配置错误！
                        }
                }
                else
                {
                    sb.Append(nameArr.titles[21, sysLan]);//清空数据错误！
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }

        //获取当前年月的字符串，用于查找实时数据表
        private string currentYearMonth()
        {
            // A four-digit year and two-digit month joined by an underscore, the suffix
            // CheckAppRunning appends to realdata.
            string yearMonth = System.DateTime.Now.ToString("yyyy_MM");
            return yearMonth;
        }

        //语言界面onload加载
        [HttpGet]
        public string loadLanguageOnload()
        {         
            // Returns, as plain text, the configvalue of the lowest-ID systemconfig row named
            // languageoption, or "no Data".
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
             string sql = "SELECT configvalue FROM systemconfig WHERE configname='languageoption' ORDER BY ID LIMIT 1";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ds.Tables[0].Rows[0][0].ToString());
                }
            }
            catch(Exception e)
            {
                 sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stores systemLanguage as the value of every row named languageoption, while sysLanInt
        /// only picks the reply language; the two form fields are read separately.
        /// </summary>
        [HttpPost]
        public string updateLanguage()
        {

            //通过表单获取系统语言
            string sysLanStr = HttpContext.Request.Form["systemLanguage"].ToString();
            int sysLan = int.Parse(HttpContext.Request.Form["sysLanInt"].ToString());

            StringBuilder sb = new StringBuilder();

            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "UPDATE systemconfig SET configvalue=@configvalue WHERE configname='languageoption'";
       
         try
            {
                conn.Open();//打开通道，建立连接
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@configvalue", sysLanStr);
                int result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                // Any positive count, including several matching rows, counts as success.
                if (result > 0)
                {//更新成功
                    sb.Append(nameArr.titles[24, sysLan]);//系统语言设置成功！
                }
                else
                {//更新失败
                    sb.Append(nameArr.titles[25, sysLan]);//系统语言设置错误！
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Returns "count;keytype;licensetype" from licensekey row id 1. The count is CUnumber as
        /// an integer: 10 for the letter "A" and 0 for any other non-numeric text. With no row the
        /// reply is "0;0", two parts instead of three.
        /// </summary>
        [HttpGet]//post方法用于提交表单数据，get方法用于请求数据
        public string readLicenseNumber()
        {
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            //数据库操作
            string sql = "SELECT CUnumber,keytype,licensetype FROM licensekey WHERE id='1'";
            try
            {
                conn.Open();//打开通道，建立连接
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);//创建数据集，并用数据适配器(MySqlDataAdapter)的Fill方法生成对应数据集的数据表
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;//数据表列数
                int rows = ds.Tables[0].Rows.Count;//行数

                if (rows <= 0)
                {//没有数据
                    sb.Append("0;0");
                }
                else
                {
                    string temp = ds.Tables[0].Rows[0][0].ToString();
                    int n;
                    // TryParse accepts surrounding spaces and a sign, so "04" comes back as 4 and
                    // " 4" as 4.
                    bool isDigital = int.TryParse(temp, out n);//转化成功，n有值：2，
                    if (isDigital == false)
                    {
                        if (temp == "A") 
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
                    // keytype and licensetype are passed through as their text.
                    sb.Append(ds.Tables[0].Rows[0][1].ToString()).Append(";");
                    sb.Append(ds.Tables[0].Rows[0][2].ToString());
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Adds a new systemconfig row from the posted name, value and text without looking for an
        /// existing name; replies with message 28 or 29.
        /// </summary>
        [HttpPost]
        public string saveSetting()
        {
            string settingName = HttpContext.Request.Form["settingName"].ToString();
            string settingValue = HttpContext.Request.Form["settingValue"].ToString();
            string settingText = HttpContext.Request.Form["settingText"].ToString();
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                string sql = "INSERT INTO systemconfig (configname, configvalue, configtext) VALUES ("
                + "@configname,@configvalue,@configtext)";
                conn.Open();
                int result = 0;
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@configname", settingName);
                comm.Parameters.AddWithValue("@configvalue", settingValue);
                comm.Parameters.AddWithValue("@configtext", settingText);
                result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                
                if (result > 0)
                {
                    sb.Append(nameArr.titles[28, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[29, sysLan]);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns {"titles": [...], "rows": [[...], ...]} for systemconfig rows with id above 1.
        /// sysLan arrives as an action parameter rather than a form field. Header texts come from
        /// colength in that language, and a row whose text column is exactly "password" shows "***"
        /// as its value.
        /// </summary>
        [HttpGet]
        public string loadSettingTable(int sysLan)
        {
            string[,] colength = new string[4, 2]
            {
                { "ID","ID" },
                { "名称","Setting Name" },
                { "值","Setting Value" },
                { "描述","Setting Text" }
            };

            StringBuilder sb = new StringBuilder();
            string sql = "SELECT id,configname,configvalue,configtext FROM systemconfig WHERE id>1 ORDER BY id";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                conn.Open();
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if (rows <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    int i, j;
                    string[] titles = new string[cols];
                    string[][] rowsArr = new string[rows][];

                    // cols is 4 for this query, matching the four rows of colength; sysLan must be
                    // 0 or 1.
                    for (i = 0; i < cols; i++)
                    {
                        titles[i] = colength[i, sysLan];
                    }
                    for (i = 0; i < rows; i++)
                    {
                        rowsArr[i] = new string[cols];
                        // Masking changes only the in-memory DataTable, so the stored value stays
                        // as it is.
                        if (ds.Tables[0].Rows[i][3].ToString() == "password")
                        {
                            ds.Tables[0].Rows[i][2] = "***";
                        }
                        for (j = 0; j < cols; j++)
                        {
                            rowsArr[i][j] = ds.Tables[0].Rows[i][j].ToString();
                        }
                    }
                    Dictionary<string, object> params1 = new Dictionary<string, object>();
                    params1.Add("titles", titles);
                    params1.Add("rows", rowsArr);
                    sb.Append(JsonConvert.SerializeObject(params1));
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deletes the systemconfig row whose id equals the posted itemID and replies from the
        /// local two-row message table in the chosen language.
        /// </summary>
        [HttpPost]
        public string deleteSetting()
        {
            string[,] msg = new string[2, 2]
            {
                { "删除设置项成功！" ,"The setting is deleted successfully!"},
                { "删除设置项失败！" ,"Failed to delete the setting!"}
            };
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string itemID = HttpContext.Request.Form["itemID"].ToString();

            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            string sql = "DELETE FROM systemconfig WHERE id=@id";
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                // itemID is bound as text and compared with id on the server.
                comm.Parameters.AddWithValue("@id", itemID);
                int result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                if (result >= 0)
                {
                    return msg[0, sysLan];
                }
                return msg[1, sysLan];
            }
            catch (Exception e)
            {
                string errMsg = e.Message;
                sb.Append(errMsg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Overwrites name, value and text of the systemconfig row whose id is cid; replies with
        /// message 30 on a positive count and 31 otherwise.
        /// </summary>
        [HttpPost]
        public string updateSetting()
        {
            string settingName = HttpContext.Request.Form["settingName"].ToString();
            string settingValue = HttpContext.Request.Form["settingValue"].ToString();
            string settingText = HttpContext.Request.Form["settingText"].ToString();
            string cid = HttpContext.Request.Form["cid"].ToString();
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                string sql = "UPDATE systemconfig SET configname=@configname" +
                 ", configvalue=@configvalue, configtext=@configtext WHERE id=@id";
                conn.Open();
                int result = 0;
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddWithValue("@configname", settingName);
                comm.Parameters.AddWithValue("@configvalue", settingValue);
                comm.Parameters.AddWithValue("@configtext", settingText);
                comm.Parameters.AddWithValue("@id", cid);
                result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                
                if (result > 0)
                {
                    sb.Append(nameArr.titles[30, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[31, sysLan]);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns all inspectionconfig rows via ToJson, or "no Data" when the table is empty.
        /// </summary>
        [HttpGet]
        public string loadInspectionToSelect()
        {
            StringBuilder sb = new StringBuilder();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string sql = "SELECT * FROM inspectionconfig ORDER BY id";
            try
            {
                conn.Open();
                MySqlDataAdapter mscmd = new MySqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                mscmd.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if (rows <= 0)
                {
                    sb.Append("no Data");
                }
                else
                {
                    sb.Append(ToJson(ds.Tables[0]));//调用ToJson函数
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Updates variablename and isactive of inspectionconfig with one CASE per column. Record
        /// i, from fields inspectionName{i} and inspectionCheck{i}, goes to ID i+1. Rows with other
        /// IDs get NULL in both columns; the reply is message 32 or 33, or the exception text.
        /// </summary>
        [HttpPost]
        public string updateInspectionData()
        {
            StringBuilder sb = new StringBuilder();
            int recordTotal, i, j, result;
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string[] names = new string[2] { "inspectionName", "inspectionCheck" };
            // recordTotal sets both how many fields are read and how many WHEN branches are
            // written; 0 yields CASE ID END, which MySQL rejects.
            recordTotal = int.Parse(HttpContext.Request.Form["recordTotal"].ToString());
            string key;
            string[,] variableView = new string[recordTotal, 2];
            for (i = 0; i < recordTotal; i++)
            {
                for (j = 0; j < 2; j++)
                {
                    key = names[j] + i.ToString();
                    variableView[i, j] = HttpContext.Request.Form[key];
                }
            }
            // 批量更新
            StringBuilder strSql = new StringBuilder();
            // The SQL and its parameters are built before the try, so only the database call is
            // covered by the catch.
            List<MySqlParameter> inspectionParams = new List<MySqlParameter>();
            strSql.Append("UPDATE inspectionconfig SET variablename=CASE ID ");
            for (i = 0; i < recordTotal; i++)
            {
                strSql.Append(string.Format("WHEN {0} THEN @name{1} ", i + 1, i));
                inspectionParams.Add(new MySqlParameter("@name" + i.ToString(), variableView[i, 0] ?? ""));
            }
            strSql.Append("END, isactive=CASE ID ");
            for (i = 0; i < recordTotal; i++)
            {
                strSql.Append(string.Format("WHEN {0} THEN @check{1} ", i + 1, i));
                inspectionParams.Add(new MySqlParameter("@check" + i.ToString(), variableView[i, 1] ?? ""));
            }
            strSql.Append("END");
            string sql = strSql.ToString();
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            try
            {
                conn.Open();
                MySqlCommand comm = new MySqlCommand(sql, conn);
                comm.Parameters.AddRange(inspectionParams.ToArray());
                result = comm.ExecuteNonQuery();
                conn.Close();
                comm.Dispose();
                if (result > 0)
                {
                    sb.Append(nameArr.titles[32, sysLan]);
                }
                else
                {
                    sb.Append(nameArr.titles[33, sysLan]);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                sb.Append(msg);
            }

            return sb.ToString();
        }

    }
}
