/*
 * Configures and reads back a drive trace, records the traced values, and turns drive status,
 * fault and alarm readings into two-language event rows. Trace2Active sets up trace recording on
 * three drive types: it writes "0" to parameter 4700, writes the signal and trace settings, then
 * writes "1" to 4700. RecordCurrentTraceData reads 1024 indexed samples and saves them as
 * comma-joined rows in one batch. AuxEvent polls each drive for a status and two codes, and
 * r2Changed takes values another part of the program has already read. Both build the same
 * ten-column row, using Eventr2 for the status text, and send it to EventPublish.DataToProtocols
 * with a table name that ends in the year and month.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;

namespace InverterEdgeV32netcore
{
    using static MethodLibrary;

    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// Does nothing unless inverterType is one of the three listed types. The writes
            /// address inverter 1, while the speed read and the packed words use inverterNO. A null
            /// speed means the speed is read from the drive; any other value is written as given.
            /// </summary>
            public static void Trace2Active(S7Struct TraceS7client, int inverterNO, string inverterType, string speed)
            {
                // Scale for the raw value read from parameter 311: a reading of "1500" becomes 15
                // before it goes into the trace settings.
                float Factor = 0.01f;
                if (inverterType == "S120MM" || inverterType == "G130MM" || inverterType == "G150MM")
                {

                    // Parameter 4700 at index 1 is written as "0" here and as "1" at the end, so
                    // every trace setting below is written between the two writes.
                    var T1Reg4700 = new ParameterStruct[1];
                    T1Reg4700[0].InverterNo = 1;
                    T1Reg4700[0].ParameterNo = "4700";
                    T1Reg4700[0].ParameterDataType = "i16";
                    T1Reg4700[0].ParameterIndex = 1;
                    T1Reg4700[0].ParameterValue = "0";
                    WriteInverterParameterwithIndexbyS7(TraceS7client, T1Reg4700);

                    // Length / 2 is the row count of the two-column trigger table. The loop also
                    // reads the same rows from inverterTrace1SettingSignalParameterNo, so that
                    // table needs at least as many rows.
                    var Trace1SettingSignalParameterNo = new ParameterStruct[inverterTrace2FaultTriggerMMParameterNo.Length / 2];
                    for (int singalindex = 0, loopTo = inverterTrace2FaultTriggerMMParameterNo.Length / 2 - 1; singalindex <= loopTo; singalindex++)
                    {
                        Trace1SettingSignalParameterNo[singalindex].InverterNo = 1;
                        Trace1SettingSignalParameterNo[singalindex].ParameterNo = inverterTrace1SettingSignalParameterNo[singalindex, 0];
                        Trace1SettingSignalParameterNo[singalindex].ParameterDataType = inverterTrace1SettingSignalParameterNo[singalindex, 1];
                        Trace1SettingSignalParameterNo[singalindex].ParameterIndex = 1;
                        // The value is three binary strings joined and parsed as one integer: the
                        // node with no padding, the inverter in 6 bits and the index in 10 bits.
                        // This gives node*65536 + inverter*1024 + index. Node 2, inverter 3 and
                        // index 5 give "10"+"000011"+"0000000101" = 134149. An inverter above 63
                        // or an index above 1023 makes its field longer and moves the node bits
                        // up.
                        string MMNode = Convert.ToString(Convert.ToInt32(inverterTrace2FaultTriggerMMParameterNo[singalindex, 0]), 2);
                        string InverterNO = Convert.ToString(inverterNO, 2).PadLeft(6, '0');
                        string MMIndex = Convert.ToString(Convert.ToInt32(inverterTrace2FaultTriggerMMParameterNo[singalindex, 1]), 2).PadLeft(10, '0');
                        Trace1SettingSignalParameterNo[singalindex].ParameterValue = Convert.ToInt32(MMNode + InverterNO + MMIndex, 2).ToString();
                    }
                    WriteInverterParameterwithIndexbyS7(TraceS7client, Trace1SettingSignalParameterNo);

                    // Length / 3 is the row count of the three-column settings table (number, data
                    // type, index). Values come by position from
                    // inverterTrace2SettingParameterValue, so both tables must line up row for
                    // row.
                    var T1Parameter4800to48244801to4809 = new ParameterStruct[inverterTrace2SettingParameterNo.Length / 3];
                    for (int parameterindex = 0, loopTo1 = inverterTrace2SettingParameterNo.Length / 3 - 1; parameterindex <= loopTo1; parameterindex++)
                    {
                        T1Parameter4800to48244801to4809[parameterindex].InverterNo = 1;
                        T1Parameter4800to48244801to4809[parameterindex].ParameterNo = inverterTrace2SettingParameterNo[parameterindex, 0];
                        T1Parameter4800to48244801to4809[parameterindex].ParameterDataType = inverterTrace2SettingParameterNo[parameterindex, 1];
                        T1Parameter4800to48244801to4809[parameterindex].ParameterIndex = Convert.ToInt32(inverterTrace2SettingParameterNo[parameterindex, 2]);
                        T1Parameter4800to48244801to4809[parameterindex].ParameterValue = inverterTrace2SettingParameterValue[parameterindex];
                    }
                    // Parameter 311 is read at index 0 from the real inverterNO. The read runs
                    // even when the caller supplies a speed, and in that case its result is
                    // ignored.
                    var T1Reg311 = new ParameterStruct[1];
                    var T1ReadRegResult = new ReadWriteResult();
                    T1Reg311[0].InverterNo = inverterNO;
                    T1Reg311[0].ParameterNo = "311";
                    T1Reg311[0].ParameterDataType = "float";
                    T1Reg311[0].ParameterIndex = 0;
                    string Speed = "";
                    T1ReadRegResult = ReadInverterParameterwithIndexbyS7(TraceS7client, T1Reg311);
                    if (speed is null)
                    {
                        // float.Parse uses the current culture, so the drive's string must match
                        // that culture's number format.
                        Speed = (float.Parse(T1ReadRegResult.Readresult[0]) * Factor).ToString();
                    }
                    else
                    {
                        Speed = speed;
                    }
                    // Row 1 of the settings table always carries the speed, replacing whatever the
                    // value table held for it.
                    T1Parameter4800to48244801to4809[1].ParameterValue = Speed;
                    // The last settings row gets the same packed layout as the signal values, with
                    // 63 in the top field, inverterNO in 6 bits and index 0. For inverter 3 that
                    // is 63*65536 + 3*1024 = 4131840.
                    string track2CtrlWord = Convert.ToString(Convert.ToInt32("63"), 2);
                    string track2Inv = Convert.ToString(inverterNO, 2).PadLeft(6, '0');
                    string track2ArrayCode = Convert.ToString(0, 2).PadLeft(10, '0');
                    T1Parameter4800to48244801to4809[inverterTrace2SettingParameterNo.Length / 3 - 1].ParameterValue = Convert.ToInt32(track2CtrlWord + track2Inv + track2ArrayCode, 2).ToString();
                    // All settings go out in one call, and only after rows 1 and last have been
                    // replaced.
                    WriteInverterParameterwithIndexbyS7(TraceS7client, T1Parameter4800to48244801to4809);
                    // Writing "1" to 4700 last makes it the final step, after every configuration
                    // write has been made.
                    T1Reg4700[0].ParameterValue = "1";
                    WriteInverterParameterwithIndexbyS7(TraceS7client, T1Reg4700);
                }
            }

            /// <summary>
            /// Runs 1024 read cycles, one for each trace index from 0 to 1023. Each cycle adds
            /// device name, inverter name, date, time with milliseconds and four traced values to a
            /// comma-joined row for MySQL.BatchSQL.
            /// </summary>
            public static void RecordCurrentTraceData(S7Struct InverterS7client, string DeviceName, string InverterName, string InverterType)
            {

                var stopWatch = new Stopwatch();
                stopWatch.Start();
                ArrayList DataList = new ArrayList();
                List<string> DataListBatch = new List<string>();
                // The loop counter also selects the parameter index of the read, so row n holds
                // the values stored at index n.
                for (var loopCount = 0; loopCount <= 1024 - 1; loopCount++)
                {
                    DataList.Add(DeviceName);
                    DataList.Add(InverterName);
                    // Date and time come from separate DateTime.Now calls, so each row is stamped
                    // with the moment its read cycle starts.
                    DataList.Add(DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd"));
                    DataList.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond + "ms");

                    // There are eight slots, so inverterTrace2RecordParameterNo must not have more
                    // than eight entries. Slots past its length keep default values and are still
                    // part of the read request.
                    var svpwmParameter = new ParameterStruct[8];
                    var svpwmRead = new ReadWriteResult();
                    for (int i = 0, loopTo = inverterTrace2RecordParameterNo.Length - 1; i <= loopTo; i++)
                    {
                        svpwmParameter[i].InverterNo = 1;
                        svpwmParameter[i].ParameterNo = inverterTrace2RecordParameterNo[i];
                        svpwmParameter[i].ParameterDataType = "float";
                        svpwmParameter[i].ParameterIndex = loopCount;
                    }
                    svpwmRead = ReadInverterParameterwithIndexbyS7(InverterS7client, svpwmParameter);
                    // Only the first four results go into the row, however many parameters were
                    // read.
                    for (var streamA = 0; streamA <= 3; streamA++)
                        DataList.Add(svpwmRead.Readresult[streamA]);
                    // ToArray(typeof string) requires every element to be a string. A non-string
                    // result from the read would throw here.
                    DataListBatch.Add(string.Join(",", (string[])DataList.ToArray(Type.GetType("System.String"))));
                    // The limit is 1024 and the loop runs 1024 times, so the batch is flushed
                    // once, on the last cycle, with all rows together. Fewer rows are never
                    // written.
                    if (DataListBatch.Count >= 1024)
                    {
                        MySQL.BatchSQL(SQLname, SQLCurrentRecord, DataListBatch);
                        DataListBatch.Clear();
                    }
                    // Clearing lets the next cycle start a new row. The joined string has already
                    // been added to the batch.
                    DataList.Clear();
                }

                stopWatch.Stop();
                string Spstr = stopWatch.ElapsedMilliseconds.ToString();
            }

            /// <summary>
            /// Returns a new two-element array: [0] Chinese text and [1] English text for a status
            /// code given as a decimal string. Only the listed codes are known. Any other value,
            /// including null, which the switch treats as "", falls to the default "check r2" text.
            /// </summary>
            public static string[] Eventr2(string DeviceType, string drivestatus)
            {
                string[] FriendExplanation = new string[2];
                switch ((drivestatus ?? ""))
                {
                    case "0":
                        {
                            FriendExplanation[0] = "运行";
                            FriendExplanation[1] = "Running";
                            break;
                        }

                    case "10":
                        {
                            // For code 10, the four control-unit types get a plain "ready" text
                            // and every other type gets the setpoint-enable hint.
                            if (DeviceType == "S120CU" || DeviceType == "G130CU" || DeviceType == "G150CU" || DeviceType == "SL150CU")
                            {
                                FriendExplanation[0] = "运行就绪";
                                FriendExplanation[1] = "Ready";
                            }
                            else
                            {
                                FriendExplanation[0] = "运行-将“使能设定值”设置为“1” (p1142-p1152)";
                                FriendExplanation[1] = "Operation - set (enable  setpoint) = 1 (p1142-p1152)";
                            }

                            break;
                        }

                    case "11":
                        {
                            FriendExplanation[0] = "运行-将“使能速度控制”设置为“1” (p0856)";
                            FriendExplanation[1] = "Operation - set (enable speed controller) = 1 (p0856)";
                            break;
                        }

                    case "12":
                        {
                            FriendExplanation[0] = "运行-冻结斜波发生器-将“斜波发生器启动”设为“1” (p1141)";
                            FriendExplanation[1] = "Operation RFG frozen, set (RFG start) = 1 (p1141)";
                            break;
                        }

                    case "13":
                        {
                            FriendExplanation[0] = "运行-将“使能斜波发生器”设置为“1” (p1140)";
                            FriendExplanation[1] = "Operation - set (enable RFG) = 1 (p1140)";
                            break;
                        }

                    case "14":
                        {
                            FriendExplanation[0] = "运行-MotID-励磁或制动开启-SS2-STOP-C";
                            FriendExplanation[1] = "Oper. - MotID excit. running and/or  brake opens SS2 STOP C";
                            break;
                        }

                    case "15":
                        {
                            FriendExplanation[0] = "运行-打开制动(p1215)";
                            FriendExplanation[1] = "Operation - open brake (p1215)";
                            break;
                        }

                    case "16":
                        {
                            FriendExplanation[0] = "运行-通过信号将(ON/OFF1)=1 取消(OFF1)制动";
                            FriendExplanation[1] = "Operation - withdraw braking with OFF1 using (ON/OFF1) = 1";
                            break;
                        }

                    case "17":
                        {
                            FriendExplanation[0] = "运行-只能通过OFF2中断OFF3制动";
                            FriendExplanation[1] = "Operation - braking with OFF3 can only be interrupted with OFF2";
                            break;
                        }

                    case "18":
                        {
                            FriendExplanation[0] = "运行-在故障时制动-消除故障原因-应答故障";
                            FriendExplanation[1] = "Operation - brake on fault -remove fault- acknowledge";
                            break;
                        }

                    case "19":
                        {
                            FriendExplanation[0] = "运行-电枢短路/直流制动生效(p1230,p1231)";
                            FriendExplanation[1] = "Operation - armature short-circ./DC brake act. (p1230, p1231)";
                            break;
                        }

                    case "20":
                        {
                            FriendExplanation[0] = "等待启动";
                            FriendExplanation[1] = "Wait for run-up";
                            break;
                        }

                    case "21":
                        {
                            FriendExplanation[0] = "运行就绪- 设置“使能运行” = “1” (p0852)";
                            FriendExplanation[1] = "Ready for operation - set (Enable operation) = 1 (p0852)";
                            break;
                        }

                    case "22":
                        {
                            FriendExplanation[0] = "运行就绪- 正在去磁(p0347)";
                            FriendExplanation[1] = "Ready for operation - de-magnetizing running (p0347)";
                            break;
                        }

                    case "23":
                        {
                            FriendExplanation[0] = "运行就绪- 设置“供电运行” = “1” (p0864)";
                            FriendExplanation[1] = "Ready for operation - set (Infeed operation)=1 (p0864)";
                            break;
                        }

                    case "25":
                        {
                            FriendExplanation[0] = "等待 Drive-CliQ 组件自动进行固件升级";
                            FriendExplanation[1] = "Wait for automatic FW update of DRIVE-CLiQ components";
                            break;
                        }

                    case "31":
                        {
                            // For code 31 there are three groups: control units, the four infeed
                            // types, and everything else.
                            if (DeviceType == "S120CU" || DeviceType == "G130CU" || DeviceType == "G150CU" || DeviceType == "SL150CU")
                            {
                                FriendExplanation[0] = "结束调试";
                                FriendExplanation[1] = "Commissioning tool download active";
                            }

                            else if (DeviceType == "BLM" || DeviceType == "SLM" || DeviceType == "ALM" || DeviceType == "BLM_MV")
                            {
                                FriendExplanation[0] = "接通就绪-预充电正在进行(p0857)";
                                FriendExplanation[1] = "Ready for switching on - precharging running (p0857)";
                            }
                            else
                            {
                                FriendExplanation[0] = "接通就绪-设置(ON/OFF1) = “0/1” (p0840)";
                                FriendExplanation[1] = "Ready for switching on - set (ON/OFF1) =0/1 (p0840)";
                            }

                            break;
                        }

                    case "32":
                        {
                            FriendExplanation[0] = " 接通就绪-设置(ON/OFF1) = “0/1” (p0840)";
                            FriendExplanation[1] = "Ready for switching on - set (ON/OFF1）=0/1 (p0840)";
                            break;
                        }

                    case "33":
                        {
                            FriendExplanation[0] = " 移除-复位拓扑结构的错误";
                            FriendExplanation[1] = "Remove/acknowledge topology error";
                            break;
                        }

                    case "35":
                        {
                            // For code 35, control units get the general commissioning text and
                            // other types get the switch-on-inhibited form.
                            if (DeviceType == "S120CU" || DeviceType == "G130CU" || DeviceType == "G150CU" || DeviceType == "SL150CU")
                            {
                                FriendExplanation[0] = "执行初步调试";
                                FriendExplanation[1] = "Carry out first commissioning";
                            }
                            else
                            {
                                FriendExplanation[0] = "接通禁止-执行初步调试(p0010)";
                                FriendExplanation[1] = "Switching on inhibited - carry out first commissioning (p0010)";
                            }

                            break;
                        }

                    case "41":
                        {
                            FriendExplanation[0] = "接通禁止-设置(ON/OFF1) = “0” (p0840)";
                            FriendExplanation[1] = " Switching on inhibited - set （ON/OFF1 ）=0  (p0840)";
                            break;
                        }

                    case "42":
                        {
                            FriendExplanation[0] = "接通禁止-设置(ON/OFF2) = “0” (p0844-p0845)";
                            FriendExplanation[1] = "Switching on inhibited - set (ON/OFF2)=1  (p0844-p0845)";
                            break;
                        }

                    case "43":
                        {
                            FriendExplanation[0] = "接通禁止-设置(ON/OFF3) = “0” (p0848-p0849)";
                            FriendExplanation[1] = "Switching on inhibited - set (OC/OFF3)=1 (p0848-p0849)";
                            break;
                        }

                    case "44":
                        {
                            // For code 44 the text depends on the type: infeed types get the EP
                            // terminal text and all others get the STO terminal text.
                            if (DeviceType == "BLM" || DeviceType == "SLM" || DeviceType == "ALM" || DeviceType == "BLM_MV")
                            {
                                FriendExplanation[0] = "接通禁止-给端子EP提供24V电压(硬件)";
                                FriendExplanation[1] = "Switching on inhibited - connect 24 V to terminal EP (hardware)";
                            }
                            else
                            {
                                FriendExplanation[0] = "接通禁止-给STO端子提供24V电压(硬件)";
                                FriendExplanation[1] = "Switching on inhibited - supply STO terminal w/ 24 V (hardware)";
                            }

                            break;
                        }

                    case "45":
                        {
                            FriendExplanation[0] = "接通禁止-消除故障原因-应答故障";
                            FriendExplanation[1] = "Switching on inhibited - remove fault cause-acknowledge fault";
                            break;
                        }

                    case "46":
                        {
                            FriendExplanation[0] = "接通禁止-结束调试模式(p0009-p0010)";
                            FriendExplanation[1] = "Switching on inhibited - exit commissioning mode (p0009-p0010)";
                            break;
                        }

                    case "60":
                        {
                            // For code 60 the infeed types are called "infeed" and all others
                            // "drive object". The meaning is the same.
                            if (DeviceType == "BLM" || DeviceType == "SLM" || DeviceType == "ALM" || DeviceType == "BLM_MV")
                            {
                                FriendExplanation[0] = "整流单元禁用/不可运行";
                                FriendExplanation[1] = "Infeed deactivated/not operational";
                            }
                            else
                            {
                                FriendExplanation[0] = "驱动对象禁用 / 不可运行";
                                FriendExplanation[1] = "Drive object deactivated/not operational";
                            }

                            break;
                        }

                    case "70":
                        {
                            FriendExplanation[0] = "初始化";
                            FriendExplanation[1] = "Initialization";
                            break;
                        }

                    case "80":
                        {
                            FriendExplanation[0] = "正在复位";
                            FriendExplanation[1] = "Reset active";
                            break;
                        }

                    case "99":
                        {
                            FriendExplanation[0] = "软件内部错误";
                            FriendExplanation[1] = "Internal software error";
                            break;
                        }

                    case "101":
                        {
                            FriendExplanation[0] = "设定拓扑结构";
                            FriendExplanation[1] = "Specify topology";
                            break;
                        }

                    case "111":
                        {
                            FriendExplanation[0] = "插入传动对象";
                            FriendExplanation[1] = "Insert drive object";
                            break;
                        }

                    case "112":
                        {
                            FriendExplanation[0] = "删除传动对象";
                            FriendExplanation[1] = "Delete drive object";
                            break;
                        }

                    case "113":
                        {
                            FriendExplanation[0] = "修改传动对象号";
                            FriendExplanation[1] = "Change drive object number";
                            break;
                        }

                    case "114":
                        {
                            FriendExplanation[0] = "修改组件号";
                            FriendExplanation[1] = "Change component number";
                            break;
                        }

                    case "115":
                        {
                            FriendExplanation[0] = "执行参数下载";
                            FriendExplanation[1] = "Run parameter download";
                            break;
                        }

                    case "117":
                        {
                            FriendExplanation[0] = "删除组件";
                            FriendExplanation[1] = "Delete component";
                            break;
                        }

                    case "200":
                        {
                            FriendExplanation[0] = "等待启动/子系统启动";
                            FriendExplanation[1] = "Wait for booting/partial booting";
                            break;
                        }

                    case "250":
                        {
                            FriendExplanation[0] = "设备报告拓扑结构错误";
                            FriendExplanation[1] = " Device signals a topology error";
                            break;
                        }

                    // Also reached for null input, because the switch compares against "".
                    default:
                        {
                            FriendExplanation[0] = "无法识别装置状态请查看r2";
                            FriendExplanation[1] = "Unable to identify device status- please check r2";
                            break;
                        }
                }

                return FriendExplanation;
            }

            /// <summary>
            /// Goes through a jagged array, one inner array per inverter group. For every entry it
            /// reads parameters 2, 2131 and 2132 and publishes one event row. A failure on any
            /// entry stops the whole pass; the exception is logged and the entries after it are not
            /// processed.
            /// </summary>
            public static void AuxEvent(ThreadParameterStruct[][] EventToSQL)
            {
                ArrayList DataList = new ArrayList();
                EventPublish.DataToProtocolStruct eventToMqtt = new EventPublish.DataToProtocolStruct();
                ArrayList MQTT = new ArrayList();
                string[] r2Meaning;
                r2Meaning = new string[2];
                EventPublish.DataToProtocolStruct eventToMqttsample = new EventPublish.DataToProtocolStruct();
                try
                {
                    // Each inner entry gives the device and vector names, the S7 client and, from
                    // parameters[0], the inverter number. So parameters must have at least one
                    // element.
                    for (int inverterCount = 0, loopTo = EventToSQL.Count() - 1; inverterCount <= loopTo; inverterCount++)
                    {
                        for (int OrderCount = 0, loopTo1 = EventToSQL[inverterCount].Count() - 1; OrderCount <= loopTo1; OrderCount++)
                        {
                            DataList.Add(EventToSQL[inverterCount][OrderCount].DeviceName);
                            DataList.Add(EventToSQL[inverterCount][OrderCount].VectorName);
                            // "yyyy/MM/dd" puts the year and month in the first seven characters,
                            // so Substring(0, 7) with "/" changed to "_" gives a monthly suffix:
                            // yyyy/MM becomes yyyy_MM. In a custom format "/" is the culture's
                            // date separator, so the result depends on that culture.
                            string RecordDate = DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd");
                            string EventTableSheet = RecordDate.ToString().Substring(0, 7).Replace("/", "_");
                            DataList.Add(RecordDate);
                            DataList.Add(string.Format("{0:HH:mm:ss}", DateTime.Now.ToLocalTime()) + " " + DateTime.Now.ToLocalTime().Millisecond + "ms");
                            // All three are read at index 0. Readresult[0] is the status passed to
                            // Eventr2, [1] is the fault number and [2] is the alarm number. A
                            // value of "0" means none.
                            var diagAlert = new ParameterStruct[3];
                            var diagAlertResult = new ReadWriteResult();
                            var diagAlertRegNo = new[,]{
                                {
                                    "2",
                                    "i16"
                                },
                                {
                                    "2131",
                                    "u16"
                                },
                                {
                                    "2132",
                                    "u16"
                                }
                            };
                            for (int regAddre = 0; regAddre <= 2; regAddre++)
                            {
                                diagAlert[regAddre].ParameterNo = diagAlertRegNo[regAddre, 0];
                                diagAlert[regAddre].ParameterIndex = 0;
                                diagAlert[regAddre].ParameterDataType = diagAlertRegNo[regAddre, 1];
                                diagAlert[regAddre].InverterNo = EventToSQL[inverterCount][OrderCount].parameters[0].InverterNo;
                            }
                            diagAlertResult = ReadInverterParameterwithIndexbyS7(EventToSQL[inverterCount][OrderCount].Client, diagAlert);
                            // The four branches cover every zero/non-zero mix. After the four time
                            // and name columns each adds six more: Chinese text, English text,
                            // fault code with "F", alarm code with "A", level and "-". The level
                            // is 0 for status, 1 for alarm and 2 for fault. For example, fault
                            // 7860 with no alarm gives Fault, F7860, 0, 2.
                            if (diagAlertResult.Readresult[1] == "0" && diagAlertResult.Readresult[2] == "0")
                            {
                                // The status text is used only when both codes are zero. Otherwise
                                // the row is labelled Fault or Alarm and the status value is
                                // dropped.
                                r2Meaning = Eventr2(EventToSQL[inverterCount][OrderCount].VectorType, diagAlertResult.Readresult[0]);
                                DataList.Add(r2Meaning[0]);
                                DataList.Add(r2Meaning[1]);
                                DataList.Add("0");
                                DataList.Add("0");
                                DataList.Add("0");
                                DataList.Add("-");
                            }
                            else if (diagAlertResult.Readresult[1] != "0" && diagAlertResult.Readresult[2] == "0")
                            {
                                DataList.Add("故障");
                                DataList.Add("Fault");
                                DataList.Add("F" + diagAlertResult.Readresult[1]);
                                DataList.Add("0");
                                DataList.Add("2");
                                DataList.Add("-");
                            }
                            else if (diagAlertResult.Readresult[1] == "0" && diagAlertResult.Readresult[2] != "0")
                            {
                                DataList.Add("报警");
                                DataList.Add("Alarm");
                                DataList.Add("0");
                                DataList.Add("A" + diagAlertResult.Readresult[2]);
                                DataList.Add("1");
                                DataList.Add("-");
                            }
                            else if (diagAlertResult.Readresult[1] != "0" && diagAlertResult.Readresult[2] != "0")
                            {
                                DataList.Add("故障");
                                DataList.Add("Fault");
                                DataList.Add("F" + diagAlertResult.Readresult[1]);
                                DataList.Add("A" + diagAlertResult.Readresult[2]);
                                DataList.Add("2");
                                DataList.Add("-");
                            }
                            // The table name is the event sheet prefix plus the month suffix of
                            // the current date. Rows for a new month go to a new table.
                            eventToMqtt.SQLname = SQLname;
                            eventToMqtt.SQLTableName = SQLEventDataSheetName + EventTableSheet;
                            eventToMqtt.DatatoMySQL = DataList;
                            eventToMqtt.Update = false;
                            // The same struct and DataList are reused for every entry. DataList is
                            // cleared right after this call, so the next entry starts a new row.
                            EventPublish.DataToProtocols(eventToMqtt);
                            DataList.Clear();
                            MQTT.Clear();
                        }
                    }
                }
                catch (Exception errorMessage)
                {
                    WriteLog(LogPath, errorMessage.ToString() + "AuxEvent");
                }
            }

            /// <summary>
            /// Works like AuxEvent's classification, but on values already in DataToSQL: [0]–[3]
            /// are the leading columns, [4] the status, [5] the fault, [6] the alarm and [7] a
            /// gate. Nothing is published unless [7] is not "0". Fault and alarm codes are written
            /// as stored, without the "F" or "A" that AuxEvent adds.
            /// </summary>
            public static void r2Changed(DataToEvent r2EventToSQL)
            {
                ArrayList DataList = new ArrayList();
                EventPublish.DataToProtocolStruct eventToMqtt = new EventPublish.DataToProtocolStruct();
                string[] r2Meaning;
                r2Meaning = new string[2];
                try
                {
                    // These four values start every row, and [2] must be a date string in
                    // "yyyy/MM/dd" form because the table suffix is cut from it.
                    DataList.Add(r2EventToSQL.DataToSQL[0]);
                    DataList.Add(r2EventToSQL.DataToSQL[1]);
                    DataList.Add(r2EventToSQL.DataToSQL[2]);
                    DataList.Add(r2EventToSQL.DataToSQL[3]);
                    {
                        var withBlock = r2EventToSQL;
                        // When [7] is "0" the method returns without publishing, and the four
                        // values added above are discarded.
                        if (withBlock.DataToSQL[7].ToString() != "0")
                        {
                            if (withBlock.DataToSQL[5].ToString() == "0" && withBlock.DataToSQL[6].ToString() == "0")
                            {
                                // The status text is used only when both fault and alarm are "0".
                                // VectorType selects the type-specific texts inside Eventr2.
                                r2Meaning = Eventr2(withBlock.VectorType, withBlock.DataToSQL[4].ToString());
                                DataList.Add(r2Meaning[0]);
                                DataList.Add(r2Meaning[1]);
                                DataList.Add("0");
                                DataList.Add("0");
                                DataList.Add("0");
                                DataList.Add("-");
                                eventToMqtt.SQLname = SQLname;
                                // The table comes from the stored date in [2], not the current
                                // time, so a late event still goes to the month it was recorded
                                // in.
                                eventToMqtt.SQLTableName = SQLEventDataSheetName + withBlock.DataToSQL[2].ToString().Substring(0, 7).Replace("/", "_");
                                eventToMqtt.DatatoMySQL = DataList;
                                eventToMqtt.Update = false;
                                EventPublish.DataToProtocols(eventToMqtt);
                                DataList.Clear();
                            }
                            else if (withBlock.DataToSQL[5].ToString() != "0" && withBlock.DataToSQL[6].ToString() == "0")
                            {
                                DataList.Add("故障");
                                DataList.Add("Fault");
                                DataList.Add(withBlock.DataToSQL[5].ToString());
                                DataList.Add("0");
                                DataList.Add("2");
                                DataList.Add("-");
                                eventToMqtt.SQLname = SQLname;
                                eventToMqtt.SQLTableName = SQLEventDataSheetName + withBlock.DataToSQL[2].ToString().Substring(0, 7).Replace("/", "_");
                                eventToMqtt.DatatoMySQL = DataList;
                                eventToMqtt.Update = false;
                                EventPublish.DataToProtocols(eventToMqtt);
                                DataList.Clear();
                            }
                            else if (withBlock.DataToSQL[6].ToString() != "0" && withBlock.DataToSQL[5].ToString() == "0")
                            {
                                DataList.Add("报警");
                                DataList.Add("Alarm");
                                DataList.Add("0");
                                DataList.Add(withBlock.DataToSQL[6].ToString());
                                DataList.Add("1");
                                DataList.Add("-");
                                eventToMqtt.SQLname = SQLname;
                                eventToMqtt.SQLTableName = SQLEventDataSheetName + withBlock.DataToSQL[2].ToString().Substring(0, 7).Replace("/", "_");
                                eventToMqtt.DatatoMySQL = DataList;
                                eventToMqtt.Update = false;
                                EventPublish.DataToProtocols(eventToMqtt);
                                DataList.Clear();
                            }
                            else if (withBlock.DataToSQL[6].ToString() != "0" && withBlock.DataToSQL[5].ToString() != "0")
                            {
                                DataList.Add("故障");
                                DataList.Add("Fault");
                                DataList.Add(withBlock.DataToSQL[5].ToString());
                                DataList.Add("0");
                                DataList.Add("2");
                                DataList.Add("-");
                                eventToMqtt.SQLname = SQLname;
                                eventToMqtt.SQLTableName = SQLEventDataSheetName + withBlock.DataToSQL[2].ToString().Substring(0, 7).Replace("/", "_");
                                eventToMqtt.DatatoMySQL = DataList;
                                eventToMqtt.Update = false;
                                EventPublish.DataToProtocols(eventToMqtt);
                                // After Clear, the four leading columns must be added again before
                                // the alarm row, or that row would miss its device, name, date and
                                // time.
                                DataList.Clear();
                                DataList.Add(withBlock.DataToSQL[0]);
                                DataList.Add(withBlock.DataToSQL[1]);
                                DataList.Add(withBlock.DataToSQL[2]);
                                DataList.Add(withBlock.DataToSQL[3]);
                                DataList.Add("报警");
                                DataList.Add("Alarm");
                                DataList.Add("0");
                                DataList.Add(withBlock.DataToSQL[6].ToString());
                                DataList.Add("1");
                                DataList.Add("-");
                                eventToMqtt.SQLname = SQLname;
                                eventToMqtt.SQLTableName = SQLEventDataSheetName + withBlock.DataToSQL[2].ToString().Substring(0, 7).Replace("/", "_");
                                eventToMqtt.DatatoMySQL = DataList;
                                eventToMqtt.Update = false;
                                EventPublish.DataToProtocols(eventToMqtt);
                                DataList.Clear();
                            }
                        }
                    }
                }
                catch (Exception errorMessage)
                {
                    // Joins whatever DataList holds at the moment of failure, so the log shows the
                    // partial row with the exception. A non-string element would make this join
                    // throw as well.
                    string sListtemp = string.Join(",", (string[])DataList.ToArray(Type.GetType("System.String")));
                    WriteLog(LogPath, "r2事件处理有误，" + sListtemp + "," + errorMessage.ToString());
                }
            }
        }
    }
}
