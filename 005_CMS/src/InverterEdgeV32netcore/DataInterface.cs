///datainterface是数据转发层，主要是用接口的方式方便增加新协议。

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace InverterEdgeV32netcore
{
    /// <summary>
    /// Groups the IDataTransfer contract, its three destinations (MySQL, MQTT and HTTP) and a
    /// dispatcher. It also holds the database and table names that the MQTT and HTTP paths read
    /// their settings from.
    /// </summary>
    class DataInterface
    {
        public static string SQLname = "inverteredge_v4_0_1";
        public static string SQLprotocolSet = "protocoloptions";
        public static string SQLprotocolVariable = "protocolpost";
        /// <summary>
        /// Contract for one outbound destination. A caller hands a DataToProtocol record to
        /// Datatoexchange, and DataTomodule decides which implementation receives it.
        /// </summary>
        public interface IDataTransfer
        {
            void Datatoexchange(EventPublish.DataToProtocol data);
        }
        /// <summary>
        /// Stores records in MySQL, choosing between writing a row and updating the current row for
        /// one device and inverter.
        /// </summary>
        public class DataToMySQL:IDataTransfer
        {
            public void Datatoexchange(EventPublish.DataToProtocol data)
            {
                //存储到数据库
                try
                {
                    // Records aimed at the datarecord table are skipped here entirely; every other
                    // table name goes to MySQL.
                    if (data.SQLTabelname != "datarecord")
                    {
                        // When UpData is false the record is written through
                        // WriteInverterDataToMysql. When it is true, UpdateInverterDataToMysql is
                        // called with DeviceName and InverterName so the table holds the latest
                        // values.
                        if (data.UpData == false)
                        {
                            MySQL.WriteInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data);
                        }
                        else
                        {
                            //更新最新的实时数据

                            MySQL.UpdateInverterDataToMysql(data.SQLname, data.SQLTabelname, data.Data, data.DeviceName, data.InverterName);
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    // A failure from either call is logged through WriteLogMySQL and not rethrown,
                    // so the caller carries on.
                    MySQL.WriteLogMySQL(MySQL.Logpath, "写入数据库失败。" + ex.ToString());
                }
            }


        }
        /// <summary>
        /// Publishes each record to an MQTT broker through one client that all instances share
        /// through static fields.
        /// </summary>
        public class DataToMQTT : IDataTransfer
        {
            public void Datatoexchange(EventPublish.DataToProtocol data)
            {

                //如果mqttClient为空，那就读取设置并建立mqttClient
                if (mqttClient == null)
                {
                    // Settings come from the second row of the protocoloptions table, columns 4 to
                    // 8, in the order IP, port, user, password and topic. With one row or none,
                    // the fields keep their earlier values (null and 0 at first), and the client
                    // is still created. They are read only while mqttClient is null, so later
                    // table changes are not picked up.
                    DataTable PostSet = MySQL.ReadDataFromSQL(SQLname, SQLprotocolSet);
                    if (PostSet.Rows.Count > 1)
                    {
                        ServerIP = PostSet.Rows[1][4].ToString();
                        // Convert.ToInt32 throws on a port value that is not numeric. This block
                        // sits outside the try, so that exception reaches the caller.
                        ServerPort = Convert.ToInt32(PostSet.Rows[1][5]);
                        ClientUsername = PostSet.Rows[1][6].ToString();
                        ClientPassword = PostSet.Rows[1][7].ToString();
                        PublishTopic = PostSet.Rows[1][8].ToString();


                    }
                    // This branch runs only while mqttClient is null, so the client is created and
                    // the three handlers are attached once.
                    mqttClient =new MQTTnet.MqttClientFactory().CreateMqttClient();
                    mqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceived;
                    mqttClient.ConnectedAsync += MqttClient_Connected; 
                    mqttClient.DisconnectedAsync += MqttClient_Disconnected;
                }
                //mqttClient建立成功后，连接mqtt服务器
                try
                {
                    // The options are rebuilt on every call but used only when the client is
                    // disconnected. They set a clean session and a keep-alive of 100.5 seconds.
                    var options = new MQTTnet.MqttClientOptionsBuilder()
                        .WithClientId("0123456789abcdef")
                        .WithTcpServer(ServerIP, ServerPort)
                        .WithCredentials(ClientUsername, ClientPassword)
                        .WithCleanSession(true)
                        .WithKeepAlivePeriod(TimeSpan.FromSeconds(100.5))
                        .Build();
                    // The connection is up before publishmessage runs; connect errors land in this catch.
                    if (!mqttClient.IsConnected)
                    {
                        // Blocks on the async connect so the publish below runs on an open
                        // connection. A reconnect is tried on each call made while disconnected.
                        mqttClient.ConnectAsync(options).GetAwaiter().GetResult();
                    }
                    publishmessage(data);
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged here, without the stack trace.
                    MySQL.WriteLogMySQL(MySQL.Logpath, "写入MQTT错误，" + ex.Message.ToString());
                }
            }
            /// <summary>
            /// These fields are static, so one client and one set of settings serve every
            /// DataToMQTT instance.
            /// </summary>
            public static MQTTnet.IMqttClient mqttClient = null;
            public static string ServerIP; //mqtt IP
            public static int ServerPort; //mqtt port
            public static string ClientUsername; //mqtt用户名
            public static string ClientPassword; //mqtt密码
            public static string PublishTopic; //发布的topic
            /// <summary>
            /// Holds the last payload built by publishmessage and is overwritten on each publish.
            /// </summary>
            public static string MessageSend; //所发送的消息

            /// <summary>
            /// All three handlers do nothing and return a completed task.
            /// </summary>
            private System.Threading.Tasks.Task MqttClient_ApplicationMessageReceived(MQTTnet.MqttApplicationMessageReceivedEventArgs e)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
            private System.Threading.Tasks.Task MqttClient_Connected(MQTTnet.MqttClientConnectedEventArgs e)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
            private System.Threading.Tasks.Task MqttClient_Disconnected(MQTTnet.MqttClientDisconnectedEventArgs e)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            /// <summary>
            /// Builds a comma-joined text payload and publishes it to PublishTopic.
            /// </summary>
            private void publishmessage(EventPublish.DataToProtocol MessagetoServer)
            {
                // Copies Datatopost into an ArrayList so that ToArray(typeof(string)) can produce
                // a string[]. Any item that is not a string makes that call throw
                // InvalidCastException.
                ArrayList messagetosend = new ArrayList();
                for (int i = 0; i < MessagetoServer.Datatopost.Count(); i++)
                {
                    messagetosend.Add(MessagetoServer.Datatopost[i]);
                }
                MessageSend = MessagetoServer.DeviceName + "," + MessagetoServer.InverterName + "," + string.Join(",", (string[])messagetosend.ToArray(typeof(string)));
                // The payload is the UTF-8 bytes of MessageSend. With QoS AtLeastOnce the broker
                // may receive duplicates, and Retain false means no copy is kept for later
                // subscribers.
                var message = new MQTTnet.MqttApplicationMessage
                {
                    Topic = PublishTopic,
                    Payload = new System.Buffers.ReadOnlySequence<byte>(Encoding.UTF8.GetBytes(MessageSend)),
                    QualityOfServiceLevel = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce,
                    Retain = false
                };
                if (mqttClient != null)
                {
                    // Awaited, so publish failures land in the caller's catch block.
                    mqttClient.PublishAsync(message).GetAwaiter().GetResult();
                   
                }
            }
        }

        /// <summary>
        /// Filters a record down to the variables enabled in the protocolpost table. It then sends
        /// the result as JSON to data.URL twice: once as a raw body and once as a form field.
        /// </summary>
        public class DataToPost : IDataTransfer
      {
            public void Datatoexchange(EventPublish.DataToProtocol data)
            {
                try
                {
                    // protocolpost is re-read on every call, so enabling or disabling a variable
                    // takes effect from the next record. Column 2 holds the variable name, column
                    // 3 its group tag, and column 4 holds "1" when the variable is enabled.
                    DataTable PostSet = MySQL.ReadDataFromSQL(SQLname, SQLprotocolVariable);
                    string DeviceID = "C59200HTTPTEST";

                    ArrayList selecteddata = new ArrayList();
                    ArrayList shutdowndata = new ArrayList();

                    // selecteddata is the same ArrayList as data.Data, so the removals below and
                    // the quoting in RealDataPost also change the caller's list.
                    selecteddata = data.Data;

                    ArrayList RemoveIndex = new ArrayList();
                    // m counts the removals made so far; each stored position is shifted left by
                    // that many.
                    int m = 0;
                    switch (data.SQLTabelname)
                    {
                        // Each case drops a fixed number of leading entries (four here, two for
                        // datarecord) and then walks the rows carrying its own group tag. The
                        // remaining values must follow the same order as those rows. A list
                        // shorter than the leading count throws ArgumentOutOfRangeException, which
                        // is caught and logged below.
                        case "realdata":

                            for (int i = 0; i < 4; i++)
                            {
                                selecteddata.RemoveAt(0);
                            }
                            for (int i = 0; i < PostSet.Rows.Count; i++)
                            {
                                if (PostSet.Rows[i][3].ToString() == "MOMO")
                                {
                                    if (PostSet.Rows[i][4].ToString() == "1")
                                    {
                                        // shutdowndata collects the names of enabled variables,
                                        // each prefixed with DeviceName and InverterName.
                                        shutdowndata.Add(data.DeviceName + data.InverterName + PostSet.Rows[i][2].ToString());
                                    }
                                    else
                                    {
                                        // shutdowndata.Count + RemoveIndex.Count equals the number
                                        // of group rows seen before this one. That makes it this
                                        // row's position among the group's values.
                                        RemoveIndex.Add(shutdowndata.Count + RemoveIndex.Count);
                                    }
                                }
                            }
                            // RemoveIndex holds positions within this group's rows, in value order.
                            // Example: its rows 1 and 3 are switched off, giving RemoveIndex {1,3};
                            // removal takes index 1 and then index 3-1=2. Indexes are in ascending
                            // order, so the shift stays correct.
                            for (int i = 0; i < RemoveIndex.Count; i++)
                            {
                                selecteddata.RemoveAt(Convert.ToInt16(RemoveIndex[i]) - m);

                                m = m + 1;
                            }
                            break;
                        // Same steps as the realdata case, matching rows tagged ALM.
                        case "realdata_alm":
                            for (int i = 0; i < 4; i++)
                            {
                                selecteddata.RemoveAt(0);
                            }
                            for (int i = 0; i < PostSet.Rows.Count; i++)
                            {
                                if (PostSet.Rows[i][3].ToString() == "ALM")
                                {

                                    if (PostSet.Rows[i][4].ToString() == "1")
                                    {
                                        shutdowndata.Add(data.DeviceName + data.InverterName + PostSet.Rows[i][2].ToString());
                                    }
                                    else
                                    {
                                        RemoveIndex.Add(shutdowndata.Count + RemoveIndex.Count);
                                    }
                                }
                            }
                            for (int i = 0; i < RemoveIndex.Count; i++)
                            {
                                selecteddata.RemoveAt(Convert.ToInt16(RemoveIndex[i]) - m);

                                m = m + 1;
                            }
                            break;
                        // Same steps as the realdata case, matching rows tagged BLM.
                        case "realdata_blm":
                            for (int i = 0; i < 4; i++)
                            {
                                selecteddata.RemoveAt(0);
                            }
                            for (int i = 0; i < PostSet.Rows.Count; i++)
                            {
                                if (PostSet.Rows[i][3].ToString() == "BLM")
                                {

                                    if (PostSet.Rows[i][4].ToString() == "1")
                                    {
                                        shutdowndata.Add(data.DeviceName + data.InverterName + PostSet.Rows[i][2].ToString());
                                    }
                                    else
                                    {
                                        RemoveIndex.Add(shutdowndata.Count + RemoveIndex.Count);
                                    }
                                }
                            }
                            for (int i = 0; i < RemoveIndex.Count; i++)
                            {
                                selecteddata.RemoveAt(Convert.ToInt16(RemoveIndex[i]) - m);

                                m = m + 1;
                            }
                            break;
                        // Same steps as the realdata case, matching rows tagged SLM.
                        case "realdata_slm":
                            for (int i = 0; i < 4; i++)
                            {
                                selecteddata.RemoveAt(0);
                            }
                            for (int i = 0; i < PostSet.Rows.Count; i++)
                            {
                                if (PostSet.Rows[i][3].ToString() == "SLM")
                                {

                                    if (PostSet.Rows[i][4].ToString() == "1")
                                    {
                                        shutdowndata.Add(data.DeviceName + data.InverterName + PostSet.Rows[i][2].ToString());
                                    }
                                    else
                                    {
                                        RemoveIndex.Add(shutdowndata.Count + RemoveIndex.Count);
                                    }
                                }
                            }
                            for (int i = 0; i < RemoveIndex.Count; i++)
                            {
                                selecteddata.RemoveAt(Convert.ToInt16(RemoveIndex[i]) - m);

                                m = m + 1;
                            }
                            break;
                        // datarecord strips two leading values instead of four and uses rows
                        // tagged KPI.
                        case "datarecord":
                            for (int i = 0; i < 2; i++)
                            {
                                selecteddata.RemoveAt(0);
                            }
                            for (int i = 0; i < PostSet.Rows.Count; i++)
                            {
                                if (PostSet.Rows[i][3].ToString() == "KPI")
                                {

                                    if (PostSet.Rows[i][4].ToString() == "1")
                                    {
                                        shutdowndata.Add(data.DeviceName + data.InverterName + PostSet.Rows[i][2].ToString());
                                    }
                                    else
                                    {
                                        RemoveIndex.Add(shutdowndata.Count + RemoveIndex.Count);
                                    }
                                }
                            }
                            for (int i = 0; i < RemoveIndex.Count; i++)
                            {
                                selecteddata.RemoveAt(Convert.ToInt16(RemoveIndex[i]) - m);

                                m = m + 1;
                            }
                            break;



                    }
                   
                    // Only the five table names handled above are sent. Any other name passes the
                    // switch untouched and nothing is posted.
                    if (data.SQLTabelname == "realdata" || data.SQLTabelname == "realdata_alm" ||
                        data.SQLTabelname == "realdata_slm" || data.SQLTabelname == "realdata_blm" ||
                        data.SQLTabelname == "datarecord")
                    {
                        string DataToPost = RealDataPost(DeviceID, shutdowndata, selecteddata, data.DeviceName, data.InverterName);

                        // HttpPost logs its own failures and returns an empty string, so the form
                        // post below still runs. Its response is not used.
                        HttpPost(data.URL, DataToPost);

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        dic.Add("plc", DataToPost);

                        // Post has no catch of its own, so a failure here ends in the catch below.
                        Post(data.URL, dic);
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure in filtering, building or Post is logged with the full exception
                    // and not rethrown.
                    MySQL.WriteLogMySQL(MySQL.Logpath, "发送到post有误," + ex.ToString());

                }
            }
            /// <summary>
            /// Sends postDataStr as a JSON body encoded in GB2312 and returns the response text
            /// read as UTF-8. On any error it returns an empty string.
            /// </summary>
            private string HttpPost(string Url, string postDataStr)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                try
                {
                    GC.Collect();
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    // ContentLength is the GB2312 byte count, which matches the writer's encoding
                    // below. On .NET Core, GetEncoding("gb2312") works only after a code-pages
                    // encoding provider has been registered; otherwise it throws and the catch
                    // returns an empty string.
                    request.ContentLength = Encoding.GetEncoding("gb2312").GetByteCount(postDataStr);
                    // The timeout is in milliseconds, so 1200000 is 20 minutes.
                    request.Timeout = 1200000;
                    // These ServicePointManager settings apply process-wide and affect other
                    // HttpWebRequest calls as well.
                    ServicePointManager.Expect100Continue = false;
                    ServicePointManager.DefaultConnectionLimit = 200;
                    // KeepAlive false together with HTTP 1.0 opens a new connection for each
                    // request.
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version10;

                    StreamWriter streamWriter = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312"));
                    streamWriter.Write(postDataStr);
                    // Closing the writer flushes the body before GetResponse waits for the
                    // server's reply.
                    streamWriter.Close();

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    stopwatch.Stop();
                    TimeSpan ts1 = stopwatch.Elapsed;
                    Stream responseStream = response.GetResponseStream();
                    StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                    string content = streamReader.ReadToEnd();
                    streamReader.Close();
                    responseStream.Close();

                    return content;
                }
                catch (System.Exception ex)
                {
                    stopwatch.Stop();
                    TimeSpan ts1 = stopwatch.Elapsed;

                    MySQL.WriteLogMySQL(MySQL.Logpath, "HttpPost" + ex.ToString());
                    return "";
                }
            }
            /// <summary>
            /// Sends dic as a form body encoded in UTF-8 and returns the response text. Errors
            /// propagate to the caller.
            /// </summary>
            public static string Post(string url, Dictionary<string, string> dic)
            {
                string result = "";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";

                #region 添加Post 参数
                StringBuilder builder = new StringBuilder();
                int i = 0;
                foreach (var item in dic)
                {
                    // i only decides whether to put & in front of an entry. Here timestamp and plc
                    // give timestamp=<time>&plc=<json>, with keys and values appended as they are.
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
                #endregion

                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                //获取响应内容  
                using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
                return result;
            }
            /// <summary>
            /// Turns parallel lists of names and values into one JSON object inside data[0], with
            /// DeviceID as eqpId. It returns an empty string when devicename is null.
            /// </summary>
            public static string RealDataPost(string DeviceID, ArrayList postdata, ArrayList value, string devicename, string invertername)
            {
                string postdata3 = "";

                // suijin is a single double-quote character, which is wrapped around each name and
                // value.
                string suijin = "\"";
                string postDeviceID = suijin + DeviceID + suijin;
                ArrayList postdata1 = new ArrayList();
                string returnstring = "";
                if (devicename != null)
                {
                    // Every name is prefixed with the device and inverter names given.
                    devicename = devicename + "-";
                    invertername = invertername + "_";
                    for (int i = 0; i < postdata.Count; i++)
                    {
                        postdata1.Add(suijin + devicename + invertername + postdata[i].ToString() + suijin);
                        // value[i] is replaced in place with its quoted text. Values past
                        // postdata.Count are left unchanged and are not sent.
                        value[i] = suijin + value[i].ToString() + suijin;
                    }
                    for (int i = 0; i < postdata.Count; i++)
                    {
                        postdata3 += postdata1[i].ToString() + ":" + value[i]?.ToString() + ",";
                    }
                    // Example: DeviceID X, device D, inverter I, names "A","B" and values 1,2 give
                    // {"data":[{"eqpId":"X","D-I_A":"1","D-I_B":"2"}]}; Substring removes the
                    // trailing comma and throws when postdata is empty.
                    returnstring = "{" + "\"data\"" + ":" + "[{" + "\"eqpId\"" + ":" + postDeviceID + "," + postdata3.Substring(0, postdata3.Length - 1) + "}]" + "}";
                }
                return returnstring;
            }
        }

        /// <summary>
        /// Dispatcher that routes a record to whichever destination the caller passes in.
        /// </summary>
        public class DataTomodule
        {
            public void WriteToInterface(IDataTransfer ProtocolType, EventPublish.DataToProtocol ToProtocolData)
            {
                // The chosen implementation alone decides where the record goes and how failures
                // are handled; nothing is added here.
                ProtocolType.Datatoexchange(ToProtocolData);
            }
        }
    }
}
