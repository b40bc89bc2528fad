/*
 * Starts the edge program by choosing the log path and database host for the operating system,
 * killing other running copies of the program, and setting the database credentials. It then loops
 * until a licensed configuration has been read. The first row typed Simotion is handed to
 * SimotionOPCUA. Rows whose address contains a colon go to USS.USSMain, and the remaining rows
 * mark S7 devices. For S7 devices it calls Backup and Intialization. When the database status is
 * good, it writes settings, parameters and fault records before starting Thread. State passes
 * between these steps through static fields of Program, MySQL and MethodLibrary.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Data;


namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {

        public partial class Program
        {
            public static int CUnumber = 0;
            public static int hourstart = 0;
            public static int minitestart = 0;
            public static string Currentpath;
            public static string LogPath;
            public static string ConfigPath;
            public static string KeyPath;
            public static int[] TraceNumber;
            public static int[] Auxnumber;
            public static int[] Trace2Number;
            public static int[] Auxnumber2;
            public static string Currentday;
            /// <summary>
            /// This is evaluated once, when Program's static fields are initialized, so it holds
            /// the time the class was first used rather than the time ThreadMain runs.
            /// </summary>
            public static DateTime RealdateBackupDay = DateTime.Now;
            public static bool IsBackup = true;
            public static bool dataon = false;
            public static bool windowsSystem = false;
            public static bool Havesimotion = true;
            public static bool trylicense = false;
            public static int tryinterval = 300000;
            public static CheckLisence.Licesences LicenseStatus;

            public static void ThreadMain(int hour, int minite)
            {
                // This is reset to true on each call. Each non-matching row scanned before a
                // Simotion row sets it false, and a Simotion row replaces it with the result of
                // OPCUAThreadMain.
                Havesimotion = true;
                // On Linux the log path and database host are fixed names. Any other OS takes the
                // Windows branch, which builds the log path from the application base directory
                // and uses localhost.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    LogPath = "/mnt/InverterEdge/20_log";
                    MethodLibrary.MethodLibLogpath= "/mnt/InverterEdge/20_log";
                    MySQL.user = "root";
                    MySQL.SQLhost = "datamysql";
                    MethodLibrary.WriteLog(LogPath, "操作系统:system:Ubuntu");
                }
                else
                {
                    // The Windows branch restores trylicense and tryinterval to their declared
                    // initial values.
                    trylicense = false;
                    tryinterval = 300000;
                    string pathShell = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

                    LogPath = pathShell + @"\20_log";
                    MethodLibrary.MethodLibLogpath = LogPath;


                    MySQL.SQLhost = "localhost";
                    MethodLibrary.WriteLog(LogPath, "windows操作系统:system:Windows");
                    Console.WriteLine("system:Windows InverterEdge已经启动，请勿关闭此窗口！");
                }

                // The OS version string is appended directly after the version number, with no
                // separator.
                MethodLibrary.WriteLog(LogPath, "version:4.0.1" + Environment.OSVersion);

                int currentProcessId = Environment.ProcessId;
                // Only processes named InverterEdgeNetCore are candidates. This process is among
                // them when it runs under that name, which is why its Id is excluded below.
                Process[] sy = System.Diagnostics.Process.GetProcessesByName("InverterEdgeNetCore");
                foreach (Process p in sy)
                {
                    // Only copies of this program are looked at. It acts only while more than one
                    // process whose name contains InverterEdge is running, and never on this
                    // process's own Id. The count is taken again on every pass.
                    if (Process.GetProcesses().Where(q => q.ProcessName.Contains("InverterEdge")).Count() > 1 && p.ProcessName.Contains("InverterEdge") && p.Id != currentProcessId)
                    {
                        try
                        {
                            p.Kill();
                            // WaitForExit blocks until the killed copy has exited, so the count
                            // taken on the next pass no longer includes it.
                            p.WaitForExit();
                            MethodLibrary.WriteLog(LogPath, "旧程序结束正常");
                        }
                        catch (Exception a)
                        {
                            MethodLibrary.WriteLog(LogPath, a?.ToString() + "杀掉旧程序失败");
                        }
                    }
                }

                // MySQL.Logpath is set before the loop because the catch block and the
                // inactive-acquisition message both write to it.
                MySQL.Logpath = LogPath;
                MySQL.SQLpassword = "<SQL_PASSWORD>";
                MySQL.SQLrootPassword = "<SQL_ROOT_PASSWORD>";
                MySQL.user = "root";

                // Because user was just set to root, this branch always picks SQLrootPassword and
                // overwrites the value assigned just above.
                if (MySQL.user == "root")
                {
                    MySQL.SQLpassword = "<SQL_ROOT_PASSWORD>";
                }
                else
                {
                    MySQL.SQLpassword = "<SQL_PASSWORD>";
                }

                // The loop repeats until configok is true. Any of the following keeps it false, so
                // the license is checked and the table re-read on the next pass: a failed license
                // check, an empty configuration table, or an initialization that leaves dataon
                // false or the first entry null.
                while (!configok)
                {
                    try
                    {
                        // LicenseStatus is refreshed on every pass and is later passed to
                        // OPCUAThreadMain.
                        LicenseStatus = CheckLisence.CheckLicenseOK(LogPath);
                        if (LicenseStatus.LicesenceOK)
                        {
                            DataTable allip = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);
                            if (allip.Rows.Count == 0)
                            {
                                configok = false;
                                MethodLibrary.WriteLog(LogPath, "无配置文件");
                            }
                            else
                            {
                                // This is reached only when at least one configuration row exists.
                                // configok is set true right after, so from here the loop ends
                                // unless a later step sets it false again.
                                MySQL.UpdateLifeDays(SQLname, SQLInverterConfig, "UpdateFlag", "1", "0");
                                configok = true;
                                // Clone copies only the column schema, so both tables start empty
                                // but can take ItemArray copies of rows from allip.
                                DataTable Configurationip = allip.Clone();
                                DataTable Configurationipuss = allip.Clone();
                                bool S7haveornot = false;
                                for (int kk = 0; kk < allip.Rows.Count; kk++)
                                {
                                    if (allip.Rows[kk][1].ToString() == "Simotion")
                                    {
                                        Havesimotion = SimotionOPCUA.Prgram.OPCUAThreadMain(LicenseStatus);
                                        // The break ends the scan, so rows after the first
                                        // Simotion row are never sorted into either table.
                                        break;
                                    }
                                    else
                                    {
                                        Havesimotion = false;
                                    }
                                    if (allip.Rows[kk][1].ToString() != "Simotion")
                                    {
                                        if (allip.Rows[kk][2].ToString().Contains(":") == true)
                                        {
                                            Configurationip.Rows.Add(allip.Rows[kk].ItemArray);
                                        }

                                        if (!allip.Rows[kk][2].ToString().Contains(":") == true)
                                        {
                                            Configurationipuss.Rows.Add(allip.Rows[kk].ItemArray);
                                        }
                                    }
                                }


                                // Configurationip holds the rows whose address contains a colon,
                                // and those rows are handed to USS.USSMain.
                                if (Configurationip.Rows.Count != 0)
                                {
                                    MethodLibrary.WriteLog(LogPath, "有uss设备进入uss线程");
                                    USS.USSMain(Configurationip);
                                }
                                if (Configurationipuss.Rows.Count != 0)
                                {
                                    S7haveornot = true;
                                }
                                // CreatNewAllTableOneYear runs whichever device tables were
                                // filled.
                                CreatNewAllTableOneYear();


                                if (S7haveornot == true)
                                {
                                    Backup();
                                    MethodLibrary.WriteLog(LogPath, "初始化");
                                    // Intialization runs after Backup. The sequence continues only
                                    // when dataon is true and the first entry of the result is
                                    // non-null; otherwise configok is reset to false and the outer
                                    // loop starts over.
                                    DataToThread = Intialization();
                                    if (dataon == true && DataToThread[0] != null)
                                    {
                                        MethodLibrary.WriteLog(LogPath, "初始化完成" + Havesimotion.ToString());
                                        // MySQLStatus gates the write steps. ReorganizeArray is
                                        // applied only after them, so AessettoMySQL, FixParameters
                                        // and FaultAlarmRecord all see the array exactly as
                                        // Intialization returned it.
                                        bool tableclear = MySQL.MySQLStatus(SQLname);
                                        if (tableclear == true)
                                        {
                                            AessettoMySQL(DataToThread);

                                            MethodLibrary.WriteLog(LogPath, "自定义参数");

                                            MethodLibrary.WriteLog(LogPath, "写入固定参数");
                                            FixParameters(DataToThread);
                                            MethodLibrary.WriteLog(LogPath, "故障报警处理");
                                            FaultAlarmRecord(DataToThread);
                                            MethodLibrary.WriteLog(LogPath, "开始主线程");
                                            DataToThread = ReorganizeArray(DataToThread);
                                            // Thread receives the static hourstart and minitestart
                                            // values, both initialized to 0.
                                            Thread(hourstart, minitestart, 0);
                                        }
                                        else
                                        {
                                            // configok stays true here, so the loop ends without
                                            // calling Thread. The message reads NoAxis from the
                                            // first entry of the first element.
                                            MethodLibrary.WriteLog(LogPath, "数据库状态：" + tableclear.ToString() + "simotion状态：" + Havesimotion.ToString() + "没有可以连接的CU：" + DataToThread[0][0].NoAxis.ToString());

                                        }
                                    }
                                    else
                                    {
                                        configok = false;
                                        MethodLibrary.WriteLog(MySQL.Logpath, "配置页面中，系统状态设置中未激活数据采集或者配置的轴没有在线");
                                    }
                                }
                                else
                                {
                                    // When no row lacks a colon, only this log line is written and
                                    // configok stays true, which ends the loop.
                                    MethodLibrary.WriteLog(LogPath, "没有S7设备");
                                }
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        // Any exception in a pass is logged with its stack trace and message. The
                        // loop repeats only if configok is still false, so an exception thrown
                        // after configok was set true ends it.
                        MethodLibrary.WriteLog(MySQL.Logpath, "主程序报错：" + er.StackTrace + er.Message);
                    }
                }
            }
        }
    }
}
