using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using MySql.Data.MySqlClient;
using Sharp7;

namespace capacitor_alone_dll
{
    /// <summary>
    /// DC-link capacitor monitoring of up to ten drives (cu 0 to 9), started by InverterEdge's
    /// AuxThreadCapacitor: arms the charge-curve trace on each drive, stores the RC records and once
    /// a day writes run hours and peak temperature, then scores them with DataCalcu.
    /// </summary>
    public class Capacitor
    {
        static string host = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "localhost" : "datamysql";
        public static string connect_string_drvie = "server=" + host + ";user id=root;password=<password>;database=capacitor; pooling=true;";
        public static string LogPath = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? AppDomain.CurrentDomain.BaseDirectory + "20_log" : "/mnt/InverterEdge/20_log";
        public static StreamWriter sw;
        /// <summary>
        /// Pause between two rounds over the drives, in ms.
        /// </summary>
        public static int cycle = 1000;

        /// <summary>
        /// IP (ip_address.ip_cu0 to ip_cu9) and DC bus (asset.bus_number, 0 = no shared bus) of each drive.
        /// </summary>
        public static class Ip_drive
        {
            public static string[] ip = new string[10];
            public static int[] bus_number = new int[10];
        }

        /// <summary>
        /// Runs for ever. Axis a of a drive is its drive object a + 2 (object 1 is the control unit,
        /// which holds the trace); the trace records axis 0. An error on one drive is logged and the
        /// others go on.
        /// </summary>
        public void Main_entry()
        {
            Directory.CreateDirectory(LogPath);
            sw = new StreamWriter(Path.Combine(LogPath, "capacitor.txt"), true);
            S7Client[] client = new S7Client[10];
            bool[] armed = new bool[10];
            string day = "";
            Load_ip();
            while (true)
            {
                try
                {
                    // The web sets ip_control to 1 after it changes the drives.
                    if (Read_string("SELECT ip_control FROM ip_address WHERE ip_addresscol='1'") == "1")
                    {
                        Load_ip();
                        Execute("UPDATE ip_address SET ip_control='0' WHERE ip_addresscol='1'");
                        for (int d = 0; d < 10; d++)
                        {
                            client[d]?.Disconnect();
                            client[d] = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("ip_address:" + ex.Message);
                }
                for (int d = 0; d < 10; d++)
                {
                    if (string.IsNullOrEmpty(Ip_drive.ip[d]))
                    {
                        continue;
                    }
                    try
                    {
                        if (client[d] == null || !client[d].Connected)
                        {
                            client[d] = new S7Client();
                            armed[d] = false;
                            int result = client[d].ConnectTo(Ip_drive.ip[d], 0, 0);
                            if (result != 0)
                            {
                                Log("_驱动系统" + d.ToString() + "_" + Ip_drive.ip[d] + ":" + client[d].ErrorText(result));
                                client[d] = null;
                                continue;
                            }
                        }
                        if (!armed[d])
                        {
                            armed[d] = RC.RCStream.ActiveTrace(client[d], 2);
                        }
                        else
                        {
                            // A stored curve re-arms the trace for the next charge.
                            string sql_last = "SELECT IFNULL(MAX(record_num),0) FROM rc_info_" + d.ToString();
                            string last = Read_string(sql_last);
                            RC.RCStream.ReadData(client[d], connect_string_drvie, d, 0, Math.Sqrt(2));
                            armed[d] = Read_string(sql_last) == last;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("_驱动系统" + d.ToString() + ":" + ex.Message);
                    }
                }
                if (day != DateTime.Now.ToString("yyyy/MM/dd"))
                {
                    day = DateTime.Now.ToString("yyyy/MM/dd");
                    for (int d = 0; d < 10; d++)
                    {
                        if (client[d] != null && client[d].Connected)
                        {
                            try
                            {
                                Write_run_data(client[d], d, day);
                            }
                            catch (Exception ex)
                            {
                                Log("_驱动系统" + d.ToString() + "_run_data:" + ex.Message);
                            }
                        }
                    }
                    try
                    {
                        CalcuDisplay.DataCalcu.Calculete(Ip_drive.ip);
                    }
                    catch (Exception ex)
                    {
                        Log("_Calculete:" + ex.Message);
                    }
                }
                Thread.Sleep(cycle);
            }
        }

        /// <summary>
        /// Per axis: run hours p0650[0] (u32) into run_time_info and the power unit peak temperature
        /// r0037[0] (float) as r370_max into run_data; an axis the drive does not have is left out.
        /// </summary>
        static void Write_run_data(S7Client client, int cu, string day)
        {
            S7MultiVar multivar = new S7MultiVar(client);
            for (int axis = 0; axis < 6; axis++)
            {
                byte[] hours = new byte[4];
                byte[] temperature = new byte[4];
                multivar.Add(132, 2, 650, (axis + 2) * 1024, 4, ref hours);
                multivar.Add(132, 2, 37, (axis + 2) * 1024, 4, ref temperature);
                multivar.Read();
                if (multivar.Results[0] != 0 || multivar.Results[1] != 0)
                {
                    continue;
                }
                string name = "cu" + cu.ToString() + "_axis" + axis.ToString();
                Execute("UPDATE run_time_info SET run_time_" + name + "=@v WHERE record_num=1", (uint)(hours[0] << 24 | hours[1] << 16 | hours[2] << 8 | hours[3]), day);
                Execute("INSERT INTO run_data_" + name + " (r370_max,date_info) VALUES (@v,@date_info)", S7Drv.GetRealAt(temperature, 0), day);
            }
        }

        /// <summary>
        /// Drive IPs from ip_address row 1, bus numbers from asset (number 1 to 10 is drive 0 to 9).
        /// </summary>
        static void Load_ip()
        {
            using (MySqlConnection sql_conn = new MySqlConnection(connect_string_drvie))
            {
                sql_conn.Open();
                MySqlDataReader reader = new MySqlCommand("SELECT ip_cu0,ip_cu1,ip_cu2,ip_cu3,ip_cu4,ip_cu5,ip_cu6,ip_cu7,ip_cu8,ip_cu9 FROM ip_address WHERE ip_addresscol='1'", sql_conn).ExecuteReader();
                while (reader.Read())
                {
                    for (int d = 0; d < 10; d++)
                    {
                        Ip_drive.ip[d] = reader.IsDBNull(d) ? "" : reader.GetString(d).Trim();
                    }
                }
                reader.Close();
                reader = new MySqlCommand("SELECT number, bus_number FROM asset", sql_conn).ExecuteReader();
                while (reader.Read())
                {
                    int d = reader.GetInt32(0) - 1;
                    if (d >= 0 && d < 10)
                    {
                        int.TryParse(reader.IsDBNull(1) ? "" : reader.GetString(1), out Ip_drive.bus_number[d]);
                    }
                }
                reader.Close();
            }
            Log("_ip:" + string.Join(",", Ip_drive.ip) + "_bus:" + string.Join(",", Ip_drive.bus_number));
        }

        static string Read_string(string sql)
        {
            using (MySqlConnection sql_conn = new MySqlConnection(connect_string_drvie))
            {
                sql_conn.Open();
                object result = new MySqlCommand(sql, sql_conn).ExecuteScalar();
                return result == null ? "" : result.ToString();
            }
        }

        static void Execute(string sql, object value = null, string date_info = null)
        {
            using (MySqlConnection sql_conn = new MySqlConnection(connect_string_drvie))
            {
                MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
                sql_mycmd.Parameters.AddWithValue("@v", value);
                sql_mycmd.Parameters.AddWithValue("@date_info", date_info);
                sql_conn.Open();
                sql_mycmd.ExecuteNonQuery();
            }
        }

        static void Log(string text)
        {
            sw.WriteLine((System.DateTime.Now).ToString("MM/dd/yyyy HH:mm:ss.fff") + text + "\r\n");
            sw.Flush();
        }
    }
}
