using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using InverterEdgeV32netcore;
using UssStandIn;
using Xunit;

namespace InverterEdge.Tests
{
    /// <summary>003's own USS client PNUSS against the USS drive stand-in on a loopback port.</summary>
    public class UssClientTests
    {
        [Fact]
        public void ReadsSerialNumberOverTcp()
        {
            using var drive = new UssDrive();
            string sn = "ST1234567890ABCDEF";
            // All 20 indices of p7758 hold one character code each, with 0 after the 18 characters
            // of the serial number.
            for (int i = 0; i < 20; i++) drive.SetWord(7758, i, i < sn.Length ? sn[i] : 0);
            var uss = new PNUSS("G120", "127.0.0.1", drive.Port.ToString());

            string[] codes = uss.SerialNo("G120");

            Assert.Equal(20, codes.Length);
            // The client returns each index as a decimal character code, so only the first 18 are
            // turned back into the string; the last two are the zero padding.
            Assert.Equal(sn, new string(codes.Take(18).Select(c => (char)int.Parse(c)).ToArray()));
            uss.DisconnectDevice();
            // A second disconnect on a client that is already closed must not throw.
            uss.DisconnectDevice();
        }

        [Fact]
        public void ReadsRealTimeDataInTheOrderUssReadsIt()
        {
            using var drive = new UssDrive();
            drive.SetWord(2, 0, -3);
            drive.SetWord(2131, 0, 7860);
            drive.SetWord(2132, 0, 0);
            // These are read back unsigned: 0x047F gives "1151" and 0xEF37 gives "61239".
            drive.SetWord(898, 0, 0x047F);
            drive.SetWord(899, 0, 0xEF37);
            float[] floats = { 540.5f, 1450f, 1448.25f, 12.5f, 11f, 4.75f };
            int[] floatParams = { 70, 62, 63, 68, 31, 33 };
            for (int i = 0; i < floatParams.Length; i++) drive.SetFloat(floatParams[i], 0, floats[i]);
            // Index 3 of p37 is the twelfth value, and index 0 (65.25) appears twice, as the
            // fourteenth and nineteenth values.
            drive.SetFloat(37, 3, 61.2f);
            drive.SetFloat(35, 0, 7.5f);
            drive.SetFloat(37, 0, 65.25f);
            drive.SetFloat(32, 0, 3.5f);
            drive.SetFloat(76, 0, 400f);
            drive.SetFloat(78, 0, 398.75f);
            // 3000000000 is above int.MaxValue, so "3000000000" shows that double words are read
            // unsigned.
            drive.SetDoubleWord(251, 0, 3000000000u);
            drive.SetFloat(207, 0, 15f);
            drive.SetFloat(305, 0, 13.2f);
            drive.SetFloat(1801, 0, 4f);
            drive.SetFloat(39, 1, 1234.5f);
            drive.SetFloat(39, 2, 0.25f);
            var uss = new PNUSS("G120", "127.0.0.1", drive.Port.ToString());

            string[] data = uss.RealTimeData("G120");

            // Floats come back with two decimals, words and double words as plain integers.
            Assert.Equal(new[] { "-3", "7860", "0", "1151", "61239", "540.50", "1450.00", "1448.25", "12.50", "11.00", "4.75", "61.20", "7.50", "65.25", "3.50", "400.00", "398.75", "3000000000", "65.25", "15.00", "13.20", "4.00", "1234.50", "0.25" }, data);
        }

        [Fact]
        public void ReadsFaultHistoryRecordsAndAlarmColumns()
        {
            using var drive = new UssDrive();
            int[] recordParams = { 945, 949, 948, 2130, 2109, 2136, 3120, 3122 };
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 8; c++)
                {
                    // Record r, column c holds 100×(r+1)+c, so record 0 gives 100–107 and record 1
                    // gives 200–207. Columns 0, 3 and 5 are words and the rest are double words.
                    int value = 100 * (r + 1) + c;
                    if (c == 0 || c == 3 || c == 5) drive.SetWord(recordParams[c], r, value);
                    else drive.SetDoubleWord(recordParams[c], r, (uint)value);
                }
            int[] alarmParams = { 2122, 2124, 2123, 2145, 2125, 2146, 3121, 3123 };
            for (int c = 0; c < 8; c++)
                for (int j = 0; j < 3; j++)
                {
                    if (c == 0 || c == 3 || c == 5) drive.SetWord(alarmParams[c], j, 10 * c + j);
                    else drive.SetDoubleWord(alarmParams[c], j, (uint)(10 * c + j));
                }
            var uss = new PNUSS("G120", "127.0.0.1", drive.Port.ToString());

            // 16 values are two history records of 8 columns each, record by record.
            string[] faults = uss.FaultToRecord(16, "G120");
            string[] alarms = uss.LastAlarm(3, "G120");

            Assert.Equal(new[] { "100", "101", "102", "103", "104", "105", "106", "107", "200", "201", "202", "203", "204", "205", "206", "207" }, faults);
            Assert.Equal(24, alarms.Length);
            Assert.Equal("1", alarms[1]);
            // Alarm values are grouped by column with 3 indices each, so index 3×c+j holds 10×c+j:
            // column 2, index 1 gives "21".
            Assert.Equal("21", alarms[3 * 2 + 1]);
            Assert.Equal("72", alarms[3 * 7 + 2]);
        }

        [Fact]
        public void DriveThatDoesNotAnswerFailsInTimeAndAMissingParameterIsAnError()
        {
            using var drive = new UssDrive();
            var uss = new PNUSS("G120", "127.0.0.1", drive.Port.ToString());
            Assert.Throws<InvalidOperationException>(() => uss.CUTime("G120"));

            drive.Answers = false;
            drive.SetDoubleWord(2114, 0, 5);
            var watch = Stopwatch.StartNew();
            Assert.ThrowsAny<Exception>(() => uss.CUTime("G120"));
            Assert.True(watch.ElapsedMilliseconds < 5000);

            drive.Dispose();
            Assert.NotEqual("0", uss.ConnectToDevice("127.0.0.1", drive.Port.ToString()));
        }

        [Fact]
        public void WorkersSharingOneGatewayGetTheirOwnReplies()
        {
            using var drive = new UssDrive();
            for (int i = 0; i < 20; i++) drive.SetWord(7758, i, 'A' + i);
            drive.SetDoubleWord(2114, 0, 43200000u);
            drive.SetDoubleWord(2114, 1, 812u);
            var uss = new PNUSS("G120", "127.0.0.1", drive.Port.ToString());
            string[] sn = Enumerable.Range(0, 20).Select(i => ('A' + i).ToString()).ToArray();

            // worker threads as USS.USSThread starts them, all reading through one client
            bool[] results = new bool[8];
            Thread[] workers = Enumerable.Range(0, 8).Select(w => new Thread(() =>
            {
                // Even workers read the serial number and odd workers read the CU time, 20 times
                // each. A reply meant for another thread would fail the comparison or throw, and
                // either way the worker's result is false.
                try { results[w] = Enumerable.Range(0, 20).All(_ => w % 2 == 0 ? uss.SerialNo("G120").SequenceEqual(sn) : uss.CUTime("G120").SequenceEqual(new[] { "43200000", "812" })); }
                catch (Exception) { results[w] = false; }
            })).ToArray();
            foreach (Thread t in workers) t.Start();
            foreach (Thread t in workers) t.Join();

            Assert.All(results, Assert.True);
        }
    }
}
