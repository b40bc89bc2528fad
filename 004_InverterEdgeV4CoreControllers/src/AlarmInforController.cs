/*
 * Serves HTTP actions that read fault, alarm, event and curve data from MySQL and return it as
 * plain text: semicolon-joined lists, CRLF-separated tables, or JSON. Each query opens a
 * MySqlConnection, fills a DataSet and closes the connection again; exceptions caught inside a try
 * come back as their message text. readDates and readDatesFromYM split a table into per-day
 * {distinctDate, openId, endId} segments. loadTimes, readEventTableEvt and readTimeCurve1-3 then
 * query one day by those Id bounds. The maintenance-record POST actions check a session right, add
 * fault-solution text obtained through readCSSolution, then insert, update or delete by fault
 * record Id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;
using MySqlConnector;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// Attribute routing puts each public method at AlarmInfor/&lt;method name&gt;. With
    /// ApiController, simple GET parameters are bound from the query string. The POST actions take
    /// no parameters and read HttpContext.Request.Form themselves.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class AlarmInforController : Controller
    {
        /// <summary>
        /// Returns the distinct 日期 values of one fault-record table for one device/inverter pair,
        /// joined by ';'. For example, rows "2021/01/04" and an empty cell give "2021/01/04;-".
        /// </summary>
        [HttpGet]
        public string readDatesDistinct(int taskId, string axisName)
        {
            string queryText;
            // taskId 2 and 3 pick the table. Any other value returns "no Data" at once, before a
            // connection is built or axisName is split.
            switch (taskId)
            {
                case 2:
                    queryText = "SELECT DISTINCT 日期 FROM infeedfaultrecord WHERE 设备名称=@axis1"; //按日
                    break;
                case 3:
                    queryText = "SELECT DISTINCT 日期 FROM inverterfaultrecord WHERE 设备名称=@axis1";
                    break;
                default:
                    return "no Data";
            }

            StringBuilder sb = new StringBuilder();

            string tAxis1, tAxis2;
            // axisName must contain a ':'. Text before it filters 设备名称 and text after it filters
            // 变频器名称, and anything after a second ':' is dropped. Without a colon, axisItems[1]
            // throws here, outside the try, so the exception leaves the action instead of being
            // returned as text.
            string[] axisItems = axisName.Split(':');
            tAxis1 = axisItems[0];
            tAxis2 = axisItems[1];

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // The inverter filter is appended after the switch so both table choices share the
            // same two-parameter WHERE clause.
            string queryString = queryText + " AND 变频器名称=@axis2";
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                da.SelectCommand.CommandTimeout = 600;  //不设置超时时间的话，mysql数据库超过30s才有反应的，就会报超时,设置为600s
                da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                // An empty result gives the literal "no Data", which callers must tell apart from
                // a real list.
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    for (int i = 0; i < tRowCount; i++)
                    {
                        // An empty cell is written as "-" so the ';' list keeps one slot per row.
                        if (ds.Tables[0].Rows[i][0].ToString() == "")
                            sb.Append("-");
                        else
                            sb.Append(ds.Tables[0].Rows[i][0].ToString());

                        // The separator goes between items only, so n rows give n-1 semicolons.
                        if (i != tRowCount - 1)
                            sb.Append(";");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are not rethrown. The message is appended to whatever text was already
                // built and returned as the normal string result.
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Splits a whole table into contiguous date segments by walking Id downward, and returns
        /// them newest first as JSON [{distinctDate, endId, openId}]. Example: Ids 1-3 dated A and
        /// 4-6 dated B. The newest row is Id 6 (B). The next older row with a different date is Id
        /// 3 (A), giving {B, 6, 4}. No older row differs from A, so the smallest A Id is 1, giving
        /// {A, 3, 1}.
        /// </summary>
        [HttpGet]
        public string readDates(int taskId, string axisName)
        {
            string queryText;
            // taskId 10-14 each map to a fixed table name that is concatenated into SQL. Other
            // values return "no Data" before any database access.
            switch (taskId)
            {
                case 10:
                    queryText = "realdata_cu";
                    break;
                case 11:
                    queryText = "realdata_alm";
                    break;
                case 12:
                    queryText = "realdata";
                    break;
                case 13:
                    queryText = "realdata_blm";
                    break;
                case 14:
                    queryText = "realdata_slm";
                    break;
                default:
                    return "no Data";
            }

            StringBuilder sb = new StringBuilder();

            string tAxis1, tAxis2;
            // The split has the same ':' precondition as readDatesDistinct and throws outside the
            // try when the colon is missing.
            string[] axisItems = axisName.Split(':');
            tAxis1 = axisItems[0];
            tAxis2 = axisItems[1];

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // Only the single newest row is read. Its Id and 日期 seed the backward walk.
            string queryString = "SELECT Id,日期 FROM " + queryText + " ORDER BY Id DESC LIMIT 1";  //获取最新日期
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tRowCount = ds.Tables[0].Rows.Count;
                // An empty table yields "no Data" rather than an empty JSON array.
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    // Invariant for the loop: tDate_LargestId is always the Id of a row whose 日期
                    // equals tCurDate. It is the upper bound (endId) of the segment being built.
                    int tDate_LargestId = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                    string tCurDate = ds.Tables[0].Rows[0][1].ToString();
                    ArrayList tDateArray = new ArrayList(); //日期ArrayList，用来判断重复
                    tDateArray.Add(tCurDate);
                    ArrayList jsonArray = new ArrayList();
                    // The loop runs once per date change plus one final pass. It ends when the
                    // earliest segment has been closed, which sets the bound to 0. A newest Id of
                    // 0 or less skips the loop and returns "[]".
                    while (tDate_LargestId > 0) //基准Id太小、或日期链断法时退出
                    {
                        #region //获取下一日期的最大Id、日期
                        // Finds the nearest older row whose date differs from the current one. The
                        // numeric bound is formatted in while the date goes in as a parameter.
                        // Each pass costs one round trip, so N segments need about N+2 queries in
                        // total.
                        string queryCurDate = string.Format("SELECT Id,日期 FROM {0} WHERE Id<{1} AND 日期<>@curDate ORDER BY Id DESC LIMIT 1",
                            queryText, tDate_LargestId);
                        connection.Open();
                        MySqlDataAdapter dacur = new MySqlDataAdapter(queryCurDate, connection);
                        dacur.SelectCommand.Parameters.AddWithValue("@curDate", tCurDate);
                        DataSet dscur = new DataSet();
                        dacur.Fill(dscur);
                        connection.Close();

                        int tRowCount2 = dscur.Tables[0].Rows.Count;
                        // A differing older row exists, so the current date's segment ends here.
                        // Its start is just after that row.
                        if (tRowCount2 > 0)
                        {
                            //存放一段的数据
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            dict.Add("distinctDate", tCurDate);

                            dict.Add("endId", tDate_LargestId);

                            //获取下一日期
                            tCurDate = dscur.Tables[0].Rows[0][1].ToString();
                            // The differing row becomes the new upper bound and its date the new
                            // current date. Only the Id after it is therefore counted as the
                            // current segment's openId.
                            tDate_LargestId = Convert.ToInt32(dscur.Tables[0].Rows[0][0]);

                            //起始Id就是下一日期最大Id+1
                            dict.Add("openId", tDate_LargestId + 1);

                            // Segments are appended newest first, so the JSON array is ordered by
                            // descending Id range.
                            jsonArray.Add(dict);

                            //判断重复
                            int i;
                            // tDateArray keeps each date once. The segments themselves can repeat
                            // a date when rows of that date are not contiguous by Id, for example
                            // an A, B, A order gives two A segments.
                            bool tFlag = false;
                            for (i = 0; i < tDateArray.Count; i++)
                            {
                                if (tCurDate == tDateArray[i].ToString())
                                {
                                    tFlag = true;
                                    break;
                                }
                            }
                            if (!tFlag)
                                tDateArray.Add(tCurDate);
                        }
                        else  //已经到达最早记录Id
                        {
                            //存放一段的数据
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            // No older row has a different date, so this is the earliest segment.
                            // Its start is looked up directly instead of derived from a neighbour.
                            dict.Add("distinctDate", tCurDate);

                            dict.Add("endId", tDate_LargestId);

                            //获取该日期的最小Id
                            string queryOpenDate = string.Format("SELECT Id FROM {0} WHERE Id<={1} AND 日期=@curDate ORDER BY Id LIMIT 1",
                                queryText, tDate_LargestId);
                            connection.Open();
                            MySqlDataAdapter daopen = new MySqlDataAdapter(queryOpenDate, connection);
                            daopen.SelectCommand.Parameters.AddWithValue("@curDate", tCurDate);
                            DataSet dsopen = new DataSet();
                            daopen.Fill(dsopen);
                            connection.Close();
                            // Rows[0] is always present because the row at tDate_LargestId itself
                            // has this date and satisfies Id<=bound.
                            int tDate_SmallestId = Convert.ToInt32(dsopen.Tables[0].Rows[0][0]);
                            dict.Add("openId", tDate_SmallestId);

                            jsonArray.Add(dict);

                            // Forcing the bound to 0 is what ends the while loop after the
                            // earliest segment.
                            tDate_LargestId = 0;
                        }
                        #endregion
                    }
                    // Each dictionary serializes with keys in insertion order: distinctDate,
                    // endId, openId. Both Ids are JSON numbers here.
                    sb.Append(JsonConvert.SerializeObject(jsonArray));
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Lists the year/month suffixes of month-partitioned tables for one taskId, newest first,
        /// as "yyyy/MM" items joined by ';'. For example, tables ..2024_03 and ..2024_02 give
        /// "2024/03;2024/02".
        /// </summary>
        [HttpGet]
        public string readYearMonth(int taskId, string axisName)
        {
            string queryText;
            string querySubStr;
            // querySubStr is the character length of queryText; for example "realdata_alm2" has 13
            // characters. The trailing 2 in each prefix must match the first year digit. So
            // "realdata2" matches realdata2024_03 but not realdata_alm2024_03, whose ninth
            // character is '_'.
            switch (taskId)
            {   //TASKID定义请参考MainDock方法
                case 11:    //实时报警
                    queryText = "realdata_alm2";
                    querySubStr = "13";
                    break;
                case 12:    //曲线数据
                    queryText = "realdata2";
                    querySubStr = "9";
                    break;
                case 13:    //逆变故障统计
                    queryText = "realdata_blm2";
                    querySubStr = "13";
                    break;
                case 14:    //网侧故障统计
                    queryText = "realdata_slm2";
                    querySubStr = "13";
                    break;
                case 21:    //UDP
                    queryText = "userdefined2";
                    querySubStr = "12";
                    break;
                case 31: //逆变故障记录
                    queryText = "infeedfaultrecord2";
                    querySubStr = "18";
                    break;
                case 32: //网侧故障记录
                    queryText = "inverterfaultrecord2";
                    querySubStr = "20";
                    break;
                case 41: //事件查询
                    queryText = "eventrecord2";
                    querySubStr = "12";
                    break;
                default:
                    return "no Data";
            }

            StringBuilder sb = new StringBuilder();

            string tAxis1, tAxis2;
            string[] axisItems = axisName.Split(':');
            tAxis1 = axisItems[0];
            tAxis2 = axisItems[1];

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // Table names come from INFORMATION_SCHEMA for one fixed schema. Descending name order
            // is newest month first as long as every matching name ends in a zero-padded yyyy_MM.
            string queryString = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='inverteredge_v4_0_1' AND substr(TABLE_NAME,1," + querySubStr + ")='" + queryText + "' ORDER BY TABLE_NAME DESC";
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                // No matching tables yields "no Data".
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    //去除大于当前日期的月份
                    int i;
                    string tstr1;
                    // Each month is compared by its first day against the current local time. The
                    // current month is kept and later months are dropped; for example, on 15 March
                    // a _04 table (1 April) is skipped.
                    DateTime tCurDate = DateTime.Now;
                    DateTime tYM;
                    int year, month;
                    int day = 1;
                    for (i = 0; i < tRowCount; i++)
                    {
                        tstr1 = ds.Tables[0].Rows[i][0].ToString();
                        // The last seven characters are taken as "yyyy_MM". A shorter name throws,
                        // and the exception message becomes the response.
                        tstr1 = tstr1.Substring(tstr1.Length - 7);  //表名以yyyy_MM结尾

                        year = Convert.ToInt32(tstr1.Split('_')[0]);
                        month = Convert.ToInt32(tstr1.Split('_')[1]);

                        // An out-of-range month such as 13 makes this constructor throw, which is
                        // also returned as text.
                        tYM = new DateTime(year, month, day);
                        if (DateTime.Compare(tYM, tCurDate) <= 0) //日期小于等于当前
                        {
                            //倒序返回
                            tstr1 = tstr1.Replace('_', '/');
                            sb.Append(tstr1);
                            // The separator test uses the row index, not the count of kept months.
                            // With newest-first ordering any dropped future months come before the
                            // kept ones, so the oldest row closes the list.
                            if (i != tRowCount - 1)
                                sb.Append(';');
                        }
                    }
                    // If every month was in the future nothing was appended, and "no Data" is
                    // returned instead of an empty string.
                    if (sb.Length == 0)
                        sb.Append("no Data");
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same month-suffix listing as readYearMonth, but for taskId 100 only. It uses the
        /// GetConnStr_DT connection and a different fixed schema.
        /// </summary>
        [HttpGet]
        public string readYearMonthDT(int taskId, string axisName)
        {
            string queryText;
            string querySubStr;
            switch (taskId)
            {
                case 100:   //settingone, 产线设置 dt数据
                    queryText = "realdata2";
                    querySubStr = "9";
                    break;
                default:
                    return "no Data";
            }

            StringBuilder sb = new StringBuilder();

            // This connection string comes from GetConnStr_DT, not GetConnStr, so the tables
            // listed live in that other database.
            string strConn = WebConStr.GetConnStr_DT();
            MySqlConnection connection = new MySqlConnection(strConn);
            string queryString = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='motoredge_v1' AND substr(TABLE_NAME,1," + querySubStr + ")='" + queryText + "' ORDER BY TABLE_NAME DESC";
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    //去除大于当前日期的月份
                    int i;
                    string tstr1;
                    DateTime tCurDate = DateTime.Now;
                    DateTime tYM;
                    int year, month;
                    int day = 1;
                    for (i = 0; i < tRowCount; i++)
                    {
                        tstr1 = ds.Tables[0].Rows[i][0].ToString();
                        tstr1 = tstr1.Substring(tstr1.Length - 7);

                        year = Convert.ToInt32(tstr1.Split('_')[0]);
                        month = Convert.ToInt32(tstr1.Split('_')[1]);

                        tYM = new DateTime(year, month, day);
                        if (DateTime.Compare(tYM, tCurDate) <= 0) //日期小于等于当前
                        {
                            tstr1 = tstr1.Replace('_', '/');
                            sb.Append(tstr1);
                            if (i != tRowCount - 1)
                                sb.Append(';');
                        }
                    }
                    if (sb.Length == 0)
                        sb.Append("no Data");
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the per-day Id segments of one month by reading the datelist table instead of
        /// walking the month table. The result has the same {distinctDate, endId, openId} JSON
        /// shape as readDates. YearMonth is expected as "yyyy_MM", the suffix used in table names.
        /// </summary>
        [HttpGet]
        public string readDatesFromYM(int taskId, string axisName, string YearMonth)
        {
            string queryText;
            string queryTableText;
            // Each taskId maps to a category code stored in datelist.data3 and to the month table
            // named prefix+YearMonth. Other taskIds return "no Data".
            switch (taskId)
            {   //TASKID定义请参考MainDock方法. 这样定义的目的是为了兼容别没有用MainDock文件
                case 11:    //实时报警
                    queryText = "3";
                    queryTableText = "realdata_alm" + YearMonth;
                    break;
                case 12:    //曲线数据
                    queryText = "0";
                    queryTableText = "realdata" + YearMonth;
                    break;
                case 13:    //逆变故障统计
                    queryText = "1";
                    queryTableText = "realdata_blm" + YearMonth;
                    break;
                case 14:    //网侧故障统计
                    queryText = "2";
                    queryTableText = "realdata_slm" + YearMonth;
                    break;
                case 21:    //udp
                    queryText = "4";
                    queryTableText = "userdefined" + YearMonth;
                    break;
                case 31:  //故障查询-故障2查询与统计
                    queryText = "6";
                    queryTableText = "infeedfaultrecord" + YearMonth;
                    break;
                case 32:  //故障查询-故障1查询与统计
                    queryText = "5";
                    queryTableText = "inverterfaultrecord" + YearMonth;
                    break;
                case 41: //事件查询
                    queryText = "7";
                    queryTableText = "eventrecord" + YearMonth;
                    break;
                default:
                    return "no Data";
            }

            //从YearMonth中解析年月
            string tMonth = YearMonth.Replace('_', '/');

            StringBuilder sb = new StringBuilder();

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // tMonth turns "2024_03" into "2024/03" and is compared with the first seven
            // characters of 日期, so datelist dates must be stored as zero-padded yyyy/MM/dd text.
            // At most 366 rows are returned.
            string queryString = "SELECT 日期,data1,data2 FROM datelist WHERE data3='" + queryText + "' AND SUBSTR(日期,1,7)=@month ORDER BY Id DESC LIMIT 366"; //因为datelist会存在错乱，所以逆序输出
            // YearMonth is user input, so safeSqlName strips it to letters, digits and '_' before
            // it becomes part of a table name.
            string queryLargestId = "SELECT Id FROM " + safeSqlName(queryTableText) + " ORDER BY Id DESC LIMIT 1";
            try
            {
                //当前日期在这个月区间内需要数据库查询处理
                DateTime tNow = DateTime.Now;
                string tCurNewId = "0";
                // Only for the current month is the month table asked for its newest Id. For other
                // months tCurNewId stays "0" and is never used, because no datelist date can equal
                // today.
                if (tNow.ToString("yyyy/MM") == tMonth)
                {
                    connection.Open();
                    MySqlDataAdapter daCur = new MySqlDataAdapter(queryLargestId, connection);
                    DataSet dsCur = new DataSet();
                    daCur.Fill(dsCur);
                    connection.Close();

                    int tCurRowCount = dsCur.Tables[0].Rows.Count;
                    if (tCurRowCount <= 0)
                    {
                        // An empty month table for the current month ends the request with "no
                        // Data" before datelist is read.
                        return "no Data";
                    }
                    tCurNewId = dsCur.Tables[0].Rows[0][0].ToString();
                }

                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                da.SelectCommand.CommandTimeout = 600;  //不设置超时时间的话，mysql数据库超过30s才有反应的，就会报超时,设置为600s
                da.SelectCommand.Parameters.AddWithValue("@month", tMonth);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                // An empty datelist selection also yields "no Data".
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    ArrayList jsonArray = new ArrayList();
                    for (int i = 0; i < tRowCount; i++)
                    {
                        //存放一段的数据
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict.Add("distinctDate", ds.Tables[0].Rows[i][0].ToString());

                        //比较当前日期，判断是否要修正数据的endId
                        if (tNow.ToString("yyyy/MM/dd") == ds.Tables[0].Rows[i][0].ToString())
                        {
                            dict.Add("endId", tCurNewId);
                        }
                        else
                        {
                            // data2 supplies endId and data1 supplies openId. Both are emitted as
                            // JSON strings here, unlike the numeric Ids from readDates.
                            dict.Add("endId", ds.Tables[0].Rows[i][2].ToString());
                        }
                        dict.Add("openId", ds.Tables[0].Rows[i][1].ToString());

                        jsonArray.Add(dict);
                    }

                    //用Newtonsoft解析
                    sb.Append(JsonConvert.SerializeObject(jsonArray));
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same logic as readDatesFromYM for taskId 101 only. It reads datelist and the realdata
        /// month table through the GetConnStr_DT connection.
        /// </summary>
        [HttpGet]
        public string readDatesFromYMDT(int taskId, string axisName, string YearMonth)
        {
            string queryText;
            string queryTableText;
            switch (taskId)
            {   //TASKID定义请参考MainDock方法. 这样定义的目的是为了兼容别没有用MainDock文件
                case 101:    //dt实时数据曲线
                    queryText = "0";
                    queryTableText = "realdata" + YearMonth;
                    break;
                default:
                    return "no Data";
            }

            //从YearMonth中解析年月
            string tMonth = YearMonth.Replace('_', '/');

            StringBuilder sb = new StringBuilder();

            // The DT connection string means both the datelist rows and the newest-Id lookup come
            // from that database.
            string strConn = WebConStr.GetConnStr_DT();
            MySqlConnection connection = new MySqlConnection(strConn);
            string queryString = "SELECT 日期,data1,data2 FROM datelist WHERE data3='" + queryText + "' AND SUBSTR(日期,1,7)=@month ORDER BY Id DESC LIMIT 366"; //因为datelist会存在错乱，所以逆序输出
            string queryLargestId = "SELECT Id FROM " + safeSqlName(queryTableText) + " ORDER BY Id DESC LIMIT 1";
            try
            {
                //当前日期在这个月区间内需要数据库查询处理
                DateTime tNow = DateTime.Now;
                string tCurNewId = "0";
                if (tNow.ToString("yyyy/MM") == tMonth)
                {
                    connection.Open();
                    MySqlDataAdapter daCur = new MySqlDataAdapter(queryLargestId, connection);
                    DataSet dsCur = new DataSet();
                    daCur.Fill(dsCur);
                    connection.Close();

                    int tCurRowCount = dsCur.Tables[0].Rows.Count;
                    if (tCurRowCount <= 0)
                    {
                        return "no Data";
                    }
                    tCurNewId = dsCur.Tables[0].Rows[0][0].ToString();
                }

                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                da.SelectCommand.CommandTimeout = 600;  //不设置超时时间的话，mysql数据库超过30s才有反应的，就会报超时,设置为600s
                da.SelectCommand.Parameters.AddWithValue("@month", tMonth);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    ArrayList jsonArray = new ArrayList();
                    for (int i = 0; i < tRowCount; i++)
                    {
                        //存放一段的数据
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict.Add("distinctDate", ds.Tables[0].Rows[i][0].ToString());

                        //比较当前日期，判断是否要修正数据的endId
                        if (tNow.ToString("yyyy/MM/dd") == ds.Tables[0].Rows[i][0].ToString())
                        {
                            dict.Add("endId", tCurNewId);
                        }
                        else
                        {
                            dict.Add("endId", ds.Tables[0].Rows[i][2].ToString());
                        }
                        dict.Add("openId", ds.Tables[0].Rows[i][1].ToString());

                        jsonArray.Add(dict);
                    }

                    //用Newtonsoft解析
                    sb.Append(JsonConvert.SerializeObject(jsonArray));
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns every eventrecord row for one device/inverter pair on one day as a text table.
        /// The first line holds the column names, then one line per row; fields are joined by ';'
        /// and lines by CRLF, with no trailing CRLF.
        /// </summary>
        [HttpGet]
        public string readEventTable(string axisName, string tDay)
        {
            string tAxis = axisName;

            StringBuilder sb = new StringBuilder();

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);

            string[] axisItems = tAxis.Split(':');
            string tAxis1 = axisItems[0];
            string tAxis2 = axisItems[1];

            // All three filters are parameters, so tDay must match 日期 exactly as stored.
            string queryString = "SELECT * FROM eventrecord WHERE 设备名称=@axis1 AND 变频器名称=@axis2 AND 日期=@day";
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                da.SelectCommand.Parameters.AddWithValue("@day", tDay);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    //Id为自增列，不需要输出
                    for (int i = 1; i < tColCount; i++)
                    {
                        // The header starts at column 1 to match the data loop below, which also
                        // skips column 0. This keeps header and values aligned.
                        sb.Append(ds.Tables[0].Columns[i].ColumnName);
                        if (i != tColCount - 1)
                            sb.Append(";");
                    }
                    sb.Append("\r\n");
                    // Empty fields are written as empty text, so consecutive ';' mark them.
                    for (int i = 0; i < tRowCount; i++)
                    {
                        for (int j = 1; j < tColCount; j++)
                        {
                            sb.Append(ds.Tables[0].Rows[i][j].ToString());
                            if (j != tColCount - 1)
                                sb.Append(";");
                        }
                        if (i != tRowCount - 1)
                            sb.Append("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns up to 5000 rows of one month's eventrecord table between two Ids as a ';' table
        /// with a fixed header. sysLan 0 selects the 事件类型 column and the Chinese header; any other
        /// value selects 事件类型_en and the English header.
        /// </summary>
        [HttpGet]
        public string readEventTableEvt(int taskId, string axisName, string YearMonth, string tDay, int openId, int endId, int sysLan)
        {
            string queryText, tTitle;
            // The header has seven names, matching the seven columns emitted after Id is skipped.
            // Changing the SELECT list means changing tTitle too.
            if (sysLan == 0)
            {
                queryText = "SELECT Id,设备名称,变频器名称,日期,时间,事件类型,故障代码,报警代码 FROM eventrecord" + safeSqlName(YearMonth);
                tTitle = "设备名称;变频器名称;日期;时间;事件类型;故障代码;报警代码\r\n";
            }
            else
            {
                queryText = "SELECT Id,设备名称,变频器名称,日期,时间,事件类型_en,故障代码,报警代码 FROM eventrecord" + safeSqlName(YearMonth);
                tTitle = "Device Name;Inverter Name;Date;Time;Event Type;Fault Code;Alarm Code\r\n";
            }

            string tAxis = axisName;

            StringBuilder sb = new StringBuilder();

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);

            string[] axisItems = tAxis.Split(':');
            string tAxis1 = axisItems[0];
            string tAxis2 = axisItems[1];

            //任意表，不能使用select *，只能先日期或者Eventid过滤，再用变频(逆变or网侧or精密or发电机or回馈or励磁)过滤
            string queryString = string.Format("{0} WHERE 设备名称=@axis1 AND 变频器名称=@axis2 AND Id BETWEEN {1} AND {2} ORDER BY Id LIMIT 5000",
                queryText, openId, endId);
            try
            {
                // openId and endId are ints, so they are formatted into the SQL as numbers.
                // BETWEEN includes both bounds, matching the inclusive segments from readDates and
                // readDatesFromYM.
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;

                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    // The header is written only when rows exist, so an empty range returns just
                    // "no Data".
                    sb.Append(tTitle);
                    for (int i = 0; i < tRowCount; i++)
                    {
                        //Id为自增列，不需要输出
                        for (int j = 1; j < tColCount; j++)
                        {
                            sb.Append(ds.Tables[0].Rows[i][j].ToString());
                            if (j != tColCount - 1)
                                sb.Append(";");
                        }
                        if (i != tRowCount - 1)
                            sb.Append("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the distinct 日期 values in eventrecord for one device/inverter pair, newest
        /// first, joined by ';'. The filter is a year list, year×month pairs, or whole weeks.
        /// tYear, tMonth and tWeek are '^'-separated lists, where "0" means not set.
        /// </summary>
        [HttpGet]
        public string readEventDates(string axisName, string tYear, string tMonth, string tWeek)
        {
            string tAxis = axisName;
            string tYears = tYear, tMonths = tMonth, tWeeks = tWeek;
            StringBuilder sb = new StringBuilder();
            string queryText = "";
            string queryString = "SELECT DISTINCT 日期 FROM eventrecord ";
            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);

            string[] axisItems = tAxis.Split(':');
            string tAxis1 = axisItems[0];
            string tAxis2 = axisItems[1];

            List<MySqlParameter> tParams = new List<MySqlParameter>();
            tParams.Add(new MySqlParameter("@axis1", tAxis1));
            tParams.Add(new MySqlParameter("@axis2", tAxis2));

            // tYear "0" is rejected first, whatever the other two hold. Months "0" with weeks set
            // also ends in "Wrong filter" via the final else.
            if (tYears == "0")
            {
                //tActFilter="0"和"1"的时候，tMonths和tWeeks都是"0"，tYear是"0"是优先级最高
                return "Wrong filter";
            }
            else if (tMonths == "0" && tWeeks == "0")
            {
                // Year mode: each year becomes its own parameter. For example, "2021^2022" gives
                // IN (@y0,@y1), compared with the first four characters of 日期.
                string[] tYears_Items = tYears.Split('^');
                int i;
                StringBuilder tStrOutput1 = new StringBuilder();
                tStrOutput1.Append("(");
                for (i = 0; i < tYears_Items.Length; i++)
                {
                    tStrOutput1.Append("@y" + i);
                    tParams.Add(new MySqlParameter("@y" + i, tYears_Items[i]));
                    if (i != tYears_Items.Length - 1)
                        tStrOutput1.Append(",");
                }
                tStrOutput1.Append(")");

                queryText = queryString + "WHERE 设备名称=@axis1 AND 变频器名称=@axis2 AND SUBSTR(日期,1,4) IN " + tStrOutput1.ToString() + " ORDER BY 日期 DESC";
            }
            else if (tMonths != "0" && tWeeks == "0")
            {
                string[] tYears_Items = tYears.Split('^');
                string[] tMonths_Items = tMonths.Split('^');
                int i, j;
                StringBuilder tStrOutput2 = new StringBuilder();
                tStrOutput2.Append("(");
                for (i = 0; i < tYears_Items.Length; i++)
                {
                    for (j = 0; j < tMonths_Items.Length; j++)
                    {
                        tStrOutput2.Append("@m" + i + "_" + j);
                        // Month mode forms every year/month pair as text. For example, years
                        // "2021^2022" and months "01^02" give @m0_0="2021/01" up to
                        // @m1_1="2022/02". The comparison is textual, so months must be written as
                        // they appear in 日期.
                        tParams.Add(new MySqlParameter("@m" + i + "_" + j, tYears_Items[i] + "/" + tMonths_Items[j]));
                        // A comma follows every pair except the last one of the last year.
                        if (i != tYears_Items.Length - 1 || j != tMonths_Items.Length - 1)
                            tStrOutput2.Append(",");
                    }
                }
                tStrOutput2.Append(")");

                queryText = queryString + "WHERE 设备名称=@axis1 AND 变频器名称=@axis2 AND SUBSTR(日期,1,7) IN " + tStrOutput2.ToString() + " ORDER BY 日期 DESC";
            }
            else if (tMonths != "0" && tWeeks != "0")
            {
                // Week mode ignores tYear and tMonth apart from their "0" checks. Each item is a
                // week start date in y/m/d form.
                string[] tWeeks_Items = tWeeks.Split('^'); //格式如下：2020/9/1^2021/1/4
                int i, j;
                StringBuilder tStrOutput3 = new StringBuilder();
                tStrOutput3.Append("(");
                for (i = 0; i < tWeeks_Items.Length; i++)
                {
                    string[] tWeekParts = tWeeks_Items[i].Split('/');//格式如下：2020/9/1

                    // This parsing runs before the try, so a malformed week item throws out of the
                    // action instead of returning a message.
                    int tWeekYear = int.Parse(tWeekParts[0]);
                    int tWeekMonth = int.Parse(tWeekParts[1]);
                    int tWeekDay = int.Parse(tWeekParts[2]);

                    // An impossible date such as 2021/2/30 also throws here, outside the try.
                    DateTime tDateTime = new DateTime(tWeekYear, tWeekMonth, tWeekDay);

                    //获取这周内每一天的日期   格式改成yyyy/MM/dd，这样可以使用 日期 IN来精准过滤
                    for (j = 0; j < 7; j++)
                    {
                        tStrOutput3.Append("'");
                        // Seven consecutive days are emitted from the start date, crossing month
                        // ends correctly. For example, 2020/9/1 gives '2020/09/01' through
                        // '2020/09/07'. These values are built from parsed integers and inlined as
                        // quoted literals.
                        tStrOutput3.Append(tDateTime.AddDays(j).ToString("yyyy/MM/dd"));
                        tStrOutput3.Append("'");
                        // The comma is omitted only after day 7 of the last week.
                        if (j != 6 || i != tWeeks_Items.Length - 1)
                            tStrOutput3.Append(",");
                    }
                }
                tStrOutput3.Append(")");
                queryText = queryString + "WHERE 设备名称=@axis1 AND 变频器名称=@axis2 AND 日期 IN " + tStrOutput3.ToString() + " ORDER BY 日期 DESC";
            }
            else
            {
                //tActFilter="0"和"1"的时候，tMonths和tWeeks都是"0"，tYear是"0"是优先级最高
                return "Wrong filter";
            }

            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText, connection);
                // The axis and year/month parameters collected above are attached here in one
                // pass. Week mode adds none beyond the two axis filters.
                foreach (MySqlParameter tParam in tParams)
                    da.SelectCommand.Parameters.Add(tParam);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    for (int i = 0; i < tRowCount; i++)
                    {
                        sb.Append(ds.Tables[0].Rows[i][0].ToString());
                        if (i != tRowCount - 1)
                            sb.Append(";");
                    }
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the first maintenancerecord row for a fault record Id as a JSON object mapping
        /// column name to text. Empty cells become "-".
        /// </summary>
        [HttpGet]
        public string readUserSolution(string Id)   //故障记录Id,而不是maintenancerecord.Id
        {
            string str;

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // Any further rows for the same fault record Id are ignored, because only Rows[0] is
            // read.
            string queryText = "SELECT * FROM maintenancerecord WHERE 故障记录Id=@recordId";
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText, connection);
                da.SelectCommand.Parameters.AddWithValue("@recordId", Id);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    str = "no Data";
                else
                {
                    // SortedDictionary orders the JSON keys by name with the default string
                    // comparer, not by table column order.
                    SortedDictionary<string, string> dict = new SortedDictionary<string, string>();
                    for (int j = 0; j < tColCount; j++)
                    {
                        if (ds.Tables[0].Rows[0][j].ToString() == "")
                            dict.Add(ds.Tables[0].Columns[j].ColumnName, "-");
                        else
                            dict.Add(ds.Tables[0].Columns[j].ColumnName, ds.Tables[0].Rows[0][j].ToString());
                    }
                    str = JsonConvert.SerializeObject(dict);
                }
            }
            catch (Exception ex)
            {
                string strex = ex.Message;
                str = strex;
            }
            return str;
        }
        /// <summary>
        /// Looks up the fault solution for a code and device type. It returns a JSON object with
        /// keys FaultCode, FaultDescription, FaultCause, FaultRemedy, FindAnswerLink and SparePart,
        /// or "no Data". createMaintenanceRecord and updateMaintenanceRecord also call it directly.
        /// </summary>
        [HttpGet]
        public string readCSSolution(string FaultCode, int sysLan, string axisType) //故障报警代码：id0018121800，还没有格式化
        {
            StringBuilder sb = new StringBuilder();

            string[] rNames = { "FaultCode", "FaultDescription", "FaultCause", "FaultRemedy", "FindAnswerLink", "SparePart" };
            string[] queryTexts = { "faultsolution", "faultsolution_en" };
            int i;
            // sysLan indexes queryTexts: 0 selects faultsolution and 1 selects faultsolution_en.
            // Any other value throws outside the try. MySQL substr(x,2) drops the first character,
            // just as tCode does below.
            string queryText = "SELECT 故障报警代码,故障报警描述,故障报警原因,故障报警解决措施,找答案链接,备件建议 FROM " + queryTexts[sysLan] + " WHERE substr(故障报警代码,2)=@code"
                + " AND 设备类型=@axisType LIMIT 1";
            // Both sides lose their first character, so codes that differ only in the leading
            // character match. An empty FaultCode makes Substring(1) throw before the try.
            string tCode = FaultCode.Substring(1);

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText, connection);
                da.SelectCommand.Parameters.AddWithValue("@code", tCode);
                da.SelectCommand.Parameters.AddWithValue("@axisType", axisType);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    sb.Append("no Data");
                else
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    for (i = 0; i < tColCount; i++)
                    {
                        // rNames is matched to the SELECT list by position. The six names cover
                        // the six selected columns, so reordering one without the other mislabels
                        // fields.
                        dict.Add(rNames[i], ds.Tables[0].Rows[0][i].ToString());
                    }

                    //用Newtonsoft解析
                    sb.Append(JsonConvert.SerializeObject(dict));
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }      
        /// <summary>
        /// Inserts a maintenance record for a fault record Id unless one already exists. Users
        /// without the maintenance right get a refusal text before anything is read.
        /// </summary>
        [HttpPost]
        public string createMaintenanceRecord()
        {
            //权限控制
            if (checkMaintenanceRight(HttpContext) == false)
            {
                return "无操作权限！";
            }

            // sysLan and axisType are read by field name. The other values come by position from
            // getMaintenanceInput.
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string axisType = HttpContext.Request.Form["axisType"].ToString();
            // resInput[0] is the fault record Id and resInput[5] the fault code, as the parameter
            // mapping below shows.
            string[] resInput = getMaintenanceInput(HttpContext);

            string textDescription;
            string textCauses;
            string textSolution;
            string textAnswer;

            // The solution lookup runs in-process. Any reply other than "no Data" is parsed as
            // JSON, so an error message from readCSSolution makes the deserialization below throw
            // outside the try.
            string rCSSolution = readCSSolution(resInput[5], sysLan, axisType);
            if (rCSSolution == "no Data")
            {
                textDescription = "-";
                textCauses = "-";
                textSolution = "-";
                textAnswer = "-";
            }
            else
            {

                // Only four solution fields are copied. FaultCode is read into the object but not
                // stored, and the JSON's SparePart key has no matching property.
                CSSolution resDict = JsonConvert.DeserializeObject<CSSolution>(rCSSolution);
                textDescription = resDict.FaultDescription;
                textCauses = resDict.FaultCause;
                textSolution = resDict.FaultRemedy;
                textAnswer = resDict.FindAnswerLink;
            }

            StringBuilder sb = new StringBuilder();

            string queryText = "SELECT * FROM maintenancerecord WHERE 故障记录Id=@recordId";
            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);

            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText, connection);
                da.SelectCommand.Parameters.AddWithValue("@recordId", resInput[0]);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tRowCount = ds.Tables[0].Rows.Count;
                // A record is created only when none exists for this fault record Id, keeping a
                // one-to-one link per fault record.
                if (tRowCount == 0)
                {
                    //不允许重复状态下，已有的记录是不允许新增的——通过前台判断也可以
                    string queryText1 = "INSERT INTO maintenancerecord VALUES(null, @p1, @p2, @p3, @p4, @p5"
                        + ", @description, @causes, @solution, @answer"
                        + ", @p6, @p7, @p8, @p9, @p10, @p11, @p0)";

                    //插入数据
                    connection.Open();
                    // INSERT without a column list depends on the table's column order. That order
                    // is the auto Id (null), p1-p5, the four solution texts, p6-p11, and last the
                    // fault record Id p0.
                    MySqlCommand sda = new MySqlCommand(queryText1, connection);
                    // The loop reads resInput[0..11], so the form must yield at least 12
                    // positional values, which means at least 15 form fields.
                    for (int k = 0; k <= 11; k++)
                        sda.Parameters.AddWithValue("@p" + k, resInput[k]);
                    sda.Parameters.AddWithValue("@description", textDescription);
                    sda.Parameters.AddWithValue("@causes", textCauses);
                    sda.Parameters.AddWithValue("@solution", textSolution);
                    sda.Parameters.AddWithValue("@answer", textAnswer);
                    int tRow = sda.ExecuteNonQuery();
                    connection.Close();
                    sda.Dispose();

                    // When no row is affected, nothing is appended and an empty string is
                    // returned.
                    if (tRow > 0)
                    {
                        sb.Append("添加处理记录成功！");
                    }
                }
                else
                {
                    sb.Append("记录已存在，无法新增！");
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Rewrites every column of the single maintenance record keyed by fault record Id,
        /// refreshing the solution texts from readCSSolution. The right check and input handling
        /// are the same as in createMaintenanceRecord.
        /// </summary>
        [HttpPost]
        public string updateMaintenanceRecord()
        {
            //权限控制
            if (checkMaintenanceRight(HttpContext) == false)
            {
                return "无操作权限！";
            }

            //云平台故障报警监控功能，以故障记录Id为核心，整改登记一对一
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string axisType = HttpContext.Request.Form["axisType"].ToString();
            string[] resInput = getMaintenanceInput(HttpContext);

            string textDescription;
            string textCauses;
            string textSolution;
            string textAnswer;

            string rCSSolution = readCSSolution(resInput[5], sysLan, axisType);
            if (rCSSolution == "no Data")
            {
                textDescription = "-";
                textCauses = "-";
                textSolution = "-";
                textAnswer = "-";
            }
            else
            {
                CSSolution resDict = JsonConvert.DeserializeObject<CSSolution>(rCSSolution);
                textDescription = resDict.FaultDescription;
                textCauses = resDict.FaultCause;
                textSolution = resDict.FaultRemedy;
                textAnswer = resDict.FindAnswerLink;
            }

            StringBuilder sb = new StringBuilder();

            string queryText = "SELECT * FROM maintenancerecord WHERE 故障记录Id=@recordId";
            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);

            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText, connection);
                da.SelectCommand.Parameters.AddWithValue("@recordId", resInput[0]);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tRowCount = ds.Tables[0].Rows.Count;
                // Exactly one existing row is required. Zero rows or duplicates both return the
                // same message and nothing is written.
                if (tRowCount == 1)
                {
                    // 故障记录Id appears only in the WHERE clause, so the key itself is never changed
                    // by this statement.
                    string queryText1 = "UPDATE maintenancerecord SET " + 
                        "设备名称= @p1, " +
                        "变频器名称= @p2, " +
                        "日期= @p3, " +
                        "时间= @p4, " +
                        "故障报警代码= @p5, " +
                        "故障报警描述= @description, " +
                        "故障报警原因= @causes, " +
                        "故障报警解决措施 = @solution, " + 
                        "找答案链接 = @answer, " +
                        "故障报警最终原因= @p6, " +
                        "整改措施= @p7, " +
                        "整改结果= @p8, " +
                        "整改完成日期= @p9, " +
                        "处理工程师 = @p10, " +
                        "处理工程师联系方式 = @p11 " +
                        "WHERE 故障记录Id = @p0"; //故障记录Id非常重要的作为where条件，不允许修改
                    connection.Open();
                    MySqlCommand sda = new MySqlCommand(queryText1, connection);
                    for (int k = 0; k <= 11; k++)
                        sda.Parameters.AddWithValue("@p" + k, resInput[k]);
                    sda.Parameters.AddWithValue("@description", textDescription);
                    sda.Parameters.AddWithValue("@causes", textCauses);
                    sda.Parameters.AddWithValue("@solution", textSolution);
                    sda.Parameters.AddWithValue("@answer", textAnswer);
                    int tRow = sda.ExecuteNonQuery();
                    connection.Close();
                    sda.Dispose();

                    if (tRow > 0)
                    {
                        sb.Append("修改处理记录成功！");
                    }
                }
                else
                {
                    sb.Append("该记录不存在或存在多条！");
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Deletes the maintenance record of a fault record Id and replies in the language chosen
        /// by sysLan.
        /// </summary>
        [HttpPost]
        public string deleteUserRecord()
        {
            //权限控制
            if (checkMaintenanceRight(HttpContext) == false)
            {
                return "无操作权限！";
            }

            // Rows are outcome (success, failure) and columns are language: 0 Chinese, 1 English.
            string[,] notifyText =
            {
                {"删除用户记录成功！", "The record is deleted successfully!"},
                {"删除用户记录失败！", "Failed to delete the record!"}
            };

            // int.Parse runs before the try, so a missing or non-numeric sysLan throws out of the
            // action. A number other than 0 or 1 fails at the array lookup inside the try, and its
            // message is returned.
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());
            string Id = HttpContext.Request.Form["Id"].ToString();

            StringBuilder sb = new StringBuilder();

            string strConn = WebConStr.GetConnStr();

            string queryText = "DELETE FROM maintenancerecord WHERE 故障记录Id=@recordId";

            MySqlConnection connection = new MySqlConnection(strConn);
            try
            {
                connection.Open();
                MySqlCommand sda = new MySqlCommand(queryText, connection);
                sda.Parameters.AddWithValue("@recordId", Id);
                int tRows = sda.ExecuteNonQuery();
                connection.Close();
                sda.Dispose();

                if (tRows >= 0)
                {
                    //添加状态后，不用删除关联数据了
                    return notifyText[0, sysLan];
                }
                else
                {
                    return notifyText[1, sysLan];
                }
            }
            catch (Exception ex)
            {
                String strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns up to 100 maintenance records ordered by Id as a JSON array. The posted
        /// faultCode "none" means all records; any other value filters by 故障报警代码.
        /// </summary>
        [HttpPost]
        public string readUserRecords()
        {
            string faultCode = HttpContext.Request.Form["faultCode"].ToString();

            StringBuilder sb = new StringBuilder();
            string userQuery = "SELECT * FROM maintenancerecord ORDER BY Id LIMIT 100";
            if (faultCode!= "none")
            {
                userQuery = "SELECT * FROM maintenancerecord WHERE 故障报警代码=@faultCode ORDER BY Id LIMIT 100";
            }
            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(userQuery, connection);
                da.SelectCommand.Parameters.AddWithValue("@faultCode", faultCode);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tDataCount = ds.Tables[0].Rows.Count;
                int tColCount = ds.Tables[0].Columns.Count;
                if (tDataCount > 0)
                {
                    // ToJson turns every cell to text, so numbers and dates arrive as JSON
                    // strings.
                    sb.Append(ToJson(ds.Tables[0]));
                }
                else
                    sb.Append("no Data");
            }
            catch (Exception ex)
            {
                string strex = ex.Message;
                sb.Append(strex);
            }
            return sb.ToString();
        }
       
        /*******************************************************************************/
        /*******************************************************************************/
        [HttpGet]
        public string loadTimes(int taskId, string YearMonth, string tDay, string openId, string endId)
        {
            // Converts a day's Id range into "startHour;endHour". The first value comes from the
            // first row at or after openId and the second from the last row at or before endId.
            // For example, 时间 "08:15:30 250ms" and "17:59:59 900ms" give "8;17". An end hour below
            // the start hour gives "Wrong Data". Only taskIds 11-14 and 21 are accepted.
            string queryText;
            switch (taskId)
            {   //TASKID定义请参考MainDock方法. 这样定义的目的是为了兼容别没有用MainDock文件
                case 11:    //实时报警
                    queryText = "realdata_alm" + YearMonth;
                    break;
                case 12:    //曲线数据
                    queryText = "realdata" + YearMonth;
                    break;
                case 13:    //逆变故障统计
                    queryText = "realdata_blm" + YearMonth;
                    break;
                case 14:    //网侧故障统计
                    queryText = "realdata_slm" + YearMonth;
                    break;
                case 21:    //udp
                    queryText = "userdefined" + YearMonth;
                    break;
                default:
                    return "no Data";
            }

            string str;

            string strConn = WebConStr.GetConnStr();
            MySqlConnection connection = new MySqlConnection(strConn);
            // The month suffix goes through safeSqlName. openId arrives as a string and is bound
            // as a parameter for the Id comparison.
            string queryText1 = "SELECT 时间 FROM " + safeSqlName(queryText) + " WHERE Id>=@openId ORDER BY Id LIMIT 1";
            //openId是一天的起点
            try
            {
                connection.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(queryText1, connection);
                da.SelectCommand.Parameters.AddWithValue("@openId", openId);
                DataSet ds = new DataSet();
                da.Fill(ds);
                connection.Close();

                int tColCount = ds.Tables[0].Columns.Count;
                int tRowCount = ds.Tables[0].Rows.Count;
                if (tRowCount <= 0)
                    str = "no Data";
                else
                {
                    string str1 = ds.Tables[0].Rows[0][0].ToString();
                    // The hour is the text before the first ':'. A value without a numeric hour
                    // there makes Convert.ToInt32 throw, and the message becomes the response.
                    str1 = str1.Split(':')[0];
                    int cate1 = Convert.ToInt32(str1);

                    string queryText2 = "SELECT 时间 FROM " + safeSqlName(queryText) + " WHERE Id<=@endId ORDER BY Id DESC LIMIT 1";
                    connection.Open();
                    MySqlDataAdapter da1 = new MySqlDataAdapter(queryText2, connection);
                    da1.SelectCommand.Parameters.AddWithValue("@endId", endId);
                    DataSet ds1 = new DataSet();
                    da1.Fill(ds1);
                    connection.Close();

                    int tRowCount1 = ds1.Tables[0].Rows.Count;
                    if (tRowCount1 <= 0)
                        str = "no Data";
                    else
                    {
                        string str2 = ds1.Tables[0].Rows[0][0].ToString();
                        str2 = str2.Split(':')[0];
                        int cate2 = Convert.ToInt32(str2);

                        // Hours are whole numbers, so a day from 08:00 to 08:59 gives "8;8".
                        str = cate1.ToString() + ";" + cate2.ToString();

                        //当出错的时候
                        if (cate2 < cate1)
                        {
                            str = "Wrong Data";
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                string strex = ex.Message;
                str = strex;
            }
            return str;
        }
        /*********曲线数据处理 从mysql中直接读取*****************/
        [HttpGet]
        public string readTimeCurve1(string axisName, string YearMonth, string tDay, int openId, int endId, int sysLan, string MOption) //name 0
        {
            // Returns one day's vibration-velocity curves as JSON {titles, xdata, ydata}. It takes
            // rows between openId and endId for one production line, device and machine type.
            // xdata holds millisecond timestamps and ydata one array of values per channel,
            // rounded to two decimals.
            StringBuilder sb = new StringBuilder();

            //tDay经过checkout已经获得当天成功，重命名xID0为openId, xID1为endId
            if (tDay == "undefined")
            {
                // "undefined" is matched as literal text and short-circuits to "no Data" without
                // any database access.
                sb.Append("no Data");
            }
            else
            {
                string tAxis1, tAxis2;
                // axisName supplies 产线名称 before the ':' and 设备名称 after it. These are different
                // columns from the eventrecord readers.
                string[] axisItems = axisName.Split(':');
                tAxis1 = axisItems[0];
                tAxis2 = axisItems[1];

                //从asset中获取当前设备的通道有几个，返回名字
                //如果非空字符串就先后设置选项，即如果是2个通道的话，第3个和第4个返回是空的，那么下拉列表就显示2个
                //最终输出格式：{"channel1":"2#总无功功率","channel2":"2#总有功功率","channel3":"","channel4":""}
                Dictionary<string, string> tMachList = checkChannelName(axisName, MOption);
                string queryString = "";
                string queryText1 = "SELECT 日期,时间 ";
                // Only channels with a non-blank asset name become columns. Each one is aliased to
                // its name plus a suffix in backticks, so the alias becomes its title. Two named
                // channels give four result columns: 日期, 时间 and two values.
                if (!string.IsNullOrWhiteSpace(tMachList["channel1"]))
                    queryText1 = queryText1 + ", 振动速度Channel1 as " + safeAlias(tMachList["channel1"], "_vRSM") + " "; //singleSpace key 不能使用空格，JSON的解析会被影响到
                if (!string.IsNullOrWhiteSpace(tMachList["channel2"]))
                    queryText1 = queryText1 + ", 振动速度Channel2 as " + safeAlias(tMachList["channel2"], "_vRSM") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel3"]))
                    queryText1 = queryText1 + ", 振动速度Channel3 as " + safeAlias(tMachList["channel3"], "_vRSM") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel4"]))
                    queryText1 = queryText1 + ", 振动速度Channel4 as " + safeAlias(tMachList["channel4"], "_vRSM") + " ";

                // YearMonth selects the month table after being reduced to letters, digits and
                // '_'.
                queryText1 = queryText1 + " FROM realdata" + safeSqlName(YearMonth);

                // The Id bounds are ints formatted in as numbers. The text filters are parameters,
                // and unlike loadTimes no LIMIT applies.
                queryString = string.Format("{0} WHERE 产线名称=@axis1 AND 设备名称=@axis2 AND 机械类型=@machineType AND Id BETWEEN {1} AND {2} ORDER BY Id", queryText1, openId, endId);

                string strConn = WebConStr.GetConnStr_DT();
                MySqlConnection connection = new MySqlConnection(strConn);

                try
                {
                    connection.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                    da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                    da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                    da.SelectCommand.Parameters.AddWithValue("@machineType", MOption);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    connection.Close();

                    int tColCount = ds.Tables[0].Columns.Count;
                    int tRowCount = ds.Tables[0].Rows.Count;

                    if (tRowCount <= 0)
                        sb.Append("no Data");
                    else
                    {
                        int i, j, k;
                        // Columns 0 and 1 are 日期 and 时间, so series start at index 2. With no named
                        // channels, titles and ydata are empty while xdata still has one entry per
                        // row.
                        string[] tName = new string[tColCount - 2];  //减掉日期和时间
                        string[] tTime = new string[tRowCount];
                        string[][] tData = new string[tColCount - 2][];

                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tName[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                        }

                        for (i = 0; i < tRowCount; i++)
                        {
                            string tDate = ds.Tables[0].Rows[i][0].ToString();
                            string tTime1 = ds.Tables[0].Rows[i][1].ToString();

                            // 时间 is split on its space. The clock part is joined to 日期 with ','
                            // and given to DateTime.Parse. The digits before 'm' in the second
                            // part are added as milliseconds; for example, "08:15:30 250ms" adds
                            // 250.
                            string tDate1 = tTime1.Split(' ')[0];
                            tDate1 = tDate + "," + tDate1;
                            string tTime3 = tTime1.Split(' ')[1];
                            string tTime4 = tTime3.Split('m')[0];
                            int tTime5 = int.Parse(tTime4);
                            //微软的方法
                            DateTime tDateTime1 = DateTime.Parse(tDate1);
                            // The parsed local time becomes epoch milliseconds, which the client
                            // can use as a time-axis value.
                            long tLongDate = DateTimeToTimestamp(tDateTime1);
                            long tLongDate1 = tLongDate + tTime5;

                            tTime[i] = tLongDate1.ToString();
                        }
                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tData[i] = new string[tRowCount];
                            for (j = 0; j < tRowCount; j++)
                            {
                                // A NULL value cannot be converted to double, so one missing
                                // reading throws, and the message replaces the whole response.
                                double tValue = Convert.ToDouble(ds.Tables[0].Rows[j][i + 2]);
                                tValue = Math.Round(tValue, 2);
                                tData[i][j] = tValue.ToString();
                            }
                        }

                        // ydata[i] lines up with titles[i], and every ydata array has the same
                        // length as xdata.
                        Dictionary<string, object> d = new Dictionary<string, object>();
                        d.Add("titles", tName);
                        d.Add("xdata", tTime);
                        d.Add("ydata", tData);
                        sb.Append(JsonConvert.SerializeObject(d));

                    }
                }
                catch (Exception ex)
                {
                    String strex = ex.Message;
                    sb.Append(strex);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same pipeline as readTimeCurve1, but it reads the 振动加速度ChannelN columns with the "_aRSM"
        /// alias suffix.
        /// </summary>
        [HttpGet]
        public string readTimeCurve2(string axisName, string YearMonth, string tDay, int openId, int endId, int sysLan, string MOption) //name 0
        {
            StringBuilder sb = new StringBuilder();

            //tDay经过checkout已经获得当天成功，重命名xID0为openId, xID1为endId
            if (tDay == "undefined")
            {
                sb.Append("no Data");
            }
            else
            {
                string tAxis1, tAxis2;
                string[] axisItems = axisName.Split(':');
                tAxis1 = axisItems[0];
                tAxis2 = axisItems[1];

                Dictionary<string, string> tMachList = checkChannelName(axisName, MOption);
                string queryString = "";
                string queryText1 = "SELECT 日期,时间 ";
                // Channel columns are added for non-blank asset names only, as in readTimeCurve1.
                // Only the source column and suffix differ.
                if (!string.IsNullOrWhiteSpace(tMachList["channel1"]))
                    queryText1 = queryText1 + ", 振动加速度Channel1 as " + safeAlias(tMachList["channel1"], "_aRSM") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel2"]))
                    queryText1 = queryText1 + ", 振动加速度Channel2 as " + safeAlias(tMachList["channel2"], "_aRSM") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel3"]))
                    queryText1 = queryText1 + ", 振动加速度Channel3 as " + safeAlias(tMachList["channel3"], "_aRSM") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel4"]))
                    queryText1 = queryText1 + ", 振动加速度Channel4 as " + safeAlias(tMachList["channel4"], "_aRSM") + " ";

                queryText1 = queryText1 + " FROM realdata" + safeSqlName(YearMonth);

                queryString = string.Format("{0} WHERE 产线名称=@axis1 AND 设备名称=@axis2 AND 机械类型=@machineType AND Id BETWEEN {1} AND {2} ORDER BY Id", queryText1, openId, endId);

                string strConn = WebConStr.GetConnStr_DT();
                MySqlConnection connection = new MySqlConnection(strConn);

                try
                {
                    connection.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                    da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                    da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                    da.SelectCommand.Parameters.AddWithValue("@machineType", MOption);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    connection.Close();

                    int tColCount = ds.Tables[0].Columns.Count;
                    int tRowCount = ds.Tables[0].Rows.Count;

                    if (tRowCount <= 0)
                        sb.Append("no Data");
                    else
                    {
                        int i, j, k;
                        string[] tName = new string[tColCount - 2];  //减掉日期和时间
                        string[] tTime = new string[tRowCount];
                        string[][] tData = new string[tColCount - 2][];

                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tName[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                        }

                        //因为该方法无法预计tRowCount，因此时间的格式特意选用微软的判断，这样可以自动计算每个月的天数
                        for (i = 0; i < tRowCount; i++)
                        {
                            string tDate = ds.Tables[0].Rows[i][0].ToString();
                            string tTime1 = ds.Tables[0].Rows[i][1].ToString();

                            // The timestamp parsing matches readTimeCurve1: the clock part joined
                            // to 日期, plus the milliseconds before 'm'.
                            string tDate1 = tTime1.Split(' ')[0];
                            tDate1 = tDate + "," + tDate1;
                            string tTime3 = tTime1.Split(' ')[1];
                            string tTime4 = tTime3.Split('m')[0];
                            int tTime5 = int.Parse(tTime4);
                            //微软的方法
                            DateTime tDateTime1 = DateTime.Parse(tDate1);
                            long tLongDate = DateTimeToTimestamp(tDateTime1);
                            long tLongDate1 = tLongDate + tTime5;

                            tTime[i] = tLongDate1.ToString();
                        }
                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tData[i] = new string[tRowCount];
                            for (j = 0; j < tRowCount; j++)
                            {
                                double tValue = Convert.ToDouble(ds.Tables[0].Rows[j][i + 2]);
                                tValue = Math.Round(tValue, 2);
                                tData[i][j] = tValue.ToString();
                            }
                        }

                        Dictionary<string, object> d = new Dictionary<string, object>();
                        d.Add("titles", tName);
                        d.Add("xdata", tTime);
                        d.Add("ydata", tData);
                        sb.Append(JsonConvert.SerializeObject(d));
                    }
                }
                catch (Exception ex)
                {
                    String strex = ex.Message;
                    sb.Append(strex);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same pipeline as readTimeCurve1, but it reads the 轴承指标ChannelN columns with the "_DKW"
        /// alias suffix.
        /// </summary>
        [HttpGet]
        public string readTimeCurve3(string axisName, string YearMonth, string tDay, int openId, int endId, int sysLan, string MOption) //name 0
        {
            StringBuilder sb = new StringBuilder();

            //tDay经过checkout已经获得当天成功，重命名xID0为openId, xID1为endId
            if (tDay == "undefined")
            {
                sb.Append("no Data");
            }
            else
            {
                string tAxis1, tAxis2;
                string[] axisItems = axisName.Split(':');
                tAxis1 = axisItems[0];
                tAxis2 = axisItems[1];

                Dictionary<string, string> tMachList = checkChannelName(axisName, MOption);
                string queryString = "";
                string queryText1 = "SELECT 日期,时间 ";
                // Only the column name and alias suffix differ from the other two curve readers.
                // The titles therefore come out as channel name plus "_DKW".
                if (!string.IsNullOrWhiteSpace(tMachList["channel1"]))
                    queryText1 = queryText1 + ", 轴承指标Channel1 as " + safeAlias(tMachList["channel1"], "_DKW") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel2"]))
                    queryText1 = queryText1 + ", 轴承指标Channel2 as " + safeAlias(tMachList["channel2"], "_DKW") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel3"]))
                    queryText1 = queryText1 + ", 轴承指标Channel3 as " + safeAlias(tMachList["channel3"], "_DKW") + " ";
                if (!string.IsNullOrWhiteSpace(tMachList["channel4"]))
                    queryText1 = queryText1 + ", 轴承指标Channel4 as " + safeAlias(tMachList["channel4"], "_DKW") + " ";

                queryText1 = queryText1 + " FROM realdata" + safeSqlName(YearMonth);

                queryString = string.Format("{0} WHERE 产线名称=@axis1 AND 设备名称=@axis2 AND 机械类型=@machineType AND Id BETWEEN {1} AND {2} ORDER BY Id", queryText1, openId, endId);

                string strConn = WebConStr.GetConnStr_DT();
                MySqlConnection connection = new MySqlConnection(strConn);

                try
                {
                    connection.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(queryString, connection);
                    da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
                    da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
                    da.SelectCommand.Parameters.AddWithValue("@machineType", MOption);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    connection.Close();

                    int tColCount = ds.Tables[0].Columns.Count;
                    int tRowCount = ds.Tables[0].Rows.Count;

                    if (tRowCount <= 0)
                        sb.Append("no Data");
                    else
                    {
                        int i, j, k;
                        string[] tName = new string[tColCount - 2];  //减掉日期和时间
                        string[] tTime = new string[tRowCount];
                        string[][] tData = new string[tColCount - 2][];

                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tName[i] = ds.Tables[0].Columns[i + 2].ColumnName;
                        }

                        //因为该方法无法预计tRowCount，因此时间的格式特意选用微软的判断，这样可以自动计算每个月的天数
                        for (i = 0; i < tRowCount; i++)
                        {
                            string tDate = ds.Tables[0].Rows[i][0].ToString();
                            string tTime1 = ds.Tables[0].Rows[i][1].ToString();

                            string tDate1 = tTime1.Split(' ')[0];
                            tDate1 = tDate + "," + tDate1;
                            string tTime3 = tTime1.Split(' ')[1];
                            string tTime4 = tTime3.Split('m')[0];
                            int tTime5 = int.Parse(tTime4);
                            //微软的方法
                            DateTime tDateTime1 = DateTime.Parse(tDate1);
                            long tLongDate = DateTimeToTimestamp(tDateTime1);
                            long tLongDate1 = tLongDate + tTime5;

                            tTime[i] = tLongDate1.ToString();
                        }
                        for (i = 0; i < tColCount - 2; i++)
                        {
                            tData[i] = new string[tRowCount];
                            for (j = 0; j < tRowCount; j++)
                            {
                                double tValue = Convert.ToDouble(ds.Tables[0].Rows[j][i + 2]);
                                tValue = Math.Round(tValue, 2);
                                tData[i][j] = tValue.ToString();
                            }
                        }

                        Dictionary<string, object> d = new Dictionary<string, object>();
                        d.Add("titles", tName);
                        d.Add("xdata", tTime);
                        d.Add("ydata", tData);
                        sb.Append(JsonConvert.SerializeObject(d));
                    }
                }
                catch (Exception ex)
                {
                    String strex = ex.Message;
                    sb.Append(strex);
                }
            }
            return sb.ToString();
        }

        //将C# DateTime 转换为JAVASCRIPT Date
        [System.Obsolete]
        long DateTimeToTimestamp(DateTime dateTime)
        {
            //取本地时区的1970-01-01作为起点，否则计算的是0时区的时间，和前端实际时间有时差
            TimeZone zoneStart = TimeZone.CurrentTimeZone;
            // ToLocalTime treats this unspecified-kind epoch as UTC and shifts it by the local
            // offset at that date. In a UTC+8 zone it becomes 1970-01-01 08:00. So a local wall
            // time of 2024-03-15 08:00 yields the Unix milliseconds of 2024-03-15 00:00 UTC.
            DateTime tDay = zoneStart.ToLocalTime(new DateTime(1970, 1, 1));

            TimeSpan toNow = dateTime.Subtract(tDay);
            // The cast truncates any fraction of a millisecond.
            return (long)toNow.TotalMilliseconds;
        }
        private bool checkMaintenanceRight(HttpContext context)
        {
            bool tFlag = false;

            // The right comes from the session key "userrights". A missing value or "仅查看" denies
            // it, and any other value grants it. context.Session needs session middleware to be
            // configured.
            string tUserRights = context.Session.GetString("userrights");
            if (tUserRights == null || tUserRights == "仅查看")
            {
                tFlag = false;
            }
            else
            {
                tFlag = true;
            }

            return tFlag;
        }
        //检查当前资产设备的机械类型，这样计算时间轴的时候，只要确认监控的设备的机械类型，以及确认其通道名称，
        //这样轴名字、通道名称、以及机械类型就完全明确了
        private Dictionary<string, string> checkChannelName(string axisName, string machineType)
        {
            // Looks up the asset row for line, device and machine type and returns its four
            // channel names under keys channel1-channel4. The connection here is opened outside
            // any try, so database errors propagate to the caller.
            string[] axisItems = axisName.Split(':');
            string tAxis1 = axisItems[0];
            string tAxis2 = axisItems[1];

            string tConn = WebConStr.GetConnStr_DT();
            MySqlConnection con = new MySqlConnection(tConn);
            con.Open();
            string tQueryText = "select * from asset where 产线名称=@axis1 and 设备名称=@axis2 and 机械类型=@machineType";
            MySqlDataAdapter da = new MySqlDataAdapter(tQueryText, con);
            da.SelectCommand.Parameters.AddWithValue("@axis1", tAxis1);
            da.SelectCommand.Parameters.AddWithValue("@axis2", tAxis2);
            da.SelectCommand.Parameters.AddWithValue("@machineType", machineType);
            DataSet rds = new DataSet();
            da.Fill(rds);
            con.Close();

            //获取当前的机械类型和对应的通道名是几个，由此确定chart中lengend是几个
            DataRow ity = rds.Tables[0].Rows[0];
            // Only the first matching asset row is used, and no match throws at Rows[0].
            // Field<string> returns null for a NULL cell, which callers treat as a blank channel.
            string ch1 = ity.Field<string>("通道1名称");
            string ch2 = ity.Field<string>("通道2名称");
            string ch3 = ity.Field<string>("通道3名称");
            string ch4 = ity.Field<string>("通道4名称");

            return new Dictionary<string, string>
            {
                { "channel1", ch1 },
                { "channel2", ch2 },
                { "channel3", ch3 },
                { "channel4", ch4 }
            };
        }
        private string[] getMaintenanceInput(HttpContext context)
        {
            // Copies form values by position, skipping the first field and leaving out the last
            // two. For example, 15 fields f0..f14 give a 12-element array holding f1..f12. The
            // result depends on the order the client posts its fields in.
            string[] rStr = new string[context.Request.Form.Count - 3];
            string tStr;
            int ith = 0;
            foreach (var item in context.Request.Form)
            {
                if (ith == 0)
                {
                    ith++;
                    continue;
                }
                else
                {
                    // A field posted more than once converts from StringValues to a single
                    // comma-joined string.
                    tStr = item.Value;
                    rStr[ith - 1] = tStr;

                    ith++;
                }
                // The loop stops once the array is full, so trailing fields are never read.
                if (ith == rStr.Length + 1)
                    break;
            }
            return rStr;
        }
        //DataTable -> List -> JSON
        private string ToJson(DataTable dt)
        {
            // Each row becomes a dictionary from column name to text, where NULL becomes "". The
            // array keeps row order.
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
        //表名只保留字母、数字和下划线
        private static string safeSqlName(string name)
        {
            // A null name becomes "". Any character other than ASCII letters, digits and '_' is
            // removed, so "2024_03" stays as is and "2024/03" becomes "202403".
            return Regex.Replace(name ?? "", "[^A-Za-z0-9_]", "");
        }
        //列别名用反引号包起来
        private static string safeAlias(string name, string suffix)
        {
            // The alias is backtick-quoted with inner backticks doubled. For example, name A`B
            // with suffix _DKW becomes `A``B_DKW`, so spaces or symbols in channel names stay
            // inside one identifier.
            return "`" + (name + suffix).Replace("`", "``") + "`";
        }
       
        /// <summary>
        /// Target for deserializing readCSSolution's JSON. Json.NET matches its property names to
        /// the keys, and the SparePart key has no property here.
        /// </summary>
        private class CSSolution
        {
            public string FaultCode { get; set; }
            public string FaultDescription { get; set; }
            public string FaultCause { get; set; }
            public string FaultRemedy { get; set; }
            public string FindAnswerLink { get; set; }
        }
    }
}
