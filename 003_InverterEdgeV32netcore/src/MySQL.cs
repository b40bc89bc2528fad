/*
 * Stores inverter readings in MySQL and reads, trims, copies and reorganises the tables that hold
 * them, through static methods that share the host, user and password fields. Most methods build
 * their own connection string from those fields, open a connection, run one or a few statements
 * and close it. They catch failures and log them through WriteLogMySQL to a daily text file, so
 * callers mostly see an empty result, a default struct or false rather than an exception. Row
 * inserts from WriteInverterDataToMysql and BatchSQL pass the new row Ids to KeepDateList, which
 * keeps the datelist table of first and last Id per day for monthly tables named with a yyyy_MM
 * suffix. CreatNewTableOneYear and DelHistoryTable create those monthly tables ahead of time and
 * drop old ones, connecting as root through GetAllTableName, CreatNewTable and DropTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using static InverterEdgeV32netcore.InverterEdgeV32;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Linq;

namespace InverterEdgeV32netcore//MySQL
{
    /// <summary>
    /// MySQL操作类
    /// </summary>
    public class MySQL
    {
        //日志路径
        public static string Logpath;
        //MySQL数据库连接密码
        public static string SQLpassword;
        //MySQL数据库主机IP
        public static string SQLhost;
        //MySQL数据库连接账户名
        public static string user;
        //MySQL数据库连ZROOT账户名密码
        public static string SQLrootPassword;

        /// <summary>
        /// 变频器原始数据写入MYSQL数据库方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetName">表名</param>
        /// <param name="insertList">存储原始数据的ArrayList集合</param>
        public static void WriteInverterDataToMysql(string SQLname, string sheetName, ArrayList insertList)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            // Inserts one row. The items are joined into comma text and then split again, so each
            // becomes one @v parameter. The column list comes from information_schema for tables
            // whose name lacks realdata, and from fixed lists for realdata-type tables. After the
            // insert the new Id goes to KeepDateList without a transaction. A MySqlException is
            // logged together with the whole row. Other exceptions leave the method after the
            // connection is closed in finally.
            try
            {
                //设备数据集合存储变量
                int i_insertArrayList = insertList.Count;
                //设备数据存储临时变量
                string insertString = "";
                //逐个遍历数据字段数据，将其逗号连接，存储到中间变量
                #region 将需要保存的变频器数据转换为字符串
                for (int i = 0; i < i_insertArrayList; i++)
                {
                    // An empty item becomes the text null. It is later bound as a database null
                    // rather than as a string.
                    string thisString = insertList[i].ToString();
                    // Items must not contain commas. The joined text is split on commas further
                    // down, and an extra comma would shift every following value into the next
                    // column. Each item also goes through ToString, so a null entry throws before
                    // the connection is opened.
                    if (thisString == "")
                    {
                        insertString = insertString + "null" + ",";
                    }
                    else
                    {
                        insertString = insertString + thisString + ",";
                    }
                }

                //去掉结尾的逗号
                insertString = insertString.TrimEnd(',');
                #endregion

                //获取表名的字段名sql语句
                string sqlStrGetTableFieldNameByMysql = "select COLUMN_NAME from information_schema.columns where table_name=@tableName and table_schema=@schema and COLUMN_KEY!='PRI' order by ordinal_position";

                //打开数据库连接
                conn.Open();
                //新建表字段集合
                List<string> fieldlistInDb = new List<string>();

                //对实时数据无需获取表名字段直接插入，对非实时数据需要获取表名字段，因为非实时数据的字段数量不确定
                if (!sheetName.Contains("realdata"))
                {
                    //执行获取mysql的sql语句
                    MySqlCommand mySqlQureBYTableName = new MySqlCommand(sqlStrGetTableFieldNameByMysql, conn);
                    // This query skips primary-key columns (COLUMN_KEY is PRI) rather than a
                    // column named ID. The key gets no value from this insert, and the remaining
                    // columns come back in table order, which must match the order of the items.
                    mySqlQureBYTableName.Parameters.AddWithValue("@tableName", sheetName);
                    mySqlQureBYTableName.Parameters.AddWithValue("@schema", SQLname);
                    MySqlDataReader fieldNamereader = mySqlQureBYTableName.ExecuteReader();

                    //判断是否获取到表名
                    if (fieldNamereader.HasRows)
                    {
                        // When the table does not exist, no rows come back and the column list
                        // stays empty. The insert below then names no real column and fails with a
                        // MySqlException, which is logged.
                        while (fieldNamereader.Read())
                        {
                            string GetFieldName = fieldNamereader.GetString(0);
                            fieldlistInDb.Add(GetFieldName);
                        }
                    }

                    // Both are released before the insert runs on the same connection, because a
                    // MySQL connection can have only one open reader at a time.
                    mySqlQureBYTableName.Dispose();
                    fieldNamereader.Close();
                }
                //针对实时数据的特殊处理，直接插入，无需获取表名方法
                else
                {
                    //获取不包含"realdata"的字符串
                    string sheetNameCut_Realdata = sheetName.Substring(0,sheetName.Length-7);

                    // Any name reaching this branch contains realdata, so it is at least eight
                    // characters long and the Substring cannot go negative. Cutting off the last
                    // seven characters removes a yyyy_MM suffix. For example, realdata_alm plus a
                    // year_month suffix becomes realdata_alm. A base name that matches no case
                    // leaves the column list empty, and the insert then fails as described above.
                    switch (sheetNameCut_Realdata)
                    {
                        case "realdata":
                            // Items are bound to these columns by position, so the caller's item
                            // order must follow this list exactly. The first two columns identify
                            // the device and the inverter, and the third holds the date that
                            // KeepDateList reads.
                            fieldlistInDb = new List<string>() { "设备名称", "变频器名称", "日期", "时间", "状态", "故障代码", "报警代码", "控制字", "状态字",

                                "直流母线电压", "速度给定值", "速度实际值", "实际电流", "转矩给定", "转矩实际值", "变频器进风口温度", "电机温度", "变频器温度", "实际功率", "实际励磁电流", "实际转矩电流", "实际运行时间", "变频器散热器温度", "变频器负荷率", "电机负荷率", "脉冲频率", "电动能量消耗", "回馈能量消耗"

                            };
                            break;
                        case "realdata_cu":
                            // The control-unit list has eight columns: the identifying columns,
                            // status, the two codes and one load value.
                            fieldlistInDb = new List<string>() { "设备名称", "变频器名称", "日期", "时间", "状态", "故障代码", "报警代码", "控制单元负荷率"

                            };
                            break;

                        #region Alarm等不带上功率字段的适应
                        case "realdata_alm":
                            // This list drops the speed and torque columns and adds line
                            // frequency, a rectifier status word, two line voltages, modulation
                            // depth and a voltage setpoint, eighteen columns in all.
                            fieldlistInDb = new List<string>() { "设备名称", "变频器名称", "日期", "时间", "状态", "故障代码", "报警代码", "控制字", "状态字",

                                "直流母线电压", "网侧频率", "实际电流", "实际功率", "整流状态字", "线电压UV", "线电压VW", "调制深度", "电压给定"

                            };
                            break;
                        #endregion

                        #region Fault等不带上功率字段的适应

                        case "realdata_slm":
                            // The same as the list above without its last two columns, sixteen in
                            // all.
                            fieldlistInDb = new List<string>() { "设备名称", "变频器名称", "日期", "时间", "状态", "故障代码", "报警代码", "控制字", "状态字",

                                "直流母线电压", "网侧频率", "实际电流", "实际功率", "整流状态字", "线电压UV", "线电压VW"

                            };
                            break;
                        #endregion

                        case "realdata_blm":
                            // The shortest fixed list: ten columns, ending at the DC-link voltage.
                            fieldlistInDb = new List<string>() { "设备名称", "变频器名称", "日期", "时间", "状态", "故障代码", "报警代码", "控制字", "状态字",

                                "直流母线电压"

                            };
                            break;

                        case "lowrealdata":
                        case "hightrealdata":
                        case "test":
                            // These tables take a device name, date, time and ten numbered data
                            // columns, thirteen values in all, so their date also sits in the
                            // second position rather than the third.
                            fieldlistInDb = new List<string>() { "设备名称", "日期", "时间", "data1", "data2", "data3", "data4", "data5", "data6", "data7", "data8", "data9", "data10"

                            };
                            break;

                        default:
                            break;
                    }
                }
                //将集合转换为数组
                string[] arrayColmn = fieldlistInDb.ToArray();
                //将数组转换为字符串，以逗号为分割符
                string csqlColmnStr = string.Join(",", arrayColmn);
                //给表名添加反引号
                string backQuoteString = csqlColmnStr.Replace(",","`,`");
                //给表名添加第一个反引号
                string backQuoteString2 = backQuoteString.Replace(backQuoteString,"`"+backQuoteString);
                //给表名添加第二个反引号
                string backQuoteString3 = backQuoteString2.Replace(backQuoteString2,backQuoteString2+"`");

                #region 原版代码
                //字段数据以参数方式写入
                string[] insertValues = insertString.Split(',');
                // The quoting steps above turn columns a and b into a,b, then a`,`b, then `a`,`b`,
                // so every name, Chinese ones included, is wrapped in backquotes. One placeholder
                // is made per value: three values give @v0,@v1,@v2.
                string[] insertParams = new string[insertValues.Length];
                for (int i = 0; i < insertValues.Length; i++)
                {
                    insertParams[i] = "@v" + i;
                }
                ////执行数据库文件写入
                MySqlCommand mysqlCommand = new MySqlCommand("insert into " + sheetName + " (" + backQuoteString3 + ")values (" + string.Join(",", insertParams) + ")", conn);
                for (int i = 0; i < insertValues.Length; i++)
                {
                    // The text null is bound as DBNull whether it came from an empty item or from
                    // an item whose text really was null, because this test cannot tell the two
                    // apart. Every other value is bound as a string, and MySQL converts it to the
                    // column type.
                    mysqlCommand.Parameters.AddWithValue(insertParams[i], insertValues[i] == "null" ? (object)DBNull.Value : insertValues[i]);
                }
                mysqlCommand.ExecuteNonQuery();
                // KeepDateList must run after ExecuteNonQuery so that LastInsertedId holds the Id
                // just assigned. It gets the split values because it reads the date from the third
                // position. A null transaction means its datelist change commits on its own.
                KeepDateList(conn, null, sheetName, new List<string[]> { insertValues }, new List<long> { mysqlCommand.LastInsertedId });
                mysqlCommand.Dispose();
                // Closing here and again in finally is harmless, because Close on an already
                // closed connection does nothing.
                conn.Close();

                #endregion


            }
            catch (MySqlException ex)
            {
                //关闭数据库通道
                conn.Close();
                //写入到 数据库日志中
                WriteLogMySQL(Logpath, ex.ToString() +",WriteInverterDataToMysql," + SQLname + "," + sheetName + "," + string.Join(",", (string[])insertList.ToArray(typeof(string))));
            }
            finally
            {
                // Runs on every path. Exceptions other than MySqlException are not caught and
                // continue to the caller after this.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 第一次进入数据库，修改数据库密码及主机地址
        /// </summary>
        /// <returns>修改成功返回 true，修改失败返回 false</returns>
        public static bool ChangePassword()
        {
            // Returns true when the root password could be changed, or when it had already been
            // changed and a login with the new password succeeds. Returns false only when both
            // logins fail.
            bool ChangePasswordResult = false;
            // The first login uses the configured user with a fixed initial password. No database
            // is named, because altering a user needs no schema.
            string connectionString = $"server={SQLhost};port=3306;user={user};password=admin;";

            MySqlConnection connection = new MySqlConnection(connectionString);

            try
            {
                connection.Open();
                WriteLogMySQL(Program.LogPath, "第一次进入数据库");
                // 修改 root 用户的密码和主机地址
                string Test1 = "ALTER USER  'root'@'%'  IDENTIFIED  BY '<MYSQL_ROOT_PASSWORD>';";
                // Host % covers logins from any host. This statement is reached only while the
                // initial password is still accepted.
                MySqlCommand command3 = new MySqlCommand(Test1, connection);
                // Failure of this statement, for example for lack of rights, also goes to the
                // fallback login below.
                command3.ExecuteNonQuery();
                ChangePasswordResult = true;
                WriteLogMySQL(Program.LogPath, "MySQL数据库密码修改成功！");

            }
            catch (Exception ex)
            {
                // Any failure ends up here, including a rejected initial password because the
                // change already happened. A second login with the new password tells a changed
                // server apart from one that cannot be reached.
                ChangePasswordResult = false;

                try
                {
                    string connectionString1 = $"server={SQLhost};port=3306;user={user};password=<MYSQL_ROOT_PASSWORD>;";
                    MySqlConnection connection1 = new MySqlConnection(connectionString1);
                    connection1.Open();
                    // Success of this fallback changes nothing on the server. It only shows that
                    // the new password is already in place.
                    ChangePasswordResult = true;
                    connection1.Close();
                    WriteLogMySQL(Program.LogPath, $"数据库启动正常");
                }
                catch (Exception)
                {
                    // Both logins failed. The message of the first failure is logged, because the
                    // second exception is not kept.
                    WriteLogMySQL(Program.LogPath, $"密码都不对"+ex.Message);
                }

                // This line is logged even when the fallback login succeeded, so the log then
                // shows a failed first change next to a normal start.
                WriteLogMySQL(Program.LogPath, "第一次MySQL数据库密码修改失败：" + ex.Message);

            }

            return ChangePasswordResult;
        }



        /// <summary>
        /// docker环境下安装mysql,修改数据库密码
        /// </summary>
        /// <returns></returns>
        public static bool ChangPasswordandImport()
        {
            // Runs two docker commands in order: a password change inside the container, then a
            // copy of a local SQL file into the container. True means both processes were started
            // and ran to exit. RunDockerCommand reads no exit code, so the outcome of the commands
            // themselves does not affect the result.
            bool ChangePasswordResult = false;
            string dockerCommand = "docker";
            string containerName = "datamysql";
            string rootPassword = "admin";
            string newPassword = "<MYSQL_ROOT_PASSWORD>";
            string mysqlSqlFile = "/docker-entrypoint-initdb.d/111.sql";

            // There are three quoting layers. docker receives exec, the container name and sh -c
            // with one double-quoted script. Inside that script, escaped quotes wrap the statement
            // passed to mysql -e, and the single quotes belong to the SQL. Unlike ChangePassword,
            // this alters root@localhost and logs in with the fixed initial password.
            string mysqlCommand = $"exec {containerName} sh -c \"mysql -uroot -p{rootPassword} -e \\\"ALTER USER 'root'@'localhost' IDENTIFIED BY '{newPassword}';\\\"\"";

            try
            {
                // 执行修改密码命令,该命令是用于更改 MySQL 数据库中用户的身份验证方式和密码。具体来说，该命令将 'root' 用户的身份验证方式更改为使用新密码进行验证
                RunDockerCommand(dockerCommand, mysqlCommand);
                WriteLogMySQL(Program.LogPath, $"修改数据库密码成功");


                // 执行导入数据命令
                string command2 = $"cp ./111.sql "+ containerName + ":"+ mysqlSqlFile;
                // docker cp takes the source from the host and the target as container name, colon
                // and path. The relative ./111.sql is resolved against this process's current
                // directory, which the child inherits.
                RunDockerCommand(dockerCommand, command2);
                WriteLogMySQL(Program.LogPath, $"导入数据库成功");

                ChangePasswordResult = true;
            }
            catch (Exception ex)
            {
                // Any exception lands here, such as docker not being found. Nothing is logged;
                // only the false result reports it.
                ChangePasswordResult = false;
            }

            return ChangePasswordResult;
        }

        /// <summary>
        /// 实时读取docker输出
        /// </summary>
        /// <param name="dockerCommand"></param>
        /// <param name="command"></param>
        static void RunDockerCommand(string dockerCommand, string command)
        {
            // The executable is started directly, without a shell, and the argument string is
            // split by the runtime's usual rules, so double quotes group words. UseShellExecute
            // must be false for the output redirection to work.
            ProcessStartInfo startInfo = new ProcessStartInfo(dockerCommand, command)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            Process process = new Process
            {
                StartInfo = startInfo
            };

            // 订阅脚本输出事件
            process.OutputDataReceived += (sender, e) =>
            {
                // The handlers run on thread-pool threads. A null Data marks the end of the
                // stream, and empty lines are dropped.
                if (!String.IsNullOrEmpty(e.Data))
                {
                    // Output is only echoed to the console; none of it reaches the log file.
                    Console.WriteLine(e.Data);
                }
            };

            // 订阅脚本错误输出事件
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    Console.WriteLine(e.Data);
                }
            };

            // The asynchronous reads must begin after Start. Reading both streams at once keeps
            // either pipe from filling up and stalling the child while the other is read.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // 等待脚本执行完毕
            process.WaitForExit();
        }

        /// <summary>
        /// 修改变频器状态数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetName">表名</param>
        /// <param name="insertList">存储原始数据的ArrayList集合</param>
        /// <param name="DeviceName">功率单元数据</param>
        /// <param name="InvertName">变频器名称</param>
        public static void UpdateInverterDataToMysql(string SQLname, string sheetName, ArrayList insertList, string DeviceName, string InvertName)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // Updates the row whose first two columns equal the device and inverter names. Column
            // names come from GetTableFieldNameListFromMysql, which leaves out a column named ID,
            // and items are matched to them by position. So there may be fewer items than columns
            // but never more. Too many items, an empty column list or an empty item list each
            // raise an exception, which is logged.
            try
            {
                //获取表名的字段名
                List<string> fieldlistInDb = GetTableFieldNameListFromMysql(SQLname, sheetName);
                //打开数据库通道
                conn.Open();
                //设备数据集合存储变量
                int i_insertArrayList = insertList.Count;
                //设备数据存储临时变量
                string insertString = null;
                //拼接SQL语句
                #region 遍历每个字段数据,复原为sql语句
                for (int i = 0; i < i_insertArrayList; i++)
                {
                    // For example, columns 设备名称, 变频器名称 and 状态 with three items give
                    // 设备名称=@v0,变频器名称=@v1,状态=@v2. Column names are not backquoted here.
                    insertString = insertString + fieldlistInDb[i] + "=@v" + i + ",";
                }
                #endregion
                //去掉字符结尾的逗号
                insertString = insertString.TrimEnd(',');
                //执行写入数据SQL语句
                MySqlCommand mysqlCommand1 = new MySqlCommand("update " + sheetName + " set " + insertString + " where " + fieldlistInDb[0] + "= @deviceName and " + fieldlistInDb[1] + "= @invertName ", conn);
                for (int i = 0; i < i_insertArrayList; i++)
                {
                    mysqlCommand1.Parameters.AddWithValue("@v" + i, insertList[i].ToString());
                }
                // The two names are bound separately from @v0 and @v1. The WHERE clause uses the
                // arguments, while SET also rewrites the name columns from the first two items.
                mysqlCommand1.Parameters.AddWithValue("@deviceName", DeviceName);
                mysqlCommand1.Parameters.AddWithValue("@invertName", InvertName);
                // If no row matches both names, nothing changes and nothing is reported.
                mysqlCommand1.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // ToArray yields objects, and string.Join calls ToString on each of them for the
                // log line.
                WriteLogMySQL(Logpath, "UpdateInverterDataToMysql," + SQLname + "," + sheetName + "," + string.Join(",", insertList.ToArray()) + ex.ToString());
                conn.Close();
            }
            finally
            {
                //关闭数据库
                if (conn != null)
                {
                    // Dispose also closes the connection, so it covers the success path, where no
                    // explicit Close runs.
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 尝试写入数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetName">表名</param>
        /// <param name="insertList">存储数据的ArrayList集合</param>
        public static void UpdateTryDataToMysql(string SQLname, string sheetName, ArrayList insertList)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // Builds the same SET list as UpdateInverterDataToMysql, but always targets the row
            // whose Id is 1, so only that one row is ever written. If the row does not exist,
            // nothing changes.
            try
            {
                //获取表名的字段名sql语句
                List<string> fieldlistInDb = GetTableFieldNameListFromMysql(SQLname, sheetName);

                //打开数据库通道
                conn.Open();
                //设备数据集合存储变量
                int i_insertArrayList = insertList.Count;
                //设备数据存储临时变量
                string insertString = null;

                //拼接SQL语句
                #region 遍历每个字段数据,复原为sql语句
                for (int i = 0; i < i_insertArrayList; i++)
                {
                    insertString = insertString + fieldlistInDb[i] + "=@v" + i + ",";

                }
                #endregion
                //去掉结尾字符的逗号
                insertString = insertString.TrimEnd(',');
                //执行SQL语句
                MySqlCommand mysqlCommand1 = new MySqlCommand("update " + sheetName + "   set " + insertString + "   where Id= '1'", conn);
                for (int i = 0; i < i_insertArrayList; i++)
                {
                    mysqlCommand1.Parameters.AddWithValue("@v" + i, insertList[i].ToString());
                }
                mysqlCommand1.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The log line carries the prefix UpdateInverterDataToMysql, so failures of both
                // update methods look the same in the log.
                WriteLogMySQL(Logpath, "UpdateInverterDataToMysql," + SQLname + "," + sheetName + "," + string.Join(",", insertList.ToArray()) + ex.ToString());
                conn.Close();
            }
            finally
            {
                //关闭数据库
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 一次性读取表格数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">表名</param>
        /// <returns>返回DataTable存储表格数据</returns>
        public static DataTable ReadDataFromSQL(string SQLname, string Sheetname)
        {
            // Returns every row of the table as a DataTable. On failure it returns the empty table
            // created here, so callers cannot tell an empty table from a failed read.
            DataTable dt = new DataTable();
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // Table names cannot be bound as parameters, so the name goes into the text as is. It
            // must be a plain identifier without spaces or reserved words.
            MySqlDataAdapter adapter = new MySqlDataAdapter("select * from " + Sheetname, conn);
            DataSet dataSet1 = new DataSet();
            try
            {
                conn.Open();
                // Fill leaves a connection in the state it found it. Since this one was opened
                // explicitly, it stays open until the Close below or the Dispose in finally.
                adapter.Fill(dataSet1, Sheetname);
                //遍历表格每行字段
                string[] ColumnsArray = new string[dataSet1.Tables[Sheetname].Rows.Count];
                for (int i = 0; i < dataSet1.Tables[Sheetname].Rows.Count; i++)
                {
                    ColumnsArray[i] = dataSet1.Tables[Sheetname].Rows[i][2].ToString();
                }
                conn.Close();
                // The DataSet is new and filled once, so Tables[0] is the table named Sheetname.
                dt = dataSet1.Tables[0];
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "ReadDataFromSQL,," + SQLname + "," + Sheetname);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            return dt;
        }

        /// <summary>
        /// 新建数据表写入方法
        /// </summary>
        /// <param name="SQLname">新表格名</param>
        /// <param name="Sheetname">目标表名</param>
        public static void WriteTableToSQL(string SQLname, string Sheetname,DataTable dt)
        {
            try
            {
                // Builds one INSERT with a value group for each DataRow and sends all rows in a
                // single statement.
                using (MySqlConnection connection = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};AllowLoadLocalInfile=true"))
                {
                    connection.Open();
                    // Column names are taken from the DataTable unchanged and without backquotes,
                    // so they must match the target table's columns by name.
                    string query = $"INSERT INTO {Sheetname} (";
                    List<string> columnNames = new List<string>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        columnNames.Add(column.ColumnName);
                    }
                    query += string.Join(",", columnNames) + ") VALUES (";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    foreach (DataRow row in dt.Rows)
                    {
                        List<string> parameterNames = new List<string>();
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // A parameter name joins the column index with the value of the row's
                            // last column. Rows must therefore differ in that last column, or two
                            // rows would produce the same names. For example, columns a and b,
                            // with last values 5 and 6, give @param_0_5,@param_1_5 and
                            // @param_0_6,@param_1_6.
                            string parameterName = $"@param_{i}_{row[dt.Columns.Count-1]}"; // 生成唯一的参数名，避免重复
                            parameterNames.Add(parameterName);
                            parameters.Add(new MySqlParameter(parameterName, row[i]));
                        }
                        // Each row closes its group and opens the next, so after two rows the text
                        // ends in ...@param_1_6),( .
                        query += string.Join(",", parameterNames) + "),(";
                    }
                    // TrimEnd removes the trailing ( and , and stops at ), so ...),( becomes ...)
                    // before ; is added. With no rows the text ends in VALUES (. The trim removes
                    // only the bracket, the server rejects the statement, and the error is logged.
                    query = query.TrimEnd('(', ',') + ";";
                    using (MySqlCommand command = new MySqlCommand(query, connection))
                    {
                        command.Parameters.AddRange(parameters.ToArray());
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Program.LogPath, "写入新配置表有误" + ex?.ToString());
            }
        }

        /// <summary>
        /// 获取数据表记录日期数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">记录日期表名</param>
        /// <returns>返回DataTable存储记录数据</returns>
        public static DataTable ReadDatarecordFromSQL(string SQLname, string Sheetname)
        {
            // Finds the newest row by id, reads its date and returns every row with that same
            // date. An empty table or any failure returns an empty DataTable.
            DataTable dt = new DataTable();
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // Sorting by id descending with limit 1 keeps only the latest row, so dt below holds
            // at most one row.
            MySqlDataAdapter adapter = new MySqlDataAdapter("select * from " + Sheetname + " order by id desc limit 1 ", conn);
            DataTable AirVirfication_dt = new DataTable();

            DataSet dataSet1 = new DataSet();
            try
            {
                conn.Open();
                adapter.Fill(dataSet1, Sheetname);
                //遍历表格每行字段
                string[] ColumnsArray = new string[dataSet1.Tables[Sheetname].Rows.Count];
                for (int i = 0; i < dataSet1.Tables[Sheetname].Rows.Count; i++)
                {
                    ColumnsArray[i] = dataSet1.Tables[Sheetname].Rows[i][2].ToString();
                }

                //获取记录数据行的日期{原数据库设计失误，将多个功率单元的数据都记录在一条数据中}
                dt = dataSet1.Tables[0];
                if (dt.Rows.Count>0)
                {
                    // Column index 3, the fourth column, is read as the date and bound back as
                    // text into the 日期 filter. It must therefore hold the same value that 日期 holds
                    // in the matching rows.
                    string recordDate = dt.Rows[0][3].ToString();
                    // The second adapter reuses the connection that is already open, which stays
                    // open through its Fill.
                    MySqlDataAdapter adapter1 = new MySqlDataAdapter($"select * from {Sheetname} where 日期=@recordDate", conn);
                    adapter1.SelectCommand.Parameters.AddWithValue("@recordDate", recordDate);
                    DataSet dataSet2 = new DataSet();
                    //填充数据到数据集
                    adapter1.Fill(dataSet2, Sheetname);
                    //遍历表格的每一条数据
                    string[] ColumnsArray1 = new string[dataSet2.Tables[Sheetname].Rows.Count];
                    for (int i = 0; i < dataSet2.Tables[Sheetname].Rows.Count; i++)
                    {
                        ColumnsArray1[i] = dataSet2.Tables[Sheetname].Rows[i][2].ToString();
                    }
                    // This Close runs only on this branch. For an empty table, the Dispose in
                    // finally closes the connection.
                    conn.Close();
                    AirVirfication_dt = dataSet2.Tables[0];
                }
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "ReadDatarecordFromSQL读取日期" + SQLname + Sheetname);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            //返回确认的日期的数据
            return AirVirfication_dt;
        }

        /// <summary>
        /// 获取表字段集合方法
        /// </summary>
        /// <param name="SQLname">MySQL数据名</param>
        /// <param name="sheetname">表名</param>
        /// <returns>表字段名集合</returns>
        public static List<string> GetTableFieldNameListFromMysql(string SQLname, string sheetname)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // Returns the table's column names in table order, without a column named ID. On
            // failure it logs and returns the names read so far, which is none if the connection
            // failed. Callers that index into the list then get an exception of their own.
            List<string> fieldlistInDb = new List<string>();

            //字段名sql语句
            string sqlStrGetTableFieldName = "select COLUMN_NAME from information_schema.columns where table_name=@tableName and table_schema=@schema and COLUMN_NAME!='ID' order by ordinal_position";
            // Table and schema are bound as values here because they are compared as strings in
            // information_schema, not used as identifiers.
            MySqlCommand mysqlCommand1 = new MySqlCommand(sqlStrGetTableFieldName, conn);
            mysqlCommand1.Parameters.AddWithValue("@tableName", sheetname);
            mysqlCommand1.Parameters.AddWithValue("@schema", SQLname);

            try
            {
                conn.Open();

                //执行字段名查询语句
                MySqlDataReader fieldNamereader = mysqlCommand1.ExecuteReader();

                //根据查询结果，存储表字段到集合
                if (fieldNamereader.HasRows)
                {
                    while (fieldNamereader.Read())
                    {
                        string fieldName = fieldNamereader.GetString(0);
                        fieldlistInDb.Add(fieldName);

                    }

                }

                fieldNamereader.Close();
                conn.Close();
                //返回字段集合
                return fieldlistInDb;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "GetTableFieldNameListFromMysql" + SQLname + sheetname);
                return fieldlistInDb;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 检测MySQL服务器状态方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <returns>检测到连接正常返回true,检测到连接异常返回false</returns>
        public static bool MySQLStatus(string SQLname)
        {
            // Returns true only when a connection to the named database opens. Only MySqlException
            // is caught, so other exception types from Open reach the caller. The Dispose in
            // finally runs in every case.
            bool status = false;
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {

                conn.Open();
                status = true;
                conn.Close();
                return status;
            }
            catch (MySqlException ex)//try catch捕获异常比OpenConnection()判断效率低
            {
                WriteLogMySQL(Logpath, ex.ToString() + "请确保MySQL服务器已经启动");
                status = false;
                conn.Close();
                return status;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 批量插入数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="SheetName">MySQL数据库名表名</param>
        /// <param name="SQLStringList">批量插入数据集合变量</param>
        public static void BatchSQL(string SQLname, string SheetName, List<string> SQLStringList)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            //获取表名的字段名sql语句
            string sqlStrGetTableFieldName = "select COLUMN_NAME from information_schema.columns where table_name=@tableName and table_schema=@schema and COLUMN_NAME!='ID' order by ordinal_position";
            // Inserts many rows, each given as comma-separated text, over one connection inside a
            // transaction. Columns come from information_schema, minus a column named ID, and are
            // backquoted. Each text is split on commas and bound as @v parameters in that column
            // order. Just before the last commit, KeepDateList receives every row and its Id.
            // Failures are logged and stop the batch.
            List<string> fieldlistInDb = new List<string>();

            MySqlCommand mysqlCommand1 = new MySqlCommand(sqlStrGetTableFieldName, conn);
            mysqlCommand1.Parameters.AddWithValue("@tableName", SheetName);
            mysqlCommand1.Parameters.AddWithValue("@schema", SQLname);

            try
            {
                conn.Open();

                MySqlDataReader fieldNamereader = mysqlCommand1.ExecuteReader();

                //获取表格的字段名集合
                if (fieldNamereader.HasRows)
                {
                    while (fieldNamereader.Read())
                    {
                        string fieldName = fieldNamereader.GetString(0);
                        fieldlistInDb.Add(fieldName);
                    }
                }
                fieldNamereader.Close();

                //字段名处理
                string backQuoteString = string.Join(",", fieldlistInDb.ToArray());
                // For example, columns a and b become a`,`b and then `a`,`b`. The two Replace
                // calls that follow match the whole string, so they only add the first and last
                // backquote.
                string backQuoteString1 = backQuoteString.Replace(",", "`,`");
                string backQuoteString2 = backQuoteString1.Replace(backQuoteString1, "`" + backQuoteString1);
                string backQuoteString3 = backQuoteString2.Replace(backQuoteString2, backQuoteString2 + "`");

                List<string> SQLStringList1 = new List<string>();
                List<string[]> SQLValueList = new List<string[]>();
                List<long> ids = new List<long>();
                //字段数据的insert 语句逐条转换为完整字符串
                for (int i=0;i< SQLStringList.Count;i++)
                {
                    // Unlike WriteInverterDataToMysql, an empty value is bound here as an empty
                    // string rather than DBNull, and the text null stays text.
                    string[] values = SQLStringList[i].Split(',');
                    string[] valueParams = new string[values.Length];
                    for (int k = 0; k < values.Length; k++)
                    {
                        valueParams[k] = "@v" + k;
                    }
                    // Every row gets its own statement text, but the placeholder names restart at
                    // @v0 each time, which is why Parameters is cleared before each row.
                    string SQLString = "insert into " + SheetName + " (" + backQuoteString3 + ")values (" + string.Join(",", valueParams) + ")";
                    SQLStringList1.Add(SQLString);
                    SQLValueList.Add(values);
                }
            


                MySqlCommand myCmd = new MySqlCommand();

                myCmd.Connection = conn;

                MySqlTransaction myTrans;

                // The inserts and the datelist update run inside this transaction, so in a
                // single-commit batch they are committed together.
                myTrans = conn.BeginTransaction();

                myCmd.Transaction = myTrans;

                for (int i = 0; i < SQLStringList1.Count; i++)
                {
                    string SQLString = SQLStringList1[i].ToString();

                    if (SQLString.Trim().Length > 1)
                    {

                        myCmd.CommandText = SQLString;
                        myCmd.Parameters.Clear();
                        for (int k = 0; k < SQLValueList[i].Length; k++)
                        {
                            myCmd.Parameters.AddWithValue("@v" + k, SQLValueList[i][k]);
                        }

                        myCmd.ExecuteNonQuery();
                        // LastInsertedId is read right after each insert, so ids[k] is the Id of
                        // row k. KeepDateList depends on this pairing.
                        ids.Add(myCmd.LastInsertedId);

                    }
                    // With one row, index 0 commits. With more rows, index 0 never commits on its
                    // own, and commits fall at positive multiples of 1500 and at the last index.
                    // For example, three rows commit once, at index 2, after all three inserts.
                    if (i > 0 || SQLStringList1.Count == 1)
                    {
                        if (i % 1500 == 0 || i == SQLStringList1.Count - 1)
                        {
                            // 最后一批与整批的日期列表一起提交
                            if (i == SQLStringList1.Count - 1) { KeepDateList(conn, myTrans, SheetName, SQLValueList, ids); }
                            // At the last index KeepDateList receives the whole list of rows and
                            // Ids, so its datelist changes commit together with the last rows.
                            myTrans.Commit();
                            myTrans = conn.BeginTransaction();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closing the connection discards whatever the open transaction holds, including
                // the datelist changes if the failure came while they ran.
                conn.Close();
                string errorString = ex.ToString() + SQLname + SheetName;
                WriteLogMySQL(Logpath, "BatchSQL," + errorString + "," + ex.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }


        }

        //日期列表datelist按表号(data3)记录的月表：网页readDatesFromYM的编号0..7
        static readonly string[] DateListTables = { "realdata", "realdata_blm", "realdata_slm", "realdata_alm", "userdefined", "inverterfaultrecord", "infeedfaultrecord", "eventrecord" };
        /// <summary>
        /// One lock object is shared by every call of KeepDateList, whichever table the call
        /// writes.
        /// </summary>
        static readonly object DateListLock = new object();

        /// <summary>
        /// 月表(表名+yyyy_MM)写入行后更新日期列表datelist：每天每表一行，日期为行的日期(第3列)，data1当天第一条Id，data2当天最后一条Id；trans为写入月表的事务(没有为null)
        /// </summary>
        static void KeepDateList(MySqlConnection conn, MySqlTransaction trans, string sheetName, List<string[]> rows, List<long> ids)
        {
            // The last seven characters are taken as the yyyy_MM suffix, and the rest must equal
            // an entry of DateListTables, whose index becomes the table number. Other names, such
            // as realdata_cu tables, leave the date list untouched. For example, realdata_slm plus
            // a suffix gives 2, and a name of seven characters or fewer gives -1.
            int table = sheetName.Length > 7 ? Array.IndexOf(DateListTables, sheetName.Substring(0, sheetName.Length - 7)) : -1;
            if (table < 0) { return; }
            //多个线程同时写入：锁住避免同一天写两行；Id先后不定，取最小和最大
            lock (DateListLock)
            {
                // rows and ids run in parallel in insert order. first marks the start of the
                // current run of rows that share one date. For example, dates d1, d1, d2 with Ids
                // 10, 11, 12 produce two updates: d1 with 10 to 11, and d2 with 12 to 12.
                for (int i = 0, first = 0; i < ids.Count; i++)
                {
                    //同一天的连续行合为一段
                    if (i < ids.Count - 1 && rows[i + 1][2] == rows[i][2]) { continue; }
                    // Adding 0 turns the stored values into numbers, so least and greatest compare
                    // Ids numerically. An existing day's range can only widen, never narrow.
                    MySqlCommand command = new MySqlCommand("update datelist set data1=least(data1+0,@first),data2=greatest(data2+0,@last) where 日期=@date and data3=@table", conn, trans);
                    command.Parameters.AddWithValue("@date", rows[i][2]);
                    command.Parameters.AddWithValue("@first", ids[first]);
                    command.Parameters.AddWithValue("@last", ids[i]);
                    // The table number is bound as text, the same form in which the insert below
                    // stores it in data3.
                    command.Parameters.AddWithValue("@table", table.ToString());
                    // By default, MySqlConnector reports the rows the WHERE matched, not the rows
                    // changed. A day that already has a row therefore counts 1 even when its
                    // values stay the same, and only a new day falls through to the insert.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        // The insert reuses the same command and parameters; only the text
                        // changes.
                        command.CommandText = "insert into datelist (日期,data1,data2,data3) values (@date,@first,@last,@table)";
                        command.ExecuteNonQuery();
                    }
                    command.Dispose();
                    first = i + 1;
                }
            }
        }

        /// <summary>
        /// 获取MySQL服务器安装路径方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <returns>返回MySQL服务器软件安装根目录路径</returns>
        public static string GetMySqlInstallPath(string SQLname)
        {
            //存储装置安装路径.程序默认在d盘安装，但实际可能不是
            string MysqlInstallPath = string.Empty;
            //获取MySQL装置根目录的SQL语句
            string sqlGetMysqlRoot = "select @@basedir as basePath from dual ";
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            // Returns the server's base directory from @@basedir with every forward slash replaced
            // by a backslash, or an empty string when the query fails.
            try
            {
                //执行sql语句
                MySqlCommand mysqlCommand = new MySqlCommand(sqlGetMysqlRoot, conn);
                conn.Open();
                //获取运行结果
                MySqlDataReader fieldNamereader = mysqlCommand.ExecuteReader();
                while (fieldNamereader.Read())
                {
                    MysqlInstallPath = fieldNamereader[0].ToString();//事实上只循环一次
                }
                fieldNamereader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, "GetMySqlInstallPath" + ex.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            // For example, a base path like C:/mysql/ becomes C:\mysql\. On failure the empty
            // string passes through unchanged.
            MysqlInstallPath = MysqlInstallPath.Replace("/", "\\");
            return MysqlInstallPath;

        }

        /// <summary>
        /// 删除实时数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="SQLRealDataList">实时数据表名集合</param>
        public static void DelRealData(string SQLname,string[] SQLRealDataList)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            // For each listed table, keeps only the rows of its two newest dates. It copies them
            // into a fresh table and swaps the names. Tables with two dates or fewer are left
            // alone. A failure while rebuilding a table is logged by the inner catch, and a
            // failure while reading dates ends the method.
            try
            {
                string[] RealdataTableDate = new string[SQLRealDataList.Count()];
                for (int j=0;j< SQLRealDataList.Count();j++)
                {
                    List<string> liu = new List<string>();
                    //获取字段值==日期的sql语句
                    RealdataTableDate[j] = "select distinct 日期 from " + SQLRealDataList[j] + " order by 日期 desc";
                    // Dates come back distinct and newest first by the column's sort order, so
                    // liu[0] and liu[1] are the two latest days.
                    MySqlCommand sqlRealData = new MySqlCommand(RealdataTableDate[j], conn);
                    conn.Open();
                    MySqlDataReader Datereader = sqlRealData.ExecuteReader();
                    while (Datereader.Read())
                    {

                        liu.Add(Datereader["日期"].ToString());
                    }
                    // The reader is still open, but closing the connection ends it, which frees
                    // the connection for the rebuild commands.
                    conn.Close();
                    //判断数据库存储数据天数大于2，说明存在过期数据
                    if (liu.Count>2)
                    {
                        //备份历史数据
                        try
                        {

                            conn.Open();

                            //创建新表
                            MySqlCommand command0 = new MySqlCommand("drop table if exists t_copy", conn);
                            // t_copy is a fixed work table name, so a copy left over from an
                            // earlier run is dropped first.
                            command0.ExecuteNonQuery();
                            // CREATE TABLE LIKE copies columns and indexes but no rows.
                            MySqlCommand command4 = new MySqlCommand("create table if not exists t_copy like " + SQLRealDataList[j], conn);
                            command4.ExecuteNonQuery();
                            conn.Close();

                            //拷贝最近两天数据到新表
                            conn.Open();
                            // Only rows from the two newest dates are copied. Everything older
                            // stays behind in the table that is dropped afterwards.
                            MySqlCommand command5 = new MySqlCommand($"insert into t_copy select * from {SQLRealDataList[j]} where 日期=@day0 or 日期=@day1", conn);
                            command5.Parameters.AddWithValue("@day0", liu[0]);
                            command5.Parameters.AddWithValue("@day1", liu[1]);
                            command5.CommandTimeout = 60 * 10; // 设置超时时间为 10 分钟
                            command5.ExecuteNonQuery();
                            conn.Close();
                            //用新表替换旧表
                            conn.Open();
                            // One RENAME TABLE statement swaps both names together, so the table
                            // name always points at either the old or the new table.
                            MySqlCommand command6 = new MySqlCommand("RENAME TABLE " + SQLRealDataList[j] + " TO t_old, t_copy TO " + SQLRealDataList[j], conn);
                            command6.ExecuteNonQuery();
                            conn.Close();

                            //删除旧表
                            conn.Open();
                            // t_old now holds the full former contents, including the days that
                            // were not kept, and is removed here.
                            MySqlCommand command3 = new MySqlCommand("DROP TABLE t_old", conn);
                            command3.ExecuteNonQuery();
                            conn.Close();

                        }
                        catch (Exception ex)
                        {
                            WriteLogMySQL(Logpath, ex?.ToString() + "备份数据库失败");
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, ex.ToString() + "DelRealData");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 查询某天内所有不为0的数据列表方法(有不为0的数据，可能为一个、也可能为两个)
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <param name="date">日期</param>
        /// <param name="fieldname">字段名</param>
        /// <returns>查询某天内所有不为0的数据列表但实际可能不会用到</returns>
        public static List<float> GetMaxInMysqlByDate(string SQLname, string sheetname, string DeviceName,string ObjName, string date, string fieldname)
        {
            // Reads one field from each row of the given device, inverter and date whose 变频器状态 is
            // '0', and returns the values as floats in server order. An empty list means no rows
            // matched or the query failed.
            List<float> Targets = new List<float>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {
                conn.Open();

                string invertstateString = "0";

                //读取某天指定变频器数据的sql查询语句
                MySqlCommand readCommand = new MySqlCommand("select * from (" + sheetname + ") where 设备名称=@deviceName and 变频器名称=@objName and 变频器状态='" + invertstateString + "' and 日期=@date", conn);
                // The fixed status value sits in the SQL text, while device, inverter and date are
                // bound as parameters.
                readCommand.Parameters.AddWithValue("@deviceName", DeviceName);
                readCommand.Parameters.AddWithValue("@objName", ObjName);
                readCommand.Parameters.AddWithValue("@date", date);
                //执行读取语句
                MySqlDataReader reader = readCommand.ExecuteReader();
                //存储字段数据
                while (reader.Read())
                {

                    // float.Parse uses the current culture, so the decimal separator must match
                    // it. A database null becomes empty text, which also fails to parse. Either
                    // failure ends the loop, and the values read before it are still returned
                    // after logging.
                    Targets.Add(float.Parse(reader[fieldname].ToString()));

                }
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "GetMaxInMysqlByDate" + ex.ToString() + sheetname + DeviceName + ObjName + date + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }


            return Targets;
        }

        /// <summary>
        /// 获取某表格某字段的日期列表方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <param name="fieldname">字段名</param>
        /// <returns>返回日期列表</returns>
        public static List<string> GetDateInMysqlByFieldname(string SQLname, string sheetname, string fieldname)
        {
            // Reads every row of the table and returns one field's text per row, duplicates
            // included, in the order the server returns them.
            List<string> Targets = new List<string>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {
                conn.Open();

                //读取表格全部数据的sql查询语句
                string ReadDateString = "select * from (" + sheetname + ")";
                //执行读取语句
                MySqlDataReader DateReader = new MySqlCommand(ReadDateString, conn).ExecuteReader();
                //存储字段数据
                while (DateReader.Read())
                {

                    // A database null becomes empty text. A field name the table lacks throws on
                    // the first row, and the empty list is returned after logging.
                    Targets.Add(DateReader[fieldname].ToString());

                }
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "GetDateInDbByDatemysql" + ex.ToString() + sheetname + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }


            return Targets;
        }

        /// <summary>
        /// 可获取指定变频器指定字段不重复的字段值数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <param name="DeviceName">设备名称</param>
        /// <param name="ObjName">变频器名称</param>
        /// <param name="fieldname">字段名称</param>
        /// <returns>不重复的字段值数据</returns>
        public static List<string> GetDataInMysqlByFieldname(string SQLname, string sheetname, string DeviceName, string ObjName, string fieldname)
        {
            // Returns the distinct values of one field for one device and inverter, largest first
            // by the column's sort order. The field name goes into the text both as the selected
            // column and as the sort key, so it must be a plain column name.
            List<string> Targets = new List<string>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {
                conn.Open();

                //读取不重复字段值的sql查询语句
                string ReadDateString = $"select distinct {fieldname} from  {sheetname} where 设备名称=@deviceName and 变频器名称=@objName order by {fieldname} desc";
                MySqlCommand readCommand = new MySqlCommand(ReadDateString, conn);
                readCommand.Parameters.AddWithValue("@deviceName", DeviceName);
                readCommand.Parameters.AddWithValue("@objName", ObjName);
                //执行读取语句
                MySqlDataReader DateReader = readCommand.ExecuteReader();
                //存储字段数据
                while (DateReader.Read())
                {

                    // The value is read back by the same name, which works because the result
                    // column takes the selected column's name.
                    Targets.Add(DateReader[fieldname].ToString());

                }
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "GetDateInMysqlByDate" + ex.ToString() + sheetname + DeviceName + ObjName + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }


            return Targets;
        }

        /// <summary>
        /// 获取指定变频器指定日期的字段值数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <param name="DeviceName">设备名称</param>
        /// <param name="ObjName">变频器名称</param>
        /// <param name="fieldname">字段名称</param>
        /// <param name="date">日期</param>
        /// <returns>字段值数据列表</returns>
        public static List<string> GetDateInMysqlByTime(string SQLname, string sheetname,string DeviceName,string ObjName, string fieldname,string date)
        {
            // Returns one field's text from each row of the given device, inverter and date, in
            // server order with duplicates kept. An empty list means no match, or a failure that
            // has been logged.
            List<string> Targets = new List<string>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {
                conn.Open();

                //读取某天指定变频器数据的sql查询语句
                string ReadDateString = "select * from (" + sheetname + ") where 设备名称=@deviceName and 变频器名称=@objName and 日期=@date";
                MySqlCommand readCommand = new MySqlCommand(ReadDateString, conn);
                readCommand.Parameters.AddWithValue("@deviceName", DeviceName);
                readCommand.Parameters.AddWithValue("@objName", ObjName);
                readCommand.Parameters.AddWithValue("@date", date);
                //执行读取语句
                MySqlDataReader DateReader = readCommand.ExecuteReader();
                //存储字段数据
                while (DateReader.Read())
                {

                    Targets.Add(DateReader[fieldname].ToString());

                }
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "GetDateInMysqlByDate" + ex.ToString() + sheetname + DeviceName + ObjName + fieldname+date);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }


            return Targets;
        }

        /// <summary>
        /// 单一表格某字段数据获取方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <param name="DeviceName">设备名称</param>
        /// <param name="ObjName">变频器名称</param>
        /// <param name="date">日期</param>
        /// <param name="fieldname">字段名</param>
        /// <returns>字段数据列表</returns>
        public static List<float> GetListForPerformancemysql(string SQLname, string sheetname, string DeviceName, string ObjName, string date,string fieldname)
        {
            // Runs the same kind of query and parsing as GetMaxInMysqlByDate. The status filter
            // appears twice with the same value '0', which selects the same rows as a single
            // filter.
            List<float> Targets = new List<float>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            try
            {

                conn.Open();

                string invertstateString = "0";

                //读取某天非零的最大数据的sql查询语句
                MySqlCommand readCommand = new MySqlCommand("select * from (" + sheetname + ") where 设备名称=@deviceName and 变频器名称=@objName and 变频器状态='" + invertstateString + "' and 日期=@date and 变频器状态='0'", conn);
                readCommand.Parameters.AddWithValue("@deviceName", DeviceName);
                readCommand.Parameters.AddWithValue("@objName", ObjName);
                readCommand.Parameters.AddWithValue("@date", date);
                MySqlDataReader sqlreader = readCommand.ExecuteReader();
                //存储实时数据
                while (sqlreader.Read())
                {
                        // Parsing stops at the first value float.Parse rejects, and the values
                        // read up to that point are returned.
                        Targets.Add(float.Parse(sqlreader[fieldname].ToString()));
                }
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "GetListForPerformancemysql" + ex.ToString() + sheetname + DeviceName + ObjName + date + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return Targets;
        }

        /// <summary>
        /// 获取数据库表格数据天数方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <returns>数据库表格数据天数</returns>
        public static MySQLReturnDate GetDateFromMySQL(string SQLname, string sheetname)
        {
            // Lists the table's distinct dates newest first. When there are more than two, it
            // stores the newest as LastDay, the oldest as FirstDay and the whole days between them
            // as DateDiff.
            MySQLReturnDate m_MySQLReturnDate = new MySQLReturnDate();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            //降序排序日期
            string query1 = "select distinct 日期 from " + sheetname + " order by 日期 desc";
            List<string> times = new List<string>();

            try
            {
                conn.Open();
                //使用表格降序排序日期
                MySqlDataReader reader = new MySqlCommand(query1, conn).ExecuteReader();
                while (reader.Read())
                {
                    times.Add(reader["日期"].ToString());

                }
                // With two dates or fewer, both strings stay null. Convert.ToDateTime turns null
                // into DateTime.MinValue, so DateDiff comes out 0.
                if (times.Count > 2)
                {
                    m_MySQLReturnDate.LastDay = times[0];
                    m_MySQLReturnDate.FirstDay = times[times.Count - 1];

                }
                //计算天数差,将字符串日期转换为DateTime日期格式，减法获取天数差
                DateTime dateTime = Convert.ToDateTime(m_MySQLReturnDate.LastDay);
                DateTime dateTime2 = Convert.ToDateTime(m_MySQLReturnDate.FirstDay);
                TimeSpan span3 = dateTime2.Subtract(dateTime);
                // Duration makes the difference positive whatever order the two dates come in. For
                // example, three days whose newest lies two days after the oldest give DateDiff 2.
                // Days counts whole days and cuts off any remainder.
                span3 = span3.Duration();
                m_MySQLReturnDate.DateDiff = span3.Days;

                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, ex.ToString() + "GetDateFromMySQL 获取日期数据失败");

            }
            finally
            {
                conn.Close();
            }
            return m_MySQLReturnDate;
        }

        /// <summary>
        /// 获取数据库表格数据天数方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="sheetname">MySQL数据库名表名</param>
        /// <returns>数据库表格数据天数</returns>
        public static MySQLReturnDate SQLDataExistDay(string SQLname, string Sheetname)
        {
            // Reads the dates of the rows with the highest and the lowest Id and returns them as
            // LastDay and FirstDay with the whole days between them. An empty table returns the
            // default struct.
            MySQLReturnDate m_MySQLReturnDate = new MySQLReturnDate();
            string ConnectionStr = $"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};";
            MySqlConnection conn = new MySqlConnection(ConnectionStr);
            string query1 = "SELECT 日期 FROM " + Sheetname + "" + " ORDER BY Id DESC LIMIT 1";
            string query2 = "SELECT 日期 FROM " + Sheetname + "" + " ORDER BY Id ASC LIMIT 1";

            try
            {
                // The adapters get the connection string and open connections of their own. This
                // Open only checks that the server is reachable before they run.
                conn.Open();
                //获取更远以前的一天
                MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(query1, ConnectionStr);
                DataSet set = new DataSet();
                // Filling without a table name uses the default table. The second Fill below
                // appends its row to the same table, so Rows[0] is the newest date and Rows[1] the
                // oldest.
                sqlAdapter.Fill(set);
                //查询有效，但数据为空时为0
                if (set.Tables[0].Rows.Count > 0)
                {
                    string lastdataDatebase = set.Tables[0].Rows[0][0].ToString();

                    sqlAdapter = new MySqlDataAdapter(query2, ConnectionStr);
                    sqlAdapter.Fill(set);

                    // A table with a single row still gives two rows here, the same date twice,
                    // and therefore DateDiff 0.
                    if (set.Tables[0].Rows.Count > 1)
                    {
                        string frontdataDatebase = set.Tables[0].Rows[1][0].ToString();
                        DateTime dateTime = Convert.ToDateTime(lastdataDatebase);
                        DateTime dateTime2 = Convert.ToDateTime(frontdataDatebase);
                        m_MySQLReturnDate.FirstDay = frontdataDatebase;
                        m_MySQLReturnDate.LastDay = lastdataDatebase;
                        TimeSpan span3 = dateTime2.Subtract(dateTime);
                        span3 = span3.Duration();
                        m_MySQLReturnDate.DateDiff = span3.Days;
                    }


                }
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, ex.ToString() + "，SQLDataExistDay获取日期数据失败");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            return m_MySQLReturnDate;
        }

        /// <summary>
        /// 删数据表格数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <param name="date">数据日期</param>
        /// <returns>true表示数据删除成功，false表示数据删除失败</returns>
        public static bool DelSQLRealData(string SQLname, string Sheetname, MySQLReturnDate date)
        {
            bool DeleteSuccess = false;
            //要删除的数据天数
            int DelDate = date.DelDays;
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

           
            // Deletes every row whose date lies between FirstDay and FirstDay plus DelDays, both
            // ends included, and returns true if the statement ran. FirstDay is parsed before the
            // try, so text that Convert.ToDateTime cannot read throws to the caller instead of
            // being logged. For example, DelDays 3 removes four days: FirstDay and the three after
            // it.
            DateTime DateTime1 = Convert.ToDateTime(date.FirstDay);
            // The / in a custom format stands for the current culture's date separator, so the
            // text contains slashes only where that separator is a slash.
            string DateBeforeDel = DateTime1.AddDays(DelDate).ToString("yyyy/MM/dd");

            try
            {
                string sqlstr = "delete  from " + Sheetname + " where 日期 between @firstDay and @dateBeforeDel";
                conn.Open();
                MySqlCommand mysqlSmmand = new MySqlCommand(sqlstr, conn);
                mysqlSmmand.Parameters.AddWithValue("@firstDay", date.FirstDay);
                mysqlSmmand.Parameters.AddWithValue("@dateBeforeDel", DateBeforeDel);
                // 60 * 10000 is 600000 seconds, so the client does not time out even on a very
                // large delete.
                mysqlSmmand.CommandTimeout = 60 * 10000;
                mysqlSmmand.ExecuteNonQuery();
                conn.Close();
                DeleteSuccess=true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，DelSQLRealData删除数据失败");
                DeleteSuccess=false;
                conn.Close();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            return DeleteSuccess;
        }


        /// <summary>
        /// 删除某字段中的某值数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <param name="filedname">表格字段名</param>
        /// <param name="filednamevalue">某字段下的某值</param>
        /// <param name="simotion">是否Simotion，方法入参含义相反</param>
        public static void DelSQLFiledvalue(string SQLname, string Sheetname, string filedname, string filednamevalue,string simotion)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            try
            {
                // Deletes rows where the named field equals the value. The deletion is limited
                // either to rows whose 功率单元类型 is 'Simotion' or to all other rows, depending on
                // whether simotion equals that word exactly.
                string sqlstr = "";

                if (simotion == "Simotion")
                {
                    sqlstr = $"delete  from {Sheetname} where  {filedname} = @filednamevalue and 功率单元类型 = 'Simotion' ";
                }
                else
                {
                    // In SQL, != is not true for a null 功率单元类型, so rows without a type are deleted
                    // by neither branch.
                    sqlstr = $"delete  from {Sheetname} where  {filedname} = @filednamevalue and 功率单元类型 != 'Simotion' ";
                }
                conn.Open();
                MySqlCommand mysqlCommand = new MySqlCommand(sqlstr, conn);
                mysqlCommand.Parameters.AddWithValue("@filednamevalue", filednamevalue);
                mysqlCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，删除字段数据失败");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 删除变频器状态为0的错误数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">表名</param>
        /// <param name="date">数据日期</param>
        public static void DelWrongStatus(string SQLname, string Sheetname, string date)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            try
            {
                // between @date and @date matches that one date only. Rows match only when the
                // status word is the text '0'.
                string sqlstr = $"delete  from {Sheetname} where 日期  between @date and @date and 状态字='0'";
                conn.Open();
                MySqlCommand mysqlSmmand = new MySqlCommand(sqlstr, conn);
                mysqlSmmand.Parameters.AddWithValue("@date", date);
                // 60 * 1000 is 60000 seconds.
                mysqlSmmand.CommandTimeout = 60 * 1000;
                mysqlSmmand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + ",删除错误状态数据");
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

        }

        /// <summary>
        /// 更新表格有效天数方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <param name="filedname">表格字段名</param>
        /// <param name="keyname">表格唯一标识名</param>
        /// <param name="value">表格数据值</param>
        public static void UpdateLifeDays(string SQLname, string Sheetname, string filedname, string keyname, string value)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            try
            {
                // Sets one named field of the row whose id equals keyname. When no row matches,
                // nothing changes and no error is raised.
                string sqlstr = $"update {Sheetname} set {filedname}=@value where id=@keyname";
                conn.Open();
                MySqlCommand mysqlcommand = new MySqlCommand(sqlstr, conn);
                mysqlcommand.Parameters.AddWithValue("@value", value);
                mysqlcommand.Parameters.AddWithValue("@keyname", keyname);
                mysqlcommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，更新有效天数失败," + SQLname + "," + Sheetname + "," + filedname + "," + keyname + "," + value);
                conn.Close();
            }
            finally
            {
                //关闭数据库
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 获取数据表格记录日期数据方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <returns>数据表格记录日期数据</returns>
        public static string GetDateForSendDatarecord(string SQLname, string Sheetname)
        {
            // Returns the date of the row with the highest Id. An empty table makes Rows[0] throw,
            // which is logged, and the result stays an empty string.
            string DateDiff = "";

            //连接数据库
            string ConnectionStr = $"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};";
            MySqlConnection conn = new MySqlConnection(ConnectionStr);

            //获取最新日期的sql语句
            string query1 = "SELECT 日期 FROM " + Sheetname + "" + " ORDER BY Id DESC LIMIT 1";


            try
            {
                conn.Open();
                //获取最新日期
                MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(query1, ConnectionStr);
                DataSet set = new DataSet();
                sqlAdapter.Fill(set);
                DateDiff = set.Tables[0].Rows[0][0].ToString();

                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath,"获取datarecord记录日期，" + ex.ToString());
                conn.Close();
            }
            return DateDiff;
        }

        /// <summary>
        /// 获取数据库表格天数方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <returns>数据库表格天数</returns>
        public static string GetDateForSendRealdatarecord(string SQLname, string Sheetname)
        {
            // Returns the date of the row with the lowest Id. An empty table is logged and gives
            // an empty string, and so does a failed query.
            string LastDay1 = "";

            //启动数据库
            string ConnectionStr = $"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};";
            MySqlConnection conn = new MySqlConnection(ConnectionStr);

            //获取较远以前一天的sql
            string query1 = "SELECT 日期 FROM " + Sheetname + "" + " ORDER BY Id ASC LIMIT 1";


            try
            {
                conn.Open();
                //获取较远以前的一天
                MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(query1, ConnectionStr);
                DataSet set = new DataSet();
                sqlAdapter.Fill(set);

                //防踩；要先判空
                if (set.Tables[0].Rows.Count > 0)
                {
                    LastDay1 = set.Tables[0].Rows[0][0].ToString();
                }
                else
                {
                    WriteLogMySQL(Logpath, "获取数据库日期最远一天，数据为空" + Sheetname);
                } 

                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "获取数据库日期最远一天，" + Sheetname + "," + ex.ToString());
                conn.Close();
            }



            return LastDay1;
        }

        /// <summary>
        /// 获取数据表格记录数据方法(实际只会用到一条记录数据)
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <param name="date">日期</param>
        /// <returns>返回数据表格记录数据DataTable</returns>
        public static DataTable GetDatarecord(string SQLname, string Sheetname, string date)
        {
            // Returns every row with the given date, or an empty table on failure.
            DataTable Datarecord_dt = new DataTable();
            //启动数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            //获取特定日期的数据SQL
            string query3 = $"SELECT * FROM {Sheetname} where 日期=@date";
            //执行sql
            try
            {

                // conn is never opened here. Fill opens it for the query and closes it again
                // afterwards.
                MySqlDataAdapter sqlAdapter3 = new MySqlDataAdapter(query3, conn);
                sqlAdapter3.SelectCommand.Parameters.AddWithValue("@date", date);
                DataSet set3 = new DataSet();
                ////填充数据到数据集
                sqlAdapter3.Fill(set3, Sheetname);
                //遍历表格每一列字段
                string[] ColumnsArray = new string[set3.Tables[Sheetname].Rows.Count];
                for (int i = 0; i < set3.Tables[Sheetname].Rows.Count; i++)
                {
                    ColumnsArray[i] = set3.Tables[Sheetname].Rows[i][2].ToString();
                }

                Datarecord_dt = set3.Tables[0];
                conn.Close();
            }
            catch (Exception ex)
            {

                WriteLogMySQL(Logpath, "获取datarecord数据失败，" + ex?.ToString());
            }
            return Datarecord_dt;
        }

        /// <summary>
        /// 清空数据表格方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <returns>true表示清空成功，false表示清空失败</returns>
        public static bool TruncateTable(string SQLname,string Sheetname)
        {
            // Empties the table with TRUNCATE, which removes all rows and resets its
            // auto-increment counter, and returns whether the statement ran.
            bool result = false;
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            //清空数据表字段数据的SQL
            string sqlstrTrunc = "truncate table " + Sheetname;
            try
            {
                conn.Open();
                MySqlCommand mysqlTrunc = new MySqlCommand(sqlstrTrunc, conn);
                mysqlTrunc.ExecuteNonQuery();
                conn.Close();
                result = true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，删除表格失败" + Sheetname);
                conn.Close();
                result = false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// 建立新表方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">MySQL数据库名表名</param>
        /// <param name="OldSheetname">旧表名</param>
        public static void CreatNewTable(string SQLname, string Sheetname, string OldSheetname)
        {
            //先生成当月记录表
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password={SQLrootPassword};database={SQLname};");


            // Connects as root with SQLrootPassword instead of the normal user, and copies the
            // structure of OldSheetname, without rows, into a new table. If the name already
            // exists, CREATE TABLE fails, the error is logged and nothing changes.
            try
            {
                conn.Open();
                MySqlCommand command1 = new MySqlCommand($"CREATE TABLE {Sheetname} like {OldSheetname} ;", conn);
                command1.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，新建备份表格失败" + Sheetname);
                conn.Close();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

        }

        /// <summary>
        /// 以编程模式创建未来12个月表格方法
        /// </summary>
        /// <param name="SheetName">原表名</param>
        public static void CreatNewTableOneYear(string SheetName)
        {
            //创建存储表名的集合
            List<string> newTablenames = new List<string>();
            //根据当前日期创建新的表名
            for (int i = 0; i < 12; i++)
            {
                // Formatting as yyyy_MM_dd and keeping seven characters yields yyyy_MM. Starting
                // in month M, the names carry the suffixes of M through M+11. AddMonths moves by
                // calendar month, so clamping the day never skips a month.
                newTablenames.Add(SheetName + DateTime.Now.AddMonths(i).ToString("yyyy_MM_dd").Substring(0, 7));

            }


            //创建之前判断是否存在表格，没有就创建
            for (int i = 0; i < 12; i++)
            {
                // Tables are looked up and created in Program.SQLname, not in a database passed by
                // the caller.
                GetTableData liu = GetAllTableName(Program.SQLname, newTablenames[i]);
                // When the table listing fails, ContainSheetName is false, so creation is
                // attempted. For a table that already exists, that attempt fails with a logged
                // error.
                if (liu.ContainSheetName == false)//不包含提交的表名
                {
                    //如果表格不存在，则创建表格
                    CreatNewTable(Program.SQLname, newTablenames[i], SheetName);
                }
            }
        }

        /// <summary>
        /// 删除历史数据库保留近6个月方法
        /// </summary>
        /// <param name="SheetName">表名</param>
        /// <param name="StayMonthNumber">保留月数</param>
        public static void DelHistoryTable(string SheetName, int StayMonthNumber)
        {
            // 获取所有表名
            List<string> dbTableNames = new List<string>();

            string BeforeTablenames = "";
            // For example, StayMonthNumber 6 in month M gives a cutoff name of SheetName plus the
            // suffix of M-6.
            BeforeTablenames = SheetName + DateTime.Now.AddMonths(-StayMonthNumber).ToString("yyyy_MM_dd").Substring(0, 7);

            //SheetName有变频器数据和实时数据，比较难缓慢，比如“A_GlableData.LowSecondData”会和“A_GlableData.LowSecondDataAlarm”一起被清理
            GetTableData liu = new GetTableData();
            // Tables are dropped only when the cutoff month's table exists. Without it, nothing is
            // dropped.
            liu = GetAllTableName(Program.SQLname, BeforeTablenames);
            //存储删除表名集合
            if (liu.ContainSheetName == true)
            {
                //完全匹配是变频器数据表{SheetName =“LowSecondData”}，比较精确
                for (int i = 0; i < liu.TableNumber; i++)
                {
                    // Matches names beginning with SheetName followed by the first two digits of
                    // the current year, such as "realdata20". A name like "LowSecondDataAlarm2024_05"
                    // does not begin with "LowSecondData20", so it is not matched.
                    if (liu.TableNames[i].StartsWith(SheetName + DateTime.Now.ToString("yyyy_MM_dd").Substring(0, 2)))
                    {
                        dbTableNames.Add(liu.TableNames[i]);
                    }
                }

                // Tables are dropped in the order SHOW TABLES listed them until the cutoff name
                // appears. With yyyy_MM suffixes, name order is oldest first, and the cutoff table
                // and everything after it are kept. For example, tables for M-8, M-7, M-6 and M-5
                // with cutoff M-6 lose M-8 and M-7.
                for (int j = 0; j < dbTableNames.Count; j++)
                {

                    if (dbTableNames[j] == BeforeTablenames)
                    {
                        break;
                    }

                    WriteLogMySQL(Program.LogPath, "删除数据库：" + dbTableNames[j]);
                    DropTable(Program.SQLname, dbTableNames[j]);



                }
            }
        }

        /// <summary>
        /// 获取所有表格数据
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="SheetName">MySQL数据库名表名</param>
        /// <returns>返回表名集合</returns>
        public static GetTableData GetAllTableName(string SQLname, string SheetName)
        {
            //查询表
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password={SQLrootPassword};database={SQLname};");
            //返回表格数据
            GetTableData getTableData = new GetTableData();
            // Lists every table of the database with SHOW TABLES as root and notes whether one is
            // named exactly SheetName. On failure the struct keeps ContainSheetName false,
            // TableNumber 0 and TableNames null, so callers must check ContainSheetName before
            // reading TableNames.
            getTableData.ContainSheetName = false;

            try
            {

                conn.Open();


                List<string> dbTableNames = new List<string>();
                MySqlDataReader tableNamereader = new MySqlCommand("show tables", conn).ExecuteReader();
                if (tableNamereader.HasRows)
                {
                    dbTableNames = new List<string>();
                    while (tableNamereader.Read())
                    {
                        string tableName = tableNamereader.GetString(0);

                        // The comparison is exact and case-sensitive in C#, whatever rules the
                        // server applies to names.
                        if (tableName == SheetName)
                        {
                            getTableData.ContainSheetName = true;
                        }
                        dbTableNames.Add(tableName);

                    }

                }

                getTableData.TableNames = dbTableNames;
                getTableData.TableNumber = dbTableNames.Count;


                tableNamereader.Close();
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，获取所有表名失败");
                conn.Close();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }


            return getTableData;
        }

        /// <summary>
        /// 拷贝表格方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">新表名</param>
        /// <param name="OldSheetname">原表名</param>
        public static bool CopyTable(string SQLname, string Sheetname, string OldSheetname)
        {
            // Appends all rows of OldSheetname to Sheetname with INSERT ... SELECT over the old
            // table's columns, minus one named ID, so no ID values are copied. The target needs
            // columns with the same names. Returns true if the statement ran. If the column lookup
            // failed, the list is empty, () appears in the SQL and the statement fails.
            bool result = false;
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            List<string> fieldlistInDb = new List<string>();//不要使用全局的集合变量来存储数据
            try
            {
                //获取旧表名的表字段
                fieldlistInDb = GetTableFieldNameListFromMysql(SQLname, OldSheetname);
                //拷贝旧表名的字段
                string arrayColmn = string.Join(",", fieldlistInDb.ToArray());

                conn.Open();
                ////核心代码
                MySqlCommand command4 = new MySqlCommand($"INSERT INTO {Sheetname} ({arrayColmn}) SELECT {arrayColmn} FROM {OldSheetname}   ", conn);
                command4.CommandTimeout = 60 * 10000;
                command4.ExecuteNonQuery();

                conn.Close();
                result = true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，拷贝表格失败"+ Sheetname);
                conn.Close();
                result = false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// 拷贝表格方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">新表名</param>
        /// <param name="OldSheetname">原表名</param>
        /// <param name="Date">日期</param>
        public static bool CopyTableToday(string SQLname, string Sheetname, string OldSheetname,string Date)
        {
            // Works like CopyTable, but copies only the rows whose 日期 equals Date.
            bool result = false;
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            List<string> fieldlistInDb = new List<string>();//不要使用全局的集合变量来存储数据
            try
            {
                //获取旧表名的表字段
                fieldlistInDb = GetTableFieldNameListFromMysql(SQLname, OldSheetname);
                //拷贝旧表名的字段
                string arrayColmn = string.Join(",", fieldlistInDb.ToArray());

                conn.Open();
                ////核心代码
                MySqlCommand command4 = new MySqlCommand($"INSERT INTO {Sheetname} ({arrayColmn}) SELECT {arrayColmn} FROM {OldSheetname} where 日期=@date  ", conn);
                command4.Parameters.AddWithValue("@date", Date);
                command4.CommandTimeout = 60 * 10000;
                command4.ExecuteNonQuery();

                conn.Close();
                result = true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，拷贝表格失败" + Sheetname);
                conn.Close();
                result = false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// 拷贝表格方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="Sheetname">新表名</param>
        /// <param name="OldSheetname">原表名</param>
        public static void CopyTable1(string SQLname, string Sheetname, string OldSheetname)
        {
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");
            
                 # region CopyTable1部分
            // Moves all rows through a file on the server. The old table is written out with INTO
            // OUTFILE, read into the new table with LOAD DATA INFILE, and the file is deleted
            // afterwards. Both steps cover every column in order, id included, so the new table
            // needs the same column layout, such as CREATE TABLE LIKE gives. The server's
            // secure_file_priv setting must allow this folder.
            try
            {
                conn.Open();
                // The single quotes are part of the value because the path goes straight into the
                // SQL as a string literal.
                string filePath = "'c:/mysql/mysql.txt'";

                // INTO OUTFILE writes on the MySQL server host and refuses an existing file. LOAD
                // DATA INFILE below reads from that same host. Forward slashes: a backslash in the
                // SQL text would be taken as an escape.
                MySqlCommand command2 = new MySqlCommand($"select * from {OldSheetname} into outfile {filePath}", conn);
                command2.CommandTimeout = 60 * 10000;
                command2.ExecuteNonQuery();


                MySqlCommand command3 = new MySqlCommand($"load data infile " + filePath + " into table " + Sheetname, conn);
                command3.CommandTimeout = 60 * 10000;
                command3.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "，拷贝表格失败" + Sheetname);
                conn.Close();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
                // The export file, on this host when the server runs here (localhost on Windows).
                if (File.Exists("c:/mysql/mysql.txt"))
                {
                    File.Delete("c:/mysql/mysql.txt");
                }

            }
         

            #endregion
        }

        /// <summary>
        /// 获取实时数据集合方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="SheetName">MySQL数据库名表名</param>
        /// <returns>返回实时数据集合</returns>
        public static List<string> GetRealdataDate(string SQLname, string SheetName)
        {
            //返回实时数据集合
            List<string> strList = new List<string>();
            //连接数据库
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user={user};password={SQLpassword};database={SQLname};");

            // Returns the table's distinct dates in no requested order, or an empty list on
            // failure. GetString requires the column to come back as text.
            try
            {
                conn.Open();


                MySqlDataReader dateNamereader = new MySqlCommand("select distinct 日期 from " + SheetName + ";", conn).ExecuteReader();
                if (dateNamereader.HasRows)
                {
                    strList = new List<string>();
                    while (dateNamereader.Read())
                    {
                        string realtimeDate = dateNamereader.GetString(0);

                        strList.Add(realtimeDate);

                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Program.LogPath, "获取实时数据天数" + ex?.ToString());
                conn.Close();
            }
            return strList;


        }

        /// <summary>
        /// 丢弃数据表格方法
        /// </summary>
        /// <param name="SQLname">MySQL数据库名</param>
        /// <param name="SheetName">MySQL数据库名表名</param>
        public static void DropTable(string SQLname, string SheetName)
        {
            //查询表
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password={SQLrootPassword};database={SQLname};");
            // Drops the table as root and logs the executed statement. A missing table makes DROP
            // fail, and that failure is logged with the table name.
            try
            {

                conn.Open();

                string sqlstr = "drop table " + SheetName;

                MySqlCommand mysqldrop = new MySqlCommand(sqlstr, conn);
                mysqldrop.ExecuteNonQuery();

                conn.Close();
                WriteLogMySQL(Program.LogPath, sqlstr);
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Program.LogPath, "丢弃表格失败：" + SheetName + ex?.ToString());
                conn.Close();
            }
        }


        //防止记录下来的是重复无效数据
        public static string SQLinfo = "";
        /// <summary>
        /// 将程序日志信息写入数据库日志方法
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="info">信息</param>
        public static void WriteLogMySQL(string path, string info)
        {
            // Only an immediate repeat is suppressed. A, B, A writes all three lines. The same file
            // as MethodLibrary.WriteLog, so the same lock.
            lock (MethodLibrary.LogLock)
            if (SQLinfo != info)
            {
                // Appends one line to Data_ plus the current date .txt in the given folder,
                // creating the folder when needed. SQLinfo changes only after the write, so a
                // message whose write threw is not treated as written. I/O exceptions leave this
                // method, and when it was called from a catch block they reach that caller's
                // caller.
                string folder = path;

                string filePath = $"Data_{DateTime.Now:yyyyMMdd}.txt";

                // The two slashes join folder and file name. Both Windows and Linux read repeated
                // separators as one.
                filePath = folder + "//" + filePath;

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                FileStream fs;

                // An existing file is opened for appending and shared for reading and writing. A
                // new file is created without sharing.
                if (System.IO.File.Exists(filePath))
                {
                    fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                else
                {
                    fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                }

                // On .NET Core, Encoding.Default is UTF-8, so the Chinese text in the messages is
                // written as UTF-8.
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);

                // The time uses dashes, HH-mm-ss, not colons.
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "   " + "---" + "   " + info);

                sw.Close();
                fs.Close();
                SQLinfo = info;
            }
        }

        /// <summary>
        /// 变频器的表格数据
        /// </summary>
        public struct GetTableData
        {
            //是否包含表名
            public bool ContainSheetName;
            //表格个数
            public int TableNumber;//表格名称
            /// <summary>
            /// Null unless GetAllTableName read the table list successfully. TableNumber equals its
            /// Count when it is set.
            /// </summary>
            public List<string> TableNames;

        }

        /// <summary>
        /// 变频器的表格数据日期数据
        /// </summary>
        public struct MySQLReturnDate
        {
            //最近日期
            public string LastDay;
            //最远日期
            public string FirstDay;
            //表格数据天数（变频器的表格数据最近日期和最远日期之差）
            public int DateDiff;
            //保留天数（有效天数）
            public int DelDays;
        }
    }
}
