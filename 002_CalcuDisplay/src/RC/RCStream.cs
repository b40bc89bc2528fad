/*
 * Measures a drive's capacitor charging curve over a Sharp7 S7 connection and stores the derived
 * times in MySQL. ActiveTrace prepares the drive: it resets the status and alarm words, writes the
 * scaled bus voltage, sampling settings and a time factor, then sets the status word to 1 to start
 * recording. ReadData reads parameter 4720 as k, pulls up to 4000 samples and finds the plateau
 * and the crossings at 0.632 and 0.863 of a reference level. When the new time passes an
 * acceptance check, it writes a record for this drive and for each later drive on the same bus.
 * Both use the log writer and drive table of capacitor_alone_dll.Capacitor.
 */
using System;
using System.Text;
using System.Data.SqlTypes;
using System.Data;
using Sharp7;
using System.Data.Common;
using System.ComponentModel.Design.Serialization;
using MySql.Data.MySqlClient;

namespace RC
{
    class RCStream
    {
        static public bool ActiveTrace(S7Client ActiveClient, int Axis_num)           //轴监控，检测到ABCD相电压且使能信号后，将退磁时间更新，上升时间标志字置0开始上升时间监控
        {
            // Each write goes to start 1024 of the numbered block; only the result of the final
            // write decides the return value.
            bool return_result = false;
            //上电检测到ABCD相电压且使能信号已生成

            //使能信号生成后置上升、平顶、下降状态标志为
            byte[] StandFlag = new byte[4];
            // Status word 4700 is set to 0 before anything else and to 1 only after all settings,
            // so recording starts with the full setup in place.
            S7.SetIntAt(StandFlag, 0, 0);
            ActiveClient.DBWrite(4700, 1024, 2, StandFlag);
            //清空上升、平顶、下降报警变量
            for (int stand = 0; stand < 8; stand++)
            {
                byte[] b_vector = new byte[16];
                // Only the first 4 bytes of each 16-byte buffer are written, so the loop clears
                // 4730 to 4737 one word each.
                S7.SetUDIntAt(b_vector, 0, 0);
                ActiveClient.DBWrite(4730 + stand, 1024, 4, b_vector);
            }

            //读取启动时的母线电压
            byte[] Ud_vector = new byte[4];
            ActiveClient.ReadDrvArea(1, 7901, 5, 1, 8, Ud_vector);
            float Ud = S7Drv.GetRealAt(Ud_vector, 0);//原采用除以1000得到KV,后续算法中没有将单位除以1000，使得母线电压异常升高，导致晶闸管变量检测异常
            Ud = Ud/1000;
            // Formatting then parsing rounds to three decimals, e.g. 1.23456 becomes 1.235; both
            // steps use the current culture, so the round trip matches.
            Ud = float.Parse(string.Format("{0:f3}", Ud));
            //字符串截取 较低精度 
            byte[] Ud_vector_real = new byte[16];
            S7.SetRealAt(Ud_vector_real, 0, Ud);
            ActiveClient.DBWrite(4723, 1024, 4, Ud_vector_real);

            //写入等待最小时间(2*2ms)
            byte[] Min_time = new byte[4];
            S7.SetIntAt(Min_time, 0, 2);
            ActiveClient.DBWrite(4710, 1024, 2, Min_time);

            byte[] ReadFlag_vector = new byte[16];
            // The flag depends on the axis: Axis_num 2 gives 4587520 + 2048 = 4589568.
            UInt32 ReadFlag = Convert.ToUInt32(4587520 + 1024 * Axis_num);
            S7.SetUDIntAt(ReadFlag_vector, 0, ReadFlag);
            ActiveClient.DBWrite(4711, 1024, 4, ReadFlag_vector);

            //写入ts VL-30 us
            byte[] Ts_vector = new byte[16];
            S7.SetRealAt(Ts_vector, 0, 30);
            ActiveClient.DBWrite(4712, 1024, 4, Ts_vector);

            //时间系数
            //设定修正系数值，除数斜率     //计算时间上限减小到1s
            byte[] Time_beishu = new byte[16];         //SetRealAt函数的系数需要float类型数字，否则会出现浮点型隐式转换问题
            // The factor written to 4720 is 1 for Ud up to 1 and Ud itself above that; ReadData
            // analyses samples only when the k it reads is at most 1.
            if (Ud <= 1)
            {
                S7.SetRealAt(Time_beishu, 0, 1);     //写成2会导致计算的开关时间计算比示波器更长一倍 改成1     //5s修改为1      //20211203记录修改
                ActiveClient.DBWrite(4720, 1024, 4, Time_beishu);
            }
            else if (Ud > 1)
            {
                S7.SetRealAt(Time_beishu, 0, Ud);
                ActiveClient.DBWrite(4720, 1024, 4, Time_beishu);
            }


            //计算时间上限
            byte[] Upper_limit = new byte[16];
            S7.SetRealAt(Upper_limit, 0, 4000);
            ActiveClient.DBWrite(4721, 1024, 4, Upper_limit);

            //退磁电位书写
            byte[] diglocation = new byte[16];
            S7.SetRealAt(diglocation, 0, -50);
            ActiveClient.DBWrite(4722, 1024, 4, diglocation);

            // 4730 was cleared by the loop above and now receives the same read flag as 4711.
            ActiveClient.DBWrite(4730, 1024, 4, ReadFlag_vector);

            //退磁过程记录开始
            S7.SetIntAt(StandFlag, 0, 1);
            // DBWrite returns 0 on success, so true means only that this last write went through.
            int i = ActiveClient.DBWrite(4700, 1024, 2, StandFlag);
            if (i != 0)
            {
                return_result = false;
            }
            else
            {
                return_result = true;
            }

            return return_result;
        }         
        /// <summary>
        /// Returns true in every case; data is stored only when k is at most 1, a plateau is found
        /// and the 0.632 crossing lies after the start point.
        /// </summary>
        static public bool ReadData(S7Client ActiveClient, string connect_string, int drive_id, double k_calculte, double line_calculte)
        {

            double k = Read_S7_float(ActiveClient, 1, 4720);
            capacitor_alone_dll.Capacitor.sw.WriteLine((System.DateTime.Now).ToString("MM/dd/yyyy HH:mm:ss.fff") + "_驱动系统" + drive_id.ToString() + "_p4720:" + k.ToString() + "\r\n");
            capacitor_alone_dll.Capacitor.sw.Flush();

            // start_number is 4000 / k truncated toward zero, e.g. k = 1 gives 4000.
            int start_number = (int)(4000 / k);
            bool return_result = false;
            byte[] b_result = new byte[4000 * 4];
            ActiveClient.ReadDrvArea(1, 4740, 0, start_number, 8, b_result);
            float[] start_up = new float[4000];
            double[] start_up1 = new double[4000];
            double tansju = 0;
            int j = 0;
            int k_num = 0;
            double ripple_score1 = 0;
            double ripple_time1 = 0;

            if (k <= 1)
            {
                // Only positive samples are kept, packed to the front of start_up in order; unused
                // slots stay 0.
                for (int kkk = 0; kkk < 16000; kkk += 4)
                {

                    float start_up_num = S7Drv.GetRealAt(b_result, kkk);
                    if (start_up_num > 0)
                    {
                        start_up[j] = start_up_num;
                        j++;
                    }
                }

                // Differences between neighbouring samples, divided by k; the last ten entries
                // stay 0.
                for (int zzz = 0; zzz < start_up.Length - 10; zzz++)
                {
                    start_up1[zzz] = (start_up[(zzz + 1)] - start_up[zzz]) / k;
                }
                // The plateau starts at the first index from 100 on whose next four differences
                // are all 0; without one, k_num stays 0 and nothing is stored.
                for (int qw = 100; qw < start_up1.Length - 10; qw++)
                {
                    if (start_up1[4 + qw] == 0 && start_up1[3 + qw] == 0 && start_up1[2 + qw] == 0 && start_up1[1 + qw] == 0)
                    {
                        k_calculte = qw * 2 / 3;
                        k_num = qw;
                        break;
                    }
                }
                if (k_num != 0)
                {
                    // The level ten samples past the plateau start, raised by 3% and divided by
                    // line_calculte, is the reference; both thresholds are fractions of 1.4 times
                    // it.
                    tansju = start_up[k_num + 10] * 1.03 / line_calculte;
                    double start_up632 = tansju * 1.4 * 0.632;
                    double start_up863 = tansju * 1.4 * 0.863;
                    double start_up_startkey = 0;
                    double start_up_632 = 0;
                    double start_up_863 = 0;
                    for (int kk = 0; kk < start_up.Length; kk++)
                    {
                        // Start point: first sample above 30 whose next two differences are both
                        // positive; if there is none, it stays 0.
                        if (start_up[kk] > 30 && start_up1[kk] > 0 && start_up1[kk + 1] > 0)    //原推导公式中未增加抗尖峰脉冲，需要增加判断 20211103
                        {
                            start_up_startkey = kk;
                            break;
                        }
                    }
                    for (int kk = 0; kk < start_up.Length; kk++)
                    {
                        if (start_up[kk] > start_up632)
                        {
                            start_up_632 = kk;
                            break;
                        }
                    }
                    // The 0.863 search begins at the 0.632 index, so the second crossing is never
                    // placed before the first.
                    for (int kk = (int)start_up_632; kk < start_up.Length; kk++)
                    {
                        if (start_up[kk] > start_up863)
                        {
                            start_up_863 = kk;
                            break;
                        } 
                    }
                    // Times are index gaps times k, e.g. k = 1, start 120, 0.632 at 150 and 0.863
                    // at 180 give 30 and 60. If 0.632 is never crossed, its index stays 0,
                    // ripple_time1 is not above 0, and nothing is written.
                    ripple_time1 = (start_up_632 - start_up_startkey) * k;
                    ripple_score1 = (start_up_863 - start_up_startkey) * k;

                    // Rounding to two decimals happens after the times are computed, so it affects
                    // only the stored values.
                    tansju = Double.Parse(string.Format("{0:f2}", tansju));      //截取
                    start_up632 = Double.Parse(string.Format("{0:f2}", start_up632));
                    start_up863 = Double.Parse(string.Format("{0:f2}", start_up863));

                    string str1 = "rc_info_";
                    if (ripple_time1 > 0)
                    {
                        MySqlConnection sql_conn1 = new MySqlConnection(connect_string);
                        str1 = "rc_info_" + drive_id.ToString();
                        string str1_1 = "SELECT rc_time1 FROM " + str1 + " ORDER by record_num DESC LIMIT 0,1;";   //在SQL语句中 ORDER DESC降序置后，执行查询语句
                        // A stored old time of 0 makes the ratio in the check below infinite, so
                        // the new value is kept.
                        int ripple_time_old1 = Read_rc_data(sql_conn1, str1_1);

                        string date_info1 = "SELECT date_info FROM " + str1 + " ORDER by record_num DESC LIMIT 0,1;";
                        string date_old1 = Read_date(sql_conn1, date_info1);

                        string s1 = str1;
                        capacitor_alone_dll.Capacitor.sw.WriteLine((System.DateTime.Now).ToString("MM/dd/yyyy HH:mm:ss.fff") + "_" + s1 + ":" + ripple_time1.ToString() + "\r\n");   //计算抗尖峰之后的纹波开通时间 20220408
                        capacitor_alone_dll.Capacitor.sw.Flush();

                        // An empty date means the table has no record yet. The first record is
                        // written without a check and copied to every later drive, up to index 9,
                        // whose nonzero bus_number equals this drive's.
                        if (date_old1 == "")
                        {
                            str1 = "rc_info_" + drive_id.ToString();
                            RecordData.WriteAndRead.WriteRC(connect_string, str1, tansju, start_up632, start_up863, ripple_time1, ripple_score1);
                            if (capacitor_alone_dll.Capacitor.Ip_drive.bus_number[drive_id] != 0)
                            {
                                for (int id = drive_id + 1; id < 10; id++)
                                {
                                    if (capacitor_alone_dll.Capacitor.Ip_drive.bus_number[drive_id] == capacitor_alone_dll.Capacitor.Ip_drive.bus_number[id])
                                    {
                                        str1 = "rc_info_" + id.ToString();
                                        RecordData.WriteAndRead.WriteRC(connect_string, str1, tansju, start_up632, start_up863, ripple_time1, ripple_score1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A new value is kept if the last record is 60 or more days old, or if
                            // the new time is not more than 8% below the last one, e.g. with old
                            // 100, new 91 is rejected (1 - 0.91 = 0.09) and new 93 is kept. Values
                            // longer than the last always pass.
                            if (((DateTime.Now - DateTime.Parse(date_old1)).Days >= 60) || (1 - (ripple_time1 / ripple_time_old1)) < 0.08)  //100    清除复位键可一定程度上使纹波开通时间缩短，所以取了0.08；原代码 2020/12/02
                            {
                                // Accepted values follow the same write-and-copy path as a first
                                // record; the 60-day test needs date_old1 to parse as a date.
                                str1 = "rc_info_" + drive_id.ToString();
                                RecordData.WriteAndRead.WriteRC(connect_string, str1, tansju, start_up632, start_up863, ripple_time1, ripple_score1);
                                if (capacitor_alone_dll.Capacitor.Ip_drive.bus_number[drive_id] != 0)
                                {
                                    for (int id = drive_id + 1; id < 10; id++)
                                    {
                                        if (capacitor_alone_dll.Capacitor.Ip_drive.bus_number[drive_id] == capacitor_alone_dll.Capacitor.Ip_drive.bus_number[id])
                                        {
                                            str1 = "rc_info_" + id.ToString();
                                            RecordData.WriteAndRead.WriteRC(connect_string, str1, tansju, start_up632, start_up863, ripple_time1, ripple_score1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            return_result = true;
            return return_result;
        }
        /// <summary>
        /// Reads column 0 as a 16-bit integer; NULL or no row gives 0.
        /// </summary>
        private static int Read_rc_data(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader1 = sql_mycmd.ExecuteReader();
            int result = 0;
            while (reader1.Read())
            {
                if (reader1.IsDBNull(0))
                {
                    break;
                }
                result = reader1.GetInt16(0);
            }
            reader1.NextResult();
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Column 0 of the last row read, or an empty string when no row comes back.
        /// </summary>
        private static string Read_date(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader1 = sql_mycmd.ExecuteReader();
            string result = "";
            while (reader1.Read())
            {
                result = reader1.GetString(0);
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Reads the first 4 bytes of the 8-byte buffer as a real and widens it to double.
        /// </summary>
        static private double Read_S7_float(S7Client ActiveClient, int axis_num, int para_num)
        {
            byte[] MyBuffer = new byte[8];
            ActiveClient.ReadDrvArea(axis_num, para_num, 0, 1, 8, MyBuffer);
            float MyReal = S7Drv.GetRealAt(MyBuffer, 0);
            return MyReal;
        }
    }
}
