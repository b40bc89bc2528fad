/*
 * Scores the condition of ten drive units with six axes each on a 100-point scale, and stores the
 * results in per-axis MySQL score tables. The scale has three parts: capacitor RC (80 points),
 * ripple (10) and temperature (10). Calculete first reads all inputs through the private readers,
 * and each reader opens and closes the one shared connection, so the reads run strictly one after
 * another. It then turns the last stored percentages into points, lets each part only fall from
 * its last value, and converts the parts back to percentages before writing. Units whose ip entry
 * is null or empty are scored but not written.
 */
using System;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;

namespace CalcuDisplay
{
    class DataCalcu
    {
        /// <summary>
        /// Point weights of the three parts; they add up to 100, which is the largest value
        /// sum_score can reach.
        /// </summary>
        static double score_rc = 80; //总分
        static double score_ripple = 10;
        static double score_tem = 10;
        /// <summary>
        /// These turn a stored percentage into points and back, e.g. a stored RC score of 100
        /// becomes 100 * 0.8 = 80 points.
        /// </summary>
        static double score_rc_scaling = 0.8;    //总分
        static double score_ripple_scaling = 0.1;
        static double score_tem_scaling = 0.1;
        /// <summary>
        /// Largest allowed fall of the newest RC time below its first record; a ratio of 0.8 or
        /// less scores 0 points.
        /// </summary>
        static double scaling_rc = 0.2;      //电容退化阈值
        /// <summary>
        /// Hours used as the full life in the ripple and temperature formulas; 87600 is 10 * 8760.
        /// </summary>
        static double max_use_hour = 87600;

        /// <summary>
        /// ip must hold at least ten entries, one per unit; it decides only which units get
        /// written, not which are scored.
        /// </summary>
        static public void Calculete(string[] ip)
        {
            string connect_string = capacitor_alone_dll.Capacitor.connect_string_drvie;
            MySqlConnection sql_conn1 = new MySqlConnection(connect_string);

            // Ripple factor per unit, indexed by cu; all zeros if the factor row is absent.
            double[] ripple_factor1 = Read_ripple_factor(sql_conn1);
            double[] rc_time_100 = new double[10];
            double[] rc_time_newest = new double[10];
            double[][] run_time_cu = new double[10][];
            string[][] run_time_date = new string[10][];
            double[][] Max_temp = new double[10][];
            double[][] RC_score_old = new double[10][];
            double[][] score_ripple_old = new double[10][];
            double[][] score_temperature_old = new double[10][];
            double[][] ripple_score = new double[10][];
            double[][] RC_score = new double[10][];
            double[][] temperature_score = new double[10][];
            double[][] sum_score = new double[10][];
            // Every per-axis array is sized 10 by 6 before the read loop fills it by [cu][axis].
            for (int i = 0; i < 10; i++)
            {
                run_time_cu[i] = new double[6];
                run_time_date[i] = new string[6];
                Max_temp[i] = new double[6];
                score_ripple_old[i] = new double[6];
                ripple_score[i] = new double[6];
                sum_score[i] = new double[6];
                score_temperature_old[i] = new double[6];
                temperature_score[i] = new double[6];
                RC_score[i] = new double[6];
                RC_score_old[i] = new double[6];
            }

            for (int cu = 0; cu < 10;cu++)
            {
                // The first RC record is the baseline and the newest is the current value; an
                // empty table or NULL gives 0.
                string sql_100 = "SELECT rc_time1 FROM rc_info_" + cu.ToString() + " where record_num=1;";
                rc_time_100[cu] = Read_rc_data(sql_conn1, sql_100);

                string sql_newest = "SELECT rc_time1 FROM rc_info_" + cu.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                rc_time_newest[cu] = Read_rc_data(sql_conn1, sql_newest);

                for (int axis = 0; axis < 6; axis ++)
                {
                    string RunTime_column_name = "run_time_cu" + cu.ToString() + "_axis" + axis.ToString();
                    string date_info1 = "SELECT date_info FROM run_data_cu" + cu.ToString() + "_axis" + axis.ToString() + "  ORDER by record_num DESC LIMIT 0,1;";

                    run_time_cu[cu][axis] = Read_RunTime(sql_conn1, RunTime_column_name);   //去除最近一次数据分析后新增的数据
                    run_time_date[cu][axis] = Read_date(sql_conn1, date_info1);
                    // Max temperature comes from the latest row that has the same date_info as the
                    // newest run-data row, so an axis with no run data reads 0.
                    string sql_temperature = "SELECT r370_max FROM run_data_cu" + cu.ToString() + "_axis" + axis.ToString() + " where date_info=@date_info ORDER by record_num DESC LIMIT 0,1;";
                    Max_temp[cu][axis] = Read_Max_temp(sql_conn1, sql_temperature, run_time_date[cu][axis]);

                    string score_old = "SELECT * FROM score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                    // Columns 1 to 3 of the newest score row are taken as RC, temperature and
                    // ripple percentages. With no row all three are 0, and the caps below then
                    // keep every part at 0 whenever run time is positive.
                    double[] temp1 = Read_Score(sql_conn1, score_old);
                    RC_score_old[cu][axis] = temp1[0] * score_rc_scaling;  //总分折合得到的RC单项分值
                    score_temperature_old[cu][axis] = temp1[1] * score_tem_scaling;
                    score_ripple_old[cu][axis] = temp1[2] * score_ripple_scaling;
                }
            }
            for (int cu = 0; cu < 10; cu++)
            {
                for (int axis = 0; axis < 6; axis++)
                {
                    // RC part: with baseline 500 and newest 450, the ratio 0.9 is above 0.8,
                    // giving 80 * 0.9 = 72 points; newest 390 gives 0.78 and 0 points. A newest
                    // value at or above the baseline, or a zero baseline, keeps the old points.
                    if (rc_time_100[cu] != 0)
                    {
                        if (rc_time_100[cu] > rc_time_newest[cu])
                        {
                            if (rc_time_newest[cu] / rc_time_100[cu] > (1 - scaling_rc))
                            {
                                RC_score[cu][axis] = (score_rc * (rc_time_newest[cu] / rc_time_100[cu]));
                            }
                            else
                            {
                                RC_score[cu][axis] = 0;
                            }
                        }
                        else {
                            RC_score[cu][axis] = RC_score_old[cu][axis];
                        }
                        // The RC part may only fall, so a new value above the last stored points
                        // is replaced by those points.
                        if (RC_score[cu][axis] > RC_score_old[cu][axis])
                        {
                            RC_score[cu][axis] = RC_score_old[cu][axis];
                        }
                    }
                    else {
                        RC_score[cu][axis] = RC_score_old[cu][axis];
                    }

                    // A negative run time matches neither branch, leaving ripple, temperature and
                    // sum of that axis at 0.
                    if (run_time_cu[cu][axis] > 0)
                    {
                        double[] temp1 = Calcu_Ripple_Temp_Score(run_time_cu[cu][axis], ripple_factor1[cu], score_ripple_old[cu][axis], score_temperature_old[cu][axis], Max_temp[cu][axis]);
                        ripple_score[cu][axis] = temp1[0];
                        temperature_score[cu][axis] = temp1[1];
                        sum_score[cu][axis] = RC_score[cu][axis] + ripple_score[cu][axis] + temperature_score[cu][axis];
                    }
                    if (run_time_cu[cu][axis] == 0)  //如果因为缺少某个数据而导致某个轴的数据缺失，则该轴的RC分沿用上次得分，其余两项按满分计分
                    {
                        ripple_score[cu][axis] = score_ripple;
                        temperature_score[cu][axis] = score_tem;
                        sum_score[cu][axis] = RC_score[cu][axis] + ripple_score[cu][axis] + temperature_score[cu][axis];
                    }

                }
            }

            for (int cu = 0; cu < 10;cu++ )
            {
                // Only here are the part scores divided back into percentages; sum_score stays in
                // points, since its parts add to at most 100.
                if (ip[cu] != "" && ip[cu] != null)
                {
                    for (int axis = 0; axis < 6; axis ++)
                    {
                        RC_score[cu][axis] = RC_score[cu][axis] / score_rc_scaling;         //总分折合为百分比显示
                        ripple_score[cu][axis] = ripple_score[cu][axis] / score_ripple_scaling;
                        temperature_score[cu][axis] = temperature_score[cu][axis] / score_tem_scaling;

                        if (run_time_cu[cu][axis] > 0)                               //计算得分写入
                        {
                            string sql_date1 = "SELECT date_info FROM score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                            string date1 = Read_date(sql_conn1, sql_date1);
                            // At most one new row per axis per day: the insert is skipped when the
                            // newest row already carries today's date.
                            if (date1 != DateTime.Now.ToString("yyyy/MM/dd"))
                            {
                                string sql_insert1 = "INSERT INTO score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " (rc_score,temp_score,ripple_score,sum_score,date_info)" +
                                     "VALUE(" + RC_score[cu][axis].ToString() + "," + temperature_score[cu][axis].ToString() + "," + ripple_score[cu][axis].ToString() + "," + sum_score[cu][axis].ToString() + ",'" + DateTime.Now.ToString("yyyy/MM/dd") + "');";
                                Write_score_data(sql_conn1, sql_insert1);
                            }
                        }
                        // With no run time, row 1 of the score table is overwritten with the
                        // carried RC percentage and the sum, instead of adding a row.
                        if (run_time_cu[cu][axis] == 0)
                        {
                            string sql_insert1 = "UPDATE score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " SET rc_score=" + RC_score[cu][axis].ToString() + ",sum_score=" + sum_score[cu][axis].ToString() + ",date_info='" + DateTime.Now.ToString("yyyy/MM/dd") + "' WHERE record_num = 1;";
                            Write_score_data(sql_conn1, sql_insert1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns columns 1 to 3 of the last row read, as doubles; the query passed in returns at
        /// most one row.
        /// </summary>
        static private double[] Read_Score(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader my_reader = sql_mycmd.ExecuteReader();
            double[] result = new double[3];
            while (my_reader.Read())
            {
                result[0] = my_reader.GetDouble(1);
                result[1] = my_reader.GetDouble(2);
                result[2] = my_reader.GetDouble(3);
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Returns column 0 of the last row as a string, or an empty string when the query yields
        /// no row; Calculete compares it with today's date.
        /// </summary>
        static private string Read_date(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader my_reader = sql_mycmd.ExecuteReader();
            string result = "";
            while (my_reader.Read())
            {
                result = my_reader.GetString(0);
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// date_info is passed as a parameter; a NULL first value stops the loop and leaves 0, as
        /// does an empty result.
        /// </summary>
        static private double Read_Max_temp(MySqlConnection sql_conn, string sql, string date_info)
        {
            double result = 0;
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_mycmd.Parameters.AddWithValue("@date_info", date_info);
            sql_conn.Open();
            MySqlDataReader my_reader = sql_mycmd.ExecuteReader();
            while (my_reader.Read())
            {
                if (my_reader.IsDBNull(0))
                {
                    break;
                }
                result = my_reader.GetDouble(0);
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Reads column 0 as a 32-bit integer and returns it as a double; NULL or no row gives 0,
        /// which Calculete treats as no baseline.
        /// </summary>
        static private double Read_rc_data(MySqlConnection sql_conn, string sql)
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
                result = reader1.GetInt32(0);
            }
            reader1.NextResult();
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Columns 11 to 20 of the factor row become the factors for units 0 to 9. A zero factor
        /// later makes the run-time ratio infinite, so the ripple score is clamped to 0.
        /// </summary>
        static private double[] Read_ripple_factor(MySqlConnection sql_conn)
        {
            double[] result = new double[10];
            string sql = "select * from factor where idfactor=1";
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader1 = sql_mycmd.ExecuteReader();
            while (reader1.Read())
            {
                for (int i = 11; i < 21; i++)
                {
                    result[i - 11] = reader1.GetDouble(i);
                }
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// The column name is spliced into the query, so it must be one of the run_time_cuN_axisM
        /// names built by Calculete; no row gives 0.
        /// </summary>
        static private double Read_RunTime(MySqlConnection sql_conn, string colum_name)
        {
            double result = 0;
            string sql = "select " + colum_name + " from run_time_info where record_num=1";
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader1 = sql_mycmd.ExecuteReader();
            while (reader1.Read())
            {
                result = reader1.GetDouble(0);
            }
            sql_conn.Close();
            return result;
        }
        /// <summary>
        /// Ripple part is 10 * (1 - run / factor / 87600), e.g. 8760 h with factor 2 gives 10 *
        /// 0.95 = 9.5, then clamped between 0 and the old ripple points.
        /// </summary>
        static double[] Calcu_Ripple_Temp_Score(double run_time_axis, double factor_ripple, double score_ripple_old_axis, double score_temperature_old_axis, double Max_temp_axis) 
        {
            double[] result = new double[2];
            double ripple_score;
            ripple_score = (score_ripple * (1 - (run_time_axis / factor_ripple / max_use_hour)));
            if (ripple_score < 0)
            {
                ripple_score = 0;
            }
            if (ripple_score > score_ripple_old_axis)
            {
                ripple_score = score_ripple_old_axis;
            }
            // The temperature loss grows with run time in proportion to the old points, e.g. 8760
            // h with 10 old points gives 1.
            double temperature_hour = run_time_axis / max_use_hour * score_temperature_old_axis;
            double score_temperature;
            double temperature_score;
            // Above 82 the factor is 2^((85 - t) / 10) with t = 85 + (T - 83) * 4. T = 85 gives t
            // = 93 and a factor of about 0.574; above 88 the factor is 0.
            if (Max_temp_axis > 82)
            {
                double temperature = 85 + (Max_temp_axis - 83) * 4;
                score_temperature = Math.Pow(2, ((85 - temperature) / score_tem));
            }
            else {
                score_temperature = 1;
            }
            if (Max_temp_axis > 88)
            {
                score_temperature = 0;
            }
            // With a loss of 1 and factor 0.574 the part becomes 10 - 1 * 0.426 = 9.574. Between
            // 82 and 83 the factor exceeds 1, so the result rises above the old points and the cap
            // below pulls it back.
            if (Max_temp_axis > 82)
            {
                temperature_score = score_temperature_old_axis - (temperature_hour * (1 - score_temperature));
            }
            else 
            {
                temperature_score = score_temperature_old_axis;
            }
            if (temperature_score > score_temperature_old_axis)
            {
                temperature_score = score_temperature_old_axis;
            }

            result[0] = ripple_score;
            result[1] = temperature_score;

            return result;
        }
        /// <summary>
        /// Runs one INSERT or UPDATE on the shared connection, opening and closing it around the
        /// call.
        /// </summary>
        static void Write_score_data(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand sql_mycmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            sql_mycmd.ExecuteNonQuery();
            sql_conn.Close();
        }
    }
}
