/*
 * Polls the drives listed in a DataTable through one PNUSS object per drive and publishes their
 * data with EventPublish.DataToProtocols. Each published row names a database, a table and whether
 * to insert or update. USSMain runs a fixed sequence: build the drive list, record faults, record
 * asset data, record fixed parameters, then split the drives into groups and start one endless
 * polling thread per group. Each polling thread rescales percentage-coded values when a drive's
 * P505 reply is "2" and re-runs fault recording when a drive's fault status drops back to "0".
 * Every 1001 passes a thread checks a configuration flag and restarts the whole program when it
 * reads "1".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using static InverterEdgeV32netcore.InverterEdgeV32;
using Opc.Ua;
using static InverterEdgeV32netcore.InverterEdgeV32.Program;
using System.Diagnostics;
using System.Security.Cryptography;

namespace InverterEdgeV32netcore
{
    class USS
    {
        /// <summary>
        /// Shared by all polling threads. Each thread calls Set once its monitors are wired and
        /// calls WaitOne before every pass. Nothing here resets the event, so once any thread has
        /// started, WaitOne never blocks.
        /// </summary>
        private static ManualResetEvent enventUSS = new ManualResetEvent(false);
        public static void USSMain(DataTable dtuss)
        {
            //初始化日志路径逻辑
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                // On Linux the log paths and the MySQL host are fixed values. On other platforms
                // only LogPath changes, to a folder under the application base directory, and the
                // MySQL host keeps its value.
                LogPath = "/mnt/InverterEdge/20_log";//日志路径
                MethodLibrary.MethodLibLogpath = "/mnt/InverterEdge/20_log";
                MySQL.SQLhost = "datamysql";
            }
            else
            {
                LogPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\20_log";//日志路径
            }
            // One try covers the whole startup. FaultRecord, Asset and FixParameters catch their
            // own errors. An exception from Intialization or from the grouping and thread start
            // escapes to here, skips every later stage, and no polling thread starts.
            try
            {
                USSClientStruct[] test = Intialization(dtuss);
                FaultRecord(test);
                Asset(test);
                FixParameters(test);
                // The number of non-null lists from ReorganizeArrayByUSS sets how many polling
                // threads run.
                USSThread(ReorganizeArrayByUSS(test));
            }
            catch (Exception ex)
            {

                MethodLibrary.WriteLog(MySQL.Logpath, "USS主程序出错" + ex);
            }


        }

        //USS客户端初始化
        public static USSClientStruct[] Intialization(DataTable dtuss)
        {
            // Columns read from each row: 0 DeviceName, 1 InverterType, 2 an address written as
            // host:port, 3 CUName, 5 InverterName. Column 4 is never read.
            USSClientStruct[] test = new USSClientStruct[dtuss.Rows.Count];
            for (int i = 0; i < dtuss.Rows.Count; i++)
            {
                test[i] = new USSClientStruct();
                // Only the text before the first ':' and between the first and second ':' is used.
                // An address without ':' makes splitResult[1] throw, which stops the whole startup
                // in USSMain.
                string[] splitResult = dtuss.Rows[i][2].ToString().Split(':');
                test[i].HostPort = splitResult[1];
                test[i].HostIP = splitResult[0];
                test[i].InverterType = dtuss.Rows[i][1].ToString();
                test[i].DeviceName = dtuss.Rows[i][0].ToString();
                test[i].InverterName = dtuss.Rows[i][5].ToString();
                test[i].CUName = dtuss.Rows[i][3].ToString();
                // Each drive gets its own PNUSS built from its type, IP and port strings, even
                // when several drives share an IP.
                test[i].USSpro = new PNUSS(dtuss.Rows[i][1].ToString(), splitResult[0], splitResult[1]);
            }
            return test;
        }
        /// <summary>
        /// Splits the drives into lists, one per polling thread. With 10 drives or fewer, each
        /// drive gets a list of its own. With more, drives are grouped by HostIP, so drives sharing
        /// an IP always end up in the same list. The groups are then packed into slots, and a slot
        /// keeps taking whole groups until at least 10 drives have been placed since the last move
        /// to a new slot.
        /// </summary>
        private static List<USSClientStruct>[] ReorganizeArrayByUSS(USSClientStruct[] test)
        {
            // 根据USS地址分组
            Dictionary<string, List<USSClientStruct>> ipAndUssdataStruct = new Dictionary<string, List<USSClientStruct>>();

            foreach (var data in test)
            {
                if (ipAndUssdataStruct.ContainsKey(data.HostIP))
                {
                    ipAndUssdataStruct[data.HostIP].Add(data);
                }
                else
                {
                    ipAndUssdataStruct[data.HostIP] = new List<USSClientStruct> { data };
                }
            }
            // The groups are re-inserted with the largest first, so packing starts with the
            // biggest IP group.
            ipAndUssdataStruct = ipAndUssdataStruct.OrderByDescending(kv => kv.Value.Count).ToDictionary(kv => kv.Key, kv => kv.Value);

            // Rearrange the array by USS
            List<USSClientStruct>[] test2;
            // The threshold counts drives, not distinct IPs. Eleven drives on one IP still go
            // through the grouping branch and end up in a single list.
            if (test.Length > 10)
            {
                // 初始化变频分组的 List<USSClientStruct> 数组
                test2 = new List<USSClientStruct>[10];
                // Index of the slot currently being filled.
                int currentLevel = 0;  // 当前任务轮次
                // Drives placed in the current slot since the last move, always reduced below 10
                // at the end of each step.
                int currentWorkerIndex = 0;  // 当前Worker索引

                // 遍历所有USS地址
                foreach (var kvPair in ipAndUssdataStruct)
                {
                    int inverterCount = kvPair.Value.Count;  // 当前USS地址对应的变频器数量

                    {
                        // currentLevel grows by at most one per group. Whenever it reaches the end
                        // of the array, 10 more slots are added, and Array.Copy carries over the
                        // lists already placed.
                        if (currentLevel >= test2.Length)
                        {
                            // 扩展 test2 的长度
                            var newTest2 = new List<USSClientStruct>[test2.Length + 10];
                            Array.Copy(test2, newTest2, test2.Length);
                            test2 = newTest2;
                        }

                        // currentWorkerIndex is below 10 whenever this line runs, so its division
                        // adds 0. The growth step keeps currentLevel below the array length, so
                        // workerIndex is always equal to currentLevel.
                        int workerIndex = (currentLevel + currentWorkerIndex / 10) % test2.Length;  // 计算Worker索引
                        if (test2[workerIndex] == null)
                        {
                            // The first group placed in a slot is stored as that group's own list,
                            // and later groups are appended into that same list.
                            test2[workerIndex] = kvPair.Value;
                        }
                        else
                        {
                            test2[workerIndex].AddRange(kvPair.Value);  // 添加到Worker
                        }

                        // Example with groups of 12, 5, 4 and 3 drives. The 12 go to slot 0 and
                        // the count 12 moves packing on to slot 1 with count 2. The 5 join slot 1
                        // (count 7). The 4 join slot 1 (count 11), which moves on to slot 2 with
                        // count 1. The 3 go to slot 2. Slots 3 to 9 stay null, and USSThread skips
                        // them.
                        currentWorkerIndex += inverterCount;  // 更新当前Worker索引

                        // 检查是否需要移至下一个任务轮次
                        if (currentWorkerIndex >= 10)
                        {
                            currentLevel++;
                            currentWorkerIndex %= 10;
                        }
                    }
                }
            }
            else
            {
                // One single-drive list per drive, in table order, with no grouping by IP.
                test2 = new List<USSClientStruct>[test.Length];
                for (int i = 0; i < test.Length; i++)
                {
                    test2[i] = new List<USSClientStruct> { test[i] };
                }
            }
            return test2;
        }



        /// <summary>
        /// Builds one asset row per drive and hands it to AssetRecod. The row starts with
        /// DeviceName, InverterName, the date as yyyy/MM/dd, HostIP, CUName, "--" and InverterType,
        /// followed by the fields from AssetData. The try is the loop body, so errors are handled
        /// per drive.
        /// </summary>
        private static void Asset(USSClientStruct[] asset)
        {


            ArrayList assetdata = new ArrayList();
            DateTime localTime;
            DateTime aa = DateTime.Now;
            localTime = aa.ToLocalTime();//记录日志使用本地时间替换UTC时间   
            // Computed once before the loop, so every drive in the run gets the same date.
            string time = localTime.ToString("yyyy_MM_dd");//获取客户端时间，用于变为日期
            // AssetRecod logs its own errors; a failure in AssetInfo or AssetData is logged and
            // the remaining drives go on.
            for (int i = 0; i < asset.Count(); i++)
            try
            {
                {
                    // The raw AssetInfo reply is only decoded inside AssetData, and only for the
                    // three types it recognises.
                    string[] assetvalue = asset[i].USSpro.AssetInfo(asset[i].InverterType);
                    assetdata.Add(asset[i].DeviceName);
                    assetdata.Add(asset[i].InverterName);
                    assetdata.Add(time.Replace("_", "/"));
                    assetdata.Add(asset[i].HostIP);
                    assetdata.Add(asset[i].CUName);
                    assetdata.Add("--");
                    assetdata.Add(asset[i].InverterType);
                    assetdata.AddRange(AssetData(assetvalue, asset[i].InverterType));
                    AssetRecod(assetdata);
                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "资产处理有误" + ex.Message);
            }
            finally
            {
                // Clearing in finally empties the shared list after each drive, whether or not it
                // succeeded, so the next drive's row starts from nothing.
                assetdata.Clear();
            }
        }
        /// <summary>
        /// Maps a raw asset reply into stored fields for G120, V90 and V20. Any other type returns
        /// an empty list, so the row keeps only its seven header fields. Entries 0–1 go to
        /// OrderNumber, 2–9 to MotorData and 10–16 to AessetType, so the reply needs at least 17
        /// entries or Array.Copy throws.
        /// </summary>
        static ArrayList AssetData(string[] assetvalue, string vectortype)
        {
            ArrayList result = new ArrayList();
            if (vectortype == "G120" || vectortype == "V90" || vectortype == "V20")
            {
                string[] OrderNumberValue = new string[2];
                Array.Copy(assetvalue, 0, OrderNumberValue, 0, 2);
                string[] GOrderNumber = OrderNumber(OrderNumberValue);//订货号589
                string[] Aessetvalue = new string[7];
                Array.Copy(assetvalue, 10, Aessetvalue, 0, 7);
                string[] Type = AessetType(Aessetvalue);//功率628
                string[] Electirc = new string[8];
                Array.Copy(assetvalue, 2, Electirc, 0, 8);
                string[] Motordata = MotorData(Electirc);//634
                // Output order: the first three AessetType results, "1", the order-number fields,
                // "-", the motor fields, then "0".
                result.AddRange(Type.Take(3).ToList());
                result.Add("1");
                result.AddRange(GOrderNumber);
                result.Add("-");
                result.AddRange(Motordata);
                result.Add("0");
            }

            return result;
        }

        /// <summary>
        /// Stores one drive's asset row. It first deletes from the asset table the names returned
        /// by Assetisrepeat. It then updates the row whose device and drive names equal
        /// assetdata[0] and assetdata[1], or inserts a new row when none match. The configuration
        /// and asset tables are read again on every call, so Asset repeats these reads once per
        /// drive.
        /// </summary>
        public static void AssetRecod(ArrayList assetdata)
        {
            EventPublish.DataToProtocolStruct TemporaryParameters = new EventPublish.DataToProtocolStruct();
            DataTable dtIngFlage;
            dtIngFlage = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);//得到配置表
            List<string> devicenameList = new List<string>();
            List<string> byDeviceNameList = new List<string>();

            try
            {

                // Column 0 of each configuration row gives a device name, and columns 3 to 10 give
                // up to eight drive names. byDeviceNameList accumulates drive names across all
                // rows.
                for (int i = 0; i < dtIngFlage.Rows.Count; i++)
                {
                    devicenameList.Add(dtIngFlage.Rows[i][0].ToString());
                    for (int j = 0; j < 8; j++)
                    {
                        byDeviceNameList.Add(dtIngFlage.Rows[i][j + 3].ToString());
                    }
                    //去除为空的值
                    int aa = 0;
                    // aa counts removals. The bound grows by aa while the list shrinks, so i3 - aa
                    // visits each remaining slot once. For [x, "", y]: i3 0 keeps x; i3 1 removes
                    // "" and aa becomes 1; i3 2 checks index 1 and keeps y.
                    for (int i3 = 0; i3 < byDeviceNameList.Count + aa; i3++)
                    {
                        if (byDeviceNameList[i3 - aa] == "" || byDeviceNameList[i3 - aa] == null)
                        {
                            byDeviceNameList.RemoveAt(i3 - aa);
                            aa = aa + 1;
                        }
                    }
                }


                DataTable dt;
                // Column 1 of the asset table is compared with device names and column 2 with
                // drive names. Only the device names are deduplicated.
                dt = MySQL.ReadDataFromSQL(SQLname, SQLAsset);
                List<string> asset1 = new List<string>();//储存数据
                List<string> assetname = new List<string>(); ;//储存数据
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        asset1.Add(dt.Rows[i][1].ToString());
                        assetname.Add(dt.Rows[i][2].ToString());
                    }
                    asset1 = asset1.Distinct().ToList();
                }
                // Every name returned by Assetisrepeat is deleted with DelSQLFiledvalue. Device
                // names are matched on 设备名称 and drive names on 变频器名称.
                List<string> assetrepeat = Assetisrepeat(devicenameList, asset1);
                List<string> assetrepeat2 = Assetisrepeat(byDeviceNameList, assetname);
                if (assetrepeat.Count > 0)
                {
                    for (int file = 0; file < assetrepeat.Count; file++)
                    {
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "设备名称", assetrepeat[file], "功率单元类型");
                    }
                }
                if (assetrepeat2.Count > 0)
                {
                    for (int file = 0; file < assetrepeat2.Count; file++)
                    {
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "变频器名称", assetrepeat2[file], "功率单元类型");
                    }
                }

                // dt was read before the deletions above, so this match runs against that earlier
                // snapshot. Each matching row sends one update carrying the names as keys. With no
                // match, a single insert is sent without names.
                bool flag1 = false;
                for (int f = 0; f < dt.Rows.Count; f++)
                {
                    if (dt.Rows[f][1].ToString() == assetdata[0].ToString() && dt.Rows[f][2].ToString() == assetdata[1].ToString())
                    {
                        TemporaryParameters.SQLname = SQLname;
                        TemporaryParameters.SQLTableName = SQLAsset;
                        TemporaryParameters.DatatoMySQL = assetdata;
                        TemporaryParameters.Update = true;
                        TemporaryParameters.DeviceName = assetdata[0].ToString();
                        TemporaryParameters.InverterName = assetdata[1].ToString();
                        EventPublish.DataToProtocols(TemporaryParameters);
                        flag1 = true;
                    }
                }
                if (!flag1)
                {
                    TemporaryParameters.SQLname = SQLname;
                    TemporaryParameters.SQLTableName = SQLAsset;
                    TemporaryParameters.DatatoMySQL = assetdata;
                    TemporaryParameters.Update = false;
                    EventPublish.DataToProtocols(TemporaryParameters);
                }
            }
            catch (Exception ex)
            {

                MethodLibrary.WriteLog(MySQL.Logpath, "资产信息出错" + ex);
            }



        }

        /// <summary>
        /// Only G120 drives are handled; other types are skipped. For each one it builds
        /// DeviceName, InverterName and the date, adds the FixedParameter and ParameterP500
        /// replies, and passes the whole list to FixRecod. The list is cleared in finally after
        /// every drive.
        /// </summary>
        static void FixParameters(USSClientStruct[] fix)
        {
            ArrayList fixdata = new ArrayList();
            DateTime localTime;
            DateTime aa = DateTime.Now;
            localTime = aa.ToLocalTime();//记录日志使用本地时间替换UTC时间   
            string time = localTime.ToString("yyyy_MM_dd");//获取客户端时间，用于变为日期
            string[] fix1 = new string[0];
            string[] fix2 = new string[0];
            // One try per drive: a drive that fails is logged and the remaining drives go on.
            for (int i = 0; i < fix.Count(); i++)
            try
            {
                {
                    if (fix[i].InverterType == "G120")
                    {

                        fixdata.Add(fix[i].DeviceName);
                        fixdata.Add(fix[i].InverterName);
                        fixdata.Add(time.Replace("_", "/"));
                        fix1 = fix[i].USSpro.FixedParameter(fix[i].InverterType);
                        fix2 = fix[i].USSpro.ParameterP500(fix[i].InverterType);
                        fixdata.AddRange(fix1);
                        fixdata.AddRange(fix2);
                        FixRecod(fixdata);
                    }
                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "写入固定参数有误" + ex.Message);
            }
            finally
            {
                fixdata.Clear();
            }
        }

        /// <summary>
        /// Splits the combined list into the stored row and the P500 reply. It rescales the stored
        /// row when the reply marks percent values and inserts the literal "500" three places from
        /// the end. It then updates the matching row of the parameter table, or inserts a new one.
        /// </summary>
        public static void FixRecod(ArrayList fixdata)
        {
            // The first 26 entries (3 header values plus 23 from FixedParameter) form the stored
            // row, copied so that scaling it leaves the P500 read (the rest) readable.
            ArrayList Recordsheet = new ArrayList(fixdata.GetRange(0, 26));
            ArrayList Parameterchange = fixdata.GetRange(26, fixdata.Count - 26);
            EventPublish.DataToProtocolStruct TemporaryParameters = new EventPublish.DataToProtocolStruct();

            try
            {
                DataTable dt;
                dt = MySQL.ReadDataFromSQL(SQLname, SQLInverterParameter);
                TemporaryParameters.SQLname = SQLname;
                TemporaryParameters.SQLTableName = SQLInverterParameter;
                TemporaryParameters.DeviceName = fixdata[0].ToString();
                TemporaryParameters.InverterName = fixdata[1].ToString();
                // When p505 is "2" (percent), each listed field is multiplied by its reference
                // (p2000 … p2004 at 1 … 5) and divided by 100; 40 with 80 gives "32.00".
                if (Parameterchange[0].ToString() == "2")
                {
                    Recordsheet[12] = (Convert.ToSingle(Recordsheet[12]) * Convert.ToSingle(Parameterchange[3]) / 100).ToString("0.00");
                    Recordsheet[15] = (Convert.ToSingle(Recordsheet[15]) * Convert.ToSingle(Parameterchange[1]) / 100).ToString("0.00");
                    Recordsheet[16] = (Convert.ToSingle(Recordsheet[16]) * Convert.ToSingle(Parameterchange[1]) / 100).ToString("0.00");
                    Recordsheet[17] = (Convert.ToSingle(Recordsheet[17]) * Convert.ToSingle(Parameterchange[5]) / 100).ToString("0.00");
                    Recordsheet[18] = (Convert.ToSingle(Recordsheet[18]) * Convert.ToSingle(Parameterchange[5]) / 100).ToString("0.00");
                    Recordsheet[19] = (Convert.ToSingle(Recordsheet[19]) * Convert.ToSingle(Parameterchange[4]) / 100).ToString("0.00");
                    Recordsheet[20] = (Convert.ToSingle(Recordsheet[20]) * Convert.ToSingle(Parameterchange[4]) / 100).ToString("0.00");
                    // Both branches publish Recordsheet itself, so the insert below modifies that
                    // same list.
                    TemporaryParameters.DatatoMySQL = Recordsheet;
                }
                else
                {
                    TemporaryParameters.DatatoMySQL = Recordsheet;
                }

                // With 26 entries this puts "500" at index 23, and the last three fixed values
                // shift to indices 24–26.
                TemporaryParameters.DatatoMySQL.Insert(TemporaryParameters.DatatoMySQL.Count - 3, "500");
                bool flag1 = false;
                // Columns 1 and 2 of the parameter table are matched against the device and drive
                // names. Every matching row sends its own update. Both updates and inserts carry
                // the names.
                for (int f = 0; f < dt.Rows.Count; f++)
                {
                    if (dt.Rows[f][1].ToString() == fixdata[0].ToString() && dt.Rows[f][2].ToString() == fixdata[1].ToString())
                    {
                        TemporaryParameters.Update = true;
                        EventPublish.DataToProtocols(TemporaryParameters);
                        flag1 = true;
                    }

                }
                if (!flag1)
                {
                    TemporaryParameters.Update = false;
                    EventPublish.DataToProtocols(TemporaryParameters);
                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "获取固定参数出错" + ex);
            }


        }
        /// <summary>
        /// For each drive, compares the latest fault summary with the stored last-fault row and
        /// writes that row when it is new or has changed. When something new is found, it appends
        /// fault history rows to the fault table, plus alarm rows when an existing stored row
        /// changed. It is also the handler of DataToSQLMonitor, so polling threads call it again
        /// for their whole group. An exception ends the loop and skips the remaining drives.
        /// </summary>
        private static void FaultRecord(USSClientStruct[] faultdata)
        {
            try
            {
                // 读取上次故障信息
                DataTable dtIngFlagef = MySQL.ReadDataFromSQL(SQLname, SQLLastFaultSheetName);

                for (var i = 0; i < faultdata.Count(); i++)
                {
                    EventPublish.DataToProtocolStruct TemporaryParameters = new EventPublish.DataToProtocolStruct();
                    EventPublish.DataToProtocolStruct FaultRecord = new EventPublish.DataToProtocolStruct();
                    string[] lastfault = new string[8];
                    ArrayList faultdata1 = new ArrayList();
                    bool ismained = false;
                    bool flage = false;
                    string Byfault5;
                    string Byfault6;
                    string fault5;
                    string fault6;

                    // Single quotes inside names are doubled so they stay inside the filter's
                    // quoted literals.
                    DataRow[] rowsByCondition = dtIngFlagef.Select("设备名称 = '" + faultdata[i].DeviceName.Replace("'", "''") + " ' and 变频器名称 = '" + faultdata[i].InverterName.Replace("'", "''") + "'");
                    if (rowsByCondition.Count() != 0)
                    {
                        // Stored columns 4/5 and 7/8 give the markers used by the fault and alarm
                        // history searches below. With no stored row, the defaults "1"/"0" are
                        // used instead.
                        Byfault5 = rowsByCondition[0].ItemArray[4].ToString();
                        fault5 = rowsByCondition[0].ItemArray[5].ToString();
                        Byfault6 = rowsByCondition[0].ItemArray[7].ToString();
                        fault6 = rowsByCondition[0].ItemArray[8].ToString();
                    }
                    else
                    {
                        Byfault5 = "1";
                        fault5 = "0";
                        Byfault6 = "1";
                        fault6 = "0";
                    }
                    lastfault = LastFaultByUSS(faultdata[i]);
                    // Nothing is written when both lastfault[0] and lastfault[7] are "0". flage is
                    // then set, and the history reads are skipped.
                    if (lastfault[0] != "0" || lastfault[7] != "0")
                    {
                        faultdata1.Add(faultdata[i].DeviceName);
                        faultdata1.Add(faultdata[i].InverterName);
                        // Row layout: names, a timestamp as yyyy/MM/dd HH:mm:ss, the eight summary
                        // values, then "0" and "0".
                        faultdata1.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now.ToLocalTime()));
                        //故障阈值记录
                        for (int b = 0; b < 8; b++)
                        {
                            faultdata1.Add(lastfault[b]);
                        }
                        faultdata1.Add("0");
                        faultdata1.Add("0");
                        // With no stored row, the summary is inserted and flage stays false, so
                        // the full history is read. ismained stays false, so no alarm rows are
                        // written for a drive seen for the first time.
                        if (rowsByCondition.Count() == 0)
                        {
                            TemporaryParameters.SQLname = SQLname;
                            TemporaryParameters.SQLTableName = SQLLastFaultSheetName;
                            TemporaryParameters.DatatoMySQL = faultdata1;
                            TemporaryParameters.Update = false;
                            EventPublish.DataToProtocols(TemporaryParameters);
                            faultdata1.Clear();
                        }
                        else
                        {
                            //第五位是故障数量
                            if (rowsByCondition[0].ItemArray[7].ToString() != lastfault[3].ToString() || rowsByCondition[0].ItemArray[8].ToString() != lastfault[4].ToString())
                            { ismained = true; }//警告
                            // A difference in any of stored columns 4, 5, 7 or 8 against
                            // lastfault[0], [1], [3] or [4] sends an update keyed by the names. If
                            // all four are equal there is nothing new, and flage skips the
                            // history. ismained, set just above, is true only when column 7 or 8
                            // changed.
                            if (rowsByCondition[0].ItemArray[4].ToString() != lastfault[0].ToString() ||
                                rowsByCondition[0].ItemArray[5].ToString() != lastfault[1].ToString() ||
                                rowsByCondition[0].ItemArray[7].ToString() != lastfault[3].ToString() ||
                                rowsByCondition[0].ItemArray[8].ToString() != lastfault[4].ToString())
                            {

                                TemporaryParameters.SQLname = SQLname;
                                TemporaryParameters.SQLTableName = SQLLastFaultSheetName;
                                TemporaryParameters.DatatoMySQL = faultdata1;
                                TemporaryParameters.Update = true;
                                TemporaryParameters.InverterName = faultdata[i].InverterName;
                                TemporaryParameters.DeviceName = faultdata[i].DeviceName;
                                EventPublish.DataToProtocols(TemporaryParameters);
                                faultdata1.Clear();
                            }
                            else
                            {
                                flage = true;
                            }
                        }
                        faultdata1.Clear();
                    }
                    else
                    {
                        flage = true;
                    }
                    if (!flage)
                    {
                        // Entries 0–6 of faultset are paired with entries 7–13. load becomes k*8+8
                        // for the last k whose pair equals the stored markers, so a match at k=2
                        // gives 24. With no match, load is 64.
                        string[] faultset = faultdata[i].USSpro.LastFault((faultdata[i].InverterType));
                        int load = 0;
                        for (int k = 0; k < 7; k++)
                        {
                            if (faultset[k] == Byfault5 && fault5 == faultset[k + 7]) { load = k * 8 + 8; }
                        }
                        if (load == 0)
                        {
                            load = 64;
                        }
                        //负载添加
                        string[] faultmessage = faultdata[i].USSpro.FaultToRecord(load, faultdata[i].InverterType);

                        // faultmessage is read in groups of 8. Each group whose first entry is not
                        // "0" becomes one fault row: names, date, time with milliseconds, entries
                        // 0 and 1, come and go times, entries 6 and 7, duration in minutes, and
                        // "-". Entries 3 and 5 are passed to FaultTimeUSS as day counts, and
                        // entries 2 and 4 as milliseconds.
                        for (int j = 0; j < faultmessage.Length; j = j + 8)
                        {
                            if (faultmessage[j] != "0")
                            {
                                ArrayList test2 = new ArrayList();
                                test2.Add(faultdata[i].DeviceName);
                                test2.Add(faultdata[i].InverterName);
                                DateTime localTime;
                                DateTime aa = DateTime.Now;
                                localTime = aa.ToLocalTime();//记录日志使用本地时间替换UTC时间   
                                string time = localTime.ToString("yyyy_MM_dd");//获取客户端时间，用于变为日期
                                test2.Add(time.Replace("_", "/"));
                                test2.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                test2.Add(faultmessage[j]);
                                test2.Add(faultmessage[j + 1]);
                                // The drive clock is read again for every row, so each row's times
                                // are anchored to the clock at that moment.
                                string[] cutime = faultdata[i].USSpro.CUTime(faultdata[i].InverterType);
                                string[] faulttime = FaultTimeUSS(faultdata[i].InverterType, faultmessage[j + 3], faultmessage[j + 5], faultmessage[j + 2], faultmessage[j + 4], cutime);
                                test2.Add(faulttime[0]);
                                test2.Add(faulttime[1]);
                                test2.Add(faultmessage[j + 6]);
                                test2.Add(faultmessage[j + 7]);
                                test2.Add(faulttime[2]);
                                test2.Add("-");//确认时间
                                // A single FaultRecord struct is reused for every history row; all
                                // of its fields are set again before each publish.
                                FaultRecord.DatatoMySQL = test2;
                                FaultRecord.SQLname = SQLname;
                                FaultRecord.SQLTableName = SQLFaultSheetName;
                                FaultRecord.Update = false;
                                FaultRecord.DeviceName = faultdata[i].DeviceName;
                                FaultRecord.InverterName = faultdata[i].InverterName;
                                EventPublish.DataToProtocols(FaultRecord);
                                test2.Clear();
                            }
                        }
                        //报警添加
                        if (ismained)
                        {
                            // by comes from lastfault[7] and must parse as an Int16, or the
                            // conversion throws. Alarm j's fields are taken from alarmset at j
                            // plus a multiple of by: 2, 3, 4, 5, 6 or 7 times by.
                            int by = Convert.ToInt16(lastfault[7]);
                            string[] alarmset = faultdata[i].USSpro.LastAlarm(by, faultdata[i].InverterType);
                            // Walks from the first alarm and stops at the first one whose code and
                            // block-2 value equal the stored markers from columns 7 and 8. Only
                            // the alarms before that one are written.
                            for (int j = 0; j < alarmset.Length / 8; j++)
                            {
                                if (alarmset[j] == Byfault6 && alarmset[by * 2 + j] == fault6) { break; }
                                ArrayList test3 = new ArrayList();
                                test3.Add(faultdata[i].DeviceName);
                                test3.Add(faultdata[i].InverterName);
                                DateTime localTime;
                                DateTime aa = DateTime.Now;
                                localTime = aa.ToLocalTime();//记录日志使用本地时间替换UTC时间   
                                string time = localTime.ToString("yyyy_MM_dd");//获取客户端时间，用于变为日期
                                test3.Add(time.Replace("_", "/"));
                                test3.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                test3.Add(alarmset[j]);
                                test3.Add(alarmset[by * 2 + j]);
                                string[] cutime = faultdata[i].USSpro.CUTime(faultdata[i].InverterType);
                                string[] faulttime = FaultTimeUSS(faultdata[i].InverterType, alarmset[by * 3 + j], alarmset[by * 5 + j], alarmset[by * 2 + j], alarmset[by * 4 + j], cutime);
                                test3.Add(faulttime[0]);
                                test3.Add(faulttime[1]);
                                test3.Add(alarmset[by * 6 + j]);
                                test3.Add(alarmset[by * 7 + j]);
                                test3.Add(faulttime[2]);
                                test3.Add("-");
                                FaultRecord.DatatoMySQL = test3;
                                FaultRecord.SQLname = SQLname;
                                FaultRecord.SQLTableName = SQLFaultSheetName;
                                FaultRecord.Update = false;
                                FaultRecord.DeviceName = faultdata[i].DeviceName;
                                FaultRecord.InverterName = faultdata[i].InverterName;
                                EventPublish.DataToProtocols(FaultRecord);
                                test3.Clear();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(LogPath, "记录故障数据出错" + ex);
            }

        }

        /// <summary>
        /// Returns the summary exactly as LastFaultPro gives it. The 8-entry array created first is
        /// replaced, so its length sets nothing. FaultRecord reads indices 0, 1, 3, 4 and 7.
        /// </summary>
        static string[] LastFaultByUSS(USSClientStruct fault)
        {
            string[] lastfault = new string[8];
            lastfault = fault.USSpro.LastFaultPro(fault.InverterType);
            return lastfault;
        }
        /// <summary>
        /// 返回故障的出现时间、消失时间和持续分钟数
        /// </summary>
        public static string[] FaultTimeUSS(string cutype, string cometimeday, string gotimeday, string comtimems, string gotimems, string[] cutime)
        {
            // If a conversion throws, entries not yet set stay null, and the error is logged with
            // "FaultTime".
            string[] temp = new string[3];
            try
            {
                string[] cu = cutime;
                DateTime abc;
                double a1, b1;
                double by, cm, cd;
                Int64 trgl;
                // Elapsed milliseconds from the event to the drive's current clock, with cu[1] as
                // its day count and cu[0] as its millisecond of day. The arithmetic is Int64, so
                // a span of 50 days or more does not wrap. An event later than cu gives a negative
                // span.
                trgl = (Convert.ToInt64(cu[1]) - Convert.ToInt64(cometimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(cu[0]) - Convert.ToInt64(comtimems);
                // Int64 division splits the span into whole days, hours, minutes and seconds and
                // drops leftover milliseconds. Example: drive day 100 at ms 3,600,000 and event
                // day 99 at ms 0 give 90,000,000 ms, so cd 1, cm 1, by 0, a1 0.
                cd = trgl / (24 * 3600 * 1000);
                cm = (trgl % (24 * 3600 * 1000)) / (3600 * 1000);
                by = ((trgl % (24 * 3600 * 1000)) % (3600 * 1000)) / (60 * 1000);
                a1 = (((trgl % (24 * 3600 * 1000)) % (3600 * 1000)) % (60 * 1000)) / (1000);
                // The result is this machine's local time minus the span, not a time read from the
                // drive. In the example that is now minus 1 day and 1 hour.
                abc = DateTime.Now.ToLocalTime().AddDays(-cd).AddHours(-cm).AddMinutes(-by).AddSeconds(-a1);
                // DateTime.ToString without a format uses the current culture's date and time
                // pattern.
                temp[0] = abc.ToString();

                trgl = (Convert.ToInt64(cu[1]) - Convert.ToInt64(gotimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(cu[0]) - Convert.ToInt64(gotimems);
                cd = trgl / (24 * 3600 * 1000);
                cm = (trgl % (24 * 3600 * 1000)) / (3600 * 1000);
                by = ((trgl % (24 * 3600 * 1000)) % (3600 * 1000)) / (60 * 1000);
                b1 = (((trgl % (24 * 3600 * 1000)) % (3600 * 1000)) % (60 * 1000)) / (1000);
                abc = DateTime.Now.ToLocalTime().AddDays(-cd).AddHours(-cm).AddMinutes(-by).AddSeconds(-b1);
                temp[1] = abc.ToString();

                // Duration is go minus come, in minutes with two decimals. For example, the same
                // day with ms 0 and ms 90,000 gives "1.50".
                trgl = (Convert.ToInt64(gotimeday) - Convert.ToInt64(cometimeday)) * 24 * 3600 * 1000 + Convert.ToInt64(gotimems) - Convert.ToInt64(comtimems);
                temp[2] = (Convert.ToDouble(trgl) / 60000).ToString("0.00");
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(LogPath, ex.ToString() + "FaultTime");
            }

            return temp;
        }
        /// <summary>
        /// Starts one thread per non-null list and returns at once without waiting. The threads
        /// stay foreground threads, so they keep the process alive after USSMain returns. All
        /// threads share one USSThreadStruct, but its method keeps its state in locals, so each
        /// thread has its own state.
        /// </summary>
        public static void USSThread(List<USSClientStruct>[] ussdata)
        {
            Thread[] USSThread = new Thread[ussdata.Count()];
            USSThreadStruct uthread = new USSThreadStruct();
            USSClientStruct[][] ussdata2 = new USSClientStruct[ussdata.Length][];
            for (int i = 0; i < ussdata.Count(); i++)
            {
                if (ussdata[i] != null)
                {
                    ussdata2[i] = ussdata[i].ToArray();
                    USSThread[i] = new Thread(uthread.ThreadReadRealData);
                    USSThread[i].Start(ussdata2[i]);
                }
            }


        }

        /// <summary>
        /// Raises OnMyValueChanged with r2Data when MyValue changes to "0" from any other value.
        /// The field starts null, so a first assignment of "0" also fires. Setting "0" again while
        /// it is already "0" does not fire.
        /// </summary>
        public class DataToSQLMonitor
        {
            public delegate void MyValueChanged(USSClientStruct[] aa);
            public event MyValueChanged OnMyValueChanged;
            public USSClientStruct[] r2Data;

            private string myValue;
            public string MyValue
            {
                get { return myValue; }
                set
                {
                    if (value != myValue && myValue != "0" && value == "0")
                    {
                        WhenMyValueChange(r2Data);

                    }
                    myValue = value;

                }
            }

            private void WhenMyValueChange(USSClientStruct[] aa)
            {
                OnMyValueChanged(aa);
            }

        }
        public class USSThreadStruct
        {
            /// <summary>
            /// Polls its drive group forever. Each drive's row holds DeviceName, InverterName, the
            /// date, the time with milliseconds, RealTimeData entries 0–18 at 4–22, two load ratios
            /// at 23–24, and RealTimeData entries 21–23 at 25–27. The row is published as an insert
            /// into the table for the current month. A drive that throws is logged, and the loop
            /// moves on to the next drive.
            /// </summary>
            public void ThreadReadRealData(object data)
            {
                USSClientStruct[] dataCenter = (USSClientStruct[])(data);
                int configconut = 0;
                // P505 and the references of each drive, read on its first pass that answers.
                string[][] Powerdata = new string[dataCenter.Count()][];
                // For each drive, mes passes field 4 on to r2Changed, and rowsByCondition calls
                // FaultRecord when field 5 returns to "0".
                MyClass[] mes = new MyClass[dataCenter.Count()];
                DataToSQLMonitor[] rowsByCondition = new DataToSQLMonitor[dataCenter.Count()];
                DataToSQLMonitor[] rowsByCondition1 = new DataToSQLMonitor[dataCenter.Count()];
                for (int i = 0; i < dataCenter.Count(); i++)
                {
                    mes[i] = new MyClass();
                    rowsByCondition[i] = new DataToSQLMonitor();
                    rowsByCondition1[i] = new DataToSQLMonitor();
                    mes[i].OnMyValueChanged += new MyClass.MyValueChanged(InverterEdgeV32.Program.r2Changed);
                    rowsByCondition[i].OnMyValueChanged += new DataToSQLMonitor.MyValueChanged(FaultRecord);
                    rowsByCondition1[i].OnMyValueChanged += new DataToSQLMonitor.MyValueChanged(FaultRecord);
                }
                enventUSS.Set();
                while (true)
                {
                    enventUSS.WaitOne();
                    // On every 1001st pass, column 15 of the configuration table's first row is
                    // checked. When it is "1", the thread calls UpdateLifeDays for UpdateFlag,
                    // truncates the asset table and starts a new copy of the program: via dotnet
                    // and the dll when windowsSystem is false, otherwise the exe. It then kills
                    // this process, which ends every thread.
                    if (configconut > 1000)
                    {
                        DataTable configflage = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);
                        string config = configflage.Rows[0][15].ToString();
                        configconut = 0;
                        if (config == "1")//20231117
                        {
                            MySQL.UpdateLifeDays(SQLname, SQLInverterConfig, "UpdateFlag", "1", "0");
                            MySQL.TruncateTable(SQLname, SQLAsset);
                            MethodLibrary.WriteLog(LogPath, "配置发生变化");
                            if (!windowsSystem)
                            {
                                Process.Start("dotnet", Path.Combine(AppContext.BaseDirectory, "InverterEdgeNetCore.dll"));//从主程序开始

                                Process.GetCurrentProcess().Kill();
                            }
                            else
                            {

                                MethodLibrary.WriteLog(LogPath, "配置发生变化，程序退出");
                                Process.Start(new ProcessStartInfo()
                                {
                                    FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\" + "InverterEdgeNetCore.exe",
                                    Arguments = "",//在这里给出要启动的程序参数
                                    WindowStyle = ProcessWindowStyle.Minimized//最小化执行
                                });
                                Process.GetCurrentProcess().Kill();

                            }
                        }
                    }
                    configconut++;
                    for (int i = 0; i < dataCenter.Count(); i++)
                    {
                        ArrayList testdata = new ArrayList();
                        EventPublish.DataToProtocolStruct TemporaryParameters = new EventPublish.DataToProtocolStruct();

                        try
                        {
                            // Stays null until ParameterP500 returns without throwing, so the read
                            // is retried on each pass until it succeeds.
                            if (Powerdata[i] == null) Powerdata[i] = dataCenter[i].USSpro.ParameterP500(dataCenter[i].InverterType);
                            testdata.Add(dataCenter[i].DeviceName);
                            testdata.Add(dataCenter[i].InverterName);
                            DateTime localTime;
                            DateTime aa = DateTime.Now;
                            localTime = aa.ToLocalTime();//记录日志使用本地时间替换UTC时间   
                            string time = localTime.ToString("yyyy_MM_dd");//获取客户端时间，用于变为日期
                            // time1 has the form yyyy_MM. It is appended to the real-data table
                            // name, so rows go to one table per month.
                            string time1 = time.Substring(0, 7);
                            testdata.Add(time.Replace("_", "/"));
                            testdata.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                            string[] PBR = dataCenter[i].USSpro.RealTimeData(dataCenter[i].InverterType);
                            for (int j = 0; j < 19; j++)
                            {
                                testdata.Add(PBR[j].ToString());

                            }
                            // Status and fault handling run only when field 7 (RealTimeData entry
                            // 3) is not "0".
                            if (testdata[7].ToString() != "0")
                            {
                                ArrayList dataToSQLMonitor = new ArrayList();
                                // dataToSQLMonitor is the same list as testdata, so rewriting
                                // field 5 also changes the published row and the value MyValue
                                // sees. That value still reads "0" exactly when RealTimeData entry
                                // 1 is "0".
                                dataToSQLMonitor = testdata;
                                if (testdata[5].ToString() != "0")
                                {
                                    dataToSQLMonitor[5] = "";
                                    string[] fl = dataCenter[i].USSpro.FaultCurrent(dataCenter[i].InverterType);
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if (fl[j] == "0") { break; }
                                        // Each active fault is written as the code, then its value
                                        // at j+8 in binary, decimal and upper-case hex. For
                                        // example, code C with value 10 gives "C-1010/10/A".
                                        // Entries are joined with ':', and the walk stops at the
                                        // first code "0".
                                        string byby = System.Convert.ToString(int.Parse(fl[j + 8]), 2);
                                        string cuin = fl[j + 8];
                                        string bycu = System.Convert.ToString(int.Parse(fl[j + 8]), 16).ToUpper();

                                        string value1 = $"{fl[j]}-{byby}/{cuin}/{bycu}";
                                        dataToSQLMonitor[5] += value1 + ":";
                                    }
                                    // Removes the trailing ':' left by the last entry.
                                    dataToSQLMonitor[5] = dataToSQLMonitor[5].ToString().Substring(0, dataToSQLMonitor[5].ToString().Length - 1);
                                }
                                mes[i].r2Data.r2status = testdata[4].ToString();
                                mes[i].r2Data.DataToSQL = dataToSQLMonitor;
                                mes[i].r2Data.VectorType = dataCenter[i].InverterType;
                                mes[i].MyValue = testdata[4].ToString();
                                // r2Data is set to the whole group array, so a return to "0" on
                                // any drive makes FaultRecord run for every drive in the group.
                                rowsByCondition[i].r2Data = dataCenter;
                                rowsByCondition[i].r2Data[i].DeviceName = dataCenter[i].DeviceName;
                                rowsByCondition[i].r2Data[i].InverterName = dataCenter[i].InverterName;
                                rowsByCondition[i].MyValue = testdata[5].ToString();
                            }
                            string ByPower1 = PBR[19];
                            string DriverPower2 = PBR[20];
                            float dlbl1 = 0;
                            float fddcl1 = 0;

                            // Field 12 is rescaled before the ratios, so they use the absolute
                            // value. For example, 50 with reference 20 gives 10.00, and with
                            // RealTimeData entry 19 equal to 20 the first ratio is 0.50. A divisor
                            // of 0 leaves that ratio at 0.00.
                            if (Powerdata[i][0].ToString() == "2")
                            {
                                testdata[12] = (Convert.ToSingle(testdata[12]) * Convert.ToSingle(Powerdata[i][3]) / 100).ToString("0.00");
                            }
                            if (Convert.ToSingle(ByPower1) != 0)
                            { dlbl1 = Convert.ToSingle(testdata[12]) / Convert.ToSingle(ByPower1); }
                            if (Convert.ToSingle(DriverPower2) != 0)
                            { fddcl1 = Convert.ToSingle(testdata[12]) / Convert.ToSingle(DriverPower2); }

                            testdata.Add(dlbl1.ToString("0.00"));
                            testdata.Add(fddcl1.ToString("0.00"));
                            testdata.Add(PBR[21]);
                            testdata.Add(PBR[22]);
                            testdata.Add(PBR[23]);
                            // The remaining percent fields are rescaled after the ratios. P500
                            // entry 2 scales field 9, entry 1 fields 10–11, entry 4 fields 13–14,
                            // and entry 3 fields 19–20.
                            if (Powerdata[i][0].ToString() == "2")
                            {
                                testdata[9] = (Convert.ToSingle(testdata[9]) * Convert.ToSingle(Powerdata[i][2]) / 100).ToString("0.00");
                                testdata[10] = (Convert.ToSingle(testdata[10]) * Convert.ToSingle(Powerdata[i][1]) / 100).ToString("0.00");
                                testdata[11] = (Convert.ToSingle(testdata[11]) * Convert.ToSingle(Powerdata[i][1]) / 100).ToString("0.00");

                                testdata[13] = (Convert.ToSingle(testdata[13]) * Convert.ToSingle(Powerdata[i][4]) / 100).ToString("0.00");
                                testdata[14] = (Convert.ToSingle(testdata[14]) * Convert.ToSingle(Powerdata[i][4]) / 100).ToString("0.00");

                                testdata[19] = (Convert.ToSingle(testdata[19]) * Convert.ToSingle(Powerdata[i][3]) / 100).ToString("0.00");
                                testdata[20] = (Convert.ToSingle(testdata[20]) * Convert.ToSingle(Powerdata[i][3]) / 100).ToString("0.00");

                                TemporaryParameters.DatatoMySQL = testdata;
                            }
                            else
                            {
                                TemporaryParameters.DatatoMySQL = testdata;
                            }
                            TemporaryParameters.SQLname = SQLname;
                            TemporaryParameters.SQLTableName = SQLRealDataSheetName + time1;
                            TemporaryParameters.Update = false;
                            TemporaryParameters.DeviceName = testdata[0].ToString();
                            TemporaryParameters.InverterName = testdata[1].ToString();
                            EventPublish.DataToProtocols(TemporaryParameters);
                            // Cleared only after a successful publish. The next pass builds a new
                            // list either way.
                            testdata.Clear();
                        }
                        catch (Exception ex)
                        {
                            MethodLibrary.WriteLog(LogPath, "读写实时数据错误" + ex);
                        }
                    }

                }

            }
        }
    }
}
