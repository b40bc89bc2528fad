/*
 * Serves capacitor health data for one inverter device axis from a MySQL database over HTTP GET,
 * returning either JSON or semicolon-separated text. The gauge and chart actions share a lookup:
 * they split a "device:axis" string, find the device's asset row, match the axis name against its
 * six axis name columns, and build a per-unit, per-axis score table name from the match. The gauge
 * action then reads that table's newest record as JSON. The chart action reads the records for
 * chosen years, months or weeks as text with a header line. The KPI action looks up a suggestion
 * for each of four indicator results in a language-specific table, and every action reports a
 * caught exception by appending its message to the returned text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using System.Text;
using System.Text.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// The route template maps each action to CapacitorMonitor/&lt;method name&gt;, for example
    /// CapacitorMonitor/readgaugeData?axisName=Inv1:X.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class CapacitorMonitorController : Controller
    {
        /// <summary>
        /// axisName must contain a colon; without one, data[1] throws before the try block, so the
        /// error is not turned into returned text.
        /// </summary>
        [HttpGet]
        public string readgaugeData(string axisName)//get capacitor gauge data
        {
          
            //preprocess data////
            string _axisName = axisName;
            StringBuilder txt = new StringBuilder();
            string[] data = _axisName.Split(':');
            string device_name = data[0];
            string sub_axisName = data[1];
            //define sql value
            string cu_num = "";
            string axis_num = "";
            //set db connection path
            string _connstr = WebConStr.GetConnStr_cap();
            MySqlConnection myCon = new MySqlConnection(_connstr);
            //first select the table we wanted
            string sql1 = "SELECT number, device_name, axis0_name, axis1_name, axis2_name, axis3_name, axis4_name, axis5_name FROM asset WHERE device_name=@device_name";
            try
            {
                myCon.Open();//connect with database
                MySqlDataAdapter mda = new MySqlDataAdapter(sql1, myCon);
                mda.SelectCommand.Parameters.AddWithValue("@device_name", device_name);
                DataSet select1 = new DataSet();
                mda.Fill(select1);
                myCon.Close();//close database

                int columns = select1.Tables[0].Columns.Count;
                int rows = select1.Tables[0].Rows.Count;
                if (rows <= 0)
                {
                    txt.Append("no such axis");
                }
                else
                {
                    // Columns 2 to 7 of an asset row are axis0_name to axis5_name, so j maps
                    // straight to the axis index. The break leaves only the inner loop, so a later
                    // matching row overwrites the result. Example: a row with number 3 and
                    // axis2_name "X" gives cu_num "2", axis_num "2" and the table
                    // score_info_cu2_axis2.
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            if (select1.Tables[0].Rows[i][j + 2].ToString() == sub_axisName)
                            {
                                axis_num = j.ToString();
                                cu_num = (Convert.ToInt32(select1.Tables[0].Rows[i][0])-1).ToString();//因為number是從1開始數所以要減1變成這邊的cu_num
                                break;
                            }
                        }
                    }
                    // If no axis name matched, cu_num and axis_num stay empty and the table name
                    // becomes score_info_cu_axis. DESC with LIMIT 1 keeps only the record with the
                    // highest record_num, so rows2 is 0 or 1.
                    string sql2 = "SELECT record_num, sum_score, rc_score, temp_score, ripple_score FROM score_info_cu" + cu_num + "_axis" + axis_num + " ORDER BY record_num DESC LIMIT 1";
                    myCon.Open();//connect with database
                    MySqlDataAdapter mda2 = new MySqlDataAdapter(sql2, myCon);
                    DataSet select2 = new DataSet();
                    mda2.Fill(select2);
                    myCon.Close();//close database

                    int columns2 = select2.Tables[0].Columns.Count;
                    int rows2 = select2.Tables[0].Rows.Count;

                    if (rows2 <= 0)
                    {
                        txt.Append("no Data");
                    }
                    else
                    {
                        //set xlabel & ylabel
                        string[] col_name = new string[columns2 - 1];
                        // xdata holds record_num values. ydata is column-major: ydata[i][j] is
                        // score column i of row j.
                        string[] xdata = new string[rows2];
                        string[][] ydata = new string[columns2-1][];

                        // Starting at column 1 skips record_num, so the titles are sum_score,
                        // rc_score, temp_score and ripple_score in select order.
                        for (int i = 0; i < columns2-1; i++)//取出欄位名稱
                        {
                            col_name[i] = select2.Tables[0].Columns[i + 1].ColumnName;
                        }
                        for (int i = 0; i < rows2; i++)//取出x軸(欄數名稱)
                        {
                            xdata[i] = select2.Tables[0].Rows[i][0].ToString();
                        }
                        double val;
                        for (int i = 0; i < columns2-1; i++)//取出y軸(資料值)
                        {
                            ydata[i] = new string[rows2];
                            for (int j = 0; j < rows2; j++)
                            {
                                val = Convert.ToDouble(select2.Tables[0].Rows[j][i+1]);
                                val = Math.Round(val, 2);
                                ydata[i][j] =val.ToString();//四捨五入
                            }
                        }
                        Dictionary<string, object> jsonDictionary = new Dictionary<string, object>();//轉成json格式
                        jsonDictionary.Add("titles", col_name);
                        jsonDictionary.Add("xdata", xdata);
                        jsonDictionary.Add("ydata", ydata);
                        JsonSerializer.Serialize(jsonDictionary);

                        // The output has the shape {"titles":[4
                        // names],"xdata":["<record_num>"],"ydata":[[sum],[rc],[temp],[ripple]]},
                        // with every value as a string.
                        txt.Append(JsonSerializer.Serialize(jsonDictionary));
                    }
                }
            }
            catch (Exception e)
            {
                // The message is appended after any text already built. Dispose releases the
                // connection that was left open when the exception came from a query.
                string message = e.Message;
                txt.Append(message);
                myCon.Dispose();
                
            }
            return txt.ToString();
            

            
        }


        /// <summary>
        /// Each filter argument holds '^'-separated values. A tYear of "0" is rejected. Month and
        /// week both "0" selects year mode, a month with week "0" selects month mode, and both set
        /// selects week mode. Month "0" with a week set is rejected.
        /// </summary>
        [HttpGet]
        public string readCapChart(string axisName, string tYear, string tMonth, string tWeek, int sysLan)//get capacitor chart data
        {
            //preprocess data////
            string _axisName = axisName;
            string _tYear = tYear;
            string _tMonth = tMonth;
            string _tWeek = tWeek;
            StringBuilder txt = new StringBuilder();
            string sql_filter = "";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            //set db connection path
            string _connstr = WebConStr.GetConnStr_cap();
            MySqlConnection myCon = new MySqlConnection(_connstr);
            string[] temp = _axisName.Split(':');
            string device_name = temp[0];
            string sub_axisName = temp[1];
            string header;
            //set header(column title)
            if (sysLan == 0)
            {
                // sysLan 0 selects the Chinese header and any other value the English one. Fields
                // are ';'-separated and the header ends with CRLF, matching the data rows below.
                header = "日期;健康度;电容系数;温度系数;纹波系数\r\n";
            }
            else
            {
                header = "Date;Health Level;Capacitor Factor;Temperature Factor;Ripple Factor\r\n";
            }
            //define sql value
            string cu_num = "";
            string axis_num = "";
            //first select the table we wanted
            string sql1 = "SELECT number, device_name, axis0_name, axis1_name, axis2_name, axis3_name, axis4_name, axis5_name FROM asset WHERE device_name=@device_name";
            try
            {
                myCon.Open();//connect with database
                MySqlDataAdapter mda = new MySqlDataAdapter(sql1, myCon);
                mda.SelectCommand.Parameters.AddWithValue("@device_name", device_name);
                DataSet select1 = new DataSet();
                mda.Fill(select1);
                myCon.Close();//close database

                int columns = select1.Tables[0].Columns.Count;
                int rows = select1.Tables[0].Rows.Count;
                if (rows <= 0)
                {
                    txt.Append("no such axis");
                }
                else
                {
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            if (select1.Tables[0].Rows[i][j + 2].ToString() == sub_axisName)
                            {
                                axis_num = j.ToString();
                                cu_num = (Convert.ToInt32(select1.Tables[0].Rows[i][0])-1).ToString();//因為number是從1開始數所以要減1變成這邊的cu_num
                                break;
                            }
                        }
                    }

                    // The trailing space lets a WHERE clause be appended directly.
                    string sql2 = "SELECT date_info, sum_score, rc_score, temp_score, ripple_score FROM score_info_cu" + cu_num + "_axis" + axis_num + " ";
                    if (_tYear == "0")
                    {
                        //return if error filter
                        return "Wrong filter";
                    }
                    else if (_tMonth == "0" && _tWeek == "0")//year
                    {
                        // Example: "2022^2023" builds "(@y0,@y1)" with @y0 = "2022" and @y1 =
                        // "2023". This matches rows whose date_info begins with either year.
                        string[] tYearArr = _tYear.Split('^');
                        StringBuilder tYearS = new StringBuilder();
                        tYearS.Append("(");
                        for (int i = 0; i < tYearArr.Length; i++)
                        {
                            string pName = "@y" + i;
                            tYearS.Append(pName);
                            sqlParams.Add(pName, tYearArr[i]);
                            if (i != tYearArr.Length - 1)
                            {
                                tYearS.Append(",");
                            }
                        }
                        tYearS.Append(")");
                        sql_filter = sql2 + "WHERE SUBSTR(date_info,1,4) IN " + tYearS.ToString() + " ORDER BY record_num";

                    }
                    else if (_tMonth != "0" && _tWeek == "0")//month for day
                    {
                        // This builds every year/month pair. Years "2023" and months "01^02" give
                        // @ym0_0 = "2023/01" and @ym0_1 = "2023/02", compared against the first
                        // seven characters of date_info. A month given as "1" would produce a
                        // six-character value that can never equal them.
                        string[] tYearArr = _tYear.Split('^');
                        string[] tMonthArr = _tMonth.Split('^');
                        StringBuilder tYearMonthS = new StringBuilder();
                        tYearMonthS.Append("(");
                        for (int a = 0; a < tYearArr.Length; a++)
                        {
                            for (int i = 0; i < tMonthArr.Length; i++)
                            {
                                string pName = "@ym" + a + "_" + i;
                                tYearMonthS.Append(pName);
                                sqlParams.Add(pName, tYearArr[a] + "/" + tMonthArr[i]);
                                // A comma follows every pair except the final year's final month.
                                if (a != tYearArr.Length - 1 || i != tMonthArr.Length - 1)
                                {
                                    tYearMonthS.Append(",");
                                }
                            }
                        }
                        tYearMonthS.Append(")");
                        sql_filter = sql2+"WHERE SUBSTR(date_info,1,7) IN " + tYearMonthS.ToString() + " ORDER BY record_num";

                    }
                    else if (_tMonth != "0" && _tWeek != "0")//week
                    {
                        // Week mode checks tYear and tMonth only for "0" and ignores their values.
                        // Each entry is a week start date written as year/month/day.
                        string[] tWeekArr = _tWeek.Split('^');
                        StringBuilder YMD = new StringBuilder();
                        YMD.Append("(");
                        for (int j = 0; j < tWeekArr.Length; j++)
                        {
                            string[] tdate = tWeekArr[j].Split('/');
                            // Non-numeric parts make int.Parse throw, and an impossible date makes
                            // the DateTime constructor throw. Both are caught and returned as the
                            // message.
                            int tYearNum =int.Parse(tdate[0]);
                            int tMonthNum = int.Parse(tdate[1]);
                            int tDay = int.Parse(tdate[2]);


                            DateTime weekS = new DateTime(tYearNum, tMonthNum, tDay);

                            // Each start date expands to seven quoted days, crossing month ends:
                            // "2023/1/30" gives '2023/01/30' through '2023/02/05'. In a custom
                            // format, '/' is replaced by the current culture's date separator.
                            for (int i = 0; i < 7; i++)
                            {
                                YMD.Append("'");
                                YMD.Append(weekS.AddDays(i).ToString("yyyy/MM/dd"));
                                YMD.Append("'");
                                // A comma is omitted only after the last day of the last week.
                                if (i != 6 || j != tWeekArr.Length - 1)
                                {
                                    YMD.Append(",");
                                }
                            }
                        }
                        YMD.Append(")");
                        sql_filter = sql2 + "WHERE date_info IN " + YMD.ToString() + " ORDER BY record_num";

                    }
                    else//error
                    {
                        //return if error filter
                        return "Wrong filter";
                    }
                    //set sql command
                    
                    myCon.Open();//connect with database
                    MySqlDataAdapter mda2 = new MySqlDataAdapter(sql_filter, myCon);
                    // Only year and month modes add parameters. In week mode the dates are already
                    // inside the SQL text, so this loop binds nothing.
                    foreach (KeyValuePair<string, object> p in sqlParams)
                    {
                        mda2.SelectCommand.Parameters.AddWithValue(p.Key, p.Value);
                    }
                    DataSet select2 = new DataSet();
                    mda2.Fill(select2);
                    myCon.Close();//close database


                    int columns2 = select2.Tables[0].Columns.Count;
                    int rows2 = select2.Tables[0].Rows.Count;
                    if (rows2 <= 0)
                    {
                        txt.Append("no Data");
                    }
                    else
                    {
                        // Each output line is date;sum;rc;temp;ripple. Lines are joined by CRLF
                        // with no newline after the last one.
                        txt.Append(header);
                        for (int i = 0; i < rows2; i++)
                        {
                            txt.Append(select2.Tables[0].Rows[i][0].ToString()).Append(";");
                            for (int j = 1; j < columns2; j++)
                            {
                                // A NULL score turns into an empty string that double.Parse
                                // rejects. The caught message is then appended after the rows
                                // already written, so the output is cut off at that point.
                                double tempValue = double.Parse(select2.Tables[0].Rows[i][j].ToString());
                                tempValue = Math.Round(tempValue,2);
                                txt.Append(tempValue.ToString());

                                if (j != columns2 - 1)
                                {
                                    txt.Append(";");
                                }
                            }
                            if (i != rows2 - 1)
                            {
                                txt.Append("\r\n");
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                string message = e.Message;
                txt.Append(message);
                myCon.Dispose();
            }
            return txt.ToString();
            

        }


        /// <summary>
        /// Returns JSON with keys solution0 to solution3. Key i holds the suggestion for indicator
        /// K(i+1) whose result equals the i-th KPI argument. sysLan 0 reads the indicator table and
        /// 1 reads indicator_en. Any other value indexes past inTable and throws outside the try
        /// block.
        /// </summary>
        [HttpGet]
        public string readKPIData(string KPI_1, string KPI_2, string KPI_3, string KPI_4, int sysLan)//get capacitor kpi data
        {
            string[] inKPI = new string[4];
            inKPI[0] = KPI_1;
            inKPI[1] = KPI_2;
            inKPI[2] = KPI_3;
            inKPI[3] = KPI_4;


            string[] inTable = new string[2];
            inTable[0] = "indicator";
            inTable[1] = "indicator_en";
            StringBuilder txt = new StringBuilder();

            Dictionary<string, object> jsonDictionary = new Dictionary<string, object>();
            for (int i = 0; i < 4; i++)
            {
                //define sql value
                string sql1 = string.Format("SELECT suggestion FROM {0} WHERE indicator_num='K{1}' AND indicator_result=@result", inTable[sysLan],i+1);


                //set db connection path
                string _connstr = WebConStr.GetConnStr_cap();
                // Each of the four lookups opens its own connection, so a failure in one does not
                // stop the others.
                MySqlConnection myCon = new MySqlConnection(_connstr);

                try
                {
                    myCon.Open();
                    MySqlDataAdapter mda = new MySqlDataAdapter(sql1, myCon);
                    // A missing KPI argument is matched as an empty string rather than sending
                    // NULL.
                    mda.SelectCommand.Parameters.AddWithValue("@result", inKPI[i] ?? "");
                    DataSet select = new DataSet();
                    mda.Fill(select);
                    myCon.Close();
                    
                    int rows1 = select.Tables[0].Rows.Count;
                    // When no suggestion matches, the value is "-". When several match, only the
                    // first returned row is used.
                    if (rows1==0)
                    {
                        jsonDictionary.Add(string.Format("solution{0}",i), "-");
                    }
                    else
                    {
                        jsonDictionary.Add(string.Format("solution{0}", i), select.Tables[0].Rows[0][0]);
                    }
                    

                }
                catch (Exception e)
                {
                    // The failing KPI gets no solution key. Its message is prepended to the final
                    // JSON, so the response is no longer pure JSON.
                    string message = e.Message;
                    txt.Append(message);
                    myCon.Dispose();
                }
            }
            // All keys added so far are serialized once after the loop, whether or not some
            // lookups failed.
            txt.Append(JsonSerializer.Serialize(jsonDictionary));
            return txt.ToString();
        }



    }
}
