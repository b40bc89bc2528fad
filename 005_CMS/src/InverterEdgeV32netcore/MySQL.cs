/*
 * Moves inverter readings between the program and a MySQL server through static helpers. Each
 * helper builds its own connection from the shared SQLhost and SQLpassword fields, then opens,
 * uses and closes or disposes it within the call. Writes add one row or a batch of comma-separated
 * rows, matching values to columns by the column order read from information_schema; single
 * inserts into a realdata month table also keep a per-day Id range in datelist. Reads return
 * DataTables, lists or small result structs, and maintenance helpers create month tables from a
 * template and copy, trim, truncate or drop tables. Most failures are caught and passed to
 * WriteLogMySQL, which appends to a dated file under Logpath, so callers get empty, default or
 * false results instead of exceptions.
 */
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace InverterEdgeV32netcore
{
    /// <summary>
    /// Has only static members, so its configuration fields act as process-wide settings and must
    /// be assigned before any method that connects is called.
    /// </summary>
    public class MySQL
    {
        /// <summary>
        /// Folder for the daily log files of WriteLogMySQL; every catch block passes it, so it must
        /// be set before the first failure can be logged.
        /// </summary>
        public static string Logpath;
        /// <summary>
        /// Database name used only by methods without their own SQLname parameter
        /// (CreatNewTableOneYear, DelHistoryTable, GetAllSchemaName); in every other method a
        /// parameter of the same name hides this field.
        /// </summary>
        public static string SQLname;
        public static string SQLpassword;
        /// <summary>
        /// Server host placed in every connection string except the one in
        /// GetListForPerformancemysql, which names its server directly; the port is always 3306.
        /// </summary>
        public static string SQLhost;

        /// <summary>
        /// 日志写方法
        /// 此处定义公共变量的原因是防止日志文件写入时反复
        /// </summary>
        public static string SQLinfo = "";

        /// <summary>
        /// Wraps a table or column name in backticks and doubles any backtick inside it, so the
        /// whole name stays one identifier in the SQL text; null gives an empty quoted name.
        /// Example: a`b becomes `a``b`.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Inserts one row: the items of insertList become parameter values in the order of the
        /// table's non-primary-key columns, so the list must hold exactly one item per such column,
        /// in ordinal order. Only MySqlException is caught and logged; any other exception reaches
        /// the caller, and the connection is still disposed in finally.
        /// </summary>
        public static void WriteInverterDataToMysql(string SQLname, string sheetName, ArrayList insertList)
        {

            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                ////获取前台数据的数量
                int count = insertList.Count;
                //创建SQL拼接
                string data = "";
                // Items are joined with commas here and split again below, so each item must
                // contain no comma to stay a single value.
                for (int i = 0; i < count; i++)
                {

                    string num = insertList[i].ToString();
                    // An empty item is written as the text null before the split. Its placeholder
                    // is then bound to a database NULL.
                    if (num == "")
                    {
                        data += "null,";
                    }
                    else
                    {
                        data = data + num + ",";
                    }
                }

                // Drops the trailing comma left by the loop; with an empty list data stays empty,
                // and the split below then yields one empty value.
                data = data.TrimEnd(',');

                // Reads the names of the columns that receive values: primary-key columns are
                // skipped, and ordinal_position keeps them in table-definition order so the n-th
                // value goes into the n-th column.
                String sqlstr = String.Format($@"select COLUMN_NAME from information_schema.columns where table_name=@table and table_schema=@schema and COLUMN_KEY!='PRI'order by ordinal_position");
                List<string> StrList = new List<string>();

                MySqlCommand cmd = new MySqlCommand(sqlstr, conn);
                cmd.Parameters.AddWithValue("@table", sheetName);
                cmd.Parameters.AddWithValue("@schema", SQLname);
                conn.Open();
                MySqlDataReader mdr = cmd.ExecuteReader();

                if (mdr.HasRows)
                {
                    while (mdr.Read())
                    {
                        string str = mdr.GetString(0);
                        StrList.Add(str); //存到String类型的泛型集合中主要为了方便些,因为mysql中没有Top关键字,用自带函数来限制输出笔数
                    }
                }
                mdr.Close();

                // Builds the quoted column list. Example with columns a, b, c: Join gives a,b,c;
                // the next Replace turns each comma into `,` and gives a`,`b`,`c; the two lines
                // after it add the leading and the trailing backtick, giving `a`,`b`,`c`.
                string datacolumn = String.Join(",", StrList.ToArray());
                datacolumn = datacolumn.Replace(",", "`,`");
                // Replacing the whole string with a prefixed copy of itself only prepends a
                // backtick; the next line appends one the same way.
                string datacolumn2 = datacolumn.Replace(datacolumn, "`" + datacolumn);
                string datacolumn3 = datacolumn2.Replace(datacolumn2, (datacolumn2 + @"`"));

                // Each piece becomes one parameter; the number of pieces must equal the number of
                // columns read above, or the server rejects the insert.
                string[] values = data.Split(',');
                // Placeholders are @p0, @p1, ... in value order, so only the table name and the
                // column names go into the SQL text itself.
                var dtSql = new MySqlCommand("insert into " + QuoteIdentifier(sheetName) + " (" + datacolumn3 + @")values (" + string.Join(",", values.Select((v, k) => "@p" + k)) + @")", conn);
                for (int k = 0; k < values.Length; k++)
                {
                    // The literal text null, whether written for an empty item or passed in as
                    // such, is bound as a database NULL; every other value is sent as a string and
                    // converted by the server to the column's type.
                    dtSql.Parameters.AddWithValue("@p" + k, values[k] == "null" ? (object)DBNull.Value : values[k]);
                }
                // LastInsertedId belongs to this insert on this connection, so KeepDateList must
                // run on the same connection and before it is closed.
                dtSql.ExecuteNonQuery();
                KeepDateList(conn, sheetName, values, dtSql.LastInsertedId);
                conn.Close();
            }
            catch (MySqlConnector.MySqlException ex)
            {
                string info = ex.ToString();
                // Appends the target database, the table and the raw items to the exception text,
                // so the failed row can be read back from the log.
                info += ",WriteInverterDataToMysql," + SQLname + "," + sheetName + ',' + string.Join(",", (string[])insertList.ToArray(typeof(string)));
                WriteLogMySQL(Logpath, info);
            }
            finally
            {
                conn?.Dispose();
            }
        }

        /// <summary>
        /// Static, so it covers every connection in this process; writers in other processes are
        /// not held back by it.
        /// </summary>
        private static readonly object DateListLock = new object();

        /// <summary>
        /// After a row of the realdata month table (realdata+yyyy_MM): datelist keeps one row per day, data3 '0'
        /// (as the web's readDatesFromYMDT numbers realdata), 日期 the row's date (third value), data1 the day's first Id and
        /// data2 its last. The lock keeps two threads from adding the same day twice; Ids may come in any order.
        /// </summary>
        private static void KeepDateList(MySqlConnection conn, string sheetName, string[] values, long id)
        {
            // Acts only on tables named realdata followed by exactly seven characters, the yyyy_MM
            // suffix; the plain realdata table and all other tables return at once. Example:
            // realdata plus a four-digit year, an underscore and a two-digit month is fifteen
            // characters, and removing the last seven leaves realdata.
            if (sheetName.Length <= 7 || sheetName.Substring(0, sheetName.Length - 7) != "realdata") return;
            lock (DateListLock)
            {
                // data1+0 and data2+0 force a numeric comparison, so least and greatest compare
                // Ids as numbers even when those columns hold text; this is how Ids arriving out
                // of order widen the day's range. Example: a stored range 100..105 and a new Id 98
                // give 98..105.
                var cmd = new MySqlCommand("update datelist set data1=least(data1+0,@id),data2=greatest(data2+0,@id) where 日期=@date and data3='0'", conn);
                cmd.Parameters.AddWithValue("@date", values[2]);
                cmd.Parameters.AddWithValue("@id", id);
                // A zero count means no datelist row exists for this date yet. By default the
                // connector reports rows matched rather than rows changed, so a day whose range
                // already covers the Id still counts as 1 and is not inserted a second time.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    // Reuses the command with its @date and @id parameters; a new day starts with
                    // its first and last Id both equal to this row's Id.
                    cmd.CommandText = "insert into datelist (日期,data1,data2,data3) values (@date,@id,@id,'0')";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Overwrites the row whose first two columns (after ID is left out) equal DeviceName and
        /// InvertName, setting column i to insertList[i]. The field names come from
        /// GetTableFieldNameListFromMysql over a separate connection before this one opens; if that
        /// lookup fails it returns an empty list, and indexing it throws into the catch here.
        /// </summary>
        public static void UpdateInverterDataToMysql(string SQLname, string sheetName, ArrayList insertList, string DeviceName, string InvertName)
        {
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                //获取数据表的字段名
                List<string> fieldnamelist = GetTableFieldNameListFromMysql(SQLname, sheetName);
                conn.Open();
                //获取前台数据的数量
                int count = insertList.Count;
                //创建SQL拼接
                string data = null;

                // A list shorter than the column list sets only the leading columns; a longer one
                // throws on indexing, and the error is logged.
                for (int i = 0; i < count; i++)
                {
                    data += QuoteIdentifier(fieldnamelist[i]) + "=@v" + i + ",";
                }

                data = data.TrimEnd(',');
                // The two key columns are also in the set list, so items 0 and 1 are written back
                // into them; if they differ from DeviceName and InvertName, the row's key values
                // change.
                var dtSql = new MySqlCommand("update " + QuoteIdentifier(sheetName) + " set " + data + " where " + QuoteIdentifier(fieldnamelist[0]) + "= @DeviceName and " + QuoteIdentifier(fieldnamelist[1]) + "= @InvertName ", conn);
                for (int i = 0; i < count; i++)
                {
                    // Every value is bound as its ToString text; unlike the insert path, the text
                    // null is not turned into a database NULL here.
                    dtSql.Parameters.AddWithValue("@v" + i, insertList[i].ToString());
                }
                dtSql.Parameters.AddWithValue("@DeviceName", DeviceName);
                dtSql.Parameters.AddWithValue("@InvertName", InvertName);
                dtSql.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                string info = "UpdateInverterDataToMysql," + SQLname + "," + sheetName + ',' + string.Join(",", insertList.ToArray()) + ex.ToString();
                WriteLogMySQL(Logpath, info);
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }
        }

        /// <summary>
        /// 获取序列化数据表
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <returns></returns>
        public static System.Data.DataTable ReadDataFromSQL(string SQLname, string Sheetname)
        {
            // Loads every row and column of the table into a DataTable; on failure the empty
            // DataTable created here is returned. The DataSet holds only this one table, so
            // Tables[0] is the one filled.
            System.Data.DataTable dt = new System.Data.DataTable();
            string connStr = $"server={SQLhost};port=3306;user=root;password={SQLpassword};database={SQLname};";
            MySqlConnection Conn = new MySqlConnection(connStr);
            MySqlDataAdapter Ada = new MySqlDataAdapter("select * from " + QuoteIdentifier(Sheetname), Conn);
            System.Data.DataSet Set = new System.Data.DataSet();

            try
            {
                Conn.Open();
                Ada.Fill(Set, Sheetname);

                String[] names = new String[Set.Tables[Sheetname].Rows.Count];

                for (int i = 0; i < Set.Tables[Sheetname].Rows.Count; i++)
                {
                    names[i] = Set.Tables[Sheetname].Rows[i][2].ToString();
                }
                Conn.Close();
                dt = Set.Tables[0];
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "ReadDataFromSQL,," + SQLname + "," + Sheetname);
            }
            finally
            {
                Conn?.Dispose();
            }
            return dt;
        }
        /// <summary>
        /// 获取序列化数据表格,记录表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <returns></returns>
        public static System.Data.DataTable ReadDatarecordFromSQL(string SQLname, string Sheetname)
        {
            // Returns all rows that share the date of the table's newest row: the first query
            // takes the row with the highest id and reads its date from column index 3, and the
            // second selects every row with that date. An empty table or a failure gives an empty
            // DataTable.
            System.Data.DataTable dt = new System.Data.DataTable();
            MySqlConnection Conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}';database='{SQLname}'");
            MySqlDataAdapter Ada = new MySqlDataAdapter("select * from " + QuoteIdentifier(Sheetname) + " order by id desc limit 1 ", Conn);
            System.Data.DataTable dtrecord = new System.Data.DataTable();
            System.Data.DataSet Set = new System.Data.DataSet();
            try
            {
                Conn.Open();
                Ada.Fill(Set, Sheetname);
                String[] names = new String[Set.Tables[Sheetname].Rows.Count];
                for (int i = 0; i < Set.Tables[Sheetname].Rows.Count; i++)
                {
                    names[i] = Set.Tables[Sheetname].Rows[i][2].ToString();
                }
                dt = Set.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // The date is taken by position, so 日期 must be the fourth column of the table.
                    string date = dt.Rows[0][3].ToString();

                    // Runs on the same open connection, with the date bound as a parameter that
                    // the server compares according to the column's type.
                    MySqlDataAdapter mySqlDataAdapter1 = new MySqlDataAdapter($"select * from {QuoteIdentifier(Sheetname)} where 日期=@date", Conn);
                    mySqlDataAdapter1.SelectCommand.Parameters.AddWithValue("@date", date);
                    System.Data.DataSet set1 = new System.Data.DataSet();
                    mySqlDataAdapter1.Fill(set1, Sheetname);
                    String[] names1 = new String[set1.Tables[Sheetname].Rows.Count];
                    for (int i = 0; i < set1.Tables[Sheetname].Rows.Count; i++)
                    {
                        names1[i] = set1.Tables[Sheetname].Rows[i][2].ToString();
                    }
                    Conn.Close();

                    dtrecord = set1.Tables[0];
                }
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "ReadDatarecordFromSQL读取日期" + SQLname + Sheetname);
            }
            finally
            {
                Conn?.Dispose();
            }
            return dtrecord;
        }
        /// <summary>
        /// 获取字段名称
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <returns>所有字段名称</returns>
        public static List<string> GetTableFieldNameListFromMysql(string SQLname, string sheetname)
        {
            // Returns the table's column names in definition order, leaving out a column named ID;
            // UpdateInverterDataToMysql, CopyTable and CopyTableToday build their SQL from this
            // list. On failure, whatever names were read before the error, often none, are
            // returned after logging.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            List<string> StrList = new List<string>();
            //获取字段名称
            string sqlstr = String.Format($@"select COLUMN_NAME from information_schema.columns where table_name=@table and table_schema=@schema and COLUMN_NAME!='ID'order by ordinal_position");
            MySqlCommand cmd = new MySqlCommand(sqlstr, conn);
            cmd.Parameters.AddWithValue("@table", sheetname);
            cmd.Parameters.AddWithValue("@schema", SQLname);
            try
            {
                conn.Open();
                MySqlDataReader mdr = cmd.ExecuteReader();

                if (mdr.HasRows)
                {
                    while (mdr.Read())
                    {
                        string str = mdr.GetString(0);
                        StrList.Add(str); //存到String类型的泛型集合中主要为了方便些,因为mysql中没有Top关键字,用自带函数来限制输出笔数
                    }
                }
                mdr.Close();
                conn.Close();

                return StrList;
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "GetTableFieldNameListFromMysql" + SQLname + sheetname);
                return StrList;
            }
            finally
            {
                // Runs after either return; closing an already closed connection is allowed.
                conn.Close();
            }
        }
        /// <summary>
        /// 检测mySQL数据库状态
        /// </summary>
        /// <param name="SQLname"></param>
        /// <returns></returns>
        public static bool MySQLStatus(string SQLname)
        {
            // Reports whether a connection to the database SQLname can be opened. Only
            // MySqlException is caught, and a false result always comes with a log line.
            bool isLink = false;
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                conn.Open();

                isLink = true;
                conn.Close();
            }
            catch (MySqlException ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + "请确保MySQL服务器已经启动");
                isLink = false;
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }
            return isLink;
        }

        /// <summary>
        /// Inserts many rows, committing in chunks of about ten thousand. Each string in
        /// SQLStringList is one row of comma-separated values in the order of the table's columns
        /// other than ID. Values are bound as text, so a field holding the text null is stored as
        /// that text rather than as NULL.
        /// </summary>
        public static void BatchSQL(string SQLname, string SheetName, List<String> SQLStringList)
        {
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            List<string> StrList = new List<string>();
            //获取字段名称
            string sqlstr = String.Format($@"select COLUMN_NAME from information_schema.columns where table_name=@table and table_schema=@schema and COLUMN_NAME!='ID'order by ordinal_position");
            MySqlCommand cmd = new MySqlCommand(sqlstr, conn);
            cmd.Parameters.AddWithValue("@table", SheetName);
            cmd.Parameters.AddWithValue("@schema", SQLname);
            try
            {
                conn.Open();
                MySqlDataReader mdr = cmd.ExecuteReader();

                if (mdr.HasRows)
                {
                    while (mdr.Read())
                    {
                        string str = mdr.GetString(0);
                        StrList.Add(str); //存到String类型的泛型集合中主要为了方便些,因为mysql中没有Top关键字,用自带函数来限制输出笔数
                    }
                }
                mdr.Close();

                // Same backtick assembly as in WriteInverterDataToMysql: columns a and b give
                // `a`,`b`.
                string fieldname = String.Join(",", StrList.ToArray());
                fieldname = fieldname.Replace(",", "`,`");
                string fieldname2 = fieldname.Replace(fieldname, "`" + fieldname);
                string fieldname3 = fieldname2.Replace(fieldname2, (fieldname2 + @"`"));
                List<string> StringList = new List<string>();

                for (int i = 0; i < SQLStringList.Count; i++)
                {
                    // The placeholder count follows each row's own number of pieces, so a row with
                    // the wrong count fails only when it is executed, and that failure ends the
                    // batch.
                    string placeholders = string.Join(",", SQLStringList[i].Split(',').Select((v, k) => "@p" + k));
                    string sql = "insert into " + QuoteIdentifier(SheetName) + " (" + fieldname3 + @")values (" + placeholders + @")";
                    StringList.Add(sql);
                }

                MySqlCommand cmd1 = new MySqlCommand();
                cmd1.Connection = conn;
                // The command's Transaction must be set to the connection's open transaction;
                // MySqlConnector rejects commands run on that connection without it.
                MySqlTransaction transaction = conn.BeginTransaction();  //开始事务  
                cmd1.Transaction = transaction;

                for (int i = 0; i < StringList.Count; i++)
                {
                    string sql = StringList[i].ToString();
                    if (sql.Trim().Length > 1)
                    {
                        cmd1.CommandText = sql;
                        // Cleared for every row because all rows share one command and may carry a
                        // different number of values.
                        cmd1.Parameters.Clear();
                        string[] values = SQLStringList[i].Split(',');
                        for (int k = 0; k < values.Length; k++)
                        {
                            cmd1.Parameters.AddWithValue("@p" + k, values[k]);
                        }
                        cmd1.ExecuteNonQuery();
                    }

                    // Commits at index 10000, 20000, ... and at the last index. Example with 25000
                    // rows: commits after rows 0 to 10000 (10001 rows), after 10001 to 20000, and
                    // after 20001 to 24999. A failure loses only the uncommitted chunk when the
                    // connection is disposed; earlier chunks stay. An empty list commits nothing
                    // and writes nothing.
                    if ((i > 0 && i % 10000 == 0) || i == StringList.Count - 1)
                    {
                        transaction.Commit();
                        transaction = conn.BeginTransaction();
                        cmd1.Transaction = transaction;
                    }
                }

            }
            catch (System.Exception ex)
            {
                conn.Close();

                WriteLogMySQL(Logpath, "BatchSQL," + ex.ToString());
            }
            finally
            {
                conn?.Dispose();
            }
        }

        public static string GetMySqlInstallPath(string SQLname)
        {
            string InstallPath = string.Empty;
            // dual is MySQL's placeholder table, so the query returns a single row holding the
            // variable.
            string sql = "select @@basedir as basePath from dual ";
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                conn.Open();

                MySqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    InstallPath = reader[0].ToString();
                }
                reader.Close();
                conn.Close();
            }
            catch (System.Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, "GetMySqlInstallPath" + ex.ToString());
            }
            finally
            {
                conn?.Dispose();
            }

            InstallPath = InstallPath.Replace("/", @"\");
            return InstallPath;
        }

        /// <summary>
        /// For each table in SQLRealDataList, keeps only the rows of its two latest distinct 日期
        /// values by replacing the table with a trimmed copy; tables with two or fewer distinct
        /// dates are left as they are.
        /// </summary>
        public static void DelRealData(string SQLname, string[] SQLRealDataList)
        {
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Allow User Variables = True");
            try
            {
                int num = SQLRealDataList.Count();
                string[] sqlstring = new string[num];
                for (int i = 0; i < num; i++)
                {
                    List<string> sqtclist = new List<string>();
                    // Dates come newest first, so sqtclist[0] and sqtclist[1] are the two days
                    // that are kept.
                    sqlstring[i] = "select distinct 日期 from " + QuoteIdentifier(SQLRealDataList[i]) + @" order by 日期 desc";
                    var sqlCommand = new MySqlCommand(sqlstring[i], conn);
                    conn.Open();
                    var dataReader = sqlCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        sqtclist.Add(dataReader["日期"].ToString());
                    }
                    conn.Close();
                    // Needs more than two dates; with exactly two, the copy would hold every row,
                    // so the table is left untouched.
                    if (sqtclist.Count > 2)
                    {
                        try
                        {
                            conn.Open();
                            // Any leftover t_copy is dropped first so the copy starts empty;
                            // CREATE TABLE LIKE then takes the columns and indexes but no rows.
                            MySqlCommand sqlCommand0 = new MySqlCommand("drop table if exists t_copy", conn);
                            sqlCommand0.ExecuteNonQuery();
                            MySqlCommand sqlCommand1 = new MySqlCommand("create table if not exists t_copy like " + QuoteIdentifier(SQLRealDataList[i]), conn);
                            sqlCommand1.ExecuteNonQuery();
                            conn.Close();

                            conn.Open();
                            var sqlstr = $"insert into t_copy select * from {QuoteIdentifier(SQLRealDataList[i])} where 日期=@date0 or 日期=@date1";
                            // Allows 600 seconds for the bulk copy of the two days.
                            MySqlCommand sqlCommand2 = new MySqlCommand(sqlstr, conn) { CommandTimeout = 600 };
                            sqlCommand2.Parameters.AddWithValue("@date0", sqtclist[0]);
                            sqlCommand2.Parameters.AddWithValue("@date1", sqtclist[1]);
                            sqlCommand2.ExecuteNonQuery();
                            conn.Close();

                            conn.Open();
                            // RENAME TABLE with two pairs swaps the tables in one statement, so
                            // the table name always refers to a table; the old data becomes t_old
                            // and is dropped next. t_copy and t_old are fixed names in the
                            // database, so two runs must not overlap.
                            MySqlCommand sqlCommand3 = new MySqlCommand("RENAME TABLE " + QuoteIdentifier(SQLRealDataList[i]) + " TO t_old, t_copy TO " + QuoteIdentifier(SQLRealDataList[i]), conn);
                            sqlCommand3.ExecuteNonQuery();
                            conn.Close();

                            conn.Open();
                            MySqlCommand sqlCommand4 = new MySqlCommand("DROP TABLE t_old", conn);
                            sqlCommand4.ExecuteNonQuery();
                            conn.Close();

                        }
                        catch (Exception ex)
                        {
                            // A failure on one table is logged, and the loop goes on to the next
                            // table.
                            WriteLogMySQL(Logpath, ex?.ToString() + "备份数据库失败");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, ex.ToString() + "DelRealData");
            }
            finally
            {
                conn?.Close();
            }

        }

        /// <summary>
        /// 根据日期功满意变频器名称
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <param name="DeviceName"></param>
        /// <param name="ObjName"></param>
        /// <param name="date"></param>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public static List<float> GetMaxInMysqlByDate(string SQLname, string sheetname, string DeviceName, string ObjName, string date, string fieldname)
        {
            // Returns, as floats, the fieldname column of every row for one device and one
            // inverter on one date whose 变频器状态 is '0'; the caller chooses from the list. Values go
            // through float.Parse under the current culture; the first empty or non-numeric value
            // throws, and the values parsed before it are returned after logging.
            List<float> fieldlist = new List<float>();
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Charset = utf8");
            try
            {
                conn.Open();
                string flag = "0";
                var cmd = new MySqlCommand("select * from (" + QuoteIdentifier(sheetname) + ") where 设备名称=@DeviceName and 变频器名称=@ObjName and 变频器状态=@flag and 日期=@date", conn);
                cmd.Parameters.AddWithValue("@DeviceName", DeviceName);
                cmd.Parameters.AddWithValue("@ObjName", ObjName);
                cmd.Parameters.AddWithValue("@flag", flag);
                cmd.Parameters.AddWithValue("@date", date);

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    fieldlist.Add(float.Parse(reader[fieldname].ToString()));
                }
                conn.Close();
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, "GetMaxInMysqlByDate" + e.ToString() + sheetname + DeviceName + ObjName + date + fieldname);

                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return fieldlist;
        }
        /// <summary>
        ///  在sql中获取日期
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public static List<string> GetDateInMysqlByFieldname(string SQLname, string sheetname, string fieldname)
        {
            // Returns the fieldname value of every row in the table, duplicates included, in the
            // order the server sends them; no filter or sort is applied.
            List<string> StrList = new List<string>();
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Charset = utf8");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand("select * from (" + QuoteIdentifier(sheetname) + ")", conn);
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    StrList.Add(reader[fieldname].ToString());
                }
                conn.Close();
            }
            catch (Exception e)
            {
                WriteLogMySQL(Logpath, "GetDateInDbByDatemysql" + e.ToString() + sheetname + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return StrList;
        }
        /// <summary>
        /// 在MYSQL中获取数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <param name="DeviceName"></param>
        /// <param name="ObjName"></param>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public static List<string> GetDataInMysqlByFieldname(string SQLname, string sheetname, string DeviceName, string ObjName, string fieldname)
        {
            // Returns the distinct values of fieldname for one device and one inverter, largest
            // first by the column's own ordering, so text columns sort as text.
            List<string> StrList = new List<string>();
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Charset = utf8");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand(@"select distinct " + QuoteIdentifier(fieldname) + " from  " + QuoteIdentifier(sheetname) + " where 设备名称=@DeviceName and 变频器名称=@ObjName order by " + QuoteIdentifier(fieldname) + " desc", conn);
                cmd.Parameters.AddWithValue("@DeviceName", DeviceName);
                cmd.Parameters.AddWithValue("@ObjName", ObjName);
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    StrList.Add(reader[fieldname].ToString());
                }
                conn.Close();
            }
            catch (Exception e)
            {
                WriteLogMySQL(Logpath, "GetDateInMysqlByDate" + e.ToString() + sheetname + DeviceName + ObjName + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return StrList;
        }
        /// <summary>
        /// 获取ＭＹＳＱＬ中的数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <param name="DeviceName"></param>
        /// <param name="ObjName"></param>
        /// <param name="fieldname"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static List<string> GetDateInMysqlByTime(string SQLname, string sheetname, string DeviceName, string ObjName, string fieldname, string date)
        {
            // Returns fieldname from each row of one device and one inverter on the given date,
            // without the status filter of GetMaxInMysqlByDate.
            List<string> StrList = new List<string>();
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Charset = utf8");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand("select * from (" + QuoteIdentifier(sheetname) + ") where 设备名称=@DeviceName and 变频器名称=@ObjName and 日期=@date", conn);
                cmd.Parameters.AddWithValue("@DeviceName", DeviceName);
                cmd.Parameters.AddWithValue("@ObjName", ObjName);
                cmd.Parameters.AddWithValue("@date", date);
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    StrList.Add(reader[fieldname].ToString());
                }
                conn.Close();
            }
            catch (Exception e)
            {
                WriteLogMySQL(Logpath, "GetDateInMysqlByDate" + e.ToString() + sheetname + DeviceName + ObjName + fieldname + date);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return StrList;
        }
        /// <summary>
        /// Same rows and parsing as GetMaxInMysqlByDate, but the connection goes to a server named
        /// directly in the string instead of SQLhost. The status condition appears twice, and both
        /// copies require '0'.
        /// </summary>
        public static List<float> GetListForPerformancemysql(string SQLname, string sheetname, string DeviceName, string ObjName, string date, string fieldname)
        {
            List<float> fieldlist = new List<float>();
            var conn = new MySqlConnection($"server=datamysql;port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Charset = utf8");
            try
            {
                conn.Open();
                string flag = "0";
                var cmd = new MySqlCommand("select * from (" + QuoteIdentifier(sheetname) + ") where 设备名称=@DeviceName and 变频器名称=@ObjName and 变频器状态=@flag and 日期=@date and 变频器状态='0'", conn);
                cmd.Parameters.AddWithValue("@DeviceName", DeviceName);
                cmd.Parameters.AddWithValue("@ObjName", ObjName);
                cmd.Parameters.AddWithValue("@flag", flag);
                cmd.Parameters.AddWithValue("@date", date);

                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    fieldlist.Add(float.Parse(reader[fieldname].ToString()));
                }
                conn.Close();
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, "GetListForPerformancemysql" + e.ToString() + sheetname + DeviceName + ObjName + date + fieldname);
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return fieldlist;
        }
        /// <summary>
        /// 获取日期数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetname"></param>
        /// <returns></returns>
        public static MySQLReturnDate GetDateFromMySQL(string SQLname, string sheetname)
        {
            // Reads the table's distinct dates, newest first, and reports the newest as LastDay,
            // the oldest as FirstDay and the distance between them in whole days. With two or
            // fewer distinct dates both stay null; Convert.ToDateTime of a null string gives
            // DateTime.MinValue, so DateDiff becomes 0.
            MySQLReturnDate mySQLReturnDate = new MySQLReturnDate();
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            // The order follows the column's type; a text 日期 column sorts as text.
            string sqlstring = "select distinct 日期 from " + QuoteIdentifier(sheetname) + " order by 日期 desc";
            List<string> sqlist = new List<string>();
            try
            {
                conn.Open();
                var cmd = new MySqlCommand(sqlstring, conn);
                MySqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    sqlist.Add(reader["日期"].ToString());
                }

                if (sqlist.Count > 2)
                {
                    mySQLReturnDate.LastDay = sqlist[0];
                    mySQLReturnDate.FirstDay = sqlist[sqlist.Count - 1];
                }


                System.DateTime sdate1 = Convert.ToDateTime(mySQLReturnDate.LastDay);
                System.DateTime sdate2 = Convert.ToDateTime(mySQLReturnDate.FirstDay);
                // Duration makes the difference positive whatever the order, and Days drops any
                // partial day. Example: dates nine days apart give 9.
                TimeSpan ts1 = sdate2.Subtract(sdate1);
                ts1 = ts1.Duration();
                mySQLReturnDate.DateDiff = ts1.Days;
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
            return mySQLReturnDate;
        }

        /// <summary>
        /// Finds the dates of the rows with the highest and the lowest Id and their distance in
        /// days. Both adapters open their own connections from connstring; the opened conn is not
        /// used by them.
        /// </summary>
        public static MySQLReturnDate SQLDataExistDay(string SQLname, string Sheetname)
        {
            MySQLReturnDate mySQLReturnDate = new MySQLReturnDate();
            string connstring = $"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';";
            MySqlConnection conn = new MySqlConnection(connstring);

            string sqlheadstring = "SELECT 日期 FROM " + QuoteIdentifier(Sheetname) + " ORDER BY Id DESC LIMIT 1";
            string sqltailstring = "SELECT 日期 FROM " + QuoteIdentifier(Sheetname) + " ORDER BY Id ASC LIMIT 1";
            try
            {
                conn.Open();
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sqlheadstring, connstring);
                System.Data.DataSet dsm = new System.Data.DataSet();
                myDataAdapter.Fill(dsm);
                string dateFirst = dsm.Tables[0].Rows[0][0].ToString();

                myDataAdapter = new MySqlDataAdapter(sqltailstring, connstring);
                // Fill appends to the same default table in dsm, so Rows[0] holds the highest-Id
                // date and Rows[1] the lowest-Id date. With a single row both are that row and
                // DateDiff is 0; an empty table throws at Rows[0], and the default struct is
                // returned after logging.
                myDataAdapter.Fill(dsm);
                string dateLast = dsm.Tables[0].Rows[1][0].ToString();

                System.DateTime sdate1 = Convert.ToDateTime(dateLast);
                System.DateTime sdate2 = Convert.ToDateTime(dateFirst);
                // FirstDay takes the lowest-Id date and LastDay the highest-Id date, so the result
                // assumes that Ids grow with time.
                mySQLReturnDate.FirstDay = dateLast;
                mySQLReturnDate.LastDay = dateFirst;
                TimeSpan ts1 = sdate2.Subtract(sdate1);
                ts1 = ts1.Duration();
                mySQLReturnDate.DateDiff = ts1.Days;
                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                WriteLogMySQL(Logpath, ex.ToString() + "，SQLDataExistDay获取日期数据失败");
            }
            finally
            {
                conn?.Dispose();
            }
            return mySQLReturnDate;
        }
        /// <summary>
        /// 删除SQL中的已有数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool DelSQLRealData(string SQLname, string Sheetname, MySQLReturnDate date)
        {
            // Deletes rows whose 日期 lies from date.FirstDay through FirstDay plus DelDays; between
            // includes both ends. Example: DelDays 2 removes three days of rows. Returns true only
            // when the delete ran without error.
            bool Result = false;
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';Allow User Variables = True");
            // Parsed before the try, so an unreadable FirstDay throws to the caller instead of
            // being logged; a null FirstDay parses as DateTime.MinValue.
            DateTime date1 = Convert.ToDateTime(date.FirstDay);
            // In a .NET format string the slash stands for the current culture's date separator,
            // so the text of the upper bound follows the machine's culture.
            string newDate = date1.AddDays(date.DelDays).ToString("yyyy/MM/dd");
            try
            {
                string sql = "delete  from " + QuoteIdentifier(Sheetname) + @" where 日期 between @FirstDay and @newDate";
                conn.Open();
                // CommandTimeout is given in seconds.
                var cmd = new MySqlCommand(sql, conn) { CommandTimeout = 600000 };
                cmd.Parameters.AddWithValue("@FirstDay", date.FirstDay);
                cmd.Parameters.AddWithValue("@newDate", newDate);
                cmd.ExecuteNonQuery();

                conn.Close();
                Result = true;
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "，DelSQLRealData删除数据失败");
                Result = false;
                conn.Close();

            }
            finally
            {
                conn?.Dispose();
            }
            return Result;

        }
        /// <summary>
        /// 删除一个字段数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="filedname"></param>
        /// <param name="filednamevalue"></param>
        /// <param name="simotion"></param>
        public static void DelSQLFiledvalue(string SQLname, string Sheetname, string filedname, string filednamevalue, string simotion)
        {

            // Deletes rows where filedname equals filednamevalue, split by power-unit type:
            // simotion "Simotion" removes only Simotion rows, and any other value removes the
            // rest. Rows whose 功率单元类型 is NULL match neither condition, because != against NULL is
            // not true in SQL.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}';database='{SQLname}'");
            try
            {
                string sql = "";
                if (simotion == "Simotion")
                {

                    sql = $"delete  from {QuoteIdentifier(Sheetname)} where  {QuoteIdentifier(filedname)} = @value and 功率单元类型 = 'Simotion' ";
                }
                else
                {
                    sql = $"delete  from {QuoteIdentifier(Sheetname)} where  {QuoteIdentifier(filedname)} = @value and 功率单元类型 != 'Simotion' ";
                }

                conn.Open();
                var cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@value", filednamevalue);
                cmd.ExecuteNonQuery();

                conn.Close();

            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "，删除字段数据失败");
            }
            finally
            {
                conn?.Dispose();
            }


        }
        /// <summary>
        /// 通过ID删除数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="filedname"></param>
        /// <param name="Idnumber"></param>
        public static void DelSQLByID(string SQLname, string Sheetname, string filedname, int Idnumber)
        {

            // Deletes the rows whose filedname column equals Idnumber, which is bound as an
            // integer.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}';database='{SQLname}'");
            try
            {
                string sql = $"delete  from {QuoteIdentifier(Sheetname)} where  {QuoteIdentifier(filedname)} = @Idnumber ";
                conn.Open();
                var cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@Idnumber", Idnumber);
                cmd.ExecuteNonQuery();

                conn.Close();

            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "，删除字段数据失败");
            }
            finally
            {
                conn?.Dispose();
            }


        }
        /// <summary>
        /// Deletes rows on one date whose 状态字 is '0'. between with the same bound on both sides
        /// matches that date only, and the one parameter fills both places.
        /// </summary>
        public static void DelWrongStatus(string SQLname, string Sheetname, string date)
        {
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                string sql = $"delete  from {QuoteIdentifier(Sheetname)} where 日期  between @date and @date and 状态字='0'";
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn) { CommandTimeout = 60000 };
                cmd.Parameters.AddWithValue("@date", date);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex.ToString() + ",删除错误状态数据");
            }
            finally
            {
                conn?.Dispose();
            }
        }
        /// <summary>
        /// 更新有效天数
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="filedname"></param>
        /// <param name="keyname"></param>
        /// <param name="value"></param>
        public static void UpdateLifeDays(string SQLname, string Sheetname, string filedname, string keyname, string value)
        {

            // Sets one column to value on the row whose id equals keyname; both are bound as
            // strings and converted by the server.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand($@"update {QuoteIdentifier(Sheetname)} set {QuoteIdentifier(filedname)}=@value where id=@keyname", conn);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.Parameters.AddWithValue("@keyname", keyname);
                cmd.ExecuteNonQuery();

                conn.Close();

            }
            catch (System.Exception e)
            {
                string info = "，更新有效天数失败," + SQLname + "," + Sheetname + "," + filedname + "," + keyname + "," + value;
                WriteLogMySQL(Logpath, e.ToString() + info);
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }
        }

        /// <summary>
        /// 获取发送的datarecord最晚的日期
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <returns></returns>
        public static string GetDateForSendDatarecord(string SQLname, string Sheetname)
        {
            // Returns 日期 of the row with the highest Id. An empty table throws at Rows[0], which
            // is logged, and an empty string is returned. The adapter uses its own connection from
            // connstring.
            string sLastDay = "";
            string connstring = $"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';";
            MySqlConnection conn = new MySqlConnection(connstring);
            string sqlstring = "SELECT 日期 FROM " + QuoteIdentifier(Sheetname) + " ORDER BY Id DESC LIMIT 1";

            try
            {
                conn.Open();
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sqlstring, connstring);
                System.Data.DataSet ds = new System.Data.DataSet();
                myDataAdapter.Fill(ds);
                sLastDay = ds.Tables[0].Rows[0][0].ToString();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "获取datarecord记录日期，" + ex.ToString());
                conn.Close();
            }
            return sLastDay;
        }
        public static string GetFieldNameOnly1(string SQLname, string Sheetname, string FiledName)
        {
            // Returns the named column from the row with the highest Id, or an empty string when
            // the table is empty or the query fails.
            string sLastDay = "";
            string connstring = $"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';";
            MySqlConnection conn = new MySqlConnection(connstring);
            string sqlstring = $"SELECT {QuoteIdentifier(FiledName)} FROM {QuoteIdentifier(Sheetname)} ORDER BY Id DESC LIMIT 1";

            try
            {
                conn.Open();
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sqlstring, connstring);
                System.Data.DataSet ds = new System.Data.DataSet();
                myDataAdapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    sLastDay = ds.Tables[0].Rows[0][0].ToString();
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "获取datarecord记录日期，" + ex.ToString());
                conn.Close();
            }
            return sLastDay;
        }
        /// <summary>
        /// 获取发送的实时数据最早的日期，历史数据从表格的ID:0开始，
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <returns></returns>
        public static string GetDateForSendRealdatarecord(string SQLname, string Sheetname)
        {
            // Returns 日期 of the row with the lowest Id; an empty table is logged as such and gives
            // an empty string.
            string sFirstDay = "";
            string connstring = $"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';";
            MySqlConnection conn = new MySqlConnection(connstring);
            string sqlstring = "SELECT 日期 FROM " + QuoteIdentifier(Sheetname) + " ORDER BY Id ASC LIMIT 1";
            try
            {
                conn.Open();
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sqlstring, connstring);
                System.Data.DataSet ds = new System.Data.DataSet();
                myDataAdapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    sFirstDay = ds.Tables[0].Rows[0][0].ToString();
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
            return sFirstDay;
        }
        /// <summary>
        /// 获取Datarecord表格数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetDatarecord(string SQLname, string Sheetname, string date)
        {
            // Returns all rows of the table for one date; the adapter opens the closed connection
            // for Fill and closes it again. On failure an empty DataTable is returned.
            System.Data.DataTable dt = new System.Data.DataTable();
            MySqlConnection conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            string sqlstring = $"SELECT * FROM {QuoteIdentifier(Sheetname)} where 日期=@date";
            try
            {
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(sqlstring, conn);
                myDataAdapter.SelectCommand.Parameters.AddWithValue("@date", date);
                System.Data.DataSet ds = new System.Data.DataSet();
                myDataAdapter.Fill(ds, Sheetname);
                string[] name = new string[ds.Tables[Sheetname].Rows.Count];
                for (int i = 0; i < ds.Tables[Sheetname].Rows.Count; i++)
                {
                    name[i] = ds.Tables[Sheetname].Rows[i][2].ToString();
                }
                dt = ds.Tables[0];
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "获取datarecord数据失败，" + ex?.ToString());
            }
            return dt;
        }
        /// <summary>
        /// 清空某个表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <returns></returns>
        public static bool TruncateTable(string SQLname, string Sheetname)
        {
            // Removes all rows of the table and returns true on success; TRUNCATE also resets the
            // table's auto-increment counter.
            bool Result = false;
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand("truncate table " + QuoteIdentifier(Sheetname), conn);
                cmd.ExecuteNonQuery();

                conn.Close();
                Result = true;
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "，删除表格失败" + Sheetname);
                conn.Close();
                Result = false;
            }
            finally
            {
                conn?.Dispose();
            }
            return Result;
        }
        /// <summary>
        /// 创建临时表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="OldSheetname"></param>
        public static void CreatNewTable(string SQLname, string Sheetname, string OldSheetname)
        {

            // Creates an empty table with the same columns and indexes as OldSheetname; if
            // Sheetname already exists, the error is logged and nothing changes.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                conn.Open();
                var cmd = new MySqlCommand($@"CREATE TABLE {QuoteIdentifier(Sheetname)} like {QuoteIdentifier(OldSheetname)} ;", conn);
                cmd.ExecuteNonQuery();

                conn.Close();

            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, e.ToString() + "，新建备份表格失败" + Sheetname);
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }


        }
        /// <summary>
        /// 创建12个月表格
        /// </summary>
        /// <param name="SheetName"></param>
        public static void CreatNewTableOneYear(string SheetName)
        {
            // Makes sure month tables exist for the current month and the next eleven, each
            // created as an empty copy of the template table SheetName, in the static SQLname
            // database.
            List<string> SheetNameList = new List<string>();
            for (int i = 0; i < 12; i++)
            {
                // yyyy_MM_dd cut to seven characters leaves yyyy_MM; AddMonths carries into the
                // next year, so a start late in a year produces names for both years.
                SheetNameList.Add(SheetName + DateTime.Now.AddMonths(i).ToString("yyyy_MM_dd").Substring(0, 7));
            }
            for (int i = 0; i < 12; i++)
            {
                // Each check lists all tables again through GetAllTableName; a failed listing
                // reports the table as absent, which leads to a create attempt whose error is
                // logged.
                if (GetAllTableName(SQLname, (SheetNameList[i])).ContainSheetName == false)
                {
                    CreatNewTable(SQLname, SheetNameList[i], SheetName);
                }
            }

        }
        /// <summary>
        /// 删除历史数据表格
        /// </summary>
        /// <param name="SheetName"></param>
        /// <param name="StayMonthNumber"></param>
        public static void DelHistoryTable(string SheetName, int StayMonthNumber)
        {
            // Drops the month tables older than the one from StayMonthNumber months ago. Example:
            // with 3, the table for three months ago and all newer ones stay.
            List<string> sheetNameList = new List<string>();
            // ActiveTableName is the oldest month to keep; StayMonthNumber 0 names the current
            // month.
            string ActiveTableName = SheetName + DateTime.Now.AddMonths(-StayMonthNumber).ToString("yyyy_MM_dd").Substring(0, 7);
            GetTableData getTableData = new GetTableData();
            getTableData = GetAllTableName(SQLname, ActiveTableName);
            // Nothing is dropped unless that table exists.
            if (getTableData.ContainSheetName == true)
            {
                for (int i = 0; i < getTableData.TableNumber; i++)
                {
                    // Collects names that contain SheetName followed by the first two digits of
                    // the current year, so month tables match while the template table SheetName
                    // alone does not.
                    if (getTableData.TableNames[i].Contains(SheetName + DateTime.Now.ToString("yyyy_MM_dd").Substring(0, 2)))
                    {
                        sheetNameList.Add(getTableData.TableNames[i]);
                    }
                }
                // Drops tables in the order SHOW TABLES listed them and stops at ActiveTableName,
                // so only names listed before it are removed; when the names come in sorted order,
                // those are the earlier months.
                for (int i = 0; i < sheetNameList.Count; i++)
                {
                    if (sheetNameList[i] == ActiveTableName)
                    {
                        break;
                    }
                    else
                    {
                        DropTable(SQLname, sheetNameList[i]);
                    }
                }
            }

        }
        /// <summary>
        /// 获取数据库中所有表名
        /// </summary>
        /// <param name="SheetName"></param>
        /// <returns></returns>
        public static GetTableData GetAllTableName(string SQLname, string SheetName)
        {
            // Lists all tables of the given database and reports whether SheetName is among them,
            // by exact, case-sensitive string comparison. On failure ContainSheetName stays false,
            // TableNumber stays 0 and TableNames stays null.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            GetTableData getTableData = new GetTableData();
            getTableData.ContainSheetName = false;
            try
            {
                conn.Open();
                List<string> StrList = new List<string>();
                // SHOW TABLES lists the tables of the database named in the connection string.
                string sqlstr = String.Format($@"show tables");
                MySqlCommand cmd = new MySqlCommand(sqlstr, conn);
                MySqlDataReader mdr = cmd.ExecuteReader();

                if (mdr.HasRows)
                {
                    StrList = new List<string>();
                    while (mdr.Read())
                    {
                        string str = mdr.GetString(0);
                        if (str == SheetName)
                        {
                            getTableData.ContainSheetName = true;
                        }
                        StrList.Add(str);
                    }
                }
                getTableData.TableNames = StrList;
                getTableData.TableNumber = StrList.Count;
                mdr.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex?.ToString() + "，获取所有表名失败");
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }
            return getTableData;
        }
        /// <summary>
        /// 查询数据库中是否存包含schemaname的数据库
        /// </summary>
        /// <param name="SchemaName"></param>
        /// <returns></returns>
        public static GetSchemaData GetAllSchemaName(string SchemaName)
        {
            // Lists every schema the server shows and flags whether SchemaName is among them; the
            // connection opens into the static SQLname database, so that database must exist for
            // the check to run.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            GetSchemaData getSchemaData = new GetSchemaData();
            getSchemaData.ContainSchemaName = false;
            try
            {
                conn.Open();
                List<string> StrList = new List<string>();
                String sqlstr = String.Format($@"show schemas");
                MySqlCommand cmd = new MySqlCommand(sqlstr, conn);
                MySqlDataReader mdr = cmd.ExecuteReader();

                if (mdr.HasRows)
                {
                    StrList = new List<string>();
                    while (mdr.Read())
                    {
                        string str = mdr.GetString(0);
                        if (str == SchemaName)
                        {
                            getSchemaData.ContainSchemaName = true;
                        }
                        StrList.Add(str);
                    }
                }
                getSchemaData.SchemaNames = StrList;
                getSchemaData.SchemaNumber = StrList.Count;
                mdr.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex?.ToString() + "，获取schemaName失败");
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
            }
            return getSchemaData;
        }
        /// <summary>
        /// 拷贝表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="OldSheetname"></param>
        /// <returns></returns>
        public static bool CopyTable(string SQLname, string Sheetname, string OldSheetname)
        {
            // Copies every row of OldSheetname into Sheetname with INSERT ... SELECT, using the
            // same column list on both sides. The list comes from GetTableFieldNameListFromMysql
            // and leaves out ID, so the target fills its own ID; both tables need those column
            // names.
            bool Result = false;
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            List<String> recordlist = new List<string>();
            try
            {
                recordlist = GetTableFieldNameListFromMysql(SQLname, OldSheetname);
                // Each name is quoted through the QuoteIdentifier method group. An empty list
                // makes the statement invalid; the error is logged and false is returned.
                string strfield = string.Join(",", recordlist.Select(QuoteIdentifier));
                conn.Open();
                MySqlCommand cmd = new MySqlCommand($"INSERT INTO {QuoteIdentifier(Sheetname)} ({strfield}) SELECT {strfield} FROM {QuoteIdentifier(OldSheetname)}   ", conn) { CommandTimeout = 600000 };
                cmd.ExecuteNonQuery();

                conn.Close();
                Result = true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex?.ToString() + "，拷贝表格失败" + Sheetname);
                conn.Close();
                Result = false;
            }
            finally
            {
                conn?.Dispose();
            }
            return Result;
        }
        /// <summary>
        /// 拷贝表格今天的数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="OldSheetname"></param>
        /// <param name="Date"></param>
        /// <returns></returns>
        public static bool CopyTableToday(string SQLname, string Sheetname, string OldSheetname, string Date)
        {
            // Works like CopyTable, limited to rows whose 日期 equals Date.
            bool Result = false;
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            List<String> recordlist = new List<string>();
            try
            {
                recordlist = GetTableFieldNameListFromMysql(SQLname, OldSheetname);
                string strfield = string.Join(",", recordlist.Select(QuoteIdentifier));
                conn.Open();
                MySqlCommand cmd = new MySqlCommand($"INSERT INTO {QuoteIdentifier(Sheetname)} ({strfield}) SELECT {strfield} FROM {QuoteIdentifier(OldSheetname)} where 日期=@Date  ", conn) { CommandTimeout = 600000 };
                cmd.Parameters.AddWithValue("@Date", Date);
                cmd.ExecuteNonQuery();

                conn.Close();
                Result = true;
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex?.ToString() + "，拷贝表格失败" + Sheetname);
                conn.Close();
                Result = false;
            }
            finally
            {
                conn?.Dispose();
            }
            return Result;
        }

        /// <summary>
        /// 拷贝表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="Sheetname"></param>
        /// <param name="OldSheetname"></param>
        public static void CopyTable1(string SQLname, string Sheetname, string OldSheetname)
        {

            // Copies OldSheetname into Sheetname by exporting it to a file on the server and
            // loading that file back.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");
            try
            {
                conn.Open();
                var filepath = "c:/mysql/mysql.txt";
                // The export goes through a server-side file, so it needs the server's file
                // privileges and the path must be writable on the database host. Forward slashes:
                // a backslash in the SQL text would be taken as an escape.
                MySqlCommand cmd = new MySqlCommand($@"select * from {QuoteIdentifier(OldSheetname)} into outfile '{filepath}'", conn) { CommandTimeout = 600000 };
                cmd.ExecuteNonQuery();

                // LOAD DATA reads the file in the default format that INTO OUTFILE writes, so the
                // columns of Sheetname must match those of OldSheetname in order.
                MySqlCommand cmd1 = new MySqlCommand(@"load data infile '" + filepath + "' into table " + QuoteIdentifier(Sheetname), conn) { CommandTimeout = 600000 };
                cmd1.ExecuteNonQuery();
                conn.Close();

            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, ex?.ToString() + "，拷贝表格失败" + Sheetname);
                conn.Close();
            }
            finally
            {
                conn?.Dispose();
                // The export file, on this host when the server runs here (localhost on Windows).
                if (File.Exists("c:/mysql/mysql.txt"))
                {
                    // INTO OUTFILE refuses to overwrite an existing file, so removing it here lets
                    // the next export run.
                    File.Delete("c:/mysql/mysql.txt");
                }
            }

        }
        /// <summary>
        /// 查询实时数据库中有多少天的数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="SheetName"></param>
        /// <returns></returns>
        public static List<string> GetRealdataDate(string SQLname, string SheetName)
        {
            // Returns the distinct 日期 values of the table in no set order; on failure it returns
            // whatever was read before the error.
            List<string> StrList = new List<string>();

            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");

            try
            {
                conn.Open();

                var cmd = new MySqlCommand("select distinct 日期 from " + QuoteIdentifier(SheetName) + ";", conn);
                var reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    StrList = new List<string>();
                    while (reader.Read())
                    {
                        string str = reader.GetString(0);
                        StrList.Add(str);
                    }
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                WriteLogMySQL(Logpath, "获取实时数据天数" + ex?.ToString());
                conn.Close();
            }
            return StrList;
        }
        /// <summary>
        /// 丢弃表格
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="SheetName"></param>
        public static void DropTable(string SQLname, string SheetName)
        {

            // Drops the table; a table that does not exist causes an error, which is logged.
            var conn = new MySqlConnection($"server={SQLhost};port=3306;user=root;password='{SQLpassword}'; database='{SQLname}';");

            try
            {
                conn.Open();
                var cmd = new MySqlCommand("drop table " + QuoteIdentifier(SheetName), conn);
                cmd.ExecuteNonQuery();

                conn.Close();
            }
            catch (System.Exception e)
            {
                WriteLogMySQL(Logpath, "丢弃表格失败：" + SheetName + e?.ToString());
                conn.Close();
            }


        }
        /// <summary>
        /// 创建MySQL 记录日志
        /// </summary>
        /// <param name="path"></param>
        /// <param name="info"></param>
        public static void WriteLogMySQL(string path, string info)
        {
            // Writes info only if it differs from the last message written, which SQLinfo holds,
            // so the same failure repeated back to back is logged once.
            if (SQLinfo != info)
            {
                string LogPath1 = path;
                // One file per day, named after the local date; it is appended to while it exists.
                string inipath1 = $@"Data_{DateTime.Now.ToString("yyyyMMdd")}.txt";
                inipath1 = LogPath1 + "//" + inipath1;

                // CreateDirectory also creates any parent folders that do not exist yet.
                if (!Directory.Exists(LogPath1))
                {
                    Directory.CreateDirectory(LogPath1);
                }

                FileStream fs1;
                if (File.Exists(inipath1) == true)
                {
                    // FileShare.ReadWrite on append lets other handles keep reading and writing
                    // the file meanwhile; a newly created file uses FileStream's default sharing.
                    fs1 = new FileStream(inipath1, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                else
                {
                    fs1 = new FileStream(inipath1, FileMode.Create, FileAccess.Write);
                }

                StreamWriter writer1 = new StreamWriter(fs1, Encoding.UTF8);

                // The time part uses dashes, not colons.
                writer1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + @"   ---   " + info);

                writer1.Close();
                fs1.Close();
                SQLinfo = info;
            }

        }
        /// <summary>
        /// Returned by GetDateFromMySQL and SQLDataExistDay and passed to DelSQLRealData, which
        /// reads FirstDay and DelDays; DateDiff is the count of whole days between FirstDay and
        /// LastDay.
        /// </summary>
        public struct MySQLReturnDate
        {
            public string LastDay;//EarlyDate + DateDiff
            public string FirstDay;
            public int DateDiff;
            /// <summary>
            /// Number of days after FirstDay that DelSQLRealData also deletes; the caller sets it,
            /// and nothing in this class assigns it.
            /// </summary>
            public int DelDays;
        }
        /// <summary>
        /// Result of GetAllTableName: whether the named table exists, plus the full list of tables
        /// and its count.
        /// </summary>
        public struct GetTableData
        {
            public bool ContainSheetName;
            public Int32 TableNumber;
            public List<string> TableNames;
        }
        /// <summary>
        /// Result of GetAllSchemaName, in the same shape: whether the named schema exists, plus the
        /// list of schemas and its count.
        /// </summary>
        public struct GetSchemaData
        {
            public bool ContainSchemaName;
            public Int32 SchemaNumber;
            public List<string> SchemaNames;
        }
    }
}
