/*
 * Starts the web back end once per test run by calling its Program.Main on a background thread at
 * a free loopback port, then polls until it answers. Tests build clients against BaseUrl, call Get
 * or Post, which block on the response body, and use Sql to set up database rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Web.Tests
{
    /// <summary>The web back end started once by its own Program.Main on a free loopback port.</summary>
    public static class WebHost
    {
        private static readonly object Gate = new object();
        private static string baseUrl;

        public static string BaseUrl
        {
            get
            {
                // The lock makes concurrent first reads start only one server and all see the same
                // URL.
                lock (Gate)
                {
                    if (baseUrl == null)
                    {
                        // Port 0 makes the OS pick a free port, which is read and then released
                        // for the server to bind.
                        var probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                        string url = "http://127.0.0.1:" + port;
                        // A background thread does not keep the test process alive after the tests
                        // finish.
                        new Thread(() => InverterEdgeV4Core.Program.Main(new[] { "--urls", url, "--applicationName", "InverterEdgeV4Core" })) { IsBackground = true }.Start();
                        using var client = new HttpClient();
                        // Up to 100 tries 200 ms apart, about 20 seconds of waiting; any HTTP
                        // response, even an error status, ends the loop.
                        for (int i = 0; i < 100; i++)
                        {
                            try { client.GetAsync(url + "/Login/HeartBeat").Wait(); break; }
                            catch (AggregateException) { Thread.Sleep(200); }
                        }
                        baseUrl = url;
                    }
                    return baseUrl;
                }
            }
        }

        /// <summary>A client that keeps its own session cookie.</summary>
        public static HttpClient NewClient()
        {
            // A separate CookieContainer per client keeps each test's login session apart.
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
        }

        public static string Post(HttpClient client, string path, Dictionary<string, string> form)
        {
            return client.PostAsync(path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        public static string Get(HttpClient client, string path)
        {
            return client.GetAsync(path).Result.Content.ReadAsStringAsync().Result;
        }

        public static void Sql(string database, string sql, params (string, object)[] args)
        {
            using var conn = new MySqlConnection("server=datamysql;user id=root;password=<password>;database=" + database);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            // Each tuple binds a named parameter, e.g. ("@id", 5) for @id in the SQL.
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
            cmd.ExecuteNonQuery();
        }
    }
}
