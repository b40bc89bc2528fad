/*
 * Builds and stores inverter inspection tables for an ASP.NET Core MVC controller backed by MySQL.
 * The load actions list the user's configured device:inverter pairs and up to twenty active
 * parameters; the client posts both back to loadInspectionNowTable. That action groups the
 * parameters by device type and reads the latest rows of this month's tables. It then emits one
 * semicolon-separated line per axis, with "-" wherever a value is missing or does not apply. Saved
 * tables share one incrementing tableid, which is the key for history search and deletion. Every
 * action returns plain text, and a database error comes back as the exception message in that same
 * string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using Newtonsoft.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// Each public action is reached at Inspection/&lt;method name&gt;, and every action answers
    /// with a plain string rather than a JSON result object.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class InspectionController : Controller
    {
        #region 内部类定义

        /// <summary>
        /// One axis row as posted by the client in axisList. deviceName and axisName must equal the
        /// first two columns of the data rows for a match. DOType and configuredMachines decide
        /// which parameter groups apply to the axis. hasUserDefined is compared against "0".
        /// </summary>
        class axisInfo
        {
            public string deviceName { get; set; }
            public string axisName { get; set; }
            public string DOType { get; set; }
            public string configuredMachines { get; set; }
            public string hasUserDefined { get; set; }
        }
        /// <summary>
        /// One parameter as posted in paraList. recordname is used as a database column name, and
        /// devicetype picks the group (MOMO, ALM, SLM, BLM, UD, MCHM, MCHC, MCHG or MCHL) it
        /// belongs to.
        /// </summary>
        class paraInfo
        {
            public string recordname { get; set; }
            public string variablename { get; set; }
            public string devicetype { get; set; }
        }

        /// <summary>
        /// One saved row of an inspection table. The INSERT writes devicename, axisname and data1
        /// to data20 in that fixed order, so the order here must match the column order of
        /// inspectionrecords after its first five columns.
        /// </summary>
        class inspectionTableRow
        {
            public string devicename { get; set; }
            public string axisname { get; set; }
            public string data1 { get; set; }
            public string data2 { get; set; }
            public string data3 { get; set; }
            public string data4 { get; set; }
            public string data5 { get; set; }
            public string data6 { get; set; }
            public string data7 { get; set; }
            public string data8 { get; set; }
            public string data9 { get; set; }
            public string data10 { get; set; }
            public string data11 { get; set; }
            public string data12 { get; set; }
            public string data13 { get; set; }
            public string data14 { get; set; }
            public string data15 { get; set; }
            public string data16 { get; set; }
            public string data17 { get; set; }
            public string data18 { get; set; }
            public string data19 { get; set; }
            public string data20 { get; set; }
        }
        #endregion

        #region 自动加载
        /// <summary>
        /// 从数据库中读取用户定义的所有变频器
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string loadUserDefinedFromDB()
        {
            // Returns "device:inverter" pairs joined by ";" in id order, "no Data" when the table
            // is empty, or the exception message on failure. Duplicates are dropped: rows (A,X),
            // (A,X), (B,Y) give "A:X;B:Y".
            StringBuilder returnString = new StringBuilder();

            #region 加载
            //---基本连接--------------------
            string connString = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connString);
            // The first column is the device name and the second the inverter name; the rows are
            // read back by position, not by name.
            string sqlCommandLine = "SELECT 设备名称,变频器名称 FROM userdataconfig ORDER BY id";
            //------------------------------

            try
            {
                conn.Open();
                MySqlDataAdapter ad = new MySqlDataAdapter(sqlCommandLine, conn);
                DataSet ds = new DataSet();
                ad.Fill(ds);
                conn.Close();

                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                if (rows <= 0)
                    returnString.Append("no Data");
                else
                {
                    // Distinct keeps the first occurrence of each pair, so the output stays in id
                    // order.
                    string[] relist = new string[rows];
                    //组合信息，设备名:变频器名
                    for (int i = 0; i < rows; ++i)
                        relist[i] = string.Format("{0}:{1}", ds.Tables[0].Rows[i][0], ds.Tables[0].Rows[i][1]);
                    //数组去重
                    string[] returnArr = relist.Distinct().ToArray();
                    //组合结果
                    for (int i = 0; i < returnArr.Length; ++i)
                        returnString.Append(returnArr[i]).Append(";");
                    //去除最后一个分号
                    returnString.Remove(returnString.Length - 1, 1);
                }
            }
            catch (Exception ea)
            {
                // The caller cannot tell an error from data except by the text, since both go back
                // through the same string.
                returnString.Append(ea.Message);
            }
            #endregion

            return returnString.ToString();
        }

        /// <summary>
        /// 从数据库中读取参数列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string loadParaFromDB()
        {
            // Returns the active parameter rows as a JSON array of objects whose values are all
            // strings, "no Data" if none are active, or the exception message.
            StringBuilder returnString = new StringBuilder();

            #region 加载
            //---基本连接--------------------
            string connString = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connString);
            // At most 20 active parameters are returned, the same number as the data1 to data20
            // slots that saveInspectionTable stores per row.
            string sqlCommandLine = "SELECT recordname,variablename,devicetype FROM inspectionconfig WHERE isactive='1' ORDER BY id LIMIT 20";
            //------------------------------

            try
            {
                conn.Open();
                MySqlDataAdapter ad = new MySqlDataAdapter(sqlCommandLine, conn);
                DataSet ds = new DataSet();
                ad.Fill(ds);
                conn.Close();

                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                if (rows <= 0)
                    returnString.Append("no Data");
                else
                {
                    // Each row becomes an object keyed by recordname, variablename and devicetype.
                    returnString.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception ea)
            {
                returnString.Append(ea.Message);
            }
            #endregion

            return returnString.ToString();
        }
        #endregion

        #region 查询点检表

        /// <summary>
        /// 加载点检表格
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string loadInspectionNowTable()
        {
            // Builds the current inspection table for the posted axes and parameters. Each axis
            // becomes one line of ";"-separated cells and lines are joined by "\r\n". Cells run in
            // group order: MOMO, ALM, SLM, BLM, UD, then machine types M, C, G, L. A group the
            // axis does not use still contributes one "-" per parameter of that group, so columns
            // stay aligned across lines.
            StringBuilder returnString = new StringBuilder();
            //获取参数
            string axisListTxt = HttpContext.Request.Form["axisList"].ToString();
            // Both form fields hold JSON arrays that are deserialized into axisInfo[] and
            // paraInfo[].
            string paraListTxt = HttpContext.Request.Form["paraList"].ToString();
            //反序列化Json
            axisInfo[] axisList = JsonConvert.DeserializeObject<axisInfo[]>(axisListTxt);
            paraInfo[] paraList = JsonConvert.DeserializeObject<paraInfo[]>(paraListTxt);
            //获取各类型参数
            string inTableName, paraName, dbName;
            //MOMO
            bool MOMO_isNull;
            int MOMO_Count;
            // Each group keeps three values: whether it has any parameters (isNull), how many
            // parameters it has (Count), and the rows read for it. The Count sets how many cells
            // the group adds to every line.
            DataSet MOMO_ds = new DataSet();
            //ALM
            bool ALM_isNull;
            int ALM_Count;
            DataSet ALM_ds = new DataSet();
            //SLM
            bool SLM_isNull;
            int SLM_Count;
            DataSet SLM_ds = new DataSet();
            //BLM
            bool BLM_isNull;
            int BLM_Count;
            DataSet BLM_ds = new DataSet();
            //UserDefined
            bool UD_isNull;
            int UD_Count;
            DataSet UD_ds = new DataSet();
            //DataTable
            bool DT_isNull;
            // The four machine types share one query and one DataSet, but each keeps its own
            // parameter count so its cells can be cut out separately later.
            int DT_CountM, DT_CountC, DT_CountG, DT_CountL;
            DataSet DT_ds = new DataSet();

            #region 获取参数名称列表、数据库名称并读取数据

            #region MOMO
            // Tables are split by month, so the name is a prefix plus currentYearMonth(); only the
            // current month's table is read.
            inTableName = "realdata" + currentYearMonth();
            // classifyPara returns "0" when no parameter has this devicetype, and that sentinel
            // skips the query. With parameters "a" and "b" of type MOMO it returns "a,b" and the
            // count becomes 2.
            paraName = classifyPara(paraList, "MOMO");
            dbName = "IN";
            if (paraName != "0")
            {
                MOMO_ds = readRealDataFromDB(inTableName, paraName, dbName);
                MOMO_isNull = false;
                MOMO_Count = calCount(paraName);
            }
            else
            {
                MOMO_isNull = true;
                MOMO_Count = 0;
            }

            #endregion

            #region ALM
            inTableName = "realdata_alm" + currentYearMonth();
            paraName = classifyPara(paraList, "ALM");
            dbName = "IN";
            if (paraName != "0")
            {
                ALM_ds = readRealDataFromDB(inTableName, paraName, dbName);
                ALM_isNull = false;
                ALM_Count = calCount(paraName);
            }
            else
            {
                ALM_isNull = true;
                ALM_Count = 0;
            }
            #endregion
            #region SLM
            inTableName = "realdata_slm" + currentYearMonth();
            paraName = classifyPara(paraList, "SLM");
            dbName = "IN";
            if (paraName != "0")
            {
                SLM_ds = readRealDataFromDB(inTableName, paraName, dbName);
                SLM_isNull = false;
                SLM_Count = calCount(paraName);
            }
            else
            {
                SLM_isNull = true;
                SLM_Count = 0;
            }
            #endregion
            #region BLM
            inTableName = "realdata_blm" + currentYearMonth();
            paraName = classifyPara(paraList, "BLM");
            dbName = "IN";
            if (paraName != "0")
            {
                BLM_ds = readRealDataFromDB(inTableName, paraName, dbName);
                BLM_isNull = false;
                BLM_Count = calCount(paraName);
            }
            else
            {
                BLM_isNull = true;
                BLM_Count = 0;
            }
            #endregion
            #region UserDefined
            // The same pattern is used for user-defined values; the row match in getTableDataByUD
            // also checks the axis's hasUserDefined flag.
            inTableName = "userdefined" + currentYearMonth();
            paraName = classifyPara(paraList, "UD");
            dbName = "IN";
            if (paraName != "0")
            {
                UD_ds = readRealDataFromDB(inTableName, paraName, dbName);
                UD_isNull = false;
                UD_Count = calCount(paraName);
            }
            else
            {
                UD_isNull = true;
                UD_Count = 0;
            }
            #endregion
            #region DataTable Machines
            // The machine data is read from a realdata table too, but dbName "DT" below sends the
            // query to the other connection string. That path also adds the line and machine-type
            // columns.
            inTableName = "realdata" + currentYearMonth();

            //提取参数
            string DT_MachineM, DT_MachineC, DT_MachineG, DT_MachineL;
            // Each machine type gets its own parameter list and count. The lists are read again
            // per axis in the loop below to pick that type's columns.
            DT_MachineM = classifyPara(paraList, "MCHM");
            if (DT_MachineM != "0") DT_CountM = calCount(DT_MachineM); else DT_CountM = 0;

            DT_MachineC = classifyPara(paraList, "MCHC");
            if (DT_MachineC != "0") DT_CountC = calCount(DT_MachineC); else DT_CountC = 0;

            DT_MachineG = classifyPara(paraList, "MCHG");
            if (DT_MachineG != "0") DT_CountG = calCount(DT_MachineG); else DT_CountG = 0;

            DT_MachineL = classifyPara(paraList, "MCHL");
            if (DT_MachineL != "0") DT_CountL = calCount(DT_MachineL); else DT_CountL = 0;

            //组合参数
            string DT_parameterList = DT_MachineM + DT_MachineC + DT_MachineG + DT_MachineL;
            // The four results are each "0" only when no machine type has parameters, and then
            // their concatenation is exactly "0000".
            if (DT_parameterList == "0000")
                paraName = "0";
            else
            {
                // Types without parameters are dropped and the rest are joined with commas. The
                // trailing comma is then cut.
                DT_MachineM = DT_MachineM == "0" ? "" : DT_MachineM + ",";
                DT_MachineC = DT_MachineC == "0" ? "" : DT_MachineC + ",";
                DT_MachineG = DT_MachineG == "0" ? "" : DT_MachineG + ",";
                DT_MachineL = DT_MachineL == "0" ? "" : DT_MachineL + ",";
                DT_parameterList = DT_MachineM + DT_MachineC + DT_MachineG + DT_MachineL;
                DT_parameterList = DT_parameterList.Remove(DT_parameterList.Length - 1);

                string[] cache1, cache2;
                // A parameter listed under more than one machine type would be queried twice, so
                // names are de-duplicated. For example, M="x,y" and G="y" give "x,y,y", which
                // becomes "x,y".
                cache1 = DT_parameterList.Split(',');
                cache2 = cache1.Distinct().ToArray();

                StringBuilder cache3 = new StringBuilder();
                for (int i = 0; i < cache2.Length; ++i)
                    cache3.Append(cache2[i]).Append(",");
                cache3.Remove(cache3.Length - 1, 1);
                paraName = cache3.ToString();
            }



            // When any machine type has parameters, one query fetches all of their columns for
            // every machine type at once.
            dbName = "DT";
            if (paraName != "0")
            {
                DT_ds = readRealDataFromDB(inTableName, paraName, dbName);
                DT_isNull = false;
            }
            else
            {
                DT_isNull = true;
            }
            #endregion
            #endregion

            #region 组合点检表格内容

            //由于DO表需要显示PIC变频器的参数，故需做特殊处理
            string[] DOUseAxis = new string[] { "G120", "G130", "G150" };
            for (int i = 0; i < axisList.Length; ++i)
            {
                bool ctrler;
                // The MOMO group applies to any DO type that contains "MM" or is exactly one of
                // the three listed types. The other groups apply when the DO type contains their
                // own tag.
                ctrler = axisList[i].DOType.Contains("MM") || DOUseAxis.Contains(axisList[i].DOType);
                returnString.Append(getTableDataByDO(axisList[i], ctrler, MOMO_isNull, MOMO_ds, MOMO_Count));
                ctrler = axisList[i].DOType.Contains("ALM");
                returnString.Append(getTableDataByDO(axisList[i], ctrler, ALM_isNull, ALM_ds, ALM_Count));
                ctrler = axisList[i].DOType.Contains("SLM");
                returnString.Append(getTableDataByDO(axisList[i], ctrler, SLM_isNull, SLM_ds, SLM_Count));
                ctrler = axisList[i].DOType.Contains("BLM");
                returnString.Append(getTableDataByDO(axisList[i], ctrler, BLM_isNull, BLM_ds, BLM_Count));
                //UserDefined
                ctrler = true;
                // The user-defined group is checked for every axis; whether it has values is
                // decided inside getTableDataByUD from hasUserDefined.
                returnString.Append(getTableDataByUD(axisList[i], ctrler, UD_isNull, UD_ds, UD_Count));
                //DataTable
                ctrler = axisList[i].configuredMachines.Contains('M');
                // selectDTColumns cuts the shared machine DataSet down to the three key columns
                // plus this type's parameters. That way getTableDataByDT can read the values from
                // column 3 onward in classifyPara order.
                returnString.Append(getTableDataByDT(axisList[i], "M", ctrler, DT_isNull, selectDTColumns(DT_ds, DT_isNull, classifyPara(paraList, "MCHM")), DT_CountM));
                ctrler = axisList[i].configuredMachines.Contains('C');
                returnString.Append(getTableDataByDT(axisList[i], "C", ctrler, DT_isNull, selectDTColumns(DT_ds, DT_isNull, classifyPara(paraList, "MCHC")), DT_CountC));
                ctrler = axisList[i].configuredMachines.Contains('G');
                returnString.Append(getTableDataByDT(axisList[i], "G", ctrler, DT_isNull, selectDTColumns(DT_ds, DT_isNull, classifyPara(paraList, "MCHG")), DT_CountG));
                ctrler = axisList[i].configuredMachines.Contains('L');
                returnString.Append(getTableDataByDT(axisList[i], "L", ctrler, DT_isNull, selectDTColumns(DT_ds, DT_isNull, classifyPara(paraList, "MCHL")), DT_CountL));

                // Every cell ends with ";", so the last character of the line is dropped before
                // the line break.
                returnString.Remove(returnString.Length - 1, 1);
                returnString.Append("\r\n");
            }
            // The final "\r\n" is removed, so the response has no trailing newline.
            returnString.Remove(returnString.Length - 2, 2);
            #endregion

            return returnString.ToString();
        }


        #endregion

        #region 保存点检表

        /// <summary>
        /// 保存结果到数据库
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string saveInspectionTable()
        {
            // Saves the posted rows as one new inspection table. All rows get the same tableid,
            // which is the last stored tableid plus one. They are inserted with one multi-row
            // INSERT, and the action returns "Save OK", "Save Error", "tableid error" or an
            // exception message.
            string returnString = "";
            //获取保存内容
            string saveTableTxt = HttpContext.Request.Form["saveTable"].ToString();

            inspectionTableRow[] saveTable = JsonConvert.DeserializeObject<inspectionTableRow[]>(saveTableTxt);

            //---获取Table ID---

            //---基本连接--------------------
            string connString = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connString);

            // The last tableid is taken from the row with the highest id, that is, the most
            // recently inserted row.
            string sqlCommand = "SELECT tableid FROM inspectionrecords ORDER BY id DESC LIMIT 1";
            int tableid;
            //------------------------------
            //--获取日期、时间、检查者---------
            string date = DateTime.Now.ToString("yyyy/MM/dd");
            // The date and time come from the server clock, and the date is stored as
            // "yyyy/MM/dd". searchInspectionHistory compares the date column with an exact
            // equality, so searches must use the same format.
            string time = DateTime.Now.ToString("HH:mm:ss");

            string username;
            // GetString gives null when the session has no username; that null is later stored as
            // an empty string through the ?? below.
            if (HttpContext.Session.IsAvailable)
                username = HttpContext.Session.GetString("username");
            else
                username = "--";
            //-----------------------------
            try
            {
                conn.Open();//1.打开数据库
                MySqlDataAdapter ad = new MySqlDataAdapter(sqlCommand, conn);
                DataSet ds = new DataSet();
                ad.Fill(ds);
                conn.Close();
                int rows = ds.Tables[0].Rows.Count;
                if (rows <= 0)//数据库中无数据
                {
                    // With an empty table the first save gets tableid 1, because 1 is added below.
                    tableid = 0;//第一次生成，tableid = 0
                }
                else
                {
                    string tableid_str = ds.Tables[0].Rows[0][0].ToString();
                    // A stored tableid that does not parse as an int stops the save before
                    // anything is written.
                    if (!int.TryParse(tableid_str, out tableid))
                        return "tableid error";
                }
                //--组合SQL指令-----------------
                StringBuilder sqlCommandLine = new StringBuilder();
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                // The four shared values are bound once and referenced by every row of the INSERT.
                parameters.Add(new MySqlParameter("@tableid", (tableid + 1).ToString()));
                parameters.Add(new MySqlParameter("@date", date));
                parameters.Add(new MySqlParameter("@time", time));
                parameters.Add(new MySqlParameter("@inspector", username ?? ""));
                sqlCommandLine.Append("INSERT INTO inspectionrecords VALUES ");
                for (int i = 0; i < saveTable.Length; ++i)
                {
                    // Each row tuple starts with null for the auto id, followed by tableid, date,
                    // time and inspector. Then come the 22 row values, so the table is expected to
                    // have 27 columns in this order.
                    sqlCommandLine.Append("(null,@tableid,@date,@time,@inspector,");
                    string[] rowValues = new string[] { saveTable[i].devicename, saveTable[i].axisname, saveTable[i].data1, saveTable[i].data2, saveTable[i].data3, saveTable[i].data4, saveTable[i].data5, saveTable[i].data6, saveTable[i].data7, saveTable[i].data8, saveTable[i].data9, saveTable[i].data10,
                        saveTable[i].data11, saveTable[i].data12, saveTable[i].data13, saveTable[i].data14, saveTable[i].data15, saveTable[i].data16, saveTable[i].data17, saveTable[i].data18, saveTable[i].data19, saveTable[i].data20 };
                    for (int k = 0; k < rowValues.Length; ++k)
                    {
                        // Parameter names are unique per row and field, so row 1, field 0
                        // (devicename) becomes @v1_0. Null fields are bound as empty strings.
                        string pName = "@v" + i + "_" + k;
                        sqlCommandLine.Append(pName).Append(k != rowValues.Length - 1 ? "," : ")");
                        parameters.Add(new MySqlParameter(pName, rowValues[k] ?? ""));
                    }
                    //最后一行不加逗号
                    if (i != saveTable.Length - 1)
                        sqlCommandLine.Append(", ");//为批量添加
                }
                sqlCommand = sqlCommandLine.ToString();
                //----------------------------
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sqlCommand, conn);
                cmd.Parameters.AddRange(parameters.ToArray());
                // For a multi-row INSERT this is the total number of rows inserted, so any
                // positive count is treated as success.
                int dataCount = cmd.ExecuteNonQuery();//受影响行数
                conn.Close();
                cmd.Dispose();
                if (dataCount > 0)
                    returnString = "Save OK";
                else
                    returnString = "Save Error";
            }
            catch (Exception ea)
            {
                returnString = ea.Message;
            }

            return returnString;
        }

        #endregion

        #region 查询历史点检表

        [HttpPost]
        public string searchInspectionHistory()
        {
            // Searches saved rows by inspector, by date, or by both, returning at most 1000 rows
            // in id order as JSON. When both fields are empty it returns "no Data" without
            // querying.
            string sqlCommandLine;
            //---从浏览器页面获取查询参数----
            string insTarget_Name = HttpContext.Request.Form["insName"].ToString();
            string insTarget_Date = HttpContext.Request.Form["insDate"].ToString();
            bool eName, eDate;
            // A missing form field reads as an empty string, which counts as no filter.
            if (insTarget_Name == "" || insTarget_Name == null) eName = true; else eName = false;
            if (insTarget_Date == "" || insTarget_Date == null) eDate = true; else eDate = false;

            //---开始判断----
            if ((eName == true) && (eDate == false))//按日期查询
                sqlCommandLine = "SELECT * FROM inspectionrecords WHERE date=@date ORDER BY id LIMIT 1000";
            else if ((eName == false) && (eDate == true))//按检查者查询
                sqlCommandLine = "SELECT * FROM inspectionrecords WHERE inspector=@inspector ORDER BY id LIMIT 1000";
            else if ((eName == false) && (eDate == false))//按检查者与日期查询
                sqlCommandLine = "SELECT * FROM inspectionrecords WHERE inspector=@inspector AND date=@date ORDER BY id LIMIT 1000";
            else//都没有激活
                return "no Data";

            StringBuilder returnString = new StringBuilder();
            //--基本连接--------------------
            string connString = WebConStr.GetConnStr();
            MySqlConnection conn = new MySqlConnection(connString);
            //--------------------------
            try
            {
                conn.Open();
                MySqlDataAdapter ad = new MySqlDataAdapter(sqlCommandLine, conn);
                // Both parameters are always bound, even when the chosen query uses only one of
                // them.
                ad.SelectCommand.Parameters.AddWithValue("@inspector", insTarget_Name);
                ad.SelectCommand.Parameters.AddWithValue("@date", insTarget_Date);
                DataSet ds = new DataSet();
                ad.Fill(ds);
                conn.Close();

                int cols = ds.Tables[0].Columns.Count;
                int rows = ds.Tables[0].Rows.Count;
                if (rows <= 0)
                    returnString.Append("no Data");
                else
                {
                    // Each saved row is returned with all of its columns, tableid included, so the
                    // client can pass a tableid to deleteInsTable.
                    returnString.Append(ToJson(ds.Tables[0]));
                }
            }
            catch (Exception ea)
            {
                returnString.Append(ea.Message);
            }
            return returnString.ToString();
        }

        #endregion

        #region 删除点检表格

        [HttpPost]
        public string deleteInsTable()
        {
            // Row 0 is the success message and row 1 the failure message; column 0 is Chinese and
            // column 1 is English.
            string[,] returnMessage = new string[2, 2] {
                { "删除点检表成功！", "The inspection table is deleted successfully!" },
                { "删除点检表失败！", "Failed to delete the inspection table!" } };
            // sysLan picks the message column, so it must be 0 or 1.
            int sysLan = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            string id_Str = HttpContext.Request.Form["Tableid"].ToString();
            StringBuilder msg = new StringBuilder();

            string connString = WebConStr.GetConnStr();
            string sqlCommandLine = "DELETE FROM inspectionrecords WHERE tableid=@tableid";

            MySqlConnection conn = new MySqlConnection(connString);
            try
            {
                conn.Open();//1.打开数据库
                MySqlCommand cmd = new MySqlCommand(sqlCommandLine, conn);
                cmd.Parameters.AddWithValue("@tableid", id_Str);
                int rowNum = cmd.ExecuteNonQuery();
                conn.Close();
                cmd.Dispose();

                // ExecuteNonQuery returns the number of deleted rows. Zero matches, for example an
                // unknown tableid, still reaches the first branch.
                if (rowNum >= 0)
                    return returnMessage[0, sysLan];
                else
                    return returnMessage[1, sysLan];
            }
            catch (Exception e)
            {
                string c = e.Message;
                msg.Append(c);
            }
            return msg.ToString();
        }

        #endregion

        #region 内部函数
        /// <summary>
        /// 从数据库读取实时数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="paraName">参数名</param>
        /// <param name="dbName">数据库名</param>
        /// <returns></returns>
        private DataSet readRealDataFromDB(string tableName, string paraName, string dbName)
        {
            // Reads the newest 200 rows of a monthly table with the key columns first, then the
            // requested parameter columns in the order given. "IN" adds the device and inverter
            // name columns, while "DT" adds line name, device name and machine type. The callers
            // read those key columns by position.
            DataSet ds = new DataSet();
            string connString, sqlCommandLineHead;
            if (dbName == "IN")
            {
                connString = WebConStr.GetConnStr();
                sqlCommandLineHead = "SELECT 设备名称,变频器名称,";
            }
            else if (dbName == "DT")
            {
                connString = WebConStr.GetConnStr_DT();
                sqlCommandLineHead = "SELECT 产线名称,设备名称,机械类型,";
            }
            else
            {
                connString = "";
                sqlCommandLineHead = "";
            }
            MySqlConnection conn = new MySqlConnection(connString);
            // Each name is wrapped in backticks with any backtick inside doubled, so a`b becomes
            // `a``b`. The list "a,b" becomes `a`,`b`.
            string quotedParaName = string.Join(",", paraName.Split(',').Select(p => "`" + p.Replace("`", "``") + "`"));
            // Rows come newest first. The row search in the getTableDataBy methods stops at the
            // first match, so each axis gets its most recent values.
            string sqlCommandLine = sqlCommandLineHead + quotedParaName + " FROM " + tableName + " ORDER BY Id DESC LIMIT 200";
            //------------------------------

            try
            {
                conn.Open();
                MySqlDataAdapter ad = new MySqlDataAdapter(sqlCommandLine, conn);
                ad.Fill(ds);
                conn.Close();
            }
            catch (Exception ea)
            {
                // On failure an empty table is ensured, so callers that read Tables[0] see zero
                // rows and fill the cells with "-" instead of throwing.
                string a = ea.Message;
                conn.Dispose();
                if (ds.Tables.Count == 0)
                    ds.Tables.Add(new DataTable());
            }
            return ds;
        }

        /// <summary>
        /// 生成DO表对应的格式
        /// </summary>
        /// <returns></returns>
        private string getTableDataByDO(axisInfo thisAxis, bool checkDO, bool thisDSisNull, DataSet thisDS, int thisCount)
        {
            // Returns thisCount cells of the form "value;" for the axis, or "-;" for each cell
            // when the group does not apply, has no rows, or has no row for this axis. When
            // thisDSisNull is true the count is 0, so nothing is emitted.
            StringBuilder sb = new StringBuilder();
            int i, j;
            bool getOK = false;

            if (checkDO)//符合条件，开始搜寻轴
            {
                if (thisDSisNull == false)
                {
                    int rows = thisDS.Tables[0].Rows.Count;
                    if (rows <= 0)
                    {
                        for (i = 0; i < thisCount; ++i)
                            sb.Append("-;");
                    }
                    else
                    {

                        for (i = 0; i < rows; ++i)
                        {
                            // Column 0 must equal the device name and column 1 the axis name, as
                            // text.
                            if ((thisAxis.deviceName == thisDS.Tables[0].Rows[i][0].ToString()) && (thisAxis.axisName == thisDS.Tables[0].Rows[i][1].ToString()))
                            {
                                for (j = 0; j < thisCount; ++j)
                                {
                                    // The values start at column 2, right after the two key
                                    // columns added by readRealDataFromDB.
                                    sb.Append(thisDS.Tables[0].Rows[i][j + 2].ToString()).Append(";");
                                }
                                getOK = true;
                                break;
                            }
                        }
                        // An axis with no row in the newest 200 rows still gets its full number of
                        // placeholders, so the columns stay aligned.
                        if (getOK == false)
                        {
                            for (i = 0; i < thisCount; ++i)
                                sb.Append("-;");
                        }
                    }
                }
            }
            else//不符合条件
            {
                for (i = 0; i < thisCount; ++i)
                    sb.Append("-;");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 生成UD表对应的格式
        /// </summary>
        /// <returns></returns>
        private string getTableDataByUD(axisInfo thisAxis, bool checkDO, bool thisDSisNull, DataSet thisDS, int thisCount)
        {
            // Works like getTableDataByDO, except that an axis whose hasUserDefined is "0" gets
            // only placeholders. When checkDO is false nothing is emitted at all.
            StringBuilder sb = new StringBuilder();
            int i, j;
            bool getOK = false;

            if (checkDO == true)//符合条件，开始搜寻轴
            {
                if (thisDSisNull == false)
                {
                    if (thisAxis.hasUserDefined == "0")//还未定义
                    {
                        for (i = 0; i < thisCount; ++i)
                            sb.Append("-;");
                    }
                    else
                    {
                        int rows = thisDS.Tables[0].Rows.Count;
                        if (rows <= 0)
                        {
                            for (i = 0; i < thisCount; ++i)
                                sb.Append("-;");
                        }
                        else
                        {

                            for (i = 0; i < rows; ++i)
                            {
                                if ((thisAxis.deviceName == thisDS.Tables[0].Rows[i][0].ToString()) && (thisAxis.axisName == thisDS.Tables[0].Rows[i][1].ToString()))
                                {
                                    for (j = 0; j < thisCount; ++j)
                                    {
                                        sb.Append(thisDS.Tables[0].Rows[i][j + 2].ToString()).Append(";");
                                    }
                                    getOK = true;
                                    break;
                                }
                            }
                            if (getOK == false)
                            {
                                for (i = 0; i < thisCount; ++i)
                                    sb.Append("-;");
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 生成DT表对应的格式
        /// </summary>
        /// <returns></returns>
        private string getTableDataByDT(axisInfo thisAxis, string thisMtype, bool checkDO, bool thisDSisNull, DataSet thisDS, int thisCount)
        {
            // Works like getTableDataByDO for one machine type. A row must also carry thisMtype
            // (M, C, G or L) in its third column. The DataSet passed in holds only the key columns
            // and this type's parameters.
            StringBuilder sb = new StringBuilder();
            int i, j;
            bool getOK = false;

            if (checkDO)//符合条件，开始搜寻轴
            {
                if (thisDSisNull == false)
                {
                    int rows = thisDS.Tables[0].Rows.Count;
                    if (rows <= 0)
                    {
                        for (i = 0; i < thisCount; ++i)
                            sb.Append("-;");
                    }
                    else
                    {

                        for (i = 0; i < rows; ++i)
                        {
                            // The same device and axis can have rows for several machine types, so
                            // the machine type is part of the match.
                            if ((thisAxis.deviceName == thisDS.Tables[0].Rows[i][0].ToString()) && (thisAxis.axisName == thisDS.Tables[0].Rows[i][1].ToString()) && (thisMtype == thisDS.Tables[0].Rows[i][2].ToString()))
                            {
                                for (j = 0; j < thisCount; ++j)
                                {
                                    // The values start at column 3, after the line, device and
                                    // machine-type columns.
                                    sb.Append(thisDS.Tables[0].Rows[i][j + 3].ToString()).Append(";");
                                }
                                getOK = true;
                                break;
                            }
                        }
                        if (getOK == false)
                        {
                            for (i = 0; i < thisCount; ++i)
                                sb.Append("-;");
                        }
                    }
                }
            }
            else//不符合条件
            {
                for (i = 0; i < thisCount; ++i)
                    sb.Append("-;");
            }
            return sb.ToString();
        }

        private string classifyPara(paraInfo[] pl, string dtp)
        {
            // Joins the recordname of every parameter whose devicetype equals dtp, in list order.
            // It returns "0" when none match, and the callers test for that sentinel.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pl.Length; ++i)
            {
                if (pl[i].devicetype == dtp)
                {
                    sb.Append(pl[i].recordname).Append(",");
                }
            }
            // The sentinel "0" stands for no parameters; an empty result is never returned.
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);//去除最后的逗号
            else
                sb.Append("0");
            return sb.ToString();//返回参数名称列表
        }

        /// <summary>
        /// 返回以逗号分隔的字符数量
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private int calCount(string inStr)
        {
            // Counts the comma-separated items: "a,b,c" gives 3. Any string without a comma, even
            // an empty one, gives 1, which is why callers test for "0" before calling it.
            string[] cache = inStr.Split(',');
            return cache.Length;
        }

        /// <summary>
        /// 转化为Json字符串
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string ToJson(DataTable dt)
        {
            // Turns each row into a dictionary of column name to string value and serializes the
            // list as a JSON array of objects. DBNull values become "" through ToString.
            ArrayList dataArr = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> pItem1 = new Dictionary<string, object>();
                foreach (DataColumn dc in dt.Columns)
                    pItem1.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                dataArr.Add(pItem1);
            }
            return JsonConvert.SerializeObject(dataArr);
        }

        private string currentYearMonth()
        {
            // Gives the four-digit year, an underscore and the two-digit month, so month 3 ends in
            // "_03". The result is appended to the monthly table prefixes.
            return DateTime.Now.ToString("yyyy_MM");
        }

        private DataSet selectDTColumns(DataSet ds, bool isNull, string paraName)
        {
            // When there is no data to cut, the DataSet is returned unchanged. getTableDataByDT
            // then sees zero rows, or is not reached when isNull is true, and fills placeholders.
            if (isNull || paraName == "0" || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return ds;
            // The columns kept are the three key columns followed by this machine type's
            // parameters, in the order classifyPara returns them.
            string[] cols = new[] { "产线名称", "设备名称", "机械类型" }.Concat(paraName.Split(',')).ToArray();
            DataSet result = new DataSet();
            // ToTable with distinct set to false copies all rows but keeps only the named columns,
            // in the order given.
            result.Tables.Add(new DataView(ds.Tables[0]).ToTable(false, cols));
            return result;
        }
        #endregion
    }
}
