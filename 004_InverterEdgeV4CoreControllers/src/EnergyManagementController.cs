/*
 * Serves two HTTP GET endpoints that read inverter records from the MySQL table datarecord and
 * return plain semicolon-separated text, not JSON. Each call takes axisName as a '^'-separated
 * list of "device:inverter" pairs, runs one or more parameterized queries per pair on a single
 * connection, and then adds the per-pair figures together. readEnergyData takes the latest record
 * of each pair and returns cumulative totals plus two percentage rates. readEnergyBarData returns
 * a two-column chart table of one summed column per month or per date. The month and date series
 * are chosen by the year, month and week filters. Errors are written into the response text rather
 * than returned as HTTP error codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Text;
using Newtonsoft.Json;
using MySqlConnector;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// With this route template each action is reached at EnergyManagement/{method name}, for
    /// example EnergyManagement/readEnergyData.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class EnergyManagementController : Controller
    {
        /// <summary>
        /// Returns ten ';'-separated fields: the "截止：" date label twice, then four energy or CO2
        /// sums, a rate, two more sums, a second rate, and the carbon credit sum. Units are
        /// appended as text, and the CO2 units contain HTML sub tags.
        /// </summary>
        [HttpGet]
        public string readEnergyData(string axisName)
        {
            int i;
            StringBuilder SB = new StringBuilder();

            // The using declaration disposes the connection when the method exits. This also
            // covers the exception path, where the explicit Close below is skipped.
            string conn = WebConStr.GetConnStr();
            using MySqlConnection mydb = new MySqlConnection(conn);

            // Split runs before the try block. Each element must contain a ':'. Otherwise str4[1]
            // throws inside the loop, and the caller receives only the exception message.
            string[] str3 = axisName.Split('^');
            int m = str3.Length;
            // There is one slot per device:inverter pair, so index i lines up across all six
            // arrays. The arrays are summed later.
            double[] Cumulative_Power_Generation = new double[m];
            double[] Total_Power_Consumption = new double[m];
            double[] Interval_Energy_Generation = new double[m];
            double[] Interval_CO2_Reduction = new double[m];
            double[] Cumulative_CO2_Reduction = new double[m];
            double[] Carbon_Credit = new double[m];

            double SUM_CPG = 0;
            double SUM_TPC = 0;
            double SUM_IEG = 0;
            double SUM_ICR = 0;
            double SUM_CCR = 0;
            double SUM_CC = 0;
            double Percolidation_Rate = 0;
            double Monthly_CO2_Reduction_Rate = 0;

            try
            {
                mydb.Open();
                for (i = 0; i < m; i++)
                {
                    string[] str4 = str3[i].Split(':');
                    string tablename = str4[0];
                    string inverterName = str4[1];

                    // ORDER BY ID DESC LIMIT 1 selects only the newest record for the pair. The
                    // six columns are read by position 0 to 5 into the six arrays below.
                    string SQL = "SELECT data68,data70,data71,data72,data73,data74 FROM datarecord ";
                    SQL = SQL + "WHERE 设备名称=@tablename AND 变频器名称=@inverterName ORDER BY ID DESC LIMIT 1";

                    MySqlDataAdapter da = new MySqlDataAdapter(SQL, mydb);
                    da.SelectCommand.Parameters.AddWithValue("@tablename", tablename);
                    da.SelectCommand.Parameters.AddWithValue("@inverterName", inverterName);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    int rows = ds.Tables[0].Rows.Count;

                    // A pair with no records adds zero to every sum, so unknown names are not
                    // reported as errors.
                    if (rows > 0)
                    {
                        Cumulative_Power_Generation[i] = Convert.ToDouble(ds.Tables[0].Rows[0][0]);
                        Total_Power_Consumption[i] = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
                        Interval_Energy_Generation[i] = Convert.ToDouble(ds.Tables[0].Rows[0][2]);
                        Interval_CO2_Reduction[i] = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
                        Cumulative_CO2_Reduction[i] = Convert.ToDouble(ds.Tables[0].Rows[0][4]);
                        Carbon_Credit[i] = Convert.ToDouble(ds.Tables[0].Rows[0][5]);
                    }
                    else
                    {
                        Cumulative_Power_Generation[i] = 0;
                        Total_Power_Consumption[i] = 0;
                        Interval_Energy_Generation[i] = 0;
                        Interval_CO2_Reduction[i] = 0;
                        Cumulative_CO2_Reduction[i] = 0;
                        Carbon_Credit[i] = 0;
                    }
                }
                mydb.Close();

                // Calculate rates value
                for (i = 0; i < m; i++)
                {
                    SUM_CPG = SUM_CPG + Cumulative_Power_Generation[i];
                    SUM_TPC = SUM_TPC + Total_Power_Consumption[i];
                    SUM_IEG = SUM_IEG + Interval_Energy_Generation[i];
                    SUM_ICR = SUM_ICR + Interval_CO2_Reduction[i];
                    SUM_CCR = SUM_CCR + Cumulative_CO2_Reduction[i];
                    SUM_CC = SUM_CC + Carbon_Credit[i];
                }

                // Both rates guard against division by zero and report 0 instead. For example,
                // SUM_TPC 40 and SUM_CPG 160 give 40 / 160 * 100 = 25.0.
                if (SUM_CPG == 0)
                    Percolidation_Rate = 0;
                else
                    Percolidation_Rate = SUM_TPC / SUM_CPG * 100;

                if (SUM_ICR == 0)
                    Monthly_CO2_Reduction_Rate = 0;
                else
                    Monthly_CO2_Reduction_Rate = SUM_CCR / SUM_ICR * 100;

                // Rounding happens only after both rates have been computed, so the rates use the
                // unrounded sums.
                SUM_CPG = Math.Round(SUM_CPG, 1);
                SUM_TPC = Math.Round(SUM_TPC, 1);
                SUM_IEG = Math.Round(SUM_IEG, 1);
                SUM_ICR = Math.Round(SUM_ICR, 1);
                SUM_CCR = Math.Round(SUM_CCR, 1);
                SUM_CC = Math.Round(SUM_CC, 1);
                Percolidation_Rate = Math.Round(Percolidation_Rate, 1);
                Monthly_CO2_Reduction_Rate = Math.Round(Monthly_CO2_Reduction_Rate, 1);

                // The label uses the server's local clock, formatted as year and month with
                // Chinese characters.
                DateTime dt = DateTime.Now;
                string date = dt.ToString("yyyy年MM月");
                string tmp = "";

                tmp = "截止：" + date;

                SB.Append(tmp).Append(";");
                SB.Append(tmp).Append(";");

                // double.ToString() uses the current culture, so the decimal separator in the
                // response follows the server's culture settings.
                tmp = SUM_CPG.ToString() + " kWh";
                SB.Append(tmp).Append(";");
                tmp = SUM_TPC.ToString() + " kWh";
                SB.Append(tmp).Append(";");
                tmp = Percolidation_Rate.ToString() + " %";
                SB.Append(tmp).Append(";");
                tmp = SUM_IEG.ToString() + " kWh";
                SB.Append(tmp).Append(";");
                tmp = SUM_ICR.ToString() + " kg CO<sub>2</sub>";
                SB.Append(tmp).Append(";");
                tmp = SUM_CCR.ToString() + " kg CO<sub>2</sub>";
                SB.Append(tmp).Append(";");
                tmp = Monthly_CO2_Reduction_Rate.ToString() + " %";
                SB.Append(tmp).Append(";");
                tmp = SUM_CC.ToString() + " kg CO<sub>2</sub>";
                SB.Append(tmp);
            }
            catch (Exception ex)
            {
                // The message is appended to an empty builder, because all appends happen after
                // every step that can fail.
                string str = ex.Message;
                SB.Append(str);
            }
            return SB.ToString();
        }

        /// <summary>
        /// taskId selects the summed column and the labels. sysLan 0 selects Chinese labels, and
        /// any other value selects English. The filters are '^'-separated strings in which "0"
        /// means "not set". Year only gives a monthly series. Year plus month gives per-date sums
        /// within those months. Month plus week gives per-date sums over 7-day windows.
        /// </summary>
        [HttpGet]
        public string readEnergyBarData(int taskId, string axisName, string tYear, string tMonth, string tWeek, int sysLan)
        {
            string column;
            string[] Label = new string[2];
            switch (taskId)
            {
                case 1: // 能源消耗
                    if (sysLan == 0)
                    {
                        Label[0] = "日期";
                        Label[1] = "能源消耗(kWh)";
                    }
                    else
                    {
                        Label[0] = "Date";
                        Label[1] = "Power Consumption(kWh)";
                    }
                    column = "data75";
                    break;
                case 2: // 区间碳排放量
                    if (sysLan == 0)
                    {
                        Label[0] = "日期";
                        Label[1] = "CO2 排放(kg)";
                    }
                    else
                    {
                        Label[0] = "Date";
                        Label[1] = "CO2 Emission(kg)";
                    }
                    column = "data79";
                    break;
                default:
                    // Only taskId 1 and 2 are accepted. Any other value returns this text before a
                    // connection is created.
                    return "Wrong taskId!";
            }

            String axisNameAry = axisName;
            String yearAry = tYear;
            String monthAry = tMonth;
            String weekAry = tWeek;
            StringBuilder SB = new StringBuilder();
            String SQL = "";

            String conn = WebConStr.GetConnStr();
            using MySqlConnection mydb = new MySqlConnection(conn);

            string[] str3 = axisNameAry.Split('^');
            int m = str3.Length;

            // One DataSet is kept per pair, and index i lines up with str3[i]. They are filled
            // only by the month and week branches.
            DataSet[] tmp = new DataSet[m];
            for (int i = 0; i < m; i++)
            {
                tmp[i] = new DataSet();
            }
            List<string> dateList = new List<string>();

            // The filter combination picks the branch. A year of "0" is rejected. A month of "0"
            // with a week that is set falls through to the final else and is also rejected.
            if (yearAry == "0")
            {
                return "Wrong filter";
            }
            else if (monthAry == "0" && weekAry == "0")
            {
                // Year-only mode. int.Parse runs outside any try block, so a non-numeric year
                // throws out of the action.
                string[] yearArysplit = yearAry.Split('^');

                DateTime now = DateTime.Now;
                for (int i = 0; i < yearArysplit.Length; i++)
                {
                    string str = yearArysplit[i];
                    int tmpYear = int.Parse(str);
                    // A past year adds all 12 months. The current year adds months 1 through the
                    // current month, so a past year plus the current year in its third month gives
                    // 15 labels.
                    if (tmpYear < now.Year) // 区间类型为年，整年各月
                    {
                        for (int j = 1; j <= 12; j++)
                        {
                            // The month is zero-padded so that each label matches the first 7
                            // characters of 日期. This match relies on the stored dates having the
                            // same yyyy/MM layout that the week branch formats.
                            string strj = (j < 10) ? ("0" + j.ToString()) : j.ToString();
                            dateList.Add(str + "/" + strj);
                        }
                    }
                    else if (tmpYear == now.Year) // 区间类型为年，当前月份前各月
                    {
                        for (int j = 1; j <= now.Month; j++)
                        {
                            string strj = (j < 10) ? ("0" + j.ToString()) : j.ToString();
                            dateList.Add(str + "/" + strj);
                        }
                    }
                    // A future year stops the request with this message, even if earlier years in
                    // the list were valid.
                    if (tmpYear > now.Year)
                        return "Wrong filter";
                }
                // Sorting is by string, which is chronological because every label is a
                // fixed-width yyyy/MM. A year given twice produces duplicate labels.
                dateList.Sort();

                double[,] tmpData = new double[m, dateList.Count];
                mydb.Open();
                for (int i = 0; i < m; i++)
                {
                    string[] str4 = str3[i].Split(':');
                    string tablename = str4[0];
                    string inverterName = str4[1];
                    for (int j = 0; j < dateList.Count; j++)
                    {
                        // SUM with no matching rows still returns one row holding NULL. Its
                        // ToString is empty, TryParse then fails, and the cell falls back to 0.
                        SQL = "SELECT SUM(" + column + ") FROM datarecord WHERE 设备名称=@tablename AND 变频器名称=@inverterName " +
                            "AND SUBSTR(日期, 1, 7)=@date ORDER BY ID";
                        try
                        {
                            MySqlDataAdapter da = new MySqlDataAdapter(SQL, mydb);
                            da.SelectCommand.Parameters.AddWithValue("@tablename", tablename);
                            da.SelectCommand.Parameters.AddWithValue("@inverterName", inverterName);
                            da.SelectCommand.Parameters.AddWithValue("@date", dateList[j]);
                            DataSet ds = new DataSet();
                            da.Fill(ds);
                            double dv;
                            if (double.TryParse(ds.Tables[0].Rows[0][0].ToString(), out dv))
                            {
                                tmpData[i, j] = dv;
                            }
                            else
                            {
                                tmpData[i, j] = 0;
                            }

                        }
                        catch (Exception ex)
                        {
                            string str = ex.Message;
                            SB.Append(str);
                        }
                    }
                }
                mydb.Close();

                double[] y = new double[dateList.Count];
                for (int j = 0; j < y.Length; j++)
                {
                    y[j] = 0;
                }

                // The inverter dimension is collapsed here, so each label carries the total across
                // all pairs.
                for (int j = 0; j < dateList.Count; j++)
                {
                    for (int i = 0; i < m; i++)
                    {
                        y[j] = y[j] + tmpData[i, j];
                    }
                }

                // The output is a header line "label;label" followed by one "label;value" line per
                // entry. Lines are separated by \r\n, with no trailing newline.
                SB.Append(Label[0]).Append(";").Append(Label[1]).Append("\r\n");
                for (int j = 0; j < y.Length; j++)
                {
                    // 四舍五入取值由double转string贴进SB
                    y[j] = Math.Round(y[j], 2);
                    SB.Append(dateList[j]).Append(";").Append(y[j].ToString());
                    if (j != y.Length - 1)
                        SB.Append("\r\n");
                }
            }
            else if (monthAry != "0" && weekAry == "0")
            {
                // Year-plus-month mode. Every year is paired with every month, and each pair
                // becomes a named parameter. Years A^B with months 01^02 give @ym0 to @ym3 = A/01,
                // A/02, B/01, B/02. Month values are used verbatim, so they must be two-digit to
                // match.
                string[] yearArysplit = yearAry.Split('^');
                string[] monthArysplit = monthAry.Split('^');

                StringBuilder yearAndMonthAry = new StringBuilder();
                List<string> yearAndMonthValues = new List<string>();
                yearAndMonthAry.Append("(");
                for (int i = 0; i < yearArysplit.Length; i++)
                {
                    for (int j = 0; j < monthArysplit.Length; j++)
                    {
                        yearAndMonthAry.Append("@ym" + yearAndMonthValues.Count);
                        yearAndMonthValues.Add(yearArysplit[i] + "/" + monthArysplit[j]);
                        // A comma is added after every entry except the very last pair, so the IN
                        // list has no trailing comma.
                        if (i != yearArysplit.Length - 1 || j != monthArysplit.Length - 1)
                            yearAndMonthAry.Append(",");
                    }
                }
                yearAndMonthAry.Append(")");

                mydb.Open();
                for (int i = 0; i < m; i++)
                {
                    string[] str4 = str3[i].Split(':');
                    string tablename = str4[0];
                    string inverterName = str4[1];
                    // The same placeholder list is reused for every pair. The loop below rebinds
                    // the @ym values on each new command, so the text and the values stay in step.
                    SQL = "SELECT 日期," + column + " FROM datarecord WHERE 设备名称=@tablename AND 变频器名称=@inverterName " +
                    "AND SUBSTR(日期, 1, 7) IN " + yearAndMonthAry.ToString() + " ORDER BY ID";
                    try
                    {
                        MySqlDataAdapter da = new MySqlDataAdapter(SQL, mydb);
                        da.SelectCommand.Parameters.AddWithValue("@tablename", tablename);
                        da.SelectCommand.Parameters.AddWithValue("@inverterName", inverterName);
                        for (int k = 0; k < yearAndMonthValues.Count; k++)
                        {
                            da.SelectCommand.Parameters.AddWithValue("@ym" + k, yearAndMonthValues[k]);
                        }
                        // Unlike the year branch, this query returns raw records. Each record
                        // carries its full 日期 value and the chosen column.
                        da.Fill(tmp[i]);
                    }
                    catch (Exception ex)
                    {
                        string str = ex.Message;
                        SB.Append(str);
                    }
                }
                mydb.Close();

                // The labels are the full 日期 strings found in the results, not month labels. Only
                // dates that have records appear in the output.
                for (int i = 0; i < tmp[0].Tables[0].Rows.Count; i++)
                {
                    dateList.Add(tmp[0].Tables[0].Rows[i][0].ToString());
                }

                for (int i = 0; i < m; i++)
                {
                    int rows = tmp[i].Tables[0].Rows.Count;
                    for (int j = 0; j < rows; j++)
                    {
                        // Dates from the other pairs are added only if they are not already in the
                        // list, so the label set is the union of the dates across all pairs.
                        bool d1 = dateList.Contains(tmp[i].Tables[0].Rows[j][0].ToString());
                        if (!d1)
                        {
                            dateList.Add(tmp[i].Tables[0].Rows[j][0].ToString());
                        }
                    }
                }
                dateList.Sort();

                double[] Total = new double[dateList.Count];
                for (int i = 0; i < Total.Length; i++)
                {
                    Total[i] = 0;
                }

                for (int i = 0; i < m; i++)
                {
                    int totalrows = tmp[i].Tables[0].Rows.Count;
                    for (int j = 0; j < totalrows; j++)
                    {
                        bool d2 = dateList.Contains(tmp[i].Tables[0].Rows[j][0].ToString());
                        if (d2)
                        {
                            // IndexOf maps a record's date to its slot in the sorted list. Values
                            // that fail to parse, such as NULL, are skipped rather than counted as
                            // zero.
                            int d3 = dateList.IndexOf(tmp[i].Tables[0].Rows[j][0].ToString());
                            double dv = 0;
                            if (double.TryParse(tmp[i].Tables[0].Rows[j][1].ToString(), out dv))
                            {
                                Total[d3] = Total[d3] + dv;
                            }
                        }
                    }
                }

                SB.Append(Label[0]).Append(";").Append(Label[1]).Append("\r\n");
                for (int j = 0; j < Total.Length; j++)
                {
                    // Values are rounded to two decimals only when written out, so the totals
                    // accumulate at full precision.
                    Total[j] = Math.Round(Total[j], 2);
                    SB.Append(dateList[j]).Append(";").Append(Total[j].ToString());
                    if (j != Total.Length - 1)
                        SB.Append("\r\n");
                }
            }
            else if (monthAry != "0" && weekAry != "0")
            {
                // Month-plus-week mode. Only the week list is read here, and the year and month
                // values just need to be non-"0". Each entry is a "y/m/d" start date that expands
                // to 7 consecutive days.
                string[] weekAryString = weekAry.Split('^');
                StringBuilder yearMonthDayCon = new StringBuilder();
                yearMonthDayCon.Append("(");
                for (int i = 0; i < weekAryString.Length; i++)
                {
                    string[] tmpstr = weekAryString[i].Split('/');
                    // Parse errors and impossible dates throw outside any try block, so they
                    // propagate out of the action.
                    int tmpyear = Int32.Parse(tmpstr[0]);
                    int tmpmonth = Int32.Parse(tmpstr[1]);
                    int tmpday = Int32.Parse(tmpstr[2]);

                    DateTime tmpDate = new DateTime(tmpyear, tmpmonth, tmpday);
                    for (int j = 0; j < 7; j++)
                    {
                        yearMonthDayCon.Append("'");
                        // AddDays crosses month and year boundaries correctly. Two start dates
                        // give 14 quoted yyyy/MM/dd values, joined by commas except after the
                        // final one.
                        yearMonthDayCon.Append(tmpDate.AddDays(j).ToString("yyyy/MM/dd"));
                        yearMonthDayCon.Append("'");
                        // 判断尾日期 + 判断尾次
                        if (j != 6 || i != weekAryString.Length - 1)
                            yearMonthDayCon.Append(",");
                    }
                }
                yearMonthDayCon.Append(")");

                mydb.Open();
                for (int i = 0; i < m; i++)
                {
                    string[] str4 = str3[i].Split(':');
                    string tablename = str4[0];
                    string inverterName = str4[1];
                    // Here 日期 is compared whole against the listed days, not by its first 7
                    // characters. A record must therefore store exactly the yyyy/MM/dd text to be
                    // counted.
                    SQL = "SELECT 日期," + column + " FROM datarecord WHERE 设备名称=@tablename AND 变频器名称=@inverterName " +
                        "AND 日期 IN " + yearMonthDayCon.ToString() + " ORDER BY ID";
                    try
                    {
                        MySqlDataAdapter da = new MySqlDataAdapter(SQL, mydb);
                        da.SelectCommand.Parameters.AddWithValue("@tablename", tablename);
                        da.SelectCommand.Parameters.AddWithValue("@inverterName", inverterName);
                        da.Fill(tmp[i]);
                    }
                    catch (Exception ex)
                    {
                        string str = ex.Message;
                        SB.Append(str);
                    }
                }
                mydb.Close();

                // From here on, the merging, summing and output steps match the month branch,
                // keyed by exact date strings.
                for (int i = 0; i < tmp[0].Tables[0].Rows.Count; i++)
                {
                    dateList.Add(tmp[0].Tables[0].Rows[i][0].ToString());
                }

                for (int i = 0; i < m; i++)
                {
                    int rows = tmp[i].Tables[0].Rows.Count;
                    for (int j = 0; j < rows; j++)
                    {
                        bool d1 = dateList.Contains(tmp[i].Tables[0].Rows[j][0].ToString());
                        if (!d1)
                        {
                            dateList.Add(tmp[i].Tables[0].Rows[j][0].ToString());
                        }
                    }
                }
                dateList.Sort();

                double[] Total = new double[dateList.Count];
                for (int i = 0; i < Total.Length; i++)
                {
                    Total[i] = 0;
                }

                for (int i = 0; i < m; i++)
                {
                    int totalrows = tmp[i].Tables[0].Rows.Count;
                    for (int j = 0; j < totalrows; j++)
                    {
                        bool d2 = dateList.Contains(tmp[i].Tables[0].Rows[j][0].ToString());
                        if (d2)
                        {
                            int d3 = dateList.IndexOf(tmp[i].Tables[0].Rows[j][0].ToString());
                            double dv = 0;
                            if (double.TryParse(tmp[i].Tables[0].Rows[j][1].ToString(), out dv))
                            {
                                Total[d3] = Total[d3] + dv;
                            }
                        }
                    }
                }

                SB.Append(Label[0]).Append(";").Append(Label[1]).Append("\r\n");
                for (int j = 0; j < Total.Length; j++)
                {
                    Total[j] = Math.Round(Total[j], 2);
                    SB.Append(dateList[j]).Append(";").Append(Total[j].ToString());
                    if (j != Total.Length - 1)
                        SB.Append("\r\n");
                }
            }
            else
            {
                // Reached when the month is "0" but the week is set, a combination that none of
                // the branches above accepts.
                return "Wrong filter";
            }

            // If a query failed, its message sits in front of the table text in the returned
            // string.
            return SB.ToString();
        }
    }
}
