/*
 * Reads asset details from drives over S7 and publishes them as rows for a MySQL asset table.
 * AessettoMySQL is the driver. It loads the drive configuration and the current asset table, and
 * drops configuration rows for offline devices. It deletes asset rows whose device or inverter
 * name no longer appears in the configuration, using the name difference that Assetisrepeat
 * computes. It then builds one record per G120 device, or one per recognised drive object on other
 * devices. AessetType and SNnumber turn raw parameter arrays into readable strings. Each record
 * goes to EventPublish.DataToProtocols, flagged as an update when an asset row with the same
 * device and inverter name already exists.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics;


namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <summary>
            /// Runs one full asset refresh for every entry in Deviceinfo. Deviceinfo[i][0].Client
            /// is the S7 connection used for all reads and writes of device i. The whole body sits
            /// in one try block, so any exception stops the run for the remaining devices and is
            /// only logged. Records published before the failure stay published.
            /// </summary>
            public static void AessettoMySQL(ThreadParameterStruct[][] Deviceinfo)
            {

                try
                {

                    // dtdata has offline devices filtered out below, while the dtconfig copy keeps
                    // every configured row. The stale-asset check therefore still sees the names
                    // of offline devices and leaves their asset rows alone.
                    DataTable dtdata = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);
                    DataTable dtconfig = dtdata.Copy();
                    // Only Deviceinfo[0][0] carries the list of offline row indices; the other
                    // entries' lists are never consulted.
                    if (Deviceinfo[0][0].OfflineNO.Count != 0)//判断是否连接上PLC
                    {
                        // Rows are removed from the end of the list backwards, so when the indices
                        // are ascending, each removal leaves the positions of the rows still to be
                        // removed unchanged. Example: offline [1,3] on five rows removes 3 and
                        // then 1, leaving rows 0, 2 and 4. Indices outside the table are skipped.
                        for (int i = Deviceinfo[0][0].OfflineNO.Count - 1; i >= 0; i--)
                        {
                            int Offinlinename = Convert.ToInt32(Deviceinfo[0][0].OfflineNO[i]);
                            if (Offinlinename >= 0 && Offinlinename < dtdata.Rows.Count)
                            {
                                dtdata.Rows.RemoveAt(Offinlinename);
                            }
                        }
                    }

                    List<string> configinfo = new List<string>();
                    List<string> explugprotectinfo = new List<string>();
                    for (int i = 0; i < dtconfig.Rows.Count; i++)
                    {

                        // Column 0 of each configuration row is the device name compared against
                        // the asset table's device-name column.
                        configinfo.Add(dtconfig.Rows[i][0].ToString());
                        for (int j = 0; j < 8; j++)
                        {
                            // Columns 3 to 10 of every row go into one shared list, so
                            // explugprotectinfo accumulates names across all configuration rows.
                            explugprotectinfo.Add(dtconfig.Rows[i][j + 3].ToString());
                        }
                        int Nullnum = 0;
                        // The bound Count + Nullnum stays equal to the starting count, because
                        // each removal lowers Count by one and raises Nullnum by one. After a
                        // removal, j - Nullnum points at the same slot again, so runs of empties
                        // are all caught. Example: for ["A","",""," B"], j=0 keeps A, j=1 and j=2
                        // both remove slot 1, and j=3 reaches "B" in slot 1.
                        for (int j = 0; j < explugprotectinfo.Count + Nullnum; j++)
                        {
                            if (explugprotectinfo[j - Nullnum] == "" || explugprotectinfo[j - Nullnum] == null)
                            {

                                explugprotectinfo.RemoveAt(j - Nullnum);
                                Nullnum = Nullnum + 1;
                            }
                        }
                    }
                    // aa is how many indices (0 to 13) are read for each P107 parameter, and so
                    // how many drive-object slots are scanned per device.
                    int aa = 14;

                    // In the asset table, column 1 is the device name and column 2 the inverter
                    // name; the duplicate checks below compare on exactly these two columns.
                    DataTable dtasset = MySQL.ReadDataFromSQL(SQLname, SQLAsset);
                    List<string> aessetDevicename = new List<string>();
                    List<string> AessetInvertername = new List<string>();
                    if (dtasset.Rows.Count > 0)
                    {
                        for (int n = 0; n < dtasset.Rows.Count; n++)
                        {
                            aessetDevicename.Add(dtasset.Rows[n][1].ToString());
                            AessetInvertername.Add(dtasset.Rows[n][2].ToString());
                        }
                        // Only device names are de-duplicated here; Assetisrepeat returns a
                        // distinct list in either case.
                        aessetDevicename = (from c in aessetDevicename select c).Distinct().ToList();
                    }
                    var Deviceassetrepeat = new List<string>();
                    var Inverterassetrepeat = new List<string>();
                    // Stale rows are deleted before any new record is published. A name containing
                    // spaces is passed to the delete without them, because Assetisrepeat strips
                    // spaces.
                    Deviceassetrepeat = Assetisrepeat(configinfo, aessetDevicename);
                    Inverterassetrepeat = Assetisrepeat(explugprotectinfo, AessetInvertername);
                    if (Deviceassetrepeat.Count > 0)
                    {
                        for (int j = 0; j < Deviceassetrepeat.Count; j++)
                        {
                            MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "设备名称", Deviceassetrepeat[j], "功率单元类型");
                        }
                    }
                    if (Inverterassetrepeat.Count > 0)
                    {
                        for (int j = 0; j < Inverterassetrepeat.Count; j++)
                        {
                            MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "变频器名称", Inverterassetrepeat[j], "功率单元类型");
                        }
                    }
                    List<string> orifields = new List<string>();
                    // The field list is only used to size the per-record devicedata array in the
                    // non-G120 branch.
                    orifields = MySQL.GetTableFieldNameListFromMysql(SQLname, SQLAsset);
                    // One read list per P107 row. P107 has two columns, parameter number and data
                    // type, so Length / 2 is its row count.
                    MethodLibrary.ParameterStruct[][] Readparameter = new MethodLibrary.ParameterStruct[P107.Length / 2][];
                    var Resultconfigvalue = new MethodLibrary.ReadWriteResult[2];
                    // data is reused for every record. It is filled, handed to datatoprotocols,
                    // and cleared. InverterNo1 keeps the slot index of each recognised drive
                    // object and is cleared at the end of each device.
                    var data = new ArrayList();
                    var datatoprotocols = new EventPublish.DataToProtocolStruct();
                    var InverterNo1 = new ArrayList();
                    // Row i of the filtered dtdata is paired with Deviceinfo[i]. The offline
                    // removal above is what keeps configuration rows and devices aligned.
                    for (int i = 0; i < Deviceinfo.Count(); i++)
                    {
                        // Column 1 picks the path. Only "G120" or "g120" (after trimming) builds a
                        // single record for the whole device; every other value goes through the
                        // drive-object scan in the else branch.
                        string Deviceconfig = dtdata.Rows[i][1].ToString().Trim();

                        //数据库检测配置的设备类型
                        if (Deviceconfig == "G120" || Deviceconfig == "g120")
                        {
                            // Values are appended in a fixed order with no field names attached,
                            // so reordering these lines changes which value lands in which
                            // position of the published list.
                            data.Add(dtdata.Rows[i][0].ToString().Trim());//设备名称
                            data.Add(dtdata.Rows[i][5].ToString().Trim());//变频器名称
                            data.Add(string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime()));//读取时间
                            data.Add(dtdata.Rows[i][2].ToString().Trim());//机柜编号
                            data.Add(dtdata.Rows[i][3].ToString().Trim());//机柜名称
                            data.Add("-");//机柜位置
                            data.Add(Deviceinfo[i][0].VectorType);//矢量类型
                            // Seven indices of parameter 964 are read from slave 1, matching
                            // indices 0 to 6 that AessetType reads.
                            MethodLibrary.ParameterStruct[] S120ParaComponents = new MethodLibrary.ParameterStruct[7];
                            for (int j = 0; j < 7; j++)
                            {
                                S120ParaComponents[j].ParameterNo = "964";
                                S120ParaComponents[j].ParameterDataType = "u16";
                                S120ParaComponents[j].ParameterIndex = j;//读取变频器所用的
                                S120ParaComponents[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                            }
                            var Resultcomponnets = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120ParaComponents);
                            string[] AesseType = new string[4];
                            // Only the first four of AessetType's five strings are appended here.
                            // Index 4, the order number, is not used in this branch.
                            AesseType = AessetType(Resultcomponnets.Readresult);
                            for (int j = 0; j < 4; j++)
                            {
                                data.Add(AesseType[j]);//控制单元名称,软件版本,生产日期,固件版本
                            }
                            // The first two rows of asset are read, and OrderNumber's first two
                            // results are appended.
                            var S120MachineAssetStruct = new MethodLibrary.ParameterStruct[2];//G120软件g120atl驱动
                            for (int j = 0; j < 2; j++)
                            {
                                S120MachineAssetStruct[j].ParameterNo = asset[j, 0];
                                S120MachineAssetStruct[j].ParameterDataType = asset[j, 1];
                                S120MachineAssetStruct[j].ParameterIndex = 0;
                                S120MachineAssetStruct[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                            }
                            var SN1name = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetStruct);
                            string[] Last = OrderNumber(SN1name.Readresult);
                            data.Add(Last[0]);
                            data.Add(Last[1]);

                            // Sixteen indices of 7758 are read; SNnumber treats each value as a
                            // character code and joins them into one string.
                            var S120MachineAssetStruct1 = new MethodLibrary.ParameterStruct[16];
                            for (int j = 0; j < 16; j++)
                            {
                                S120MachineAssetStruct1[j].ParameterNo = "7758";
                                S120MachineAssetStruct1[j].ParameterDataType = "u16";
                                S120MachineAssetStruct1[j].ParameterIndex = j;
                                S120MachineAssetStruct1[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                            }
                            var SNcode = SNnumber(MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetStruct1).Readresult);

                            data.Add(SNcode);//SN编号

                            // Every asset row after the first two is a motor parameter. Example:
                            // an asset table of 6 rows gives 6 - 2 = 4 motor reads.
                            var S120MachineAssetMotorStruct = new MethodLibrary.ParameterStruct[asset.Length / 2 - 2];
                            for (int j = 0; j < asset.Length / 2 - 2; j++)
                            {
                                S120MachineAssetMotorStruct[j].ParameterNo = asset[j + 2, 0];
                                S120MachineAssetMotorStruct[j].ParameterDataType = asset[j + 2, 1];
                                S120MachineAssetMotorStruct[j].ParameterIndex = 0;
                                S120MachineAssetMotorStruct[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                            }
                            var MotorResult = MotorData(MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetMotorStruct).Readresult);
                            // Every value MotorData returns is appended, so the record length
                            // follows the size of its result.
                            for (int j = 0; j < MotorResult.Count(); j++)
                            {
                                data.Add(MotorResult[j]);//电机序列号,厂商,型号,额定功率	
                            }
                            // The protocol column (11) is always the last value of the record.
                            data.Add(dtdata.Rows[i][11].ToString().Trim());//协议类型
                            bool updatetodata = false;
                            // Each asset row matching both the device and inverter name publishes
                            // an update, so duplicate asset rows publish more than once. When
                            // nothing matches, a single publish goes out with Update false.
                            for (int j = 0; j < dtasset.Rows.Count; j++)
                            {
                                if (dtasset.Rows[j][1].ToString() == data[0].ToString() && dtasset.Rows[j][2].ToString() == data[1].ToString())
                                {
                                    datatoprotocols.SQLname = SQLname;
                                    datatoprotocols.SQLTableName = SQLAsset;
                                    datatoprotocols.DatatoMySQL = data;
                                    datatoprotocols.Update = true;
                                    datatoprotocols.DeviceName = dtasset.Rows[j][1].ToString();
                                    datatoprotocols.InverterName = dtasset.Rows[j][2].ToString();
                                    EventPublish.DataToProtocols(datatoprotocols);
                                    updatetodata = true;
                                }
                            }
                            if (updatetodata == false)
                            {
                                datatoprotocols.SQLname = SQLname;
                                datatoprotocols.SQLTableName = SQLAsset;
                                datatoprotocols.DatatoMySQL = data;
                                datatoprotocols.Update = false;
                                EventPublish.DataToProtocols(datatoprotocols);

                            }

                            data.Clear();
                        }


                        else
                        {
                            // devicedata is sized to the asset table's field count, but indices up
                            // to 17 are written. A table with fewer than 18 fields throws here,
                            // and the outer handler then skips all remaining devices. Fields 0 and
                            // 2 to 5 are fixed per device; 7 to 10 come from the 964 read.
                            var devicedata = new string[orifields.Count];
                            devicedata[0] = dtdata.Rows[i][0].ToString().Trim();
                            devicedata[2] = string.Format("{0:yyyy/MM/dd}", DateTime.Now.ToLocalTime());
                            devicedata[3] = dtdata.Rows[i][2].ToString().Trim();
                            devicedata[4] = dtdata.Rows[i][3].ToString().Trim();
                            devicedata[5] = dtdata.Rows[i][4].ToString().Trim();

                            // Read lists are built for every P107 row, each covering indices 0 to
                            // 13 on slave 1, but only the first two lists are read below.
                            for (int j = 0; j < P107.Length / 2; j++)
                            {
                                Readparameter[j] = new MethodLibrary.ParameterStruct[aa];
                                for (int z = 0; z < aa; z++)
                                {
                                    Readparameter[j][z].InverterNo = 1;
                                    Readparameter[j][z].ParameterNo = P107[j, 0];
                                    Readparameter[j][z].ParameterDataType = P107[j, 1];
                                    Readparameter[j][z].ParameterIndex = z;
                                }
                            }
                            // Resultconfigvalue[0] holds a type code for each slot.
                            // Resultconfigvalue[1] holds the number at the same slot, which is
                            // later used as the InverterNo for that object's reads and as the
                            // value written to 9206. P107 must therefore have at least two rows.
                            for (int j = 0; j < 2; j++)
                            {
                                Resultconfigvalue[j] = new MethodLibrary.ReadWriteResult();
                                Resultconfigvalue[j] = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, Readparameter[j]);
                            }
                            int inverterNoind = 0;

                            var InverterNo = new ArrayList();

                            // The four tests check disjoint sets of codes, so each slot is counted
                            // at most once; any code not listed is ignored. Example: slot codes
                            // "1","12","10" with numbers "1","2","3" give inverterNoind 3,
                            // InverterNo [1,2,3] and InverterNo1 [0,1,2].
                            for (int j = 0; j < aa; j++)
                            {
                                if (Resultconfigvalue[0].Readresult[j] == "12" || Resultconfigvalue[0].Readresult[j] == "11" || Resultconfigvalue[0].Readresult[j] == "10")
                                {
                                    inverterNoind++;
                                    InverterNo.Add(Resultconfigvalue[1].Readresult[j]);
                                    InverterNo1.Add(j);
                                }
                                if (Resultconfigvalue[0].Readresult[j] == "20" || Resultconfigvalue[0].Readresult[j] == "30" || Resultconfigvalue[0].Readresult[j] == "1" || Resultconfigvalue[0].Readresult[j] == "2")
                                {
                                    inverterNoind++;
                                    InverterNo.Add(Resultconfigvalue[1].Readresult[j]);
                                    InverterNo1.Add(j);
                                }
                                if (Resultconfigvalue[0].Readresult[j] == "102" || Resultconfigvalue[0].Readresult[j] == "41" || Resultconfigvalue[0].Readresult[j] == "16")
                                {
                                    inverterNoind++;
                                    InverterNo.Add(Resultconfigvalue[1].Readresult[j]);
                                    InverterNo1.Add(j);
                                }
                                if (Resultconfigvalue[0].Readresult[j] == "13" || Resultconfigvalue[0].Readresult[j] == "14" || Resultconfigvalue[0].Readresult[j] == "18")
                                {
                                    inverterNoind++;
                                    InverterNo.Add(Resultconfigvalue[1].Readresult[j]);
                                    InverterNo1.Add(j);
                                }
                            }
                            // This is the same 964 read as in the G120 branch. Fields 7 to 10 are
                            // shared by every record of this device, and index 4 is kept for
                            // objects with code 1, 102 or 2.
                            var S120ParaComponents = new MethodLibrary.ParameterStruct[7];
                            for (int e = 0; e < 7; e++)
                            {

                                S120ParaComponents[e].ParameterNo = "964";
                                S120ParaComponents[e].ParameterDataType = "u16";
                                S120ParaComponents[e].ParameterIndex = e;//读取变频器所用的
                                S120ParaComponents[e].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                            }
                            var Resultcomponnets = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120ParaComponents);
                            string[] AesseType = new string[4];
                            AesseType = AessetType(Resultcomponnets.Readresult);
                            for (int j = 0; j < 4; j++)
                            {
                                devicedata[j + 7] = AesseType[j];
                            }
                            // SN and SNa run parallel to InverterNo, with one pair of strings per
                            // recognised object.
                            var SN = new string[inverterNoind];
                            var SNa = new string[inverterNoind];

                            for (int l = 0; l < inverterNoind; l++)
                            {
                                string SNcode;
                                string Yearnumber;
                                // A nonzero r2 enables the serial reads. A zero r2 gives "--" for
                                // both strings; later, when a matching asset row exists, its
                                // stored value from column 14 is used instead.
                                if (Convert.ToInt32(Deviceinfo[i][0].r2) != 0)
                                {

                                    // Writes 9206 indices 1 and 2: the object's number and the
                                    // selector 24. The ParameterValue lines only touch elements 0
                                    // and 1 and simply repeat on each pass. The write must come
                                    // before the 9208 read, and the 30 ms delay separates the two.
                                    var S120SNStruct = new MethodLibrary.ParameterStruct[2];
                                    for (int j = 0; j < 2; j++)
                                    {
                                        S120SNStruct[j].ParameterNo = "9206";
                                        S120SNStruct[j].ParameterDataType = "u32";
                                        S120SNStruct[j].ParameterIndex = j + 1;
                                        S120SNStruct[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                        S120SNStruct[0].ParameterValue = InverterNo[l].ToString();
                                        S120SNStruct[1].ParameterValue = "24";
                                    }
                                    MethodLibrary.WriteInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120SNStruct);
                                    MethodLibrary.Delayms(30);
                                    var S120MachineAssetStruct1 = new MethodLibrary.ParameterStruct[16];
                                    for (int j = 0; j < 16; j++)
                                    {
                                        S120MachineAssetStruct1[j].ParameterNo = "9208";
                                        S120MachineAssetStruct1[j].ParameterDataType = "i16";
                                        S120MachineAssetStruct1[j].ParameterIndex = j;
                                        S120MachineAssetStruct1[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                    }
                                    // Sixteen i16 values from 9208 are read back and turned into a
                                    // string by SNnumber.
                                    var SNresult = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetStruct1);
                                    SNcode = SNnumber(SNresult.Readresult);

                                    // This repeats the write-delay-read sequence with selector 23
                                    // and 18 indices, and the result is stored in SNa.
                                    var SN1Struct = new MethodLibrary.ParameterStruct[2];
                                    for (int j = 0; j < 2; j++)
                                    {
                                        SN1Struct[j].ParameterNo = "9206";
                                        SN1Struct[j].ParameterDataType = "u32";
                                        SN1Struct[j].ParameterIndex = j + 1;
                                        SN1Struct[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                        SN1Struct[0].ParameterValue = InverterNo[l].ToString();
                                        SN1Struct[1].ParameterValue = "23";
                                    }
                                    MethodLibrary.WriteInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, SN1Struct);
                                    MethodLibrary.Delayms(30);
                                    var S120MachineAss = new MethodLibrary.ParameterStruct[18];
                                    for (int j = 0; j < 18; j++)
                                    {
                                        S120MachineAss[j].ParameterNo = "9208";
                                        S120MachineAss[j].ParameterDataType = "i16";
                                        S120MachineAss[j].ParameterIndex = j;
                                        S120MachineAss[j].InverterNo = 1;//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                    }
                                    var SN1Result = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAss);
                                    Yearnumber = SNnumber(SN1Result.Readresult);

                                }

                                else
                                {
                                    SNcode = "--";
                                    Yearnumber = "--";
                                }
                                SN[l] = SNcode;
                                SNa[l] = Yearnumber;
                            }
                            // k counts objects in the last category, so each one takes the next
                            // name column (5, 6, 7, ...). It is declared per device, so numbering
                            // restarts at column 5 for every device.
                            int k = 0;
                            for (int l = 0; l < inverterNoind; l++)
                            {
                                // Every recognised code falls into exactly one of three blocks:
                                // 1/102/2, 10/20/30/41, or 11/12/13/14/16/18. Each block rewrites
                                // fields 1, 6 and 11 to 17, so nothing from the previous object's
                                // record survives. Deviceinfo[i][l] requires Deviceinfo[i] to have
                                // at least as many entries as there are recognised objects.
                                if (Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "1" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "102" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "2")
                                {
                                    devicedata[1] = dtdata.Rows[i][3].ToString().Trim();//变频器名称
                                    devicedata[6] = Deviceinfo[i][l].VectorType;//矢量类型


                                    // Dashes fill fields 11 to 17 first. Fields 12 and 13 are then
                                    // replaced by the control unit order number and the serial
                                    // string, so only the motor fields stay "-".
                                    for (int j = 0; j < 7; j++)
                                    {
                                        devicedata[j + 11] = "-";//功率1-功率7
                                    }
                                    devicedata[12] = AesseType[4];//订货号                                    
                                    devicedata[13] = SN[l];//SN编码
                                    bool updatetodata = false;
                                    //判断站号是否重复
                                    for (int j = 0; j < dtasset.Rows.Count; j++)
                                    {
                                        // A match needs the configuration's device name and the
                                        // name placed in field 1 to equal columns 1 and 2 of an
                                        // asset row.
                                        if (dtasset.Rows[j][1].ToString() == devicedata[0].ToString() && dtasset.Rows[j][2].ToString() == devicedata[1].ToString())
                                        {

                                            // With r2 at 0, no serial was read, so the existing
                                            // row's column 14 replaces "--" and the kept value is
                                            // logged.
                                            if (Convert.ToInt32(Deviceinfo[i][0].r2) == 0)
                                            {
                                                devicedata[13] = dtasset.Rows[j][14].ToString();
                                                MethodLibrary.WriteLog(MySQL.Logpath, "原来装置：" + devicedata[1].ToString() + "的SN号：" + devicedata[13]);
                                            }
                                            // The first 18 fields are copied, nulls become "-",
                                            // and the communication column is appended, giving 19
                                            // values.
                                            for (int h = 0; h < 18; h++)
                                            {
                                                data.Add(devicedata[h]);
                                            }
                                            for (int z = 0; z < data.Count; z++)
                                            {
                                                if (data[z] == null)
                                                {
                                                    data[z] = "-";
                                                }
                                            }
                                            data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式

                                            datatoprotocols.SQLname = SQLname;
                                            datatoprotocols.SQLTableName = SQLAsset;
                                            datatoprotocols.DatatoMySQL = data;
                                            datatoprotocols.Update = true;
                                            datatoprotocols.DeviceName = dtasset.Rows[j][1].ToString();
                                            datatoprotocols.InverterName = dtasset.Rows[j][2].ToString();
                                            EventPublish.DataToProtocols(datatoprotocols);
                                            updatetodata = true;

                                        }
                                    }
                                    // Without a matching row the record is published with Update
                                    // false; DeviceName and InverterName are not assigned in this
                                    // path.
                                    if (updatetodata == false)
                                    {
                                        for (int h = 0; h < 18; h++)
                                        {
                                            data.Add(devicedata[h]);
                                        }
                                        for (int z = 0; z < data.Count; z++)
                                        {
                                            if (data[z] == null)
                                            {
                                                data[z] = "-";
                                            }
                                        }
                                        data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式     

                                        datatoprotocols.SQLname = SQLname;
                                        datatoprotocols.SQLTableName = SQLAsset;
                                        datatoprotocols.DatatoMySQL = data;
                                        datatoprotocols.Update = false;
                                        EventPublish.DataToProtocols(datatoprotocols);
                                    }




                                    data.Clear();

                                }
                                // For these codes the name comes from column 4. The power-unit
                                // read addresses the object's own number as InverterNo instead of
                                // slave 1.
                                if (Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "10" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "20" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "30" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "41")
                                {
                                    devicedata[1] = dtdata.Rows[i][4].ToString().Trim();//变频器名称
                                    devicedata[6] = Deviceinfo[i][l].VectorType;//矢量类型


                                    var S120MachineAssetStruct = new MethodLibrary.ParameterStruct[2];
                                    for (int j = 0; j < 2; j++)
                                    {
                                        S120MachineAssetStruct[j].ParameterNo = asset[j, 0];
                                        S120MachineAssetStruct[j].ParameterDataType = asset[j, 1];
                                        S120MachineAssetStruct[j].ParameterIndex = 0;
                                        S120MachineAssetStruct[j].InverterNo = Convert.ToInt32(InverterNo[l]);//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                    }
                                    var SN1name = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetStruct);

                                    // OrderNumber's two results fill fields 11 and 12; the motor
                                    // fields 14 to 17 are set to "-".
                                    string[] Last = OrderNumber(SN1name.Readresult);
                                    devicedata[11] = Last[0];//功率单元生产日期
                                    devicedata[12] = Last[1];//功率单元编号
                                    devicedata[13] = SN[l];//SN编码
                                    for (int j = 0; j < 4; j++)
                                    {
                                        devicedata[j + 14] = "-";//电机序列号,厂商,型号,额定功率
                                    }

                                    bool updatetodata = false;
                                    //判断站号是否重复
                                    for (int j = 0; j < dtasset.Rows.Count; j++)
                                    {
                                        if (dtasset.Rows[j][1].ToString() == devicedata[0].ToString() && dtasset.Rows[j][2].ToString() == devicedata[1].ToString())
                                        {


                                            // Same fallback as above: when r2 is 0, the stored
                                            // column 14 value replaces the "--" serial, but
                                            // nothing is logged here.
                                            if (Convert.ToInt32(Deviceinfo[i][0].r2) == 0)
                                            {
                                                devicedata[13] = dtasset.Rows[j][14].ToString();
                                            }
                                            for (int h = 0; h < 18; h++)
                                            {
                                                data.Add(devicedata[h]);
                                            }
                                            for (int z = 0; z < data.Count; z++)
                                            {
                                                if (data[z] == null)
                                                {
                                                    data[z] = "-";
                                                }
                                            }
                                            data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式     

                                            datatoprotocols.SQLname = SQLname;
                                            datatoprotocols.SQLTableName = SQLAsset;
                                            datatoprotocols.DatatoMySQL = data;
                                            datatoprotocols.Update = true;
                                            datatoprotocols.DeviceName = dtasset.Rows[j][1].ToString();
                                            datatoprotocols.InverterName = dtasset.Rows[j][2].ToString();
                                            EventPublish.DataToProtocols(datatoprotocols);
                                            updatetodata = true;

                                        }
                                    }
                                    if (updatetodata == false)
                                    {
                                        for (int h = 0; h < 18; h++)
                                        {
                                            data.Add(devicedata[h]);
                                        }
                                        for (int z = 0; z < data.Count; z++)
                                        {
                                            if (data[z] == null)
                                            {
                                                data[z] = "-";
                                            }
                                        }
                                        data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式     

                                        datatoprotocols.SQLname = SQLname;
                                        datatoprotocols.SQLTableName = SQLAsset;
                                        datatoprotocols.DatatoMySQL = data;
                                        datatoprotocols.Update = false;
                                        EventPublish.DataToProtocols(datatoprotocols);
                                    }



                                    data.Clear();
                                }
                                // For these codes the name comes from configuration column 5 + k.
                                // Both the power-unit parameters and the motor parameters are read
                                // from the object's own number.
                                if (Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "12" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "11" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "13" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "16" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "14" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "18")
                                {
                                    devicedata[6] = Deviceinfo[i][l].VectorType;//矢量类型

                                    string Readconfignumber = dtdata.Rows[i][4].ToString().Trim();
                                    devicedata[1] = dtdata.Rows[i][k + 5].ToString().Trim();//变频器名称
                                    k++;

                                    var S120MachineAssetStruct = new MethodLibrary.ParameterStruct[2];
                                    for (int j = 0; j < 2; j++)
                                    {
                                        S120MachineAssetStruct[j].ParameterNo = asset[j, 0];
                                        S120MachineAssetStruct[j].ParameterDataType = asset[j, 1];
                                        S120MachineAssetStruct[j].ParameterIndex = 0;
                                        S120MachineAssetStruct[j].InverterNo = Convert.ToInt32(InverterNo[l]);//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                    }
                                    var SN1name = MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetStruct);

                                    string[] Last = OrderNumber(SN1name.Readresult);
                                    devicedata[11] = Last[0];//功率单元生产日期
                                    devicedata[12] = Last[1];//功率单元编号


                                    var S120MachineAssetMotorStruct = new MethodLibrary.ParameterStruct[asset.Length / 2 - 2];
                                    for (int j = 0; j < asset.Length / 2 - 2; j++)
                                    {
                                        S120MachineAssetMotorStruct[j].ParameterNo = asset[j + 2, 0];
                                        S120MachineAssetMotorStruct[j].ParameterDataType = asset[j + 2, 1];
                                        S120MachineAssetMotorStruct[j].ParameterIndex = 0;
                                        S120MachineAssetMotorStruct[j].InverterNo = Convert.ToInt32(InverterNo[l]);//变频器的从站号,与西门子驱动器的InverterPro中至少一致。
                                    }
                                    // MotorData's first four results fill fields 14 to 17, so its
                                    // result needs at least four entries.
                                    var MotorResult = MotorData(MethodLibrary.ReadInverterParameterwithIndexbyS7(Deviceinfo[i][0].Client, S120MachineAssetMotorStruct).Readresult);



                                    devicedata[13] = SN[l];//SN编码

                                    devicedata[14] = MotorResult[0];//电机序列号
                                    devicedata[15] = MotorResult[1];//电机厂商
                                    devicedata[16] = MotorResult[2];//电机型号
                                    devicedata[17] = MotorResult[3];//电机功率
                                    // For codes 16, 13, 14 and 18, field 13 takes the selector-23
                                    // result (SNa) instead of the selector-24 result (SN).
                                    if (Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "16" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "13" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "14" || Resultconfigvalue[0].Readresult[Convert.ToInt16(InverterNo1[l])] == "18")
                                    {
                                        devicedata[13] = SNa[l];//SN编码
                                    }
                                    bool updatetodata = false;
                                    //判断站号是否重复
                                    for (int j = 0; j < dtasset.Rows.Count; j++)
                                    {
                                        if (dtasset.Rows[j][1].ToString() == devicedata[0].ToString() && dtasset.Rows[j][2].ToString() == devicedata[1].ToString())
                                        {

                                            if (Convert.ToInt32(Deviceinfo[i][0].r2) == 0)
                                            {
                                                devicedata[13] = dtasset.Rows[j][14].ToString();
                                            }
                                            for (int h = 0; h < 18; h++)
                                            {
                                                data.Add(devicedata[h]);
                                            }
                                            for (int z = 0; z < data.Count; z++)
                                            {
                                                if (data[z] == null)
                                                {
                                                    data[z] = "-";
                                                }
                                            }
                                            data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式     

                                            datatoprotocols.SQLname = SQLname;
                                            datatoprotocols.SQLTableName = SQLAsset;
                                            datatoprotocols.DatatoMySQL = data;
                                            datatoprotocols.Update = true;
                                            datatoprotocols.DeviceName = dtasset.Rows[j][1].ToString();
                                            datatoprotocols.InverterName = dtasset.Rows[j][2].ToString();
                                            EventPublish.DataToProtocols(datatoprotocols);
                                            updatetodata = true;

                                        }
                                    }
                                    if (updatetodata == false)
                                    {
                                        for (int h = 0; h < 18; h++)
                                        {
                                            data.Add(devicedata[h]);
                                        }
                                        for (int z = 0; z < data.Count; z++)
                                        {
                                            if (data[z] == null)
                                            {
                                                data[z] = "-";
                                            }
                                        }
                                        data.Add(dtdata.Rows[i][11].ToString().Trim());//通讯方式     

                                        datatoprotocols.SQLname = SQLname;
                                        datatoprotocols.SQLTableName = SQLAsset;
                                        datatoprotocols.DatatoMySQL = data;
                                        datatoprotocols.Update = false;
                                        EventPublish.DataToProtocols(datatoprotocols);
                                    }

                                    data.Clear();
                                }
                            }
                        }

                        // InverterNo1 is declared outside the device loop, so it must be cleared
                        // here; otherwise slot indices from one device would shift the lookups of
                        // the next.
                        InverterNo1.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception and its stack trace together with the method name;
                    // nothing is retried.
                    MethodLibrary.WriteLog(LogPath, ex?.ToString() + "----" + ex.StackTrace.ToString() + "AessettoMySQL");
                }
            }


            /// <summary>
            /// Returns the distinct names, with spaces removed, that are in the asset list but not
            /// in the configuration: the stale asset rows the callers delete. Example: config
            /// ["M1","M2"] and asset ["M1","M3"] give ["M3"]. Because spaces are removed, a
            /// returned name can differ from the stored value it came from.
            /// </summary>
            public static List<string> Assetisrepeat(List<string> config, List<string> aesset)
            {
                var DeviceNorepeat = new List<string>();
                // Except compares with the default ordinal, case-sensitive comparer, so "m1" and
                // "M1" count as different names.
                DeviceNorepeat = (from a in aesset.Select(a => a.Replace(" ", "")) select a).Except
                (from c in config.Select(c => c.Replace(" ", "")) select c).ToList();
                return DeviceNorepeat;
            }

            /// <summary>
            /// Turns seven values of parameter 964 into five strings: control unit name, version,
            /// date, the raw index 5 value, and order number. Index 0 is never read, and r964 needs
            /// at least seven entries.
            /// </summary>
            public static string[] AessetType(string[] r964)
            {

                var DeviceMachinecode = new string[5];

                try
                {
                    // The code in index 1 selects the control unit name and order number. Any code
                    // not listed gives "无法识别" with "_" as the order number.
                    switch (r964[1])
                    {
                        case "5000":
                        case "5200":
                        case "5531":
                        case "5210":
                        case "5250":
                            DeviceMachinecode[0] = "CU320-2 DP";
                            DeviceMachinecode[4] = "6SL3040-1MA00-0AA0";
                            break;

                        case "5001":
                        case "5532":
                        case "5201":
                        case "5211":
                        case "5251":
                            DeviceMachinecode[0] = "CU320-2 PN";
                            DeviceMachinecode[4] = "6SL3040-1MA01-0AA0";
                            break;

                        case "5010":
                            DeviceMachinecode[0] = "CU310-2 DP";
                            DeviceMachinecode[4] = "6SL3040-1LA00-0AA0";
                            break;
                        case "5011":
                            DeviceMachinecode[0] = "CU310-2 PN";
                            DeviceMachinecode[4] = "6SL3040-1LA01-0AA0";
                            break;

                        case "6210":
                            DeviceMachinecode[0] = "CU240E-2_DP";
                            DeviceMachinecode[4] = "6SL3244-0BB12-1PA1";
                            break;
                        case "6220":
                            DeviceMachinecode[0] = "CU240E-2_DP_F";
                            DeviceMachinecode[4] = "6SL3244-0BB13-1PA1";
                            break;
                        case "6211":
                            DeviceMachinecode[0] = "CU240E-2_PN";
                            DeviceMachinecode[4] = "6SL3244-0BB12-1FA0";
                            break;
                        case "6221":
                            DeviceMachinecode[0] = "CU240E-2_PN_F";
                            DeviceMachinecode[4] = "6SL3244-0BB13-1FA0";
                            break;
                        case "6223":
                            DeviceMachinecode[0] = "CU240E-2_F";
                            DeviceMachinecode[4] = "6SL3244-0BB13-1BA1";
                            break;
                        case "6213":
                            DeviceMachinecode[0] = "CU240E-2";
                            DeviceMachinecode[4] = "6SL3244-0BB12-1BA1";
                            break;

                        case "6363":
                            DeviceMachinecode[0] = "CU250S-2";
                            DeviceMachinecode[4] = "6SL3246-0BA22-1BA0";
                            break;
                        case "6360":
                            DeviceMachinecode[0] = "CU250S-2_DP";
                            DeviceMachinecode[4] = "6SL3246-0BA22-1PA0";
                            break;
                        case "6361":
                            DeviceMachinecode[0] = "CU250S-2_PN";
                            DeviceMachinecode[4] = "6SL3246-0BA22-1FA0";
                            break;
                        case "6362":
                            DeviceMachinecode[0] = "CU250S-2_CAN";
                            DeviceMachinecode[4] = "6SL3246-0BA22-1CA0";
                            break;

                        case "6511":
                            DeviceMachinecode[0] = "G120C_PN";
                            DeviceMachinecode[4] = "_";
                            break;
                        default:
                            DeviceMachinecode[0] = "无法识别";
                            DeviceMachinecode[4] = "_";
                            break;
                    }

                    //版本号分割
                    string firmware = r964[6].Remove(r964[6].Length - 2, 2);
                    DeviceMachinecode[1] = "V" + r964[2].Substring(0, 1) + "." + r964[2].Substring(1) + "." + firmware + "."
                        + r964[6].Substring(r964[6].Length - 2, 2);
                    //日期分割								
                    string time = r964[4].Remove(r964[4].Length - 2, 2);
                    // Index 4 is split before its last two characters. Example: r964[3] "2016" and
                    // r964[4] "1203" give "2016-12-03"; a three-digit "503" gives "2016-5-03".
                    DeviceMachinecode[2] = r964[3] + "-" + time + "-" + r964[4].Substring(r964[4].Length - 2, 2);
                    // Index 5 is copied without any formatting.
                    DeviceMachinecode[3] = r964[5];

                }
                catch (Exception Ex)
                {
                    // Failures are logged and the partly filled array is returned with its unset
                    // entries null. The non-G120 path turns those nulls into "-" before
                    // publishing, while the G120 path appends them as they are.
                    MethodLibrary.WriteLog(LogPath, Ex?.ToString() + "AessetType");
                }
                return DeviceMachinecode;

            }
            /// <summary>
            /// Joins an array of numeric strings into text, one character per value; an empty array
            /// gives an empty string.
            /// </summary>
            public static string SNnumber(string[] SN)
            {
                char T1 = (char)0;
                ArrayList T2 = new ArrayList();
                for (int i = 0; i < SN.Count(); i++)
                {
                    // Each value is a character code. Convert.ToInt32 throws on null or
                    // non-numeric text, and since there is no catch here, the exception goes to
                    // the caller's handler.
                    T1 = (char)Convert.ToInt32(SN[i]);
                    T2.Add(T1.ToString());
                }
                // Joining with commas and then removing every comma also drops genuine commas
                // (code 44). Removing "\0" drops zero padding. Example: ["65","66","0","0"] gives
                // "AB".
                return String.Join(",", (string[])T2.ToArray(typeof(string))).Replace(",", "").Replace("\0", "");
            }



        }
    }
}
