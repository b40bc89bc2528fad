/*
 * Serves HTTP GET actions that read time-filtered averages for one equipment/inverter pair from
 * MySQL and return them to a caller as plain text or JSON. Each action takes an
 * "equipment:inverter" key and '^'-separated year, month or week lists, and builds a parameterized
 * SELECT of AVG columns from them. It runs the query through a MySqlDataAdapter on a connection
 * opened only around each Fill, then formats the single aggregate row. readEvaluationData and
 * readKPIData map values or results onto rows of a language-specific solution table, and
 * readKPIRateData compares one period with earlier ones. The actions share no state, and a
 * database failure is returned as the exception message in place of the data.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Data;
using  MySqlConnector;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;


 
namespace InverterEdgeV4Core.Controllers
{
	/// <summary>
	/// The route template maps each action to /Evaluation/&lt;method name&gt;, so callers use the
	/// exact method casing, such as Evaluation/readGaugeData, and pass the string arguments as
	/// query parameters.
	/// </summary>
	[Route("[controller]/[action]")]
    [ApiController]
	public class EvaluationController :  Controller
	{
        #region Gauge Functions
        /// <summary>
        /// Averages data54 to data57 of datarecord over the chosen period and returns four values
        /// joined by ';'. The filter mode comes from which arguments are "0": a tYear of "0" is
        /// rejected; with tMonth and tWeek both "0" whole years are matched; with only tWeek "0"
        /// year/month pairs are matched; with neither "0" explicit weeks are matched; tMonth "0"
        /// with a week given is rejected.
        /// </summary>
        [HttpGet]
        public  string readGaugeData(string axisName, string tYear,string tMonth,string tWeek)
        {
            string cmdStr;
            string sSelect = "SELECT AVG(data54),AVG(data55),AVG(data56),AVG(data57) FROM datarecord ";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            MySqlCommand cmd = new MySqlCommand();
            // The count of AVG columns in sSelect; it is used only to size the all-dash reply.
            int kpiNo = 4;

            // axisName must contain ':'. "EQ1:INV2" gives eqpName "EQ1" and invName "INV2", and
            // any further ':' parts are ignored. Without a ':' the index at [1] throws before the
            // try block, so the exception leaves the action instead of being returned as text.
            string[] sArray = axisName.Split(':');
            string eqpName = sArray[0];
            string invName = sArray[1];
            cmd.Parameters.AddWithValue("@eqpName", eqpName);
            cmd.Parameters.AddWithValue("@invName", invName);

            // A tYear of "0" means no year is selected. This test comes first, so even a valid
            // month or week cannot be used without a year.
            if (tYear == "0")
            {
                return "Wrong filter";
            }
            else if (tMonth == "0" && tWeek == "0")
            {
                // Year mode: "2022^2023" adds @year0="2022" and @year1="2023", and the clause
                // becomes IN (@year0,@year1), which is compared with the first four characters of
                // 日期.
                string[] tArrayYear = tYear.Split('^');
                StringBuilder stryear = new StringBuilder();
                stryear.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    stryear.Append("@year" + i);
                    cmd.Parameters.AddWithValue("@year" + i, tArrayYear[i]);
                    // A comma follows every placeholder except the last, so the list stays valid
                    // SQL for any number of years, including one.
                    if (i != tArrayYear.Length - 1)
                    {
                        stryear.Append(",");
                    }
                }
                stryear.Append(")");

				cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,4) IN " + stryear.ToString() + " ORDER BY ID";

            }
            else if (tMonth != "0" && tWeek == "0")
            {
                // Month mode pairs every year with every month. tYear "2023" and tMonth "01^02"
                // give @ym0_0="2023/01" and @ym0_1="2023/02". These are compared with the first
                // seven characters of 日期, so months must arrive zero-padded: "2023/1" has six
                // characters and can never match.
                string[] tArrayYear = tYear.Split('^');
                string[] tArrayMonth = tMonth.Split('^');
                StringBuilder strym = new StringBuilder();
                strym.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    for (int j = 0; j < tArrayMonth.Length; j++)
                    {
                        strym.Append("@ym" + i + "_" + j);
                        cmd.Parameters.AddWithValue("@ym" + i + "_" + j, tArrayYear[i] + "/" + tArrayMonth[j]);
                        // A comma is skipped only after the final pair. With 2 years and 2 months,
                        // commas follow (0,0), (0,1) and (1,0) but not (1,1).
                        if (i != tArrayYear.Length - 1 || j != tArrayMonth.Length - 1)
                        {
                            strym.Append(",");
                        }

                    }
                }
                strym.Append(")");

				cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,7) IN " + strym.ToString() + " ORDER BY ID";
            }
            else if (tMonth != "0" && tWeek != "0")
            {
                // Week mode ignores the values of tYear and tMonth beyond their non-"0" checks.
                // Each '^' entry is a start date "y/M/d" that is expanded into seven consecutive
                // dates. A malformed entry makes int.Parse or the DateTime constructor throw
                // outside the try block.
                string[] tArrayWeek = tWeek.Split('^');
                StringBuilder strweek = new StringBuilder();
                strweek.Append("(");
                for (int k=0; k < tArrayWeek.Length; k++)
                {
                    string[] tStr= tArrayWeek[k].Split('/');
                    int curYear = int.Parse(tStr[0]);
                    int curMonth = int.Parse(tStr[1]);
                    int curday = int.Parse(tStr[2]);
                    DateTime weekdate = new DateTime(curYear, curMonth, curday);
                    for (int i = 0; i < 7; i++)
                    {
                        strweek.Append("'");
                        // AddDays crosses month and year ends: "2023/5/29" yields '2023/05/29'
                        // through '2023/06/04'. The '/' in the format is the current culture's
                        // date separator, so the literals have the form yyyy/MM/dd only under a
                        // culture whose separator is '/'.
                        strweek.Append(weekdate.AddDays(i).ToString("yyyy/MM/dd"));
                        strweek.Append("'");
                        // Only the seventh day of the last week goes without a comma. Two weeks
                        // therefore give 14 quoted dates and 13 commas.
                        if (i != 6 || k != tArrayWeek.Length-1)
                        {
                            strweek.Append(",");
                        }
                    }
                }
                strweek.Append(")");
				cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND 日期 IN " + strweek.ToString() + " ORDER BY ID";
            }
            else 
            {
                return "Wrong filter";
            }
            StringBuilder str = new StringBuilder();
            // Everything from opening the connection to formatting is guarded. A failure appends
            // ex.Message to str, after any values already written, and that text is returned with
            // an HTTP 200 in place of the figures.
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = cmdStr;
                MySqlDataAdapter sda = new MySqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                if (rows == 0)
                {
                    for (int i = 0; i < kpiNo; i++)
                    {
                        str.Append("-");
                        if (i != kpiNo - 1)
                        {
                            str.Append(";");
                        }

                    }
                }
                else
                {
                    for (int i = 0; i < cols; i++)
                    {

                        // An AVG over no matching rows comes back as DBNull, whose ToString is "",
                        // so a period without data shows "-" for that column.
                        if (ds.Tables[0].Rows[0][i].ToString() == "")
                        {
                            str.Append("-");
                        }
                        else
                        {
                            // The stored average is scaled to a percentage and kept to two
                            // decimals: 0.87654 becomes 87.654 and then 87.65. Math.Round defaults
                            // to round-half-to-even, and Parse and ToString both follow the
                            // current culture.
                            double futureValue = double.Parse(ds.Tables[0].Rows[0][i].ToString());
                            futureValue = futureValue * 100;
                            futureValue = Math.Round(futureValue, 2);
                            str.Append(futureValue.ToString());
                        }
                        // The separator goes between values only, for example "87.65;-;92.1;100".
                        if (i != cols - 1)
                        {
                            str.Append(";");
                        }
 
                    }

                }

            }
            catch (Exception ex)
            {
                // Only the message is kept, so the caller cannot tell an error reply from data
                // except by its content.
                string error = ex.Message;
                str.Append(error);
            }
            return str.ToString();
        }
        #endregion Gauge Functions

        #region Gauge3D Functions
        /// <summary>
        /// Follows the same filter modes, parameter naming and formatting as readGaugeData, but
        /// averages the sixteen columns data1 to data16 of ohirecord and returns sixteen
        /// ';'-separated percentages or dashes.
        /// </summary>
        [HttpGet]
        public string readHealthData(string axisName, string tYear, string tMonth, string tWeek)
        {
            string cmdStr;
            string sSelect = "SELECT AVG(data1),AVG(data2),AVG(data3),AVG(data4),AVG(data5),AVG(data6),AVG(data7),AVG(data8),AVG(data9),AVG(data10),AVG(data11),AVG(data12),AVG(data13),AVG(data14),AVG(data15),AVG(data16) FROM ohirecord ";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            MySqlCommand cmd = new MySqlCommand();
            // Matches the sixteen AVG columns and sets the length of the all-dash reply.
            int kpiNo = 16;

            string[] sArray = axisName.Split(':');
            string eqpName = sArray[0];
            string invName = sArray[1];
            cmd.Parameters.AddWithValue("@eqpName", eqpName);
            cmd.Parameters.AddWithValue("@invName", invName);

            if (tYear == "0")
            {
                return "Wrong filter";
            }
            else if (tMonth == "0" && tWeek == "0")
            {
                // Year list, built the same way as in readGaugeData.
                string[] tArrayYear = tYear.Split('^');
                StringBuilder stryear = new StringBuilder();
                stryear.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    stryear.Append("@year" + i);
                    cmd.Parameters.AddWithValue("@year" + i, tArrayYear[i]);
                    if (i != tArrayYear.Length - 1)
                    {
                        stryear.Append(",");
                    }
                }
                stryear.Append(")");

                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,4) IN " + stryear.ToString() + " ORDER BY ID";

            }
            else if (tMonth != "0" && tWeek == "0")
            {
                // Year/month cross product; months need two digits to match SUBSTR(日期,1,7).
                string[] tArrayYear = tYear.Split('^');
                string[] tArrayMonth = tMonth.Split('^');
                StringBuilder strym = new StringBuilder();
                strym.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    for (int j = 0; j < tArrayMonth.Length; j++)
                    {
                        strym.Append("@ym" + i + "_" + j);
                        cmd.Parameters.AddWithValue("@ym" + i + "_" + j, tArrayYear[i] + "/" + tArrayMonth[j]);
                        if (i != tArrayYear.Length - 1 || j != tArrayMonth.Length - 1)
                        {
                            strym.Append(",");
                        }

                    }
                }
                strym.Append(")");

                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,7) IN " + strym.ToString() + " ORDER BY ID";
            }
            else if (tMonth != "0" && tWeek != "0")
            {
                // Each week start expands to seven quoted dates, and a parse failure here throws
                // outside the try block.
                string[] tArrayWeek = tWeek.Split('^');
                StringBuilder strweek = new StringBuilder();
                strweek.Append("(");
                for (int k = 0; k < tArrayWeek.Length; k++)
                {
                    string[] tStr = tArrayWeek[k].Split('/');
                    int curYear = int.Parse(tStr[0]);
                    int curMonth = int.Parse(tStr[1]);
                    int curday = int.Parse(tStr[2]);
                    DateTime weekdate = new DateTime(curYear, curMonth, curday);
                    for (int i = 0; i < 7; i++)
                    {
                        strweek.Append("'");
                        strweek.Append(weekdate.AddDays(i).ToString("yyyy/MM/dd")); 
                        strweek.Append("'");
                        if (i != 6 || k != tArrayWeek.Length - 1)
                        {
                            strweek.Append(",");
                        }
                    }
                }
                strweek.Append(")");
                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND 日期 IN " + strweek.ToString() + " ORDER BY ID";
            }
            else
            {
                return "Wrong filter";
            }
            // Errors become the returned text, as in readGaugeData.
            StringBuilder str = new StringBuilder();
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = cmdStr;
                MySqlDataAdapter sda = new MySqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                if (rows == 0)
                {
                    for (int i = 0; i < kpiNo; i++)
                    {
                        str.Append("-");
                        if (i != kpiNo - 1)
                        {
                            str.Append(";");
                        }

                    }
                }
                else
                {
                    for (int i = 0; i < cols; i++)
                    {

                        // DBNull averages show as "-".
                        if (ds.Tables[0].Rows[0][i].ToString() == "")
                        {
                            str.Append("-");
                        }
                        else
                        {
                            // Percentage with two decimals, for example 0.5 becomes 50.
                            double futureValue = double.Parse(ds.Tables[0].Rows[0][i].ToString());
                            futureValue = futureValue * 100;
                            futureValue = Math.Round(futureValue, 2);
                            str.Append(futureValue.ToString());
                        }
                        if (i != cols - 1)
                        {
                            str.Append(";");
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                str.Append(error);
            }
            return str.ToString();
        }

        #endregion Gauge3D Functions


        #region Evaluation Functions
        /// <summary>
        /// Uses the same ohirecord query and filter modes as readHealthData. Instead of numbers, it
        /// returns a JSON array with two strings per KPI column, taken from the solution table row
        /// chosen by the KPI's percentage band. sysLan selects the table: 0 reads ohisolution and 1
        /// reads ohisolution_en.
        /// </summary>
        [HttpGet]
        public string readEvaluationData(string axisName, string tYear, string tMonth, string tWeek, int sysLan)
        {
            string cmdStr;
            string sSelect = "SELECT AVG(data1),AVG(data2),AVG(data3),AVG(data4),AVG(data5),AVG(data6),AVG(data7),AVG(data8),AVG(data9),AVG(data10),AVG(data11),AVG(data12),AVG(data13),AVG(data14),AVG(data15),AVG(data16) FROM ohirecord ";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            MySqlCommand cmd = new MySqlCommand();
            
            // Sixteen columns, each of which adds two entries, so a full reply always holds 32
            // strings.
            int kpiNo = 16;

            string[] sArray = axisName.Split(':');
            string eqpName = sArray[0];
            string invName = sArray[1];
            cmd.Parameters.AddWithValue("@eqpName", eqpName);
            cmd.Parameters.AddWithValue("@invName", invName);

            if (tYear == "0")
            {
                return "Wrong filter";
            }
            else if (tMonth == "0" && tWeek == "0")
            {
                string[] tArrayYear = tYear.Split('^');
                StringBuilder stryear = new StringBuilder();
                stryear.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    stryear.Append("@year" + i);
                    cmd.Parameters.AddWithValue("@year" + i, tArrayYear[i]);
                    if (i != tArrayYear.Length - 1)
                    {
                        stryear.Append(",");
                    }
                }
                stryear.Append(")");

                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,4) IN " + stryear.ToString() + " ORDER BY ID";

            }
            else if (tMonth != "0" && tWeek == "0")
            {
                string[] tArrayYear = tYear.Split('^');
                string[] tArrayMonth = tMonth.Split('^');
                StringBuilder strym = new StringBuilder();
                strym.Append("(");
                for (int i = 0; i < tArrayYear.Length; i++)
                {
                    for (int j = 0; j < tArrayMonth.Length; j++)
                    {
                        strym.Append("@ym" + i + "_" + j);
                        cmd.Parameters.AddWithValue("@ym" + i + "_" + j, tArrayYear[i] + "/" + tArrayMonth[j]);
                        if (i != tArrayYear.Length - 1 || j != tArrayMonth.Length - 1)
                        {
                            strym.Append(",");
                        }

                    }
                }
                strym.Append(")");

                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND SUBSTR(日期,1,7) IN " + strym.ToString() + " ORDER BY ID";
            }
            else if (tMonth != "0" && tWeek != "0")
            {
                string[] tArrayWeek = tWeek.Split('^');
                StringBuilder strweek = new StringBuilder();
                strweek.Append("(");
                for (int k = 0; k < tArrayWeek.Length; k++)
                {
                    string[] tStr = tArrayWeek[k].Split('/');
                    int curYear = int.Parse(tStr[0]);
                    int curMonth = int.Parse(tStr[1]);
                    int curday = int.Parse(tStr[2]);
                    DateTime weekdate = new DateTime(curYear, curMonth, curday);
                    for (int i = 0; i < 7; i++)
                    {
                        strweek.Append("'");
                        strweek.Append(weekdate.AddDays(i).ToString("yyyy/MM/dd")); 
                        strweek.Append("'");
                        if (i != 6 || k != tArrayWeek.Length - 1)
                        {
                            strweek.Append(",");
                        }
                    }
                }
                strweek.Append(")");
                cmdStr = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName AND 日期 IN " + strweek.ToString() + " ORDER BY ID";
            }
            else
            {
                return "Wrong filter";
            }
            StringBuilder str = new StringBuilder();
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = cmdStr;
                MySqlDataAdapter sda = new MySqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                conn.Close();
                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                // Collects the reply entries in column order, two per KPI, and is serialized as
                // one JSON array at the end.
                ArrayList a = new ArrayList();
                if (rows == 0)
                {
                    // The no-row case yields 32 dashes, the same length as a real reply.
                    for (int i = 0; i < kpiNo*2; i++)
                    {
                        a.Add("-");

                    }
                }
                else
                {
                    //choose cn or us        
                    string[] readTableArr = new string[] { "ohisolution", "ohisolution_en" };

                    //read from cn or us database
                    string cmdStr1 = "SELECT * FROM " + readTableArr[sysLan] + " WHERE Id NOT IN (1,2,3,4,9,10,11,12,13,14,15,16) ORDER BY Id";

                    // The same connection object is reopened for the lookup. A sysLan other than 0
                    // or 1 makes readTableArr throw inside the try block, so the message is
                    // returned. After the listed Ids are removed, rows are ordered by Id, and KPI
                    // i must own the four rows from i*4 to i*4+3; fewer than 64 rows makes the row
                    // index throw.
                    conn.Open();
                    MySqlDataAdapter eApter = new MySqlDataAdapter(cmdStr1, conn);
                    DataSet eDs = new DataSet();
                    eApter.Fill(eDs);
                    conn.Close();
                    // cols comes from the first query, so the loop visits all sixteen averages in
                    // column order.
                    for (int i = 0; i < cols; i++)
                    {

                        // A null average adds two dashes, which keeps the two-entries-per-column
                        // pairing intact.
                        if (ds.Tables[0].Rows[0][i].ToString() == "")
                        {
                            a.Add("-");
                            a.Add("-");
                        }
                        else
                        {
                            double futureValue = double.Parse(ds.Tables[0].Rows[0][i].ToString());
                            futureValue = futureValue * 100;
                            futureValue = Math.Round(futureValue, 2);

                            // Bands are tested on the rounded percentage and choose a row offset
                            // within the column's block of four. Up to 50 uses offset 3, up to 70
                            // uses 2, up to 85 uses 1, and above that uses 0. For i=2 and a value
                            // of 63.4, offset 2 gives row 10, and its columns 3 and 4 are added. A
                            // value of 50.004 rounds to 50 and falls in the first band.
                            if (futureValue <= 50)
                            {
                                //KPI is red
                                a.Add(eDs.Tables[0].Rows[i * 4 + 3][3].ToString());
                                a.Add(eDs.Tables[0].Rows[i * 4 + 3][4].ToString());
                            }
                            else if (futureValue <= 70)
                            {
                                //KPI is yellow
                                a.Add(eDs.Tables[0].Rows[i * 4 + 2][3].ToString());
                                a.Add(eDs.Tables[0].Rows[i * 4 + 2][4].ToString());
                            }
                            else if (futureValue <= 85)
                            {
                                //KPI is blue
                                a.Add(eDs.Tables[0].Rows[i * 4 + 1][3].ToString());
                                a.Add(eDs.Tables[0].Rows[i * 4 + 1][4].ToString());
                            }
                            else
                            {
                                //KPI is green
                                a.Add(eDs.Tables[0].Rows[i * 4][3].ToString());
                                a.Add(eDs.Tables[0].Rows[i * 4][4].ToString());
                            }

                        }
                     
                    }
                }

                // Serialization happens only when every step has succeeded. An exception partway
                // through the loop jumps to the catch, so a partial array is never sent.
                str.Append(Newtonsoft.Json.JsonConvert.SerializeObject(a));

            }
            catch (Exception ex)
            {
                // Table, row-index and parse errors all end up here as message text.
                string error = ex.Message;
                str.Append(error);
            }
            return str.ToString();
        }
        #endregion Evaluation Functions


        #region kipMgt
        /// <summary>
        /// Looks up one 解决措施 text for each of four KPI result codes and returns them as a JSON
        /// object with keys solution0 to solution3. Indexes are zero-based for keys and one-based
        /// for the table, so KPI_1 is reported as solution0.
        /// </summary>
        [HttpGet]
        public string readKPIData(string KPI_1, string KPI_2, string KPI_3, string KPI_4, int sysLan)
        {
            // Index i holds the result code for 指标序号 'KPI_{i+1}', which lets the loop below bind
            // the right argument in each query.
            string[] kpiResult = new string[4];
            kpiResult[0] = KPI_1;
            kpiResult[1] = KPI_2;
            kpiResult[2] = KPI_3;
            kpiResult[3] = KPI_4;

            //choose cn or us
            string[] readTableArr = new string[] { "ohisolution", "ohisolution_en" };

            StringBuilder str = new StringBuilder();

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Runs four independent queries, each on its own new connection, so a failure for one
            // KPI does not stop the others.
            for (int i = 0; i < 4; i++)
            {
                // The table name and KPI number are formatted into the text, and only the result
                // value is bound. readTableArr[sysLan] is evaluated before the try block, so a
                // sysLan other than 0 or 1 throws out of the action.
                string cmdStr = string.Format("SELECT 解决措施 FROM {0} WHERE 指标序号='KPI_{1}' AND 指标结果=@result",readTableArr[sysLan],i+1);
                string connStr = WebConStr.GetConnStr();
                MySqlConnection conn = new MySqlConnection(connStr);
                try
                {
                    conn.Open();
                    MySqlDataAdapter sda = new MySqlDataAdapter(cmdStr, conn);
                    // A missing query argument is bound as an empty string, which matches only
                    // rows whose 指标结果 is empty.
                    sda.SelectCommand.Parameters.AddWithValue("@result", kpiResult[i] ?? "");
                    DataSet ds = new DataSet();
                    sda.Fill(ds);
                    conn.Close();
                    int rows = ds.Tables[0].Rows.Count;                   
                    // No matching row gives "-". When several rows match, only the first one
                    // returned is used.
                    if (rows == 0 )
                    {
                        dict.Add(string.Format("solution{0}",i),"-");
                    }
                    else 
                    {
                        // The raw cell object is stored, so the JSON value keeps the column's own
                        // type.
                        dict.Add(string.Format("solution{0}",i),ds.Tables[0].Rows[0][0]);
                    }
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    // A failed lookup adds nothing to dict, so that key is absent, and its message
                    // is prefixed to the output. The reply can then read as message text followed
                    // directly by the JSON object.
                    str.Append(error);
                }
            }
            
            // Appended after any error messages, so the JSON object is always the last part of the
            // reply.
            str.Append(Newtonsoft.Json.JsonConvert.SerializeObject(dict));

            return str.ToString();
        }
        #endregion kipMgt
        #region kipMgt
        /// <summary>
        /// Reports the current average of data54 to data57 with its percentage change from the
        /// previous period and from the same month a year earlier. The reply has four lines, one
        /// per KPI, each with four ';'-separated fields.
        /// </summary>
        [HttpGet]
        public string readKPIRateData(string axisName, string tYear,string tMonth,string tWeek)
        {
            string cmdStr;
            int kpiNo = 4;

            StringBuilder str = new StringBuilder();

            // Averages for the current period, the previous period and the same month last year,
            // indexed by KPI. Unfilled slots stay 0.
            double[] thisKPI = new double[kpiNo];
            double[] lastKPI = new double[kpiNo];
            double[] lastYearKPI = new double[kpiNo];

            //use for show 月 or 年
            string yearOrMonth="";
            // One query text for each comparison period; cmdStr3 uses "-" to mean that no third
            // query is run.
            string cmdStr1, cmdStr2, cmdStr3;
            string period1 = "", period2 = "", period3 = "";

            // The same four columns as readGaugeData, so index i here matches the gauge reply's
            // position i.
            string sSelect = "SELECT AVG(data54),AVG(data55),AVG(data56),AVG(data57) FROM datarecord ";
            string connStr = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connStr);
            string[] sArray = axisName.Split(':');
            string eqpName = sArray[0];
            string invName = sArray[1];

            // The equipment and inverter conditions are written once, and each period query then
            // adds its own AND on 日期 with @period.
            sSelect = sSelect + "WHERE 设备名称=@eqpName AND 变频器名称=@invName ";

            if (tYear == "0")
            {
                return "Wrong filter";
            }
            else if (tMonth == "0" && tWeek == "0")
            {
                // Only the first year in the list is used, and any further '^' entries are
                // ignored.
                string[] tArrayYear = tYear.Split('^');
                string ty0 = tArrayYear[0];//this year
                
                cmdStr1 = sSelect + "AND SUBSTR(日期,1,4)=@period ORDER BY ID";
                period1 = ty0;
                
                //比去年
                int ty1 = int.Parse(tArrayYear[0]) - 1;//last year
                // Same text as cmdStr1; only the bound @period differs, for example "2023" and
                // then "2022".
                cmdStr2 = sSelect + "AND SUBSTR(日期,1,4)=@period ORDER BY ID";
                period2 = ty1.ToString();

                // Year mode has no same-month-last-year comparison, so this value later turns off
                // the third query and the third field becomes "-".
                cmdStr3 = "-";

                yearOrMonth = "年";
            }
            else if (tMonth != "0")
            {
                // Runs whenever tMonth is not "0", whatever tWeek holds, and uses only the first
                // year and first month.
                string[] tArrayYear = tYear.Split('^');
                string[] tArrayMonth = tMonth.Split('^');
                string ty0 = tArrayYear[0] + "/" + tArrayMonth[0];

                int _year0 = int.Parse(tArrayYear[0]);
                int _month0 = int.Parse(tArrayMonth[0]);
                // Steps back one month, wrapping January to December of the prior year:
                // "2023","01" gives 2022/12.
                if (_month0 == 1)
                {
                    _month0 = 12;
                    _year0--;
                }
                else
                {
                    _month0--;
                }
                // The computed previous month is zero-padded so it fits the seven-character match,
                // for example 4 becomes "04".
                string _month = _month0 < 10 ? "0" + _month0.ToString() : _month0.ToString();

                string ty1 = _year0.ToString() + "/" + _month;

                // Resets to the selected year before stepping back, because _year0 may already
                // have been decremented by the January wrap.
                _year0 = int.Parse(tArrayYear[0]);
                _year0--;
                
                // The month text is reused exactly as passed, so it must already be two digits.
                // "2023","05" gives the periods 2023/05, 2023/04 and 2022/05.
                string ty2 =  _year0.ToString() +"/" + tArrayMonth[0];

                cmdStr1 = sSelect + "AND SUBSTR(日期,1,7)=@period ORDER BY ID";
                cmdStr2 = sSelect + "AND SUBSTR(日期,1,7)=@period ORDER BY ID";
                cmdStr3 = sSelect + "AND SUBSTR(日期,1,7)=@period ORDER BY ID";
                period1 = ty0.ToString();
                period2 = ty1;
                period3 = ty2;
                yearOrMonth = "月";
            }
            else
            {
                return "Wrong filter";
            }

            try
            {
                // Flags record whether each period gave usable averages. A false flag for the
                // current period turns the whole reply into dashes, and a false flag for either
                // comparison turns that column into dashes.
                bool b0 = true;
                bool b1 = true;
                bool b2 = true;

                // The three periods are queried one after another on the same connection object,
                // which is opened and closed around each Fill.
                conn.Open();
                MySqlDataAdapter sda1 = new MySqlDataAdapter(cmdStr1, conn);
                sda1.SelectCommand.Parameters.AddWithValue("@eqpName", eqpName);
                sda1.SelectCommand.Parameters.AddWithValue("@invName", invName);
                sda1.SelectCommand.Parameters.AddWithValue("@period", period1);
                DataSet ds0 = new DataSet();
                sda1.Fill(ds0);
                conn.Close();
                int cols0 = ds0.Tables[0].Columns.Count;
                int rows0 = ds0.Tables[0].Rows.Count;
                // For the current period, the first null average stops the loop and marks the
                // period as missing, so partial current data is never shown.
                if (rows0 == 0)
                {
                    b0 = false;
                }
                else
                {
                    for (int i = 0; i < cols0; i++)
                    {
                        if (ds0.Tables[0].Rows[0][i].ToString() == "")
                        {
                            thisKPI[i] = 0;
                            b0 = false;
                            break;
                        }
                        else
                        {
                            thisKPI[i] = double.Parse(ds0.Tables[0].Rows[0][i].ToString());

                        }
                    }
                }


                // Previous period. Null averages are stored as 0 instead of clearing b1, and the
                // zero test below then shows them as "-".
                conn.Open();
                MySqlDataAdapter sda2 = new MySqlDataAdapter(cmdStr2, conn);
                sda2.SelectCommand.Parameters.AddWithValue("@eqpName", eqpName);
                sda2.SelectCommand.Parameters.AddWithValue("@invName", invName);
                sda2.SelectCommand.Parameters.AddWithValue("@period", period2);
                DataSet ds1 = new DataSet();
                sda2.Fill(ds1);
                conn.Close();
                int cols1 = ds1.Tables[0].Columns.Count;
                int rows1 = ds1.Tables[0].Rows.Count;
                if (rows1 == 0)
                {
                    b1 = false;
                }
                else
                {
                    for (int i = 0; i < cols1; i++)
                    {
                        if (ds1.Tables[0].Rows[0][i].ToString() == "")
                        {
                            lastKPI[i] = 0;
                        }
                        else
                        {
                            lastKPI[i] = double.Parse(ds1.Tables[0].Rows[0][i].ToString());
                        }
                    }
                }

                // Year mode skips this query, so lastYearKPI stays all zeros and b2 is false.
                if (cmdStr3=="-")
                {
                    b2 = false;
                }
                else
                {
                    conn.Open();
                    MySqlDataAdapter sda0 = new MySqlDataAdapter(cmdStr3, conn);
                    sda0.SelectCommand.Parameters.AddWithValue("@eqpName", eqpName);
                    sda0.SelectCommand.Parameters.AddWithValue("@invName", invName);
                    sda0.SelectCommand.Parameters.AddWithValue("@period", period3);
                    DataSet ds2 = new DataSet();
                    sda0.Fill(ds2);
                    conn.Close();
                    int cols2 = ds2.Tables[0].Columns.Count;
                    int rows2 = ds2.Tables[0].Rows.Count;
                    if (rows2 == 0)
                    {
                        b2 = false;
                    }
                    else
                    {
                        for (int i = 0; i < cols2; i++)
                        {
                            if (ds2.Tables[0].Rows[0][i].ToString() == "")
                            {
                                lastYearKPI[i] = 0;
                            }
                            else
                            {
                                lastYearKPI[i] = double.Parse(ds2.Tables[0].Rows[0][i].ToString());
                            }
                        }
                    }
                }

                // The no-data reply has the same four-line, four-field shape as a normal reply,
                // which keeps the line and field counts fixed for the caller.
                if (!b0)
                {
                    str.Append("-;-;-;-\n");
                    str.Append("-;-;-;-\n");
                    str.Append("-;-;-;-\n");
                    str.Append("-;-;-;-");
                }
                else
                {
                    // One string per KPI for the current value and for each of the two changes.
                    string[] rateThan_1 = new string[kpiNo];
                    string[] rateThan_2 = new string[kpiNo];
                    string[] kpiValue = new string[kpiNo];

                    //计算
                    for (int i = 0; i < kpiNo; i++)
                    {
                        // The current value is shown as a whole percentage: 0.876 becomes 87.6 and
                        // then 88, with ties rounded to even.
                        double showvalue = thisKPI[i] * 100;
                        showvalue = Math.Round(showvalue, 0);
                        kpiValue[i] = showvalue.ToString();
                    }
                    if (b1)
                    {
                        for (int i = 0; i < kpiNo; i++)
                        {
                            // A zero base means either no data or a true zero average, and both
                            // show "-" because no relative change can be computed.
                            if (lastKPI[i] == 0)
                            {
                                rateThan_1[i] = "-";
                            }
                            else
                            {
                                // Relative change in percent. With this 0.88 and last 0.80, (0.08
                                // / 0.80) * 100 gives 10, and a drop from 0.80 to 0.72 gives -10.
                                double rate = (thisKPI[i] - lastKPI[i]) / lastKPI[i];
                                rate *= 100;
                                rate = Math.Round(rate, 0);
                                rateThan_1[i] = rate.ToString();
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < kpiNo; i++)
                        {
                            rateThan_1[i] = "-";
                        }
                    }



                    // Same calculation against the same month of the previous year, which applies
                    // only in month mode.
                    if (b2)
                    {
                        for (int i = 0; i < kpiNo; i++)
                        {
                            if (lastYearKPI[i] == 0)
                            {
                                rateThan_2[i] = "-";
                            }
                            else
                            {
                                double rate = (thisKPI[i] - lastYearKPI[i]) / lastYearKPI[i];
                                rate *= 100;
                                rate = Math.Round(rate, 0);
                                rateThan_2[i] = rate.ToString();
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < kpiNo; i++)
                        {
                            rateThan_2[i] = "-";
                        }
                    }

                    // Each line is value;change-from-previous;change-from-last-year;unit, for
                    // example "88;10;-3;月". Lines are separated by "\n" with no trailing newline.
                    for (int i = 0; i < kpiNo; i++)
                    {
                        str.Append(kpiValue[i].ToString()).Append(";");
                        str.Append(rateThan_1[i].ToString()).Append(";");
                        str.Append(rateThan_2[i].ToString()).Append(";");
                        str.Append(yearOrMonth);

                        if (i != kpiNo - 1)
                        {
                            str.Append("\n");
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // Errors from any of the three queries or parses land here, and because the reply
                // is built only after every query succeeds, the message is then the whole reply.
                string error = ex.Message;
                str.Append(error);
            }
            return str.ToString();
        }
        #endregion kipMgt


     }
}
