/*
 * Collects drive data over OPC UA for each configured device group and hands the rows to
 * EventPublish.DataToProtocols and MySQL. OPCUAThreadMain reads the configuration table.
 * Intialization then connects one OpcUaClient per group and caches object lists, serial numbers
 * and scaling values in the static DataToThread array. The asset, fixed-parameter and fault passes
 * run once, and then OPCUAThread starts one polling thread per group plus a timer-driven auxiliary
 * thread. The polling threads wait on the shared enventOPC gate, which the auxiliary handler
 * closes while it uses the same clients. After a reconnect, ShareClient copies the new client back
 * into DataToThread.
 */
using System;
using Opc.Ua;
using OpcUaHelper;
using System.Threading;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using static InverterEdgeV32netcore.InverterEdgeV32;
using System.Runtime.InteropServices;
using System.Linq;
using static InverterEdgeV32netcore.InverterEdgeV32.Program;

namespace InverterEdgeV32netcore
{
    /// <summary>
    /// Serves only as a container for the nested Prgram class; all state and behaviour live in
    /// Prgram's static members and its nested types.
    /// </summary>
    public class SimotionOPCUA
    {
        /// <summary>
        /// Holds the static parameter tables, the shared DataToThread state and every routine of
        /// the OPC UA path. The nested OPCUAThreadStruct supplies the thread entry points that run
        /// these routines.
        /// </summary>
        public class Prgram
        {
            /// <summary>
            /// AUX高压模块号,0为没AUX模块
            /// </summary>
            public static int[] Auxnumber;
            /// <summary>
            /// 有几组Simotion
            /// </summary>
            public static int SimotionNumber;
            /// <summary>
            /// OPCUA 线程需要调用的数据
            /// </summary>
            public static SimotionThreadStruct[] DataToThread;
            /// <summary>
            /// Holds one entry per connected device group, filled by Intialization. The entry is
            /// copied by value into each polling thread, so a thread's changes to its copy reach
            /// DataToThread only where code writes the array element back, as ShareClient does for
            /// the client.
            /// </summary>
            public struct SimotionThreadStruct
            {
                public string DeviceName;//设备名称
                public string CUName;//CU名称
                /// <summary>
                /// Holds names taken in order from configuration columns 5 onward. Index j here
                /// matches index j of VectorP505, VectorP2000 and the per-axis tracker arrays in
                /// the polling thread.
                /// </summary>
                public string[] VectorName;//变频器名称
                /// <summary>
                /// Parallel to ObjectType: entry k of each list describes the k-th drive object
                /// whose type code was 10, 20, 30, 11 or 12, in slot order.
                /// </summary>
                public List<int> ObjectNumber;//变频器对象号
                public List<string> ObjectType;//变频器对象类型
                public string DiagAddress;//诊断缓冲区地址
                public string OPCAddress;//OPC地址带UA
                public string IPAddress;//IP段
                public OpcUaClient opcUaClient; //OPC客户端
                /// <summary>
                /// Stays null when no object with code 10, 20 or 30 exists, and many branches test
                /// this null to skip rectifier handling. If several such objects exist, the last
                /// one found sets the value.
                /// </summary>
                public string LMType;//整流单元类型 ALM SLM BLM
                public string LMName;//整流单元名称
                public string SNnumber;//SN号
                public string r7843SNnumber;//备用SN号
                /// <summary>
                /// Holds the number of ObjectNumber entries; the daily trace rotation wraps back to
                /// 0 at this count.
                /// </summary>
                public int ObjectCount;
                public string Brake;//制动电阻
                /// <summary>
                /// Browse result placed between "ns=2;s=" and the object name in every node id
                /// built in this class.
                /// </summary>
                public string UAaddress;//UA地址带UA后，到对象
                public string CUOperateTime;//CU运行时间
                /// <summary>
                /// Start index into ObjectNumber and ObjectType, and for axes into VectorName, for
                /// the trace recording.
                /// </summary>
                public int tracenumber;//trace缓存函数位置
                /// <summary>
                /// False selects the rotating mode, where the polling thread moves the trace to the
                /// next object every 24 hours; true keeps the trace on tracenumber.
                /// </summary>
                public bool traceUpdate;//更新轮训模式
                /// <summary>
                /// Assigned true only on element 0, and only when at least one configuration row
                /// matched; OPCUAThreadMain returns this flag.
                /// </summary>
                public bool HaveSimotion;
                public CheckLisence.Licesences LicenseStatus;//授权模式
                /// <summary>
                /// Holds the string form of each axis's 505[0] value; the value "2" makes the
                /// polling thread scale several readings by that axis's VectorP2000 values.
                /// </summary>
                public string[] VectorP505;//p505
                /// <summary>
                /// For each axis, holds the values of the nodes with suffixes 2000 to 2006, at
                /// indices 0 to 6.
                /// </summary>
                public string[][] VectorP2000;//p200*
                public string LMP505;
                /// <summary>
                /// Holds six values read from suffixes 2000, 2001, 2002, 2004, 2005 and 2006 in
                /// that order, so index 3 holds 2004, not 2003.
                /// </summary>
                public string[] LMP2000;

            }
            /// <summary>
            /// Boxed into the auxiliary thread. DataToAux is the same array instance as
            /// DataToThread, so writes through it, such as the license refresh, change the shared
            /// entries.
            /// </summary>
            public struct ThreadAuxSetOPC
            {
                public SimotionThreadStruct[] DataToAux;
                public int hour;//线程时间点
                public int minute;//线程时间点
                public int second;//线程时间点
            }
            /// <summary>
            /// Result holder that FaultRecord returns; the history list it carries is emptied after
            /// each publish.
            /// </summary>
            public struct FaultStruct
            {
                public ArrayList FaultRecord;
                public ArrayList LastFaultRecord;
                public bool LastFaltUpdate;
            }
            /// <summary>
            /// Change detector: assigning a different string to MyValue raises OnMyValueChanged
            /// with whatever r2Data currently holds. For this reason, callers set r2Data before
            /// they assign MyValue.
            /// </summary>
            public class FaultOPCClass
            {
                /// <summary>
                /// Holds the array handed to subscribers when the value changes.
                /// </summary>
                public SimotionThreadStruct[] r2Data;
                private string myValue;
                public string MyValue
                {
                    get
                    {
                        return myValue;
                    }
                    set
                    {
                        // The event fires before the new value is stored. It also fires on the
                        // first assignment, because myValue starts null, while assigning the same
                        // string again raises nothing.
                        if (value != myValue)
                        {
                            WhenMyValueChange(r2Data);
                        }
                        myValue = value;
                    }
                }
                public delegate void MyValueChanged(SimotionThreadStruct[] aa);
                public event MyValueChanged OnMyValueChanged;
                private void WhenMyValueChange(SimotionThreadStruct[] aa)
                {
                    if (OnMyValueChanged != null)
                    {
                        OnMyValueChanged(aa);
                    }
                }
            }

            /// <summary>
            /// Base table names. The real-data, event and trace tables get a yyyy_MM month suffix
            /// added where they are used; the fault, last-fault, parameter and asset tables are
            /// used without a suffix.
            /// </summary>
            public static string SQLRealData_ALMSheetName = "realdata_alm";//整流器
            public static string SQLRealData_SLMSheetName = "realdata_slm";//整流器
            public static string SQLRealData_BLMSheetName = "realdata_blm";//整流器
            public static string SQLRealData_CUSheetName = "realdata_cu";//CU
            public static string SQLEventDataSheetName = "eventrecord";//事件
            public static string SQLFaultSheetName = "faultrecord";//历史故障
            public static string SQLinverterFaultSheetName = "inverterfaultrecord";//逆变TRACE
            public static string SQLInfeedFaultSheetName = "infeedfaultrecord";//整流器TRACE
            public static string SQLLastFaultSheetName = "inforecord";//最新故障
            public static string SQLInverterParameter = "inverterparameter";//固定参数

            public static string SQLAsset = "assetrecord";//资产
            public static string SQLCurrentRecord = "currentrecord";//实时数据
            public static string SQLDataRecord = "datarecord";//实时数据

            public static string SQLUserConfig = "userdataconfig";//用户数据设置
            public static string SQLUserDefined = "userdefined";//用户数据存储格式表
            public static string SQLOPCUAInverterConfig = "opcuainverterconfig";//OPCUA变频器接线表

            public static string[] asset = new string[] {"203","200","300","301","304","305","307","310","311","400"};
            /// <summary>
            /// 需要读取的S120实时值pid，两列第一代表参数号，第二代表下标
            /// </summary>
            public static string[,] S120MMParamters = new string[,] {{"2","0" },{ "2131","0" },{ "2132","0" },{ "898", "0" }, { "899", "0" },
            { "70", "0" }, { "62", "0" }, { "63", "0" },
            { "68", "0"}, { "79", "0" }, { "80", "0" }, { "37", "3" },
            { "35", "0"}, { "37", "1" }, { "32", "0" }, { "76", "0" },
            { "78", "0" }, { "251", "0" }, { "37", "0"},
            { "207", "0" }, { "305", "0" }, { "1801", "0" }, { "39", "1" }, { "39", "2"} };

            /// <summary>
            /// Has two rows, and indices 0 to 7 of each are read in one batch of 16, so results 0
            /// to 7 come from the first row and results 8 to 15 from the second.
            /// </summary>
            public static string[,] S120faultParamters = new string[,] { { "947", "0" }, { "949", "0" } };//故障参数，预留8组参数，数组同上

            #region CU相关
            /// <summary>
            /// Each row is a (parameter, index) pair, but the CU and rectifier tables use only
            /// column 0. Length on a string[,] counts every cell, so Length / 2 is the row count:
            /// this table has 8 cells, which gives 4 reads. Row order sets the column order of
            /// published rows, which start after four header fields.
            /// </summary>
            public static string[,] CUParamters = new string[,]//CU相关参数，固定长度
            {
                {"2","0" },//CU状态
                {"2131","0" },//CU状态
                {"2132","0" },//CU状态
                {"9976","0" },//温度

            };
            #endregion
            #region BLM相关
            /// <summary>
            /// Row r lands at index r + 4 of the published rectifier row, so the last row (row 5)
            /// ends up at index 9, which is the position the scaling step rewrites.
            /// </summary>
            public static string[,] BLMParamters = new string[,]//BLM相关参数，固定长度
            {
                {"2","0" },//BLM状态
                {"2131","0" },//BLM状态
                {"2132","0" },//BLM状态
                {"898","0" },//运行时间后	小时
                {"899","0" },//运行时间前	小时
                {"70","0" },//BLM直流电压
            };
            #endregion
            #region SLM相关
            /// <summary>
            /// Row r becomes index r + 4 of the published row. When LMP505 is "2", indices 9 to 12,
            /// 14 and 15 are rescaled.
            /// </summary>
            public static string[,] SLMParamters = new string[,]//SLM相关参数，固定长度
            {
                {"2","0" },//SLM状态
                {"2131","0" },//SLM状态
                {"2132","0" },//SLM状态
                {"898","0" },//运行时间后	小时
                {"899","0" },//运行时间前	小时
                {"70","0" },//SLM直流电压
                {"66","0" },//SLM直流电流
                {"68","0" },//SLM直流功率
                {"82","0" },//进线电流				A
                {"3405","0" },//冷却器-下限-带I2t监视器			I2t-%
                {"3661","0" },//焊接捕捉模块已激活-带I2t监视器			I2t-%
                {"3662","0" },//电流实际值-市区的最小值-带I2t监视器	A			I2t-%
            };
            #endregion
            #region ALM相关
            /// <summary>
            /// Uses the SLM layout plus two more rows, which gives published indices 4 to 17; in
            /// the ALM case, index 17 is also rescaled.
            /// </summary>
            public static string[,] ALMParamters = new string[,]//ALM相关参数，固定长度
            {
                {"2","0" },//ALM状态
                {"2131","0" },//ALM状态
                {"2132","0" },//ALM状态
                {"898","0" },//运行时间后	小时
                {"899","0" },//运行时间前	小时
                {"70","0" },//ALM直流电压
                {"66","0" },//ALM直流电流
                {"68","0" },//ALM直流功率
                {"82","0" },//进线电流				A
                {"3405","0" },//冷却器-下限-带I2t监视器			I2t-%
                {"3661","0" },//焊接捕捉模块已激活-带I2t监视器			I2t-%
                {"3662","0" },//电流实际值-市区的最小值-带I2t监视器	A			I2t-%
                {"74","0" },//日志状态
                {"88","0" },//日志状态
            };
            #endregion
            #region 资产变频器相关
            public static string[] CUAessetParamters = new string[]//CU资产相关参数，固定长度
            {
                "18","964","9206","9208"
            };
            #endregion
            /// <summary>
            /// OPC是否已经读完数据禁止读写
            /// </summary>
            static ManualResetEvent enventOPC = new ManualResetEvent(false);
            /// <summary>
            /// Used only by CheckLicenceFromMySQL, to turn the stored key into the text whose
            /// positions it parses.
            /// </summary>
            static Dec.Enc enc = new Dec.Enc();
            /// <summary>
            /// OPC UA 主进程，线程入口启动一个实时数据和启动2个辅助小时
            /// </summary>
            public static bool OPCUAThreadMain(CheckLisence.Licesences LicenseStatus)
            {
                // Returns the HaveSimotion flag of the first entry left after Intialization. It
                // returns false when the license flag is off, when an exception occurs, or when no
                // connected entry remains.
                bool Simotionstatus = false;
                try
                {
                    // LogPath must be set before anything below writes a log, and MySQL.Logpath is
                    // copied from it afterwards. On Linux the log folder and database host are
                    // fixed; on other platforms, logs go under the application base folder.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        LogPath = "/mnt/InverterEdge/20_log";
                        MethodLibrary.MethodLibLogpath = "/mnt/InverterEdge/20_log";
                        MySQL.SQLhost = "datamysql";
                    }
                    else
                    {
                        LogPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\20_log";
                    }
                    MySQL.Logpath = LogPath;
                    MySQL.SQLpassword = "<db-password>";
                    MethodLibrary.WriteLog(LogPath, "OPC UA进程");
                    // Only a positive license flag lets the configuration be read. Otherwise the
                    // method logs a message and returns false without starting any thread.
                    if (LicenseStatus.LicesenceOK)
                    {
                        // The whole configuration table is read here; Intialization keeps only the
                        // rows whose column 1 holds the group type string.
                        DataTable dt = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLInverterConfigKey);
                        MethodLibrary.WriteLog(LogPath, "OPC初始化");
                        DataToThread = Intialization(dt);
                        // An empty array means no group connected. LicenseStatus is stored on
                        // element 0 because the auxiliary handler reads and refreshes it only
                        // there.
                        if (DataToThread.Count() != 0)
                        {
                            DataToThread[0].LicenseStatus = LicenseStatus;
                            Simotionstatus = DataToThread[0].HaveSimotion;
                            // The start-up sequence runs only when the first entry's HaveSimotion
                            // is false. Order matters: the asset, fixed-parameter and fault passes
                            // run on this thread with the fresh clients before OPCUAThread hands
                            // copies of the entries to the polling threads.
                            if (!DataToThread[0].HaveSimotion) {
                                MethodLibrary.WriteLog(LogPath, "写入资产信息");
                                OPCAesset(DataToThread);
                                MethodLibrary.WriteLog(LogPath, "写入固定信息");
                                FixParameters(DataToThread);
                                MethodLibrary.WriteLog(LogPath, "写入故障信息");
                                FaultAndAlarmOPC(DataToThread);
                                MethodLibrary.WriteLog(LogPath, "启动线程");
                                OPCUAThread(DataToThread);
                            }
                        }
                    }
                    else
                    {
                        MethodLibrary.WriteLog(LogPath, "授权不正确无法运行");
                    }
                }
                catch (Exception ex)
                {
                    MethodLibrary.WriteLog(LogPath, "OPCUA没成功：" + ex);
                }
                return Simotionstatus;
            }
            /// <summary>
            /// OPC UA初始化
            /// </summary>
            /// <returns></returns>
            public static SimotionThreadStruct[] Intialization(DataTable dt)
            {
                // Clone copies only the schema, so SimotionDT starts empty and receives only the
                // matching rows, in their original order.
                DataTable SimotionDT = dt.Clone();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][1].ToString() == "Simotion")
                    {
                        SimotionDT.ImportRow(dt.Rows[i]);
                    }
                }
                // Sized by all matching rows. Entries whose connection fails stay in place here
                // and are removed only by the filter at the end.
                SimotionThreadStruct[] DataToThread = new SimotionThreadStruct[SimotionDT.Rows.Count];
               
                // With no matching rows, a one-element default array is made instead. Its null
                // client is removed by the final filter, so the caller gets an empty array.
                if (SimotionDT.Rows.Count > 0)
                {
                    DataToThread[0].HaveSimotion = true;
                    try
                    {
                        // One exception anywhere in this loop, such as a column-2 value without a
                        // colon or a failed read, ends the loop. Later rows then stay unconnected
                        // and the final filter drops them.
                        for (int wn = 0; wn < SimotionDT.Rows.Count; wn++)
                        {
                            if(SimotionDT.Rows[wn][1].ToString() == "Simotion")
                            {
                                string[] op = SimotionDT.Rows[wn][2].ToString().Split(":");
        
                                string IPnumber = op[0];
                                DataToThread[wn] = new SimotionThreadStruct();
                                DataToThread[wn].DeviceName = SimotionDT.Rows[wn][0].ToString();
                                DataToThread[wn].OPCAddress = "opc.tcp://" + IPnumber + ":4840";
                                DataToThread[wn].DiagAddress = op[1];
                                DataToThread[wn].CUName = SimotionDT.Rows[wn][3].ToString();
                                DataToThread[wn].LMName = SimotionDT.Rows[wn][4].ToString();
                                DataToThread[wn].opcUaClient = new OpcUaClient();
                                DataToThread[wn].IPAddress = IPnumber;
                                DataToThread[wn].Brake = SimotionDT.Rows[wn][11].ToString();
                                
                                // Counts the non-empty entries among columns 5 to 9 but copies the
                                // first VectorCount columns from 5 on, so names must be
                                // contiguous. For example, with columns 5 and 7 filled,
                                // VectorCount is 2 and the empty column 6 is taken as the second
                                // name.
                                int VectorCount = 0;
                                for (int i = 5; i < 10; i++)
                                {
                                    if (SimotionDT.Rows[wn][i].ToString() != "")
                                    {
                                        VectorCount++;
                                    }
                                }
                                DataToThread[wn].VectorName = new string[VectorCount];
                                for (int i = 0; i < VectorCount; i++)
                                {
                                    DataToThread[wn].VectorName[i] = SimotionDT.Rows[wn][i + 5].ToString();
                                }
                              
                                // A failed connect is only logged. The Connected check below then
                                // skips all reads for this entry, and the final filter drops it.
                                try
                                {
                                    DataToThread[wn].opcUaClient.ConnectServer(DataToThread[wn].OPCAddress).Wait();
                                }
                                catch(Exception ex)
                                {
                                    MethodLibrary.WriteLog(LogPath, "连接失败：" + DataToThread[wn].OPCAddress + ex);
                                }
                                
                                if (DataToThread[wn].opcUaClient.Connected)
                                {
                                    // UAaddress becomes the first child under drv/ whose text
                                    // contains the first marker string, or the second marker for
                                    // CU names containing "CX". If nothing matches, UAaddress
                                    // stays null and string concatenation treats it as empty, so
                                    // every later node id lacks that prefix.
                                    ReferenceDescription[] rd = DataToThread[wn].opcUaClient.BrowseNodeReference("ns=2;s=drv/");//查询根目录下所有子节点
                                    for (int i = 0; i < rd.Count(); i++)
                                    {
                                        if (rd[i].ToString().Contains("SINAMICS_I"))
                                        {
                                            DataToThread[wn].UAaddress = rd[i].ToString();
                                            break;
                                        }
                                        else if(DataToThread[wn].CUName.Contains("CX")&& rd[i].ToString().Contains("SINAMICS_CX")) 
                                            {
                                            DataToThread[wn].UAaddress = rd[i].ToString();
                                            break;
                                            }
                                    }
                                    List<NodeId> NumberList = new List<NodeId>();
                                    // Index i of the 107 read and index i of the 101 read describe
                                    // the same slot; 24 slots are read from each.
                                    for (int i = 0; i < 24; i++)
                                    {
                                        NumberList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].CUName + ".Params.107[" + i + "]"));
                                    }
                                    List<DataValue> ObjectType = DataToThread[wn].opcUaClient.ReadNodes(NumberList.ToArray());

                                    List<NodeId> NumberList1 = new List<NodeId>();
                                    for (int i = 0; i < 24; i++)
                                    {
                                        NumberList1.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].CUName + ".Params.101[" + i + "]"));
                                    }
                                    List<DataValue> ObjectNumber = DataToThread[wn].opcUaClient.ReadNodes(NumberList1.ToArray());
                                    DataToThread[wn].ObjectNumber =  new List<int>();
                                    DataToThread[wn].ObjectType = new List<string>();
                                    // Keeps only codes 10, 20 and 30 (rectifier) and 11 and 12
                                    // (axis), and parses their object numbers with ToInt16.
                                    // ObjectType gets the matching label at the same position. For
                                    // example, codes 10, 11, 0, 12 give the numbers of slots 0, 1
                                    // and 3, with labels ALM, axis and axis.
                                    for (int i = 0; i < 24; i++)
                                    {
                                        if (ObjectType[i].ToString() == "10" ||
                                            ObjectType[i].ToString() == "20" ||
                                            ObjectType[i].ToString() == "30" ||
                                            ObjectType[i].ToString() == "11" ||
                                            ObjectType[i].ToString() == "12")
                                        {
                                            DataToThread[wn].ObjectNumber.Add(Convert.ToInt16(ObjectNumber[i].ToString()));
                                            switch (ObjectType[i].ToString())
                                            {
                                                case "10":
                                                    DataToThread[wn].LMType = "ALM";
                                                    DataToThread[wn].ObjectType.Add("ALM");
                                                    break;
                                                case "20":
                                                    DataToThread[wn].LMType = "SLM";
                                                    DataToThread[wn].ObjectType.Add("SLM");
                                                    break;
                                                case "30":
                                                    DataToThread[wn].LMType = "BLM";
                                                    DataToThread[wn].ObjectType.Add("BLM");
                                                    break;
                                                case "11":
                                                case "12":
                                                    DataToThread[wn].ObjectType.Add("S120MM");
                                                    break;

                                            }
                                        }
                                    }
                                    // Sets the count at which the daily trace rotation wraps back
                                    // to index 0.
                                    DataToThread[wn].ObjectCount = DataToThread[wn].ObjectNumber.Count;//地址总数

                                    // Column 12 selects the trace mode. The value "roll" or an
                                    // empty value rotates over all objects starting at index 0.
                                    // Any other value fixes the trace on the object whose
                                    // configured name matches it.
                                    if (SimotionDT.Rows[wn][12].ToString() == "roll" || SimotionDT.Rows[wn][12].ToString() == "")
                                    {
                                        DataToThread[wn].traceUpdate = false;
                                        DataToThread[wn].tracenumber = 0;
                                    }
                                    else
                                    {
                                        DataToThread[wn].traceUpdate = true;
                                        // A match with LMName gives 0, and a match with an axis
                                        // name gives that name's position. The axis loop runs
                                        // after the LMName check, so an axis match wins; with no
                                        // match, tracenumber keeps its default of 0.
                                        if (DataToThread[wn].LMType != null)
                                        {
                                                if (DataToThread[wn].LMName == SimotionDT.Rows[wn][12].ToString())
                                                {
                                                    DataToThread[wn].tracenumber = 0;//ALM的位置
                                                }
                                        }
                                            for (int i = 0; i < DataToThread[wn].VectorName.Count(); i++)
                                            {
                                                if (DataToThread[wn].VectorName[i] == SimotionDT.Rows[wn][12].ToString())
                                                {
                                                    DataToThread[wn].tracenumber = i;//逆变器的位置
                                                }
                                            }
                                    }
                                    

                                    // Reads one batch of 41 values: 20 entries of 7758 followed by
                                    // 21 of 7843. Each value becomes one character through ToInt16
                                    // and NUL characters are dropped, so values 65, 66, 0 give
                                    // "AB". A non-numeric value throws and ends the row loop
                                    // through the outer catch.
                                    List<NodeId> nodeIdentifierList = new List<NodeId>();
                                    for (int i = 0; i < 20; i++)
                                    {
                                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].CUName + ".Params.7758[" + i + "]"));
                                    }
                                    for (int i = 0; i < 21; i++)
                                    {
                                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].CUName + ".Params.7843[" + i + "]"));
                                    }
                                    List<DataValue> U332List = DataToThread[wn].opcUaClient.ReadNodes(nodeIdentifierList.ToArray());
                                    string sss = "";
                                    for (int j = 0; j < 20; j++)//读取ASCALL码转化格式
                                    {
                                        sss = sss + ((char)System.Convert.ToInt16(U332List[j].ToString())).ToString();
                                    }
                                    DataToThread[wn].SNnumber = sss.Replace("\0", "");//原生SN
                                    sss = "";
                                    for (int j = 20; j < 41; j++)//读取ASCALL码转化格式
                                    {
                                        sss = sss + ((char)System.Convert.ToInt16(U332List[j].ToString())).ToString();
                                    }
                                    DataToThread[wn].r7843SNnumber = sss.Replace("\0", "");

                                    // CUOperateTime keeps the string form of 2114[1];
                                    // CheckLicenceFromMySQL later parses it as an integer.
                                    List<NodeId> runTimeList = new List<NodeId>();
                                    runTimeList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].CUName + ".Params.2114[1]"));
                                    List<DataValue> timeList = DataToThread[wn].opcUaClient.ReadNodes(runTimeList.ToArray());
                                    DataToThread[wn].CUOperateTime = timeList[0].ToString();

                                    // For each axis the batch holds 505[0] followed by suffixes
                                    // 2000 to 2006, eight ids in all, so axis i starts at offset
                                    // 8i and Counter walks the result in that order. With two axes
                                    // the batch has 16 entries, and axis 1 reads offsets 8 to 15.
                                    if (DataToThread[wn].VectorName.Count() > 0)
                                    {
                                        List<NodeId> VectorP505andP2000nodeIdentifierList = new List<NodeId>();
                                        for (int i = 0; i < DataToThread[wn].VectorName.Count(); i++)
                                        {
                                            VectorP505andP2000nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].VectorName[i] + ".Params.505[0]"));
                                            for (int j = 0; j < 7; j++)
                                            {
                                                VectorP505andP2000nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].VectorName[i] + ".Params.200" + j.ToString()));
                                            }
                                        }
                                        DataToThread[wn].VectorP505 = new string[DataToThread[wn].VectorName.Count()];
                                        DataToThread[wn].VectorP2000 = new string[DataToThread[wn].VectorName.Count()][];
                                        List<DataValue> VectorP505andP2000List = DataToThread[wn].opcUaClient.ReadNodes(VectorP505andP2000nodeIdentifierList.ToArray());
                                        int Counter = 0;

                                        for (int i = 0; i < DataToThread[wn].VectorName.Count(); i++)
                                        {
                                            DataToThread[wn].VectorP505[i] = VectorP505andP2000List[Counter].Value.ToString();
                                            Counter++;
                                            DataToThread[wn].VectorP2000[i] = new string[7];
                                            for (int j = 0; j < 7; j++)
                                            {
                                                DataToThread[wn].VectorP2000[i][j] = VectorP505andP2000List[Counter].Value.ToString();
                                                Counter++;
                                            }
                                        }

                                    }
                                    // The rectifier batch is 505[0] plus six ids: j values 0 to 2
                                    // map to suffixes 2000 to 2002, and j values 3 to 5 map to
                                    // 2004 to 2006, skipping 2003.
                                    if (DataToThread[wn].LMType != null)
                                    {
                                        List<NodeId> LMP505andP2000nodeIdentifierList = new List<NodeId>();

                                        LMP505andP2000nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].LMName + ".Params.505[0]"));
                                        for (int j = 0; j < 6; j++)
                                        {
                                            if (j < 3)
                                            {
                                                LMP505andP2000nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].LMName + ".Params.200" + j.ToString()));
                                            }
                                            else
                                            {
                                                LMP505andP2000nodeIdentifierList.Add(new NodeId("ns=2;s=" + DataToThread[wn].UAaddress + DataToThread[wn].LMName + ".Params.200" + (j + 1).ToString()));
                                            }
                                        }
                                        List<DataValue> LMP505andP2000List = DataToThread[wn].opcUaClient.ReadNodes(LMP505andP2000nodeIdentifierList.ToArray());
                                        DataToThread[wn].LMP505 = LMP505andP2000List[0].Value.ToString();
                                        DataToThread[wn].LMP2000 = new string[6];
                                        for (int j = 0; j < 6; j++)
                                        {
                                            DataToThread[wn].LMP2000[j] = LMP505andP2000List[j + 1].Value.ToString();
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MethodLibrary.WriteLog(LogPath, "初始化出错：" + ex);
                    }
                }
                else
                {
                    DataToThread = new SimotionThreadStruct[1];
                }
                // Only entries whose client reports Connected survive, in their original order.
                // The local array is reassigned before it is returned, and from here on every
                // index into DataToThread refers to this filtered array.
                return DataToThread = new List<SimotionThreadStruct>(DataToThread).Where(item => item.opcUaClient != null && item.opcUaClient.Connected).ToArray();
            }
            /// <summary>
            /// 写入资产数据
            /// </summary>
            /// <returns></returns>
            public static void OPCAesset(SimotionThreadStruct[] AssetData)
            {
                try
                {
                    // dt holds the existing asset rows; columns 1, 2, 13 and 14 are read below as
                    // device, object name and the two serial strings. The ss count sizes each row.
                    // Fixed positions go up to 18, so the table needs at least 19 columns, or the
                    // outer catch ends the whole pass.
                    DataTable dt = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLAsset);

                    List<string> ss = MySQL.GetTableFieldNameListFromMysql(InverterEdgeV32.Program.SQLname, SQLAsset);

                    // Called once, before any asset row is published.
                    InverterEdgeV32.Program.CleanAesset();
                    for (int i = 0; i < AssetData.Count(); i++)
                    {
                        // The rectifier row, one row per axis and then the CU row all share one
                        // aessetdata buffer. Each publish copies the buffer into a new ArrayList,
                        // so later overwrites of positions 1, 6 and 11 to 17 do not change rows
                        // already handed over.
                        EventPublish.DataToProtocolStruct Aesset = new EventPublish.DataToProtocolStruct();
                        EventPublish.DataToProtocolStruct[] InvertersAesset = new EventPublish.DataToProtocolStruct[AssetData[i].VectorName.Count()];
                        EventPublish.DataToProtocolStruct LMAesset = new EventPublish.DataToProtocolStruct();
                        List<NodeId> nodeIdentifierList = new List<NodeId>();
                        string[] aessetdata = new string[ss.Count];
                        string objectname = "CU320-2 DP";
                        string LMname = "-";
                        // Buffer positions: 0 device, 1 object name, 2 date, 3 IP, 4 CU name, 5
                        // rectifier name or "-", 6 type label, 7 a fixed model string, 8 firmware
                        // text, 9 text composed from 964[3] and 964[4], 10 axis count, 11 group
                        // type, 12 and 13 the serial pair, 14 to 17 motor data, 18 brake.
                        aessetdata[0] = AssetData[i].DeviceName;
                        aessetdata[2] = DateTime.Now.ToString("yyyy/MM/dd");
                        aessetdata[3] = AssetData[i].IPAddress;
                        aessetdata[4] = AssetData[i].CUName;
                        aessetdata[7] = objectname;
                        aessetdata[18] = AssetData[i].Brake;
                        if (AssetData[i].LMType != null)
                        {
                            LMname = AssetData[i].LMName;
                            aessetdata[1] = AssetData[i].LMName;
                        }
                        aessetdata[5] = LMname;
                        string[] S120data = new string[] { "107" , "101" };
                        // The batch holds 24 ids of 107, then 24 of 101, then 2, 964[2], 964[3],
                        // 964[4] and 964[6]. Results 0 to 23 are therefore type codes, 24 to 47
                        // object numbers, and 48 to 52 the last five values.
                        for (int w = 0; w < 2; w++)
                        { 
                            for (int j = 0; j < 24; j++)
                            {
                                nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params." + S120data[w]+"[" + j + "]"));
                            }
                        }
                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params.2"));
                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params.964[2]"));
                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params.964[3]"));
                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params.964[4]"));
                        nodeIdentifierList.Add(new NodeId("ns=2;s=" + AssetData[i].UAaddress + AssetData[i].CUName + ".Params.964[6]"));

                        List<DataValue> readnodeIdentifierList = new List<DataValue>();
                        // When the client is null, the result list stays empty and the indexing
                        // below throws into the outer catch.
                        if (AssetData != null && AssetData[i].opcUaClient != null && nodeIdentifierList != null)
                        {
                            readnodeIdentifierList = AssetData[i].opcUaClient.ReadNodes(nodeIdentifierList.ToArray());
                        }
                        ArrayList ObjectNumberList = new ArrayList();
                        string LMObjectnumber = "";
                        var nubmer = new ArrayList();
                        // Codes 11 and 12 add the axis label to nubmer and code 13 adds "MV", and
                        // the object number from slot j + 24 goes to ObjectNumberList at the same
                        // position. Codes 10, 20 and 30 set the rectifier label and
                        // LMObjectnumber. Axes are later paired with VectorName by position, so
                        // the k-th such object is taken as the k-th configured axis.
                        for (int j = 0; j < 24; j++)
                        {

                            if (readnodeIdentifierList[j].ToString() == "11" || readnodeIdentifierList[j].ToString() == "12" || readnodeIdentifierList[j].ToString() == "13")
                            {
                                switch (readnodeIdentifierList[j].ToString())
                                {
                                    case "11":
                                    case "12":
                                        nubmer.Add("S120MM");
                                        break;
                                    case "13":
                                        nubmer.Add("MV");
                                        break;
                                    default:
                                        nubmer.Add("无法识别类型：" + readnodeIdentifierList[j].ToString());
                                        break;
                                }
                                ObjectNumberList.Add(readnodeIdentifierList[j + 24]);
                            }
                            if (readnodeIdentifierList[j].ToString() == "10" ||
                                    readnodeIdentifierList[j].ToString() == "20" ||
                                    readnodeIdentifierList[j].ToString() == "30")
                            {
                                switch (readnodeIdentifierList[j].ToString())
                                {
                                    case "10":
                                        aessetdata[6] = "ALM";
                                        break;
                                    case "20":
                                        aessetdata[6] = "SLM";
                                        break;
                                    case "30":
                                        aessetdata[6] = "BLM";
                                        break;
                                    default:
                                        aessetdata[6] = "无法获取整流类型：" + readnodeIdentifierList[j].ToString();
                                        break;
                                }
                                LMObjectnumber = readnodeIdentifierList[j + 24].ToString();
                            }

                        }

                        aessetdata[8] = "V"+readnodeIdentifierList[49].ToString().Substring(0, 1)
                                     + '.' + readnodeIdentifierList[49].ToString().Substring(1)
                                     + '.' + readnodeIdentifierList[52].ToString().Remove(readnodeIdentifierList[52].ToString().Length - 2, 2)
                                     + '.' + readnodeIdentifierList[52].ToString().Substring(readnodeIdentifierList[52].ToString().Length - 2, 2);

                        // Joins result 50, the last two characters of result 51 and then the rest
                        // of result 51, separated by dashes: "7" and "1234" give "7-34-12".
                        aessetdata[9] = readnodeIdentifierList[50].ToString() + "-"
                                      + readnodeIdentifierList[51].ToString().Remove(0, readnodeIdentifierList[51].ToString().Length-2) + "-"
                                      + readnodeIdentifierList[51].ToString().Substring(0, readnodeIdentifierList[51].ToString().Length - 2);

                        aessetdata[10] = ObjectNumberList.Count.ToString();
                        string[] AUXSN = new string[2];
                        string[] LMSN = new string[2];
                        string[][] VectrorSN = new string[ObjectNumberList.Count][];

                        // Gives each configured axis its own serial pair and row struct. VectrorSN
                        // is sized by the object count, so any positions beyond the configured
                        // axes stay null.
                        for (int j = 0; j < AssetData[i].VectorName.Count(); j++)
                        {
                            VectrorSN[j] = new string[2];
                            InvertersAesset[j] = new EventPublish.DataToProtocolStruct();
                        }
                        // Existing asset rows seed the serial pairs and set Update on the matching
                        // row struct, so that row is published as an update. The CU row matches on
                        // the CU name, the rectifier row and each axis row on their own names,
                        // always together with the device name.
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            if (AssetData[i].CUName == dt.Rows[j][2].ToString() && AssetData[i].DeviceName == dt.Rows[j][1].ToString())
                            {
                                AUXSN[0] = dt.Rows[j][13].ToString();
                                AUXSN[1] = dt.Rows[j][14].ToString();
                                Aesset.Update = true;
                            }
                            if (AssetData[i].LMName == dt.Rows[j][2].ToString() && AssetData[i].DeviceName == dt.Rows[j][1].ToString())
                            {
                                LMSN[0] = dt.Rows[j][13].ToString();
                                LMSN[1] = dt.Rows[j][14].ToString();
                                LMAesset.Update = true;
                            }
                            for (int k = 0; k < AssetData[i].VectorName.Count(); k++)
                            {
                                if (AssetData[i].VectorName[k] == dt.Rows[j][2].ToString() && AssetData[i].DeviceName == dt.Rows[j][1].ToString())
                                {
                                    VectrorSN[k][0] = dt.Rows[j][13].ToString();
                                    VectrorSN[k][1] = dt.Rows[j][14].ToString();
                                    InvertersAesset[k].Update = true;
                                }
                            }
                        }
                        // When result 48 is not "0", serial strings are read fresh from the
                        // device: object number "1" for the CU, LMObjectnumber for the rectifier
                        // and ObjectNumberList[j] for axis j. Otherwise the stored pairs are kept,
                        // and only objects without a stored row get "-".
                        if (readnodeIdentifierList[48].ToString() != "0")
                        {
                            AUXSN = GetSNAndOrderNumber(AssetData[i].opcUaClient, AssetData[i].CUName, AssetData[i].UAaddress, "1");
                            if (AssetData[i].LMName != "")
                            {
                                LMSN = GetSNAndOrderNumber(AssetData[i].opcUaClient, AssetData[i].CUName, AssetData[i].UAaddress, LMObjectnumber);
                            }
                            for (int j = 0; j < AssetData[i].VectorName.Count(); j++)
                            {
                                VectrorSN[j] = new string[2];
                                VectrorSN[j] = GetSNAndOrderNumber(AssetData[i].opcUaClient, AssetData[i].CUName, AssetData[i].UAaddress, ObjectNumberList[j].ToString());
                            }
                        }
                        else
                        {
                            if (Aesset.Update == false)
                            {
                                AUXSN[0] = "-";
                                AUXSN[1] = "-";
                            }
                            if (AssetData[i].LMName != "" && LMAesset.Update == false)
                            {
                                LMSN[0] = "-";
                                LMSN[1] = "-";
                            }
                            for (int j = 0; j < AssetData[i].VectorName.Count(); j++)
                            {
                                if (InvertersAesset[j].Update == false)
                                {
                                    VectrorSN[j][0] = "-";
                                    VectrorSN[j][1] = "-";
                                }
                            }
                        }
                        // The rectifier row is built only when a rectifier name is configured.
                        // Positions 14 to 17 are set to "-" because this row carries no motor
                        // data.
                        if (AssetData[i].LMName != "")
                        {
                            aessetdata[11] = "Simotion";
                            aessetdata[12] = LMSN[0];
                            aessetdata[13] = LMSN[1];
                            for (int j = 0; j < 4; j++)
                            {
                                aessetdata[14 + j] = "-";
                            }
                            ArrayList MQData = new ArrayList();
                            for (int j = 0; j < aessetdata.Count(); j++)
                            {
                                MQData.Add(aessetdata[j]);
                            }
                            LMAesset.DatatoMySQL = MQData;
                            LMAesset.SQLname = InverterEdgeV32.Program.SQLname;
                            LMAesset.SQLTableName = SQLAsset;
                            LMAesset.DeviceName = AssetData[i].DeviceName;
                            LMAesset.InverterName = LMname;
                            EventPublish.DataToProtocols(LMAesset);
                        }
                        // Each axis row takes its label from nubmer[j] and its four motor values
                        // from GetMMData, which reads that axis's own parameters.
                        for (int j = 0; j < AssetData[i].VectorName.Count(); j++)
                        {
                            aessetdata[1] = AssetData[i].VectorName[j];
                            aessetdata[6] = nubmer[j].ToString();
                            aessetdata[11] = "Simotion";
                            aessetdata[12] = VectrorSN[j][0];
                            aessetdata[13] = VectrorSN[j][1];
                            string[] data = new string[4];
                            data = GetMMData(AssetData[i].opcUaClient, AssetData[i].VectorName[j], AssetData[i].UAaddress, ObjectNumberList[j].ToString());
                            for (int h = 0; h < 4; h++)
                            {
                                aessetdata[14 + h] = data[h];
                            }
                            InvertersAesset[j].SQLname = InverterEdgeV32.Program.SQLname;
                            InvertersAesset[j].SQLTableName = SQLAsset;
                            ArrayList inverData = new ArrayList();
                            for (int h = 0; h < aessetdata.Count(); h++)
                            {
                                inverData.Add(aessetdata[h]);
                            }
                            InvertersAesset[j].DatatoMySQL = inverData;
                            InvertersAesset[j].DeviceName = AssetData[i].DeviceName;
                            InvertersAesset[j].InverterName = AssetData[i].VectorName[j];
                            EventPublish.DataToProtocols(InvertersAesset[j]);
                        }
                        // The CU row is published last. It overwrites the axis values with the CU
                        // name, its type label, the CU serial pair and "-" for motor data.
                        aessetdata[1] = AssetData[i].CUName;
                        aessetdata[6] = "S120CU";
                        aessetdata[11] = "Simotion";
                        aessetdata[12] = AUXSN[0];
                        aessetdata[13] = AUXSN[1];
                        aessetdata[14] = "-";
                        aessetdata[15] = "-";
                        aessetdata[16] = "-";
                        aessetdata[17] = "-";
                        ArrayList AssetDataF = new ArrayList();
                        for (int j = 0; j < aessetdata.Count(); j++)
                        {
                            AssetDataF.Add(aessetdata[j]);
                        }
                        Aesset.SQLname = InverterEdgeV32.Program.SQLname;
                        Aesset.SQLTableName = SQLAsset;
                        Aesset.DatatoMySQL = AssetDataF;
                        Aesset.DeviceName = AssetData[i].DeviceName;
                        Aesset.InverterName = AssetData[i].CUName;
                        EventPublish.DataToProtocols(Aesset);
                    }
                }
                catch (Exception ex)
                {
                    MethodLibrary.WriteLog(LogPath, "资产管理错误：" + ex);
                    // Takes the stack trace from the first "line" substring to the end, or an
                    // empty string when no such text exists.
                    string errLineNum = ex.StackTrace != null && ex.StackTrace.IndexOf("line") >= 0 ? ex.StackTrace.Substring(ex.StackTrace.IndexOf("line"), ex.StackTrace.Length - ex.StackTrace.IndexOf("line")) : ""; //"line"为程序中含有代码的开头单词
                    MethodLibrary.WriteLog(LogPath, "行数：" + errLineNum + "||||" + ex.ToString() + "初始化实时数据有误：" + ex);
                }
            }
            /// <summary>
            /// Returns the pair {result for selector 23, result for selector 24}. For each selector
            /// it writes the object number and the selector to 9206[1] and 9206[2], then reads 50
            /// entries of 9208 and converts them with SNnumber. The write comes first so the read
            /// reflects that selection. An entry is "-" when its first value is empty, and entries
            /// stay null when the client is disconnected or a step throws.
            /// </summary>
            public static string[] GetSNAndOrderNumber(OpcUaClient opc, string CUName, string DiagAddress, string ObjectNumber)//获取订货号
            {
                string[] SerialNo = new string[2];
                string[] UAIdentifierList = new string[2];
                object[] parametres = new object[2];
                List<NodeId> nodeIdentifierList = new List<NodeId>();
                try
                {
                    if (opc.Connected)
                    {
                        UAIdentifierList[0] = "ns=2;s=" + DiagAddress + CUName + ".Params.9206[1]";
                        UAIdentifierList[1] = "ns=2;s=" + DiagAddress + CUName + ".Params.9206[2]";
                        // ObjectNumber must parse as an unsigned integer; otherwise
                        // Convert.ToUInt32 throws, and the catch returns the pair with both
                        // entries unset.
                        parametres[0] = Convert.ToUInt32(ObjectNumber);
                        parametres[1] = 23u;
                        opc.WriteNodes(UAIdentifierList, parametres);
                        for (int i = 0; i < 50; i++)
                        {
                            nodeIdentifierList.Add(new NodeId("ns=2;s=" + DiagAddress + CUName + ".Params.9208[" + i + "]"));
                        }
                        List<DataValue> SN = opc.ReadNodes(nodeIdentifierList.ToArray());
                        if (SN[0].ToString() == "" || SN[0] == null)
                        {
                            MethodLibrary.WriteLog(LogPath, "读取不到SN号" + nodeIdentifierList[0].ToString());
                            SerialNo[0] = "-";
                        }
                        else
                        {
                            SerialNo[0] = SNnumber(SN);
                        }

                        nodeIdentifierList = new List<NodeId>();
                        UAIdentifierList[0] = "ns=2;s=" + DiagAddress + CUName + ".Params.9206[1]";
                        UAIdentifierList[1] = "ns=2;s=" + DiagAddress + CUName + ".Params.9206[2]";
                        parametres[0] = Convert.ToUInt32(ObjectNumber);
                        parametres[1] = 24u;//订货号需要23，序号是24
                        opc.WriteNodes(UAIdentifierList, parametres);
                        for (int i = 0; i < 50; i++)
                        {
                            nodeIdentifierList.Add(new NodeId("ns=2;s=" + DiagAddress + CUName + ".Params.9208[" + i + "]"));
                        }
                        List<DataValue> SN1 = new List<DataValue>();
                        SN1 = opc.ReadNodes(nodeIdentifierList.ToArray());
                        if (SN1[0].ToString() == "" || SN1[0] == null)
                        {
                            MethodLibrary.WriteLog(LogPath, "读取不到SN号" + nodeIdentifierList[0].ToString());
                            SerialNo[1] = "-";
                        }
                        else
                        {
                            SerialNo[1] = SNnumber(SN1);
                        }
                    }
                    else
                    {
                        MethodLibrary.WriteLog(LogPath, "获取SN连接有问题");
                    }
                }
                catch (Exception ex)
                {
                    MethodLibrary.WriteLog(LogPath, "获取SN有误：" + CUName + "," + DiagAddress + "," + ObjectNumber + "," + ex);
                }
                return SerialNo;
            }
            /// <summary>
            /// Reads eight motor parameters of one axis in a single batch and passes their strings
            /// to MotorData; the caller copies four entries of the result into asset positions 14
            /// to 17. On an exception it returns a four-element array of nulls.
            /// </summary>
            public static string[] GetMMData(OpcUaClient opc, string MMName, string UAddress, string ObjectNumber)
            {
                string[] MMData = new string[4];
                List<NodeId> MMDataIdentifierList = new List<NodeId>();
                try
                {
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.300"));//额定电流
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.301"));//额定电压
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.304"));//S1匝数
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.305"));//S1绕组
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.307"));//定子漏感
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.310"));//S1作星形、三角形连接
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.311"));//额定转速
                    MMDataIdentifierList.Add(new NodeId("ns=2;s=" + UAddress + MMName + ".Params.400"));//编码器类型
                    List<DataValue> MMList = opc.ReadNodes(MMDataIdentifierList.ToArray());
                    string[] MMdate = new string[MMList.Count];
                    for (int i = 0; i < MMList.Count; i++)
                    {
                        MMdate[i] = MMList[i].ToString();
                    }
                    MMData = MotorData(MMdate);
                }
                catch (Exception ex)
                {
                    MethodLibrary.WriteLog(LogPath, "获取电机数据错误：" + ex);
                }
                return MMData;
            }
            /// <summary>
            /// ASCALL码转化为SN号
            /// </summary>
            /// <returns></returns>
            public static string SNnumber(List<DataValue> SN)
            {
                // Casts each value to an Int32 character, joins the characters and removes the NUL
                // characters, so values 65, 49, 0, 0 give "A1". Commas are also stripped after the
                // join, so a value of 44 disappears from the result. On a non-numeric value, the
                // raw values are logged and an empty string is returned.
                string Strvalue = "";
                try
                {
                    char Englishchar = '\0';
                    ArrayList SNnumber = new ArrayList();
                    for (int i = 0; i < SN.Count(); i++)//读取ASCALL码转化格式
                    {
                        Englishchar = (char)Convert.ToInt32(SN[i].ToString());
                        SNnumber.Add(Englishchar.ToString());
                    }
                    Strvalue = (String.Join(",", (String[])SNnumber.ToArray(typeof(string)))).Replace(",", "").Replace("\0", "");
                }
                catch (Exception ex)
                {
                    string s = "";
                    for (int i = 0; i < SN.Count; i++)
                    {
                        s = s + SN[i].ToString() + ",";
                    }
                    MethodLibrary.WriteLog(LogPath, "函数SNnumber：" + s + "," + ex);
                }
                return Strvalue;
            }
            /// <summary>
            /// OPCUA的主线程，为每组设备创建实时数据线程，并启动辅助线程
            /// </summary>
            /// <param name="ThreadData"></param>
            public static void OPCUAThread(SimotionThreadStruct[] ThreadData)
            {
                // Each polling thread receives its entry boxed as an object, so it works on a
                // copy; client replacements made inside the thread reach DataToThread only through
                // ShareClient. These threads are foreground threads and keep the process alive,
                // and none is stored or joined.
                Thread[] opcthread = new Thread[ThreadData.Count()];
                OPCUAThreadStruct OUS = new OPCUAThreadStruct();
                for (int i = 0; i < ThreadData.Count(); i++)
                {
                    opcthread[i] = new Thread(OUS.OPCUAThreadReadRealData);
                    opcthread[i].Start(ThreadData[i]);
                }
                // A single auxiliary thread gets a ThreadAuxSetOPC whose DataToAux is ThreadData,
                // which is the same array as DataToThread when this method is called from
                // OPCUAThreadMain.
                ParameterizedThreadStart[] Auxpthreadstart = new ParameterizedThreadStart[] {
                                                     OUS.AuxThreadOPC,
                                                    };
                ThreadAuxSetOPC auxValue = new ThreadAuxSetOPC();
                auxValue.DataToAux = ThreadData;
                Thread AuxThreadp = new Thread(Auxpthreadstart[0]);
                AuxThreadp.Start(auxValue);
            }
            /// <summary>
            /// Supplies the thread entry points. They keep no instance state, so the single
            /// instance created in OPCUAThread serves every thread.
            /// </summary>
            public class OPCUAThreadStruct
            {
                /// <summary>
                /// Polls one device group in an endless loop. Each pass reads one id list in a
                /// single batch: CU rows, then the rectifier table for LMType, then 24 ids per
                /// axis. The result is consumed front to back, and RemoveAt(0) drops each consumed
                /// block so the remainder splits evenly among the axes. Reordering the tables or
                /// the removal steps would shift every index used below.
                /// </summary>
                public void OPCUAThreadReadRealData(object data)
                {
                    SimotionThreadStruct PM = (SimotionThreadStruct)data;
                    List<NodeId> AlmNodeIds = new List<NodeId>();
                    List<NodeId> FaultIds = new List<NodeId>();
                    List<NodeId> HistoryFaultIds = new List<NodeId>();
                    EventPublish.DataToProtocolStruct CUProtocols = new EventPublish.DataToProtocolStruct();
                    EventPublish.DataToProtocolStruct LMProtocols = new EventPublish.DataToProtocolStruct();
                    EventPublish.DataToProtocolStruct S120MMProtocols = new EventPublish.DataToProtocolStruct();

                    bool TraceStatus = false;
                    // traceaddress starts at the configured trace index and indexes ObjectNumber
                    // and ObjectType. OPCtimer is the wait, in milliseconds, before a reconnect
                    // attempt.
                    int traceaddress = PM.tracenumber;
                    int OPCtimer = 3000;
                    // Inverter_r2kClass tracks the rectifier status and Inverter_r2kClass1 tracks
                    // the CU status; assigning a different MyValue raises r2Changed. The array
                    // gets one tracker per axis below.
                    InverterEdgeV32.Program.MyClass Inverter_r2kClass = new InverterEdgeV32.Program.MyClass();
                    InverterEdgeV32.Program.MyClass Inverter_r2kClass1 = new InverterEdgeV32.Program.MyClass();
                    Inverter_r2kClass.OnMyValueChanged += new InverterEdgeV32.Program.MyClass.MyValueChanged(InverterEdgeV32.Program.r2Changed);
                    Inverter_r2kClass1.OnMyValueChanged += new InverterEdgeV32.Program.MyClass.MyValueChanged(r2Changed);
                    InverterEdgeV32.Program.MyClass[] Inverter_r2kClasss = new InverterEdgeV32.Program.MyClass[PM.VectorName.Count()];

                    // FaultOPCClasss watches the rectifier's fault position, and each
                    // InverterFaultOPCClasss entry watches one axis. A change calls
                    // FaultAndAlarmOPC on this thread, with the one-element array stored in
                    // r2Data.
                    Prgram.FaultOPCClass FaultOPCClasss = new FaultOPCClass();
                    Prgram.FaultOPCClass[] InverterFaultOPCClasss = new FaultOPCClass[PM.VectorName.Count()];
                    try
                    {
                        // With no endpoint, the loop is skipped and only the message after it is
                        // logged; the loop has no exit, so that message is never reached in any
                        // other case.
                        if (PM.OPCAddress != null)
                        {
                            // Builds the id list once for all passes. For example, one ALM and two
                            // axes give 4 + 14 + 2 × 24 = 66 ids.
                            for (int i = 0; i < (CUParamters.Length / 2); i++)
                            {
                                AlmNodeIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.CUName + ".Params." + CUParamters[i, 0]));  // CU设备状态
                            }
                            if (PM.LMType != null)
                            {
                                switch (PM.LMType)
                                {
                                    case "BLM":
                                        for (int i = 0; i < (BLMParamters.Length / 2); i++)
                                        {
                                            AlmNodeIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.LMName + ".Params." + Prgram.BLMParamters[i, 0]));
                                        }
                                        break;
                                    case "SLM":
                                        for (int i = 0; i < (SLMParamters.Length / 2); i++)
                                        {
                                            AlmNodeIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.LMName + ".Params." + Prgram.SLMParamters[i, 0]));
                                        }
                                        break;
                                    case "ALM":
                                        for (int i = 0; i < (ALMParamters.Length / 2); i++)
                                        {
                                            AlmNodeIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.LMName + ".Params." + Prgram.ALMParamters[i, 0]));//整流器状态
                                        }
                                        break;
                                }
                            }
                            for (int i = 0; i < PM.VectorName.Count(); i++)
                            {
                                for (int j = 0; j < (S120MMParamters.Length / 2); j++)
                                {
                                    AlmNodeIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.VectorName[i] + ".Params." + Prgram.S120MMParamters[j, 0] + "[" + Prgram.S120MMParamters[j, 1] + "]"));//逆变器状态
                                }
                            }
                            for (int i = 0; i < PM.VectorName.Count(); i++)
                            {
                                Inverter_r2kClasss[i] = new InverterEdgeV32.Program.MyClass();
                                Inverter_r2kClasss[i].OnMyValueChanged += new InverterEdgeV32.Program.MyClass.MyValueChanged(r2Changed);
                                InverterFaultOPCClasss[i] = new FaultOPCClass();
                                InverterFaultOPCClasss[i].OnMyValueChanged += new FaultOPCClass.MyValueChanged(FaultAndAlarmOPC);
                            }
                            FaultOPCClasss.OnMyValueChanged += new FaultOPCClass.MyValueChanged(FaultAndAlarmOPC);
                            // Opens the shared gate so the first WaitOne passes. The auxiliary
                            // handler closes it with Reset and reopens it in its finally block.
                            enventOPC.Set();
                            // Times the daily trace rotation. Start is called on every pass but
                            // starts timing only once, and Restart resets the watch when the
                            // rotation fires.
                            Stopwatch stopwatch90 = new Stopwatch();
                            while (true)
                            {
                                try
                                {
                                    // Blocks while the auxiliary handler has the gate closed. A
                                    // pass that has already passed this point is not stopped by
                                    // Reset.
                                    enventOPC.WaitOne();
                                    if (PM.opcUaClient.Connected)
                                    {
                                        Stopwatch stopwatch = new Stopwatch();
                                        stopwatch90.Start();
                                        stopwatch.Start();
                                        // Performs the single batch read for the whole pass; every
                                        // value below is taken from this list.
                                        List<DataValue> AlmData = PM.opcUaClient.ReadNodes(AlmNodeIds.ToArray());
                                        stopwatch.Stop();
                                        stopwatch.Restart();
                                        ArrayList CUArrav = new ArrayList();
                                        ArrayList inverterArrav = new ArrayList();
                                        ArrayList ALMArrav = new ArrayList();
                                        CUArrav.Add(PM.DeviceName);//添加设备名称
                                        CUArrav.Add(PM.CUName);//添加CU名称
                                        DateTime MyDateTime;
                                        MyDateTime = DateTime.Now;
                                        // Gives the date as yyyy_MM_dd. Its first seven characters
                                        // form the yyyy_MM suffix of the monthly table name, and
                                        // the slash form is published as the date.
                                        string SQLString = MyDateTime.ToString("yyyy_MM_dd");
                                        string subSQLstring = SQLString.Substring(0, 7);
                                        CUArrav.Add(SQLString.Replace("_", "/"));//添加风机信号时间日期
                                        CUArrav.Add(DateTime.Now.ToString("HH:mm:ss") + " " + DateTime.Now.Millisecond.ToString() + "ms");//添加风机信号时间时间
                                        // Formats CU values with at most two decimals: 12.345
                                        // gives "12.35" and 3 gives "3". A non-numeric value
                                        // throws into the loop's catch, which rebuilds the client.
                                        for (int i = 0; i < (CUParamters.Length / 2); i++)//CU数据捕获
                                        {
                                            CUArrav.Add((Convert.ToSingle(AlmData[i].ToString())).ToString("0.##"));
                                        }
                                        CUProtocols.DatatoMySQL = CUArrav;
                                        CUProtocols.SQLname = InverterEdgeV32.Program.SQLname;
                                        CUProtocols.SQLTableName = SQLRealData_CUSheetName + subSQLstring;
                                        CUProtocols.Update = false;
                                        EventPublish.DataToProtocols(CUProtocols);
                                        // Index 4 of CUArrav holds the first CU value, and that is
                                        // the value the CU tracker compares.
                                        Inverter_r2kClass1.r2Data.DataToSQL = CUArrav;
                                        Inverter_r2kClass1.r2Data.r2status = CUArrav[4].ToString();
                                        Inverter_r2kClass1.MyValue = CUArrav[4].ToString();
                                        Inverter_r2kClass1.r2Data.VectorType = "S120CU";
                                        // Drops the CU block so that the rectifier values start at
                                        // index 0.
                                        for (int i = 0; i < (CUParamters.Length / 2); i++)
                                        {
                                            AlmData.RemoveAt(0);
                                        }
                                        List<NodeId> timeids = new List<NodeId>();
                                        List<DataValue> timedvs = new List<DataValue>();
                                        // Until a trace is armed, each pass writes the trace setup
                                        // for the current object and reads 4705 after a further
                                        // second; TraceStatus becomes true when it reads "2". Once
                                        // armed, each pass only reads 4705.
                                        if (!TraceStatus)
                                        {
                                            Trace1ActiveOPC(PM.opcUaClient, PM.UAaddress, PM.CUName, PM.ObjectNumber[traceaddress]);
                                            MethodLibrary.Delayms(1000);
                                            timeids.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.CUName + ".Params.4705"));
                                            timedvs = PM.opcUaClient.ReadNodes(timeids.ToArray());
                                            if (timedvs[0].ToString() == "2")
                                            {
                                                TraceStatus = true;
                                            }
                                        }
                                        else
                                        {
                                            timeids.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.CUName + ".Params.4705"));
                                            timedvs = PM.opcUaClient.ReadNodes(timeids.ToArray());
                                        }
                                        // In rotating mode, after more than 86,400,000 ms (24
                                        // hours) the trace moves to the next object and wraps
                                        // around: with ObjectCount 3 the index goes 0, 1, 2, 0.
                                        // The new setup is written immediately, and TraceStatus is
                                        // left unchanged.
                                        if (!PM.traceUpdate && stopwatch90.ElapsedMilliseconds > 86400000)
                                        {
                                            stopwatch90.Restart();
                                            if (traceaddress + 1 < PM.ObjectCount) { traceaddress = traceaddress + 1; }
                                            else { traceaddress = 0; }
                                            Trace1ActiveOPC(PM.opcUaClient, PM.UAaddress, PM.CUName, PM.ObjectNumber[traceaddress]);
                                        }
                                        // When 4705 reads "4" and a trace is armed, the buffer is
                                        // stored under the rectifier name for non-axis objects, or
                                        // under the axis name at traceaddress. The trace is then
                                        // re-armed and TraceStatus cleared, so the next pass
                                        // writes the setup again and waits for "2".
                                        if (timedvs[0].ToString() == "4")
                                        {
                                            if (TraceStatus)
                                            {
                                                if (PM.ObjectType[traceaddress] != "S120MM")
                                                {
                                                    ReadTraceData(PM.opcUaClient, PM.UAaddress, PM.CUName, PM.DeviceName, PM.LMName, PM.ObjectType[traceaddress]);//读取TRACE数据
                                                }
                                                else
                                                {
                                                    ReadTraceData(PM.opcUaClient, PM.UAaddress, PM.CUName, PM.DeviceName, PM.VectorName[traceaddress], PM.ObjectType[traceaddress]);//读取TRACE数据
                                                }
                                                    Trace1ActiveOPC(PM.opcUaClient, PM.UAaddress, PM.CUName, PM.ObjectNumber[traceaddress]);
                                                    TraceStatus = false;
                                            }
                                        }
                                        if (PM.LMType != null)
                                        {
                                            ALMArrav.Add(PM.DeviceName);//添加设备名称
                                            ALMArrav.Add(PM.LMName);//添加设备名称
                                            MyDateTime = DateTime.Now;
                                            string SQLStringB = MyDateTime.ToString("yyyy_MM_dd");
                                            string subSQLstringB = SQLString.Substring(0, 7);
                                            ALMArrav.Add(SQLStringB.Replace("_", "/"));//添加风机信号时间日期
                                            ALMArrav.Add(DateTime.Now.ToString("HH:mm:ss") + " " + DateTime.Now.Millisecond.ToString() + "ms");//添加整流器信号时间时间

                                            // Builds a one-element array carrying this thread's
                                            // copy of the entry; FaultAndAlarmOPC receives it when
                                            // the rectifier's fault value changes.
                                            SimotionThreadStruct[] SimotionThreadStructs = new SimotionThreadStruct[1];
                                            SimotionThreadStructs[0] = PM;

                                            switch (PM.LMType)
                                            {
                                                case "BLM":
                                                    for (int i = 0; i < (Prgram.BLMParamters.Length / 2); i++)
                                                    {
                                                        ALMArrav.Add((Convert.ToSingle(AlmData[i].ToString())).ToString("0.##"));
                                                    }
                                                    // When LMP505 is "2", the listed positions are
                                                    // multiplied by an LMP2000 entry and divided by 100,
                                                    // with two decimals. For example, 50 at index 9 with
                                                    // LMP2000[1] = 600 becomes "300.00".
                                                    if (PM.LMP505 == "2")
                                                    {
                                                        ALMArrav[9] = ((Convert.ToSingle(ALMArrav[9])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                    }
                                                        // Feeds the tracker index 4. The fault watcher below
                                                        // gets index 5 while that position still holds the
                                                        // plain number, before the fault text rewrite.
                                                        Inverter_r2kClass.r2Data.DataToSQL = ALMArrav;
                                                        Inverter_r2kClass.r2Data.r2status = ALMArrav[4].ToString();
                                                        Inverter_r2kClass.r2Data.VectorType = PM.LMType;
                                                        Inverter_r2kClass.MyValue = ALMArrav[4].ToString();

                                                    // Drops the rectifier block so that AlmData holds
                                                    // only axis values.
                                                    for (int i = 0; i < (Prgram.BLMParamters.Length / 2); i++)
                                                    {
                                                        AlmData.RemoveAt(0);
                                                    }
                                                    FaultOPCClasss.r2Data = SimotionThreadStructs;
                                                    FaultOPCClasss.MyValue = ALMArrav[5].ToString();
                                                    break;
                                                case "SLM":
                                                    for (int i = 0; i < (Prgram.SLMParamters.Length / 2); i++)
                                                    {
                                                        ALMArrav.Add((Convert.ToSingle(AlmData[i].ToString())).ToString("0.##"));
                                                    }
                                                    if (PM.LMP505 == "2")
                                                    {
                                                        // For SLM, positions 9 to 12, 14 and 15 use LMP2000
                                                        // indices 1, 0, 2, 4, 1 and 1; LMP2000[4] is the
                                                        // value read from suffix 2005.
                                                        ALMArrav[9] = ((Convert.ToSingle(ALMArrav[9]))*(Convert.ToSingle(PM.LMP2000[1]))/100).ToString("0.00");
                                                        ALMArrav[10] = ((Convert.ToSingle(ALMArrav[10])) * (Convert.ToSingle(PM.LMP2000[0])) / 100).ToString("0.00");
                                                        ALMArrav[11] = ((Convert.ToSingle(ALMArrav[11])) * (Convert.ToSingle(PM.LMP2000[2])) / 100).ToString("0.00");
                                                        ALMArrav[12] = ((Convert.ToSingle(ALMArrav[12])) * (Convert.ToSingle(PM.LMP2000[4])) / 100).ToString("0.00");
                                                        ALMArrav[14] = ((Convert.ToSingle(ALMArrav[14])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                        ALMArrav[15] = ((Convert.ToSingle(ALMArrav[15])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                    }
                                                        Inverter_r2kClass.r2Data.DataToSQL = ALMArrav;
                                                        Inverter_r2kClass.r2Data.r2status = ALMArrav[4].ToString();
                                                        Inverter_r2kClass.r2Data.VectorType = PM.LMType;
                                                        Inverter_r2kClass.MyValue = ALMArrav[4].ToString();

                                                    for (int i = 0; i < (Prgram.SLMParamters.Length / 2); i++)
                                                    {
                                                        AlmData.RemoveAt(0);
                                                    }
                                                    FaultOPCClasss.r2Data = SimotionThreadStructs;
                                                    FaultOPCClasss.MyValue = ALMArrav[5].ToString();
                                                    break;
                                                case "ALM":
                                                    for (int i = 0; i < (Prgram.ALMParamters.Length / 2); i++)
                                                    {
                                                        ALMArrav.Add((Convert.ToSingle(AlmData[i].ToString())).ToString("0.##"));
                                                    }
                                                    if (PM.LMP505 == "2")
                                                    {
                                                        ALMArrav[9] = ((Convert.ToSingle(ALMArrav[9])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                        ALMArrav[10] = ((Convert.ToSingle(ALMArrav[10])) * (Convert.ToSingle(PM.LMP2000[0])) / 100).ToString("0.00");
                                                        ALMArrav[11] = ((Convert.ToSingle(ALMArrav[11])) * (Convert.ToSingle(PM.LMP2000[2])) / 100).ToString("0.00");
                                                        ALMArrav[12] = ((Convert.ToSingle(ALMArrav[12])) * (Convert.ToSingle(PM.LMP2000[4])) / 100).ToString("0.00");
                                                        ALMArrav[14] = ((Convert.ToSingle(ALMArrav[14])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                        ALMArrav[15] = ((Convert.ToSingle(ALMArrav[15])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                        // For ALM, index 17 is also scaled, using
                                                        // LMP2000[1].
                                                        ALMArrav[17] = ((Convert.ToSingle(ALMArrav[17])) * (Convert.ToSingle(PM.LMP2000[1])) / 100).ToString("0.00");
                                                    }
                                                    Inverter_r2kClass.r2Data.DataToSQL = ALMArrav;
                                                        Inverter_r2kClass.r2Data.r2status = ALMArrav[4].ToString();
                                                        Inverter_r2kClass.r2Data.VectorType = PM.LMType;
                                                        Inverter_r2kClass.MyValue = ALMArrav[4].ToString();
                                                    
                                                    for (int i = 0; i < (Prgram.ALMParamters.Length / 2); i++)
                                                    {
                                                        AlmData.RemoveAt(0);
                                                    }
                                                    FaultOPCClasss.r2Data = SimotionThreadStructs;
                                                    FaultOPCClasss.MyValue = ALMArrav[5].ToString();
                                                    break;
                                            }
                                            // Rewrites a non-zero index 5 as text built from
                                            // S120faultParamters: results 0 to 7 are codes and 8
                                            // to 15 the matching values. Each entry becomes "F" +
                                            // code + "-" + value in binary/decimal/hex, e.g. code
                                            // 30001 with value 10 gives "F30001-1010/10/A".
                                            // Entries are joined with ":" up to the first code
                                            // "0". ALMArrav1 is the same list as ALMArrav, so the
                                            // rewrite reaches the published row.
                                            if (ALMArrav[5].ToString() != "0")
                                            {
                                                ArrayList ALMArrav1 = new ArrayList();
                                                ALMArrav1 = ALMArrav;
                                                ALMArrav1[5] = "";
                                                FaultIds.Clear();
                                                for (int i = 0; i < (Prgram.S120faultParamters.Length / 2); i++)
                                                {
                                                    for (int j = 0; j < 8; j++)
                                                    {
                                                        FaultIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.LMName + ".Params." + Prgram.S120faultParamters[i, 0] + "[" + j + "]"));
                                                    }
                                                }
                                                List<DataValue> AlmData1 = PM.opcUaClient.ReadNodes(FaultIds.ToArray());
                                                for (int i = 0; i < 8; i++)
                                                {
                                                    if (AlmData1[i].ToString() == "0") break;
                                                    string H1 = Convert.ToString(Int32.Parse(AlmData1[i + 8].ToString()), 2);
                                                    string H2 = AlmData1[i + 8].ToString();
                                                    string H3 = Convert.ToString(Int32.Parse(AlmData1[i + 8].ToString()), 16).ToUpper();
                                                    string H = string.Format("{0}-{1}/{2}/{3}", "F" + AlmData1[i].ToString(), H1, H2, H3);
                                                    ALMArrav1[5] += H + ":";
                                                }
                                                // Removes the trailing ":". If the first code is
                                                // already "0", the text is empty and Substring
                                                // throws into the loop's catch.
                                                ALMArrav1[5] = ALMArrav1[5].ToString().Substring(0, ALMArrav1[5].ToString().Length - 1);
                                            }
                                            // Prefixes a non-zero index 6 with "A", so 7 becomes
                                            // "A7".
                                            if (ALMArrav[6].ToString() != "0")
                                            {
                                                ALMArrav[6] = "A" + ALMArrav[6].ToString();
                                            }
                                            LMProtocols.DatatoMySQL = ALMArrav;
                                            LMProtocols.SQLname = InverterEdgeV32.Program.SQLname;
                                            // Builds the table name from "realdata_", the
                                            // lower-case type and the month suffix; for ALM this
                                            // equals SQLRealData_ALMSheetName plus the suffix.
                                            LMProtocols.SQLTableName = "realdata_" + PM.LMType.ToLower() + subSQLstringB;
                                            LMProtocols.Update = false;
                                            EventPublish.DataToProtocols(LMProtocols);
                                        }
                                        for (int j = 0; j < PM.VectorName.Count(); j++)
                                        {
                                            inverterArrav.Add(PM.DeviceName);//添加设备名称
                                            inverterArrav.Add(PM.VectorName[j]);//添加变频器名称
                                            MyDateTime = DateTime.Now;
                                            string SQLStringI = MyDateTime.ToString("yyyy_MM_dd");
                                            string subSQLstringI = SQLStringI.Substring(0, 7);

                                            inverterArrav.Add(SQLStringI.Replace("_", "/"));//添加风机信号时间日期
                                            inverterArrav.Add(DateTime.Now.ToString("HH:mm:ss") + " " + DateTime.Now.Millisecond.ToString() + "ms");//添加变频器信号时间时间
                                            // Once the CU and rectifier blocks are removed, each
                                            // axis has its 24 values, so axis j reads AlmData[24j]
                                            // to AlmData[24j + 23].
                                            int VectorDataSum = AlmData.Count / PM.VectorName.Count();
                                            for (int i = VectorDataSum * j; i < VectorDataSum * (j + 1); i++)
                                            {
                                                inverterArrav.Add((Convert.ToSingle(AlmData[i].ToString())).ToString("0.##"));
                                            }
                                            // When VectorP505[j] is "2", positions 9 to 14, 19 and
                                            // 20 are multiplied by the VectorP2000 entry shown and
                                            // divided by 100, the same way as the rectifier
                                            // values.
                                            if (PM.VectorP505[j] == "2")
                                            {
                                                inverterArrav[12] = (Convert.ToSingle(inverterArrav[12]) * Convert.ToSingle(PM.VectorP2000[j][2]) / 100).ToString("0.00");
                                                inverterArrav[9] = (Convert.ToSingle(inverterArrav[9]) * Convert.ToSingle(PM.VectorP2000[j][1]) / 100).ToString("0.00");
                                                inverterArrav[10] = (Convert.ToSingle(inverterArrav[10]) * Convert.ToSingle(PM.VectorP2000[j][0]) / 100).ToString("0.00");
                                                inverterArrav[11] = (Convert.ToSingle(inverterArrav[11]) * Convert.ToSingle(PM.VectorP2000[j][0]) / 100).ToString("0.00");
                                                inverterArrav[13] = (Convert.ToSingle(inverterArrav[13]) * Convert.ToSingle(PM.VectorP2000[j][3]) / 100).ToString("0.00");
                                                inverterArrav[14] = (Convert.ToSingle(inverterArrav[14]) * Convert.ToSingle(PM.VectorP2000[j][3]) / 100).ToString("0.00");
                                                inverterArrav[19] = (Convert.ToSingle(inverterArrav[19]) * Convert.ToSingle(PM.VectorP2000[j][2]) / 100).ToString("0.00");
                                                inverterArrav[20] = (Convert.ToSingle(inverterArrav[20]) * Convert.ToSingle(PM.VectorP2000[j][2]) / 100).ToString("0.00");
                                            }
                                            // Replaces positions 23 and 24 with index 12 divided
                                            // by each of them, so 50 and 25 give "2". If either is
                                            // "0", both become "0", which avoids a division by
                                            // zero.
                                            if (inverterArrav[23].ToString() != "0" && inverterArrav[24].ToString() != "0")
                                            {
                                                inverterArrav[23] = (Convert.ToSingle(inverterArrav[12]) / Convert.ToSingle(inverterArrav[23])).ToString();
                                                inverterArrav[24] = (Convert.ToSingle(inverterArrav[12]) / (Convert.ToSingle(inverterArrav[24]))).ToString();
                                            }
                                            else
                                            {
                                                inverterArrav[23] = ("0");
                                                inverterArrav[24] = ("0");
                                            }
                                            // Builds the same fault text as for the rectifier,
                                            // read from this axis's nodes.
                                            if (inverterArrav[5].ToString() != "0")
                                            {
                                                ArrayList inverterArrav1 = new ArrayList();
                                                inverterArrav1 = inverterArrav;
                                                inverterArrav1[5] = "";
                                                HistoryFaultIds.Clear();
                                                for (int i = 0; i < (Prgram.S120faultParamters.Length / 2); i++)
                                                {
                                                    for (int k = 0; k < 8; k++)
                                                    {
                                                        HistoryFaultIds.Add(new NodeId("ns=2;s=" + PM.UAaddress + PM.VectorName[j] + ".Params." + Prgram.S120faultParamters[i, 0] + "[" + k + "]"));
                                                    }
                                                }
                                                List<DataValue> AlmData1 = PM.opcUaClient.ReadNodes(HistoryFaultIds.ToArray());
                                                for (int i = 0; i < 8; i++)
                                                {
                                                    if (AlmData1[i].ToString() == "0") break;
                                                    string H1 = Convert.ToString(Int32.Parse(AlmData1[i + 8].ToString()), 2);
                                                    string H2 = AlmData1[i + 8].ToString();
                                                    string H3 = Convert.ToString(Int32.Parse(AlmData1[i + 8].ToString()), 16).ToUpper();
                                                    string H = string.Format("{0}-{1}/{2}/{3}", "F" + AlmData1[i].ToString(), H1, H2, H3);
                                                    inverterArrav1[5] += H + ":";
                                                }
                                                inverterArrav1[5] = inverterArrav1[5].ToString().Substring(0, inverterArrav1[5].ToString().Length - 1);
                                            }
                                            if (inverterArrav[6].ToString() != "0")
                                            {
                                                inverterArrav[6] = "A" + inverterArrav[6].ToString();
                                            }
                                            // S120MMProtocols, the axis tracker and the fault
                                            // watcher all receive inverterArrav itself, which is
                                            // cleared at the end of each axis and refilled for the
                                            // next one.
                                            S120MMProtocols.DatatoMySQL = inverterArrav;
                                            S120MMProtocols.SQLname = InverterEdgeV32.Program.SQLname;
                                            S120MMProtocols.SQLTableName = InverterEdgeV32.Program.SQLRealDataSheetName + subSQLstringI;
                                            S120MMProtocols.Update = false;
                                            EventPublish.DataToProtocols(S120MMProtocols);
                                            Inverter_r2kClasss[j].r2Data.DataToSQL = inverterArrav;
                                            Inverter_r2kClasss[j].r2Data.r2status = inverterArrav[4].ToString();
                                            // The tracker compares index 4. The fault watcher gets
                                            // index 5 after the text rewrite above, so while a
                                            // fault is present it compares the fault text.
                                            Inverter_r2kClasss[j].MyValue = inverterArrav[4].ToString();
                                            SimotionThreadStruct[] SimotionThreadStructss = new SimotionThreadStruct[1];
                                            SimotionThreadStructss[0] = PM;
                                            InverterFaultOPCClasss[j].r2Data = SimotionThreadStructss;
                                            InverterFaultOPCClasss[j].MyValue = inverterArrav[5].ToString();


                                            inverterArrav.Clear();
                                        }
                                        stopwatch.Stop();
                                    }
                                    else
                                    {
                                        // When the client reports disconnected, the thread waits
                                        // OPCtimer (3000 ms), discards the client and connects a
                                        // new one. A failed connect is only logged, and the next
                                        // pass lands here again.
                                        MethodLibrary.Delayms(OPCtimer);
                                        PM.opcUaClient.Disconnect();
                                        PM.opcUaClient = new OpcUaClient();
                                        try
                                        {
                                            PM.opcUaClient.ConnectServer(PM.OPCAddress).Wait();
                                        }
                                        catch (Exception ex2)
                                        {
                                            MethodLibrary.WriteLog(LogPath, "采集实时数据尝试重新连接错误2：" + ex2);
                                        }
                                        // Copies the new client into DataToThread so the auxiliary
                                        // handler uses it too.
                                        ShareClient(PM);
                                        MethodLibrary.WriteLog(LogPath, "OPC无法连接，请检查设备状态");
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Any exception inside a pass, such as a parse failure or an
                                    // index out of range, also rebuilds the client, and the loop
                                    // then continues.
                                    MethodLibrary.WriteLog(LogPath, "新增日志badconnect" + ex1);
                                    PM.opcUaClient.Disconnect();
                                    PM.opcUaClient = new OpcUaClient();
                                    try
                                    {
                                        PM.opcUaClient.ConnectServer(PM.OPCAddress).Wait();
                                    }
                                    catch (Exception ex2)
                                    {
                                        MethodLibrary.WriteLog(LogPath, "采集实时数据尝试重新连接错误3：" + ex2);
                                    }
                                    ShareClient(PM);

                                }

                            }
                        }
                        MethodLibrary.WriteLog(LogPath, "初始化后没有数据，请检查设置文件");
                    }
                    catch (Exception ex)
                    {
                        // Reached only when building the id lists throws. The client is rebuilt
                        // once, and then the thread ends.
                        PM.opcUaClient.Disconnect();
                        PM.opcUaClient = new OpcUaClient();
                        try
                        {
                            PM.opcUaClient.ConnectServer(PM.OPCAddress).Wait();
                        }
                        catch (Exception ex1)
                        {
                            MethodLibrary.WriteLog(LogPath, "采集实时数据尝试重新连接错误：" + ex1);
                        }
                        MethodLibrary.WriteLog(LogPath, "采集实时数据报错：" + ex);
                    }
                }
                /// <summary>
                /// Copies a thread's new client into every DataToThread entry with the same
                /// endpoint and device name. Without this, the static entries would keep the
                /// discarded client, because each thread holds its own copy of the struct.
                /// </summary>
                private static void ShareClient(SimotionThreadStruct pm)
                {
                    for (int i = 0; i < DataToThread.Length; i++)
                    {
                        if (DataToThread[i].OPCAddress == pm.OPCAddress && DataToThread[i].DeviceName == pm.DeviceName)
                        {
                            DataToThread[i].opcUaClient = pm.opcUaClient;
                        }
                    }
                }
                /// <summary>
                /// 辅助功能线程
                /// </summary>
                /// <param name="sender"></param>
                public void AuxThreadOPC(object sender)
                {
                    // MyTimer(1) gets the boxed ThreadAuxSetOPC as its Tag, which the Elapsed
                    // handler reads back, and its interval is OPCAuxtime milliseconds. This method
                    // then returns, and the timer keeps firing.
                    InverterEdgeV32.MyTimer timer = new InverterEdgeV32.MyTimer(1);
                    timer.Tag = sender;
                    ThreadAuxSetOPC t = (ThreadAuxSetOPC)sender;
                    timer.Enabled = true;//是否触发Elapsed事件
                    timer.Interval = OPCAuxtime;       //毫秒
                    timer.Start();
                    timer.Elapsed += new ElapsedEventHandler(AuxThread1OPC);
                }
                /// <summary>
                /// Runs on each timer tick: it closes the gate, does the periodic work on
                /// DataToThread and reopens the gate in its finally block, whether the work
                /// succeeds, fails or throws.
                /// </summary>
                public void AuxThread1OPC(object sender, ElapsedEventArgs e)
                {
                    InverterEdgeV32.MyTimer timer = (InverterEdgeV32.MyTimer)sender;
                    ThreadAuxSetOPC Data = (ThreadAuxSetOPC)timer.Tag;
                    // Closes the gate and waits one second before using the clients, so the
                    // polling threads stop at WaitOne on their next pass.
                    enventOPC.Reset();
                    MethodLibrary.Delayms(1000);
                    MethodLibrary.WriteLog(LogPath, "OPC辅助线程1开始");
                    try
                    {
                        MethodLibrary.WriteLog(LogPath, "OPC授权检测");
                        // Re-checks a temporary license on every tick and stores the result in
                        // element 0 of DataToAux, which is the same array as DataToThread.
                        if (Data.DataToAux[0].LicenseStatus.TempLicesence)//非永久授权检测
                        {
                            MethodLibrary.WriteLog(LogPath, "非永久授权");
                            Data.DataToAux[0].LicenseStatus = CheckLisence.CheckLicenseOK(LogPath);
                        }
                        else
                        {
                            MethodLibrary.WriteLog(LogPath, "永久授权");
                        }
                        if (Data.DataToAux[0].LicenseStatus.LicesenceOK || Data.DataToAux[0].LicenseStatus.PermanentLicesence)
                        {
                            EventOPCAux(DataToThread);//写入事件
                            MethodLibrary.WriteLog(LogPath, "OPC写入故障信息");
                            FaultAndAlarmOPC(DataToThread);
                            MethodLibrary.WriteLog(LogPath, "OPC写入固定参数");
                            FixParameters(DataToThread);
                            MethodLibrary.Delayms(5000);
                            MethodLibrary.WriteLog(LogPath, "OPC辅助线程1结束");
                        }
                        else
                        {
                            MethodLibrary.WriteLog(LogPath, "授权不正确");
                            // Without a valid or permanent license, the handler starts a new
                            // process from the application folder and kills the current one.
                            ProcessStartInfo info = new ProcessStartInfo(); //包装启动进程所用参数类
                            info.FileName = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\InverterEdgeNetCore.exe"; //要启动的程序名称
                            info.Arguments = ""; //启动参数，与cmd中输入的参数一样
                            info.WindowStyle = ProcessWindowStyle.Minimized; //以最小化的方式启动窗口
                            Process.Start(info); //启动程序
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        MethodLibrary.WriteLog(LogPath, "辅助线程OPC1报错：" + ex);
                    }
                    finally
                    {
                        // Runs in every case, including the success path after its five-second
                        // wait, so the polling threads resume.
                        enventOPC.Set();
                    }
                }
            }
            /// <summary>
            /// 写入事件和数据备份
            /// </summary>
            /// <param name="AuxEvent"></param>
            public static void EventOPCAux(SimotionThreadStruct[] AuxEvent)
            {
                // A single reusable row buffer, cleared after each publish; EventData is reused
                // with the same monthly table for every row.
                ArrayList EventCUData = new ArrayList();//接收数据
                EventPublish.DataToProtocolStruct EventData = new EventPublish.DataToProtocolStruct();
                string DateTimeNow = DateTime.Now.ToString("yyyy/MM/dd");
                // "yyyy/MM/dd" cut to seven characters, with "/" replaced, gives the yyyy_MM
                // suffix.
                string SQLDSubbase = DateTimeNow.Substring(0, 7).Replace("/", "_");//月库名称
                EventData.SQLname = InverterEdgeV32.Program.SQLname;
                EventData.SQLTableName = SQLEventDataSheetName + SQLDSubbase;//月库名称
                EventData.Update = false;
                string[] UNnumber = new string[] { "2", "2131", "2132" };
                string[] CUstatus = new string[2];
                try
                {
                    // Groups with a rectifier produce one event row, for the rectifier only;
                    // groups without one produce a row per axis. Each row reads 2, 2131 and 2132
                    // of its object in one batch.
                    for (int i = 0; i < AuxEvent.Count(); i++)
                    {
                        if (AuxEvent[i].LMType != null)
                        {
                            List<NodeId> EventCU = new List<NodeId>();
                            List<DataValue> EventCUList = new List<DataValue>();
                            for (int j = 0; j < UNnumber.Length; j++)
                            {
                                EventCU.Add(new NodeId("ns=2;s=" + AuxEvent[i].UAaddress + AuxEvent[i].LMName + ".Params." + UNnumber[j]));//事件状态
                            }
                            EventCUList = AuxEvent[i].opcUaClient.ReadNodes(EventCU.ToArray());
                            EventCUData.Add(AuxEvent[i].DeviceName);
                            EventCUData.Add(AuxEvent[i].LMName);
                            EventCUData.Add(DateTimeNow);
                            // Row layout: device, object, date, time, two status texts, fault
                            // value, alarm value, level and "-". The level is "0" when both values
                            // are "0", "1" for an alarm alone, and "2" whenever a fault is
                            // present.
                            EventCUData.Add(string.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms");
                            // Eventr2 receives the type label and the first value; its two strings
                            // are used only when both the fault and alarm values are "0".
                            CUstatus = Eventr2(AuxEvent[i].LMType, EventCUList[0].ToString());
                            if (EventCUList[1].ToString() == "0" && EventCUList[2].ToString() == "0")
                            {
                                EventCUData.Add(CUstatus[0]);
                                EventCUData.Add(CUstatus[1]);
                                EventCUData.Add("0");
                                EventCUData.Add("0");
                                EventCUData.Add("0");
                                EventCUData.Add("-");
                            }
                            else
                            {
                                if (EventCUList[1].ToString() != "0" && EventCUList[2].ToString() == "0")
                                {
                                    EventCUData.Add("故障");
                                    EventCUData.Add("Fault");
                                    EventCUData.Add(EventCUList[1].ToString());
                                    EventCUData.Add("0");
                                    EventCUData.Add("2");
                                    EventCUData.Add("-");
                                }
                                if (EventCUList[1].ToString() == "0" && EventCUList[2].ToString() != "0")
                                {
                                    EventCUData.Add("报警");
                                    EventCUData.Add("Alarm");
                                    EventCUData.Add("0");
                                    EventCUData.Add(EventCUList[2].ToString());
                                    EventCUData.Add("1");
                                    EventCUData.Add("-");
                                }
                                if (EventCUList[1].ToString() != "0" && EventCUList[2].ToString() != "0")
                                {
                                    EventCUData.Add("故障");
                                    EventCUData.Add("Fault");
                                    EventCUData.Add(EventCUList[1].ToString());
                                    EventCUData.Add(EventCUList[2].ToString());
                                    EventCUData.Add("2");
                                    EventCUData.Add("-");
                                }
                            }
                            EventData.DatatoMySQL = EventCUData;
                            EventPublish.DataToProtocols(EventData);
                            EventCUData.Clear();
                        }
                        else
                        {
                            for (int j = 0; j < AuxEvent[i].VectorName.Count(); j++)
                            {
                                List<NodeId> EventCU = new List<NodeId>();
                                CUstatus = new string[2];
                                for (int k = 0; k < UNnumber.Length; k++)
                                {
                                    EventCU.Add(new NodeId("ns=2;s=" + AuxEvent[i].UAaddress + AuxEvent[i].VectorName[j] + ".Params." + UNnumber[k]));//事件状态
                                }
                                List<DataValue> EventCUList = new List<DataValue>();
                                EventCUList = AuxEvent[i].opcUaClient.ReadNodes(EventCU.ToArray());
                                EventCUData.Add(AuxEvent[i].DeviceName);
                                EventCUData.Add(AuxEvent[i].VectorName[j]);
                                EventCUData.Add(DateTimeNow);
                                EventCUData.Add(string.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms");
                                CUstatus = Eventr2("S120MM", EventCUList[0].ToString());
                                if (EventCUList[1].ToString() == "0" && EventCUList[2].ToString() == "0")
                                {
                                    EventCUData.Add(CUstatus[0]);
                                    EventCUData.Add(CUstatus[1]);
                                    EventCUData.Add("0");
                                    EventCUData.Add("0");
                                    EventCUData.Add("0");
                                    EventCUData.Add("-");
                                }
                                else
                                {
                                    if (EventCUList[1].ToString() != "0" && EventCUList[2].ToString() == "0")
                                    {
                                        EventCUData.Add("故障");
                                        EventCUData.Add("Fault");
                                        // Axis rows prefix the fault value with "F" and the alarm
                                        // value with "A"; the rectifier rows above publish the
                                        // bare numbers.
                                        EventCUData.Add("F" + EventCUList[1].ToString());
                                        EventCUData.Add("0");
                                        EventCUData.Add("2");
                                        EventCUData.Add("-");
                                    }
                                    if (EventCUList[1].ToString() == "0" && EventCUList[2].ToString() != "0")
                                    {
                                        EventCUData.Add("报警");
                                        EventCUData.Add("Alarm");
                                        EventCUData.Add("0");
                                        EventCUData.Add("A" + EventCUList[2].ToString());
                                        EventCUData.Add("1");
                                        EventCUData.Add("-");
                                    }
                                    if (EventCUList[1].ToString() != "0" && EventCUList[2].ToString() != "0")
                                    {
                                        EventCUData.Add("故障");
                                        EventCUData.Add("Fault");
                                        EventCUData.Add("F" + EventCUList[1].ToString());
                                        EventCUData.Add("A" + EventCUList[2].ToString());
                                        EventCUData.Add("2");
                                        EventCUData.Add("-");
                                    }
                                }
                                EventData.DatatoMySQL = EventCUData;
                                EventPublish.DataToProtocols(EventData);
                                EventCUData.Clear();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            /// <summary>
            /// 写入当前故障/报警
            /// </summary>
            /// <param name="FaultData"></param>
            public static async void FaultAndAlarmOPC(SimotionThreadStruct[] FaultData)
            {
                // FaultId[k] and AlarmId[k] are read together, 64 indices each, in one read per
                // parameter, so FaultIdNums[k] holds the 64 values of FaultId[k]. FaultRecord
                // indexes these lists by position, so the order of both arrays is part of its
                // contract. The method has no await, so its body runs to the end on the calling
                // thread.
                string[] FaultId = new string[] { "945", "949", "948", "2109", "3120", "3122" , "2130", "2136" }; //故障8组数据
                string[] AlarmId = new string[] { "2122", "2124", "2123","2125", "3121", "3123", "2145", "2146" }; //报警8组数据
                try
                {
                    // Reads the last-fault table once per call and filters it per object with
                    // DataTable.Select. The device name is matched with a trailing space inside
                    // the quotes, so device D1 matches the stored value "D1 ".
                    DataTable HistoryInfo = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLLastFaultSheetName);
                    for (int i = 0; i < FaultData.Count(); i++)//循环S120的数量，每个S120循环故障
                    {
                        List<NodeId> FaultIds = new List<NodeId>();
                        List<NodeId> HiFaultIds = new List<NodeId>();
                        List<NodeId> AlarmIds = new List<NodeId>();
                        List<NodeId> HiAlarmIds = new List<NodeId>();
                        List<DataValue>[] FaultIdNums = new List<DataValue>[FaultId.Length];
                        List<DataValue>[] HisFaultNum = new List<DataValue>[FaultId.Length];
                        List<DataValue>[] AlarmIdNums = new List<DataValue>[AlarmId.Length];
                        List<DataValue>[] HisAlarmNum = new List<DataValue>[AlarmId.Length];
                        FaultStruct[] InverterFaultInfo = new FaultStruct[FaultData[i].VectorName.Count()];
                        Stopwatch stopwatch9 = new Stopwatch();
                        stopwatch9.Start();
                        // The rectifier is handled only when LMName is not empty.
                        if (FaultData[i].LMName != "")
                        {
                            DataRow[] LastFault = HistoryInfo.Select("设备名称 = " + "'" + FaultData[i].DeviceName + " " + "'" + " and 变频器名称 = " + "'" + FaultData[i].LMName + "'");
                            for (int j = 0; j < FaultId.Length; j++)
                            {
                                FaultIdNums[j] = new List<DataValue>();
                                for (int k = 0; k < 64; k++)
                                {
                                    FaultIds.Add(new NodeId("ns=2;s=" + FaultData[i].UAaddress + FaultData[i].LMName + ".Params." + FaultId[j] + "[" + k + "]"));
                                    AlarmIds.Add(new NodeId("ns=2;s=" + FaultData[i].UAaddress + FaultData[i].LMName + ".Params." + AlarmId[j] + "[" + k + "]"));
                                }

                                // A failed read returns an empty list, which makes FaultRecord's
                                // indexing throw; the catch below then ends this call for all
                                // remaining groups.
                                FaultIdNums[j] = GetBatchNodeDatasOfAsync(FaultIds, FaultData[i].opcUaClient);
                                AlarmIdNums[j] = GetBatchNodeDatasOfAsync(AlarmIds, FaultData[i].opcUaClient);
                                FaultIds = new List<NodeId>();
                                AlarmIds = new List<NodeId>();
                            }
                            FaultRecord(FaultIdNums, AlarmIdNums, LastFault, FaultData[i].opcUaClient, FaultData[i].UAaddress, FaultData[i].CUName, FaultData[i].DeviceName, FaultData[i].LMName);
                        }
                        // then every axis, with or without an infeed
                        {
                            // Every axis is handled whether or not a rectifier exists, with fresh
                            // id lists for each parameter.
                            for (int j = 0; j < FaultData[i].VectorName.Count(); j++)
                            {
                                InverterFaultInfo[j] = new FaultStruct();
                                DataRow[] LastFault = HistoryInfo.Select("设备名称 = " + "'" + FaultData[i].DeviceName + " " + "'" + " and 变频器名称 = " + "'" + FaultData[i].VectorName[j] + "'");
                                for (int k = 0; k < FaultId.Length; k++)
                                {
                                    HisFaultNum[k] = new List<DataValue>();
                                    for (int h = 0; h < 64; h++)
                                    {
                                        HiFaultIds.Add(new NodeId("ns=2;s=" + FaultData[i].UAaddress + FaultData[i].VectorName[j] + ".Params." + FaultId[k] + "[" + h + "]"));
                                        HiAlarmIds.Add(new NodeId("ns=2;s=" + FaultData[i].UAaddress + FaultData[i].VectorName[j] + ".Params." + AlarmId[k] + "[" + h + "]"));
                                    }
                                    HisFaultNum[k] = GetBatchNodeDatasOfAsync(HiFaultIds, FaultData[i].opcUaClient);
                                    HisAlarmNum[k] = GetBatchNodeDatasOfAsync(HiAlarmIds, FaultData[i].opcUaClient);
                                    HiFaultIds = new List<NodeId>();
                                    HiAlarmIds = new List<NodeId>();
                                }
                                InverterFaultInfo[j] = FaultRecord(HisFaultNum, HisAlarmNum, LastFault, FaultData[i].opcUaClient, FaultData[i].UAaddress, FaultData[i].CUName, FaultData[i].DeviceName, FaultData[i].VectorName[j]);
                            }
                        }
                        stopwatch9.Stop();
                    }
                }
                catch (Exception ex)
                {
                    MethodLibrary.WriteLog(LogPath, "读取故障错误：" + ex);
                }
            }
            /// <summary>
            /// Returns the values read in one batch, or an empty list when the id list is null or
            /// empty or the read throws; the exception is dropped.
            /// </summary>
            private static List<DataValue> GetBatchNodeDatasOfAsync(List<NodeId> nodeIdList, OpcUaClient cu)
            {
                List<DataValue> nodeValues = new List<DataValue>();
                if (nodeIdList != null && nodeIdList.Count > 0)
                {
                    try
                    {
                        nodeValues = cu.ReadNodes(nodeIdList.ToArray());
                    }
                    catch (Exception)
                    {
                    }
                }
                return nodeValues;
            }
            /// <summary>
            /// Adds the key, or replaces its value when the key already exists; a null dictionary
            /// is ignored.
            /// </summary>
            private void AddInfoToDic(Dictionary<string, DataValue> dic, string key, DataValue dataValue)
            {
                if (dic != null)
                {
                    if (!dic.ContainsKey(key))
                    {
                        dic.Add(key, dataValue);
                    }
                    else
                    {
                        dic[key] = dataValue;
                    }
                }

            }
            /// <summary>
            /// Compares the fault and alarm buffers with the object's stored last-fault row,
            /// publishes a new last-fault row when they differ, and publishes newer faults to the
            /// history table. FaultList[k] and AlarmList[k] follow FaultId and AlarmId order. The
            /// returned FaultRecord list is cleared after each publish, so it comes back empty.
            /// </summary>
            public static FaultStruct FaultRecord(List<DataValue>[] FaultList, List<DataValue>[] AlarmList, DataRow[] LastFault, OpcUaClient cu, string OPCAdrress, string CUName, string DeviceName, string InverterName)
            {
                FaultStruct r2faultinfo = new FaultStruct();
                r2faultinfo.FaultRecord = new ArrayList();
                FaultStruct r2faultL = new FaultStruct();
                r2faultL.LastFaultRecord = new ArrayList();
                EventPublish.DataToProtocolStruct LastFaultInfo = new EventPublish.DataToProtocolStruct();
                LastFaultInfo.SQLname = InverterEdgeV32.Program.SQLname;
                LastFaultInfo.SQLTableName = SQLLastFaultSheetName;
                EventPublish.DataToProtocolStruct FaultInfo = new EventPublish.DataToProtocolStruct();
                FaultInfo.SQLname = InverterEdgeV32.Program.SQLname;
                FaultInfo.SQLTableName = SQLFaultSheetName;
                string[] faulttime = new string[3];
                int num = 0;
                int numbera = 0;
                // Temporary is set when the alarm at numbera differs from the stored alarm, and
                // TemporaryA when the stored fault is not at slot 8. Either one triggers a new
                // last-fault row.
                bool Temporary = false;
                bool TemporaryA = false;
                r2faultL.LastFaultRecord.Add(DeviceName);
                r2faultL.LastFaultRecord.Add(InverterName);
                r2faultL.LastFaultRecord.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now));
                // Columns 4, 5 and 6 of the stored row are compared with FaultList[0], [2] and [6]
                // at slots 0, 8, ..., 56, and columns 7, 8 and 9 with AlarmList[0], [2] and [6].
                if (LastFault.Count() != 0)
                {
                    string lastfaultnumber = LastFault[0].ItemArray[4].ToString();
                    string lastFaultOPCUAaddress = LastFault[0].ItemArray[6].ToString();
                    string lastFaulttime = LastFault[0].ItemArray[5].ToString();
                    string lastFaultOPCUIaddress = LastFault[0].ItemArray[7].ToString();
                    string lastAlarmOPCUAaddress = LastFault[0].ItemArray[9].ToString();
                    string lastAlarmnumber = LastFault[0].ItemArray[8].ToString();
                    // num becomes the last slot i × 8 whose three values equal the stored fault,
                    // or stays 0. For example, a match at slot 16 gives num = 16, and the history
                    // loop then covers indices 0 to 15.
                    for (int i = 0; i < 8; i++)
                    {
                        if (lastfaultnumber == FaultList[0][i * 8].ToString() && lastFaultOPCUAaddress == FaultList[6][i * 8].ToString() && lastFaulttime == FaultList[2][i * 8].ToString())
                        {
                            num = i * 8;
                        }
                    }
                    // Checks alarm indices 8 down to 1. Each non-zero one overwrites numbera and
                    // Temporary, so the final values come from the lowest non-zero index; index 0
                    // is not examined.
                    for (int i = 0; i < 8; i++)
                    {
                        if (AlarmList[0][8 - i].ToString() != "0")
                        {
                            numbera = 8 - i;
                            if (lastFaultOPCUIaddress == AlarmList[0][numbera].ToString() && lastAlarmOPCUAaddress == AlarmList[6][numbera].ToString() && lastAlarmnumber == AlarmList[2][numbera].ToString())
                            {
                                Temporary = false;
                            }
                            else
                            {
                                Temporary = true;
                            }
                        }
                    }
                    // num = 8 means the stored fault sits at slot 8, the slot the last-fault row
                    // reports, so no new faults are taken. Any other num, including 0 for no
                    // match, sets TemporaryA.
                    if (num == 8) { TemporaryA = false; }
                    else { TemporaryA = true; }
                    if (Temporary ||  TemporaryA)
                    {
                        // Builds the row: device, object, date, the fault values at index 8 of
                        // lists 0, 2 and 6, the alarm values at numbera of lists 0, 2 and 6, then
                        // four "0". Update is true and the names are set, so the stored row is
                        // rewritten.
                        r2faultL.LastFaultRecord.Add(FaultList[0][8].ToString());
                        r2faultL.LastFaultRecord.Add(FaultList[2][8].ToString());
                        r2faultL.LastFaultRecord.Add(FaultList[6][8].ToString());
                        r2faultL.LastFaultRecord.Add(AlarmList[0][numbera].ToString());
                        r2faultL.LastFaultRecord.Add(AlarmList[2][numbera].ToString());
                        r2faultL.LastFaultRecord.Add(AlarmList[6][numbera].ToString());
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        LastFaultInfo.DatatoMySQL = r2faultL.LastFaultRecord;
                        LastFaultInfo.Update = true;
                        LastFaultInfo.DeviceName = r2faultL.LastFaultRecord[0].ToString();
                        LastFaultInfo.InverterName = r2faultL.LastFaultRecord[1].ToString();
                        EventPublish.DataToProtocols(LastFaultInfo);
                    }
                }
                else
                {
                    // Without a stored row, num is 64 but TemporaryA stays false, so the history
                    // loop below publishes nothing; only a first last-fault row is inserted.
                    num = 64;
                    // 10 marks that no alarm was found. This scan stops at the first non-zero
                    // value from index 8 downward, so it takes the highest non-zero index. A row
                    // is inserted when fault code 8 is non-zero or an alarm exists, with "0" for
                    // missing alarm values.
                    int numberin = 10;
                    for (int i = 0; i < 8; i++)
                    {
                        if (AlarmList[0][8 - i].ToString() != "0")
                        {
                            numberin = 8 - i;
                            break;
                        }
                    }
                    if (FaultList[0][8].ToString() != "0" || numberin < 10)
                    {
                        r2faultL.LastFaultRecord.Add(FaultList[0][8].ToString());
                        r2faultL.LastFaultRecord.Add(FaultList[2][8].ToString());
                        r2faultL.LastFaultRecord.Add(FaultList[6][8].ToString());
                        if (numberin < 10)
                        {
                            r2faultL.LastFaultRecord.Add(AlarmList[0][numberin].ToString());
                            r2faultL.LastFaultRecord.Add(AlarmList[2][numberin].ToString());
                            r2faultL.LastFaultRecord.Add(AlarmList[6][numberin].ToString());
                        }
                        else
                        {
                            r2faultL.LastFaultRecord.Add("0");
                            r2faultL.LastFaultRecord.Add("0");
                            r2faultL.LastFaultRecord.Add("0");
                        }
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        r2faultL.LastFaultRecord.Add("0");
                        LastFaultInfo.DatatoMySQL = r2faultL.LastFaultRecord;
                        LastFaultInfo.Update = false;
                        EventPublish.DataToProtocols(LastFaultInfo);
                    }
                }
                // Publishes one history row for each non-zero fault code below num: device,
                // object, date, time, "F" + code, FaultList[1], come time, go time, FaultList[4],
                // FaultList[5], duration and "-". The times come from FaultTimeOPC, which treats
                // lists 6 and 7 as day counts and lists 2 and 3 as milliseconds. The list is
                // cleared and reused after each publish.
                for (int i = 0; i < num; i++)
                {
                    if (num != 0)
                    {
                        if (TemporaryA)
                        {
                            if (FaultList[0][i].ToString() != "0")
                            {
                                r2faultinfo.FaultRecord.Add(DeviceName);
                                r2faultinfo.FaultRecord.Add(InverterName);
                                r2faultinfo.FaultRecord.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now));
                                r2faultinfo.FaultRecord.Add(string.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms");
                                r2faultinfo.FaultRecord.Add("F" + FaultList[0][i].ToString());
                                r2faultinfo.FaultRecord.Add(FaultList[1][i].ToString());
                                faulttime = FaultTimeOPC(cu, OPCAdrress, CUName, FaultList[6][i].ToString(), FaultList[7][i].ToString(), FaultList[2][i].ToString(), FaultList[3][i].ToString());
                                r2faultinfo.FaultRecord.Add(faulttime[0].ToString());
                                r2faultinfo.FaultRecord.Add(faulttime[1].ToString());
                                r2faultinfo.FaultRecord.Add(FaultList[4][i].ToString());
                                r2faultinfo.FaultRecord.Add(FaultList[5][i].ToString());
                                r2faultinfo.FaultRecord.Add(faulttime[2].ToString());
                                r2faultinfo.FaultRecord.Add("-");
                                FaultInfo.DatatoMySQL = r2faultinfo.FaultRecord;
                                FaultInfo.Update = false;
                                EventPublish.DataToProtocols(FaultInfo);
                                r2faultinfo.FaultRecord.Clear();
                            }
                        }
                    }
                }
                return r2faultinfo;
                }
                /// <summary>
                /// CU故障转换为时间
                /// </summary>
                /// <param name="cometimeday"></param>
                /// <param name="gotimeday"></param>
                /// <param name="comtimems"></param>
                /// <param name="gotimems"></param>
                /// <returns></returns>
                public static string[] FaultTimeOPC(OpcUaClient cu, string OPCUAaddress, string CUName, string cometimeday, string gotimeday, string comtimems, string gotimems)
                {
                    // Turns day and millisecond stamps into clock times: it measures each stamp's
                    // distance from the reference pair read from 3102 (index 0 milliseconds, index
                    // 1 days) and subtracts that from the current local time. Returns the come
                    // time, go time and duration in minutes; entries not yet set when an exception
                    // occurs stay null.
                    string[] faulttime = new string[3];
                    try
                    {
                        string[] faulttimess = new string[2];
                        List<NodeId> nodeIdentifierList = new List<NodeId>();
                        for (int i = 0; i < 2; i++)
                        {
                            nodeIdentifierList.Add(new NodeId("ns=2;s=" + OPCUAaddress + CUName + ".Params.3102[" + i + "]"));
                        }
                        List<DataValue> FaultTimeList = cu.ReadNodes(nodeIdentifierList.ToArray());
                        for (int j = 0; j < 2; j++)
                        {
                            faulttimess[j] = FaultTimeList[j].ToString();
                        }
                        // Distance in ms = (ref day − come day) × 86,400,000 + ref ms − come ms.
                        // For ref day 10 with ms 5,000,000 and come day 9 with ms 1,000,000, this
                        // is 90,400,000, which splits into 1 day, 1 h, 6 min and 40 s. Leftover
                        // milliseconds are dropped.
                        long days = (Convert.ToInt64(faulttimess[1]) - Convert.ToInt64(cometimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(faulttimess[0]) - Convert.ToInt64(comtimems);
                        long dd = days / (1000 * 60 * 60 * 24);
                        long hh = days % (1000 * 60 * 60 * 24) / (1000 * 60 * 60);
                        long mm = days % (1000 * 60 * 60 * 24) % (1000 * 60 * 60) / (1000 * 60);
                        long ss = days % (1000 * 60 * 60 * 24) % (1000 * 60 * 60) % (1000 * 60) / 1000;
                        System.DateTime cometime = System.DateTime.Now;
                        cometime = cometime.ToLocalTime();
                        cometime = cometime.AddDays(-dd);
                        cometime = cometime.AddHours(-hh);
                        cometime = cometime.AddMinutes(-mm);
                        cometime = cometime.AddSeconds(-ss);
                        faulttime[0] = cometime.ToString("yyyy-MM-dd HH:mm:ss");
                        days = (Convert.ToInt64(faulttimess[1]) - Convert.ToInt64(gotimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(faulttimess[0]) - Convert.ToInt64(gotimems);
                        dd = days / (1000 * 60 * 60 * 24);
                        hh = days % (1000 * 60 * 60 * 24) / (1000 * 60 * 60);
                        mm = days % (1000 * 60 * 60 * 24) % (1000 * 60 * 60) / (1000 * 60);
                        ss = days % (1000 * 60 * 60 * 24) % (1000 * 60 * 60) % (1000 * 60) / 1000;
                        cometime = System.DateTime.Now;
                        cometime = cometime.ToLocalTime();
                        cometime = cometime.AddDays(-dd);
                        cometime = cometime.AddHours(-hh);
                        cometime = cometime.AddMinutes(-mm);
                        cometime = cometime.AddSeconds(-ss);
                        faulttime[1] = cometime.ToString("yyyy-MM-dd HH:mm:ss");
                        // Duration = (go day − come day) × 86,400,000 + go ms − come ms, expressed
                        // in minutes with at most two decimals. For example, come day 9 with ms
                        // 1,000,000 and go day 9 with ms 1,120,000 give "2".
                        days = (Convert.ToInt64(gotimeday) - Convert.ToInt64(cometimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(gotimems) - Convert.ToInt64(comtimems);
                        faulttime[2] = (Convert.ToDouble(days) / 60000).ToString("0.##");
                    }
                    catch (Exception ex)
                    {
                        MethodLibrary.WriteLog(LogPath, ex.ToString() + "FaultTime");
                    }
                    return faulttime;
                }
                /// <summary>
                /// 固定参数
                /// </summary>
                public static void FixParameters(SimotionThreadStruct[] FixParData)
                {
                    // Reads one batch per connected group and axis: CU 18, CU 9976, then the 22
                    // axis parameters in FixParId order. Results 2 and 3 are therefore 296 and
                    // 297, and results 4 onward are 251 through 210.
                    List<NodeId> FixParIds = new List<NodeId>();
                    EventPublish.DataToProtocolStruct FixParCU = new EventPublish.DataToProtocolStruct();
                    ArrayList FixParArr = new ArrayList();
                    FixParCU.SQLname = InverterEdgeV32.Program.SQLname;
                    FixParCU.SQLTableName = SQLInverterParameter;
                    string[] FixParId = new string[] { "296", "297", "251", "252", "650", "651", "39", "207", "67", "305", "333"
                        ,"1084","1087","1530","1531","1538","1539","2002","2003","115","1800","210"};//搜集固定参数
                    try
                    {
                        DataTable HistoryInfo = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLInverterParameter);
                        for (int i = 0; i < FixParData.Count(); i++)
                        {
                            // A disconnected group is only logged and skipped.
                            if (FixParData[i].opcUaClient.Connected)
                            {
                                for (int j = 0; j < FixParData[i].VectorName.Count(); j++)
                                {
                                    List<DataValue> FixParList = new List<DataValue>();
                                    FixParArr.Add(FixParData[i].DeviceName);
                                    FixParArr.Add(FixParData[i].VectorName[j]);
                                    FixParArr.Add(DateTime.Now.ToString("yyyy/MM/dd"));
                                    FixParIds.Add(new NodeId("ns=2;s=" + FixParData[i].UAaddress + FixParData[i].CUName + ".Params.18"));
                                    FixParIds.Add(new NodeId("ns=2;s=" + FixParData[i].UAaddress + FixParData[i].CUName + ".Params.9976"));
                                    for (int k = 0; k < FixParId.Length; k++)
                                    {
                                        FixParIds.Add(new NodeId("ns=2;s=" + FixParData[i].UAaddress + FixParData[i].VectorName[j] + ".Params." + FixParId[k]));
                                    }
                                    FixParList = FixParData[i].opcUaClient.ReadNodes(FixParIds.ToArray());
                                    if(FixParList.Count > 0)
                                    {
                                        // Row layout: device, axis, date, results 2, 3 and 0 as
                                        // raw strings, results 4 to the end with at most two
                                        // decimals, then the CU 9976 value last. A non-numeric
                                        // value throws into the outer catch and stops the pass for
                                        // all remaining groups.
                                        FixParArr.Add(FixParList[2].ToString());
                                        FixParArr.Add(FixParList[3].ToString());
                                        FixParArr.Add(FixParList[0].ToString());
                                        for (int h = 4; h < FixParList.Count; h++)
                                        {
                                            FixParArr.Add((Convert.ToSingle(FixParList[h].ToString())).ToString("0.##"));
                                        }
                                        FixParArr.Add((Convert.ToSingle(FixParList[1].ToString())).ToString("0.##"));
                                        bool DataBase = false;
                                        // Every stored row with the same device and axis triggers
                                        // an update publish. Only when no row matches is this row
                                        // inserted with Update false.
                                        for (int c = 0; c < HistoryInfo.Rows.Count; c++)
                                        {
                                            if (HistoryInfo.Rows[c][1].ToString() == FixParData[i].DeviceName && HistoryInfo.Rows[c][2].ToString() == FixParData[i].VectorName[j])
                                            {
                                                FixParCU.DatatoMySQL = FixParArr;
                                                FixParCU.Update = true;
                                                FixParCU.DeviceName = FixParData[i].DeviceName;
                                                FixParCU.InverterName = FixParData[i].VectorName[j];
                                                EventPublish.DataToProtocols(FixParCU);
                                                DataBase = true;
                                            }
                                        }
                                        if (!DataBase)
                                        {
                                            FixParCU.DatatoMySQL = FixParArr;
                                            FixParCU.Update = false;
                                            EventPublish.DataToProtocols(FixParCU);
                                        }
                                        // FixParArr and the id list are reused across axes, so
                                        // they are emptied here after publishing.
                                        FixParArr.Clear();
                                        FixParIds = new List<NodeId>();
                                    }
                                    else
                                    {
                                        MethodLibrary.WriteLog(LogPath, "固定参数读取不到数据。");
                                    }
                                }
                            }
                            else
                            {
                                MethodLibrary.WriteLog(LogPath, "固定参数OPC连接有问题" + FixParData[i].IPAddress);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MethodLibrary.WriteLog(LogPath, "固定参数有误OPCUA" + ex);
                    }
                }
                /// <summary>
                /// Writes a trace configuration for one drive object to the CU, then returns
                /// whether 4705 reads "2" one second after the start write. The order is 4700 = 0,
                /// eight channel specs to 4730 to 4737, the fixed settings, the spec for 4711, then
                /// 4700 = 1; all settings go between the two writes of 4700.
                /// </summary>
                public static bool Trace1ActiveOPC(OpcUaClient cu, string UAAddress, string CUname, int InverterNO)
                {
                    bool TraceStatus;
                    string[][] TraceParamters = new string[][]
                    {
                        //Trace 1
                        new string[] {"62","63","70","79","68","2131","75","77"},
                    };
                    string[] TraceS120Address = new string[]
                    {
                        //Trace 1
                        "4710","4715","4716","4720","4721",
                        "4722","4723"
                    };
                    string[] TraceS120Data = new string[]
                    {
                        //Trace 1
                        "8","8","8","4","4096","-2048","4"};

                    #region 收集数据，配置参数
                    string[] UAIdentifierList = new string[1];
                    object[] parametres = new object[1];
                    UAIdentifierList[0] ="ns=2;s="+UAAddress+CUname+".Params.4700";
                    parametres[0] = 0u;
                    cu.WriteNodes(UAIdentifierList, parametres);
                    string[] WriteValueAddress = new string[8];
                    object[] WriteValue = new object[8];
                    // Each spec is the channel's number in binary, then InverterNO as six binary
                    // digits, then ten zero bits, parsed back as an integer. For example, 62 with
                    // object 3 gives 62 × 65536 + 3 × 1024 = 4066304. PadLeft only pads, so an
                    // object number above 63 makes the middle part longer and shifts the whole
                    // value left.
                    for (int i = 0; i < 8; i++)
                    {
                        WriteValueAddress[i] = "ns=2;s="+UAAddress+CUname+".Params." + (4730 + i).ToString();
                        string InverterObjProject = Convert.ToString(Convert.ToInt32(TraceParamters[0][i]), 2);//使用项目
                        string InverterObjTab = Convert.ToString(InverterNO, 2).PadLeft(6, '0');//对象表示
                        string InverterTrace = Convert.ToString(0, 2).PadLeft(10, '0');//空出来
                        WriteValue[i] = Convert.ToInt32(InverterObjProject + InverterObjTab + InverterTrace, 2).ToString();
                    }
                    cu.WriteNodes(WriteValueAddress, WriteValue);
                    string[] DataAddress = new string[TraceS120Address.Length];
                    object[] DataWrite = new object[TraceS120Address.Length];
                    // TraceS120Address[i] receives TraceS120Data[i], so both arrays must keep the
                    // same length and order.
                    for (int i = 0; i < TraceS120Address.Length; i++)
                    {
                        DataAddress[i] = "ns=2;s="+UAAddress+CUname+".Params." + TraceS120Address[i];
                        DataWrite[i] = TraceS120Data[i];
                    }
                    cu.WriteNodes(DataAddress, DataWrite);
                    string[] WriteValueAddress1 = new string[1];
                    object[] WriteValue1 = new object[1];
                    // Uses the same packing with 2139 and the low bits 3: object 3 gives 2139 ×
                    // 65536 + 3 × 1024 + 3 = 140184579.
                    string InverterObjProject1 = Convert.ToString(Convert.ToInt32("2139"), 2);//使用项目
                    string InverterObjTab1 = Convert.ToString(InverterNO, 2).PadLeft(6, '0');//对象表示
                    string InverterTrace1 = Convert.ToString(3, 2).PadLeft(10, '0');//空出来
                    WriteValueAddress1[0] = "ns=2;s="+UAAddress+CUname+".Params.4711";
                    WriteValue1[0] = Convert.ToInt32(InverterObjProject1 + InverterObjTab1 + InverterTrace1, 2).ToString();
                    cu.WriteNodes(WriteValueAddress1, WriteValue1);
                    string[] WriteValueAddress2 = new string[1];
                    object[] WriteValue2 = new object[1];
                    WriteValueAddress2[0] ="ns=2;s="+UAAddress+CUname+".Params.4700";
                    WriteValue2[0] = 1u;
                    cu.WriteNodes(WriteValueAddress2, WriteValue2);
                    #endregion
                    MethodLibrary.Delayms(1000);
                    #region 检查数据
                    List<NodeId> UAIdentifierList1 = new List<NodeId>();

                    UAIdentifierList1.Add(new NodeId("ns=2;s=" + UAAddress + CUname + ".Params.4705"));

                    // Returns true only when 4705 reads "2" after the one-second wait; the polling
                    // thread rechecks 4705 itself afterwards.
                    List<DataValue> TraceData = cu.ReadNodes(UAIdentifierList1.ToArray());
                    if (TraceData[0].ToString() == "2")
                    {
                        TraceStatus = true;//CU
                    }
                    else
                    {
                        TraceStatus = false;
                    }
                    #endregion
                    return TraceStatus;
                }
                /// <summary>
                /// 读取S120 trace 1数据
                /// </summary>
                public static void ReadTraceData(OpcUaClient cu,string UAAddress,string CUname,string DeviceName,string InverterName,string InverterType)
                {
                    // Reads 8 channels × 1024 samples (4740[j] to 4747[j]) as one batch of 8192
                    // ids, so result j + 1024 × i is sample j of channel i.
                    List<NodeId> UAIdentifierList = new List<NodeId>();
                    ArrayList S120TraceData = new ArrayList();
                    List<string> S120TraceRecord = new List<string>();
                    string[][] S120TraceP = new string[8][];//8是最大8通道数
                    int max = 1024;
                    for (int i = 0; i < 8; i++)
                    {
                        for (int j = 0; j < max; j++)
                        {
                            UAIdentifierList.Add(new NodeId("ns=2;s="+UAAddress+CUname+".Params." + (4740 + i).ToString() + "[" + j + "]"));
                        }
                    }
                    List<DataValue> S120TraceDatalist = cu.ReadNodes(UAIdentifierList.ToArray());//CU错误
                    for (int i = 0; i < 8; i++)
                    {
                        S120TraceP[i] = new string[max];
                        for (int j = 0; j < max; j++)
                        {
                            S120TraceP[i][j] = S120TraceDatalist[j + max * i].ToString();
                        }
                    }
                    // Each sample becomes one comma-joined line: device, object name, date, time,
                    // then the eight channel values. A null value is skipped and logged, which
                    // shortens that line.
                    for (int j = 0; j < max; j++)
                    {
                        S120TraceData.Add(DeviceName);
                        S120TraceData.Add(InverterName);
                        S120TraceData.Add(DateTime.Now.ToString("yyyy/MM/dd"));
                        S120TraceData.Add(string.Format("{0:HH:mm:ss}", DateTime.Now) + " " + DateTime.Now.Millisecond.ToString() + "ms");
                        for (int i = 0; i < 8; i++)
                        {
                            if (S120TraceP[i][j] != null)//tracebuffer未刷新或取值错误，+跳过
                            {
                                S120TraceData.Add(S120TraceP[i][j]);
                            }
                            else
                            {
                                MethodLibrary.WriteLog(LogPath, "读取trace错误，" + j.ToString());
                            }
                        }
                        S120TraceRecord.Add(String.Join(",", (String[])S120TraceData.ToArray(typeof(string))));
                        S120TraceData.Clear();
                    }
                    string S120TraceSubbase = DateTime.Now.ToString("yyyy_MM_dd").Substring(0, 7);
                    // Axes go to the inverter trace table and every other type to the rectifier
                    // trace table, both with the yyyy_MM suffix, written in one BatchSQL call.
                    if (InverterType == "S120MM")
                    {
                        MySQL.BatchSQL(InverterEdgeV32.Program.SQLname, SQLinverterFaultSheetName + S120TraceSubbase, S120TraceRecord);
                    }
                    else
                    {
                        MySQL.BatchSQL(InverterEdgeV32.Program.SQLname, SQLInfeedFaultSheetName + S120TraceSubbase, S120TraceRecord);
                    }
                }
                /// <summary>
                /// 授权检测
                /// </summary>
                /// <param name="KeyInfo"></param>
                /// <returns></returns>
                private static bool CheckLicenceFromMySQL(SimotionThreadStruct[] KeyInfo)
                {
                    // Repeats until status is true, with no pause between attempts. Each attempt
                    // rereads both license tables, and most paths write the isvalidate field.
                    bool status = false;
                    int checkCount = 0;
                    string SourceCode;
                    string SQLnumber;
                    int snlife;

                    string licenseKey = @"licensekey";
                    string licenseKeyculiFeDay = @"licensekeyculifeday";

                    #region 天数读写判定是否可用
                    ArrayList Writedata = new ArrayList();

                    string sday = "";
                    string sqlday = "";
                    string CUoperatetime;
                    int i1 = 0;
                    while (!status)
                    {
                        try
                        {
                            i1 = i1 + 1;
                            if (i1 < 2) MethodLibrary.WriteLog(LogPath, "开始读取授权");
                            DataTable GetLicense = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, licenseKey);
                            DataTable GetLicensedaysql = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, licenseKeyculiFeDay);
                            if (GetLicense.Rows.Count != 0)
                            {
                                // The key in row 0, column 1 goes through enc.DesDecrypt, and the
                                // result is read by position. Characters 0 to 3 hold a prefix
                                // whose last character is stored as CUnumber; 4 to 9 hold a
                                // two-digit year, month and day, with "20" prefixed. Characters 10
                                // to 12 hold the trial length, and 13 onward the number compared
                                // with the device serial.
                                string SourceKey = GetLicense.Rows[0][1].ToString();//标签位置1，值位置1，响应的列名
                                SourceCode = enc.DesDecrypt(SourceKey);
                                int SourceCodeLength = SourceCode.Length;
                                SQLnumber = SourceCode.ToString().Substring(13, SourceCodeLength - 13);//实际SAP号码位置
                                int TrialPeriod;
                                TrialPeriod = Convert.ToInt32(SourceCode.ToString().Substring(10, 3));//临时授权天数
                                string time;
                                time = "20" + SourceCode.ToString().Substring(4, 2) + "-" + SourceCode.ToString().Substring(6, 2) + "-" + SourceCode.ToString().Substring(8, 2);
                                //CPU LOC读取
                                string keysn = SourceCode.ToString().Substring(0, 4);
                                string id = keysn.Substring(keysn.Length - 1, 1);
                                MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "CUnumber", "1", id);
                                DateTime shijian = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                                // day is the number of whole days from today to that date; a date
                                // 30 days ahead gives 30.
                                TimeSpan A1 = Convert.ToDateTime(time).Subtract(shijian);
                                int day = Convert.ToInt32(A1.TotalDays);
                                sqlday = DateTime.Now.ToString("yyyy-MM-dd");
                                MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "lifedays", "1", day.ToString());
                                if (i1 < 2) MethodLibrary.WriteLog(LogPath, "更新授权天数");
                                if (day > 0)
                                {
                                    for (int i = 0; i < KeyInfo.Count(); i++)
                                    {
                                        if (i1 < 2) MethodLibrary.WriteLog(LogPath, "查看SN," + i.ToString());
                                        // Uses SNnumber as the serial, or, when it is empty, the
                                        // tail of r7843SNnumber with the same length as the key
                                        // number; a 6-character key number compares the last 6
                                        // characters.
                                        string snumber = "";
                                        if(KeyInfo[i].SNnumber != "")
                                        {
                                            snumber = KeyInfo[i].SNnumber;
                                        }
                                        else
                                        {
                                            snumber = KeyInfo[i].r7843SNnumber;
                                            snumber = snumber.Substring(snumber.Length - SQLnumber.Length);
                                        }
                                        if (i1 < 2) MethodLibrary.WriteLog(LogPath, "SN:" + snumber + "," + i.ToString() + "," + SQLnumber);
                                        CUoperatetime = KeyInfo[i].CUOperateTime;
                                        if (snumber == SQLnumber)
                                        {
                                            MethodLibrary.WriteLog(LogPath, "SN正常");
                                            // More than 360 days left sets status and writes
                                            // lifedays 999 and isvalidate 1 without consulting the
                                            // day table.
                                            if (day > 360) { status = true; MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "lifedays", "1", "999"); MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "1"); }
                                            else
                                            {
                                                // With a stored day row: if the stored date is later
                                                // than today, the method logs a clock warning, sets
                                                // isvalidate 0 and leaves the loop. Otherwise the
                                                // license passes when CUOperateTime minus column 2
                                                // is below the trial length, e.g. 1050 − 1000 = 50
                                                // against 60. When neither break is taken, the
                                                // method logs, writes today as the stored day and
                                                // sets isvalidate 1 without setting status.
                                                if (GetLicensedaysql.Rows.Count > 0)
                                                {
                                                    snlife = Convert.ToInt32(GetLicensedaysql.Rows[0][2]);
                                                    sday = GetLicensedaysql.Rows[0][3].ToString();
                                                    DateTime layDateTime;
                                                    if (DateTime.TryParse(sday, out layDateTime))
                                                    {
                                                        TimeSpan AA12 = shijian.Subtract(Convert.ToDateTime(sday));
                                                        if (Convert.ToInt32(AA12.TotalDays) < 0)
                                                        {
                                                            status = false;
                                                            MethodLibrary.WriteLog(LogPath, "系统时间不正确");
                                                            MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "0");
                                                            checkCount = 0;
                                                            break;
                                                        }
                                                        else { if (Convert.ToInt32(CUoperatetime) - snlife < TrialPeriod) {
                                                                status = true;
                                                                MethodLibrary.WriteLog(LogPath, "授权正确");
                                                                checkCount = 0;
                                                                MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKeyculiFeDay, "day", "1", sqlday);
                                                                MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "1");
                                                                break;
                                                            }
                                                        }
                                                       
                                                    }
                                                    MethodLibrary.WriteLog(LogPath, "时间格式错误，"+ snlife.ToString()+","+sday);
                                                    string strDateTime = DateTime.Now.ToString("yyyy-MM-dd");
                                                    MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKeyculiFeDay, "day", "1", strDateTime);
                                                    MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "1");
                                                }
                                                else
                                                {
                                                    // Without a day row, one is inserted with the
                                                    // current CUOperateTime and today's date, and the
                                                    // license passes; the parse check succeeds because
                                                    // sqlday was just formatted.
                                                    Writedata.Add("CUlifedays");
                                                    Writedata.Add(CUoperatetime);
                                                    Writedata.Add(sqlday);
                                                    DateTime layDateTime;
                                                    if (DateTime.TryParse(sqlday, out layDateTime))
                                                    {
                                                        MySQL.WriteInverterDataToMysql(InverterEdgeV32.Program.SQLname, licenseKeyculiFeDay, Writedata);
                                                        status = true;
                                                        MethodLibrary.WriteLog(LogPath, "授权正确");
                                                        MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "1");
                                                        checkCount = 0;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (i1 < 2) MethodLibrary.WriteLog(LogPath, "SN不正常，" +snumber+ "," + i.ToString() + "," + SQLnumber);
                                        }
                                    }
                                }
                                // A date of today or earlier clears isvalidate and keeps status
                                // false, so the loop tries again.
                                if (day <= 0)
                                {
                                    if (checkCount > 5) MethodLibrary.WriteLog(LogPath, "授权到期，请重新购买授权");
                                    MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "0");
                                    status = false;
                                }
                            }
                            else
                            {
                                if (checkCount > 5) MethodLibrary.WriteLog(LogPath, "没有license，请检查数据库");
                                MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "0");
                            }
                        }
                        catch(Exception ex)
                        {
                            // Any exception, such as a short key text or a non-numeric operating
                            // time, clears isvalidate, and the loop retries.
                            MethodLibrary.WriteLog(LogPath, ex+"无法通过key验证，程序无法执行,获取key程序报错"+sqlday);
                            MySQL.UpdateLifeDays(InverterEdgeV32.Program.SQLname, licenseKey, "isvalidate", "1", "0");
                        }
                    }
                    i1 = 0;
                    #endregion
                    return status;
                }
            }
        }
        }
