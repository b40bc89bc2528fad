/*
 * Runs a vibration-monitoring service that polls OPC UA modules listed in a MySQL asset table and
 * stores their readings in MySQL tables named by month. Main sets the database host and log path
 * for the operating system, ends other running processes of the same name, and waits until the
 * asset table has rows. It then builds one ThreadStructData per device with a connected client,
 * blocks until a licence is accepted, makes sure the monthly tables exist, and starts four
 * threads. The real-time, process and auxiliary threads all share one device array, so a reconnect
 * that replaces data[j].opcUaClient in one thread is seen by the others. Rows go out through
 * EventPublish.DataToProtocols or BatchSQL.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using OpcUaHelper;
using System.Threading;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Diagnostics;

namespace CMS
{
    public class CMSOPC
    {
        /// <summary>
        /// Schema that holds the asset table, the licence table and every monthly data table this
        /// class creates, reads and drops.
        /// </summary>
        public static string SQLnameCMS = "motoredge_v1";     //数据库名称
        /// <summary>
        /// Schema whose existence decides which of the two licence paths CheckLicenceFromCPU takes.
        /// </summary>
        public static string SQLnameInv = "inverteredge_v4_0_1";     //数据库名称
        public static string Logpath = "";
        public static string SQLpassword = "<db-password>";     //数据库密码
        /// <summary>
        /// Asset table: one row per monitored device, read by Main, Intialization and
        /// ReadMechnicalType.
        /// </summary>
        public static string SQLAesst= "asset";
        /// <summary>
        /// Table-name prefixes; a month suffix of the form yyyy_MM is appended before use, so each
        /// month's rows land in their own table.
        /// </summary>
        public static string SQLRealdata = "realdata";
        public static string SQLProcess = "processdata";
        /// <summary>
        /// Channel prefixes also take a channel number 1 to 4 before the month suffix, giving
        /// twelve channel tables per month.
        /// </summary>
        public static string SQLACCChannel = "acceleration_channel";
        public static string SQLENVChannel = "envelope_channel";
        public static string SQLVELChannel = "velocity_channel";
        public static string SQLMessage = "message";
        /// <summary>
        /// Decrypts the stored licence serial number in CheckLicenceFromCPU.
        /// </summary>
        static Dec.Enc enc = new Dec.Enc();
        /// <summary>
        /// Timer period of the auxiliary thread in milliseconds, set in Main to 1000 * 3600 * 12 =
        /// 43,200,000, that is 12 hours.
        /// </summary>
        public static int Auxtime;
        /// <summary>
        /// Pause in milliseconds after each full pass over all devices in RealThread.
        /// </summary>
        public static int RealScantime;
        /// <summary>
        /// Pause in milliseconds after each full pass over all devices in ProcessThread.
        /// </summary>
        public static int ProScantime;
        public static void Main(string[] args)
        {
            //判断线程时间
            Auxtime = 1000 * 3600 * 12;
            // Both polling threads wait 1 s after finishing every device, so a pass with many slow
            // reads takes longer than 1 s in total.
            RealScantime = 1000;
            ProScantime = 1000;

            // The MySQL settings must be set before any database call; the host set here is
            // overwritten just below for each operating system.
            InverterEdgeV32netcore.MySQL.SQLname = SQLnameCMS;     //数据库名称
            InverterEdgeV32netcore.MySQL.SQLhost = "localhost";
            InverterEdgeV32netcore.MySQL.SQLpassword = SQLpassword;     //数据库密码
            // On Linux the database host is "datamysql" and logs go to a fixed directory;
            // elsewhere the host is localhost and logs go under the application base directory.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                Logpath = "/mnt/CMS/20_log";
                InverterEdgeV32netcore.MySQL.SQLhost = "datamysql";
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "Linux操作系统:system:Ubuntu");
            }
            else
            {
                Logpath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\20_log";
                InverterEdgeV32netcore.MySQL.SQLhost = "localhost";
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "windows操作系统:system:Windows");
                Console.WriteLine("system:Windows CMS已经启动，请勿关闭此窗口！");
            }
            // Every later WriteLogMySQL call uses this path.
            InverterEdgeV32netcore.MySQL.Logpath = Logpath;
            //停止另一个程序
            foreach (Process item in Process.GetProcessesByName("CMS"))
            {
                // Only processes named exactly "CMS" are looked at, and killing runs only while
                // more than one exists. The count is taken afresh for each of them.
                if (Process.GetProcessesByName("CMS").ToList().Count > 1)
                {
                    // The current process is excluded by Id, so only other instances are killed.
                    if (item.ProcessName.Contains("CMS") && item.Id != Environment.ProcessId)
                    {
                        try
                        {
                            item.Kill();
                            // Blocks until the killed process has exited before logging success; a
                            // failed Kill or wait is logged and startup continues.
                            item.WaitForExit();
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "旧程序结束正常");
                        }
                        catch (Exception ex)
                        {
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, ex + "杀掉旧程序失败");
                        }
                    }
                }
            }

            //加授权
            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "初始化");
            // Polls the asset table every 5 s until it has rows; only then are devices initialized
            // and the licence checked.
            bool flag = false;
            while (flag == false)
            {
                //从数据库里读取数据
                if (InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, SQLAesst).Rows.Count > 0)
                {
                    flag = true;
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "已配置设备数据");
                }
                // When rows exist, one attempt runs initialization, licence check, table creation
                // and thread start, then leaves the loop.
                if (flag == true)//已经成功读取到数据，继续下面操作，否则死等
                {
                    //配置数据初始化
                    ThreadStructData[] strdata = Intialization();
                    //创建连接
                    //连接CPU读取数据验证
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "授权验证");
                    // CheckLicenceFromCPU loops inside until a licence is accepted, so when it
                    // returns it returns true and this call blocks until then.
                    bool checkCPULicence = CheckLicenceFromCPU();
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "授权" + checkCPULicence);

                    if (checkCPULicence == true)
                    {
                        // Tables for this month and the next five are created before any thread
                        // writes, so the first rows find their monthly tables.
                        CreatNewAllTableOneYear();
                        try
                        {
                            //目标不为空且授权正确
                            Thread1(strdata);
                        }
                        catch (Exception ex)
                        {
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "主程序出错：" + ex);
                        }
                        // Main returns here, but the threads started by Thread1 are foreground
                        // threads and keep the process running.
                        break;
                    }
                    // Reached only if the licence check returned false, which sends the loop back
                    // to re-read the asset table.
                    flag = false;
                }
                else
                {
                    // No asset rows yet: wait 5 s and read again.
                    Thread.Sleep(5000);
                }
            }
        }
        //线程创建并启动
        public static void Thread1(ThreadStructData[] DataToThread)
        {
            // The struct holds a reference to the same device array given to the polling threads;
            // it is boxed when passed to Thread.Start and unboxed again in the timer handler.
            ThreadAuxSet ThreadAuxSet = new ThreadAuxSet();
            ThreadAuxSet.DataToAux = DataToThread;
            ThreadStruct threadStruct = new ThreadStruct();
            // One delegate slot per thread: real-time, process, auxiliary and analysis.
            ParameterizedThreadStart[] AllThreadStart = new ParameterizedThreadStart[4];
            try
            {
                // Each thread walks every device itself, so each is started once.
                if (DataToThread.Count() > 0)
                {
                    //实时数据
                    AllThreadStart[0] = threadStruct.RealThread;
                    var FThread = new Thread(AllThreadStart[0]);
                    // The real-time and process threads receive the same array object, not copies,
                    // so their in-place client replacements are shared.
                    FThread.Start(DataToThread);
                    //过程数据
                    AllThreadStart[1] = threadStruct.ProcessThread;
                    var PThread = new Thread(AllThreadStart[1]);
                    PThread.Start(DataToThread);
                    //辅助线程photo1000
                    AllThreadStart[2] = threadStruct.AuxThread;
                    var AThread = new Thread(AllThreadStart[2]);
                    // AuxThread only arms a timer and returns, so this thread ends at once while
                    // the timer keeps firing.
                    AThread.Start(ThreadAuxSet);

                    //analysisthread
                    AllThreadStart[3] = threadStruct.AnalyseCMS;
                    var AnalyseThread = new Thread(AllThreadStart[3]);
                    // Started without an argument, so AnalyseCMS receives null.
                    AnalyseThread.Start();
                }
            }
            catch (Exception ex)
            {
                // Only failures while creating or starting threads are caught here; exceptions
                // inside the thread bodies are handled in those bodies.
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "线程崩溃" + ex);
            }
        }
        /// <summary>
        /// Makes sure the monthly tables exist for the current month and the next five, then purges
        /// old monthly tables when the table from six months back still exists.
        /// </summary>
        public static void CreatNewAllTableOneYear()
        {
            //创建新数据库，并删除历史数据库，  
            CreatNewTableOneYear(SQLRealdata);
            CreatNewTableOneYear(SQLProcess);
            CreatNewTableOneYear(SQLMessage);
            // Channels 1 to 4 give twelve channel tables for each month: acceleration, envelope
            // and velocity for each channel.
            for (int i = 1; i < 5; i++)
            {
                CreatNewTableOneYear(SQLACCChannel + i.ToString());
                CreatNewTableOneYear(SQLENVChannel + i.ToString());
                CreatNewTableOneYear(SQLVELChannel + i.ToString());
            }
            int StayMonthNumber = 6;//历史数据保留相应月数
            List<string> list=new List<string>() { };
            // Name of the real-data table six months back, built like every month suffix:
            // "yyyy/MM/dd" cut to its first 7 characters, with the slash replaced by an
            // underscore.
            string NewTable = SQLRealdata + DateTime.Now.AddMonths(-(StayMonthNumber)).ToString("yyyy/MM/dd").Substring(0, 7).Replace("/", "_");
            var TableNames = InverterEdgeV32netcore.MySQL.GetAllTableName(SQLnameCMS, NewTable);
            // Purging runs only when that old real-data table is present; the message tables are
            // created here but never purged.
            if (TableNames.ContainSheetName)
            {
                DelHistoryTable(SQLRealdata, StayMonthNumber);
                DelHistoryTable(SQLProcess, StayMonthNumber);
                for (int i = 1; i < 5; i++)
                {
                    DelHistoryTable(SQLACCChannel + i.ToString(), StayMonthNumber);
                    DelHistoryTable(SQLENVChannel + i.ToString(), StayMonthNumber);
                    DelHistoryTable(SQLVELChannel + i.ToString(), StayMonthNumber);
                }
                
            }
        }
        /// <summary>
        /// For a prefix, builds names for the current month and each of the next five (AddMonths 0
        /// to 5) and creates each one that GetAllTableName does not report.
        /// </summary>
        public static void CreatNewTableOneYear(string SheetName)
        {
            int StayMonthNumber = 6;//历史数据保留相应月数
            List<string> list = new List<string>();
            for (int i = 0; i < StayMonthNumber; i++)
            {
                // Example of the suffix: "yyyy/MM/dd" cut to "yyyy/MM" and turned into "yyyy_MM",
                // appended directly after the prefix with no separator.
                list.Add(SheetName + DateTime.Now.AddMonths(i).ToString("yyyy/MM/dd").Substring(0, 7).Replace("/", "_"));
            }
            for (int i = 0; i < StayMonthNumber; i++)
            {
                if (InverterEdgeV32netcore.MySQL.GetAllTableName(SQLnameCMS, list[i]).ContainSheetName == false)
                {
                    // All three channel kinds pass the acceleration prefix as CreatNewTable's
                    // third argument; every other prefix passes itself.
                    if (SheetName.Contains("envelope_channel") || SheetName.Contains("velocity_channel") || SheetName.Contains("acceleration_channel"))
                    {
                        InverterEdgeV32netcore.MySQL.CreatNewTable(SQLnameCMS, list[i], SQLACCChannel);
                    }
                    else
                    {
                        InverterEdgeV32netcore.MySQL.CreatNewTable(SQLnameCMS, list[i], SheetName);
                    }
                }
            }
        }
        /// <summary>
        /// Same as CreatNewTableOneYear but covers twelve months and always passes the acceleration
        /// prefix as the third argument.
        /// </summary>
        public static void CreatNewTableOneYear2(string SheetName)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < 12; i++)
            {
                list.Add(SheetName + DateTime.Now.AddMonths(i).ToString("yyyy/MM/dd").Substring(0, 7).Replace("/","_"));
            }
            for(int i = 0; i < 12; i++)
            {
                if (InverterEdgeV32netcore.MySQL.GetAllTableName(SQLnameCMS, list[i]).ContainSheetName==false)
                {
                    InverterEdgeV32netcore.MySQL.CreatNewTable(SQLnameCMS, list[i], SQLACCChannel);
                }
            }
        }
        /// <summary>
        /// Drops tables of one prefix, using the table for StayMonthNumber months back as the stop
        /// marker, and only when GetAllTableName reports that table.
        /// </summary>
        public static void DelHistoryTable(string SheetName,int StayMonthNumber)
        {
            List<string> list= new List<string>() { };
            // The stop marker: prefix plus the month suffix of the date StayMonthNumber months
            // ago.
            string HistoryTable = SheetName + DateTime.Now.AddMonths(-StayMonthNumber).ToString("yyyy/MM/dd").Substring(0, 7).Replace("/", "_");
            string CurrentTable = SheetName + DateTime.Now.ToString("yyyy/MM/dd").Substring(0, 7).Replace("/", "_");
            var TableNames = InverterEdgeV32netcore.MySQL.GetAllTableName(SQLnameCMS, HistoryTable);
            if (TableNames.ContainSheetName)
            {
                for (int i = 0; i < TableNames.TableNumber; i++)
                {
                    // Keeps the returned names that contain the prefix followed by the first two
                    // characters of the current year string.
                    if (TableNames.TableNames[i].Contains(SheetName + DateTime.Now.ToString("yyyy/MM/dd").Substring(0,2).Replace("/", "_")))
                    {
                        list.Add(TableNames.TableNames[i]);
                    }
                }
                list.OrderByDescending(x=>x).ToList();
                // Drops tables in the order they were collected, stopping at the first name equal
                // to the stop marker; names before it are dropped, it and all later names are
                // kept.
                for (int i = 0; i < list.Count; i++)
                {

                    if (list[i] == HistoryTable)
                    {
                        break;
                    }
                    InverterEdgeV32netcore.MySQL.DropTable(SQLnameCMS, list[i]);
                }
            }

        }
        //读取配置文件
        public static ThreadStructData[] Intialization()
        {
            // An empty array is returned when the asset table has no rows or reading it throws;
            // Thread1 then starts no threads.
            ThreadStructData[] data = new ThreadStructData[0];
            try
            {
                DataTable dt = InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, SQLAesst);
                //把数据传给结构体
                if (dt.Rows.Count > 0)
                {
                    // One entry per asset row, in row order.
                    data = new ThreadStructData[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        data[i] = new ThreadStructData();
                        // Columns 1, 2 and 3 give the line name, motor name and module IP.
                        data[i].DeviceName = dt.Rows[i][1].ToString();      //第1列产线名称
                        data[i].MotorName = dt.Rows[i][2].ToString();      //第2列电机名称
                        data[i].ModuleIP = dt.Rows[i][3].ToString();        //第3列模块IP
                        data[i].ChannleNumber = new ArrayList();
                        // Checks columns 6, 8, 10 and 12; each non-blank one adds channel j - 2,
                        // so channels are 1 to 4 in ascending order. Example: only columns 6 and
                        // 10 filled gives channels [1, 3].
                        for (int j = 3; j < 7; j++)//创建所有通道数
                        {
                            if ((dt.Rows[i][2 * j].ToString() != null) && (dt.Rows[i][2 * j].ToString() != " ") && (dt.Rows[i][2 * j].ToString() != ""))
                            {
                                data[i].ChannleNumber.Add(j - 2);
                            }
                        }
                        // Endpoint built from the module IP on port 4840.
                        data[i].UAAdress = "opc.tcp://" + data[i].ModuleIP + ":4840";    //第3列模块IP
                        data[i].opcUaClient = new OpcUaClient();
                        // Blocks until connected; a failed connect is logged and the module left
                        // unconnected, and the modules after it are connected.
                        try
                        {
                            data[i].opcUaClient.ConnectServer(data[i].UAAdress).Wait();
                        }
                        catch (Exception e)
                        {
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "初始化出错：" + e);
                        }

                    }
                }
                else
                {
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "没有配置文件");
                }
            }
            catch (Exception e)
            {
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "初始化出错：" + e);
            }
            return data;
        }
        //检查跟CPU的连接是否正确--试用版20220525，永久版20220602
        private static bool CheckLicenceFromCPU()
        {
            // Loops with no pause until a licence is accepted, then returns true; an exception
            // from the schema or table reads outside the inner try leaves the method.
            bool flag = false;
            List<Opc.Ua.NodeId> listSerialNumber = new List<Opc.Ua.NodeId>();
            OpcUaClient opcUaClient = new OpcUaClient();
            string tablename = "licensekey";
            string WriteSerialNumber = "";
            string readSerialNimber = "";
            while (flag == false)
            {
                // When the inverter schema exists, its licensekey row decides the path; otherwise
                // the check runs directly against the module serial number.
                if (InverterEdgeV32netcore.MySQL.GetAllSchemaName(SQLnameInv).ContainSchemaName)
                {
                    DataTable dt = InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameInv, tablename);
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, dt.Rows.Count.ToString());
                    if (dt.Rows.Count > 0)
                    {
                        // Column 2 is the licence state, column 3 the lifedays value and column 5
                        // the slot number.
                        string stateoflicense = dt.Rows[0][2].ToString();//错误为1，正确为0！
                        string lifedays = dt.Rows[0][3].ToString();
                        string soltnumber = dt.Rows[0][5].ToString();//授权卡的槽位不为1，则不是授权卡，
                        // State "1" with slot "1" is accepted at once: the lifedays value is
                        // copied into this schema's licensekey table and isvalidate is set to "1".
                        if (stateoflicense == "1" && soltnumber == "1")
                        {
                            flag = true;
                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "lifedays", "1", lifedays);
                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "1");
                        }
                        else if (stateoflicense == "0")
                        {
                            try
                            {
                                DataTable dt1 = InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, tablename);
                                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, dt1.Rows.Count.ToString());
                                if (dt1.Rows.Count > 0)
                                {
                                    // Column 4 of this schema's licensekey row is the module IP,
                                    // column 1 the encrypted serial number.
                                    string UAAdress = dt1.Rows[0][4].ToString();    //cu的模块IP
                                    string SerialNumber = dt1.Rows[0][1].ToString();      //cu的授权序列号
                                    string SerialNumber1 = enc.DesDecrypt(SerialNumber);
                                    UAAdress = "opc.tcp://" + UAAdress + ":4840";
                                    if (UAAdress != null)
                                    {
                                        // The serial number is read from this single node, so
                                        // OPCData holds one value.
                                        listSerialNumber.Add("ns=3;s=SerialNumber");//cpu读取序列号
                                    }
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "读取cu");
                                    // Connects, reads and disconnects each attempt; a connect or
                                    // read failure is caught below, logged, and the outer loop
                                    // tries again.
                                    opcUaClient.ConnectServer(UAAdress).Wait();
                                    var OPCData = opcUaClient.ReadNodes(listSerialNumber.ToArray());
                                    opcUaClient.Disconnect();
                                    readSerialNimber = OPCData[0].ToString().Trim();
                                    // Only letters and digits are kept from the value read from
                                    // the module.
                                    readSerialNimber = Regex.Replace(readSerialNimber, "[^a-zA-Z0-9]", "");
                                    string SerialNumber2 = Regex.Replace(SerialNumber1, "[^a-zA-Z0-9]", "");
                                    // From the decrypted, letter-and-digit-only string, everything
                                    // from index 13 on must equal the value read from the module,
                                    // and the three characters at index 10 to 12 are parsed as an
                                    // integer and stored as lifedays. A string shorter than 13
                                    // characters makes Substring throw, which is caught and
                                    // logged.
                                    WriteSerialNumber = SerialNumber2.Substring(13).Trim();
                                    // Example: characters "120" at index 10 to 12 give
                                    // LifedayInitial 120.
                                    int LifedayInitial = Convert.ToInt32(SerialNumber2.Substring(10, 3));
                                    if (readSerialNimber != null)
                                    {
                                        // On a match the licence is accepted; otherwise isvalidate
                                        // is set to "0" and the loop repeats.
                                        if (WriteSerialNumber == readSerialNimber)
                                        {
                                            flag = true;
                                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "lifedays", "1", LifedayInitial.ToString());
                                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "1");
                                        }
                                        else
                                        {
                                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "license不正确" + readSerialNimber);
                                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "0");
                                        }
                                    }
                                    else
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "CPU的序列号为空，请检查CPU的连接");//找不到状态机的CPU,需要检查状态机的连接
                                    }
                                }
                                else
                                {
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "licesens里没有任何数据");
                                }
                            }
                            catch (Exception e)
                            {
                                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "验证license有误CPU的序列号" + readSerialNimber + e.StackTrace + WriteSerialNumber);
                            }
                        }
                        else
                        {
                            // Any other state, or state "1" with a slot other than "1", is logged
                            // and isvalidate is set to "0"; the loop then re-reads the table.
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "license不正确" + stateoflicense + soltnumber);
                            InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "0");
                        }
                    }
                }
                else
                {
                    //连接CPU读取数据验证
                    try
                    {
                        // Same comparison as above, run when the inverter schema is absent,
                        // reading the module IP and encrypted serial number from this schema's
                        // licensekey table.
                        DataTable dt = InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, tablename);
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, dt.Rows.Count.ToString());
                        if (dt.Rows.Count > 0)
                        {
                            string UAAdress = dt.Rows[0][4].ToString();    //cu的模块IP
                            string SerialNumber = dt.Rows[0][1].ToString();      //cu的授权序列号
                            string SerialNumber1 = enc.DesDecrypt(SerialNumber);
                            UAAdress = "opc.tcp://" + UAAdress + ":4840";
                            if (UAAdress != null)
                            {
                                listSerialNumber.Add("ns=3;s=SerialNumber");//cpu读取序列号
                            }
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "读取cu");
                            opcUaClient.ConnectServer(UAAdress).Wait();
                            var OPCData = opcUaClient.ReadNodes(listSerialNumber.ToArray());
                            opcUaClient.Disconnect();
                            readSerialNimber = OPCData[0].ToString().Trim();
                            readSerialNimber = Regex.Replace(readSerialNimber, "[^a-zA-Z0-9]", "");
                            string SerialNumber2 = Regex.Replace(SerialNumber1, "[^a-zA-Z0-9]", "");
                            // Index 13 onward is compared, and index 10 to 12 parsed, exactly as
                            // in the other path.
                            WriteSerialNumber = SerialNumber2.Substring(13).Trim();
                            int LifedayInitial = Convert.ToInt32(SerialNumber2.Substring(10, 3));
                            if (readSerialNimber != null)
                            {
                                if (WriteSerialNumber == readSerialNimber)
                                {
                                    flag = true;
                                    InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "lifedays", "1", LifedayInitial.ToString());
                                    InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "1");
                                }
                                else
                                {
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "license不正确" + readSerialNimber);
                                    InverterEdgeV32netcore.MySQL.UpdateLifeDays(SQLnameCMS, tablename, "isvalidate", "1", "0");
                                }
                            }
                            else
                            {
                                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "CPU的序列号为空，请检查CPU的连接");//找不到状态机的CPU,需要检查状态机的连接
                            }
                        }
                        else
                        {
                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "licesens里没有任何数据");
                        }
                    }
                    catch (Exception e)
                    {
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "验证license有误CPU的序列号" + readSerialNimber + e.StackTrace + WriteSerialNumber);
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Joins the elements with "///" between them: ["a", "b", "c"] gives "a///b///c", a single
        /// element is returned as is, and an empty array gives "".
        /// </summary>
        public static string arrayToString(string[] strArray)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < strArray.Length; i++)
            {
                if (i > 0)
                {
                    stringBuilder.Append(@"///");
                }
                stringBuilder.Append(strArray[i]);
            }
            return stringBuilder.ToString();
        }
        #region 
        /// <summary>
        /// Per-device settings and connection. As a struct it is copied when passed by value, as to
        /// Paint, but the client and channel list inside are references.
        /// </summary>
        public struct ThreadStructData
        {
            public string DeviceName;
            public string MotorName;
            /// <summary>
            /// OPC UA endpoint that every reconnect uses.
            /// </summary>
            public string UAAdress;
            public string ModuleIP;
            /// <summary>
            /// Replaced by a new client on reconnect, written in place in the shared array.
            /// </summary>
            public OpcUaClient opcUaClient;
            /// <summary>
            /// Boxed channel numbers 1 to 4 in ascending order; the packing loops rely on that
            /// order.
            /// </summary>
            public ArrayList ChannleNumber;
        }
        
        //实时数据
        public class ThreadStruct
        {
            /// <summary>
            /// Endless loop: for each connected device reads the speed and messages, then status
            /// values for every configured channel, and sends one fixed-width row to the
            /// process-data table of the current month.
            /// </summary>
            public void ProcessThread(object sender)
            {
                ThreadStructData[] data = (ThreadStructData[])sender;
                while (true)
                {
                    try
                    {
                        for (int j = 0; j < data.Count(); j++)
                        {
                            // A device that is not connected gets a reconnect attempt in the else
                            // branch and no row this pass.
                            if (data[j].opcUaClient.Connected == true)
                            {
                                List<Opc.Ua.NodeId> listFault = new List<Opc.Ua.NodeId>();
                                List<Opc.Ua.NodeId> listWarning = new List<Opc.Ua.NodeId>();
                                ArrayList DataToMySQL = new ArrayList();
                                EventPublish.DataToProtocolStruct str = new EventPublish.DataToProtocolStruct();
                                DataToMySQL.Add(data[j].DeviceName);
                                DataToMySQL.Add(data[j].MotorName);
                                string date = DateTime.Now.ToString("yyyy/MM/dd");
                                string M1 = date.Substring(0, 7).Replace("/", "_");
                                // Time text is "HH:mm:ss" plus the unpadded millisecond count,
                                // e.g. "08:05:03 7ms".
                                string time = String.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms";
                                DataToMySQL.Add(date); DataToMySQL.Add(time);



                                // Two nodes read first: InverterData[0] is the speed and
                                // InverterData[1] the message array.
                                listFault.Add("ns=2;s=General.CurrentSpeed"); //当前速度
                                listFault.Add("ns=2;s=General.Messages"); //message
                                List<Opc.Ua.DataValue> InverterData = new List<Opc.Ua.DataValue>();
                                try
                                {
                                    if (data[j].opcUaClient.Connected == true)
                                    {
                                        InverterData = data[j].opcUaClient.ReadNodes(listFault.ToArray());
                                    }
                                    else
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "连接过程数据nodeIds错误");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed read replaces the client and reconnects; continue
                                    // then skips this device until the next pass.
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "读取过程数据nodeIds错误" + ex);
                                    try
                                    {
                                        data[j].opcUaClient.Disconnect();
                                        data[j].opcUaClient = new OpcUaClient();
                                        data[j].opcUaClient.ConnectServer(data[j].UAAdress).Wait();
                                    }
                                    catch
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "看过程数据nodeIds是否能继续连接" + ex);
                                    }
                                    continue;
                                }
                                DataToMySQL.Add((InverterData[0]).ToString());
                                // The message value is cast to string[]; an empty array is stored
                                // as "0", otherwise the messages are joined with "///".
                                string[] s = (string[])InverterData[1].Value;
                                if (s.Count() > 0)
                                {
                                    DataToMySQL.Add(arrayToString(s));
                                }
                                else
                                {
                                    DataToMySQL.Add("0");
                                }
                                string[] VibratEnable = { ".DKW", ".aRMS", ".vRMS" };
                                string[] VibratMessage = { ".Monitoring Status", ".Alarm Level", ".Warning Level", ".Quality" };
                                string[] VibratEnvelope = { ".Acceleration", ".Envelope", ".Velocity" };
                                // For each configured channel: 3 measures (DKW, aRMS, vRMS) times
                                // 4 status items, 12 nodes per channel in channel, measure, item
                                // order.
                                for (int i = 0; i < data[j].ChannleNumber.Count; i++)
                                {
                                    for (int k = 0; k < VibratEnable.Length; k++)
                                    {
                                        for (int t = 0; t < VibratMessage.Length; t++)
                                        {
                                            listWarning.Add("ns=2;s=Vibration.Channel" + data[j].ChannleNumber[i].ToString() + VibratEnable[k] + VibratMessage[t]);    //诊断KW值
                                        }

                                    }
                                }
                                // Then 3 spectrum status nodes per channel, added after all the
                                // vibration nodes. Example: channels [1, 3] give 24 vibration
                                // nodes followed by 6 spectrum nodes, 30 reads.
                                for (int i = 0; i < data[j].ChannleNumber.Count; i++)
                                {

                                    for (int k = 0; k < VibratEnable.Length; k++)
                                    {
                                        listWarning.Add("ns=2;s=Spectra.Channel" + data[j].ChannleNumber[i].ToString() + VibratEnvelope[k] + ".Monitoring Status");

                                    }

                                }
                                List<Opc.Ua.DataValue> OPCData = new List<Opc.Ua.DataValue>();
                                try
                                {
                                    if (data[j].opcUaClient.Connected == true)
                                    {
                                        OPCData = data[j].opcUaClient.ReadNodes(listWarning.ToArray());
                                    }
                                    else
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "连接过程数据singnalnodeIds错误");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "读取过程数据singnalnodeIds错误" + ex);
                                    try
                                    {
                                        data[j].opcUaClient.Disconnect();
                                        data[j].opcUaClient = new OpcUaClient();
                                        try
                                        {
                                            data[j].opcUaClient.ConnectServer(data[j].UAAdress).Wait();
                                        }
                                        catch (Exception ex2)
                                        {
                                            InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "重新连接出错" + ex2);
                                        }
                                    }
                                    catch
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "看过程数据是否能继续连接" + ex);
                                    }
                                    continue;
                                }

                                // Fills four slots for channels 1 to 4 with 12 values each, 48 in
                                // total. countconnect points at the next configured channel; a
                                // slot whose number matches it copies that channel's 12 values,
                                // any other slot gets twelve "-1".
                                int countconnect = 0;
                                for (int i = 1; i < 5; i++)
                                {
                                    // A device with no configured channel is padded throughout.
                                    if (data[j].ChannleNumber.Count > 0 && Convert.ToInt16(data[j].ChannleNumber[countconnect]) == i)
                                    {
                                        // Example with channels [1, 3]: slot 1 copies values 0 to
                                        // 11, slot 2 is padded, slot 3 copies 12 to 23, and slot 4
                                        // compares against channel 3 again and is padded.
                                        for (int k = countconnect * 12; k < (12 + countconnect * 12); k++)
                                        {
                                            // Each value's string form is parsed as a float and
                                            // written with up to three decimals, e.g. 1.23456
                                            // becomes "1.235".
                                            DataToMySQL.Add((Convert.ToSingle((OPCData[k]).ToString())).ToString("0.###"));
                                        }
                                        countconnect = countconnect + 1;
                                        // Holding countconnect at the last index keeps it inside
                                        // ChannleNumber for the slots still left.
                                        if (countconnect == data[j].ChannleNumber.Count)
                                        {
                                            countconnect = countconnect - 1;
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < 12; k++)
                                        {
                                            DataToMySQL.Add("-1");
                                        }
                                    }
                                }
                                // Same slot walk for the spectrum status, 3 values per slot (12 in
                                // total), read after the vibration block. Example with channels
                                // [1, 3]: slot 1 reads values 24 to 26, slot 3 reads 27 to 29.
                                int countSpectra = 0;
                                for (int i = 1; i < 5; i++)
                                {
                                    if (data[j].ChannleNumber.Count > 0 && Convert.ToInt16(data[j].ChannleNumber[countSpectra]) == i)
                                    {
                                        for (int k = countSpectra * 3; k < (3 + countSpectra * 3); k++)
                                        {
                                            DataToMySQL.Add((Convert.ToSingle((OPCData[k + data[j].ChannleNumber.Count * 12]).ToString())).ToString("0.###"));
                                        }
                                        countSpectra = countSpectra + 1;
                                        if (countSpectra == data[j].ChannleNumber.Count)
                                        {
                                            countSpectra = countSpectra - 1;
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < 3; k++)
                                        {
                                            DataToMySQL.Add("-1");
                                        }
                                    }
                                }
                                // The last column is the machine type from the asset table.
                                DataToMySQL.Add(ReadMechnicalType(data[j].DeviceName, data[j].MotorName, data[j].ModuleIP));
                                str.SQLname = SQLnameCMS;
                                // Target table is processdata plus the current month suffix,
                                // computed per row, so rows after a month change go to the new
                                // month's table.
                                str.SQLTableName = SQLProcess + M1;
                                str.DatatoMySQL = DataToMySQL;
                                EventPublish.DataToProtocols(str);
                                DataToMySQL.Clear();//清楚数据，用于下一次的写入，避免数据重复
                            }
                            else
                            {
                                // Builds a new client and tries once to connect; the device is
                                // read again on the next pass.
                                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "OPCUA连接中断，请检查数据连接");
                                data[j].opcUaClient = new OpcUaClient();
                                try
                                {
                                    data[j].opcUaClient.ConnectServer(data[j].UAAdress).Wait();
                                }
                                catch (Exception ex)
                                {
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "重新连接出错" + ex);
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "过程数据有误：" + e);
                    }
                    // Runs after every pass, also after one that ended in the outer catch.
                    EventPublish.Delayms(ProScantime);
                }               
            }
            /// <summary>
            /// Endless loop: per connected device reads DKW, aRMS, vRMS and aPeak for each
            /// configured channel and the message list, refreshes the message tables, writes one
            /// real-data row, then serves any pending spectrum requests for that device from the
            /// spetrigger table.
            /// </summary>
            public void RealThread(object sender)//new thread     time is 1000ms
            {
                ThreadStructData[] data = (ThreadStructData[])sender;
                // date and index count spectrum requests per day: index starts at 1, rises by one
                // for each request served, and goes back to 1 on the first request served on a new
                // calendar day.
                DateTime date=DateTime.Parse("2022-10-20");
                int index = 1;
                while (true)
                {
                    try
                    {
                        for (int j = 0; j < data.Count(); j++)
                        {
                            List<Opc.Ua.NodeId> listFault = new List<Opc.Ua.NodeId>();
                            ArrayList DataToMySQL = new ArrayList();
                            EventPublish.DataToProtocolStruct str = new EventPublish.DataToProtocolStruct();
                            DataToMySQL.Add(data[j].DeviceName);
                            DataToMySQL.Add(data[j].MotorName);
                            string date1 = DateTime.Now.ToString("yyyy/MM/dd");
                            string M1 = date1.Substring(0, 7).Replace("/", "_");
                            string time = String.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms";
                            DataToMySQL.Add(date1); DataToMySQL.Add(time);
                            for (int i = 0; i < data[j].ChannleNumber.Count; i++)
                            {
                                // Four nodes per configured channel in this order; the packing
                                // loop below reads them in blocks of four.
                                listFault.Add("ns=2;s=Vibration.Channel" + data[j].ChannleNumber[i].ToString() + ".DKW");
                                listFault.Add("ns=2;s=Vibration.Channel" + data[j].ChannleNumber[i].ToString() + ".aRMS");
                                listFault.Add("ns=2;s=Vibration.Channel" + data[j].ChannleNumber[i].ToString() + ".vRMS");
                                listFault.Add("ns=2;s=Vibration.Channel" + data[j].ChannleNumber[i].ToString() + ".aPeak");
                            }
                            List<Opc.Ua.DataValue> OPCData = new List<Opc.Ua.DataValue>();

                            List<Opc.Ua.NodeId> listMessages = new List<Opc.Ua.NodeId>();
                            ArrayList ArrayMessages = new ArrayList();
                            EventPublish.DataToProtocolStruct str2 = new EventPublish.DataToProtocolStruct();
                            listMessages.Add("ns=2;s=General.Messages");//获得消息
                            List<Opc.Ua.DataValue> OPCDataMessages = new List<Opc.Ua.DataValue>();


                            // Everything below, including the spectrum requests, runs only for a
                            // connected device.
                            if (data[j].opcUaClient.Connected == true)
                            {
                                try
                                {
                                    OPCData = data[j].opcUaClient.ReadNodes(listFault.ToArray());
                                    //开始读取message数据
                                    OPCDataMessages = data[j].opcUaClient.ReadNodes(listMessages.ToArray());
                                    // The message table is emptied before each refill, so it holds
                                    // only the messages of the latest read.
                                    InverterEdgeV32netcore.MySQL.TruncateTable(SQLnameCMS, SQLMessage);//每次删除上一次数据
                                    // The message node is expected to hold a string array; each
                                    // element becomes one message row.
                                    string[] messages = (string[])OPCDataMessages[0].Value;
                                    List<string> SQLcommand = new List<string> { };
                                    List<string> SQLcommand1 = new List<string> { };
                                    // Values returned for the date and time columns of this
                                    // month's message table, compared below with each message's
                                    // own date and time.
                                    string lstime1 = InverterEdgeV32netcore.MySQL.GetFieldNameOnly1(SQLnameCMS, SQLMessage + M1, "信息日期");
                                    string lstime2 = InverterEdgeV32netcore.MySQL.GetFieldNameOnly1(SQLnameCMS, SQLMessage + M1, "信息时间");
                                    if (messages.Count() > 0)
                                    {
                                        for (int n = 0; n < messages.Count(); n++)
                                        {
                                            ArrayMessages.Add(data[j].DeviceName);
                                            ArrayMessages.Add(data[j].MotorName);
                                            ArrayMessages.Add(date1);    //第1位
                                            ArrayMessages.Add(time);    //
                                            // Row layout: device, motor, read date, read time,
                                            // then the tab-separated message fields, then the
                                            // machine type. The first field must be yyyy-MM-dd, is
                                            // rewritten as yyyy/MM/dd, and any other format
                                            // throws, which the catch below logs.
                                            string[] MessagestoMySQL = messages[n].Split('\t');
                                            for (int m = 0; m < MessagestoMySQL.Count(); m++)
                                            {
                                                if (m == 0)
                                                {
                                                    DateTime dtformat = DateTime.ParseExact(MessagestoMySQL[0], "yyyy-MM-dd",
                                                            System.Globalization.CultureInfo.InvariantCulture);
                                                    MessagestoMySQL[0] = dtformat.ToString("yyyy/MM/dd");
                                                }
                                                ArrayMessages.Add(MessagestoMySQL[m]);
                                            }
                                            ArrayMessages.Add(ReadMechnicalType(data[j].DeviceName, data[j].MotorName, data[j].ModuleIP));
                                            // Each row becomes one comma-joined string for
                                            // BatchSQL.
                                            SQLcommand.Add(string.Join(",", (string[])ArrayMessages.ToArray(typeof(string))));
                                            // Fields 4 and 5 are the message's own date and time;
                                            // when any message differs from the values read above,
                                            // the whole list of rows is also marked for the
                                            // monthly history table.
                                            if ((lstime1 != ArrayMessages[4].ToString()) || (lstime2 != ArrayMessages[5].ToString()))
                                            {
                                                SQLcommand1 = SQLcommand;
                                            }
                                            ArrayMessages.Clear();
                                        }
                                        // Always writes the current messages into the emptied
                                        // message table.
                                        InverterEdgeV32netcore.MySQL.BatchSQL(SQLnameCMS, SQLMessage, SQLcommand);//相当于保存最近一次的message消息
                                        if (SQLcommand1.Count > 0)//记录错误history
                                        {
                                            // Appends all current messages to this month's message
                                            // table when one of them differed in date or time.
                                            InverterEdgeV32netcore.MySQL.BatchSQL(SQLnameCMS, SQLMessage + M1, SQLcommand);//因为没有图形化界面，历史报警，保存在对应表格
                                        }

                                    }
                                }
                                catch (Exception e)
                                {
                                    // After a failed read, a reconnect is attempted only when the
                                    // client reports it is not connected; the row below is still
                                    // built.
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "读参数异常，看看能不能程序继续" + e.StackTrace);
                                    try
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "ceshi");
                                        if ((!data[j].opcUaClient.Connected))
                                        {
                                            data[j].opcUaClient.Disconnect();
                                            data[j].opcUaClient = new OpcUaClient();
                                            data[j].opcUaClient.ConnectServer(data[j].UAAdress).Wait();
                                        }
                                    }
                                    catch
                                    {
                                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "看实时程序是否能继续连接" + e);
                                    }
                                }

                                // Same slot walk as in ProcessThread with 4 values per slot, 16 in
                                // total, padded with "-1.0". Example with channels [2]: slot 1 is
                                // padded, slot 2 copies values 0 to 3, slots 3 and 4 are padded.
                                int countconnect = 0;
                                //将数据打包
                                for (int i = 1; i < 5; i++)
                                {
                                    if (data[j].ChannleNumber.Count > 0 && Convert.ToInt16(data[j].ChannleNumber[countconnect]) == i)
                                    {
                                        for (int k = countconnect * 4; k < (4 + countconnect * 4); k++)//0
                                        {
                                            DataToMySQL.Add((Convert.ToSingle((OPCData[k]).ToString())).ToString("0.###"));
                                        }
                                        countconnect = countconnect + 1;
                                        if (countconnect == data[j].ChannleNumber.Count)
                                        {
                                            countconnect = countconnect - 1;
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < 4; k++)
                                        {
                                            DataToMySQL.Add("-1.0");
                                        }
                                    }
                                }
                                DataToMySQL.Add(ReadMechnicalType(data[j].DeviceName, data[j].MotorName, data[j].ModuleIP));
                                str.SQLname = SQLnameCMS;
                                // Real data goes to realdata plus the current month suffix.
                                str.SQLTableName = SQLRealdata + M1;
                                str.DatatoMySQL = DataToMySQL;
                                EventPublish.DataToProtocols(str);
                                DataToMySQL.Clear();//清楚数据，用于下一次的写入，避免数据重复

                                // Every spetrigger row is read on each pass; rows for other
                                // devices are left for their own device's turn.
                                DataTable dt = InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, "spetrigger");
                                if (dt.Rows.Count > 0)
                                {
                                    // Resets the daily counter when the date has moved on.
                                    if (date.Date != DateTime.Now.Date)
                                    {
                                        index = 1;//长期使用某个版本时候的兼容性解决办法。后续需要程序重启时候做处理
                                        date = DateTime.Now.Date;
                                    }

                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        // Columns 1 and 2 must match this device's line and motor
                                        // names; column 5 holds the request type and column 6 the
                                        // channel.
                                        if(dt.Rows[i][1].ToString() == data[j].DeviceName && dt.Rows[i][2].ToString() == data[j].MotorName)
                                        {
                                            string type=dt.Rows[i][5].ToString();
                                            string[] typename = new string[3] { ".Acceleration", ".Envelope", ".Velocity" };
                                            string[] sqlTable = new string[3] { "acceleration_channel", "envelope_channel", "velocity_channel" };
                                            int j1 = Convert.ToInt16(dt.Rows[i][6]);
                                            bool flag = false;
                                            // Fault types pass number 2 and warning types number
                                            // 1. DKW and envelope spectrum types read the Envelope
                                            // spectrum, aRMS and acceleration spectrum types the
                                            // Acceleration spectrum, vRMS and velocity spectrum
                                            // types the Velocity spectrum.
                                            switch (type)
                                            {
                                                case "DKW故障":
                                                    Paint(data[j], typename[1], sqlTable[1], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "DKW警告":
                                                    Paint(data[j], typename[1], sqlTable[1], j1, 1, index);
                                                    index++;
                                                    break;
                                                case "aRMS故障":
                                                    Paint(data[j], typename[0], sqlTable[0], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "aRMS警告":
                                                    Paint(data[j], typename[0], sqlTable[0], j1, 1, index);
                                                    index++;
                                                    break;
                                                case "vRMS故障":
                                                    Paint(data[j], typename[2], sqlTable[2], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "vRMS警告":
                                                    Paint(data[j], typename[2], sqlTable[2], j1, 1, index);
                                                    index++;
                                                    break;
                                                case "包络频谱故障":
                                                    Paint(data[j], typename[1], sqlTable[1], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "包络频谱警告":
                                                    Paint(data[j], typename[1], sqlTable[1], j1, 1, index);
                                                    index++;
                                                    break;
                                                case "速度频谱故障":
                                                    Paint(data[j], typename[2], sqlTable[2], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "速度频谱警告":
                                                    Paint(data[j], typename[2], sqlTable[2], j1, 1, index);
                                                    index++;
                                                    break;
                                                case "加速度频谱故障":
                                                    Paint(data[j], typename[0], sqlTable[0], j1, 2, index);
                                                    index++;
                                                    break;
                                                case "加速度频谱警告":
                                                    Paint(data[j], typename[0], sqlTable[0], j1, 1, index);
                                                    index++;
                                                    break;
                                                default:
                                                    // An unknown type is logged and its row is kept, so
                                                    // it is logged again on every pass.
                                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "无法确认哪种故障"+type);
                                                    flag = true;
                                                    break;
                                            }
                                            //预防出现问题的情况下，无法继续删除id
                                            if (flag == false)
                                            {
                                                //图形化后，再删除数据，防止话覆盖
                                                InverterEdgeV32netcore.MySQL.DelSQLByID(SQLnameCMS, "spetrigger", "Id", Convert.ToInt32(dt.Rows[i][0]));
                                            }


                                        }
                                    }
                                }


                            }
                            else
                            {
                                // Disconnected device: the old client is disconnected, a new one
                                // created and a connect tried once.
                                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "OPCUA连接中断，请检查数据连接");
                                try
                                {
                                    data[j].opcUaClient.Disconnect();
                                    data[j].opcUaClient = new OpcUaClient();
                                    data[j].opcUaClient.ConnectServer(data[j].UAAdress).Wait();
                                }
                                catch (Exception e)
                                {
                                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "OPCUA连接中断，请检查数据连接,重新连接报错：" + e);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "实时数据错误" + e);
                        // Logs the stack trace from its first "line" onward; with no trace or no
                        // "line" in it, the extra text is empty.
                        int lineIndex = e.StackTrace == null ? -1 : e.StackTrace.IndexOf("line");
                        string info = lineIndex >= 0 ? e.StackTrace.Substring(lineIndex, (e.StackTrace.Length - lineIndex)) : "";
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "行数：||||初始化实时数据有误：" + info);
                    }
                    // Runs after every pass over all devices.
                    EventPublish.Delayms(RealScantime);
                }
                
            }
            #region Fault

            /// <summary>
            /// Arms a timer that fires every Auxtime milliseconds and returns at once; Elapsed runs
            /// AuxThread1 on a thread-pool thread with the timer as sender.
            /// </summary>
            public void AuxThread(object sender)
            {
                MyTimer myTimer = new MyTimer(1);
                if (sender != null)
                {
                    // The boxed ThreadAuxSet travels in Tag, which is how AuxThread1 gets the
                    // device array.
                    myTimer.Tag = sender;
                    ThreadAuxSet threadAuxSet = (ThreadAuxSet)sender;
                }
                myTimer.Enabled = true;
                // The constructor's 1 ms interval is replaced before Start, so the first event
                // comes one full period (12 hours) after start, not at once.
                myTimer.Interval = Auxtime;//每12小时执行一次
                myTimer.Start();
                //定时器到点执行事件 
                myTimer.Elapsed += new ElapsedEventHandler(AuxThread1);
            }
            //创建新数据表并图形化
            public void AuxThread1(object sender, ElapsedEventArgs e)
            {
                // Each timer event creates tables for the coming months and purges old ones, runs
                // the licence check again, then stores every spectrum of every channel of each
                // connected device.
                try
                {
                    //创建表
                    CreatNewAllTableOneYear();
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "进入辅助线程1");
                    //检查授权码是否正确
                    CheckLicenceFromCPU();//需要注意版本的兼容问题，只控制无法使用，事实上用户的数据已经采集
                    // The sender is the timer, and its Tag holds the boxed ThreadAuxSet set in
                    // AuxThread.
                    MyTimer myTimer = (sender as MyTimer);
                    Object tempobj = myTimer.Tag;
                    ThreadStructData[] data = (((ThreadAuxSet)tempobj).DataToAux);
                    for (int j = 0; j < data.Count(); j++)
                    {
                        if (data[j].opcUaClient.Connected == true)
                        {
                            string[] typename = new string[3] { ".Acceleration", ".Envelope", ".Velocity" };
                            string[] sqlTable = new string[3] { "acceleration_channel", "envelope_channel", "velocity_channel" };
                            // Three spectrum kinds times each configured channel, with number 0
                            // and fault count 0 marking periodic captures. Example: channels [1,
                            // 3] give 6 Paint calls for the device.
                            for (int k = 0; k < typename.Length; k++)
                            {
                                for (int t = 0; t < data[j].ChannleNumber.Count; t++)
                                {
                                    Paint(data[j], typename[k], sqlTable[k], Convert.ToInt16(data[j].ChannleNumber[t]), 0, 0);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "图形化有误：" + ex);
                }
            }
            //图形化
            public void Paint(ThreadStructData device, string Paintname, string SQLTable, int channel, int number, int faulttimes)
            {
                // Reads one spectrum array and its resolution from the module and writes one row
                // per point to the channel table of the current month; any failure is logged with
                // all arguments and nothing is written.
                string date1 = DateTime.Now.ToString("yyyy/MM/dd");
                string M1 = date1.Substring(0, 7).Replace("/", "_");
                string time1 = String.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms";
                List<Opc.Ua.NodeId> list1 = new List<Opc.Ua.NodeId>();
                // Node ids are built from channel and spectrum name, e.g. channel 2 with
                // ".Envelope" reads "ns=2;s=Spectra.Channel2.Envelope" and its ".Resolution"
                // child.
                list1.Add("ns=2;s=Spectra.Channel" + channel.ToString() + Paintname);//设定取的通道
                list1.Add("ns=2;s=Spectra.Channel" + channel.ToString() + Paintname + ".Resolution");//设定取的通道
                try
                {
                    List<Opc.Ua.DataValue> OPCData = device.opcUaClient.ReadNodes(list1.ToArray());//读取arryData
                    // The spectrum must come back as a double array; any other type makes the cast
                    // throw into the catch.
                    double[] OPCData1 = (double[])OPCData[0].Value;             //获得arryOpan
                    string resolution = (OPCData[1]).ToString();             //分辨率
                    ArrayList array1 = new ArrayList();
                    //获取值
                    List<string> SQLcommand = new List<string> { };
                    for (int i = 0; i < OPCData1.Count(); i++)
                    {
                        array1.Add(device.DeviceName);
                        array1.Add(device.MotorName);
                        array1.Add(date1);    //第1位
                        array1.Add(time1);    //
                        // The frequency of point i is resolution times i with two decimals:
                        // resolution 0.5 and i = 3 give "1.50".
                        array1.Add((Convert.ToSingle(resolution) * i).ToString("0.00"));
                        array1.Add((OPCData1[i]).ToString());
                        // number is 2, 1 or 0 and faulttimes the daily count from RealThread, or 0
                        // from the timer.
                        array1.Add(number.ToString());
                        array1.Add(faulttimes.ToString());
                        // Looked up again for each point, so the asset table is read once per
                        // spectrum point.
                        array1.Add(ReadMechnicalType(device.DeviceName, device.MotorName, device.ModuleIP));
                        SQLcommand.Add(string.Join(",", (string[])array1.ToArray(typeof(string))));
                        array1.Clear();
                    }
                    // Table name is prefix plus channel plus month suffix, e.g. envelope_channel2
                    // followed by yyyy_MM.
                    InverterEdgeV32netcore.MySQL.BatchSQL(SQLnameCMS, SQLTable + channel.ToString() + M1, SQLcommand);
                }
                catch (Exception e)
                {
                    InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "Paint错误：" + "paintname" + Paintname + "sqltable:" + SQLTable + "通道号：" + channel.ToString() + "功能号：" + number.ToString() + "故障次数：" + faulttimes.ToString() + e);
                }
            }
            //arrayl里{DeviceName，MotorName，date，time，resolution，TimeData,number,faulttimes}。

            #endregion

            public void AnalyseCMS(object sender)
            {
                // Runs DataAnalysis on a new DataAnalysisRunner every 5 seconds. When it throws, the exception
                // is logged, and the next run still waits its 5 seconds.
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, "Start Calculating");
                while (true)
                {
                    int waittime = 5000;
                    try
                    {
                        // A new runner is created for every run, so nothing in this loop carries
                        // state from one run to the next.
                        CMSDataAnalysisCore.DataAnalysisRunner class1 = new CMSDataAnalysisCore.DataAnalysisRunner();
                        class1.DataAnalysis();
                    }
                    catch (Exception ex)
                    {
                        InverterEdgeV32netcore.MySQL.WriteLogMySQL(Logpath, ex.ToString());
                    }
                    System.Threading.Thread.Sleep(waittime);
                }
            }
        }
        #endregion

        #region//photo

        /// <summary>
        /// Timer that carries an arbitrary object in Tag, so the Elapsed handler can get data from
        /// its sender.
        /// </summary>
        public class MyTimer : System.Timers.Timer
        {
            public MyTimer(double interval) : base(interval)
            {

            }
            public Object Tag
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Wraps the device array for the auxiliary timer; only DataToAux is read by the shown
        /// code.
        /// </summary>
        public struct ThreadAuxSet
        {
            public ThreadStructData[] DataToAux;
            public int hour;
            public int minute;
            public int second;
        }


        /// <summary>
        /// Returns "M" when the asset table has no rows. Otherwise returns the machine-type column
        /// of the first row whose line name, motor name and module IP all match; if none matches,
        /// First throws InvalidOperationException to the caller, whose catch logs it and drops that
        /// row or spectrum.
        /// </summary>
        public static string ReadMechnicalType(string deviceName, string motorName, string moduleIP)
        {
            string MotorType = "M";
            var dt=InverterEdgeV32netcore.MySQL.ReadDataFromSQL(SQLnameCMS, "asset");
            if (dt.Rows.Count > 0)
            {
                // Field<string> yields null for a database null, so a matching row with an empty
                // machine type returns null.
                MotorType = dt.AsEnumerable().Where(row => row.Field<string>("产线名称") == deviceName && row.Field<string>("设备名称") == motorName && row.Field<string>("模块IP") == moduleIP).First().Field<string>("机械类型");
            }
            return MotorType;
        }
        #endregion
    }


}
