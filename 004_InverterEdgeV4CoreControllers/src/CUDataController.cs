/*
 * Serves HTTP GET endpoints that turn query-string filters into parameterized MySQL queries and
 * return plain strings: semicolon-separated gauge and label values, JSON chart series, or JSON
 * lists of dates and times. Each action splits axisName at ':' into two keys, builds a WHERE
 * clause whose values go through AddParam into a per-query list, and then BindParams attaches that
 * list to the adapter before Fill. Queries on datarecord and inverterparameter use the
 * WebConStr.GetConnStr connection. Queries on realdatacalcu, asset, the schema tables and the
 * per-month tables use GetConnStr_DT. Channel-based series take their column set from
 * checkChannelName, which reads channel names from the asset table. Errors raised inside a try
 * block come back as the exception message in the reply body; errors raised before it, or in
 * actions without one, propagate to the framework.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// The route template exposes each public action under its method name, after the controller
    /// name without its Controller suffix, for example GET CUData/readGaugeData?axisName=...;
    /// checkChannelName is kept off the route table by [NonAction].
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class CUDataController : Controller
    {
        /// <summary>
        /// Returns the period maxima of data39, data34, data44 and data49 for one device and
        /// inverter as four semicolon-separated numbers, with '-' for a missing value. The part of
        /// axisName before ':' matches 设备名称 and the part after it matches 变频器名称. tYear is required,
        /// and tMonth and tWeek choose the period mode; a month of "0" with a week other than "0"
        /// is rejected.
        /// </summary>
        [HttpGet]
        public string readGaugeData(string axisName, string tYear, string tMonth, string tWeek)
        {
            string sChanelName = axisName;
            string tY = tYear;
            string tM = tMonth;
            string tW = tWeek;
            // Number of '-' placeholders written when the query yields no row, matching the four
            // aggregates in sSql.
            int count = 4;
            StringBuilder str = new StringBuilder();
            string sMySQL = "";
            // The aggregates are read by position below, so reordering them changes which two
            // receive the ×100 scaling.
            string sSql = "SELECT MAX(data39),MAX(data34),MAX(data44),MAX(data49) FROM datarecord ";
            string strCon = WebConStr.GetConnStr();
            // Created here but opened only inside the try block, after the WHERE clause has been
            // built.
            MySqlConnection strSel = new MySqlConnection(strCon);
            // Holds the values for @p0, @p1 and so on, in the order AddParam hands out their
            // names; this same list must reach BindParams for this query.
            List<object> sqlValues = new List<object>();

            // Without a ':' the index-1 lookup throws before any query runs, and any text after a
            // second ':' is ignored.
            string[] channelArry = sChanelName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];

            // "0" is the sentinel for an unset filter, so a year is mandatory in every mode.
            if (tY == "0")
            {
                return "Wrong filter";
            }
            else
            {
                // Year mode. For example, tYear "2021^2022" gives IN (@p0,@p1) against the first
                // four characters of 日期, and the device and inverter names become @p2 and @p3;
                // BindParams binds by name, so the numbering need not follow the order in the
                // text.
                if (tM == "0" && tW == "0")
                {
                    string[] cY = tY.Split('^');
                    int k;
                    StringBuilder strY = new StringBuilder();
                    strY.Append("(");
                    for (k = 0; k < cY.Length; k++)
                    {
                        strY.Append(AddParam(sqlValues, cY[k]));
                        if (k != cY.Length - 1)
                            strY.Append(",");
                    }
                    strY.Append(")");
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND SUBSTR(日期,1,4) IN " + strY.ToString() + " ORDER BY ID";
                }
                else if (tM != "0" && tW == "0")
                {
                    // Year-month mode pairs every year with every month, so "2021^2022" and
                    // "03^04" yield the four keys 2021/03, 2021/04, 2022/03 and 2022/04, compared
                    // with the first seven characters of 日期. The month text is joined as given,
                    // with no padding.
                    string[] cY = tY.Split('^');
                    string[] cM = tM.Split('^');
                    int y, m;
                    StringBuilder strYM = new StringBuilder();
                    strYM.Append("(");
                    for (y = 0; y < cY.Length; y++)
                    {
                        for (m = 0; m < cM.Length; m++)
                        {
                            strYM.Append(AddParam(sqlValues, cY[y] + "/" + cM[m]));
                            // A comma follows every key except the last pair, where both loop
                            // indexes are at their final values.
                            if (y != cY.Length - 1 || m != cM.Length - 1)
                                strYM.Append(",");
                        }
                    }
                    strYM.Append(")");
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND SUBSTR(日期,1,7) IN " + strYM.ToString() + " ORDER BY ID";
                }
                else if (tM != "0" && tW != "0")
                {
                    // Week mode: each '^'-separated entry is a start date in year/month/day order,
                    // and tYear is used only for the "0" check above.
                    string[] cW = tW.Split('^');
                    int w, d;
                    StringBuilder strW = new StringBuilder();
                    strW.Append("(");
                    for (w = 0; w < cW.Length; w++)
                    {
                        string[] date = cW[w].Split('/');
                        // Non-numeric parts or fewer than three parts throw here, before the try
                        // block, so the error is not folded into the text reply; an impossible
                        // date throws from the DateTime constructor.
                        int year = int.Parse(date[0]);
                        int month = int.Parse(date[1]);
                        int day = int.Parse(date[2]);
                        DateTime dt = new DateTime(year, month, day);
                        // Expands each start date into seven consecutive days, and AddDays crosses
                        // month and year ends, so a start of 2022/1/30 covers 30 January through 5
                        // February.
                        for (d = 0; d < 7; d++)
                        {
                            // The days are written as quoted literals from the formatted DateTime,
                            // not through AddParam, so they take no @p slot.
                            strW.Append("'");
                            strW.Append(dt.AddDays(d).ToString("yyyy/MM/dd"));
                            strW.Append("'");
                            // The comma is skipped only after the seventh day of the last start
                            // date, so n start dates give 7n literals.
                            if (d != 6 || w != cW.Length - 1)
                                strW.Append(",");
                        }
                    }
                    strW.Append(")");
                    // Here the whole 日期 value is compared, so it has to equal the formatted day
                    // text exactly.
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND 日期 IN " + strW.ToString() + " ORDER BY ID";
                }
                else
                    return "Wrong filter";
                try
                {
                    // Fill runs the aggregate query, and the connection is closed right after
                    // because all later reads come from the in-memory DataSet.
                    strSel.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(sMySQL, strSel);
                    BindParams(da, sqlValues);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    strSel.Close();
                    int i;
                    int columnsCount = ds.Tables[0].Columns.Count;
                    int rows = ds.Tables[0].Rows.Count;
                    // With no row, four "-;" pairs are written, which keeps one placeholder per
                    // aggregate.
                    if (rows == 0)
                    {
                        for (i = 0; i < count; i++)
                        {
                            str.Append("-");
                            str.Append(";");
                        }
                    }
                    else
                    {
                        for (i = 0; i < columnsCount; i++)
                        {
                            // A NULL aggregate arrives as DBNull, whose ToString is empty, so a
                            // period with no matching data shows '-' for that column.
                            if (ds.Tables[0].Rows[0][i].ToString() == "")
                            {
                                str.Append("-");
                            }
                            else
                            {
                                // double.Parse and the ToString below both use the current culture
                                // for the decimal separator.
                                double tempDouble = double.Parse(ds.Tables[0].Rows[0][i].ToString());
                                // Columns 2 and 3 are MAX(data44) and MAX(data49), which are
                                // scaled by 100 before rounding; for example, 0.8567 becomes
                                // 85.67.
                                if (i == 2 || i == 3)
                                {
                                    tempDouble = tempDouble * 100;
                                }
                                // Math.Round with a digit count uses banker's rounding at exact
                                // midpoints.
                                tempDouble = Math.Round(tempDouble, 2);
                                str.Append(tempDouble.ToString());
                            }
                            // Separators go only between values, so a reply such as 12.5;3;85.67;-
                            // has no trailing ';'.
                            if (i != columnsCount - 1)
                            {
                                str.Append(";");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error appends its message after any values already written, so the client
                    // may receive partial numbers followed by the text.
                    string err = e.Message;
                    str.Append(err);
                }
            }
            // Reached after success or after a caught error; the filter rejections above return
            // early with "Wrong filter".
            return str.ToString();
        }

        /// <summary>
        /// Builds a ten-field semicolon-separated reply for one device and inverter. It gives the
        /// data60, data59 and data62 of the datarecord row with the highest ID, then the data4 of
        /// the newest inverterparameter row, then the six period aggregates. The period filter
        /// follows the same year, year-month and week rules as readGaugeData and applies only to
        /// the aggregate query.
        /// </summary>
        [HttpGet]
        public string readLabelData(string axisName, string tYear, string tMonth, string tWeek)
        {
            string sChanelName = axisName;
            string tY = tYear;
            string tM = tMonth;
            string tW = tWeek;
            StringBuilder str = new StringBuilder();
            string sMySQL = "";
            string sMySQL2 = "";
            string sMySQL3 = "";
            // The aggregates are emitted in this select order and fill fields 5 to 10 of the
            // reply.
            string sSql = "SELECT MAX(data1),MIN(data4),MAX(data9),MAX(data21),MIN(data24),MAX(data29) FROM datarecord ";
            string strCon = WebConStr.GetConnStr();
            MySqlConnection strSel = new MySqlConnection(strCon);
            // There are three separate value lists, one per query, because AddParam numbers from
            // @p0 within each list and each adapter needs its own bindings.
            List<object> sqlValues = new List<object>();
            List<object> sqlValues2 = new List<object>();
            List<object> sqlValues3 = new List<object>();

            string[] channelArry = sChanelName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            // ORDER BY ID DESC LIMIT 1 takes only the highest-ID row, so these three fields do not
            // depend on the period filter.
            sMySQL2 = "SELECT data60,data59,data62 FROM datarecord WHERE 设备名称=" + AddParam(sqlValues2, sMacName) + " AND 变频器名称=" + AddParam(sqlValues2, sInVarname) + "  ORDER BY ID DESC LIMIT 1";
            // Uses the same device and inverter keys against inverterparameter; only the newest
            // data4 is read.
            sMySQL3 = "SELECT data4 FROM inverterparameter WHERE 设备名称=" + AddParam(sqlValues3, sMacName) + " AND 变频器名称=" + AddParam(sqlValues3, sInVarname) + "  ORDER BY ID DESC LIMIT 1";

            // The two latest-row queries are built before this check, but none of the three runs
            // if the filter is rejected.
            if (tY == "0")
            {
                return "Wrong filter";
            }
            else
            {
                if (tM == "0" && tW == "0")
                {
                    // Same year-mode clause as readGaugeData, bound into sqlValues for the
                    // aggregate query only.
                    string[] cY = tY.Split('^');
                    int k;
                    StringBuilder strY = new StringBuilder();
                    strY.Append("(");
                    for (k = 0; k < cY.Length; k++)
                    {
                        strY.Append(AddParam(sqlValues, cY[k]));
                        if (k != cY.Length - 1)
                            strY.Append(",");
                    }
                    strY.Append(")");
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND SUBSTR(日期,1,4) IN " + strY.ToString() + " ORDER BY ID";
                }
                else if (tM != "0" && tW == "0")
                {
                    // Same year-month cross product as readGaugeData; the month text is used as
                    // passed.
                    string[] cY = tY.Split('^');
                    string[] cM = tM.Split('^');
                    int y, m;
                    StringBuilder strYM = new StringBuilder();
                    strYM.Append("(");
                    for (y = 0; y < cY.Length; y++)
                    {
                        for (m = 0; m < cM.Length; m++)
                        {
                            strYM.Append(AddParam(sqlValues, cY[y] + "/" + cM[m]));
                            if (y != cY.Length - 1 || m != cM.Length - 1)
                                strYM.Append(",");
                        }
                    }
                    strYM.Append(")");
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND SUBSTR(日期,1,7) IN " + strYM.ToString() + " ORDER BY ID";
                }
                else if (tM != "0" && tW != "0")
                {
                    // Same seven-day expansion per start date as readGaugeData; parse errors here
                    // also escape the try block.
                    string[] cW = tW.Split('^');
                    int w, d;
                    StringBuilder strW = new StringBuilder();
                    strW.Append("(");
                    for (w = 0; w < cW.Length; w++)
                    {
                        string[] date = cW[w].Split('/');
                        int year = int.Parse(date[0]);
                        int month = int.Parse(date[1]);
                        int day = int.Parse(date[2]);
                        DateTime dt = new DateTime(year, month, day);
                        for (d = 0; d < 7; d++)
                        {
                            strW.Append("'");
                            strW.Append(dt.AddDays(d).ToString("yyyy/MM/dd"));
                            strW.Append("'");
                            if (d != 6 || w != cW.Length - 1)
                                strW.Append(",");
                        }
                    }
                    strW.Append(")");
                    sMySQL = sSql + "WHERE 设备名称=" + AddParam(sqlValues, sMacName) + " AND 变频器名称=" + AddParam(sqlValues, sInVarname) + " AND 日期 IN " + strW.ToString() + " ORDER BY ID";
                }
                else
                    return "Wrong filter";
                try
                {
                    int i;
                    // One connection serves all three adapters in turn; the output order is fixed
                    // by the blocks below, not by the order of the Fill calls.
                    strSel.Open();
                    MySqlDataAdapter da2 = new MySqlDataAdapter(sMySQL2, strSel);
                    BindParams(da2, sqlValues2);
                    DataSet ds2 = new DataSet();
                    da2.Fill(ds2);
                    MySqlDataAdapter da3 = new MySqlDataAdapter(sMySQL3, strSel);
                    BindParams(da3, sqlValues3);
                    DataSet ds3 = new DataSet();
                    da3.Fill(ds3);

                    MySqlDataAdapter da1 = new MySqlDataAdapter(sMySQL, strSel);
                    BindParams(da1, sqlValues);
                    DataSet ds = new DataSet();
                    da1.Fill(ds);
                    strSel.Close();
                    int columnsCount = ds2.Tables[0].Columns.Count;
                    int rows = ds2.Tables[0].Rows.Count;
                    // When there is no latest row, three "-;" entries are written, so later fields
                    // keep their positions.
                    if (rows == 0 || columnsCount < 3)
                    {
                        for (i = 0; i < 3; i++)
                        {
                            str.Append("-");
                            str.Append(";");
                        }
                    }
                    else
                    {
                        // Each of the three values is followed by ';', so the parameter value that
                        // comes next starts its own field.
                        for (i = 0; i < columnsCount; i++)
                        {
                            if (ds2.Tables[0].Rows[0][i].ToString() == "")
                            {
                                str.Append("-");
                            }
                            else
                            {
                                double tempDouble = double.Parse(ds2.Tables[0].Rows[0][i].ToString());
                                tempDouble = Math.Round(tempDouble, 2);
                                str.Append(tempDouble.ToString());
                            }
                            str.Append(";");
                        }
                    }

                    int nCount1 = ds3.Tables[0].Columns.Count;
                    int rows1 = ds3.Tables[0].Rows.Count;
                    // The parameter field is "-;" when inverterparameter has no row or data4 is
                    // NULL; otherwise it is the rounded number followed by ';'.
                    if (rows1 == 0 || nCount1 < 1)
                    {
                        str.Append("-");
                        str.Append(";");
                    }
                    else
                    {
                        if (ds3.Tables[0].Rows[0][0].ToString() == "")
                        {
                            str.Append("-");
                        }
                        else
                        {
                            double tempDouble = double.Parse(ds3.Tables[0].Rows[0][0].ToString());
                            tempDouble = Math.Round(tempDouble, 2);
                            str.Append(tempDouble.ToString());
                        }
                        str.Append(";");
                    }

                    int columnsCount1 = ds.Tables[0].Columns.Count;
                    int rows2 = ds.Tables[0].Rows.Count;
                    // The six aggregates end the reply without a trailing ';'; with no row they
                    // become -;-;-;-;-;-.
                    if (rows2 == 0 || columnsCount1 < 6)
                    {
                        for (i = 0; i < 6; i++)
                        {
                            str.Append("-");
                            if (i != 5)
                                str.Append(";");
                        }
                    }
                    else
                    {
                        for (i = 0; i < columnsCount1; i++)
                        {
                            if (ds.Tables[0].Rows[0][i].ToString() == "")
                            {
                                str.Append("-");
                            }
                            else
                            {
                                double tempDouble = double.Parse(ds.Tables[0].Rows[0][i].ToString());
                                tempDouble = Math.Round(tempDouble, 2);
                                str.Append(tempDouble.ToString());
                            }
                            if (i != columnsCount1 - 1)
                            {
                                str.Append(";");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error appends its message after whatever fields were already written.
                    string err = e.Message;
                    str.Append(err);
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Returns JSON chart data from realdatacalcu with the vRSM maximum and average per named
        /// channel, as {"titles":[...],"xdata":[dates],"ydata":[[...],...]}. In it, ydata[k] is the
        /// series for titles[k], and each entry lines up with xdata. Here the part before ':'
        /// matches 产线名称, the part after it matches 设备名称, and MachineType matches 机械类型.
        /// </summary>
        [HttpGet]
        public string readvRSM(string axisName, string tYear, string tMonth, string tWeek,string MachineType)
        {
            StringBuilder str = new StringBuilder();
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            // Reads channel names outside any try block, so a missing asset row or a connection
            // failure ends the request with an exception instead of a text reply.
            Dictionary<string, string> channelNames = checkChannelName(axisName, MachineType);  
            string sql = "";
            List<object> sqlValues = new List<object>();
            // Date is column 0, and the conversion below treats column 0 as the x axis and every
            // later column as a series.
            string sSql = "SELECT DATE_FORMAT(日期,'%Y/%m/%d') as Date";
            // A channel with a blank name adds no columns. A named channel adds two aliases,
            // "<name>_vRSM_Max" and "<name>_vRSM_Avg", which become the series titles. The alias
            // text comes from the asset row, quoted as one identifier.
            if (!string.IsNullOrWhiteSpace(channelNames["channel1"]))
            {
                sSql = sSql + ", 振动速度最大值Channel1 as " + QuoteName(channelNames["channel1"] + "_vRSM_Max") + ",振动速度平均值Channel1 as " + QuoteName(channelNames["channel1"] + "_vRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel2"]))
            {
                sSql = sSql + ", 振动速度最大值Channel2 as " + QuoteName(channelNames["channel2"] + "_vRSM_Max") + ",振动速度平均值Channel2 as " + QuoteName(channelNames["channel2"] + "_vRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel3"]))
            {
                sSql = sSql + ", 振动速度最大值Channel3 as " + QuoteName(channelNames["channel3"] + "_vRSM_Max") + ",振动速度平均值Channel3 as " + QuoteName(channelNames["channel3"] + "_vRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel4"]))
            {
                sSql = sSql + ", 振动速度最大值Channel4 as " + QuoteName(channelNames["channel4"] + "_vRSM_Max") + ",振动速度平均值Channel4 as " + QuoteName(channelNames["channel4"] + "_vRSM_Avg") + " ";
            }
            sSql = sSql + " FROM realdatacalcu ";
            string tY = tYear;
            string tM = tMonth;
            string tW = tWeek;
            if (tY == "0")
            {
                return "Wrong filter";
            }
            else
            {
                if (tM == "0" && tW == "0")
                {
                    // 日期 is formatted as %Y/%m/%d before its first four characters are taken, so
                    // the year keys compare against that text form.
                    string[] cY = tY.Split('^');
                    int k;
                    StringBuilder strY = new StringBuilder();
                    strY.Append("(");
                    for (k = 0; k < cY.Length; k++)
                    {
                        strY.Append(AddParam(sqlValues, cY[k]));
                        if (k != cY.Length - 1)
                            strY.Append(",");
                    }
                    strY.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,4) IN " + strY.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW == "0")
                {
                    // Year-month keys meet the first seven characters of the %Y/%m/%d form, whose
                    // month always has two digits, so a month passed as "03" matches while "3"
                    // gives 2022/3 and matches nothing.
                    string[] cY = tY.Split('^');
                    string[] cM = tM.Split('^');
                    int y, m;
                    StringBuilder strYM = new StringBuilder();
                    strYM.Append("(");
                    for (y = 0; y < cY.Length; y++)
                    {
                        for (m = 0; m < cM.Length; m++)
                        {
                            strYM.Append(AddParam(sqlValues, cY[y] + "/" + cM[m]));
                            if (y != cY.Length - 1 || m != cM.Length - 1)
                                strYM.Append(",");
                        }
                    }
                    strYM.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,7) IN " + strYM.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW != "0")
                {
                    // Each start date expands to seven quoted day literals, exactly as in
                    // readGaugeData.
                    string[] cW = tW.Split('^');
                    int w, d;
                    StringBuilder strW = new StringBuilder();
                    strW.Append("(");
                    for (w = 0; w < cW.Length; w++)
                    {
                        string[] date = cW[w].Split('/');
                        int year = int.Parse(date[0]);
                        int month = int.Parse(date[1]);
                        int day = int.Parse(date[2]);
                        DateTime dt = new DateTime(year, month, day);
                        for (d = 0; d < 7; d++)
                        {
                            strW.Append("'");
                            strW.Append(dt.AddDays(d).ToString("yyyy/MM/dd"));
                            strW.Append("'");
                            if (d != 6 || w != cW.Length - 1)
                                strW.Append(",");
                        }
                    }
                    strW.Append(")");
                    // The week literals must equal the whole formatted date string for a row to
                    // match.
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND DATE_FORMAT(日期,'%Y/%m/%d') IN " + strW.ToString() + " ORDER BY 日期";
                }
                else
                    return "Wrong filter";

                //connect to DataTable
                string strCon = WebConStr.GetConnStr_DT();
                // This query runs against the GetConnStr_DT database, unlike the datarecord
                // queries in the earlier actions.
                MySqlConnection strSel = new MySqlConnection(strCon);
                try
                {
                    strSel.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
                    BindParams(da, sqlValues);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    strSel.Close();
                    int nColumnCount = ds.Tables[0].Columns.Count;
                    int nrown = ds.Tables[0].Rows.Count;

                    // "no Data" is returned when no day matches, and the JSON shape is produced
                    // only when there is at least one row.
                    if (nrown <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        int j, nr1, nc;
                        // There is one title and one series per non-date column; with no named
                        // channels these arrays are empty and only xdata is filled.
                        string[] lheadtitle = new string[nColumnCount - 1];
                        string[] xdata = new string[nrown];
                        string[][] ydata = new string[nColumnCount - 1][];

                        // Titles are the result column names, meaning the aliases built above; a
                        // channel1 named A yields A_vRSM_Max and A_vRSM_Avg.
                        for (j = 0; j < nColumnCount - 1; j++)
                        {
                            lheadtitle[j] = ds.Tables[0].Columns[j + 1].ColumnName;
                        }
                        for (nc = 0; nc < nrown; nc++)
                        {
                            // x values are the formatted Date strings in 日期 order.
                            xdata[nc] = ds.Tables[0].Rows[nc][0].ToString();
                        }

                        for (nc = 0; nc < nColumnCount - 1; nc++)
                        {
                            ydata[nc] = new string[nrown];

                            for (nr1 = 0; nr1 < nrown; nr1++)
                            {
                                double temp = Convert.ToDouble(ds.Tables[0].Rows[nr1][nc + 1]);
                                // Values are rounded to two decimals and stored as
                                // culture-formatted strings, so the series hold JSON strings
                                // rather than numbers.
                                temp = Math.Round(temp, 2);
                                ydata[nc][nr1] = temp.ToString();
                            }
                        }
                        // A one-row result with channel A serializes as
                        // {"titles":["A_vRSM_Max","A_vRSM_Avg"],"xdata":["2022/03/01"],"ydata":[["1.2"],["0.8"]]}.
                        Dictionary<string, object> sa = new Dictionary<string, object>();
                        sa.Add("titles", lheadtitle);
                        sa.Add("xdata", xdata);
                        sa.Add("ydata", ydata);

                        string serializedData1 = System.Text.Json.JsonSerializer.Serialize(sa);
                        str.Append(System.Text.Json.JsonSerializer.Serialize(sa));
                    }
                }
                catch (Exception e)
                {
                    string err = e.Message;
                    str.Append(err);
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Same pipeline as readvRSM, but it selects the acceleration maximum and average columns
        /// of realdatacalcu, with aliases suffixed _aRSM_Max and _aRSM_Avg.
        /// </summary>
        [HttpGet]
        public string readaRSM(string axisName, string tYear, string tMonth, string tWeek,string MachineType)
        {
            StringBuilder str = new StringBuilder();
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            // As in readvRSM, a missing asset row throws here, before the try block.
            Dictionary<string, string> channelNames = checkChannelName(axisName, MachineType);
            string sql = "";
            List<object> sqlValues = new List<object>();
            // Column 0 is the x axis, and each named channel adds two series in channel order 1 to
            // 4.
            string sSql = "SELECT DATE_FORMAT(日期,'%Y/%m/%d') as Date";
            if (!string.IsNullOrWhiteSpace(channelNames["channel1"]))
            {
                sSql = sSql + ", 振动加速度最大值Channel1 as " + QuoteName(channelNames["channel1"] + "_aRSM_Max") + ",振动加速度平均值Channel1 as " + QuoteName(channelNames["channel1"] + "_aRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel2"]))
            {
                sSql = sSql + ", 振动加速度最大值Channel2 as " + QuoteName(channelNames["channel2"] + "_aRSM_Max") + ",振动加速度平均值Channel2 as " + QuoteName(channelNames["channel2"] + "_aRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel3"]))
            {
                sSql = sSql + ", 振动加速度最大值Channel3 as " + QuoteName(channelNames["channel3"] + "_aRSM_Max") + ",振动加速度平均值Channel3 as " + QuoteName(channelNames["channel3"] + "_aRSM_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel4"]))
            {
                sSql = sSql + ", 振动加速度最大值Channel4 as " + QuoteName(channelNames["channel4"] + "_aRSM_Max") + ",振动加速度平均值Channel4 as " + QuoteName(channelNames["channel4"] + "_aRSM_Avg") + " ";
            }
            sSql = sSql + " FROM realdatacalcu ";
            string tY = tYear;
            string tM = tMonth;
            string tW = tWeek;
            if (tY == "0")
            {
                return "Wrong filter";
            }
            else
            {
                if (tM == "0" && tW == "0")
                {
                    // Year keys compare against the first four characters of the %Y/%m/%d text.
                    string[] cY = tY.Split('^');
                    int k;
                    StringBuilder strY = new StringBuilder();
                    strY.Append("(");
                    for (k = 0; k < cY.Length; k++)
                    {
                        strY.Append(AddParam(sqlValues, cY[k]));
                        if (k != cY.Length - 1)
                            strY.Append(",");
                    }
                    strY.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,4) IN " + strY.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW == "0")
                {
                    // Months must be given with two digits to match the seven-character %Y/%m
                    // prefix, as in readvRSM.
                    string[] cY = tY.Split('^');
                    string[] cM = tM.Split('^');
                    int y, m;
                    StringBuilder strYM = new StringBuilder();
                    strYM.Append("(");
                    for (y = 0; y < cY.Length; y++)
                    {
                        for (m = 0; m < cM.Length; m++)
                        {
                            strYM.Append(AddParam(sqlValues, cY[y] + "/" + cM[m]));
                            if (y != cY.Length - 1 || m != cM.Length - 1)
                                strYM.Append(",");
                        }
                    }
                    strYM.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,7) IN " + strYM.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW != "0")
                {
                    // Each start date becomes seven quoted day literals, which take no @p slot.
                    string[] cW = tW.Split('^');
                    int w, d;
                    StringBuilder strW = new StringBuilder();
                    strW.Append("(");
                    for (w = 0; w < cW.Length; w++)
                    {
                        string[] date = cW[w].Split('/');
                        int year = int.Parse(date[0]);
                        int month = int.Parse(date[1]);
                        int day = int.Parse(date[2]);
                        DateTime dt = new DateTime(year, month, day);
                        for (d = 0; d < 7; d++)
                        {
                            strW.Append("'");
                            strW.Append(dt.AddDays(d).ToString("yyyy/MM/dd"));
                            strW.Append("'");
                            if (d != 6 || w != cW.Length - 1)
                                strW.Append(",");
                        }
                    }
                    strW.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND DATE_FORMAT(日期,'%Y/%m/%d') IN " + strW.ToString() + " ORDER BY 日期";
                }
                else
                    return "Wrong filter";

                //connect to DataTable
                string strCon = WebConStr.GetConnStr_DT();
                // Uses the GetConnStr_DT database, which also holds the asset table read by
                // checkChannelName.
                MySqlConnection strSel = new MySqlConnection(strCon);
                try
                {
                    strSel.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
                    BindParams(da, sqlValues);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    strSel.Close();
                    int nColumnCount = ds.Tables[0].Columns.Count;
                    int nrown = ds.Tables[0].Rows.Count;

                    // "no Data" is returned when no day matches the filter.
                    if (nrown <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        int j, nr1, nc;
                        // The title count is the column count minus the Date column, so two named
                        // channels give four titles and four series.
                        string[] lheadtitle = new string[nColumnCount - 1];
                        string[] xdata = new string[nrown];
                        string[][] ydata = new string[nColumnCount - 1][];

                        for (j = 0; j < nColumnCount - 1; j++)
                        {
                            lheadtitle[j] = ds.Tables[0].Columns[j + 1].ColumnName;
                        }
                        for (nc = 0; nc < nrown; nc++)
                        {
                            xdata[nc] = ds.Tables[0].Rows[nc][0].ToString();
                        }

                        for (nc = 0; nc < nColumnCount - 1; nc++)
                        {
                            ydata[nc] = new string[nrown];

                            for (nr1 = 0; nr1 < nrown; nr1++)
                            {
                                double temp = Convert.ToDouble(ds.Tables[0].Rows[nr1][nc + 1]);
                                temp = Math.Round(temp, 2);
                                ydata[nc][nr1] = temp.ToString();
                            }
                        }

                        // The JSON has the same titles/xdata/ydata shape as readvRSM, so a client
                        // can draw any of these results with one routine.
                        Dictionary<string, object> sa = new Dictionary<string, object>();
                        sa.Add("titles", lheadtitle);
                        sa.Add("xdata", xdata);
                        sa.Add("ydata", ydata);

                        string serializedData1 = System.Text.Json.JsonSerializer.Serialize(sa);
                        str.Append(System.Text.Json.JsonSerializer.Serialize(sa));
                    }
                }
                catch (Exception e)
                {
                    string err = e.Message;
                    str.Append(err);
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Same pipeline as readvRSM, but it selects the bearing-index maximum and average columns
        /// of realdatacalcu, with aliases suffixed _DKW_Max and _DKW_Avg.
        /// </summary>
        [HttpGet]
        public string readDKW(string axisName, string tYear, string tMonth, string tWeek,string MachineType)
        {
            StringBuilder str = new StringBuilder();
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            // Channel names decide which column pairs are selected; a blank or NULL name drops
            // both columns of that channel.
            Dictionary<string, string> channelNames = checkChannelName(axisName, MachineType);
            string sql = "";
            List<object> sqlValues = new List<object>();
            // Date is always the first column, and the conversion below depends on that position.
            string sSql = "SELECT DATE_FORMAT(日期,'%Y/%m/%d') as Date";
            if (!string.IsNullOrWhiteSpace(channelNames["channel1"]))
            {
                sSql = sSql + ", 轴承指标最大值Channel1 as " + QuoteName(channelNames["channel1"] + "_DKW_Max") + ",轴承指标平均值Channel1 as " + QuoteName(channelNames["channel1"] + "_DKW_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel2"]))
            {
                sSql = sSql + ", 轴承指标最大值Channel2 as " + QuoteName(channelNames["channel2"] + "_DKW_Max") + ",轴承指标平均值Channel2 as " + QuoteName(channelNames["channel2"] + "_DKW_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel3"]))
            {
                sSql = sSql + ", 轴承指标最大值Channel3 as " + QuoteName(channelNames["channel3"] + "_DKW_Max") + ",轴承指标平均值Channel3 as " + QuoteName(channelNames["channel3"] + "_DKW_Avg") + " ";
            }
            if (!string.IsNullOrWhiteSpace(channelNames["channel4"]))
            {
                sSql = sSql + ", 轴承指标最大值Channel4 as " + QuoteName(channelNames["channel4"] + "_DKW_Max") + ",轴承指标平均值Channel4 as " + QuoteName(channelNames["channel4"] + "_DKW_Avg") + " ";
            }
            sSql = sSql + " FROM realdatacalcu ";
            string tY = tYear;
            string tM = tMonth;
            string tW = tWeek;
            if (tY == "0")
            {
                return "Wrong filter";
            }
            else
            {
                if (tM == "0" && tW == "0")
                {
                    // Year keys are bound as parameters against the first four characters of the
                    // formatted date.
                    string[] cY = tY.Split('^');
                    int k;
                    StringBuilder strY = new StringBuilder();
                    strY.Append("(");
                    for (k = 0; k < cY.Length; k++)
                    {
                        strY.Append(AddParam(sqlValues, cY[k]));
                        if (k != cY.Length - 1)
                            strY.Append(",");
                    }
                    strY.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,4) IN " + strY.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW == "0")
                {
                    // The year-month cross product is bound as parameters; "2022" with "03^04"
                    // gives 2022/03 and 2022/04.
                    string[] cY = tY.Split('^');
                    string[] cM = tM.Split('^');
                    int y, m;
                    StringBuilder strYM = new StringBuilder();
                    strYM.Append("(");
                    for (y = 0; y < cY.Length; y++)
                    {
                        for (m = 0; m < cM.Length; m++)
                        {
                            strYM.Append(AddParam(sqlValues, cY[y] + "/" + cM[m]));
                            if (y != cY.Length - 1 || m != cM.Length - 1)
                                strYM.Append(",");
                        }
                    }
                    strYM.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND SUBSTR(DATE_FORMAT(日期,'%Y/%m/%d'),1,7) IN " + strYM.ToString() + " ORDER BY 日期";
                }
                else if (tM != "0" && tW != "0")
                {
                    // The week start dates expand to seven days each, and parse errors escape the
                    // try block.
                    string[] cW = tW.Split('^');
                    int w, d;
                    StringBuilder strW = new StringBuilder();
                    strW.Append("(");
                    for (w = 0; w < cW.Length; w++)
                    {
                        string[] date = cW[w].Split('/');
                        int year = int.Parse(date[0]);
                        int month = int.Parse(date[1]);
                        int day = int.Parse(date[2]);
                        DateTime dt = new DateTime(year, month, day);
                        for (d = 0; d < 7; d++)
                        {
                            strW.Append("'");
                            strW.Append(dt.AddDays(d).ToString("yyyy/MM/dd"));
                            strW.Append("'");
                            if (d != 6 || w != cW.Length - 1)
                                strW.Append(",");
                        }
                    }
                    strW.Append(")");
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, MachineType) + " AND DATE_FORMAT(日期,'%Y/%m/%d') IN " + strW.ToString() + " ORDER BY 日期";
                }
                else
                    return "Wrong filter";
                //connect to DataTable
                string strCon = WebConStr.GetConnStr_DT();
                // Opened only inside the try block, so connection errors become the reply text.
                MySqlConnection strSel = new MySqlConnection(strCon);
                try
                {
                    strSel.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
                    BindParams(da, sqlValues);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    strSel.Close();
                    int nColumnCount = ds.Tables[0].Columns.Count;
                    int nrown = ds.Tables[0].Rows.Count;

                    // "no Data" is returned when the filter selects no rows.
                    if (nrown <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        int j, nr1, nc;
                        string[] lheadtitle = new string[nColumnCount - 1];
                        string[] xdata = new string[nrown];
                        string[][] ydata = new string[nColumnCount - 1][];

                        for (j = 0; j < nColumnCount - 1; j++)
                        {
                            lheadtitle[j] = ds.Tables[0].Columns[j + 1].ColumnName;
                        }
                        for (nc = 0; nc < nrown; nc++)
                        {
                            xdata[nc] = ds.Tables[0].Rows[nc][0].ToString();
                        }

                        for (nc = 0; nc < nColumnCount - 1; nc++)
                        {
                            ydata[nc] = new string[nrown];

                            for (nr1 = 0; nr1 < nrown; nr1++)
                            {
                                // Each cell is rounded to two decimals; a NULL cell throws and the
                                // reply becomes the error message.
                                double temp = Convert.ToDouble(ds.Tables[0].Rows[nr1][nc + 1]);
                                temp = Math.Round(temp, 2);
                                ydata[nc][nr1] = temp.ToString();
                            }
                        }
                        // The JSON shape matches readvRSM and readaRSM: titles, xdata and ydata.
                        Dictionary<string, object> sa = new Dictionary<string, object>();
                        sa.Add("titles", lheadtitle);
                        sa.Add("xdata", xdata);
                        sa.Add("ydata", ydata);

                        string serializedData1 = System.Text.Json.JsonSerializer.Serialize(sa);
                        str.Append(System.Text.Json.JsonSerializer.Serialize(sa));
                    }
                }
                catch (Exception e)
                {
                    string err = e.Message;
                    str.Append(err);
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Returns the asset row's channel names as a JSON object that holds only non-blank
        /// entries, for example {"channel1":"A","channel3":"B"} when channels 2 and 4 are blank or
        /// NULL. Errors from checkChannelName are not caught here.
        /// </summary>
        [HttpGet]
        public string readChannel(int taskId, string axisName,string MachineType)
        {
            var channelNames = checkChannelName(axisName, MachineType);
            var dictionary = channelNames.Where(kv => !string.IsNullOrWhiteSpace(kv.Value)).ToDictionary(kv => kv.Key, kv => kv.Value);
            return System.Text.Json.JsonSerializer.Serialize(dictionary);
        }

        /// <summary>
        /// Lists the year/month suffixes of tables in the motoredge_v1 schema whose names start
        /// with tableNamePrefix, newest name first and joined by ';'. Tables whose month starts
        /// after the current local time are skipped. A null prefix throws before the try block.
        /// </summary>
        [HttpGet]
        public string readYearMonth(int taskId, string axisName, string tableNamePrefix)
        {
            string prefix = tableNamePrefix;
            // The prefix length is written into the SQL as a number, so substr compares exactly
            // that many leading characters with the bound prefix; a four-character prefix gives
            // substr(TABLE_NAME,1,4).
            string printfstrLen = tableNamePrefix.Length.ToString();
            StringBuilder str = new StringBuilder();
            string sMacName, sInVarname;
            string[] channelArry = axisName.Split(':');
            sMacName = channelArry[0];
            sInVarname = channelArry[1];
            string strCon = WebConStr.GetConnStr_DT();
            MySqlConnection strSel = new MySqlConnection(strCon);
            List<object> sqlValues = new List<object>();
            string sql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='motoredge_v1' AND substr(TABLE_NAME,1," + printfstrLen + ")=" + AddParam(sqlValues, prefix) + " ORDER BY TABLE_NAME DESC";
            try
            {
                strSel.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
                BindParams(da, sqlValues);
                DataSet ds = new DataSet();
                da.Fill(ds);
                strSel.Close();
                int ncolumn = ds.Tables[0].Columns.Count;
                int nrown = ds.Tables[0].Rows.Count;

                if (nrown <= 0)//表示不存在这个表
                {
                    str.Append("no Data");
                }
                else
                {
                    int i; string year_month;
                    // Local server time is read once, so every table is compared against the same
                    // moment.
                    DateTime now_dateTime = DateTime.Now;
                    DateTime dataBase_dataTime;
                    int dataBase_year_int, dataBase_month_int;
                    int dataBase_day_int = 1;
                    for (i = 0; i < nrown; i++)
                    {
                        year_month = ds.Tables[0].Rows[i][0].ToString();
                        // The last seven characters must be year_month; a name ending in 2023_07
                        // gives year 2023 and month 7. Shorter names or other endings throw, and
                        // the message is appended after any suffixes already written.
                        year_month = year_month.Substring(year_month.Length - 7);
                        dataBase_year_int = Convert.ToInt32(year_month.Split('_')[0]);
                        dataBase_month_int = Convert.ToInt32(year_month.Split('_')[1]);
                        // Day 1 is used, so the current month's table passes the check as soon as
                        // the month begins.
                        dataBase_dataTime = new DateTime(dataBase_year_int, dataBase_month_int, dataBase_day_int);
                        //需要查询的表时间是当前时间之前的表
                        if (DateTime.Compare(dataBase_dataTime, now_dateTime) <= 0)
                        {
                            // Output uses '/', so 2023_07 is sent as 2023/07.
                            year_month = year_month.Replace('_', '/');
                            str.Append(year_month);
                            if (i != nrown - 1)
                                str.Append(';');
                        }
                    }
                    // If every table lay in the future, nothing was written, so "no Data" is
                    // returned here as well.
                    if (str.Length == 0)
                    {
                        str.Append("no Data");
                    }
                }
            }
            catch (Exception e)
            {
                string err = e.Message;
                str.Append(err);
            }
            return str.ToString();
        }

        /// <summary>
        /// Returns the distinct 日期 values of one per-month table for a line, device and machine
        /// type as a JSON string array, newest first, or "no Data". There is no try block, so
        /// connection, query and cast errors propagate.
        /// </summary>
        [HttpGet]
        public string readDatesFromYM(int taskId, string axisName, string tableName, string machineType)
        {
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            StringBuilder str = new StringBuilder();
            List<object> sqlValues = new List<object>();
            // tableName passes through QuoteName, so it is always read as a single identifier; the
            // filter values are bound as @p0 to @p2.
            string sql = "SELECT distinct 日期 FROM " + QuoteName(tableName) + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, machineType) + " ORDER BY 日期 DESC";
            string strCon = WebConStr.GetConnStr_DT();
            MySqlConnection strSel = new MySqlConnection(strCon);
            strSel.Open();
            MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
            BindParams(da, sqlValues);
            DataSet ds = new DataSet();
            da.Fill(ds);
            strSel.Close();
            int nColumnCount = ds.Tables[0].Columns.Count;
            int nrown = ds.Tables[0].Rows.Count;
            if (nrown <= 0)
            {
                return "no Data";
            }
            else
            {
                var data = ds.Tables[0].AsEnumerable();
                // Field<string> requires 日期 to come back as text; any other column type throws
                // InvalidCastException.
                var dataList=  data.Select(r => r.Field<string>("日期")).ToList();
                return System.Text.Json.JsonSerializer.Serialize(dataList);
            }
        }

        /// <summary>
        /// Works like readDatesFromYM but narrows to one 日期 value, returning the distinct 时间 values
        /// in ascending order as a JSON string array.
        /// </summary>
        [HttpGet]
        public string readTimes(int taskId, string axisName, string tableName, string date, string machineType)
        {
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            List<object> sqlValues = new List<object>();
            // The date must match 日期 exactly, as text; four values are bound, @p0 to @p3.
            string sql = "SELECT distinct 时间 FROM " + QuoteName(tableName) + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 日期=" + AddParam(sqlValues, date) + " AND 机械类型=" + AddParam(sqlValues, machineType) + " ORDER BY 时间";
            string strCon = WebConStr.GetConnStr_DT();
            MySqlConnection strSel = new MySqlConnection(strCon);
            strSel.Open();
            MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
            BindParams(da, sqlValues);
            DataSet ds = new DataSet();
            da.Fill(ds);
            strSel.Close();
            int nColumnCount = ds.Tables[0].Columns.Count;
            int nrown = ds.Tables[0].Rows.Count;
            if (nrown <= 0)
            {
                return "no Data";
            }
            else
            {
                var data = ds.Tables[0].AsEnumerable();
                // Field<string> requires 时间 to come back as text.
                var dataList = data.Select(r => r.Field<string>("时间")).ToList();
                return System.Text.Json.JsonSerializer.Serialize(dataList);
            }
        }
        /// <summary>
        /// Returns one spectrum (X and Y) from a per-month table in the titles/xdata/ydata JSON
        /// used by the trend actions, with Y rounded to five decimals. taskChannel 14, 15 and 16
        /// choose the velocity, acceleration and acceleration-envelope captions; any other value
        /// returns "no Data" without querying.
        /// </summary>
        [HttpGet]
        public string readVAE(int taskChannel, string axisName, string tableName, string date, string time, string machineType, int sysLan)
        {
            // Rows are the three spectrum kinds, with the Chinese caption in column 0 and the
            // English one in column 1, chosen by sysLan. A sysLan other than 0 or 1 throws
            // IndexOutOfRangeException before the try block.
            string[,] sufiexStr = new string[,] { { "振动速度频谱", "Vibration Velocity Spectrum" }, { "振动加速度频谱", "Vibration Acceleration Spectrum" }, { "振动加速度包络频谱", "Vibration Acceleration Envelope spectrum" } };
            StringBuilder str = new StringBuilder();
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            string sql = "";
            string sSql = "";
            List<object> sqlValues = new List<object>();
            // The three cases differ only in the caption row; the WHERE clause and its five bound
            // values are the same.
            switch (taskChannel)
            {
                case 14:
                    // The caption comes only from the fixed table and is inserted as a
                    // single-quoted alias, which becomes the title of the single series.
                    sSql = "SELECT X,Y as '" + sufiexStr[0, sysLan] + "' FROM " + QuoteName(tableName);
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, machineType) + " AND 日期 =" + AddParam(sqlValues, date) + " AND 时间=" + AddParam(sqlValues, time);
                    break;
                case 15:
                    sSql = "SELECT X,Y as '" + sufiexStr[1, sysLan] + "' FROM " + QuoteName(tableName);
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, machineType) + " AND 日期 =" + AddParam(sqlValues, date) + " AND 时间=" + AddParam(sqlValues, time);
                    break;
                case 16:
                    sSql = "SELECT X,Y as '" + sufiexStr[2, sysLan] + "' FROM " + QuoteName(tableName);
                    sql = sSql + " WHERE 产线名称=" + AddParam(sqlValues, sMacName) + " AND 设备名称=" + AddParam(sqlValues, sInVarname) + " AND 机械类型=" + AddParam(sqlValues, machineType) + " AND 日期 =" + AddParam(sqlValues, date) + " AND 时间=" + AddParam(sqlValues, time);
                    break;
                default:
                    return "no Data";
            }
            //connect to DataTable
            string strCon = WebConStr.GetConnStr_DT();
            MySqlConnection strSel = new MySqlConnection(strCon);
            try
            {
                strSel.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(sql, strSel);
                BindParams(da, sqlValues);
                DataSet ds = new DataSet();
                da.Fill(ds);
                strSel.Close();
                int nColumnCount = ds.Tables[0].Columns.Count;
                int nrown = ds.Tables[0].Rows.Count;
                // "no Data" is returned when no spectrum row matches the date and time.
                if (nrown <= 0)
                {
                    str.Append("no Data");
                }
                else
                {
                    int j, nr1, nc;
                    // With two selected columns, titles and ydata each hold one entry: the caption
                    // and the Y series.
                    string[] lheadtitle = new string[nColumnCount - 1];
                    string[] xdata = new string[nrown];
                    string[][] ydata = new string[nColumnCount - 1][];

                    for (j = 0; j < nColumnCount - 1; j++)
                    {
                        lheadtitle[j] = ds.Tables[0].Columns[j + 1].ColumnName;
                    }
                    for (nc = 0; nc < nrown; nc++)
                    {
                        // X is passed through as text without rounding.
                        xdata[nc] = ds.Tables[0].Rows[nc][0].ToString();
                    }

                    for (nc = 0; nc < nColumnCount - 1; nc++)
                    {
                        ydata[nc] = new string[nrown];
                        for (nr1 = 0; nr1 < nrown; nr1++)
                        {
                            double temp = Convert.ToDouble(ds.Tables[0].Rows[nr1][nc + 1]);
                            // Five decimals keep small amplitudes visible; 0.0001234 becomes
                            // 0.00012 instead of 0.
                            temp = Math.Round(temp, 5);
                            ydata[nc][nr1] = temp.ToString();
                        }
                    }
                    // The result has the same shape as the trend actions, with one title and one
                    // series.
                    Dictionary<string, object> sa = new Dictionary<string, object>();
                    sa.Add("titles", lheadtitle);
                    sa.Add("xdata", xdata);
                    sa.Add("ydata", ydata);

                    string serializedData1 = System.Text.Json.JsonSerializer.Serialize(sa);
                    str.Append(System.Text.Json.JsonSerializer.Serialize(sa));
                }
            }
            catch (Exception e)
            {
                string err = e.Message;
                str.Append(err);
            }
            return str.ToString();
        }

        /// <summary>
        /// Looks up the asset row for a line (before ':'), a device (after ':') and a machine type,
        /// and returns its four channel-name columns under the keys channel1 to channel4.
        /// </summary>
        [NonAction]
        public Dictionary<string,string> checkChannelName(string axisName,string machineType)
        {
            string[] channelArry = axisName.Split(':');
            string sMacName = channelArry[0];
            string sInVarname = channelArry[1];
            string strCon = WebConStr.GetConnStr_DT();
            MySqlConnection strConnection = new MySqlConnection(strCon);
            // The connection is opened before the query is built and closed right after Fill,
            // since only the DataSet is read afterwards.
            strConnection.Open();
            List<object> sqlValues = new List<object>();
            string sql = "select * from asset where 产线名称=" + AddParam(sqlValues, sMacName) + " and 设备名称=" + AddParam(sqlValues, sInVarname) + " and 机械类型=" + AddParam(sqlValues, machineType);
            MySqlDataAdapter da = new MySqlDataAdapter(sql, strConnection);
            BindParams(da, sqlValues);
            DataSet ds = new DataSet();
            da.Fill(ds);
            strConnection.Close();
            // Only the first matching row is used; with no match, Rows[0] throws
            // IndexOutOfRangeException, which reaches the calling action.
            DataRow dr = ds.Tables[0].Rows[0];
            // Field<string> turns a NULL column into null, which the callers' IsNullOrWhiteSpace
            // checks treat the same as a blank name.
            string channel1 = dr.Field<string>("通道1名称");
            string channel2 = dr.Field<string>("通道2名称");
            string channel3 = dr.Field<string>("通道3名称");
            string channel4 = dr.Field<string>("通道4名称");
            // The keys are fixed, so callers can index channel1 to channel4 without checking that
            // they exist.
            return new Dictionary<string, string>() { { "channel1", channel1 }, { "channel2", channel2 }, { "channel3", channel3 }, { "channel4", channel4 } };
        }

        private static string AddParam(List<object> sqlValues, object value)
        {
            // A null value is stored as an empty string, so a missing query-string value filters
            // on '' rather than binding NULL.
            sqlValues.Add(value ?? "");
            return "@p" + (sqlValues.Count - 1);
        }

        private static void BindParams(MySqlDataAdapter da, List<object> sqlValues)
        {
            for (int p = 0; p < sqlValues.Count; p++)
            {
                // AddWithValue infers the MySQL type from each value's runtime type, and every
                // value passed to AddParam here is a string.
                da.SelectCommand.Parameters.AddWithValue("@p" + p, sqlValues[p]);
            }
        }

        /// <summary>
        /// Wraps a name in backticks as a single MySQL identifier and doubles any backtick inside,
        /// so a`b becomes `a``b`; a null name is treated as empty.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }
    }
}
