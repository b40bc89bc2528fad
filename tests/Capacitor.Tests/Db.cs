using System;
using System.IO;
using System.Threading;
using MySql.Data.MySqlClient;
using Sharp7;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Capacitor.Tests
{
    /// <summary>The capacitor database and a simulated drive with a charging curve.</summary>
    public static class Db
    {
        public static object Scalar(string sql, params (string, object)[] args)
        {
            using var conn = new MySqlConnection(capacitor_alone_dll.Capacitor.connect_string_drvie);
            conn.Open();
            var cmd = new MySqlCommand(sql, conn);
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
            return cmd.ExecuteScalar();
        }

        public static void Sql(string sql, params (string, object)[] args)
        {
            Scalar(sql, args);
        }

        /// <summary>Empties the records of drive cu and puts its score rows back to the first row of 100s.</summary>
        public static void Reset(int cu)
        {
            Sql("TRUNCATE TABLE rc_info_" + cu);
            for (int a = 0; a < 6; a++)
            {
                Sql("TRUNCATE TABLE run_data_cu" + cu + "_axis" + a);
                Sql("DELETE FROM score_info_cu" + cu + "_axis" + a + " WHERE record_num>1");
                Sql("ALTER TABLE score_info_cu" + cu + "_axis" + a + " AUTO_INCREMENT=2");
                Sql("UPDATE score_info_cu" + cu + "_axis" + a + " SET rc_score=100,temp_score=100,ripple_score=100,sum_score=100,date_info='' WHERE record_num=1");
                Sql("UPDATE run_time_info SET run_time_cu" + cu + "_axis" + a + "=0");
            }
        }

        /// <summary>Polls until sql gives a value, at most 30 s.</summary>
        public static object WaitFor(string sql)
        {
            for (int i = 0; i < 300; i++)
            {
                object v = Scalar(sql);
                if (v != null && v != DBNull.Value) return v;
                Thread.Sleep(100);
            }
            throw new TimeoutException(sql);
        }

        public static void OpenLog()
        {
            if (capacitor_alone_dll.Capacitor.sw == null)
            {
                capacitor_alone_dll.Capacitor.sw = StreamWriter.Null;
            }
        }

        /// <summary>A drive at ip whose trace buffer (p4740, object 1) holds a charge to 600 V with
        /// time constant tau samples, and a 250 µs value in r7901[5].</summary>
        public static SimulatedDrive Drive(string ip, double tau)
        {
            SimulatedDrive drive = SimulatedDrive.Add(ip);
            for (int i = 0; i < 4000; i++)
            {
                drive.SetReal(4740, 1, i, (float)(600 * (1 - Math.Exp(-i / tau))));
            }
            drive.SetReal(7901, 1, 5, 250);
            return drive;
        }
    }
}
