/*
 * Answers HTTP GET requests for the detail page with data read from MySQL tables whose names end
 * in the current year and month. Most actions take one query value of the form 'first:second',
 * split it on the colon and bind both halves as statement parameters, then format the rows as
 * semicolon-separated text or as JSON. The curve and process-state actions first call
 * checkChannelName, and only channels that have a stored name enter their select list, under
 * backtick-quoted aliases. Failures inside each database block are not rethrown: the exception
 * message is returned as the response text in place of data.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// Routes every public action by controller and method name, so readGaugeData is reached at
    /// DetailInfor/readGaugeData; checkChannelName is kept out of routing by its NonAction
    /// attribute.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class DetailInforController : Controller
    {
        /// <summary>
        /// Label lookup indexed as [row, language]: column 0 holds the Chinese text that the event
        /// table stores and column 1 an English label. readEventData's switch uses fixed row
        /// numbers, from 0 for the run state to 9 for the stop label that serves as its default.
        /// </summary>
        static class nameArr
        {
            /// <summary>
            /// Ten rows; inserting or reordering a row shifts every index that is hard-coded in
            /// readEventData's switch, so the two must change together.
            /// </summary>
            public static string[,] titles = { { "运行", "Run" }, { "故障", "Fault" }, { "报警", "Alarm" }, { "初始化", "Initiating"}, { "等待启动", "Stand-by" }, {"拓扑结构错误", "Wrong Topology"}, { "直流母线电压峰值超限", "Vdc Threshold Exceeded" }, { "电流峰值超限", "Current Threshold Exceeded"}, { "IGBT温度峰值超限", "IGBT Temperature Threshold Exceeded" }, { "停机", "Stop" } };
        }

        /// <summary>
        /// 读取repeaterMonitor表单条数据，包括：直流母线电压、电流、功率、转速/频率、转矩/力矩、网侧频率（仅限ALM/SLM）
        /// </summary>
        [HttpGet]
        public string readGaugeData()
        {
            // Suffix in yyyy_MM form taken from the server clock, so only the table for the
            // current month is read.
            string currYM = currentYearMonth();
            // axisName must look like 'device:converter'. A missing value or one without a colon
            // throws in the Split or index step below, which sits before the try, so that error is
            // not turned into reply text; anything after a second colon is ignored.
            string axisName = (string)HttpContext.Request.Query["axisName"];
            string axisType = HttpContext.Request.Query["axisType"].ToString();

            StringBuilder sb = new StringBuilder();

            // Connection string for the measurement tables; the curve and state actions further
            // down use GetConnStr_DT instead.
            string conn = WebConStr.GetConnStr();

            int i;

            string sqlText = "";

            string[] strA = axisName.Split(':');

            string devName = strA[0], cvtName = strA[1];

            // The type is matched by substring, checked in the order ALM, SLM, BLM and then
            // everything else, so a type string containing more than one of these tokens takes the
            // first branch that matches.
            if (axisType.Contains("ALM"))
            {
                // ALM and SLM tables supply only three values here; the formatting step pads them
                // with three zero fields so every branch answers with six fields.
                sqlText = "SELECT 直流母线电压,实际电流,实际功率 FROM realdata_alm" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";
            }
            else if (axisType.Contains("SLM"))
            {
                sqlText = "SELECT 直流母线电压,实际电流,实际功率 FROM realdata_slm" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";
            }
            else if (axisType.Contains("BLM"))
            {
                // BLM needs no query: six zero fields are returned at once, matching the six-field
                // layout that the other branches produce.
                sb.Append("0").Append(";"); 
                sb.Append("0").Append(";");
                sb.Append("0").Append(";");
                sb.Append("0").Append(";");
                sb.Append("0").Append(";");
                sb.Append("0");
                return sb.ToString();
            }
            else
            {
                // Other types read six columns and join them in select order, so the order of this
                // column list is the order of fields in the reply.
                sqlText = "SELECT 速度实际值,实际电流,电机负荷率,直流母线电压,变频器温度,电机温度 FROM realdata" + currYM
                      + " WHERE 设备名称=@devName"
                      + " AND 变频器名称=@cvtName"
                      + " ORDER BY ID DESC LIMIT 1";
            }

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                // Opening happens inside the try, so an unreachable server comes back as message
                // text rather than as an exception.
                MyCon.Open();
                // Device and converter go in as parameters; only the month suffix and fixed column
                // lists are concatenated into the statement text.
                MySqlConnector.MySqlDataAdapter adapter = new MySqlConnector.MySqlDataAdapter(sqlText, MyCon);
                adapter.SelectCommand.Parameters.AddWithValue("@devName", devName);
                adapter.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // The connection is closed as soon as the DataSet is filled; all formatting below
                // works on the in-memory copy.
                MyCon.Close();
                adapter.Dispose();

                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;
                // No row for this pair in the current month's table: six dashes, separated by
                // semicolons with none trailing, keep the field count at six.
                if (rowlength == 0)
                {
                    sb.Append("-").Append(';');
                    sb.Append("-").Append(';');
                    sb.Append("-").Append(';');
                    sb.Append("-").Append(';');
                    sb.Append("-").Append(';');
                    sb.Append("-");
                }
                else
                {
                    // Each of the three values is followed by a semicolon, then '0;0;0' is added,
                    // e.g. '540;12.3;5.1;0;0;0' for three stored values 540, 12.3 and 5.1.
                    if (axisType.Contains("ALM") || axisType.Contains("SLM"))
                    {
                        for (i = 0; i < collength; i++)
                        {
                            sb.Append(ds.Tables[0].Rows[0][i]);
                            sb.Append(';');
                        }
                        sb.Append("0").Append(';');
                        sb.Append("0").Append(';');
                        sb.Append("0");
                    }
                    else
                    {
                        // The separator is written only between columns, so six columns give five
                        // semicolons and no trailing one.
                        for (i = 0; i < collength; i++)
                        {
                            sb.Append(ds.Tables[0].Rows[0][i]);
                            if (i != (collength - 1))
                            {
                                sb.Append(';');
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure from Open through formatting lands here; the message is appended to
                // the builder and returned, and the connection is disposed.
                string s = e.Message;
                sb.Append(s);
                MyCon.Dispose();
            }
            return sb.ToString();
        }

        /// <summary>
        /// 读取eventrecord中的事件数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string readEventData()
        {
            // axisName is 'device:converter' and sysLan is the language column of nameArr;
            // Convert.ToInt32 turns a missing sysLan into 0, which selects the Chinese labels.
            string devName_cvtName = (string)HttpContext.Request.Query["axisName"];
            int i, j;
            int isZh = Convert.ToInt32((string)HttpContext.Request.Query["sysLan"]);

            StringBuilder strb = new StringBuilder();

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);
            try
            {
                MyCon.Open();
                DateTime dt = DateTime.Now;
                // Same yyyy_MM form as currentYearMonth, so the event table read is the one for
                // the current month.
                string monthStr = dt.ToString("yyyy_MM");
                string[] strA = devName_cvtName.Split(':');
                string devName = strA[0], cvtName = strA[1];

                // ID DESC LIMIT 100 takes the hundred newest events; the loop below walks them
                // from the last index back to 0, so the reply lists those events oldest first.
                string strSql = "SELECT 日期,时间,事件类型,故障代码,报警代码,事件等级 FROM eventrecord" + monthStr
                                + " WHERE 设备名称=@devName"
                                + " AND 变频器名称=@cvtName"
                                + " ORDER BY ID DESC LIMIT 100";

                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@devName", devName);
                da.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();
                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;
                // An empty result answers with the literal 'no Data' rather than an empty string.
                if (rowlength <= 0)
                {
                    strb.Append("no Data");
                }
                else
                {
                    for (j = rowlength - 1; j >= 0; j--)
                    {
                        string occured_date;//记录事件产生的日期

                        //记录事件产生的日期
                        occured_date = ds.Tables[0].Rows[j][0].ToString();

                        //记录事件产生的时间
                        string occured_time = ds.Tables[0].Rows[j][1].ToString();
                        // Keeps only the text before the first space of the stored time, e.g.
                        // '08:15:30 extra' becomes '08:15:30'; a value with no space is kept
                        // whole.
                        occured_time = occured_time.Split(' ')[0];
                        string occured_time_all = occured_date + " " + occured_time;

                        //记录事件类型、故障代码、报警代码
                        string event_type = ds.Tables[0].Rows[j][2].ToString();
                        // Both codes are read for every row; the switch below decides which one,
                        // if either, is shown.
                        string flt_code = ds.Tables[0].Rows[j][3].ToString();
                        string alm_code = ds.Tables[0].Rows[j][4].ToString();

                        //记录事件等级
                        string event_grade = ds.Tables[0].Rows[j][5].ToString();
                        // The grade overrides the stored type: grade 2 is always reported as a
                        // fault and grade 1 as an alarm, whatever the type column says, so those
                        // rows show the fault or alarm code; other grades keep the stored type
                        // text.
                        if (event_grade == "2")
                        {
                            event_type = "故障";
                        }
                        else if (event_grade == "1")
                        {
                            event_type = "报警";
                        }

                        //映射中英文
                        string event_description = "";
                        string description_value = "";
                        // Maps the stored Chinese type text to a row of nameArr and picks the code
                        // to show: the fault code for faults and the three threshold-exceeded
                        // types, the alarm code for alarms, nothing otherwise. Any text not listed
                        // falls to row 9, the stop label. A sysLan other than 0 or 1 makes the
                        // array index throw, and the catch returns that message.
                        switch (event_type)
                        {
                            case "运行":
                                event_description = nameArr.titles[0,isZh];
                                description_value = "";
                                break;
                            case "故障":
                                event_description = nameArr.titles[1, isZh];
                                description_value = flt_code;
                                break;
                            case "报警":
                                event_description = nameArr.titles[2, isZh];
                                description_value = alm_code;
                                break;
                            case "初始化":
                                event_description = nameArr.titles[3, isZh];
                                description_value = "";
                                break;
                            case "等待启动":
                                event_description = nameArr.titles[4, isZh];
                                description_value = "";
                                break;
                            case "拓扑结构错误":
                                event_description = nameArr.titles[5, isZh];
                                description_value = "";
                                break;
                            case "直流母线电压峰值超限":
                                event_description = nameArr.titles[6, isZh];
                                description_value = flt_code;
                                break;
                            case "电流峰值超限":
                                event_description = nameArr.titles[7, isZh];
                                description_value = flt_code;
                                break;
                            case "IGBT温度峰值超限":
                                event_description = nameArr.titles[8, isZh];
                                description_value = flt_code;
                                break;
                            default:
                                event_description = nameArr.titles[9, isZh];
                                description_value = "";
                                break;
                        }

                        // Each event becomes 'date time;label;code;grade', e.g. a grade-2 row in
                        // English reads '<date> 08:15:30;Fault;<fault code>;2'.
                        strb.Append(occured_time_all).Append(';');
                        strb.Append(event_description).Append(';');
                        strb.Append(description_value).Append(';');
                        strb.Append(event_grade);
                        
                        // Lines are separated by CRLF with none after the last one, because the
                        // loop ends at index 0.
                        if (j != 0)
                        {
                            strb.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                strb.Append(s);
                MyCon.Dispose();
            }
            return strb.ToString();
        }

        /// <summary>
        /// 读取eventrecord中的事件数据，提供给前端的表格使用
        /// </summary>
        [HttpGet]
        public string readEventDataForTable()
        {
            // Same inputs as readEventData, but here sysLan chooses which stored type column is
            // read instead of translating labels in code.
            string devName_cvtName = (string)HttpContext.Request.Query["axisName"];
            int i, j;
            int isZh = Convert.ToInt32((string)HttpContext.Request.Query["sysLan"]);

            StringBuilder strb = new StringBuilder();

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            // Only these two fixed column names can reach the statement text: sysLan 0 reads 事件类型
            // and 1 reads 事件类型_en; any other value throws inside the try and comes back as the
            // message.
            string[] fieldArr = new string[2] { "事件类型", "事件类型_en" };
            try
            {
                MyCon.Open();
                DateTime dt = DateTime.Now;
                string monthStr = dt.ToString("yyyy_MM");
                string[] strA = devName_cvtName.Split(':');
                string devName = strA[0], cvtName = strA[1];
                string chosedField = fieldArr[isZh];
                // Newest hundred events, written oldest first by the reverse loop below, as in
                // readEventData.
                string strSql = "SELECT 日期,时间,"+ chosedField+",故障代码,报警代码,事件等级 FROM eventrecord" + monthStr
                                + " WHERE 设备名称=@devName"
                                + " AND 变频器名称=@cvtName"
                                + " ORDER BY ID DESC LIMIT 100";

                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@devName", devName);
                da.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();
                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;
                if (rowlength <= 0)
                {
                    strb.Append("no Data");
                }
                else
                {
                    for (j = rowlength - 1; j >= 0; j--)
                    {
                        string occured_date;//记录事件产生的日期

                        //记录事件产生的日期
                        occured_date = ds.Tables[0].Rows[j][0].ToString();

                        //记录事件产生的时间
                        string occured_time = ds.Tables[0].Rows[j][1].ToString();
                        occured_time = occured_time.Split(' ')[0];
                        string occured_time_all = occured_date + " " + occured_time;

                        //记录事件类型、故障代码、报警代码
                        string event_type = ds.Tables[0].Rows[j][2].ToString();
                        string flt_code = ds.Tables[0].Rows[j][3].ToString();
                        string alm_code = ds.Tables[0].Rows[j][4].ToString();

                        //记录事件等级
                        string event_grade = ds.Tables[0].Rows[j][5].ToString();

                        string description;
                        string code;
                        // The grade decides only which code is shown: 2 takes the fault code, 1
                        // the alarm code, and 0 or any other grade none. The description is the
                        // stored type text in every case, unlike readEventData, where the grade
                        // also rewrites the type.
                        switch (event_grade)
                        {
                            case "2":
                                description = event_type;
                                code = flt_code;
                                break;
                            case "1":
                                description = event_type;
                                code = alm_code;
                                break;
                            case "0":
                                description = event_type;
                                code = "";
                                break;
                            default:
                                description = event_type;
                                code = "";
                                break;
                        }



                        // Same 'date time;description;code;grade' line layout and CRLF separation
                        // as readEventData.
                        strb.Append(occured_time_all).Append(';');
                        strb.Append(description).Append(';');
                        strb.Append(code).Append(';');
                        strb.Append(event_grade);
                        
                        if (j != 0)
                        {
                            strb.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                strb.Append(s);
                MyCon.Dispose();
            }
            return strb.ToString();
        }

        /// <summary>
        /// Reads the newest row for the pair and returns six display strings: four measurements
        /// with units attached, then the fault code and the alarm code, each shown as 无 (none) when
        /// it is '0'.
        /// </summary>
        [HttpGet]
        public string readLabelData()
        {
            string currYM = currentYearMonth();

            string axisName = (string)HttpContext.Request.Query["axisName"];
            string axisType = HttpContext.Request.Query["axisType"].ToString();

            // axisName must contain a colon; the split happens before the try, so a malformed
            // value throws out of the action.
            string[] strA = axisName.Split(':');
            string devName = strA[0];
            string cvtName = strA[1];
            string sqlText;
            // Unit suffixes parallel to the six selected columns by index; the last two stay empty
            // because the code columns carry no unit.
            string[] SIunitArr = new string[6];

            // Same substring order as readGaugeData: ALM, then SLM, then BLM, then all other
            // types.
            if (axisType.Contains("ALM"))
            {
                sqlText = "SELECT 直流母线电压, 实际电流, 实际功率, 网侧频率, 故障代码, 报警代码 FROM realdata_alm" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";
                SIunitArr[0] = "V";
                SIunitArr[1] = "A";
                SIunitArr[2] = "kW";
                SIunitArr[3] = "Hz";
                SIunitArr[4] = "";
                SIunitArr[5] = "";
            }
            else if (axisType.Contains("SLM"))
            {
                sqlText = "SELECT 直流母线电压, 实际电流, 实际功率, 网侧频率, 故障代码, 报警代码 FROM realdata_slm" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";
                SIunitArr[0] = "V";
                SIunitArr[1] = "A";
                SIunitArr[2] = "kW";
                SIunitArr[3] = "Hz";
                SIunitArr[4] = "";
                SIunitArr[5] = "";
            }
            else if (axisType.Contains("BLM"))
            {
                // BLM reads the control word, status word and state in place of current, power and
                // frequency, so only the first field gets a unit.
                sqlText = "SELECT 直流母线电压, 控制字, 状态字, 状态, 故障代码, 报警代码 FROM realdata_blm" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";
                SIunitArr[0] = "V";
                SIunitArr[1] = "";
                SIunitArr[2] = "";
                SIunitArr[3] = "";
                SIunitArr[4] = "";
                SIunitArr[5] = "";
            }
            else
            {
                // The first two columns are ratios that the formatting step scales by 100 to fit
                // the percent unit.
                sqlText = "SELECT 变频器负荷率, 电机负荷率, 实际运行时间, 变频器进风口温度, 故障代码, 报警代码 FROM realdata" + currYM
                          + " WHERE 设备名称=@devName"
                          + " AND 变频器名称=@cvtName"
                          + " ORDER BY ID DESC LIMIT 1";

                SIunitArr[0] = "%";
                SIunitArr[1] = "%";
                SIunitArr[2] = "h";
                SIunitArr[3] = "℃";
                SIunitArr[4] = "";
                SIunitArr[5] = "";
            }

            int i;

            StringBuilder strb = new StringBuilder();

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(sqlText, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@devName", devName);
                da.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();
                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;
                // No row: six dashes, the same placeholder layout as readGaugeData.
                if (rowlength == 0)
                {
                    strb.Append("-").Append(';');
                    strb.Append("-").Append(';');
                    strb.Append("-").Append(';');
                    strb.Append("-").Append(';');
                    strb.Append("-").Append(';');
                    strb.Append("-");
                }
                else
                {
                    // 'LM' matches ALM, SLM and BLM alike, since each contains it; their first two
                    // values are printed as stored, with the unit appended directly.
                    if (axisType.Contains("LM"))
                    {
                        strb.Append(ds.Tables[0].Rows[0][0] + SIunitArr[0]).Append(';');

                        strb.Append(ds.Tables[0].Rows[0][1] + SIunitArr[1]).Append(';');
                    }
                    else
                    {
                        // Other types hold the load values as fractions: each is parsed,
                        // multiplied by 100 and rounded to two places, e.g. 0.8734 becomes 87.34
                        // and prints as '87.34%'. A NULL cell gives an empty string, which
                        // double.Parse rejects, so the reply becomes the error message.
                        double tmp;
                        tmp = double.Parse(ds.Tables[0].Rows[0][0].ToString());
                        tmp *= 100;
                        string s = Math.Round(tmp, 2).ToString();
                        strb.Append(s + SIunitArr[0]).Append(';');

                        tmp = double.Parse(ds.Tables[0].Rows[0][1].ToString());
                        tmp *= 100;
                        s = Math.Round(tmp, 2).ToString();
                        strb.Append(s + SIunitArr[1]).Append(';');
                    }


                    // The third and fourth selected columns are printed as stored with their
                    // units, e.g. '1234h' for the runtime column in the default branch, or the
                    // bare status values for BLM.
                    strb.Append(ds.Tables[0].Rows[0][2] + SIunitArr[2]).Append(';');

                    strb.Append(ds.Tables[0].Rows[0][3] + SIunitArr[3]).Append(';');

                    // A fault code of '0' shows as 无, the Chinese for none; no language parameter
                    // is read by this action, so this text does not change with the page language.
                    if (ds.Tables[0].Rows[0][4].ToString() == "0")
                    {
                        strb.Append('无').Append(';');
                    }
                    else
                    {
                        strb.Append(ds.Tables[0].Rows[0][4]);
                        strb.Append(';');
                    }

                    // The alarm code is handled the same way but closes the string, so no
                    // separator follows it.
                    if (ds.Tables[0].Rows[0][5].ToString() == "0")
                    {
                        strb.Append("无");
                    }
                    else
                    {
                        strb.Append(ds.Tables[0].Rows[0][5]);
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                strb.Append(s);
                MyCon.Dispose();
            }
            return strb.ToString();
        }

        /// <summary>
        /// 详情界面-故障信息-读取故障解决方案
        /// </summary>
        [HttpGet]
        public string readFaultSolution()
        {
            // faultCode is a comma list such as 'F100,A200'. faultValue, when present, is a comma
            // list in the same order whose entries each have the form 'bin/dec/hex'.
            string faultCode = (string)HttpContext.Request.Query["faultCode"];
            string faultValue = (string)HttpContext.Request.Query["faultValue"];

            string[] arr = faultCode.Split(',');
            StringBuilder sb = new StringBuilder();
            // Builds one placeholder per code, '@code0,@code1,...', so the IN list has exactly as
            // many entries as the parameters added later in the same order.
            for (int i = 0; i < arr.Length; i++)
            {
                sb.Append("@code" + i);
                if (i != (arr.Length - 1))
                {
                    sb.Append(',');
                }
            }

            // Selects the solution table and the caption language below: 0 picks faultsolution and
            // the Chinese caption, 1 picks faultsolution_en; a missing value counts as 0.
            int isZh = Convert.ToInt32((string)HttpContext.Request.Query["sysLan"]);

            string axisType = HttpContext.Request.Query["axisType"].ToString();

            string[] tableNameArray = new string[2] { "faultsolution", "faultsolution_en" };

            StringBuilder sb2 = new StringBuilder();

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);
            // MySQL substr(x,2) drops the stored code's first character and each parameter drops
            // the posted one's, so matching ignores the leading letter: 'F100' also finds a stored
            // 'A100', both comparing as '100'. Rows must also match the posted axisType.
            string strSql = "SELECT 故障报警代码,故障报警描述,故障报警原因,故障报警解决措施,找答案链接 FROM " + tableNameArray[isZh] + " WHERE substr(故障报警代码,2) IN (" + sb.ToString() + ") AND 设备类型=@axisType";

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                for (int i = 0; i < arr.Length; i++)
                {
                    // Substring(1) needs a non-empty entry; an empty list item, such as one left
                    // by a trailing comma, throws here and the message is returned.
                    da.SelectCommand.Parameters.AddWithValue("@code" + i, arr[i].Substring(1));
                }
                da.SelectCommand.Parameters.AddWithValue("@axisType", axisType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();
                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;

                if (rowlength <= 0)
                {
                    sb2.Append("no Data");
                }
                else
                {
                    // Without faultValue the rows are serialized unchanged; with it, each row's
                    // code cell gets the posted value appended as HTML.
                    if (faultValue != null)
                    { 
                        string[] arr1 = faultValue.Split(',');
                        for (int i = 0; i < rowlength; i++)
                        {
                            // the value posted with this row's own code (rows come in table order)
                            string[] arr2 = arr1[Array.FindIndex(arr, c => c.Substring(1) == ds.Tables[0].Rows[i][0].ToString().Substring(1))].Split("/");
                            // Each part is HTML-encoded before it is spliced into markup, so a
                            // character such as '<' in a posted value arrives as an entity, not as
                            // a tag.
                            for (int n = 0; n < arr2.Length; n++)
                            {
                                arr2[n] = WebUtility.HtmlEncode(arr2[n]);
                            }
                            // sysLan 0 writes the Chinese caption and anything else the English
                            // one. The entry needs at least three '/'-separated parts or arr2[2]
                            // throws; e.g. '101/5/0x5' appends BIN 101, DEC 5 and HEX 0x5 under
                            // the code.
                            if (isZh == 0)
                            {
                                ds.Tables[0].Rows[i][0] = ds.Tables[0].Rows[i][0] + "<br><br>故障值<br>二进制：" + arr2[0] + "<br>十进制：" + arr2[1] + "<br>十六进制：" + arr2[2];
                            }
                            else
                            {
                                ds.Tables[0].Rows[i][0] = ds.Tables[0].Rows[i][0] + "<br><br>Fault value<br>BIN: " + arr2[0] + "<br>DEC: " + arr2[1] + "<br>HEX: " + arr2[2];
                            }
                        }
                    }
                    // Serialized by ToJson as an array of objects keyed by column name, every
                    // value a string, including the code cell that now carries HTML.
                    sb2.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb2.Append(s);
                MyCon.Dispose();
            }
            return sb2.ToString();
        }

        /// <summary>
        /// 详情界面-故障信息-读取维护记录
        /// </summary>
        [HttpGet]
        public string readUserRecords()
        {
            // Same comma list of codes as readFaultSolution, matched the same way with the first
            // character dropped on both sides; no device-type filter applies here.
            string faultCode = (string)HttpContext.Request.Query["faultCode"];

            StringBuilder sb2 = new StringBuilder();


            string[] arr = faultCode.Split(',');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                sb.Append("@code" + i);
                if (i != (arr.Length - 1))
                {
                    sb.Append(',');
                }
            }
            // Returns every column of up to the hundred newest matching maintenance records,
            // newest first, since nothing reverses them afterwards.
            string strSql = "SELECT * FROM maintenancerecord WHERE substr(故障报警代码,2) IN (" + sb.ToString() + ") ORDER BY Id DESC LIMIT 100";

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                for (int i = 0; i < arr.Length; i++)
                {
                    da.SelectCommand.Parameters.AddWithValue("@code" + i, arr[i].Substring(1));
                }
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();

                int rowLength = ds.Tables[0].Rows.Count;

                int collength = ds.Tables[0].Columns.Count;
                
                // Rows are serialized by ToJson; an empty result answers 'no Data'.
                if (rowLength > 0)
                {
                    sb2.Append(ToJson(ds.Tables[0]));
                }
                else
                {
                    sb2.Append("no Data");
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb2.Append(s);
                MyCon.Dispose();
            }

            return sb2.ToString();
        }

        /// <summary>
        /// 详细信息-自定义数据信息-查询userdefined表数据
        /// </summary>
        [HttpGet]
        public string userdataAI()
        {
            // Reads recent analog values from the current month's userdefined table and returns
            // them as a header line plus semicolon-separated rows.
            string currYM = currentYearMonth();

            string axisName = (string)HttpContext.Request.Query["axisName"];

            // AICount is parsed before the try, so a missing or non-numeric value throws out of
            // the action rather than coming back as text.
            int AICount = int.Parse((string)HttpContext.Request.Query["AICount"]);

            //拼接SQL查询参数
            StringBuilder sqlCol = new StringBuilder();

            // Column list data1..dataN built from the counter alone, e.g. AICount 3 gives
            // 'data1,data2,data3'; no request text enters these names.
            for (int i = 0; i < AICount; i++)
            {
                sqlCol.Append("data").Append(i + 1);
                if (i != AICount - 1)
                {
                    sqlCol.Append(",");
                }
            }

            // Display names come from query values AIPara1..AIParaN and are used only in the
            // header line, in the same order as the data columns.
            string[] AINameArr = new string[AICount];
            for (int i = 0; i < AICount; i++)
            {
                string AIName = "AIPara" + (i + 1);
                AINameArr[i] = (string)HttpContext.Request.Query[AIName];
            }

            StringBuilder strb = new StringBuilder();

            string[] strA = axisName.Split(':');
            string devName = strA[0];
            string cvtName = strA[1];
            string conn = WebConStr.GetConnStr();
            MySqlConnector.MySqlConnection mySqlConnection = new MySqlConnector.MySqlConnection(conn);

            // Id, date and time lead every row, then the N data columns; the thousand newest rows
            // are fetched.
            string strSql = string.Format("SELECT Id,日期,时间,{0} " +
                                          "FROM userdefined{1} " +
                                          "WHERE 设备名称=@devName AND 变频器名称=@cvtName " +
                                          "ORDER BY ID DESC LIMIT 1000", sqlCol, currYM);
            try
            {
                mySqlConnection.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, mySqlConnection);
                da.SelectCommand.Parameters.AddWithValue("@devName", devName);
                da.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                da.Fill(ds);
                mySqlConnection.Close();

                da.Dispose();

                int columnLength = ds.Tables[0].Columns.Count;
                int rowLength = ds.Tables[0].Rows.Count;

                // 'no Data' returns early from inside the try, so the header is written only when
                // rows exist.
                if (rowLength <= 0)
                {
                    strb.Append("no Data");
                    return strb.ToString();
                }
                else
                {
                    // Header reads 'ID;日期;时间;' then the N names and a CRLF, giving 3+N fields to
                    // line up with each data row.
                    strb.Append("ID").Append(";");
                    strb.Append("日期").Append(";");
                    strb.Append("时间").Append(";");
                    for (int i = 0; i < AICount; i++)
                    {
                        strb.Append(AINameArr[i]);
                        if (i != AICount - 1)
                        {
                            strb.Append(';');
                        }
                    }
                    strb.Append("\r\n");
                }

                // Rows are written from the last index back to 0, which turns the newest-first
                // result into oldest-first lines; the last line has no trailing CRLF.
                for (int j = rowLength - 1; j >= 0; j--)
                {
                    for (int i = 0; i < columnLength; i++)
                    {
                        strb.Append(ds.Tables[0].Rows[j][i]);
                        if (i != columnLength - 1)
                        {
                            strb.Append(';');
                        }
                    }

                    if (j != 0)
                    {
                        strb.Append("\r\n");
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                strb.Append(s);
                mySqlConnection.Dispose();
            }
            return strb.ToString();
        }

        /// <summary>
        /// 详细信息-自定义数据信息-查询userdefined表开关量
        /// </summary>
        [HttpGet]
        public string getUserDI()
        {
            string currYM = currentYearMonth();

            string axisName = (string)HttpContext.Request.Query["axisName"];

            // DICount sets how many switch-state columns to read; like AICount it is parsed before
            // the try.
            int DICount = int.Parse((string)HttpContext.Request.Query["DICount"]);

            //拼接SQL查询参数
            string devName;
            string cvtName;

            // axisName must contain a colon; the split runs before the try.
            string[] strA = axisName.Split(':');
            devName = strA[0];
            cvtName = strA[1];

            StringBuilder strSqlCol = new StringBuilder();

            // Switch columns start at data9: DICount 3 selects 'data9,data10,data11'.
            for (int i = 0; i < DICount; i++)
            {
                strSqlCol.Append("data").Append(i + 9);
                if (i != DICount - 1)
                {
                    strSqlCol.Append(",");
                }
            }

            string strSql = string.Format("SELECT {0} FROM userdefined{1} WHERE 设备名称=@devName AND 变频器名称=@cvtName ORDER BY ID DESC LIMIT 1", strSqlCol, currYM);

            StringBuilder strb = new StringBuilder();

            string conn = WebConStr.GetConnStr();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@devName", devName);
                da.SelectCommand.Parameters.AddWithValue("@cvtName", cvtName);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();
                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;
                // No row: one dash per requested column, so the field count still equals DICount.
                if (rowlength == 0)
                {
                    for (int i = 0; i < DICount; i++)
                    {
                        strb.Append("-");
                        if (i != DICount - 1)
                        {
                            strb.Append(';');
                        }
                    }
                }
                else
                {
                    // Only the newest row is read; its values are joined by semicolons in column
                    // order, with none trailing.
                    for (int i = 0; i < collength; i++)
                    {
                        strb.Append(ds.Tables[0].Rows[0][i]);
                        if (i != collength - 1)
                        {
                            strb.Append(';');
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                strb.Append(s);
                MyCon.Dispose();
            }
            return strb.ToString();
        }


        /// <summary>
        /// 读取和设备轴名称相同的表格(振动速度RMS RMS指标)，获取时变曲线所需数据
        /// </summary>
        /// <param name="axisName">设备轴名称</param>
        [HttpGet]
        public string readTimeCurve1(string axisName, string MachineType)
        {
            // axisName and MachineType are bound from the request by name; axisName here is
            // 'production line:equipment', and the three values together pick rows from the
            // current month's realdata table on the GetConnStr_DT connection.
            StringBuilder sb = new StringBuilder();

            string currYM = currentYearMonth();

            string productItemName, equipName;

            string[] strA = axisName.Split(':');
            productItemName = strA[0];
            equipName = strA[1];

            // Called outside the try: if the asset lookup fails or finds no row, the exception
            // leaves the action instead of being returned as text.
            Dictionary<string, string> channelNameDict = checkChannelName(axisName, MachineType);

            string strSql = "";


            string tmpSQL = "SELECT 日期,时间 ";

            // Each channel with a non-blank name adds its velocity column under an alias of that
            // name plus '_vRMS', e.g. 'Pump1' gives `Pump1_vRMS`; blank channels are left out, so
            // the column count ranges from 2 to 6.
            if (!string.IsNullOrWhiteSpace(channelNameDict["channel1"]))
            {
                tmpSQL += ", 振动速度Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_vRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel2"]))
            {
                tmpSQL += ", 振动速度Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_vRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel3"]))
            {
                tmpSQL += ", 振动速度Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_vRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel4"]))
            {
                tmpSQL += ", 振动速度Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_vRMS") + " ";
            }

            tmpSQL += " FROM realdata" + currYM;

            // Line, equipment and machine type are bound as parameters; the thousand newest rows
            // come back newest first.
            strSql = tmpSQL + " WHERE 产线名称=@productItemName"
                    + " AND 设备名称=@equipName"
                    + " AND 机械类型=@machineType"
                    + " ORDER BY Id DESC LIMIT 1000";




            string conn = WebConStr.GetConnStr_DT();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@productItemName", productItemName);
                da.SelectCommand.Parameters.AddWithValue("@equipName", equipName);
                da.SelectCommand.Parameters.AddWithValue("@machineType", MachineType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();

                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;

                if (rowlength <= 0)
                {
                    sb.Append("no Data");
                    return sb.ToString();
                }
                int i, j, k;
                // Every column after date and time is one channel series, so titles and ydata have
                // collength-2 entries, zero when no channel is named.
                string[] titles = new string[collength - 2];
                string[] xdata = new string[rowlength];

                string[][] ydata = new string[collength - 2][];

                for (i = 0; i < collength - 2; i++)
                {
                    titles[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                }

                // Each x value is a millisecond timestamp: the date and the first token of the
                // time are joined with a comma and parsed, turned into milliseconds by
                // DateTimeToTimestamp, then the number before the first 'm' in the second token is
                // added, e.g. '08:15:30 250ms' adds 250. A time without a second token throws at
                // [1] and the reply becomes the message.
                for (j = 0; j < rowlength; j++)
                {
                    string strDate = ds.Tables[0].Rows[j][0].ToString();
                    string strTimeNoSplit = ds.Tables[0].Rows[j][1].ToString();
                    string strTime = strTimeNoSplit.Split(' ')[0];
                    strTime = strDate + ',' + strTime;
                    string strTimeMsec = strTimeNoSplit.Split(' ')[1];
                    string strTimeMs = strTimeMsec.Split('m')[0];
                    int nTimeMs = int.Parse(strTimeMs);

                    DateTime conTime = DateTime.Parse(strTime);

                    long timestmp;
                    timestmp = DateTimeToTimestamp(conTime);
                    long timestmpMs = timestmp + nTimeMs;

                    xdata[j] = timestmpMs.ToString();
                }

                for (i = 0; i < collength - 2; i++)
                {
                    ydata[i] = new string[rowlength];
                    for (k = 0; k < rowlength; k++)
                    {
                        double tmp;
                        tmp = Convert.ToDouble(ds.Tables[0].Rows[k][i + 2]);
                        tmp = Math.Round(tmp, 2);
                        ydata[i][k] = tmp.ToString();
                    }
                }

                // JSON shape is {"titles":[...],"xdata":[...],"ydata":[[...],...]}, with every
                // number serialized as a string.
                Dictionary<string, Object> dict_all = new Dictionary<string, Object>();
                dict_all.Add("titles", titles);
                dict_all.Add("xdata", xdata);
                dict_all.Add("ydata", ydata);

                string x = JsonSerializer.Serialize(dict_all);

                sb.Append(x);
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb.Append(s);
                MyCon.Dispose();
            }

            return sb.ToString();
        }


        /// <summary>
        /// 读取和设备轴名称相同的表格(振动加速度RMS RMS指标)，获取时变曲线所需数据
        /// </summary>
        /// <param name="axisName">设备轴名称</param>
        [HttpGet]
        public string readTimeCurve2(string axisName, string MachineType)
        {
            // Same flow as readTimeCurve1, but the series are the acceleration columns under
            // '_aRMS' aliases.
            StringBuilder sb = new StringBuilder();

            string currYM = currentYearMonth();

            string productItemName, equipName;

            string[] strA = axisName.Split(':');
            productItemName = strA[0];
            equipName = strA[1];

            // Asset lookup outside the try, as in readTimeCurve1.
            Dictionary<string, string> channelNameDict = checkChannelName(axisName, MachineType);

            string strSql = "";

            string tmpSQL = "SELECT 日期,时间 ";

            // Only channels with a non-blank stored name are selected; each alias is quoted by
            // QuoteIdentifier.
            if (!string.IsNullOrWhiteSpace(channelNameDict["channel1"]))
            {
                tmpSQL += ", 振动加速度Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_aRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel2"]))
            {
                tmpSQL += ", 振动加速度Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_aRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel3"]))
            {
                tmpSQL += ", 振动加速度Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_aRMS") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel4"]))
            {
                tmpSQL += ", 振动加速度Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_aRMS") + " ";
            }

            tmpSQL += " FROM realdata" + currYM;

            strSql = tmpSQL + " WHERE 产线名称=@productItemName"
                    + " AND 设备名称=@equipName"
                    + " AND 机械类型=@machineType"
                    + " ORDER BY Id DESC LIMIT 1000";



            string conn = WebConStr.GetConnStr_DT();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@productItemName", productItemName);
                da.SelectCommand.Parameters.AddWithValue("@equipName", equipName);
                da.SelectCommand.Parameters.AddWithValue("@machineType", MachineType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();

                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;

                if (rowlength <= 0)
                {
                    sb.Append("no Data");
                    return sb.ToString();
                }
                int i, j, k;
                // Series count is the column count minus date and time.
                string[] titles = new string[collength - 2];
                string[] xdata = new string[rowlength];

                string[][] ydata = new string[collength - 2][];

                for (i = 0; i < collength - 2; i++)
                {
                    titles[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                }

                // Same millisecond timestamp build as readTimeCurve1: parsed date and clock time
                // plus the number before 'm' in the second token of the time.
                for (j = 0; j < rowlength; j++)
                {
                    string strDate = ds.Tables[0].Rows[j][0].ToString();
                    string strTimeNoSplit = ds.Tables[0].Rows[j][1].ToString();
                    string strTime = strTimeNoSplit.Split(' ')[0];
                    strTime = strDate + ',' + strTime;
                    string strTimeMsec = strTimeNoSplit.Split(' ')[1];
                    string strTimeMs = strTimeMsec.Split('m')[0];
                    int nTimeMs = int.Parse(strTimeMs);

                    DateTime conTime = DateTime.Parse(strTime);

                    long timestmp;
                    timestmp = DateTimeToTimestamp(conTime);
                    long timestmpMs = timestmp + nTimeMs;

                    xdata[j] = timestmpMs.ToString();
                }

                // Column-major series rounded to two decimals, newest point first.
                for (i = 0; i < collength - 2; i++)
                {
                    ydata[i] = new string[rowlength];
                    for (k = 0; k < rowlength; k++)
                    {
                        double tmp;
                        tmp = Convert.ToDouble(ds.Tables[0].Rows[k][i + 2]);
                        tmp = Math.Round(tmp, 2);
                        ydata[i][k] = tmp.ToString();
                    }
                }

                Dictionary<string, Object> dict_all = new Dictionary<string, Object>();
                dict_all.Add("titles", titles);
                dict_all.Add("xdata", xdata);
                dict_all.Add("ydata", ydata);

                string x = JsonSerializer.Serialize(dict_all);

                sb.Append(x);
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb.Append(s);
                MyCon.Dispose();
            }

            return sb.ToString();
        }


        /// <summary>
        /// 读取和设备轴名称相同的表格(轴承指标 RMS指标)，获取时变曲线所需数据
        /// </summary>
        /// <param name="axisName">设备轴名称</param>
        [HttpGet]
        public string readTimeCurve3(string axisName, string MachineType)
        {
            // Same flow as readTimeCurve1, but the series are the bearing-index columns under
            // '_DKW' aliases.
            StringBuilder sb = new StringBuilder();

            string currYM = currentYearMonth();

            string productItemName, equipName;

            string[] strA = axisName.Split(':');
            productItemName = strA[0];
            equipName = strA[1];

            // Asset lookup outside the try, as in the other curve actions.
            Dictionary<string, string> channelNameDict = checkChannelName(axisName, MachineType);

            string strSql = "";

            string tmpSQL = "SELECT 日期,时间 ";

            // Each named channel adds one aliased column; unnamed channels are skipped.
            if (!string.IsNullOrWhiteSpace(channelNameDict["channel1"]))
            {
                tmpSQL += ", 轴承指标Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_DKW") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel2"]))
            {
                tmpSQL += ", 轴承指标Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_DKW") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel3"]))
            {
                tmpSQL += ", 轴承指标Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_DKW") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel4"]))
            {
                tmpSQL += ", 轴承指标Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_DKW") + " ";
            }

            tmpSQL += " FROM realdata" + currYM;

            strSql = tmpSQL + " WHERE 产线名称=@productItemName"
                    + " AND 设备名称=@equipName"
                    + " AND 机械类型=@machineType"
                    + " ORDER BY Id DESC LIMIT 1000";


            string conn = WebConStr.GetConnStr_DT();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@productItemName", productItemName);
                da.SelectCommand.Parameters.AddWithValue("@equipName", equipName);
                da.SelectCommand.Parameters.AddWithValue("@machineType", MachineType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();

                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;

                if (rowlength <= 0)
                {
                    sb.Append("no Data");
                    return sb.ToString();
                }
                int i, j, k;
                string[] titles = new string[collength - 2];
                string[] xdata = new string[rowlength];

                string[][] ydata = new string[collength - 2][];

                for (i = 0; i < collength - 2; i++)
                {
                    titles[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                }

                // Same millisecond timestamp build as readTimeCurve1.
                for (j = 0; j < rowlength; j++)
                {
                    string strDate = ds.Tables[0].Rows[j][0].ToString();
                    string strTimeNoSplit = ds.Tables[0].Rows[j][1].ToString();
                    string strTime = strTimeNoSplit.Split(' ')[0];
                    strTime = strDate + ',' + strTime;
                    string strTimeMsec = strTimeNoSplit.Split(' ')[1];
                    string strTimeMs = strTimeMsec.Split('m')[0];
                    int nTimeMs = int.Parse(strTimeMs);

                    DateTime conTime = DateTime.Parse(strTime);

                    long timestmp;
                    timestmp = DateTimeToTimestamp(conTime);
                    long timestmpMs = timestmp + nTimeMs;

                    xdata[j] = timestmpMs.ToString();
                }

                // Column-major series rounded to two decimals, in query order.
                for (i = 0; i < collength - 2; i++)
                {
                    ydata[i] = new string[rowlength];
                    for (k = 0; k < rowlength; k++)
                    {
                        double tmp;
                        tmp = Convert.ToDouble(ds.Tables[0].Rows[k][i + 2]);
                        tmp = Math.Round(tmp, 2);
                        ydata[i][k] = tmp.ToString();
                    }
                }

                Dictionary<string, Object> dict_all = new Dictionary<string, Object>();
                dict_all.Add("titles", titles);
                dict_all.Add("xdata", xdata);
                dict_all.Add("ydata", ydata);

                string x = JsonSerializer.Serialize(dict_all);

                sb.Append(x);
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb.Append(s);
                MyCon.Dispose();
            }

            return sb.ToString();
        }


        /// <summary>
        /// 读取processdata最近的状态
        /// </summary>
        /// <param name="axisName">设备轴名称</param>
        [HttpGet]
        public string LoadProcessState(string axisName, string MachineType)
        {
            // Reads the newest processdata row for the line, equipment and machine type and
            // returns the status columns of every named channel.
            string currYM = currentYearMonth();

            StringBuilder sb = new StringBuilder();


            string productItemName, equipName;

            string[] strA = axisName.Split(':');
            productItemName = strA[0];
            equipName = strA[1];
            // Asset lookup outside the try; a missing asset row throws out of the action.
            Dictionary<string, string> channelNameDict = checkChannelName(axisName,MachineType);


            string strSql = "";

            // Id is always selected, so even with no channel named the result has one column.
            string tmpSQL = "SELECT Id ";

            // Six status columns per named channel, aliased '<name>_DKW状态', '<name>_aRMS状态' and so
            // on; four named channels give 1+24 columns.
            if (!string.IsNullOrWhiteSpace(channelNameDict["channel1"]))
            {
                tmpSQL += ", DKW状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_DKW状态") +
                    ", aRMS状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_aRMS状态") +
                    ", vRMS状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_vRMS状态") +
                    ", 加速度频谱状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_加速度频谱状态") +
                    ", 包络频谱状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_包络频谱状态") +
                    ", 速度频谱状态Channel1 as " + QuoteIdentifier(channelNameDict["channel1"] + "_速度频谱状态") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel2"]))
            {
                tmpSQL += ", DKW状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_DKW状态") +
                   ", aRMS状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_aRMS状态") +
                   ", vRMS状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_vRMS状态") +
                   ", 加速度频谱状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_加速度频谱状态") +
                   ", 包络频谱状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_包络频谱状态") +
                   ", 速度频谱状态Channel2 as " + QuoteIdentifier(channelNameDict["channel2"] + "_速度频谱状态") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel3"]))
            {
                tmpSQL += ", DKW状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_DKW状态") +
                   ", aRMS状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_aRMS状态") +
                   ", vRMS状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_vRMS状态") +
                   ", 加速度频谱状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_加速度频谱状态") +
                   ", 包络频谱状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_包络频谱状态") +
                   ", 速度频谱状态Channel3 as " + QuoteIdentifier(channelNameDict["channel3"] + "_速度频谱状态") + " ";
            }

            if (!string.IsNullOrWhiteSpace(channelNameDict["channel4"]))
            {
                tmpSQL += ", DKW状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_DKW状态") +
                   ", aRMS状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_aRMS状态") +
                   ", vRMS状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_vRMS状态") +
                   ", 加速度频谱状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_加速度频谱状态") +
                   ", 包络频谱状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_包络频谱状态") +
                   ", 速度频谱状态Channel4 as " + QuoteIdentifier(channelNameDict["channel4"] + "_速度频谱状态") + " ";
            }
            tmpSQL += " FROM processdata" + currYM + " ";

            // LIMIT 1 with ID DESC keeps only the latest status row.
            strSql = tmpSQL + " WHERE 产线名称=@productItemName"
                  + " AND 设备名称=@equipName"
                  + " AND 机械类型=@machineType"
            + " ORDER BY Id DESC LIMIT 1";



            string conn = WebConStr.GetConnStr_DT();

            MySqlConnector.MySqlConnection MyCon = new MySqlConnector.MySqlConnection(conn);

            try
            {
                MyCon.Open();
                MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, MyCon);
                da.SelectCommand.Parameters.AddWithValue("@productItemName", productItemName);
                da.SelectCommand.Parameters.AddWithValue("@equipName", equipName);
                da.SelectCommand.Parameters.AddWithValue("@machineType", MachineType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                MyCon.Close();
                da.Dispose();

                int collength = ds.Tables[0].Columns.Count;
                int rowlength = ds.Tables[0].Rows.Count;

                if (rowlength <= 0)
                {
                    sb.Append("no Data");
                    return sb.ToString();
                }
                int i, j, k;
                // Unlike the curve actions, titles here include Id and no columns are skipped;
                // rows holds at most one entry because of LIMIT 1.
                string[] titles = new string[collength];
                string[][] rows = new string[rowlength][];

                for (i = 0; i < collength; i++)
                {
                    titles[i] = ds.Tables[0].Columns[i].ColumnName;
                }

                for (j = 0; j < rowlength; j++)
                {
                    rows[j] = new string[collength];
                    for (k = 0; k < collength; k++)
                    {
                        // Cells are kept as text via ToString, so a NULL status becomes an empty
                        // string.
                        rows[j][k] = ds.Tables[0].Rows[j][k].ToString();
                    }
                }

                Dictionary<string, Object> dict_all = new Dictionary<string, Object>();
                dict_all.Add("titles", titles);
                dict_all.Add("rows", rows);

                // JSON shape is {"titles":[...],"rows":[[...]]}.
                sb.Append(JsonSerializer.Serialize(dict_all));
            }
            catch (Exception e)
            {
                string s = e.Message;
                sb.Append(s);
                MyCon.Dispose();
            }

            return sb.ToString();
        }


        /// <summary>
        /// 检查通道名称
        /// </summary>
        /// <param name="axisName">轴名称</param>
        /// <param name="machineType">机械类型</param>
        [NonAction]
        public Dictionary<string,string> checkChannelName(string axisName, string machineType)
        {
            // Looks up the asset row for 'line:equipment' and machine type and returns its four
            // channel names keyed 'channel1' to 'channel4'. It has no try block, so every
            // exception here propagates out of the calling action.
            string productItemName, equipName;

            string[] strA = axisName.Split(':');
            productItemName = strA[0];
            equipName = strA[1];

            string conn = WebConStr.GetConnStr_DT();
            MySqlConnector.MySqlConnection mySqlConnection = new MySqlConnector.MySqlConnection(conn);

            mySqlConnection.Open();

            string strSql = "select * from asset where 产线名称=@productItemName and 设备名称=@equipName and 机械类型=@machineType";
            MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(strSql, mySqlConnection);
            da.SelectCommand.Parameters.AddWithValue("@productItemName", productItemName);
            da.SelectCommand.Parameters.AddWithValue("@equipName", equipName);
            da.SelectCommand.Parameters.AddWithValue("@machineType", machineType);
            DataSet ds = new DataSet();
            da.Fill(ds);
            mySqlConnection.Close();

            da.Dispose();

            // Takes the first matching asset row; with no match Rows[0] throws, and with several
            // matches only the first counts.
            DataRow dataRow = ds.Tables[0].Rows[0];

            // Field<string> yields null for a NULL cell, which the callers' IsNullOrWhiteSpace
            // checks treat the same as a blank name.
            string channel1 = dataRow.Field<string>("通道1名称");
            string channel2 = dataRow.Field<string>("通道2名称");
            string channel3 = dataRow.Field<string>("通道3名称");
            string channel4 = dataRow.Field<string>("通道4名称");

            // Keys are always these four, and callers index all of them, so each entry exists even
            // when its name is null.
            return new Dictionary<string, string>()
            {
                { "channel1",channel1},
                { "channel2",channel2},
                { "channel3",channel3},
                { "channel4",channel4}
            };
        }

        /// <summary>
        /// Wraps a name in MySQL backticks and doubles any backtick inside, so a`b becomes `a``b`
        /// and the whole name stays one identifier when used as a column alias.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Milliseconds from the Unix epoch, after that start point is passed through
        /// TimeZone.CurrentTimeZone.ToLocalTime, to the given time; the cast to long drops any
        /// fraction of a millisecond. The curve actions add the stored millisecond part to this
        /// value.
        /// </summary>
        private long DateTimeToTimestamp(DateTime dateTime)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (long)(dateTime - dtStart).TotalMilliseconds;
        }

        /// <summary>
        /// Table suffix in yyyy_MM form from the server clock; the month always has two digits,
        /// e.g. a March timestamp ends in '_03'.
        /// </summary>
        private string currentYearMonth()
        {
            DateTime dateTime = DateTime.Now;
            return dateTime.ToString("yyyy_MM");
        }

        /// <summary>
        /// Turns a table into a JSON array with one object per row, keyed by column name; every
        /// value goes through ToString, so numbers arrive as strings and NULL as an empty string.
        /// </summary>
        private string ToJson(DataTable dt)
        {
            ArrayList arrayList = new ArrayList();
            foreach (DataRow dataRow in dt.Rows)
            {
                Dictionary<string, Object> treeVo1 = new Dictionary<string, Object>();
                foreach (DataColumn dataColumn in dt.Columns)
                {
                    treeVo1.Add(dataColumn.ColumnName, dataRow[dataColumn.ColumnName].ToString());
                }
                arrayList.Add(treeVo1);
            }

            string json = JsonSerializer.Serialize(arrayList);
            return json;
        }
    }
}
