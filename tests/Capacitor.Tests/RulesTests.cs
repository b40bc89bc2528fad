/*
 * Checks two rules of the capacitor code against MySQL and simulated S7 drives: when
 * RC.RCStream.ReadData stores a new RC time, and how CalcuDisplay.DataCalcu.Calculete turns RC
 * records, run hours and temperatures into scores. Each test resets its drive's tables with
 * Db.Reset, seeds rows by SQL, runs the program method, then reads back counts or the newest score
 * row.
 */
using System;
using Sharp7;
using Xunit;

namespace Capacitor.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Counts every RC record of drive cu, so a record added by ReadData shows as this count
        /// rising by one.
        /// </summary>
        static int Records(int cu)
        {
            return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM rc_info_" + cu));
        }

        [Fact]
        public void NewRcTimeIsStoredWithinEightPercentBelowTheLastOrAfterSixtyDays()
        {
            Db.OpenLog();
            Db.Reset(2);
            // ReadData reads this curve, 600·(1−e^(−i/200)), and the test expects an RC time of
            // 196 from it.
            SimulatedDrive drive = Db.Drive("127.0.0.2", 200);
            drive.SetReal(4720, 1, 0, 1);
            S7Client client = new S7Client();
            Assert.Equal(0, client.ConnectTo("127.0.0.2", 0, 0));
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            try
            {
                // The curve gives 196: 11 % below 220 is dropped, 4 % below 205 is kept.
                Db.Sql("INSERT INTO rc_info_2 (rc_time1,date_info) VALUES (220,@d)", ("@d", today));
                // 220 × 0.92 = 202.4, and 196 is below that, so no second record is expected.
                RC.RCStream.ReadData(client, capacitor_alone_dll.Capacitor.connect_string_drvie, 2, 0, Math.Sqrt(2));
                Assert.Equal(1, Records(2));
                Db.Sql("UPDATE rc_info_2 SET rc_time1=205");
                // 205 × 0.92 = 188.6, and 196 is above that, so it becomes record 2.
                RC.RCStream.ReadData(client, capacitor_alone_dll.Capacitor.connect_string_drvie, 2, 0, Math.Sqrt(2));
                Assert.Equal(2, Records(2));
                Assert.Equal(196.0, Convert.ToDouble(Db.Scalar("SELECT rc_time1 FROM rc_info_2 WHERE record_num=2")));

                // After a last record 60 days old, the new time is stored even 11 % below it.
                Db.Sql("TRUNCATE TABLE rc_info_2");
                Db.Sql("INSERT INTO rc_info_2 (rc_time1,date_info) VALUES (220,@d)", ("@d", DateTime.Now.AddDays(-60).ToString("yyyy/MM/dd")));
                RC.RCStream.ReadData(client, capacitor_alone_dll.Capacitor.connect_string_drvie, 2, 0, Math.Sqrt(2));
                Assert.Equal(2, Records(2));
            }
            finally
            {
                // Runs in finally so a failed assertion does not leave the drive registered.
                SimulatedDrive.Remove("127.0.0.2");
            }
        }

        static string Score(int cu, int axis)
        {
            // Gives the newest score row as "rc;temp;ripple;sum", each rounded to two places, so
            // one string compare checks all four scores.
            return (string)Db.Scalar("SELECT CONCAT_WS(';',ROUND(rc_score,2),ROUND(temp_score,2),ROUND(ripple_score,2),ROUND(sum_score,2)) FROM score_info_cu" + cu + "_axis" + axis + " ORDER BY record_num DESC LIMIT 1");
        }

        [Fact]
        public void ScoresFallWithRcRunHoursAndHeatAndNeverRise()
        {
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            foreach (int cu in new[] { 3, 4 })
            {
                Db.Reset(cu);
                Db.Sql("INSERT INTO rc_info_" + cu + " (rc_time1,date_info) VALUES (100,'2026/01/01'),(@t,@d)", ("@t", cu == 3 ? 90 : 75), ("@d", today));
            }
            // Half of 87600 run hours; 85 °C on axes 0 and 1, 90 °C on axis 2; axis 1 starts from scores of 40.
            Db.Sql("UPDATE run_time_info SET run_time_cu3_axis0=43800, run_time_cu3_axis1=43800, run_time_cu3_axis2=43800, run_time_cu4_axis0=43800");
            Db.Sql("INSERT INTO run_data_cu3_axis0 (r370_max,date_info) VALUES (85,@d)", ("@d", today));
            Db.Sql("INSERT INTO run_data_cu3_axis1 (r370_max,date_info) VALUES (85,@d)", ("@d", today));
            Db.Sql("INSERT INTO run_data_cu3_axis2 (r370_max,date_info) VALUES (90,@d)", ("@d", today));
            // Record 2 of 40s shows that new scores do not climb back above earlier ones.
            Db.Sql("INSERT INTO score_info_cu3_axis1 VALUES (2,40,40,40,40,'2026/01/01')");
            // Calculete takes addresses indexed by drive number, so only slots 3 and 4 are filled.
            string[] ip = new string[10];
            ip[3] = "127.0.0.3";
            ip[4] = "127.0.0.4";

            // Expected temperature 78.72 is 50 + 50 × 2^−0.8 ≈ 50 + 28.72.
            CalcuDisplay.DataCalcu.Calculete(ip);

            // RC 90 of 100 gives 90 %; ripple 1 - 43800 / 87600; 85 °C keeps 2^-0.8 of the hour share.
            Assert.Equal("90.00;78.72;50.00;84.87", Score(3, 0));
            // The sums fit weights 0.8, 0.1 and 0.1: 0.8×90 + 0.1×78.72 + 0.1×50 = 84.87, and here
            // 0.8×40 + 0.1×31.49 + 0.1×40 = 39.15, where 31.49 is 40 × 0.7872.
            Assert.Equal("40.00;31.49;40.00;39.15", Score(3, 1));
            // Above 88 °C the whole hour share of the temperature score is lost.
            Assert.Equal("90.00;50.00;50.00;82.00", Score(3, 2));
            // RC at 75 % of the first record, below the 80 % threshold: no RC score.
            Assert.Equal("0.00;100.00;50.00;15.00", Score(4, 0));
        }
    }
}
