using System;
using MySql.Data.MySqlClient;

namespace RecordData
{
    /// <summary>
    /// Stores the RC records of RCStream.
    /// </summary>
    class WriteAndRead
    {
        /// <summary>
        /// Inserts one RC record into table (rc_info_N), dated today as yyyy/MM/dd; rc_time is the
        /// time to the 63.2 % mark that DataCalcu scores (rc_time1), rc_time2 the time to 86.3 %.
        /// </summary>
        static public void WriteRC(string connect, string table, double line_voltage, double voltage_632, double voltage_863, double rc_time, double rc_time2)
        {
            string sql = "INSERT INTO " + table + " (line_voltage,voltage_632,voltage_863,rc_time1,rc_time2,date_info) VALUES (@u,@u632,@u863,@t1,@t2,@date_info);";
            using (MySqlConnection sql_conn = new MySqlConnection(connect))
            {
                MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
                sql_mycmd.Parameters.AddWithValue("@u", line_voltage);
                sql_mycmd.Parameters.AddWithValue("@u632", voltage_632);
                sql_mycmd.Parameters.AddWithValue("@u863", voltage_863);
                sql_mycmd.Parameters.AddWithValue("@t1", rc_time);
                sql_mycmd.Parameters.AddWithValue("@t2", rc_time2);
                sql_mycmd.Parameters.AddWithValue("@date_info", DateTime.Now.ToString("yyyy/MM/dd"));
                sql_conn.Open();
                sql_mycmd.ExecuteNonQuery();
            }
        }
    }
}
