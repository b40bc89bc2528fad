/*
 * Checks a stored license key against the serial numbers held by the configured drive controllers,
 * and tracks how many days a temporary license has left. CheckLicenseOK reads the encrypted key
 * row from MySQL, decrypts it with Enc.DesDecrypt, cuts it into fixed-position fields and writes
 * the decoded fields back. It then sorts the inverter configuration rows by type and address form
 * and passes each group to a reader that connects over S7, OPC UA or PNUSS. The license is
 * accepted when any reader finds a serial equal to the key's device number. The static
 * powerfromkey carries the axis allowances parsed from the key into CheckPowerNumber, which
 * filters the configuration copied into the key table.
 */
using Dec;
using static InverterEdgeV32netcore.InverterEdgeV32;
using Opc.Ua;
using OpcUaHelper;
using Sharp7;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Numerics;

namespace InverterEdgeV32netcore
{
    /// <summary>
    /// Has only static members, so the parsed power allowances and the decryptor are shared by
    /// every caller through static fields.
    /// </summary>
    public class CheckLisence
    {
        /// <summary>
        /// Flags returned by CheckLicenseOK: TempLicesence and PermanentLicesence give the kind of
        /// key, and LicesenceOK says whether the check passed.
        /// </summary>
        public struct Licesences
        {
            public bool TempLicesence;
            public bool PermanentLicesence;
            public bool LicesenceOK;
        };
        /// <summary>
        /// Outcome of one transport's serial check: whether a device serial matched, the counter
        /// read from the controller (parameter 2114 index 1 on S7 and OPC UA, the constant 123 on
        /// PNUSS) and the raw serial values.
        /// </summary>
        struct ResultFromDevice
        {
            public bool lisenceok;
            public int CUdays;
            public string[] SNFromDevice;
        }
        /// <summary>
        /// Per-bucket axis allowances parsed from characters 7 to 14 of the key by CheckLicenseOK
        /// and read by CheckPowerNumber; being static, each parse overwrites the values from the
        /// previous pass.
        /// </summary>
        static Power powerfromkey;
        static Enc enc = new Enc();
        /// <summary>
        /// Days a permanent license is still accepted while no configured device returns a matching
        /// serial, counted from the date stored in the licensekeyculifeday row; public and static,
        /// so other code can change it.
        /// </summary>
        public static int vailday = 10;
        /// <summary>
        /// Blocks until the license is accepted. Each pass rereads the key, queries the devices
        /// again and may write to several tables, and any exception is logged and followed by
        /// another pass with no delay. The loop has no other exit, so the returned value always has
        /// LicesenceOK set to true.
        /// </summary>
        public static Licesences CheckLicenseOK(string Logpath)
        {
            Licesences Lisenceocresult;
            Lisenceocresult.LicesenceOK = false;
            Lisenceocresult.PermanentLicesence = false;
            Lisenceocresult.TempLicesence = false;//都未检测！
            int RetryTimes = 0;
            string DEVICENUM = "";
            string DAYS;
            int totaldays = 0;
            string DATE;
            // Table the encrypted key is read from; the same name is passed to UpdateLifeDays to
            // store the decoded fields, lifedays and isvalidate in the row named by keyname.
            string CONFIGKEYNAME = "licensekey";
            // Table holding a stored CU counter in column 2 and a date in column 3, used both for
            // the offline grace period of permanent keys and for counting down temporary keys.
            string Key = "licensekeyculifeday";
            while (!Lisenceocresult.LicesenceOK)
            {
                RetryTimes++;
                // Only the first pass logs the start message, so repeated passes of the loop don't
                // fill the log.
                if (RetryTimes < 2) { MethodLibrary.WriteLog(Logpath, "开始读取授权"); }

                try
                {
                    // Column 0 of the first row is the key name and column 1 the encrypted key;
                    // any further rows are ignored.
                    DataTable dt = MySQL.ReadDataFromSQL(Program.SQLname, CONFIGKEYNAME);
                    if (dt.Rows.Count != 0)
                    {
                        MySQL.UpdateLifeDays(Program.SQLname, Program.SQLInverterConfig, "UpdateFlag", "1", "0");
                        string? keyConfig = dt.Rows[0][1].ToString();//get the key from database
                        // Decrypted layout by position: 0-15 feature block, 16-21 expiry as
                        // yyMMdd, 22-24 a three-digit day count, 25 onward the device serial that
                        // must match a controller. A decrypted string of 25 characters or fewer
                        // makes the Substring calls throw, which the catch logs before the loop
                        // retries.
                        string keyDec = enc.DesDecrypt(keyConfig);
                        int KEYLEN = keyDec.Length;
                        DEVICENUM = keyDec.Substring(25);
                        totaldays = Convert.ToInt32(keyDec.Substring(22, 3));
                        // Rebuilds the yyMMdd expiry as 20yy-MM-dd so Convert.ToDateTime can parse
                        // it below.
                        DAYS = "20" + keyDec.Substring(16, 2) + "-" + keyDec.Substring(18, 2) + "-" + keyDec.Substring(20, 2);
                        DATE = keyDec.Substring(0, 16);
                        string? keyname = dt.Rows[0][0].ToString();

                        // Positions inside the 16-character feature block: 2 key type, 3 license
                        // type, 4-5 CU number, 6 version type, 7-14 four two-digit allowances, 15
                        // remark.
                        string keytype = DATE[2].ToString();
                        string licensetype = DATE[3].ToString();
                        string CUnumber = DATE.Substring(4, 2);
                        string versiontype = DATE[6].ToString();
                        // Each allowance is a two-digit count of axes for one power bucket; for
                        // example "03" at positions 7-8 allows three drives below Power1.
                        powerfromkey.low = Convert.ToInt16(DATE.Substring(7, 2));
                        powerfromkey.small = Convert.ToInt16(DATE.Substring(9, 2));
                        powerfromkey.middle = Convert.ToInt16(DATE.Substring(11, 2));
                        powerfromkey.high = Convert.ToInt16(DATE.Substring(13, 2));
                        string remark = DATE[15].ToString();
                        // Digit 0 becomes OEM and 1 becomes EU; any other digit becomes Unknown,
                        // which takes the non-OEM branch below.
                        switch (versiontype)
                        {
                            case "0":
                                versiontype = "OEM";
                                break;
                            case "1":
                                versiontype = "EU";
                                break;
                            default: versiontype = "Unknown"; break;
                        }
                        // Only 0 and 1 are renamed; any other character is stored as it is.
                        switch (licensetype)
                        {
                            case "0":
                                licensetype = "CU";
                                break;
                            case "1":
                                licensetype = "axis";
                                break;
                        }
                        // Writes the decoded fields into the key table row named by keyname.
                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "CUnumber", keyname, CUnumber);
                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "licensetype", keyname, licensetype);
                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "keytype", keyname, keytype);
                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "versiontype", keyname, versiontype);
                        // Formatting to yyyy-MM-dd and parsing back drops the time of day, so both
                        // dates are at midnight and the difference counts whole days.
                        DateTime CurrentTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                        TimeSpan ExperyTime = Convert.ToDateTime(DAYS).Subtract(CurrentTime);
                        // Permanent needs both an expiry more than 300 days ahead and a day count
                        // above 300; Convert.ToInt32 rounds the fractional day count. lifedays is
                        // stored as 999 for this case.
                        if (Convert.ToInt32(ExperyTime.TotalDays) > 300 && totaldays > 300)
                        {
                            MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "lifedays", keyname, "999");

                            Lisenceocresult.PermanentLicesence = true;
                            Lisenceocresult.TempLicesence = false;
                            MethodLibrary.WriteLog(Logpath, "永久授权");
                        }
                        // Temporary covers day counts 1 to 299. A count of 0 or exactly 300, or
                        // one above 300 with the expiry 300 days away or less, sets neither flag.
                        if (totaldays > 0 && totaldays < 300)
                        {
                            MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "lifedays", keyname, totaldays.ToString());
                            Lisenceocresult.PermanentLicesence = false;
                            Lisenceocresult.TempLicesence = true;
                            MethodLibrary.WriteLog(Logpath, "临时授权");
                        }
                        DataTable dtConfig = new DataTable();
                        // For OEM keys CheckPowerNumber rebuilds the key config table from the
                        // inverter config, dropping rows that exceed the key's allowances, and the
                        // check then reads that table. Other version types copy the full inverter
                        // config into the key table unchanged.
                        if (versiontype == "OEM")
                        {

                            CheckPowerNumber(powerfromkey);
                            dtConfig = MySQL.ReadDataFromSQL(Program.SQLname, Program.SQLInverterConfigKey);
                        }
                        else
                        {
                            dtConfig = MySQL.ReadDataFromSQL(Program.SQLname, Program.SQLInverterConfig);
                            MySQL.TruncateTable(Program.SQLname, Program.SQLInverterConfigKey);
                            MySQL.WriteTableToSQL(Program.SQLname, Program.SQLInverterConfigKey, dtConfig);
                        }
                        // All three start with lisenceok false and CUdays 0, so a group that is
                        // never checked cannot grant the license.
                        ResultFromDevice result = new ResultFromDevice();
                        ResultFromDevice resulthpoc = new ResultFromDevice();
                        ResultFromDevice resultuss = new ResultFromDevice();
                        // Clone copies only the schema; rows are added by ImportRow below.
                        DataTable dts7 = dtConfig.Clone();
                        DataTable dtopcua = dtConfig.Clone();
                        DataTable dtuss = dtConfig.Clone();
                        // Column 1 holds the device type and column 2 the address. Simotion rows
                        // in either capitalisation go to dts7; rows whose type is not exactly
                        // "Simotion" and whose address has a colon go to dtopcua; rows without a
                        // colon go to dtuss. A lowercase simotion row with a colon therefore lands
                        // in both dts7 and dtopcua.
                        for (int i = 0; i < dtConfig.Rows.Count; i++)
                        {
                            if (dtConfig.Rows[i][1].ToString() == "Simotion" || dtConfig.Rows[i][1].ToString() == "simotion")
                            {
                                dts7.ImportRow(dtConfig.Rows[i]);
                            }
                            if (dtConfig.Rows[i][1].ToString() != "Simotion" && dtConfig.Rows[i][2].ToString().Contains(":"))
                            {
                                dtopcua.ImportRow(dtConfig.Rows[i]);
                            }
                            if (!dtConfig.Rows[i][2].ToString().Contains(":"))
                            {
                                dtuss.ImportRow(dtConfig.Rows[i]);
                            }
                        }

                        if (dtConfig.Rows.Count > 0)
                        {
                            // This device number skips every device read, marks the key permanent
                            // and sets resulthpoc so the match branch below accepts it.
                            if (DEVICENUM == "servicekey0101")
                            {
                                Lisenceocresult.PermanentLicesence = true;
                                resulthpoc.lisenceok = true;
                            }
                            else
                            {
                                // Each group goes to the reader built for its address form: dts7
                                // to the OPC UA reader (result in resulthpoc), dtuss to the S7
                                // reader (result), dtopcua to the PNUSS reader (resultuss). Each
                                // reader filters its input by type again.
                                if (dts7.Rows.Count > 0)
                                {
                                    resulthpoc = ChencklincenseByOPCUA(dts7, DEVICENUM);
                                }
                                if (dtuss.Rows.Count > 0)
                                {
                                    result = ChencklincenseByS7(dtuss, DEVICENUM);
                                }
                                if (dtopcua.Rows.Count > 0)
                                {
                                    resultuss = ChencklincenseByUSS(dtopcua, DEVICENUM);
                                }
                            }
                            // One matching reader is enough; isvalidate is set to 1 for the key
                            // row.
                            if (resulthpoc.lisenceok || result.lisenceok || resultuss.lisenceok)
                            {
                                Lisenceocresult.LicesenceOK = true;
                                MethodLibrary.WriteLog(Logpath, "SN正确");
                                MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "isvalidate", keyname, "1");

                            }
                            else if (Lisenceocresult.PermanentLicesence)
                            {
                                // Permanent key but no serial matched: accept only inside the
                                // grace period. Example: with vailday 10, a stored date 4 days
                                // before today gives 4 and the license passes; 10 or more days
                                // fails and the loop keeps retrying.
                                DataTable dt1 = MySQL.ReadDataFromSQL(Program.SQLname, Key);
                                ArrayList arr = new ArrayList();

                                if (dt1.Rows.Count > 0)
                                {
                                    // Column 3 holds the date the grace period started.
                                    string time = dt1.Rows[0][3].ToString();

                                    // If the stored value does not parse as a date, LicesenceOK
                                    // stays false and the loop runs again.
                                    if (DateTime.TryParse(time, out _))
                                    {
                                        TimeSpan CurrentTime2 = CurrentTime.Subtract(Convert.ToDateTime(time));
                                        int TotalVailDays = Convert.ToInt32(CurrentTime2.TotalDays);
                                        if (vailday > TotalVailDays)
                                        {
                                            Lisenceocresult.LicesenceOK = true;
                                        }
                                        else
                                        {
                                            Lisenceocresult.LicesenceOK = false;
                                            MethodLibrary.WriteLog(Logpath, "设备超过允许天数");
                                        }
                                    }
                                }
                                else
                                {
                                    // First time no device matched: store "0", "0" and today's
                                    // date as the start of the grace period, then accept.
                                    for (int i = 0; i < 2; i++) { arr.Add("0"); }
                                    arr.Add(DateTime.Now.ToString("yyyy-MM-dd"));

                                    MySQL.WriteInverterDataToMysql(Program.SQLname, Key, arr);
                                    Lisenceocresult.LicesenceOK = true;
                                }
                                // Logged in every case of this branch, whether or not the license
                                // was accepted.
                                MethodLibrary.WriteLog(Logpath, "授权设备未在线");
                            }
                            else
                            {
                                // The log lists each reader's match flag so the failing transport
                                // can be seen.
                                Lisenceocresult.LicesenceOK = false; MethodLibrary.WriteLog(Logpath, "授权不正确" + "s7" + result.lisenceok.ToString() + "opc" + resulthpoc.lisenceok.ToString() + "uss" + resultuss.lisenceok.ToString());
                            }
                        }
                        else
                        {
                            // With no configuration rows no device is checked and LicesenceOK
                            // stays false, so the loop repeats.
                            MethodLibrary.WriteLog(Logpath, "没有配置文件无法检测授权");
                        }
                        //check cu life days
                        if ((Lisenceocresult.TempLicesence) && Lisenceocresult.LicesenceOK)
                        {
                            int dbdays;
                            ArrayList arr = new ArrayList();

                            DataTable dt2 = MySQL.ReadDataFromSQL(Program.SQLname, Key);
                            string CUdays = "";
                            string lastreadtime = "";
                            string currentime = DateTime.Now.ToString("yyyy-MM-dd");
                            bool checktime = false;
                            // CUdays comes from the S7 reader, or from the OPC UA reader when that
                            // also matched, because it is assigned second; checktime records that
                            // a controller counter was read.
                            if (result.lisenceok)
                            {
                                CUdays = result.CUdays.ToString();
                                checktime = true;
                            }
                            if (resulthpoc.lisenceok)
                            {
                                CUdays = resulthpoc.CUdays.ToString();
                                checktime = true;
                            }
                            if (dt2.Rows.Count > 0)
                            {
                                // Column 2 is the counter stored on the first pass and column 3
                                // the date it was stored.
                                dbdays = Convert.ToInt32(dt2.Rows[0][2]);
                                lastreadtime = dt2.Rows[0][3].ToString();
                                if (DateTime.TryParse(lastreadtime, out _))
                                {

                                    // Remaining days is the smaller of two countdowns: calendar
                                    // days since the stored date, and growth of the controller
                                    // counter since it was stored. Example: totaldays 90 with a
                                    // date 30 days ago gives tempdays 60; a stored counter of 1000
                                    // and a current one of 1040 give deviedays 40 and permentdays
                                    // 50, so restdays is 50.
                                    TimeSpan CurrentTime2 = CurrentTime.Subtract(Convert.ToDateTime(lastreadtime));
                                    int TotalChecktDays = Convert.ToInt32(CurrentTime2.TotalDays);
                                    int tempdays = totaldays - TotalChecktDays;
                                    int deviedays = Convert.ToInt32(CUdays) - dbdays;
                                    int permentdays = totaldays - deviedays;
                                    int restdays = Math.Min(tempdays, permentdays);
                                    // Zero remaining days still counts as valid; only a negative
                                    // result expires the key.
                                    if (restdays >= 0)//还没有到期
                                    {
                                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "lifedays", keyname, restdays.ToString());
                                    }
                                    else
                                    {
                                        MethodLibrary.WriteLog(Logpath, "授权到期" + deviedays.ToString() + "," + totaldays.ToString() + "," + tempdays.ToString() + "," + CUdays + "," + dbdays.ToString());
                                        // Clearing LicesenceOK keeps the outer loop running, so
                                        // the method blocks while the key is expired.
                                        Lisenceocresult.LicesenceOK = false;
                                        MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "isvalidate", keyname, "0");
                                    }
                                }
                                else
                                {
                                    // An unparsable stored date also invalidates the key and sends
                                    // the loop round again.
                                    MethodLibrary.WriteLog(Logpath, "时间不正确");
                                    Lisenceocresult.LicesenceOK = false;
                                    MySQL.UpdateLifeDays(Program.SQLname, CONFIGKEYNAME, "isvalidate", keyname, "0");
                                }
                            }
                            else
                            {
                                // No row yet: record the current counter and today's date as the
                                // baseline for later passes, but only when a counter was read over
                                // S7 or OPC UA.
                                arr.Add("CUlifedays");
                                arr.Add(CUdays);
                                arr.Add(currentime);
                                // currentime was just formatted as yyyy-MM-dd, so this parse
                                // checks that string before it is written.
                                if (DateTime.TryParse(currentime, out DateTime parsedtime))
                                {
                                    if (checktime) { MySQL.WriteInverterDataToMysql(Program.SQLname, Key, arr); }
                                    else { MethodLibrary.WriteLog(Logpath, "CU的天数不正确"); }
                                }
                                else
                                {
                                    MethodLibrary.WriteLog(Logpath, "时间格式不正确" + currentime + parsedtime.ToString());
                                }

                            }
                        }

                    }
                    else
                    {
                        MethodLibrary.WriteLog(Logpath, "无授权");
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception in the pass, such as a parse or database error, is logged and
                    // the loop tries again.
                    MethodLibrary.WriteLog(Logpath, "读取授权有误" + Ex);
                }
            }
            return (Lisenceocresult);
        }
        /// <summary>
        /// Tries each non-Simotion row as an S7 address until one returns a serial equal to
        /// SNFromCU. The serial is 18 u16 values of parameter 7758, indices 0-17; if that read
        /// fails, 18 values of parameter 7843 are read instead. Parameter 2114 index 1 supplies
        /// CUdays.
        /// </summary>
        static ResultFromDevice ChencklincenseByS7(DataTable dt, string SNFromCU)
        {
            ResultFromDevice result = new ResultFromDevice();
            try
            {
                result.CUdays = 0;
                DataTable dts7 = dt.Clone();
                //filter out non-Simotion rows
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    // The comparison is case sensitive, so a lowercase "simotion" row is kept
                    // here.
                    if (dt.Rows[j][1].ToString() != "Simotion")
                    {
                        dts7.ImportRow(dt.Rows[j]);
                    }
                }
                //get u16 SN
                if (dts7.Rows.Count > 0)
                {
                    for (int i = 0; i < dts7.Rows.Count; i++)
                    {
                        //define SimenSStruct
                        MethodLibrary.S7Struct tempreader = new MethodLibrary.S7Struct();
                        tempreader.client = new S7Client();
                        // The multi-variable reader is bound to this client and carried in
                        // tempreader for MethodLibrary's read calls.
                        tempreader.s7multivar = new S7MultiVar(tempreader.client);
                        //define ParaStruct
                        MethodLibrary.ParameterStruct[] ParaStruct;
                        ParaStruct = new MethodLibrary.ParameterStruct[18];
                        for (int k = 0; k < 18; k++)
                        {
                            ParaStruct[k].InverterNo = 1;
                            ParaStruct[k].ParameterIndex = k;
                            ParaStruct[k].ParameterNo = "7758";
                            ParaStruct[k].ParameterDataType = "u16";
                        }
                        //define readwriteresult
                        MethodLibrary.ReadWriteResult cu = new MethodLibrary.ReadWriteResult();
                        //define V2.1 key from CU
                        MethodLibrary.ParameterStruct[] ParaKey = new MethodLibrary.ParameterStruct[1];
                        ParaKey[0].InverterNo = 1;
                        ParaKey[0].ParameterIndex = 1;
                        ParaKey[0].ParameterNo = "2114";
                        ParaKey[0].ParameterDataType = "u32";
                        MethodLibrary.ReadWriteResult cukey = new MethodLibrary.ReadWriteResult();
                        MethodLibrary.ParameterStruct[] ParaStruct22version = new MethodLibrary.ParameterStruct[18];
                        for (int k = 0; k < 18; k++)
                        {
                            ParaStruct22version[k].InverterNo = 1;
                            // For k = 0 to 17 the indices run 19, 18 and so on down to 2.
                            ParaStruct22version[k].ParameterIndex = 19 - k;
                            ParaStruct22version[k].ParameterNo = "7843";
                            ParaStruct22version[k].ParameterDataType = "u16";
                        }
                        try
                        {
                            // Sharp7's ConnectTo takes the address, rack and slot; rack 0 and slot
                            // 0 are used for every row.
                            tempreader.client.ConnectTo(dts7.Rows[i][2].ToString().Trim(), 0, 0);
                            if (tempreader.client.Connected)
                            {
                                cu = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, ParaStruct);
                                // The counter is read separately; if it fails, CUdays stays 0 and
                                // the serial check still goes on.
                                cukey = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, ParaKey);
                                if (!cu.success) { cu = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, ParaStruct22version); }
                                result.SNFromDevice = new string[18];

                                result.SNFromDevice = cu.Readresult;
                                // CheckLisenceOK reads the first 18 entries of Readresult.
                                bool LisenceOK = CheckLisenceOK(SNFromCU, result.SNFromDevice);
                                if (cukey.success)
                                {
                                    result.CUdays = Convert.ToInt32(cukey.Readresult[0]);
                                }
                                // The first match ends the row loop; the finally block disconnects
                                // as well.
                                if (LisenceOK)
                                {
                                    result.lisenceok = true;
                                    tempreader.client.Disconnect();
                                    break;
                                }
                                else
                                {
                                    // On a mismatch the key serial and device values are logged
                                    // and the next row is tried.
                                    MethodLibrary.WriteLog(MySQL.Logpath, SNFromCU + result.SNFromDevice);
                                }
                            }
                            else
                            {
                                MethodLibrary.WriteLog(MySQL.Logpath, "无法连接到CU" + dts7.Rows[i][2].ToString().Trim());
                            }

                        }
                        catch (Exception Ex)
                        {
                            tempreader.client.Disconnect();
                            MethodLibrary.WriteLog(MySQL.Logpath, "获取授权读取参数错误" + Ex);
                        }
                        finally
                        {
                            // Runs after break, after the catch and on every normal pass, so each
                            // client is disconnected before the next row.
                            tempreader.client.Disconnect();
                        }
                    }
                }
                else
                {
                    MethodLibrary.WriteLog(MySQL.Logpath, "没有S7配置文件");
                }

            }
            catch (Exception Ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "读取授权报错" + result.SNFromDevice + Ex.Message);
            }
            return (result);
        }
        static ResultFromDevice ChencklincenseByOPCUA(DataTable dt, string SNFromCU)
        {
            ResultFromDevice result = new ResultFromDevice();
            SimotionOPCUA.Prgram.SimotionThreadStruct SimotionWriteConfig = new SimotionOPCUA.Prgram.SimotionThreadStruct();
            DataTable dtopcuas7 = dt.Clone();
            try
            {
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (dt.Rows[j][1].ToString() == "Simotion")
                    {
                        dtopcuas7.ImportRow(dt.Rows[j]);
                    }
                }
                if (dtopcuas7.Rows.Count > 0)
                {
                    for (int i = 0; i < dtopcuas7.Rows.Count; i++)
                    {
                        SimotionWriteConfig = new SimotionOPCUA.Prgram.SimotionThreadStruct();
                        string[] Inverterip = dtopcuas7.Rows[i][2].ToString().Split(":");
                        string opcip = Inverterip[0];
                        SimotionWriteConfig.OPCAddress = "opc.tcp://" + opcip + ":4840";
                        SimotionWriteConfig.DiagAddress = Inverterip[1];
                        SimotionWriteConfig.CUName = dtopcuas7.Rows[i][3].ToString();
                        SimotionWriteConfig.opcUaClient = new OpcUaClient();

                        // Wait blocks until the asynchronous connect completes; a failure comes
                        // out as an exception and goes to the catch below.
                        SimotionWriteConfig.opcUaClient.ConnectServer(SimotionWriteConfig.OPCAddress).Wait();
                        if (SimotionWriteConfig.opcUaClient.Connected)
                        {
                            // Browses the children of drv/ and takes the first one containing
                            // SINAMICS_I; when CUName contains CX, a node containing SINAMICS_CX
                            // is also accepted.
                            var node = SimotionWriteConfig.opcUaClient.BrowseNodeReference("ns=2;s=drv/");//read ua multicu address
                            for (int m = 0; m < node.Count(); m++)
                            {
                                if (node[m].ToString().Contains("SINAMICS_I"))
                                {
                                    SimotionWriteConfig.UAaddress = node[m].ToString();


                                    break;
                                }
                                else
                                {
                                    if (SimotionWriteConfig.CUName.Contains("CX"))
                                    {
                                        if (node[m].ToString().Contains("SINAMICS_CX"))
                                        {
                                            SimotionWriteConfig.UAaddress = node[m].ToString();
                                            break;
                                        }
                                    }
                                }

                            }
                            MethodLibrary.WriteLog(MySQL.Logpath, "看看OPCUA配置的名字是否正确" + SimotionWriteConfig.UAaddress + "CU的名字" + SimotionWriteConfig.CUName);
                            List<NodeId> propertyNodes = new List<NodeId>();
                            // Node ids are built as ns=2;s=<UAaddress><CUName>.Params.7758[k] for
                            // k 0-19; CheckLisenceOK uses only the first 18 values.
                            int totalcufound = 20;
                            for (int k = 0; k < totalcufound; k++)
                            {
                                propertyNodes.Add(("ns=2;s=" + SimotionWriteConfig.UAaddress + SimotionWriteConfig.CUName + ".Params.7758[" + k + "]"));
                            }
                            string[] result2 = SimotionWriteConfig.opcUaClient.ReadNodes(propertyNodes.ToArray()).Select(dv => dv.Value.ToString()).ToArray();

                            bool LisenceOK = CheckLisenceOK(SNFromCU, result2);
                            //read cu days

                            List<NodeId> propertyNodes2 = new List<NodeId>();
                            // Parameter 2114 index 1 gives the controller counter used for
                            // temporary keys.
                            propertyNodes2.Add("ns=2;s=" + SimotionWriteConfig.UAaddress + SimotionWriteConfig.CUName + ".Params.2114[1]");
                            var cukeyday = SimotionWriteConfig.opcUaClient.ReadNodes(propertyNodes2.ToArray());
                            if (cukeyday != null) { result.CUdays = Convert.ToInt32(cukeyday[0].ToString()); }
                            // On a mismatch the loop moves on to the next Simotion row.
                            if (!LisenceOK)
                            {
                                continue;
                            }
                            result.lisenceok = true;
                            SimotionWriteConfig.opcUaClient.Disconnect();
                            break;
                        }
                        else
                        {
                            MethodLibrary.WriteLog(MySQL.Logpath, "读取SN OPC没有连接成功");
                        }

                    }

                }
                else
                {
                    MethodLibrary.WriteLog(MySQL.Logpath, "没有Simotion配置文件");
                }


            }
            catch (Exception Ex)
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "simotion检验key有误" + Ex);
                // Disconnects in the catch only when the client reports it is connected.
                if (SimotionWriteConfig.opcUaClient.Connected)
                {
                    SimotionWriteConfig.opcUaClient.Disconnect();
                }
            }
            return (result);
        }
        /// <summary>
        /// Checks non-Simotion rows with host:port addresses through PNUSS, asking the device for
        /// its serial by inverter type and stopping at the first match. CUdays is set to the
        /// constant 123 once the serial has been read, not taken from the device.
        /// </summary>
        static ResultFromDevice ChencklincenseByUSS(DataTable dt, string SNFromCU)
        {
            ResultFromDevice result = new ResultFromDevice();
            //filter out non-Simotion rows with port
            DataTable dtopcuas7 = dt.Clone();
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j][1].ToString() != "Simotion" && dt.Rows[j][2].ToString().Contains(":"))
                {
                    dtopcuas7.ImportRow(dt.Rows[j]);
                }
            }
            //get u16 SN
            if (dtopcuas7.Rows.Count > 0)
            {
                for (int i = 0; i < dtopcuas7.Rows.Count; i++)
                {
                    USSClientStruct InverterParameter = new USSClientStruct();
                    string[] Inverterip = dtopcuas7.Rows[i][2].ToString().Split(":");
                    InverterParameter.HostIP = Inverterip[0];
                    InverterParameter.HostPort = Inverterip[1];
                    InverterParameter.InverterType = dtopcuas7.Rows[i][1].ToString();


                    try
                    {
                        InverterParameter.USSpro = new PNUSS(InverterParameter.InverterType, InverterParameter.HostIP, InverterParameter.HostPort);
                        // The returned string array is compared like the other readers' values, so
                        // it needs at least 18 numeric entries.
                        string[] Dev2Return = InverterParameter.USSpro.SerialNo(InverterParameter.InverterType);
                        bool LisenceOK = CheckLisenceOK(SNFromCU, Dev2Return);
                        result.CUdays = 123;

                        if (LisenceOK)
                        {
                            result.lisenceok = true;

                            InverterParameter.USSpro.DisconnectDevice();
                            // Both break and continue pass through finally, so the device is
                            // disconnected on every iteration.
                            break;
                        }
                        else { continue; }
                    }
                    catch (Exception Ex)
                    {
                        MethodLibrary.WriteLog(MySQL.Logpath, "读取SN uss报错" + Ex);
                        InverterParameter.USSpro.DisconnectDevice();
                        continue;
                    }
                    finally
                    {
                        InverterParameter.USSpro.DisconnectDevice();
                    }
                }
            }
            else
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "没有Simotion配置文件");
            }
            return (result);
        }
        /// <summary>
        /// Bucket limits applied to the parameter 206 values in CheckPowerNumber: below Power1 is
        /// low, Power1 to Power2 small, Power2 to Power3 middle, above Power3 high.
        /// </summary>
        static double Power1 = 7.5;
        static double Power2 = 55d;
        static double Power3 = 250d;

        /// <summary>
        /// Count per power bucket; holds the allowances parsed from the key and also the counts
        /// found on the devices.
        /// </summary>
        struct Power
        {
            public int low;
            public int small;
            public int middle;
            public int high;
        }
        struct ResultByS7
        {
            public double[] Power;
            public string[] Vectroname;
        }
        static ResultByS7 PowerFilter(DataTable dt)
        {
            ResultByS7 resultfromcu = new ResultByS7();
            try
            {
                MethodLibrary.ParameterStruct[] VectorStruct;
                int inverternumber = 18;
                VectorStruct = new MethodLibrary.ParameterStruct[inverternumber];
                for (int k = 0; k < 18; k++)
                {
                    VectorStruct[k].InverterNo = 1;
                    VectorStruct[k].ParameterIndex = 19 - k;
                    VectorStruct[k].ParameterNo = "107";
                    VectorStruct[k].ParameterDataType = "i16";
                }

                for (int j = 0; j < dt.Rows.Count; j++)
                {

                }
            }
            catch (Exception Ex)
            {
                MethodLibrary.WriteLog(Program.LogPath, "读取功率有误" + Ex);
            }
            return (resultfromcu);
        }
        /// <summary>
        /// Turns the first 18 device values into text, each parsed as a 16-bit number and cast to a
        /// char, removes NUL characters, and compares the result with the key's device number
        /// exactly. Example: 65, 66 and sixteen zeros give "AB". Fewer than 18 entries or a
        /// non-numeric value throws to the caller.
        /// </summary>
        static bool CheckLisenceOK(string SNFromKEY, string[] SNFromDevice)
        {
            bool lisenceok = false;
            //assign key from cu

            string snfromdevice = null;
            for (int m = 0; m < 18; m++)
            {
                snfromdevice = snfromdevice + ((char)Convert.ToInt16(SNFromDevice[m]));
            }
            string SNDevice = snfromdevice.Replace("\0", "");
            if (SNFromKEY == SNDevice)
            {
                lisenceok = true;
            }
            else
            {
                MethodLibrary.WriteLog(MySQL.Logpath, "授权有问题" + SNFromKEY + "," + SNDevice);
            }
            return (lisenceok);
        }
        /// <summary>
        /// Rebuilds the key config table for OEM keys. The S7-addressed rows are written back
        /// without those that take a power bucket over the key's allowance, followed by the
        /// Simotion and host:port rows unchanged. A row is checked by connecting over S7 and
        /// reading the parameter 206 value of its drives.
        /// </summary>
        private static void CheckPowerNumber(Power powerfromkey)
        {
            DataTable dt = MySQL.ReadDataFromSQL(Program.SQLname, Program.SQLInverterConfig);
            DataTable dts7 = dt.Clone();
            DataTable dtopcua = dt.Clone();
            DataTable dtuss = dt.Clone();
            // The table is emptied before any reads, so only the rows written below are in it
            // afterwards.
            MySQL.TruncateTable(Program.SQLname, Program.SQLInverterConfigKey);
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j][1].ToString() == "Simotion" || dt.Rows[j][1].ToString() == "simotion")
                {
                    dts7.ImportRow(dt.Rows[j]);
                }
                if (dt.Rows[j][1].ToString() != "Simotion" && dt.Rows[j][2].ToString().Contains(":"))
                {
                    dtopcua.ImportRow(dt.Rows[j]);
                }
                if (!dt.Rows[j][2].ToString().Contains(":"))
                {
                    dtuss.ImportRow(dt.Rows[j]);
                }
            }

            if (dtuss.Rows.Count > 0)
            {
                Power powercu = new Power();
                ArrayList arr = new ArrayList();

                MethodLibrary.S7Struct tempreader = new MethodLibrary.S7Struct();

                try
                {
                    for (int i = 0; i < dtuss.Rows.Count; i++)
                    {
                        //define SimenSStruct
                        tempreader = new MethodLibrary.S7Struct();
                        tempreader.client = new S7Client();
                        tempreader.s7multivar = new S7MultiVar(tempreader.client);
                        // Each row's address is tried over S7 with rack 0 and slot 0; the type in
                        // column 1 decides the reads below.
                        tempreader.client.ConnectTo(dtuss.Rows[i][2].ToString().Trim(), 0, 0);
                        string sinamictype = dtuss.Rows[i][1].ToString();

                        if (tempreader.client.Connected)
                        {
                            // For S120, parameter 107 indices 0-17 give a type code per drive
                            // object and parameter 101 the matching drive object number; parameter
                            // 206 is read only for entries with code 11 or 12.
                            if (sinamictype == "S120")
                            {
                                MethodLibrary.WriteLog(Program.LogPath, "配置行数" + dtuss.Rows.Count.ToString());
                                int CUMAXcount = 18;
                                MethodLibrary.ParameterStruct[] ParaStruct = new MethodLibrary.ParameterStruct[CUMAXcount];
                                MethodLibrary.ParameterStruct[] ParaStructdriver = new MethodLibrary.ParameterStruct[CUMAXcount];

                                for (int j = 0; j < CUMAXcount; j++)
                                {
                                    ParaStruct[j] = new MethodLibrary.ParameterStruct();
                                    ParaStructdriver[j] = new MethodLibrary.ParameterStruct();
                                    ParaStruct[j].ParameterNo = "107";
                                    ParaStruct[j].InverterNo = 1;
                                    ParaStruct[j].ParameterDataType = "i16";
                                    ParaStruct[j].ParameterIndex = j;

                                    ParaStructdriver[j].ParameterNo = "101";
                                    ParaStructdriver[j].ParameterDataType = "u16";
                                    ParaStructdriver[j].ParameterIndex = j;
                                    ParaStructdriver[j].InverterNo = 1;
                                }

                                MethodLibrary.ReadWriteResult pnp = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, ParaStruct);
                                MethodLibrary.ReadWriteResult driver = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, ParaStructdriver);
                                for (int m = 0; m < pnp.Readresult.Count(); m++)
                                {
                                    if (pnp.Readresult[m].ToString() == "11" || pnp.Readresult[m].ToString() == "12")
                                    {
                                        MethodLibrary.ParameterStruct[] CUcurTemp = new MethodLibrary.ParameterStruct[1];

                                        // The drive object number read from parameter 101 at the
                                        // same index selects which drive's parameter 206 is read.
                                        CUcurTemp[0].InverterNo = Convert.ToInt16(driver.Readresult[m]);
                                        CUcurTemp[0].ParameterIndex = 0;
                                        CUcurTemp[0].ParameterNo = "206";
                                        CUcurTemp[0].ParameterDataType = "float";
                                        MethodLibrary.ReadWriteResult pncur = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, CUcurTemp);
                                        double tempcurrent = Convert.ToSingle(pncur.Readresult[0]);
                                        MethodLibrary.WriteLog(Program.LogPath, "功率大小是：" + tempcurrent.ToString());

                                        // Each value falls into one bucket: below 7.5, between 7.5
                                        // and 55, between 55 and 250, or above 250; a value
                                        // exactly equal to a limit matches none and is not
                                        // counted. Once a bucket's count exceeds the key's
                                        // allowance, the row index i is recorded. Example: with
                                        // powerfromkey.small 2, the third drive reading 30 adds i.
                                        if (tempcurrent < Power1) { powercu.low += 1; if (powercu.low > powerfromkey.low) { arr.Add(i); } continue; }
                                        if (tempcurrent > Power1 && tempcurrent < Power2) { powercu.small += 1; if (powercu.small > powerfromkey.small) { arr.Add(i); } continue; }
                                        if (tempcurrent > Power2 && tempcurrent < Power3) { powercu.middle += 1; if (powercu.middle > powerfromkey.middle) { arr.Add(i); } continue; }
                                        if (tempcurrent > Power3) { powercu.high += 1; if (powercu.high > powerfromkey.high) { arr.Add(i); } continue; }
                                    }
                                    else
                                    {
                                        // Drive objects with other type codes are skipped.
                                        continue;
                                    }
                                }
                                MethodLibrary.WriteLog(Program.LogPath, "超出轴数的值是：" + string.Join(",", arr.ToArray()));

                            }

                            // G120 reads parameter 206 from drive object 1 only; continue here
                            // moves on to the next configuration row.
                            if (sinamictype == "G120")
                            {
                                MethodLibrary.ParameterStruct[] CUcurTemp = new MethodLibrary.ParameterStruct[1];
                                CUcurTemp[0].InverterNo = 1;
                                CUcurTemp[0].ParameterIndex = 0;
                                CUcurTemp[0].ParameterNo = "206";
                                CUcurTemp[0].ParameterDataType = "float";
                                MethodLibrary.ReadWriteResult pncur = MethodLibrary.ReadInverterParameterwithIndexbyS7(tempreader, CUcurTemp);
                                double tempcurrent = Convert.ToSingle(pncur.Readresult[0]);
                                if (tempcurrent < Power1) { powercu.low += 1; if (powercu.low > powerfromkey.low) { arr.Add(i); } continue; }
                                if (tempcurrent > Power1 && tempcurrent < Power2) { powercu.small += 1; if (powercu.small > powerfromkey.small) { arr.Add(i); } continue; }
                                if (tempcurrent > Power2 && tempcurrent < Power3) { powercu.middle += 1; if (powercu.middle > powerfromkey.middle) { arr.Add(i); } continue; }
                                if (tempcurrent > Power3) { powercu.high += 1; if (powercu.high > powerfromkey.high) { arr.Add(i); } continue; }
                            }

                        }
                        else
                        {
                            MethodLibrary.WriteLog(Program.LogPath, "无法连接" + dtuss.Rows[i][2].ToString().Trim() + "请检查网络连接");
                        }
                    }
                    // Rows are removed from the highest recorded index down, so a removal does not
                    // shift the indices still to be removed; indices out of range are skipped.
                    for (int i = arr.Count - 1; i >= 0; i--)
                    {
                        int indexToRemove = (int)arr[i];
                        if (indexToRemove >= 0 && indexToRemove < dtuss.Rows.Count)
                        {
                            dtuss.Rows.RemoveAt(indexToRemove);
                        }
                    }
                    // The filtered S7 rows are written only after every row has been checked.
                    MySQL.WriteTableToSQL(Program.SQLname, Program.SQLInverterConfigKey, dtuss);
                }
                catch (Exception Ex)
                {
                    MethodLibrary.WriteLog(Program.LogPath, "写入数据库新配置表有误，" + Ex);
                    tempreader.client.Disconnect();
                }
                finally
                {
                    tempreader.client.Disconnect();
                }
            }
            else
            {
                MethodLibrary.WriteLog(Program.LogPath, "没有s7配置文档");
            }
            // Simotion and host:port rows are appended without any power filtering.
            if (dts7.Rows.Count > 0) { MySQL.WriteTableToSQL(Program.SQLname, Program.SQLInverterConfigKey, dts7); }
            if (dtopcua.Rows.Count > 0) { MySQL.WriteTableToSQL(Program.SQLname, Program.SQLInverterConfigKey, dtopcua); }
        }
        /// <summary>
        /// Sends one ICMP echo with the default timeout and returns true only on Success; any
        /// exception, such as a host that cannot be resolved, returns false.
        /// </summary>
        public static bool PingDevice(string ipAddress)
        {
            bool ok = false;
            Ping pingSender = new Ping();
            try
            {
                PingReply reply = pingSender.Send(ipAddress);
                if (reply.Status == IPStatus.Success)
                {
                    ok = true;
                }
                return ok;
            }
            catch { return ok; }
        }
    }

}
