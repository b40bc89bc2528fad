/*
 * Records inverter fault and alarm history by comparing what the drive reports with the device's
 * stored row in the last-fault table. Fault history rows and alarm rows go to the fault table, and
 * changed summaries go to the last-fault table, all through EventPublish.DataToProtocols.
 * Per-inverter state lives in arrays indexed [device][inverter]. The fault loop fills them for
 * every inverter before the alarm loop reads them, so the two loops cannot be merged or reordered
 * without moving that state. Indexed reads go through ReadInverterParameterwithIndexbyS7 on the
 * client of each device's first entry, and LastFault decides where a history scan stops. Two
 * publish structs and three ArrayLists are reused for every row, and each list is emptied after
 * its publish.
 */
using System;
using System.Net.Sockets;
using static InverterEdgeV32netcore.MethodLibrary;
using Opc.Ua;
using MQTTnet;
using System.Collections;
using Dec;
using System.Security.Cryptography;
using System.Linq;
using System.Data;
using static InverterEdgeV32netcore.EventPublish;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// PRO私有：故障用完整报警用简易的记录功能
            /// </summary>
            /// <param name="Fault"></param>
            public static void FaultAlarmRecord(ThreadParameterStruct[][] Fault)
            {
                // Two passes run over every device i and inverter j. The first compares the
                // inverter's last-fault values with the stored row, publishes an insert or update,
                // and reads fault history back to the first entry LastFault matches. The second
                // does the same for alarms on inverters that are not "CU" types. Each record list
                // is filled, published and cleared per record.
                ArrayList Fault_NEW = new ArrayList();
                // LFT_NEW_Q holds one 13-entry last-fault row at a time. After it is assigned to
                // DTPS_1.DatatoMySQL, both names refer to the same list object, so each Clear
                // after a publish also empties what DTPS_1 holds.
                ArrayList LFT_NEW_Q = new ArrayList();
                // Alarm_NEW holds one 12-entry alarm row at a time: device, inverter, date, time
                // with milliseconds, the code prefixed with 'A', alarm row 2, two FaultTime
                // results, alarm rows 5 and 6, the third FaultTime result to two decimals, and
                // "-".
                ArrayList Alarm_NEW = new ArrayList();

                // Read once per call. The fault pass compares against this snapshot even after
                // publishing changes, while the alarm pass reads the table again.
                DataTable dataTable = MySQL.ReadDataFromSQL(SQLname, SQLLastFaultSheetName);//记录最新变频器故障表格

                // Holds the snapshot row in the fault loop and a row from a fresh table read in
                // the alarm loop. Only element 0 is ever used.
                DataRow[] dataRow;

                // faultParameterNo is an n×2 table of parameter number and data type, so Length /
                // 2 is its row count. Row 8 is used below, so it needs at least nine rows.
                MethodLibrary.ParameterStruct[][] ReadParameter = new MethodLibrary.ParameterStruct[faultParameterNo.Length / 2][];
                // This 20-slot array is never sent as it stands. Every use below first replaces it
                // with a one-entry or an eight-entry request.
                MethodLibrary.ParameterStruct[] ReadParameterTemp = new MethodLibrary.ParameterStruct[20];
                // Holds the result of one chunk request in the re-read. Its Readresult is copied
                // out by position right after each call, because the next chunk request overwrites
                // this variable.
                MethodLibrary.ReadWriteResult ReadParameterValue;

                #region Alarm part
                // alarmParameterNo has the same layout. Readresult[8] and the eight arrays
                // replaced below need at least nine rows.
                MethodLibrary.ParameterStruct[][] ReadParameter_1 = new MethodLibrary.ParameterStruct[alarmParameterNo.Length / 2][];
                // Like ReadParameterTemp, this is replaced by a one-entry and then an eight-entry
                // request before anything is sent.
                MethodLibrary.ParameterStruct[] ReadParameterTemp_1 = new MethodLibrary.ParameterStruct[20];
                // Sized by the fault rows and indexed by fault row p. After the sampling loop,
                // slot p holds the eight block samples of row p, and slot 1 is read again when
                // counting.
                MethodLibrary.ReadWriteResult[] ReadParameterValue_1 = new MethodLibrary.ReadWriteResult[faultParameterNo.Length / 2];
                // Only slot 1 is used. It holds the eight block samples of alarm row 1.
                MethodLibrary.ReadWriteResult[] ReadParameterValue_2 = new MethodLibrary.ReadWriteResult[faultParameterNo.Length / 2];
                #endregion

                // One array per device and one slot per inverter, indexed like Fault.
                string[][] dir_AlarmResetMode = new string[Fault.Count()][];
                string[][] dir_AlarmClearCondition = new string[Fault.Count()][];
                string[][] dir_FaultResetMode = new string[Fault.Count()][];

                // A true FaultAlarmFlag[i][j] keeps inverter j of device i out of both the batch
                // re-read and the alarm loop. It stays false for an inverter that has no stored
                // row and for one whose update was just published.
                bool[][] FaultAlarmFlag = new bool[Fault.Count()][];
                // LastFaultFlag[i][j] records that stored column 7 or 8 differs from dr[3] or
                // dr[4]. It is set apart from the broader change test that decides whether to
                // publish.
                bool[][] LastFaultFlag = new bool[Fault.Count()][];

                // DTPS_1 carries every publish to the last-fault table, and DTPS_2 every publish
                // to the fault table. Both are reused for all inverters, so any field a path does
                // not set keeps the value from an earlier publish.
                EventPublish.DataToProtocolStruct DTPS_1 = new EventPublish.DataToProtocolStruct();
                EventPublish.DataToProtocolStruct DTPS_2 = new EventPublish.DataToProtocolStruct();

                Stopwatch TimeCost = new Stopwatch();
                // StopCode[i][j] takes dr[7] in the fault loop. The alarm loop writes it as entry
                // 10 of the last-fault row it publishes, and an empty value is written as "0"
                // instead.
                string[][] StopCode = new string[Fault.Count()][];
                // Every read, parse and publish in both loops runs inside this one try, so the two
                // loops share a single failure path.
                try
                {
                    // Index i picks a device and j an inverter of it. Each per-inverter array is
                    // shaped [Fault.Count()][Fault[i].Count()], so both loops address the same
                    // slot for the same inverter.
                    for (int i = 0; i < Fault.Count(); i++)//设备
                    {
                        // New bool arrays start all false, so an inverter goes through both later
                        // stages unless a path below sets its flag.
                        FaultAlarmFlag[i] = new bool[Fault[i].Count()];
                        LastFaultFlag[i] = new bool[Fault[i].Count()];

                        // The dir_ modes are filled for every inverter before its dr check,
                        // whether or not a stored row exists, so the alarm loop always finds them
                        // set.
                        dir_AlarmResetMode[i] = new string[Fault[i].Count()];
                        dir_AlarmClearCondition[i] = new string[Fault[i].Count()];
                        dir_FaultResetMode[i] = new string[Fault[i].Count()];
                        // StopCode slots stay null for an inverter whose dr[0] is null. Such an
                        // inverter never reaches the alarm loop, which is the only place StopCode
                        // is read.
                        StopCode[i] = new string[Fault[i].Count()];

                        for (int j = 0; j < Fault[i].Count(); j++)//变频器
                        {
                            // FlagTemp starts false for each inverter and is set only when a
                            // stored difference is seen. Once set, it forces the history re-read
                            // even for the two shortest ReadTimes.
                            bool FlagTemp = false;
                            // These three modes belong to one inverter's fault handling and reach
                            // only the LastFault call in the sampling match. The alarm loop uses
                            // the dir_ arrays instead.
                            string AlarmResetMode, AlarmClearCondition, FaultResetMode;
                            // Doubled single quotes stop a name with an apostrophe from ending the
                            // filter literal. A null name becomes an empty literal.
                            dataRow = dataTable.Select($"设备名称 = '{Fault[i][j].DeviceName?.Replace("'", "''")} ' and 变频器名称 = '{Fault[i][j].VectorName?.Replace("'", "''")}'");

                            // FaultTimes is reset for each inverter and changes only when the
                            // batch read runs.
                            int FaultTimes = 0;

                            // Columns are taken by position. 4, 6 and 5 feed the modes used in the
                            // fault pass, and 7, 9 and 8 those used in the alarm pass, so
                            // reordering the table's columns changes what is compared.
                            if (dataRow.Count() != 0)
                            {
                                // Stored column 4 is both AlarmResetMode here and the value
                                // compared with dr[0] below. Column 5 is both FaultResetMode and
                                // the value compared with dr[1].
                                AlarmResetMode = dataRow[0].ItemArray[4].ToString();
                                AlarmClearCondition = dataRow[0].ItemArray[6].ToString();
                                FaultResetMode = dataRow[0].ItemArray[5].ToString();

                                // In the same way, stored columns 7 and 8 become the alarm loop's
                                // modes and are compared with dr[3] and dr[4] below. Column 9
                                // becomes a mode but is never compared.
                                dir_AlarmResetMode[i][j] = dataRow[0].ItemArray[7].ToString();
                                dir_AlarmClearCondition[i][j] = dataRow[0].ItemArray[9].ToString();
                                dir_FaultResetMode[i][j] = dataRow[0].ItemArray[8].ToString();
                            }
                            else
                            {
                                // Without a stored row, the modes fall back to "1", "0" and "0".
                                AlarmResetMode = "1";
                                // With no stored row, both sets get the same defaults, so a new
                                // inverter is matched by LastFault with identical modes in the
                                // fault loop and the alarm loop.
                                AlarmClearCondition = "0";
                                FaultResetMode = "0";

                                dir_AlarmResetMode[i][j] = "1";
                                dir_AlarmClearCondition[i][j] = "0";
                                dir_FaultResetMode[i][j] = "0";

                            }

                            // dr needs at least eight entries. A null dr[0] makes this inverter
                            // skip both the batch read and the alarm pass.
                            string[] dr = GetLastFaultValue(Fault[i][j].Client, Fault[i][j].parameters[0].InverterNo);
                            if (dr[0] != null)//如果SQL里的FCL故障与实际值一致或者已经发生变化
                            {
                                // Kept per inverter for the alarm pass, which runs only for an
                                // inverter that got here.
                                StopCode[i][j] = dr[7];

                                // The row is built before it is known whether anything will be
                                // published. The insert and update paths clear it after
                                // publishing, and the Clear after the if-else empties it on paths
                                // that publish nothing.
                                LFT_NEW_Q.Add(Fault[i][j].DeviceName);
                                LFT_NEW_Q.Add(Fault[i][j].VectorName);
                                LFT_NEW_Q.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now.ToLocalTime()));

                                for (int p = 0; p < 8; p++)
                                {
                                    LFT_NEW_Q.Add(dr[p]);
                                }
                                // 13 entries: 0 device, 1 inverter, 2 timestamp, 3–10 dr[0]–dr[7],
                                // 11–12 zeros.
                                LFT_NEW_Q.Add("0");
                                LFT_NEW_Q.Add("0");

                                // With no stored row, a record is inserted only when dr[0] is
                                // non-empty. FaultAlarmFlag stays false either way, so the batch
                                // read and the alarm pass still run.
                                if (dataRow.Count() == 0)
                                {
                                    if (dr[0] != "")
                                    {
                                        DTPS_1.SQLname = SQLname;
                                        DTPS_1.SQLTableName = SQLLastFaultSheetName;
                                        DTPS_1.DatatoMySQL = LFT_NEW_Q;
                                        // Update is false because the snapshot has no row for this
                                        // device and inverter. PNUSS.LastFaultToSQL sets Update in
                                        // the same way, from whether its own name filter finds a
                                        // row.
                                        DTPS_1.Update = false;

                                        EventPublish.DataToProtocols(DTPS_1);

                                        // The list is emptied right after the publish returns.
                                        // DTPS_1.DatatoMySQL still refers to this same list, so
                                        // the publish sees only what was in it during the call.
                                        LFT_NEW_Q.Clear();
                                    }
                                }
                                else
                                {
                                    //比较与SQL服务器里的数据
                                    //有新故障发生，更新SQL数据库数据
                                    if (dataRow[0].ItemArray[4].ToString() != dr[0].ToString() || dataRow[0].ItemArray[5].ToString() != dr[1].ToString())
                                    {
                                        // FlagTemp marks a change in stored column 4 or 5 against
                                        // dr[0] or dr[1], and it forces the re-read below.
                                        FlagTemp = true;
                                    }
                                    if (dataRow[0].ItemArray[7].ToString() != dr[3].ToString() || dataRow[0].ItemArray[8].ToString() != dr[4].ToString())
                                    {
                                        LastFaultFlag[i][j] = true;
                                    }
                                    // This test is the union of the two tests above. For example,
                                    // equal columns 4 and 5 with stored column 8 differing from
                                    // dr[4] still publishes an update, sets LastFaultFlag, and
                                    // sets FlagTemp below.
                                    if (dataRow[0].ItemArray[4].ToString() != dr[0].ToString()
                                        || dataRow[0].ItemArray[5].ToString() != dr[1].ToString()
                                        || dataRow[0].ItemArray[7].ToString() != dr[3].ToString()
                                        || dataRow[0].ItemArray[8].ToString() != dr[4].ToString())
                                    {
                                        // Unlike the insert above, this path also sets DeviceName
                                        // and InverterName before publishing, as
                                        // PNUSS.LastFaultToSQL does for its updates.
                                        DTPS_1.SQLname = SQLname;
                                        DTPS_1.SQLTableName = SQLLastFaultSheetName;
                                        // In this list, index n lines up with table column n + 1.
                                        // Entries 6, 7, 8, 10 and 12 are put back to their stored
                                        // values, so the update only carries new values at indices
                                        // 3–5 (dr[0]–dr[2]), 9 (dr[6]) and the zero at 11.
                                        LFT_NEW_Q[6] = dataRow[0].ItemArray[7].ToString();
                                        // After these writes, entry 6 holds stored column 7 rather
                                        // than dr[3]. A changed dr[3] or dr[4] can therefore
                                        // trigger this update while the row keeps its stored
                                        // values in those places.
                                        LFT_NEW_Q[7] = dataRow[0].ItemArray[8].ToString();
                                        LFT_NEW_Q[8] = dataRow[0].ItemArray[9].ToString();
                                        LFT_NEW_Q[10] = dataRow[0].ItemArray[11].ToString();
                                        LFT_NEW_Q[12] = dataRow[0].ItemArray[13].ToString();

                                        DTPS_1.DatatoMySQL = LFT_NEW_Q;
                                        DTPS_1.Update = true;
                                        DTPS_1.InverterName = Fault[i][j].VectorName;
                                        DTPS_1.DeviceName = Fault[i][j].DeviceName;

                                        EventPublish.DataToProtocols(DTPS_1);

                                        // This is set on every update, so a change only in stored
                                        // columns 7 or 8 also forces the batch read.
                                        FlagTemp = true;

                                        LFT_NEW_Q.Clear();
                                    }
                                    else
                                    {
                                        // Nothing changed, so this inverter skips the batch read
                                        // and the alarm pass.
                                        FaultAlarmFlag[i][j] = true;
                                    }
                                }
                                // This clears the rows that were built but not published: no
                                // stored row with an empty dr[0], or no change against the stored
                                // row.
                                LFT_NEW_Q.Clear();
                            }
                            else
                            {
                                // No summary was read, so there is nothing to compare and no
                                // history scan for this inverter.
                                FaultAlarmFlag[i][j] = true;
                            }

                            // The flag is false here only when the snapshot had no row or an
                            // update was just published.
                            if (!FaultAlarmFlag[i][j])//如果最后一个故障已经更新，则需要进行新的批量读取，来获取当前时间点之前的所有故障
                            {
                                //编制一个WXXXX的循环语句用来获得变频器的一整组数据，每次一维读取一组
                                for (int p = 1; p < faultParameterNo.Length / 2; p++)//p代表的是第几个参数，前8个、后8个、报警等...
                                {
                                    // The 64 slots cover indices 0–63. Only the sampled ones are
                                    // filled here, and the first ReadTimes + 7 below.
                                    ReadParameter[p] = new MethodLibrary.ParameterStruct[64];
                                    // The one-entry request for row 0 is rebuilt on each p step,
                                    // so row 0 at index 0 is read again for every fault row.
                                    ReadParameterTemp = new MethodLibrary.ParameterStruct[1];
                                    ReadParameter[0] = new MethodLibrary.ParameterStruct[1];
                                    ReadParameter[0][0] = new MethodLibrary.ParameterStruct();
                                    ReadParameter[0][0].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                    ReadParameter[0][0].ParameterNo = faultParameterNo[0, 0];
                                    ReadParameter[0][0].ParameterIndex = 0;
                                    ReadParameter[0][0].ParameterDataType = faultParameterNo[0, 1];
                                    ReadParameterTemp[0] = ReadParameter[0][0];
                                    // Reads go through Fault[i][0].Client, the first entry of
                                    // device i, while each request carries inverter j's
                                    // InverterNo. All inverters of a device therefore share that
                                    // one client.
                                    ReadParameter[0][0].ParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadParameterTemp).Readresult[0];//读取变频器FCL的值

                                    // Eight entries, one per block of eight, so each fault row is
                                    // sampled with a single request.
                                    ReadParameterTemp = new MethodLibrary.ParameterStruct[8];
                                    for (int k = 0; k < 8; k++)
                                    {
                                        ReadParameter[p][k] = new MethodLibrary.ParameterStruct();//这里是声明，p代表参数，k代表参数的序数
                                        ReadParameter[p][k].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                        ReadParameter[p][k].ParameterNo = faultParameterNo[p, 0];//读取对应编号的报警或者故障
                                        // The row's data type goes with every entry, so each
                                        // sampled index is decoded as that row's type.
                                        ReadParameter[p][k].ParameterDataType = faultParameterNo[p, 1];//参数类型
                                        // One sample per block of eight: indices 0, 8, 16 … 56.
                                        ReadParameter[p][k].ParameterIndex = 8 * k;
                                        ReadParameterTemp[k] = ReadParameter[p][k];
                                    }
                                    // ReadParameterValue_1 is indexed by parameter row p, and
                                    // Readresult[k] lines up with the k-th sampled index.
                                    ReadParameterValue_1[p] = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadParameterTemp);
                                    for (int k = 0; k < 8; k++)
                                    {
                                        // Storing the values on the row p entries lets the match
                                        // below read rows 1, 3 and 7 at the same sample k.
                                        ReadParameter[p][k].ParameterValue = ReadParameterValue_1[p].Readresult[k];
                                    }
                                }
                                // FaultTimes counts the blocks whose first entry in parameter row
                                // 1 is nonzero, from 0 to 8.
                                for (int k = 0; k < 8; k++)
                                {
                                    ReadParameter[1][k].ParameterValue = ReadParameterValue_1[1].Readresult[k];
                                    // A "0" sample counts as an empty block. For example, samples
                                    // "5", "3", "9", "0", "0", "0", "0", "0" give FaultTimes 3.
                                    if (ReadParameterValue_1[1].Readresult[k] != "0")
                                    {
                                        FaultTimes += 1;
                                    }
                                }
                                // Starts at 0 for each inverter, so the smallest re-read covers
                                // indices 0–6.
                                int ReadTimes = 0;
                                // Runs FaultTimes + 1 times. With FaultTimes 0 it runs once and
                                // leaves ReadTimes at 0. A non-matching sample rewrites ReadTimes
                                // with the same value each time, so only a match changes the
                                // result.
                                for (int k = 0; k <= FaultTimes; k++)
                                {
                                    if (FaultTimes != 0)//通过SQL数据库记录的故障查找FCL里的报警或者故障
                                    {
                                        // The match tests sample k of row 1 together with rows 7
                                        // and 3 at that same sample against this inverter's stored
                                        // modes. k rises from index 0 upward, so the earliest
                                        // matching block decides ReadTimes.
                                        if (LastFault(ReadParameter[1][k].ParameterValue, AlarmResetMode, ReadParameter[7][k].ParameterValue, ReadParameter[3][k].ParameterValue, AlarmClearCondition, FaultResetMode) == true)
                                        {
                                            // This is the index of the first matching sample minus
                                            // one block. A match at k = 3 (index 24) gives
                                            // ReadTimes 16, so entries 0–22 are read. A match at
                                            // index 0 or 8 gives 0.
                                            if (ReadParameter[1][k].ParameterIndex > 8)
                                            {
                                                ReadTimes = ReadParameter[1][k].ParameterIndex - 8;
                                            }
                                            else
                                            {
                                                ReadTimes = 0;
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // No sample matched, so every block with a nonzero
                                            // sample is covered. With FaultTimes 3, a zero at
                                            // index 0 gives 24 (31 entries), and a nonzero one
                                            // gives 16 (23 entries).
                                            if (ReadParameter[1][0].ParameterValue == "0")
                                            {
                                                ReadTimes = 8 * FaultTimes;
                                            }
                                            else
                                            {
                                                ReadTimes = 8 * (FaultTimes - 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ReadTimes = 0;
                                    }
                                }
                                // && binds tighter than ||. A ReadTimes of 0 or 8 (7 or 15
                                // entries) is only read again when FlagTemp is set; any other
                                // ReadTimes always is.
                                if (ReadTimes != 0 && ReadTimes != 8 || FlagTemp == true)
                                {
                                    //启动循环读取报警和故障信息
                                    for (int p = 1; p < faultParameterNo.Length / 2; p++)//p代表的是第几个参数，前8个、后8个、报警等...
                                    {
                                        // Slots 0 to ReadTimes + 6 are rebuilt with consecutive
                                        // indices and replace the sampled entries there. Only
                                        // these slots are sent and read back below.
                                        for (int q = 0; q < ReadTimes + 7; q++)
                                        {
                                            ReadParameter[p][q] = new MethodLibrary.ParameterStruct();//这里是声明，p代表参数，q代表参数的序数
                                            // Each rebuilt entry carries inverter j's number, as
                                            // in the sampling loop, because the request goes
                                            // through the device's first client.
                                            ReadParameter[p][q].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                            ReadParameter[p][q].ParameterNo = faultParameterNo[p, 0];//读取对应编号的报警或者故障
                                            ReadParameter[p][q].ParameterDataType = faultParameterNo[p, 1];//参数类型
                                            ReadParameter[p][q].ParameterIndex = q;
                                        }
                                        // Requests carry at most 16 entries. ReadTimes is always a
                                        // multiple of 8, so the count ReadTimes + 7 is always 8m +
                                        // 7 (7, 15, 23 … 63). It never lands on 16, 32 or 48, and
                                        // the largest count, 63, fits the 64 slots made above.
                                        if (ReadTimes + 7 < 16)
                                        {
                                            // A count below 16 fits in one request: 7 entries for
                                            // ReadTimes 0 and 15 for ReadTimes 8.
                                            MethodLibrary.ParameterStruct[] ReadTempTemp0_15 = new MethodLibrary.ParameterStruct[ReadTimes + 7];
                                            for (int k = 0; k < (ReadTimes + 7); k++)
                                            {
                                                ReadTempTemp0_15[k] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp0_15);
                                            for (int k = 0; k < (ReadTimes + 7); k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k];
                                            }
                                        }
                                        // For example, 23 entries go as 16 + 7, and 31 as 16 + 15.
                                        if (ReadTimes + 7 < 32 && ReadTimes + 7 > 16)
                                        {
                                            MethodLibrary.ParameterStruct[] ReadTempTemp0_31 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 0; k < 16; k++)
                                            {
                                                ReadTempTemp0_31[k] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp0_31);

                                            // The tail request is sized to the entries left after
                                            // the first 16, so it never goes past the rebuilt
                                            // slots.
                                            MethodLibrary.ParameterStruct[] ReadTempTemp16_31 = new MethodLibrary.ParameterStruct[ReadTimes + 7 - 16];

                                            // The first chunk's results must be copied back before
                                            // the tail request runs, because that request
                                            // overwrites ReadParameterValue.
                                            for (int k = 0; k < 16; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k];
                                            }
                                            for (int k = 16; k < (ReadTimes + 7); k++)
                                            {
                                                ReadTempTemp16_31[k - 16] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp16_31);
                                            for (int k = 16; k < (ReadTimes + 7); k++)
                                            {
                                                // Readresult restarts at 0 for each request, so the
                                                // k - 16 offset maps it back to the full slot range.
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 16];
                                            }
                                        }
                                        // For example, 39 entries go as 16 + 16 + 7.
                                        if (ReadTimes + 7 < 48 && ReadTimes + 7 > 32)
                                        {
                                            // The four count ranges do not overlap, so no row p is
                                            // read twice.
                                            MethodLibrary.ParameterStruct[] ReadTempTemp0_31 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 0; k < 16; k++)//0-15
                                            {
                                                ReadTempTemp0_31[k] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp0_31);
                                            for (int k = 0; k < 16; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k];
                                            }

                                            MethodLibrary.ParameterStruct[] ReadTempTemp16_31 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 16; k < 32; k++)//16-31
                                            {
                                                ReadTempTemp16_31[k - 16] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp16_31);
                                            for (int k = 16; k < 32; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 16];
                                            }

                                            // For ReadTimes 32 the count is 39, and this tail
                                            // request holds slots 32–38.
                                            MethodLibrary.ParameterStruct[] ReadTempTemp32_47 = new MethodLibrary.ParameterStruct[ReadTimes + 7 - 32];
                                            for (int k = 32; k < (ReadTimes + 7); k++)
                                            {
                                                ReadTempTemp32_47[k - 32] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp32_47);
                                            for (int k = 32; k < (ReadTimes + 7); k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 32];
                                            }
                                        }
                                        // For example, 55 entries go as 16 + 16 + 16 + 7, and 63
                                        // as three full requests plus 15.
                                        if (ReadTimes + 7 > 48)
                                        {
                                            MethodLibrary.ParameterStruct[] ReadTempTemp0_31 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 0; k < 16; k++)//0-15
                                            {
                                                ReadTempTemp0_31[k] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp0_31);
                                            for (int k = 0; k < 16; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k];
                                            }
                                            MethodLibrary.ParameterStruct[] ReadTempTemp16_31 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 16; k < 32; k++)//16-31
                                            {
                                                ReadTempTemp16_31[k - 16] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp16_31);
                                            for (int k = 16; k < 32; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 16];
                                            }
                                            MethodLibrary.ParameterStruct[] ReadTempTemp32_47 = new MethodLibrary.ParameterStruct[16];
                                            for (int k = 32; k < 48; k++)//32-47
                                            {
                                                ReadTempTemp32_47[k - 32] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp32_47);
                                            for (int k = 32; k < 48; k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 32];
                                            }

                                            // The tail holds ReadTimes + 7 - 48 entries: 7 for
                                            // ReadTimes 48 and 15 for ReadTimes 56.
                                            MethodLibrary.ParameterStruct[] ReadTempTemp48_63 = new MethodLibrary.ParameterStruct[ReadTimes + 7 - 48];
                                            for (int k = 48; k < (ReadTimes + 7); k++)//48-ReadTimes+7
                                            {
                                                ReadTempTemp48_63[k - 48] = ReadParameter[p][k];
                                            }
                                            ReadParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadTempTemp48_63);
                                            for (int k = 48; k < (ReadTimes + 7); k++)
                                            {
                                                ReadParameter[p][k].ParameterValue = ReadParameterValue.Readresult[k - 48];
                                            }
                                        }
                                    }
                                    //读取完成后复制到当前的故障数据库表格里
                                    for (int k = 0; k < ReadTimes + 7; k++)
                                    {
                                        // A zero code marks an empty slot and is not recorded.
                                        if (ReadParameter[1][k].ParameterValue != "0")
                                        {
                                            // Fault rows are built in slot order from index 0
                                            // upward, one row for each nonzero slot of fault row
                                            // 1.
                                            Fault_NEW.Add(Fault[i][j].DeviceName);
                                            Fault_NEW.Add(Fault[i][j].VectorName);
                                            // The date and the time entries are stamped while this
                                            // row is built, each with its own DateTime.Now call.
                                            Fault_NEW.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));
                                            // Milliseconds are not padded, so 45 ms gives "45ms",
                                            // not "045ms".
                                            Fault_NEW.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                            // A char plus a string concatenates, so code "123"
                                            // becomes "F123".
                                            Fault_NEW.Add('F' + ReadParameter[1][k].ParameterValue);
                                            // Entry 5 is fault row 2 at the same index k. Rows 5
                                            // and 6 come later, after the two FaultTime results.
                                            Fault_NEW.Add(ReadParameter[2][k].ParameterValue);
                                            // FaultTime gets fault rows 7, 8, 3 and 4 at index k,
                                            // along with the client and VectorType of the device's
                                            // first entry. Its results 0, 1 and 2 become entries
                                            // 6, 7 and 10.
                                            string[] ReadTime = FaultTime(Fault[i][0].Client, Fault[i][0].VectorType, ReadParameter[7][k].ParameterValue, ReadParameter[8][k].ParameterValue, ReadParameter[3][k].ParameterValue, ReadParameter[4][k].ParameterValue);

                                            // Entries whose FaultTime result has "0" at index 1
                                            // are not published.
                                            if (ReadTime[1] != "0")
                                            {
                                                Fault_NEW.Add(ReadTime[0]);
                                                Fault_NEW.Add(ReadTime[1]);
                                                // Rows 5 and 6 at index k become entries 8 and 9 of
                                                // the fault row.
                                                Fault_NEW.Add(ReadParameter[5][k].ParameterValue);
                                                Fault_NEW.Add(ReadParameter[6][k].ParameterValue);
                                                Fault_NEW.Add(ReadTime[2]);
                                                // The trailing "-" closes the 12-entry fault row,
                                                // and alarm rows end the same way.
                                                Fault_NEW.Add("-");

                                                DTPS_2.SQLname = SQLname;
                                                DTPS_2.SQLTableName = SQLFaultSheetName;
                                                DTPS_2.DatatoMySQL = Fault_NEW;
                                                // Each history entry is published with Update false,
                                                // unlike last-fault rows, which are sent with Update
                                                // true once a stored row exists.
                                                DTPS_2.Update = false;

                                                EventPublish.DataToProtocols(DTPS_2);
                                            }
                                            // This clears both a published row and one dropped by
                                            // the FaultTime check, so the next slot starts from an
                                            // empty list.
                                            Fault_NEW.Clear();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    TimeCost.Restart();
                    // The alarm loop visits every device and inverter in the same order as the
                    // fault loop. It reads the flags, the dir_ modes and StopCode that the fault
                    // loop left for each slot.
                    for (int i = 0; i < Fault.Count(); i++)//设备
                    {
                        for (int j = 0; j < Fault[i].Count(); j++)//变频器
                        {
                            // The alarm pass skips types containing "CU" in any case, and any
                            // inverter the fault pass marked to skip.
                            if (Fault[i][j].VectorType.IndexOf("CU", System.StringComparison.OrdinalIgnoreCase) < 0 && !FaultAlarmFlag[i][j])     // 不是CU
                            {
                                int AlarmTimes = 0;
                                // cmp_OK holds the most recent LastFault result. It decides both
                                // whether an alarm is recorded and whether the scan stops.
                                bool cmp_OK = false;
                                ReadParameter_1[0] = new MethodLibrary.ParameterStruct[1];
                                ReadParameter_1[0][0] = new MethodLibrary.ParameterStruct();//这里是声明，p代表参数，q代表参数的序数
                                ReadParameterTemp_1 = new MethodLibrary.ParameterStruct[1];
                                ReadParameter_1[0][0].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                ReadParameter_1[0][0].ParameterNo = alarmParameterNo[0, 0];//读取对应编号的报警或者故障
                                ReadParameter_1[0][0].ParameterIndex = 0;
                                ReadParameter_1[0][0].ParameterDataType = alarmParameterNo[0, 1];//读取参数DB地址    
                                ReadParameterTemp_1[0] = ReadParameter_1[0][0];
                                // A one-entry read of alarm row 0 at index 0 through the device's
                                // first client. Its value only gates the scan below.
                                ReadParameter_1[0][0].ParameterValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadParameterTemp_1).Readresult[0];
                                ReadParameterTemp_1 = new MethodLibrary.ParameterStruct[8];

                                // A zero in alarm row 0, index 0 skips the alarm scan for this
                                // inverter.
                                if (ReadParameter_1[0][0].ParameterValue != "0")
                                {
                                    // Alarm row 1 is sampled once per block, the same way the
                                    // fault loop samples fault row 1.
                                    ReadParameter_1[1] = new MethodLibrary.ParameterStruct[8];
                                    for (int p = 0; p < 8; p++)
                                    {
                                        ReadParameter_1[1][p] = new MethodLibrary.ParameterStruct();//这里是声明，p代表参数，q代表参数的序数
                                        ReadParameter_1[1][p].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                        ReadParameter_1[1][p].ParameterNo = alarmParameterNo[1, 0];//读取对应编号的报警
                                        ReadParameter_1[1][p].ParameterDataType = alarmParameterNo[1, 1];//参数类型
                                        // Samples alarm row 1 at indices 0, 8 … 56.
                                        ReadParameter_1[1][p].ParameterIndex = p * 8;
                                        ReadParameterTemp_1[p] = ReadParameter_1[1][p];
                                    }
                                    ReadParameterValue_2[1] = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadParameterTemp_1);
                                    for (int k = 0; k < 8; k++)
                                    {
                                        ReadParameter_1[1][k].ParameterValue = ReadParameterValue_2[1].Readresult[k];
                                    }
                                    for (int k = 0; k < 8; k++)
                                    {
                                        if (ReadParameter_1[1][k].ParameterValue != "0")
                                        {
                                            AlarmTimes++;
                                        }
                                        ReadParameter_1[k] = new MethodLibrary.ParameterStruct[alarmParameterNo.Length / 2];
                                    }

                                    bool LastAlarmSame = false;
                                    bool BMMJ_Flag = false;
                                    // The first scan walks indices 7 down to 0 of every alarm row.
                                    // Row "2111" is always read at index 0.
                                    for (int p = 7; p >= 0; p--)
                                    {
                                        // One request is built per index: entry q is alarm row q.
                                        // Readresult[1], [3], [7] and the others below therefore
                                        // name alarm rows, not indices.
                                        MethodLibrary.ParameterStruct[] ReadAlarmParameter = new MethodLibrary.ParameterStruct[alarmParameterNo.Length / 2];
                                        MethodLibrary.ReadWriteResult ReadAlarmValue;
                                        for (int q = 0; q < alarmParameterNo.Length / 2; q++)
                                        {
                                            ReadAlarmParameter[q].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                            ReadAlarmParameter[q].ParameterNo = alarmParameterNo[q, 0];//读取对应编号的报警
                                            if (ReadAlarmParameter[q].ParameterNo == "2111")
                                            {
                                                ReadAlarmParameter[q].ParameterIndex = 0;
                                            }
                                            else
                                            {
                                                ReadAlarmParameter[q].ParameterIndex = p;
                                            }
                                            ReadAlarmParameter[q].ParameterDataType = alarmParameterNo[q, 1];//参数类型
                                        }
                                        ReadAlarmValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadAlarmParameter);
                                        //比较与SQL服务器里的数据
                                        //有新故障发生，更新SQL数据库数据
                                        cmp_OK = LastFault(ReadAlarmValue.Readresult[1], dir_AlarmResetMode[i][j], ReadAlarmValue.Readresult[7], ReadAlarmValue.Readresult[3], dir_AlarmClearCondition[i][j], dir_FaultResetMode[i][j]);
                                        // Holds the result for the last entry checked. It is true
                                        // after the matching break; otherwise it is the result at
                                        // index 0, which decides whether the wider scan runs.
                                        LastAlarmSame = cmp_OK;
                                        // BMMJ_Flag lets only the first nonzero, non-matching
                                        // alarm rewrite the last-fault row, once per inverter
                                        // across both scans.
                                        if (BMMJ_Flag == false && ReadAlarmValue.Readresult[1] != "0" && cmp_OK == false)
                                        {
                                            BMMJ_Flag = true;

                                            // The row is read again because the fault pass may
                                            // have just inserted or updated it. If there is no
                                            // row, dataRow[0] throws and the catch below ends the
                                            // whole pass.
                                            dataRow = MySQL.ReadDataFromSQL(SQLname, SQLLastFaultSheetName).Select("设备名称 = '" + Fault[i][j].DeviceName?.Replace("'", "''") + " ' and 变频器名称 = '" + Fault[i][j].VectorName?.Replace("'", "''") + "'");
                                            // A new list replaces LFT_NEW_Q, so this row starts
                                            // empty. DTPS_1 is then pointed at this new list.
                                            LFT_NEW_Q = new ArrayList();
                                            // The list again holds 13 entries: 0–2 are device,
                                            // inverter and time only (no date); 3–5 are stored
                                            // columns 4–6; 6–8 are alarm results 1, 3 and 7; 9 is
                                            // stored column 10; 10 is StopCode or "0"; 11–12 are
                                            // zeros.
                                            LFT_NEW_Q.Add(Fault[i][j].DeviceName);
                                            LFT_NEW_Q.Add(Fault[i][j].VectorName);
                                            LFT_NEW_Q.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                            LFT_NEW_Q.Add(dataRow[0].ItemArray[4].ToString());
                                            LFT_NEW_Q.Add(dataRow[0].ItemArray[5].ToString());
                                            LFT_NEW_Q.Add(dataRow[0].ItemArray[6].ToString());
                                            // Entries 6–8 take alarm results 1, 3 and 7, the same
                                            // three values the LastFault call just compared.
                                            LFT_NEW_Q.Add(ReadAlarmValue.Readresult[1]);
                                            LFT_NEW_Q.Add(ReadAlarmValue.Readresult[3]);
                                            LFT_NEW_Q.Add(ReadAlarmValue.Readresult[7]);
                                            LFT_NEW_Q.Add(dataRow[0].ItemArray[10].ToString());
                                            // Logs alarm results 3 and 7 with stored column 4,
                                            // joined by underscores, before the publish.
                                            MethodLibrary.WriteLog(LogPath, ReadAlarmValue.Readresult[3] + "_" + ReadAlarmValue.Readresult[7] + "_" + dataRow[0].ItemArray[4].ToString());

                                            if (StopCode[i][j] != "")
                                            {
                                                LFT_NEW_Q.Add(StopCode[i][j]);
                                            }
                                            else
                                            {
                                                LFT_NEW_Q.Add("0");
                                            }
                                            LFT_NEW_Q.Add("0");
                                            // The two trailing zeros make 13 entries, the same
                                            // length as the fault loop's last-fault rows.
                                            LFT_NEW_Q.Add("0");

                                            DTPS_1.SQLname = SQLname;
                                            DTPS_1.SQLTableName = SQLLastFaultSheetName;
                                            DTPS_1.DatatoMySQL = LFT_NEW_Q;
                                            DTPS_1.DeviceName = Fault[i][j].DeviceName;
                                            DTPS_1.InverterName = Fault[i][j].VectorName;
                                            DTPS_1.Update = true;

                                            EventPublish.DataToProtocols(DTPS_1);
                                            LFT_NEW_Q.Clear();
                                        }
                                        // A "0" marks an empty alarm slot. It is neither recorded
                                        // nor a reason to stop, so the downward scan moves on to
                                        // the next lower index.
                                        if (ReadAlarmValue.Readresult[1] != "0")
                                        {
                                            if (cmp_OK == true)//如果发现有一样的报警，则停止读取
                                            {
                                                // The downward scan stops at the first match from
                                                // index 7 toward 0, so alarms at lower indices are
                                                // not read.
                                                break;
                                            }
                                            Alarm_NEW.Add(Fault[i][j].DeviceName);
                                            Alarm_NEW.Add(Fault[i][j].VectorName);
                                            Alarm_NEW.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));
                                            Alarm_NEW.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                            // Alarm codes get an 'A' prefix where fault rows get
                                            // 'F', and both kinds go to the same fault table.
                                            Alarm_NEW.Add('A' + ReadAlarmValue.Readresult[1]);
                                            Alarm_NEW.Add(ReadAlarmValue.Readresult[2]);
                                            // FaultTime gets the alarm rows in the same positions
                                            // the fault loop uses: rows 7 and 8, then rows 3 and
                                            // 4.
                                            string[] ReadTime = FaultTime(Fault[i][0].Client, Fault[i][0].VectorType, ReadAlarmValue.Readresult[7], ReadAlarmValue.Readresult[8], ReadAlarmValue.Readresult[3], ReadAlarmValue.Readresult[4]);
                                            Alarm_NEW.Add(ReadTime[0]);
                                            Alarm_NEW.Add(ReadTime[1]);
                                            Alarm_NEW.Add(ReadAlarmValue.Readresult[5]);
                                            Alarm_NEW.Add(ReadAlarmValue.Readresult[6]);
                                            // decimal.Parse uses the current culture. A
                                            // non-numeric ReadTime[2] throws, and the catch ends
                                            // the whole pass. The value is shown to two places, so
                                            // "3.456" becomes "3.46".
                                            Alarm_NEW.Add(decimal.Parse(ReadTime[2]).ToString("0.00"));
                                            Alarm_NEW.Add("-");

                                            DTPS_2.SQLname = SQLname;
                                            DTPS_2.SQLTableName = SQLFaultSheetName;
                                            DTPS_2.DatatoMySQL = Alarm_NEW;
                                            DTPS_2.Update = false;
                                            EventPublish.DataToProtocols(DTPS_2);
                                            // Cleared after each alarm so the next one starts a
                                            // new 12-entry row.
                                            Alarm_NEW.Clear();
                                        }
                                    }
                                    // Entered when the entry at index 0 did not match. The scan
                                    // then continues through blocks 1–7 (indices 8–63).
                                    if (LastAlarmSame == false)//说明前8个报警或故障都有新的异常发生
                                    {
                                        bool FlagNoSame = false;
                                        // Blocks 1–7 are scanned upward through indices 8 to 63,
                                        // the opposite direction from the first scan, which runs
                                        // from 7 down to 0.
                                        for (int k = 1; k < 8; k++)
                                        {
                                            for (int p = 0; p < 8; p++)
                                            {
                                                MethodLibrary.ParameterStruct[] ReadAlarmParameter = new MethodLibrary.ParameterStruct[alarmParameterNo.Length / 2];
                                                MethodLibrary.ReadWriteResult ReadAlarmValue;
                                                for (int q = 0; q < alarmParameterNo.Length / 2; q++)
                                                {
                                                    ReadAlarmParameter[q].InverterNo = Fault[i][j].parameters[0].InverterNo;
                                                    ReadAlarmParameter[q].ParameterNo = alarmParameterNo[q, 0];//读取对应编号的报警
                                                    if (ReadAlarmParameter[q].ParameterNo == "2111")
                                                    {
                                                        ReadAlarmParameter[q].ParameterIndex = 0;
                                                    }
                                                    else
                                                    {
                                                        // k = 1, p = 0 gives index 8; k = 7, p = 7 gives 63.
                                                        ReadAlarmParameter[q].ParameterIndex = k * 8 + p;
                                                    }
                                                    ReadAlarmParameter[q].ParameterDataType = alarmParameterNo[q, 1];//参数类型
                                                }
                                                ReadAlarmValue = MethodLibrary.ReadInverterParameterwithIndexbyS7(Fault[i][0].Client, ReadAlarmParameter);
                                                // Same match rule as the first scan, with the dir_
                                                // modes taken from stored columns 7–9.
                                                cmp_OK = LastFault(ReadAlarmValue.Readresult[1], dir_AlarmResetMode[i][j], ReadAlarmValue.Readresult[7], ReadAlarmValue.Readresult[3], dir_AlarmClearCondition[i][j], dir_FaultResetMode[i][j]);
                                                //比较与SQL服务器里的数据
                                                //有新故障发生，更新SQL数据库数据
                                                if (cmp_OK == false && ReadAlarmValue.Readresult[1] != "0")
                                                {
                                                    // An entry is recorded only when it is nonzero and
                                                    // does not match. Unlike in the first scan, an empty
                                                    // slot here ends the scan instead of being passed
                                                    // over.
                                                    Alarm_NEW.Add(Fault[i][j].DeviceName);
                                                    Alarm_NEW.Add(Fault[i][j].VectorName);
                                                    Alarm_NEW.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));
                                                    Alarm_NEW.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                                    Alarm_NEW.Add('A' + ReadAlarmValue.Readresult[1]);
                                                    Alarm_NEW.Add(ReadAlarmValue.Readresult[2]);
                                                    string[] ReadTime = FaultTime(Fault[i][0].Client, Fault[i][0].VectorType, ReadAlarmValue.Readresult[7], ReadAlarmValue.Readresult[8], ReadAlarmValue.Readresult[3], ReadAlarmValue.Readresult[4]);
                                                    Alarm_NEW.Add(ReadTime[0]);
                                                    Alarm_NEW.Add(ReadTime[1]);
                                                    Alarm_NEW.Add(ReadAlarmValue.Readresult[5]);
                                                    Alarm_NEW.Add(ReadAlarmValue.Readresult[6]);
                                                    Alarm_NEW.Add(decimal.Parse(ReadTime[2]).ToString("0.00"));
                                                    Alarm_NEW.Add("-");

                                                    DTPS_2.SQLname = SQLname;
                                                    DTPS_2.SQLTableName = SQLFaultSheetName;
                                                    DTPS_2.DatatoMySQL = Alarm_NEW;
                                                    DTPS_2.Update = false;
                                                    EventPublish.DataToProtocols(DTPS_2);
                                                    Alarm_NEW.Clear();
                                                }
                                                else
                                                {
                                                    FlagNoSame = true;
                                                    break;
                                                }

                                                // Only reached for an entry just recorded, since the
                                                // else breaks. It writes the last-fault row if the
                                                // first scan did not.
                                                if (BMMJ_Flag == false && ReadAlarmValue.Readresult[1] != "0")
                                                {
                                                    // The last-fault row built here has the same
                                                    // 13-entry layout as in the first scan, including
                                                    // the fresh table read, the log line and the
                                                    // StopCode fallback.
                                                    BMMJ_Flag = true;
                                                    dataRow = MySQL.ReadDataFromSQL(SQLname, SQLLastFaultSheetName).Select("设备名称 = '" + Fault[i][j].DeviceName?.Replace("'", "''") + " ' and 变频器名称 = '" + Fault[i][j].VectorName?.Replace("'", "''") + "'");
                                                    LFT_NEW_Q = new ArrayList();
                                                    LFT_NEW_Q.Add(Fault[i][j].DeviceName);
                                                    LFT_NEW_Q.Add(Fault[i][j].VectorName);
                                                    LFT_NEW_Q.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "ms");
                                                    LFT_NEW_Q.Add(dataRow[0].ItemArray[4].ToString());
                                                    LFT_NEW_Q.Add(dataRow[0].ItemArray[5].ToString());
                                                    LFT_NEW_Q.Add(dataRow[0].ItemArray[6].ToString());
                                                    LFT_NEW_Q.Add(ReadAlarmValue.Readresult[1]);
                                                    LFT_NEW_Q.Add(ReadAlarmValue.Readresult[3]);
                                                    LFT_NEW_Q.Add(ReadAlarmValue.Readresult[7]);
                                                    LFT_NEW_Q.Add(dataRow[0].ItemArray[10].ToString());
                                                    MethodLibrary.WriteLog(LogPath, ReadAlarmValue.Readresult[3] + "_" + ReadAlarmValue.Readresult[7] + "_" + dataRow[0].ItemArray[4].ToString());

                                                    if (StopCode[i][j] != "")
                                                    {
                                                        LFT_NEW_Q.Add(StopCode[i][j]);
                                                    }
                                                    else
                                                    {
                                                        LFT_NEW_Q.Add("0");
                                                    }
                                                    LFT_NEW_Q.Add("0");
                                                    LFT_NEW_Q.Add("0");

                                                    DTPS_1.SQLname = SQLname;
                                                    DTPS_1.SQLTableName = SQLLastFaultSheetName;
                                                    DTPS_1.DatatoMySQL = LFT_NEW_Q;
                                                    DTPS_1.DeviceName = Fault[i][j].DeviceName;
                                                    DTPS_1.InverterName = Fault[i][j].VectorName;
                                                    DTPS_1.Update = true;

                                                    EventPublish.DataToProtocols(DTPS_1);
                                                    LFT_NEW_Q.Clear();
                                                }
                                            }
                                            // This also leaves the block loop, so the scan stops
                                            // at the first match or empty slot.
                                            if (FlagNoSame)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception abandons the rest of the call, including all later devices and
                    // inverters. Only this log line records it.
                    MethodLibrary.WriteLog(LogPath, e.ToString() + "故障报警记录");
                }
            }
        }
    }
}
