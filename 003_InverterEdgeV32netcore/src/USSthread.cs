/*
 * Reads live data from a set of drives and publishes the results as insert or update records
 * through EventPublish.DataToProtocols. USSMain turns a configuration table into one client entry
 * per drive. USSThread starts one thread per non-null group, and each thread runs
 * ThreadReadRealData, which connects every drive in its group and then loops forever. On the first
 * good pass for a drive it writes static asset and fixed-parameter rows through AssetRecod and
 * FixRecod, and on later passes it writes one real-time row and feeds fault and alarm values to
 * change monitors. FaultRecord and CurrentFaultToSQL build last-fault and fault-detail rows by
 * comparing new data with what the database already holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace InverterEdgeV32netcore
{
    class USSthread
    {
        /// <summary>
        /// Client entries built by USSMain from the configuration table. Within this class the
        /// field is only assigned; the local variable of the same name in
        /// CreateUSSThreadStructCollection is a different variable.
        /// </summary>
        public static USSClientStruct[] DataToThread ;
        /// <summary>
        /// Sets the log paths and the database host for the current platform, then builds
        /// DataToThread from the rows of dtuss. The paths have to be set before anything here
        /// writes a log.
        /// </summary>
        public  static void USSMain(System.Data.DataTable dtuss)
        {
            // On Linux the log folder and the MySQL host are fixed values. On any other platform
            // only the program log path is changed, to the 20_log folder under the application
            // base, and MethodLibLogpath and SQLhost keep whatever values they already had.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                InverterEdgeV32.Program.LogPath = "/mnt/InverterEdge/20_log";
                MethodLibrary.MethodLibLogpath = "/mnt/InverterEdge/20_log";
                MySQL.SQLhost = "datamysql";
            }
            else
            {
                InverterEdgeV32.Program.LogPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\20_log";
            }
            // The result has one entry per row of dtuss, in row order. An empty table gives an
            // empty array.
            DataToThread = Intialization(dtuss);
        }
        /// <summary>
        /// Maps each row to a USSClientStruct by column position. Column 0 is the device name, 1
        /// the inverter type, 2 the "host:port" string, 3 the CU name and 5 the inverter name.
        /// Column 4 is not read.
        /// </summary>
        public static USSClientStruct[] Intialization(DataTable dtuss)
        {
            USSClientStruct[] dataToThread = new USSClientStruct[dtuss.Rows.Count];
            for (int i = 0; i < dtuss.Rows.Count; i ++)
            {
                dataToThread[i] = new USSClientStruct();
                // The host is the text before the first ':' and the port is the text after it. For
                // example, "abc:3" gives HostIP "abc" and HostPort "3". A value with no ':' has no
                // split_ip[1], so that line throws IndexOutOfRangeException and no array is
                // returned.
                string[] split_ip = dtuss.Rows[i][2].ToString().Split(':');
                dataToThread[i].HostPort = split_ip[1];
                dataToThread[i].HostIP = split_ip[0];
                dataToThread[i].InverterType = dtuss.Rows[i][1].ToString();
                dataToThread[i].DeviceName = dtuss.Rows[i][0].ToString();
                dataToThread[i].InverterName = dtuss.Rows[i][5].ToString();
                dataToThread[i].CUName = dtuss.Rows[i][3].ToString();
            }
           return dataToThread;
        }

        /// <summary>
        /// Shared by all reader threads. It starts unsignalled, and every thread calls Set once its
        /// connection attempts are done. Nothing here resets it, so after the first Set every
        /// WaitOne in the real-data loop returns at once.
        /// </summary>
        private static ManualResetEvent enventUSS = new ManualResetEvent(false);

        /// <summary>
        /// Builds size random client entries that need no configuration table. Every entry is
        /// marked Connected, but no connection is opened. The random values can repeat, so two
        /// entries may share a host, port or name.
        /// </summary>
        public static USSClientStruct[] CreateUSSThreadStructCollection( int size)
        {
            Random random = new Random();
            USSClientStruct[] dataToThread = new USSClientStruct[size];
            for (int i = 0; i < size; i += 1)
            {
                USSClientStruct DataToThread = new USSClientStruct(); ;
                int pos1 = 192;
                int pos2 = 168;
                int pos3 = 169;
                // Random.Next excludes its upper bound, so the last octet ranges from 0 to 200. In
                // the same way the port on the next line ranges from 1 to 8.
                int pos4 = random.Next(0, 201);
                DataToThread.HostIP = (pos1).ToString() + "." + (pos2).ToString() + "." + (pos3).ToString() + "." + (pos4).ToString();
                DataToThread.HostPort = (random.Next(1, 9) ).ToString();
                string[] types = new string[] { "6SE70", "G120", "DCM" };
                // The type is one of the three listed strings, picked with equal chance by an
                // index from 0 to 2.
                DataToThread.InverterType = types[random.Next(0, 3)];
                DataToThread.Connected = true;
                DataToThread.DeviceName = "test" + (random.Next(1, 101)).ToString();
                DataToThread.InverterName = "Drive" + (random.Next(1, 101)).ToString();
                dataToThread[i] = DataToThread;
            }
            return dataToThread;
        }
        /// <summary>
        /// 初始化读取数据的线程
        /// </summary>
        /// <param name="ussdata"></param>
        public static void USSThread(List<USSClientStruct>[] ussdata)
        {
            // Starts one thread per group of drives. The Thread objects are kept only in this
            // local array, so nothing joins or stops them later.
            Thread[] ussthread = new Thread[ussdata.Count()];
            // All threads share this one instance. ThreadReadRealData keeps its per-drive state in
            // locals, so the threads share only static members.
            USSThreadStruct ussClientThread = new USSThreadStruct();
            USSClientStruct[][] ussClientSturct = new USSClientStruct[ussdata.Length][];
            for (int i = 0; i < ussdata.Count(); i++)
            {
                // A null group gets neither an array nor a thread, so the slots at that index stay
                // null.
                if (ussdata[i] != null)
                {
                    ussClientSturct[i] = ussdata[i].ToArray();
                    ussthread[i] = new Thread(ussClientThread.ThreadReadRealData);
                    // The array for this group is passed as the thread start argument, and
                    // ThreadReadRealData casts it back to USSClientStruct[].
                    ussthread[i].Start(ussClientSturct[i]);
                }
            }
        }

        /// <summary>
        /// Brings the asset table in line with the configuration, then writes one asset row.
        /// assetdata[0] must hold the device name and assetdata[1] the inverter name, in the layout
        /// built by ThreadReadRealData.
        /// </summary>
        public static void AssetRecod( ArrayList assetdata)
        {
           
            EventPublish.DataToProtocolStruct datatoprotocol = new EventPublish.DataToProtocolStruct();
            // This read happens before the try block, so a failure here reaches the caller instead
            // of being logged.
            System.Data.DataTable metaData = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLInverterConfigKey);
            List<string> DeviceName = new List<string>();
            List<string> VectorName = new List<string>();
            try
            {
                for (int i = 0; i < metaData.Rows.Count; i++)
                {
                   
                    DeviceName.Add(metaData.Rows[i][0].ToString());
                    // Each configuration row holds up to eight inverter names in columns 3 to 10.
                    // The names from all rows are collected into the single list VectorName.
                    for (int y = 0; y < 8; y++)
                    {
                        VectorName.Add(metaData.Rows[i][y + 3].ToString());
                    }
                    // Removes empty names in place. After each removal, move grows by one, so k -
                    // move still points at the element that slid into the freed slot, and the loop
                    // bound VectorName.Count + move stays at the length the list had before the
                    // loop. For example, ["A","","B"] gives k=0 keep "A"; k=1 remove index 1; k=2
                    // checks index 1, "B". The result is ["A","B"].
                    int move = 0;
                    for (int k = 0; k < VectorName.Count + move; k++)
                    {
                        if (VectorName[k - move] == "" || VectorName[k - move] == null)
                        {
                            VectorName.RemoveAt(k - move);
                            move++;
                        }
                    }
                }

                // In the asset table, column 1 holds the device name and column 2 the inverter
                // name. Devices are de-duplicated because one device can have several inverters.
                System.Data.DataTable assetdevicedata = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLAsset);
                List<string> deviceInAsset = new List<string>();
                List<string> inverterInAsset = new List<string>();
                if (assetdevicedata.Rows.Count > 0)
                {
                    for (int j = 0; j < assetdevicedata.Rows.Count; j++)
                    {
                        deviceInAsset.Add(assetdevicedata.Rows[j][1].ToString());
                        inverterInAsset.Add(assetdevicedata.Rows[j][2].ToString());
                    }
                    deviceInAsset = deviceInAsset.Distinct().ToList();
                }
              

                // Program.Assetisrepeat compares the configured names with the names in the asset
                // table. Each name it returns is removed from the asset table, one delete call per
                // name, first by the 设备名称 column and then by the 变频器名称 column.
                List<string> deletedevicedata = InverterEdgeV32.Program.Assetisrepeat(DeviceName, deviceInAsset);
                List<string> deleteinverterdata = InverterEdgeV32.Program.Assetisrepeat(VectorName, inverterInAsset);

                if (deletedevicedata.Count > 0)
                {
                    for (int i = 0; i < deletedevicedata.Count; i++)
                    {
                        MySQL.DelSQLFiledvalue(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLAsset, "设备名称", deletedevicedata[i], "功率单元类型");
                    }
                }
                if (deleteinverterdata.Count > 0)
                {
                    for (int i = 0; i < deleteinverterdata.Count; i++)
                    {
                        MySQL.DelSQLFiledvalue(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLAsset, "变频器名称", deleteinverterdata[i], "功率单元类型");
                    }
                }


                bool done = false;
                // Looks for an asset row with the same device and inverter and, if one exists,
                // publishes this record as an update. Every matching row triggers its own publish,
                // so duplicate rows lead to repeated updates.
                for (int i = 0; i < assetdevicedata.Rows.Count; i++)
                {
                    if (assetdevicedata.Rows[i][1].ToString() == assetdata[0].ToString() && assetdevicedata.Rows[i][2].ToString() == assetdata[1].ToString())
                    {
                        datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                        datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLAsset;
                        datatoprotocol.DatatoMySQL = assetdata;
                        datatoprotocol.Update = true;
                        datatoprotocol.DeviceName = assetdata[0].ToString();
                        datatoprotocol.InverterName = assetdata[1].ToString();
                        EventPublish.DataToProtocols(datatoprotocol);
                        done = true;
                    }
                }
                // If no row matched, the record is published as an insert. DeviceName and
                // InverterName are left unset here because the insert path does not use them.
                if (done == false)
                {
                    datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                    datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLAsset;
                    datatoprotocol.DatatoMySQL = assetdata;
                    datatoprotocol.Update = false;
                    EventPublish.DataToProtocols(datatoprotocol);
                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "资产信息出错" + ex);
            }  
        }
        /// <summary>
        /// Writes the fixed-parameter record for one drive. Entries 0 to 26 are the record itself,
        /// and any entries after them are scaling coefficients.
        /// </summary>
        public static void FixRecod(ArrayList fixdata)
        {
            // GetRange throws ArgumentException when fixdata holds fewer than 27 entries. This
            // happens before the try block, so the caller gets the exception. ArrayList.GetRange
            // returns a view on fixdata, not a copy, so the scaled values written into record
            // below also appear in fixdata.
            ArrayList record = fixdata.GetRange(0, 27);
            ArrayList coefficient = fixdata.GetRange(27, fixdata.Count - 27);
            EventPublish.DataToProtocolStruct datatoprotocol = new EventPublish.DataToProtocolStruct();
            try
            {
                System.Data.DataTable fixdevicedata = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLInverterParameter);
                datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLInverterParameter;
                datatoprotocol.DeviceName = fixdata[0].ToString();
                datatoprotocol.InverterName = fixdata[1].ToString();
                // When the first coefficient is "2", selected values are scaled by a percentage.
                // Index 12 uses coefficient 2, indexes 15 and 16 use coefficient 1, indexes 17 and
                // 18 use coefficient 4, and indexes 19 and 20 use coefficient 3. Each result is
                // stored as text with two decimals.
                if (coefficient[0].ToString() == "2")
                {
                    // For example, record[12] "50" with coefficient[2] "80" gives 50 * 80 / 100 =
                    // 40, stored as "40.00". Convert.ToSingle parses using the current culture.
                    record[12] = (Convert.ToSingle(record[12]) * Convert.ToSingle((coefficient[2])) / 100).ToString("0.00"); //有功功率
                    record[15] = (Convert.ToSingle(record[15]) * Convert.ToSingle((coefficient[1])) / 100).ToString("0.00");//UasRMS
                    record[16] = (Convert.ToSingle(record[16]) * Convert.ToSingle((coefficient[1])) / 100).ToString("0.00");//UbsRMS
                    record[17] = (Convert.ToSingle(record[17]) * Convert.ToSingle(coefficient[4]) / 100).ToString("0.00");//InomPara
                    record[18] = (Convert.ToSingle(record[18]) * Convert.ToSingle(coefficient[4]) / 100).ToString("0.00");//InomMotor
                    record[19] = (Convert.ToSingle(record[19]) * Convert.ToSingle(coefficient[3]) / 100).ToString("0.00");//UdcFil
                    record[20] = (Convert.ToSingle(record[20]) * Convert.ToSingle(coefficient[3]) / 100).ToString("0.00");//UdcAct
                    datatoprotocol.DatatoMySQL = record;
                }
                else
                {
                    datatoprotocol.DatatoMySQL = record;
                }
                // If a parameter row for this device and inverter already exists, the record is
                // published as an update, once per matching row. Otherwise it is published as an
                // insert.
                bool done = false;
                for (int i = 0; i < fixdevicedata.Rows.Count; i++)
                {
                    if (fixdevicedata.Rows[i][1].ToString() == fixdata[0].ToString() && fixdevicedata.Rows[i][2].ToString() == fixdata[1].ToString())
                    {
                        datatoprotocol.Update = true;
                        EventPublish.DataToProtocols(datatoprotocol);
                        done = true;
                    }
                }
                if (done == false)
                {
                    datatoprotocol.Update = false;
                   
                    EventPublish.DataToProtocols(datatoprotocol);


                }
            }
            catch (Exception ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "获取固定参数出错" + ex);
            }
        }
        #region 故障、报警代码的记录
        /// <summary>
        /// Holds fault and alarm history read from a drive as parallel lists: index i of each Fault
        /// list describes the same fault entry, and likewise for the Alarm lists. FaultRecord loops
        /// over FaultValue.Count and indexes FaultNumber, FaultCometimems and FaultCometimeDay with
        /// the same i, so those lists must be at least as long as FaultValue.
        /// </summary>
        public struct FaultInput
        {
            public string DeviceName;
            public string VectorName;
            public string CUtype;
            public ArrayList FaultNumber;
            public ArrayList FaultValue;
            public ArrayList FaultCometimems;
            public ArrayList FaultCometimeDay;
            public ArrayList FaultGotimems;
            public ArrayList FaultGotimeDay;
            public ArrayList FaultGotimeCount;
            public ArrayList AlarmNumber;
            public ArrayList AlarmValue;
            public ArrayList AlarmCometimems;
            public ArrayList AlarmCometimeDay;
            public ArrayList AlarmGotimems;
            public ArrayList AlarmGotimeDay;
            public ArrayList AlarmGotimeCount;
            public ArrayList ObjectNumber;
            public ArrayList Diagose;
            public string[] CUtime;
        }

        /// <summary>
        /// Compares the drive's fault history with the stored last-fault row. It updates or inserts
        /// that row, then adds every fault newer than the stored one to the fault detail table. No
        /// try block is used here, so a null list entry reached by ToString throws to the caller.
        /// </summary>
        public static void FaultRecord(FaultInput faultdata)
        {
            DataRow[] lastfault;
            // The stored row supplies the previous fault code (column 4), the fault time (column
            // 5), the fault day (column 6), the value compared with the alarm number (column 7)
            // and the alarm time (column 8). Only the first matching row is used.
            lastfault = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLLastFaultSheetName).Select
                ("设备名称 = " + "'" + faultdata.DeviceName + " '" + " and " + "变频器名称 = " + "'" + faultdata.VectorName + "'");//select出最后一次故障   
            EventPublish.DataToProtocolStruct datatoprotocol = new EventPublish.DataToProtocolStruct();
            EventPublish.DataToProtocolStruct datatoprotocol1 = new EventPublish.DataToProtocolStruct();
            ArrayList lastfaultdata = new ArrayList();
            ArrayList faultquexiandata = new ArrayList();
            string lastfaultcode, lastfaultdaytime, lastfaultalarmtime, lastfaultcometime, lastfaultrecover, lastalarmtime;
            bool noChange = false;
            if (lastfault.Count() != 0)
            {
                lastfaultcode = lastfault[0].ItemArray[4].ToString();
                lastfaultdaytime = lastfault[0].ItemArray[6].ToString();
                lastfaultalarmtime = lastfault[0].ItemArray[5].ToString();
                lastfaultcometime = lastfault[0].ItemArray[7].ToString();
                lastfaultrecover = lastfault[0].ItemArray[9].ToString();
                lastalarmtime = lastfault[0].ItemArray[8].ToString();
            }
            else
            {
                // With no stored row, these defaults stand in as the previous fault for the index
                // search further down.
                lastfaultcode = "1";
                lastfaultdaytime = "0";
                lastfaultalarmtime = "0";
                lastfaultcometime = "1";
                lastfaultrecover = "0";
                lastalarmtime = "0";
            }

            // The last-fault row has 13 entries: the names, a timestamp, the index-0 fault and
            // alarm fields, the fault and alarm numbers, and two "0" entries. It is built only
            // when FaultValue[0] is not null.
            if (faultdata.FaultValue[0] != null)
            {
                lastfaultdata.Add(faultdata.DeviceName);
                lastfaultdata.Add(faultdata.VectorName);
                lastfaultdata.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now.ToLocalTime()));
                lastfaultdata.Add(faultdata.FaultValue[0]);
                lastfaultdata.Add(faultdata.FaultCometimems[0]);
                lastfaultdata.Add(faultdata.FaultCometimeDay[0]);
                lastfaultdata.Add(faultdata.AlarmValue[0]);
                lastfaultdata.Add(faultdata.AlarmCometimems[0]);
                lastfaultdata.Add(faultdata.AlarmCometimeDay[0]);
                lastfaultdata.Add(faultdata.FaultNumber[0]);
                lastfaultdata.Add(faultdata.AlarmNumber[0]);
                lastfaultdata.Add("0");
                lastfaultdata.Add("0");
            }
            // When a stored row exists, it is updated only if the fault code, fault time, alarm
            // number or alarm time differs from it. If all four are the same, noChange is set and
            // the detail step below is skipped.
            if (lastfault.Count() != 0)
            {
                if (faultdata.FaultNumber[0] != null)//查询到最后一条故障，但是的当前故障表中有内容，则执行相关表格的插入操作
                {
                    if (lastfaultcode != faultdata.FaultNumber[0].ToString() || lastfaultalarmtime != faultdata.FaultCometimems[0].ToString()
                        || lastfaultcometime.ToString() != faultdata.AlarmNumber[0].ToString() || lastalarmtime != faultdata.AlarmCometimems[0].ToString())
                    {
                        datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                        datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLLastFaultSheetName;
                        datatoprotocol.DatatoMySQL = lastfaultdata;
                        datatoprotocol.Update = true;
                        datatoprotocol.InverterName = faultdata.VectorName;
                        datatoprotocol.DeviceName = faultdata.DeviceName;
                        EventPublish.DataToProtocols(datatoprotocol);
                        lastfaultdata.Clear();
                    }
                    else
                    {
                        noChange = true;
                    }
                }
            }
            else
            {
                // With no stored row, the new last-fault row is inserted whenever FaultNumber[0]
                // is not null.
                if (faultdata.FaultNumber[0] != null)
                {
                    datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                    datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLLastFaultSheetName;
                    datatoprotocol.DatatoMySQL = lastfaultdata;
                    datatoprotocol.Update = false;
                    EventPublish.DataToProtocols(datatoprotocol);
                    lastfaultdata.Clear();

                }
            }

            lastfaultdata.Clear();
            // Finds the first history index whose code, time and day match the stored last fault.
            // count becomes that index. If no entry matches, count stays 0 and no detail rows are
            // written.
            if (noChange == false)
            {
                int count = 0;
                for (int i = 0; i < faultdata.FaultValue.Count; i++)
                {
                    if (faultdata.FaultNumber[i].ToString() == lastfaultcode && faultdata.FaultCometimems[i].ToString() == lastfaultalarmtime
                         && faultdata.FaultCometimeDay[i].ToString() == lastfaultdaytime)
                    {
                        count = i;
                        break;
                    }
                }

                // Entries 0 to count-1 come before the stored fault in the list. Each is inserted
                // as a detail row. For example, if the stored fault is found at index 2, entries 0
                // and 1 are inserted; if it is found at index 0, none are.
                for (int i = 0; i < count; i++)
                {
                    faultquexiandata = new ArrayList();
                    faultquexiandata.Add(faultdata.DeviceName);
                    faultquexiandata.Add(faultdata.VectorName);
                    faultquexiandata.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));
                    // The time column is HH:mm:ss, a space, then the milliseconds without padding
                    // and "ms", for example "14:03:07 52ms".
                    faultquexiandata.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                    // The fault number is written with an "F" prefix, so 7 becomes "F7".
                    faultquexiandata.Add("F" + faultdata.FaultNumber[i]);
                    faultquexiandata.Add(faultdata.FaultValue[i].ToString());
                    faultquexiandata.Add("-");
                    datatoprotocol1.SQLname = InverterEdgeV32.Program.SQLname;
                    datatoprotocol1.SQLTableName = InverterEdgeV32.Program.SQLFaultSheetName;
                    datatoprotocol1.DatatoMySQL = faultquexiandata;
                    datatoprotocol1.Update = false;
                    EventPublish.DataToProtocols(datatoprotocol1);
                }
            }
        }
        #endregion
        #region 实现秒级读取最后故障
        /// <summary>
        /// Carries one drive's names and the flat list of values that CurrentFaultToSQL splits
        /// between the last-fault table and the fault detail table.
        /// </summary>
        public struct CurrentFaultDataToSQL
        {
            public string DeviceName;
            public string VectorName;
            public System.Collections.ArrayList DataToSQL;
        }

        /// <summary>
        /// Wraps a string value and raises OnMyValueChanged, passing r2Data, when the value is set
        /// to "0".
        /// </summary>
        public class FaultClass
        {
            public CurrentFaultDataToSQL r2Data;
            private string myValue;
            public string MyValue
            {
                get { return myValue; }
                set
                {
                    // The event fires when the new value is "0" and differs from the stored one.
                    // This includes the first assignment of "0", since the field starts as null.
                    // The handler runs before myValue is updated, so a handler reading MyValue
                    // still sees the old value.
                    if (value != myValue && value == "0")//故障清零了
                    {
                        //发出一个通知
                        WhenMyValueChange(r2Data);
                    }
                    myValue = value;
                }
            }
            public delegate void MyValueChanged(CurrentFaultDataToSQL aa);
            public event MyValueChanged OnMyValueChanged;
            private void WhenMyValueChange(CurrentFaultDataToSQL aa)
            {
                if (OnMyValueChanged != null)
                    OnMyValueChanged(aa);//通知最后故障届时存储
            }
        }

        /// <summary>
        /// Watches one fault or alarm value for a drive and raises OnMyValueChanged with r2Data
        /// when that value returns to "0".
        /// </summary>
        public class DataToSQLMonitor
        {
            public USSClientStruct r2Data;
            private string myValue;
            public string MyValue
            {
                get { return myValue; }
                set
                {
                    // The event fires only on a change to "0" from a value that was not "0". The
                    // initial null counts as not "0", so the first assignment of "0" also fires.
                    if (value != myValue && myValue!="0" && value == "0")//故障清零了
                    {
                        //发出一个通知
                        WhenMyValueChange(r2Data);
                    }
                    myValue = value;//故障或者报警的编号
                }
            }
            public delegate void MyValueChanged(USSClientStruct aa);
            public event MyValueChanged OnMyValueChanged;
            private void WhenMyValueChange(USSClientStruct aa)
            {
                // The event is invoked without a null check, so a handler must be attached before
                // MyValue can become "0". ThreadReadRealData attaches one as soon as each monitor
                // is created.
                OnMyValueChanged(aa);//通知最后故障届时存储
            }
        }

        /// <summary>
        /// Splits one 17-entry fault record into two published rows. Entries 0 to 9 go to the
        /// last-fault table as an insert or update, and entries 10 to 16 are inserted into the
        /// fault detail table.
        /// </summary>
        public static void CurrentFaultToSQL(CurrentFaultDataToSQL currentFault)
        {
            string month = DateTime.Now.ToLocalTime().ToString("yyyy_MM_dd").Substring(0, 7);
            // Any other entry count only writes a log line listing the values, and nothing is
            // published.
            if (currentFault.DataToSQL.Count == 17)
            {
                //更新最后故障记录表和数量统计
                EventPublish.DataToProtocolStruct datatoprotocol = new EventPublish.DataToProtocolStruct();
                System.Data.DataTable faulttable = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLLastFaultSheetName);
                datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLLastFaultSheetName;

                // Update becomes true as soon as a stored row has the same device and inverter
                // names. With no rows, Update keeps the struct default of false, which means an
                // insert.
                for (int i = 0; i < faulttable.Rows.Count; i++)
                {
                    if (faulttable.Rows[i][1].ToString() == currentFault.DeviceName && faulttable.Rows[i][2].ToString() == currentFault.VectorName)
                    {
                        datatoprotocol.Update = true;
                        break;
                    }
                    else
                    {
                        datatoprotocol.Update = false;
                    }

                }

                datatoprotocol.DeviceName = currentFault.DeviceName;
                datatoprotocol.InverterName = currentFault.VectorName;
                // The last-fault row has 13 entries: the two names, a timestamp, then DataToSQL[0]
                // to DataToSQL[9].
                datatoprotocol.DatatoMySQL = new System.Collections.ArrayList();
                datatoprotocol.DatatoMySQL.Add(currentFault.DeviceName);
                datatoprotocol.DatatoMySQL.Add(currentFault.VectorName);
                datatoprotocol.DatatoMySQL.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now.ToLocalTime()));
                for (int i = 0; i < 10; i++)
                {
                    datatoprotocol.DatatoMySQL.Add(currentFault.DataToSQL[i]);
                }
                EventPublish.DataToProtocols(datatoprotocol);

                //插入到故障最新明细表
                EventPublish.DataToProtocolStruct datatoprotocol1 = new EventPublish.DataToProtocolStruct();
                datatoprotocol1.SQLname = InverterEdgeV32.Program.SQLname;
                datatoprotocol1.SQLTableName = InverterEdgeV32.Program.SQLFaultSheetName;
                datatoprotocol1.DeviceName = currentFault.DeviceName;
                datatoprotocol1.InverterName = currentFault.VectorName;
                // The detail row starts with the names, the date and the time with milliseconds,
                // then adds DataToSQL[10] to DataToSQL[16] at positions 4 to 10.
                datatoprotocol1.DatatoMySQL = new System.Collections.ArrayList();
                datatoprotocol1.DatatoMySQL.Add(currentFault.DeviceName);
                datatoprotocol1.DatatoMySQL.Add(currentFault.VectorName);
                datatoprotocol1.DatatoMySQL.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));
                datatoprotocol1.DatatoMySQL.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                for (int i = 10; i < 17; i++)
                {
                    datatoprotocol1.DatatoMySQL.Add(currentFault.DataToSQL[i]);
                }

                // Position 10 holds DataToSQL[16], reformatted with two decimals, so "12.5"
                // becomes "12.50". decimal.Parse throws FormatException on text that is not a
                // number, and no catch block surrounds this call.
                datatoprotocol1.DatatoMySQL[10] = decimal.Parse(datatoprotocol1.DatatoMySQL[10].ToString()).ToString("0.00");
                datatoprotocol1.DatatoMySQL.Add("-");
                EventPublish.DataToProtocols(datatoprotocol1);
            }
            else
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "写入最后一次故障的数据不对" + String.Join(", ", currentFault.DataToSQL.ToArray()));
            }
        }
        #endregion
        /// <summary>
        /// Holds the thread entry point that connects a group of drives and then reads from them in
        /// an endless loop.
        /// </summary>
        public class USSThreadStruct
        {
            //用于读取变频器的实时数据
            public void ThreadReadRealData(object data)
            {
                // The argument must be the USSClientStruct[] that USSThread passes in. Any other
                // type makes this cast throw, which ends the thread.
                USSClientStruct[] USSClientSturct = (USSClientStruct[])data;
           
                // Each drive gets three watchers. CURecord reports r2 status changes to
                // Program.r2Changed. monitor watches the fault value and forwards it to the
                // drive's FaultToLastFaultrecord. monitor1 watches the alarm value and forwards it
                // to PNUSS.AlarmToLastFaultrecord.
                InverterEdgeV32.Program.MyClass[] CURecord = new InverterEdgeV32.Program.MyClass[USSClientSturct.Count()];
                DataToSQLMonitor[] monitor = new DataToSQLMonitor[USSClientSturct.Count()];
                DataToSQLMonitor[] monitor1 = new DataToSQLMonitor[USSClientSturct.Count()];
                for(int i = 0; i < USSClientSturct.Count(); i++)
                {
                    CURecord[i] = new InverterEdgeV32.Program.MyClass();
                    monitor[i] = new DataToSQLMonitor();
                    monitor1[i] = new DataToSQLMonitor();
                    CURecord[i].OnMyValueChanged += new InverterEdgeV32.Program.MyClass.MyValueChanged(InverterEdgeV32.Program.r2Changed);
                    monitor[i].OnMyValueChanged += new DataToSQLMonitor.MyValueChanged(USSClientSturct[i].USSpro.FaultToLastFaultrecord);
                    monitor1[i].OnMyValueChanged += new DataToSQLMonitor.MyValueChanged(PNUSS.AlarmToLastFaultrecord);
                    // ConnectToDevice returns "0" on success. A failed drive stays in the loop and
                    // is retried on every pass through the else branch at the end.
                    if (USSClientSturct[i].USSpro.ConnectToDevice(USSClientSturct[i].HostIP, USSClientSturct[i].HostPort) == "0" )
                    {           
                        USSClientSturct[i].Connected = true;
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "连接成功" + USSClientSturct[i].HostIP + "端口号" + USSClientSturct[i].HostPort);
                    }
                    else
                    {         
                        USSClientSturct[i].Connected = false;
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "连接不成功" + USSClientSturct[i].HostIP + "端口号" + USSClientSturct[i].HostPort);
                    }
                }
             
                int num = 0;
                // Signals the shared event once all of this group's connection attempts are done.
                // Because the event is shared and never reset, one thread's Set also releases the
                // waits in every other thread.
                enventUSS.Set();
                // Passes over the drives one after another with no pause between passes. The loop
                // has no exit; the thread ends only when the process exits.
                while (true)
                {
                    for (int i = 0; i < USSClientSturct.Count(); i++)
                    {
                        if (USSClientSturct[i].Connected == true)
                        {
                            // The derating data is read again on every pass. Element 0 is the
                            // scaling flag, and elements 1 and 2 are the percentages used in the
                            // real-data step. The whole array is also appended to the
                            // fixed-parameter record.
                            string[] derateCUdata = USSClientSturct[i].USSpro.ParameterP500(USSClientSturct[i].InverterType);
                            //写入静态信息
                            if (USSClientSturct[i].InforDone == false)
                            {
                                // Only types whose name contains "G120" (case-insensitive) are
                                // handled. For any other type a line is logged and InforDone stays
                                // false, so the log line repeats on every pass.
                                switch (USSClientSturct[i].InverterType)
                                {
                                    case string a when a.IndexOf("G120", StringComparison.OrdinalIgnoreCase) >= 0:
                                        //静态信息
                                        string[] assetlist = USSClientSturct[i].USSpro.AssetInfo(USSClientSturct[i].InverterType);
                                        // AssetInfo is split by position: entries 0 and 1 go to
                                        // OrderNumber, entries 2 to 9 to MotorData, and entries 10
                                        // to 16 to AessetType. The array therefore needs at least
                                        // 17 entries.
                                        string[] OrderNumberlist = new string[2];
                                        Array.Copy(assetlist, 0, OrderNumberlist, 0, 2);
                                        string[] ordernumber = InverterEdgeV32.Program.OrderNumber(OrderNumberlist);
                                        string[] assettypedata = new string[7];
                                        Array.Copy(assetlist, 10, assettypedata, 0, 7);
                                        string[] typedata = InverterEdgeV32.Program.AessetType(assettypedata);
                                        System.Collections.ArrayList test = new System.Collections.ArrayList();
                                        string[] motor = new string[8];
                                        Array.Copy(assetlist, 2, motor, 0, 8);
                                        string[] motormessage = InverterEdgeV32.Program.MotorData(motor);
                                        test.Add(USSClientSturct[i].DeviceName);
                                        test.Add(USSClientSturct[i].InverterName);
                                        DateTime now = DateTime.Now;
                                        now = now.ToLocalTime();
                                        string month = now.ToString("yyyy_MM_dd");
                                        // The Substring result is not assigned, so the full date
                                        // is used: yyyy_MM_dd with the underscores replaced by
                                        // slashes.
                                        month.Substring(0, 7);
                                        test.Add(month.Replace("_", "/"));
                                        test.Add(USSClientSturct[i].HostIP);
                                        test.Add(USSClientSturct[i].CUName);
                                        test.Add("--");
                                        test.Add(USSClientSturct[i].InverterType);
                                        // Only the first three type values are used. The layout of
                                        // the asset row that AssetRecod receives depends on this
                                        // order.
                                        test.AddRange(typedata.Take(3).ToList());
                                        test.Add("1");
                                        test.AddRange(ordernumber);
                                        test.Add("-");
                                        test.AddRange(motormessage);
                                        test.Add("0");
                                        USSthread.AssetRecod(test);
                                        test.Clear();

                                        // The fixed-parameter record is the names, the date, then
                                        // the derating array. FixRecod splits it at index 27, so
                                        // the derating array must hold at least 24 entries.
                                        test.Add(USSClientSturct[i].DeviceName);
                                        test.Add(USSClientSturct[i].InverterName);
                                        test.Add(month.Replace("_", "/"));
                                        test.AddRange(derateCUdata);
                                        USSthread.FixRecod(test);
                                        test.Clear();
                                        USSClientSturct[i].USSpro.CUTime(USSClientSturct[i].InverterType);//获取一次变频器的时间
                                        // Marks the static information as written so later passes
                                        // take the real-data branch. A reconnection sets InforDone
                                        // back to false, which rewrites the static information.
                                        USSClientSturct[i].InforDone = true;
                                        break;
                                    default:
                                        MethodLibrary.WriteLog(MySQL.Logpath, "无法区分出类型");
                                        break;
                                }
                            }
                            else//实时数据
                            {
                                // After the event has first been set, this call returns at once.
                                // It only blocks if this thread gets here before any thread has
                                // called Set.
                                enventUSS.WaitOne();
                                // num is local to this thread and grows by one per real-data read.
                                // The check first runs when num reaches 1001, then again every
                                // 1000 reads after it is reset.
                                if (num > 1000)//每1000轮用于查询是否需要重启程序
                                {
                                    // The restart flag is column 15 of the first configuration
                                    // row. If the table has no rows, Rows[0] throws, and this call
                                    // is outside the try block below.
                                    string CUupdate = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLInverterConfigKey).Rows[0][15].ToString();
                                    num = 0;
                                    if (CUupdate == "1")
                                    {

                                        MySQL
                                        .UpdateLifeDays(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLInverterConfig, "UpdateFlag", "id", "0");
                                        MySQL.TruncateTable(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLAsset);
                                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "配置发生变化");
                                        // Before restarting, the flag is cleared and the asset
                                        // table is emptied, so the new process rebuilds it. On
                                        // systems other than Windows, the dll in the current
                                        // directory is started with dotnet; on Windows, the exe in
                                        // the application base folder is started. In both cases
                                        // the running process is then killed.
                                        if (!InverterEdgeV32.Program.windowsSystem)
                                        {

                                            Process.Start("dotnet", "\"" + Path.Combine(Environment.CurrentDirectory, "InverterEdgeNetCore.dll") + "\"");
                                            Process.GetCurrentProcess().Kill();
                                        }
                                        else
                                        {
                                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "配置发生变化，程序退出");
                                            Process.Start(new ProcessStartInfo
                                            {
                                                FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\InverterEdgeNetCore.exe",
                                                WindowStyle = ProcessWindowStyle.Minimized,
                                                Arguments = "",
                                            });
                                            Process.GetCurrentProcess().Kill();
                                          
                                        }
                                    }
                                }
                                // This check repeats the outer Connected test, so for a connected
                                // drive it always passes.
                                num++;
                                if (USSClientSturct[i].Connected==true)
                                {
                                    switch (USSClientSturct[i].InverterType)
                                    {
                                        case string a when a.IndexOf("G120", StringComparison.OrdinalIgnoreCase) >= 0:
                                            System.Collections.ArrayList report = new System.Collections.ArrayList();
                                            EventPublish.DataToProtocolStruct datatoprotocol = new EventPublish.DataToProtocolStruct();
                                            try
                                            {
                                               
                                                // The real-data row starts with four entries: the
                                                // names, the date and the time with milliseconds.
                                                // RealTimeData entries 0 to 18 follow at positions 4
                                                // to 22, so report[k] holds parameterdata[k - 4].
                                                report.Add(USSClientSturct[i].DeviceName);
                                                report.Add(USSClientSturct[i].InverterName);
                                                DateTime now = DateTime.Now;
                                                now = now.ToLocalTime();
                                                string month = now.ToString("yyyy_MM_dd");
                                                // month1 is the yyyy_MM part of the date. It is
                                                // appended to the table name, so rows go into a
                                                // table for each month.
                                                string month1 = month.Substring(0, 7);
                                                report.Add(month.Replace("_", "/"));
                                                report.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                                Stopwatch sw = new Stopwatch();
                                                sw.Start();
                                                string[] parameterdata = USSClientSturct[i].USSpro.RealTimeData(USSClientSturct[i].InverterType);//此处直接读取理论不会出现空
                                                sw.Stop();
                                                for (int j = 0; j <= 18; j++)
                                                {
                                                    report.Add(parameterdata[j].ToString());
                                                }
                                                // Position 7 is the fault flag, position 5 the fault
                                                // value and position 6 the alarm value. The watchers
                                                // are updated only while the flag is not "0".
                                                if (report[7].ToString() != "0")//vectorerro!=0有故障
                                                {
                                                    ArrayList currentfault = new ArrayList();
                                                    // currentfault refers to the same list as report, so
                                                    // replacing position 5 with the decoded fault text
                                                    // also changes the stored real-data row and the
                                                    // value given to monitor.
                                                    currentfault = report;
                                                    if (report[5].ToString() != "0")
                                                    {
                                                        currentfault[5] = "";
                                                        string[] currentfaultdata = USSClientSturct[i].USSpro.FaultCurrent(USSClientSturct[i].InverterType);
                                                        // FaultCurrent returns eight codes followed by their
                                                        // eight values. The loop stops at the first code
                                                        // that is "0".
                                                        for (int j = 0; j < 8; j++)
                                                        {
                                                            if (currentfaultdata[j] != "0")
                                                            {
                                                                // Each nonzero code becomes
                                                                // "code-binary/decimal/hex:". For example, code "7"
                                                                // with value "10" gives "7-1010/10/A:".
                                                                string binary = Convert.ToString(int.Parse(currentfaultdata[j + 8]), 2);//二进制
                                                                string Decimal = currentfaultdata[j + 8];  //十进制
                                                                string Hex = Convert.ToString(int.Parse(currentfaultdata[j + 8]), 16).ToUpper();//十六进制
                                                                string currentfault1 = currentfaultdata[j] + "-" + binary + "/" + Decimal + "/" + Hex;
                                                                currentfault[5] += currentfault1 + ":";
                                                            }
                                                            else
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        // Removes the trailing ':'. If the first code is
                                                        // "0", the text stays empty, Substring throws
                                                        // ArgumentOutOfRangeException, and the catch block
                                                        // below logs it, so nothing is stored for this drive
                                                        // on that pass.
                                                        currentfault[5] = currentfault[5].ToString().Substring(0, currentfault[5].ToString().Length - 1);
                                                    }
                                                    //触发故障发生
                                                    
                                                    CURecord[i].r2Data.r2status = report[4].ToString();
                                                    // The r2Data fields are filled before MyValue is
                                                    // set, because the setter passes r2Data to the
                                                    // handler.
                                                    CURecord[i].r2Data.DataToSQL = currentfault;
                                                    CURecord[i].r2Data.VectorType = USSClientSturct[i].InverterType;
                                                    CURecord[i].MyValue = report[4].ToString();
                                                    monitor[i].r2Data.DeviceName = USSClientSturct[i].DeviceName;
                                                    monitor[i].r2Data.InverterName = USSClientSturct[i].InverterName;
                                                    monitor1[i].r2Data = USSClientSturct[i];
                                                    
                                                    // monitor fires when the fault value returns to "0"
                                                    // and monitor1 when the alarm value does. Since
                                                    // position 5 may now hold the decoded text, a
                                                    // nonzero fault appears to monitor as that text.
                                                    monitor[i].MyValue = report[5].ToString();
                                                    monitor1[i].MyValue = report[6].ToString();
                                                }
                                                //功率相关的参数应该读取后，乘以一个系数得到真实值再存储    
                                                string UaCommand = parameterdata[19];
                                                // Entries 19 and 20 are not stored directly. They
                                                // are used only as divisors for the two calculated
                                                // values added below.
                                                string UbCommnd = parameterdata[20];
                                                float uaDC = 0, ubDC = 0;//这是用于控制的参数
                                                // With flag "2", position 12 is scaled before the
                                                // divisions, so both calculated values use the
                                                // scaled number.
                                                if (derateCUdata[0].ToString() == "2")
                                                {
                                                    report[12] = (Convert.ToSingle(report[12]) * Convert.ToSingle((derateCUdata[1])) / 100).ToString("0.00"); //有功功率
                                                }
                                                // A zero divisor leaves the value at 0. For example,
                                                // position 12 "40" with UaCommand "400" gives 0.10.
                                                if (Convert.ToSingle(UaCommand) != 0)
                                                {
                                                    uaDC = Convert.ToSingle(report[12]) / Convert.ToSingle(UaCommand);//A相功率除A相电压
                                                }
                                                if (Convert.ToSingle(UbCommnd) != 0)
                                                {
                                                    ubDC = Convert.ToSingle(report[12]) / Convert.ToSingle(UbCommnd);//B相功率除B相电压
                                                }
                                                // The calculated values and entries 21 to 23 are
                                                // appended as positions 23 to 27, giving 28 entries
                                                // in all.
                                                report.Add(uaDC.ToString("0.00"));//计算值
                                                report.Add(ubDC.ToString("0.00"));//计算值
                                                report.Add(parameterdata[21]);
                                                report.Add(parameterdata[22]);
                                                report.Add(parameterdata[23]);//响应时间

                                                // With flag "2", the current values at positions 9,
                                                // 13 and 14 are scaled by derating entry 2, and the
                                                // voltage values at positions 10, 11, 19 and 20 by
                                                // entry 1. Each result keeps two decimals.
                                                if (derateCUdata[0].ToString() == "2")
                                                {
                                                    report[9] = (Convert.ToSingle(report[9]) * Convert.ToSingle(derateCUdata[2]) / 100).ToString("0.00");//IA
                                                    report[10] = (Convert.ToSingle(report[10]) * Convert.ToSingle(derateCUdata[1]) / 100).ToString("0.00");//UasRMS
                                                    report[11] = (Convert.ToSingle(report[11]) * Convert.ToSingle(derateCUdata[1]) / 100).ToString("0.00");//UbsRMS
                                                    report[13] = (Convert.ToSingle(report[13]) * Convert.ToSingle(derateCUdata[2]) / 100).ToString("0.00");//IdAct
                                                    report[14] = (Convert.ToSingle(report[14]) * Convert.ToSingle(derateCUdata[2]) / 100).ToString("0.00");//IqAct
                                                    report[19] = (Convert.ToSingle(report[19]) * Convert.ToSingle(derateCUdata[1]) / 100).ToString("0.00");//UdcFil
                                                    report[20] = (Convert.ToSingle(report[20]) * Convert.ToSingle(derateCUdata[1]) / 100).ToString("0.00");//UdcAct
                                                    datatoprotocol.DatatoMySQL = report;
                                                }
                                                else
                                                {
                                                    datatoprotocol.DatatoMySQL = report;
                                                }

                                                datatoprotocol.SQLname = InverterEdgeV32.Program.SQLname;
                                                datatoprotocol.SQLTableName = InverterEdgeV32.Program.SQLRealDataSheetName + month1;
                                                datatoprotocol.Update = false;
                                                datatoprotocol.DeviceName = report[0].ToString();
                                                datatoprotocol.InverterName = report[1].ToString();
                                                EventPublish.DataToProtocols(datatoprotocol);
                                                // The list is cleared after it has been handed to
                                                // DataToProtocols, and a new list is created on the
                                                // next pass.
                                                report.Clear();
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure while reading, decoding or scaling is
                                                // logged, and the loop continues with the next
                                                // drive.
                                                MethodLibrary.WriteLog(MySQL.Logpath, "读取实时数据有误" + ex.StackTrace + "---" + ex);
                                                break;
                                            }

                                        default:
                                            MethodLibrary.WriteLog(MySQL.Logpath, "无法区分出类型");
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            
                            // A drive that is not connected gets one connection attempt per pass.
                            string ConnectRelust = USSClientSturct[i].USSpro.ConnectToDevice(USSClientSturct[i].HostIP, USSClientSturct[i].HostPort);
                            // Clearing InforDone makes the asset and fixed-parameter rows be
                            // written again once a connection succeeds.
                            USSClientSturct[i].InforDone = false;
                            if (ConnectRelust == "0")//通讯没有问题
                            {
                                
                                USSClientSturct[i].Connected = true;
                            }
                            else
                            {
                                USSClientSturct[i].Connected = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
