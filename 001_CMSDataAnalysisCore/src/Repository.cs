/*
 * Static MySQL helpers that share host, password and schema names held in static fields, so
 * SQLhost must be set before any call. Each method builds its own root connection on port 3306 to
 * the database it is passed. Table data moves in and out as DataTable rows or as a positional
 * value list, and inserts work out the column order from information_schema. Database failures are
 * written to the log through WriteLogMySQL.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using MySqlConnector;//导入mysql包，可以使用MySqlConnection类
using System.Data;
using static CMSDataAnalysisCore.Calcula;

namespace CMSDataAnalysisCore
{
    public class Repository
    {
        public static string Logpath;
        public static string SQLname;//数据库名，全局
        public static string SQLhost;//数据库主机名，全局

        public static string SQLpassword = "YOUR_DB_PASSWORD";//数据库密码，全局
        public static string SQLSchemaName = "motoredge_v1";//数据库名，全局,电机
        public static string SQLSchemaName1 = "inverteredge_v4_0_1";//数据库名，全局,变频器


        public static string SQLinfo = "";

        //给表名加上反引号
        private static string QuoteIdentifier(string name)
        {
            // Doubles any embedded backtick so the name stays one identifier, and null becomes an
            // empty name; for example a`b becomes `a``b`.
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// 能够自适应的数据表插入工具`
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetName"></param>
        /// <param name="insertList"></param>
        public static void WriteDataToMysql(string SQLname, string sheetName, System.Collections.ArrayList insertList)
        {
            // The database name is wrapped in single quotes inside the connection string, and the
            // connection is opened only after the column lookup command is built.
            MySqlConnection conn = new MySqlConnection("server=" + SQLhost
                + ";port=3306;user=root;password='" + SQLpassword + "'; database='" + SQLname + "';");
            try
            {
                int countArr = insertList.Count;
                string strValue_InsertWPS = "";//属性添加，默认属性列不用添加
                List<object> insertValues = new List<object>();
                //转换为sql值形式
                for (int i = 0; i < countArr; i++)
                {
                    // Null and empty-string entries are sent as DBNull. Every other entry goes as
                    // its ToString() text, so [3.5, "", null] gives placeholders @v0,@v1,@v2 bound
                    // to "3.5", DBNull and DBNull.
                    string arrInsert = insertList[i] == null ? "" : insertList[i].ToString();
                    //如果是空字符
                    if (arrInsert == "")
                    {
                        strValue_InsertWPS += "@v" + i + ",";
                        insertValues.Add(DBNull.Value);

                    }
                    else
                    {
                        strValue_InsertWPS += "@v" + i + ",";
                        insertValues.Add(arrInsert);

                    }



                }
                strValue_InsertWPS = strValue_InsertWPS.TrimEnd(',');//去掉最后额外的一个逗号

                //获取该表的属性，列名，然后存到一个数组里面
                //首先获取数据表的属性列数

                string PropertyName = string.Format("select COLUMN_NAME from information_schema.columns where table_name=@tableName and table_schema=@schemaName and COLUMN_NAME!='ID' order by ordinal_position");



                //定义一个数组存储结果
                List<string> properties = new List<string>();
                MySqlCommand cmd = new MySqlCommand(PropertyName, conn);
                cmd.Parameters.AddWithValue("@tableName", sheetName);
                cmd.Parameters.AddWithValue("@schemaName", SQLname);
                //打开一个连接
                conn.Open();
                //建立reader赋值command执行结果
                MySqlDataReader reader = cmd.ExecuteReader();
                //如果有值
                if (reader.HasRows)
                {
                    //遍历查询结果
                    while (reader.Read())
                    {

                        string tmpPropertys = reader.GetString(0); //返回结果的第0列，列名序号
                        properties.Add(tmpPropertys);


                    }
                }
                reader.Close();//关闭读取器
                // Columns A, B, C give A`,`B`,`C here, and the next two lines add the outer
                // backticks to make `A`,`B`,`C`.
                string AddItems = string.Join(",", properties.ToArray()).Replace(",", "`,`");//生成附加表属性字符串，因为有属性，都加上 ``

                string addPropertys = AddItems.Replace(AddItems, "`" + AddItems);//添加前面的 `
                string addItemsout = addPropertys.Replace(addPropertys ,addPropertys+"`");//添加后面的 `




                //加入传进来的数组插入数据库指令中
                //加入传进来的数组插入数据库指令中
                //加入指定名称的插入指令
                string insertStr = "insert into " + QuoteIdentifier(sheetName) + " (" + addItemsout + ")values (" + strValue_InsertWPS + ")";
                MySqlCommand comAdd = new MySqlCommand(insertStr, conn);
                for (int i = 0; i < insertValues.Count; i++)
                {
                    // Each @vN name matches its placeholder in insertStr, so the Nth list entry
                    // fills the Nth listed column.
                    comAdd.Parameters.AddWithValue("@v" + i, insertValues[i]);
                }
                comAdd.ExecuteNonQuery();


                conn.Close();

                //释放资源
                comAdd.Dispose();
            }
            catch (MySqlException ex)
            {
                // The error is logged with the database and table names and then rethrown to the
                // caller. The finally block closes the connection whether the insert succeeds or
                // fails.
                WriteLogMySQL(LogPath, ex.ToString() + "WriteDataToMysql" + SQLname + sheetName);
                throw;
            }
            finally
            {
                conn.Close();//关闭链接
            }
        }
        //更新数据库中的记录
        public static void UpdateDataToMysql(DataRow newRow,string SQLname, string Sheetname)
        {

            string connectionString = "server=" + SQLhost
                + ";port=3306;user=root;password='" + SQLpassword + "'; database='" + SQLname + "';";
            // Fills the whole table and lets MySqlCommandBuilder generate the UPDATE statement
            // from the select, which needs the table to have a primary key.
            using (MySqlDataAdapter adapter = new MySqlDataAdapter("select * from " + QuoteIdentifier(Sheetname), connectionString))
            {
                adapter.UpdateCommand = new MySqlCommandBuilder(adapter).GetUpdateCommand();
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                DataTable dataTable = dataSet.Tables[0];
                // The first column is cast to int on both rows, so it must hold an int key. Single
                // throws unless exactly one row matches.
                DataRow rows = dataTable.AsEnumerable().Single(r => (int)r[0] == (int)newRow[0]); ;
                for (int i = 1; i < dataTable.Columns.Count; i++)
                {
                    // Copies every column except the key, by position, so newRow must have the
                    // same column order as the table.
                    rows.SetField(i, newRow[i]);
                }
                // Only the row changed above is sent back as an UPDATE.
                adapter.Update(dataSet);
            }
        }
        /// <summary>
        /// 从SQL数据表中读取表格数据
        /// </summary>
        /// <param name="SQLname"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static DataTable ReadDataFromSQL(string SQLname, string sheetName)
        {
            DataTable dt = new DataTable();
            // Errors are logged and not thrown, so a failed read returns the empty DataTable
            // created above.
            MySqlConnection conn = new MySqlConnection("server=" + SQLhost
                + ";port=3306;user=root;password='" + SQLpassword + "'; database='" + SQLname + "';");
            MySqlDataAdapter adapter = new MySqlDataAdapter("select * from " + QuoteIdentifier(sheetName), conn);

            DataSet ds = new DataSet();
            try
            {
                conn.Open();

                adapter.Fill(ds, sheetName);


                string[] cols = new string[ds.Tables[sheetName].Rows.Count];



                for (int i = 0; i < ds.Tables[sheetName].Rows.Count; i++)
                {
                    // Tables with fewer than three columns get an empty file name here.
                    cols[i] = ds.Tables[sheetName].Columns.Count > 2 ? ds.Tables[sheetName].Rows[i][2].ToString() : "";//文件名

                }
                conn.Close();//关闭连接
                // Tables[0] is the table Fill just named sheetName.
                dt = ds.Tables[0];

            }
            catch (Exception A)
            {
                WriteLogMySQL(LogPath, A.ToString()+"ReadDataFromSQL"+ SQLname + sheetName);
            }

            return dt;
        }


        public static T ConvertFromDBVal<T>(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                // For example, ConvertFromDBVal<int>(DBNull.Value) returns 0 and
                // ConvertFromDBVal<string>(null) returns null.
                return default(T); // returns the default value for the type
            }
            else
            {
                // This is an unboxing cast, so the stored type must match T exactly; a boxed long
                // read as int throws InvalidCastException.
                return (T)obj;
            }
        }
    }
}
