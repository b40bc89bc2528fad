/*
 * Serves an overview page as MVC actions that each open a MySqlConnection, fill a DataSet through
 * MySqlDataAdapter and return one string. That string is semicolon-separated fields with \r\n
 * between rows, a JSON array, or an exception message. Most POST actions read the axes to report
 * on from the form through getAxList, where each entry holds three '^'-separated parts. They then
 * query, per axis, tables whose names carry the year-and-month suffix from currentYearMonth.
 * Connections come from WebConStr, with GetConnStr_DT selecting a second database for the machine
 * actions and for readConfiguration when isDT is "1". The actions share no state: every request
 * builds its own connection, adapters and buffer.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using MySqlConnector;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// The [controller] token is replaced by the class name without its Controller suffix, so each
    /// action is reached at Overview/ followed by the method name.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]

    public class OverviewController : Controller
    {
        /// <summary>
        /// Builds one line per assetrecord row with 16 ';'-separated fields: ten asset columns,
        /// five parameter values and the configured-machine list. A second query per asset fetches
        /// the newest inverterparameter row. When isDT equals "1", a query against the other
        /// database fills configuredMachines. Any other isDT value, including null, leaves every
        /// configuredMachines as "-".
        /// </summary>
        [HttpGet]
        public String readConfiguration(string isDT)
        {
            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            string cmdString = "SELECT Id,设备名称,变频器名称,设备类型,firmware版本,传动对象类型,控制单元名称,整流单元名称,装置订货号,装置序列号 FROM assetrecord";
            MySqlConnection conn = new MySqlConnection(connectionStr);
            try
            {
                // The connection is closed right after each Fill so the same MySqlConnection
                // object can be opened again for the per-asset queries below, since calling Open
                // on a connection that is already open throws.
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                da.Dispose();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                // An empty assetrecord returns the literal "no Data" rather than an empty string,
                // while a failed read returns the exception message from the catch below.
                if (rows <= 0)
                {
                    resultBuf.Append("no Data");
                }
                else
                {
                    // Index j in assets follows the row order of the first query, which has no
                    // ORDER BY, so the output order is whatever order the server returns.
                    axisInfo[] assets = new axisInfo[rows];
                    for(int j = 0; j < rows; j++)
                    {
                        assets[j] = new axisInfo();
                        // Columns are read by position, so these indexes must stay in step with
                        // the SELECT list; positions 1 and 2 are also the two name values used as
                        // keys in the later queries and matching.
                        assets[j].axisNumber = ds.Tables[0].Rows[j][0].ToString();
                        assets[j].deviceName = ds.Tables[0].Rows[j][1].ToString();
                        assets[j].axisName = ds.Tables[0].Rows[j][2].ToString();
                        assets[j].axisType = ds.Tables[0].Rows[j][3].ToString();
                        assets[j].axisVersion = ds.Tables[0].Rows[j][4].ToString();
                        assets[j].DOType = ds.Tables[0].Rows[j][5].ToString();
                        assets[j].axisCU = ds.Tables[0].Rows[j][6].ToString();
                        assets[j].axisRectifier = ds.Tables[0].Rows[j][7].ToString();
                        assets[j].axisMLFB = ds.Tables[0].Rows[j][8].ToString();
                        assets[j].axisSeriesNO = ds.Tables[0].Rows[j][9].ToString();
                        // '-' marks an asset with no configured machine yet; the isDT block tests
                        // for this exact text to decide between replacing it and appending with
                        // '+'.
                        assets[j].configuredMachines = "-";

                        //取上位机设置的参数
                        cmdString = "SELECT data10,data13,data14,data15,data16 FROM inverterparameter WHERE 设备名称 = @deviceName AND 变频器名称 = @axisName ORDER BY ID DESC LIMIT 1";
                        // Reusing cmdString is fine because the first query has already run; the
                        // parameters bind this asset's two name values, and ORDER BY ID DESC LIMIT
                        // 1 keeps only the newest parameter set.
                        conn.Open();
                        MySqlDataAdapter da2 = new MySqlDataAdapter(cmdString, conn);
                        da2.SelectCommand.Parameters.AddWithValue("@deviceName", assets[j].deviceName);
                        da2.SelectCommand.Parameters.AddWithValue("@axisName", assets[j].axisName);
                        DataSet cur_set = new DataSet();
                        da2.Fill(cur_set);
                        conn.Close();
                        da2.Dispose();

                        int colum2 = cur_set.Tables[0].Columns.Count;
                        int rows2 = cur_set.Tables[0].Rows.Count;
                        // With no stored parameter row, each value falls back to a fixed 3000
                        // string, negated for minSpeed and regenPower, so every line still carries
                        // 16 fields.
                        if (rows2 <= 0)
                        {
                            assets[j].maxCurrent = "3000";
                            assets[j].maxSpeed = "3000";
                            assets[j].minSpeed = "-3000";
                            assets[j].motPower = "3000";
                            assets[j].regenPower = "-3000";
                        }
                        else
                        {
                            // Row 0 is the newest record, and its five values map positionally to
                            // data10, data13, data14, data15 and data16 in that order.
                            assets[j].maxCurrent = cur_set.Tables[0].Rows[0][0].ToString();
                            assets[j].maxSpeed = cur_set.Tables[0].Rows[0][1].ToString();
                            assets[j].minSpeed = cur_set.Tables[0].Rows[0][2].ToString();
                            assets[j].motPower = cur_set.Tables[0].Rows[0][3].ToString();
                            assets[j].regenPower = cur_set.Tables[0].Rows[0][4].ToString();
                        }

                    }
                    //如果是动态星云系统，取已经安装的传感器
                    if(isDT == "1")
                    {
                        // This branch uses its own connection to the database from GetConnStr_DT
                        // and opens it once, for a single query over all rows ordered by Id,
                        // rather than once per asset.
                        string connectionStr_DT = WebConStr.GetConnStr_DT();
                        MySqlConnection conn_DT = new MySqlConnection(connectionStr_DT);
                        string cmdString_DT = "SELECT 产线名称,设备名称,机械类型 FROM asset ORDER BY Id";
                        conn_DT.Open();
                        MySqlDataAdapter da3 = new MySqlDataAdapter(cmdString_DT, conn_DT);
                        DataSet DT_set = new DataSet();
                        da3.Fill(DT_set);
                        conn_DT.Close();

                        int colum3 = DT_set.Tables[0].Columns.Count;
                        int rows3 = DT_set.Tables[0].Rows.Count;

                        // Matching is a nested scan of every asset against every row, so work
                        // grows as rows × rows3. The asset's deviceName is compared with column 0
                        // and its axisName with column 1 of that table, and column 2 is the value
                        // collected.
                        if(rows3 > 0)
                        {
                            for(int i = 0; i < rows; i++)
                            {
                                for(int j = 0; j < rows3; j++)
                                {
                                    if (assets[i].deviceName == DT_set.Tables[0].Rows[j][0].ToString() && assets[i].axisName == DT_set.Tables[0].Rows[j][1].ToString())
                                    {
                                        // Several matching rows are joined in Id order: the first
                                        // match replaces the '-' placeholder, so matches with
                                        // column-2 values X and then Y give "X+Y".
                                        if(assets[i].configuredMachines == "-")
                                        {
                                            assets[i].configuredMachines = DT_set.Tables[0].Rows[j][2].ToString();
                                        }
                                        else
                                        {
                                            assets[i].configuredMachines += "+" + DT_set.Tables[0].Rows[j][2].ToString();
                                        }

                                    }
                                }
                            }
                        }

                    }

                    //显示数据
                    for (int j = 0; j < rows; j++)
                    {
                        // The field order in this block is the text format the client splits on
                        // ';', so inserting or reordering an Append shifts every later field.
                        resultBuf.Append(assets[j].axisNumber).Append(";");
                        resultBuf.Append(assets[j].deviceName).Append(";");
                        resultBuf.Append(assets[j].axisName).Append(";");
                        resultBuf.Append(assets[j].axisType).Append(";");
                        resultBuf.Append(assets[j].axisVersion).Append(";");
                        resultBuf.Append(assets[j].DOType).Append(";");
                        resultBuf.Append(assets[j].axisCU).Append(";");
                        resultBuf.Append(assets[j].axisRectifier).Append(";");
                        resultBuf.Append(assets[j].axisMLFB).Append(";");
                        resultBuf.Append(assets[j].axisSeriesNO).Append(";");
                        resultBuf.Append(assets[j].maxCurrent).Append(";");
                        resultBuf.Append(assets[j].maxSpeed).Append(";");
                        resultBuf.Append(assets[j].minSpeed).Append(";");
                        resultBuf.Append(assets[j].motPower).Append(";");
                        resultBuf.Append(assets[j].regenPower).Append(";");
                        resultBuf.Append(assets[j].configuredMachines);
                        // The separator goes only between rows, so the output has no trailing
                        // \r\n.
                        if (j != rows-1)
                        {
                            resultBuf.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed connection or a missing table, is turned into
                // its message and appended to the buffer, so the caller always gets a string and
                // must recognise errors by content.
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }



        





        /// <summary>
        /// Returns one "index;code" line per posted axis, with index counting from 1. The code is a
        /// bit set: the 0x1 and 0x2 bits of the newest status word, plus 0x8 for a nonzero fault
        /// code, 0x4 for a nonzero alarm code and 0x10 for a recent event match. An axis with no
        /// status row this month yields code 0.
        /// </summary>
        [HttpPost]
        public String readAxesStatus()
        {
            string monthStr = currentYearMonth();
            int n = 0;

            // getAxList reads the axis entries by position from the request form; each entry must
            // contain at least three '^'-separated parts for the indexing of axInfo below to
            // succeed.
            string [] axList = getAxList(HttpContext.Request.Form);

            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);
            try
            {
                for (n = 0; n < axNum; n++)
                {
                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string deviceName = axInfo[0];
                    string axisName = axInfo[1];
                    string axisType = axInfo[2];
                    string tableName = "";

                    // The table is chosen by substring tests on the third part, checked in the
                    // order ALM, BLM, SLM, so a type containing more than one of them takes the
                    // first. For example, an "SLM" type reads realdata_slm plus the month suffix,
                    // and any other type reads realdata plus it.
                    if (axisType.Contains("ALM"))
                    {
                        tableName = "realdata_alm" + monthStr;
                    }
                    else if (axisType.Contains("BLM"))
                    {
                        tableName = "realdata_blm" + monthStr;
                    }
                    else if (axisType.Contains("SLM"))
                    {
                        tableName = "realdata_slm" + monthStr;
                    }
                    else
                    {
                        tableName = "realdata" + monthStr;
                    }
                    
                    UInt16 overLimit = 0;
                    // Only axes that fell through to the plain realdata table get this event
                    // check; for the three other table kinds overLimit stays 0.
                    if (tableName == "realdata" + monthStr)
                    {
                        // Only the newest 100 rows of this month's eventrecord table for the axis
                        // are examined, so a matching event further back in the table is not seen.
                        string cmdString_2 = "SELECT 事件类型,日期,时间 FROM eventrecord" + monthStr + " WHERE 设备名称=@deviceName AND 变频器名称=@axisName ORDER BY ID DESC LIMIT 100";
                        conn.Open();
                        MySqlDataAdapter data_overLimit = new MySqlDataAdapter(cmdString_2, conn);
                        data_overLimit.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                        data_overLimit.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                        DataSet cur_overLimit = new DataSet();
                        data_overLimit.Fill(cur_overLimit);
                        conn.Close();
                        data_overLimit.Dispose();

                        int rows_overLimit = cur_overLimit.Tables[0].Rows.Count;
                        if (rows_overLimit == 0)
                        {
                            overLimit = 0;
                        }
                        else
                        {
                            // lastDay is exactly 24 hours before now rather than the start of
                            // yesterday, so the window rolls with the current time.
                            DateTime tNow = DateTime.Now; // 当前日期
                            DateTime lastDay = tNow.AddDays(-1); // 昨天
                            for (int j=0 ;j< rows_overLimit; j++)
                            {

                                string type = cur_overLimit.Tables[0].Rows[j][0].ToString();
                                string date = cur_overLimit.Tables[0].Rows[j][1].ToString();
                                string tempTime = cur_overLimit.Tables[0].Rows[j][2].ToString();
                                // Only the text before the first space of the time column is kept,
                                // and '/' in the joined text is replaced by '-' before
                                // DateTime.Parse. DateTime.Parse uses the current culture and
                                // throws on text it cannot read, which ends the whole request in
                                // the catch.
                                string time = tempTime.Split(' ')[0];
                                string fullMoment = date + " " + time;
                                fullMoment = fullMoment.Replace('/', '-');

                                DateTime eventMoment = DateTime.Parse(fullMoment);


                                // The first event whose type contains the quoted text and whose
                                // moment falls within the last 24 hours sets 0x10 and stops the
                                // scan; older matches are passed over without ending the loop.
                                if(type.Contains("峰值超限") && eventMoment >= lastDay)
                                {
                                    overLimit = 0x10;
                                    break;
                                }
                            }
                        }

                    }
                    

                    // tableName is concatenated into the SQL because a table name cannot be bound
                    // as a parameter; here it is always one of four fixed prefixes plus the date
                    // suffix.
                    string cmdString = "SELECT 状态字,故障代码,报警代码 FROM " + tableName + " WHERE 设备名称=@deviceName AND 变频器名称=@axisName ORDER BY ID DESC LIMIT 1";

                    conn.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                    da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    conn.Close();
                    da.Dispose();

                    // The index written is the position in the posted list plus one, not a
                    // database Id, so the client maps lines back to axes by order.
                    resultBuf.Append((n + 1).ToString()).Append(";");

                    int rows = ds.Tables[0].Rows.Count;
                    if (rows <= 0)
                    {
                        // With no status row the code is plain 0, so the fault, alarm and
                        // overLimit flags are not reported even when overLimit was set above.
                        resultBuf.Append("0");
                    }
                    else
                    {
                        // UInt16.Parse needs the status word as decimal text in the range
                        // 0..65535; anything else throws and ends the request in the catch.
                        UInt16 realState = UInt16.Parse(ds.Tables[0].Rows[0][0].ToString());

                        UInt16 faultOrNot = 0;
                        UInt16 alarmOrNot = 0;

                        // Fault and alarm codes are compared as text with "0", and any other text
                        // sets the corresponding flag.
                        if(ds.Tables[0].Rows[0][1].ToString() != "0")
                        {
                            faultOrNot = 0x8;
                        }
                        else
                        {
                            faultOrNot = 0;
                        }

                        if (ds.Tables[0].Rows[0][2].ToString() != "0")
                        {
                            alarmOrNot = 0x4;
                        }
                        else
                        {
                            alarmOrNot = 0;
                        }

                        // Bits 0x1 and 0x2 are isolated from the status word, and when both are
                        // set the 0x1 bit is dropped so the two never appear together. For
                        // example, status 3 with a nonzero fault code, alarm "0" and overLimit 0
                        // gives 0 | 2 | 8 = 10.
                        UInt16 runState = Convert.ToUInt16(realState & 0x1);
                        UInt16 stopState = Convert.ToUInt16(realState & 0x2);

                        if(runState > 0 && stopState > 0)
                        {
                            runState = 0;
                        }

                        // Every other bit of the status word is discarded, so the code is built
                        // only from 0x1, 0x2, 0x4, 0x8 and 0x10.
                        realState = Convert.ToUInt16(runState | stopState | faultOrNot| alarmOrNot | overLimit);
                        resultBuf.Append(realState.ToString());
                    }
                    if(n != axNum-1)
                    {
                        resultBuf.Append("\r\n");
                    }

                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, and its message is appended after the lines already
                // written for earlier axes, so the output can mix valid lines with error text.
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }


        //获取故障轴
        [HttpPost]
        public String loadFaultyAxes()
        {
            // Lists only the axes whose newest row in the month's realdata table carries a fault
            // code other than "0" or empty, one "device^axis^code" line each; when none qualifies
            // the result is "0". The table choice follows the same ALM, BLM, SLM substring order
            // as readAxesStatus.
            string monthStr = currentYearMonth();


            string[] axList = getAxList(HttpContext.Request.Form);

            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);
            int n = 0;
            int faultNum = 0;
            try
            {
                for (n = 0; n < axNum; n++)
                {
                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string deviceName = axInfo[0];
                    string axisName = axInfo[1];
                    string axisType = axInfo[2];
                    string tableName = "";

                    if (axisType.Contains("ALM"))
                    {
                        tableName = "realdata_alm" + monthStr;
                    }
                    else if (axisType.Contains("BLM"))
                    {
                        tableName = "realdata_blm" + monthStr;
                    }
                    else if (axisType.Contains("SLM"))
                    {
                        tableName = "realdata_slm" + monthStr;
                    }
                    else
                    {
                        tableName = "realdata" + monthStr;
                    }



                    // Only the newest row per axis is read, so a fault that appeared in an older
                    // row but not in the latest one is not listed.
                    string cmdString = "SELECT 故障代码 FROM " + tableName + " WHERE 设备名称=@deviceName AND 变频器名称=@axisName ORDER BY Id DESC LIMIT 1";

                    conn.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                    da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    conn.Close();
                    da.Dispose();


                    int rows = ds.Tables[0].Rows.Count;
                    // Axes with no row this month are skipped without any output, and a code of
                    // "0" or empty counts as no fault.
                    if (rows > 0)
                    {
                        if (ds.Tables[0].Rows[0][0].ToString() != "0" && ds.Tables[0].Rows[0][0].ToString() != "")
                        {
                            resultBuf.Append(deviceName).Append('^')
                                     .Append(axisName).Append('^')
                                     .Append(ds.Tables[0].Rows[0][0].ToString()).Append("\r\n");
                            faultNum++;
                        }
                        
                    }
                }
                // Each fault line was written with a trailing \r\n, so the last two characters are
                // removed; the trim runs only when at least one line exists, and otherwise "0" is
                // written instead.
                if(faultNum > 0)
                {
                    resultBuf.Remove(resultBuf.Length - 2,2);
                }
                else
                {
                    resultBuf.Append("0");
                }

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }




        /// <summary>
        /// Returns one "current;change" line per posted axis from the two newest data54 values in
        /// datarecord. Types containing "LM" or "CU" are not queried and get "-;-", as does an axis
        /// with no rows. With only one row the current value is given and the change is "-".
        /// </summary>
        [HttpPost]
        public String readAxesKPI()
        {
            int n = 0;
            string[] axList = getAxList(HttpContext.Request.Form);

            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);
            try
            {
                for (n = 0; n < axNum; n++)
                {
                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string deviceName = axInfo[0];
                    string axisName = axInfo[1];
                    string axisType = axInfo[2];

                    bool getResult = false;

                    // The "LM" test also matches the ALM, BLM and SLM types that the status
                    // actions route to their own tables.
                    if (axisType.Contains("LM") || axisType.Contains("CU"))
                    {
                        getResult = false;
                    }
                    else
                    {
                        getResult = true;
                    }

                    if (getResult)
                    {
                        // ORDER BY ID DESC LIMIT 2 returns the newest value first and the one
                        // before it second, which is the row order the branches below rely on.
                        string cmdString = "SELECT data54 FROM datarecord WHERE 设备名称=@deviceName AND 变频器名称=@axisName ORDER BY ID DESC LIMIT 2";

                        conn.Open();
                        MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                        da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                        da.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        conn.Close();
                        da.Dispose();

                        int rows = ds.Tables[0].Rows.Count;
                        if (rows <= 0)
                        {
                            resultBuf.Append("-;-");
                        }
                        else if (rows == 1)
                        {
                            double curKPI = Convert.ToDouble(ds.Tables[0].Rows[0][0]);
                            curKPI = Math.Round(curKPI, 3);
                            resultBuf.Append(curKPI.ToString()).Append(";-");

                        }
                        else
                        {
                            double curKPI = Convert.ToDouble(ds.Tables[0].Rows[0][0]);
                            double preKPI = Convert.ToDouble(ds.Tables[0].Rows[1][0]);

                            // The change is relative to the older value and given as a whole
                            // percent: current 1.2 and previous 1.0 give (1.2 − 1.0) / 1.0 × 100 =
                            // 20. The current value is rounded to three decimals only after the
                            // ratio is taken, so that rounding does not affect the percentage.
                            double ratio = (curKPI - preKPI) / preKPI;
                            curKPI = Math.Round(curKPI, 3);
                            ratio *= 100;
                            ratio = Math.Round(ratio, 0);

                            resultBuf.Append(curKPI.ToString()).Append(";").Append(ratio.ToString());
                        }
                    }
                    else
                    {
                        resultBuf.Append("-;-");
                    }

                    if (n != axNum - 1)
                    {
                        resultBuf.Append("\r\n");
                    }
                }

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }



        /// <summary>
        /// Returns six ';'-terminated fields per posted axis: this month's fault count, summed
        /// fault time, and fault-time change in percent against last month, then this month's
        /// data75 sum, data77 sum, and data75 change in percent. The fault figures come from
        /// faultrecord for every axis. The energy fields are queried only for types containing
        /// neither "LM" nor "CU" and are "-" otherwise.
        /// </summary>
        [HttpPost]
        public String readAxesFaultEnergy()
        {
            string[] axList = getAxList(HttpContext.Request.Form);

            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);

            DateTime tNow = DateTime.Now;
            // Months are matched as text: the first seven characters of the stored date are
            // compared with the "yyyy/MM" form, so the date column must begin that way.
            // AddMonths(-1) crosses the year boundary, so January gives December of the previous
            // year.
            string thisMonth = tNow.ToString("yyyy/MM");
            string lastMonth = tNow.AddMonths(-1).ToString("yyyy/MM");


            int n;
            try
            {
                for (n = 0; n < axNum; n++)
                {
                    // resEvery holds the six output fields by position; slots 0 to 2 are always
                    // filled here, and slots 3 to 5 by one of the two branches below.
                    string[] resEvery = new string[6];

                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string deviceName = axInfo[0];
                    string axisName = axInfo[1];
                    string axisType = axInfo[2];

                    bool getResult = false;
                    


                    // The month text is built into the SQL from DateTime formatting, while the two
                    // names are bound as parameters.
                    string cmdString1 = "SELECT data7 FROM faultrecord WHERE 设备名称=@deviceName AND 变频器名称=@axisName AND SUBSTR(日期,1,7)='" + thisMonth + "' ORDER BY ID";
                    conn.Open();
                    MySqlDataAdapter da1 = new MySqlDataAdapter(cmdString1, conn);
                    da1.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da1.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                    DataSet ds1 = new DataSet();
                    da1.Fill(ds1);
                    conn.Close();
                    da1.Dispose();
                    
                    int rows1 = ds1.Tables[0].Rows.Count;
                    // The fault count is the number of this month's rows, and faultTimeThis is the
                    // sum of their data7 values.
                    int faultNumThis = rows1;
                    double faultTimeThis = 0.0;
                    if(rows1 > 0)
                    {
                        for(int m = 0; m < rows1; m++)
                        {
                            faultTimeThis += Convert.ToDouble(ds1.Tables[0].Rows[m][0]);
                        }

                    }

                    string cmdString2 = "SELECT data7 FROM faultrecord WHERE 设备名称=@deviceName AND 变频器名称=@axisName AND SUBSTR(日期,1,7)='" + lastMonth + "' ORDER BY ID";
                    conn.Open();
                    MySqlDataAdapter da2 = new MySqlDataAdapter(cmdString2, conn);
                    da2.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da2.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                    DataSet ds2 = new DataSet();
                    da2.Fill(ds2);
                    conn.Close();
                    da2.Dispose();

                    int rows2 = ds2.Tables[0].Rows.Count;
                    double faultTimeLast = 0.0;

                    if (rows2 > 0)
                    {
                        for(int m = 0; m < rows2; m++)
                        {
                            faultTimeLast += Convert.ToDouble(ds2.Tables[0].Rows[m][0]);
                        }
                    }
                    double ratioTime = 0;
                    // A percentage is computed only when last month had positive fault time,
                    // otherwise 0 is reported, so no change and no history look the same. For
                    // example, 15 this month against 10 last month gives (15 − 10) / 10 × 100 =
                    // 50.
                    if (faultTimeLast > 0)
                    {
                        ratioTime = (faultTimeThis - faultTimeLast) / faultTimeLast * 100;
                        ratioTime = Math.Round(ratioTime, 0);
                    }
                    else
                    {
                        ratioTime = 0;
                    }

                    // Values below 1 keep two decimals and larger ones are rounded to a whole
                    // number, so 0.456 becomes 0.46 and 12.6 becomes 13. Math.Round rounds
                    // midpoints to even by default, so 12.5 becomes 12.
                    if(faultTimeThis < 1)
                    {
                        faultTimeThis = Math.Round(faultTimeThis, 2);
                    }
                    else
                    {
                        faultTimeThis = Math.Round(faultTimeThis, 0);
                    }


                    resEvery[0] = faultNumThis.ToString();
                    resEvery[1] = faultTimeThis.ToString();
                    resEvery[2] = ratioTime.ToString();



                    if (axisType.Contains("LM") || axisType.Contains("CU"))
                    {
                            getResult = false;
                    }
                    else
                    {
                        getResult = true;
                    }

                    if (getResult)
                    {
                        // Both month queries use SUM without GROUP BY, so each returns exactly one
                        // row even when no record matches, with NULL sums in that case; the checks
                        // below rely on that single row being present.
                        string cmdString3 = "SELECT SUM(data75), SUM(data77) FROM datarecord WHERE 设备名称=@deviceName" +
                                            " AND 变频器名称=@axisName AND SUBSTR(日期,1,7)='" + thisMonth +
                                            "' ORDER BY ID";

                        string cmdString4 = "SELECT SUM(data75), SUM(data77) FROM datarecord WHERE 设备名称=@deviceName" +
                                            " AND 变频器名称=@axisName AND SUBSTR(日期,1,7)='" + lastMonth +
                                            "' ORDER BY ID";

                        // The two adapters run back to back on the same open connection before it
                        // is closed once.
                        conn.Open();
                        MySqlDataAdapter da3 = new MySqlDataAdapter(cmdString3, conn);
                        da3.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                        da3.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                        DataSet ds3 = new DataSet();
                        da3.Fill(ds3);
                        MySqlDataAdapter da4 = new MySqlDataAdapter(cmdString4, conn);
                        da4.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                        da4.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                        DataSet ds4 = new DataSet();
                        da4.Fill(ds4);
                        conn.Close();
                        da3.Dispose();
                        da4.Dispose();

                        double energy = 0.0;
                        double CO2 = 0.0;

                        // A NULL sum is turned into -1 as a marker, and after rounding any
                        // negative value is printed as "-" instead of a number.
                        if (ds3.Tables[0].Rows[0][0] == System.DBNull.Value)
                        {
                            energy = -1;
                        }
                        else
                        {
                            energy = Convert.ToDouble(ds3.Tables[0].Rows[0][0]);
                        }

                        if (ds3.Tables[0].Rows[0][1] == System.DBNull.Value)
                        {
                            CO2 = -1;
                        }
                        else
                        {
                            CO2 = Convert.ToDouble(ds3.Tables[0].Rows[0][1]);
                        }

                        double energy2 = 0.0;

                        if (ds4.Tables[0].Rows[0][0] == System.DBNull.Value)
                        {
                            energy2 = -1;
                        }
                        else
                        {
                            energy2 = Convert.ToDouble(ds4.Tables[0].Rows[0][0]);
                        }

                        // The change requires both months to be positive: 120 this month against
                        // 100 last month gives (120 − 100) / 100 × 100 = 20. A missing or zero
                        // month on either side gives "-". data77 gets no change figure because
                        // only the data75 sum of last month is used.
                        if (energy > 0 && energy2 > 0)
                        {
                            double ratioE = (energy - energy2) / energy2 *100;
                            ratioE = Math.Round(ratioE, 0);

                            resEvery[5] = ratioE.ToString();

                        }
                        else
                        {

                            resEvery[5] = "-";
                        }


                        // The same below-1 rounding rule as for fault time applies; a -1 marker is
                        // below 1 and stays -1, which the negative checks then turn into "-".
                        if (energy < 1)
                        {
                            energy = Math.Round(energy, 2);
                        }
                        else
                        {
                            energy = Math.Round(energy, 0);
                        }

                        if (CO2 < 1)
                        {
                            CO2 = Math.Round(CO2, 2);
                        }
                        else
                        {
                            CO2 = Math.Round(CO2, 0);
                        }
                        if (energy < 0)
                        {
                            resEvery[3] = "-";
                        }
                        else
                        {
                            resEvery[3] = energy.ToString();
                        }


                        if (CO2 < 0)
                        {
                            resEvery[4] = "-";
                        }
                        else
                        {
                            resEvery[4] = CO2.ToString();
                        }





                    }
                    else
                    {
                         // Types containing "LM" or "CU" get placeholders for all three energy
                         // fields without any query.
                         resEvery[3] = "-";
                        resEvery[4] = "-";
                        resEvery[5] = "-";
                        
                    }
                    


                    // Unlike the other actions, every line here, including the last, ends with ';'
                    // after the sixth field, so splitting a line on ';' yields an empty seventh
                    // element.
                    resultBuf.Append(resEvery[0]).Append(";")
                                .Append(resEvery[1]).Append(";")
                                .Append(resEvery[2]).Append(";")
                                .Append(resEvery[3]).Append(";")
                                .Append(resEvery[4]).Append(";")
                                .Append(resEvery[5])
                                .Append(";");
                    if (n != axNum - 1)
                    {
                        resultBuf.Append("\r\n");
                    }
                }

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }




        /// <summary>
        /// Returns the session's user values joined by ';', followed by a path built from the "lk"
        /// value plus "/Entrance_html". It returns "0" when the session did not load or any of the
        /// five checked keys is missing.
        /// </summary>
        [HttpGet]
        public String readlk()
        {

            string resstr = "0";
            // IsAvailable reports whether the session loaded; when it did not, "0" is returned
            // without reading any key.
            bool assetLogin = HttpContext.Session.IsAvailable;

            if (!assetLogin)
            {
                resstr = "0";
            }
            else
            {
                string username = HttpContext.Session.GetString("username");
                string password = HttpContext.Session.GetString("password");
                string userRights = HttpContext.Session.GetString("userrights");
                string name = HttpContext.Session.GetString("realname");
                string phone = HttpContext.Session.GetString("phone");
                string sc = HttpContext.Session.GetString("sc");
                string lk = HttpContext.Session.GetString("lk");

                // "sc" and "lk" are not part of this check, so a missing one is written as empty
                // text, and the path then becomes "/Entrance_html" alone.
                if (username != null && password != null && userRights != null && name != null && phone != null)
                {
                    string pageSrc = lk + "/Entrance_html";

                    resstr = username + ";" + password + ";" + userRights + ";" + name + ";" + phone + ";" + sc + ";" + pageSrc;

                }
                else
                {
                    resstr = "0";
                }

            }

            return resstr;
        }


        /// <summary>
        /// Turns the posted form into the axis list by position. The first form entry is skipped
        /// and the next Count − 2 values are taken, so the last entry is never read. For example, a
        /// form with five fields yields the values of fields two to four. The keys are ignored, so
        /// callers must post the extra leading and trailing fields in those positions.
        /// </summary>
        private static string[] getAxList(IFormCollection formData)
        {
            int dataNum = formData.Count - 2;
            int n = 0;
            string[] axisList = new string[dataNum];
            foreach (var pair in formData)
            {
                if (n == 0)
                {
                    n++;
                    continue;
                }

                // pair.Value is a StringValues that converts implicitly to string, so a key posted
                // with several values arrives as one comma-joined text.
                axisList[n - 1] = pair.Value;
                n++;

                // n also counts the skipped first entry, so the loop stops at dataNum + 1, once
                // dataNum values are stored.
                if (n == dataNum + 1)
                {
                    break;
                }
            }

            return axisList;
        }



        /// <summary>
        /// Uses the same positional scheme as getAxList but drops one more trailing entry: after
        /// the skipped first field it takes Count − 3 values, leaving the last two form fields
        /// unread.
        /// </summary>
        private static string[] getAxListWithSyslan(IFormCollection formData)
        {
            int dataNum = formData.Count - 3;
            int n = 0;
            string[] axisList = new string[dataNum];
            foreach (var pair in formData)
            {
                if (n == 0)
                {
                    n++;
                    continue;
                }

                axisList[n - 1] = pair.Value;
                n++;

                if (n == dataNum + 1)
                {
                    break;
                }
            }

            return axisList;
        }


        /// <summary>
        /// Produces the monthly table suffix as the four-digit year, '_' and a zero-padded month,
        /// so month 3 gives "03". It reads the server's local clock, so every action using it
        /// switches tables at local midnight at the start of a month.
        /// </summary>
        private string currentYearMonth()
        {
            DateTime now = DateTime.Now;
            string year = now.Year.ToString();
            string month = now.Month.ToString("00");
            string yearRes = year + "_" + month;
            return yearRes;
        }




        /// <summary>
        /// Maps the stored languageoption value to an index: "English" gives "1", while "中文" and
        /// any unknown text give "0". A missing row gives "no Data". With several rows, the
        /// ascending ORDER BY picks the one with the lowest ID.
        /// </summary>
        [HttpGet]
        public String loadSystemLanguage()
        {
            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            
            MySqlConnection conn = new MySqlConnection(connectionStr);
            

            string cmdString = "SELECT configvalue FROM systemconfig WHERE configname='languageoption' ORDER BY ID LIMIT 1";
            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                da.Dispose();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if (rows <= 0)
                {
                    resultBuf.Append("no Data");
                }
                else
                {
                    string languageStr = ds.Tables[0].Rows[0][0].ToString();

                    string languageIndex;
                    switch (languageStr)
                    {
                        case "中文":
                            languageIndex = "0";
                            break;
                        case "English":
                            languageIndex = "1";
                            break;
                        default:
                            languageIndex = "0";
                            break;
                    }

                    resultBuf.Append(languageIndex);


                }
            }
            catch (Exception ex)
            {
                resultBuf.Append(ex.Message);
            }
            return resultBuf.ToString();
        }





        /// <summary>
        /// Returns a JSON array with one 27-string array per posted machine, read from the current
        /// month's processdata table in the other database. The three '^' parts of each entry are
        /// bound as line, device and type filters, and the newest matching row supplies the
        /// strings.
        /// </summary>
        [HttpPost]
        public String readMachinesStatus()
        {
            string monthStr = currentYearMonth();
            string[] axList = getAxList(HttpContext.Request.Form);
            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr_DT();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);
            try
            {
                ArrayList allMachine = new ArrayList();
                for (int  n = 0; n < axNum; n++)
                {
                    // 27 matches the SELECT list: three name columns plus six state columns for
                    // each of four channels, 3 + 6 × 4.
                    string[] oneMachine = new string[27];
                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string lineName = axInfo[0];
                    string deviceName = axInfo[1];
                    string axisType = axInfo[2];

                    string cmdString = "SELECT 产线名称,设备名称,机械类型,DKW状态Channel1,aRMS状态Channel1,vRMS状态Channel1,加速度频谱状态Channel1,包络频谱状态Channel1,速度频谱状态Channel1," +
                        "DKW状态Channel2,aRMS状态Channel2,vRMS状态Channel2,加速度频谱状态Channel2,包络频谱状态Channel2,速度频谱状态Channel2," +
                        "DKW状态Channel3,aRMS状态Channel3,vRMS状态Channel3,加速度频谱状态Channel3,包络频谱状态Channel3,速度频谱状态Channel3," +
                        "DKW状态Channel4,aRMS状态Channel4,vRMS状态Channel4,加速度频谱状态Channel4,包络频谱状态Channel4,速度频谱状态Channel4" +
                        " FROM processdata" + monthStr + " WHERE 产线名称=@lineName AND 设备名称=@deviceName" +
                        " AND 机械类型=@axisType ORDER BY Id DESC LIMIT 1";

                    conn.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                    da.SelectCommand.Parameters.AddWithValue("@lineName", lineName);
                    da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da.SelectCommand.Parameters.AddWithValue("@axisType", axisType);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    conn.Close();
                    da.Dispose();

                    int colum = ds.Tables[0].Columns.Count;
                    int rows = ds.Tables[0].Rows.Count;


                    // DataAdapter.Fill builds the column schema even for an empty result, so colum
                    // is still 27 here, and a machine with no data becomes 27 "0" strings.
                    if (rows <= 0)
                    {
                        for(int j = 0; j < colum; j++)
                        {
                            oneMachine[j] = "0";
                        }
                    }
                    else
                    {
                        for (int j = 0; j < colum; j++)
                        {
                            oneMachine[j] = ds.Tables[0].Rows[0][j].ToString();
                        }
                    }
                    allMachine.Add(oneMachine);
                }
                // An ArrayList of string arrays serializes with System.Text.Json as a nested array
                // of strings, with one inner array per posted machine in posted order.
                resultBuf.Append(JsonSerializer.Serialize(allMachine));
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();


        }





        /// <summary>
        /// Returns a JSON array of four-string arrays, one per posted machine, holding line,
        /// device, type and a value. The value is the largest of the four bearing channel values in
        /// the newest matching realdata row of the other database, or "-" when there is no row.
        /// </summary>
        [HttpPost]
        public String readMachinesVibration()
        {
            string monthStr = currentYearMonth();

            string[] axList = getAxList(HttpContext.Request.Form);

            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr_DT();
            int axNum = axList.Length;

            MySqlConnection conn = new MySqlConnection(connectionStr);
            try
            {
                ArrayList allMachine = new ArrayList();
                for (int n = 0; n < axNum; n++)
                {
                    string[] oneMachine = new string[4];
                    string axel = axList[n];
                    string[] axInfo = axel.Split('^');
                    string production = axInfo[0];
                    string deviceName = axInfo[1];
                    string axisType = axInfo[2];

                    string cmdString = "SELECT 轴承指标Channel1,轴承指标Channel2,轴承指标Channel3,轴承指标Channel4 FROM realdata" + monthStr + " WHERE 产线名称=@production AND 设备名称=@deviceName" +
                        " AND 机械类型=@axisType ORDER BY Id DESC LIMIT 1";

                    conn.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                    da.SelectCommand.Parameters.AddWithValue("@production", production);
                    da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da.SelectCommand.Parameters.AddWithValue("@axisType", axisType);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    conn.Close();
                    da.Dispose();

                    int colum = ds.Tables[0].Columns.Count;
                    int rows = ds.Tables[0].Rows.Count;

                    
                    // With no row the entry still has four elements, and "-" in the last one lets
                    // the client tell missing data from a zero reading.
                    if (rows <= 0)
                    {
                        
                        oneMachine[0] = production;
                        oneMachine[1] = deviceName;
                        oneMachine[2] = axisType;
                        oneMachine[3] = "-";
                    }
                    else
                    {
                        // indicators has four slots, matching the four selected columns that colum
                        // counts.
                        double[] indicators = new double[4];

                        oneMachine[0] = production;
                        oneMachine[1] = deviceName;
                        oneMachine[2] = axisType;
                        //改CS版本问题，有NAN
                        for (int j = 0; j < colum; j++)
                        {
                            // Text that fails to parse counts as 0 instead of ending the request.
                            // For example, "0.5", "x", "1.237" and "" become 0.5, 0, 1.237 and 0,
                            // and the result is Math.Round(1.237, 2) = 1.24.
                            bool convertRes = Double.TryParse(ds.Tables[0].Rows[0][j].ToString(),out indicators[j]);
                            if (!convertRes)
                            {
                                indicators[j] = 0;
                            }
                        }
                        oneMachine[3] = Math.Round(indicators.Max(),2).ToString();
                    }
                    allMachine.Add(oneMachine);
                }
                resultBuf.Append(JsonSerializer.Serialize(allMachine));
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();


        }



        /// <summary>
        /// Averages the newest data54, data55, data56 and data57 values over the posted axes that
        /// have any datarecord row. It returns the four averages joined by ';' in that column
        /// order.
        /// </summary>
        [HttpPost]
        public String loadOverviewGauge()
        {
            // This action uses getAxListWithSyslan, so the form carries one more trailing field
            // than the forms read through getAxList.
            string[] axList = getAxListWithSyslan(HttpContext.Request.Form);
            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);
            StringBuilder resultBuf = new StringBuilder();

            try
            {
                // Unlike the other actions, the connection stays open across the loop, and all
                // per-axis adapters share it until the single Close after the loop.
                conn.Open();
                int m;
                int n = 0;
                double resSpeed = 0, resTorque = 0, resCurrent = 0, resPower = 0;
                for (m = 0; m < axList.Length; m++)
                {
                    string[] axInfo = axList[m].Split('^');
                    string deviceName = axInfo[0];
                    string axisName = axInfo[1];
                    string axisType = axInfo[2];

                    // MySQL accepts && as a synonym for AND, so this filters on both names like
                    // the other queries do.
                    string cmdString = "SELECT data54,data55,data56,data57 FROM datarecord WHERE 设备名称=@deviceName"
                        + " && 变频器名称=@axisName ORDER BY ID DESC LIMIT 1";

                    MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                    da.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    da.SelectCommand.Parameters.AddWithValue("@axisName", axisName);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    int colum = ds.Tables[0].Columns.Count;
                    int rows = ds.Tables[0].Rows.Count;


                    if (rows > 0)
                    {
                        double speed = Convert.ToDouble(ds.Tables[0].Rows[0][0]);
                        double torque = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
                        double current = Convert.ToDouble(ds.Tables[0].Rows[0][2]);
                        double power = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
                        
                        resSpeed += speed;
                        resTorque += torque;
                        resCurrent += current;
                        resPower += power;

                        // n counts only axes that returned a row, so axes without data do not pull
                        // the averages down. For example, data54 values 100 and 300 plus a third
                        // axis with no rows give 400 / 2 = 200.
                        n++;
                    }

                }
                conn.Close();

                resSpeed /= n;
                resTorque /= n;
                resCurrent /= n;
                resPower /= n;

                // The doubles are formatted by interpolation with the current culture, so the
                // decimal separator follows the server's culture settings.
                resultBuf.Append($"{resSpeed};{resTorque};{resCurrent};{resPower}");

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }

            return resultBuf.ToString();
        }


        /// <summary>
        /// Lists up to the 600 newest events of the current month whose level is in the posted
        /// comma-separated ovLevel list, one "axis;date;time;type;code;level" line each. sysLan
        /// selects the event-type column: 0 for the base column and 1 for the "_en" column.
        /// </summary>
        [HttpPost]
        public String loadOverviewTable()
        {

            int syslan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string ovLevelStr = HttpContext.Request.Form["ovLevel"];
            string[] ovLevelArr = ovLevelStr.Split(',');
            
            StringBuilder resultBuf = new StringBuilder();

            int n;
            StringBuilder cmdEventLevel = new StringBuilder();
            // The IN list is built from numbered placeholders, one per level, and the same
            // numbering binds each value below. For example, ovLevel "1,2" gives
            // "(@ovLevel0,@ovLevel1)", bound to "1" and "2".
            cmdEventLevel.Append('(');
            for (n = 0; n < ovLevelArr.Length; n++)
            {
                cmdEventLevel.Append("@ovLevel" + n);
                if(n != ovLevelArr.Length -1)
                {
                    cmdEventLevel.Append(',');
                }
            }
            cmdEventLevel.Append(')');

            StringBuilder cmdEventType = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);

            string[] typeFilter = new string[2];
            typeFilter[0] = "事件类型";
            typeFilter[1] = "事件类型_en";
            
            try
            {
                
                conn.Open();
                DateTime now = DateTime.Now;
                // The month suffix is formatted directly with "yyyy_MM", which yields the same
                // text as currentYearMonth.
                string monthStr = now.ToString("yyyy_MM");
                // String.Format inserts the type column, the table suffix and the placeholder
                // list, and only the level values travel as parameters. A sysLan other than 0 or 1
                // makes the typeFilter index throw inside the try, so the exception message is
                // returned.
                string cmdString = String.Format("SELECT 变频器名称,日期,时间,{0},故障代码,报警代码,事件等级 FROM eventrecord{1} WHERE 事件等级 IN {2} ORDER BY ID DESC LIMIT 600", typeFilter[syslan], monthStr, cmdEventLevel);
                
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                for (n = 0; n < ovLevelArr.Length; n++)
                {
                    da.SelectCommand.Parameters.AddWithValue("@ovLevel" + n, ovLevelArr[n]);
                }
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                da.Dispose();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if (rows <= 0)
                {
                    resultBuf.Append("no Data");
                }
                else
                {
                    for (int j = 0; j < rows; j++)
                    {
                        resultBuf.Append(ds.Tables[0].Rows[j][0]).Append(";");
                        resultBuf.Append(ds.Tables[0].Rows[j][1]).Append(";");
                        resultBuf.Append(ds.Tables[0].Rows[j][2]).Append(";");
                        resultBuf.Append(ds.Tables[0].Rows[j][3]).Append(";");

                        // The code field prefers the fault code, then the alarm code, then "0". A
                        // fault code is split on ':' and each piece is cut at its first '-', so
                        // "F1-a:F2-b" becomes "F1,F2"; an alarm code is passed through unchanged.
                        if(ds.Tables[0].Rows[j][4].ToString() != "0")
                        {
                            string[] tempFault = ds.Tables[0].Rows[j][4].ToString().Split(":");
                            List<string> faultCodeList = tempFault.Select(s => s.Split("-")[0]).ToList();
                            string faultCodes = String.Join(",", faultCodeList);
                            resultBuf.Append(faultCodes).Append(";");

                        }
                        else if(ds.Tables[0].Rows[j][5].ToString() != "0")
                        {
                            resultBuf.Append(ds.Tables[0].Rows[j][5]).Append(";");
                        }
                        else
                        {
                            resultBuf.Append("0").Append(";");
                        }


                        // Column 6 is the level and ends the line without a trailing ';'.
                        resultBuf.Append(ds.Tables[0].Rows[j][6]);
                        if(j != rows - 1)
                        {
                            resultBuf.Append("\r\n");
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();


        }





        /// <summary>
        /// Summarises the newest 1000 faultrecord rows from the current and five previous calendar
        /// months by fault code, returning "count;time;code" lines for at most ten codes. The ten
        /// codes are the first ten returned by Distinct, not a ranking by frequency.
        /// </summary>
        [HttpGet]
        public String loadOverviewCurve01()
        {
            StringBuilder resultBuf = new StringBuilder();
            DateTime tNow = DateTime.Now; // 当前日期
            string[] monthArr = new string[6];
            for(int n = 0; n < 6; n++)
            {
                // AddMonths(0 - n) for n = 0 to 5 gives six "yyyy/MM" strings, which are matched
                // against the first seven characters of the stored date and cross year boundaries
                // as needed.
                monthArr[n] = tNow.AddMonths(0-n).ToString("yyyy/MM");

            }

            string cmdString = "SELECT data1, data7 FROM faultrecord WHERE SUBSTR(日期,1,7) IN ('"+monthArr[0] + "','" + monthArr[1] + "','" + monthArr[2] + "','" + 
                               monthArr[3] + "','" + monthArr[4] + "','" + monthArr[5] + 
                               "') ORDER BY ID DESC LIMIT 1000";

            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);

            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if(rows == 0)
                {
                    return "no Data";
                }

                string[] faultCodeOrigin = new string[rows];
                for(int n = 0; n < rows; n++)
                {
                    faultCodeOrigin[n] = ds.Tables[0].Rows[n][0].ToString();
                }

                string[] faultCodeArr = faultCodeOrigin.Distinct().ToArray();

                // Codes beyond the first ten are left out of the result entirely, including their
                // counts and times.
                int codeNum = (faultCodeArr.Length > 10)? 10:faultCodeArr.Length ;


                string[,] res = new string[codeNum, 3];


                // For each chosen code all rows are scanned again, so the work is codeNum × rows.
                // For example, rows with code X and times 1.5 and 2.25 give "2;3.75;X".
                for (int m = 0; m < codeNum; m++)
                {
                    int curCounts = 0;
                    double curTime = 0.0;
                    for(int n = 0; n < rows; n++)
                    {
                        if(ds.Tables[0].Rows[n][0].ToString() == faultCodeArr[m])
                        {
                            curCounts++;
                            double tempFaultTime = Double.Parse(ds.Tables[0].Rows[n][1].ToString());
                            curTime += tempFaultTime;
                        }
                    }

                    res[m, 0] = curCounts.ToString();
                    res[m, 1] = Math.Round(curTime, 2).ToString();
                    res[m, 2] = faultCodeArr[m];

                }

                for (int m = 0; m < codeNum; m++)
                {
                    for (int n = 0; n < 3; n++)
                    {
                        resultBuf.Append(res[m, n]);
                        if(n != 2)
                        {
                            resultBuf.Append(";");
                        }
                        else
                        {
                            resultBuf.Append("\r\n");
                        }

                    }
                }

                // Every line was written with a trailing \r\n, and rows is at least 1 here, so at
                // least one code and one line exist and the two-character trim is always possible.
                resultBuf.Remove(resultBuf.Length-2, 2);

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }


        /// <summary>
        /// Builds a small table for today and the six days before: a header line in the language
        /// chosen by sysLan, then one "date;time;count" line per day from oldest to newest. Each
        /// day sums data7 and counts the faultrecord rows whose data1 does not begin with "A".
        /// </summary>
        [HttpGet]
        public String loadOverviewCurve02(int sysLan)
        {
            StringBuilder resultBuf = new StringBuilder();
            DateTime tNow = DateTime.Now; // 当前日期
            string[] weekArr = new string[7];
            for (int n = 0; n < 7; n++)
            {
                // Days are formatted as "yyyy/MM/dd" and compared with the whole stored date text,
                // so the date column must hold exactly that form.
                weekArr[n] = tNow.AddDays(0-n).ToString("yyyy/MM/dd");

            }


            string cmdString = "SELECT 日期, data7, data1 FROM faultrecord WHERE 日期 IN ('" + weekArr[0] + "','" + weekArr[1] + "','" + weekArr[2] + "','" +
                               weekArr[3] + "','" + weekArr[4] + "','" + weekArr[5] + "','"+ weekArr[6] +
                               "') ORDER BY ID DESC LIMIT 1000";

            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);

            // sysLan 0 gives the Chinese header, and any other value gives the English one.
            if( sysLan == 0)
            {
                resultBuf.Append("日期;故障时间(分);故障次数\r\n");
            }
            else
            {
                resultBuf.Append("data;Min;Counts\r\n");
            }

            
            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                // When there are no rows, the prepared header is discarded and only "no Data" is
                // returned.
                if (rows == 0)
                {
                    return "no Data";
                }


                int[] faultNum = new int[7];
                double[] faultTime = new double[7];

                for(int n = 0; n < 7; n++)
                {
                    faultNum[n] = 0;
                    faultTime[n] = 0.0;
                }

                for(int m = 0; m < rows; m++)
                {
                    
                    // Rows whose data1 begins with "A" are left out of both the count and the
                    // time.
                    if (ds.Tables[0].Rows[m][2].ToString().Substring(0,1) == "A")
                    {
                        continue;
                    }
                    // Each row is added to the first matching day and the inner loop stops, since
                    // a date text equals at most one weekArr entry.
                    for (int n = 0; n < 7; n++)
                    {
                        if(ds.Tables[0].Rows[m][0].ToString() == weekArr[n])
                        {
                            faultNum[n] += 1;
                            double tempFaultTime = Double.Parse(ds.Tables[0].Rows[m][1].ToString());
                            faultTime[n] += tempFaultTime;
                            break;
                        }
                    }

                }

                // weekArr[0] is today, so counting down from 6 writes the days oldest first; days
                // without rows still appear with 0 values.
                for(int n = 6; n >= 0; n--)
                {
                    resultBuf.Append(weekArr[n]).Append(';');
                    resultBuf.Append(Math.Round(faultTime[n],2)).Append(';');
                    resultBuf.Append(faultNum[n]).Append("\r\n");
                }

                resultBuf.Remove(resultBuf.Length - 2, 2);

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }


        /// <summary>
        /// Uses the same seven-day layout as loadOverviewCurve02 but reads datarecord, summing
        /// data75 and data79 per day with no row filter under an energy and CO2 header. Values are
        /// rounded to two decimals on output.
        /// </summary>
        [HttpGet]
        public String loadOverviewCurve03(int sysLan)
        {
            StringBuilder resultBuf = new StringBuilder();
            DateTime tNow = DateTime.Now; // 当前日期
            string[] weekArr = new string[7];
            for (int n = 0; n < 7; n++)
            {
                weekArr[n] = tNow.AddDays(0-n).ToString("yyyy/MM/dd");

            }


            // LIMIT 1000 with ORDER BY ID DESC means the daily sums cover at most the 1000 newest
            // datarecord rows of the week.
            string cmdString = "SELECT 日期, data75, data79 FROM datarecord WHERE 日期 IN ('" + weekArr[0] + "','" + weekArr[1] + "','" + weekArr[2] + "','" +
                               weekArr[3] + "','" + weekArr[4] + "','" + weekArr[5] + "','" + weekArr[6] +
                               "') ORDER BY ID DESC LIMIT 1000";

            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);

            if (sysLan == 0)
            {
                resultBuf.Append("日期;能源消耗(kWh);CO2排放(kg)\r\n");
            }
            else
            {
                resultBuf.Append("data;Energy(kWh);CO2(kg)\r\n");
            }

            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();

                int colum = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;

                if (rows == 0)
                {
                    return "no Data";
                }


                double[] energy = new double[7];
                double[] CO2 = new double[7];

                for (int n = 0; n < 7; n++)
                {
                    energy[n] = 0.0;
                    CO2[n] = 0.0;
                }

                for (int m = 0; m < rows; m++)
                {
                    for (int n = 0; n < 7; n++)
                    {
                        if (ds.Tables[0].Rows[m][0].ToString() == weekArr[n])
                        {
                            // Double.Parse uses the current culture and throws on empty or
                            // non-numeric text, which ends the request in the catch after the
                            // header has been written.
                            double tempValue = Double.Parse(ds.Tables[0].Rows[m][1].ToString());
                            energy[n] += tempValue;
                            tempValue = Double.Parse(ds.Tables[0].Rows[m][2].ToString());
                            CO2[n] += tempValue;

                            break;
                        }
                    }

                }

                for (int n = 6; n >= 0; n--)
                {
                    resultBuf.Append(weekArr[n]).Append(';');
                    resultBuf.Append(Math.Round(energy[n], 2)).Append(';');
                    resultBuf.Append(Math.Round(CO2[n], 2)).Append("\r\n");
                }

                resultBuf.Remove(resultBuf.Length - 2, 2);

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();
        }


        /// <summary>
        /// Returns the newest stored value of the quoted systemconfig entry, or "1,2" when none
        /// exists. The text is returned as stored, in the same comma-separated shape that
        /// loadOverviewTable splits for its ovLevel field.
        /// </summary>
        [HttpGet]
        public String loadOvLevel()
        {
            StringBuilder resultBuf = new StringBuilder();
            string connectionStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connectionStr);
            string cmdString = "SELECT configvalue FROM systemconfig WHERE configname='概览页事件等级' ORDER BY id DESC LIMIT 1";
            
            try
            {
                conn.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(cmdString, conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();


                int rows = ds.Tables[0].Rows.Count;
                if (rows == 0)
                {
                    resultBuf.Append("1,2");
                }
                else
                {
                    // Appending the object uses its ToString, so a NULL configvalue yields an
                    // empty string rather than the "1,2" default.
                    resultBuf.Append(ds.Tables[0].Rows[0][0]);
                }
                

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                resultBuf.Append(error);
            }
            return resultBuf.ToString();


        }




        /// <summary>
        /// Plain holder for one assetrecord row as text, extended with the parameter values and
        /// machine list that readConfiguration fills in; readConfiguration assigns every field
        /// before the output loop reads them.
        /// </summary>
        public class axisInfo
        {
            public string axisNumber;
            public string deviceName;
            public string axisName;
            public string axisType;
            public string axisVersion;
            public string DOType;
            public string axisCU;
            public string axisRectifier;
            public string axisMLFB;
            public string axisSeriesNO;

            /// <summary>
            /// These five hold the newest inverterparameter values or the fixed 3000-based defaults
            /// when no such row exists.
            /// </summary>
            public string maxCurrent;
            public string maxSpeed;
            public string minSpeed;
            public string motPower;
            public string regenPower;

            /// <summary>
            /// Holds either "-" or the matched names joined with "+".
            /// </summary>
            public string configuredMachines;

        }



    }
}
