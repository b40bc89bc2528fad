/*
 * Builds the polling set for every configured non-Simotion device. It reads the device table from
 * MySQL and connects to each device over S7. For G120 devices it makes one entry with a fixed
 * parameter list. For other devices it reads 14 codes and 14 object numbers, and turns each
 * recognized code into an entry with its own parameter list, type string and configured name.
 * Unreachable devices are then pruned from the entries, the per-device counts and the
 * configuration rows together, so index i means the same device in all three. On that aligned
 * order it prepares the two trace descriptors and reads the SNnumber strings, the operating time
 * and the 505 and 2000-series values. It shares CUnumber, dataon, VectorInfo and the Auxnumber
 * arrays with the rest of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static InverterEdgeV32netcore.MethodLibrary;
using MySqlConnector;
using Sharp7;
using System.Data;
using NPOI.OpenXmlFormats.Dml.Chart;
using NPOI.HSSF.Util;
using System.Text.Json;

namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// Returns a jagged array with one row per reachable device and one element per
            /// discovered object. Later loops use CUnumber as the row count, so the returned array
            /// and CUnumber must stay in step. Every S7 read goes through
            /// MethodLibrary.ReadInverterParameterwithIndexbyS7, which returns the values as
            /// strings in the order requested.
            /// </summary>
            public static ThreadParameterStruct[][] Intialization()
            {
                int AxisNo = 0;
                #region SQL
                // Each row is one device. Columns are used by position: 0 device name, 1 type, 2
                // IP address, 3 to 5 and up object names, 12 and 13 trace signal names, 14 speed,
                // 16 trace flag and 17 collection flag.
                var a = MySQL.ReadDataFromSQL(Program.SQLname, Program.SQLInverterConfigKey);
                // DataTable.Clone copies only the schema, so realdata starts empty. ImportRow then
                // adds only the rows whose column 1 is not exactly "Simotion", keeping the source
                // order.
                DataTable realdata = a.Clone();
                for(int i = 0; i < a.Rows.Count; i++)
                {
                    if (a.Rows[i][1].ToString() != "Simotion")
                    {
                        realdata.ImportRow(a.Rows[i]);
                    }
                }
                // Starts as the number of kept rows and is capped at MaxCUnumber. It drops by one
                // for each failed connection below. For example, 5 kept rows with a cap of 4 give
                // 4, and one offline device leaves 3.
                CUnumber = realdata.Rows.Count;
                if (CUnumber > MaxCUnumber)
                {
                    CUnumber = MaxCUnumber;
                }
                #endregion

                #region S7Connection
                // Each row gets one slot for a G120 device and Numofparameter (14) slots for any
                // other device, one per index read from the first P107 group.
                var cu = new ThreadParameterStruct[CUnumber][];
                int Aux = 0, Numofparameter = 14;
                // P107 is indexed with two columns (number, data type), so Length / 2 is its row
                // count. Each row becomes a group of 14 indexed reads.
                var CUParamtersgroup = new ParameterStruct[P107.Length / 2][];
                // Only slots 0 and 1 are filled, by the two group reads below.
                var readresult = new ReadWriteResult[Numofparameter];

                var insertdata = new SQLData[CUnumber];
                var S7 = new S7Struct[CUnumber];
                // Scratch storage indexed by object position j. A new array is assigned to slot j
                // each time, so rows already stored in cu keep their own lists when a later device
                // reuses the same slot.
                var parameters = new MethodLibrary.ParameterStruct[100][];
                var ThreadParameter = new ThreadParameterStruct[CUnumber][];

                // VectorNo keeps the starting count because CUnumber shrinks inside the loop, and
                // the loop must still visit every kept row.
                var VectorNo = CUnumber;

                // Collects the realdata indexes of devices whose connection failed. The list is
                // attached to the first element of the result after pruning.
                var OfflineNO = new ArrayList();

                if (CUnumber != 0)
                {

                    // For device i this will hold how many recognized codes come before the first
                    // "0" code. It stays 0 for G120 devices, for offline devices and when no "0"
                    // is read.
                    int[] Auxnumberinvalid = new int[CUnumber];

                    // The collection flag is taken from the first row only and applies to every
                    // device. Only the exact string "false" turns it off. In that case nothing
                    // connects and every row of cu stays null.
                    if (realdata.Rows[0][17].ToString() == "false")
                    {
                        dataon = false;
                        MethodLibrary.WriteLog(MySQL.Logpath, "配置页面中，系统状态设置中未激活数据采集");
                    }
                    else
                    {
                        dataon = true;

                        #region initiation 
                        try
                        {
                            for (int i = 0; i < VectorNo; i++)
                            {
                                // Only "G120" or "g120" in column 1 selects the single-entry path.
                                // Any other value goes through the indexed discovery below.
                                string VectorType = realdata.Rows[i][1].ToString();
                                int Auxnumber = 0;
                                // One SQLData per device. Every entry of that device is given the
                                // same instance, with the real-data sheet name set here.
                                insertdata[i] = new SQLData();
                                S7[i].client = new S7Client();
                                insertdata[i].SheetName = SQLRealDataSheetName;
                                // The trimmed address is kept in the shared VectorInfo table at
                                // column 2, and HostIP of each entry is read back from there.
                                Inverter.VectorInfo[i, 2] = realdata.Rows[i][2].ToString().Trim();
                                MethodLibrary.WriteLog(MySQL.Logpath, "设备IP地址 ： " + realdata.Rows[i][2].ToString());
                                // Sharp7 connects with rack 0 and slot 0. Its return code is not
                                // checked; the branch below relies on Connected instead.
                                S7[i].client.ConnectTo(Inverter.VectorInfo[i, 2], 0, 0);
                                // Only connected devices get an S7MultiVar here. The pruning
                                // filter further down keeps exactly the rows where one is present.
                                S7[i].s7multivar = new S7MultiVar(S7[i].client);
                                MethodLibrary.WriteLog(Program.LogPath, "连接状态=" + S7[i].client.Connected.ToString());
                                // Collects, in ascending order, the indexes j whose code was
                                // recognized. These indexes later pick entries out of the 14-slot
                                // row.
                                var invaidNO = new ArrayList();
                                if (S7[i].client.Connected)
                                {
                                    #region map
                                    if (VectorType == "G120"|| VectorType == "g120")
                                    {
                                        cu[i] = new ThreadParameterStruct[1];
                                        // Every entry of a device is given S7[i], so all of them
                                        // talk through the same S7Client.
                                        cu[i][0].Client = S7[i];
                                        cu[i][0].insertdata = insertdata[i];
                                        cu[i][0].VectorName = realdata.Rows[i][5].ToString().Trim();
                                        cu[i][0].VectorType = "G120";
                                        cu[i][0].DeviceName = realdata.Rows[i][0].ToString().Trim();
                                        cu[i][0].HostIP = Inverter.VectorInfo[i, 2].ToString();
                                        // G120Paramters has three columns (number, data type,
                                        // index), so Length / 3 is its row count: 30 elements give
                                        // 10 parameters. InverterNo is fixed at 1.
                                        parameters[0] = new ParameterStruct[G120Paramters.Length / 3];
                                        for(int j = 0; j < G120Paramters.Length / 3; j++)
                                        {
                                            parameters[0][j].InverterNo = 1;
                                            parameters[0][j].ParameterDataType = G120Paramters[j,1];
                                            parameters[0][j].ParameterNo = G120Paramters[j,0];
                                            parameters[0][j].ParameterIndex = Convert.ToInt32(G120Paramters[j, 2]);
                                        }
                                        cu[i][0].parameters = parameters[0];
                                        cu[i][0].NoAxis = true;
                                    }
                                    else
                                    {
                                        // For each P107 row this builds reads of indexes 0 to 13,
                                        // all addressed to object 1.
                                        for (int j = 0; j < P107.Length / 2; j++)
                                        {
                                            CUParamtersgroup[j] = new ParameterStruct[Numofparameter];
                                            for (int k = 0; k < Numofparameter; k++)
                                            {
                                                CUParamtersgroup[j][k].InverterNo = 1;
                                                CUParamtersgroup[j][k].ParameterNo = P107[j, 0];
                                                CUParamtersgroup[j][k].ParameterDataType = P107[j, 1];
                                                CUParamtersgroup[j][k].ParameterIndex = k;
                                            }
                                        }
                                        // Only groups 0 and 1 are read. readresult[0] gives the 14
                                        // codes compared below, and readresult[1] gives the 14
                                        // values used as InverterNo for each object. P107
                                        // therefore needs at least two rows.
                                        for (int m = 0; m < 2; m++)
                                        {
                                            readresult[m] = new ReadWriteResult();
                                            readresult[m] = MethodLibrary.ReadInverterParameterwithIndexbyS7(S7[i], CUParamtersgroup[m]);
                                        }
                                        // Reads indexes 0 to 6 of parameter 964 from object 1.
                                        // Only element 1 of the result is used, to choose between
                                        // the G150 and G130 type names.
                                        var S120MMParamtersgroup = new ParameterStruct[7];
                                        for (int m = 0; m < 7; m++)
                                        {
                                            S120MMParamtersgroup[m].ParameterNo = "964";
                                            S120MMParamtersgroup[m].ParameterDataType = "u16";
                                            S120MMParamtersgroup[m].ParameterIndex = m;
                                            S120MMParamtersgroup[m].InverterNo = 1;
                                        }
                                        var readresult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(S7[i], S120MMParamtersgroup);

                                        // The code sets tested by the blocks below do not overlap,
                                        // so each index enters at most one block. Each block
                                        // builds that object's parameter list addressed to the
                                        // object number read at the same index.
                                        for (int j = 0; j < Numofparameter; j++)
                                        {
                                            if (readresult[0].Readresult[j] == "1")
                                            {
                                                // CUParamters has three columns, so Length / 3
                                                // entries are made. Each entry is addressed to the
                                                // object number readresult[1] gives for index j.
                                                parameters[j] = new ParameterStruct[CUParamters.Length / 3];
                                                for (int k = 0; k < CUParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = CUParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = CUParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(CUParamters[k, 2]);
                                                }
                                                // Codes "1", "102" and "2" each create the device's
                                                // row afresh with 14 slots. The blocks for the other
                                                // codes write into cu[i][j] without creating the
                                                // row, so they rely on one of these three codes
                                                // having created it earlier in the same scan.
                                                cu[i] = new ThreadParameterStruct[Numofparameter];
                                                cu[i][j].OfflineNO = new ArrayList();
                                                cu[i][j].invaidNO = new ArrayList();
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                // Names of objects from codes "1", "102" and "2" all
                                                // come from column 3 of the device's row.
                                                cu[i][j].VectorName = realdata.Rows[i][3].ToString().Trim();
                                                cu[i][j].VectorType = "S120CU";
                                                invaidNO.Add(j);
                                            }

                                            // Code "102" takes the same CU parameter list. Its
                                            // type string is decided by the other codes this
                                            // device reports.
                                            if (readresult[0].Readresult[j] == "102")
                                            {
                                                parameters[j] = new ParameterStruct[CUParamters.Length / 3];
                                                for (int k = 0; k < CUParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = CUParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = CUParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(CUParamters[k, 2]);
                                                }
                                                cu[i] = new ThreadParameterStruct[Numofparameter];
                                                cu[i][j].invaidNO = new ArrayList();
                                                cu[i][j].OfflineNO = new ArrayList();
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][3].ToString().Trim();
                                                // This scans all 14 codes, not only index j, and
                                                // each hit overwrites the type, so the last of "16",
                                                // "13" or "18" wins. For example, "13" at index 3
                                                // and "16" at index 5 give SL150CU. With none of
                                                // them present, VectorType is left unset.
                                                for (int k = 0; k < Numofparameter; k++)
                                                {
                                                    switch (readresult[0].Readresult[k])
                                                    {
                                                        case "16":
                                                            cu[i][j].VectorType = "SL150CU";
                                                            break;
                                                        case "13":
                                                            cu[i][j].VectorType = "GM150CU";
                                                            break;
                                                        case "18":
                                                            cu[i][j].VectorType = "GH150CU";
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }

                                                invaidNO.Add(j);
                                            }

                                            // Code "2" also uses the CU parameter list. Its type
                                            // is chosen from the 964 read above.
                                            if (readresult[0].Readresult[j] == "2")
                                            {
                                                parameters[j] = new ParameterStruct[CUParamters.Length / 3];
                                                for (int k = 0; k < CUParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = CUParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = CUParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(CUParamters[k, 2]);
                                                }
                                                cu[i] = new ThreadParameterStruct[Numofparameter];
                                                cu[i][j].OfflineNO = new ArrayList();
                                                cu[i][j].invaidNO = new ArrayList();
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][3].ToString().Trim();
                                                // Element 1 of the 964 read equal to "5200" or
                                                // "5201" gives G150CU. Any other value, including an
                                                // empty one from a failed read, gives G130CU.
                                                if (readresult1.Readresult[1] == "5200" || readresult1.Readresult[1] == "5201")
                                                {
                                                    cu[i][j].VectorType = "G150CU";
                                                }
                                                else
                                                {
                                                    cu[i][j].VectorType = "G130CU";
                                                }


                                                invaidNO.Add(j);
                                            }

                                            // Code "10" uses the ALM list. Types ALM, SLM, BLM and
                                            // BLM_MV all take their name from column 4, so they
                                            // share one configured name.
                                            if (readresult[0].Readresult[j] == "10")
                                            {
                                                parameters[j] = new ParameterStruct[ALMParamters.Length / 3];
                                                for (int k = 0; k < ALMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = ALMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = ALMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(ALMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][4].ToString().Trim();
                                                cu[i][j].VectorType = "ALM";

                                                invaidNO.Add(j);
                                            }

                                            if (readresult[0].Readresult[j] == "20")
                                            {
                                                parameters[j] = new ParameterStruct[SLMParamters.Length / 3];
                                                for (int k = 0; k < SLMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = SLMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = SLMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(SLMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][4].ToString().Trim();
                                                cu[i][j].VectorType = "SLM";

                                                invaidNO.Add(j);
                                            }

                                            // Codes "30" and "41" both use BLMParamters. They
                                            // differ only in the type string stored.
                                            if (readresult[0].Readresult[j] == "30")
                                            {
                                                parameters[j] = new ParameterStruct[BLMParamters.Length / 3];
                                                for (int k = 0; k < BLMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = BLMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = BLMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(BLMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][4].ToString().Trim();
                                                cu[i][j].VectorType = "BLM";

                                                invaidNO.Add(j);
                                            }

                                            if (readresult[0].Readresult[j] == "41")
                                            {
                                                parameters[j] = new ParameterStruct[BLMParamters.Length / 3];
                                                for (int k = 0; k < BLMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = BLMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = BLMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(BLMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                cu[i][j].VectorName = realdata.Rows[i][4].ToString().Trim();
                                                cu[i][j].VectorType = "BLM_MV";

                                                invaidNO.Add(j);
                                            }

                                            // Aux is raised before use, so the first MM-style
                                            // object of a device is named from column 5, the next
                                            // from column 6, and so on. All three MM-style blocks
                                            // (codes "12"/"11", "13"/"14"/"18" and "16") share
                                            // this counter. It is reset after each device.
                                            if (readresult[0].Readresult[j] == "12" || readresult[0].Readresult[j] == "11")
                                            {
                                                parameters[j] = new ParameterStruct[S120MMParamters.Length / 3];
                                                for (int k = 0; k < S120MMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = S120MMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = S120MMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(S120MMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                Aux++;
                                                cu[i][j].VectorName = realdata.Rows[i][4 + Aux].ToString().Trim();

                                                // The type comes from element 1 of the 964 read.
                                                // "5200" or "5201" give G150MM, "5210" or "5211"
                                                // give G130MM, and anything else gives S120MM.
                                                switch (readresult1.Readresult[1])
                                                {
                                                    case "5200":
                                                        cu[i][j].VectorType = "G150MM";
                                                        break;
                                                    case "5201":
                                                        cu[i][j].VectorType = "G150MM";
                                                        break;
                                                    case "5210":
                                                        cu[i][j].VectorType = "G130MM";
                                                        break;
                                                    case "5211":
                                                        cu[i][j].VectorType = "G130MM";
                                                        break;
                                                    default:
                                                        cu[i][j].VectorType = "S120MM";
                                                        break;
                                                }


                                                invaidNO.Add(j);
                                            }

                                            // Code 13 is handled only by this block, so its type
                                            // is the one set here.
                                            if (readresult[0].Readresult[j] == "13" || readresult[0].Readresult[j] == "14" || readresult[0].Readresult[j] == "18")
                                            {
                                                // Uses the same S120MMParamters list and column
                                                // naming as the block above, but the type string
                                                // follows the code itself rather than the 964 read.
                                                parameters[j] = new ParameterStruct[S120MMParamters.Length / 3];
                                                for (int k = 0; k < S120MMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = S120MMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = S120MMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(S120MMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                Aux++;
                                                cu[i][j].VectorName = realdata.Rows[i][4 + Aux].ToString().Trim();

                                                switch (readresult[0].Readresult[j])
                                                {
                                                    case "13":
                                                        cu[i][j].VectorType = "GM150MM";
                                                        break;
                                                    case "14":
                                                        cu[i][j].VectorType = "GL150MM";
                                                        break;
                                                    case "18":
                                                        cu[i][j].VectorType = "GH150MM";
                                                        break;
                                                    default:
                                                        cu[i][j].VectorType = "S120MM";
                                                        break;
                                                }

                                                invaidNO.Add(j);
                                            }

                                            // Code "16" has its own list, SL150MMParamters, and is
                                            // named through the shared Aux column offset.
                                            if (readresult[0].Readresult[j] == "16")
                                            {
                                                parameters[j] = new ParameterStruct[SL150MMParamters.Length / 3];
                                                for (int k = 0; k < SL150MMParamters.Length / 3; k++)
                                                {
                                                    parameters[j][k].InverterNo = Convert.ToInt32(readresult[1].Readresult[j]);
                                                    parameters[j][k].ParameterNo = SL150MMParamters[k, 0];
                                                    parameters[j][k].ParameterDataType = SL150MMParamters[k, 1];
                                                    parameters[j][k].ParameterIndex = Convert.ToInt32(SL150MMParamters[k, 2]);
                                                }
                                                cu[i][j].Client = S7[i];
                                                cu[i][j].insertdata = insertdata[i];
                                                cu[i][j].parameters = parameters[j];
                                                AxisNo++;
                                                Aux++;
                                                cu[i][j].VectorName = realdata.Rows[i][4 + Aux].ToString().Trim();
                                                cu[i][j].VectorType = "SL150MM";

                                                invaidNO.Add(j);
                                            }

                                            // Counts codes that no block handles. "0" is in the
                                            // excluded set, so the terminating code is never
                                            // counted here.
                                            if (readresult[0].Readresult[j] != "1" && readresult[0].Readresult[j] != "2" && readresult[0].Readresult[j] != "10" && readresult[0].Readresult[j] != "20" && readresult[0].Readresult[j] != "30" && readresult[0].Readresult[j] != "12" && readresult[0].Readresult[j] != "11" && readresult[0].Readresult[j] != "0" && readresult[0].Readresult[j] != "13" && readresult[0].Readresult[j] != "41" && readresult[0].Readresult[j] != "102" && readresult[0].Readresult[j] != "16" && readresult[0].Readresult[j] != "14" && readresult[0].Readresult[j] != "18")
                                            {
                                                Auxnumber++;
                                            }

                                            // The first "0" ends the scan for this device, and the
                                            // count of recognized objects is stored. For example,
                                            // codes "1","10","99","12","0" reach j = 4 with
                                            // Auxnumber = 1, giving 3. This matches invaidNO =
                                            // [0,1,3]. The index holding "0" gets no HostIP or
                                            // DeviceName.
                                            if (readresult[0].Readresult[j] == "0")
                                            {
                                                Auxnumberinvalid[i] = j - Auxnumber;
                                                break;
                                            }

                                            // Runs for every index before the terminating "0",
                                            // unrecognized ones included, so each slot the
                                            // selection step can pick carries the address and
                                            // device name.
                                            cu[i][j].HostIP = Inverter.VectorInfo[i, 2].ToString();
                                            cu[i][j].DeviceName = realdata.Rows[i][0].ToString().Trim();
                                        }
                                        // The list of recognized indexes is kept on slot 0, where
                                        // the selection step reads it, so slot 0 must exist in the
                                        // row.
                                        cu[i][0].invaidNO = invaidNO;
                                        // Resets the name offset so the next device's MM-style
                                        // objects start again at column 5.
                                        Aux = 0;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // An offline device gets one default element. Its
                                    // Client.client stays null, which the pruning step uses to
                                    // find it. CUnumber is lowered so it counts only devices still
                                    // in play.
                                    cu[i] = new ThreadParameterStruct[1];
                                    cu[i][0] = new ThreadParameterStruct();
                                    OfflineNO.Add(i);
                                    CUnumber--;
                                    MethodLibrary.WriteLog(Program.LogPath, "S7建立连接失败");
                                }
                            }

                            #region S7Disconnect
                            // Removes offline devices from the per-device counts and from
                            // realdata, so that index i means the same device in cu,
                            // Auxnumberinvalid and the configuration rows.
                            var removedindex = new ArrayList();
                            var VectorList = new List<int>(Auxnumberinvalid);
                            for (int i = 0; i < cu.Length; i++)
                            {
                                // A row is marked when its first element holds no S7 client.
                                if (cu[i][0].Client.client == null)
                                {
                                    removedindex.Add(i);
                                }
                            }
                            if (removedindex.Count > 0)
                            {
                                // Each removal shifts later rows down by one, so max subtracts the
                                // removals already done. Marked indexes [1,3] give RemoveAt(1) and
                                // then RemoveAt(2). This needs the ascending order the marking
                                // loop produces.
                                int max = 0;
                                for (int j = 0; j < removedindex.Count; j++)
                                {
                                    VectorList.RemoveAt(Convert.ToInt16(removedindex[j]) - max);
                                    max++;
                                }
                                Auxnumberinvalid = VectorList.ToArray();
                                max = 0;
                                for (int j = 0; j < removedindex.Count; j++)
                                {
                                    realdata.Rows.RemoveAt(Convert.ToInt16(removedindex[j]) - max);
                                    max++;
                                }
                            }
                            // The LINQ filter keeps, in order, only rows where some element
                            // carries an S7MultiVar, and drops the rows left for offline devices.
                            cu = cu.Where(data => data.Any(item => item.Client.s7multivar != null)).ToArray();
                            #endregion

                            #region Offlinedevice
                            if (cu.Count() != 0)
                            {
                                // The offline indexes refer to positions in the configuration
                                // before pruning. They travel on the first element of the first
                                // row.
                                cu[0][0].OfflineNO = OfflineNO;


                                // Sized by CUnumber, which after the decrements equals the number
                                // of connected devices kept in cu.
                                ThreadParameter = new ThreadParameterStruct[CUnumber][];
                                for (int i = 0; i < CUnumber; i++)
                                {
                                    // A G120 row is taken over as it is; the one-slot array
                                    // allocated first is replaced by the row itself.
                                    if (cu[i][0].VectorType == "G120" || cu[i][0].VectorType == "g120")
                                    {
                                        ThreadParameter[i] = new ThreadParameterStruct[1];
                                        ThreadParameter[i] = cu[i];
                                        ThreadParameter[i][0].DeviceName = cu[i][0].DeviceName;
                                    }
                                    else
                                    {

                                        // A non-G120 result row has exactly Auxnumberinvalid[i]
                                        // elements, copied from cu[i] at the indexes in invaidNO.
                                        // With invaidNO [0,1,3] and a count of 3, slots 0, 1 and 3
                                        // are copied, leaving out the unrecognized slot 2.
                                        ThreadParameter[i] = new ThreadParameterStruct[Auxnumberinvalid[i]];
                                        for (int j = 0; j < Auxnumberinvalid[i]; j++)
                                        {
                                            ThreadParameter[i][j] = cu[i][Convert.ToInt16(cu[i][0].invaidNO[j])];
                                            // DeviceName is taken from slot j of the source row,
                                            // not from the slot the element was copied from.
                                            ThreadParameter[i][j].DeviceName = cu[i][j].DeviceName;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        catch (Exception e)
                        {
                            // A failure above drops the scan: every row is left null and no
                            // controller is counted, so the steps below skip them and the caller
                            // reads the configuration again.
                            MethodLibrary.WriteLog(Program.LogPath, e.ToString() + e.StackTrace + "初始化");
                            ThreadParameter = new ThreadParameterStruct[VectorNo][];
                            CUnumber = 0;
                        }
                        #endregion

                        // From here on cu is the compact result. Only its first CUnumber rows are
                        // walked.
                        cu = ThreadParameter;

                        #region Set object trace or not 设置读取trace
                        // Trace setup has its own try, so a failure here is logged and the serial
                        // and license reads below still run.
                        try
                        {
                            // trace active and not
                            for (int i = 0; i < CUnumber; i++)
                            {
                                for (int j = 0; j < cu[i].Count(); j++)
                                {
                                    // Column 16 decides tracing for every element of the device.
                                    // Only the exact string "false" disables it; any other value,
                                    // including an empty one, enables it.
                                    if (realdata.Rows[i][16].ToString() == "false")
                                    {
                                        cu[i][j].traceon = false;
                                    }
                                    else
                                    {
                                        cu[i][j].traceon = true;
                                    }
                                }
                            }

                            // One pair of descriptors per device. They collect the traceable
                            // objects and are attached to the device's first element afterwards.
                            var trace1 = new TraceStruct[CUnumber];
                            var trace2 = new TraceStruct[CUnumber];
                            var S120MMParamtersgroup = new ParameterStruct[1];
                            var S120MMParamtersgroup1 = new ParameterStruct[1];
                            var readresult1 = new ReadWriteResult();
                            for (int i = 0; i < CUnumber; i++)
                            {
                                // Auxnumber and Auxnumber2 here are class-level int arrays, not
                                // the per-device counter used during discovery. They are recreated
                                // on each pass and later receive the chosen trace index for each
                                // device.
                                Auxnumber = new int[CUnumber];
                                Auxnumber2 = new int[CUnumber];
                                for (int j = 0; j < cu[i].Count(); j++)
                                {
                                    // Every element gets empty trace objects with their lists
                                    // created, so later code can read the lists without null
                                    // checks. Slot 0's objects are replaced at the end of the
                                    // pass.
                                    cu[i][j].trace1 = new TraceStruct();
                                    cu[i][j].trace1.TraceInverterNo = new ArrayList();
                                    cu[i][j].trace1.VectorName = new ArrayList();
                                    cu[i][j].trace1.VectorType = new ArrayList();
                                    cu[i][j].trace2 = new TraceStruct();
                                    cu[i][j].trace2.TraceInverterNo = new ArrayList();
                                    cu[i][j].trace2.VectorName = new ArrayList();
                                    cu[i][j].trace2.VectorType = new ArrayList();
                                }
                                trace1[i].VectorType = new ArrayList();
                                trace1[i].VectorName = new ArrayList();
                                trace1[i].TraceInverterNo = new ArrayList();
                                trace2[i].VectorType = new ArrayList();
                                trace2[i].VectorName = new ArrayList();
                                trace2[i].TraceInverterNo = new ArrayList();
                                if (cu[i].Count() != 0)
                                {
                                    for (int j = 0; j < cu[i].Count(); j++)
                                    {
                                        // Only these five types join the trace lists. trace1 and
                                        // trace2 receive the same additions in the same order, so
                                        // their lists have equal length and matching positions.
                                        if (cu[i][j].VectorType == "S120MM" || cu[i][j].VectorType == "SLM" || cu[i][j].VectorType == "ALM" || cu[i][j].VectorType == "G130MM" || cu[i][j].VectorType == "G150MM")
                                        {
                                            trace1[i].VectorType.Add(cu[i][j].VectorType);
                                            trace1[i].DeviceName = cu[i][0].DeviceName;
                                            trace1[i].TraceS7Client = cu[i][0].Client;
                                            trace1[i].TraceInverterNo.Add(cu[i][j].parameters[0].InverterNo);
                                            trace1[i].VectorName.Add(cu[i][j].VectorName);
                                            trace2[i].VectorType.Add(cu[i][j].VectorType);
                                            trace2[i].DeviceName = cu[i][0].DeviceName;
                                            trace2[i].TraceS7Client = cu[i][0].Client;
                                            trace2[i].TraceInverterNo.Add(cu[i][j].parameters[0].InverterNo);
                                            trace2[i].VectorName.Add(cu[i][j].VectorName);

                                            // 获取电压
                                            S120MMParamtersgroup1[0].InverterNo = cu[i][j].parameters[5].InverterNo;
                                            // Copies number, data type and object of the sixth
                                            // parameter (index 5) of the element's list and reads
                                            // it into DCVoltage as a string. Lists for these five
                                            // types therefore need at least six entries.
                                            S120MMParamtersgroup1[0].ParameterNo = cu[i][j].parameters[5].ParameterNo;
                                            S120MMParamtersgroup1[0].ParameterDataType = cu[i][j].parameters[5].ParameterDataType;
                                            readresult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[i][j].Client, S120MMParamtersgroup1);
                                            cu[i][j].DCVoltage = readresult1.Readresult[0];
                                        }
                                        // For every element, whatever its type, the first
                                        // parameter of its list is read once and kept in r2 as a
                                        // string.
                                        S120MMParamtersgroup[0].InverterNo = cu[i][j].parameters[0].InverterNo;
                                        S120MMParamtersgroup[0].ParameterNo = cu[i][j].parameters[0].ParameterNo;
                                        S120MMParamtersgroup[0].ParameterDataType = cu[i][j].parameters[0].ParameterDataType;
                                        cu[i][j].r2 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[i][j].Client, S120MMParamtersgroup).Readresult[0];
                                    }
                                }

                                // After this, the device's traceable object list lives only on its
                                // first element.
                                cu[i][0].trace1 = trace1[i];
                                cu[i][0].trace2 = trace2[i];
                                // Logs how many traceable objects the device has.
                                MethodLibrary.WriteLog(Program.LogPath, cu[i][0].trace1.VectorName.Count.ToString());
                            }

                            // Set metering signals and speed
                            if (realdata.Rows.Count > 0)
                            {
                                // Walks realdata rows and indexes cu[j] in parallel. This depends
                                // on the pruning above having left both with the same length and
                                // order.
                                var signalname1 = new string[realdata.Rows.Count];
                                var signalname2 = new string[realdata.Rows.Count];
                                var speed = new string[realdata.Rows.Count];
                                for (int j = 0; j < realdata.Rows.Count; j++)
                                {
                                    signalname1[j] = realdata.Rows[j][12].ToString();
                                    signalname2[j] = realdata.Rows[j][13].ToString();
                                    // Column 14 is kept as the speed string handed to
                                    // Trace2Active.
                                    cu[j][0].trace2.speed = realdata.Rows[j][14].ToString();
                                    // TraceByCustomer becomes the index of the first object whose
                                    // name equals column 12, otherwise 0. Names ["A","B","C"] with
                                    // "B" configured give 1, and "Z" gives 0. With an empty list
                                    // the loop does not run and both values keep what they had.
                                    for (int k = 0; k < cu[j][0].trace1.VectorName.Count; k++)
                                    {
                                        if (cu[j][0].trace1.VectorName[k].ToString() == signalname1[j])
                                        {
                                            cu[j][0].trace1.TraceByCustomer = k;
                                            Auxnumber[j] = k;
                                            break;
                                        }
                                        else
                                        {
                                            cu[j][0].trace1.TraceByCustomer = 0;
                                            Auxnumber[j] = 0;
                                        }
                                    }
                                    // Does the same for trace 2 against column 13. Bounding by
                                    // trace1's count works because both lists are filled in step.
                                    for (int k = 0; k < cu[j][0].trace1.VectorName.Count; k++)
                                    {
                                        if (cu[j][0].trace2.VectorName[k].ToString() == signalname2[j])
                                        {
                                            cu[j][0].trace2.TraceByCustomer = k;
                                            Auxnumber2[j] = k;
                                            break;
                                        }
                                        else
                                        {
                                            cu[j][0].trace2.TraceByCustomer = 0;
                                            Auxnumber2[j] = 0;
                                        }
                                    }
                                    // Trace 2 is started only when the chosen object is S120MM,
                                    // G130MM or G150MM and tracing is on. Choosing an ALM or SLM
                                    // object starts no second trace.
                                    if (cu[j][0].trace2.VectorType.Count != 0)
                                    {
                                        if (cu[j][0].trace2.VectorType[cu[j][0].trace2.TraceByCustomer].ToString() == "S120MM" || cu[j][0].trace2.VectorType[cu[j][0].trace2.TraceByCustomer].ToString() == "G130MM" || cu[j][0].trace2.VectorType[cu[j][0].trace2.TraceByCustomer].ToString() == "G150MM")
                                        {
                                            if (cu[j][0].traceon)
                                            {
                                                Trace2Active(cu[j][0].trace2.TraceS7Client, Convert.ToInt16(cu[j][0].trace2.TraceInverterNo[cu[j][0].trace2.TraceByCustomer]), cu[j][0].trace2.VectorType[cu[j][0].trace2.TraceByCustomer].ToString(), cu[j][0].trace2.speed);
                                            }

                                        }
                                    }
                                    // Trace1Active is called at most once per device. The first
                                    // traceable element whose DCVoltage parses above 500 while
                                    // tracing is on triggers it, but the trace always uses the
                                    // object chosen from column 12. A DCVoltage that does not
                                    // parse as a number throws, and that ends the whole trace
                                    // section through its catch.
                                    for (int k = 0; k < cu[j].Count(); k++)
                                    {
                                        if (cu[j][k].VectorType == "S120MM" || cu[j][k].VectorType == "SLM" || cu[j][k].VectorType == "ALM" || cu[j][k].VectorType == "G130MM" || cu[j][k].VectorType == "G150MM")
                                        {
                                            if (cu[j][0].traceon && Convert.ToSingle(cu[j][k].DCVoltage) > 500)
                                            {
                                                Trace1Active(cu[j][0].trace1.TraceS7Client, Convert.ToInt16(cu[j][0].trace1.TraceInverterNo[cu[j][0].trace1.TraceByCustomer]), cu[j][0].trace1.VectorType[cu[j][0].trace1.TraceByCustomer].ToString(), cu[j][0].trace1.VectorName[cu[j][0].trace1.TraceByCustomer].ToString());
                                                break;
                                            }
                                        }
                                    }


                                }
                            }
                            else
                            {
                                MethodLibrary.WriteLog(Program.LogPath, "检查trace配置情况，没有trace对象");
                            }
                        }
                        catch (Exception e)
                        {
                            MethodLibrary.WriteLog(Program.LogPath, e.ToString() + e.StackTrace + "初始化设置trace");
                        }
                        #endregion

                        #region SetSQLdevicedata 设置SQL数据
                        // The 7758 and 7843 reads each have their own try, so a failure in one
                        // does not skip the other.
                        try
                        {
                            #region SN 7758
                            // 获取SN编号110
                            try
                            {
                                // Slots 0 to 3 read 7758 at indexes 16 to 19 (the loop writes
                                // index i to slot i - 16), and slot 4 reads 2114 at index 1.
                                int packagelength = 16;
                                var ParametergroupD = new ParameterStruct[5];
                                var readresult1 = new ReadWriteResult();
                                ParametergroupD[4].ParameterDataType = "u32";
                                ParametergroupD[4].ParameterIndex = 1;
                                ParametergroupD[4].InverterNo = 1;
                                ParametergroupD[4].ParameterNo = "2114";
                                for (int i = packagelength; i < 20; i++)
                                {
                                    ParametergroupD[i - packagelength].ParameterDataType = "u16";
                                    ParametergroupD[i - packagelength].ParameterIndex = i;
                                    ParametergroupD[i - packagelength].ParameterNo = "7758";
                                    ParametergroupD[i - packagelength].InverterNo = 1;
                                }
                                var ParametergroupD1 = new ParameterStruct[packagelength];
                                var readresult2 = new ReadWriteResult();
                                // The first request covers 7758 indexes 0 to 15.
                                for (int i = 0; i < packagelength; i++)
                                {
                                    ParametergroupD1[i].ParameterDataType = "u16";
                                    ParametergroupD1[i].ParameterIndex = i;
                                    ParametergroupD1[i].ParameterNo = "7758";
                                    ParametergroupD1[i].InverterNo = 1;
                                }
                                for (int k = 0; k < CUnumber; k++)
                                {
                                    var result1 = "";
                                    var result2 = "";
                                    var result3 = new string[20];
                                    // The success of the 16-value read decides the path. On
                                    // failure only 2114 is read, taken from position 0, and
                                    // SNnumber is left empty.
                                    readresult2 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][0].Client, ParametergroupD1);
                                    if (!readresult2.success)
                                    {
                                        var ParametergroupTime = new ParameterStruct[1];
                                        ParametergroupTime[0].ParameterDataType = "u32";
                                        ParametergroupTime[0].ParameterIndex = 1;
                                        ParametergroupTime[0].InverterNo = 1;
                                        ParametergroupTime[0].ParameterNo = "2114";
                                        readresult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][0].Client, ParametergroupTime);
                                        cu[k][0].CUOperateTime = readresult1.Readresult[0];
                                        cu[k][0].SNnumber = "";
                                    }
                                    else
                                    {
                                        // On success the second group is read. Its 2114 value sits
                                        // at position 4 because slots 0 to 3 hold the remaining
                                        // 7758 values.
                                        readresult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][0].Client, ParametergroupD);
                                        for (int i = 0; i < packagelength; i++)
                                        {
                                            result3[i] = readresult2.Readresult[i];
                                        }
                                        for (int i = 0; i < 20 - packagelength; i++)
                                        {
                                            result3[i + packagelength] = readresult1.Readresult[i];
                                        }
                                        // Each of the 20 values is parsed as Int16 and cast to one
                                        // char, so "65","66","0" build "AB\0", and the NUL is
                                        // removed next. A non-numeric or out-of-range value throws
                                        // into the catch and leaves the remaining devices unread.
                                        for (int i = 0; i < 20; i++)
                                        {
                                            result1 = result1 + ((char)Convert.ToInt16(result3[i])).ToString();
                                        }
                                        result2 = result1.Replace("\0", "");
                                        cu[k][0].SNnumber = result2;
                                        cu[k][0].CUOperateTime = readresult1.Readresult[4];
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                MethodLibrary.WriteLog(Program.LogPath, e.ToString() + "初始化设置7758");
                            }
                            #endregion

                            #region 3941/7843
                            try
                            {
                                // Same assembly for 7843: 16 values, then indexes 16 to 19 in a
                                // second request, giving 20 characters.
                                var ParametergroupC = new ParameterStruct[16];
                                var readresult1 = new ReadWriteResult();

                                var ParametergroupD = new ParameterStruct[4];
                                var readresult2 = new ReadWriteResult();

                                var result1 = "";
                                var result2 = "";
                                var result3 = new string[20];
                                for (int i = 0; i < 16; i++)
                                {
                                    ParametergroupC[i].InverterNo = 1;
                                    ParametergroupC[i].ParameterNo = "7843";
                                    ParametergroupC[i].ParameterDataType = "u16";
                                    ParametergroupC[i].ParameterIndex = i;
                                }
                                for (int i = 0; i < 4; i++)
                                {
                                    ParametergroupD[i].InverterNo = 1;
                                    ParametergroupD[i].ParameterNo = "7843";
                                    ParametergroupD[i].ParameterDataType = "u16";
                                    ParametergroupD[i].ParameterIndex = 16 + i;
                                }
                                for (int k = 0; k < CUnumber; k++)
                                {
                                    // result1 is reset for each device. result3 is reused, but all
                                    // 20 positions are overwritten before use.
                                    result1 = "";
                                    readresult1 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][0].Client, ParametergroupC);
                                    for (int i = 0; i < 16; i++)
                                    {
                                        result3[i] = readresult1.Readresult[i];
                                    }
                                    readresult2 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][0].Client, ParametergroupD);
                                    for (int i = 0; i < 4; i++)
                                    {
                                        result3[i + 16] = readresult2.Readresult[i];
                                    }
                                    for (int i = 0; i < 20; i++)
                                    {
                                        result1 = result1 + ((char)Convert.ToInt16(result3[i])).ToString();
                                    }
                                    result2 = result1.Replace("\0", "");
                                    cu[k][0].r7843SNnumber = result2;

                                }
                            }
                            catch (Exception e)
                            {
                                MethodLibrary.WriteLog(Program.LogPath, e.ToString() + "初始化设置7843");
                            }
                            #endregion
                        }

                        catch (Exception e)
                        {
                            MethodLibrary.WriteLog(Program.LogPath, e.ToString() + "初始化设置license");
                        }
                        #endregion

                        #region license 505 and 2000

                        // Runs outside any try, so a failed read or conversion here leaves the
                        // method by exception. Every element whose type has no "CU" in it is read,
                        // which includes G120, LM types and MM types.
                        for (int k = 0; k < CUnumber; k++)
                        {
                            for (int i = 0; i < cu[k].Count(); i++)
                            {
                                if (!cu[k][i].VectorType.Contains("CU"))
                                {
                                    var CUP505 = new ParameterStruct[1];
                                    CUP505[0].ParameterDataType = "i16";
                                    CUP505[0].ParameterIndex = 0;
                                    CUP505[0].ParameterNo = "505";
                                    // The 505 read goes to the element's own object number, taken
                                    // from its first parameter.
                                    CUP505[0].InverterNo = cu[k][i].parameters[0].InverterNo;
                                    var R505 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][i].Client, CUP505);
                                    cu[k][i].P505 = R505.Readresult[0];

                                    // Types containing "LM" (ALM, SLM, BLM, BLM_MV) take the
                                    // six-value path. Every other type reads 2000 through 2006.
                                    if (!cu[k][i].VectorType.Contains("LM"))
                                    {
                                        var r2000Paramtersgroup = new ParameterStruct[7];
                                        for (int j = 0; j < 7; j++)
                                        {
                                            r2000Paramtersgroup[j].ParameterDataType = "float";
                                            r2000Paramtersgroup[j].ParameterNo = (2000 + j).ToString();
                                            r2000Paramtersgroup[j].ParameterIndex = 0;
                                            r2000Paramtersgroup[j].InverterNo = cu[k][i].parameters[0].InverterNo;
                                        }

                                        var r2000 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][i].Client, r2000Paramtersgroup);
                                        cu[k][i].P2000 = r2000.Readresult;
                                    }
                                    else
                                    {
                                        var r2000Paramtersgroup = new ParameterStruct[6];
                                        // The first three reads are 2000 to 2002, and later ones
                                        // add one more, so j = 3 reads 2004. The result is 2000,
                                        // 2001, 2002, 2004, 2005 and 2006, with 2003 left out.
                                        for (int j = 0; j < 6; j++)
                                        {
                                            if (j < 3)
                                            {
                                                r2000Paramtersgroup[j].ParameterDataType = "float";
                                                r2000Paramtersgroup[j].ParameterNo = (2000 + j).ToString();
                                                r2000Paramtersgroup[j].ParameterIndex = 0;
                                                r2000Paramtersgroup[j].InverterNo = cu[k][i].parameters[0].InverterNo;
                                            }
                                            else
                                            {
                                                r2000Paramtersgroup[j].ParameterDataType = "float";
                                                r2000Paramtersgroup[j].ParameterNo = (2000 + j + 1).ToString();
                                                r2000Paramtersgroup[j].ParameterIndex = 0;
                                                r2000Paramtersgroup[j].InverterNo = cu[k][i].parameters[0].InverterNo;
                                            }
                                        }

                                        var r2000 = MethodLibrary.ReadInverterParameterwithIndexbyS7(cu[k][i].Client, r2000Paramtersgroup);
                                        // P2000 holds the whole result array: six or seven strings
                                        // in request order.
                                        cu[k][i].P2000 = r2000.Readresult;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }

                #endregion 

                #region no exsit
                else
                {
                    cu[0][0].NoAxis = true;
                    MethodLibrary.WriteLog(MySQL.Logpath, "非simoition没有对象");
                }
                #endregion

                // Logs again whenever no device is left, whether all were offline or discovery
                // failed.
                if (CUnumber == 0)
                {
                    MethodLibrary.WriteLog(MySQL.Logpath, "非simoition没有对象");
                }

                // With collection on, this is the compact result. With collection off, it is the
                // array of CUnumber rows that are all null.
                return cu;
            }
        }
    }
}
