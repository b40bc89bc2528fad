using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using InverterEdgeV32netcore;
using MQTTnet.Server;
using Xunit;

namespace InverterEdge.Tests
{
    /// <summary>
    /// EventPublish.DataToProtocols: every collector's readings are stored, then uploaded by the protocol
    /// protocoloptions switches on (row 0 HTTP, row 1 MQTT), failed posts kept and replayed.
    /// </summary>
    public class UploadTests
    {
        private const string Device = "PubLine", Axis = "PubAxis";
        private static string Month => "realdata" + DateTime.Now.ToString("yyyy_MM");

        /// <summary>
        /// Before any test of this process: no protocol on and an upload interval of 0s, so the collectors'
        /// calls to DataToProtocols in other tests neither upload nor hold the send flag for a long wait.
        /// </summary>
        [ModuleInitializer]
        internal static void ProtocolsOff()
        {
            Db.Exec("UPDATE protocoloptions SET isactive='0', cycle='0s'");
        }

        [Fact]
        public void ReadingIsStoredAndUpdateReplacesItsRow()
        {
            Prepare();

            EventPublish.DataToProtocols(Reading(Month, false, "1"));
            Assert.Equal("1", Db.Scalar($"SELECT 状态 FROM {Month} WHERE 设备名称=@d", ("@d", Device))?.ToString());

            EventPublish.DataToProtocols(Reading(Month, true, "5"));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {Month} WHERE 设备名称=@d", ("@d", Device))));
            Assert.Equal("5", Db.Scalar($"SELECT 状态 FROM {Month} WHERE 设备名称=@d", ("@d", Device))?.ToString());
            Assert.Equal("27", Db.Scalar($"SELECT 回馈能量消耗 FROM {Month} WHERE 设备名称=@d", ("@d", Device))?.ToString());
        }

        [Fact]
        public void NoProtocolSwitchedOnStoresAndSendsNothing()
        {
            Prepare();
            using var target = new Target(FreePort());
            Db.Exec("UPDATE protocoloptions SET parameter1=@u, parameter2='edge01' WHERE ID=1", ("@u", target.Url));

            EventPublish.DataToProtocols(Reading(Month, false, "1"));
            Idle();

            Assert.Equal(1L, Convert.ToInt64(Db.Scalar($"SELECT COUNT(*) FROM {Month} WHERE 设备名称=@d", ("@d", Device))));
            Assert.False(Edge.Until(() => target.Bodies.Count > 0, 500));
            Assert.Empty(EventPublish.offlinedata);
        }

        [Fact]
        public void HttpPostsTheSelectedGroupAndReplaysAFailedPostWhenTheTargetIsBack()
        {
            Prepare();
            // as 111.sql lays them out: groups KPI, MOMO, ALM, BLM, SLM, each in its table's value order
            Db.Exec("TRUNCATE TABLE protocolpost");
            Db.Exec("INSERT INTO protocolpost (recordname,devicetype,variablename,variabletype,isactive) VALUES " +
                "('data1','S120','Availability','KPI','1'), ('状态','S120','Status','MOMO','1'), ('故障代码','S120','Fault','MOMO','0'), ('报警代码','S120','Alarm','MOMO','1'), " +
                "('状态','S120','Status','ALM','1'), ('状态','S120','Status','BLM','1'), ('故障代码','S120','Fault','BLM','1'), " +
                "('状态','S120','Status','SLM','1'), ('故障代码','S120','Fault','SLM','0'), ('报警代码','S120','Alarm','SLM','1')");
            int port = FreePort();
            try
            {
                Db.Exec("UPDATE protocoloptions SET isactive='1', parameter1=@u, parameter2='edge01' WHERE ID=1", ("@u", $"http://127.0.0.1:{port}/post/"));

                Func<string, string> plc = status => $"{{\"data\":[{{\"eqpId\":\"edge01\",\"{Device}_{Axis}Status\":\"{status}\",\"{Device}_{Axis}Alarm\":\"12\"}}]}}";
                // (other tests' collectors may still hand on readings: ours are looked for among them)
                Func<bool> kept = () => EventPublish.offlinedata.ToArray().Any(d => ((Dictionary<string, string>)d).ContainsValue(plc("1")));

                // target down: the post fails and is kept
                Assert.True(HandOn(Reading(Month, false, "1"), kept), "failed post not kept");
                Idle();

                using var target = new Target(port);
                Assert.True(HandOn(Reading(Month, false, "2"), () => { lock (target.Bodies) return target.Bodies.Any(b => b.EndsWith("&plc=" + plc("2"))); }), "post not received");
                Assert.True(target.Has(b => b.StartsWith("timestamp=") && b.EndsWith("&plc=" + plc("1"))), "kept post not replayed");
                Idle();
                Assert.False(kept());

                // a smart line module's reading (posted with status 0): its own group's rows pick its values
                string slm = "realdata_slm" + DateTime.Now.ToString("yyyy_MM");
                Db.Exec($"CREATE TABLE IF NOT EXISTS {slm} LIKE realdata_slm");
                var values = new ArrayList { Device, Axis, "2026/12/01", "10:00:00", "0", "7", "12", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
                var slmReading = new EventPublish.DataToProtocolStruct { SQLname = Db.Name, SQLTableName = slm, DatatoMySQL = values, DeviceName = Device, InverterName = Axis };
                Assert.True(HandOn(slmReading, () => { lock (target.Bodies) return target.Bodies.Any(b => b.EndsWith("&plc=" + plc("0"))); }));
            }
            finally
            {
                Db.Exec("UPDATE protocoloptions SET isactive='0'");
            }
        }

        [Fact]
        public void MqttPublishesTheReadingOnTheConfiguredTopic()
        {
            Prepare();
            int port = FreePort();
            var received = new List<(string Topic, string Payload)>();
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build();
            using var broker = new MqttServerFactory().CreateMqttServer(options);
            broker.InterceptingPublishAsync += e =>
            {
                lock (received) received.Add((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
                return System.Threading.Tasks.Task.CompletedTask;
            };
            broker.StartAsync().GetAwaiter().GetResult();
            DataInterface.DataToMQTT.mqttClient = null;
            try
            {
                Db.Exec("UPDATE protocoloptions SET isactive='1', parameter1='127.0.0.1', parameter2=@p, parameter3='edge', parameter4='secret', parameter5='edge/realdata' WHERE ID=2", ("@p", port.ToString()));

                var reading = Reading(Month, false, "3");
                string payload = Device + "," + Axis + "," + string.Join(",", reading.DatatoMySQL.ToArray());
                Assert.True(HandOn(reading, () => { lock (received) return received.Contains(("edge/realdata", payload)); }), "not published");
                Idle();
            }
            finally
            {
                Db.Exec("UPDATE protocoloptions SET isactive='0'");
                DataInterface.DataToMQTT.mqttClient?.Dispose();
                DataInterface.DataToMQTT.mqttClient = null;
                broker.StopAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>The program's settings (behind the licence check), no send running, the month table, no rows or queue of ours.</summary>
        private static void Prepare()
        {
            Edge.StartOnce();
            // ThreadMain sets MySQL.Logpath after LogPath (and its process scan): the send and replay log through it
            Assert.True(Edge.Until(() => MySQL.Logpath != null, 30000));
            Idle();
            Db.Exec($"CREATE TABLE IF NOT EXISTS {Month} LIKE realdata");
            Db.Exec($"DELETE FROM {Month} WHERE 设备名称=@d", ("@d", Device));
            Db.Exec("UPDATE protocoloptions SET isactive='0', cycle='0s'");
            EventPublish.offlinedata.Clear();
        }

        /// <summary>
        /// Hands the reading on until done: other tests' collectors may still hand on readings, and a reading that
        /// comes while their send runs is only stored.
        /// </summary>
        private static bool HandOn(EventPublish.DataToProtocolStruct reading, Func<bool> done)
        {
            return Edge.Until(() =>
            {
                if (done()) return true;
                if (!EventPublish.MQTTstart) EventPublish.DataToProtocols(reading);
                return false;
            }, 15000);
        }

        /// <summary>Waits until no send or replay is running.</summary>
        private static void Idle()
        {
            Assert.True(Edge.Until(() => !EventPublish.MQTTstart && !EventPublish.OfflineExist, 15000), "a send is still running");
        }

        /// <summary>A realdata reading as the collectors hand it on: device, axis, date, time, then 24 values.</summary>
        private static EventPublish.DataToProtocolStruct Reading(string table, bool update, string status)
        {
            var data = new ArrayList { Device, Axis, DateTime.Now.ToString("yyyy/MM/dd"), DateTime.Now.ToString("HH:mm:ss") };
            data.AddRange(Values(status));
            return new EventPublish.DataToProtocolStruct { SQLname = Db.Name, SQLTableName = table, DatatoMySQL = data, Update = update, DeviceName = Device, InverterName = Axis };
        }

        private static ArrayList Values(string status)
        {
            var values = new ArrayList { status };
            for (int i = 5; i <= 27; i++) values.Add(i.ToString());
            values[2] = "12";
            return values;
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The HTTP upload target: a loopback listener that keeps every posted body and answers 200.</summary>
        private sealed class Target : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly List<string> Bodies = new List<string>();
            public readonly string Url;

            public Target(int port)
            {
                Url = $"http://127.0.0.1:{port}/post/";
                listener.Prefixes.Add(Url);
                listener.Start();
                listener.BeginGetContext(OnRequest, null);
            }

            private void OnRequest(IAsyncResult ar)
            {
                HttpListenerContext ctx;
                try { ctx = listener.EndGetContext(ar); listener.BeginGetContext(OnRequest, null); }
                catch (Exception) { return; }
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();
                    lock (Bodies) Bodies.Add(body);
                }
                ctx.Response.StatusCode = 200;
                ctx.Response.Close();
            }

            public bool Has(Func<string, bool> body) => Edge.Until(() => { lock (Bodies) return Bodies.Any(body); }, 15000);

            public void Dispose() => listener.Close();
        }
    }
}
