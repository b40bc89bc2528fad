/*
 * Receives rows of inverter readings, stores each row in MySQL, and forwards selected fields to a
 * server as an HTTP form post. Failed posts are kept in a shared queue and resent later.
 * DataToProtocols copies a DataToProtocolStruct into a DataToProtocol and hands it to
 * DataRecive.GetBack. GetBack writes the row to the database first. When posting is enabled and no
 * send is running, it starts a background send. When the last post got a response and queued data
 * exists, it also starts a background drain of the queue. The static flags MQTTstart, PostStart,
 * OfflineExist and Online are shared by these paths and limit how many sends run at once.
 */
using InverterEdgeV32netcore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;


namespace CMS
{
    public class EventPublish
    {
        /// <summary>
        /// Set true while a background send started by MethodAsync runs, including its configured
        /// delay. While it is true, GetBack starts no further send, so a row arriving mid-send is
        /// stored in MySQL but neither posted nor queued.
        /// </summary>
        public static bool MQTTstart = false;
        /// <summary>
        /// Must be set true elsewhere for GetBack to send anything; while it is false, rows are
        /// only written to the database.
        /// </summary>
        public static bool PostStart = false;
        /// <summary>
        /// True while the queue drain runs, so GetBack starts at most one drain at a time.
        /// </summary>
        public static bool OfflineExist = false;
        /// <summary>
        /// Queue of form dictionaries whose post failed. Post and WriteToPost append to it, and
        /// GetBackFromProtocolOffline removes entries from the front. The synchronized wrapper
        /// makes each single Add or RemoveAt thread-safe across the background tasks.
        /// </summary>
        public static ArrayList offlinedata = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Result of the most recent Post. It becomes true when a response arrives and false after
        /// a WebException. A queue drain starts only while it is true.
        /// </summary>
        public static bool Online = false;
        public static bool test = false;
        /// <summary>
        /// Input shape from the caller; DatatoMySQL holds the row's values in column order, and
        /// they must be strings because DataToProtocols casts them to string[].
        /// </summary>
        public class DataToProtocolStruct
        {
            public string SQLname;
            public string SQLTableName;
            public ArrayList DatatoMySQL;
            public bool Update;
            public string DeviceName;
            public string InverterName;
        }
        /// <summary>
        /// Working shape passed through the pipeline. It adds URL, filled in by GetBackFromProtocol
        /// from the protocol options table, and Datatopost, the string array that WriteToPost
        /// consumes.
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
        }
        public static void DataToProtocols(DataToProtocolStruct Data)
        {
            DataToProtocol DataToEvent = new DataToProtocol();
            DataToEvent.Data = new ArrayList();

            DataToEvent.SQLname = Data.SQLname;
            DataToEvent.SQLTabelname = Data.SQLTableName;
            // Data refers to the caller's list object itself, while Datatopost below is a separate
            // array built from it.
            DataToEvent.Data = Data.DatatoMySQL;
            DataToEvent.UpData = Data.Update;
            DataToEvent.DeviceName = Data.DeviceName;
            DataToEvent.InverterName = Data.InverterName;

            DataRecive recive = new DataRecive();

            // ToArray(typeof(string)) throws InvalidCastException if any element is not a string,
            // before GetBack runs, so nothing is stored for that row.
            DataToEvent.Datatopost = (string[])Data.DatatoMySQL.ToArray(typeof(string));
            // Runs on the caller's thread for the MySQL write; any send or queue drain continues
            // on background tasks.
            DataRecive.GetBack(DataToEvent);

        }
        /// <summary>
        /// Rows for the table "datarecord" are skipped here. Any other table is created on first
        /// use, and the row is then inserted or updated according to UpData. Exceptions are logged
        /// and swallowed, so GetBack still goes on to the posting step.
        /// </summary>
        public static void WriteToMySQL(EventPublish.DataToProtocol data)
        {
            try
            {
                if (data.SQLTabelname != "datarecord")
                {
                    var IsExist = InverterEdgeV32netcore.MySQL.GetAllTableName(InverterEdgeV32netcore.MySQL.SQLname, data.SQLTabelname); //查询表是否存在


                    // ContainSheetName on the lookup result tells whether the target table already
                    // exists.
                    if (IsExist.ContainSheetName != false)
                    {
                        if (data.UpData != true)  //判断是否更新
                        {
                            InverterEdgeV32netcore.MySQL.WriteInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data);
                        }
                        else
                        {
                            InverterEdgeV32netcore.MySQL.UpdateInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data, data.DeviceName, data.InverterName);
                        }
                    }
                    else
                    {

                        //创建表格
                        string PVtype;
                        // The column layout passed to CreatNewTable is the table name without its
                        // last seven characters; a 12-character name keeps its first 5 characters.
                        // A name shorter than seven characters makes Substring throw, which the
                        // catch below logs.
                        PVtype = data.SQLTabelname.Substring(0, data.SQLTabelname.Length - 7);
                        InverterEdgeV32netcore.MySQL.CreatNewTable(data.SQLname, data.SQLTabelname, PVtype);
                        // After creating the table, the same insert-or-update choice applies as
                        // for an existing table.
                        if (data.UpData != true)  //判断是否更新
                        {
                            InverterEdgeV32netcore.MySQL.WriteInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data);
                        }
                        else
                        {
                            InverterEdgeV32netcore.MySQL.UpdateInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data, data.DeviceName, data.InverterName);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                string body;
                body = string.Join(",", data.Data.ToArray()) + data.SQLTabelname;
                InverterEdgeV32netcore.MySQL.WriteLogMySQL(InverterEdgeV32netcore.MySQL.Logpath, "写入数据库失败。" + ex.ToString());
            }
        }


        /// <summary>
        /// Turns one row into name/value pairs and posts them. Column 3 of the protocol variable
        /// table puts each variable in a group: KPI, MOMO, ALM, SLM or BLM. Column 4 equal to "1"
        /// enables it, and column 2 is its name suffix. The row's values are expected in the same
        /// order as the table rows, and the index arithmetic below depends on that.
        /// </summary>
        public static void WriteToPost(EventPublish.DataToProtocol data)
        {

            ArrayList valuesToPost = new ArrayList();
            ArrayList nameToPost = new ArrayList();
            ArrayList deletetable = new ArrayList();
            // Per-group row counts, used as offsets that turn a table row index into a position
            // within one group's values.
            int KPILeng = 0;
            int momoLeng = 0;
            int almLeng = 0;
            int slmLeng = 0;
            int blmLeng = 0;
            int length = 0;
            Dictionary<string, string> offlinedatatoPost = new Dictionary<string, string>();


            try
            {
                DataTable protocolset = MySQL.ReadDataFromSQL(MySQL.SQLname, DataInterface.SQLprotocolSet);
                DataTable protocolvar = MySQL.ReadDataFromSQL(MySQL.SQLname, DataInterface.SQLprotocolVariable);
                length = protocolvar.Rows.Count;
                for (int i = 0; i < length; i++)
                {

                    if (protocolvar.Rows[i][3].ToString() != null)
                    {
                        if (protocolvar.Rows[i][3].ToString() == "KPI")
                        {
                            KPILeng = KPILeng + 1;
                        }
                        if (protocolvar.Rows[i][3].ToString() == "MOMO")
                        {
                            momoLeng = momoLeng + 1;
                        }

                        if (protocolvar.Rows[i][3].ToString() == "ALM")
                        {
                            almLeng = almLeng + 1;
                        }

                        if (protocolvar.Rows[i][3].ToString() == "SLM")
                        {
                            slmLeng = slmLeng + 1;
                        }

                        if (protocolvar.Rows[i][3].ToString() == "BLM")
                        {
                            blmLeng = blmLeng + 1;
                        }


                    }
                }

                string invertertype;

                // Column 5 of the first protocol-set row becomes the eqpId in the JSON payload; an
                // empty table throws here and ends in the catch.
                invertertype = protocolset.Rows[0][5].ToString();

                for (int i = 0; i < data.Datatopost.Count(); i++)
                {
                    valuesToPost.Add(data.Datatopost[i]);

                }



                // Only these five table names produce names; any other table leaves nameToPost
                // empty and posts nothing.
                switch (data.SQLTabelname)
                {

                    case "realdata":

                        // Drops the first four values of the row, which have no entry in the
                        // variable table.
                        for (int i = 0; i < 4; i++)
                        { valuesToPost.RemoveAt(0); }

                        /*实时数据名称查询*/
                        for (int i = 0; i < protocolvar.Rows.Count; i++)
                        {
                            if (protocolvar.Rows[i][3].ToString() == "MOMO")
                            {
                                if (protocolvar.Rows[i][4].ToString() == "1")
                                {
                                    // Each enabled variable's posted name is device name,
                                    // underscore, inverter name, then the table's suffix.
                                    nameToPost.Add(data.DeviceName + "_" + data.InverterName + protocolvar.Rows[i][2].ToString());
                                }
                                else
                                {
                                    // Collects the table row indexes of disabled variables in
                                    // ascending order so their values can be removed below.
                                    deletetable.Add(i);
                                }

                            }

                            
                        }


                        int b = 0;
                        for (int i = 0; i < deletetable.Count; i++)
                        {

                            // Index i minus KPILeng gives the position within the realdata values,
                            // so KPI rows must come before MOMO rows in the table. Subtracting b
                            // accounts for earlier removals shifting later values left. Example:
                            // with KPILeng 10 and disabled rows 12 and 15, the first removal is at
                            // 2, then at 15-10-1=4, which was position 5 before the first removal.
                            valuesToPost.RemoveAt(Convert.ToInt16((deletetable[i])) - KPILeng-b);
                            b = b + 1;
                        }

                        break;

                    case "realdata_alm":
                        /*实时数据名称查询*/

                        for (int i = 0; i < 4; i++)
                        { valuesToPost.RemoveAt(0); }

                        for (int i = 0; i < protocolvar.Rows.Count; i++)
                        {
                            if (protocolvar.Rows[i][3].ToString() == "ALM")
                            {
                                
                                if (protocolvar.Rows[i][4].ToString() == "1")
                                {
                                    nameToPost.Add(data.DeviceName + "_" + data.InverterName + protocolvar.Rows[i][2].ToString());
                                }
                                else
                                {
                                    deletetable.Add(i);
                                }

                            }


                        }


                        int a = 0;
                        for (int i = 0; i < deletetable.Count; i++)
                        {

                            // ALM positions are offset past both the KPI and the MOMO rows of the
                            // table.
                            valuesToPost.RemoveAt(Convert.ToInt16((deletetable[i])) - KPILeng- momoLeng-a);
                            a = a + 1;
                        }

                        break;
                    case "realdata_blm":

                        for (int i = 0; i < 4; i++)
                        { valuesToPost.RemoveAt(0); }

                        /*实时数据名称查询*/
                        for (int i = 0; i < protocolvar.Rows.Count; i++)
                        {
                           
                            if (protocolvar.Rows[i][3].ToString() == "BLM")
                            {
                                if (protocolvar.Rows[i][4].ToString() == "1")
                                {
                                    nameToPost.Add(data.DeviceName + "_" + data.InverterName + protocolvar.Rows[i][2].ToString());
                                }
                                else
                                {
                                    deletetable.Add(i);
                                }

                            }


                        }


                        int c = 0;
                        for (int i = 0; i < deletetable.Count; i++)
                        {

                            // BLM positions are offset past the KPI, MOMO and ALM rows.
                            valuesToPost.RemoveAt(Convert.ToInt16((deletetable[i])) - KPILeng - momoLeng - almLeng-c);
                            c = c + 1;
                        }

                        break;

                    case "realdata_slm":
                        for (int i = 0; i < 4; i++)
                        { valuesToPost.RemoveAt(0); }

                        /*实时数据名称查询*/
                        for (int i = 0; i < protocolvar.Rows.Count; i++)
                        {

                            if (protocolvar.Rows[i][3].ToString() == "SLM")
                            {
                                if (protocolvar.Rows[i][4].ToString() == "1")
                                {
                                    nameToPost.Add(data.DeviceName + "_" + data.InverterName + protocolvar.Rows[i][2].ToString());
                                }
                                else
                                {
                                    deletetable.Add(i);
                                }



                            }


                        }


                        int d = 0;
                        for (int i = 0; i < deletetable.Count; i++)
                        {

                            // SLM positions are offset past the BLM rows as well, so the table
                            // order must be KPI, MOMO, ALM, BLM, SLM.
                            valuesToPost.RemoveAt(Convert.ToInt16((deletetable[i])) - KPILeng - momoLeng - almLeng - blmLeng - d);
                            d = d + 1;
                        }


                        break;
                    case "datarecord":

                        // Record rows have only two leading values to drop.
                        for (int i = 0; i < 2; i++)
                        { valuesToPost.RemoveAt(0);
                        }

                        /*实时数据名称查询*/
                        for (int i = 0; i < protocolvar.Rows.Count; i++)
                        {
                            if (protocolvar.Rows[i][3].ToString() == "KPI")
                            {
                                if (protocolvar.Rows[i][4].ToString() == "1")
                                {
                                    nameToPost.Add(data.DeviceName + "_" + data.InverterName + protocolvar.Rows[i][2].ToString());
                                }
                                else
                                {
                                    deletetable.Add(i);
                                }



                            }


                        }


                        int m = 0;
                        for (int i = 0; i < deletetable.Count; i++)
                        {

                            // KPI rows come first in the table, so no group offset is subtracted.
                            valuesToPost.RemoveAt(Convert.ToInt16((deletetable[i])) - m);
                            m = m + 1;
                        }

                        break;
                }



                // Realdata rows are posted every time. The form carries a local timestamp plus the
                // field plc holding the JSON built by RealDataPost.
                if (data.SQLTabelname == "realdata" && valuesToPost != null)
                {

                    string DataToPlc = RealDataPost(invertertype, nameToPost, valuesToPost, data.DeviceName, data.InverterName); ;
                    offlinedatatoPost = new Dictionary<string, string>() { { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "plc", DataToPlc } };
                    // data.URL is set by GetBackFromProtocol before it calls this method.
                    Post(data.URL, offlinedatatoPost);
                }

                if (data.SQLTabelname == "realdata_alm" || data.SQLTabelname == "realdata_slm" || data.SQLTabelname == "realdata_blm")
                {

                    // Alarm-type rows are posted only when the first remaining value is "0"; an
                    // empty list throws here and is caught below.
                    if (valuesToPost != null && (valuesToPost[0].ToString()) == "0")
                    {
                        string DataToPlc = RealDataPost(invertertype, nameToPost, valuesToPost, data.DeviceName, data.InverterName); ;
                        offlinedatatoPost = new Dictionary<string, string>() { { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "plc", DataToPlc } };
                        Post(data.URL, offlinedatatoPost);
                    }

                }

            }
            catch (Exception ex)
            {
                MySQL.WriteLogMySQL(MySQL.Logpath, "发送有误," + deletetable.Count.ToString()+","+ string.Join(",", (string[])nameToPost.ToArray(typeof(string))) + ex.ToString());
                // Queues the last dictionary that was built. If the exception came before any
                // payload was built, this is the empty dictionary created at the start.
                offlinedata.Add(offlinedatatoPost);
                nameToPost.Clear();
                deletetable.Clear();

            }
            finally
            {
                nameToPost.Clear();
                deletetable.Clear();
            }
        }


        /// <summary>
        /// POST提交文本参数
        /// </summary>
        /// <param name="Url">地址</param>
        /// <param name="postDataStr">文本参数</param>
        /// <returns></returns>
        private static string HttpPost(string Url, string postDataStr)
        {
            // Sends postDataStr as a JSON body over HTTP/1.0 with keep-alive off and a 1,200,000
            // ms (20 minute) timeout. It returns the response text, or an empty string after
            // logging any failure.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            System.Console.WriteLine("start");
            try
            {
                GC.Collect();
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = Encoding.UTF8.GetByteCount(postDataStr);
                request.Timeout = 1200000;
                // ServicePointManager settings are process-wide, so they also apply to every later
                // request made through Post.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.DefaultConnectionLimit = 200;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;
                using (StreamWriter sw1 = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312")))
                {

                    sw1.Write(postDataStr);
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                sw.Stop();
                System.Console.WriteLine(sw.ElapsedMilliseconds);
                sw.Reset();
                TimeSpan ts2 = sw.Elapsed;
                Stream stream_Receive = response.GetResponseStream();
                StreamReader sr = new StreamReader(stream_Receive, Encoding.GetEncoding("utf-8"));
                string strResult = sr.ReadToEnd();
                sr.Close();
                stream_Receive.Close();
                System.Console.WriteLine(sw.ElapsedMilliseconds.ToString() + "2");
                return strResult;
            }
            catch (Exception ex)
            {
                sw.Stop();
                TimeSpan ts2 = sw.Elapsed;
                MySQL.WriteLogMySQL(MySQL.Logpath, ex.ToString());
                return "";
            }

        }

        
        /// <summary>
        /// Sends dic as form fields, each key=value joined by "&amp;", without URL-encoding keys or
        /// values, with a 10 s timeout and keep-alive off. A received response sets Online true. A
        /// WebException, which GetResponse also throws for error status codes, sets Online false
        /// and queues dic for resending. Any other failure also queues dic but leaves Online
        /// unchanged. The returned string is always empty.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> dic)
        {
            string result = "";
            Dictionary<string, string> Offlinedan = new Dictionary<string, string>();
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
                    // For the dictionary built in WriteToPost this yields "timestamp=...&plc=...",
                    // with the JSON quotes and the space in the timestamp sent as they are.
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                #endregion
                ServicePointManager.DefaultConnectionLimit = 200;
                try
                {
                    using HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                    Online = true;
                }
                catch (WebException ex)
                {
                    Online = false;
                    // The same dictionary object is queued, not a copy.
                    Offlinedan = dic;
                    offlinedata.Add(Offlinedan);

                    MySQL.WriteLogMySQL(MySQL.Logpath, "getresponse,离线数据数量" + offlinedata.Count.ToString() + "," + ex.ToString());
                }

            }
            catch (Exception ex)
            {
                offlinedata.Add(dic);
                MySQL.WriteLogMySQL(MySQL.Logpath, "写post出错" + ex.ToString());
            }
            return result;
        }

 
        /// <summary>
        /// 整理post格式
        /// </summary>
        public static string RealDataPost(string DeviceID, ArrayList postdata, ArrayList value, string devicename, string invertername)
        {
            // Builds {"data":[{"eqpId":"<DeviceID>","name":"value",...}]} by pairing postdata[i]
            // with value[i]. The value entries are overwritten in place with quoted strings, so
            // the caller's list changes. Example: names A and B, values 1 and 2, DeviceID X give
            // {"data":[{"eqpId":"X","A":"1","B":"2"}]}. It returns an empty string when devicename
            // is null or after a logged error. Errors include fewer values than names, or no
            // names, where Substring(0, -1) throws.
            string Data = "";
            try
            {
                string values = "";
                string DataFormat = "\"";
                string DID = DataFormat + DeviceID + DataFormat;
                ArrayList postdataformat = new ArrayList();
                if (devicename != null)
                {

                    for (int i = 0; i < postdata.Count; i++)
                    {
                        postdataformat.Add(DataFormat + postdata[i].ToString() + DataFormat);
                        value[i] = DataFormat + value[i].ToString() + DataFormat;

                    }

                    for (int i = 0; i < postdata.Count; i++)
                    {
                        values = values + postdataformat[i].ToString() + ":" + value[i] + ",";
                    }
                    Data = "{\"data\":[{\"eqpId\":" + DID + "," + values.Substring(0, values.Length - 1) + "}]}";
                }

            }
            catch (Exception ex)
            {
                MySQL.WriteLogMySQL(MySQL.Logpath, "整理post格式" + ex.Message);
            }


            return Data;
        }
        /// <summary>
        /// 延时ms时间
        /// </summary>
        /// <param name="ms"></param>
        public static void Delayms(int ms)
        {
            // Busy-waits on the calling thread until more than ms milliseconds of wall-clock time
            // have passed. Here that thread is the background send task, so a thread-pool thread
            // stays occupied for the whole gap.
            DateTime current = DateTime.Now;
            TimeSpan span;
            do
            {
                span = DateTime.Now - current;
            }
            while (span.TotalMilliseconds <= ms);
        }

        public delegate Task myDelegate(DataToProtocol str);
        public static event myDelegate myEvent;


        /// <summary>
        /// OnMsgComming raises publishevent for a non-null value; with no subscriber, publishevent
        /// is null and raising it throws NullReferenceException.
        /// </summary>
        public class DataToExchange
        {
            //事件发布
            public delegate void DataToPublish(DataToProtocol value);
            public event DataToPublish publishevent;

            //事件触发
            public void OnMsgComming(DataToProtocol devicename)
            {
                if (devicename != null)
                {
                    publishevent(devicename);
                }

            }
        }

        public class DataRecive
        {
            /// <summary>
            /// 先写入数据库；
            /// 如果没有正在发送且已启用发送，读取协议参数，通过Post或MQTT发送；
            /// 如果没有离线线程、存在离线数据并且在线，发送离线数据
            /// </summary>
            /// <param name="msg"></param>
            public static void GetBack(DataToProtocol msg)
            {
                

                // The database write is synchronous and comes first, so the row is stored even
                // when sending is skipped or fails.
                WriteToMySQL(msg);
                if (!MQTTstart && PostStart)
                {
                    // MethodAsync is async void, so GetBack returns at its first await without
                    // waiting for the send or its delay.
                    MethodAsync(msg);
                }

                // A drain starts only after a post that got a response, so the queue is not resent
                // while the server is unreachable.
                if (!OfflineExist && offlinedata.Count != 0&& Online)
                {
                    MySQL.WriteLogMySQL(MySQL.Logpath, "进入离线线程");
                    MethodOffline(msg);
                }


            }

            /// <summary>
            /// 异步执行发送
            /// </summary>
            /// <param name="msg"></param>
            private static async void MethodAsync(DataToProtocol msg)
            {
                // The flag is set before the first await so the next GetBack call already sees a
                // send in progress. It stays set through the delay in GetBackFromProtocol, which
                // limits posting to one row per configured gap.
                MQTTstart = true;
                try
                {
                    await DoSomething(msg);
                    MQTTstart = false;
                }
                catch (Exception ex)
                {
                    MySQL.WriteLogMySQL(MySQL.Logpath, "发送云数据有误" + ex.ToString());
                    MQTTstart = false;
                }
                finally
                {
                    MQTTstart = false;
                }
                
            }
            private static Task<string> DoSomething(DataToProtocol msg)
            {
                // Task.Run moves the protocol lookup, the send and the busy-wait delay onto a
                // thread-pool thread.
                return Task.Run(() =>
                {
                    GetBackFromProtocol(msg);
                    return "返回值";
                });
            }
            private static void GetBackFromProtocol(DataToProtocol msg)
            {
                // Protocol options come from this fixed database name rather than MySQL.SQLname.
                string SqlName = "inverteredge_v4_0_1";
                string protocolsetname = "protocoloptions";
                try
                {


                    DataTable protocolset = MySQL.ReadDataFromSQL(SqlName, protocolsetname);

                    int num = 0;

                    DataInterface.DataTomodule DataToInterface = new();
                    if (protocolset.Rows.Count > 0)
                    {
                        for (int i = 0; i < protocolset.Rows.Count; i++)
                        {
                            // num becomes the index of the first options row whose column 2 is
                            // "1".
                            if (protocolset.Rows[i][2].ToString() == "1")
                            {
                                num = i;
                                break;
                            }
                        }

                        // num stays 0 both when row 0 is enabled and when no row is enabled, and
                        // both cases take the form-POST path. Index 1 takes the MQTT path. Index 2
                        // or higher sends nothing and only runs the delay.
                        if (num == 0)
                        {
                            if (protocolset.Rows[0][4] != null)
                                msg.URL = protocolset.Rows[0][4].ToString();
                            else
                            {
                                MySQL.WriteLogMySQL(MySQL.Logpath, "没设置服务器地址");
                            }
                            WriteToPost(msg);
                        }
                        if (num == 1)
                        {

                            DataInterface.DataToMQTT DatatoMQTT = new();
                            DataToInterface.WriteToInterface(DatatoMQTT, msg);

                        }



                       // The gap is a number plus a unit taken from column 3 of the first
                       // protocol-set row: "5m" gives 300 s, "2h" gives 7200 s and "30s" gives 30
                       // s. Any other unit gives no delay. An empty value or a non-numeric prefix
                       // throws, and the catch below logs it, so no delay runs.
                       string gaptimestr = (MySQL.ReadDataFromSQL(SqlName, DataInterface.SQLprotocolSet)).Rows[0][3].ToString();
                        string gapend;
                        string delaytime = "";
                        gapend = gaptimestr.Substring(gaptimestr.Length - 1, 1);
                        switch (gapend)
                        {
                            case "h":
                                delaytime = (Convert.ToInt32(gaptimestr.Substring(0, gaptimestr.Length - 1)) * 3600).ToString();
                                break;
                            case "m":
                                delaytime = (Convert.ToInt32(gaptimestr.Substring(0, gaptimestr.Length - 1)) * 60).ToString();
                                break;
                            case "s":
                                delaytime = gaptimestr.Substring(0, gaptimestr.Length - 1);
                                break;
                            default:

                                break;
                        }
                        if (delaytime == "")
                        {
                            delaytime = "0";
                        }

                        // MQTTstart stays true during this wait, so GetBack posts no rows that
                        // arrive in the meantime.
                        Delayms(Convert.ToInt32(delaytime) * 1000);
                    }

                }
                catch (Exception ex)
                {
                    string body;
                    body = string.Join(",", msg.Data.ToArray()) + msg.SQLTabelname;
                    MySQL.WriteLogMySQL(MySQL.Logpath, "异步写入服务器有误，" + ex.ToString());

                }


            }


            /// <summary>
            /// 异步发送离线数据
            /// </summary>
            /// <param name="msg"></param>
            private static async void MethodOffline(DataToProtocol msg)
            {

                // The flag is set before awaiting so no second drain starts. It is cleared after
                // the drain finishes.
                OfflineExist = true;

                await DoSomethingOffline(msg);
                    OfflineExist = false;
                
            }
            private static Task<string> DoSomethingOffline(DataToProtocol msg)
            {
                return Task.Run(() =>
                {
                        GetBackFromProtocolOffline(msg);
                        return "返回值";
                   
                });
            }

            /// <summary>
            /// Drains only the count present at the start; entries added during the drain wait for
            /// a later one. Each entry is removed after its post whether or not the post succeeded.
            /// A failing Post appends the entry again at the end, so it is retried on a later
            /// drain. An exception stops the loop and leaves the remaining entries queued.
            /// </summary>
            private static void GetBackFromProtocolOffline(DataToProtocol msg)
            {
                if (offlinedata.Count != 0)
                {
                    int offlinenumber = offlinedata.Count;
                    MySQL.WriteLogMySQL(MySQL.Logpath,  offlinenumber.ToString());
                    string resultsucc = "";

                    try
                    {
                        MySQL.WriteLogMySQL(MySQL.Logpath, "写入offline," + msg.SQLTabelname + "," + string.Join(",", (string[])msg.Data.ToArray(typeof(string))) + offlinenumber.ToString());
                        for (int i = 0; i < offlinenumber; i++)
                        {
                            // Always reads index 0 because each pass removes the head; the target
                            // is msg.URL.
                            resultsucc = Post(msg.URL, (Dictionary<string, string>)offlinedata[0]);
                            MySQL.WriteLogMySQL(MySQL.Logpath,resultsucc);
                            offlinedata.RemoveAt(0);
                        }
                        MySQL.WriteLogMySQL(MySQL.Logpath, "写入离线数据成功," + msg.SQLTabelname + "," + string.Join(",", (string[])msg.Data.ToArray(typeof(string))));



                    }
                    catch (Exception ex)
                    {
                        MySQL.WriteLogMySQL(MySQL.Logpath, "写入离线数据有误" + ex.ToString());
                    }

                }
            }
        }

        public class PostToOffline
        {

        }
    }
}
