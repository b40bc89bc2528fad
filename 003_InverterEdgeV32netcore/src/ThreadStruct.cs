/*
 * Runs the program's background jobs. A periodic pass checks the licence, records events, faults
 * and fixed parameters, deletes data and picks which drive each S7 trace channel records. Timers
 * create next month's tables, run backups and count trial use, and one endless thread per
 * user-defined device/drive pair reads configured parameters over S7 and hands each sample row to
 * DataToProtocols. The shared event envent links them: AuxThread1 resets it while it works and
 * sets it when done, and each ThreadDefined loop waits on it before every sample. AuxThread1 and
 * AuxTry get their ThreadAuxSet from the timer's Tag, and a failed licence or trial starts
 * InverterEdgeNetCore.exe and kills the current process.
 */
using Sharp7;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using static InverterEdgeV32netcore.MethodLibrary;
using static InverterEdgeV32netcore.EventPublish;


namespace InverterEdgeV32netcore
{
   public  partial class InverterEdgeV32
    {
        public partial class Program
        {
            public partial class ThreadStruct
            {
                /// <summary>
                /// Timer handler for the main auxiliary pass. sender must be a MyTimer whose Tag
                /// holds the ThreadAuxSet with the per-drive results. envent stays reset for the
                /// whole pass, so the polling loops pause while events, faults and trace settings
                /// are handled, and it is set again on the normal path, in the catch block and in
                /// finally.
                /// </summary>
                public void AuxThread1(object sender, ElapsedEventArgs e)
                {
                    MyTimer sysTimer = (MyTimer)sender;

                    object aux = sysTimer.Tag;
                    ThreadAuxSet thdatatoaux = (ThreadAuxSet)aux;

                    int h = e.SignalTime.Hour;
                    int mm = e.SignalTime.Minute;
                    int s = e.SignalTime.Second;

                    // Resetting first makes every ThreadDefined loop stop at its next WaitOne
                    // until this pass sets the event again.
                    envent.Reset();
                    Delayms(1000);
                    MethodLibrary.WriteLog(LogPath, "辅助线程1开始");
                    bool Have20744License = false;

                    try
                    {
                        // The licence table is read on both branches, but only the non-Simotion
                        // branch uses it: row 0, column 2 equal to "1" grants Have20744License. If
                        // that branch gets an empty table, Rows[0] throws and the catch logs it
                        // before releasing envent.
                        DataTable dataTable = MySQL.ReadDataFromSQL(SQLname, "licensekey");

                        if (Havesimotion)
                        {
                            MethodLibrary.WriteLog(LogPath, "授权检测");

                            // With Simotion present, only a temporary licence is checked again on
                            // each pass, and CheckLicenseOK replaces LicenseStatus, so its result
                            // decides the PermanentLicesence test below.
                            if (LicenseStatus.TempLicesence)
                            {
                                MethodLibrary.WriteLog(LogPath, "非永久授权");

                                LicenseStatus = CheckLisence.CheckLicenseOK(InverterEdgeV32.Program.LogPath);
                            }
                            else
                            {
                                MethodLibrary.WriteLog(LogPath, "永久授权");
                            }
                        }
                        else
                        {
                            if (dataTable.Rows[0][2].ToString() == "1")
                            {
                                Have20744License = true;
                            }
                            else
                            {
                                Have20744License = false;
                            }
                        }


                       

                        // Either flag lets the pass run. Otherwise the program starts
                        // InverterEdgeNetCore.exe from the application folder and kills its own
                        // process.
                        if (Have20744License || LicenseStatus.PermanentLicesence)
                        {
                            // The four record steps run in this order on the same OutResults
                            // array, before any trace setting is changed.
                            ThreadParameterStruct[][] OutResults = thdatatoaux.DataToAux;
                            MethodLibrary.WriteLog(LogPath, "事件记录");
                            AuxEvent(OutResults);
                            MethodLibrary.WriteLog(LogPath, "辅助1故障记录");
                            FaultAlarmRecord(OutResults);
                            MethodLibrary.WriteLog(LogPath, "辅助1固定参数写入");
                            FixParameters(OutResults);
                            MethodLibrary.WriteLog(LogPath, "删除无效数据");
                            DelValidData();

                            // A fresh copy of the inverter configuration. After pruning and
                            // filtering, row j of the resulting table is used together with
                            // OutResults[j] in the trace loop.
                            DataTable dataTable3 = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);


                            // Offline drive indices are removed starting from the end of
                            // OfflineNO. When that list is ascending, each removal leaves the
                            // smaller indices pointing at their original rows. Example: OfflineNO
                            // {1,3} on five rows removes row 3, then row 1, leaving rows 0, 2 and
                            // 4. Indices outside the table are skipped.
                            if (OutResults[0][0].OfflineNO.Count != 0)
                                {
                                    for (int m = OutResults[0][0].OfflineNO.Count - 1; m >= 0; m--)
                                    {
                                        int n = (int)OutResults[0][0].OfflineNO[m];
                                if (n >= 0 && n < dataTable3.Rows.Count)
                                {
                                    dataTable3.Rows.RemoveAt(n);
                                }
                            }

                                }
                                // Clone copies only the schema. Rows whose column 1 is "Simotion"
                                // are left out, and the trace loop below walks only this filtered
                                // table.
                                DataTable dataTableNoSimotion = dataTable3.Clone();
                                for (int i = 0; i < dataTable3.Rows.Count; i++)
                                {
                                    if (dataTable3.Rows[i][1].ToString() != "Simotion")
                                    {
                                        dataTableNoSimotion.ImportRow(dataTable3.Rows[i]);
                                    }
                                }

                            MethodLibrary.WriteLog(LogPath, "切换trace轴");

                            int[] Auxityy = new int[dataTableNoSimotion.Rows.Count];
                            if (dataTableNoSimotion != null)
                            {
                                for (int Inverternumber = 0; Inverternumber < dataTableNoSimotion.Rows.Count; Inverternumber++)
                                {
                                    if (OutResults[Inverternumber][0].trace1.VectorType.ToString() == "S120MM")//如果是S120,初始循环索引+1
                                    {
                                        Auxityy[Inverternumber]++;
                                    }
                                }

                                // Per-row trace settings from the configuration: column 12 picks
                                // the trace1 signal, column 13 the trace2 signal, and column 14 is
                                // the text passed to Trace2Active as the custom speed.
                                string[] ListGD = new string[dataTableNoSimotion.Rows.Count];
                                string[] ListDT = new string[dataTableNoSimotion.Rows.Count];
                                string[] ListJT = new string[dataTableNoSimotion.Rows.Count];

                                for (int j = 0; j < dataTableNoSimotion.Rows.Count; j++)
                                {
                                       
                                        // Any value in column 16 other than the exact string
                                        // "false" enables tracing for the row.
                                        if (dataTableNoSimotion.Rows[j][16].ToString() != "false")
                                        {
                                            ListGD[j] = dataTableNoSimotion.Rows[j][12].ToString();
                                            ListDT[j] = dataTableNoSimotion.Rows[j][13].ToString();
                                            ListJT[j] = dataTableNoSimotion.Rows[j][14].ToString();

                                            // "roll" or an empty value means round-robin.
                                            // Auxnumber is not local to this method, so each pass
                                            // moves trace1 to the next entry of TraceInverterNo
                                            // and wraps to 0 at the end. Example with three
                                            // entries: 0, 1, 2, then 3 is reset to 0. With an
                                            // empty list the counter is only incremented, never
                                            // wrapped.
                                            if (ListGD[j] == "roll" || ListGD[j] == "")
                                            {
                                                //roll trace配置
                                                Auxnumber[j] = Auxnumber[j] + 1;

                                                if (OutResults[j][0].trace1.TraceInverterNo.Count != 0)
                                                {
                                                    //投运变频器循环选择
                                                    if (Auxnumber[j] < OutResults[j][0].trace1.TraceInverterNo.Count)
                                                    {
                                                        Auxnumber[j] = Auxnumber[j];
                                                    }
                                                    else
                                                    {
                                                        Auxnumber[j] = 0;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A named signal selects the first VectorName entry
                                                // equal to it and sets both TraceByCustomer and the
                                                // counter to that index. With no match, the counter
                                                // keeps its value from the previous pass.
                                                for (int t = 0; t < OutResults[j][0].trace1.VectorName.Count; t++)
                                                {
                                                    if (OutResults[j][0].trace1.VectorName[t].ToString() == ListGD[j])
                                                    {
                                                        OutResults[j][0].trace1.TraceByCustomer = t;
                                                        Auxnumber[j] = t;
                                                        break;
                                                    }
                                                }

                                            }

                                            // Trace2 uses the same round-robin or named selection,
                                            // with Auxnumber2 and the trace2 lists.
                                            if (ListDT[j] == "roll" || ListDT[j] == "")
                                            {
                                                Auxnumber2[j] = Auxnumber2[j] + 1;
                                                if (OutResults[j][0].trace2.TraceInverterNo.Count != 0)
                                                {
                                                    //投运变频器循环选择
                                                    if (Auxnumber2[j] < OutResults[j][0].trace2.TraceInverterNo.Count)
                                                    {
                                                        Auxnumber2[j] = Auxnumber2[j];
                                                    }
                                                    else
                                                    {
                                                        Auxnumber2[j] = 0;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                for (int k = 0; k < OutResults[j][0].trace2.VectorName.Count; k++)
                                                {
                                                    if (OutResults[j][0].trace2.VectorName[k].ToString() == ListDT[j])
                                                    {
                                                        OutResults[j][0].trace2.TraceByCustomer = k;
                                                        Auxnumber2[j] = k;
                                                        break;
                                                    }
                                                }

                                            }


                                            //Trace 设置
                                            MethodLibrary.WriteLog(LogPath, "trace设置," + Auxnumber[j].ToString() + "," + OutResults[j][0].trace1.VectorName[Auxnumber[j]].ToString());
                                            // Trace1 is set up from the entries at index
                                            // Auxnumber[j] of the trace1 lists. An index past the
                                            // end of VectorName or TraceInverterNo throws, which
                                            // ends the pass through the catch.
                                            Trace1Active(OutResults[j][0].trace1.TraceS7Client, Convert.ToInt16(OutResults[j][0].trace1.TraceInverterNo[Auxnumber[j]]), OutResults[j][0].trace1.VectorType[Auxnumber[j]].ToString(),
                                             OutResults[j][0].trace1.VectorName[Auxnumber[j]].ToString());
                                           
                                            // Trace2 is configured only when the drive chosen for
                                            // trace1 has type "S120MM". It uses trace2's own index
                                            // Auxnumber2[j] together with the column 14 text.
                                            if (OutResults[j][0].trace1.VectorType[Auxnumber[j]].ToString()=="S120MM")
                                            {
                                                Trace2Active(OutResults[j][0].trace2.TraceS7Client, Convert.ToInt16(OutResults[j][0].trace2.TraceInverterNo[Auxnumber2[j]]), OutResults[j][0].trace2.VectorType[Auxnumber2[j]].ToString(), ListJT[j]);
                                            
                                                MethodLibrary.WriteLog(LogPath, "trace2设置，" + Auxnumber2[j].ToString() + "," + OutResults[j][0].trace2.VectorName[Auxnumber2[j]].ToString() + "，自定义速度：" + ListJT[j]);
                                            }
                                            


                                        }


                                }
                            }
                                else
                                {
                                    MethodLibrary.WriteLog(LogPath, "请检查配置数据库");
                                }
                                
                                // envent is set only after the Delayms(5000) wait that follows the
                                // trace commands, so polling resumes after that wait.
                                Delayms(5000);
                            envent.Set();

                        }
                        else
                        {
                            MethodLibrary.WriteLog(LogPath, "授权不正确");
                            // Restart on a failed licence: the executable path is built from the
                            // application base folder, and Kill ends this process right after
                            // Start returns.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\InverterEdgeNetCore.exe",
                                Arguments = "",
                                WindowStyle = ProcessWindowStyle.Minimized
                            });
                            Process.GetCurrentProcess().Kill();
                        }
                        MethodLibrary.WriteLog(LogPath, "辅助线程1结束");
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the pass is logged with its stack trace, and envent is
                        // set after a five-second sleep. The finally block sets it once more,
                        // which leaves an already signalled handle signalled.
                        MethodLibrary.WriteLog(LogPath, ex.ToString() + "辅助线程1错误");
                        System.Threading.Thread.Sleep(5000);
                        envent.Set();
                    }
                    finally
                    {
                        envent.Set();
                    }
                }

                #region 辅助线程2
                /// <summary>
                /// Starts the 23-hour timer (82,800,000 ms = 23 × 3,600,000) that runs the
                /// table-creation handler below. sender goes into Tag, but that handler never reads
                /// it.
                /// </summary>
                public void AuxThread2(object sender)
                {

                    MyTimer sysTimer1 = new MyTimer(1)
                    {
                        Tag = sender,
                        Enabled = true,
                        Interval = 82800000,
                    };
                    sysTimer1.Start();
                    sysTimer1.Elapsed += new ElapsedEventHandler(AuxThread2);
                    
                }

                /// <summary>
                /// On each tick, checks whether next month's tables exist and creates them if not.
                /// Exceptions from the lookup or the creation are logged.
                /// </summary>
                public void AuxThread2(object sender, ElapsedEventArgs e)
                {

                    MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "进入辅助线程2");
                    System.Diagnostics.Stopwatch stopwatch = Stopwatch.StartNew();
                    
                    try
                    {
                       


                        string dt = DateTime.Now.ToLocalTime().ToString("yyyy_MM_dd");
                        // dt has the form "yyyy_MM_dd", so characters 5 and 6 are the month and
                        // the first five characters are "yyyy_". For month 7 the name checked is
                        // SQLRealDataSheetName followed by "yyyy_08", for month 12 January of the
                        // next year.
                        int nextmonth = (Convert.ToInt32(dt.Substring(5, 2)) + 1);
                        string nextmonthstr = "0";
                        if (nextmonth <= 12)
                        {
                            nextmonthstr = dt.Substring(0, 5) + nextmonth.ToString("00");
                        }
                        else
                        {
                            nextmonthstr = (Convert.ToInt32(dt.Substring(0, 4)) + 1) + "_01";
                        }
                        // Only the SQLRealDataSheetName table for next month is probed. If it is
                        // missing, a year of tables is created for each of the nine series, so the
                        // other series are taken to follow the same months.
                        if (MySQL.GetAllTableName(SQLname, SQLRealDataSheetName + nextmonthstr).ContainSheetName == false)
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
                        }

                    }
                    catch (Exception exx)
                    {
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "添加月份表格有误" + exx.ToString());
                    }
                }
                #endregion

                #region 辅助线程3
                /// <summary>
                /// Starts the 12-hour timer (12 × 3600 × 1000 = 43,200,000 ms) for the backup
                /// handler.
                /// </summary>
                public void AuxThread3(object sender)
                {

                    MyTimer sysTimer = new MyTimer(1)
                    {
                        Tag = sender,
                        Enabled = true,

                        Interval = 12 * 3600 * 1000,
                    };
                    sysTimer.Start();
                    sysTimer.Elapsed += new ElapsedEventHandler(AuxThread3);
                }
                /// <summary>
                /// Runs Program.Backup on the timer's thread and logs how many milliseconds it
                /// took.
                /// </summary>
                public void AuxThread3(object sender, ElapsedEventArgs e)
                {

                    MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "进入辅助线程3，建立数据表格");
                    System.Diagnostics.Stopwatch stopwatch = Stopwatch.StartNew();

                    InverterEdgeV32.Program.Backup();

                    stopwatch.Stop();
                    MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "建立数据表格时间" + stopwatch.ElapsedMilliseconds.ToString());
                }
                #endregion

                #region 辅助线程4
                /// <summary>
                /// Starts a timer of 120 × 60000 = 7,200,000 ms (two hours) wired to the handler
                /// below.
                /// </summary>
                public void AuxThread4(object sender)
                {

                    MyTimer sysTimer = new MyTimer(1)
                    {
                        Tag = sender,
                        Enabled = true,
                        Interval = 120*60000,
                        
                    };
                    sysTimer.Start();
                    sysTimer.Elapsed += new ElapsedEventHandler(AuxThread4);
                }
                

                public void AuxThread4(object sender, ElapsedEventArgs e)
                {
                }
                
                #endregion

                #region 自定义线程
                /// <summary>
                /// Builds the user-defined polling setup once and starts one thread per distinct
                /// device/drive pair. data must be the ThreadAuxSet. In the user table the code
                /// reads device from column 1, drive from 2, CU from 5, drive number from 6,
                /// parameter from 7, index from 8, type from 9 and bit from 11. Each CU's IP comes
                /// from the inverter config, column 2, found by CU name in column 3.
                /// </summary>
                public void ThreadCustomerDefined(object data)
                {
                    MyTimer myTimer = new MyTimer(1)
                    {
                        Enabled = true,
                        AutoReset = true,
                    };
                    myTimer.Start();
                    ThreadParameterStruct[][] OutResults = ((ThreadAuxSet)data).DataToAux;
                    DataTable datatableuser = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLUserConfig);
                    DataView dataView = new DataView(datatableuser);
                    DataTable dataTable3 = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, InverterEdgeV32.Program.SQLInverterConfigKey);

                    // Offline rows are removed starting from the end of OfflineNO, as in
                    // AuxThread1, so CU names of those rows are not found by the IP lookup below.
                    if (OutResults[0][0].OfflineNO.Count != 0)
                    {
                            for (int s = OutResults[0][0].OfflineNO.Count - 1; s >= 0; s--)
                            {
                                int x = (int)OutResults[0][0].OfflineNO[s];
                                if (x >= 0 && x < dataTable3.Rows.Count)
                                {
                                    dataTable3.Rows.RemoveAt(x);
                                }
                            }
                    }

                    List<string> UserCUList = new List<string>();
                    List<string> UserIPList = new List<string>();
                    ArrayList UserCUs = new ArrayList();
                    DataToProtocolStruct datatomysql = new DataToProtocolStruct();
                    
                    // With an empty user table nothing is started. An exception during setup is
                    // logged and ends the setup.
                    if (datatableuser.Rows.Count != 0)
                    {
                        try
                        {
                            // ToTable with distinct set to true gives one row per unique pair of
                            // device name and drive name. Each pair becomes one UserDefinedStruct
                            // and, later, one thread.
                            DataTable dataBase = dataView.ToTable(true, "设备名称", "变频器名称");


                            UserDefinedStruct[] userDefined = new UserDefinedStruct[dataBase.Rows.Count];
                            ReadWriteResult[][] ReadResult = new ReadWriteResult[dataBase.Rows.Count][];
                            for (int i = 0; i < dataBase.Rows.Count; i++)
                            {

                                List<string> UserCUList1 = new List<string>();
                                userDefined[i].DeviceName = dataBase.Rows[i][0].ToString();
                                userDefined[i].VectorName = dataBase.Rows[i][1].ToString();
                                // Collects the CU names on this pair's rows. Distinct leaves one
                                // UserParameters entry per CU.
                                for (int j = 0; j < datatableuser.Rows.Count; j++)
                                {
                                    if (userDefined[i].DeviceName == datatableuser.Rows[j][1].ToString() && userDefined[i].VectorName == datatableuser.Rows[j][2].ToString())
                                    {
                                        UserCUList1.Add(datatableuser.Rows[j][5].ToString());
                                    }
                                }

                                UserCUList1 = UserCUList1.Distinct().ToList();
                                userDefined[i].UserCU = new UserParameters[UserCUList1.Count];

                                string[] UserCUIP = new string[UserCUList1.Count];

                                for (int k = 0; k < UserCUList1.Count; k++)
                                {
                                    // Each CU gets its own S7Client and S7MultiVar. ConnectTo is
                                    // called with rack 0 and slot 0 for every config row whose
                                    // column 3 equals the CU name, and the last matching IP is
                                    // kept. With no match the client is never connected.
                                    userDefined[i].UserCU[k].UserS7Client.client = new S7Client();
                                    userDefined[i].UserCU[k].UserS7Client.s7multivar = new S7MultiVar(userDefined[i].UserCU[k].UserS7Client.client);
                                    userDefined[i].UserCU[k].CUName = UserCUList1[k].ToString();
                                    for (int p = 0; p < dataTable3.Rows.Count; p++)
                                    {
                                        if (UserCUList1[k] == dataTable3.Rows[p][3].ToString())
                                        {
                                            userDefined[i].UserCU[k].CUIP = dataTable3.Rows[p][2].ToString();
                                            userDefined[i].UserCU[k].UserS7Client.client.ConnectTo(userDefined[i].UserCU[k].CUIP, 0, 0);
                                        }
                                    }
                                    // Parallel lists, filled from the rows of this pair and CU;
                                    // the same index in every list describes one parameter.
                                    UserDefindParameters userCU = default(UserDefindParameters);
                                    userCU.parameterNo = new List<string>();
                                    userCU.InverterNO = new List<int>();
                                    userCU.parameterIndex = new List<int>();
                                    userCU.parameterDataType = new List<string>();
                                    userCU.IsBool = new List<bool>();
                                    userCU.BoolBit = new List<int>();

                                    for (int j = 0; j < datatableuser.Rows.Count; j++)
                                    {
                                        if (userDefined[i].VectorName == datatableuser.Rows[j][2].ToString() && userDefined[i].DeviceName == datatableuser.Rows[j][1].ToString() && userDefined[i].UserCU[k].CUName == datatableuser.Rows[j][5].ToString())

                                        {
                                            userCU.parameterNo.Add(datatableuser.Rows[j][7].ToString());
                                            // Convert.ToInt16 throws for text that is not a number
                                            // or is out of range, which ends the whole setup
                                            // through the catch.
                                            userCU.InverterNO.Add(Convert.ToInt16(datatableuser.Rows[j][6]));
                                            userCU.parameterIndex.Add(Convert.ToInt16(datatableuser.Rows[j][8]));
                                            // Maps config type names to read types: Float to
                                            // float, Int8 and Int16 to i16, Int32 to i32, and
                                            // Uint8, Uint16 and Uint32 to u16, u16 and u32. Bool
                                            // reads a u16 word and records the bit number from
                                            // column 11. An unknown name is read as u16 and
                                            // logged.
                                            switch (datatableuser.Rows[j][9].ToString())
                                            {
                                                case "Float":
                                                    userCU.parameterDataType.Add("float");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Int8":
                                                    userCU.parameterDataType.Add("i16");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Int16":
                                                    userCU.parameterDataType.Add("i16");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Int32":
                                                    userCU.parameterDataType.Add("i32");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Uint8":
                                                    userCU.parameterDataType.Add("u16");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Uint16":
                                                    userCU.parameterDataType.Add("u16");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Uint32":
                                                    userCU.parameterDataType.Add("u32");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    break;
                                                case "Bool":
                                                    userCU.parameterDataType.Add("u16");
                                                    userCU.IsBool.Add(true);
                                                    userCU.BoolBit.Add(Convert.ToInt32(datatableuser.Rows[j][11]));

                                                    break;
                                                default:
                                                    userCU.parameterDataType.Add("u16");
                                                    userCU.IsBool.Add(false);
                                                    userCU.BoolBit.Add(0);
                                                    MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "数据类型不对:" + datatableuser.Rows[j][9].ToString());
                                                    break;

                                            }

                                        }
                                    }
                                    // Copies the lists into the fixed ParameterStruct array.
                                    // IsBool and BitBool are written only for Bool rows.
                                    userDefined[i].UserCU[k].parameters = new MethodLibrary.ParameterStruct[userCU.parameterNo.Count];
                                    for (int p = 0; p < userCU.parameterNo.Count; p++)
                                    {
                                        userDefined[i].UserCU[k].parameters[p].ParameterNo = userCU.parameterNo[p];
                                        userDefined[i].UserCU[k].parameters[p].ParameterIndex = userCU.parameterIndex[p];
                                        userDefined[i].UserCU[k].parameters[p].InverterNo = userCU.InverterNO[p];
                                        userDefined[i].UserCU[k].parameters[p].ParameterDataType = userCU.parameterDataType[p];
                                        if (userCU.IsBool[p])
                                        {
                                            userDefined[i].UserCU[k].parameters[p].IsBool = true;
                                            userDefined[i].UserCU[k].parameters[p].BitBool = userCU.BoolBit[p];
                                        }


                                    }

                                }
                            }



                            ParameterizedThreadStart[] parameterizedThreadStartd = new ParameterizedThreadStart[userDefined.Count()];
                            Thread[] myThreadd = new Thread[userDefined.Count()];

                            // Every thread runs ThreadDefined on one shared new ThreadStruct
                            // instance, each with its own UserDefinedStruct as the start argument.
                            // The threads loop forever and are never joined.
                            ThreadStruct threadStruct = new ThreadStruct();
                            for (int i = 0; i < userDefined.Count(); i++)
                            {
                                parameterizedThreadStartd[i] = new ParameterizedThreadStart(threadStruct.ThreadDefined);
                                myThreadd[i] = new Thread(parameterizedThreadStartd[i]);
                                myThreadd[i].Start(userDefined[i]);
                            }


                        }
                        catch (Exception ex)
                        {
                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "获取自定义数据失败" + ex);
                        }

                    }
                    }



                /// <summary>
                /// Endless sampling loop for one device/drive pair. It waits on envent, reads every
                /// CU's parameters over S7, pads the row to at least 20 fields and passes it to
                /// DataToProtocols, once per cycle.
                /// </summary>
                public void ThreadDefined(object sender)
                {
                    UserDefinedStruct userDefinedStruct = new UserDefinedStruct();

                    userDefinedStruct = (UserDefinedStruct)sender;

                    // Setting envent before the loop lets the first WaitOne pass without waiting
                    // for an AuxThread1 pass to end.
                    envent.Set();

                    while (true)
                    {
                        // Blocks while AuxThread1 holds envent reset.
                        envent.WaitOne();

                        Delayms(400);

                        ReadWriteResult[] ReturnResults = new ReadWriteResult[userDefinedStruct.UserCU.Count()];
                        DataToProtocolStruct datatomysql = new DataToProtocolStruct();
                        ReturnResults = new ReadWriteResult[userDefinedStruct.UserCU.Count()];

                        // Row header: device name, drive name, date as yyyy/MM/dd, then time as
                        // HH:mm:ss followed by the milliseconds and "ms".
                        ArrayList strucmysql = new ArrayList();
                        strucmysql.Add(userDefinedStruct.DeviceName);
                        strucmysql.Add(userDefinedStruct.VectorName);

                        string dt = DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd");
                        strucmysql.Add(dt);
                        strucmysql.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond + "ms");


                        // Non-bool values of each CU read without error are appended in CU and
                        // parameter order. A failed CU adds nothing, so later values move forward
                        // in the row.
                        for (int i = 0; i < userDefinedStruct.UserCU.Count(); i++)
                        {
                            ReturnResults[i] = new ReadWriteResult();

                            ReturnResults[i] = ReadInverterParameterwithIndexbyS7(userDefinedStruct.UserCU[i].UserS7Client, userDefinedStruct.UserCU[i].parameters);



                            // Readresult entries match parameters by index, so IsBool of parameter
                            // j decides how result j is treated.
                            if (ReturnResults[i].success)
                            {
                                for (int j = 0; j < ReturnResults[i].Readresult.Count(); j++)
                                {
                                    if (!userDefinedStruct.UserCU[i].parameters[j].IsBool)
                                    {
                                        strucmysql.Add(ReturnResults[i].Readresult[j]);
                                    }

                                }
                            }
                           
                        }
                        // Pads the numeric part to 12 fields, which leaves room for eight values
                        // after the four header fields. Example: four values give 8 fields, so
                        // four "0" entries are added. With more than eight values nothing is
                        // added, and the bit values then start past field 12.
                        int strlen = 12 - strucmysql.Count;
                        for (int ii = 0; ii < strlen; ii++)
                        {
                            strucmysql.Add("0");
                        }

                        // Bool parameters follow the numeric block: GetbitValue takes the
                        // configured bit from each read word, and the result is stored as text,
                        // again only for CUs that read without error.
                        for (int i = 0; i < userDefinedStruct.UserCU.Count(); i++)
                        {
                            if (!ReturnResults[i].success) continue;
                            for (int j = 0; j < ReturnResults[i].Readresult.Count(); j++)
                            {
                                if (userDefinedStruct.UserCU[i].parameters[j].IsBool)
                                {

                                    int n = GetbitValue(Convert.ToInt32(ReturnResults[i].Readresult[j]), userDefinedStruct.UserCU[i].parameters[j].BitBool);
                                    strucmysql.Add(n.ToString());
                                }

                            }
                        }
                        // Pads the list to 20 fields, room for eight bit values after the 12
                        // numeric slots.
                        int strlen1 = 20 - strucmysql.Count;
                        for (int ii = 0; ii < strlen1; ii++)
                        {
                            strucmysql.Add("0");
                        }

                        datatomysql.SQLname = SQLname;
                        // The target table is SQLUserDefined plus the year and month joined by an
                        // underscore, taken from the first seven characters of dt. A sample taken
                        // in May gets a suffix ending in "_05".
                        datatomysql.SQLTableName = SQLUserDefined + dt.Substring(0, 7).Replace("/", "_");
                        datatomysql.DatatoMySQL = strucmysql;
                        datatomysql.Update = false;
                        // Device and drive names are copied from fields 0 and 1 of the row before
                        // it is handed to DataToProtocols.
                        datatomysql.DeviceName = strucmysql[0].ToString();
                        datatomysql.InverterName = strucmysql[1].ToString();
                        DataToProtocols(datatomysql);


                        strucmysql.Clear();
                    }


                }

                #region 自定义备份
                public void ThreadCustomerDefinedBackup(object sender, ElapsedEventArgs e)
                {
                    MyTimer sysTimer = (MyTimer)sender;
                    object aux = sysTimer.Tag;
                    int h = e.SignalTime.Hour;
                    int m = e.SignalTime.Minute;
                    int s = e.SignalTime.Second;
                    if (h == 0 && m == 0)
                    {
                    }
                }
                #endregion
                #endregion

                #region 自定义备份
                public static void IsBackupUserDefined()
                {
                    string dt = MySQL.GetDateForSendRealdatarecord(SQLname, SQLUserDefined);

                    string newTablename = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd").Substring(0, 7).Replace("-", "/");
                    if (newTablename != dt)
                    {
                    }
                }
                #endregion

                #region 电容数据读取线程
                /// <summary>
                /// Runs the capacitor job from capacitor_alone_dll on the calling thread. The start
                /// message goes to MySQL.Logpath and any exception to Program.LogPath.
                /// </summary>
                public void AuxThreadCapacitor(object send)
                {
                   MethodLibrary.WriteLog(MySQL.Logpath, "电容辅助线程");
                    try
                    {
                        capacitor_alone_dll.Capacitor test = new capacitor_alone_dll.Capacitor();
                        test.Main_entry();
                    }
                    catch (Exception ex)
                    {
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "电容："+ ex);
                    }
                }

                #endregion

                    /// <summary>
                    /// Starts the trial counter. The timer ticks every Program.tryinterval and gets
                    /// AuxTry as its handler only while the count in trylicense, row 0, column 2,
                    /// is 30 or less. A higher count writes "0" and the count back, clears
                    /// Program.trylicense, restarts InverterEdgeNetCore.exe and kills this process.
                    /// Read or conversion errors are logged and leave the timer without a handler.
                    /// </summary>
                    public void AuxThreadTry(object sender)
                    {


                    MyTimer sysTimer = new MyTimer(1);
                    sysTimer.Tag = sender;
                    ThreadAuxSet thdatatoaux = (ThreadAuxSet)sender;

                    sysTimer.Enabled = true;

                    sysTimer.Interval = InverterEdgeV32.Program.tryinterval;
                    sysTimer.Start();
                    Int32 tryhour = 0;


                    EventPublish.DataToProtocolStruct datatomysql = new EventPublish.DataToProtocolStruct();
                    datatomysql.SQLname = SQLname;
                    datatomysql.Update = true;
                    datatomysql.SQLTableName = "trylicense";
                    datatomysql.DatatoMySQL = new ArrayList();


                    try
                    {
                            tryhour = Convert.ToInt16(MySQL.ReadDataFromSQL(SQLname, "trylicense").Rows[0][2]);
                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "读到的试用时长" + tryhour.ToString());


                            if (tryhour > 30)
                            {

                            datatomysql.DatatoMySQL.Add("0");
                            datatomysql.DatatoMySQL.Add(tryhour);
                            MySQL.UpdateTryDataToMysql(InverterEdgeV32.Program.SQLname, "trylicense", datatomysql.DatatoMySQL);
                            InverterEdgeV32.Program.trylicense = false;
                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "试用期结束，请购买正式版本");
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\InverterEdgeNetCore.exe",
                                Arguments = "",
                                WindowStyle = ProcessWindowStyle.Minimized
                            });
                            Process.GetCurrentProcess().Kill();
                        }
                            else
                            {
                            sysTimer.Elapsed += new ElapsedEventHandler(AuxTry);
                        }

                        }
                        catch (Exception ex)
                        {
                        MethodLibrary.WriteLog(MySQL.Logpath, "测试线程出错。" + ex);
                        }
                    
                }



                /// <summary>
                /// Tick handler for the trial counter. A count of 30 or less is incremented and
                /// stored with the flag "1". A count above 30 ends the trial the same way
                /// AuxThreadTry does. Example: a stored 30 is written as 31, and the next tick
                /// reads 31 and shuts down.
                /// </summary>
                public void AuxTry(object sender, ElapsedEventArgs e)
                {
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "进入试用");
                        MyTimer sysTimer = (MyTimer)sender;
                        object aux = sysTimer.Tag;
                        ThreadAuxSet thdatatoaux = (ThreadAuxSet)aux;

                        EventPublish.DataToProtocolStruct datatomysql = new EventPublish.DataToProtocolStruct();
                        datatomysql.SQLname = InverterEdgeV32.Program.SQLname;
                        datatomysql.Update = true;
                        datatomysql.SQLTableName = "trylicense";
                        datatomysql.DatatoMySQL = new ArrayList();
                        Int32 tryyear = 0;

                        try
                        {

                            // Convert.ToInt16 throws for text that is not a number or lies outside
                            // −32768 to 32767. The catch logs it, and that tick changes nothing.
                            tryyear = Convert.ToInt16(MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, "trylicense").Rows[0][2]);
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "读到的试用时长" + tryyear.ToString());


                            if (tryyear > 30)
                            {

                                datatomysql.DatatoMySQL.Add("0");
                                datatomysql.DatatoMySQL.Add(tryyear);
                                MySQL.UpdateTryDataToMysql(InverterEdgeV32.Program.SQLname, "trylicense", datatomysql.DatatoMySQL);
                                InverterEdgeV32.Program.trylicense = false;
                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "试用期结束，请购买正式版本");
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\InverterEdgeNetCore.exe",
                                Arguments = "",
                                WindowStyle = ProcessWindowStyle.Minimized
                            });
                            Process.GetCurrentProcess().Kill();
                        }
                            else
                            {
                                tryyear = tryyear + 1;
                                datatomysql.DatatoMySQL.Add("1");
                                datatomysql.DatatoMySQL.Add(tryyear.ToString());
                                MySQL.UpdateTryDataToMysql(InverterEdgeV32.Program.SQLname, "trylicense", datatomysql.DatatoMySQL);
                            }

                            MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "试用时长" + tryyear.ToString());
                        }
                        catch (Exception ex)
                        {
                        MethodLibrary.WriteLog(InverterEdgeV32.Program.LogPath, "试用线程出错。" + ex);
                        }
                    

                }

            }

        }

    }
}
