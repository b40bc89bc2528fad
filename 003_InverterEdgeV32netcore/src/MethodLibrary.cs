/*
 * A static helper library for an edge program that talks to drive controllers through the Sharp7
 * S7 client. It writes daily log files and loads Excel sheets into DataTables. It reads and writes
 * drive parameters as four-byte big-endian slots, either in one multi-variable request or through
 * consecutive drive-area reads. It also sets the device clock, checks a licence key file against
 * values read from the device, programs trace recordings, restarts MySQL through cmd.exe and
 * filters DataTables. All logging goes through WriteLog into the directory held in
 * MethodLibLogpath, so that field must be set before any method can log. The device methods expect
 * an S7Struct whose client is connected and whose multi-variable helper was built on that client.
 */
using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Sharp7;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using static InverterEdgeV32netcore.MethodLibrary;
using Opc.Ua;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;

using System.Diagnostics;

namespace InverterEdgeV32netcore
{
    /// <summary>
    /// Every member except RemoveArray is static. The shared state is the log directory, the last
    /// logged text with its lock, and one decryptor instance.
    /// </summary>
    public class MethodLibrary
    {
         //定义日志地址
        public static string MethodLibLogpath;
        //定义记录日志info
        public static string MethodLibLoginfo;
        /// <summary>
        /// Holds the last text WriteLog actually wrote. A call with identical text is dropped, so a
        /// message repeated back to back appears once, while the sequence A, B, A logs all three.
        /// It is shared by all threads and read and written only under LogLock.
        /// </summary>
        public static string loginfo = "";
        public static readonly object LogLock = new object();
        /// <summary>
        /// One shared instance whose DesDecrypt turns the key-file lines into the plain text that
        /// CheckLicence compares and splits.
        /// </summary>
        private static Dec.Enc enc = new Dec.Enc();
        public struct DataToEvent
        {
            public ArrayList DataToSQL;
            public string VectorType;
            public string r2status;
        }

        /// <summary>
        /// Appends one timestamped line to a per-day file under path, creating the directory first.
        /// The comparison with loginfo and the update of loginfo run under the same lock, so two
        /// threads cannot both pass the duplicate check for the same text. The file calls have no
        /// try/catch, so an I/O failure reaches the caller.
        /// </summary>
        public static void WriteLog(string path, string info)
        {
            #region 将文字写入日志

            //判断（存储到日志文件的信息是否与最近一次存储到日志文件的内容相同）
            // One writer at a time: each call appends at the end it finds, so two threads at once
            // wrote over each other's line.
            lock (LogLock)
            if (loginfo != info)
            {
                // The path is used as given; an empty or null path becomes an empty string here
                // and fails at CreateDirectory.
                string path_Exist = $"{path}";
                // The eight-digit yyyyMMdd stamp in the name is what DelLog later cuts back out to
                // sort and delete old files.
                string log_path = $"Data_{DateTime.Now.ToLocalTime().ToString("yyyyMMdd")}" + ".txt";
                log_path = path_Exist + "//" + log_path;
                if (!Directory.Exists(path_Exist))
                {
                    Directory.CreateDirectory(path_Exist);
                }

                FileStream fs;
                // An existing file is opened for append with ReadWrite sharing, so another reader
                // can keep it open. A new file is created with default sharing.
                if (System.IO.File.Exists(log_path))
                {

                    // Open the file

                    fs = new FileStream(log_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                }
                else
                {

                    // Create the file

                    fs = new FileStream(log_path, FileMode.Create, FileAccess.Write);

                }

                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                // Line layout: the date, then the time with dashes between hours, minutes and
                // seconds, then the millisecond count unpadded (7 ms prints as 7, not 007), then
                // the separator and the text.
                sw.WriteLine(DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH-mm-ss") + " " + DateTime.Now.ToLocalTime().Millisecond.ToString() + "   ---   " + info);

                // Writer and stream are closed on every call, so no handle stays open between
                // writes, and the first write after midnight simply opens the next day's file.
                sw.Close();
                fs.Close();
                // This is updated only after the write succeeded, so text whose write threw is not
                // treated as already logged and can be tried again.
                loginfo = info;
            }

            #endregion
        }

        /// <summary>
        /// Keeps the LogValidity newest daily logs in path and deletes the others. It assumes every
        /// file in the directory follows WriteLog's Data_yyyyMMdd.txt naming.
        /// </summary>
        private static void DelLog(string path, int LogValidity)
        {

            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            ArrayList arrayList = new ArrayList();
            // Only the file names are collected; the dates come from the names, not from file
            // timestamps.
            foreach (FileInfo file_info in directoryInfo.GetFiles())
            {
                string filename = file_info.Name;
                // ReSharper disable once UnusedVariable
                string fullname = file_info.FullName;
                arrayList.Add(filename);
            }

            // Nothing is deleted until the count exceeds the limit. For example, five files with
            // LogValidity 3 leave two names to delete.
            if (arrayList.Count > LogValidity)
            {
                string[] LogNames = new string[arrayList.Count];
                for (int n = 0; n < arrayList.Count; n++)
                {
                    // Skips the five-character Data_ prefix and takes the eight date digits. A
                    // file name shorter than thirteen characters throws here.
                    LogNames[n] = arrayList[n].ToString().Substring(5, 8);
                }

                // yyyyMMdd strings sort in date order, so descending order puts the newest first,
                // and the entries from position LogValidity onward are the oldest.
                string[] LogNamesDesc = LogNames.OrderByDescending(x => x).ToArray();
                string[] TobeDel = new string[LogNamesDesc.Count() - LogValidity];
                if (LogNamesDesc.Count() >= LogValidity)
                {
                    // With five names and LogValidity 3, the inner loop copies entries 3 and 4
                    // into TobeDel while advancing n past the end, so the outer loop body runs
                    // once.
                    for (int n = LogValidity; n <= LogNamesDesc.Count(); n++)
                    {
                        for (int i = 0; i < TobeDel.Count(); i++)
                        {
                            TobeDel[i] = LogNamesDesc[n];
                            n++;
                        }
                    }
                }

                for (int n = 0; n < TobeDel.Count(); n++)
                {
                    // The file name is rebuilt from the date, so only files matching the WriteLog
                    // pattern are removed.
                    System.IO.File.Delete(path + "//Data_" + TobeDel[n] + ".txt");
                }
            }
        }

        /// <summary>
        /// Loads one sheet into a DataTable: the first row supplies column names, and each later
        /// existing row becomes a row of strings. A missing file or an unrecognised extension
        /// returns null without logging. Any exception is logged with the method name appended.
        /// </summary>
        public static DataTable ReadAnySheetofExcelFile(string filePath, int sheetIndex)
        {
            IWorkbook workbook = null; //新建IWorkbook对象  
            ISheet worksheet = null;
            DataTable data = null;
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    FileStream stream = fileInfo.OpenRead();
                    // The match is on the exact extension text, so .XLS or .csv leave the workbook
                    // null.
                    switch (fileInfo.Extension)
                    {
                        case ".xls":

                            workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(stream);   //xls数据读入workbook  

                            break;

                        case ".xlsx":

                            workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(stream);   //xlsx数据读入workbook  

                            break;

                        default:

                            stream.Close();

                            break;

                    }

                    stream.Close();

                }
                if (workbook != null)
                {
                    // GetSheetAt with an index past the last sheet throws, and the catch below
                    // handles it.
                    worksheet = workbook.GetSheetAt(sheetIndex);//读取指定索引的sheet  

                    data = new DataTable();

                    //由第一行取表的列名  

                    var firstRow = worksheet.GetRow(0);

                    // LastCellNum is one past the last header cell, so it serves as an exclusive
                    // bound and fixes the width used for every data row.
                    int cellCount = firstRow.LastCellNum;

                    for (int i = firstRow.FirstCellNum; i < cellCount; ++i)
                    {
                        // A missing header cell makes GetCell return null, and the property access
                        // then throws into the catch.
                        DataColumn column = new DataColumn(firstRow.GetCell(i).StringCellValue);
                        data.Columns.Add(column);
                    }


                    // Data starts on the row after the first physical row; LastRowNum is
                    // inclusive.
                    for (int i = worksheet.FirstRowNum + 1; i <= worksheet.LastRowNum; ++i)
                    {

                        var row = worksheet.GetRow(i);
                        // Rows that were never created in the sheet come back null and are skipped
                        // rather than added as empty rows.
                        if (row == null) continue;

                        DataRow dataRow = data.NewRow();

                        // Cells beyond the header width are ignored. A missing cell within it is
                        // stored as an empty string, and any other cell is stored as its ToString
                        // text.
                        for (int j = row.FirstCellNum; j < cellCount; ++j)
                        {
                            if (row.GetCell(j) == null) dataRow[j] = "";
                            else dataRow[j] = row.GetCell(j).ToString();
                        }

                        data.Rows.Add(dataRow);

                    }

                }
                return data;
            }
            catch (Exception ex)
            {

                WriteLog(MethodLibLogpath, ex.Message + "ReadAnySheetofExcelFile");
                // Returns whatever table existed when the exception occurred, or null if the
                // failure came before the table was created.
                return data;
            }
            finally
            {
                if (data != null)
                {
                    data.Dispose();
                }
                workbook = null;
                worksheet = null;
            }
        }

        //使用paramterstruct结构体来放置参数,驱动器序号最大1023，最小0，所以乘以1024，然后再加上序列，每个参数4字节,从132,2开始，设置为回写模式

        public struct ParameterStruct
        {
            public int InverterNo;//变频器序号
            /// <summary>
            /// Stored as text but parsed with Convert.ToInt32 before every device call, so it must
            /// be a decimal integer.
            /// </summary>
            public string ParameterNo;//参数号
            /// <summary>
            /// The read and write methods recognise only i16, u16, i32, u32 and float. Any other
            /// text is written as four zero bytes and reads back as a null entry.
            /// </summary>
            public string ParameterDataType;//参数长度
            /// <summary>
            /// Added to InverterNo times 1024 to form the item address in the multi-variable calls.
            /// For example, inverter 2, index 5 gives 2053.
            /// </summary>
            public int ParameterIndex;//索引号
            /// <summary>
            /// Parsed by the write path according to ParameterDataType, for example with
            /// Convert.ToSingle for float or Convert.ToUInt32 for u32.
            /// </summary>
            public string ParameterValue;//设置的值
            public bool IsBool;//是否是布尔变量
            public int BitBool;//变量是布尔类型时，取值的位置
        };
        /// <summary>
        /// Outcome of one read or write. result is 0 on success and 1 when the device status
        /// reports an error; the indexed read also uses 2 when some entry came back without a
        /// value.
        /// </summary>
        public struct ReadWriteResult
        {
            public string log;//记录日志地方
            public int result;//确认是否读取成功
            /// <summary>
            /// One string per requested item, in request order. It stays null when the call threw
            /// before decoding or, for the single-parameter range read, when the read failed.
            /// </summary>
            public string[] Readresult;//读到的数据值，结果
            public bool success;//确认是否返回成功值
        }
        /// <summary>
        /// Reads every parameter in one multi-variable request, each item four bytes, then decodes
        /// each slot by its data type. Only the first item's status decides success. An exception
        /// is logged and the result built so far is returned, with success false and Readresult
        /// null.
        /// </summary>
        public static MethodLibrary.ReadWriteResult ReadInverterParameterwithIndexbyS7(S7Struct ClientName, ParameterStruct[] Paramters)
        {
            MethodLibrary.ReadWriteResult result = new MethodLibrary.ReadWriteResult();
            string readloginfo = "读参数" + ClientName.ToString();
            result.log = readloginfo;
            int S7result, resultcode;
            // readdata starts as all nulls; entries are filled only on a successful read with a
            // known type, which the null check near the end relies on.
            string[] readdata = new string[Paramters.Count()];
            byte[][] databuffer = new byte[Paramters.Count()][];

            byte[] buffer = new byte[4];
            int paratemnunmber = 0;
            try
            {
                bool success;
                for (int n = 0; n < Paramters.Count(); n++)
                {
                    databuffer[n] = new byte[4];
                    paratemnunmber = Convert.ToInt32(Paramters[n].ParameterNo);
                    // Each item points at its own four-byte buffer, which the library fills in
                    // place on Read. Items added here stay in s7multivar for the Read that
                    // follows.
                    ClientName.s7multivar.Add(132, 2, paratemnunmber, Paramters[n].InverterNo * 1024 + Paramters[n].ParameterIndex, 4, ref databuffer[n]);

                }
                S7result = ClientName.s7multivar.Read();
                var resultconnectd = ClientName.client.ErrorText(ClientName.s7multivar.Results[0]);
                var resultresult = ClientName.s7multivar.Results[0];
                // ErrorText gives the library's text for the first status code; both that text and
                // the code must indicate success.
                if (resultconnectd == "OK" && resultresult == 0)
                {
                    resultcode = 0;
                    success = true;
                    readloginfo = "读取参数成功";
                    result.log = readloginfo;
                    for (int m = 0; m < Paramters.Count(); m++)
                    {
                        buffer = databuffer[m];
                        // Each slot arrives most significant byte first. Reversing it lets
                        // BitConverter read it on a little-endian host, and a 16-bit value then
                        // comes from the last two bytes of the slot. For example, 00 00 01 2C
                        // reads as 300.
                        Array.Reverse(buffer);
                        if (Paramters[m].ParameterDataType == "i16")
                        {
                            short int32data = BitConverter.ToInt16(buffer, 0);
                            readdata[m] = int32data.ToString();
                        }
                        if (Paramters[m].ParameterDataType == "u16")
                        {
                            UInt16 int32data = BitConverter.ToUInt16(buffer, 0);
                            readdata[m] = int32data.ToString();
                        }
                        if (Paramters[m].ParameterDataType == "i32")
                        {
                            Int32 int32data = BitConverter.ToInt32(buffer, 0);
                            readdata[m] = int32data.ToString();
                        }
                        if (Paramters[m].ParameterDataType == "u32")
                        {
                            UInt32 int32data = BitConverter.ToUInt32(buffer, 0);
                            readdata[m] = int32data.ToString();
                        }
                        if (Paramters[m].ParameterDataType == "float")
                        {
                            double int32data = BitConverter.ToSingle(buffer, 0);
                            // These two are kept at full precision because the trace setup uses
                            // them to compute the maximum recording time. Every other float is
                            // rounded to two decimals, so 3.14159 becomes 3.14.
                            if (Paramters[m].ParameterNo == "4720" || Paramters[m].ParameterNo == "4723")
                            {
                                readdata[m] = int32data.ToString();
                            }
                            else
                            {
                                //保存二位读值
                                readdata[m] = int32data.ToString("0.00");
                            }
                        }

                    }
                    if (Paramters[0].ParameterNo == "4705" && readdata[0] == "0")
                    {
                        WriteLog(MethodLibLogpath, "连接状态," + ClientName.client.Connected.ToString() + "，读写状态" + resultconnectd);
                    }
                }
                else
                {
                    success = false;
                    System.Collections.ArrayList arrayList = new ArrayList();
                    for (int j = 0; j < Paramters.Count(); j++)
                    {
                        arrayList.Add(Paramters[j].ParameterNo);
                    }
                    // The log line lists every requested parameter number joined with --- and the
                    // inverter number of the last item.
                    readloginfo = ClientName.client.Connected.ToString() + "," + resultconnectd + ",参数号：" + string.Join("---", (string[])arrayList.ToArray(typeof(string))) + ",最后一个参数InverterNO:" + Paramters[Paramters.Count() - 1].InverterNo.ToString();

                    resultcode = 1;
                    result.log = readloginfo;
                    WriteLog(MethodLibLogpath, result.log + "S7client连接状态=" + ClientName.client.Connected.ToString() + ",S7result=" + S7result.ToString());
                }

                //判断读取结果是否有读取到的数值，如果没有需要注明，如果有需要再进行确认结果
                for (int m = 0; m < Paramters.Count(); m++)
                {
                    // This check runs after both branches. After a failed read every entry is
                    // null, so the code ends as 2. After a good read, a type name outside the five
                    // known ones also gives 2 for that entry.
                    if (readdata[m] == null)
                    {
                        resultcode = 2;
                        readloginfo = Paramters?.ToString() + paratemnunmber.ToString() + "读取数据成功，但没有数值，检查数据类型的设置,S7client连接状态=" + ClientName.client.Connected.ToString() + ",S7result=" + S7result.ToString();
                        result.log = readloginfo;
                        success = false;
                    }

                }
                // The three result fields are set together here, so a throw anywhere above leaves
                // all of them at their defaults.
                result.result = resultcode;
                result.Readresult = readdata;
                result.success = success;
            }
            catch (Exception ex)
            {
                WriteLog(MethodLibLogpath, "读参数错误" + ex.ToString() + "," + ClientName.client?.ToString());
            }
            return result;

        }


        /// <summary>
        /// For each entry, reads indexnumber consecutive four-byte values starting at index 0
        /// through ReadDrvArea and decodes them like the indexed read, giving one result per entry.
        /// A failed entry keeps a default result with only its log set. An exception stops the loop
        /// and leaves the remaining entries at their defaults.
        /// </summary>
        public static MethodLibrary.ReadWriteResult[] ReadInverterParameterMaxbyS7(S7Struct ClientName, ParameterStruct[] Paramters, int indexnumber)
        {
            MethodLibrary.ReadWriteResult[] result = new MethodLibrary.ReadWriteResult[Paramters.Count()];
            string readloginfo = "读参数" + ClientName.ToString();
            int resultcode;
            string[] readdata = new string[indexnumber];
            bool success;
            // One buffer of indexnumber times four bytes is reused by every batch; each read
            // overwrites it before decoding.
            byte[] buffer = new byte[indexnumber * 4];
            string[][] readdatacount = new string[Paramters.Count()][];
            //读取多维参数
            try
            {
                for (int batchNo = 0; batchNo < Paramters.Count(); batchNo++)
                {
                    // Each entry gets its own string array, so results for different entries do
                    // not share storage even though the byte buffer is shared.
                    readdatacount[batchNo] = new string[indexnumber];
                    readdata = readdatacount[batchNo];
                    int ReadResult = ClientName.client.ReadDrvArea(Paramters[batchNo].InverterNo, Convert.ToInt32(Paramters[batchNo].ParameterNo), 0, indexnumber, 8, buffer);
                    // ReadDrvArea returns 0 when the read succeeded; any other code goes into the
                    // log below.
                    if (ReadResult == 0)
                    {
                        resultcode = 0;
                        success = true;
                        for (int j = 0; j < indexnumber; j++)
                        {
                            byte[] buffer1 = new byte[4];
                            for (int k = 0; k < 4; k++)
                            {
                                // Value j occupies bytes 4j to 4j+3 of the buffer, so value 2 is
                                // bytes 8 to 11.
                                buffer1[k] = buffer[k + 4 * j];
                            }

                            Array.Reverse(buffer1);
                            if (Paramters[batchNo].ParameterDataType == "i16")
                            {
                                short result1 = BitConverter.ToInt16(buffer1, 0);
                                readdata[j] = result1.ToString();
                            }
                            if (Paramters[batchNo].ParameterDataType == "u16")
                            {
                                UInt16 result1 = BitConverter.ToUInt16(buffer1, 0);
                                readdata[j] = result1.ToString();
                            }
                            if (Paramters[batchNo].ParameterDataType == "i32")
                            {
                                Int32 result1 = BitConverter.ToInt32(buffer1, 0);
                                readdata[j] = result1.ToString();
                            }
                            if (Paramters[batchNo].ParameterDataType == "u32")
                            {
                                UInt32 result1 = BitConverter.ToUInt32(buffer1, 0);
                                readdata[j] = result1.ToString();
                            }
                            if (Paramters[batchNo].ParameterDataType == "float")
                            {
                                double result1 = BitConverter.ToSingle(buffer1, 0);

                                readdata[j] = result1.ToString("0.00");
                            }
                        }
                        readdatacount[batchNo] = readdata;
                        result[batchNo].Readresult = readdata;
                        result[batchNo].success = success;
                        result[batchNo].result = resultcode;
                    }
                    else
                    {
                        success = false;
                        readloginfo = ClientName.client?.ToString() + "," + Paramters[0].ParameterNo + "," + Paramters[0].InverterNo.ToString() + "参数读写错误,函数ReadInverterParameterwithIndexbyS7";
                        resultcode = 1;

                        result[batchNo].log = readloginfo;
                        WriteLog(MethodLibLogpath, result[batchNo].log + "S7client连接状态=" + ClientName.client.Connected.ToString() + ",S7result=" + ReadResult.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(MethodLibLogpath, "批量读参数错误" + ex.ToString() + "," + ClientName.client?.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads indexnumber consecutive values of one parameter from StartIndex in a single
        /// ReadDrvArea call. Decoding matches the batch read, but floats keep four decimals, so
        /// 1.23456 becomes 1.2346. On failure Readresult stays null, and the return code with its
        /// ErrorText goes to the log.
        /// </summary>
        public static MethodLibrary.ReadWriteResult ReadInverterParameterMaxbyS7Single(S7Struct ClientName, ParameterStruct Paramters, int StartIndex, int indexnumber)
        {
            ArrayList readdata = new ArrayList();
            MethodLibrary.ReadWriteResult result = new ReadWriteResult();
            string readloginfo = "读参数" + ClientName.ToString();
            int resultcode;
            bool success;

            // The buffer must hold four bytes per requested value; indexnumber 0 gives an empty
            // buffer and an empty result array.
            byte[] buffer = new byte[indexnumber * 4];
            //读取多维参数
            try
            {
                int ReadResult = ClientName.client.ReadDrvArea(Paramters.InverterNo, Convert.ToInt32(Paramters.ParameterNo), StartIndex, indexnumber, 8, buffer);
                if (ReadResult == 0)
                {
                    string[] readdata1 = new string[indexnumber];
                    resultcode = 0;
                    success = true;
                    for (int j = 0; j < indexnumber; j++)
                    {
                        byte[] buffer1 = new byte[4];
                        for (int k = 0; k < 4; k++)
                        {
                            buffer1[k] = buffer[k + 4 * j];
                        }

                        Array.Reverse(buffer1);
                        if (Paramters.ParameterDataType == "i16")
                        {
                            short result1 = BitConverter.ToInt16(buffer1, 0);
                            readdata1[j] = result1.ToString();
                        }
                        if (Paramters.ParameterDataType == "u16")
                        {
                            UInt16 result1 = BitConverter.ToUInt16(buffer1, 0);
                            readdata1[j] = result1.ToString();
                        }
                        if (Paramters.ParameterDataType == "i32")
                        {
                            Int32 result1 = BitConverter.ToInt32(buffer1, 0);
                            readdata1[j] = result1.ToString();
                        }
                        if (Paramters.ParameterDataType == "u32")
                        {
                            UInt32 result1 = BitConverter.ToUInt32(buffer1, 0);
                            readdata1[j] = result1.ToString();
                        }
                        if (Paramters.ParameterDataType == "float")
                        {
                            double result1 = BitConverter.ToSingle(buffer1, 0);
                            readdata1[j] = result1.ToString("0.0000");
                        }
                    }
                    result.Readresult = readdata1;
                }
                else
                {
                    success = false;
                    readloginfo = ClientName.client?.ToString() + "," + Paramters.ParameterNo + "," + Paramters.InverterNo.ToString() + "参数读写错误,函数ReadInverterParameterwithIndexbyS7";
                    resultcode = 1;
                    WriteLog(MethodLibLogpath, "批量读取参数失败，result值是：" + ReadResult.ToString() + ClientName.client.ErrorText(ReadResult) + "对象号：" + Paramters.InverterNo.ToString() + "参数号：" + Convert.ToInt32(Paramters.ParameterNo).ToString() + "数量，" + indexnumber.ToString());
                }
                // Set after both branches, so only an exception leaves success false together with
                // result 0.
                result.success = success;
                result.result = resultcode;
            }
            catch (Exception ex)
            {
                WriteLog(MethodLibLogpath, "批量读参数错误" + ex.ToString() + "," + ClientName.client?.ToString());
            }
            return result;
        }

        /// <summary>
        /// Packs each value into a four-byte big-endian slot, using the same address scheme as the
        /// indexed read, and sends them all in one multi-variable write. As with the read, only the
        /// first item's status sets success. The local loginfo here is separate from the static one
        /// that WriteLog compares against.
        /// </summary>
        public static MethodLibrary.ReadWriteResult WriteInverterParameterwithIndexbyS7(S7Struct ClientName, ParameterStruct[] Paramters)
        {
            MethodLibrary.ReadWriteResult result = new MethodLibrary.ReadWriteResult();
            byte[] writedatabuffer = new byte[2];
            byte[][] databuffer = new byte[Paramters.Count()][];
            int S7result;
            string loginfo = "WriteInverterParameterwithIndexbyS7" + ClientName.client?.ToString();
            result.log = loginfo;
            try
            {
                // Every slot starts as four zero bytes before any type-specific packing.
                for (int i = 0; i < Paramters.Count(); i++)
                {
                    databuffer[i] = new byte[4];
                }
                for (int j = 0; j < Paramters.Count(); j++)
                {
                    if (Paramters[j].ParameterDataType == "u16")
                    {
                        // A 16-bit value goes in the last two bytes: the little-endian pair lo,
                        // hi, 0, 0 reversed becomes 0, 0, hi, lo. For example, 300 is sent as 00
                        // 00 01 2C, the layout the reader expects.
                        writedatabuffer = BitConverter.GetBytes(Convert.ToInt16(Paramters[j].ParameterValue));
                        databuffer[j][0] = writedatabuffer[0];
                        databuffer[j][1] = writedatabuffer[1];
                        databuffer[j][2] = 0;
                        databuffer[j][3] = 0;
                        Array.Reverse(databuffer[j]);
                    }
                    if (Paramters[j].ParameterDataType == "i16")
                    {
                        writedatabuffer = BitConverter.GetBytes(Convert.ToInt16(Paramters[j].ParameterValue));
                        // Same slot layout as u16, built directly without a reverse.
                        databuffer[j][0] = 0;
                        databuffer[j][1] = 0;
                        databuffer[j][2] = writedatabuffer[1];
                        databuffer[j][3] = writedatabuffer[0];
                       
                    }
                    if (Paramters[j].ParameterDataType == "float")
                    {
                        // Copying the four bytes in reverse order turns the host's little-endian
                        // float into big-endian. For example, 1.0f, stored as 00 00 80 3F in
                        // memory, is sent as 3F 80 00 00.
                        writedatabuffer = BitConverter.GetBytes(Convert.ToSingle(Paramters[j].ParameterValue));
                        databuffer[j][0] = writedatabuffer[3];
                        databuffer[j][1] = writedatabuffer[2];
                        databuffer[j][2] = writedatabuffer[1];
                        databuffer[j][3] = writedatabuffer[0];
                    }
                    if (Paramters[j].ParameterDataType == "i32")
                    {
                        writedatabuffer = BitConverter.GetBytes(Convert.ToInt32(Paramters[j].ParameterValue));
                        databuffer[j][0] = writedatabuffer[3];
                        databuffer[j][1] = writedatabuffer[2];
                        databuffer[j][2] = writedatabuffer[1];
                        databuffer[j][3] = writedatabuffer[0];
                    }
                    if (Paramters[j].ParameterDataType == "u32")
                    {
                        writedatabuffer = BitConverter.GetBytes(Convert.ToUInt32(Paramters[j].ParameterValue));
                        databuffer[j][0] = writedatabuffer[3];
                        databuffer[j][1] = writedatabuffer[2];
                        databuffer[j][2] = writedatabuffer[1];
                        databuffer[j][3] = writedatabuffer[0];
                    }

                    // A type outside the five leaves this slot as four zero bytes, and the slot is
                    // still added and written.
                    int paramertNumber = Convert.ToInt32(Paramters[j].ParameterNo);
                    ClientName.s7multivar.Add(132, 2, paramertNumber, Paramters[j].InverterNo * 1024 + Paramters[j].ParameterIndex, 4, ref databuffer[j]);
                }
                // The return value of Write is not used; success is judged from Results[0] below.
                ClientName.s7multivar.Write();
                var readresult = ClientName.client.ErrorText(ClientName.s7multivar.Results[0]);
                if (readresult == "OK" && ClientName.s7multivar.Results[0] == 0)
                {
                    S7result = 0;
                    result.success = true;
                    loginfo = Paramters?.ToString() + "写入参数成功";
                    result.log = loginfo;

                }
                else
                {
                    // The failure message names only the first parameter number of the batch.
                    loginfo = "写入参数错误，status=" + readresult + ",错误代码，" + ClientName.s7multivar.Results[0].ToString() + "，参数号第一个" + Paramters[0].ParameterNo;

                    S7result = 1;
                    result.success = false;
                    result.log = loginfo;
                    WriteLog(MethodLibLogpath, result.log);
                }
                result.result = S7result;
            }
            catch (Exception ex)
            {
                WriteLog(MethodLibLogpath, "写参数错误" + ex.ToString() + ClientName.client?.ToString());
            }
            return result;
        }

        /// <summary>
        /// Sends the host clock to inverter object 1 as whole days since a fixed start date plus
        /// milliseconds since local midnight, but only when parameter 3100 index 0 reads 1. A
        /// failed read or a failed write is logged as a failed sync.
        /// </summary>
        public static void SynchronizationInverterSystemTime(S7Struct ClientName)
        {
            string loginfo = "同步时间";
            // The fixed start date is converted from the local zone into a zone looked up by id,
            // so the day count is measured against that converted instant.
            DateTime startTime = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.FindSystemTimeZoneById("China Standard Time"));//1970/1/1时间
            var UTC = DateTime.Now.ToLocalTime();
            // Floor keeps only completed days.
            uint day = Convert.ToUInt32(Math.Floor((UTC - startTime).TotalDays));

            // Milliseconds since midnight. For example, 13:05:02.250 gives 46800000 + 300000 +
            // 2000 + 250 = 47102250, which stays below one day's 86400000 and fits the u32 field.
            uint millisecond = Convert.ToUInt32((UTC.Hour) * 3600000 + (UTC.Minute) * 60000 + (UTC.Second) * 1000 + UTC.Millisecond);

            ReadWriteResult paramtersresult = new ReadWriteResult();
            ReadWriteResult parametersresult1 = new ReadWriteResult();

            ParameterStruct[] parameters1 = new ParameterStruct[1];
            ParameterStruct[] parameters2 = new ParameterStruct[2];
            parameters1[0].ParameterNo = "3100";
            parameters1[0].ParameterIndex = 0;
            parameters1[0].ParameterDataType = "u16";
            parameters1[0].InverterNo = 1;
            parameters1[0].ParameterValue = "1";

            parameters2[1].ParameterNo = "3101";
            parameters2[1].ParameterIndex = 0;
            parameters2[1].ParameterDataType = "u32";
            parameters2[1].InverterNo = 1;
            parameters2[1].ParameterValue = millisecond.ToString();

            // Index 1 of 3101 carries the day count and index 0 the milliseconds; both go out in
            // one write.
            parameters2[0].ParameterNo = "3101";
            parameters2[0].ParameterIndex = 1;
            parameters2[0].ParameterDataType = "u32";
            parameters2[0].InverterNo = 1;
            parameters2[0].ParameterValue = day.ToString();
            {
                paramtersresult = (ReadInverterParameterwithIndexbyS7(ClientName, parameters1));
                // The write happens only when the gate parameter reads exactly 1; any other value
                // skips it without a log line.
                if (paramtersresult.Readresult[0] == "1")
                {
                    parametersresult1 = WriteInverterParameterwithIndexbyS7(ClientName, parameters2);
                    loginfo = parametersresult1.log + "同步时间";
                    WriteLog(MethodLibLogpath, loginfo);
                }

                // parametersresult1 keeps result 0 when the write was skipped, so only a failed
                // read or a failed write reaches this branch.
                if ((paramtersresult.result != 0) || (parametersresult1.result != 0))
                {
                    paramtersresult.log = "时间同步失败";
                    loginfo = paramtersresult.log;
                    WriteLog(MethodLibLogpath, loginfo);
                }
            }
        }

        /// <summary>
        /// Checks the licence key file against values read from inverter object 1: parameter 2114
        /// index 1 and twenty u16 characters at 7758 indices 0 to 19. The decrypted key lines must
        /// match these values; then an expiry date and an allowance of counted days decide success.
        /// The key file needs at least two lines, and if it has exactly two, a third line is
        /// appended.
        /// </summary>
        public static MethodLibrary.ReadWriteResult CheckLicence(string KeyPath, S7Struct ClientName)
        {
            MethodLibrary.ReadWriteResult result = new ReadWriteResult();
            bool succeed;
            string cupasswordstring1 = null;

            string IDLicenceresign, IDLicence, resignKey, resigncupassword;
            ParameterStruct[] parameters18 = new ParameterStruct[21];
            parameters18[0].ParameterNo = "2114";
            parameters18[0].ParameterDataType = "u32";
            parameters18[0].InverterNo = 1;
            parameters18[0].ParameterIndex = 1;
            for (int i = 1; i <= 20; i++)
            {
                parameters18[i].ParameterNo = "7758";
                parameters18[i].ParameterDataType = "u16";
                parameters18[i].InverterNo = 1;
                parameters18[i].ParameterIndex = i - 1;
            }
            // Item 0 is the 2114 reading and items 1 to 20 are the 7758 characters, so Readresult
            // has 21 entries.
            MethodLibrary.ReadWriteResult readresult = ReadInverterParameterwithIndexbyS7(ClientName, parameters18);

            IDLicence = readresult.Readresult[0];
            for (int i = 1; i < readresult.Readresult.Count(); i++)
            {
                // Each u16 value becomes one character. For example, 65, 66, 0, 0 give AB once the
                // NUL characters are stripped on the next line.
                cupasswordstring1 = cupasswordstring1 + ((char)Convert.ToInt16(readresult.Readresult[i])).ToString();
            }
            cupasswordstring1 = cupasswordstring1.Replace("\0", "");
            // Reader and writer share one stream. Once the reader has reached the end, anything
            // the writer outputs lands after the existing lines.
            FileStream inputLicenceStream = new FileStream(KeyPath, FileMode.Open);
            StreamReader inputLicenceStreamReader = new StreamReader(inputLicenceStream);
            StreamWriter writeLicenceStreamWriter = new StreamWriter(inputLicenceStream);
            System.Collections.Generic.List<string> nums = new System.Collections.Generic.List<string>();


            string str1;
            while ((str1 = inputLicenceStreamReader.ReadLine()) != null)
            {
                nums.Add(str1);
            }
            //文件的第一行是序列号表明现在给哪个设备加密
            IDLicenceresign = nums[0].ToString();
            //文件的第2行是硬件序列号
            resignKey = nums[1].ToString();
            //如果到期的时间为null的话则将目前Cu中密码保存为软件授权时间
            if (nums.Count <= 2)
            {
                // With only two lines, the current 2114 reading is appended on a new line and used
                // as the third value for this call.
                nums.Add(IDLicence);
                resigncupassword = nums[2];
                writeLicenceStreamWriter.Write(Environment.NewLine);
                writeLicenceStreamWriter.Write(nums[2]);
            }
            else
            {
                resigncupassword = nums[2];
            }
            // Closing the writer flushes the appended line before the shared stream is closed.
            writeLicenceStreamWriter.Close();
            inputLicenceStreamReader.Close();
            inputLicenceStream.Close();

            // The first line decrypts to an identity string followed by an eight-character key.
            // That key must equal the first eight characters of the decrypted second line.
            string KeyInformation = enc.DesDecrypt(IDLicenceresign);
            string KeyData = KeyInformation.Substring(KeyInformation.Length - 8);

            // Everything before those last eight characters must equal the string assembled from
            // parameter 7758.
            string cuIDLicenceresign = KeyInformation.Substring(0, KeyInformation.Length - 8);
            //解密后可以获得ID信息：确认此密钥对应的硬件是否和插入dongle匹配
            string licenceresign = enc.DesDecrypt(resignKey).Substring(0, 8);
            //确认文件的硬件ID和Cu序列号时候匹配
            if (KeyData == licenceresign && cuIDLicenceresign == cupasswordstring1)
            {
                string getresign, getresign1, getresign2;
                // The decrypted second line is split by position: characters 8 to 17 are the
                // expiry date text, and the remainder is the allowed day count.
                getresign1 = enc.DesDecrypt(resignKey).Substring(8, 10);//授权文件到期时间
                getresign2 = enc.DesDecrypt(resignKey).Substring(18);//授权文件限制可用天数
                getresign = enc.DesDecrypt(resigncupassword);//Cu里面的日期时间
                int cutimenumber = Convert.ToInt32(IDLicence);
                // Counts how far the 2114 reading has advanced past the stored third value. For
                // example, a reading of 520 against a stored 400 gives 120.
                int cutimenumber1 = cutimenumber - Convert.ToInt32(getresign);//cu已经运行的时间天数
                DateTime cutime, cutime1;//插入时间，硬件KEY中的时间
                TimeSpan ts;
                int cutime2;//剩余时间
                // Today's date with no time part. Since the expiry date is also parsed at
                // midnight, TotalDays is a whole number; an expiry ten days away gives 10.
                cutime = Convert.ToDateTime(DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd"));
                cutime1 = Convert.ToDateTime(getresign1);
                ts = cutime1.Subtract(cutime);
                cutime2 = Convert.ToInt32(ts.TotalDays.ToString());
                string psw = "";
                result.Readresult = new string[1];
                // The two warnings below can both fire; the later one overwrites Readresult[0] and
                // the log. Success is decided only by the final if/else.
                if (cutime2 <= 30 && cutime2 > 0)
                {
                    psw = "授权还有" + cutime2 + "天即将到期，请重新购买授权";
                    result.Readresult[0] = psw;
                    result.log = psw;
                    WriteLog(MethodLibLogpath, result.log);
                }
                // For example, an allowance of 365 with 340 days counted gives a warning of 25
                // days left.
                if (cutimenumber1 >= Convert.ToInt32(getresign2) - 30)
                {
                    psw = "授权还有" + (Convert.ToInt32(getresign2) - cutimenumber1) + "天即将到期，请重新购买授权";
                    result.Readresult[0] = psw;
                    result.log = psw;
                    WriteLog(MethodLibLogpath, result.log);
                }
                if (cutime2 <= 0)
                {
                    // Reached when the expiry date is today or already past.
                    psw = "授权到期，请重新购买授权";
                    result.Readresult[0] = psw;
                    succeed = false;
                    result.success = succeed;
                    result.log = psw;
                    WriteLog(MethodLibLogpath, result.log);
                }
                /// 日期-时间戳=天数
                if (cutimenumber1 >= Convert.ToInt32(getresign2))
                {
                    // The counted days have reached the allowance; logging for this case happens
                    // in the else branch below.
                    psw = "授权到期，请重新购买授权";
                    result.Readresult[0] = psw;
                    succeed = false;
                    result.success = succeed;
                    result.log = psw;
                }
                ///有效授权时间
                if ((cutime2 > 0) && cutimenumber1 < Convert.ToInt32(getresign2))
                {
                    // Success needs both a future expiry date and unused days. Otherwise the else
                    // branch replaces any earlier message with the two numbers run together after
                    // the prefix, so 0 and 370 print as 0370.
                    succeed = true;
                    result.success = succeed;
                    result.log = psw;
                    WriteLog(MethodLibLogpath, result.log);
                }
                else
                {
                    succeed = false;
                    psw = "有效期" + cutime2 + cutimenumber1;
                    result.Readresult[0] = psw;
                    result.success = succeed;
                    result.log = psw;
                    WriteLog(MethodLibLogpath, result.log);
                }
            }
            else
            {
                // On a mismatch the log shows the compared key and identity strings side by side,
                // and Readresult stays null.
                succeed = false;
                result.success = succeed;
                string enterip = "装置ID" + KeyData + "装置ID" + licenceresign + "KEYSN" + cuIDLicenceresign + "硬件SN" + cupasswordstring1;
                result.log = enterip;
                WriteLog(MethodLibLogpath, result.log);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Builds a ParameterStruct suited to reads: ParameterValue, IsBool and BitBool stay at
        /// their defaults (null, false and 0).
        /// </summary>
        public static MethodLibrary.ParameterStruct WriteParametersStruct(int VectorNo, string ParameterNo, string DataType, int index)
        {
            return new MethodLibrary.ParameterStruct() { InverterNo = VectorNo, ParameterNo = ParameterNo, ParameterDataType = DataType, ParameterIndex = index };
        }

        /// <summary>
        /// Returns a copy without the first element equal to stringindex; later duplicates remain,
        /// and an absent value gives an unchanged copy. Unlike the rest of the class, it needs an
        /// instance. A null element in array throws at ToString.
        /// </summary>
        public string[] RemoveArray(string[] array, string stringindex)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(array[i].ToString());
            }
            list.Remove(stringindex);
            return list.ToArray();
        }

        /// <summary>
        /// Returns bit number index of value. The shift moves that bit to the lowest position, and
        /// the last binary digit is read. For example, value 10 (1010) with index 1 gives 5 (101),
        /// so the result is 1.
        /// </summary>
        public static int GetbitValue(int value, int index)
        {
            string binary = Convert.ToString(value >> index, 2);
            return Convert.ToInt16(binary.Substring(binary.Length - 1, 1));
        }

        /// <summary>
        /// Maps x inversely onto the range Min to Max: Min gives 1 and Max gives 0, so x 25 between
        /// 0 and 50 gives 0.5. Above Max the result is 0.01 rather than 0; below Min it is 1.
        /// </summary>
        public static float GetPercent(float x, float Max, float Min)
        {
            if (x > Max)
            {
                return 0.01f;
            }
            if (x < Min)
            {
                return 1f;
            }
            return 1f - (x - Min) / (Max - Min);
        }

        /// <summary>
        /// Busy-waits by polling the clock until more than ms milliseconds have passed, keeping the
        /// calling thread running throughout. A negative ms returns after the first check.
        /// </summary>
        public static void Delayms(int ms)
        {
            DateTime startTime = DateTime.Now.ToLocalTime();
            TimeSpan elapsed;
            do
            {
                elapsed = DateTime.Now.ToLocalTime() - startTime;
            } while (!(elapsed.TotalMilliseconds > ms));
        }

        public static void RealdataTime()
        {
            List<string> months = new List<string>();
            for (int i = 0; i < 12; i++)
            {
                // The first seven characters of yyyy_MM_dd are the year and month; this repeats
                // for the current month and the next eleven.
                months.Add(DateTime.Now.ToLocalTime().AddMonths(i).ToString("yyyy_MM_dd").Substring(0, 7));
            }
        }

        /// <summary>
        /// Makes sure rtPath holds fileName, copying it from tpDir when the directory or the file
        /// is missing. Overwrite false means an existing copy is never replaced, and a missing
        /// template makes Copy throw.
        /// </summary>
        private static void CheckforFile(string rtPath, string tpDir, string fileName)
        {
            if (!Directory.Exists(rtPath))
            {
                Directory.CreateDirectory(rtPath);
                System.IO.File.Copy(Path.Combine(tpDir, fileName), Path.Combine(rtPath, fileName), false);
                return;
            }
            if (!System.IO.File.Exists(rtPath + "//" + fileName))
            {
                System.IO.File.Copy(Path.Combine(tpDir, fileName), Path.Combine(rtPath, fileName), false);
            }
        }

        #region S7结构体
        /// <summary>
        /// Pairs a client with the multi-variable helper built on it. Because this is a struct, a
        /// copy holds the same two objects, so items added through one copy end up in the same
        /// helper.
        /// </summary>
        public struct S7Struct
        {
            public S7Client client;
            public S7MultiVar s7multivar;
        };
        #endregion


        #region 用户定义结构体

        public struct UserDefinedStruct
        {
            public string DeviceName;
            public string VectorName;
            public UserParameters[] UserCU;
        };
        public struct UserParameters
        {
            public string CUName;
            public string CUIP;
            public List<int> VectorNumbers;//装置包含的Vectro数量
            public S7Struct UserS7Client;
            public ParameterStruct[] parameters;
        }
        /// <summary>
        /// Column-wise parameter lists; entries at the same position in each list describe one
        /// parameter.
        /// </summary>
        public struct UserDefindParameters
        {
            public List<string> parameterNo;
            public List<int> parameterIndex;
            public List<int> InverterNO;
            public List<string> parameterDataType;
            public List<bool> IsBool;
            public List<int> BoolBit;//代表是布尔变量型（第几位）
        };
        #endregion

        #region trace定义结构体
        /// <summary>
        /// Configuration for one trace recording, as read by Trace1Function and Trace2Function. The
        /// four signal arrays run in parallel, one entry per recorded signal.
        /// </summary>
        public struct Trace
        {
            public string[] TraceSignal;//采集的信号
            public string[] TraceSignalType;
            public int[] TraceSignalIndex;
            public int[] TraceSignalInverterNO;//变频器编号

            /// <summary>
            /// Text parsed as a float, both for the comparison with the computed maximum and for
            /// the write to 4721.
            /// </summary>
            public string RecordTime;//采样时间
            public int TraceType;//触发类型
            public string TriggerVariable;//触发变量
            /// <summary>
            /// Parsed as a float and compared with the same computed maximum as RecordTime before
            /// it is written.
            /// </summary>
            public string Pretrigger;//预触发时间
            public int BitMask;//触发启动限制
            public int BitPattern;//触发启动掩码
            public int TriggerInverterNO;//触发触发变频器编号

            public string TriggerThread;//触发阈值
            public string MinTriggerThread;//触发窗口最小阈值
            public string MaxTriggerThread;//触发窗口最大阈值

        }

        #endregion
        public struct TraceStruct
        {
            public string DeviceName;
            public ArrayList VectorName;
            public ArrayList VectorType;
            public ArrayList TraceInverterNo;//自定义用
            public int TraceByCustomer;//自定义用
            public S7Struct TraceS7Client;//自定义用
            public string speed;
        }

        /// <summary>
        /// Connects a new client and programs a recording on object 1 with a fixed configuration
        /// that replaces the caller's, except for Pretrigger and the thresholds. It reads the state
        /// and 4721, writes 0 to 4700, fills the eight signal slots 4730 to 4737, sets the channels
        /// and the record time, and checks that time against a computed maximum. It then writes the
        /// trigger and pretrigger, writes 1 to 4700, waits a second and reads 4705 again.
        /// Exceptions inside the try are logged.
        /// </summary>
        public static void Trace1Function(S7Struct TraceS7client, Trace Traceparamters)
        {
            // TraceS7client is a copy, so the new client and helper exist only for this call and
            // are not handed back to the caller.
            TraceS7client.client = new S7Client();//客户端连接
            TraceS7client.s7multivar = new S7MultiVar(TraceS7client.client);
            TraceS7client.client.ConnectTo("192.168.169.26", 0, 0);
            int traceLength = 5;
            Traceparamters.TraceSignal = new string[traceLength];
            Traceparamters.TraceSignalType = new string[traceLength];
            Traceparamters.TraceSignalInverterNO = new int[traceLength];
            Traceparamters.TraceSignalIndex = new int[traceLength];
            Traceparamters.RecordTime = "500";
            Traceparamters.TraceType = 8;
            Traceparamters.BitMask = 8;
            Traceparamters.BitPattern = 8;
            Traceparamters.TriggerInverterNO = 1;
            Traceparamters.TriggerVariable = "2139";

            for (int i = 0; i < traceLength; i++)
            {

                // The signals are parameter numbers 70 to 74, all on inverter 2 at index 0.
                Traceparamters.TraceSignal[i] = (70 + i).ToString();
                Traceparamters.TraceSignalInverterNO[i] = 2;
                Traceparamters.TraceSignalIndex[i] = 0;
            }

            //增加判断CU是否启动了程序
            ParameterStruct[] parameters1 = new ParameterStruct[1];
            // This 4705 request is reused at the end to read the state after recording is started.
            parameters1[0].InverterNo = 1;
            parameters1[0].ParameterNo = "4705";
            parameters1[0].ParameterDataType = "i16";
            parameters1[0].ParameterIndex = 0;
            ReadWriteResult CUstate = ReadInverterParameterwithIndexbyS7(TraceS7client, parameters1);

            //增加判断采样时间是否在最大采样时间内
            ParameterStruct[] parameters1_2 = new ParameterStruct[1];
            parameters1_2[0].InverterNo = 1;
            parameters1_2[0].ParameterNo = "4721";
            parameters1_2[0].ParameterDataType = "float";
            parameters1_2[0].ParameterIndex = 0;
            
            ReadInverterParameterwithIndexbyS7(TraceS7client, parameters1_2);
            try
            {
                ParameterStruct[] parameters1_1 = new ParameterStruct[1];
                parameters1_1[0].InverterNo = 1;
                parameters1_1[0].ParameterNo = "4700";
                parameters1_1[0].ParameterDataType = "i16";
                parameters1_1[0].ParameterIndex = 0;
                parameters1_1[0].ParameterValue = "0";
                // 4700 is set to 0 before the configuration writes; the same array is written
                // again with 1 once everything is set.
                WriteInverterParameterwithIndexbyS7(TraceS7client, parameters1_1);

                ParameterStruct[] parameters2 = new ParameterStruct[8];
                for (int i = 0; i < traceLength; i++)
                {
                    parameters2[i].InverterNo = 1;
                    parameters2[i].ParameterNo = (4730 + i).ToString();
                    parameters2[i].ParameterDataType = "u32";
                    parameters2[i].ParameterIndex = 0;

                    // Each slot packs the parameter number, a six-bit inverter number and a
                    // ten-bit index into one u32 by joining binary strings. This equals p*65536 +
                    // inv*1024 + idx when inv < 64 and idx < 1024; for example, 70, 2, 0 gives
                    // 4587520 + 2048 = 4589568.
                    var value1 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignal[i]), 2);
                    var value2 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignalInverterNO[i]), 2).PadLeft(6, '0');
                    var value3 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignalIndex[i]), 2).PadLeft(10, '0');
                    parameters2[i].ParameterValue = Convert.ToInt32(value1 + value2 + value3, 2).ToString();

                }
                // Slots after the last signal get 0: the joined string is seventeen zeros, which
                // parses to 0.
                for (int i = traceLength; i < 8; i++)
                {
                    parameters2[i].InverterNo = 1;
                    parameters2[i].ParameterNo = (4730 + i).ToString();
                    parameters2[i].ParameterDataType = "u32";
                    parameters2[i].ParameterIndex = 0;
                    var value1 = Convert.ToString((0), 2);
                    var value2 = Convert.ToString((0), 2).PadLeft(6, '0');
                    var value3 = Convert.ToString((0), 2).PadLeft(10, '0');
                    parameters2[i].ParameterValue = Convert.ToInt32(value1 + value2 + value3, 2).ToString();
                }

                WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2);
                ReadInverterParameterwithIndexbyS7(TraceS7client, parameters2);
                //信号数量大于4个时设置显示通道的数量
                if (Traceparamters.TraceSignal.Count() > 4)
                {
                    ParameterStruct[] parameterstrace4_7 = new ParameterStruct[2];
                    for (int i = 0; i < 2; i++)
                    {
                        parameterstrace4_7[i].InverterNo = 1;
                        // With more than four signals, both 4723 and 4720 are set to 4.
                        parameterstrace4_7[0].ParameterNo = "4723";
                        parameterstrace4_7[1].ParameterNo = "4720";
                        parameterstrace4_7[i].ParameterDataType = "float";
                        parameterstrace4_7[i].ParameterIndex = 0;
                        parameterstrace4_7[i].ParameterValue = "4";
                    }
                    //设置显示通道
                    WriteInverterParameterwithIndexbyS7(TraceS7client, parameterstrace4_7);
                }
                
                var parameters1_10 = new ParameterStruct[2];
                parameters1_10[0].ParameterNo = "4720";//NOUTMAX
                parameters1_10[0].ParameterIndex = 0;
                parameters1_10[0].ParameterDataType = "float";
                parameters1_10[0].InverterNo = 1;
                
                parameters1_10[1].ParameterNo = "4723";//OUTN
                parameters1_10[1].ParameterIndex = 0;
                parameters1_10[1].ParameterDataType = "float";
                parameters1_10[1].InverterNo = 1;
                // Read after the channel write, so the maximum below uses the current 4720 value,
                // unrounded by the indexed read.
                var result = ReadInverterParameterwithIndexbyS7(TraceS7client,parameters1_10);

                var parameters1_9 = new ParameterStruct[1];
               
                parameters1_9[0].InverterNo = 1;
                parameters1_9[0].ParameterNo = "4721";//设置采样时间
                parameters1_9[0].ParameterDataType = "float";
                parameters1_9[0].ParameterIndex = 0;
                parameters1_9[0].ParameterValue = Traceparamters.RecordTime.ToString();
                
                // The maximum computed right after this write is v*16384/n - v, where v is the
                // 4720 value and n the signal count. For example, v 4 with five signals gives
                // 13107.2 - 4 = 13103.2, and RecordTime must be below it.
                WriteInverterParameterwithIndexbyS7(TraceS7client, parameters1_9);
                //计算最大采样时间
                var SAMP=Convert.ToSingle(result.Readresult[0])*16384/Traceparamters.TraceSignal.Count()-Convert.ToSingle(result.Readresult[0]);

                //写参数1设置
                if (Convert.ToSingle(Traceparamters.RecordTime) < SAMP)
                {
                    //触发条件
                    var parameters2_1 = new ParameterStruct[1];
                    // The trigger type goes to 4710. With TraceType fixed at 8 above, only the
                    // bit-pattern case runs.
                    parameters2_1[0].InverterNo = 1;
                    parameters2_1[0].ParameterNo = "4710";
                    parameters2_1[0].ParameterDataType = "i16";
                    parameters2_1[0].ParameterIndex = 0;

                    //触发类型
                    switch (Traceparamters.TraceType)
                    {
                        case 1://变量触发
                            parameters2_1[0].ParameterValue = "1";
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_1);
                            break;
                        case 2://上升沿 下降沿
                        case 3:
                            if (Traceparamters.TraceType == 2) parameters2_1[0].ParameterValue = "2";
                            else parameters2_1[0].ParameterValue = "3";
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_1);
                            //触发变量
                            var parameters2_2 = new ParameterStruct[2];
                            parameters2_2[0].InverterNo = 1;
                            parameters2_2[0].InverterNo = 1;
                            parameters2_2[0].ParameterNo = "4711";
                            parameters2_2[0].ParameterDataType = "u32";
                            parameters2_2[0].ParameterIndex = 0;
                            // The trigger variable uses the same packing as the signal slots, with
                            // index 0.
                            var valuestrace = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                            var valuestrace20 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                            var valuestrace21 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                            parameters2_2[0].ParameterValue = Convert.ToInt32(valuestrace + valuestrace20 + valuestrace21, 2).ToString();
                            //触发阈值Threshold1
                            parameters2_2[1].InverterNo = 1;
                            parameters2_2[1].ParameterNo = "4712";
                            parameters2_2[1].ParameterDataType = "float";
                            parameters2_2[1].ParameterIndex = 0;
                            parameters2_2[1].ParameterValue = Traceparamters.TriggerThread;
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_2);
                            break;
                        case 4://窗口触发
                        case 5:
                            if (Traceparamters.TraceType == 4) parameters2_1[0].ParameterValue = "4";
                            else parameters2_1[0].ParameterValue = "5";
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_1);

                            var parameters2_3 = new ParameterStruct[3];
                            parameters2_3[0].InverterNo = 1;
                            parameters2_3[0].InverterNo = 1;
                            parameters2_3[0].ParameterNo = "4711";
                            parameters2_3[0].ParameterDataType = "u32";
                            parameters2_3[0].ParameterIndex = 0;
                            var valuestrace1 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                            var valuestrace2 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                            var valuestrace3 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                            parameters2_3[0].ParameterValue = Convert.ToInt32(valuestrace1 + valuestrace2 + valuestrace3, 2).ToString();
                            //Threshold 1
                            //Threshold 2
                            //触发窗口阈值
                            for (int i = 1; i < 3; i++)
                            {
                                parameters2_3[i].InverterNo = 1;
                                parameters2_3[i].ParameterDataType = "float";
                                parameters2_3[i].ParameterIndex = 0;
                            }
                            parameters2_3[1].ParameterNo = "4713";
                            parameters2_3[2].ParameterNo = "4714";

                            // 4713 takes the maximum threshold and 4714 the minimum.
                            parameters2_3[1].ParameterValue = Traceparamters.MaxTriggerThread;
                            parameters2_3[2].ParameterValue = Traceparamters.MinTriggerThread;
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_3);
                            break;
                        case 8://位模式
                            parameters2_1[0].ParameterValue = "8";
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_1);
                            var parameters2_4 = new ParameterStruct[3];
                            parameters2_4[0].InverterNo = 1;
                            parameters2_4[0].ParameterNo = "4711";
                            parameters2_4[0].ParameterDataType = "u32";
                            parameters2_4[0].ParameterIndex = 0;
                            // For example, 2139 on inverter 1 gives 2139*65536 + 1024 = 140182528.
                            var valuestrace4 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                            var valuestrace5 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                            var valuestrace6 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                            parameters2_4[0].ParameterValue = Convert.ToInt32(valuestrace4 + valuestrace5 + valuestrace6, 2).ToString();
                            //TRGBM1
                            //TRGBM2
                            //触发模式掩码
                            for (int i = 1; i < 3; i++)
                            {
                                parameters2_4[i].InverterNo = 1;
                                // i = 1 and 2 give 4715 for BitMask and 4716 for BitPattern.
                                parameters2_4[i].ParameterNo = (4714+i).ToString();
                                parameters2_4[i].ParameterDataType = "u32";
                                parameters2_4[i].ParameterIndex = 0;
                            }
                            parameters2_4[1].ParameterValue = Traceparamters.BitMask.ToString();
                            parameters2_4[2].ParameterValue = Traceparamters.BitPattern.ToString();
                            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_4);
                            break;
                    }
                    //写参数2
                    var parameters3 = new ParameterStruct[1];
                    parameters3[0].InverterNo = 1;
                    parameters3[0].ParameterNo = "4722";//预触发时间
                    parameters3[0].ParameterDataType = "float";
                    parameters3[0].ParameterIndex = 0;

                    // A null Pretrigger converts to 0, which passes this check.
                    if (Convert.ToSingle(Traceparamters.Pretrigger) < SAMP)
                    {
                        parameters3[0].ParameterValue = Traceparamters.Pretrigger;
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters3);

                        //写参数3
                        parameters1_1[0].ParameterValue = "1";
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters1_1);

                        // Gives the device one second before the state is read again with the 4705
                        // request used at the start.
                        Delayms(1000);
                        var resultTrace = ReadInverterParameterwithIndexbyS7(TraceS7client, parameters1);
                        

                        // Any state other than 2 is logged with the value read.
                        if (resultTrace.Readresult[0] == "2") //等待触发
                        {
                            WriteLog(MethodLibLogpath, "trace设置成功，等待触发");
                        }
                        else
                            WriteLog(MethodLibLogpath, "trace设置不成功，" + resultTrace.Readresult[0]);
                    }
                    else
                    {
                        
                        WriteLog(MethodLibLogpath, "预触发设置时间错误" + Traceparamters.Pretrigger + "最大时间" + SAMP);
                    }
                }
                else
                {
                    WriteLog(MethodLibLogpath, "采样时间设置错误，最大采样时间=" + SAMP + "设置的时间是：" + Traceparamters.RecordTime);
                }
            }
            catch (Exception e)
            {
                WriteLog(MethodLibLogpath, "trace设置错误：" + e);
            }
        }

        /// <summary>
        /// Same procedure as Trace1Function, but on another fixed device and at index 1 of every
        /// trace parameter. It uses one signal, record time 1000, and a bit-pattern trigger on 2129
        /// of inverter 2 with mask and pattern 10. It also reads 4711, 4715 and 4716 before
        /// starting and skips the channel write. It has no try/catch, so an exception raised here
        /// reaches the caller.
        /// </summary>
        public static void Trace2Function(S7Struct TraceS7client, Trace Traceparamters)
        {
            // As in Trace1Function, the new client lives only in this call's copy of the struct.
            TraceS7client.client = new S7Client();//客户端连接
            TraceS7client.s7multivar = new S7MultiVar(TraceS7client.client);
            TraceS7client.client.ConnectTo("192.168.169.29", 0, 0);
            int traceLength = 1;
            Traceparamters.TraceSignal = new string[traceLength];
            Traceparamters.TraceSignalType = new string[traceLength];
            Traceparamters.TraceSignalInverterNO = new int[traceLength];
            Traceparamters.TraceSignalIndex = new int[traceLength];
            Traceparamters.RecordTime = "1000";
            Traceparamters.TraceType = 8;
            Traceparamters.BitMask = 10;
            Traceparamters.BitPattern = 10;
            Traceparamters.TriggerInverterNO = 2;
            Traceparamters.TriggerVariable = "2129";

            for (int i = 0; i < traceLength; i++)
            {

                Traceparamters.TraceSignal[i] = (70 + i).ToString();
                Traceparamters.TraceSignalInverterNO[i] = 2;
                Traceparamters.TraceSignalIndex[i] = 0;
            }

            //增加判断CU是否启动了程序
            ParameterStruct[] parameters1 = new ParameterStruct[1];
            parameters1[0].InverterNo = 1;
            parameters1[0].ParameterNo = "4705";
            parameters1[0].ParameterDataType = "i16";
            parameters1[0].ParameterIndex = 1;
            ReadWriteResult CUstate = ReadInverterParameterwithIndexbyS7(TraceS7client, parameters1);

            // Reads the trigger variable, mask and pattern at index 1 before they are overwritten;
            // the values read are not kept.
            ParameterStruct[] parametersrecord = new ParameterStruct[3];
            parametersrecord[0].InverterNo = 1;
            parametersrecord[0].ParameterNo = "4711";
            parametersrecord[0].ParameterDataType = "u32";
            parametersrecord[0].ParameterIndex = 1;
            
            for (int i = 0; i < 3; i++)
            {
                parametersrecord[i].InverterNo = 1;
                parametersrecord[i].ParameterDataType = "u32";
                parametersrecord[i].ParameterIndex = 1;
            }
            parametersrecord[1].ParameterNo = "4715";
            parametersrecord[2].ParameterNo = "4716";
            
            ReadInverterParameterwithIndexbyS7(TraceS7client, parametersrecord);
            //开始设置trace
            ParameterStruct[] parameters2_9 = new ParameterStruct[1];
            parameters2_9[0].InverterNo = 1;
            parameters2_9[0].ParameterNo = "4700";
            parameters2_9[0].ParameterDataType = "i16";
            parameters2_9[0].ParameterIndex = 1;
            parameters2_9[0].ParameterValue = "0";
            // 4700 at index 1 is set to 0 before configuring; the same array is written with 1
            // once the pretrigger is accepted.
            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_9);

            //8个series，偏移地址为0-7
            ParameterStruct[] parameters3_0 = new ParameterStruct[8];


            for (int i = 0; i < traceLength; i++)
            {
                parameters3_0[i].InverterNo = 1;
                parameters3_0[i].ParameterNo = (4730 + i).ToString();
                parameters3_0[i].ParameterDataType = "u32";
                parameters3_0[i].ParameterIndex = 1;

                var value1 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignal[i]), 2);
                var value2 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignalInverterNO[i]), 2).PadLeft(6, '0');
                var value3 = Convert.ToString(Convert.ToInt32(Traceparamters.TraceSignalIndex[i]), 2).PadLeft(10, '0');
                parameters3_0[i].ParameterValue = Convert.ToInt32(value1 + value2 + value3, 2).ToString();

            }
            for (int i = traceLength; i < 8; i++)
            {
                parameters3_0[i].InverterNo = 1;
                parameters3_0[i].ParameterNo = (4730 + i).ToString();
                parameters3_0[i].ParameterDataType = "u32";
                parameters3_0[i].ParameterIndex = 1;
                var value1 = Convert.ToString((0), 2);
                var value2 = Convert.ToString((0), 2).PadLeft(6, '0');
                var value3 = Convert.ToString((0), 2).PadLeft(10, '0');
                parameters3_0[i].ParameterValue = Convert.ToInt32(value1 + value2 + value3, 2).ToString();
            }

            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters3_0);//4730-4737 没有Trace的Series参数写为0
            ReadInverterParameterwithIndexbyS7(TraceS7client, parameters3_0);

            //读取显示通道
            var parameters3_7 = new ParameterStruct[2];
            parameters3_7[0].ParameterNo = "4720";
            parameters3_7[0].ParameterIndex = 1;
            parameters3_7[0].ParameterDataType = "float";
            parameters3_7[0].InverterNo = 1;


            parameters3_7[1].ParameterNo = "4723";
            parameters3_7[1].ParameterIndex = 1;
            parameters3_7[1].ParameterDataType = "float";
            parameters3_7[1].InverterNo = 1;
            var result = ReadInverterParameterwithIndexbyS7(TraceS7client, parameters3_7);

            //写参数1录制时间
            ParameterStruct[] parameters4 = new ParameterStruct[1];
            parameters4[0].InverterNo = 1;
            parameters4[0].ParameterNo = "4721";//设置采样时间
            parameters4[0].ParameterDataType = "float";
            parameters4[0].ParameterIndex = 1;
            parameters4[0].ParameterValue = Traceparamters.RecordTime.ToString();
            WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4);

            // With one signal the maximum is v*16384 - v; for example, v 1 gives 16383, and
            // RecordTime 1000 must be below it.
            var SAMP = Convert.ToSingle(result.Readresult[0]) * 16384 / Traceparamters.TraceSignal.Count() - Convert.ToSingle(result.Readresult[0]);
            //写参数3
            if (Convert.ToSingle(Traceparamters.RecordTime) < SAMP)
            {
                //参数4 触发条件
                var parameters4_1 = new ParameterStruct[1];
                parameters4_1[0].InverterNo = 1;
                parameters4_1[0].ParameterNo = "4710";
                parameters4_1[0].ParameterDataType = "i16";
                parameters4_1[0].ParameterIndex = 1;

                //触发类型
                switch (Traceparamters.TraceType)
                {
                    case 1://变量触发
                        parameters4_1[0].ParameterValue = "1";
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_1);
                        break;
                    case 2://上升沿 下降沿
                    case 3:
                        if (Traceparamters.TraceType == 2) parameters4_1[0].ParameterValue = "2";
                        else parameters4_1[0].ParameterValue = "3";
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_1);
                        //触发变量
                        var parameters4_2 = new ParameterStruct[2];
                        parameters4_2[0].InverterNo = 1;
                        parameters4_2[0].InverterNo = 1;
                        parameters4_2[0].ParameterNo = "4711";
                        parameters4_2[0].ParameterDataType = "u32";
                        parameters4_2[0].ParameterIndex = 1;
                        var valuestrace = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                        var valuestrace20 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                        var valuestrace21 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                        parameters4_2[0].ParameterValue = Convert.ToInt32(valuestrace + valuestrace20 + valuestrace21, 2).ToString();
                        //触发阈值Threshold1
                        parameters4_2[1].InverterNo = 1;
                        parameters4_2[1].ParameterNo = "4712";
                        parameters4_2[1].ParameterDataType = "float";
                        parameters4_2[1].ParameterIndex = 1;
                        parameters4_2[1].ParameterValue = Traceparamters.TriggerThread;
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_2);
                        break;
                    case 4://窗口触发
                    case 5:
                        if (Traceparamters.TraceType == 4) parameters4_1[0].ParameterValue = "4";
                        else parameters4_1[0].ParameterValue = "5";
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_1);

                        var parameters4_3 = new ParameterStruct[3];
                        parameters4_3[0].InverterNo = 1;
                        parameters4_3[0].InverterNo = 1;
                        parameters4_3[0].ParameterNo = "4711";
                        parameters4_3[0].ParameterDataType = "u32";
                        parameters4_3[0].ParameterIndex = 1;
                        var valuestrace1 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                        var valuestrace2 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                        var valuestrace3 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                        parameters4_3[0].ParameterValue = Convert.ToInt32(valuestrace1 + valuestrace2 + valuestrace3, 2).ToString();
                        //Threshold 1
                        //Threshold 2
                        //触发窗口阈值
                        for (int i = 1; i < 3; i++)
                        {
                            parameters4_3[i].InverterNo = 1;
                            parameters4_3[i].ParameterDataType = "float";
                            parameters4_3[i].ParameterIndex = 1;
                        }
                        parameters4_3[1].ParameterNo = "4713";
                        parameters4_3[2].ParameterNo = "4714";

                        parameters4_3[1].ParameterValue = Traceparamters.MaxTriggerThread;
                        parameters4_3[2].ParameterValue = Traceparamters.MinTriggerThread;
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_3);
                        break;
                    case 8://位模式
                        parameters4_1[0].ParameterValue = "8";
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_1);
                        var parameters4_4 = new ParameterStruct[3];
                        parameters4_4[0].InverterNo = 1;
                        parameters4_4[0].ParameterNo = "4711";
                        parameters4_4[0].ParameterDataType = "u32";
                        parameters4_4[0].ParameterIndex = 1;
                        // For example, 2129 on inverter 2 gives 2129*65536 + 2048 = 139528192.
                        var valuestrace4 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerVariable), 2);
                        var valuestrace5 = Convert.ToString(Convert.ToInt32(Traceparamters.TriggerInverterNO), 2).PadLeft(6, '0');
                        var valuestrace6 = Convert.ToString(Convert.ToInt32(0), 2).PadLeft(10, '0');
                        parameters4_4[0].ParameterValue = Convert.ToInt32(valuestrace4 + valuestrace5 + valuestrace6, 2).ToString();
                        //TRGBM1
                        //TRGBM2
                        //触发模式掩码
                        for (int i = 1; i < 3; i++)
                        {
                            parameters4_4[i].InverterNo = 1;
                            parameters4_4[i].ParameterNo = (4714 + i).ToString();
                            parameters4_4[i].ParameterDataType = "u32";
                            parameters4_4[i].ParameterIndex = 1;
                        }
                        parameters4_4[1].ParameterValue = Traceparamters.BitMask.ToString();
                        parameters4_4[2].ParameterValue = Traceparamters.BitPattern.ToString();
                        WriteInverterParameterwithIndexbyS7(TraceS7client, parameters4_4);
                        break;
                }
                //写参数4 预触发时间设置
                var parameters5 = new ParameterStruct[1];
                parameters5[0].InverterNo = 1;
                parameters5[0].ParameterNo = "4722";//预触发时间
                parameters5[0].ParameterDataType = "float";
                parameters5[0].ParameterIndex = 1;

                if (Convert.ToSingle(Traceparamters.Pretrigger) < SAMP)
                {
                    parameters5[0].ParameterValue = Traceparamters.Pretrigger;
                    WriteInverterParameterwithIndexbyS7(TraceS7client, parameters5);

                    //写参数5开始录波
                    parameters2_9[0].ParameterValue = "1";
                    // Reuses the 4700 request from the start, now carrying 1.
                    WriteInverterParameterwithIndexbyS7(TraceS7client, parameters2_9);
                    Delayms(1000);
                    var resultTrace = ReadInverterParameterwithIndexbyS7(TraceS7client, parameters1);
                    if (resultTrace.Readresult[0] == "2") //等待触发
                    {
                        WriteLog(MethodLibLogpath, "trace设置成功，等待触发");
                    }
                    else
                        WriteLog(MethodLibLogpath, "trace设置不成功，" + resultTrace.Readresult[0]);
                }
                else
                {
                    WriteLog(MethodLibLogpath, "预触发设置时间错误" + Traceparamters.Pretrigger + "最大时间" + SAMP);
                }
            }
            else
            {
                WriteLog(MethodLibLogpath, "采样时间设置错误，最大采样时间=" + SAMP + "设置的时间是：" + Traceparamters.RecordTime);
            }
        }
        public struct SQLData
        {
            public string SQLPath;//数据库地址
            public string SheetName;//Sheet名称
            public ArrayList Data;//数据值，按照String类型进行存储
        }

        public struct ThreadParameterStruct
        {
            public S7Struct Client;//设备地址
            public ParameterStruct[] lowparameters;
            public ParameterStruct[] higparameters;
            public SQLData insertdata;
            public string DeviceName;//设备名称
            public string VectorName;//机柜名称
            public string VectorType;//机柜类型
            public int vectornumber;//机柜编号
            public string HostIP;//IP地址
        }
        /// <summary>
        /// Logs the private memory of the first mysqld process found, then stops and starts the
        /// service through CMD, retrying the start if needed. After a successful start it logs
        /// memory again through the same Process object.
        /// </summary>
        public static void restartmysql()
        {
            // 获取MySQL进程实例
            Process[] processes = Process.GetProcessesByName("mysqld");
            if (processes.Length > 0)
            {
                long memoryUsedBeforeRestart = processes[0].PrivateMemorySize64;
                WriteLog(MethodLibLogpath, $"MySQL进程重启前的内存使用大小：{memoryUsedBeforeRestart / 1024} KB");
            }
            else
            {
                WriteLog(MethodLibLogpath, $"未找到MySQL进程");
            }
            CMD("net stop mysql");
            var command = "net start mysql";
            var result = CMD(command);

            // Up to four start attempts in all; the loop stops at the first one whose shell exits
            // with code 0.
            for (int n = 0; n < 3; n++)
            {
                if (result) break;
                result = CMD(command);
            }
            if (result && processes.Length > 0)
            {
                long memoryUsedAfterRestart = processes[0].PrivateMemorySize64;
                WriteLog(MethodLibLogpath, $"MySQL进程的重启后内存使用大小：{memoryUsedAfterRestart / 1024} KB");
            }
        }
        /// <summary>
        /// Runs one command line in a hidden cmd.exe and returns true when the shell exits with
        /// code 0. Any exception is logged and gives false. Standard error is always passed to
        /// WriteLog, and standard output is printed to the console only for ipconfig.
        /// </summary>
        public static bool CMD(string command)
        {
            try
            {
                Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                p.Start();

                // Appending &exit makes the shell end after the command instead of waiting for
                // more input, so the ReadToEnd calls below can finish.
                p.StandardInput.WriteLine(command + "&exit");
                p.StandardInput.AutoFlush = true;

                // Both streams are read to the end before WaitForExit, so the exit code is taken
                // after all output has been consumed.
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();

                // WriteLog drops a message equal to the previous one, so consecutive empty error
                // texts are logged only once.
                WriteLog(MethodLibLogpath, error);

                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();

                if (command == "ipconfig")
                {
                    Console.WriteLine(output);
                }

                if (exitCode == 0)
                {
                    WriteLog(MethodLibLogpath, "执行数据库成功！" + command);
                    return true;
                }
                else
                {
                    WriteLog(MethodLibLogpath, "执行数据库失败！" + command);
                    return false;
                }

            }
            catch (Exception e)
            {
                WriteLog(MethodLibLogpath, e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Returns a new table with the same columns, holding only rows that have a value in at
        /// least one of the columns at positions 4 to 9; the input needs at least ten columns. When
        /// x is between 1 and the column count, rows are sorted by every column in order, and only
        /// the first x columns are kept.
        /// </summary>
        public static System.Data.DataTable FilterAndSortDataTable(DataTable dataTable, int x)
        {
            DataTable filteredTable = new DataTable();

            // 复制列结构
            foreach (DataColumn column in dataTable.Columns)
            {
                // Column names and types are copied, but not constraints or keys.
                filteredTable.Columns.Add(column.ColumnName, column.DataType);
            }

            // 筛选出第5列至第10列存在数值的行
            foreach (DataRow row in dataTable.Rows)
            {
                bool hasValue = false;
                // DBNull is the only value treated as absent; empty strings and zeros count as
                // present.
                for (int i = 4; i < 10; i++) // 4对应第5列（从0开始）
                {
                    if (row[i] != DBNull.Value)
                    {
                        hasValue = true;
                        break;
                    }
                }

                if (hasValue)
                {
                    // ItemArray yields a copy of the values, so the input table is not modified.
                    filteredTable.Rows.Add(row.ItemArray);
                }
            }

            // 排序
            if (x > 0 && x <= filteredTable.Columns.Count)
            {
                // The sort key is every column in table order, the first column first; for
                // example, x 3 then keeps the first three columns of the sorted view.
                filteredTable.DefaultView.Sort = string.Join(",", filteredTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // Passing false to ToTable keeps duplicate rows instead of collapsing them.
                filteredTable = filteredTable.DefaultView.ToTable(false, filteredTable.Columns.Cast<DataColumn>().Take(x).Select(c => c.ColumnName).ToArray());
            }
            return filteredTable;
        }
    }
}
