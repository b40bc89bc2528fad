/*
 * Serves chart and table data about drives from MySQL through HTTP GET actions. Each action splits
 * axisName at ':' into a device name and an inverter name. It picks a table and a column list from
 * taskId or axisType, runs one or more queries over a new connection built from
 * WebConStr.GetConnStr(), and turns the filled DataSet into text. Most actions return rows as
 * ';'-separated fields joined by CRLF, and several put a header row chosen by sysLan in front (0
 * gives Chinese captions, any other value English). readFaultTable returns JSON instead. Failures
 * and empty results come back as plain text, such as "no Data", "Wrong filter" or an exception
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace InverterEdgeV4Core.Controllers
{

    /// <summary>
    /// Routes each public method by its own name under the controller's path. The class has no
    /// fields, so every request works only from its query-string arguments and the database.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]

    public class ChartDataController : Controller
    {
        //只画一个变频器
        [HttpGet]
        public string readRealData0(string axisName, string axisType, int sysLan)
        {
            // Returns up to the latest 1000 samples of one inverter from the current month's
            // real-time table, oldest first. The table suffix comes from currentYearMonth, so only
            // the running month's table is searched.
            string yearMonth = currentYearMonth();
            StringBuilder result = new StringBuilder();
            string deviceName, axiName;
            // axisName must hold "device:inverter": the piece before the first ':' is the device
            // and the second piece is the inverter. A name without ':' makes split[1] throw before
            // the try block, so that exception leaves the action.
            string[] split = axisName.Split(new Char[] { ':' });
            deviceName = split[0];
            axiName = split[1];

            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);


            string sql = "";
            // axisType is matched by substring in the order ALM, SLM, BLM, so a value containing
            // "ALM" takes the first branch even if it also contains another tag. Anything else
            // reads the plain realdata table with its speed and torque columns. The header further
            // down uses the same order of checks, which keeps the captions aligned with the
            // selected columns.
            if (axisType.Contains("ALM"))
            {
                // ORDER BY ID DESC with LIMIT 1000 keeps the newest 1000 rows; the output loop
                // further down reverses them back into ascending order.
                sql = "SELECT Id,日期,时间,网侧频率,实际电流,实际功率,直流母线电压 FROM realdata_alm" + yearMonth + " WHERE 设备名称=@deviceName AND 变频器名称=@axiName ORDER BY ID DESC LIMIT 1000";
            }
            else if (axisType.Contains("SLM"))
            {
                sql = "SELECT Id,日期,时间,网侧频率,实际电流,实际功率,直流母线电压 FROM realdata_slm" + yearMonth + " WHERE 设备名称=@deviceName AND 变频器名称=@axiName ORDER BY ID DESC LIMIT 1000";
            }
            else if (axisType.Contains("BLM"))
            {
                sql = "SELECT Id,日期,时间,控制字,状态字,直流母线电压 FROM realdata_blm" + yearMonth + " WHERE 设备名称=@deviceName AND 变频器名称=@axiName ORDER BY ID DESC LIMIT 1000";
            }
            else
            {
                sql = "SELECT Id,日期,时间,速度给定值,速度实际值,转矩给定,转矩实际值,实际电流,实际功率,直流母线电压,状态 FROM realdata" + yearMonth + " WHERE 设备名称=@deviceName AND 变频器名称=@axiName ORDER BY ID DESC LIMIT 1000";
            }


            try
            {
                con.Open();
                // The device and inverter names are passed as parameters. Only the computed
                // yearMonth is joined into the table name.
                MySqlDataAdapter ad = new MySqlDataAdapter(sql, con);
                ad.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                ad.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                DataSet dataset = new DataSet();
                ad.Fill(dataset);
                // The connection is closed before formatting, since the DataSet already holds
                // every fetched row in memory.
                con.Close();
                // The column count comes from the result set, so each output row has as many
                // fields as the SELECT list: seven for ALM and SLM, six for BLM, and eleven for
                // the default table.
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                // An empty result gives the plain text "no Data" without any header.
                if (Rows <= 0)
                {
                    result.Append("no Data");
                }
                else
                {
                    if (axisType.Contains("ALM"))
                    {
                        // sysLan 0 selects the Chinese captions and any other value the English
                        // ones. Each caption list follows the column order of its matching SELECT.
                        if (sysLan == 0)
                            result.Append("ID;日期;时间;网侧频率(Hz);实际电流(A);实际功率(kW);直流母线电压(V)");
                        else
                            result.Append("ID;Date;Time;Input Frequency(Hz);Motor Current(A);Active Power(kW);DC Link Voltage(V)");
                    }
                    else if (axisType.Contains("SLM"))
                    {
                        if (sysLan == 0)
                            result.Append("ID;日期;时间;网侧频率(Hz);实际电流(A);实际功率(kW);直流母线电压(V)");
                        else
                            result.Append("ID;Date;Time;Input Frequency(Hz);Motor Current(A);Active Power(kW);DC Link Voltage(V)");
                    }
                    else if (axisType.Contains("BLM"))
                    {
                        if (sysLan == 0)
                            result.Append("ID;日期;时间;控制字;状态字;直流母线电压(V)");
                        else
                            result.Append("ID;Date;Time;Control Word;Status Word;DC Link Voltage(V)");
                    }
                    else
                    {
                        if (sysLan == 0)
                            result.Append("ID;日期;时间;速度给定值(rpm);速度实际值(rpm);转矩给定值(Nm);转矩实际值(Nm);实际电流(A);实际功率(kW);直流母线电压(V);变频器状态");
                        else
                            result.Append("ID;Date;Time;Speed Setpoint(rpm);Actual Speed(rpm);Torque Setpoint(Nm);Acutal Torque(Nm);Motor Current(A);Active Power(kW);DC Link Voltage(V);Inverter Status");
                    }

                    // Separates the header from the first data row.
                    result.Append("\r\n");
                    // Walking from the last fetched row to the first undoes the DESC sort. For
                    // example, rows fetched as Ids 50, 49, 48 are written as 48, 49, 50.
                    for (int i = Rows - 1; i >= 0; i--)
                    {
                        for (int j = 0; j < Columns; j++)
                        {
                            // Values are written with ToString, so a NULL field becomes empty text
                            // and numbers and dates use the server's current culture formatting.
                            result.Append(dataset.Tables[0].Rows[i][j].ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        // A line break follows every written row except the last one (index 0), so
                        // the text has no trailing CRLF.
                        if (i != 0)
                        {
                            result.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the exception message is appended after whatever text was already
                // built and is returned as the body, and the connection is disposed.
                string o = e.Message;
                result.Append(o);
                con.Dispose();
            }

            return result.ToString();
        }

        //读取指定两个的数据
        [HttpGet]
        public string readRealData(int taskId, string axisName, string tDay)
        {
            // Returns every sample of one inverter for the single day tDay, in ascending Id order,
            // from an unsuffixed real-time table. taskId picks the table, the columns and a
            // Chinese header: 10 is BLM, 11 the default drive table, 12 ALM and 13 SLM. Any other
            // value returns "no Data" before any database work.
            string opCodeStr;
            string headStr;
            string dbTable;
            switch (taskId)
            {
                case 10:
                    opCodeStr = "SELECT Id,日期,时间,控制字,状态字,直流母线电压 FROM realdata_blm";
                    headStr = "ID;日期;时间;控制字,状态字,直流母线电压\r\n";
                    dbTable = "realdata_blm";
                    break;
                case 11:
                    opCodeStr = "SELECT Id,日期,时间,速度给定值,速度实际值,转矩给定,转矩实际值,实际电流,实际功率,直流母线电压,状态 FROM realdata";
                    headStr = "ID;日期;时间;速度给定值(rpm);速度实际值(rpm);转矩给定值(Nm);转矩实际值(Nm);电流实际值（A);实际功率(kW);直流母线电压(V);变频器状态\r\n";
                    dbTable = "realdata";
                    break;
                case 12:
                    opCodeStr = "SELECT Id,日期,时间,实际功率,实际电流,网侧频率,直流母线电压 FROM realdata_alm";
                    headStr = "Id;日期;时间;有功功率实际值;输入电流实际值;网侧频率;直流母线电压\r\n";
                    dbTable = "realdata_alm";
                    break;
                case 13:
                    opCodeStr = "SELECT Id,日期,时间,实际功率,实际电流,网侧频率,直流母线电压 FROM realdata_slm";
                    headStr = "Id;日期;时间;有功功率实际值;输入电流实际值;进线电压瞬时值;直流母线电压\r\n";
                    dbTable = "realdata_slm";
                    break;
                default:
                    return "no Data";
            }
            StringBuilder result = new StringBuilder();
            string deviceName, axiName;
            // Same "device:inverter" split as in readRealData0. A name without ':' throws here,
            // outside the try block.
            string[] split = axisName.Split(new Char[] { ':' });
            deviceName = split[0];
            axiName = split[1];

            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            //换成读数据条数较小的表，以免read timeout
            string sqlId1 = "SELECT Id FROM " + dbTable + " WHERE 日期=@tDay ORDER BY Id LIMIT 1";


            try
            {
                con.Open();
                // First of three queries: it finds the lowest Id stored for tDay across all
                // devices. tDay is compared as text with 日期, so it must match the stored date text
                // exactly.
                MySqlDataAdapter ad1 = new MySqlDataAdapter(sqlId1, con);
                ad1.SelectCommand.Parameters.AddWithValue("@tDay", tDay);
                DataSet dataset1 = new DataSet();
                ad1.Fill(dataset1);
                con.Close();
                int Rows1 = dataset1.Tables[0].Rows.Count;
                // If the table holds no row for that date at all, the reply is "no Data" and the
                // other two queries are skipped.
                if (Rows1 <= 0)
                {
                    result.Append("no Data");
                }
                else
                {
                    // The Id is converted to int; a value outside the Int32 range throws an
                    // OverflowException, which lands in the catch.
                    int startId = Convert.ToInt32(dataset1.Tables[0].Rows[0][0]);
                    // The second query uses the same date filter to find the highest Id for the
                    // day. Together the two Ids bound the row query below.
                    string sqlId2 = "SELECT Id FROM " + dbTable + " WHERE 日期=@tDay ORDER BY Id DESC LIMIT 1";
                    con.Open();
                    MySqlDataAdapter ad2 = new MySqlDataAdapter(sqlId2, con);
                    ad2.SelectCommand.Parameters.AddWithValue("@tDay", tDay);
                    DataSet dataset2 = new DataSet();
                    ad2.Fill(dataset2);
                    con.Close();
                    int Rows2 = dataset2.Tables[0].Rows.Count;
                    int endId = Convert.ToInt32(dataset2.Tables[0].Rows[0][0]);
                    // startId and endId are ints read from the database and formatted into the
                    // SQL, while the device and inverter names stay as parameters. BETWEEN
                    // includes both ends: a start of 120 and an end of 480 covers Ids 120 through
                    // 480, and the device filter then keeps only this inverter's rows inside that
                    // span.
                    string sql = string.Format("{0} WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND Id BETWEEN {1} AND {2} ORDER BY ID", opCodeStr, startId, endId);

                    con.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, con);
                    // This command gets 600 seconds, since a whole day's Id span can hold many
                    // rows of all devices.
                    adapter.SelectCommand.CommandTimeout = 600;
                    adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                    adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                    DataSet dataset = new DataSet();
                    adapter.Fill(dataset);
                    con.Close();


                    // The header is written even if the span holds no row of this inverter, so
                    // such a day returns just the header line.
                    result.Append(headStr);
                    int Columns = dataset.Tables[0].Columns.Count;
                    int Rows = dataset.Tables[0].Rows.Count;
                    // Rows are already in ascending Id order from the query and are written as
                    // they are: fields split by ';' and rows by CRLF, with none after the last
                    // row.
                    for (int i = 0; i < Rows; i++)
                    {
                        for (int j = 0; j < Columns; j++)
                        {
                            result.Append(dataset.Tables[0].Rows[i][j].ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        if (i != Rows - 1)
                        {
                            result.Append("\r\n");
                        }
                    }
                }


            }
            catch (Exception e)
            {
                // Any failure returns the fixed text "noNewData!" after whatever was already
                // built; the message is kept only in this local variable.
                string c = e.Message; // debug
                con.Dispose();
                result.Append("noNewData!");
            }
            return result.ToString();
        }

        //读取大量数据
        [HttpGet]
        public string readRealBigData(int taskId, string axisName, string YearMonth, string tDay, int openId, int endId, int tHour, int openHour, int endHour, int sysLan, ushort AIDI)
        {
            // Returns one hourly slice of a large Id range. The span from openId to endId is split
            // into seg equal chunks, one per hour from openHour to endHour inclusive, and tHour
            // picks the chunk. seg must be positive and endId must not be below openId, otherwise
            // a short error text is returned.
            int seg = endHour - openHour + 1;
            if (seg <= 0)
            {
                return "Wrong Hour";
            }
            int totalId = endId - openId;
            if (totalId < 0)
            {
                return "Wrong Ids";
            }
            // YearMonth is joined into the table name, so it may contain only digits and '_'. A
            // null or empty value passes the check and adds nothing, which selects the unsuffixed
            // table.
            if (YearMonth != null && !YearMonth.All(ch => char.IsDigit(ch) || ch == '_'))
            {
                return "no Data";
            }

            // The chunk size is rounded up so that seg chunks cover the whole span. Example:
            // openId 1000, endId 1999, openHour 8, endHour 11 and tHour 9 give seg 4, totalId 999,
            // tempD 249.75, tempI 250, startI 1250 and endI 1500.
            double tempD = (Convert.ToDouble(totalId) / Convert.ToDouble(seg));
            int tempI = Convert.ToInt32(Math.Ceiling(tempD));
            int startI = openId + tempI * (tHour - openHour);
            // endI lies one chunk past startI, and BETWEEN is inclusive, so neighbouring hours
            // share their boundary Id.
            int endI = startI + tempI;

            string headStr;
            string opCodeStr;
            ArrayList idx = new ArrayList();
            StringBuilder pStr = new StringBuilder();
            StringBuilder pStr0 = new StringBuilder();

            // AIDI is a 16-bit mask of user-defined channels: bit i selects column data(i+1), and
            // its caption is read from query parameter para(i+1). Example: AIDI 5 (bits 0 and 2)
            // gives the columns "data1,data3" and the captions of para1 and para3 joined by ';'.
            if (AIDI > 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    if ((AIDI & (1 << i)) > 0)
                    {
                        idx.Add(i + 1);
                    }
                }
                for (int i = 0; i < idx.Count; i++)
                {
                    pStr0.Append("data").Append(idx[i].ToString());
                    // Captions are read straight from the request query and go only into the
                    // header text, never into the SQL. A missing para value adds empty text.
                    pStr.Append(this.HttpContext.Request.Query["para" + idx[i].ToString()]);
                    if (i != idx.Count - 1)
                    {
                        pStr0.Append(',');
                        pStr.Append(';');
                    }
                }
            }
            else
            {
                // With no mask bit set, the custom task 21 has no columns to select, so it stops
                // here. The other tasks ignore AIDI.
                if (taskId == 21) { return "no Data"; }  //自定义波形必须有参数
            }

            // taskId picks the table family and the header, and YearMonth is appended to every
            // table name. Tasks 10 to 13 read realdata_blm, realdata, realdata_alm or realdata_slm
            // plus that suffix. The English headers use short symbols rather than the longer
            // Chinese captions.
            switch (taskId)
            {
                case 10:
                    opCodeStr = "SELECT Id,日期,时间,控制字,状态字,直流母线电压 FROM realdata_blm" + YearMonth;
                    if (sysLan == 0)
                        headStr = "ID;日期;时间;控制字,状态字,直流母线电压\r\n";
                    else
                        headStr = "ID;Date;Time;STW,ZSW,Vdc\r\n";
                    break;
                case 11:
                    opCodeStr = "SELECT Id,日期,时间,速度给定值,速度实际值,转矩给定,转矩实际值,实际电流,实际功率,直流母线电压,状态 FROM realdata" + YearMonth;
                    if (sysLan == 0)
                        headStr = "ID;日期;时间;速度给定值(rpm);速度实际值(rpm);转矩给定值(Nm);转矩实际值(Nm);电流实际值(A);实际功率(kW);直流母线电压(V);变频器状态\r\n";
                    else
                        headStr = "ID;Date;Time;Setpoint(rpm);Speed(rpm);Torque*(Nm);Torque(Nm);I(A);P(kW);Vdc(V);Status\r\n";
                    break;
                case 12:
                    opCodeStr = "SELECT Id,日期,时间,实际功率,实际电流,网侧频率,直流母线电压 FROM realdata_alm" + YearMonth;
                    if (sysLan == 0)
                        headStr = "Id;日期;时间;有功功率实际值(kW);输入电流实际值(A);网侧频率(Hz);直流母线电压(V)\r\n";
                    else
                        headStr = "Id;Date;Time;P(kW);I_grid(A);f_grid(Hz);Vdc(V)\r\n";
                    break;
                case 13:
                    opCodeStr = "SELECT Id,日期,时间,实际功率,实际电流,网侧频率,直流母线电压 FROM realdata_slm" + YearMonth;
                    if (sysLan == 0)
                        headStr = "Id;日期;时间;有功功率实际值(kW);输入电流实际值(A);网侧频率(Hz);直流母线电压(V)\r\n";
                    else
                        headStr = "Id;Date;Time;P(kW);I_grid(A);f_grid(Hz);Vdc(V)\r\n";
                    break;
                case 21:
                    // Task 21 selects only the masked data columns from userdefined plus the
                    // YearMonth suffix. Its header lists the para captions in the same bit order,
                    // so the captions line up with the columns.
                    opCodeStr = string.Format("SELECT Id,日期,时间,{0} FROM userdefined", pStr0) + YearMonth;
                    if (sysLan == 0)
                        headStr = string.Format("Id;日期;时间;{0}\r\n", pStr);
                    else
                        headStr = string.Format("Id;Date;Time;{0}\r\n", pStr);
                    break;
                default:
                    return "no Data";
            }

            StringBuilder result = new StringBuilder();
            string deviceName, axiName;
            // axisName is split the same way as in the other actions, and it also throws outside
            // the try block when ':' is missing.
            string[] split = axisName.Split(new Char[] { ':' });
            deviceName = split[0];
            axiName = split[1];

            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            // The device filter and the computed Id window together pick this inverter's rows for
            // the chosen hour. startI and endI are ints, so formatting them adds only digits and
            // possibly a minus sign to the SQL.
            string sql = string.Format("{0} WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND Id BETWEEN {1} AND {2} ORDER BY ID", opCodeStr, startI, endI);
            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, con);
                // The long timeout matches readRealData, since one slice of a big span can still
                // be large.
                adapter.SelectCommand.CommandTimeout = 600;
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                // Unlike readRealData, an empty slice returns "no Data" without the header.
                if (Rows == 0)
                {
                    result.Append("no Data");
                }
                else
                {
                    // The header and then the rows are written in ascending Id order, with no CRLF
                    // after the last row.
                    result.Append(headStr);
                    for (int i = 0; i < Rows; i++)
                    {
                        for (int j = 0; j < Columns; j++)
                        {
                            result.Append(dataset.Tables[0].Rows[i][j].ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        if (i != Rows - 1)
                        {
                            result.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message is returned as the body, after any text already built.
                string c = e.Message;
                result.Append(c);
                con.Dispose();
            }
            return result.ToString();
        }

        //读取故障记录
        [HttpGet]
        public string readTraceData(int taskId, string axisName, string YearMonth, string tDay, int openId, int endId, int sysLan)
        {
            // Returns stored fault trace records of one inverter with Ids from openId to endId
            // inclusive, in Id order and at most 100000 rows. YearMonth gets the same
            // digit-and-underscore check as in readRealBigData, because it becomes part of the
            // table name.
            if (YearMonth != null && !YearMonth.All(ch => char.IsDigit(ch) || ch == '_'))
            {
                return "no Data";
            }
            string tableName;
            string headStr;
            // taskId 14 reads infeedfaultrecord and 15 reads inverterfaultrecord, each with the
            // YearMonth suffix; other values return "no Data". The query uses SELECT *, so each
            // header's thirteen captions label the columns by position and must follow the table's
            // column order.
            switch (taskId)
            {
                case 14:
                    tableName = "SELECT * FROM infeedfaultrecord" + YearMonth;
                    if (sysLan == 0)
                        headStr = "Id;设备名称;变频器名称;日期;时间;进线频率r66;实际功率r82;实际无功电流r76;直流母线电压r70;实际电流r68;输入电压r72;U1_U2电压r3661;U2_U3电压r3662\r\n";
                    else
                        headStr = "Id;Device Name;Inverter Name;Date;Time;fgrid_r66;P_r82;Ireact_r76;Vdc_r70;I_r68;Ugrid_r72;Uuv_r3661;Uvw_r3662\r\n";
                    break;
                case 15:
                    tableName = "SELECT * FROM inverterfaultrecord" + YearMonth;
                    if (sysLan == 0)
                        headStr = "Id;设备名称;变频器名称;日期;时间;速度给定r62;速度实际值r63;直流母线电压r70;转矩给定r79;实际电流r68;当前故障r2131;励磁电流给定r75;转矩电流给定r77\r\n";
                    else
                        headStr = "Id;Device Name;Inverter Name;Date;Time;Setpoing_r62;Speed_r63;Vdc_r70;Torque*_r79;I_r68;Fault_r2131;Id_r75;Iq_r77\r\n";
                    break;
                default:
                    return "no Data";
            }
            StringBuilder result = new StringBuilder();
            string deviceName, axiName;
            string[] split = axisName.Split(new Char[] { ':' });
            deviceName = split[0];
            axiName = split[1];

            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            // openId and endId are ints placed in the SQL as digits. If openId is greater than
            // endId, BETWEEN matches nothing and the reply is "no Data".
            string sql = string.Format("{0} WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND Id BETWEEN {1} AND {2} ORDER BY ID LIMIT 100000", tableName, openId, endId);
            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, con);
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                if (Rows <= 0)
                {
                    result.Append("no Data");
                }
                else
                {
                    // The header is written only when at least one record was found, followed by
                    // the records joined by CRLF.
                    result.Append(headStr);
                    for (int i = 0; i < Rows; i++)
                    {
                        for (int j = 0; j < Columns; j++)
                        {
                            result.Append(dataset.Tables[0].Rows[i][j].ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        if (i != Rows - 1)
                        {
                            result.Append("\r\n");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The exception message becomes the response text.
                string a = e.Message;
                result.Append(a);
                con.Dispose();
            }
            return result.ToString();
        }

        //统计一段时间内故障次数、耗时
        [HttpGet]
        public string readFaultAllData(string axisName, string tYear, string tMonth, string tWeek)
        {
            // Counts the faults of one inverter over chosen years, months or weeks and sums their
            // durations, with data1 grouped as the fault code and data7 summed. The query reads at
            // most the 1000 highest Ids (ID DESC), and at most ten distinct codes are reported,
            // each as a "count;total;code" line.
            string tAxisName = axisName;
            string tYears = tYear;
            string tMonths = tMonth;
            string tWeeks = tWeek;

            StringBuilder result = new StringBuilder();
            string queryStr = "";
            List<MySqlParameter> sqlParams = new List<MySqlParameter>();
            string opCodeStr = "SELECT data1, data7 FROM faultrecord ";
            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            string[] split = tAxisName.Split(new Char[] { ':' });
            string deviceName = split[0];
            string axiName = split[1];
            // A tYear of "0" is refused. The other two arguments pick the granularity: both "0"
            // filters by year, tMonth set with tWeek "0" filters by year and month, and both set
            // filters by week. tMonth "0" with tWeek set falls through to "Wrong filter".
            if (tYears == "0")
            {
                return "Wrong filter";
            }
            if (tMonths == "0" && tWeeks == "0")
            {
                // Years are separated by '^', and each one becomes its own parameter @p0, @p1 and
                // so on, compared with the first four characters of 日期. For example, tYear "A^B"
                // gives "IN (@p0,@p1)".
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                StringBuilder yearsSb = new StringBuilder();
                yearsSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    string paramName = "@p" + sqlParams.Count;
                    yearsSb.Append(paramName);
                    sqlParams.Add(new MySqlParameter(paramName, tYearsList[i]));
                    if (i != tYearsList.Length - 1)
                    {
                        yearsSb.Append(",");
                    }
                }
                yearsSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,4) IN " + yearsSb.ToString() + " ORDER BY ID DESC LIMIT 1000";
            }
            else if (tMonths != "0" && tWeeks == "0")
            {
                // Every year is paired with every month as "year/month" and compared with the
                // first seven characters of 日期, so a value must be seven characters long to match
                // (a four-digit year and a two-digit month). Years A^B with months 01^02 give four
                // parameters: A/01, A/02, B/01 and B/02.
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                string[] tMonthsList = tMonths.Split(new Char[] { '^' });
                StringBuilder yearMonSb = new StringBuilder();
                yearMonSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    for (int j = 0; j < tMonthsList.Length; j++)
                    {
                        string paramName = "@p" + sqlParams.Count;
                        yearMonSb.Append(paramName);
                        sqlParams.Add(new MySqlParameter(paramName, tYearsList[i] + "/" + tMonthsList[j]));
                        // A comma follows every pair except the very last one (last year with last
                        // month).
                        if (i != tYearsList.Length - 1 || j != tMonthsList.Length - 1)
                        {
                            yearMonSb.Append(",");
                        }
                    }
                }
                yearMonSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,7) IN " + yearMonSb.ToString() + " ORDER BY ID DESC LIMIT 1000";
            }
            else if (tMonths != "0" && tWeeks != "0")
            {
                // Each '^'-separated item is the start of a week written as "year/month/day". It
                // expands into seven quoted 'yyyy/MM/dd' day strings written directly into the
                // SQL, and 日期 must equal one of them. A start that does not parse, or is not a
                // real calendar date, throws here, outside the try block.
                string[] tWeeksList = tWeeks.Split(new Char[] { '^' });
                StringBuilder daySb = new StringBuilder();
                daySb.Append("(");
                for (int i = 0; i < tWeeksList.Length; i++)
                {
                    string[] days = tWeeksList[i].Split(new Char[] { '/' });
                    int year = int.Parse(days[0]);
                    int month = int.Parse(days[1]);
                    int day = int.Parse(days[2]);
                    DateTime startDay = new DateTime(year, month, day);
                    // AddDays crosses month and year ends, so a week that starts near the end of a
                    // month runs on into the next one.
                    for (int j = 0; j < 7; j++)
                    {
                        daySb.Append("'");
                        daySb.Append(startDay.AddDays(j).ToString("yyyy/MM/dd"));
                        daySb.Append("'");
                        // The comma is left out only after the seventh day of the last week.
                        if (j != 6 || i != tWeeksList.Length - 1)
                        {
                            daySb.Append(",");
                        }
                    }
                }
                daySb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND 日期 IN " + daySb.ToString() + " ORDER BY ID DESC LIMIT 1000";
            }
            else
            {
                return "Wrong filter";
            }


            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(queryStr, con);
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                // The filter parameters are added after the device and inverter ones. In week mode
                // the list is empty, because the days are already in the SQL text.
                adapter.SelectCommand.Parameters.AddRange(sqlParams.ToArray());
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                if (Rows == 0)
                {
                    return "no Data";
                }

                // Collects the code column of every row. ToString turns a NULL code into empty
                // text, which then counts as its own code.
                string[] id = new string[Rows];
                for (int i = 0; i < Rows; i++)
                {
                    id[i] = dataset.Tables[0].Rows[i][0].ToString();
                }
                string[] ids = id.Distinct().ToArray();
                // Only the first ten distinct codes produced by Distinct are summarised; rows with
                // any other code are not reported.
                int countRs = ids.Length > 10 ? 10 : ids.Length; //只取前10名
                string[,] countResult = new string[countRs, 3];
                for (int i = 0; i < countRs; i++)
                {
                    int iCount = 0;
                    double dtotal = 0.0;
                    // For each kept code, all rows are scanned again to count matches and sum
                    // data7. Example: codes F1, F2, F1 with durations 1.5, 2 and 0.25 give F1 a
                    // count of 2 and a total of 1.75, and F2 a count of 1 and a total of 2.
                    for (int j = 0; j < Rows; j++)
                    {
                        if (dataset.Tables[0].Rows[j][0].ToString() == ids[i])
                        {
                            iCount++;
                            // data7 is parsed with double.Parse; a value that does not parse,
                            // including an empty NULL, throws into the catch.
                            double dduration = double.Parse(dataset.Tables[0].Rows[j][1].ToString());
                            dtotal += dduration;
                        }
                    }
                    countResult[i, 0] = iCount.ToString();
                    // Totals are rounded to two decimals before they are turned into text.
                    countResult[i, 1] = Math.Round(dtotal, 2).ToString();
                    countResult[i, 2] = ids[i];
                }

                // Each result line is "count;total;code" followed by CRLF. The example above gives
                // "2;1.75;F1" and then "1;2;F2".
                for (int i = 0; i < countRs; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        result.Append(countResult[i, j]);
                        if (j != 2)
                        {
                            result.Append(";");
                        }
                        else
                        {
                            result.Append("\r\n");
                        }
                    }
                }
                // Drops the final CRLF. At least one line exists because Rows is positive, so the
                // two characters are there to remove.
                result.Remove(result.Length - 2, 2);
            }
            catch (Exception e)
            {
                // On failure the message is appended and returned as the body.
                string e1= e.Message;
                result.Append(e1);
                con.Dispose();
            }
            return result.ToString();
        }

        //按天返回各种故障发生次数
        [HttpGet]
        public string readFaultByDay(string axisName, string tYear, string tMonth, string tWeek)
        {
            // Builds a day-by-fault table for one inverter: one row per date and one column per
            // distinct fault code, where each cell is the sum of data7 for that day and code. It
            // uses the same year, month and week filter as readFaultAllData, but with no row limit
            // and in ascending Id order.
            string tAxisName = axisName;
            string tYears = tYear;
            string tMonths = tMonth;
            string tWeeks = tWeek;

            StringBuilder result = new StringBuilder();
            string queryStr = "";
            List<MySqlParameter> sqlParams = new List<MySqlParameter>();
            string opCodeStr = "SELECT 日期, data1, data7 FROM faultrecord ";
            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            string[] split = tAxisName.Split(new Char[] { ':' });
            string deviceName = split[0];
            string axiName = split[1];
            // As in the other fault actions, a year of "0" is refused before any query.
            if (tYears == "0")
            {
                return "Wrong filter";
            }
            if (tMonths == "0" && tWeeks == "0")
            {
                // Year mode: each '^'-separated year becomes a numbered parameter compared with
                // the four-character year prefix of 日期.
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                StringBuilder yearsSb = new StringBuilder();
                yearsSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    string paramName = "@p" + sqlParams.Count;
                    yearsSb.Append(paramName);
                    sqlParams.Add(new MySqlParameter(paramName, tYearsList[i]));
                    if (i != tYearsList.Length - 1)
                    {
                        yearsSb.Append(",");
                    }
                }
                yearsSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,4) IN " + yearsSb.ToString() + " ORDER BY ID";
            }
            else if (tMonths != "0" && tWeeks == "0")
            {
                // Month mode: the cross product of years and months becomes "year/month"
                // parameters, compared with the seven-character prefix of 日期.
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                string[] tMonthsList = tMonths.Split(new Char[] { '^' });
                StringBuilder yearMonSb = new StringBuilder();
                yearMonSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    for (int j = 0; j < tMonthsList.Length; j++)
                    {
                        string paramName = "@p" + sqlParams.Count;
                        yearMonSb.Append(paramName);
                        sqlParams.Add(new MySqlParameter(paramName, tYearsList[i] + "/" + tMonthsList[j]));
                        if (i != tYearsList.Length - 1 || j != tMonthsList.Length - 1)
                        {
                            yearMonSb.Append(",");
                        }
                    }
                }
                yearMonSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,7) IN " + yearMonSb.ToString() + " ORDER BY ID";
            }
            else if (tMonths != "0" && tWeeks != "0")
            {
                // Week mode: each week start expands into seven quoted day strings in the SQL, and
                // a malformed start throws before the try block.
                string[] tWeeksList = tWeeks.Split(new Char[] { '^' });
                StringBuilder daySb = new StringBuilder();
                daySb.Append("(");
                for (int i = 0; i < tWeeksList.Length; i++)
                {
                    string[] days = tWeeksList[i].Split(new Char[] { '/' });
                    int year = int.Parse(days[0]);
                    int month = int.Parse(days[1]);
                    int day = int.Parse(days[2]);
                    DateTime startDay = new DateTime(year, month, day);
                    for (int j = 0; j < 7; j++)
                    {
                        daySb.Append("'");
                        daySb.Append(startDay.AddDays(j).ToString("yyyy/MM/dd"));
                        daySb.Append("'");
                        if (j != 6 || i != tWeeksList.Length - 1)
                        {
                            daySb.Append(",");
                        }
                    }
                }
                daySb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND 日期 IN " + daySb.ToString() + " ORDER BY ID";
            }
            else
            {
                return "Wrong filter";
            }


            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(queryStr, con);
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                // The @p parameters must be added together with the SQL built above, since the IN
                // list refers to them by name.
                adapter.SelectCommand.Parameters.AddRange(sqlParams.ToArray());
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                if (Rows == 0)
                {
                    return "no Data";
                }

                // The first pass copies the date and code of every row; their distinct values then
                // become the row keys and column keys.
                string[] id = new string[Rows];
                string[] day = new string[Rows];
                for (int i = 0; i < Rows; i++)
                {
                    string itemDay = dataset.Tables[0].Rows[i][0].ToString();
                    day[i] = itemDay;
                    id[i] = dataset.Tables[0].Rows[i][1].ToString();
                }
                string[] ids = id.Distinct().ToArray();
                string[] days = day.Distinct().ToArray();
                int countC = ids.Length;
                int countR = days.Length;

                // Holds one cell per date and code, with countR rows and countC columns; the loop
                // below sets every cell to 0 explicitly.
                double[,] countResult = new double[countR, countC];

                for (int i = 0; i < countR; i++)
                {
                    for (int j = 0; j < countC; j++)
                    {
                        countResult[i, j] = 0;
                    }
                }
                // For each date the whole result is scanned again, and every row of that date adds
                // its duration to the cell of its code. Array.IndexOf finds the code because ids
                // was built from these same rows. Example: the rows (d1, A, 2), (d1, A, 1) and
                // (d2, B, 3) give d1 → A 3, B 0 and d2 → A 0, B 3.
                for (int i = 0; i < countR; i++)
                {
                    int col = 0;
                    string blockDay = "";
                    for (int j = 0; j < Rows; j++)
                    {
                        blockDay = dataset.Tables[0].Rows[j][0].ToString();
                        if (blockDay == days[i])
                        {
                            string faultType = dataset.Tables[0].Rows[j][1].ToString();
                            col = Array.IndexOf(ids, faultType);
                            // A duration that does not parse as a double throws into the catch, so
                            // the whole reply becomes "no Data".
                            double dduration = double.Parse(dataset.Tables[0].Rows[j][2].ToString());
                            countResult[i, col] += dduration;
                        }
                    }
                }

                // The header row starts with "timeStmp", followed by the fault codes in ids order,
                // which is also the column order of every data row.
                result.Append("timeStmp;");
                for (int i = 0; i < countC; i++)
                {
                    result.Append(ids[i]);
                    if (i < countC - 1)
                    {
                        result.Append(";");
                    }
                    else
                    {
                        result.Append("\r\n");
                    }
                }

                // Each data row is the date followed by one rounded sum per code. The example
                // prints "timeStmp;A;B", then "d1;3;0" and "d2;0;3".
                for (int i = 0; i < countR; i++)
                {
                    result.Append(days[i]).Append(";");
                    for (int j = 0; j < countC; j++)
                    {
                        result.Append(Math.Round(countResult[i, j], 2).ToString());
                        if (j < countC - 1)
                        {
                            result.Append(";");
                        }
                        else
                        {
                            result.Append("\r\n");
                        }
                    }
                }
                // Removes the CRLF after the last data row; the loops always end on one because
                // Rows is positive.
                result.Remove(result.Length - 2, 2);
            }
            catch (Exception e)
            {
                // Any failure returns "no Data", appended to whatever text was already built.
                string e1= e.Message; // debug
                result.Append("no Data");
                con.Dispose();
            }
            return result.ToString();
        }

        //统计历史故障数据
        [HttpGet]
        public string readFaultTable(string axisName, string tYear, string tMonth, string tWeek)
        {
            // Lists the fault records of one inverter as JSON, highest Id first. It uses the same
            // year, month and week filter as the other fault actions, with no row limit.
            string tAxisName = axisName;
            string tYears = tYear;
            string tMonths = tMonth;
            string tWeeks = tWeek;

            StringBuilder result = new StringBuilder();
            string queryStr = "";
            List<MySqlParameter> sqlParams = new List<MySqlParameter>();
            string opCodeStr = "SELECT Id,设备名称,变频器名称,机械类型,日期,时间,data1,data2,data3,data4,data7 FROM faultrecord ";
            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            string[] split = tAxisName.Split(new Char[] { ':' });
            string deviceName = split[0];
            string axiName = split[1];
            // A tYear of "0" returns "Wrong filter", and so does a week given without a month.
            if (tYears == "0")
            {
                return "Wrong filter";
            }
            if (tMonths == "0" && tWeeks == "0")
            {
                // Year mode: one parameter per '^'-separated year, compared with SUBSTR(日期,1,4).
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                StringBuilder yearsSb = new StringBuilder();
                yearsSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    string paramName = "@p" + sqlParams.Count;
                    yearsSb.Append(paramName);
                    sqlParams.Add(new MySqlParameter(paramName, tYearsList[i]));
                    if (i != tYearsList.Length - 1)
                    {
                        yearsSb.Append(",");
                    }
                }
                yearsSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,4) IN " + yearsSb.ToString() + " ORDER BY ID DESC";
            }
            else if (tMonths != "0" && tWeeks == "0")
            {
                // Month mode: one "year/month" parameter per pair, compared with SUBSTR(日期,1,7).
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                string[] tMonthsList = tMonths.Split(new Char[] { '^' });
                StringBuilder yearMonSb = new StringBuilder();
                yearMonSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    for (int j = 0; j < tMonthsList.Length; j++)
                    {
                        string paramName = "@p" + sqlParams.Count;
                        yearMonSb.Append(paramName);
                        sqlParams.Add(new MySqlParameter(paramName, tYearsList[i] + "/" + tMonthsList[j]));
                        if (i != tYearsList.Length - 1 || j != tMonthsList.Length - 1)
                        {
                            yearMonSb.Append(",");
                        }
                    }
                }
                yearMonSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,7) IN " + yearMonSb.ToString() + " ORDER BY ID DESC";
            }
            else if (tMonths != "0" && tWeeks != "0")
            {
                // Week mode: seven literal day strings per week start, compared with 日期 itself.
                string[] tWeeksList = tWeeks.Split(new Char[] { '^' });
                StringBuilder daySb = new StringBuilder();
                daySb.Append("(");
                for (int i = 0; i < tWeeksList.Length; i++)
                {
                    string[] days = tWeeksList[i].Split(new Char[] { '/' });
                    int year = int.Parse(days[0]);
                    int month = int.Parse(days[1]);
                    int day = int.Parse(days[2]);
                    DateTime startDay = new DateTime(year, month, day);
                    for (int j = 0; j < 7; j++)
                    {
                        daySb.Append("'");
                        daySb.Append(startDay.AddDays(j).ToString("yyyy/MM/dd"));
                        daySb.Append("'");
                        if (j != 6 || i != tWeeksList.Length - 1)
                        {
                            daySb.Append(",");
                        }
                    }
                }
                daySb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND 日期 IN " + daySb.ToString() + " ORDER BY ID DESC";
            }
            else
            {
                return "Wrong filter";
            }


            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(queryStr, con);
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                adapter.SelectCommand.Parameters.AddRange(sqlParams.ToArray());
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();

                // Output keys map by position to the eleven SELECT columns: Id, 设备名称, 变频器名称, 机械类型,
                // 日期, 时间, data1, data2, data3, data4 and data7. A change to the column list must
                // change this array in the same way.
                string[] keys = new string[] { "Id", "DeviceName", "AxisName", "MachineType", "FaultDate", "FaultTime", "FaultCode", "FaultValue", "FaultUpTime", "FaultDownTime", "FaultDuration" };
                ArrayList list = new ArrayList();

                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;
                if (Rows <= 0)
                {
                    // An empty result gives the plain text "no Data", not an empty JSON array.
                    result.Append("no Data");
                }
                else
                {
                    for (int i = 0; i < Rows; i++)
                    {
                        // Each row becomes a dictionary from key to string value. Newtonsoft.Json
                        // then serializes the list into a JSON array of objects, with every value
                        // as a string because of ToString.
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        for (int j = 0; j < Columns; j++)
                        {
                            dic.Add(keys[j], dataset.Tables[0].Rows[i][j].ToString());
                        }
                        list.Add(dic);
                    }
                    result.Append(JsonConvert.SerializeObject(list));
                }


            }
            catch (Exception e)
            {
                // The exception message is returned as plain text in place of the JSON.
                string e1= e.Message;
                result.Append(e1);
                con.Dispose();
            }
            return result.ToString();
        }

        //读取库史趋势数据
        [HttpGet]
        public string readTrend(int taskId, string axisName, string tYear, string tMonth, string tWeek, int sysLan)
        {
            // Returns daily statistics for one inverter from datarecord, in ascending Id order,
            // under the year, month or week filter. taskId selects five data columns and a header;
            // any value outside 21 to 26 returns "no Data".
            string tAxisName = axisName;
            string tYears = tYear;
            string tMonths = tMonth;
            string tWeeks = tWeek;

            string headStr = "";
            // When p100 is true, every value after the date is multiplied by 100 before printing.
            // Tasks 21, 25 and 26 set it.
            bool p100 = false;
            string opCodeStr = "";
            switch (taskId)
            {
                case 21:    //读取健康度数据
                    opCodeStr = "SELECT 日期,data54,data55,data56,data57 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;综合健康度;利用率;运行质量;运行性能\r\n";
                    else
                        headStr = "Date;Health Level;Utilization;Operation Quality;Operation Performance\r\n";
                    p100 = true;
                    break;
                case 22:    //直流母线电压均值数据
                    // data33 is selected before data32. The output follows the SELECT order, so
                    // data33 is printed under the upper-limit caption and data32 under the lower
                    // one.
                    opCodeStr = "SELECT 日期,data29,data30,data31,data33,data32 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;直流母线电压最大值;最小值;平均值;上限;下限\r\n";
                    else
                        headStr = "Date;Vdc Max;Vdc Min;Vdc Average;Upper Limit;Lower Limit\r\n";
                    p100 = false;
                    break;
                case 23:    //变频器温度数据
                    opCodeStr = "SELECT 日期,data39,data40,data41,data42,data43 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;变频器温度最大值;最小值;平均值;报警值;故障值\r\n";
                    else
                        headStr = "Date;Inverter Temperature Max;Min;Average;Alarm Value;Fault Value\r\n";
                    p100 = false;
                    break;
                case 24:    //电机温度数据
                    opCodeStr = "SELECT 日期,data34,data35,data36,data37,data38 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;电机温度最大值;最小值;平均值;报警值;故障值\r\n";
                    else
                        headStr = "Date;Motor Temperature Max;Min;Average;Alarm Value;Fault Value\r\n";
                    p100 = false;
                    break;
                case 25:    //变频器负荷率数据
                    opCodeStr = "SELECT 日期,data44,data45,data46,data47,data48 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;变频器负荷率最大值;最小值;平均值;上限;下限\r\n";
                    else
                        headStr = "Date;Inverter Load Rate Max;Min;Average;Upper Limit;Lower Limit\r\n";
                    p100 = true;
                    break;
                case 26:    //电机负荷率数据
                    opCodeStr = "SELECT 日期,data49,data50,data51,data52,data53 FROM datarecord ";
                    if (sysLan == 0)
                        headStr = "日期;电机负荷率最大值;最小值;平均值;上限;下限\r\n";
                    else
                        headStr = "Date;Motor Load Rate Max;Min;Average;Upper Limit;Lower Limit\r\n";
                    p100 = true;
                    break;
                default:
                    return "no Data";
            }

            StringBuilder result = new StringBuilder();
            string queryStr = "";
            List<MySqlParameter> sqlParams = new List<MySqlParameter>();
            string conStr = WebConStr.GetConnStr();
            MySqlConnection con = new MySqlConnection(conStr);
            string[] split = tAxisName.Split(new Char[] { ':' });
            string deviceName = split[0];
            string axiName = split[1];
            // The filter checks come after the taskId switch, so an unknown task returns "no Data"
            // even when the filter is invalid.
            if (tYears == "0")
            {
                return "Wrong filter";
            }
            if (tMonths == "0" && tWeeks == "0")
            {
                // Year mode, built the same way as in the fault actions.
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                StringBuilder yearsSb = new StringBuilder();
                yearsSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    string paramName = "@p" + sqlParams.Count;
                    yearsSb.Append(paramName);
                    sqlParams.Add(new MySqlParameter(paramName, tYearsList[i]));
                    if (i != tYearsList.Length - 1)
                    {
                        yearsSb.Append(",");
                    }
                }
                yearsSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,4) IN " + yearsSb.ToString() + " ORDER BY ID";
            }
            else if (tMonths != "0" && tWeeks == "0")
            {
                // Month mode: year and month pairs as parameters.
                string[] tYearsList = tYears.Split(new Char[] { '^' });
                string[] tMonthsList = tMonths.Split(new Char[] { '^' });
                StringBuilder yearMonSb = new StringBuilder();
                yearMonSb.Append("(");
                for (int i = 0; i < tYearsList.Length; i++)
                {
                    for (int j = 0; j < tMonthsList.Length; j++)
                    {
                        string paramName = "@p" + sqlParams.Count;
                        yearMonSb.Append(paramName);
                        sqlParams.Add(new MySqlParameter(paramName, tYearsList[i] + "/" + tMonthsList[j]));
                        if (i != tYearsList.Length - 1 || j != tMonthsList.Length - 1)
                        {
                            yearMonSb.Append(",");
                        }
                    }
                }
                yearMonSb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND SUBSTR(日期,1,7) IN " + yearMonSb.ToString() + " ORDER BY ID";
            }
            else if (tMonths != "0" && tWeeks != "0")
            {
                // Week mode: seven literal days per week start; a bad start throws outside the try
                // block.
                string[] tWeeksList = tWeeks.Split(new Char[] { '^' });
                StringBuilder daySb = new StringBuilder();
                daySb.Append("(");
                for (int i = 0; i < tWeeksList.Length; i++)
                {
                    string[] days = tWeeksList[i].Split(new Char[] { '/' });
                    int year = int.Parse(days[0]);
                    int month = int.Parse(days[1]);
                    int day = int.Parse(days[2]);
                    DateTime startDay = new DateTime(year, month, day);
                    for (int j = 0; j < 7; j++)
                    {
                        daySb.Append("'");
                        daySb.Append(startDay.AddDays(j).ToString("yyyy/MM/dd"));
                        daySb.Append("'");
                        if (j != 6 || i != tWeeksList.Length - 1)
                        {
                            daySb.Append(",");
                        }
                    }
                }
                daySb.Append(")");
                queryStr = opCodeStr + "WHERE 设备名称=@deviceName AND 变频器名称=@axiName AND 日期 IN " + daySb.ToString() + " ORDER BY ID";
            }
            else
            {
                return "Wrong filter";
            }


            try
            {
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(queryStr, con);
                adapter.SelectCommand.Parameters.AddWithValue("@deviceName", deviceName);
                adapter.SelectCommand.Parameters.AddWithValue("@axiName", axiName);
                adapter.SelectCommand.Parameters.AddRange(sqlParams.ToArray());
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                con.Close();
                int Columns = dataset.Tables[0].Columns.Count;
                int Rows = dataset.Tables[0].Rows.Count;

                // An empty result returns "no Data" at once, without the header.
                if (Rows <= 0)
                {
                    result.Append("no Data");
                    return result.ToString();
                }

                result.Append(headStr);
                // In percentage mode the date column is copied as it is, and each later column is
                // parsed, multiplied by 100 and rounded to two decimals, so 0.87654 becomes 87.65.
                // A value that does not parse as a double, such as an empty NULL, throws into the
                // catch.
                if (p100)
                {
                    for (int i = 0; i < Rows; i++)
                    {
                        result.Append(dataset.Tables[0].Rows[i][0].ToString()).Append(";");
                        for (int j = 1; j < Columns; j++)
                        {
                            double dd = double.Parse(dataset.Tables[0].Rows[i][j].ToString());
                            dd *= 100;dd = Math.Round(dd, 2);
                            result.Append(dd.ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        if (i != Rows - 1)
                        {
                            result.Append("\r\n");
                        }
                    }
                }
                else
                {
                    // Tasks without p100 copy every column unchanged, date included.
                    for (int i = 0; i < Rows; i++)
                    {
                        for (int j = 0; j < Columns; j++)
                        {
                            result.Append(dataset.Tables[0].Rows[i][j].ToString());
                            if (j != Columns - 1)
                            {
                                result.Append(";");
                            }
                        }
                        if (i != Rows - 1)
                        {
                            result.Append("\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message is appended to any partial text and returned.
                string a = e.Message;
                result.Append(a);
                con.Dispose();
            }
            return result.ToString();
        }

        /// <summary>
        /// Gives the server's local month as "yyyy_MM" (four-digit year, underscore, two-digit
        /// month), which readRealData0 uses as a table-name suffix. It follows DateTime.Now, so the
        /// suffix changes at local midnight when a new month begins.
        /// </summary>
        private string currentYearMonth()
        {
            return DateTime.Now.ToString("yyyy_MM");
        }

        /// <summary>
        /// Exchanges the strings held by the caller's two variables through their ref parameters.
        /// </summary>
        private void swapVar(ref string x1, ref string x2)
        {
            string temp = x1;
            x1 = x2;
            x2 = temp;
        }
    }
}
