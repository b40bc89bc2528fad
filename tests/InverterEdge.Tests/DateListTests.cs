/*
 * Writes two rows on each of two days into freshly recreated month tables, through DataToProtocols
 * and BatchSQL. It then checks that the web controllers list those days with the Ids of each day's
 * first and last row, and that the big-data read of the first day returns those two rows.
 */
using System.Collections;
using System.Linq;
using InverterEdgeV32netcore;
using InverterEdgeV4Core.Controllers;
using Xunit;

namespace InverterEdge.Tests
{
    /// <summary>The web's day lists (datelist) as MySQL's writers keep them beside the month tables' rows.</summary>
    public class DateListTests
    {
        [Fact]
        public void DaysWrittenIntoMonthTablesAreListedWithTheirIdRanges()
        {
            // StartOnce returns only after the program has set MySQL.Logpath.
            Edge.StartOnce();
            foreach (string t in new[] { "realdata", "inverterfaultrecord" })
            {
                // Each month table is recreated empty from its base table.
                Db.Exec($"DROP TABLE IF EXISTS {t}2025_02");
                Db.Exec($"CREATE TABLE {t}2025_02 LIKE {t}");
            }
            // Removing that month's datelist entries keeps earlier runs from adding days to the
            // expected list.
            Db.Exec("DELETE FROM datelist WHERE 日期 LIKE '2025/02/%'");
            string[] days = { "2025/02/03", "2025/02/03", "2025/02/04", "2025/02/04" };
            foreach (string day in days)
            {
                var data = new ArrayList { "DlDev", "Ax1", day, "10:00:00" };
                // Each row is device, axis, day and time, followed by the strings "1" to "24".
                data.AddRange(Enumerable.Range(1, 24).Select(i => i.ToString()).ToArray());
                EventPublish.DataToProtocols(new EventPublish.DataToProtocolStruct { SQLname = Db.Name, SQLTableName = "realdata2025_02", DatatoMySQL = data, DeviceName = "DlDev", InverterName = "Ax1" });
            }
            MySQL.BatchSQL(Db.Name, "inverterfaultrecord2025_02", days.Select(d => "DlDev,Ax1," + d + ",10:00:00 1ms,1,2,3,4,5,6,7,8").ToList());

            var alarms = new AlarmInforController();
            // The two calls differ only in their first argument and in which month table the
            // expected list is built from.
            Assert.Equal(Listed("realdata2025_02"), alarms.readDatesFromYM(12, "DlDev:Ax1", "2025_02"));
            Assert.Equal(Listed("inverterfaultrecord2025_02"), alarms.readDatesFromYM(32, "DlDev:Ax1", "2025_02"));
            string[] id = Ids("realdata2025_02");
            // The header line is skipped, and each remaining line is cut to its first two fields,
            // Id and day.
            string big = new ChartDataController().readRealBigData(11, "DlDev:Ax1", "2025_02", "2025/02/03", int.Parse(id[0]), int.Parse(id[1]), 0, 0, 0, 1, 0);
            Assert.Equal(new[] { id[0] + ";2025/02/03", id[1] + ";2025/02/03" }, big.Split("\r\n").Skip(1).Select(l => string.Join(";", l.Split(';').Take(2))));
        }

        /// <summary>
        /// GROUP_CONCAT orders the Ids ascending, so with the inserts in day order, id[0] and id[1]
        /// belong to the first day and id[2] and id[3] to the second.
        /// </summary>
        private static string[] Ids(string table) => Db.Scalar($"SELECT GROUP_CONCAT(Id ORDER BY Id) FROM {table}").ToString().Split(',');

        /// <summary>The day list the month table's own Ids give (two rows a day), the newest day first.</summary>
        private static string Listed(string table)
        {
            string[] id = Ids(table);
            // openId is the day's first Id and endId its last.
            return $"[{{\"distinctDate\":\"2025/02/04\",\"endId\":\"{id[3]}\",\"openId\":\"{id[2]}\"}},{{\"distinctDate\":\"2025/02/03\",\"endId\":\"{id[1]}\",\"openId\":\"{id[0]}\"}}]";
        }
    }
}
