/*
 * Polls S7 controllers over Sharp7 and stores their readings in monthly MySQL tables. Datacollect
 * waits until the inverter config table has rows, makes sure a year of monthly tables exists, and
 * has Initalization connect once to every configured controller to find which of its 14 drive
 * slots to sample. Thread then starts one low-speed loop per controller, writing one row per drive
 * per pass, and one high-speed loop per drive. Each high-speed loop watches parameter 32058; a
 * change in its value makes MyClass call r2Changed on that same thread, which reads a block of
 * values and batch-inserts them. All threads share the static LogPath, table names, and the
 * tableMonth/tableLock pair that makes sure the tables for a new month exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Opc.Ua;
using OpcUaHelper;
using Sharp7;
using System.Data;
using Dec;
using static InverterEdgeV32netcore.MethodLibrary;
using System.Net.Mail;
using InverterEdgeV32netcore;
using System.Runtime.InteropServices;
using NPOI.HSSF.UserModel;
using System.Net.Sockets;
using System.Reflection.PortableExecutable;
using System.Linq.Expressions;

namespace IXVIVAN
{
    /// <summary>
    /// Static entry point and helpers; every member that is not nested is static, so all collection
    /// threads share the same paths, table names and month marker.
    /// </summary>
    internal class DataCollect
    {
        /// <summary>
        /// Folder for log output, chosen by platform in Datacollect and read by every thread and
        /// helper.
        /// </summary>
        public static string LogPath;

        /// <summary>
        /// Database name, followed by the base table names; the realdata names get a "yyyy_MM"
        /// suffix to form each monthly table.
        /// </summary>
        public static string SQLname = "bmwinverteredgev1";
        public static string SQLInverterConfig = "inverterconfig";
        public static string SQLLowParameter = "lowrealdataparameters";
        public static string SQLHighParameter = "hightrealdataparameters";
        public static string SQLLowRealdata = "lowrealdata";
        public static string SQLHighRealdata = "hightrealdata";
        /// <summary>
        /// Ends the wait loop in Datacollect once the config table returns at least one row.
        /// </summary>
        public static bool configok = false;

        /// <summary>
        /// Number of controller rows in the config table, set in Initalization; each row gives one
        /// S7 host.
        /// </summary>
        public static int CUnumber;
        /// <summary>
        /// Month ("yyyy_MM") for which the low-speed threads last ran CreatNeTableOneYear; it
        /// starts null, so the first row written triggers that check.
        /// </summary>
        private static string tableMonth;
        /// <summary>
        /// Guards tableMonth so that, at a month change, only one low-speed thread reruns table
        /// creation.
        /// </summary>
        private static readonly object tableLock = new object();
        /// <summary>
        /// Static initializers run with CUnumber still 0, so this starts as an empty array;
        /// Datacollect later replaces it with the result of Initalization.
        /// </summary>
        public static ThreadParameterStruct[][] DataToThread = new ThreadParameterStruct[CUnumber][];



        /// <summary>
        /// Sets up paths and database settings, then blocks until configuration rows exist, after
        /// which it builds the per-drive settings and starts all collection threads.
        /// </summary>
        public static void Datacollect()
        {

            // On Linux, logs go to a fixed mount and the database host is the name "datamysql"; on
            // any other OS, logs go under the application folder and the host is localhost.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                LogPath = @"/mnt/InverterEdge/20_log";
                MethodLibrary.MethodLibLogpath = "/mnt/InverterEdge/20_log";
                MySQL.SQLhost = "datamysql";
                MethodLibrary.WriteLog(LogPath, "windows操作系统:system:Ubuntu");
            }
            else
            {
                LogPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\20_log";
                MethodLibrary.MethodLibLogpath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\20_log";
                MySQL.SQLhost = "localhost";
                MethodLibrary.WriteLog(LogPath, "windows操作系统:system:Windows");
            }
            // Database settings must be set before the first ReadDataFromSQL call in the loop
            // below.
            MySQL.Logpath = LogPath;
            MySQL.SQLpassword = "<SQL_USER_PASSWORD>";
            MySQL.SQLrootPassword = "<SQL_ROOT_PASSWORD>";
            MySQL.user = "root";

            // user has just been set to "root", so the root password branch is the one taken.
            if (MySQL.user == "root")
            {
                MySQL.SQLpassword = "<SQL_ROOT_PASSWORD>";
            }
            else
            {
                MySQL.SQLpassword = "<SQL_USER_PASSWORD>";
            }


            // Queries the config table again on every pass, with no delay, until it returns rows;
            // the work in the else branch then runs once and the loop exits.
            while (!configok)
            {
                if (MySQL.ReadDataFromSQL(SQLname, SQLInverterConfig).Rows.Count == 0)
                {
                    configok = false;
                    MethodLibrary.WriteLog(LogPath, "无配置文件");
                }
                else
                {
                    configok = true;
                    // Tables are created before any thread starts, so the first inserts have a
                    // monthly table to go to.
                    CreatNeTableOneYear();

                    MethodLibrary.WriteLog(LogPath, "初始化");
                    DataToThread = Initalization();
                    // Thread starts the collection threads and returns, so Datacollect returns as
                    // soon as they are running.
                    Thread(DataToThread);

                }

            }


        }
        /// <summary>
        /// Reads the config, low and high parameter tables, briefly connects to each controller to
        /// find usable drive slots, and returns one array per controller holding only the kept
        /// drives. A controller with no kept drive gets a null entry. If an exception is thrown
        /// before the filtering step, the empty array from the start is returned and no threads are
        /// started.
        /// </summary>
        private static ThreadParameterStruct[][] Initalization()
        {
            // allretruns holds 14 entries per controller, indexed by drive slot; allretruns1 is
            // the filtered result that is returned.
            ThreadParameterStruct[][] allretruns = new ThreadParameterStruct[0][];
            ThreadParameterStruct[][] allretruns1 = new ThreadParameterStruct[0][];
            DataTable SQLconfig = new DataTable();

            try
            {
                try
                {
                    SQLconfig = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfig);
                    // A failed read is logged and CUnumber keeps its previous value, which is 0 on
                    // the first call, so the else branch below logs instead of connecting.
                    CUnumber = SQLconfig.Rows.Count;
                }
                catch (Exception e)
                {
                    MethodLibrary.WriteLog(LogPath, "读取配置错误" + e);
                }

                #region S7连接
                {
                    // Config columns used: [0] device name, [2] controller IP, and [5] onward, one
                    // vector name per kept drive in slot order.
                    if (CUnumber > 0)
                    {

                        DataTable LowDataTable = MySQL.ReadDataFromSQL(SQLname, SQLLowParameter);
                        DataTable HighDataTable = MySQL.ReadDataFromSQL(SQLname, SQLHighParameter);

                        // Columns 1 to 3 of each parameter row become parameter number, data type
                        // and index; column 0 is not read.
                        string[,] Lowparameters = new string[LowDataTable.Rows.Count, 3];
                        for (int i = 0; i < LowDataTable.Rows.Count; i++)
                        {
                            Lowparameters[i, 0] = LowDataTable.Rows[i][1].ToString();
                            Lowparameters[i, 1] = LowDataTable.Rows[i][2].ToString();
                            Lowparameters[i, 2] = LowDataTable.Rows[i][3].ToString();

                        }
                        string[,] higparameters_old = new string[HighDataTable.Rows.Count, 3];
                        for (int i = 0; i < HighDataTable.Rows.Count; i++)
                        {
                            higparameters_old[i, 0] = HighDataTable.Rows[i][1].ToString();
                            higparameters_old[i, 1] = HighDataTable.Rows[i][2].ToString();
                            higparameters_old[i, 2] = HighDataTable.Rows[i][3].ToString();

                        }
                        {
                            allretruns = new ThreadParameterStruct[CUnumber][];

                            // Number of drive slots probed on each controller; slot z is read as
                            // index z of the probe parameters below.
                            int inverternu = 14;

                            // The two probe parameters as {number, type}; Length / 2 gives 2 rows,
                            // which matches the fixed m < 2 loop below.
                            string[,] Capacitorparameters = new string[,] { { "107", "i16" }, { "101", "u16" } };
                            string[,] CapacitorGroup = new string[,] { { "9976", "float", "0" } };

                            ParameterStruct[][] allinverterinformation = new ParameterStruct[Capacitorparameters.Length / 2][];
                            ReadWriteResult[] allinverterinformationret = new ReadWriteResult[inverternu];

                            S7Struct[] S7 = new S7Struct[CUnumber];
                            SQLData[] SQLData = new SQLData[CUnumber];

                            // The drive list is filled per controller; allinverterinformation is
                            // rebuilt the same way for each one.
                            for (int i = 0; i < CUnumber; i++)
                            {
                                S7[i].client = new S7Client();
                                // Connects with rack 0 and slot 0 to the trimmed IP from config
                                // column 2.
                                S7[i].client.ConnectTo(SQLconfig.Rows[i][2].ToString().Trim(), 0, 0);
                                S7[i].s7multivar = new S7MultiVar(S7[i].client);
                                SQLData[i] = new SQLData();
                                if (S7[i].client.Connected == true)//S7连接成功
                                {
                                    {
                                        // Builds 14 read requests per probe parameter, all
                                        // addressed to InverterNo 1, with indexes 0 to 13.
                                        for (int j = 0; j < Capacitorparameters.Length / 2; j++)
                                        {
                                            allinverterinformation[j] = new ParameterStruct[inverternu];

                                            for (int z = 0; z < inverternu; z++)
                                            {
                                                allinverterinformation[j][z].InverterNo = 1;
                                                allinverterinformation[j][z].ParameterNo = Capacitorparameters[j, 0];
                                                allinverterinformation[j][z].ParameterDataType = Capacitorparameters[j, 1];
                                                allinverterinformation[j][z].ParameterIndex = z;

                                            }
                                        }
                                        // Result [0] holds parameter 107 and result [1] holds
                                        // parameter 101, each with one value per slot.
                                        for (int m = 0; m < 2; m++)
                                        {
                                            allinverterinformationret[m] = new ReadWriteResult();
                                            allinverterinformationret[m] = ReadInverterParameterwithIndexbyS7(S7[i], allinverterinformation[m]);


                                        }
                                        ParameterStruct[][] Lowparameter = new ParameterStruct[100][];
                                        ParameterStruct[][] higparameter_old = new ParameterStruct[100][];

                                        int capacitorgroupnu = 0;

                                        allretruns[i] = new ThreadParameterStruct[inverternu];

                                        // Loops over the 14 slots; a slot is kept only if its 107
                                        // value is exactly "12" or "11".
                                        for (int l = 0; l < allinverterinformation[0].Length; l++)
                                        {
                                            if (allinverterinformationret[0].Readresult[l] == "12" || allinverterinformationret[0].Readresult[l] == "11")
                                            {

                                                Lowparameter[l] = new ParameterStruct[Lowparameters.Length / 3];
                                                for (int k = 0; k < Lowparameters.Length / 3; k++)
                                                {
                                                    // Every low and high parameter for a kept slot is
                                                    // addressed to the InverterNo read from parameter
                                                    // 101 at that slot, so drives are told apart by that
                                                    // number, not by the slot.
                                                    Lowparameter[l][k].InverterNo = Convert.ToInt32(allinverterinformationret[1].Readresult[l]);
                                                    Lowparameter[l][k].ParameterNo = Lowparameters[k, 0];
                                                    Lowparameter[l][k].ParameterDataType = Lowparameters[k, 1];
                                                    Lowparameter[l][k].ParameterIndex = Convert.ToInt32(Lowparameters[k, 2]);

                                                }
                                                allretruns[i][l].Client = S7[i];
                                                allretruns[i][l].lowparameters = Lowparameter[l];//大区单元参数全部放置结构体
                                                higparameter_old[l] = new ParameterStruct[higparameters_old.Length / 3];

                                                for (int p = 0; p < higparameter_old[l].Length; p++)
                                                {
                                                    higparameter_old[l][p].InverterNo = Convert.ToInt32(allinverterinformationret[1].Readresult[l]);
                                                    higparameter_old[l][p].ParameterNo = higparameters_old[p, 0];
                                                    higparameter_old[l][p].ParameterDataType = higparameters_old[p, 1];
                                                    higparameter_old[l][p].ParameterIndex = Convert.ToInt32(higparameters_old[p, 2]);
                                                }

                                                allretruns[i][l].higparameters = higparameter_old[l];//大区单元参数全部放置结构体
                                                capacitorgroupnu++;
                                                // capacitorgroupnu counts kept slots, so the first
                                                // kept drive takes its name from config column 5,
                                                // the second from column 6, and so on, whichever
                                                // slots they sit in.
                                                allretruns[i][l].VectorName = SQLconfig.Rows[i][4 + capacitorgroupnu].ToString().Trim();
                                                allretruns[i][l].DeviceName = SQLconfig.Rows[i][0].ToString().Trim();
                                                // The slot number is stored here and used by the
                                                // filter below; a slot left unset keeps the default
                                                // 0.
                                                allretruns[i][l].vectornumber = l;
                                                allretruns[i][l].VectorType = "S120MM";
                                                allretruns[i][l].HostIP = SQLconfig.Rows[i][2].ToString().Trim();
                                            }


                                        }
                                    }
                                }
                                else
                                {
                                    // An unreachable controller gets 14 default entries; all have
                                    // vectornumber 0, so the filter drops them and its returned
                                    // entry stays null.
                                    allretruns[i] = new ThreadParameterStruct[inverternu];
                                    WriteLog(LogPath, "S7建立连接失败");
                                }
                            }


                            // Copies only the entries whose vectornumber is non-zero, in slot
                            // order; a drive kept at slot 0 also has vectornumber 0, so it is
                            // dropped as well.
                            allretruns1 = new ThreadParameterStruct[CUnumber][];

                            for (int i = 0; i < CUnumber; i++)
                            {
                                ArrayList aa = new ArrayList();
                                for (int j = 0; j < inverternu; j++)
                                {
                                    if (allretruns[i][j].vectornumber != 0)
                                    {
                                        aa.Add(j);
                                    }

                                }
                                if (aa.Count > 0)
                                {
                                    allretruns1[i] = new ThreadParameterStruct[aa.Count];
                                    for (int k = 0; k < aa.Count; k++)
                                    {
                                        // aa holds boxed ints, and Convert turns each one back
                                        // into an index.
                                        allretruns1[i][k] = allretruns[i][Convert.ToInt16(aa[k])];
                                    }
                                }
                                // The probe connection is closed here; each collection thread
                                // opens its own client from HostIP.
                                S7[i].client.Disconnect();
                            }
                        }

                    }
                    else
                    {
                        WriteLog(LogPath, "检查配置文件");
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                MethodLibrary.WriteLog(LogPath, "初始化出错" + e);
            }
            // Returned arrays hold struct copies, so changes a thread makes to its Client do not
            // affect this result.
            return allretruns1;
        }

        /// <summary>
        /// Starts one low-speed thread per controller that has kept drives, then one high-speed
        /// thread per kept drive. Null or empty controller entries are skipped.
        /// </summary>
        private static void Thread(ThreadParameterStruct[][] DataToThread)
        {
            Thread[] LowthreadToarray = new Thread[DataToThread.Count()];
            Thread[] HighthreadToarray = new Thread[2];
            // A single ThreadStruct instance serves all threads; its methods keep no instance
            // state and share only the outer static fields.
            ThreadStruct ThreadToarray = new ThreadStruct();
            ThreadParameterStruct[] DataToArray = new ThreadParameterStruct[2];
            for (int i = 0; i < DataToThread.Count(); i++)
            {
                // Each low-speed thread gets its own new array of struct copies, so the clients it
                // creates do not clash with those of the high-speed threads.
                if (DataToThread[i] != null && DataToThread[i].Count() != 0)
                {
                    DataToArray = new ThreadParameterStruct[DataToThread[i].Count()];
                    for (int j = 0; j < DataToThread[i].Count(); j++)
                    {


                        DataToArray[j] = DataToThread[i][j];
                    }
                    LowthreadToarray[i] = new Thread(ThreadToarray.ThreadLowRealData);
                    LowthreadToarray[i].Start(DataToArray);
                }



            }
            // Second pass over the same controllers: a boxed copy of each drive's struct goes to
            // its own high-speed thread.
            for (int i = 0; i < DataToThread.Count(); i++)
            {
                if (DataToThread[i] != null && DataToThread[i].Count() != 0)
                {
                    DataToArray = new ThreadParameterStruct[DataToThread[i].Count()];
                    for (int j = 0; j < DataToThread[i].Count(); j++)
                    {


                        DataToArray[j] = DataToThread[i][j];
                    }
                    //需要高速采集的线程
                    HighthreadToarray = new Thread[DataToArray.Count()];
                    for (int k = 0; k < DataToArray.Count(); k++)
                    {
                        HighthreadToarray[k] = new Thread(ThreadToarray.ThreadHighRealData);
                        HighthreadToarray[k].Start(DataToArray[k]);
                    }
                }
            }

        }



        /// <summary>
        /// Handles a change of the polled value: after about a second it opens its own S7
        /// connection to the IP in DataToSQL[0], reads a block of values for the drive in
        /// DataToSQL[1], and batch-inserts them into this month's high-speed table, labelled with
        /// DataToSQL[2]. It runs on the high-speed thread that raised the event, so polling of that
        /// drive pauses until it returns.
        /// </summary>
        public static void r2Changed(DataToEvent r2EventToSQL)
        {

            ArrayList retuns = new ArrayList();

            int capacitorn = 2;
            int ACFn = 2;
            Stopwatch xa = new Stopwatch();
            // The wait runs before the connection, so the reads start roughly one second after the
            // change was seen.
            Delayms(1000);
            // Three entries (IP, InverterNo, vector name) are required; with fewer, nothing is
            // read or written.
            if (r2EventToSQL.DataToSQL.Count > 2)
            {
                S7Struct clientsO = new S7Struct();
                try
                {
                    string ip = r2EventToSQL.DataToSQL[0].ToString();
                    clientsO.client = new S7Client();
                    clientsO.s7multivar = new S7MultiVar(clientsO.client);

                    clientsO.client.ConnectTo(ip, 0, 0);

                    if (clientsO.client.Connected)//S7连接成功
                    {
                        ParameterStruct[] Parameterinfo = new ParameterStruct[2];

                        // Both parameter numbers are set on each pass; after the loop, 32045 and
                        // 32046 are both u16 reads at index 0 for this drive.
                        for (int o = 0; o < 2; o++)
                        {
                            Parameterinfo[0].ParameterNo = "32045";
                            Parameterinfo[1].ParameterNo = "32046";
                            Parameterinfo[o].ParameterDataType = "u16";
                            Parameterinfo[o].InverterNo = Convert.ToInt16(r2EventToSQL.DataToSQL[1]);
                        }
                        ReadWriteResult result = ReadInverterParameterwithIndexbyS7(clientsO, Parameterinfo);
                        // Needs exactly two values; they give capacitorn and ACFn, which replace
                        // the defaults of 2.
                        if (result.Readresult.Count() ==
                            2)
                        {
                            capacitorn = Convert.ToInt16(result.Readresult[0]);
                            ACFn = Convert.ToInt16(result.Readresult[1]);

                            // One float read per capacitorn, at 32060, 32061 and so on, then one
                            // u32 read per ACFn, at 32100, 32101 and so on. With capacitorn 2 and
                            // ACFn 2, that is 32060, 32061, 32100 and 32101.
                            ReadWriteResult[] resultss = new ReadWriteResult[capacitorn + ACFn];
                            ParameterStruct[] Parameterinfos = new ParameterStruct[capacitorn + ACFn];
                            for (int i = 0; i < capacitorn; i++)
                            {
                                Parameterinfos[i].ParameterNo = (32060 + i).ToString();
                                Parameterinfos[i].ParameterDataType = "float";
                                Parameterinfos[i].InverterNo = Convert.ToInt16(r2EventToSQL.DataToSQL[1]);
                            }
                            for (int i = capacitorn; i < capacitorn + ACFn; i++)
                            {
                                Parameterinfos[i].ParameterNo = (32100 + i - capacitorn).ToString();
                                Parameterinfos[i].ParameterDataType = "u32";
                                Parameterinfos[i].InverterNo = Convert.ToInt16(r2EventToSQL.DataToSQL[1]);
                            }

                            string time1 = DateTime.Now.ToLocalTime().ToString("yyyy_MM_dd");
                            // The first seven characters of "yyyy_MM_dd" give "yyyy_MM", the
                            // suffix of the monthly table.
                            string Month = time1.Substring(0, 7);
                            // Reads 115, 32041, 32042 and 32044; only the 32044 value (Getnumber)
                            // decides how many rows are built. Reading them shows how 115 is
                            // divided by 1000, but the three float results are not used further.
                            ParameterStruct[] Get32042 = new ParameterStruct[4];
                            for (int i = 0; i < 4; i++)
                            {
                                Get32042[i] = new ParameterStruct();
                                Get32042[i].ParameterIndex = 0;
                                Get32042[i].InverterNo = Convert.ToInt16(r2EventToSQL.DataToSQL[1]);
                            }
                            Get32042[0].ParameterDataType = "float";
                            Get32042[0].ParameterNo = "115";

                            Get32042[1].ParameterDataType = "i16";
                            Get32042[1].ParameterNo = "32041";


                            Get32042[2].ParameterDataType = "u32";
                            Get32042[2].ParameterNo = "32042";

                            Get32042[3].ParameterDataType = "u16";
                            Get32042[3].ParameterNo = "32044";

                            ReadWriteResult resultGet32042;
                            resultGet32042 = ReadInverterParameterwithIndexbyS7(clientsO, Get32042);
                            float Get32042float115 = Convert.ToSingle(resultGet32042.Readresult[0]) / 1000;
                            float Get32042i16 = Convert.ToSingle(resultGet32042.Readresult[1]);
                            float Get32042data = Convert.ToSingle(resultGet32042.Readresult[2]);
                            Int32 Getnumber = Convert.ToInt32(resultGet32042.Readresult[3]);
                            xa.Start();
                            MethodLibrary.WriteLog(LogPath, "进入读取程序");
                            for (int i = 0; i < capacitorn + ACFn; i++)
                            {
                                // Each read is asked for Getnumber values from offset 0; the row
                                // loop below indexes Readresult[i] for every i below Getnumber, so
                                // each result must hold at least that many entries.
                                resultss[i] = ReadInverterParameterMaxbyS7Single(clientsO, Parameterinfos[i], 0, Getnumber);
                            }
                            xa.Stop();
                            MethodLibrary.WriteLog(LogPath, "读取数据时间" + xa);
                            xa.Restart();

                            List<string> insertString = new List<string>();
                            DateTime timeMax = DateTime.Now;
                            // Builds Getnumber CSV rows, one per sample index i, each holding the
                            // values at index i of every read.
                            for (int i = 0; i < Getnumber; i++)
                            {
                                // Each row's time is moved back a further 0.25 ms from the moment
                                // the reads ended: row 0 is at -0.25 ms, row 3 at -1.0 ms.
                                timeMax = timeMax.AddMilliseconds(-0.25);
                                retuns.Add(r2EventToSQL.DataToSQL[2]);

                                retuns.Add((time1).Replace("_", "/"));
                                retuns.Add(timeMax.ToString("HH:mm:ss.fff"));

                                for (int k = 0; k < resultss.Count(); k++)
                                {
                                    retuns.Add(resultss[k].Readresult[i].ToString());
                                }
                                {

                                    // Each row is padded with "-" up to 13 fields. With 3 leading
                                    // fields and 2 + 2 values there are 7, so 6 dashes are added;
                                    // with more than 10 values nothing is added.
                                    int ye = 13 - retuns.Count;
                                    for (int ie = 0; ie < ye; ie++)
                                    {
                                        retuns.Add("-");
                                    }
                                }


                                // Every entry is a string at this point, so the typed ToArray
                                // succeeds before the fields are comma-joined.
                                insertString.Add(string.Join(",", (string[])retuns.ToArray(typeof(string))));
                                retuns.Clear();
                            }
                            MethodLibrary.WriteLog(LogPath, "整理数据时间" + xa);
                            xa.Restart();
                            // Goes to "hightrealdata" plus the "yyyy_MM" suffix, which
                            // CreatNeTableOneYear is expected to have created.
                            MySQL.BatchSQL(SQLname, SQLHighRealdata + Month, insertString);
                            MethodLibrary.WriteLog(LogPath, "写入数据时间" + xa);

                        }
                        else
                        {
                            WriteLog(LogPath, "读取32045,32046数量有误。");
                        }
                    }

                    xa.Stop();
                    WriteLog(LogPath, "xa" + xa.ElapsedMilliseconds.ToString());

                }


                catch (Exception e)
                {
                    WriteLog(LogPath, "r2事件处理有误，," + e.ToString());
                }
                finally
                {
                    // The connection is closed on every path once the three-entry check has
                    // passed, including after exceptions.
                    if (clientsO.client != null)
                    {
                        clientsO.client.Disconnect();
                    }
                }
            }

        }
        /// <summary>
        /// Makes sure the low and high monthly tables exist for this month and the next 11. It then
        /// asks MySQL.DelHistoryTable to remove old tables of both kinds, but only if a low table
        /// six months back exists. Errors are logged and not thrown again.
        /// </summary>
        public static void CreatNeTableOneYear()
        {
            try
            {
                CreatNewOneYear(SQLLowRealdata);
                CreatNewOneYear(SQLHighRealdata);

                int timestoptime = 6;
                List<string> aa = new List<string>();

                // Six months back from now, with the same "yyyy_MM" suffix; only the low table
                // name is checked, even though both kinds are purged.
                string Ang6 = SQLLowRealdata + DateTime.Now.ToLocalTime().AddMonths(-timestoptime).ToString("yyyy_MM_dd").Substring(0, 7);
                if (MySQL.GetAllTableName(SQLname, Ang6).ContainSheetName == true)
                {
                    MySQL.DelHistoryTable(SQLLowRealdata, timestoptime);
                    MySQL.DelHistoryTable(SQLHighRealdata, timestoptime);
                }
            }
            catch (Exception e)
            {
                MethodLibrary.WriteLog(LogPath, "BMW创建一年的表格错误" + e.Message);
            }

        }
        /// <summary>
        /// Creates each missing table SheetName + "yyyy_MM" from the current month through 11
        /// months ahead, passing the base name as the third argument of CreatNewTable.
        /// </summary>
        public static void CreatNewOneYear(string SheetName)
        {
            try
            {
                List<string> table = new List<string>();
                // AddMonths(i) with i from 0 to 11 gives twelve consecutive month suffixes,
                // crossing into the next year where needed.
                for (int i = 0; i < 12; i++)
                {
                    table.Add(SheetName + DateTime.Now.AddMonths(i).ToString("yyyy_MM_dd").Substring(0, 7));
                }
                for (int i = 0; i < 12; i++)
                {
                    // Each name is checked on its own, so existing tables are left alone and only
                    // the missing ones are created.
                    if (MySQL.GetAllTableName(SQLname, table[i]).ContainSheetName == false)
                    {
                        MySQL.CreatNewTable(SQLname, table[i], SheetName);


                    }
                }
            }
            catch (Exception e)
            {
                MethodLibrary.WriteLog(LogPath, "BMW创建表格错误" + e.Message);
            }

        }

        /// <summary>
        /// Drops tables of the given base name, starting from the names GetAllTableName returns,
        /// until it reaches the one StayMonthNumber months back.
        /// </summary>
        public static void DelHistory(string SheetName, int StayMonthNumber)
        {

            try
            {
                List<string> table = new List<string>();
                // The cutoff table name is built the same way as in CreatNewOneYear; TodayDate is
                // built but not read below.
                string AgoDate = SheetName + DateTime.Now.AddMonths(-StayMonthNumber).ToString("yyyy_MM_dd").Substring(0, 7);
                string TodayDate = SheetName + DateTime.Now.ToString("yyyy_MM_dd").Substring(0, 7);
                MySQL.GetTableData allnames = new MySQL.GetTableData();


                allnames = MySQL.GetAllTableName(SQLname, AgoDate);
                if (allnames.ContainSheetName == true)
                {
                    for (int i = 0; i < allnames.TableNumber; i++)
                    {
                        // The first two characters of "yyyy_MM_dd" are the first two digits of the
                        // year, so this keeps names with that base plus a year prefix.
                        if (allnames.TableNames[i].Contains(SheetName + DateTime.Now.ToString("yyyy_MM_dd").Substring(0, 2)) == true)
                        {
                            table.Add(allnames.TableNames[i]);
                        }
                    }
                    (from x in table orderby x descending select x).ToList();

                    // Goes through the names in the order they were collected; each one is dropped
                    // until the cutoff name is met, and that one and all later names are kept.
                    for (int i = 0; i < table.Count; i++)
                    {
                        if (table[i] == AgoDate)
                        {
                            break;
                        }
                        else
                        {
                            MySQL.WriteLogMySQL(LogPath, "删除数据库：" + table[i]);
                            MySQL.DropTable(SQLname, table[i]);
                        }
                    }

                }
            }
            catch (Exception)
            {

                MethodLibrary.WriteLog(LogPath, "删除");
            }

        }


        /// <summary>
        /// Holds a string value and raises OnMyValueChanged, passing r2Data, whenever a different
        /// value is assigned.
        /// </summary>
        public class MyClass
        {
            public DataToEvent r2Data;
            public delegate void MyValueChanged(DataToEvent aa);
            public event MyValueChanged OnMyValueChanged;
            private string myValue;
            public string MyValue
            {
                get { return myValue; }
                set
                {
                    // The event fires before the new value is stored, and also on the first
                    // assignment, because myValue starts null.
                    if (value != myValue)
                    {
                        WhenMyValueChange(r2Data);
                    }
                    myValue = value;
                }
            }

            // 触发事件
            private void WhenMyValueChange(DataToEvent aa)
            {
                // Handlers run at once on the calling thread, so the setter returns only after
                // r2Changed finishes.
                OnMyValueChanged?.Invoke(aa);
            }


        }

        /// <summary>
        /// Bodies of the collection threads; each receives its data as an object passed to
        /// Thread.Start.
        /// </summary>
        public class ThreadStruct
        {

            /// <summary>
            /// Receives every kept drive of one controller and loops forever: each connected drive
            /// gives one row per pass in this month's low-speed table. A disconnected drive is
            /// reconnected instead, without any pause.
            /// </summary>
            public void ThreadLowRealData(Object data)
            {
                WriteLog(LogPath, "进入低速采集线程");
                ThreadParameterStruct[] _Lreturns = (ThreadParameterStruct[])data;

                // Each drive opens its own client, even when several share one HostIP.
                for (int i = 0; i < _Lreturns.Count(); i++)
                {
                    _Lreturns[i].Client.client = new S7Client();
                    _Lreturns[i].Client.s7multivar = new S7MultiVar(_Lreturns[i].Client.client);
                    _Lreturns[i].Client.client.ConnectTo(_Lreturns[i].HostIP, 0, 0);

                }
                while (true)
                {
                    ArrayList returns = new ArrayList();

                    for (int i = 0; i < _Lreturns.Count(); i++)
                    {
                        if (_Lreturns[i].Client.client.Connected)
                        {
                            returns.Add(_Lreturns[i].VectorName);
                            ReadWriteResult result;
                            // Date and month are taken per row, so writes move to the next monthly
                            // table as soon as the month changes. CreatNeTableOneYear runs again at the
                            // first row of each new month, so that table exists.
                            string time1 = DateTime.Now.ToLocalTime().ToString("yyyy_MM_dd");
                            string Month = time1.Substring(0, 7);
                            // All low-speed threads check the shared month under the lock, so only
                            // the first thread to see a new month reruns table creation.
                            lock (tableLock)
                            {
                                if (tableMonth != Month)
                                {
                                    tableMonth = Month;
                                    CreatNeTableOneYear();
                                }
                            }
                            returns.Add(time1.Replace("_", "/"));
                            // The time field is "HH:mm:ss" followed by a space, the millisecond
                            // count and "ms".
                            returns.Add($"{DateTime.Now.ToLocalTime():HH:mm:ss} {DateTime.Now.ToLocalTime().Millisecond.ToString()}ms");
                            if (_Lreturns[i].VectorType == "S120MM")//矢量单元类型
                            {
                                result = ReadInverterParameterwithIndexbyS7(_Lreturns[i].Client, _Lreturns[i].lowparameters);
                                // A row is written only if the first value came back non-null;
                                // otherwise the outcome is logged and the row is discarded by the
                                // Clear below.
                                if (result.Readresult[0] != null)//可以读到功率
                                {
                                    for (int z = 0; z < _Lreturns[i].lowparameters.Count(); z++)
                                    {

                                        returns.Add(result.Readresult[z].ToString());
                                    }
                                    // Rows are padded with "0.00" up to 10 values: 7 low
                                    // parameters give 3 pads, and more than 10 give none.
                                    for (int z = 0; z < 10 - _Lreturns[i].lowparameters.Count(); z++)
                                    {
                                        returns.Add("0.00");
                                    }
                                    MySQL.WriteInverterDataToMysql(SQLname, SQLLowRealdata + Month, returns);
                                }
                                else
                                {
                                    WriteLog(LogPath, "参数读取不成功" + result.success.ToString() + result.result.ToString());
                                }
                            }
                            returns.Clear();//返回为空，重新读入内容
                        }
                        else
                        {
                            // A new client replaces the old one in the array element, so the next
                            // pass checks the new connection.
                            _Lreturns[i].Client.client = new S7Client();
                            _Lreturns[i].Client.s7multivar = new S7MultiVar(_Lreturns[i].Client.client);
                            _Lreturns[i].Client.client.ConnectTo(_Lreturns[i].HostIP, 0, 0);
                        }
                    }
                }

            }

            /// <summary>
            /// Polls parameter 32058 for one drive in an endless loop. Any change in its value
            /// raises the event and runs r2Changed with this drive's IP, InverterNo and vector
            /// name. Exceptions in a pass are logged and the loop goes on.
            /// </summary>
            public void ThreadHighRealData(Object data)
            {
                WriteLog(LogPath, "进入高速采集线程");
                // Unboxes a copy of the drive's struct, so the client set up here belongs only to
                // this thread.
                ThreadParameterStruct reData = (ThreadParameterStruct)data;
                reData.Client.client = new S7Client();
                reData.Client.s7multivar = new S7MultiVar(reData.Client.client);
                reData.Client.client.ConnectTo(reData.HostIP, 0, 0);
                MyClass storage = new MyClass();
                // r2Changed is static and is attached to this thread's own MyClass, so each
                // drive's changes are tracked separately.
                storage.OnMyValueChanged += r2Changed;


                while (true)
                {
                    Stopwatch clock = new Stopwatch();
                    clock.Start();
                    {
                        try
                        {
                            ArrayList returns = new ArrayList();
                            if (reData.Client.client.Connected)
                            {
                                ParameterStruct[] Signal = new ParameterStruct[1];
                                // The signal read is always addressed to InverterNo 2 at index 0,
                                // whatever this drive's own InverterNo is.
                                Signal[0].InverterNo = 2;
                                Signal[0].ParameterIndex = 0;
                                Signal[0].ParameterNo = "32058";
                                Signal[0].ParameterDataType = "u32";
                                ReadWriteResult re = ReadInverterParameterwithIndexbyS7(reData.Client, Signal);
                                returns.Add(reData.HostIP);
                                // Uses the InverterNo of the first low parameter, so lowparameters
                                // must hold at least one entry.
                                returns.Add(reData.lowparameters[0].InverterNo);
                                returns.Add(reData.VectorName);
                                storage.r2Data.DataToSQL = returns;
                                // Assigning the value is what runs r2Changed when it differs from
                                // the previous reading; DataToSQL must be set first, as on the
                                // line above.
                                storage.MyValue = re.Readresult[0].ToString();

                            }
                            else
                            {
                                // Reconnects by replacing the client; the next pass checks the new
                                // connection.
                                reData.Client.client = new S7Client();
                                reData.Client.s7multivar = new S7MultiVar(reData.Client.client);
                                reData.Client.client.ConnectTo(reData.HostIP, 0, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLog(LogPath, "高速采集判断程序错误" + e);
                        }
                    }
                    clock.Stop();
                }
            }

        }


    }




}
