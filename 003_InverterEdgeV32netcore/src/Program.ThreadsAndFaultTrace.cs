/*
 * Starts the inverter-reading and auxiliary worker threads, then polls the configuration table and
 * restarts the program when its update flag is set. It also arms the trace recorder on an inverter
 * over S7 and copies recorded fault traces into the database. Thread is the long-running entry: it
 * gives each non-empty group of DataToThread its own ThreadReadRealData thread, starts the
 * auxiliary threads with a ThreadAuxSet, and then loops forever. Trace1Active writes trace
 * parameters in a fixed order (stop, configure, start) and reports whether parameter 4705 shows
 * the trace running. The two Record methods turn 1024 samples of eight trace channels into rows;
 * the ByAll variant reads each channel in one bulk call through ReadInverterParameterMaxbyS7Single
 * and writes every row in one batch to a monthly table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// Does not return in normal operation: after starting the workers it stays in the
            /// polling loop until the process is killed or an exception reaches the catch at the
            /// end. hour, minute and second are only copied into the ThreadAuxSet that the
            /// auxiliary threads receive.
            /// </summary>
            public static void Thread(int hour, int minute, int second)
            {
                ThreadAuxSet dataAux = new ThreadAuxSet();
                dataAux.hour = hour; dataAux.minute = minute; dataAux.second = second;
                // One slot per group in DataToThread; slots for empty groups stay null because no
                // thread is started for them.
                Thread[] threadInverterStatus = new Thread[DataToThread.Count()];
                Program.ThreadStruct threadstrut = new ThreadStruct();
                ParameterizedThreadStart[] ThreadStart = new ParameterizedThreadStart[6];
                Thread[] thread = new Thread[6];
                try
                {
                    //传递多参数线程给参数读取线程。
                    for (int i = 0; i < DataToThread.Count(); i++)
                    {
                        // Empty groups are skipped, but the index is not compacted, so reader
                        // thread i always serves group i.
                        if (DataToThread[i].Count() != 0)
                        {
                            ThreadParameterStruct[] DataToThread2 = new ThreadParameterStruct[DataToThread[i].Count()];


                            // Each entry is tagged with its group index i before it goes into this
                            // group's array, so the reader thread can tell which group it serves.
                            for (int j = 0; j < DataToThread[i].Count(); j++)
                            {

                                DataToThread[i][j].ThreadNumber = i;
                                DataToThread2[j] = DataToThread[i][j];
                            }
                            // The whole DataToThread collection goes to the auxiliary threads
                            // through dataAux. The assignment repeats for every non-empty group
                            // with the same value, and if every group is empty it is never made.
                            dataAux.DataToAux = DataToThread;
                            threadInverterStatus[i] = new Thread(threadstrut.ThreadReadRealData);
                            // Reader threads run at BelowNormal, so the scheduler favours the
                            // auxiliary threads and this polling loop, which keep the default
                            // priority.
                            threadInverterStatus[i].Priority = System.Threading.ThreadPriority.BelowNormal;
                            // The group's array becomes the object argument that
                            // ThreadReadRealData receives.
                            threadInverterStatus[i].Start(DataToThread2);
                            MethodLibrary.WriteLog(LogPath, "线程" + i);
                        }


                    }





                    // Each auxiliary thread is started with dataAux, which by this point holds the
                    // time values and DataToThread.
                    ThreadStart[0] = new ParameterizedThreadStart(threadstrut.AuxThread);
                    thread[0] = new Thread(ThreadStart[0]);
                    thread[0].Start(dataAux);

                    ThreadStart[1] = new ParameterizedThreadStart(threadstrut.AuxThread2);
                    thread[1] = new Thread(ThreadStart[1]);
                    thread[1].Start(dataAux);

                    ThreadStart[2] = new ParameterizedThreadStart(threadstrut.AuxThread3);
                    thread[2] = new Thread(ThreadStart[2]);
                    thread[2].Start(dataAux);

                    ThreadStart[3] = new ParameterizedThreadStart(threadstrut.ThreadCustomerDefined);
                    thread[3] = new Thread(ThreadStart[3]);
                    thread[3].Start(dataAux);

                    ThreadStart[4] = new ParameterizedThreadStart(threadstrut.AuxThreadCapacitor);
                    thread[4] = new Thread(ThreadStart[4]);
                    thread[4].Start(dataAux);

                    ThreadStart[5] = new ParameterizedThreadStart(threadstrut.AuxThread4);
                    thread[5] = new Thread(ThreadStart[5]);

                    // The trial flag only adds a log line here; it does not change what runs.
                    if (trylicense)
                    {
                        MethodLibrary.WriteLog(LogPath, "试用版本开始运行");
                    }
                    // countnumber makes the configuration check run on every fourth pass the first
                    // time and every third pass after that. Trace: passes 1 to 3 raise it to 3;
                    // pass 4 sees 3 > 2, checks, resets it to 0 and raises it to 1; passes 5 and 6
                    // raise it to 3; pass 7 checks again. With 5000 ms per pass, the first check
                    // comes after 20 s and later checks come every 15 s.
                    int countnumber = 0;
                    while (true)
                    {

                        // The delay comes first in each pass, so nothing is checked right at
                        // startup.
                        MethodLibrary.Delayms(5000);

                        if (countnumber > 2)
                        {
                            countnumber = 0;
                            // Column 15 of the first row is treated as the update flag. If the
                            // table has no rows, Rows[0] throws, the outer catch logs it, and both
                            // the loop and Thread end.
                            DataTable dt = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfig);

                            if (dt.Rows[0][15].ToString() == "1")
                            {
                                MethodLibrary.WriteLog(LogPath, "配置发生变化");
                                // The flag update and the asset-table truncation both run before
                                // any process is killed, because nothing in this method runs after
                                // the kill.
                                MySQL.UpdateLifeDays(SQLname, SQLInverterConfig, "UpdateFlag", "1", "0");

                                MySQL.TruncateTable(SQLname, SQLAsset);
                                boolValue = true;


                                // On Linux, a new dotnet process is started on the dll in the
                                // application base directory before this process kills itself.
                                // Reversing the order would leave nothing running to start the new
                                // instance.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                {
                                    // 在Linux上重新启动另一个二进制文件: the dll runs under dotnet

                                    Process.Start("dotnet", System.IO.Path.Combine(AppContext.BaseDirectory, "InverterEdgeNetCore.dll"));
                                    Process.GetCurrentProcess().Kill();
                                }
                                else
                                {
                                    //查询所有应用程序进程名并终止包含关键字InverterEdge的进程
                                    MethodLibrary.WriteLog(LogPath, "配置发生变化，程序退出");
                                    // On other platforms, every process whose name contains
                                    // InverterEdge is killed. That can include this process, so
                                    // the loop may stop partway through the list. This path starts
                                    // no new instance.
                                    foreach (Process process in Process.GetProcesses())
                                    {
                                        // Each process has its own try, so a process that has
                                        // exited or refuses the kill is logged and the scan goes
                                        // on to the next one.
                                        try
                                        {
                                            if (process.ProcessName.Contains("InverterEdge"))
                                            {
                                                process.Kill();
                                                MethodLibrary.WriteLog(LogPath, "进程 {0} 已被终止。" + process.ProcessName);
                                            }


                                        }
                                        catch (Exception ex)
                                        {
                                            MethodLibrary.WriteLog(LogPath, "发生异常：" + ex.Message);
                                        }
                                    }
                                }
                            }
                        }

                        // The counter is raised after the check, so a check pass leaves
                        // countnumber at 1, not 0.
                        countnumber++;
                    }
                }
                catch (Exception ex)
                {
                    // Threads already started are foreground threads by default and keep running
                    // after this catch logs and Thread returns.
                    MethodLibrary.WriteLog(LogPath, ex.ToString() + "创建线程");
                }
            }


            /// <summary>
            /// 设置变频器Trace1文件
            /// </summary>
            /// <param name="TraceS7client"></param>
            /// <param name="inverterNO"></param>
            /// <param name="inverterType"></param>
            public static bool Trace1Active(MethodLibrary.S7Struct TraceS7client, int inverterNO, string inverterType,string devicename)
            {
                bool activeS120MM = false;//只有S120MM参数写入成功才为TRUE 
                bool activeLM = false;//只有LM参数写入成功才为TRUE 
                // The return value is active, which depends only on reading 1 or 2 from parameter
                // 4705 after the start write. activeS120MM and activeLM only shape a log line. An
                // inverterType that matches none of the branches writes nothing and returns false.
                bool active=false;
                // S120MM, G150MM and G130MM share one sequence: stop the trace, batch-write the
                // trigger signals, write seven settings one at a time, write parameter 4711, start
                // the trace, then read back parameter 4705.
                if (inverterType == "S120MM" || inverterType == "G150MM" || inverterType=="G130MM")
                {

                    //对TRACE配置文件,1，停止跟踪，设置触发,2，：通过触发状态设置数据记录触发bit2,Bit12；通过状态字1p2080触发状态字1第13位触发，p2088.13=1,3,设置故障跟踪：预处理长度，故障保留长度，通过故障触发记录3-4
                    //第一步，停止跟踪
                    MethodLibrary.ParameterStruct[] WriteParamsMM3 = new MethodLibrary.ParameterStruct[1];
                    // Every write addresses object 1 on this S7 connection; inverterNO reaches the
                    // inverter only inside the packed values below.
                    WriteParamsMM3[0].InverterNo = 1;
                    WriteParamsMM3[0].ParameterNo = "4700";
                    WriteParamsMM3[0].ParameterDataType = "i16";
                    WriteParamsMM3[0].ParameterIndex = 0;
                    WriteParamsMM3[0].ParameterValue = "0";

                    MethodLibrary.ReadWriteResult ResultMMWrite3 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamsMM3);
                    MethodLibrary.WriteLog(LogPath, "MMP00," + ResultMMWrite3.success);
                    //第二步，设置cu的Par通过故障状态字触发,发送源状态字700.3

                    MethodLibrary.ParameterStruct[] WriteParamsMM2 = new MethodLibrary.ParameterStruct[inverterTrace1FaultTriggerMMParameterNo.Count()];
                    // The loop runs once per entry of inverterTrace1FaultTriggerMMParameterNo, but
                    // it takes the target parameter, type and index from the same row of
                    // inverterTrace1SettingSignalParameterNo. That table therefore needs at least
                    // as many rows as the trigger list has entries.
                    for (int i = 0; i < inverterTrace1FaultTriggerMMParameterNo.Count(); i++)
                    {
                        WriteParamsMM2[i].InverterNo = 1;
                        WriteParamsMM2[i].ParameterNo = inverterTrace1SettingSignalParameterNo[i,0];
                        WriteParamsMM2[i].ParameterDataType = inverterTrace1SettingSignalParameterNo[i,1];
                        WriteParamsMM2[i].ParameterIndex = Convert.ToInt32(inverterTrace1SettingSignalParameterNo[i,2]);
                        string a1 = Convert.ToString(Convert.ToInt32(inverterTrace1FaultTriggerMMParameterNo[i]), 2);// 转换为二进制字符串   
                        string a2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                        string a3 = Convert.ToString(0, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数

                        // Joining the three binary strings packs the value as (source << 16) +
                        // (inverterNO << 10) + index, with index 0 here. Example: source 2139 with
                        // inverterNO 3 gives 2139*65536 + 3*1024 = 140184576. The layout holds
                        // only while inverterNO is below 64, because PadLeft pads but never
                        // truncates. A source above 32767 gives 32 digits with the top bit set,
                        // which makes the Int32 negative; more than 32 digits throws
                        // OverflowException, which is not caught in this method.
                        WriteParamsMM2[i].ParameterValue = Convert.ToInt32(a1 + a2 + a3, 2).ToString();


                    }
                    // All trigger signals go out in one call, and its success is one of the three
                    // results behind activeS120MM.
                    MethodLibrary.ReadWriteResult ResultMMrite2 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamsMM2);
                    MethodLibrary.WriteLog(LogPath, "MMP30," + ResultMMrite2.success.ToString());

                    MethodLibrary.ParameterStruct[] AllParamWrite = new MethodLibrary.ParameterStruct[1];
                    AllParamWrite[0] = new MethodLibrary.ParameterStruct();

                    AllParamWrite[0].InverterNo = 1;
                    AllParamWrite[0].ParameterDataType = "float";
                    AllParamWrite[0].ParameterNo = "4720";
                    AllParamWrite[0].ParameterIndex = 0;
                    MethodLibrary.ReadInverterParameterwithIndexbyS7(TraceS7client, AllParamWrite);


                    //第三步，对于trace文件中的参数设置，控制数据记录区
                    for (int i = 0; i < 7; i++)
                    {
                        // Each of the seven setting rows is a separate call, always at index 0
                        // whatever the table holds, and inverterTrace1SettingParameterValue needs
                        // at least seven entries. These results are only logged and do not count
                        // toward activeS120MM.
                        MethodLibrary.ParameterStruct[] WriteParams11 = new MethodLibrary.ParameterStruct[1];
                        WriteParams11[0].InverterNo = 1;
                        WriteParams11[0].ParameterNo = inverterTrace1SettingParameterNo[i,0];
                        WriteParams11[0].ParameterDataType = inverterTrace1SettingParameterNo[i,1];
                        WriteParams11[0].ParameterIndex = 0;
                        WriteParams11[0].ParameterValue = inverterTrace1SettingParameterValue[i];
                        MethodLibrary.ReadWriteResult ResultMMrite11 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParams11);
                        MethodLibrary.WriteLog(LogPath, "MMp10," + WriteParams11[0].ParameterNo + ResultMMrite11.success.ToString());

                    }

                    //第四步，启用跟踪

                    MethodLibrary.ParameterStruct[] WriteParamsMM = new MethodLibrary.ParameterStruct[1];
                    WriteParamsMM[0] = new MethodLibrary.ParameterStruct();
                    WriteParamsMM[0].InverterNo = 1;
                    WriteParamsMM[0].ParameterNo = "4711";
                    WriteParamsMM[0].ParameterIndex = 0;
                    WriteParamsMM[0].ParameterDataType = "u32";
                    string b1 = Convert.ToString(Convert.ToInt32("2139"), 2);// 转换为二进制字符串   
                    string b2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                    string b3 = Convert.ToString(3, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数
                    // This uses the same packing with index 3: 2139*65536 + inverterNO*1024 + 3.
                    // For inverterNO 3 that gives 140184579.
                    WriteParamsMM[0].ParameterValue = Convert.ToInt32(b1 + b2 + b3, 2).ToString();
                    MethodLibrary.ReadWriteResult ResultMMrite = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamsMM);
                    MethodLibrary.WriteLog(LogPath, "MMtrace,11" + ResultMMrite.success);
                    // The start reuses the array from the stop write with its value changed to 1.
                    // Its result is neither logged nor part of any flag.
                    WriteParamsMM3[0].ParameterValue = "1";
                    MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamsMM3);
                     // Waits one second after the start write before reading back the trace state
                     // in parameter 4705.
                     MethodLibrary.Delayms(1000);


                    MethodLibrary.ParameterStruct[] ReadParams = new MethodLibrary.ParameterStruct[1];
                    ReadParams[0] = new MethodLibrary.ParameterStruct();
                    ReadParams[0].InverterNo = 1;
                    ReadParams[0].ParameterNo = "4705";
                    ReadParams[0].ParameterDataType = "i16";
                    ReadParams[0].ParameterIndex = 0;
                    MethodLibrary.ReadWriteResult ResultMM6 = MethodLibrary.ReadInverterParameterwithIndexbyS7(TraceS7client, ReadParams);

                    MethodLibrary.WriteLog(LogPath, "MMr4705ok," + ResultMM6.success + "," + ResultMM6.Readresult[0]);
                    // Only the strings "1" and "2" count as running; any other reading, including
                    // "0", leaves active false.
                    if(ResultMM6.Readresult[0] =="2"|| ResultMM6.Readresult[0] == "1")
                    {
                        active = true;
                    }

                    // The start write and the seven setting writes do not take part in this check.
                    if (ResultMMWrite3.success && ResultMMrite.success && ResultMMrite2.success)
                    {
                        activeS120MM = true;
                    }
                }

                // Unlike the MM sequence, ALM sends all settings and the packed trigger word in a
                // single batch, with the packed word replacing the value of the last setting row.
                if (inverterType == "ALM")
                {

                    //对TRACE配置文件,1，停止跟踪，设置触发,2，：通过触发状态设置数据记录触发bit2,Bit12；通过状态字1p2080触发状态字1第13位触发，p2088.13=1,3,设置故障跟踪：预处理长度，故障保留长度，通过故障触发记录3-4

                    //第一步，停止跟踪
                    MethodLibrary.ParameterStruct[] WriteParamslm3 = new MethodLibrary.ParameterStruct[1];
                    WriteParamslm3[0].InverterNo = 1;
                    WriteParamslm3[0].ParameterNo = "4700";
                    WriteParamslm3[0].ParameterDataType = "i16";
                    WriteParamslm3[0].ParameterIndex = 0;
                    WriteParamslm3[0].ParameterValue = "0";
                    MethodLibrary.ReadWriteResult ResultLMWrite3 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamslm3);
                    MethodLibrary.WriteLog(LogPath, "LMP4700," + ResultLMWrite3.success);

                    //第二步，设置通过cu的Par通过故障状态字触发
                    MethodLibrary.ParameterStruct[] WriteParams2 = new MethodLibrary.ParameterStruct[inverterTrace1FaultTriggerLMParameterNo.Count()];
                    // As in the MM branch, trigger entry i is written to row i of
                    // inverterTrace1SettingSignalParameterNo, using the LM trigger list as
                    // sources.
                    for (int i = 0; i < inverterTrace1FaultTriggerLMParameterNo.Count();i++)
                    {

                        WriteParams2[i].InverterNo = 1;
                        WriteParams2[i].ParameterNo =inverterTrace1SettingSignalParameterNo[i,0];
                        WriteParams2[i].ParameterDataType = inverterTrace1SettingSignalParameterNo[i,1];
                        WriteParams2[i].ParameterIndex = Convert.ToInt32(inverterTrace1SettingSignalParameterNo[i,2]);
                        string a1 = Convert.ToString(Convert.ToInt32(inverterTrace1FaultTriggerLMParameterNo[i]), 2);// 转换为二进制字符串   
                        string a2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                        string a3 = Convert.ToString(0, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数
                        WriteParams2[i].ParameterValue = Convert.ToInt32(a1 + a2 + a3, 2).ToString();
                    }
                    MethodLibrary.ReadWriteResult ResultLMWrite2 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParams2);
                    MethodLibrary.WriteLog(LogPath, "LMP4730," + ResultLMWrite2.success);

                    // The array is sized by the LM trigger count but filled for every row of
                    // inverterTrace1SettingParameterNo (Length / 3, since each row has three
                    // columns). The trigger list therefore needs at least as many entries as the
                    // setting table has rows.
                    MethodLibrary.ParameterStruct[] AllParamWrite = new MethodLibrary.ParameterStruct[inverterTrace1FaultTriggerLMParameterNo.Count()];
                    for (int i = 0; i < (inverterTrace1SettingParameterNo.Length / 3); i++)
                    {
                        AllParamWrite[i].InverterNo = 1;
                        AllParamWrite[i].ParameterNo = inverterTrace1SettingParameterNo[i,0];
                        AllParamWrite[i].ParameterDataType = inverterTrace1SettingParameterNo[i,1];
                        // Unlike the MM branch, the index comes from the table's third column
                        // instead of always being 0.
                        AllParamWrite[i].ParameterIndex = Convert.ToInt32(inverterTrace1SettingParameterNo[i,2]);
                        AllParamWrite[i].ParameterValue = inverterTrace1SettingParameterValue[i];
                    }


                    string b1 = Convert.ToString(Convert.ToInt32("2139"), 2);// 转换为二进制字符串   
                    string b2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                    string b3 = Convert.ToString(3, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数
                    // The last setting row carries 2139 packed with inverterNO and index 3, e.g.
                    // 140184579 for inverterNO 3.
                    AllParamWrite[inverterTrace1SettingParameterNo.Length / 3 - 1].ParameterValue = Convert.ToInt32(b1 + b2 + b3, 2).ToString();
                    // One call writes every setting row, and its success counts toward activeLM.
                    MethodLibrary.ReadWriteResult ResultLMWrite = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, AllParamWrite);
                    MethodLibrary.WriteLog(LogPath, "LMp4710," + ResultLMWrite.success);

                    // Starts the trace through the array used for the stop; this write's result is
                    // not checked.
                    WriteParamslm3[0].ParameterValue = "1";

                    MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamslm3);
                    MethodLibrary.Delayms(1000);

                    MethodLibrary.ParameterStruct[] ReadParams = new MethodLibrary.ParameterStruct[1];
                    ReadParams[0] = new MethodLibrary.ParameterStruct();
                    ReadParams[0].InverterNo = 1;
                    ReadParams[0].ParameterNo = "4705";
                    ReadParams[0].ParameterDataType = "i16";
                    ReadParams[0].ParameterIndex = 0;
                    MethodLibrary.ReadWriteResult ResultLM6 = MethodLibrary.ReadInverterParameterwithIndexbyS7(TraceS7client, ReadParams);
                    MethodLibrary.WriteLog(LogPath, "ALMr4705ok," + ResultLM6.success + ResultLM6.Readresult[0]);
                    if (ResultLM6.Readresult[0] == "2" || ResultLM6.Readresult[0] == "1")
                    {
                        active = true;
                    }

                    if (ResultLMWrite3.success && ResultLMWrite.success && ResultLMWrite2.success)
                    {
                        activeLM = true;
                    }

                }

                // SLM builds its trigger list from four fixed source parameters, clears four
                // further trigger slots, writes hard-coded setting values, and packs 2139 with
                // index 0 instead of 3.
                if (inverterType == "SLM")
                {

                    //对TRACE配置文件,1，停止跟踪，设置触发,2，：通过触发状态设置数据记录触发bit2,Bit12；通过状态字1p2080触发状态字1第13位触发，p2088.13=1,3,设置故障跟踪：预处理长度，故障保留长度，通过故障触发记录3-4

                    //第一步，停止跟踪
                    MethodLibrary.ParameterStruct[] WriteParamslm3 = new MethodLibrary.ParameterStruct[1];
                    WriteParamslm3[0].InverterNo = 1;
                    WriteParamslm3[0].ParameterNo = "4700";
                    WriteParamslm3[0].ParameterDataType = "i16";
                    WriteParamslm3[0].ParameterIndex = 0;
                    WriteParamslm3[0].ParameterValue = "0";
                    MethodLibrary.ReadWriteResult ResultLMWrite3 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamslm3);
                    MethodLibrary.WriteLog(LogPath, "LMP4700," + ResultLMWrite3.success);


                    // These four source numbers are packed the same way as in the other branches
                    // and written to rows 0 to 3 of inverterTrace1SettingSignalParameterNo.
                    string[] indexset = { "3661", "3662", "68", "3405" };
                    MethodLibrary.ParameterStruct[] WriteParams2 = new MethodLibrary.ParameterStruct[8];
                        for (int i = 0; i < indexset.Count(); i++)
                        {

                        WriteParams2[i].InverterNo = 1;
                        WriteParams2[i].ParameterNo = inverterTrace1SettingSignalParameterNo[i,0];
                        WriteParams2[i].ParameterDataType = inverterTrace1SettingSignalParameterNo[i,1];
                        WriteParams2[i].ParameterIndex = Convert.ToInt32(inverterTrace1SettingSignalParameterNo[i,2]);
                        string a1 = Convert.ToString(Convert.ToInt32(indexset[i]), 2);// 转换为二进制字符串   
                        string a2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                        string a3 = Convert.ToString(0, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数
                        WriteParams2[i].ParameterValue = Convert.ToInt32(a1 + a2 + a3, 2).ToString();
                    }


                    // Slots 4 to 7 go to parameters 4734 to 4737 (4730 + i) as u32 zero, so the
                    // batch always has exactly eight entries.
                    for (int i = indexset.Count(); i < 8; i++)
                    {

                        WriteParams2[i].InverterNo = 1;
                        WriteParams2[i].ParameterNo = (4730 + i).ToString()  ;
                        WriteParams2[i].ParameterDataType = "u32";
                        WriteParams2[i].ParameterIndex = 0;
                        WriteParams2[i].ParameterValue = "0";
                    }
                    MethodLibrary.ReadWriteResult ResultLMWrite2 = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParams2);
                    MethodLibrary.WriteLog(LogPath, "LMP4730," + ResultLMWrite2.success);

                    MethodLibrary.ParameterStruct[] AllParamWrite = new MethodLibrary.ParameterStruct[inverterTrace1SettingParameterNo.Length / 3];
                    // Value holds one entry per setting row, so the setting table can have at most
                    // eight rows or Value[i] throws IndexOutOfRangeException. When there are eight
                    // rows, the last entry is overwritten below.
                    string[] Value = { "6", "8", "8", "4","2000","-1000","4","0" };
                    for (int i = 0; i < (inverterTrace1SettingParameterNo.Length / 3); i++)
                    {
                        AllParamWrite[i].InverterNo = 1;
                        AllParamWrite[i].ParameterNo = inverterTrace1SettingParameterNo[i,0];
                        AllParamWrite[i].ParameterDataType = inverterTrace1SettingParameterNo[i,1];
                        AllParamWrite[i].ParameterIndex = Convert.ToInt32(inverterTrace1SettingParameterNo[i,2]);
                        AllParamWrite[i].ParameterValue = Value[i];
                    }


                    string b1 = Convert.ToString(Convert.ToInt32("2139"), 2);// 转换为二进制字符串   
                    string b2 = Convert.ToString(inverterNO, 2).PadLeft(6, '0');// //转换为二进制字符串,找出整个设备中的变频器序号
                    string b3 = Convert.ToString(0, 2).PadLeft(10, '0'); //  //转换为二进制字符串,补齐10位二进制数
                    // With index 0 the packed word is 2139*65536 + inverterNO*1024, e.g. 140184576
                    // for inverterNO 3.
                    AllParamWrite[inverterTrace1SettingParameterNo.Length / 3 - 1].ParameterValue = Convert.ToInt32(b1 + b2 + b3, 2).ToString();
                    MethodLibrary.ReadWriteResult ResultLMWrite = MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, AllParamWrite);
                    MethodLibrary.WriteLog(LogPath, "LMp4710," + ResultLMWrite.success);

                    WriteParamslm3[0].ParameterValue = "1";

                    MethodLibrary.WriteInverterParameterwithIndexbyS7(TraceS7client, WriteParamslm3);
                    MethodLibrary.Delayms(1000);



                    MethodLibrary.ParameterStruct[] ReadParams = new MethodLibrary.ParameterStruct[1];
                    ReadParams[0] = new MethodLibrary.ParameterStruct();
                    ReadParams[0].InverterNo = 1;
                    ReadParams[0].ParameterNo = "4705";
                    ReadParams[0].ParameterDataType = "i16";
                    ReadParams[0].ParameterIndex = 0;
                    MethodLibrary.ReadWriteResult ResultLM6 = MethodLibrary.ReadInverterParameterwithIndexbyS7(TraceS7client, ReadParams);
                    MethodLibrary.WriteLog(LogPath, "SLMr4705ok," + ResultLM6.success + ResultLM6.Readresult[0]);
                    if (ResultLM6.Readresult[0] == "2" || ResultLM6.Readresult[0] == "1")
                    {
                        active = true;
                    }

                    // Only the stop, trigger and settings batch results count toward activeLM.
                    if (ResultLMWrite3.success && ResultLMWrite.success && ResultLMWrite2.success)
                    {
                        activeLM = true;
                    }

                }




                // Logs only when at least one branch's write checks passed; neither flag affects
                // the return value.
                if (activeS120MM || activeLM)
                {
                    MethodLibrary.WriteLog(LogPath, "Trace参数写入成功" + " S120MM"+activeS120MM.ToString()+" LM"+activeLM.ToString());

                }
                if(active)
                {
                    MethodLibrary.WriteLog(LogPath, "Trace1设置成功"+inverterType + " inverterNO=" + inverterNO.ToString()+" "+devicename);
                }
                else
                {
                    MethodLibrary.WriteLog(LogPath, "Trace1设置失败" + inverterType + " inverterNO=" + inverterNO.ToString()+" "+devicename);
                }

                return active;

            }

            /// <summary>
            /// 紧急停车Trace数据记录
            /// </summary>
            /// <param name="InverterS7client"></param>
            /// <param name="DeviceName"></param>
            /// <param name="InverterName"></param>
            /// <param name="InverterType"></param>
            ///  
            public static void RecordInverterFaultTriggerTraceData(MethodLibrary.S7Struct InverterS7client,string DeviceName, string InverterName, string InverterType)
            {


                // One ArrayList is reused for every sample: it is filled, handed to
                // EventPublish.DataToProtocols, then cleared.
                ArrayList DatatoProtocol0 = new ArrayList();
                EventPublish.DataToProtocolStruct data2Protocol = new EventPublish.DataToProtocolStruct();

                try
                {

                    // Builds one row per sample index 0 to 1023, with one S7 request per sample,
                    // so a full trace costs 1024 round trips.
                    for (var t = 0; t < 1024; t++)
                    {
                        DatatoProtocol0.Add(DeviceName);
                        DatatoProtocol0.Add(InverterName);
                        // Date and time are taken as each row is built, so they mark when the
                        // sample was read out. The time has the form HH:mm:ss, a space, then the
                        // unpadded millisecond count followed by ms.
                        DatatoProtocol0.Add(DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd"));
                        DatatoProtocol0.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");

                        // Sized for eight channels, so inverterTrace1RecordParameterNo may hold at
                        // most eight entries. The read result is then taken as eight values,
                        // giving rows of twelve fields.
                        MethodLibrary.ParameterStruct[] ProtocolsParam = new MethodLibrary.ParameterStruct[8];
                        MethodLibrary.ReadWriteResult ProtocolsParamResult = new MethodLibrary.ReadWriteResult();

                        for (var i = 0; i < inverterTrace1RecordParameterNo.Count(); i++)
                        {
                            ProtocolsParam[i].InverterNo = 1;
                            ProtocolsParam[i].ParameterNo = inverterTrace1RecordParameterNo[i];
                            ProtocolsParam[i].ParameterDataType = "float";
                            // The parameter index t selects sample t of each channel.
                            ProtocolsParam[i].ParameterIndex = t;
                        }
                        ProtocolsParamResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(InverterS7client, ProtocolsParam);

                        for (var i = 0; i < 8; i++)
                        {
                            DatatoProtocol0.Add(ProtocolsParamResult.Readresult[i]);
                        }


                        // S120MM, G150MM and G130MM rows go to the inverter fault table; every
                        // other type, including ALM and SLM, goes to the infeed fault table.
                        if (InverterType == "S120MM" || InverterType == "G150MM" || InverterType == "G130MM")
                        {
                            data2Protocol.SQLname = Program.SQLname;
                            data2Protocol.SQLTableName = Program.SQLinverterFaultSheetName;
                            data2Protocol.DatatoMySQL = DatatoProtocol0;
                            data2Protocol.Update = false;
                            EventPublish.DataToProtocols(data2Protocol);
                        }
                        else
                        {
                            data2Protocol.SQLname = Program.SQLname;
                            data2Protocol.SQLTableName = Program.SQLInfeedFaultSheetName;
                            data2Protocol.DatatoMySQL = DatatoProtocol0;
                            data2Protocol.Update = false;
                            EventPublish.DataToProtocols(data2Protocol);
                        }
                        DatatoProtocol0.Clear();

                    }
                }
                catch (Exception e)
                {
                    // An exception stops the remaining samples; rows already passed on are not
                    // withdrawn, and the closing log line below runs in both cases.
                    MethodLibrary.WriteLog(LogPath, e + "Trace数据记录有误");
                }



                MethodLibrary.WriteLog(LogPath, "写入trace数据" + DeviceName + " " + InverterName + " " + InverterType );

            }




            public static void RecordInverterFaultTriggerTraceDataByAll(MethodLibrary.S7Struct InverterS7client, string DeviceName, string InverterName, string InverterType)
            {


                ArrayList DatatoProtocol0 = new ArrayList();
                // Number of samples read per channel; the reader allocates four bytes per sample,
                // 4096 bytes for 1024.
                int indexnumber = 1024;  //新版的PLc

                MethodLibrary.ReadWriteResult[] Resultall = new MethodLibrary.ReadWriteResult[8];
                MethodLibrary.ParameterStruct[] Param = new MethodLibrary.ParameterStruct[8];
                List<string> strlist = new List<string>();

                try
                {
                    // Channels are parameters 4740 to 4747, all read as float from object 1.
                    for (var i = 0; i < 8; i++)
                    {
                        Resultall[i] = new MethodLibrary.ReadWriteResult();
                        Param[i] = new MethodLibrary.ParameterStruct();
                        Param[i].InverterNo = 1;
                        Param[i].ParameterDataType = "float";
                        Param[i].ParameterNo = (4740 + i).ToString();
                    }

                    for (var i = 0; i < 8; i++)
                    {
                        // Each channel is read with one bulk request covering indices 0 to 1023.
                        Resultall[i] = ReadInverterParameterMaxbyS7Single(InverterS7client, Param[i], 0, indexnumber);
                    }

                    for (var t = 0; t < indexnumber; t++)
                    {
                        DatatoProtocol0.Add(DeviceName);
                        DatatoProtocol0.Add(InverterName);
                        DatatoProtocol0.Add(DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd"));
                        DatatoProtocol0.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                        for (var i = 0; i < 8; i++)
                        {
                            // A null value is logged and skipped, so that row has fewer than
                            // twelve fields. The reader leaves null for any data type it does not
                            // recognise.
                            if (Resultall[i].Readresult[t] != null)
                            {
                                DatatoProtocol0.Add(Resultall[i].Readresult[t]);
                            }
                            else
                            {
                                MethodLibrary.WriteLog(MySQL.Logpath, "读取trace错误，" + t.ToString());

                            }
                        }
                        // Each row becomes one comma-joined string; the cast requires every
                        // element of the list to be a string.
                        strlist.Add(string.Join(",", (string[])DatatoProtocol0.ToArray(typeof(string))));




                        DatatoProtocol0.Clear();

                    }
                    // The first seven characters of yyyy_MM_dd give yyyy_MM, so each month's rows
                    // go to a table whose name ends in that suffix.
                    string x = DateTime.Now.ToLocalTime().ToString("yyyy_MM_dd").Substring(0, 7);

                    if (InverterType == "S120MM" || InverterType == "G150MM" || InverterType == "G130MM")
                    {

                        // All rows are written in one BatchSQL call. If anything earlier throws,
                        // the catch below is reached and no rows are written.
                        MySQL.BatchSQL(SQLname, SQLinverterFaultSheetName + x, strlist);
                    }
                    else
                    {
                        MySQL.BatchSQL(SQLname, SQLInfeedFaultSheetName + x, strlist);
                    }


                }


                catch (Exception e)
                {

                    MethodLibrary.WriteLog(Program.LogPath, "读取故障trace数据错误：" + e?.ToString());
                }




            }




            /// <summary>
            /// 不同变频器下的，定时读取参数最大值
            /// </summary>
            /// <param name="ClientName"></param>
            /// <param name="Paramters"></param>
            /// <param name="StartIndex"></param>
            /// <param name="indexnumber"></param>
            public static MethodLibrary.ReadWriteResult ReadInverterParameterMaxbyS7Single(MethodLibrary.S7Struct ClientName, MethodLibrary.ParameterStruct Paramters, int StartIndex, int indexnumber)
            {
                // Reads indexnumber consecutive indices of one parameter in a single ReadDrvArea
                // call and returns each value as a string in Readresult.
                MethodLibrary.ReadWriteResult Result = new MethodLibrary.ReadWriteResult();
                        int result;
                        bool success;


                // Four bytes are reserved per value whatever the data type, e.g. 1024 indices take
                // 4096 bytes.
                byte[] data2 = new byte[indexnumber * 4];
                try
                {
                   int a1 = ClientName.client.ReadDrvArea(Paramters.InverterNo, Convert.ToInt32(Paramters.ParameterNo), StartIndex, indexnumber, 8, data2);

                    // ReadDrvArea returns 0 on success; any other code goes to the failure branch.
                    if (a1 == 0)
                    {
                            string[] parametervalue = new string[indexnumber];
                        result = 0;
                        success = true;


                        for (int i = 0; i < indexnumber; i++)
                        {
                            byte[] data3 = new byte[4];
                            for (int j = 0; j < 4; j++)
                            {
                                data3[j] = data2[j + 4 * i];
                            }

                            // Reversing each four-byte group turns the big-endian value from the
                            // drive into the byte order BitConverter reads on a little-endian
                            // host. For 16-bit types, bytes 00 00 01 2C become 2C 01 00 00, and
                            // ToInt16 reads 300 from the low half.
                            Array.Reverse(data3);

                            // The type checks are separate ifs. An unrecognised type leaves that
                            // entry null, which the ByAll method logs as a trace error.
                            if (Paramters.ParameterDataType == "i16")
                            {
                                short a = BitConverter.ToInt16(data3, 0);
                                parametervalue[i] = a.ToString();

                            }
                            if (Paramters.ParameterDataType == "u16")
                            {
                                ushort b = BitConverter.ToUInt16(data3, 0);
                                parametervalue[i] = b.ToString();
                            }
                            if (Paramters.ParameterDataType == "i32")
                            {

                                int c = BitConverter.ToInt32(data3, 0);
                                parametervalue[i] = c.ToString();
                            }
                            if (Paramters.ParameterDataType == "u32")
                            {

                                uint d = BitConverter.ToUInt32(data3, 0);
                                parametervalue[i] = d.ToString();
                            }
                            if (Paramters.ParameterDataType == "float")
                            {

                                // The float is widened to double and formatted with four decimals
                                // using the current culture, e.g. 12.5 becomes 12.5000.
                                double e1 = BitConverter.ToSingle(data3, 0);
                                parametervalue[i] = e1.ToString("0.0000");
                            }

                        }
                        Result.Readresult = parametervalue;
                    }
                    else
                    {
                        // On failure, Readresult is not assigned, result is 1, and the log records
                        // the client's error text together with the object and parameter numbers.
                        success = false;
                        result = 1;
                        MethodLibrary.WriteLog(LogPath, "批量读取参数失败，result值是：" + a1 +ClientName.client.ErrorText(a1)+ "对象号：" + Paramters.InverterNo.ToString() + "参数号：" + Convert.ToInt32(Paramters.ParameterNo).ToString() + "数量，" + indexnumber.ToString());
                    }

                    Result.success = success;
                    Result.result = result;


                }
                catch (Exception e)
                {

                    // When an exception is caught, success and result are not set here, and Result
                    // is returned as constructed.
                    MethodLibrary.WriteLog(LogPath, "批量读参数错误" + e.ToString() + "," + ClientName.client?.ToString());
                }

                return Result;



            }
        }
    }
}
