/*
 * Checks the license and status endpoints of Configurator, AIInteractive and Login against
 * licensekey, inverterconfig and the current month's realdata table. The first test enters keys
 * through both updateLicense endpoints and fills the key's other columns by hand. It then runs a
 * background writer that adds a realdata row every 100 ms while status is read. The second test
 * checks the answers with no key and with only a stale row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Web.Tests
{
    public class StatusTests
    {
        private const string Db = "inverteredge_v4_0_1";
        /// <summary>
        /// The table is named from the month in which the class is first used.
        /// </summary>
        private static readonly string Month = "realdata" + DateTime.Now.ToString("yyyy_MM");

        private static void RealDataRow(DateTime at)
        {
            WebHost.Sql(Db, "CREATE TABLE IF NOT EXISTS " + Month + " LIKE realdata");
            WebHost.Sql(Db, "INSERT INTO " + Month + " (设备名称,变频器名称,日期,时间) VALUES ('L1','A1',@d,@t)",
                ("@d", at.ToString("yyyy/MM/dd")), ("@t", at.ToString("HH:mm:ss.fff")));
        }

        [Fact]
        public void StatusShowsWhat003WroteAndWhetherDataArrives()
        {
            // Emptying both tables makes the first update the only key row and leaves
            // inverterconfig empty, which matches configStatus 0 below.
            WebHost.Sql(Db, "TRUNCATE TABLE licensekey");
            WebHost.Sql(Db, "TRUNCATE TABLE inverterconfig");
            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["licenseKey"] = "KEY-TEXT-1", ["sysLan"] = "1" };
            Assert.Equal("The license code has been entered!", WebHost.Post(client, "/Configurator/updateLicense", form));
            var key = Rows.Read(Db, "SELECT * FROM licensekey");
            Assert.Equal(1, key.Rows.Count);
            Assert.Equal("KEY-TEXT-1", key.Rows[0][1].ToString());   // 003 reads the key at [1]
            // Column 2 holds 0 right after entry.
            Assert.Equal("0", key.Rows[0][2].ToString());
            form["licenseKey"] = "KEY-TEXT-2";
            // The AIInteractive endpoint writes to the same table, and row 0 then holds the new
            // text.
            Assert.Equal("The license code has been entered!", WebHost.Post(client, "/AIInteractive/updateLicense", form));
            Assert.Equal("KEY-TEXT-2", Rows.Read(Db, "SELECT * FROM licensekey").Rows[0][1].ToString());

            // 003's check refused the key: it wrote isvalidate 0 with its data
            WebHost.Sql(Db, "UPDATE licensekey SET lifedays='30', CUnumber='A', keytype='DT', versiontype='V4', softwarestate='trial', licensetype='year'");
            Assert.Equal("DT", WebHost.Get(client, "/Login/loadSystemType"));
            Assert.Equal("V4", WebHost.Get(client, "/Login/loadVersionType"));
            Assert.Equal("trial", WebHost.Get(client, "/Login/loadSoftwareState"));
            // The first field is 10 with CUnumber 'A' here, and 0 with 'x' in the other test.
            Assert.Equal("10;DT;year", WebHost.Get(client, "/Configurator/readLicenseNumber"));
            Assert.Equal("10;DT;year", WebHost.Get(client, "/AIInteractive/readLicenseNumber"));

            // collector writing rows now: data status 1
            using var stop = new CancellationTokenSource();
            // The writer runs until it is cancelled, and the 300 ms pause lets a few rows land
            // before status is read.
            var writer = Task.Run(() => { while (!stop.IsCancellationRequested) { RealDataRow(DateTime.Now); Thread.Sleep(100); } });
            Thread.Sleep(300);
            Assert.Equal("{\"configStatus\":\"0\",\"dataStatus\":\"1\",\"licenseDays\":\"0\",\"licenseStatus\":\"0\"}", WebHost.Get(client, "/Configurator/loadSystemStatus"));
            Assert.Equal("{\"configStatus\":\"0\",\"dataStatus\":\"1\",\"licenseDays\":\"0\",\"licenseStatus\":\"0\"}", WebHost.Get(client, "/AIInteractive/loadSystemStatus"));
            Assert.Equal("1", WebHost.Get(client, "/Login/CheckAppRunning"));
            // Cancelling and then waiting stops the writer, so no rows are added after this test
            // returns.
            stop.Cancel();
            writer.Wait();
        }

        [Fact]
        public void MissingLicenceAndStoppedCollectorShowAsZero()
        {
            WebHost.Sql(Db, "TRUNCATE TABLE licensekey");
            var client = WebHost.NewClient();
            // With no key, system type answers 0, while version and state answer "no Data".
            Assert.Equal("0", WebHost.Get(client, "/Login/loadSystemType"));
            Assert.Equal("no Data", WebHost.Get(client, "/Login/loadVersionType"));
            Assert.Equal("no Data", WebHost.Get(client, "/Login/loadSoftwareState"));
            // Without a key there are two fields; with a key there are three.
            Assert.Equal("0;0", WebHost.Get(client, "/Configurator/readLicenseNumber"));
            // a key without a CU count from 003
            WebHost.Sql(Db, "INSERT INTO licensekey (keystring,isvalidate,CUnumber,keytype,licensetype) VALUES ('k','0','x','DT','year')");
            Assert.Equal("0;DT;year", WebHost.Get(client, "/AIInteractive/readLicenseNumber"));

            // last row a minute old and no new rows: not running
            RealDataRow(DateTime.Now.AddMinutes(-1));
            Assert.Equal("0", WebHost.Get(client, "/Login/CheckAppRunning"));
            Assert.Contains("\"dataStatus\":\"0\"", WebHost.Get(client, "/Configurator/loadSystemStatus"));
        }
    }
}
