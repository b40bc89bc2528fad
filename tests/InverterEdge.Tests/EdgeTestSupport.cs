using System;
using System.IO;
using System.Threading;
using InverterEdgeV32netcore;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InverterEdge.Tests
{
    /// <summary>The InverterEdge database (inverteredge_v4_0_1 on datamysql), for setting up and reading rows.</summary>
    public static class Db
    {
        public const string Name = "inverteredge_v4_0_1";

        public static int Exec(string sql, params (string, object)[] parameters)
        {
            using var conn = new MySqlConnection("server=datamysql;user=root;database=" + Name);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
            return cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params (string, object)[] parameters)
        {
            using var conn = new MySqlConnection("server=datamysql;user=root;database=" + Name);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>The program's own start (ThreadMain), run once per test process on a background thread.</summary>
    public static class Edge
    {
        private static readonly object Gate = new object();
        private static Thread main;

        /// <summary>Starts InverterEdgeV32.Program.ThreadMain(14, 46) as Main does; it stays in the licence check.</summary>
        public static Thread StartOnce()
        {
            lock (Gate)
            {
                if (main == null)
                {
                    main = new Thread(() => InverterEdgeV32.Program.ThreadMain(14, 46)) { IsBackground = true };
                    main.Start();
                    Until(() => MySQL.Logpath != null, 30000);
                }
                return main;
            }
        }

        /// <summary>Today's log file of the program (MethodLibrary.WriteLog names it by date).</summary>
        public static string LogFile => Path.Combine(InverterEdgeV32.Program.LogPath ?? "/mnt/InverterEdge/20_log", $"Data_{DateTime.Now:yyyyMMdd}.txt");

        public static long LogLength => File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

        /// <summary>Waits until text appears in the log after byte offset from.</summary>
        public static bool LogHas(long from, string text, int timeoutMs = 15000)
        {
            return Until(() =>
            {
                if (!File.Exists(LogFile)) return false;
                using var fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Seek(Math.Min(from, fs.Length), SeekOrigin.Begin);
                return new StreamReader(fs).ReadToEnd().Contains(text);
            }, timeoutMs);
        }

        /// <summary>Polls a condition until it holds or the time is up.</summary>
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                if (condition()) return true;
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
        }
    }
}
