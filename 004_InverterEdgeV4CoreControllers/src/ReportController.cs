/*
 * Builds report tables for inverter pages as JSON strings read from MySQL tables: asset details,
 * per-period averages of four indicators with a trend mark, maintenance advice, fault and energy
 * totals, and the two fault codes with the most downtime per inverter. Every action reads sysLan
 * (0 picks Chinese headers and tables, any other value English) and allDevice, a '^'-separated
 * list of 设备名称:变频器名称 pairs, from the posted form. The period actions also read tYear and tMonth,
 * where tMonth "0" selects the whole year. Each device is queried over one connection per request,
 * opened and closed around every Fill. All actions except loadBasicInfo gather error text into a
 * "msg" field next to "titles" and "rows", and loadSuggestions grades the percentages that
 * loadStatusOverviewInt produces before it looks up advice text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using System;
// 导入MySQL数据库的访问类
using MySqlConnector;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// The route template gives each action its own path, such as Report/loadKPIInfo. Every action
    /// accepts POST only, reads its inputs from form fields, and returns one string that the page
    /// parses.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class ReportController : Controller
    {
        // 构造KPI数据集用于内部传参
        private class kpiStatus
        {
            /// <summary>
            /// These property names must stay exactly "titles" and "rows". loadSuggestions
            /// deserializes loadStatusOverviewInt's JSON with default options, which match names
            /// case-sensitively, and the "msg" key has no property here, so it is dropped.
            /// </summary>
            public string[] titles { get; set; }
            /// <summary>
            /// Each inner array holds one device's cells as loadStatusOverviewInt writes them:
            /// number, device pair, then four "mark^percent" strings.
            /// </summary>
            public string[][] rows { get; set; }
        }

        //加载变频器的基本信息，包括设备名称等等
        [HttpPost]
        public string loadBasicInfo()
        {
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            // Each entry must have the form 设备名称:变频器名称. An entry without ':' makes the
            // Split(':')[1] in the loop throw, and the catch then returns that exception message
            // as the whole answer.
            string allDevice = HttpContext.Request.Form["allDevice"].ToString();

            // 分开有效设备的设备名和变频器名
            string[] String_device = allDevice.Split('^');

            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 设定驱动器参数表表头
            string[] TitleArr;
            // The seven titles line up with the seven cells of each row: a number, five copied
            // database columns and the computed production date.
            if (sysLan == 0)
            {
                TitleArr = new string[] { "序号", "变频器", "设备类型", "版本", "订货号", "序列号", "出厂时间" };
            }
            else
            {
                TitleArr = new string[] { "NO.", "Inverter", "Device Type", "Version", "Order Number", "Serial Number", "Manufacturing Date" };
            }
            // 设定驱动器参数表群
            string sqlStr =
                "SELECT 设备名称,变频器名称,设备类型,firmware版本,装置订货号,装置序列号 " +
                "FROM assetrecord WHERE 传动对象类型 NOT IN ('S120CU', 'ALM', 'BLM', 'SLM', 'G150CU') ORDER BY ID";

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            // One connection serves this single query. It is closed right after Fill so that the
            // JSON work below runs without holding it open.
            MySqlConnection conn = new MySqlConnection(Connectstring);
            try
            {
                conn.Open();
                MySqlDataAdapter Adapter = new MySqlDataAdapter(sqlStr, conn);
                DataSet ds = new DataSet();
                Adapter.Fill(ds);
                conn.Close();

                // The query selects six columns, so col is 6. The loop below copies columns 1 to
                // 5, and col itself becomes the index of the last cell, which holds the production
                // date.
                int col = ds.Tables[0].Columns.Count;
                int row = ds.Tables[0].Rows.Count;

                // In this case and on any exception the caller gets plain text rather than JSON,
                // so the page must check for that before parsing.
                if (row <= 0)
                {
                    str.Append("no Data");
                }
                else
                {
                    // 匹配变频器名称的序号
                    int count = 0;

                    // 初始化返回值
                    string[] titles = new string[TitleArr.Length];
                    // The array has one slot per requested device, but rows fill it in database
                    // order (ORDER BY ID) and not in request order. Slots that no database row
                    // matches stay null and serialize as JSON null.
                    string[][] callBackArr = new string[String_device.Length][];

                    // 加载所有变频器参数值
                    for (int i = 0; i < TitleArr.Length; i++)
                    {
                        titles[i] = TitleArr[i];
                    }
                    // A database row is kept only when both its 设备名称 and its 变频器名称 equal a
                    // requested pair. The break means one database row yields at most one output
                    // row, even when the same pair is listed twice.
                    for (int i = 0; i < row; i++)
                    {
                        for (int j = 0; j < String_device.Length; j++)
                        {
                            string[] splitStr = String_device[j].Split(':');
                            if (splitStr[0] == ds.Tables[0].Rows[i][0].ToString() &&
                                splitStr[1] == ds.Tables[0].Rows[i][1].ToString())
                            {
                                callBackArr[count] = new string[TitleArr.Length];
                                // The running number comes from the match count, so numbering
                                // stays 1, 2, 3… with no gaps for database rows that were skipped.
                                callBackArr[count][0] = (count + 1).ToString();
                                // Column 0 (设备名称) is skipped, so cell 1 holds 变频器名称 and cells 1 to
                                // 5 mirror columns 1 to 5 one-for-one.
                                for (int k = 0; k < col - 1; k++)
                                {
                                    callBackArr[count][k + 1] = ds.Tables[0].Rows[i][k + 1].ToString();
                                }
                                string productionDate;
                                // Column 5 is 装置序列号, and the date is decoded from the segment that
                                // follows its first '-'.
                                productionDate = calcProductionDate(ds.Tables[0].Rows[i][5].ToString());
                                callBackArr[count][col] = productionDate;
                                count++;
                                break;
                            }
                        }
                    }

                    // 将集合返回给视图或者网页
                    Dictionary<string, object> AddList = new Dictionary<string, object>();
                    AddList.Add("titles", titles);
                    AddList.Add("rows", callBackArr);
                    // The result has the shape {"titles":[…7 strings…],"rows":[[…],…]} with no
                    // "msg" key, unlike the other actions.
                    str.Append(JsonSerializer.Serialize(AddList, options: null));
                }

            }
            catch (Exception ex)
            {
                // 发生错误时，将异常消息返回
                string Match = ex.Message;
                // The exception text becomes the entire response, so the page gets neither titles
                // nor rows when the query or the date decoding fails.
                str.Append(Match);
            }

            // 转字符串返回
            return str.ToString();
        }

        //加载OHI指标状况综述
        [HttpPost]
        public string loadStatusOverview()
        {
            // 加载system语言选择
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            // tYear must parse as an integer for the previous-period arithmetic below. tMonth "0"
            // asks for a yearly summary and any other value for one month.
            string tYear = HttpContext.Request.Form["tYear"].ToString();
            string tMonth = HttpContext.Request.Form["tMonth"].ToString();
            string allDevice = HttpContext.Request.Form["allDevice"].ToString();

            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(Connectstring);

            // 设定驱动器参数表表头
            string[] TitleArr;
            // 数据中文表/英文表 选择 
            if (sysLan == 0)
            {
                TitleArr = new string[] { "序号", "变频器", "综合健康度指标", "利用率指标", "运行质量", "运行性能" };
            }
            else
            {
                TitleArr = new string[] { "NO.", "Inverter", "Comprehensive Health Indicators", "Utilization", "Operation Quality", "Operational Performance" };
            }

            // The four averages come out in this order and fill cells 2 to 5, under the last four
            // titles. AVG ignores NULLs and yields NULL when no rows match, which the code shows
            // as "-".
            string beginSql = "SELECT AVG(data54), AVG(data55), AVG(data56), AVG(data57) FROM datarecord";

            string devSql = "";
            string devPeriod = "";
            string curSql = "";
            string lastSql = "";
            string sqlStr = "";

            // Two periods are built. devSql, bound through @period, selects the requested period,
            // and lastSql, with its value written inline, selects the one just before it so a
            // trend can be shown.
            if (tMonth == "0")
            {
                // 如果是年合计
                devSql = "AND SUBSTR(日期,1,4)=@period";
                // Year mode compares the first four characters of 日期 with tYear. For example,
                // tYear "2024" gives the current period "2024" and the previous period "2023".
                devPeriod = tYear;
                int lastYear = Convert.ToInt32(tYear);
                lastYear--;
                lastSql = "AND SUBSTR(日期,1,4)='" + lastYear.ToString() + "'";
            }
            else
            {
                // 如果是月合计
                devSql = "AND SUBSTR(日期,1,7)=@period";
                // tMonth is used exactly as posted, so the month must arrive as two digits.
                // "2024/03" can equal a seven-character 日期 prefix, while "2024/3" has six
                // characters and can never match.
                devPeriod = tYear + "/" + tMonth;
                int newYear = Convert.ToInt32(tYear);
                int newMonth = Convert.ToInt32(tMonth);
                newMonth--;
                // This handles the year rollover. tYear 2024 with tMonth 1 gives newMonth 0, which
                // becomes 2023 and month 12, so the previous period is "2023/12".
                if (newMonth == 0)
                {
                    newYear--;
                    newMonth = 12;
                }
                // The previous month is padded to two digits so it matches the 日期 prefix. For
                // example, 3 becomes "03" and 11 stays "11".
                string tempM = newMonth > 9 ? newMonth.ToString() : "0" + newMonth.ToString();
                lastSql = "AND SUBSTR(日期,1,7)='" + newYear.ToString() + "/" + tempM + "'";
            }

            string[] String_device = allDevice.Split('^');
            int count = String_device.Length;
            // 初始化返回值
            string[] titles = new string[TitleArr.Length];
            // Rows follow request order, so row i belongs to device entry i. A device whose query
            // fails keeps a null row in the output.
            string[][] callBackArr = new string[count][];
            // 加载所有变频器参数值
            for (int i = 0; i < TitleArr.Length; i++)
            {
                titles[i] = TitleArr[i];
            }
            for (int i = 0; i < count; i++)
            {
                // The split sits outside the try, so an entry without ':' (including an empty
                // allDevice) ends the request with an exception instead of a "msg" entry.
                string strDevName = String_device[i].Split(':')[0];
                string strInverName = String_device[i].Split(':')[1];
                // The device names go in as parameters. Only the period clause differs between the
                // current query and the previous one.
                string tempSql = " WHERE 设备名称=@devName AND 变频器名称=@inverName ";
                curSql = beginSql + tempSql + devSql;
                sqlStr = beginSql + tempSql + lastSql;

                // 存储上一周期的数值
                string[] lastMonData = new string[4];

                try
                {
                    // The previous period is read first because each current value is compared
                    // with it when the trend mark is chosen.
                    conn.Open();
                    MySqlDataAdapter lMSAdapter = new MySqlDataAdapter(sqlStr, conn);
                    lMSAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    lMSAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    DataSet lMSSet = new DataSet();
                    lMSAdapter.Fill(lMSSet);
                    conn.Close();

                    int col = lMSSet.Tables[0].Columns.Count;
                    int row = lMSSet.Tables[0].Rows.Count;

                    // 加载上个月的参数
                    if (row <= 0)
                    {
                        // This "no Data" goes in the answer's "msg". AVG with no WHERE grouping
                        // always returns one row, so this branch is seldom reached.
                        str.Append("no Data");
                    }
                    else
                    {
                        // This loop always runs four times, once per AVG column. A NULL average
                        // becomes "" after ToString and is stored as "-", which later means "no
                        // previous value".
                        for (int j = 0; j < 4; j++)
                        {
                            if (lMSSet.Tables[0].Rows[0][j].ToString() == "")
                            {
                                lastMonData[j] = "-";
                            }
                            else
                            {
                                lastMonData[j] = lMSSet.Tables[0].Rows[0][j].ToString();
                            }
                        }
                    }

                    conn.Open();
                    MySqlDataAdapter curMSAdapter = new MySqlDataAdapter(curSql, conn);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet curMSSet = new DataSet();
                    curMSAdapter.Fill(curMSSet);
                    conn.Close();

                    col = curMSSet.Tables[0].Columns.Count;
                    row = curMSSet.Tables[0].Rows.Count;

                    // 加载本月和上个月的参数
                    if (row <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        // A device row is allocated only after the current-period query succeeds,
                        // so a failure earlier in the try leaves this row null.
                        callBackArr[i] = new string[TitleArr.Length];
                        // 填充序号
                        callBackArr[i][0] = (i + 1).ToString();
                        // 填充变频器名称
                        callBackArr[i][1] = String_device[i];
                        // 填充OHI数值与涨跌图标
                        for (int j = 0; j < col; j++)
                        {
                            // Each cell has the form mark^percent. "-^-" means no current data,
                            // and loadSuggestions later splits on '^' and reads the part after it.
                            if (curMSSet.Tables[0].Rows[0][j].ToString() == "")
                            {
                                callBackArr[i][j + 2] = "-^-";
                            }
                            else
                            {
                                double curNUM = Convert.ToDouble(curMSSet.Tables[0].Rows[0][j].ToString());
                                // The average is turned into a whole percent. Math.Round rounds
                                // halves to even by default, so 0.8765 becomes 88, while 0.125
                                // gives 12.5, which rounds to 12.
                                double RoundNUM = curNUM * 100;
                                RoundNUM = Math.Round(RoundNUM, 0);
                                if (lastMonData[j] == "-")
                                {
                                    // When the previous average is missing the mark is "-", but
                                    // the current percent is still shown, for example "-^88%".
                                    callBackArr[i][j + 2] = "-^" + RoundNUM.ToString() + "%";
                                }
                                else
                                {
                                    double lastNUM = Convert.ToDouble(lastMonData[j]);
                                    // The comparison uses the unrounded averages. A previous value
                                    // of 0.874 and a current value of 0.876 both display as 88%,
                                    // yet the cell gets "d" because the previous one is smaller.
                                    // Equal values get "u".
                                    if (lastNUM >= curNUM)
                                    {
                                        callBackArr[i][j + 2] = "u^" + RoundNUM.ToString() + "%";
                                    }
                                    else
                                    {
                                        callBackArr[i][j + 2] = "d^" + RoundNUM.ToString() + "%";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // 发生错误时，将异常消息返回
                    string Match = ex.Message;
                    str.Append(Match);
                    // The connection is closed here so that the next device's conn.Open does not
                    // fail on a connection left open when Fill threw.
                    conn.Close();
                }
            }

            // 将集合返回给视图或者网页
            Dictionary<string, object> AddList = new Dictionary<string, object>();
            AddList.Add("titles", titles);
            AddList.Add("rows", callBackArr);
            // Messages of devices whose query failed or found nothing go in "msg", not ahead of the JSON.
            AddList.Add("msg", str.ToString());
            // The builder that gathered the messages is cleared and reused to hold the final JSON.
            // The messages are already stored in the dictionary as a separate string.
            str.Clear().Append(JsonSerializer.Serialize(AddList, options: null));

            // 转字符串返回
            return str.ToString();
        }
        /// <summary>
        /// Same as loadStatusOverview, but takes its inputs as arguments so loadSuggestions can
        /// reuse the JSON. Any text such as "no Data" or an exception message goes in its "msg".
        /// </summary>
        private string loadStatusOverviewInt(string tYear, string tMonth, string allDevice, int sysLan) 
        {
            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            // This repeats loadStatusOverview, but its inputs come from the arguments instead of
            // the form. Any change to the period or row format has to be made in both methods, or
            // loadSuggestions will read a different layout from the one the page sees.
            MySqlConnection conn = new MySqlConnection(Connectstring);

            // 设定驱动器参数表表头
            string[] TitleArr;
            // 数据中文表/英文表 选择 
            if (sysLan == 0)
            {
                TitleArr = new string[] { "序号", "变频器", "综合健康度指标", "利用率指标", "运行质量", "运行性能" };
            }
            else
            {
                TitleArr = new string[] { "NO.", "Inverter", "Comprehensive Health Indicators", "Utilization", "Operation Quality", "Operational Performance" };
            }

            string beginSql = "SELECT AVG(data54), AVG(data55), AVG(data56), AVG(data57) FROM datarecord";

            string devSql = "";
            string devPeriod = "";
            string curSql = "";
            string lastSql = "";
            string sqlStr = "";

            // The period logic is the same as in loadStatusOverview. tMonth "0" compares the year
            // prefix, and any other value compares "yyyy/MM" with a rollover from January to
            // December of the year before.
            if (tMonth == "0")
            {
                // 如果是年合计
                devSql = "AND SUBSTR(日期,1,4)=@period";
                devPeriod = tYear;
                int lastYear = Convert.ToInt32(tYear);
                lastYear--;
                lastSql = "AND SUBSTR(日期,1,4)='" + lastYear.ToString() + "'";
            }
            else
            {
                // 如果是月合计
                devSql = "AND SUBSTR(日期,1,7)=@period";
                devPeriod = tYear + "/" + tMonth;
                int newYear = Convert.ToInt32(tYear);
                int newMonth = Convert.ToInt32(tMonth);
                newMonth--;
                // For example, tYear "2024" with tMonth "01" gives the current period "2024/01"
                // and the previous period "2023/12".
                if (newMonth == 0)
                {
                    newYear--;
                    newMonth = 12;
                }
                string tempM = newMonth > 9 ? newMonth.ToString() : "0" + newMonth.ToString();
                lastSql = "AND SUBSTR(日期,1,7)='" + newYear.ToString() + "/" + tempM + "'";
            }

            string[] String_device = allDevice.Split('^');
            int count = String_device.Length;
            // 初始化返回值
            string[] titles = new string[TitleArr.Length];
            string[][] callBackArr = new string[count][];
            // 加载所有变频器参数值
            for (int i = 0; i < TitleArr.Length; i++)
            {
                titles[i] = TitleArr[i];
            }
            // Each device gets two queries, previous period and then current period. Each query
            // reopens the shared connection and closes it after Fill.
            for (int i = 0; i < count; i++)
            {
                string strDevName = String_device[i].Split(':')[0];
                string strInverName = String_device[i].Split(':')[1];
                string tempSql = " WHERE 设备名称=@devName AND 变频器名称=@inverName ";
                curSql = beginSql + tempSql + devSql;
                sqlStr = beginSql + tempSql + lastSql;

                // 存储上一周期的数值
                string[] lastMonData = new string[4];

                try
                {
                    conn.Open();
                    MySqlDataAdapter lMSAdapter = new MySqlDataAdapter(sqlStr, conn);
                    lMSAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    lMSAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    DataSet lMSSet = new DataSet();
                    lMSAdapter.Fill(lMSSet);
                    conn.Close();

                    int col = lMSSet.Tables[0].Columns.Count;
                    int row = lMSSet.Tables[0].Rows.Count;

                    // 加载上个月的参数
                    if (row <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            if (lMSSet.Tables[0].Rows[0][j].ToString() == "")
                            {
                                lastMonData[j] = "-";
                            }
                            else
                            {
                                lastMonData[j] = lMSSet.Tables[0].Rows[0][j].ToString();
                            }
                        }
                    }

                    conn.Open();
                    MySqlDataAdapter curMSAdapter = new MySqlDataAdapter(curSql, conn);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    curMSAdapter.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet curMSSet = new DataSet();
                    curMSAdapter.Fill(curMSSet);
                    conn.Close();

                    col = curMSSet.Tables[0].Columns.Count;
                    row = curMSSet.Tables[0].Rows.Count;

                    // 加载本月和上个月的参数
                    if (row <= 0)
                    {
                        str.Append("no Data");
                    }
                    else
                    {
                        // loadSuggestions reads cell 1 and cells 2 to 5 of this row. A row left
                        // null here (query error) has no cells for it to read.
                        callBackArr[i] = new string[TitleArr.Length];
                        // 填充序号
                        callBackArr[i][0] = (i + 1).ToString();
                        // 填充变频器名称
                        callBackArr[i][1] = String_device[i];
                        // 填充OHI数值与涨跌图标
                        for (int j = 0; j < col; j++)
                        {
                            if (curMSSet.Tables[0].Rows[0][j].ToString() == "")
                            {
                                callBackArr[i][j + 2] = "-^-";
                            }
                            else
                            {
                                double curNUM = Convert.ToDouble(curMSSet.Tables[0].Rows[0][j].ToString());
                                double RoundNUM = curNUM * 100;
                                RoundNUM = Math.Round(RoundNUM, 0);
                                // This writes "-^NN%" when the previous period had no average.
                                // loadSuggestions only parses the text after '^', so the mark
                                // itself does not affect the advice.
                                if (lastMonData[j] == "-")
                                {
                                    callBackArr[i][j + 2] = "-^" + RoundNUM.ToString() + "%";
                                }
                                else
                                {
                                    double lastNUM = Convert.ToDouble(lastMonData[j]);
                                    if (lastNUM >= curNUM)
                                    {
                                        callBackArr[i][j + 2] = "u^" + RoundNUM.ToString() + "%";
                                    }
                                    else
                                    {
                                        callBackArr[i][j + 2] = "d^" + RoundNUM.ToString() + "%";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // 发生错误时，将异常消息返回
                    string Match = ex.Message;
                    str.Append(Match);
                    // The connection is closed so the next iteration can open it again. The
                    // message goes into "msg", and the loop moves on to the next device.
                    conn.Close();
                }
            }

            // 将集合返回给视图或者网页
            Dictionary<string, object> AddList = new Dictionary<string, object>();
            AddList.Add("titles", titles);
            AddList.Add("rows", callBackArr);
            AddList.Add("msg", str.ToString());
            // The JSON keys match the kpiStatus properties, so loadSuggestions can deserialize it
            // directly.
            str.Clear().Append(JsonSerializer.Serialize(AddList, options: null));

            // 转字符串返回
            return str.ToString();
        }

        [HttpPost]
        public string loadSuggestions()
        {
            // 加载system语言选择
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string tYear = HttpContext.Request.Form["tYear"].ToString();
            string tMonth = HttpContext.Request.Form["tMonth"].ToString();
            string allDevice = HttpContext.Request.Form["allDevice"].ToString();

            // 分开有效设备的设备名和变频器名
            string[] String_device = allDevice.Split('^');
            // 有效设备数量
            int count = String_device.Length;
            // 设定此次访问的指标成绩
            string[][] KPI_Status = new string[count][];
            // 设定表头与建议前缀
            string[] TitleArr, TextArr;
            // 数据中文表/英文表 选择
            string tableName;
            // The language picks both the advice table and the text, so the grade words from
            // getTextIndex must match the 指标结果 values stored in that table.
            if (sysLan == 0)
            {
                tableName = "ohisolution";
                TitleArr = new string[] { "序号", "变频器", "维护建议" };
                // The four prefixes are in the same order as the four indicator cells, so
                // TextArr[j] labels cell j+2 and the lookup key KPI_{j+1}.
                TextArr = new string[] { "总的建议：", "利用率建议：", "运行质量建议：", "运行性能建议：" };
            }
            else
            {
                tableName = "ohisolution_en";
                TitleArr = new string[] { "NO.", "Inverter", "Maintenance Recommendations" };
                TextArr = new string[] { "Overall Suggestiones:", "Suggestions on Utilization:", "Suggestions on Quality:", "Suggestions on Performance:" };
            }

            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(Connectstring);


            // 加载OHI指标数据
            string kpiSqlStr = loadStatusOverviewInt(tYear, tMonth, allDevice, sysLan);
            kpiStatus statusKPI = JsonSerializer.Deserialize<kpiStatus>(kpiSqlStr);
            string[][] rowsKPI = statusKPI.rows;

            // 加载建议表
            for (int i = 0; i < rowsKPI.Length; i++)
            {
                KPI_Status[i] = new string[3];
                KPI_Status[i][0] = (i + 1).ToString();
                KPI_Status[i][1] = rowsKPI[i][1];
                StringBuilder strTemp = new StringBuilder();

                for (int j = 0; j < 4; j++)
                {
                    strTemp.Append(TextArr[j]);
                    string strFormat = rowsKPI[i][j+2];
                    // The percentage is taken from the cell. "u^88%" splits to "88%", the trailing
                    // '%' is removed to give "88", and TryParse yields 88. A "-^-" cell gives "-",
                    // which becomes "" after the trim.
                    string strIndex = strFormat.Split('^')[1];
                    // 去掉末尾的百分号
                    strIndex = strIndex.Substring(0,strIndex.Length-1);
                    // 转换KPI_int
                    int rstInt = new Int32();
                    bool result = Int32.TryParse(strIndex, out rstInt);
                    // 如果这个KPI指标当月没有，则继续
                    if (result == false)
                    {
                        strTemp.Append("-<br>");
                    }
                    else
                    {
                        // 根据数值获得结果，到数据库里进行访问
                        string strText = getTextIndex(rstInt, sysLan);
                        // The query selects advice by indicator key and grade. For j = 1 and a
                        // grade of 良 it reads the row where 指标序号 is KPI_2 and 指标结果 is 良, and only
                        // the first returned row is used.
                        string kpiText = String.Format("SELECT 解决措施 FROM {0} WHERE 指标序号='KPI_{1}' AND 指标结果='{2}'", tableName, j + 1, strText);
                     

                        try
                        {
                            conn.Open();
                            MySqlDataAdapter dapter = new MySqlDataAdapter(kpiText, conn);
                            DataSet ds = new DataSet();
                            dapter.Fill(ds);
                            conn.Close();

                            int col = ds.Tables[0].Columns.Count;
                            int row = ds.Tables[0].Rows.Count;

                            // 如果有建议，添加；如果没有，显示横线
                            if (row <= 0)
                            {
                                // A missing advice row appends "-" with no <br>, so the next
                                // prefix continues on the same line.
                                strTemp.Append("-");
                            }
                            else
                            {
                                strTemp.Append(ds.Tables[0].Rows[0][0].ToString());
                                // The fourth indicator gets no trailing <br>, so the joined text
                                // does not end in an empty line.
                                if (j != 3)
                                {
                                    strTemp.Append("<br>");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // 发生错误时，将异常消息返回
                            string Match = ex.Message;
                            // Exception text goes to the answer's "msg", while this device's
                            // suggestion text continues.
                            str.Append(Match);
                            conn.Close();
                        }
                    }
                }

                // The four labelled suggestions are stored as one HTML fragment separated by <br>,
                // ready to be placed straight into a table cell.
                KPI_Status[i][2] = strTemp.ToString();
            }

            // 将集合返回给视图或者网页
            Dictionary<string, object> AddList = new Dictionary<string, object>();
            AddList.Add("titles", TitleArr);
            AddList.Add("rows", KPI_Status);
            AddList.Add("msg", str.ToString());
            str.Clear().Append(JsonSerializer.Serialize(AddList, options: null));

            // 转字符串返回
            return str.ToString();
        }
        [HttpPost]
        public string loadKPIInfo()
        {
            // 加载system语言选择
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string tYear = HttpContext.Request.Form["tYear"].ToString();
            string tMonth = HttpContext.Request.Form["tMonth"].ToString();
            string allDevice = HttpContext.Request.Form["allDevice"].ToString();

            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(Connectstring);

            // 设定表头，中文/英文选择
            string[] TitleArr;
            if (sysLan == 0)
            {
                // Nine titles match the nine cells allocated for each device below. Cells 2 and 3
                // are fault figures, 4 to 6 are sums, and 7 and 8 are the latest maintenance
                // values.
                TitleArr = new string[] { "序号", "变频器", "故障总数", "故障停机时间(min)", "能源消耗(kWh)", "CO2排放(t)", "节能潜力(t)", "电机剩余维护时间(h)", "风机剩余维护时间(h)" };
            }
            else
            {
                TitleArr = new string[] { "NO.", "Inverter", "Fault Counts", "Down Time(min)", "Power Consumption (kWh)", "CO2 Emission (kg)", "Saving Potential (kg)", "Remaining Maintenance Time: Motor (h)", "Remaining Maintenance Time: Fan (h)" };
            }

            // In faultrecord the code treats data1 as the fault code used for grouping and data7
            // as a number added up as downtime.
            string SqlFault = "SELECT data1, data7 FROM faultrecord";
            // The three sums fill cells 4, 5 and 6 in this order. SUM over no matching rows
            // returns one row of NULLs, which setRound turns into "-".
            string SqlData0 = "SELECT SUM(data75), SUM(data79), SUM(data81) FROM datarecord";
            // data60 fills cell 7 (motor time) and data59 fills cell 8 (fan time). Only the newest
            // row in the period is read.
            string SqlData1 = "SELECT data60, data59 FROM datarecord";

            string devSql = "";
            string devPeriod = "";
            string sqlStr = "";
            if (tMonth == "0")
            {
                devSql = "AND SUBSTR(日期,1,4)=@period";
                devPeriod = tYear;
            }
            else
            {
                devSql = "AND SUBSTR(日期,1,7)=@period";
                devPeriod = tYear + "/" + tMonth;
            }
            // Sorting by descending Id with LIMIT 1 keeps the row with the highest Id in the
            // period, which is taken as the latest reading.
            string timeDesc = devSql + " ORDER BY Id DESC LIMIT 1";

            string[] String_device = allDevice.Split('^');
            int count = String_device.Length;
            string[][] callBackArr = new string[count][];



            for (int i = 0; i < count; i++)
            {
                string strDevName = String_device[i].Split(':')[0];
                string strInverName = String_device[i].Split(':')[1];
                string tempSql;
                tempSql = " WHERE 设备名称=@devName AND 变频器名称=@inverName ";
                // The row is allocated before the try, so after an error the number and device
                // cells are already set, and any later cells that were not reached stay null.
                callBackArr[i] = new string[9];
                callBackArr[i][0] = (i + 1).ToString();
                callBackArr[i][1] = String_device[i];
                sqlStr = SqlFault + tempSql + devSql;
                try
                {
                    conn.Open();
                    MySqlDataAdapter FaultAdapter = new MySqlDataAdapter(sqlStr, conn);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet FaultSet = new DataSet();
                    FaultAdapter.Fill(FaultSet);
                    conn.Close();

                    int col = FaultSet.Tables[0].Columns.Count;
                    int row = FaultSet.Tables[0].Rows.Count;

                    string[] farray;
                    string[,] sarray;

                    // 出故障了么？
                    if (row == 0)
                    {
                        // With no fault rows both the fault count and the downtime show "-", not
                        // 0.
                        callBackArr[i][2] = "-";
                        callBackArr[i][3] = "-";
                    }
                    else
                    {                       
                        // 计算停机时间
                        farray = new string[row];
                        for (int j = 0; j < row; j++)
                        {
                            farray[j] = FaultSet.Tables[0].Rows[j][0].ToString();
                        }
                        // The codes are deduplicated so each fault code is counted once. Per-code
                        // counts and downtime are then gathered by scanning every row again.
                        string[] newArray = farray.Distinct().ToArray();
                        int time2list = newArray.Length;
                        sarray = new string[time2list, 3];
                        for (int j = 0; j < time2list; j++)
                        {
                            int num = 0;
                            double downtime = 0;
                            // Example: codes F1, F2, F1 with data7 values 3.5, 2 and 1.25 give F1
                            // a count of 2 and 4.75 min, and F2 a count of 1 and 2 min. A data7
                            // value that double.Parse cannot read throws and is reported in "msg".
                            for (int l = 0; l < row; l++)
                            {
                                if (FaultSet.Tables[0].Rows[l][0].ToString() == newArray[j])
                                {
                                    num++;
                                    double tempnum = double.Parse(FaultSet.Tables[0].Rows[l][1].ToString());
                                    downtime = downtime + tempnum;
                                }
                            }
                            sarray[j, 0] = num.ToString();
                            sarray[j, 1] = (Math.Round(downtime, 2)).ToString();
                            sarray[j, 2] = newArray[j];
                        }

                        // 加和
                        int time_fault = 0;
                        double time_down = 0;
                        // The per-code figures are added back up. The count total always equals
                        // the number of fault rows (3 in the example above), and the downtime
                        // total is 6.75, rounded again to two decimals.
                        for (int j = 0; j < time2list; j++)
                        {
                            time_fault = time_fault + Convert.ToInt32(sarray[j, 0]);
                            time_down = time_down + Convert.ToDouble(sarray[j, 1]);
                        }

                        // 参入返回列表
                        callBackArr[i][2] = time_fault.ToString();
                        callBackArr[i][3] = (Math.Round(time_down, 2)).ToString();

                    }


                    sqlStr = SqlData0 + tempSql + devSql;
                    conn.Open();
                    MySqlDataAdapter dataAdapter0 = new MySqlDataAdapter(sqlStr, conn);
                    dataAdapter0.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    dataAdapter0.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    dataAdapter0.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet dataSet0 = new DataSet();
                    dataAdapter0.Fill(dataSet0);
                    conn.Close();

                    col = dataSet0.Tables[0].Columns.Count;
                    row = dataSet0.Tables[0].Rows.Count;

                    if (row == 0)
                    {
                        callBackArr[i][4] = "-";
                        callBackArr[i][5] = "-";
                        callBackArr[i][6] = "-";
                    }
                    else
                    {
                        // 计算能耗
                        callBackArr[i][4] = setRound(dataSet0.Tables[0].Rows[0][0].ToString());
                        // setRound rounds each sum to two decimals and shows "-" when it is NULL
                        // or not a number.
                        callBackArr[i][5] = setRound(dataSet0.Tables[0].Rows[0][1].ToString());
                        callBackArr[i][6] = setRound(dataSet0.Tables[0].Rows[0][2].ToString());
                    }

                    // The newest-row suffix is appended after the device filter, so the period
                    // clause and the ordering both apply to this query.
                    sqlStr = SqlData1 + tempSql + timeDesc;
                    conn.Open();
                    MySqlDataAdapter dataAdapter1 = new MySqlDataAdapter(sqlStr, conn);
                    dataAdapter1.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    dataAdapter1.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    dataAdapter1.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet dataSet1 = new DataSet();
                    dataAdapter1.Fill(dataSet1);
                    conn.Close();

                    col = dataSet1.Tables[0].Columns.Count;
                    row = dataSet1.Tables[0].Rows.Count;

                    // 取本周期最后一条剩余维护时间
                    if (row == 0)
                    {
                        callBackArr[i][7] = "-";
                        callBackArr[i][8] = "-";
                    }
                    else
                    {
                        // 检查这个数据是否为空
                        callBackArr[i][7] = setNull(dataSet1.Tables[0].Rows[0][0].ToString());
                        // setNull keeps a stored value unchanged and shows "-" only when the
                        // column is empty or NULL.
                        callBackArr[i][8] = setNull(dataSet1.Tables[0].Rows[0][1].ToString());
                    }

                }
                catch (Exception ex)
                {
                    // 发生错误时，将异常消息返回
                    string Match = ex.Message;
                    str.Append(Match);
                    conn.Close();
                }
            }

            // 将集合返回给视图或者网页
            Dictionary<string, object> AddList = new Dictionary<string, object>();
            AddList.Add("titles", TitleArr);
            AddList.Add("rows", callBackArr);
            AddList.Add("msg", str.ToString());
            str.Clear().Append(JsonSerializer.Serialize(AddList, options: null));

            // 转字符串返回
            return str.ToString();
        }
        [HttpPost]
        public string loadTop2Faults()
        {
            // 加载system语言选择
            int sysLan = Convert.ToInt32(HttpContext.Request.Form["sysLan"]);
            string tYear = HttpContext.Request.Form["tYear"].ToString();
            string tMonth = HttpContext.Request.Form["tMonth"].ToString();
            string allDevice = HttpContext.Request.Form["allDevice"].ToString();

            // 拼接返回值
            StringBuilder str = new StringBuilder();

            // 设定驱动器参数表表头
            string[] TitleArr;
            // 数据中文表/英文表 选择
            string tableName;
            if (sysLan == 0)
            {
                tableName = "faultsolution";
                // Seven titles match the seven cells of each output row. Cells 4 to 6 come from
                // the advice table chosen by language.
                TitleArr = new string[] { "序号", "变频器", "故障代码", "停机时间(min)", "故障原因", "处理措施及建议", "备件" };
            }
            else
            {
                tableName = "faultsolution_en";
                TitleArr = new string[] { "NO.", "Inverter", "Fault Code", "Down Time (min)", "Fault Cause", "Solutions and Suggestions", "Spare Parts" };
            }

            // 打开数据库连接
            string Connectstring = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(Connectstring);
            string SqlData10 = "SELECT data1, data7 FROM faultrecord";
            // The advice table follows sysLan, and the same three columns are read for both fault
            // codes.
            string SqlData11 = "SELECT 故障报警原因, 故障报警解决措施, 备件建议 FROM " + tableName;

            string devSql = "";
            string devPeriod = "";
            string sqlStr = "";
            if (tMonth == "0")
            {
                devSql = "AND SUBSTR(日期,1,4)=@period";
                devPeriod = tYear;
            }
            else
            {
                devSql = "AND SUBSTR(日期,1,7)=@period";
                devPeriod = tYear + "/" + tMonth;
            }
            // Unlike loadKPIInfo, this suffix has no period clause and sorts ascending, so the
            // advice row with the lowest Id for a fault code wins.
            string timeDesc = "ORDER BY Id LIMIT 1";

            string[] String_device = allDevice.Split('^');
            int count = String_device.Length;
            // Each device takes two consecutive rows. Row 2i holds the code with the most
            // downtime, and row 2i+1 holds the runner-up.
            string[][] callBackArr = new string[count * 2][];



            for (int i = 0; i < count; i++)
            {
                string strDevName = String_device[i].Split(':')[0];
                string strInverName = String_device[i].Split(':')[1];
                string tempSql;
                tempSql = " WHERE 设备名称=@devName AND 变频器名称=@inverName ";
                callBackArr[i * 2] = new string[7];
                callBackArr[i * 2 + 1] = new string[7];
                callBackArr[i * 2][0] = (i + 1).ToString();
                callBackArr[i * 2][1] = String_device[i];
                // The second row has an empty number and device name, so in the table it reads as
                // a continuation of the row above.
                callBackArr[i * 2 + 1][0] = "";
                callBackArr[i * 2 + 1][1] = "";
                sqlStr = SqlData10 + tempSql + devSql;
                try
                {
                    conn.Open();
                    MySqlDataAdapter FaultAdapter = new MySqlDataAdapter(sqlStr, conn);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@devName", strDevName);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@inverName", strInverName);
                    FaultAdapter.SelectCommand.Parameters.AddWithValue("@period", devPeriod);
                    DataSet FaultSet = new DataSet();
                    FaultAdapter.Fill(FaultSet);
                    conn.Close();

                    int col = FaultSet.Tables[0].Columns.Count;
                    int row = FaultSet.Tables[0].Rows.Count;

                    string[] farray;
                    string[,] sarray;

                    // 出故障了么？
                    if (row == 0)
                    {
                        // With no faults both code cells become "-". The advice lookups below then
                        // search for the code "-" and normally find nothing.
                        callBackArr[i * 2][2] = "-";
                        callBackArr[i * 2][3] = "-";
                        callBackArr[i * 2 + 1][2] = "-";
                        callBackArr[i * 2 + 1][3] = "-";
                    }
                    else
                    {
                        // 计算故障次数和停机时间
                        farray = new string[row];
                        for (int j = 0; j < row; j++)
                        {
                            farray[j] = FaultSet.Tables[0].Rows[j][0].ToString();
                        }
                        string[] newArray = farray.Distinct().ToArray();
                        int time2list = newArray.Length;
                        sarray = new string[time2list, 3];

                        // 计算每个故障出现的次数与持续时间
                        for (int j = 0; j < time2list; j++)
                        {
                            int num = 0;
                            double downtime = 0;
                            for (int l = 0; l < row; l++)
                            {
                                if (FaultSet.Tables[0].Rows[l][0].ToString() == newArray[j])
                                {
                                    num++;
                                    double tempnum = double.Parse(FaultSet.Tables[0].Rows[l][1].ToString());
                                    downtime = downtime + tempnum;
                                }
                            }
                            // 返回2维数组
                            sarray[j, 0] = num.ToString();
                            sarray[j, 1] = (Math.Round(downtime, 2)).ToString();
                            sarray[j, 2] = newArray[j];
                        }

                        // 找到前两个故障，并参入返回列表
                        string top1 = "";
                        string top2 = "";
                        double top1_num = 0;
                        double top2_num = 0;

                        // Only downtime strictly above 0 can become top1. If every code totals 0,
                        // top1 stays "" and top1_num stays 0, and the first code among equal
                        // maxima wins.
                        for (int j = 0; j < time2list; j++)
                        {
                            if (Convert.ToDouble(sarray[j, 1]) > top1_num)
                            {
                                top1 = sarray[j, 2];
                                top1_num = Convert.ToDouble(sarray[j, 1]);
                            }
                        }
                        // top2 is the largest downtime strictly below top1. With A=5, B=5 and C=3,
                        // top1 is A and top2 is C, because B is not below 5. When no value
                        // qualifies, top2 stays "" with 0.
                        for (int j = 0; j < time2list; j++)
                        {
                            double downTime = Convert.ToDouble(sarray[j, 1]);
                            if (downTime > top2_num && downTime < top1_num)
                            {
                                top2 = sarray[j, 2];
                                top2_num = downTime;
                            }
                        }
                        callBackArr[i * 2][2] = top1;
                        // The downtime is shown as the rounded per-code total. A code with no
                        // runner-up shows "" and "0" in the second row.
                        callBackArr[i * 2][3] = top1_num.ToString();
                        callBackArr[i * 2 + 1][2] = top2;
                        callBackArr[i * 2 + 1][3] = top2_num.ToString();

                    }

                    // Advice for the top code is read by an exact match on 故障报警代码. The suffix
                    // needs no leading space because subSql already ends with one.
                    string subSql = " WHERE 故障报警代码=@faultCode ";
                    sqlStr = SqlData11 + subSql + timeDesc;
                    conn.Open();
                    MySqlDataAdapter dataAdapter0 = new MySqlDataAdapter(sqlStr, conn);
                    // The code is bound from cell 2 of the device's first row. That cell holds ""
                    // when no code had downtime above 0, and "-" when there were no faults.
                    dataAdapter0.SelectCommand.Parameters.AddWithValue("@faultCode", callBackArr[i * 2][2]);
                    DataSet dataSet0 = new DataSet();
                    dataAdapter0.Fill(dataSet0);
                    conn.Close();

                    col = dataSet0.Tables[0].Columns.Count;
                    row = dataSet0.Tables[0].Rows.Count;

                    // 计算故障的处理方法
                    if (row == 0)
                    {
                        callBackArr[i * 2][4] = "-";
                        callBackArr[i * 2][5] = "-";
                        callBackArr[i * 2][6] = "-";
                    }
                    else
                    {
                        callBackArr[i * 2][4] = setNull(dataSet0.Tables[0].Rows[0][0].ToString());
                        callBackArr[i * 2][5] = setNull(dataSet0.Tables[0].Rows[0][1].ToString());
                        callBackArr[i * 2][6] = setNull(dataSet0.Tables[0].Rows[0][2].ToString());
                    }

                    string subSql2 = " WHERE 故障报警代码=@faultCode ";
                    sqlStr = SqlData11 + subSql2 + timeDesc;
                    conn.Open();
                    MySqlDataAdapter dataAdapter1 = new MySqlDataAdapter(sqlStr, conn);
                    // The runner-up code drives a second lookup with the same SQL, and its advice
                    // fills cells 4 to 6 of the second row.
                    dataAdapter1.SelectCommand.Parameters.AddWithValue("@faultCode", callBackArr[i * 2 + 1][2]);
                    DataSet dataSet1 = new DataSet();
                    dataAdapter1.Fill(dataSet1);
                    conn.Close();

                    col = dataSet1.Tables[0].Columns.Count;
                    row = dataSet1.Tables[0].Rows.Count;

                    // 计算故障的处理方法
                    if (row == 0)
                    {
                        callBackArr[i * 2 + 1][4] = "-";
                        callBackArr[i * 2 + 1][5] = "-";
                        callBackArr[i * 2 + 1][6] = "-";
                    }
                    else
                    {
                        callBackArr[i * 2 + 1][4] = setNull(dataSet1.Tables[0].Rows[0][0].ToString());
                        callBackArr[i * 2 + 1][5] = setNull(dataSet1.Tables[0].Rows[0][1].ToString());
                        callBackArr[i * 2 + 1][6] = setNull(dataSet1.Tables[0].Rows[0][2].ToString());
                    }
                }
                catch (Exception ex)
                {
                    // 发生错误时，将异常消息返回
                    string Match = ex.Message;
                    str.Append(Match);
                    conn.Close();
                }
            }

            // 将集合返回给视图或者网页
            Dictionary<string, object> AddList = new Dictionary<string, object>();
            AddList.Add("titles", TitleArr);
            AddList.Add("rows", callBackArr);
            AddList.Add("msg", str.ToString());
            str.Clear().Append(JsonSerializer.Serialize(AddList, options: null));

            // 转字符串返回
            return str.ToString();
        }

        /// <summary>
        /// Rounds a numeric string to two decimals. An empty input (NULL from the database) or text
        /// that is not a number gives "-". For example, "1234.5678" becomes "1234.57".
        /// </summary>
        private string setRound(string inp)
        {
            if (inp == "")
            {
                return "-";
            }


            double tempNum;            
            bool result = double.TryParse(inp, out tempNum);
            if (result == true)
            {
                tempNum = Math.Round(tempNum, 2);
                return tempNum.ToString();
            }
            else
            {
                return "-";
            }
        }
        /// <summary>
        /// Maps the empty string (how a DBNull prints) to "-" and returns every other value
        /// unchanged, including "0".
        /// </summary>
        private string setNull(string inp)
        {
            if (inp != "")
            {
                return inp;
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Decodes a year and month from the segment after the first '-' of the serial number. For
        /// example, "AB-T3XXXX" gives "T3", and T is 2025 while 3 is 03, so the result is
        /// "2025/03".
        /// </summary>
        private string calcProductionDate(string orderNO)
        {
            string lastSix;
            string year;
            string month;
            string result;
            // 如果订单号错误，返回'-'
            if (orderNO.Contains('-') == false)
            {
                return "-";
            }
            else
            {
                lastSix = orderNO.Split('-')[1];
            }

            string FV = lastSix.Substring(0, 1);
            string SV = lastSix.Substring(1, 1);

                // Letters that are not listed here, such as I, G, O or Q, give "-" for the year.
                // The month is still decoded separately.
                switch (FV)
                {
                    case "R": year = "2023"; break;
                    case "S": year = "2024"; break;
                    case "T": year = "2025"; break;
                    case "U": year = "2026"; break;
                    case "V": year = "2027"; break;
                    case "W": year = "2028"; break;
                    case "X": year = "2029"; break;
                    case "A": year = "2010"; break;
                    case "B": year = "2011"; break;
                    case "C": year = "2012"; break;
                    case "D": year = "2013"; break;
                    case "E": year = "2014"; break;
                    case "F": year = "2015"; break;
                    case "H": year = "2016"; break;
                    case "J": year = "2017"; break;
                    case "K": year = "2018"; break;
                    case "L": year = "2019"; break;
                    case "M": year = "2020"; break;
                    case "N": year = "2021"; break;
                    case "P": year = "2022"; break;
                    default: year = "-"; break;
                }

                // Digits 1 to 9 give months 01 to 09. Both "0" and the letter "O" give 10, "N"
                // gives 11 and "D" gives 12, and any other character gives "-".
                switch (SV)
                {
                    case "1": month = "01"; break;
                    case "2": month = "02"; break;
                    case "3": month = "03"; break;
                    case "4": month = "04"; break;
                    case "5": month = "05"; break;
                    case "6": month = "06"; break;
                    case "7": month = "07"; break;
                    case "8": month = "08"; break;
                    case "9": month = "09"; break;
                    case "0": month = "10"; break;
                    case "O": month = "10"; break;
                    case "N": month = "11"; break;
                    case "D": month = "12"; break;
                    default: month = "-"; break;
            }

            // Partly unknown values still return the slash form, for example "2025/-" or "-/-".
            // Only a missing '-' returns a bare "-".
            result = year + "/" + month;
            return result;
        }

        /// <summary>
        /// Grades a whole percent into one of four words in the chosen language. The words must
        /// equal the 指标结果 values in the advice table that loadSuggestions queries.
        /// </summary>
        private string getTextIndex(int gDN, int sysLan)
        {
            string returnNum;
            if (sysLan == 0)
            {
                // The thresholds are inclusive lower bounds. 85 and above gives 优/Excellent, 70–84
                // gives 良/Good, 50–69 gives 中/Medium, 0–49 gives 差/Poor, and a negative value
                // gives "-", which no lookup is expected to match.
                if (gDN >= 85)
                {
                    returnNum = "优";
                }
                else if (gDN >= 70)
                {
                    returnNum = "良";
                }
                else if (gDN >= 50)
                {
                    returnNum = "中";
                }
                else if (gDN >= 0)
                {
                    returnNum = "差";
                }
                else
                {
                    returnNum = "-"; ;
                }
            }
            else
            {
                if (gDN >= 85)
                {
                    returnNum = "Excellent";
                }
                else if (gDN >= 70)
                {
                    returnNum = "Good";
                }
                else if (gDN >= 50)
                {
                    returnNum = "Medium";
                }
                else if (gDN >= 0)
                {
                    returnNum = "Poor";
                }
                else
                {
                    returnNum = "-"; ;
                }
            }

            return returnNum;
        }

    }
}
