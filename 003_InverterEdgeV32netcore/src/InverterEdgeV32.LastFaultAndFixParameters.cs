/*
 * Reads fault, alarm and fixed configuration parameters from drives through the S7 read helper and
 * turns them into strings and database rows. GetLastFaultValue reads the fault table and walks the
 * alarm buffer into an eight-slot result. LastFault compares two fault stamps. FaultTime converts
 * drive-clock come and go stamps (day count plus milliseconds of day) into local wall-clock times
 * and a duration. FixParameters reads control-unit values once per device, builds one positional
 * row per drive vector, and publishes each row through EventPublish.DataToProtocols as an update
 * or an insert. startEXE runs an external program from the bin folder and waits for it to exit.
 */
using InverterEdgeV32netcore;
using Opc.Ua;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            #region Reset parameter
            /// <summary>
            /// The parameter tables are two-column arrays of (number, data type), so Length / 2 is
            /// their row count. Result slots 0–2 hold fault read positions 1, 3 and 7; slots 3–5
            /// hold the same alarm positions; slot 6 holds fault position 0 and slot 7 holds alarm
            /// position 0. If an exception is thrown, or the check at the end of the read fails,
            /// the slots stay null.
            /// </summary>
            public static string[] GetLastFaultValue(MethodLibrary.S7Struct client, int inverterNO)
            {
                string[] lastFaultorAlarmValues = new string[8];
                try
                {

                    MethodLibrary.ReadWriteResult readwriteResult;
                    MethodLibrary.ParameterStruct[][] faultptms = new MethodLibrary.ParameterStruct[InverterEdgeV32.Program.faultParameterNo.Length / 2][];
                    MethodLibrary.ParameterStruct[][] alarmTmp = new MethodLibrary.ParameterStruct[InverterEdgeV32.Program.alarmParameterNo.Length / 2][];

                    // The body runs once: the break at the end leaves the loop whatever the reads
                    // return.
                    while (true)
                    {
                        // Reads only row 0 of the fault table, at parameter index 0, as a
                        // single-entry request.
                        faultptms[0] = new MethodLibrary.ParameterStruct[1];
                        faultptms[0][0].InverterNo = inverterNO;
                        faultptms[0][0].ParameterIndex = 0;
                        faultptms[0][0].ParameterNo = InverterEdgeV32.Program.faultParameterNo[0, 0];
                        faultptms[0][0].ParameterDataType = InverterEdgeV32.Program.faultParameterNo[0, 1];
                        readwriteResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(client, faultptms[0]);
                        // Single u16 read of parameter 945 at index 0; its result only chooses
                        // between the two branches below.
                        MethodLibrary.ParameterStruct[] pt = new MethodLibrary.ParameterStruct[1];
                        pt[0].InverterNo = inverterNO;
                        pt[0].ParameterDataType = "u16";
                        pt[0].ParameterIndex = 0;
                        pt[0].ParameterNo = "945";
                        // Parameter index used for fault rows 1 onward; both branches set it to 8.
                        int EleveIndex;
                        if (MethodLibrary.ReadInverterParameterwithIndexbyS7(client, pt).Readresult[0] != "0")
                        {
                            EleveIndex = 8;
                        }
                        else
                        {
                            EleveIndex = 8;

                        }
                        // Row 0 is requested at index 0 and rows 1 onward at EleveIndex. One read
                        // then returns the fault values with Readresult positions in table order.
                        faultptms[1] = new MethodLibrary.ParameterStruct[InverterEdgeV32.Program.faultParameterNo.Length / 2];
                        for (int faultIndex = 1; faultIndex < (InverterEdgeV32.Program.faultParameterNo.Length / 2); faultIndex++)
                        {
                            faultptms[1][0].InverterNo = inverterNO;
                            faultptms[1][0].ParameterIndex = 0;
                            faultptms[1][0].ParameterNo = InverterEdgeV32.Program.faultParameterNo[0, 0];
                            faultptms[1][0].ParameterDataType = InverterEdgeV32.Program.faultParameterNo[0, 1];
                            faultptms[1][faultIndex].InverterNo = inverterNO;
                            faultptms[1][faultIndex].ParameterIndex = EleveIndex;
                            faultptms[1][faultIndex].ParameterNo = InverterEdgeV32.Program.faultParameterNo[faultIndex, 0];
                            faultptms[1][faultIndex].ParameterDataType = InverterEdgeV32.Program.faultParameterNo[faultIndex, 1];
                        }
                        // This result replaces the single-row read above and supplies the fault
                        // slots of the return value.
                        readwriteResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(client, faultptms[1]);

                        // Walks alarm buffer indices from 7 down to 0. Each pass requests every
                        // alarm-table row at the current index, except rows numbered "2111", which
                        // stay at index 0. alarmtm always holds the read from the last pass.
                        alarmTmp[0] = new MethodLibrary.ParameterStruct[InverterEdgeV32.Program.alarmParameterNo.Length / 2];
                        MethodLibrary.ReadWriteResult alarmtm = new MethodLibrary.ReadWriteResult();
                        for (int alarmIndex = 7; alarmIndex >= 0; alarmIndex--)
                        {
                            MethodLibrary.ParameterStruct[] alarmTmp1 = new MethodLibrary.ParameterStruct[InverterEdgeV32.Program.alarmParameterNo.Length / 2];

                            for (int paramter = 0; paramter < InverterEdgeV32.Program.alarmParameterNo.Length / 2; paramter++)
                            {
                                alarmTmp[0][paramter].InverterNo = inverterNO;
                                alarmTmp[0][paramter].ParameterNo = InverterEdgeV32.Program.alarmParameterNo[paramter, 0];
                                if (alarmTmp[0][paramter].ParameterNo == "2111")
                                {
                                    alarmTmp[0][paramter].ParameterIndex = 0;
                                }
                                else
                                {
                                    alarmTmp[0][paramter].ParameterIndex = alarmIndex;
                                }
                                alarmTmp[0][paramter].ParameterDataType = InverterEdgeV32.Program.alarmParameterNo[paramter, 1];

                            }
                            alarmtm = MethodLibrary.ReadInverterParameterwithIndexbyS7(client, alarmTmp[0]);
                            // Stops at the first index whose position 0 is empty or whose position
                            // 1 is not "0". Example: if index 7 gives "0" at position 1 and index
                            // 6 gives "12", the loop stops with index 6 values. If no index stops
                            // it, alarmtm ends with the index 0 read.
                            if (alarmtm.Readresult[0].ToString() == "" || alarmtm.Readresult[1].ToString() != "0")
                            {
                                break;
                            }
                        }
                        // Values are copied only when fault position 0 is not "0", or when alarm
                        // positions 0 and 4 are both not "0"; otherwise the caller gets the
                        // all-null array.
                        if (readwriteResult.Readresult[0] != "0" || (alarmtm.Readresult[0] != "0" && alarmtm.Readresult[4] != "0"))
                        {
                            // Walks positions 0 up to the fault-table row count in both results
                            // and turns empty strings into "0", so the copied slots never hold "".
                            for (int re_result = 0; re_result < InverterEdgeV32.Program.faultParameterNo.Length / 2; re_result++)
                            {
                                if (readwriteResult.Readresult[re_result] == "")
                                {
                                    readwriteResult.Readresult[re_result] = "0";
                                }
                                if (alarmtm.Readresult[re_result] == "")
                                {
                                    alarmtm.Readresult[re_result] = "0";
                                }
                            }
                            lastFaultorAlarmValues[0] = readwriteResult.Readresult[1];
                            lastFaultorAlarmValues[1] = readwriteResult.Readresult[3];
                            lastFaultorAlarmValues[2] = readwriteResult.Readresult[7];

                            lastFaultorAlarmValues[3] = alarmtm.Readresult[1];
                            lastFaultorAlarmValues[4] = alarmtm.Readresult[3];
                            lastFaultorAlarmValues[5] = alarmtm.Readresult[7];
                            lastFaultorAlarmValues[6] = readwriteResult.Readresult[0];
                            lastFaultorAlarmValues[7] = alarmtm.Readresult[0];
                        }
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception with the inverter number; any slots filled before the
                    // failure are still returned.
                    MethodLibrary.WriteLog(LogPath, ex.ToString() + "GetLastFaultValue," + inverterNO);
                }

                return lastFaultorAlarmValues;
            }

            /// <summary>
            /// Ordinal string comparison of three pairs: code, day and milliseconds. All three must
            /// match to return true. Example: the same code and day with different milliseconds
            /// gives false.
            /// </summary>
            public static bool LastFault(string FaultNow, string LastFault, string FaultNowDay, string FaultNowms, string LastFaultDay, string LastFaultms)
            {
                bool LastFaultAlarm;
                if (FaultNow == LastFault && FaultNowDay == LastFaultDay && FaultNowms == LastFaultms)
                {
                    LastFaultAlarm = true;
                }
                else
                {
                    LastFaultAlarm = false;
                }
                return LastFaultAlarm;
            }
            /// <summary>
            /// Returns [come time, go time, duration in minutes] as strings. All requests go to
            /// inverter number 1 on the given client. cutype chooses which clock parameter is read.
            /// On an exception, the slots not yet set stay null and the error is logged.
            /// </summary>
            public static string[] FaultTime(MethodLibrary.S7Struct client, string cutype, string cometimeday, string gotimeday, string comtimems, string gotimems)
            {
                string[] FaultTime = new string[3];

                try
                {

                    // getRtc[0] receives the current drive clock milliseconds of day and getRtc[1]
                    // the day count, for both clock sources.
                    string[] getRtc = new string[2] { "", "" };

                    MethodLibrary.ParameterStruct[] parametersStructs1 = new MethodLibrary.ParameterStruct[2];
                    MethodLibrary.ReadWriteResult[] readwriteResults = new MethodLibrary.ReadWriteResult[2];

                    MethodLibrary.ParameterStruct[] parametersStructs2 = new MethodLibrary.ParameterStruct[2];
                    MethodLibrary.ReadWriteResult[] readwriteResults1 = new MethodLibrary.ReadWriteResult[2];

                    // Each request array asks for index 0 and index 1 of a single u32 parameter:
                    // 3102 in the first array, 969 in the second.
                    for (int index = 0; index < 2; index++)
                    {
                        parametersStructs1[index].InverterNo = 1;
                        parametersStructs1[index].ParameterNo = "3102";
                        parametersStructs1[index].ParameterDataType = "u32";
                        parametersStructs1[index].ParameterIndex = index;

                        parametersStructs2[index].InverterNo = 1;
                        parametersStructs2[index].ParameterNo = "969";
                        parametersStructs2[index].ParameterDataType = "u32";
                        parametersStructs2[index].ParameterIndex = index;
                    }

                    // For "G120", position 0 of one read of parameter 969 is taken as a total
                    // millisecond count and split into days and milliseconds. Example: 867,600,000
                    // gives day 10 (864,000,000) and ms 3,600,000.
                    if (cutype == "G120")
                    {
                        for (int readcount = 0; readcount < 1; readcount++)
                        {
                            readwriteResults1[readcount] = MethodLibrary.ReadInverterParameterwithIndexbyS7(client, parametersStructs2);
                            getRtc[readcount] = readwriteResults1[readcount].Readresult[readcount];
                        }
                        // Convert.ToUInt32 throws on an empty or non-numeric result, so a failed
                        // read ends in the catch block.
                        UInt32 rtcDay = Convert.ToUInt32(readwriteResults1[0].Readresult[0]) / 86400000;
                        UInt32 ms = Convert.ToUInt32(readwriteResults1[0].Readresult[0]) % 86400000;
                        getRtc[0] = ms.ToString();
                        getRtc[1] = rtcDay.ToString();

                    }
                    else
                    {
                        // For any other type, parameter 3102 is read twice. Pass 0 keeps position
                        // 0 as milliseconds and pass 1 keeps position 1 as the day count.
                        for (int readcount = 0; readcount < 2; readcount++)
                        {
                            readwriteResults[readcount] = MethodLibrary.ReadInverterParameterwithIndexbyS7(client, parametersStructs1);
                            getRtc[readcount] = readwriteResults[readcount].Readresult[readcount];
                        }
                    }
                    // Elapsed ms from the fault coming to the drive clock: (RTC day − come day) ×
                    // 86,400,000 + RTC ms − come ms. Example: RTC day 10 at 3,600,000 ms and come
                    // day 9 at 82,800,000 ms give 86,400,000 + 3,600,000 − 82,800,000 = 7,200,000
                    // ms, which is 2 h. The come and go times and the duration are computed in
                    // Int64 and do not wrap.
                    Int64 result = ((Convert.ToInt64(getRtc[1]) - Convert.ToInt64(cometimeday)) * 86400000 + Convert.ToInt64(getRtc[0]) - Convert.ToInt64(comtimems));
                    // Splits the elapsed milliseconds into days, hours, minutes and whole seconds;
                    // the leftover milliseconds are dropped. Example: 7,200,000 gives 0 d, 2 h, 0
                    // min, 0 s.
                    Int64 day1 = result / 86400000;
                    Int64 hour1 = result % 86400000 / 3600000;
                    Int64 minute1 = result % 86400000 % 3600000 / 60000;
                    Int64 seconds1 = result % 86400000 % 3600000 % 60000 / 1000;
                    // DateTime.Now already has Local kind, so ToLocalTime leaves it unchanged. The
                    // come time is the current local time minus the elapsed parts, formatted with
                    // the current culture.
                    DateTime dtTmp1 = DateTime.Now;
                    dtTmp1 = dtTmp1.ToLocalTime();
                    dtTmp1 = dtTmp1.AddDays(-day1);
                    dtTmp1 = dtTmp1.AddHours(-hour1);
                    dtTmp1 = dtTmp1.AddMinutes(-minute1);
                    DateTime dt = dtTmp1.AddSeconds(-seconds1);
                    FaultTime[0] = dt.ToString();

                    // Same calculation for the go stamp. A go stamp later than the drive clock
                    // gives negative parts, so the subtraction moves the time forward.
                    result = ((Convert.ToInt64(getRtc[1]) - Convert.ToInt64(gotimeday)) * 86400000 + Convert.ToInt64(getRtc[0]) - Convert.ToInt64(gotimems));
                    Int64 day = result / 86400000;
                    Int64 hour = result % 86400000 / 3600000;
                    Int64 minute = result % 86400000 % 3600000 / 60000;
                    Int64 seconds = result % 86400000 % 3600000 % 60000 / 1000;
                    DateTime dtTmp = DateTime.Now;
                    dtTmp = dtTmp.ToLocalTime();
                    dtTmp = dtTmp.AddDays(-day);
                    dtTmp = dtTmp.AddHours(-hour);
                    dtTmp = dtTmp.AddMinutes(-minute);
                    dt = dtTmp.AddSeconds(-seconds);
                    FaultTime[1] = dt.ToString();


                    // Duration from come to go in minutes. Example: 5,430,000 ms gives "90.50". A
                    // go time before the come time gives a negative duration.
                    result = (Convert.ToInt64(gotimeday) - Convert.ToInt64(cometimeday)) * 86400000 + Convert.ToInt64(gotimems) - Convert.ToInt64(comtimems);
                    FaultTime[2] = (Convert.ToDouble(result) / 60000.00).ToString("0.00");
                }

                catch (Exception ex)
                {
                    // Logs and returns whatever slots were set before the failure.
                    MethodLibrary.WriteLog(LogPath, ex.ToString() + "FaultTime");
                }
                return FaultTime;
            }

            /// <summary>
            /// The outer array has one entry per device and the inner array one entry per drive
            /// vector. The first vector of a device supplies the client and inverter number for the
            /// control-unit read. Every row is published as an update when its device and vector
            /// names already appear in the parameter table, and as an insert otherwise.
            /// </summary>
            public static void FixParameters(ThreadParameterStruct[][] Fixparameters)
            {
                // A single struct is reused for every published row, so fields set for one vector
                // stay set for the next unless they are overwritten.
                EventPublish.DataToProtocolStruct DataToProtocols = new EventPublish.DataToProtocolStruct();

                try
                {
                    // The table is read once. Every vector is matched against this snapshot, so
                    // rows published during this call do not change later update-or-insert
                    // choices.
                    DataTable InverterParametertableOnline = MySQL.ReadDataFromSQL(SQLname, SQLInverterParameter);

                    for (int deviceCount = 0; deviceCount < (Fixparameters.Count()); deviceCount++)
                    {
                        MethodLibrary.ParameterStruct[] CUFixParametersForM = new MethodLibrary.ParameterStruct[CUfixparameters.Length / 2];
                        // Devices with an empty vector array are skipped.
                        if ((Fixparameters[deviceCount].Count()) != 0)
                        {
                            MethodLibrary.ReadWriteResult CURrs = new MethodLibrary.ReadWriteResult();
                            // Requests every control-unit table row at index 0. CURrs positions 0
                            // and 1 are then shared by all vector rows of this device.
                            for (int cuPara = 0; cuPara < CUfixparameters.Length / 2; cuPara++)
                            {
                                CUFixParametersForM[cuPara].InverterNo = Fixparameters[deviceCount][0].parameters[0].InverterNo;
                                CUFixParametersForM[cuPara].ParameterNo = CUfixparameters[cuPara, 0];
                                CUFixParametersForM[cuPara].ParameterDataType = CUfixparameters[cuPara, 1];
                                CUFixParametersForM[cuPara].ParameterIndex = 0;
                            }
                            CURrs = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fixparameters[deviceCount][0].Client, CUFixParametersForM);

                            for (int inverterCount = 0; inverterCount < (Fixparameters[deviceCount].Count()); inverterCount++)
                            {
                                MethodLibrary.ParameterStruct[] parameters = new MethodLibrary.ParameterStruct[MMfixparameters.Length / 2];
                                ArrayList presentData = new ArrayList();
                                MethodLibrary.ReadWriteResult readwriteResult = new MethodLibrary.ReadWriteResult();

                                // Each row starts with device name, vector name and today's local
                                // date as yyyy/MM/dd, at positions 0–2.
                                presentData.Add(Fixparameters[deviceCount][inverterCount].DeviceName);
                                presentData.Add(Fixparameters[deviceCount][inverterCount].VectorName);
                                presentData.Add(String.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));


                                // These six vector types share one layout, built from
                                // MMfixparameters in two reads split around row 16.
                                if (Fixparameters[deviceCount][inverterCount].VectorType == "S120MM" || Fixparameters[deviceCount][inverterCount].VectorType == "G120" || Fixparameters[deviceCount][inverterCount].VectorType == "G150MM" || Fixparameters[deviceCount][inverterCount].VectorType == "G130MM" || Fixparameters[deviceCount][inverterCount].VectorType == "GL150MM" || Fixparameters[deviceCount][inverterCount].VectorType == "GM150MM")
                                {
                                    MethodLibrary.ParameterStruct[] pD = new MethodLibrary.ParameterStruct[1];
                                    pD[0].ParameterNo = "1300";
                                    pD[0].InverterNo = Fixparameters[deviceCount][inverterCount].parameters[0].InverterNo;
                                    pD[0].ParameterDataType = "i16";
                                    pD[0].ParameterIndex = 0;
                                    MethodLibrary.ReadWriteResult pDValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fixparameters[deviceCount][inverterCount].Client, pD);

                                    int paraIndex = 0;
                                    int paraMIndex = 0;
                                    bool kW = false;
                                    // A parameter 1300 value below 20 gives a first read of rows
                                    // 0–12, "0.1" in rows 13–16 and a second read from row 17. Any
                                    // other value gives rows 0–15, then a second read from row 16.
                                    // An empty or non-numeric read makes Convert.ToInt16 throw,
                                    // which abandons all remaining devices.
                                    if (Convert.ToInt16(pDValue.Readresult[0]) < 20)
                                    {
                                        paraIndex = 13;
                                        paraMIndex = 17;
                                        kW = true;
                                    }
                                    else
                                    {
                                        paraIndex = 16;
                                        paraMIndex = 16;
                                        kW = false;
                                    }
                                    MethodLibrary.ParameterStruct[] parametersTmp = new MethodLibrary.ParameterStruct[paraIndex];

                                    for (int parameterIndex = 0; parameterIndex < paraIndex; parameterIndex++)
                                    {
                                        parametersTmp[parameterIndex].InverterNo = Fixparameters[deviceCount][inverterCount].parameters[0].InverterNo;
                                        parametersTmp[parameterIndex].ParameterNo = MMfixparameters[parameterIndex, 0];
                                        parametersTmp[parameterIndex].ParameterDataType = MMfixparameters[parameterIndex, 1];
                                        parametersTmp[parameterIndex].ParameterIndex = 0;
                                    }
                                    readwriteResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fixparameters[deviceCount][inverterCount].Client, parametersTmp);

                                    for (int parameterIndex = 0; parameterIndex < paraIndex; parameterIndex++)
                                    {
                                        parameters[parameterIndex].InverterNo = parametersTmp[parameterIndex].InverterNo;
                                        parameters[parameterIndex].ParameterNo = parametersTmp[parameterIndex].ParameterNo;
                                        parameters[parameterIndex].ParameterValue = readwriteResult.Readresult[parameterIndex];
                                    }
                                    // Fills rows paraIndex through 15 with "0.1"; for paraIndex 13
                                    // these are rows 13, 14 and 15.
                                    if (paraIndex < 16)
                                    {
                                        for (int parameterIndex = 0; parameterIndex < 16 - paraIndex; parameterIndex++)
                                        {
                                            parameters[paraIndex + parameterIndex].ParameterValue = "0.1";
                                        }
                                    }
                                    // The second request covers the rows from paraMIndex to the
                                    // end of the table. Its results are written back at their
                                    // table positions, so parameters ends up in table order.
                                    parametersTmp = new MethodLibrary.ParameterStruct[MMfixparameters.Length / 2 - paraMIndex];
                                    readwriteResult = new MethodLibrary.ReadWriteResult();
                                    if (kW == true)
                                    {
                                        parameters[16].ParameterValue = "0.1";
                                    }
                                    for (int parameterIndex = paraMIndex; parameterIndex < MMfixparameters.Length / 2; parameterIndex++)
                                    {
                                        parametersTmp[parameterIndex - paraMIndex].InverterNo = Fixparameters[deviceCount][inverterCount].parameters[0].InverterNo;
                                        parametersTmp[parameterIndex - paraMIndex].ParameterNo = MMfixparameters[parameterIndex, 0];
                                        parametersTmp[parameterIndex - paraMIndex].ParameterDataType = MMfixparameters[parameterIndex, 1];
                                        parametersTmp[parameterIndex - paraMIndex].ParameterIndex = 0;
                                    }
                                    readwriteResult = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fixparameters[deviceCount][inverterCount].Client, parametersTmp);

                                    for (int parameterIndex = paraMIndex; parameterIndex < MMfixparameters.Length / 2; parameterIndex++)
                                    {
                                        parameters[parameterIndex].InverterNo = parametersTmp[parameterIndex - paraMIndex].InverterNo;
                                        parameters[parameterIndex].ParameterNo = parametersTmp[parameterIndex - paraMIndex].ParameterNo;
                                        parameters[parameterIndex].ParameterValue = readwriteResult.Readresult[parameterIndex - paraMIndex];
                                    }

                                    // Row layout: positions 3 and 4 hold parameters 0 and 1,
                                    // position 5 holds CU position 1, and positions 6 onward hold
                                    // parameters 2 to the last. CU position 0 is added at the end.
                                    // Parameter k (k ≥ 2) therefore lands at position k + 4.
                                    presentData.Add(parameters[0].ParameterValue);
                                    presentData.Add(parameters[1].ParameterValue);
                                    presentData.Add(CURrs.Readresult[1]);
                                    // For G120, parameters 2 and 3, which are row positions 6 and
                                    // 7, are published as "0".
                                    if (Fixparameters[deviceCount][inverterCount].VectorType == "G120")
                                    {
                                        parameters[2].ParameterValue = "0";
                                        parameters[3].ParameterValue = "0";
                                    }
                                    for (int parameterIndex = 2; parameterIndex < MMfixparameters.Length / 2 - 1; parameterIndex++)
                                    {
                                        presentData.Add(parameters[parameterIndex].ParameterValue);
                                    }
                                    presentData.Add(parameters[MMfixparameters.Length / 2 - 1].ParameterValue);
                                    presentData.Add(CURrs.Readresult[0]);


                                    bool shareddata = false;
                                    // Column 1 holds the device name and column 2 the vector name.
                                    // Each matching table row publishes the current row once with
                                    // Update set.
                                    for (int i = 0; i < InverterParametertableOnline.Rows.Count; i++)
                                    {
                                        if (InverterParametertableOnline.Rows[i][1].ToString() == Fixparameters[deviceCount][inverterCount].DeviceName && InverterParametertableOnline.Rows[i][2].ToString() == Fixparameters[deviceCount][inverterCount].VectorName)
                                        {


                                            DataToProtocols.SQLname = SQLname;
                                            DataToProtocols.SQLTableName = SQLInverterParameter;
                                            // When P505 is "2", positions 12 and 15–20 are scaled
                                            // by an entry of P2000 divided by 100 and formatted
                                            // "0.00". Position 12 uses P2000[2], 15–16 use
                                            // P2000[0], 17–18 use P2000[4] and 19–20 use P2000[3].
                                            // Example: "50" with P2000[0] = "3000" becomes
                                            // "1500.00".
                                            if (Fixparameters[deviceCount][inverterCount].P505 == "2")
                                            {
                                                presentData[12] = ((Convert.ToSingle(presentData[12]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[2])) / 100).ToString("0.00");
                                                presentData[15] = ((Convert.ToSingle(presentData[15]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[0])) / 100).ToString("0.00");
                                                presentData[16] = ((Convert.ToSingle(presentData[16]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[0])) / 100).ToString("0.00");
                                                presentData[17] = ((Convert.ToSingle(presentData[17]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[4])) / 100).ToString("0.00");
                                                presentData[18] = ((Convert.ToSingle(presentData[18]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[4])) / 100).ToString("0.00");
                                                presentData[19] = ((Convert.ToSingle(presentData[19]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[3])) / 100).ToString("0.00");
                                                presentData[20] = ((Convert.ToSingle(presentData[20]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[3])) / 100).ToString("0.00");
                                                DataToProtocols.DatatoMySQL = presentData;
                                            }
                                            else
                                            {
                                                DataToProtocols.DatatoMySQL = presentData;
                                            }
                                            DataToProtocols.Update = true;
                                            DataToProtocols.DeviceName = Fixparameters[deviceCount][inverterCount].DeviceName;
                                            DataToProtocols.InverterName = Fixparameters[deviceCount][inverterCount].VectorName;

                                            EventPublish.DataToProtocols(DataToProtocols);
                                            shareddata = true;
                                        }
                                    }
                                    // The insert path does not set DeviceName or InverterName, so
                                    // those fields keep whatever an earlier update in this call
                                    // left in the reused struct.
                                    if (shareddata == false)
                                    {
                                        DataToProtocols.SQLname = SQLname;
                                        DataToProtocols.SQLTableName = SQLInverterParameter;
                                        // Same P505 scaling as the update path, so inserted and
                                        // updated rows use the same units.
                                        if (Fixparameters[deviceCount][inverterCount].P505 == "2")
                                        {
                                            presentData[12] = ((Convert.ToSingle(presentData[12]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[2])) / 100).ToString("0.00");
                                            presentData[15] = ((Convert.ToSingle(presentData[15]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[0])) / 100).ToString("0.00");
                                            presentData[16] = ((Convert.ToSingle(presentData[16]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[0])) / 100).ToString("0.00");
                                            presentData[17] = ((Convert.ToSingle(presentData[17]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[4])) / 100).ToString("0.00");
                                            presentData[18] = ((Convert.ToSingle(presentData[18]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[4])) / 100).ToString("0.00");
                                            presentData[19] = ((Convert.ToSingle(presentData[19]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[3])) / 100).ToString("0.00");
                                            presentData[20] = ((Convert.ToSingle(presentData[20]) * Convert.ToSingle(Fixparameters[deviceCount][inverterCount].P2000[3])) / 100).ToString("0.00");
                                            DataToProtocols.DatatoMySQL = presentData;
                                        }
                                        else
                                        {
                                            DataToProtocols.DatatoMySQL = presentData;
                                        }
                                        DataToProtocols.Update = false;

                                        EventPublish.DataToProtocols(DataToProtocols);
                                    }
                                    // Empties the row after it has been published.
                                    presentData.Clear();
                                }
                                // SL150MM builds its row from one read of the SL150MM table.
                                // Positions 3, 4, 8, 9 and the fourth from last are "0". Result
                                // positions 0 and 1 go to 6 and 7, positions 2 through N−2 go to
                                // 10 onward, and the last result comes before CU position 0 at the
                                // end. This path applies no P505 scaling.
                                if (Fixparameters[deviceCount][inverterCount].VectorType == "SL150MM")
                                {
                                    MethodLibrary.ParameterStruct[] pD = new MethodLibrary.ParameterStruct[SL150MMfixparameters.Length / 2];
                                    MethodLibrary.ReadWriteResult pDValue;

                                    for (int pindex = 0; pindex < SL150MMfixparameters.Length / 2; pindex++)
                                    {
                                        pD[pindex].ParameterDataType = SL150MMfixparameters[pindex, 1];
                                        pD[pindex].ParameterIndex = 0;
                                        pD[pindex].ParameterNo = SL150MMfixparameters[pindex, 0];
                                        pD[pindex].InverterNo = Fixparameters[deviceCount][inverterCount].parameters[0].InverterNo;
                                    }
                                    pDValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fixparameters[deviceCount][inverterCount].Client, pD);

                                    presentData.Add("0");
                                    presentData.Add("0");
                                    presentData.Add(CURrs.Readresult[1]);
                                    presentData.Add(pDValue.Readresult[0]);
                                    presentData.Add(pDValue.Readresult[1]);
                                    presentData.Add("0");
                                    presentData.Add("0");
                                    // Adds result positions 2 through N−2, where N is the table
                                    // row count; the last position is added separately below.
                                    for (int i = 0; i < SL150MMfixparameters.Length / 2 - 3; i++)
                                    {
                                        presentData.Add(pDValue.Readresult[i + 2]);
                                    }
                                    presentData.Add("0");
                                    presentData.Add(pDValue.Readresult[(SL150MMfixparameters.Length / 2) - 1]);
                                    presentData.Add(CURrs.Readresult[0]);
                                    bool shareddata = false;
                                    // Update-or-insert choice is made the same way as on the
                                    // shared path: each table row with matching device and vector
                                    // names publishes once as an update.
                                    for (int i = 0; i < InverterParametertableOnline.Rows.Count; i++)
                                    {
                                        if (InverterParametertableOnline.Rows[i][1].ToString() == Fixparameters[deviceCount][inverterCount].DeviceName && InverterParametertableOnline.Rows[i][2].ToString() == Fixparameters[deviceCount][inverterCount].VectorName)
                                        {


                                            DataToProtocols.SQLname = SQLname;
                                            DataToProtocols.SQLTableName = SQLInverterParameter;
                                            DataToProtocols.DatatoMySQL = presentData;

                                            DataToProtocols.Update = true;
                                            DataToProtocols.DeviceName = Fixparameters[deviceCount][inverterCount].DeviceName;
                                            DataToProtocols.InverterName = Fixparameters[deviceCount][inverterCount].VectorName;
                                            EventPublish.DataToProtocols(DataToProtocols);
                                            shareddata = true;
                                        }
                                    }
                                    // Inserts when no table row matched. As on the shared path,
                                    // the device and inverter names in the struct are left from
                                    // earlier updates.
                                    if (shareddata == false)
                                    {
                                        DataToProtocols.SQLname = SQLname;
                                        DataToProtocols.SQLTableName = SQLInverterParameter;
                                        DataToProtocols.DatatoMySQL = presentData;
                                        DataToProtocols.Update = false;

                                        EventPublish.DataToProtocols(DataToProtocols);
                                    }
                                    presentData.Clear();
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Appends the last row handed to the publisher, joined with commas, when one
                    // exists. An exception ends processing for all remaining devices.
                    MethodLibrary.WriteLog(LogPath, ex.ToString() + "FixParameters" + (DataToProtocols.DatatoMySQL == null ? "" : string.Join(",", (string[])DataToProtocols.DatatoMySQL.ToArray(typeof(string)))));
                }
            }
            /// <summary>
            /// Blocks the calling thread until the started process exits.
            /// </summary>
            public static void startEXE()
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                //文件名，例如是notepad
                startInfo.FileName = "AnalyzingMyDrive_V3.0.exe";

                // The working directory is "bin" appended to the application base path.
                string f1 = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "bin";

                startInfo.WorkingDirectory = f1;
                try
                {
                    // Only Win32Exception is caught, which is raised when the file cannot be
                    // started; any other exception reaches the caller.
                    System.Diagnostics.Process.Start(startInfo).WaitForExit();
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    string strLog = @"系统找不到指定的文件。/r{0}" + e.ToString();
                    // Writes to the library's own log path rather than LogPath.
                    MethodLibrary.WriteLog(MethodLibrary.MethodLibLogpath, strLog);
                }
            }

            #endregion
        }
    }
}
