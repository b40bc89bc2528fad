/*
 * Turns raw drive parameter strings into readable motor and encoder text, removes asset rows that
 * no longer match the configured devices, keeps the database disk above a free-space threshold by
 * dropping old month tables, dumps the database to a file, and checks a licence. Backup measures
 * free space through GetHardDiskSpace. On Windows that reads DriveInfo; elsewhere it runs df
 * through bash via GetMountPoint and ExecuteCommandInContainer. When space is low it drops tables
 * chosen by FilterTables and ordered by GetDateTimeFromSuffix. The licence checks decrypt stored
 * strings with enc and compare them with unit serial numbers and an operation counter. Database
 * work goes through the shared MySQL helper and static settings such as SQLname and LogPath, and
 * most failures are logged, not rethrown.
 */
using Dec;
using MySqlConnector;
using Newtonsoft.Json;
using OpcUaHelper;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices; // 需要包含这个命名空间来获取服务器信息
using System.Text;
using System.Text.RegularExpressions;


namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            /// <param name="motordata"></param>
            /// <returns>string[0]=电机型号，string[1]=当前电机,string[2]=电流电压，string[3]=编码器型号</returns>
            public static string[] MotorData(string[] motordata)
            {

                // The four output slots are filled in order: motor type text, the second input
                // passed through, a combined rating string, and encoder text. The input must hold
                // at least eight entries (indices 0 to 7), or indexing throws
                // IndexOutOfRangeException.
                string[] data = new string[4];
                // Index 0 is a numeric motor type code compared as an exact string, so "01" or "
                // 1" does not match "1" and falls to the default.
                switch (motordata[0])
                {
                    case "0":
                        data[0] = "没有电机";
                        break;

                    case "1":
                        data[0] = "异步电机";
                        break;

                    case "2":
                        data[0] = "同步电机";
                        break;
                    case "5":
                        data[0] = "他励同步电机";
                        break;
                    case "10":
                        data[0] = "1LE1 异步电机 ";
                        break;
                    case "11":
                        data[0] = "1LA1 异步电机";
                        break;
                    case "12":
                        data[0] = "1LE2 异步电机";
                        break;
                    case "13":
                        data[0] = "1LG6 异步电机";
                        break;
                    case "15":
                        data[0] = "1LA5 异步电机 ";
                        break;
                    case "16":
                        data[0] = "1LA6 异步电机";
                        break;
                    case "17":
                        data[0] = "1LA7 异步电机";
                        break;
                    case "100":
                        data[0] = "1LE1 异步电机";
                        break;
                    case "101":
                        data[0] = "1PC1 异步电机";
                        break;
                    case "102":
                        data[0] = "1PH2 异步电机";
                        break;
                    case "104":
                        data[0] = "1PH4 异步电机";
                        break;
                    case "105":
                        data[0] = "1LE5 异步电机";
                        break;
                    case "106":
                        data[0] = "1LE6 异步电机";
                        break;
                    case "107":
                        data[0] = "1PH7 异步电机";
                        break;
                    case "108":
                        data[0] = "1PH8 异步电机";
                        break;
                    case "10000":
                        data[0] = " 带有 DRIVE-CLiQ 的电机";
                        break;
                    case "10001":
                        data[0] = " 带 DRIVE-CLiQ 第 2 数据组的电机";
                        break;
                    // Any unlisted code, including an empty string or null (a string switch sends
                    // null to default), yields "-" rather than an error.
                    default:
                        data[0] = "-";
                        break;
                }
                // Passed through as is, so a null entry stays null in the result.
                data[1] = motordata[1];
                // Indices 2 to 6 are joined with unit suffixes. For example "400", "10", "5.5",
                // "50", "1450" give "400V/10A/5.5KW/50Hz/1450rpm". A null entry concatenates as
                // empty text, giving for example "V/10A/…".
                data[2] = motordata[2] + "V/" + motordata[3] + "A/" + motordata[4] + "KW/" + motordata[5] + "Hz/" + motordata[6] + "rpm";
                // Index 7 is the encoder type code, matched the same way as the motor code: exact
                // string comparison, with "-" for anything unlisted.
                switch (motordata[7])
                {
                    case "0":
                        data[3] = "无编码器";
                        break;

                    case "9999":
                        data[3] = "第三方编码器";
                        break;

                    case "202":
                        data[3] = "DRIVE-CLiQ 编码器 AS20 单圈";
                        break;

                    case "204":
                        data[3] = "DRIVE-CLiQ 编码器 AM20 多圈 4096";
                        break;

                    case "212":
                        data[3] = "DRIVE-CLiQ 编码器 AS21 单圈";
                        break;
                    case "214":
                        data[3] = "DRIVE-CLiQ 编码器 AM21 多圈 4096";
                        break;
                    case "222":
                        data[3] = "DRIVE-CLiQ 编码器 AS22 单圈";
                        break;
                    case "224":
                        data[3] = "DRIVE-CLiQ 编码器 AM22 多圈 4096";
                        break;
                    case "242":
                        data[3] = "DRIVE-CLiQ 编码器 AS24 单圈";
                        break;
                    case "244":
                        data[3] = "DRIVE-CLiQ 编码器 AM24 多圈 4096";
                        break;
                    case "1001":
                        data[3] = "旋转变压器 1 速度";
                        break;

                    case "1002":
                        data[3] = "旋转变压器 2 速度";
                        break;

                    case "1003":
                        data[3] = "旋转变压器 4 速度";
                        break;
                    case "1004":
                        data[3] = "旋转变压器 4 速度";
                        break;
                    case "3001":
                        data[3] = "1024 HTL A/B R";
                        break;

                    case "3002":
                        data[3] = "1024 TTL A/B R";
                        break;

                    case "3003":
                        data[3] = "2048 HTL A/B R";
                        break;
                    case "3005":
                        data[3] = "1024 HTL A/B";
                        break;
                    case "3006":
                        data[3] = "1024 TTL A/B";
                        break;
                    case "3007":
                        data[3] = "2048 HTL A/B";
                        break;
                    case "3008":
                        data[3] = "2048 TTL A/B";
                        break;
                    case "3009":
                        data[3] = "1024 HTL A/B 单极";
                        break;
                    case "3011":
                        data[3] = " 2048 HTL A/B 单极";
                        break;
                    case "3020":
                        data[3] = "2048 TTL A/B R 带传感";
                        break;
                    case "3081":
                        data[3] = "SSI 单圈  24 V";
                        break;
                    case "3082":
                        data[3] = "SSI 多圈 4096 24 V";
                        break;
                    case "3083":
                        data[3] = "1024 HTL A/B SSI 单圈";
                        break;
                    case "3088":
                        data[3] = "1024 HTL A/B SSI 单圈";
                        break;
                    case "3090":
                        data[3] = "4096 HTL A/B SSI 单圈";
                        break;
                    case "3109":
                        data[3] = "2000 nm TTL A/B R 距离编码";
                        break;
                    case "10000":
                        data[3] = "检测编码器";
                        break;
                    case "10050":
                        data[3] = "检测出带 EnDat2.x 接口的编码器";
                        break;

                    case "10051":
                        data[3] = "检测出的 DRIVE-CLiQ 编码器";
                        break;

                    case "10058":
                        data[3] = "检测出的数字量绝对编码器";
                        break;

                    case "10059":
                        data[3] = "检测出的数字量增量编码器";
                        break;

                    case "10100":
                        data[3] = "检测编码器";
                        break;
                    case "2001":
                        data[3] = "2048 1Vpp A/B C/D R";
                        break;
                    case "2002":
                        data[3] = "2048 1 Vpp A/B R";
                        break;
                    case "2003":
                        data[3] = "256 1 Vpp A/B R";
                        break;
                    case "2004":
                        data[3] = " 400 1 Vpp A/B R";
                        break;
                    case "2005":
                        data[3] = " 512 1 Vpp A/B R";
                        break;
                    case "2006":
                        data[3] = "192 1 Vpp A/B R";
                        break;
                    case "2007":
                        data[3] = "480 1 Vpp A/B R";
                        break;
                    case "2008":
                        data[3] = "800 1 Vpp A/B R";
                        break;
                    case "2010":
                        data[3] = "18000 1 Vpp A/B R 距离编码的";

                        break;
                    case "2012":
                        data[3] = "420 1 Vpp A/B R";
                        break;
                    case "2013":
                        data[3] = "675 1 Vpp A/B R";
                        break;
                    case "2051":
                        data[3] = "2048 1 Vpp A/B EnDat 多圈 4096";
                        break;

                    case "2052":
                        data[3] = "32 1 Vpp A/B EnDat 多圈 4096";
                        break;
                    case "2053":
                        data[3] = "512 1 Vpp A/B EnDat 多圈 4096";
                        break;
                    case "2054":
                        data[3] = "16 1 Vpp A/B EnDat 多圈 4096";
                        break;
                    case "2055":
                        data[3] = "2048 1 Vpp A/B EnDat 单圈";
                        break;
                    case "2081":
                        data[3] = "2048 1 Vpp A/B SSI 单圈";
                        break;
                    case "2082":
                        data[3] = "2048 1 Vpp A/B SSI 多圈 4096";
                        break;
                    case "2083":
                        data[3] = "2048 1 Vpp A/B SSI 单圈  故障位";
                        break;
                    case "2084":
                        data[3] = "2048 1 Vpp A/B SSI 多圈 4096 故障位";
                        break;
                    case "2110":
                        data[3] = "4000 nm 1 Vpp A/B R 距离编码的";
                        break;
                    case "2111":
                        data[3] = "20000 nm 1 Vpp A/B R 距离编码的";
                        break;
                    case "2112":
                        data[3] = "40000 nm 1 Vpp A/B R 距离编码的";
                        break;
                    case "2151":
                        data[3] = "16000 nm 1 Vpp A/B, EnDat 分辨率 100 nm";
                        break;
                    default:
                        data[3] = "-";
                        break;
                }
                // Slots 0, 2 and 3 are always non-null here; slot 1 is whatever the caller passed.
                return data;
            }

            /// <summary>
            /// Reconciles the asset table with the inverter configuration table. It gathers the
            /// configured names per type, gathers the names present in the asset table per type,
            /// asks Assetisrepeat for the names to remove, and deletes those rows through
            /// MySQL.DelSQLFiledvalue.
            /// </summary>
            public static void CleanAesset()
            {
                // In configuration rows, column 0 holds the device name, column 1 the type
                // compared with the marker literal, and columns 3 to 10 eight further name fields.
                // Every row therefore needs at least 11 columns.
                DataTable AllInfo = MySQL.ReadDataFromSQL(SQLname, SQLInverterConfigKey);

                // Two list pairs split the configuration by type: names and name fields for rows
                // whose type differs from the marker literal, and the same pair for rows that
                // equal it.
                List<string> Siemens = new List<string>();
                List<string> SASPIP = new List<string>();
                List<string> Simotion = new List<string>();
                List<string> SimotionIP = new List<string>();
                for (int i = 0; i < AllInfo.Rows.Count; i++)
                {
                    if (AllInfo.Rows[i][1].ToString() != "Simotion")
                    {
                        Siemens.Add(AllInfo.Rows[i][0].ToString());
                        // Eight fixed columns starting at index 3 are appended per row. The list
                        // is not reset per row, so it collects the fields of every row of this
                        // type.
                        for (int j = 0; j < 8; j++)
                        {
                            SASPIP.Add(AllInfo.Rows[i][3 + j].ToString());
                        }
                        // TargetNumber counts removals so far. Each RemoveAt shifts later items
                        // one place left, and both the index and the loop bound add the count
                        // back. Example ["a","","b"]: k=0 keeps "a"; k=1 removes "" (TargetNumber
                        // 1, bound 2+1=3); k=2 reads index 1, "b", and keeps it. Blank entries go
                        // and order is kept.
                        int TargetNumber = 0;
                        for (int k = 0; k < SASPIP.Count + TargetNumber; k++)
                        {
                            if (SASPIP[k - TargetNumber] == "" || SASPIP[k - TargetNumber] == null)
                            {
                                SASPIP.RemoveAt(k - TargetNumber);
                                TargetNumber++;
                            }
                        }
                    }
                    else
                    {
                        // Same collection and blank removal as the other branch, applied to rows
                        // whose type column equals the marker literal.
                        Simotion.Add(AllInfo.Rows[i][0].ToString());
                        for (int k = 0; k < 8; k++)
                        {
                            SimotionIP.Add(AllInfo.Rows[i][3 + k].ToString());
                        }
                        int TargetNumber = 0;
                        for (int k = 0; k < SimotionIP.Count + TargetNumber; k++)
                        {
                            if (SimotionIP[k - TargetNumber] == "" || SimotionIP[k - TargetNumber] == null)
                            {
                                SimotionIP.RemoveAt(k - TargetNumber);
                                TargetNumber++;
                            }
                        }
                    }
                }
                //读取数据库中所有的变频器名称
                DataTable Assetinfo = MySQL.ReadDataFromSQL(SQLname, SQLAsset);
                // asset1 and asset2 hold columns 1 and 2 (device name and drive name) of asset
                // rows whose column 12 differs from the marker literal. assetIP and
                // assetSimotionIP hold the same two columns for rows that equal it.
                List<string> asset1 = new List<string>();
                List<string> asset2 = new List<string>();
                List<string> assetIP = new List<string>();
                List<string> assetSimotionIP = new List<string>();
                if (Assetinfo.Rows.Count > 0)
                {
                    for (int i = 0; i < Assetinfo.Rows.Count; i++)
                    {
                        if (Assetinfo.Rows[i][12].ToString() != "Simotion")
                        {
                            asset1.Add(Assetinfo.Rows[i][1].ToString());
                            asset2.Add(Assetinfo.Rows[i][2].ToString());
                        }
                        else
                        {
                            assetIP.Add(Assetinfo.Rows[i][1].ToString());
                            assetSimotionIP.Add(Assetinfo.Rows[i][2].ToString());
                        }

                    }
                    // Only the two device-name lists are de-duplicated. The drive-name lists are
                    // passed to Assetisrepeat with any repeats they contain.
                    asset1 = asset1.Distinct().ToList();
                    assetIP = assetIP.Distinct().ToList();//去除重复值
                }
                //找到数据库中与配置不匹配的数据
                List<string> asset1isrepeat = Assetisrepeat(Siemens, asset1);
                List<string> asset2isrepeat = Assetisrepeat(SASPIP, asset2);
                List<string> assetSpIP = Assetisrepeat(Simotion, assetIP);
                List<string> assetspSpIP = Assetisrepeat(SimotionIP, assetSimotionIP);
                //删除多余的信息
                if (asset1isrepeat.Count > 0)
                {
                    for (int i = 0; i < asset1isrepeat.Count; i++)
                    {
                        // The last argument is an empty string for rows of the unmarked type and
                        // the marker literal for the marked type, so the two groups reach the
                        // delete helper with different type arguments.
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "设备名称", asset1isrepeat[i], "");
                    }
                }
                if (asset2isrepeat.Count > 0)
                {
                    for (int i = 0; i < asset2isrepeat.Count; i++)
                    {
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "变频器名称", asset2isrepeat[i], "");
                    }
                }
                if (assetSpIP.Count > 0)
                {
                    for (int i = 0; i < assetSpIP.Count; i++)
                    {
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "设备名称", assetSpIP[i], "Simotion");
                    }
                }
                if (assetspSpIP.Count > 0)
                {
                    for (int i = 0; i < assetspSpIP.Count; i++)
                    {
                        MySQL.DelSQLFiledvalue(SQLname, SQLAsset, "变频器名称", assetspSpIP[i], "Simotion");
                    }
                }
            }

            /// <summary>
            /// 关闭所有线程
            /// </summary>
            public static void CloseAllThread()
            {
                for (int i = 0; i < CUnumber; i++)
                {

                }
                // Environment.Exit ends the process at once with exit code 0, stopping every
                // thread, foreground ones included; nothing after this call runs.
                System.Environment.Exit(0);
            }

            /// <summary>
            /// Logs free space on the database disk and, when it is measured below the threshold,
            /// drops realdata/userdefined month tables oldest first until enough space is free. All
            /// errors are logged, not rethrown.
            /// </summary>
            public static void Backup()
            {
                // The threshold is in whole gigabytes, the same unit GetHardDiskSpace returns.
                int MinDiskSize = Convert.ToInt32(50);
                string LogDiskpath = LogPath;
                try
                {
                    // Only the first character of LogPath is passed. On Windows it is the drive
                    // letter; on other systems GetHardDiskSpace ignores it and measures the log
                    // mount point. A negative result means the size could not be measured.
                    long RemainSize = GetHardDiskSpace(LogDiskpath.Substring(0, 1));
                    MethodLibrary.WriteLog(LogPath, "剩余磁盘空间" + RemainSize + "G,磁盘阈值" + MinDiskSize);
                    int SQLMonths = 6;
                    List<string> dates = new List<string>();
                    string exceptTableString = SQLRealDataSheetName;
                    DateTime today = DateTime.Now;
                    today = today.ToLocalTime();
                    // 获取当前日期之前的日期，并格式化为“年月”
                    DateTime MonthsBeforeCurrentDate = today.AddMonths(-SQLMonths); // SQLMonths就是过去多少月
                    // "yyyy_MM_dd" cut to its first seven characters keeps "yyyy_MM". Going back
                    // six months from month 5 lands in month 11 of the previous year, so the
                    // prefix passed on ends in that year and "_11".
                    string TableString = exceptTableString + MonthsBeforeCurrentDate.ToString("yyyy_MM_dd").Substring(0, 7); //获取是过去多少月的数据表
                    // The names from GetAllTableName are narrowed by FilterTables to tables older
                    // than the current month. They are kept only if they end in four digits, an
                    // underscore and two digits, then sorted oldest first. The regex filter runs
                    // before the sort, so GetDateTimeFromSuffix never receives a name it would
                    // throw on.
                    List<string> tableList = FilterTables(MySQL.GetAllTableName(SQLname, TableString).TableNames).Where(s => Regex.IsMatch(s, @"\d{4}_\d{2}$")).OrderBy(s => GetDateTimeFromSuffix(s)).ToList();
                    // Cleanup runs only when free space was measured (not -1) and is below the
                    // threshold.
                    if (RemainSize >= 0 && RemainSize < MinDiskSize)
                    {
                        //如果磁盘剩余空间比设置的阈值小，就删除过去的几个月份数据表
                        MethodLibrary.WriteLog(LogPath, "数据库所在盘空间不足50G");
                        // n walks tableList from the oldest table. Each pass drops one table and
                        // measures again. The loop stops when space reaches the threshold, the
                        // list is used up, or measurement fails.
                        int n = 0;
                        while (RemainSize < MinDiskSize)
                        {
                            if (tableList.Count > 0)
                            {
                                if (n < tableList.Count)
                                {
                                    MySQL.DropTable(SQLname, tableList[n]);
                                }
                                else
                                {
                                    MethodLibrary.WriteLog(LogPath, "实在没有可以删除的数据了，请联系管理员");
                                    break;
                                }
                                // Space is measured again after every drop, since one table may
                                // free less than needed.
                                RemainSize = GetHardDiskSpace(LogDiskpath.Substring(0, 1));
                                n++;
                                // A failed measurement returns -1. That is below the threshold and
                                // would otherwise keep the loop dropping tables without a real
                                // reading.
                                if (RemainSize < 0)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                MethodLibrary.WriteLog(LogPath, "实在没有可以删除的数据了，请联系管理员");
                                break;
                            }

                        }
                    }

                }
                catch (Exception e)
                {
                    // Exceptions from listing, filtering or dropping tables all end up here with
                    // their stack trace. The loop does not resume after one.
                    MethodLibrary.WriteLog(LogPath, "删除数据错误" + e + "_________" + e.StackTrace);
                }

            }
            /// <summary>
            /// Keeps names containing "realdata" or "userdefined" (case-sensitive) whose last seven
            /// characters parse as a year and a two-digit month earlier than the current month.
            /// With the current month 5, a table ending "_03" of the same year is kept, "_05" of
            /// the same year is not, and any earlier year is kept. Names whose ending does not
            /// parse are skipped.
            /// </summary>
            public static List<string> FilterTables(List<string> allTables)
            {
                //这个方法可以筛选数据库里面需要被删除的月份数据表
                List<string> filteredTables = new List<string>();
                //allTables是从数据库里面读取到的数据表
                //这里面存在着不同年份和月份的表

                // 获取当前年份和月份
                int currentYear = DateTime.Now.Year;
                // Year and month are compared together, so a table qualifies only if its year is
                // earlier, or its year is the same and its month is earlier.
                int currentMonth = DateTime.Now.Month;
                // 遍历传入的所有表名
                foreach (string tableName in allTables)
                {
                    // 检查是否为realdata或userdefined表
                    // 这里只需要找到表名中包含realdata或者userdefined的部分，而不需要进一步检查后缀是否标准
                    if (tableName.Contains("realdata") || tableName.Contains("userdefined"))
                    {
                        // 尝试从表名中提取月份数字
                        // 这里直接尝试解析最后两个字符
                        if (int.TryParse(tableName.Substring(tableName.Length - 2), out int tableMonth))
                        {
                            // 从表名中提取年份，假设表名格式为 "realdata_YYYY_MM"
                            string[] parts = tableName.Substring(tableName.Length - 7).Split('_');

                            // 确保分割后的部分数量正确，表明识别出了年份
                            if (parts.Length == 2 && int.TryParse(parts[0], out int tableYear))
                            {
                                // 检查表是否早于当前月份
                                if (tableYear < currentYear || (tableYear == currentYear && tableMonth < currentMonth))
                                {
                                    // 如果表名含有tableYear和tableMonth，并且时间满足小于当前月份时间，则加入列表
                                    filteredTables.Add(tableName);
                                }
                            }
                        }
                    }
                }
                // 返回过滤后的表名列表
                return filteredTables;
            }
            // 辅助方法，从表名后缀获取DateTime对象
            private static DateTime GetDateTimeFromSuffix(string str)
            {
                // 正则表达式匹配4位数字+下划线+2位数字
                const string pattern = @"\d{4}_\d{2}$";
                // The anchored pattern takes only the final "yyyy_MM" of the name. ParseExact then
                // needs a month from 01 to 12, so a suffix such as "_13" passes the regex but
                // throws FormatException.
                Match m = Regex.Match(str, pattern);

                // 如果没有找到匹配，抛出异常
                if (!m.Success)
                {
                    // Backup filters names with the same pattern first, so this throw is reached
                    // only for a name that skipped that filter.
                    throw new ArgumentException("Invalid string format");
                }

                // 根据匹配到的格式创建DateTime对象
                return DateTime.ParseExact(m.Value, "yyyy_MM", null);
            }

            /*获取硬盘剩余大小
             *输入硬盘所在盘符名称
             *返回当前剩余空间 单位 G
            */
            public static long GetHardDiskSpace(string str_HardDiskName)
            {
                // This stays -1 when no drive name matches.
                long totalSize = -1;

                // 判断当前操作系统是否为Windows
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) // Windows系统检测
                {
                    // "D" becomes "D:\", the form DriveInfo.Name uses for Windows root drives, and
                    // the names are compared ignoring case.
                    str_HardDiskName = str_HardDiskName + ":\\";
                    foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
                    {
                        if (string.Equals(drive.Name, str_HardDiskName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Integer division truncates to whole gibibytes: 53,687,091,199 free
                            // bytes give 49, and one byte more gives 50.
                            totalSize = drive.TotalFreeSpace / (1024 * 1024 * 1024);
                        }
                    }
                }
                else // 接下来处理非Windows系统
                {

                    // Non-Windows systems ignore the drive name and measure the file system
                    // holding the fixed log directory. A -1 from that call passes through
                    // unchanged.
                    totalSize = GetDiskFreeSpaceForLogDirectory();
                    return totalSize;

                }

                // On Windows this is still -1 when no drive name matched.
                return totalSize;
            }
            /// <summary>
            /// 日志存储磁盘的剩余磁盘空间
            /// </summary>
            /// <returns></returns>
            public static long GetDiskFreeSpaceForLogDirectory()
            {
                // This returns -1 when the mount point is empty, the df output does not match, or
                // the command fails.
                long availableSpace = -1L;
                // An empty mount point (command failure, or no second line from df) skips
                // measurement and leaves the result at -1.
                string mountPoint = GetMountPoint("/mnt/InverterEdge/20_log");

                // 检查获取的挂载点是否为空
                if (!string.IsNullOrEmpty(mountPoint))
                {
                    // 执行df命令
                    string quotedMountPoint = "'" + mountPoint.Replace("'", "'\\''") + "'";
                    // Wrapping the mount point in single quotes, with each embedded quote
                    // rewritten as '\'', makes bash read it as one literal word even with spaces.
                    // -P keeps each file system on one line, and tail keeps the data line below
                    // the header.
                    string dfCommand = $"df -P {quotedMountPoint} | tail -n 1";
                    try
                    {
                        var result = ExecuteCommandInContainer(dfCommand);
                        // 解析df命令的输出
                        Match match = Regex.Match(result, @"\s+\d+\s+\d+\s+(\d+)\s+\d+\%\s+");
                        // The regex matches the POSIX columns after the file system name: total
                        // blocks, used, available (captured), then capacity with a percent sign
                        // followed by whitespace. "/dev/sda1 104857600 52428800 52428800 50% /mnt"
                        // captures 52428800 blocks of 1024 bytes.
                        if (match.Success)
                        {
                            // Blocks times 1024 gives bytes, and dividing by 1024³ gives whole
                            // gibibytes: 52428800 × 1024 = 53,687,091,200 bytes, which gives 50.
                            availableSpace = long.Parse(match.Groups[1].Value) * 1024;//转Byte
                            availableSpace = availableSpace / (1024 * 1024 * 1024);
                            availableSpace = long.Parse(match.Groups[1].Value) * 1024;//转Byte
                            availableSpace = availableSpace / (1024 * 1024 * 1024);
                        }
                    }
                    catch (Exception e)
                    {
                        // Parse errors and overflow are caught here too, and the result stays -1.
                        Console.WriteLine("获取磁盘剩余空间时出现错误: " + e.Message);
                    }
                }
                return availableSpace;
            }
            /// <summary>
            /// 根据路径解析挂载点目录
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            private static string GetMountPoint(string path)
            {
                // 执行df命令来获取挂载点
                string dfCommand = $"df -P {path} | awk 'NR==2{{print $6}}'";

                try
                {
                    // awk prints the sixth field of the second df line, the mount point column.
                    // The doubled braces in the interpolated string produce the literal braces awk
                    // needs, and Trim drops the trailing newline.
                    return ExecuteCommandInContainer(dfCommand).Trim();
                }
                catch (Exception e)
                {
                    Console.WriteLine("获取挂载点时出现错误: " + e.Message);
                    // The empty string tells GetDiskFreeSpaceForLogDirectory to skip measurement.
                    return "";
                }
            }
            /// <summary>
            /// Runs a command through bash -c and returns its standard output. Standard error is
            /// not captured, and a start failure returns an empty string, so callers cannot tell it
            /// apart from empty output.
            /// </summary>
            private static string ExecuteCommandInContainer(string command)
            {
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = "/bin/bash";
                        // ArgumentList passes "-c" and the command as two separate arguments, so
                        // the whole command text reaches bash as one string without extra
                        // splitting.
                        process.StartInfo.ArgumentList.Add("-c");
                        process.StartInfo.ArgumentList.Add(command);
                        // UseShellExecute must be false for standard output to be redirected.
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;

                        process.Start();
                        // 可选：打印进程 ID
                        Console.WriteLine($"Command '{command}' started with process ID: {process.Id}");
                        // Output is read to the end before WaitForExit, so the child never blocks
                        // on a full pipe while this process waits for it to exit.
                        string result = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        return result;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"执行命令 {command} 时出错: " + e.Message);
                    return "";
                }
            }

            /// <summary>
            /// Returns the smallest whole-day distance between any file's creation time and
            /// LastSQLDate. Duration makes each gap absolute, so files created after LastSQLDate
            /// count too. A file created 2 days 23 hours from LastSQLDate contributes 2.
            /// </summary>
            public static int GetBackupFileTime(System.Collections.ArrayList path, string LastSQLDate)
            {
                List<int> DataTimeList = new List<int>();
                {
                    TimeSpan[] BackUpTime = new TimeSpan[path.Count];
                    for (int i = 0; i < path.Count; i++)
                    {
                        FileInfo info = new FileInfo(path[i].ToString());
                        DateTime dt1 = Convert.ToDateTime(info.CreationTime);
                        // Convert.ToDateTime parses LastSQLDate with the current culture and
                        // throws on text it cannot read; parsing repeats for every file.
                        DateTime dt2 = Convert.ToDateTime(LastSQLDate);
                        BackUpTime[i] = dt2.Subtract(dt1).Duration();
                        DataTimeList.Add(BackUpTime[i].Days);
                    }
                }


                // Min throws InvalidOperationException when path is empty.
                return DataTimeList.Min();

            }
            /// <summary>
            /// 文件夹大小
            /// </summary>
            /// <param name="dirPath">文件夹路径</param>
            /// <returns></returns>
            public static long GetDirectoryLength(string dirPath)
            {
                long len = 0;
                // A path that is not an existing directory is treated as a single file. FileSize
                // throws FileNotFoundException when no such file exists either, so the log line
                // after it is only written for an existing file.
                if (!Directory.Exists(dirPath))
                {
                    len = FileSize(dirPath);
                    MethodLibrary.WriteLog(LogPath, "找不到数据库文件" + dirPath);


                }
                else
                {
                    //定义一个DirectoryInfo对象
                    DirectoryInfo di = new DirectoryInfo(dirPath);

                    //通过GetFiles方法,获取di目录中的所有文件的大小
                    foreach (FileInfo fi in di.GetFiles())
                    {
                        // Only files directly in this directory are summed here; nested files are
                        // counted through the recursion below, each exactly once.
                        len += fi.Length;
                    }

                    //获取di中所有的文件夹,并存到一个新的对象数组中,以进行递归
                    DirectoryInfo[] dis = di.GetDirectories();
                    if (dis.Length > 0)
                    {
                        for (int i = 0; i < dis.Length; i++)
                        {
                            // Recursion goes depth first into each subdirectory, adding that
                            // subtree's total in bytes.
                            len += GetDirectoryLength(dis[i].FullName);
                        }
                    }
                }

                return len;
            }
            /// <summary>
            /// Returns the length in bytes. FileInfo.Length throws when the path is missing or is a
            /// directory.
            /// </summary>
            public static long FileSize(string filePath)
            {
                //创建一个FileInfo对象
                FileInfo fi = new FileInfo(filePath);

                //FileInfo.Length属性返回文件的大小
                return fi.Length;
            }
            /// <summary>
            /// 备份数据库
            /// </summary>
            /// 
            public static void BackUpSQL()
            {
                // 获取参数
                StringBuilder sqlPath = new StringBuilder(); //拼接sql备份路径
                // The "G" format depends on the current culture. Removing '-', ':', spaces and '/'
                // turns it into a mostly digit string used as the file name, so two backups in the
                // same second get the same name. Replace changes the StringBuilder itself.
                StringBuilder z = new StringBuilder();
                z.AppendFormat("{0}", DateTime.Now.ToLocalTime().ToString("G")).Replace("-", "").Replace(":", "").Replace(" ", "").Replace("/", "");//拼接今天日期信息
                string filename = z.ToString();//拼接文件名

                // The backup folder is the install path plus SQLDataPath and SQLBackupPath, joined
                // with backslashes. It is created when absent so that the -r target has an
                // existing parent.
                if (!Directory.Exists(MySQL.GetMySqlInstallPath(SQLname) + SQLDataPath + "\\" + SQLBackupPath + "\\"))
                {
                    Directory.CreateDirectory(MySQL.GetMySqlInstallPath(SQLname) + SQLDataPath + "\\" + SQLBackupPath + "\\");  //创建备份目录
                }

                string pathFilename123 = MySQL.GetMySqlInstallPath(SQLname) + SQLDataPath + "\\" + SQLBackupPath + "\\" + filename + ".sql";//拼接备份路径
                // mysqldump writes database SQLname to the quoted file path given to -r, so spaces
                // in the path work. --quick streams rows, --lock-tables locks tables while
                // dumping, and --force keeps going after SQL errors.
                sqlPath.AppendFormat(@"mysqldump --quick --host=localhost --default-character-set=gbk --lock-tables --verbose  --force --port=3306 --user=root --password=" + MySQL.SQLpassword + " " + SQLname + " -r \"{0}\"", pathFilename123);
                string StartPath = MySQL.GetMySqlInstallPath(SQLname) + "bin";
                string FinalCommand = sqlPath.ToString();
                // The command runs with the install's bin folder as its start path, where
                // mysqldump is expected to be found.
                Cmd.StartCmd(StartPath, FinalCommand);
            }
            #region CLiQ Data
            /// <summary>
            /// 读取授权
            /// </summary>
            private static void CheckLicenceFromKey(ThreadParameterStruct[][] KeyInfo)
            {
                // keyright turns true only when a unit serial matches and the counter difference
                // fits the licence. n caps the loop at 51 passes, after which the method returns
                // and the outcome appears only in the log.
                bool keyright = false;
                int n = 0;

                while (!keyright)
                {
                    //加载key文件
                    FileStream key = new FileStream(KeyPath, FileMode.Open);
                    // The reader and writer share one FileStream. After reading to the end, the
                    // writer's output lands at the file's end, appending the new line.
                    StreamReader sr = new StreamReader(key);
                    StreamWriter sw = new StreamWriter(key);
                    try
                    {
                        if (File.Exists(KeyPath))
                        {
                            string test = null;
                            enc.DesEncrypt(test);
                            List<string> keyisreset = new List<string>();
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                keyisreset.Add(line);
                            }

                            string SNnumber = keyisreset[0].ToString();
                            string outtime = keyisreset[1].ToString();
                            string lastTime = null;//key文件的最后保存时间，用来读取一段时间内操作的变频器数量，由于没有可读性，可能被相应修改，所以后面要加个时间作条件
                            string liscensekeyculifeday = enc.DesDecrypt(keyisreset[0].ToString()).Substring(enc.DesDecrypt(keyisreset[0].ToString()).Length - 8);
                            string licencekeyinverternumber = enc.DesDecrypt(keyisreset[0].ToString()).Substring(0, enc.DesDecrypt(keyisreset[0].ToString()).Length - 8);
                            enc.DesDecrypt(keyisreset[1].ToString()).Substring(0, 8);//授权创建时间
                            string liscensekeyexpireddateStr = enc.DesDecrypt(keyisreset[1].ToString()).Substring(8, 10);
                            int licenceCUnumber = Convert.ToInt32(enc.DesDecrypt(keyisreset[1].ToString()).Substring(18));
                            DateTime currentDate = Convert.ToDateTime(DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd"));
                            DateTime expireddate = Convert.ToDateTime(liscensekeyexpireddateStr);
                            TimeSpan ts = expireddate.Subtract(currentDate);
                            // Days from today's date to the expiry date, rounded by
                            // Convert.ToInt32. On the expiry day itself this is 0, which counts as
                            // expired.
                            int remainday = Convert.ToInt32(ts.TotalDays);
                            // The renewal warning is logged only in the window from 1 to 30
                            // remaining days.
                            if (remainday <= 30 && remainday > 0)
                            {
                                MethodLibrary.WriteLog(LogPath, "授权还有" + remainday + "天即将到期，请重新购买授权");
                            }
                            if (remainday > 0)
                            {
                                for (int i = 0; i < KeyInfo.Count(); i++)
                                {
                                    // Only the first element of each inner parameter array is
                                    // checked.
                                    string SN = KeyInfo[i][0].SNnumber;
                                    string CUnumberone = KeyInfo[i][0].CUOperateTime;
                                    if (SN == licencekeyinverternumber)
                                    {
                                        int recordedCUnumber;
                                        // A third line holds the stored counter baseline. Without
                                        // it, the current counter becomes the baseline and is
                                        // encrypted and appended as a new line, so the first check
                                        // always measures a difference of 0.
                                        if (keyisreset.Count > 2)//判断key文件里是否有记录
                                        {
                                            lastTime = keyisreset[2];
                                            recordedCUnumber = Convert.ToInt32(enc.DesDecrypt(lastTime));
                                        }
                                        else
                                        {
                                            keyisreset.Add(enc.DesEncrypt(CUnumberone));
                                            lastTime = keyisreset[2];
                                            sw.Write(Environment.NewLine);
                                            sw.Write(keyisreset[2]);
                                            recordedCUnumber = Convert.ToInt32(CUnumberone);
                                        }
                                        // Passes when current minus baseline is below the licensed
                                        // count. With baseline 100 and count 50, a current value
                                        // of 140 (difference 40) passes and 150 fails.
                                        if (Convert.ToInt32(CUnumberone) - recordedCUnumber < licenceCUnumber)
                                        {
                                            keyright = true;
                                            MethodLibrary.WriteLog(LogPath, "授权正确");
                                            break;
                                        }
                                    }

                                }

                            }
                            if (remainday <= 0)
                            {
                                MethodLibrary.WriteLog(LogPath, "授权到期，请重新购买授权");
                                keyright = false;
                            }
                            // Closing the writer flushes any appended baseline into the file, and
                            // closing the streams releases the file so the next pass can reopen
                            // it.
                            sw.Close();
                            sr.Close();
                            key.Close();
                        }
                        else
                        {
                            MethodLibrary.WriteLog(LogPath, "没有key文件，请检查配置目录下key文件");
                            throw new ArgumentNullException();
                        }



                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a bad decrypt, parse or missing line, is logged
                        // and the streams are closed before the next attempt.
                        MethodLibrary.WriteLog(LogPath, ex + "key文件不正确，请检查key文件，程序已退出");
                        sw.Close();
                        sr.Close();
                        key.Close();
                    }
                    n++;
                    if (n > 50)
                    {
                        MethodLibrary.WriteLog(LogPath, "无法通过key验证，程序已退出");
                        break;
                    }

                }
            }

            /// <summary>
            /// 读取授权
            /// </summary>
            private static bool CheckLicenceFromMySQL(ThreadParameterStruct[][] KeyInfo)
            {
                // The while loop has no attempt limit and only its condition ends it, so the
                // method returns only once some pass sets keyright, and therefore only returns
                // true.
                bool keyright = false;
                int n = 0;
                string licencekeyinverternumber;
                int XiTongShiJian;
                int liscensekeyexpireddateStr;
                // Names of the two tables read on every pass: the licence row and the stored
                // counter-and-day row.
                string Samelicence = "licensekey";
                string Timelicence = "licensekeyculifeday";
                ArrayList arrayList = new ArrayList();
                string CurrentSystemTime = "";
                string lastday = "";
                int test = 0;
                while (!keyright)
                {
                    try
                    {
                        // test counts passes. test < 2 is true only on the first pass, so the
                        // detailed progress logs appear once.
                        test++;
                        if (test < 2)
                        {
                            MethodLibrary.WriteLog(MySQL.Logpath, "开始读取授权");
                        }
                        //读取授权
                        DataTable ORIDinfo = MySQL.ReadDataFromSQL(SQLname, Samelicence);
                        DataTable licensetime = MySQL.ReadDataFromSQL(SQLname, Timelicence);
                        // An empty licence table marks the licence invalid, and the loop reads
                        // both tables again.
                        if (ORIDinfo.Rows.Count != 0)
                        {
                            string SNnumber = ORIDinfo.Rows[0][1].ToString();//读取授权中的序列码
                            // Decrypted layout as used below: characters 0–3 head, 4–9 a six-digit
                            // expiry in YYMMDD, 10–12 the licensed count, 13 onward the serial.
                            // "050" at 10–12 gives 50, and the expiry digits become "20YY-MM-DD".
                            // Text shorter than 13 characters throws and is caught.
                            string DetailsSN = enc.DesDecrypt(SNnumber);
                            int SeriesLongTime = DetailsSN.Length;
                            //解密后的序列码包括： 4位头码+授权过期日期(220615)+3位授权CU数量+授权序列码
                            liscensekeyexpireddateStr = Convert.ToInt32(DetailsSN.Substring(10, 3));//读取授权CU数量
                            licencekeyinverternumber = DetailsSN.Substring(13);//读取授权序列码
                            string liscensekeyexpireddatetimeStr = "20" + DetailsSN.Substring(4, 2) + "-" + DetailsSN.Substring(6, 2) + "-" + DetailsSN.Substring(8, 2);
                            string SNnumberhead = DetailsSN.Substring(0, 4);
                            // The last head character is written to the CUnumber column of the
                            // licence row before any check.
                            string GongYingshangCode = SNnumberhead.Substring(SNnumberhead.Length - 1, 1);
                            MySQL.UpdateLifeDays(SQLname, Samelicence, "CUnumber", "1", GongYingshangCode);
                            //计算剩余授权天数
                            DateTime currentDate = Convert.ToDateTime(DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd"));
                            DateTime expireddate = Convert.ToDateTime(liscensekeyexpireddatetimeStr);
                            TimeSpan ts = expireddate.Subtract(currentDate);
                            // Remaining days are written to lifedays before the checks; 0 or less
                            // counts as expired.
                            int remainday = Convert.ToInt32(ts.TotalDays);
                            CurrentSystemTime = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd");
                            MySQL.UpdateLifeDays(SQLname, Samelicence, "lifedays", "1", remainday.ToString());//更新授权数据中的剩余授权天数
                                                                                                              //授权CU数量和数据库授权CU数量比较
                            if (test < 2)
                            {
                                MethodLibrary.WriteLog(MySQL.Logpath, "更新授权天数");
                            }
                            if (remainday > 0)
                            {
                                for (int i = 0; i < KeyInfo.Count(); i++)
                                {
                                    if (test < 2)
                                    {
                                        MethodLibrary.WriteLog(MySQL.Logpath, "查看SN," + i.ToString());
                                    }
                                    string SN = "";
                                    // Uses the unit's SNnumber; when it is empty, compares the
                                    // tail of r7843SNnumber with the licensed serial's length, so
                                    // a six-character licence serial is compared with the last six
                                    // characters. A shorter r7843SNnumber makes Substring throw,
                                    // which marks the licence invalid.
                                    if (KeyInfo[i][0].SNnumber != "")
                                    {
                                        SN = KeyInfo[i][0].SNnumber;
                                    }
                                    else
                                    {
                                        SN = KeyInfo[i][0].r7843SNnumber;
                                        SN = SN.Substring(SN.Length - licencekeyinverternumber.Length);
                                    }
                                    if (test < 2)
                                    {
                                        MethodLibrary.WriteLog(MySQL.Logpath, "SN:" + SN + "," + i.ToString() + "," + licencekeyinverternumber);
                                    }
                                    string CUnumberone = KeyInfo[i][0].CUOperateTime;
                                    //比较授权SN号和csv配置的SN号
                                    if (SN == licencekeyinverternumber)
                                    {
                                        MethodLibrary.WriteLog(MySQL.Logpath, "SN正常");
                                        // More than 360 remaining days passes without the counter
                                        // check and overwrites lifedays with 999. There is no
                                        // break, so the remaining units are still scanned.
                                        if (remainday > 360)
                                        {
                                            keyright = true;
                                            MySQL.UpdateLifeDays(SQLname, Samelicence, "lifedays", "1", "999");
                                            MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "1");
                                        }
                                        else
                                        {

                                            //判断数据库操作的时间和CU数量

                                            if (licensetime.Rows.Count > 0)//判断数据库中是否存有当前的操作时间和数量
                                            {
                                                // Row 0, column 2 is the counter baseline and column
                                                // 3 the last recorded day.
                                                XiTongShiJian = Convert.ToInt32(licensetime.Rows[0][2]);
                                                lastday = licensetime.Rows[0][3].ToString();
                                                if (DateTime.TryParse(lastday, out DateTime checktrydate))
                                                {
                                                    ts = currentDate.Subtract(Convert.ToDateTime(lastday));
                                                    int checkonetimeday = Convert.ToInt32(ts.TotalDays);
                                                    // Today is on or after the last recorded day. A
                                                    // counter difference below the licensed count then
                                                    // passes, stores today as the new day and ends the
                                                    // scan.
                                                    if (checkonetimeday >= 0)
                                                    {
                                                        if (Convert.ToInt32(CUnumberone) - XiTongShiJian < liscensekeyexpireddateStr)
                                                        {
                                                            keyright = true;
                                                            MethodLibrary.WriteLog(LogPath, "授权正确");
                                                            n = 0;
                                                            MySQL.UpdateLifeDays(SQLname, Timelicence, "day", "1", CurrentSystemTime);//更新当前的系统时间
                                                            MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "1");//更新授权是否有效，1为有效，0为无效
                                                            break;

                                                        }
                                                    }

                                                    else
                                                    {

                                                        // Today earlier than the stored day marks the
                                                        // licence invalid and ends the scan. keyright stays
                                                        // false, so the while loop repeats.
                                                        keyright = false;
                                                        MethodLibrary.WriteLog(LogPath, "系统时间不正确");
                                                        MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "0");//更新授权是否有效，1为有效，0为无效
                                                        n = 0;
                                                        break;
                                                    }
                                                }

                                                // Reached when the stored day does not parse, or
                                                // when it parses, today is not earlier, and the
                                                // counter difference is not below the licensed
                                                // count. The day is reset to today and isvalidate
                                                // set to 1, while keyright stays false.
                                                MethodLibrary.WriteLog(MySQL.Logpath, "时间格式错误，" + XiTongShiJian + "," + lastday);
                                                CurrentSystemTime = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd");
                                                MySQL.UpdateLifeDays(SQLname, Timelicence, "day", "1", CurrentSystemTime);//更新当前的系统时间
                                                MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "1");//更新授权是否有效，1为有效，0为无效
                                            }//判断是否有数据库数据
                                            else//没有数据库数据就先创建一个初始数据
                                            {
                                                // First run with no stored row: a row of
                                                // "CUlifedays", the current counter and today's date
                                                // becomes the baseline, and the check passes.
                                                arrayList.Add("CUlifedays");
                                                arrayList.Add(CUnumberone);
                                                arrayList.Add(CurrentSystemTime);
                                                if (DateTime.TryParse(CurrentSystemTime, out DateTime trydate))
                                                {
                                                    MySQL.WriteInverterDataToMysql(SQLname, Timelicence, arrayList);
                                                    keyright = true;
                                                    MethodLibrary.WriteLog(LogPath, "授权正确");
                                                    MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "1");//更新授权是否有效，1为有效，0为无效
                                                    n = 0;
                                                    break;
                                                }
                                                else
                                                {
                                                    // If today's date text does not parse, the scan ends
                                                    // without a result and the while loop repeats.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (test < 2)
                                        {
                                            MethodLibrary.WriteLog(MySQL.Logpath, "SN不正常，" + SN + "," + i + "," + licencekeyinverternumber);
                                        }
                                    }
                                }
                            }
                            // Expired licence: isvalidate is set to 0 and keyright to false, so
                            // the while loop repeats.
                            if (remainday <= 0)
                            {
                                if (n > 5)
                                {
                                    MethodLibrary.WriteLog(LogPath, "授权到期，请重新购买授权");
                                }
                                MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "0");//更新授权是否有效，1为有效，0为无效
                                keyright = false;
                            }
                        }//判断是否有SQL数据
                        else
                        {
                            if (n > 5)
                            {
                                MethodLibrary.WriteLog(LogPath, "没有license，请检查数据库");
                            }
                            MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "0");//更新授权是否有效，1为有效，0为无效
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception marks the licence invalid in the table, and the loop tries
                        // again.
                        MethodLibrary.WriteLog(LogPath, ex + "无法通过key验证，程序无法执行,获取key程序报错" + CurrentSystemTime);
                        MySQL.UpdateLifeDays(SQLname, Samelicence, "isvalidate", "1", "0");//更新授权是否有效，1为有效，0为无效
                    }
                }
                test = 0;
                return keyright;
            }



            #endregion
        }

    }
}
