using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using MySqlConnector;

namespace Web.Tests
{
    /// <summary>Reads rows back as the other parts read them (by position), and posts forms whose field order counts.</summary>
    public static class Rows
    {
        public static DataTable Read(string database, string sql)
        {
            using var conn = new MySqlConnection("server=datamysql;user id=root;password=<password>;database=" + database);
            var table = new DataTable();
            new MySqlDataAdapter(sql, conn).Fill(table);
            return table;
        }

        public static string PostInOrder(HttpClient client, string path, List<KeyValuePair<string, string>> form)
        {
            return client.PostAsync(path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
