/*
 * Stores inverter data records in MySQL and uploads them to a server, keeping an in-memory queue
 * of uploads that failed. DataToProtocols copies a DataToProtocolStruct into a DataToProtocol and
 * hands it to DataRecive.GetBack. GetBack writes the record to MySQL and, when no upload is
 * running, starts a background task. That task picks the protocol from a configuration table and
 * either posts over HTTP through WriteToPost or passes the record to the MQTT interface, then
 * waits the configured interval. The static flags MQTTstart, OfflineExist and Online coordinate
 * these tasks, and offlinedata holds form payloads that Post could not deliver until a replay pass
 * sends them again.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Web;
using System.Net.Http.Headers;
using Opc.Ua;
namespace InverterEdgeV32netcore
{
    class EventPublish
    {
        #region 
        /// <summary>
        /// Static event whose handlers return a Task; OnMsgComming raises it without awaiting, so
        /// its caller does not wait for the handlers to finish.
        /// </summary>
        public static event myDelegate myEvent;
        public static void OnMsgComming( DataToProtocol devicename)                 // 触发事件的函数
        {
            // A null message is dropped here instead of being passed to the handlers.
            if( devicename!=null){
            myEvent(devicename);
            }
        }
        #endregion

        /// <summary>
        /// True while an upload task started by DataRecive.MethodAsync is running, including its
        /// interval delay; GetBack starts no new upload while it is set.
        /// </summary>
        public static bool MQTTstart = false;
        /// <summary>
        /// True while an offline replay pass is running, so GetBack does not start another one.
        /// </summary>
        public static bool OfflineExist = false;
        /// <summary>
        /// Queue of form payloads (Dictionary&lt;string, string&gt;) that Post or WriteToPost
        /// failed to deliver. It is synchronized because background tasks add to it and drain it;
        /// the replay pass sends from the head.
        /// </summary>
        public static ArrayList offlinedata = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Set by Post from its last attempt: true when a response arrived, false after a
        /// WebException. GetBack starts a replay pass on its second check only while this is true.
        /// </summary>
        public static bool Online = false;
        public static bool test = false;
        /// <summary>
        /// Message passed through the pipeline: Data is the raw value list for MySQL, Datatopost
        /// holds the same values as strings for upload, and URL is filled in from the configuration
        /// table just before posting.
        /// </summary>
        public class DataToProtocol
        {
            public string SQLname;
            public string SQLTabelname;
            public ArrayList Data;
            public bool UpData;
            public string DeviceName;
            public string InverterName;
            public string URL;
            public string[] Datatopost;
            public string MQTTtopic;

        }
        /// <summary>
        /// Instance-level publisher: subscribers attach to publishevent, and OnMsgComming raises it
        /// only for a non-null message.
        /// </summary>
        public class DataToExchange
        {

            public delegate void DataToPublish(DataToProtocol value);         // 声明数据委托

            public event DataToPublish publishevent;                        // 声明委托事件

            public void OnMsgComming(DataToProtocol devicename)                 // 触发事件的函数
            {

                if (devicename != null)
                {

                    publishevent(devicename);
                }
               




            }


        }
        public delegate Task myDelegate(DataToProtocol str);          // 声明委托
        /// <summary>
        /// Input form of a record, copied field by field into a DataToProtocol by DataToProtocols.
        /// </summary>
        public class DataToProtocolStruct
        {

            public string SQLname;
            public string SQLTableName;
            public ArrayList DatatoMySQL;
            public bool Update;
            public string DeviceName;
            public string InverterName;
            public string MQTTtopic;

        }
        /// <summary>
        /// Converts the record and hands it to DataRecive.GetBack, which stores and uploads it. A
        /// record with an empty value list stops here, so it reaches neither MySQL nor the upload.
        /// </summary>
        static public void DataToProtocols(DataToProtocolStruct Data)
        {
            DataToProtocol datamqtt = new DataToProtocol();
            datamqtt.Data= new ArrayList();
            datamqtt.SQLname = Data.SQLname;
            datamqtt.SQLTabelname = Data.SQLTableName;
            datamqtt.Data = Data.DatatoMySQL;
            datamqtt.UpData = Data.Update;
            datamqtt.DeviceName = Data.DeviceName;
            datamqtt.InverterName = Data.InverterName;
            datamqtt.MQTTtopic = Data.MQTTtopic;

            DataRecive get = new DataRecive();
            if (Data.DatatoMySQL.Count>0)
            {
                // ToArray(typeof(string)) requires every element to be a string; any other type
                // makes it throw an InvalidCastException, which is not caught in this method.
                datamqtt.Datatopost = (string[])(Data.DatatoMySQL.ToArray(typeof(string)));
                DataRecive.GetBack(datamqtt);
            }
        }
        /// <summary>
        /// Stores the record in MySQL: inserts a row when UpData is false, otherwise calls the
        /// update with the device and inverter names. Records for the datarecord table are skipped.
        /// A failure is logged with the values and table name and is not rethrown.
        /// </summary>
        static public void WriteToMySQL(DataToProtocol data)
        {
            try
            {
                if (data.SQLTabelname!=("datarecord"))
                {
                    
                if (data.UpData==false)
                    {
                        
                        MySQL.WriteInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data);
                    }
                    else
                    {
                        MySQL.UpdateInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data,data.DeviceName,data.InverterName);

                    }
                }


            }
            catch (Exception e)
            {
                string dataname = string.Join(",", data.Data.ToArray())+data.SQLTabelname;
                MySQL.WriteLogMySQL(MySQL.Logpath, "写入数据库失败。"+e.ToString()+dataname);
            }


          
        }

        /// <summary>
        /// Builds the HTTP upload for a record. It copies Datatopost, drops the leading values,
        /// removes values whose variable is disabled, and pairs the rest with their names. It then
        /// posts them to data.URL as a form holding a timestamp and a plc field with JSON.
        /// </summary>
        static public void WriteToPost(DataToProtocol data)
        {
            ArrayList postdata =new ArrayList();
            ArrayList addname = new ArrayList();
            ArrayList removenum = new ArrayList();
            int num = 0, num1 = 0, num2 = 0, num3 = 0;
            int i;
            int columncount = 0;
            Dictionary<string, string> postvalue = new Dictionary<string, string>();
            try
            {
                // Posturl is the protocol-set table and Postset the variable table; in Postset,
                // column 3 is the name suffix, column 4 the category and column 5 the enabled
                // flag.
                DataTable Posturl = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, DataInterface.SQLprotocolSet);
                DataTable Postset = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, DataInterface.SQLprotocolVariable);
                // Counts the rows per category. These counts become offsets: the removal indexes
                // below assume the variable table lists KPI rows first, then MOMO, ALM, BLM and
                // SLM. A row's index minus the counts of the earlier categories is then its
                // position among that category's values.
                columncount = Postset.Rows.Count;
                for (i = 0; i < columncount; i++)
                {
                    if (Postset.Rows[i][4].ToString() != null)
                    {
                        if (Postset.Rows[i][4].ToString() == "KPI")
                        {
                            num++;
                        }
                        if (Postset.Rows[i][4].ToString() == "MOMO")
                        {
                            num1++;
                        }
                        if (Postset.Rows[i][4].ToString() == "ALM")
                        {
                            num2++;
                        }
                        if (Postset.Rows[i][4].ToString() == "BLM")
                        {
                            num3++;
                        }
                    }

                }

                   // The device id sent as eqpId comes from column 5 of the first protocol-set
                   // row.
                   string deviceid = Posturl.Rows[0][5].ToString();



                // Works on a copy, so the removals below leave data.Datatopost unchanged.
                for (i = 0; i < data.Datatopost.Count(); i++)
                {
                    postdata.Add(data.Datatopost[i]);
                }


                string tablename = data.SQLTabelname;
                // Plain realdata tables carry MOMO variables. The & operators evaluate every
                // Contains, and tables whose names contain alm, blm, slm or cu fall to the
                // branches below.
                if (tablename.Contains("realdata") & !tablename.Contains("blm")  & !tablename.Contains("alm")  & !tablename.Contains("slm") & !tablename.Contains("cu"))
                { 

                    // The first four values do not belong to variables and are dropped before the
                    // rest are aligned with the MOMO rows.
                    for (i = 0; i < 4; i++)
                    {
                        postdata.RemoveAt(0);
                    }
                   
                  
                    for (i = 0; i < Postset.Rows.Count; i++)
                    {
                        if (Postset.Rows[i][4].ToString() == "MOMO")
                        {
                            // A column 5 value of "1" enables the variable, and its name is
                            // DeviceName_InverterName followed by column 3. Any other value queues
                            // the row index for removal.
                            if (Postset.Rows[i][5].ToString() == "1")
                            {
                                addname.Add(data.DeviceName + "_" + data.InverterName + Postset.Rows[i][3].ToString());
                            }
                            else
                            {  removenum.Add(i); }
                        }

                    }
                    int numremove = 0;
                    for (i=0;i< removenum.Count;i++)
                    {
                        // Each removal shifts later values left, so numremove is subtracted as
                        // well. Example: num = 3 KPI rows, MOMO rows 3 to 6, rows 4 and 6
                        // disabled. The first removal takes index 4 - 3 - 0 = 1, and the second
                        // takes 6 - 3 - 1 = 2, which was position 3 before the first removal.
                        postdata.RemoveAt(Convert.ToInt16((removenum[i].ToString()))-num - numremove) ;

                        numremove += 1;
                    }

                }
               else
                if (tablename.Contains("realdata_alm") )
                {
                    for (i = 0; i < 4; i++)
                    {
                        postdata.RemoveAt(0);
                    }


                    for (i = 0; i < Postset.Rows.Count; i++)
                    {
                        if (Postset.Rows[i][4].ToString() == "ALM")
                        {
                            if (Postset.Rows[i][5].ToString() == "1")
                            {
                                addname.Add(data.DeviceName + "_" + data.InverterName + Postset.Rows[i][3].ToString());
                            }
                            else
                            { removenum.Add(i); }
                        }
                    }
                    int numremove = 0;
                    for (i = 0; i < removenum.Count; i++)
                    {
                        // Same alignment as the MOMO branch, with ALM values offset by the KPI and
                        // MOMO row counts.
                        postdata.RemoveAt(Convert.ToInt16((removenum[i].ToString())) - num-num1 - numremove);

                        numremove += 1;
                    }
                }

                else if (tablename.Contains("realdata_blm"))
                {
                    for (i = 0; i < 4; i++)
                    {
                        postdata.RemoveAt(0);
                    }


                    for (i = 0; i < Postset.Rows.Count; i++)
                    {
                        if (Postset.Rows[i][4].ToString() == "BLM")
                        {
                            if (Postset.Rows[i][5].ToString() == "1")
                            {
                                addname.Add(data.DeviceName + "_" + data.InverterName + Postset.Rows[i][3].ToString());
                            }
                            else
                            { removenum.Add(i); }
                        }
                    }
                    int numremove = 0;
                    for (i = 0; i < removenum.Count; i++)
                    {
                        // BLM values come after the KPI, MOMO and ALM rows, so all three counts
                        // are subtracted.
                        postdata.RemoveAt(Convert.ToInt16((removenum[i].ToString())) - num - num1 - num2 - numremove);

                        numremove += 1;
                    }
                }
                else if (tablename.Contains("realdata_slm"))
                {
                    for (i = 0; i < 4; i++)
                    {
                        postdata.RemoveAt(0);
                    }


                    for (i = 0; i < Postset.Rows.Count; i++)
                    {
                        if (Postset.Rows[i][4].ToString() == "SLM")
                        {
                            if (Postset.Rows[i][5].ToString() == "1")
                            {
                                addname.Add(data.DeviceName + "_" + data.InverterName + Postset.Rows[i][3].ToString());
                            }
                            else
                            { removenum.Add(i); }
                        }
                    }
                    int numremove = 0;
                    for (i = 0; i < removenum.Count; i++)
                    {
                        // SLM is the last category, so its offset is the sum of all four counts.
                        postdata.RemoveAt(Convert.ToInt16((removenum[i].ToString())) - num - num1 - num2 - num3 - numremove);

                        numremove += 1;
                    }
                }
                else if (tablename.Contains("datarecord"))
                {
                    // datarecord tables drop two leading values, and KPI rows come first in the
                    // variable table, so only numremove is subtracted.
                    for (i = 0; i < 2; i++)
                    {
                        postdata.RemoveAt(0);
                    }


                    for (i = 0; i < Postset.Rows.Count; i++)
                    {
                        if (Postset.Rows[i][4].ToString() == "KPI")
                        {
                            if (Postset.Rows[i][5].ToString() == "1")
                            {
                                addname.Add(data.DeviceName + "_" + data.InverterName + Postset.Rows[i][3].ToString());
                            }
                            else
                            { removenum.Add(i); }
                        }
                    }
                    int numremove = 0;
                    for (i = 0; i < removenum.Count; i++)
                    {
                        postdata.RemoveAt(Convert.ToInt16((removenum[i].ToString())) -  numremove);

                        numremove += 1;
                    }
                }
                // Plain realdata records are posted whenever filtering succeeds; RealDataPost
                // quotes each value of postdata in place.
                if (data.SQLTabelname.Contains("realdata") & !tablename.Contains("blm") & !tablename.Contains("alm") & !tablename.Contains("slm") & !tablename.Contains("cu") & postdata!=null)
                {
                       string value = RealDataPost(deviceid, addname, postdata, data.DeviceName, data.InverterName);
                    // The form has two fields: a local timestamp in yyyy-MM-dd HH:mm:ss format and
                    // plc holding the JSON from RealDataPost.
                    postvalue = new Dictionary<string, string>(){{"timestamp",DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")},
                            {""+"plc"+"",value }};
                    Post(data.URL,postvalue);
                }
                if (data.SQLTabelname.Contains("realdata_alm") || data.SQLTabelname.Contains("realdata_slm") || data.SQLTabelname.Contains("realdata_blm"))
                {
                    // Alarm-type records are posted only when the first remaining value is the
                    // string "0". If filtering left no values, indexing postdata throws into the
                    // catch below.
                    if (postdata!=null ? postdata[0].ToString()=="0":false) { 
                   string value = RealDataPost(deviceid, addname, postdata, data.DeviceName, data.InverterName);

                        postvalue = new Dictionary<string, string>(){{"timestamp",DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")},
                            {""+"plc"+"",value }};
                        Post(data.URL,postvalue);

                    }
                }






            }
            catch(Exception e)
            {
                // Any failure is logged, and the current postvalue is queued in offlinedata for a
                // later replay pass.
                MySQL.WriteLogMySQL(MySQL.Logpath, "发送有误,"+string.Join(",", removenum.ToArray())+e.ToString()+","+data.SQLTabelname+"，变量内容，"
                    +string.Join(",",(string[])addname.ToArray(typeof(string)))+e.ToString());
                offlinedata.Add(postvalue);
                addname.Clear();
                removenum.Clear(); 
               
            }
            finally
            {
                addname.Clear();
                removenum.Clear();
            }
        }
        /// <summary>
        /// Posts a JSON string over HTTP/1.0 without keep-alive and returns the response body read
        /// as UTF-8, printing elapsed milliseconds to the console. The timeout of 1,200,000 ms is
        /// 20 minutes. Any failure is logged and an empty string is returned.
        /// </summary>
        static string HttpPost(string Url, string postDataStr)
        {
           
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Console.WriteLine("start");
           
            try {
                GC.Collect();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = Encoding.UTF8.GetByteCount(postDataStr);
                request.Timeout = 1200000;
                // ServicePointManager settings are process-wide, so they apply to every later
                // HttpWebRequest, including those made by Post.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.DefaultConnectionLimit = 200;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;
                StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312"));
                writer.Write(postDataStr);
                writer.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                TimeSpan ts = stopwatch.Elapsed;
                stopwatch.Stop();
                Console.WriteLine(stopwatch.ElapsedMilliseconds);
                stopwatch.Reset();

                // 获取响应结果
                string result = string.Empty;
                Stream stream = response.GetResponseStream();
                StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                result = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                Console.WriteLine(Convert.ToString(stopwatch.ElapsedMilliseconds)+"2");
                return result;

            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                TimeSpan ts = stopwatch.Elapsed;
                MethodLibrary.WriteLog(MySQL.Logpath, ex.ToString());
                return "";
            }
        }
       
        /// <summary>
        /// Sends dic as an application/x-www-form-urlencoded body with a 10 second timeout. A
        /// response marks the server online. A WebException, which HttpWebRequest raises for
        /// timeouts and error status codes, marks it offline and queues dic for replay.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> dic)
        {
            string result = "";
            Dictionary<string, string> postdata= new Dictionary<string, string>();
            try
            {
              
                GC.Collect();
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 10000;
                req.KeepAlive = false;
#region 添加Post 参数
                StringBuilder builder = new StringBuilder();
                int i = 0;
                foreach (var item in dic)
                {
                    if (i > 0)
                        builder.Append("&");
                    // Pairs are written as they are, without URL encoding. Example: timestamp t
                    // and plc j become "timestamp=t&plc=j".
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                 }
#endregion
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
                ServicePointManager.DefaultConnectionLimit = 200;
                
                try
                {
                    using HttpWebResponse resp =
     (HttpWebResponse)(req.GetResponse());
                    
                    // Only reaching this line sets Online to true; the response is disposed
                    // unread.
                    Online = true;
                }
                catch (WebException ex)
                {
                        Online = false;
                        postdata = dic;
                        offlinedata.Add(postdata);
                        MySQL.WriteLogMySQL(MySQL.Logpath, "getresponse,离线数据数量" + offlinedata.Count.ToString() + "," + ex.ToString());
                   
                }
           
            }
        
            catch (Exception ex)
            {
                // A failure before the response, such as when opening the request stream, also
                // queues dic but leaves Online unchanged.
                offlinedata.Add(dic);
                MySQL.WriteLogMySQL(MySQL.Logpath, "写post出错," + dic.ToString()+ " 出错原因：" + ex.ToString());
            }

            return result;
        }
        /// <summary>
        /// Builds the JSON for the plc field: eqpId, then one "name":"value" pair for each entry of
        /// postdata, taking the value at the same index. Example: DeviceID D1, names [D_I1Volt] and
        /// values [230] give {"data":[{"eqpId":"D1","D_I1Volt":"230"}]}. Names and values are
        /// quoted but not escaped.
        /// </summary>
        static public string RealDataPost(string DeviceID,ArrayList postdata,ArrayList value, string devicename, string invertername)
        {
            string result="";
            try
            {
          
            string postvalue="";
            string qu = "\"";
            string Deviceid;
            ArrayList tag = new ArrayList();
                Deviceid = qu + DeviceID + qu;
                // With a null devicename nothing is built, and the initial empty result is
                // returned.
                if (devicename != null)
                    {
                        for (int i = 0; i < postdata.Count; i++)
                        {

                            // The quoted value is written back into the caller's list, so this
                            // call changes it. value needs at least as many entries as postdata;
                            // otherwise indexing throws and the catch logs it.
                            tag.Add(qu + postdata[i].ToString() + qu); value[i] = qu + value[i].ToString() + qu;









                        }
                        for (int i = 0; i < postdata.Count; i++)
                        {
                            postvalue = postvalue + tag[i].ToString() + ":" + value[i]?.ToString() + ",";


                        }
                        // Substring drops the trailing comma. With no names postvalue is empty,
                        // Substring throws, and the method logs the error and returns the initial
                        // empty result.
                        result = "{\"data\":[{\"eqpId\":" + Deviceid + "," + postvalue.Substring(0, postvalue.Length - 1) + "}]}";
                    }
                    }
                    catch(Exception e)
            {
                MySQL.WriteLogMySQL(MySQL.Logpath, "整理post格式"+e.Message);
                    }





            return result;

        }
        public class DataRecive
        {
            /// <summary>
            /// Entry point for each record: stores it in MySQL synchronously, then starts
            /// background work. An upload starts only when none is running, so records that arrive
            /// during an upload or its interval delay are stored but not uploaded. A replay pass
            /// starts along with each new upload, or later when the queue is non-empty and the last
            /// Post got a response.
            /// </summary>
            public static void GetBack(DataToProtocol msg)
            {
                
                EventPublish.WriteToMySQL(msg);
                if (MQTTstart == false)
                {
                    // MethodAsync is async void and sets MQTTstart before its first await, so the
                    // flag is already true when this call returns.
                    MethodAsync(msg);
                    if (OfflineExist == false)
                    {
                        MethodOffline(msg);
                    }
                }
                // MethodOffline also sets OfflineExist before returning, so when the branch above
                // started a pass this check fails and no second pass starts.
                if(OfflineExist == false &offlinedata.Count!= 0&Online==true)
                {
                    MySQL.WriteLogMySQL(MySQL.Logpath, "进入离线线程");
                    MethodOffline(msg);
                }
            }

            /// <summary>
            /// Runs the upload on a thread-pool task and clears MQTTstart on every exit path, so
            /// the next record can start a new upload.
            /// </summary>
            private static async void MethodAsync(DataToProtocol msg)
            {
                MQTTstart = true;
               
                try
                {
                    await DoSomething(msg);
                    MQTTstart = false;
                }
                catch (Exception e)
                {
                    MySQL.WriteLogMySQL(MySQL.Logpath, "发送云数据有误" + e);
                    MQTTstart = false;
                }
                finally
                {
                    MQTTstart = false;
                }
                
            }
            static Task<string> DoSomething(DataToProtocol msg)
            {
              

                return Task.Run(() =>
                {

                   
                         GetBackFromProtocol(msg);
                    
                        
                        
                    return "返回值";



                });
            }
            /// <summary>
            /// Chooses the first row of protocoloptions whose column 2 is "1"; 10 means none was
            /// chosen. Index 0 posts over HTTP with the URL from row 0, column 4, and index 1
            /// passes the message to the MQTT interface. The task then sleeps for the configured
            /// interval, which keeps MQTTstart true and so spaces uploads apart. An empty table
            /// skips both the upload and the delay.
            /// </summary>
            private static void GetBackFromProtocol(DataToProtocol msg)
            {
                string SQLprotocolset = "protocoloptions";
                try
                {
                    DataTable DatabaseSet = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, SQLprotocolset);
                    int selectprotocol = 10;
                    DataInterface.DataTomodule data = new DataInterface.DataTomodule();
                    if (DatabaseSet.Rows.Count > 0)
                    {
                        for (int i = 0; i < DatabaseSet.Rows.Count; i++)
                        {
                            if (DatabaseSet.Rows[i][2].ToString() == "1") { selectprotocol = i; break; }

                        }  //选择协议
                        if (selectprotocol == 0)
                        {
                            if (DatabaseSet.Rows[0][4] != null)
                            {
                                msg.URL = DatabaseSet.Rows[0][4].ToString();

                            }
                            else { MySQL.WriteLogMySQL(MySQL.Logpath, "没设置服务器地址"); }

                            EventPublish.WriteToPost(msg);
                        }
                        if (selectprotocol == 1)
                        {
                            DataInterface.DataToMQTT datatomqtt = new DataInterface.DataToMQTT();
                            data.WriteToInterface(datatomqtt, msg);
                        }

                        // The selected protocol's row holds the interval (row 0 when none is selected).
                        // The interval is a number followed by h, m or s. Example: "15m" gives 900
                        // seconds, so the task waits 900000 ms. Any other suffix means no delay,
                        // and a non-numeric number throws into the catch below.
                        string interval = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, DataInterface.SQLprotocolSet).Rows[selectprotocol == 10 ? 0 : selectprotocol][3].ToString();//读取所选协议的上传间隔
                        string timeout = "";
                        switch (interval.Substring(interval.Length - 1, 1))//获取上传间隔
                        {
                            // Example: "2h" gives 7200 seconds, a delay of 7,200,000 ms.
                            case "h":
                                timeout = (Convert.ToInt32(interval.Substring(0, interval.Length - 1)) * 3600).ToString();
                                break;
                            case "m":
                                timeout = (Convert.ToInt32(interval.Substring(0, interval.Length - 1)) * 60).ToString();
                                break;
                            case "s":
                                timeout = (interval.Substring(0, interval.Length - 1));
                                break;
                        }
                        if (timeout == "")
                        { timeout = "0"; }
                        MethodLibrary.Delayms(Convert.ToInt32(timeout) * 1000);
                    }
                }
                catch (Exception e)
                {
                    string dataname = string.Join(",", msg.Data.ToArray()) + msg.SQLTabelname;

                    MySQL.WriteLogMySQL(MySQL.Logpath, "异步写入服务器有误，" + e.ToString());

                }


            }
            /// <summary>
            /// Marks a replay pass as running, waits for it on a thread-pool task, then clears the
            /// flag.
            /// </summary>
            private static async void MethodOffline(DataToProtocol msg)
            {
                OfflineExist = true;

                await DoSomethingOffline(msg);
                OfflineExist = false;
            }
            static Task<string> DoSomethingOffline(DataToProtocol msg)
            {


                return Task.Run(() =>
                {


                    GetBackFromProtocolOffline(msg);




                    return "返回值";



                });
            }
            /// <summary>
            /// Replays queued payloads to the URL in row 0 of the protocol-set table. The count is
            /// read once, so payloads queued during the pass wait for the next pass.
            /// </summary>
            private static void GetBackFromProtocolOffline(DataToProtocol msg)
            {
                if (offlinedata.Count != 0)
                {
                    int offlinelen = offlinedata.Count;
                    MySQL.WriteLogMySQL(MySQL.Logpath, offlinelen.ToString());
                    string result = "";
                    
                    try
                    {
                        // This log line casts msg.Data to strings; a non-string value throws and
                        // ends the pass in the catch before anything is sent.
                        MySQL.WriteLogMySQL(MySQL.Logpath, "写入offline,"+msg.SQLTabelname + "," + string.Join(",", (string[])msg.Data.ToArray(typeof(string))) + offlinelen.ToString());

                        msg.URL = MySQL.ReadDataFromSQL(InverterEdgeV32.Program.SQLname, DataInterface.SQLprotocolSet).Rows[0][4].ToString();
                        for (int index=0;index< offlinelen; index++)
                        {
                             // Always sends the head and then removes it, so the queue keeps its
                             // order. The URL is the HTTP row's, as GetBackFromProtocol reads it.
                             result = EventPublish.Post(msg.URL, (Dictionary<string, string>)offlinedata[0]);
                            MySQL.WriteLogMySQL(MySQL.Logpath, result);
                            // When Post fails it queues the same payload again at the tail before
                            // this removes the head, so a failed entry moves to the back of the
                            // queue instead of being dropped.
                            offlinedata.RemoveAt(0);
                        }
                        MySQL.WriteLogMySQL(MySQL.Logpath, "写入离线数据成功,"+msg.SQLTabelname + "," + string.Join(",", (string[])msg.Data.ToArray(typeof(string))));
                    }
                    catch (Exception e)
                    { MySQL.WriteLogMySQL(MySQL.Logpath, "写入离线数据有误" + e); }

                }
            }
        }

        public class PostToOffline
        {

        }
    }
}
