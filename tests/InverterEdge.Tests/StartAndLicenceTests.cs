/*
 * Tests that the started program reaches its licence check and stays there. A key that won't
 * decrypt, or no key row at all, is refused in the log while the main thread keeps running. The
 * licence tests share one started program (Edge.StartOnce) and the licensekey table, so they clear
 * the table before writing to it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InverterEdge.Tests
{
    /// <summary>The start runs up to the licence check and stays there; no key is made (see README).</summary>
    public class StartAndLicenceTests
    {
        /// <summary>
        /// Log text that marks a refused licence; the tests search the log for it.
        /// </summary>
        private const string Refused = "读取授权有误";

        [Fact]
        public void StartReachesLicenceCheckRefusesKeyAndKeepsTrying()
        {
            // Take the log length before the key is inserted, so LogHas only sees lines written
            // after it and not earlier refusals.
            long from = Edge.LogLength;
            Db.Exec("DELETE FROM licensekey");
            Db.Exec("INSERT INTO licensekey (keystring) VALUES (@k)", ("@k", "any text"));

            var main = Edge.StartOnce();

            Assert.True(Edge.LogHas(from, Refused), "no licence refusal in " + Edge.LogFile);
            Assert.True(main.IsAlive);
            // A refused key must not be marked as validated.
            Assert.NotEqual("1", Db.Scalar("SELECT isvalidate FROM licensekey")?.ToString());
            Db.Exec("DELETE FROM licensekey");
        }

        [Fact]
        public void StartEndsNoOtherProgramWithInverterEdgeInItsName()
        {
            // the web back end runs beside the collector under its own name
            using Process web = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "InverterEdgeV4Core"), "--urls http://127.0.0.1:5071") { RedirectStandardOutput = true, UseShellExecute = false });
            using Process edge = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "InverterEdgeNetCore")) { RedirectStandardOutput = true, UseShellExecute = false });
            try
            {
                // WaitForExit returning false means the back end is still running after 5 s.
                Assert.False(web.WaitForExit(5000));
                Assert.False(edge.HasExited);
            }
            finally
            {
                // Kill both in finally so neither outlives a failed assertion.
                edge.Kill();
                web.Kill();
            }
        }

        [Fact]
        public void LicenceCheckRefusesWithoutKeyRowAndWithUndecryptableKey()
        {
            var main = Edge.StartOnce();

            // well-formed base64 of two DES blocks: the blanked key bytes can't decrypt it
            Db.Exec("DELETE FROM licensekey");
            long from = Edge.LogLength;
            Db.Exec("INSERT INTO licensekey (keystring) VALUES (@k)", ("@k", "AAAAAAAAAAAAAAAAAAAAAA=="));
            Assert.True(Edge.LogHas(from, Refused));

            from = Edge.LogLength;
            Db.Exec("DELETE FROM licensekey");
            // With the row gone, a different no-licence message is logged instead of the refusal.
            Assert.True(Edge.LogHas(from, "无授权"));
            Assert.True(main.IsAlive);
        }
    }
}
