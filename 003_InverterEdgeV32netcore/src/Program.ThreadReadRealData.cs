/*
 * Polls drive units in an endless loop, reads each unit's parameters through
 * MethodLibrary.ReadInverterParameterwithIndexbyS7, and publishes each result as a timestamped row
 * through EventPublish.DataToProtocols, into a table named per unit family and month. The argument
 * is an array of ThreadParameterStruct entries. Each pass walks them in order, picks a branch by
 * VectorType, rescales some columns by P2000 when P505 is "2", and feeds the status and fault text
 * to MyClass and FaultClass watchers wired to r2Changed and FaultAlarmRecord. One ArrayList is
 * reused as the row buffer and cleared after each entry, so every branch relies on its index
 * layout: four header values first, then the read results from index 4. The locals Voltage and
 * Trace_Active carry state across entries and passes, so the CU branch can arm or read traces
 * based on the DC value last reported by another entry.
 */
using Dec;
using static InverterEdgeV32netcore.MethodLibrary;
using Newtonsoft.Json;
using NPOI.Util;
using OpcUaHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            public partial class ThreadStruct
            {
                /// <summary>
                /// Takes the entry array as a plain object and has no exit from its while(true)
                /// loop. Each pass runs inside a try, so a failure is logged and the loop goes on
                /// to the next pass. The wait, the buffer creation and the final pause sit outside
                /// that try.
                /// </summary>
                public void ThreadReadRealData(object data)
                {
                    // The cast throws InvalidCastException unless data is a
                    // ThreadParameterStruct[]. Every per-entry array below is sized from this
                    // count, so the loop index t1 lines up one-to-one with those arrays.
                    ThreadParameterStruct[] _data = (ThreadParameterStruct[])data;
                    // One ArrayList per entry, each seeded with that entry's r2 value.
                    ArrayList[] r2Data = new ArrayList[Enumerable.Count(_data)];
                    // Trace_Active survives across entries and passes. The status check sets it to
                    // true, it takes the return value of each Trace1Active call, and it is set
                    // back to false when a 4705 status of "4" triggers the fault trace readout.
                    bool Trace_Active = false;
                    // Holds, as text, the index 9 value last stored by a BLM, BLM_MV, SLM, ALM or
                    // MM-type entry; the CU trace logic compares it with 500. It starts at "100",
                    // so no arming happens until such an entry has been read. A supply entry
                    // placed after a CU entry in the array only affects that CU entry on the next
                    // pass.
                    string Voltage = "100";
                    // Counts failed connection checks for the whole life of the loop and is never
                    // reset, so only the first 99 are logged, while reconnect attempts go on after
                    // that.
                    int Client_N = 0;
                    for (int i = 0; i < Enumerable.Count(_data); i++)
                    {
                        r2Data[i] = new();
                        r2Data[i].Add(_data[i].r2);
                    }
                    List<string> Errorstring = new List<string>();
                    // One watcher serves every S120CU, G130CU and G150CU entry. Like every MyClass
                    // created here, its OnMyValueChanged is routed to r2Changed.
                    MyClass myclass = new MyClass();//内置控制系统状态及故障报警，
                    myclass.OnMyValueChanged += r2Changed;

                    // Shared by all SL150CU, GL150CU, GM150CU and GH150CU entries, so consecutive
                    // entries of these types overwrite each other's r2Data on this one instance.
                    MyClass mySL150CUclass = new MyClass();
                    mySL150CUclass.OnMyValueChanged += r2Changed;

                    // Shared by BLM and BLM_MV entries; it is fed only when index 7 of the row is
                    // not "0".
                    MyClass myBLMclass = new MyClass();
                    myBLMclass.OnMyValueChanged += r2Changed;

                    // Shared by all SLM entries, fed under the same index 7 condition as BLM.
                    MyClass mySLMclass = new MyClass();
                    mySLMclass.OnMyValueChanged += r2Changed;

                    // Shared by all ALM entries; the matching fault text goes to myFaultclass
                    // instead of an ALM-specific fault watcher.
                    MyClass myALMclass = new MyClass();
                    myALMclass.OnMyValueChanged += r2Changed;

                    // Per-entry watchers indexed by t1, used by the SL150MM branch. Each motor
                    // entry therefore keeps its own last status instead of sharing one instance.
                    MyClass[] myMMclass = new MyClass[Enumerable.Count(_data)];
                    for (int i = 0; i < Enumerable.Count(_data); i++)
                    {
                        myMMclass[i] = new MyClass();
                        myMMclass[i].OnMyValueChanged += r2Changed;
                    }
                    // Per-entry watchers for the S120MM, G120, G130MM, G150MM, GL150MM, GM150MM
                    // and GH150MM branch.
                    MyClass[] myMMclasswithwarning = new MyClass[Enumerable.Count(_data)];
                    for (int i = 0; i < Enumerable.Count(_data); i++)
                    {
                        myMMclasswithwarning[i] = new MyClass();
                        myMMclasswithwarning[i].OnMyValueChanged += r2Changed;
                    }
                    // FaultClass watchers are routed to FaultAlarmRecord. Their r2Data receives
                    // the whole entry array wrapped as the single element of a jagged array, and
                    // their MyValue receives the assembled fault text. This instance takes the ALM
                    // faults.
                    FaultClass myFaultclass = new FaultClass();//系统故障报警
                    myFaultclass.OnMyValueChanged += FaultAlarmRecord;

                    // Takes fault text from BLM and BLM_MV entries.
                    FaultClass myBLMFaultclass = new FaultClass();
                    myBLMFaultclass.OnMyValueChanged += FaultAlarmRecord;

                    // Takes fault text from SLM entries.
                    FaultClass mySLMFaultclass = new FaultClass();
                    mySLMFaultclass.OnMyValueChanged += FaultAlarmRecord;

                    // Per-entry fault watchers for the S120MM-style branch, indexed by t1.
                    FaultClass[] myMMFaultclass = new FaultClass[Enumerable.Count(_data)];
                    for (int i = 0; i < Enumerable.Count(_data); i++)
                    {
                        myMMFaultclass[i] = new FaultClass();
                        myMMFaultclass[i].OnMyValueChanged += FaultAlarmRecord;
                    }
                    // Per-entry fault watchers for the SL150MM branch, indexed by t1.
                    FaultClass[] myMMFaultWarningclass = new FaultClass[Enumerable.Count(_data)];
                    for (int i = 0; i < Enumerable.Count(_data); i++)
                    {
                        myMMFaultWarningclass[i] = new FaultClass();
                        myMMFaultWarningclass[i].OnMyValueChanged += FaultAlarmRecord;
                    }
                    // Signals envent once before the loop, so the first WaitOne below returns
                    // without any other code having to set it.
                    envent.Set();
                    // Pause in milliseconds taken before publishing in the CU, BLM, SLM, ALM and
                    // S120MM-style branches; the SL150CU and SL150MM branches publish without it.
                    // With six entries of the pausing kinds, a pass spends at least 6 × 50 = 300
                    // ms in these pauses.
                    int Delayms = 50;
                    while (true)
                    {
                        // Each pass starts only after WaitOne returns, so the polling rate after
                        // the first pass depends on whatever sets envent.
                        envent.WaitOne();
                        // A new row buffer for each pass; within the pass, every entry reuses this
                        // same list, and it is cleared after each entry.
                        ArrayList DatatoMySQL = new ArrayList();
                        // A fresh carrier is made for each entry of the pass. Fields a branch does
                        // not set, such as DeviceName, InverterName or MQTTtopic, keep their
                        // defaults.
                        EventPublish.DataToProtocolStruct datatosql = new EventPublish.DataToProtocolStruct();

                        // One try covers the whole pass. The BLM, SLM and both MM branches have no
                        // inner try, so an exception there ends the pass early and skips the
                        // remaining entries until the next signal.
                        try
                        {
                            // Entries are handled strictly in array order. The order matters
                            // because Voltage, which supply and motor entries set, feeds the trace
                            // decisions of CU entries.
                            for (int t1 = 0; t1 < Enumerable.Count(_data); t1++)
                            {
                                datatosql = new EventPublish.DataToProtocolStruct();

                                // The connection state of the first entry's client decides for
                                // every t1, and the reconnect in the else path also uses entry 0.
                                // The reads inside the branches go through _data[t1].Client.
                                if (_data[0].Client.client.Connected)
                                {
                                    Stopwatch caijiT1 = new();
                                    caijiT1.Start();
                                    ReadWriteResult readResult;
                                    ParameterStruct[] Para = new ParameterStruct[Enumerable.Count(_data[t1].parameters)];

                                    #region "逆变器，分割逆变器还有供电方式，添加数据道datatoMSQL中"
                                    /*逆变器读写必须做的工作
                                     *DataToSQL必备5个值，第1位逆变器机柜名字，第2位机架中的名字，第3位时间，第4为时间，第5位通信质量，
                                     */
                                    DatatoMySQL.Add(_data[t1].DeviceName);
                                    // After this, index 0 is DeviceName and index 1 is VectorName.
                                    // The date and time follow at 2 and 3, so the first read
                                    // result lands at index 4, which every branch stores as
                                    // r2status and passes to its watcher.
                                    DatatoMySQL.Add(_data[t1].VectorName);
                                    string date;
                                    DateTime dateTime = DateTime.Now;
                                    // DateTime.Now already has Kind Local, so ToLocalTime returns
                                    // the same value here.
                                    dateTime = dateTime.ToLocalTime();
                                    // The underscore form is kept for the table suffix; the date
                                    // column swaps the underscores for slashes.
                                    date = dateTime.ToString($"yyyy_MM_dd");
                                    // The first seven characters give year and month in the form
                                    // yyyy_MM, which is appended to each table name so that rows
                                    // go into one table per month.
                                    string path = date.Substring(0, 7);
                                    DatatoMySQL.Add(date.Replace("_", "/"));
                                    // Time column: HH:mm:ss, a space, then the millisecond count
                                    // unpadded plus "ms", so 7 ms is written as "7ms" rather than
                                    // "007ms".
                                    DatatoMySQL.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                    #endregion

                                    /***************
                                     ********* CU ***************************/
                                    #region "单CU，带calculated data"
                                    if (_data[t1].VectorType == "S120CU" || _data[t1].VectorType == "G130CU" || _data[t1].VectorType == "G150CU")
                                    {
                                        // Errors in this branch, including those in the trace
                                        // steps, are logged with a CU-specific message and do not
                                        // end the pass.
                                        try
                                        {
                                            Para = _data[t1].parameters;
                                            readResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                            // A null first result marks a failed read. The log
                                            // line then carries the reader's log text, both names
                                            // and the connection flag, and none of the regular
                                            // values are added.
                                            if (readResult.Readresult[0] == null)
                                                MethodLibrary.WriteLog(LogPath, readResult.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "CU读写错误," + _data[t1].Client.client.Connected);
                                            else
                                            {
                                                // Every result except the last is copied as read;
                                                // the last one is scaled separately below.
                                                for (int paravaule = 0; paravaule < Enumerable.Count(readResult.Readresult) - 1; paravaule++)
                                                {
                                                    DatatoMySQL.Add(readResult.Readresult[paravaule]);
                                                }
                                            }
                                            // The last result is divided by 100 and formatted with
                                            // two decimals, so a raw "12345" becomes "123.45".
                                            // This runs after either outcome of the null check
                                            // above.
                                            DatatoMySQL.Add((Convert.ToSingle(readResult.Readresult[Enumerable.Count(readResult.Readresult) - 1]) / 100).ToString("0.00"));

                                            // The row, the type and the index 4 status are stored
                                            // on the watcher first, and then MyValue receives that
                                            // same index 4 value.
                                            myclass.r2Data.DataToSQL = DatatoMySQL;
                                            myclass.r2Data.VectorType = _data[t1].VectorType;
                                            myclass.r2Data.r2status = DatatoMySQL[4].ToString();
                                            myclass.MyValue = DatatoMySQL[4].ToString();

                                            // CU rows go to the CU sheet name plus the month
                                            // suffix, with Update set to false.
                                            datatosql.SQLname = SQLname;
                                            datatosql.SQLTableName = SQLRealData_CUSheetName + path;
                                            datatosql.DatatoMySQL = DatatoMySQL;
                                            datatosql.Update = false;
                                            MethodLibrary.Delayms(Delayms);
                                            EventPublish.DataToProtocols(datatosql);
                                            #region "Trace 激活 9999所有的Trace激活"

                                            // Index 6, the third read value, is compared as text.
                                            // When it equals "2050" or "2070", 0 is written as i16
                                            // to parameter 4700 index 0 on inverter 1 through this
                                            // entry's client.
                                            if (DatatoMySQL[6].ToString() == "2050" || DatatoMySQL[6].ToString() == "2070")
                                            {
                                                ParameterStruct[] paramenterStructs = new ParameterStruct[1];
                                                paramenterStructs[0].ParameterValue = "0";
                                                paramenterStructs[0].InverterNo = 1;
                                                paramenterStructs[0].ParameterIndex = 0;
                                                paramenterStructs[0].ParameterNo = "4700";
                                                paramenterStructs[0].ParameterDataType = "i16";
                                                MethodLibrary.WriteInverterParameterwithIndexbyS7(_data[t1].Client, paramenterStructs);
                                            }
                                            #endregion

                                            // cuData keeps a copy of the finished row because
                                            // DatatoMySQL is cleared and reused right after. The
                                            // copy is used only for the log written when the 4705
                                            // status reads "0".
                                            ArrayList cuData = new ArrayList();
                                            cuData.AddRange(DatatoMySQL);
                                            DatatoMySQL.Clear();
                                            #region "trace激活"
                                    
                                            // One request reads three values: parameter 4705 at
                                            // indices 0 and 1, then 4710 index 0. In
                                            // TraceResult.Readresult, slots 0 and 1 hold the two
                                            // 4705 values and slot 2 holds 4710. The inverter
                                            // number comes from the first entry's first parameter,
                                            // while the client is this entry's.
                                            ParameterStruct[] ParameterStructsTraceActive = new ParameterStruct[3];
                                            for (int paravaule = 0; paravaule < 2; paravaule++)
                                            {
                                                ParameterStructsTraceActive[paravaule].InverterNo = _data[0].parameters[0].InverterNo;
                                                ParameterStructsTraceActive[paravaule].ParameterNo = "4705";
                                                ParameterStructsTraceActive[paravaule].ParameterDataType = "i16";
                                                ParameterStructsTraceActive[paravaule].ParameterIndex = paravaule;
                                            }
                                            ParameterStructsTraceActive[2].InverterNo = _data[0].parameters[0].InverterNo;
                                            ParameterStructsTraceActive[2].ParameterNo = "4710";
                                            ParameterStructsTraceActive[2].ParameterDataType = "i16";
                                            ParameterStructsTraceActive[2].ParameterIndex = 0;
                                            ReadWriteResult TraceResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, ParameterStructsTraceActive);
                                            // Slot 0 "2" together with slot 2 "8" or "6" arms the
                                            // flag; this check can only set it to true, never to
                                            // false.
                                            if (TraceResult.Readresult[0] == "2")
                                            {
                                                if (TraceResult.Readresult[2] == "8" || TraceResult.Readresult[2] == "6")
                                                    Trace_Active = true;
                                            }
                                            /****************** 报错记录Trace ******************/
                                            if (TraceResult.Readresult[0] == "4")
                                            {
                                                // The readout runs only if the flag was set earlier,
                                                // by the check above in this or a previous pass or
                                                // by Trace1Active. The flag is cleared before the
                                                // readout, so one armed trace is read only once.
                                                if (Trace_Active)
                                                {
                                                    Stopwatch StopWatch = new Stopwatch();
                                                    StopWatch.Start();
                                                    MethodLibrary.WriteLog(MySQL.Logpath, "读取trace数据");
                                                    Trace_Active = false;
                                                    // Reads through the first entry's client and device
                                                    // name. VectorName and VectorType come from trace1
                                                    // at position Auxnumber[t1], so Auxnumber needs an
                                                    // element for every entry index.
                                                    RecordInverterFaultTriggerTraceDataByAll(_data[0].Client, _data[0].DeviceName, _data[0].trace1.VectorName[(Auxnumber[t1])].ToString(), _data[0].trace1.VectorType[Auxnumber[t1]].ToString());
                                                    StopWatch.Stop();
                                                }
                                            }
                                            /****************** 充电完毕，激活Trace ******************/
                                            if (TraceResult.Readresult[2] == "2")
                                            {
                                                // Re-arming when slot 2 reads "2" needs Voltage
                                                // above 500, so with the starting "100" it cannot
                                                // fire before a supply or motor entry has been read.
                                                // The 5 s wait holds up the whole pass, including
                                                // all later entries.
                                                if (Convert.ToSingle(Voltage) > 500)
                                                {
                                                    MethodLibrary.Delayms(5000);
                                                    // Trace1Active receives this entry's client, the
                                                    // trace inverter number at Auxnumber[t1] converted
                                                    // to Int16, the matching trace type and the first
                                                    // entry's VectorName; its return value replaces
                                                    // Trace_Active.
                                                    Trace_Active = Trace1Active(_data[t1].Client, Convert.ToInt16(_data[0].trace1.TraceInverterNo[Auxnumber[t1]]),
                                                        _data[0].trace1.VectorType[Auxnumber[t1]].ToString(), _data[0].VectorName);
                                                    MethodLibrary.WriteLog(MySQL.Logpath, "更改了电容trace，主线程激活trace" + Trace_Active.ToString());
                                                }
                                            }
                                            /****************** 重新Trace激活 ******************/
                                            else if (TraceResult.Readresult[0] != "1" && TraceResult.Readresult[0] != "2" && TraceResult.Readresult[0] != "3" && _data[t1].traceon && Convert.ToSingle(Voltage) > 500)
                                            {
                                                // This else-if branch runs only when slot 2 is not
                                                // "2", slot 0 is none of "1", "2" or "3", traceon is
                                                // set and Voltage is above 500. For example, slot 0
                                                // "0" with Voltage "620" and traceon true lands
                                                // here. It logs the status, names, host, Auxnumber
                                                // and voltage before re-arming.
                                                MethodLibrary.WriteLog(LogPath, "主线程trace的状态：" + TraceResult.Readresult[0] + "," + _data[t1].VectorName + "," + _data[t1].HostIP +
                                                    "," + Auxnumber[t1].ToString() + ",电压" + Voltage);
                                                if (Convert.ToSingle(Voltage) > 500)
                                                {
                                                    // The same 5 s wait and re-arm as in the branch
                                                    // above, followed by its own log line.
                                                    MethodLibrary.Delayms(5000);
                                                    Trace_Active = Trace1Active(_data[t1].Client, Convert.ToInt16(_data[0].trace1.TraceInverterNo[Auxnumber[t1]]),
                                                        _data[0].trace1.VectorType[Auxnumber[t1]].ToString(), _data[0].VectorName);
                                                    MethodLibrary.WriteLog(MySQL.Logpath, "主线程激活trace" + Trace_Active.ToString());
                                                }
                                            }


                                            /****************** 充电完毕记录Trace ******************/
                                            if (TraceResult.Readresult[1] == "4")
                                            {
                                                // Slot 1 of 4705 equal to "4" reads the current
                                                // trace through the first entry's client, with
                                                // trace1's device name rather than the entry's.
                                                // Afterwards 0 is written to parameter 4700 index 1
                                                // on inverter 1.
                                                RecordCurrentTraceData(_data[0].Client, _data[0].trace1.DeviceName, _data[0].trace1.VectorName[(Auxnumber[t1])].ToString(), _data[0].trace1.VectorType[(Auxnumber[t1])].ToString());
                                                ParameterStruct[] Para2 = new ParameterStruct[1];
                                                Para2[0].InverterNo = 1;
                                                Para2[0].ParameterIndex = 1;
                                                Para2[0].ParameterValue = "0";
                                                Para2[0].ParameterDataType = "i16";
                                                Para2[0].ParameterNo = "4700";
                                                MethodLibrary.WriteInverterParameterwithIndexbyS7(_data[0].Client, Para2);
                                            }

                                            // When slot 0 reads "0" and Voltage is above 500, the
                                            // saved CU row is logged. The ToArray(typeof(string))
                                            // call needs every element of cuData to be a string.
                                            if (TraceResult.Readresult[0] == "0" && Convert.ToSingle(Voltage) > 500)
                                            {
                                                MethodLibrary.WriteLog(LogPath, "r4705=0,看看其他参数" + string.Join(",", (string[])cuData.ToArray(typeof(string))));
                                            }
                                            #endregion
                                        }
                                        catch (Exception ex) { MethodLibrary.WriteLog(LogPath, "读写CU参数有误1" + ex.ToString()); }
                                    }
                                    #endregion
                                    /***************
                                    *********SL150CU code ***************************/

                                    #region "多CU，不带DCP"
                                    if (_data[t1].VectorType == "SL150CU" || _data[t1].VectorType == "GL150CU" || _data[t1].VectorType == "GM150CU" || _data[t1].VectorType == "GH150CU")
                                    {
                                        // Reads and scales exactly like the CU branch, but with
                                        // its own shared watcher, no pause before publishing and
                                        // no trace handling; the rows go to the same CU table.
                                        try
                                        {
                                            Para = _data[t1].parameters;
                                            readResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                            if (readResult.Readresult[0] == null)
                                                MethodLibrary.WriteLog(LogPath, readResult.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "CU读写错误," + _data[t1].Client.client.Connected);
                                            else
                                            {
                                                for (int paravaule = 0; paravaule < Enumerable.Count(readResult.Readresult) - 1; paravaule++)
                                                {
                                                    DatatoMySQL.Add(readResult.Readresult[paravaule]);
                                                }
                                            }
                                            // The last value is scaled by 1/100 as in the CU
                                            // branch, so "980" becomes "9.80".
                                            DatatoMySQL.Add((Convert.ToSingle(readResult.Readresult[Enumerable.Count(readResult.Readresult) - 1]) / 100).ToString("0.00"));

                                            mySL150CUclass.r2Data.DataToSQL = DatatoMySQL;
                                            mySL150CUclass.r2Data.VectorType = _data[t1].VectorType;
                                            mySL150CUclass.r2Data.r2status = DatatoMySQL[4].ToString();
                                            mySL150CUclass.MyValue = DatatoMySQL[4].ToString();

                                            datatosql.SQLname = SQLname;
                                            datatosql.SQLTableName = SQLRealData_CUSheetName + path;
                                            datatosql.DatatoMySQL = DatatoMySQL;
                                            datatosql.Update = false;
                                            EventPublish.DataToProtocols(datatosql);

                                            // Cleared so the next entry starts from an empty row.
                                            DatatoMySQL.Clear();
                                        }
                                        catch (Exception ex) { MethodLibrary.WriteLog(LogPath, "写入SL150CU出错" + ex); }
                                    }
                                    #endregion


                                    /***************
                                    *********blm code ***************************/

                                    #region "BLM，多BLM"
                                    /******************* 读取UDC ***************/
                                    if (_data[t1].VectorType == "BLM" || _data[t1].VectorType == "BLM_MV")
                                    {
                                        // BLM and BLM_MV read the entry's full parameter list
                                        // without a try of their own, so an exception here ends
                                        // the rest of the pass through the outer catch.
                                        Para = _data[t1].parameters;
                                        readResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        // Unlike the CU branches, every result is kept and the
                                        // last one is not divided by 100. Each null is logged and
                                        // skipped on its own, so one missing value shifts every
                                        // later value down by one index.
                                        for (int paravaule = 0; paravaule < Enumerable.Count(readResult.Readresult); paravaule++)
                                        {
                                            if (readResult.Readresult[paravaule] == null) MethodLibrary.WriteLog(LogPath, readResult.log);
                                            else
                                                DatatoMySQL.Add(readResult.Readresult[paravaule]);
                                        }
                                        #region "BLM code 检测跳机情况"
                                        // Index 7 is the trigger: when it is not "0", the fault
                                        // and alarm columns at indices 5 and 6 are rewritten and
                                        // both BLM watchers are fed.
                                        if (DatatoMySQL[7].ToString() != "0")
                                        {
                                            ArrayList Error = new ArrayList();//myBLMFaultclass
                                            // After this assignment, Error refers to the same list
                                            // as DatatoMySQL, so writing Error[5] and Error[6]
                                            // changes the row that is published below.
                                            Error = DatatoMySQL;
                                            // A non-zero index 5 is replaced by text built from
                                            // eight indices of parameter 947 and eight of
                                            // parameter 949, read on the entry's first inverter
                                            // number.
                                            if (DatatoMySQL[5].ToString() != "0")
                                            {
                                                Error[5] = "";
                                                ParameterStruct[] PS = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS[par].ParameterNo = "947";
                                                    PS[par].ParameterIndex = par;
                                                    PS[par].ParameterDataType = "u32";
                                                    PS[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Fualt = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS);
                                                ParameterStruct[] PS1 = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS1[par].ParameterNo = "949";
                                                    PS1[par].ParameterIndex = par;
                                                    PS1[par].ParameterDataType = "u32";
                                                    PS1[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Info = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS1);
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    // Pairs are taken in order up to the first 947 value
                                                    // of "0"; later indices are not examined even if
                                                    // they are non-zero.
                                                    if (Fualt.Readresult[par] == "0") break;
                                                    else
                                                    {

                                                        string Infostring = Convert.ToString(Int32.Parse(Info.Readresult[par]), 2);//二进制
                                                        string fualtstring = Info.Readresult[par];//十进制
                                                        string fualtstring1 = Convert.ToString(Int32.Parse(Info.Readresult[par]), 16).ToUpper(); //十六进制

                                                        // Each pair becomes F, the 947 value, a dash, then
                                                        // the 949 value in binary, decimal and uppercase hex
                                                        // separated by slashes, plus a colon. For example,
                                                        // 947 = "123" and 949 = "10" give "F123-1010/10/A:".
                                                        string Errorstings = "F" + Fualt.Readresult[par] + "-" + Infostring + "/" + fualtstring + "/" + fualtstring1;
                                                        Error[5] = Error[5] + Errorstings + ":";
                                                    }
                                                }
                                                // Drops the trailing colon, so two pairs read
                                                // "F123-1010/10/A:F45-1/1/1", with a colon only
                                                // between them.
                                                Error[5] = Error[5].ToString().Substring(0, Error[5].ToString().Length - 1);
                                            }
                                            if (DatatoMySQL[6].ToString() != "0")
                                            {
                                                // A non-zero alarm at index 6 gets an "A" prefix, so
                                                // "207" becomes "A207"; the value itself is not
                                                // looked up.
                                                Error[6] = "A" + Error[6];
                                            }
                                            // The BLM watcher receives the rewritten row, the type
                                            // and the index 4 status before its MyValue is set.
                                            myBLMclass.r2Data.DataToSQL = Error;
                                            myBLMclass.r2Data.VectorType = _data[t1].VectorType;
                                            myBLMclass.r2Data.r2status = DatatoMySQL[4].ToString();
                                            myBLMclass.MyValue = DatatoMySQL[4].ToString();
                                            // The inner array allocated on the next line is
                                            // replaced at once by _data, so the fault watcher gets
                                            // the whole entry array as the only element of a
                                            // jagged array. Its MyValue is the fault text now at
                                            // index 5.
                                            ThreadParameterStruct[][] Mailstruct = new ThreadParameterStruct[1][];
                                            Mailstruct[0] = new ThreadParameterStruct[Enumerable.Count(_data)];
                                            Mailstruct[0] = _data;
                                            myBLMFaultclass.r2Data = Mailstruct;
                                            myBLMFaultclass.MyValue = DatatoMySQL[5].ToString();

                                        }
                                        #endregion

                                        datatosql.SQLname = SQLname;
                                        datatosql.SQLTableName = SQLRealData_BLMSheetName + path;
                                        // With P505 "2", index 9 is multiplied by P2000[1] and
                                        // divided by 100: 50 with P2000[1] = "600" gives "300.00".
                                        // With any other P505, the row is published as read.
                                        if (_data[t1].P505 == "2")
                                        {
                                            DatatoMySQL[9] = (Convert.ToSingle(DatatoMySQL[9]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00"); ;
                                            datatosql.DatatoMySQL = DatatoMySQL;

                                        }
                                        else { datatosql.DatatoMySQL = DatatoMySQL; }
                                        datatosql.Update = false;
                                        // Voltage takes index 9 after any scaling, so when P505 is
                                        // "2" the CU trace checks compare 500 against the scaled
                                        // value.
                                        Voltage = DatatoMySQL[9].ToString();
                                        MethodLibrary.Delayms(Delayms);
                                        EventPublish.DataToProtocols(datatosql);

                                        DatatoMySQL.Clear();
                                    }
                                    #endregion

                                    /***************
                                   ********* SLM ***************************/
                                    #region "多SLM"
                                    if (_data[t1].VectorType == "SLM")
                                    {
                                        // SLM reads and keeps values the same way as BLM, also
                                        // without a try of its own.
                                        Para = _data[t1].parameters;
                                        readResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        for (int paravaule = 0; paravaule < Enumerable.Count(readResult.Readresult); paravaule++)
                                        {
                                            if (readResult.Readresult[paravaule] == null) MethodLibrary.WriteLog(LogPath, readResult.log);
                                            else
                                                DatatoMySQL.Add(readResult.Readresult[paravaule]);
                                        }
                                        #region "SLM code 检测跳机情况"
                                        // The same fault and alarm rewriting as for BLM, fed to
                                        // mySLMclass and mySLMFaultclass.
                                        if (DatatoMySQL[7].ToString() != "0")
                                        {
                                            ArrayList Error = new ArrayList();//myslmFaultclass
                                            Error = DatatoMySQL;
                                            if (DatatoMySQL[5].ToString() != "0")
                                            {
                                                Error[5] = "";
                                                ParameterStruct[] PS = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS[par].ParameterNo = "947";
                                                    PS[par].ParameterIndex = par;
                                                    PS[par].ParameterDataType = "u32";
                                                    PS[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Fualt = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS);
                                                ParameterStruct[] PS1 = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS1[par].ParameterNo = "949";
                                                    PS1[par].ParameterIndex = par;
                                                    PS1[par].ParameterDataType = "u32";
                                                    PS1[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Info = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS1);
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    if (Fualt.Readresult[par] == "0") break;
                                                    else
                                                    {

                                                        string Infostring = Convert.ToString(Int32.Parse(Info.Readresult[par]), 2);//二进制
                                                        string fualtstring = Info.Readresult[par];//十进制
                                                        string fualtstring1 = Convert.ToString(Int32.Parse(Info.Readresult[par]), 16).ToUpper(); //十六进制

                                                        string Errorstings = "F" + Fualt.Readresult[par] + "-" + Infostring + "/" + fualtstring + "/" + fualtstring1;
                                                        Error[5] = Error[5] + Errorstings + ":";
                                                    }
                                                }
                                                Error[5] = Error[5].ToString().Substring(0, Error[5].ToString().Length - 1);
                                            }
                                            if (DatatoMySQL[6].ToString() != "0")
                                            {
                                                Error[6] = "A" + Error[6];
                                            }
                                            mySLMclass.r2Data.DataToSQL = Error;
                                            mySLMclass.r2Data.VectorType = _data[t1].VectorType;
                                            mySLMclass.r2Data.r2status = DatatoMySQL[4].ToString();
                                            mySLMclass.MyValue = DatatoMySQL[4].ToString();
                                            ThreadParameterStruct[][] Mailstruct = new ThreadParameterStruct[1][];
                                            Mailstruct[0] = new ThreadParameterStruct[Enumerable.Count(_data)];
                                            Mailstruct[0] = _data;
                                            mySLMFaultclass.r2Data = Mailstruct;
                                            mySLMFaultclass.MyValue = DatatoMySQL[5].ToString();

                                        }
                                        #endregion

                                        datatosql.SQLname = SQLname;
                                        datatosql.SQLTableName = SQLRealData_SLMSheetName + path;
                                        // With P505 "2", six columns are scaled: 9, 14 and 15 by
                                        // P2000[1], 10 by P2000[0], 11 by P2000[2] and 12 by
                                        // P2000[4]. Index 13 is left as read, and P2000 needs at
                                        // least five elements on this path.
                                        if (_data[t1].P505 == "2")
                                        {
                                            DatatoMySQL[9] = (Convert.ToSingle(DatatoMySQL[9]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00"); //UDC
                                            DatatoMySQL[10] = (Convert.ToSingle(DatatoMySQL[10]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");//IDC
                                            DatatoMySQL[11] = (Convert.ToSingle(DatatoMySQL[11]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");//sload
                                            DatatoMySQL[12] = (Convert.ToSingle(DatatoMySQL[12]) * Convert.ToSingle(_data[t1].P2000[4]) / 100).ToString("0.00");//ishare
                                            DatatoMySQL[14] = (Convert.ToSingle(DatatoMySQL[14]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");//UIN
                                            DatatoMySQL[15] = (Convert.ToSingle(DatatoMySQL[15]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");//UOUT
                                            datatosql.DatatoMySQL = DatatoMySQL;

                                        }
                                        else { datatosql.DatatoMySQL = DatatoMySQL; }
                                        datatosql.Update = false;
                                        // Unlike the CU and BLM branches, this carrier also gets
                                        // DeviceName and InverterName, taken from row indices 0
                                        // and 1.
                                        datatosql.DeviceName = DatatoMySQL[0].ToString();
                                        datatosql.InverterName = DatatoMySQL[1].ToString();
                                        // The scaled index 9 becomes the Voltage that the CU trace
                                        // logic compares with 500.
                                        Voltage = DatatoMySQL[9].ToString();
                                        MethodLibrary.Delayms(Delayms);
                                        EventPublish.DataToProtocols(datatosql);

                                        DatatoMySQL.Clear();
                                    }
                                    #endregion
                                    /***************
                                   ********* ALM ***************************/
                                    #region "ALM，多ALM不带DCP"
                                    if (_data[t1].VectorType == "ALM")
                                    {
                                        try
                                        {
                                            // ALM has its own try, so a failure is logged together
                                            // with the row read so far and the pass continues with
                                            // the next entry.
                                            Para = _data[t1].parameters;
                                            readResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);

                                            // The same null check as in the CU branches: on
                                            // failure nothing is added, so the row holds only the
                                            // four header values.
                                            if (readResult.Readresult[0] == null)
                                                MethodLibrary.WriteLog(LogPath, readResult.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "alm读写错误," + _data[t1].Client.client.Connected);
                                            else
                                            {
                                                // On success every result is kept, with no 1/100
                                                // scaling of the last one.
                                                for (int paravaule = 0; paravaule < Enumerable.Count(readResult.Readresult); paravaule++)
                                                {
                                                    DatatoMySQL.Add(readResult.Readresult[paravaule]);
                                                }
                                            }

                                            #region "ALM code 检测跳机情况"
                                            // The same fault and alarm rewriting as for BLM; the
                                            // row goes to myALMclass and the fault text to
                                            // myFaultclass.
                                            if (DatatoMySQL[7].ToString() != "0")
                                            {
                                                ArrayList Error = new ArrayList();
                                                Error = DatatoMySQL;
                                                if (DatatoMySQL[5].ToString() != "0")
                                                {
                                                    Error[5] = "";
                                                    ParameterStruct[] PS = new ParameterStruct[8];
                                                    for (int par = 0; par < 8; par++)
                                                    {
                                                        PS[par].ParameterNo = "947";
                                                        PS[par].ParameterIndex = par;
                                                        PS[par].ParameterDataType = "u32";
                                                        PS[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                    }
                                                    ReadWriteResult Fualt = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS);
                                                    ParameterStruct[] PS1 = new ParameterStruct[8];
                                                    for (int par = 0; par < 8; par++)
                                                    {
                                                        PS1[par].ParameterNo = "949";
                                                        PS1[par].ParameterIndex = par;
                                                        PS1[par].ParameterDataType = "u32";
                                                        PS1[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                    }
                                                    ReadWriteResult Info = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS1);
                                                    for (int par = 0; par < 8; par++)
                                                    {
                                                        if (Fualt.Readresult[par] == "0") break;
                                                        else
                                                        {

                                                            string Infostring = Convert.ToString(Int32.Parse(Info.Readresult[par]), 2);//二进制
                                                            string fualtstring = Info.Readresult[par];//十进制
                                                            string fualtstring1 = Convert.ToString(Int32.Parse(Info.Readresult[par]), 16).ToUpper(); //十六进制

                                                            string Errorstings = "F" + Fualt.Readresult[par] + "-" + Infostring + "/" + fualtstring + "/" + fualtstring1;
                                                            Error[5] = Error[5] + Errorstings + ":";
                                                        }
                                                    }
                                                    Error[5] = Error[5].ToString().Substring(0, Error[5].ToString().Length - 1);
                                                }
                                                if (DatatoMySQL[6].ToString() != "0")
                                                {
                                                    Error[6] = "A" + Error[6];
                                                }
                                                myALMclass.r2Data.DataToSQL = Error;
                                                myALMclass.r2Data.VectorType = _data[t1].VectorType;
                                                myALMclass.r2Data.r2status = DatatoMySQL[4].ToString();
                                                myALMclass.MyValue = DatatoMySQL[4].ToString();
                                                ThreadParameterStruct[][] Mailstruct = new ThreadParameterStruct[1][];
                                                Mailstruct[0] = new ThreadParameterStruct[Enumerable.Count(_data)];
                                                Mailstruct[0] = _data;
                                                myFaultclass.r2Data = Mailstruct;
                                                myFaultclass.MyValue = DatatoMySQL[5].ToString();

                                            }
                                            #endregion

                                            datatosql.SQLname = SQLname;
                                            datatosql.SQLTableName = SQLRealData_ALMSheetName + path;
                                            // The same P505 "2" scaling as for SLM, plus index 17
                                            // by P2000[1].
                                            if (_data[t1].P505 == "2")
                                            {
                                                DatatoMySQL[9] = (Convert.ToSingle(DatatoMySQL[9]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");
                                                DatatoMySQL[10] = (Convert.ToSingle(DatatoMySQL[10]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");
                                                DatatoMySQL[11] = (Convert.ToSingle(DatatoMySQL[11]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");
                                                DatatoMySQL[12] = (Convert.ToSingle(DatatoMySQL[12]) * Convert.ToSingle(_data[t1].P2000[4]) / 100).ToString("0.00");
                                                DatatoMySQL[14] = (Convert.ToSingle(DatatoMySQL[14]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");
                                                DatatoMySQL[15] = (Convert.ToSingle(DatatoMySQL[15]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");
                                                DatatoMySQL[17] = (Convert.ToSingle(DatatoMySQL[17]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");

                                                datatosql.DatatoMySQL = DatatoMySQL;
                                            }
                                            else { datatosql.DatatoMySQL = DatatoMySQL; }
                                            datatosql.Update = false;
                                            datatosql.DeviceName = DatatoMySQL[0].ToString();
                                            datatosql.InverterName = DatatoMySQL[1].ToString();
                                            // The scaled index 9 becomes the Voltage used by the
                                            // CU trace logic.
                                            Voltage = DatatoMySQL[9].ToString();
                                            // The carrier is renewed for each entry, so this
                                            // topic applies only to this row.
                                            datatosql.MQTTtopic = "Realdata_ALM";
                                            MethodLibrary.Delayms(Delayms);
                                            EventPublish.DataToProtocols(datatosql);

                                            DatatoMySQL.Clear();
                                        }
                                        catch (Exception ex) { MethodLibrary.WriteLog(LogPath, "ALM读写有误," + string.Join(",", (string[])DatatoMySQL.ToArray(typeof(string))) + ex.ToString()); }
                                    }
                                    #endregion
                                    /***************
                                    *********MM code ***************************/

                                    #region "读取MM的信息"
                                    if (_data[t1].VectorType == "S120MM"
                                             || _data[t1].VectorType == "G120"
                                             || _data[t1].VectorType == "G130MM"
                                             || _data[t1].VectorType == "G150MM"
                                             || _data[t1].VectorType == "GL150MM"
                                             || _data[t1].VectorType == "GM150MM"
                                             || _data[t1].VectorType == "GH150MM")
                                    {
                                        #region "mm数据读取"
                                        // These types read their list in two requests: the first
                                        // fifteen parameters, then the rest. The entry needs more
                                        // than fifteen parameters, and the second request needs at
                                        // least eight results because slots 3 to 7 are used
                                        // further down.
                                        ReadWriteResult readResult1;
                                        ReadWriteResult readResult2;
                                        Para = new ParameterStruct[15];
                                        for (int i = 0; i < 15; i++)
                                        {
                                            Para[i] = _data[t1].parameters[i];
                                        }
                                        readResult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        // A failed first request adds nothing and shifts every
                                        // later index. A successful one adds all fifteen results
                                        // at indices 4 to 18.
                                        if (readResult1.Readresult[0] == null)
                                            MethodLibrary.WriteLog(LogPath, readResult1.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "MM1读写错误," + _data[t1].Client.client.Connected);
                                        else
                                        {
                                            for (int paravaule = 0; paravaule < Enumerable.Count(readResult1.Readresult); paravaule++)
                                            {
                                                DatatoMySQL.Add(readResult1.Readresult[paravaule]);
                                            }
                                        }
                                        // The second request takes parameter 15 onward, so 23
                                        // parameters give an 8-element request.
                                        Para = new ParameterStruct[Enumerable.Count(_data[t1].parameters) - 15];
                                        for (int i = 15; i < Enumerable.Count(_data[t1].parameters); i++)
                                        {
                                            Para[i - 15] = _data[t1].parameters[i];
                                        }
                                        readResult2 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        if (readResult2.Readresult[0] == null) MethodLibrary.WriteLog(LogPath, readResult2.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "MM2读写错误," + _data[t1].Client.client.Connected);
                                        else
                                        {
                                            // Every result except the last five goes into the row.
                                            // With eight results, slots 0 to 2 land at indices 19
                                            // to 21, slots 3 and 4 are kept as Uac and Iac, and
                                            // slots 5 to 7 are added at the end.
                                            for (int paravaule = 0; paravaule < Enumerable.Count(readResult2.Readresult) - 5; paravaule++)
                                            {
                                                DatatoMySQL.Add(readResult2.Readresult[paravaule]);
                                            }
                                        }
                                        #endregion

                                        /***************
                       *********MM DC-link effect***************************/
                                        #region "直流环节修正系数"
                                        if (DatatoMySQL[8].ToString() == "0")
                                        {
                                            // A "0" at index 8 is logged as a lost link. The
                                            // entry's client is then disconnected and reconnected
                                            // to the first entry's host with the arguments 0, 0,
                                            // and the rest of the branch still runs on the values
                                            // already read.
                                            MethodLibrary.WriteLog(LogPath, "断线了，重新连接一次,IP地址" + _data[0].HostIP + "," + DatatoMySQL[0]?.ToString() + "," + DatatoMySQL[1]?.ToString());
                                            _data[t1].Client.client.Disconnect();
                                            _data[t1].Client.client.ConnectTo(_data[0].HostIP, 0, 0);
                                        }
                                        // Uac and Iac are slots 3 and 4 of the second request.
                                        // With eight results they are held out of the row and
                                        // serve only as divisors below.
                                        string Uac = readResult2.Readresult[3]; string Iac = readResult2.Readresult[4];
                                        // The same fault and alarm rewriting as for BLM, fed to
                                        // this entry's own watchers myMMclasswithwarning[t1] and
                                        // myMMFaultclass[t1].
                                        if (DatatoMySQL[7].ToString() != "0")
                                        {
                                            ArrayList Error = new ArrayList();//myMMFaultclass
                                            Error = DatatoMySQL;
                                            if (DatatoMySQL[5].ToString() != "0")
                                            {
                                                Error[5] = "";
                                                ParameterStruct[] PS = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS[par].ParameterNo = "947";
                                                    PS[par].ParameterIndex = par;
                                                    PS[par].ParameterDataType = "u32";
                                                    PS[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Fualt = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS);
                                                ParameterStruct[] PS1 = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS1[par].ParameterNo = "949";
                                                    PS1[par].ParameterIndex = par;
                                                    PS1[par].ParameterDataType = "u32";
                                                    PS1[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Info = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS1);
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    if (Fualt.Readresult[par] == "0") break;
                                                    else
                                                    {

                                                        string Infostring = Convert.ToString(Int32.Parse(Info.Readresult[par]), 2);//二进制
                                                        string fualtstring = Info.Readresult[par];//十进制
                                                        string fualtstring1 = Convert.ToString(Int32.Parse(Info.Readresult[par]), 16).ToUpper(); //十六进制

                                                        string Errorstings = "F" + Fualt.Readresult[par] + "-" + Infostring + "/" + fualtstring + "/" + fualtstring1;
                                                        Error[5] = Error[5] + Errorstings + ":";
                                                    }
                                                }
                                                Error[5] = Error[5].ToString().Substring(0, Error[5].ToString().Length - 1);
                                            }
                                            if (DatatoMySQL[6].ToString() != "0")
                                            {
                                                Error[6] = "A" + Error[6];
                                            }
                                            myMMclasswithwarning[t1].r2Data.r2status = DatatoMySQL[4].ToString();
                                            myMMclasswithwarning[t1].r2Data.DataToSQL = Error;
                                            myMMclasswithwarning[t1].r2Data.VectorType = _data[t1].VectorType;
                                            myMMclasswithwarning[t1].MyValue = DatatoMySQL[4].ToString();
                                            ThreadParameterStruct[][] Mailstruct = new ThreadParameterStruct[1][];
                                            Mailstruct[0] = new ThreadParameterStruct[Enumerable.Count(_data)];
                                            Mailstruct[0] = _data;
                                            myMMFaultclass[t1].r2Data = Mailstruct;
                                            myMMFaultclass[t1].MyValue = DatatoMySQL[5].ToString();

                                        }
                                        // QualityParameter is a two-column table of parameter
                                        // number and data type, so Length / 2 is its row count. A
                                        // 3×2 table gives three reads, all at index 0 on the
                                        // entry's first inverter number.
                                        ParameterStruct[] Para3 = new ParameterStruct[QualityParameter.Length / 2];
                                        ReadWriteResult readResult3 = new ReadWriteResult();
                                        for (int i = 0; i < QualityParameter.Length / 2; i++)
                                        {
                                            Para3[i].InverterNo = _data[t1].parameters[0].InverterNo;
                                            Para3[i].ParameterNo = QualityParameter[i, 0];
                                            Para3[i].ParameterDataType = QualityParameter[i, 1];
                                            Para3[i].ParameterIndex = 0;
                                        }
                                        readResult3 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para3);

                                        // Only the first quality value joins the row, at index 22
                                        // in the layout above. A failed request adds "0" instead,
                                        // so the later positions stay the same.
                                        if (readResult3.success) DatatoMySQL.Add(readResult3.Readresult[0]);
                                        else
                                            DatatoMySQL.Add("0");

                                        float Uacs = 0; float Iacs = 0;
                                        // Index 12 is scaled by P2000[2] here, before the ratios,
                                        // so both ratios use the scaled value; for that reason it
                                        // is left out of the scaling block further down.
                                        if (_data[t1].P505 == "2")
                                        {
                                            DatatoMySQL[12] = (Convert.ToSingle(DatatoMySQL[12]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");
                                        }
                                        // Both ratios divide index 12 by the held-out values, and
                                        // a zero divisor leaves the ratio at 0. With index 12 =
                                        // 400 and Uac = "200" the result is "2.00"; with Iac = "0"
                                        // it is "0.00".
                                        if (Convert.ToSingle(Uac) != 0) Uacs = Convert.ToSingle(DatatoMySQL[12]) / Convert.ToSingle(Uac);
                                        if (Convert.ToSingle(Iac) != 0) Iacs = Convert.ToSingle(DatatoMySQL[12]) / Convert.ToSingle(Iac);

                                        DatatoMySQL.Add(Uacs.ToString("0.00"));
                                        DatatoMySQL.Add(Iacs.ToString("0.00"));

                                        // The three remaining held-out values of the second
                                        // request follow the two ratios and complete the row, at
                                        // indices 25 to 27 in the layout above.
                                        DatatoMySQL.Add(readResult2.Readresult[5]);
                                        DatatoMySQL.Add(readResult2.Readresult[6]);
                                        DatatoMySQL.Add(readResult2.Readresult[7]);


                                        ParameterStruct[] Para4 = new ParameterStruct[1];
                                        Para4[0].ParameterNo = "252";
                                        Para4[0].InverterNo = _data[t1].parameters[0].InverterNo;
                                        Para4[0].ParameterDataType = "u32";
                                        Para4[0].ParameterIndex = 0;
                                        ReadWriteResult finput = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para4);
                                        #endregion

                                        datatosql.SQLname = SQLname;
                                        datatosql.SQLTableName = SQLRealDataSheetName + path;
                                        // P505 "2" scaling: 9 by P2000[1], 10 and 11 by P2000[0],
                                        // 13 and 14 by P2000[3], and 19 and 20 by P2000[2]. Each
                                        // value is multiplied by its factor, divided by 100 and
                                        // formatted with two decimals.
                                        if (_data[t1].P505 == "2")
                                        {
                                            DatatoMySQL[9] = (Convert.ToSingle(DatatoMySQL[9]) * Convert.ToSingle(_data[t1].P2000[1]) / 100).ToString("0.00");//UDC
                                            DatatoMySQL[10] = (Convert.ToSingle(DatatoMySQL[10]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");//IDC
                                            DatatoMySQL[11] = (Convert.ToSingle(DatatoMySQL[11]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");
                                            DatatoMySQL[13] = (Convert.ToSingle(DatatoMySQL[13]) * Convert.ToSingle(_data[t1].P2000[3]) / 100).ToString("0.00");
                                            DatatoMySQL[14] = (Convert.ToSingle(DatatoMySQL[14]) * Convert.ToSingle(_data[t1].P2000[3]) / 100).ToString("0.00");
                                            DatatoMySQL[19] = (Convert.ToSingle(DatatoMySQL[19]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");
                                            DatatoMySQL[20] = (Convert.ToSingle(DatatoMySQL[20]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");

                                            datatosql.DatatoMySQL = DatatoMySQL;
                                        }
                                        else { datatosql.DatatoMySQL = DatatoMySQL; }
                                        datatosql.Update = false;
                                        datatosql.DeviceName = DatatoMySQL[0].ToString();
                                        datatosql.InverterName = DatatoMySQL[1].ToString();
                                        // The scaled index 9 becomes the Voltage used by the CU
                                        // trace logic.
                                        Voltage = DatatoMySQL[9].ToString();
                                        MethodLibrary.Delayms(Delayms);
                                        EventPublish.DataToProtocols(datatosql);

                                        DatatoMySQL.Clear();
                                    }
                                    #endregion
                                    #region "读取SL150MM的信息"
                                    // SL150MM reads and lays out its row as the branch above does,
                                    // but its output differs. Every scaled column is scaled
                                    // whatever P505 holds, indices 9 and 25 are published as "0",
                                    // and there is no pause before publishing.
                                    if (_data[t1].VectorType == "SL150MM")
                                    {
                                        #region "mm数据读取"
                                        ReadWriteResult readResult1;
                                        ReadWriteResult readResult2;
                                        Para = new ParameterStruct[15];
                                        for (int i = 0; i < 15; i++)
                                        {
                                            Para[i] = _data[t1].parameters[i];
                                        }
                                        readResult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        if (readResult1.Readresult[0] == null) MethodLibrary.WriteLog(LogPath, readResult1.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "MM1读写错误," + _data[t1].Client.client.Connected);
                                        else
                                        {
                                            for (int paravaule = 0; paravaule < Enumerable.Count(readResult1.Readresult); paravaule++)
                                            {
                                                DatatoMySQL.Add(readResult1.Readresult[paravaule]);
                                            }
                                        }
                                        Para = new ParameterStruct[Enumerable.Count(_data[t1].parameters) - 15];
                                        for (int i = 15; i < Enumerable.Count(_data[t1].parameters); i++)
                                        {
                                            Para[i - 15] = _data[t1].parameters[i];
                                        }
                                        readResult2 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para);
                                        if (readResult2.Readresult[0] == null) MethodLibrary.WriteLog(LogPath, readResult2.log + "," + _data[t1].VectorName + "," + _data[t1].DeviceName + "MM2读写错误," + _data[t1].Client.client.Connected);
                                        else
                                        {
                                            for (int paravaule = 0; paravaule < Enumerable.Count(readResult2.Readresult) - 5; paravaule++)
                                            {
                                                DatatoMySQL.Add(readResult2.Readresult[paravaule]);
                                            }
                                        }
                                        #endregion

                                        /***************
                       *********MM DC-link effect***************************/
                                        #region "直流环节修正系数"
                                        if (DatatoMySQL[8].ToString() == "0")
                                        {
                                            MethodLibrary.WriteLog(LogPath, "断线了，重新连接一次,IP地址" + _data[0].HostIP + "," + DatatoMySQL[0]?.ToString() + "," + DatatoMySQL[1]?.ToString());
                                            _data[t1].Client.client.Disconnect();
                                            _data[t1].Client.client.ConnectTo(_data[0].HostIP, 0, 0);
                                        }
                                        string Uac = readResult2.Readresult[3]; string Iac = readResult2.Readresult[4];
                                        // The same fault and alarm rewriting, fed to myMMclass[t1]
                                        // and myMMFaultWarningclass[t1].
                                        if (DatatoMySQL[7].ToString() != "0")
                                        {
                                            ArrayList Error = new ArrayList();
                                            Error = DatatoMySQL;
                                            if (DatatoMySQL[5].ToString() != "0")
                                            {
                                                Error[5] = "";
                                                ParameterStruct[] PS = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS[par].ParameterNo = "947";
                                                    PS[par].ParameterIndex = par;
                                                    PS[par].ParameterDataType = "u32";
                                                    PS[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Fualt = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS);
                                                ParameterStruct[] PS1 = new ParameterStruct[8];
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    PS1[par].ParameterNo = "949";
                                                    PS1[par].ParameterIndex = par;
                                                    PS1[par].ParameterDataType = "u32";
                                                    PS1[par].InverterNo = _data[t1].parameters[0].InverterNo;
                                                }
                                                ReadWriteResult Info = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, PS1);
                                                for (int par = 0; par < 8; par++)
                                                {
                                                    if (Fualt.Readresult[par] == "0") break;
                                                    else
                                                    {
                                                        string Infostring = Convert.ToString(Int32.Parse(Info.Readresult[par]), 2);//二进制
                                                        string fualtstring = Info.Readresult[par];//十进制
                                                        string fualtstring1 = Convert.ToString(Int32.Parse(Info.Readresult[par]), 16).ToUpper(); //十六进制

                                                        string Errorstings = "F" + Fualt.Readresult[par] + "-" + Infostring + "/" + fualtstring + "/" + fualtstring1;
                                                        Error[5] = Error[5] + Errorstings + ":";
                                                    }
                                                }
                                                Error[5] = Error[5].ToString().Substring(0, Error[5].ToString().Length - 1);
                                            }
                                            if (DatatoMySQL[6].ToString() != "0")
                                            {
                                                Error[6] = "A" + Error[6];
                                            }
                                            myMMclass[t1].r2Data.r2status = DatatoMySQL[4].ToString();
                                            myMMclass[t1].r2Data.DataToSQL = Error;
                                            myMMclass[t1].r2Data.VectorType = _data[t1].VectorType;
                                            myMMclass[t1].MyValue = DatatoMySQL[4].ToString();
                                            ThreadParameterStruct[][] Mailstruct = new ThreadParameterStruct[1][];
                                            Mailstruct[0] = new ThreadParameterStruct[Enumerable.Count(_data)];
                                            Mailstruct[0] = _data;
                                            myMMFaultWarningclass[t1].r2Data = Mailstruct;
                                            myMMFaultWarningclass[t1].MyValue = DatatoMySQL[5].ToString();
                                        }
                                        ParameterStruct[] Para3 = new ParameterStruct[QualityParameter.Length / 2];
                                        ReadWriteResult readResult3 = new ReadWriteResult();
                                        for (int i = 0; i < QualityParameter.Length / 2; i++)
                                        {
                                            Para3[i].InverterNo = _data[t1].parameters[0].InverterNo;
                                            Para3[i].ParameterNo = QualityParameter[i, 0];
                                            Para3[i].ParameterDataType = QualityParameter[i, 1];
                                            Para3[i].ParameterIndex = 0;
                                        }
                                        // Voltage is taken from index 9 as read, before that index
                                        // is overwritten with "0", so this branch passes the
                                        // unscaled value to the CU trace checks.
                                        Voltage = DatatoMySQL[9].ToString();
                                        readResult3 = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para3);

                                        if (readResult3.success) DatatoMySQL.Add(readResult3.Readresult[0]);
                                        else
                                            DatatoMySQL.Add("0");

                                        float Uacs = 0; float Iacs = 0;
                                        // Scaled by P2000[2] without checking P505, before the
                                        // ratios use it.
                                        DatatoMySQL[12] = (Convert.ToSingle(DatatoMySQL[12]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");

                                        if (Convert.ToSingle(Uac) != 0) Uacs = Convert.ToSingle(DatatoMySQL[12]) / Convert.ToSingle(Uac);
                                        if (Convert.ToSingle(Iac) != 0) Iacs = Convert.ToSingle(DatatoMySQL[12]) / Convert.ToSingle(Iac);

                                        DatatoMySQL.Add(Uacs.ToString("0.00"));
                                        DatatoMySQL.Add(Iacs.ToString("0.00"));

                                        DatatoMySQL.Add(readResult2.Readresult[5]);
                                        DatatoMySQL.Add(readResult2.Readresult[6]);
                                        DatatoMySQL.Add(readResult2.Readresult[7]);

                                        ParameterStruct[] Para4 = new ParameterStruct[1];
                                        Para4[0].ParameterNo = "252";
                                        Para4[0].InverterNo = _data[t1].parameters[0].InverterNo;
                                        Para4[0].ParameterDataType = "u32";
                                        Para4[0].ParameterIndex = 0;
                                        ReadWriteResult finput = MethodLibrary.ReadInverterParameterwithIndexbyS7(_data[t1].Client, Para4);
                                        string newfinput = finput.Readresult[0];
                                        #endregion

                                        datatosql.SQLname = SQLname;
                                        datatosql.SQLTableName = SQLRealDataSheetName + path;
                                        // Index 9 is published as "0". The other columns are
                                        // scaled by P2000 regardless of P505, so P2000 needs at
                                        // least four elements for these entries.
                                        DatatoMySQL[9] = "0";
                                        DatatoMySQL[10] = (Convert.ToSingle(DatatoMySQL[10]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");
                                        DatatoMySQL[11] = (Convert.ToSingle(DatatoMySQL[11]) * Convert.ToSingle(_data[t1].P2000[0]) / 100).ToString("0.00");
                                        DatatoMySQL[13] = (Convert.ToSingle(DatatoMySQL[13]) * Convert.ToSingle(_data[t1].P2000[3]) / 100).ToString("0.00");
                                        DatatoMySQL[14] = (Convert.ToSingle(DatatoMySQL[14]) * Convert.ToSingle(_data[t1].P2000[3]) / 100).ToString("0.00");
                                        DatatoMySQL[19] = (Convert.ToSingle(DatatoMySQL[19]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");
                                        DatatoMySQL[20] = (Convert.ToSingle(DatatoMySQL[20]) * Convert.ToSingle(_data[t1].P2000[2]) / 100).ToString("0.00");

                                        // With a full first request and eight second-request
                                        // results, index 25 holds the first of the three trailing
                                        // values added above; it is published as "0".
                                        DatatoMySQL[25] = "0";

                                        datatosql.DatatoMySQL = DatatoMySQL;
                                        datatosql.Update = false;
                                        datatosql.DeviceName = DatatoMySQL[0].ToString();
                                        datatosql.InverterName = DatatoMySQL[1].ToString();
                                        // Published without the 50 ms pause that most other
                                        // branches take.
                                        EventPublish.DataToProtocols(datatosql);
                                        DatatoMySQL.Clear();
                                    }
                                    #endregion

                                    // Covers entries whose VectorType matched no branch. Their
                                    // four header values were added before the type checks and
                                    // would otherwise end up at the front of the next entry's row.
                                    DatatoMySQL.Clear();

                                }
                                else
                                {
                                    // No reads happen for this entry. The counter goes up and a
                                    // reconnect to the first entry's host is attempted, then the
                                    // loop moves to the next entry, which checks the connection
                                    // again.
                                    Client_N += 1;
                                    // Only failures 1 to 99 are logged; from the 100th on, the
                                    // reconnect still runs but writes no line.
                                    if (Client_N < 100)
                                        MethodLibrary.WriteLog(LogPath, "断线重新连接" + _data[0].HostIP);
                                    _data[0].Client.client.ConnectTo(_data[0].HostIP, 0, 0);

                                }
                            }

                        }
                        catch (Exception ex) { string exp = ex.StackTrace; MethodLibrary.WriteLog(LogPath, ex.ToString() + "---" + exp + "采集数据" + string.Join(",", (string[])DatatoMySQL.ToArray(typeof(string)))); }
                        // A 1 ms pause, then the loop goes back to waiting on envent.
                        MethodLibrary.Delayms(1);
                    }
                }

            }
        }


    }
}
