using System;
using System.Collections.Generic;
using System.Linq;

namespace Web.Tests
{
    /// <summary>Rows as the collectors write them, in inverteredge_v4_0_1.</summary>
    public static class Seed
    {
        public const string Db = "inverteredge_v4_0_1";

        /// <summary>The month table of a base table, made as the collector makes it (LIKE the base).</summary>
        public static string Month(string baseTable, DateTime day, string db = Db)
        {
            string name = baseTable + day.ToString("yyyy_MM");
            WebHost.Sql(db, "CREATE TABLE IF NOT EXISTS " + name + " LIKE " + baseTable);
            return name;
        }

        /// <summary>Inserts one row: column names with their values, bound as parameters.</summary>
        public static void Row(string table, params (string, object)[] values)
        {
            RowIn(Db, table, values);
        }

        public static void RowIn(string db, string table, params (string, object)[] values)
        {
            string cols = string.Join(",", values.Select(v => "`" + v.Item1 + "`"));
            string pars = string.Join(",", values.Select((v, i) => "@v" + i));
            WebHost.Sql(db, "INSERT INTO " + table + " (" + cols + ") VALUES (" + pars + ")", values.Select((v, i) => ("@v" + i, v.Item2)).ToArray());
        }

        /// <summary>Removes a device's rows from the tables named.</summary>
        public static void Clear(string device, params string[] tables)
        {
            foreach (string t in tables) WebHost.Sql(Db, "DELETE FROM " + t + " WHERE 设备名称=@d", ("@d", device));
        }

        /// <summary>A client logged in as a seeded user with the rights given.</summary>
        public static System.Net.Http.HttpClient LoggedIn(string user, string rights)
        {
            WebHost.Sql(Db, "DELETE FROM usermanagement WHERE username=@u", ("@u", user));
            WebHost.Sql(Db, "INSERT INTO usermanagement (username,password,userrights,realname,phone) VALUES (@u,'pw',@r,'R','1')", ("@u", user), ("@r", rights));
            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["username"] = user, ["password"] = "pw", ["userrights"] = "", ["realname"] = "", ["phone"] = "", ["sc"] = "", ["lk"] = "" };
            WebHost.Post(client, "/Login/CheckLoginLevel", form);
            return client;
        }

        /// <summary>A form as the overview page posts it: a leading and trailing field around the axes.</summary>
        public static Dictionary<string, string> AxisForm(params string[] axes)
        {
            var form = new Dictionary<string, string> { ["n"] = axes.Length.ToString() };
            for (int i = 0; i < axes.Length; i++) form["ax" + i] = axes[i];
            form["end"] = "0";
            return form;
        }
    }
}
