/*
 * Runs the capacitor program's Main_entry on a background thread against a simulated drive and the
 * capacitor database. The test checks the RC time taken from the trace curve, its copy to the bus
 * partner's table, the value written back to the drive, and the scores.
 */
using System;
using System.IO;
using System.Threading;
using Sharp7;
using Xunit;

namespace Capacitor.Tests
{
    public class MainEntryTests
    {
        [Fact]
        public void MainEntryStoresRcFromTheCurveCopiesItOnTheBusAndScores()
        {
            // Both units are reset because the RC value is expected to appear in rc_info_1 as
            // well.
            Db.Reset(0);
            Db.Reset(1);
            // Assets 1 and 2 share bus '1', which the test expects to send cu0's RC value to cu1.
            Db.Sql("UPDATE asset SET bus_number=CASE number WHEN 1 THEN '1' WHEN 2 THEN '1' ELSE '0' END");
            Db.Sql("UPDATE ip_address SET ip_control='0', ip_cu0='127.0.0.1', ip_cu1='', ip_cu2='', ip_cu3='' WHERE ip_addresscol='1'");
            // With tau 200, sample 200 is 600 × (1 − e⁻¹) ≈ 379.3 V.
            SimulatedDrive drive = Db.Drive("127.0.0.1", 200);
            // Both values sit on drive object 2, index 0.
            drive.SetDWord(650, 2, 0, 8760);
            drive.SetReal(37, 2, 0, 80);

            capacitor_alone_dll.Capacitor.LogPath = Path.Combine(Path.GetTempPath(), "capacitor-tests");
            capacitor_alone_dll.Capacitor.cycle = 100;
            new Thread(() => new capacitor_alone_dll.Capacitor().Main_entry()) { IsBackground = true }.Start();
            try
            {
                // The 63.2 % mark of the curve lies about one time constant (200 samples of 1 ms) after its start.
                double rc = Convert.ToDouble(Db.WaitFor("SELECT rc_time1 FROM rc_info_0 WHERE record_num=(SELECT MIN(record_num) FROM rc_info_0)"));
                // The range allows about ±5 % around the expected 200.
                Assert.InRange(rc, 190, 210);
                Assert.Equal(rc, Convert.ToDouble(Db.WaitFor("SELECT rc_time1 FROM rc_info_1 LIMIT 1")));
                // An unwritten slot reads 0, so 1 here shows the program wrote parameter 4700 on
                // object 1.
                Assert.Equal(1u, drive.GetDWord(4700, 1, 0));

                // 8760 run hours of 87600 with ripple factor 1 take a tenth of the ripple score; 80 °C takes nothing.
                Db.WaitFor("SELECT record_num FROM score_info_cu0_axis0 WHERE record_num=2");
                // The values are rounded to two decimals and joined with ';' after today's date.
                Assert.Equal("100.00;100.00;90.00;99.00;" + DateTime.Now.ToString("yyyy/MM/dd"), Db.Scalar("SELECT CONCAT_WS(';',ROUND(rc_score,2),ROUND(temp_score,2),ROUND(ripple_score,2),ROUND(sum_score,2),date_info) FROM score_info_cu0_axis0 WHERE record_num=2"));
                Assert.Equal(8760.0, Convert.ToDouble(Db.Scalar("SELECT run_time_cu0_axis0 FROM run_time_info")));
            }
            finally
            {
                // Leaves the thread without drives.
                Db.Sql("UPDATE asset SET bus_number='0'");
                Db.Sql("UPDATE ip_address SET ip_control='1', ip_cu0='' WHERE ip_addresscol='1'");
                // The test never sets ip_control back to '0' itself, so this wait ends only once
                // the running program does.
                Db.WaitFor("SELECT 1 FROM ip_address WHERE ip_control='0'");
                // After removal the client's drive property returns null and Connected turns
                // false.
                SimulatedDrive.Remove("127.0.0.1");
            }
        }
    }
}
