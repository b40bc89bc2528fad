/*
 * Holds Program's shared static state: database and table names, lookup tables of parameter
 * numbers with type tags, timer intervals, and the flags and lock used across threads. The methods
 * do periodic database work. They read a key row, prune rows in month-suffixed tables, create
 * yearly tables and drop those six months old, and post datarecord rows to a URL stored in
 * protocoloptions. Two helpers regroup per-unit work items into arrays for worker threads: one
 * deals them round-robin into groups of a fixed size, the other groups them by HostIP into about
 * ten slots. A third helper builds random input for testing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// Built when the type initialises, with 100 rows of 24 string columns in VectorInfo.
            /// This 100 is a separate literal from MaxCUnumber, so changing one does not change the
            /// other.
            /// </summary>
            private static SINAMICSInvert Inverter = new SINAMICSInvert(100);
            public static int MaxCUnumber = 100;
            /// <summary>
            /// Used by CUnumbers to decrypt the stored key text.
            /// </summary>
            static Dec.Enc enc = new Dec.Enc();
            /// <summary>
            /// Database name passed as the first argument to every MySQL call in this class.
            /// </summary>
            public static string SQLname = "inverteredge_v4_0_1";
            /// <summary>
            /// The realdata base names are completed with a year_month suffix in DelValidData and
            /// CreatNewAllTableOneYear, or passed as bases to the yearly-table helpers.
            /// </summary>
            public static string SQLRealDataSheetName = "realdata";
            public static string SQLRealData_ALMSheetName = "realdata_alm";
            public static string SQLRealData_SLMSheetName = "realdata_slm";
            public static string SQLRealData_BLMSheetName = "realdata_blm";
            public static string SQLRealData_CUSheetName = "realdata_cu";
            public static string SQLEventDataSheetName = "eventrecord";
            public static string SQLEventDataSheetNameEN = "eventrecord_en";
            public static string SQLFaultSheetName = "faultrecord";
            public static string SQLinverterFaultSheetName = "inverterfaultrecord";
            public static string SQLInfeedFaultSheetName = "infeedfaultrecord";
            public static string SQLLastFaultSheetName = "inforecord";
            public static string SQLInverterParameter = "inverterparameter";
            public static string SQLAsset = "assetrecord";
            public static string SQLCurrentRecord = "currentrecord";
            public static string SQLDataRecord = "datarecord";
            public static string SQLUserConfig = "userdataconfig";
            public static string SQLUserDefined = "userdefined";
            public static string SQLParameters = "parametersetting";
            public static string SQLBackupPath = "databackup";
            public static string SQLDataPath = "Data";
            public static string SQLInverterConfig = "inverterconfig";
            public static string SQLInverterConfigKey = "inverterconfigfilter";
            /// <summary>
            /// Two-column rows pair a parameter number with a type tag (i16, u16, u32 or float).
            /// </summary>
            public static string[,] P107 = { { "107", "i16" }, { "101", "u16" } };
            public static string[,] asset = { { "203", "i16" }, { "200", "u16" }, { "300", "i16" }, { "301", "u16" }, { "304", "float" }, { "305", "float" }, { "307", "float" }, { "310", "float" }, { "311", "float" }, { "400", "i16" } };
            /// <summary>
            /// Three-column rows hold a parameter number, a type tag and a third value, so one
            /// number can appear twice with different third values, as 37 does here with 3 and 1.
            /// This table and the two below each have 23 rows with the same type tag at each
            /// position, and differ only in some numbers and third values.
            /// </summary>
            public static string[,] S120MMParamters = { { "2", "i16","0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float","0" }, { "62", "float", "0" }, { "63", "float", "0" }, { "68", "float", "0" }, { "79", "float", "0" }, { "80", "float", "0" }, { "37", "float", "3" }, { "35", "float", "0" }, { "37", "float", "1" }, { "32", "float", "0" }, { "76", "float", "0" }, { "78", "float", "0" }, { "251", "u32", "0" }, { "207", "float", "0" }, { "305", "float", "0" },{ "1801", "float", "0" }, { "39","float","1" }, { "39","float","2" } };
            public static string[,] SL150MMParamters = { { "2", "i16","0" }, { "2131", "u16","0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "62", "float", "0" }, { "62", "float", "0" }, { "63", "float", "0" }, { "68", "float", "0" }, { "79", "float", "0" }, { "80", "float", "0" }, { "37", "float", "3" }, { "35", "float", "0" }, { "37", "float", "1" }, { "32", "float", "0" }, { "76", "float", "0" }, { "78", "float", "0" }, { "251", "u32", "0" }, { "207", "float", "0" }, { "305", "float", "0" },{ "62", "float", "0" },{ "42","float","1" }, { "42","float","2" } };
            public static string[,] G120Paramters = { { "2", "i16","0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float", "0" }, { "62", "float", "0" }, { "63", "float", "0" }, { "68", "float", "0" }, { "31", "float", "0" }, { "33", "float", "0" }, { "37", "float", "3" }, { "35", "float", "0" }, { "37", "float", "0" }, { "32", "float", "0" }, { "76", "float", "0" }, { "78", "float", "0" }, { "251", "u32", "0" }, { "207", "float", "0" }, { "305", "float", "0" },{ "1801", "float", "0" }, { "39","float","1" }, { "39","float","2" } };
            /// <summary>
            /// The four tables here share leading rows. BLM is ALM's first six rows and SLM is
            /// ALM's first twelve; ALM adds two more. CU keeps only the first three rows plus one
            /// of its own.
            /// </summary>
            public static string[,] CUParamters = { { "2", "i16","0" }, { "2131", "u16","0" }, { "2132", "u16", "0" },{ "9976","float","0" } };
            public static string[,] BLMParamters = { { "2", "i16","0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float", "0" } };
            public static string[,] SLMParamters = { { "2", "i16","0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float", "0" }, { "66", "float", "0" }, { "68", "float", "0" }, { "82", "float", "0" }, { "3405", "u16", "0" }, { "3661", "float", "0" }, { "3662", "float", "0" } };
            public static string[,] ALMParamters = { { "2", "i16", "0" }, { "2131", "u16", "0" }, { "2132", "u16", "0" }, { "898", "u16", "0" }, { "899", "u16", "0" }, { "70", "float", "0" }, { "66", "float", "0" }, { "68", "float", "0" }, { "82", "float", "0" }, { "3405", "u16", "0" }, { "3661", "float", "0" }, { "3662", "float", "0" }, { "74", "float", "0" }, { "88", "float", "0" } };
            /// <summary>
            /// Eight rows. The value array on the next line also has eight entries, so keep the two
            /// in step when editing either one.
            /// </summary>
            public static string[,] inverterTrace1SettingParameterNo = { { "4710", "i16", "0" }, { "4715", "u32", "0" }, { "4716", "u32", "0" }, { "4720", "float", "0" }, { "4721", "float", "0" }, { "4722", "float", "0" }, { "4723", "float", "0" }, { "4711", "u32", "0" } };
            public static string[] inverterTrace1SettingParameterValue = { "6", "8", "8", "4", "4096", "-2048", "4", "0" };

            /// <summary>
            /// Seven values, the same length as the trace 2 table on the next line. Every row in
            /// that table carries third value 1, where the trace 1 rows carry 0.
            /// </summary>
            public static string[] inverterTrace2SettingParameterValue = { "2", "1", "0.25", "300.25", "-30", "0.25", "1" };
            public static string[,] inverterTrace2SettingParameterNo = { { "4710", "i16", "1" }, { "4712", "float", "1" }, { "4720", "float","1" }, { "4721", "float", "1" }, { "4722", "float", "1" }, { "4723", "float", "1" }, { "4711", "u32", "1" } };

            /// <summary>
            /// Eight rows, the same count as the trace 1 trigger and record lists below.
            /// </summary>
            public static string[,] inverterTrace1SettingSignalParameterNo = { { "4730", "u32", "0" }, { "4731", "u32", "0" }, { "4732", "u32", "0" }, { "4733", "u32", "0" }, { "4734", "u32", "0" }, { "4735", "u32", "0" }, { "4736", "u32", "0" }, { "4737", "u32", "0" } };
            public static string[] inverterTrace1FaultTriggerMMParameterNo = { "62", "63", "70", "79", "68", "2131", "75", "77" };
            /// <summary>
            /// Four rows of number and third value, the same count as
            /// inverterTrace2RecordParameterNo.
            /// </summary>
            public static string[,] inverterTrace2FaultTriggerMMParameterNo = { { "69", "0" }, { "69", "1" }, { "69", "2" }, { "66", "0" } };
            public static string[] inverterTrace1FaultTriggerLMParameterNo = { "66", "82", "2131", "70", "68", "72", "3661", "3662" };
            public static string[] inverterTrace1RecordParameterNo = { "4740", "4741", "4742", "4743", "4744", "4745", "4746", "4747" };
            public static string[] inverterTrace2RecordParameterNo = { "4750", "4751", "4752", "4753" };
            /// <summary>
            /// The fault and alarm tables have nine rows each, but their type tags differ at some
            /// positions.
            /// </summary>
            public static string[,] faultParameterNo = { { "952", "u16" }, { "945", "u16" }, { "949", "u16" }, { "948", "u32" }, { "2109", "u32" }, { "3120", "u32" }, { "3122", "u32" }, { "2130", "u16" }, { "2136", "u16" } };
            public static string[,] alarmParameterNo = { { "2111", "u16" }, { "2122", "u16" }, { "2124", "i32" }, { "2123", "u32" }, { "2125", "u32" }, { "3121", "u32" }, { "3123", "u32" }, { "2145", "u16" }, { "2146", "u16" } };
            /// <summary>
            /// 22 rows. The table on the next line has 17: it lacks 296, 297, 650, 651, 39 and
            /// 1800, and adds 42.
            /// </summary>
            public static string[,] MMfixparameters = { { "296", "u16" }, { "297", "u16" }, { "251", "u32" }, { "252", "u32" }, { "650", "u32" }, { "651", "u32" }, { "39", "float" }, { "207", "float" }, { "67", "float" }, { "305", "float" }, { "333", "float" }, { "1084", "float" }, { "1087", "float" }, { "1530", "float" }, { "1531", "float" }, { "1538", "float" }, { "1539", "float" }, { "2002", "float" }, { "2003", "float" }, { "115", "float" }, { "1800", "float" }, { "210", "u16" } };
            public static string[,] SL150MMfixparameters = { { "251", "u32" }, { "252", "u32" }, { "42", "float" }, { "207", "float" }, { "67", "float" }, { "305", "float" }, { "333", "float" }, { "1084", "float" }, { "1087", "float" }, { "1530", "float" }, { "1531", "float" }, { "1538", "float" }, { "1539", "float" }, { "2002", "float" }, { "2003", "float" }, { "115", "float" }, { "210", "u16" } };
            public static string[,] CUfixparameters = { { "9976", "float" }, { "18", "u32" } };
            public static string[,] QualityParameter = { { "37", "float" } };
            /// <summary>
            /// The outer array is sized by CUnumber; each inner array stays null until it is
            /// assigned.
            /// </summary>
            public static ThreadParameterStruct[][] DataToThread = new ThreadParameterStruct[CUnumber][];
            /// <summary>
            /// Created unsignalled, so a WaitOne on it blocks until Set is called.
            /// </summary>
            static System.Threading.ManualResetEvent envent = new System.Threading.ManualResetEvent(false);
            public static int AuxCount = 0;
            public static MySQL.MySQLReturnDate MySQLBackup = new MySQL.MySQLReturnDate();
            /// <summary>
            /// 24*60*60*1000 = 86,400,000 ms, one day, which AuxThread uses as its timer interval.
            /// OPCAuxtime on the next line is half of that: 43,200,000 ms.
            /// </summary>
            public static int Auxtime = 24 * 60 * 60 * 1000;
            public static int OPCAuxtime = 24 * 60 * 60 * 1000 / 2;
            public static bool AuxThreadActive = false;
            public static bool configok = false;
            public static bool boolValue = false;
            /// <summary>
            /// Shared lock object for code that must not run on two threads at once.
            /// </summary>
            public static object lockObj = new object();
            public static bool stopMainThread = false;
            public static string InverterEdgeVersion = "4.0.0";
            /// <summary>
            /// Polls the licensekey table until it holds a row, decrypts column 1 of the first row,
            /// and writes one character of the result back through MySQL.UpdateLifeDays.
            /// </summary>
            private static void CUnumbers()
            {
                string readTable = "licensekey";
                bool flag = false;
                // No delay between attempts, so while the table is empty the query repeats
                // continuously and the method does not return.
                while (flag == false)
                {                                
                       DataTable dtFrom = MySQL.ReadDataFromSQL(SQLname, readTable);
                        if (dtFrom.Rows.Count != 0)
                        {
                            string a = dtFrom.Rows[0][1].ToString();
                            // Substring(13) and Substring(10, 3) below both need the decrypted
                            // text to be at least 13 characters; a shorter text throws, and
                            // nothing here catches it.
                            string b = enc.DesDecrypt(a);
                            int len = b.Length;
                            string lastdate = b.Substring(13);
                            // Characters 10–12 must be digits, or Convert.ToInt32 throws a
                            // FormatException that leaves this method.
                            int cusum = Convert.ToInt32(b.Substring(10, 3));
                            string date = "20" + b.Substring(4, 2) + "-" + b.Substring(6, 2) + "-" + b.Substring(8, 2);
                            string littlecu = b.Substring(0, 4);
                            // Takes the last of the first four characters, i.e. the character at
                            // index 3, which is the only extracted value written back.
                            string littlecus = littlecu.Substring(littlecu.Length - 1, 1);
                            MySQL.UpdateLifeDays(SQLname, readTable, "CUnumber", "1", littlecus);
                            flag = true;
                        }
                } 
            }
            /// <summary>
            /// Builds the current year_month suffix, asks MySQL.SQLDataExistDay for that month's
            /// realdata table, and runs DelWrongStatus with its LastDay on four of the month
            /// tables.
            /// </summary>
            public static void DelValidData()
            {
                string dayOffive = "";
                string month;
                DateTime date = DateTime.Now;
                date = date.ToLocalTime();
                // "yyyy_MM_dd" cut to seven characters leaves year, underscore and month; appended
                // to a base name, this gives the month table name.
                month = date.ToString("yyyy_MM_dd").Substring(0, 7);
                MySQL.MySQLReturnDate Mdate = new MySQL.MySQLReturnDate();
                Mdate = MySQL.SQLDataExistDay(SQLname, SQLRealDataSheetName + month);
                dayOffive = Mdate.LastDay;
                // Only the realdata, ALM, BLM and SLM month tables are passed; the CU table is
                // not.
                MySQL.DelWrongStatus(SQLname, SQLRealDataSheetName + month,dayOffive );
                MySQL.DelWrongStatus(SQLname, SQLRealData_ALMSheetName + month, dayOffive);
                MySQL.DelWrongStatus(SQLname, SQLRealData_BLMSheetName + month, dayOffive);
                MySQL.DelWrongStatus(SQLname, SQLRealData_SLMSheetName + month, dayOffive);
            }
            /// <summary>
            /// Sends the datarecord rows for one date to the URL stored in protocoloptions. Each
            /// row becomes a list of named KPI values, filtered by the protocolpost settings, with
            /// a timestamp.
            /// </summary>
            public static void WriteDatarecodToProtocol()
            {
                ArrayList rs = new ArrayList();
                ArrayList posttag = new ArrayList();
                ArrayList poststring = new ArrayList();
                ArrayList posttagnumber = new ArrayList();
                int selecttag = 0;
                int rownumber = 0;
                string edgeID = "";
                string chinese="";
                DateTime date = DateTime.Now;
                date = date.ToLocalTime();
                // Two-digit day of the month today, used later to reset Currentday.
                chinese = date.ToString("yyyy/MM/dd").Substring(8,2);
                date = DateTime.Now;
                date = date.ToLocalTime();
                // The first two characters of "HH:ss:G" are the 24-hour clock hour, so the method
                // only acts from 04:00 onward.
                if (Convert.ToInt32(date.ToString("HH:ss:G").Substring(0, 2)) > 3)
                {
                    string dtnew = MySQL.GetDateForSendDatarecord(SQLname, "datarecord");
                    if (dtnew.Length>=9)
                    {
                        // Characters 8–9 of the date string returned for datarecord are taken as
                        // that record's day and stored in the shared Currentday field.
                        Currentday = dtnew.Substring(8, 2);
                        Console.WriteLine(chinese + "," + Currentday);
                        try
                        {
                            DataTable dt1 = MySQL.ReadDataFromSQL(SQLname, "protocolpost");
                            rownumber = dt1.Rows.Count;
                            string tablename = "datarecord";
                            DataTable dt2 = MySQL.GetDatarecord(SQLname, tablename, dtnew);
                            DataTable dt3 = MySQL.ReadDataFromSQL(SQLname, "protocoloptions");
                            DataTable dt4 = MySQL.ReadDataFromSQL(SQLname, "inverterparameter");
                            // Column 4 of the first protocoloptions row is the target URL and
                            // column 5 the edge ID; an empty table throws here and ends in the
                            // catch.
                            string url = dt3.Rows[0][4].ToString();
                            edgeID = dt3.Rows[0][5].ToString();
                            for (int i = 0; i < rownumber; i++)
                            {
                                if (dt1.Rows[i][4].ToString() != null)
                                {
                                    if (dt1.Rows[i][4].ToString() == "KPI")
                                    {
                                        selecttag++;
                                    }
                                }
                            }
                            // Among protocolpost rows marked KPI, a flag of "1" in column 5 adds
                            // the tag name in column 3 to posttag. Any other flag records that
                            // row's index i in posttagnumber, in increasing order.
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                if (dt1.Rows[i][4].ToString() == "KPI")
                                {
                                    if (dt1.Rows[i][5].ToString() == "1")
                                    {
                                        posttag.Add(dt1.Rows[i][3].ToString());
                                    }
                                    else
                                    {
                                        posttagnumber.Add(i);

                                    }
                                }
                            }
                            if (dt2.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt2.Rows.Count; i++)
                                {
                                    // Copies column 7 of the matching inverterparameter row into
                                    // column 61 of the datarecord row, matching on columns 1 and
                                    // 2. If several rows match, the last one wins.
                                    for (int j = 0; j < dt4.Rows.Count; j++)
                                    {
                                        if (dt2.Rows[i][2].ToString() == dt4.Rows[j][2].ToString() && dt2.Rows[i][1].ToString() == dt4.Rows[j][1].ToString())
                                        {
                                            dt2.Rows[i][61] = dt4.Rows[j][7].ToString();
                                        }
                                    }
                                }
                                for (int i = 0; i < dt2.Rows.Count; i++)
                                {
                                    // Takes every column from 3 to the end as strings, so
                                    // protocolpost row i is treated as datarecord column i + 3.
                                    for (int j = 3; j < dt2.Columns.Count; j++)
                                    {
                                        rs.Add(dt2.Rows[i][j].ToString());
                                    }
                                    int retag = 0;
                                    for (int k = 0; k < posttagnumber.Count; k++)
                                    {
                                        // Each removal shifts later items left by one, so
                                        // subtracting retag keeps the remaining positions valid.
                                        // This relies on posttagnumber being ascending. For
                                        // example, removing indexes 2 and 5 removes position 2,
                                        // then position 4.
                                        rs.RemoveAt(Convert.ToInt16(posttagnumber[k])-retag);
                                        retag++;
                                    }
                                    for (int k = 0; k < rs.Count; k++)
                                    {
                                        // posttag must have at least as many entries as rs has
                                        // values left. If not, the index throws, control goes to
                                        // the catch below, and the remaining rows are not sent.
                                        // Each name is column 1, "_", column 3 and the tag.
                                        poststring.Add(dt2.Rows[i][1].ToString() + "_" + dt2.Rows[i][3].ToString() + posttag[k]);
                                    }
                                    string reString = EventPublish.RealDataPost(edgeID, poststring, rs, dt2.Rows[i][1].ToString(), dt2.Rows[i][2].ToString());
                                    // The payload holds the row's column 3 formatted as a
                                    // timestamp, and the "plc" string built by
                                    // EventPublish.RealDataPost.
                                    Dictionary<string, string> field = new Dictionary<string, string>()
                                    {
                                        { "timestamp", Convert.ToDateTime(dt2.Rows[i][3]).ToString("yyyy-MM-dd HH:mm:ss") },
                                    };
                                    field.Add("plc", reString);
                                    Dictionary<string, string> devicePoint = field;
                                    MethodLibrary.WriteLog(MySQL.Logpath, Convert.ToDateTime(dt2.Rows[i][3]).ToString("yyyy-MM-dd HH:mm:ss") + reString);
                                    date = DateTime.Now;
                                    date = date.ToLocalTime();
                                    date.ToString("yyyy-MM-dd HH:mm:ss");
                                    string postpipe = EventPublish.Post(url, devicePoint);
                                    MethodLibrary.WriteLog(MySQL.Logpath, "写入datarecord," + edgeID  + "," + url + ","+ dt2.Rows[i][2].ToString()+ "," + postpipe + "," + Convert.ToDateTime(dt2.Rows[i][3]).ToString("yyyy-MM-dd HH:mm:ss"));
                                    // Cleared per row so each post carries only that row's values
                                    // and names.
                                    rs.Clear();
                                    poststring.Clear();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MethodLibrary.WriteLog(MySQL.Logpath, "写入post-datarecord错误，" + ex.ToString());
                        }
                        // Runs whether or not the try body failed, resetting Currentday to today's
                        // day.
                        Currentday = chinese;
                        Console.WriteLine(chinese + "," + Currentday);
                    }
                    
                }

            }
            /// <summary>
            /// Asks the MySQL helper to create yearly tables for nine base names. If the realdata
            /// table for six months back exists, it also calls DelHistoryTable for the same nine
            /// names.
            /// </summary>
            public static void CreatNewAllTableOneYear()
            {
                MySQL.CreatNewTableOneYear(SQLRealDataSheetName);
                MySQL.CreatNewTableOneYear(SQLRealData_ALMSheetName);
                MySQL.CreatNewTableOneYear(SQLRealData_BLMSheetName);
                MySQL.CreatNewTableOneYear(SQLRealData_CUSheetName);
                MySQL.CreatNewTableOneYear(SQLRealData_SLMSheetName);
                MySQL.CreatNewTableOneYear(SQLUserDefined);
                MySQL.CreatNewTableOneYear(SQLInfeedFaultSheetName);
                MySQL.CreatNewTableOneYear(SQLinverterFaultSheetName);
                MySQL.CreatNewTableOneYear(SQLEventDataSheetName);
                // Despite the name, this value is passed to AddMonths below, so the probe looks at
                // the month six months earlier. It is also the count given to DelHistoryTable.
                int Hour = 6;
                string tablestring = SQLRealDataSheetName;
                string month;
                DateTime date = DateTime.Now;
                date = date.ToLocalTime();
                date = date.AddMonths(-Hour);
                month = tablestring + date.ToString("yyyy_MM_dd").Substring(0, 7);
                // Only the realdata month table is checked; the other eight are deleted on that
                // one result.
                if (MySQL.GetAllTableName(SQLname, month).ContainSheetName)
                {
                    MySQL.DelHistoryTable(SQLRealDataSheetName, Hour);
                    MySQL.DelHistoryTable(SQLRealData_ALMSheetName, Hour);
                    MySQL.DelHistoryTable(SQLRealData_BLMSheetName, Hour);
                    MySQL.DelHistoryTable(SQLRealData_CUSheetName, Hour);
                    MySQL.DelHistoryTable(SQLRealData_SLMSheetName, Hour);
                    MySQL.DelHistoryTable(SQLUserDefined, Hour);
                    MySQL.DelHistoryTable(SQLinverterFaultSheetName, Hour);
                    MySQL.DelHistoryTable(SQLInfeedFaultSheetName, Hour);
                    MySQL.DelHistoryTable(SQLEventDataSheetName, Hour);
                }
            }
            /// <summary>
            /// 重组数据数组使得每个元素中的数目均等
            /// </summary>
            /// <param name="dataToThread"></param>
            /// <param name="newGroupSize"></param>
            /// <returns></returns>
            public static ThreadParameterStruct[][] ReorganizeData(ThreadParameterStruct[][] dataToThread, int newGroupSize)
            {
                int numOfOldGroups = dataToThread.Length;
                // The unit count is summed over all old groups. For example, 4 groups of 3 with
                // newGroupSize 5 give ceil(12/5) = 3 new groups.
                int numOfNewGroups = (int)Math.Ceiling((double)dataToThread.Sum(g => g.Length) / newGroupSize);
                ThreadParameterStruct[][] newArrays = new ThreadParameterStruct[numOfNewGroups][];

                // Units are dealt round-robin: unit number index goes to group index %
                // numOfNewGroups, at slot index / numOfNewGroups. With 12 units and 3 groups, unit
                // 7 lands in group 1, slot 2. Each group gets 4 units in a 5-slot array, so slot 4
                // keeps the element type's default value.
                int index = 0;
                for (int i = 0; i < numOfOldGroups; i++)
                {
                    for (int j = 0; j < dataToThread[i].Length; j++)
                    {
                        // Each group array is created on first use with newGroupSize slots. Since
                        // total ≤ numOfNewGroups × newGroupSize, the slot index never passes the
                        // end. With no units, numOfNewGroups is 0, the loops never run, and an
                        // empty array is returned.
                        if (newArrays[index % numOfNewGroups] == null)
                        {
                            newArrays[(index % numOfNewGroups)] = new ThreadParameterStruct[newGroupSize];
                        }
                        newArrays[(index % numOfNewGroups)][index / numOfNewGroups] = dataToThread[i][j];
                        index++;
                    }
                }
                return newArrays;
            }
            /// <summary>
            /// Builds random input of about 100 units. Each outer entry is either one "Non-S120"
            /// unit with its own IP, or 1–6 "S120" units sharing one IP.
            /// </summary>
            private static ThreadParameterStruct[][] GenerateTestArray()
            {
                Random random = new Random();
                int repeateTimes = 100;
                int r = 0;
                ThreadParameterStruct[][] testUnsorted = new ThreadParameterStruct[repeateTimes][];
                for (int i = 0; i < repeateTimes; i++)
                {
                    if (random.Next(0, 2) == 0)
                    {
                        /// 单CU电池矢量
                        testUnsorted[i] = new ThreadParameterStruct[1];
                        testUnsorted[i][0].VectorType = "Non-S120";
                        testUnsorted[i][0].HostIP = GenerateRandomIP();
                        r++;
                    }
                    else
                    {
                        int numberOfCUs = random.Next(1, 7); // 电池矢量里CU的个数
                        testUnsorted[i] = new ThreadParameterStruct[numberOfCUs];
                        string ip = GenerateRandomIP();
                        for (int j = 0; j < numberOfCUs; j++)
                        {
                            testUnsorted[i][j].VectorType = "S120";
                            testUnsorted[i][j].HostIP = ip;
                            r++;
                        }
                    }
                    // Stops once at least 100 units exist, which can overshoot to 105. The outer
                    // slots never filled stay null and are dropped by the Where on the next line.
                    if (r >= repeateTimes)
                    {
                        break;
                    }
                }
                ThreadParameterStruct[][] filteredTest = testUnsorted.Where(x => x != null).ToArray();
                return filteredTest;
            }

            private static string GenerateRandomIP()
            {
                Random random = new Random();
                // The third octet is 0–169 and the fourth 1–100, so different calls can repeat an
                // address and merge groups in ReorganizeArray.
                return "192.168." + random.Next(0, 170) + "." + random.Next(1, 101);
            }

            /// <summary>
            /// 测试数值分割，使用随机生成100个电池的数据来实现小于等于10个电池线程，超过10个电池数据减少至10个线程
            /// </summary>
            /// <param name="test"></param>
            /// <returns></returns>
            private static ThreadParameterStruct[][] ReorganizeArray(ThreadParameterStruct[][] test)
            {
                // Every unit with the same HostIP ends up in one list, whatever outer array it
                // came from.
                Dictionary<string, List<ThreadParameterStruct>> ipData = new Dictionary<string, List<ThreadParameterStruct>>();

                // 第一步：按HostIP分组  
                foreach (var arr in test)
                {
                    foreach (var item in arr)
                    {
                        if (ipData.ContainsKey(item.HostIP))
                        {
                            ipData[item.HostIP].Add(item);
                        }
                        else
                        {
                            ipData[item.HostIP] = new List<ThreadParameterStruct> { item };
                        }
                    }
                }

                // 按影响CU数量排序字典  
                ipData = ipData
                    .OrderByDescending(kv => kv.Value.Count)
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
                ThreadParameterStruct[][] result;
                // The threshold counts outer arrays, not units. With ten or fewer, the input array
                // itself is returned unchanged and no regrouping is done.
                if (test.Count() > 10)
                {
                    result = new ThreadParameterStruct[10][];

                    // At the start of each pass currentSubIndex is below 10, so currentSubIndex /
                    // 10 is 0 and the slot is just currentIndex. IP groups keep filling one slot
                    // until their running count reaches 10, then the slot moves on by one. For
                    // example, groups of 6, 5 and 1 go to slots 0, 0 and 1, with the count going
                    // 6, 11 → 1, then 2.
                    int currentIndex = 0; // 用于跟踪当前处理的数组索引  
                    int currentSubIndex = 0; // 用于跟踪当前处理的子数组索引 

                    foreach (var kv in ipData)
                    {
                        var groupCount = kv.Value.Count;
                        if (currentIndex >= result.Length)
                        {
                            // The slot advances at most one step per IP group, so a group of 25
                            // still moves currentIndex by only one. Resizing adds ten more null
                            // slots whenever currentIndex reaches the end.
                            Array.Resize(ref result, result.Length + 10); // 如果索引超出当前数组大小，则扩展数组大小  
                        }
                        var index = (currentIndex + (currentSubIndex / 10)) % result.Length;
                        if (result[index] == null)
                        {
                            result[index] = kv.Value.ToArray();
                        }
                        else
                        {
                            // Merging copies the slot's existing items into a new array with the
                            // next IP group's units appended.
                            var existingItems = new List<ThreadParameterStruct>(result[index]);
                            existingItems.AddRange(kv.Value);
                            result[index] = existingItems.ToArray();
                        }
                        currentSubIndex += groupCount;
                        if (currentSubIndex >= 10)
                        {
                            currentIndex = (currentIndex + 1);
                            currentSubIndex %= 10;
                        }
                    }
                }
                else
                {
                    result = new ThreadParameterStruct[test.Count()][];
                    result = test;
                }
                // Slots after the last filled one stay null, so a caller gets up to ten entries or
                // more, some of which may be null.
                return result;
            }

            /// <summary>
            /// Shared holder for a two-dimensional string table. The row count comes from the
            /// constructor and the column count is fixed at 24.
            /// </summary>
            public class SINAMICSInvert
            {//	Define the general SINAMICS function
                public string[,] VectorInfo;

                public SINAMICSInvert(int inverterNumber)
                {//构造函数
                    this.VectorInfo = new string[inverterNumber, 24];//客户需求：支持100CU
                }
            }

            public partial class ThreadStruct
            {
                /// <summary>
                /// Sets up a timer that carries sender as its Tag and fires every Auxtime
                /// milliseconds (one day) through AuxThread1.
                /// </summary>
                public void AuxThread(Object sender)
                {
                    MyTimer t = new MyTimer(1);
                    t.Tag =sender;
                    // The cast throws InvalidCastException if sender is not a ThreadAuxSet, before
                    // the timer is started.
                    ThreadAuxSet a = (ThreadAuxSet)sender;
                    t.Enabled = true;
                    t.Interval = Program.Auxtime;
                    t.Start();
                    // The handler is attached after Start; with a one-day interval, the first
                    // Elapsed event comes long after this line runs.
                    t.Elapsed += new System.Timers.ElapsedEventHandler(AuxThread1);
                }
            }
        }
    }
}
