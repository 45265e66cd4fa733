/*
 * Builds chart data for the tab selected in MainForm.TabCurNumAna. Each public method takes that
 * tab's UC_my and EChartsDataObj, queries the SQLite log table for rows whose fileid is in tp.Ids,
 * and writes the result as JavaScript array assignments to a file in the cache folder. Each method
 * first looks for a cache file named from its own prefix and ComFunc.Md5Hash(tp.Ids); if one
 * exists, it only points EChart.FS_DataFilePath at it. Otherwise it clears FS_DataFilePath, takes
 * a connection from MainForm.connSet under tp.GroupId or stores a new one there, and sets the path
 * again only after the file write succeeds. The two private helpers serve GetEchartsDataRef, where
 * they group percent-encoded bytes and test them as UTF-8 to choose a decoding charset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Web;

namespace LogBao.Funcs
{
    /// <summary>
    /// Holds only static methods and no fields, so all state lives in MainWindow and its per-tab
    /// lists and in the cache files on disk.
    /// </summary>
    static class ReportData
    {
        // 概述分析的数据处理
        public static void GetEchartsData(object obj)
        {
            // obj must be a MainWindow, because the as-cast gives null for anything else and the
            // next line then throws. The tab index read here selects both the UC_my entry and the
            // EChartsDataObj entry, so the two lists must be indexed alike.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FShour_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            // The cache name joins a per-method prefix with ComFunc.Md5Hash(tp.Ids), so the same
            // file is reused for the same tp.Ids whatever tp.GroupId is. Each method uses a
            // different prefix, so hourly, daily and other outputs for one tp.Ids sit in separate
            // files.
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            // A file that already exists is taken as complete. Its content is not checked, and it
            // is not rebuilt while it stays on disk.
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            // Cleared before any query so that an early return or a failed write leaves an empty
            // path rather than one from an earlier call on this tab.
            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            // Connections are shared per tp.GroupId through MainForm.connSet. A missing or null
            // entry gets a new connection from ComFunc.GetSqlConnection, which is stored for later
            // calls, and this method never closes it.
            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }

            // 取时间范围
            command.CommandText = "SELECT time FROM log WHERE fileid IN (" + tp.Ids + ") ORDER BY time LIMIT 1";
            // The earliest time is read first. Time values are handled as yyyyMMddHHmmss numbers,
            // as the Substring(0, 8) and the parse format below show.
            SQLiteDataReader reader = command.ExecuteReader();
            reader.Read();
            long timeStart;
            // HasRows is false when no log row has a fileid in tp.Ids. The method then stops with
            // FS_DataFilePath still empty and no cache file written, so the next call queries
            // again.
            if (reader.HasRows)
            {
                timeStart = reader.GetInt64(0);
            }
            else
            {
                reader.Close();
                MessageBox.Show("没有数据，无法进行分析");
                return;
            }
            reader.Close();

            // The latest time needs no empty check, because the query above already found at least
            // one matching row.
            command.CommandText = "SELECT time FROM log WHERE fileid IN (" + tp.Ids + ") ORDER BY time DESC LIMIT 1";
            SQLiteDataReader reader2 = command.ExecuteReader();
            reader2.Read();
            long timeEnd = reader2.GetInt64(0);
            reader2.Close();

            // 开始合并数据
            string tmpDateFirst = timeStart.ToString().Substring(0, 8);

            // 时间范围
            long startToday = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(timeStart.ToString(), "yyyyMMddHHmmss"));
            // Both ends become stamps that the loops below step by 3600 and 86400, so they are
            // treated as seconds and the hour and day arithmetic works on plain longs.
            long endToday = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(timeEnd.ToString(), "yyyyMMddHHmmss"));
            // 按天循环，统计起止时间
            long loopStart = startToday;
            // loopEnd starts at 23:59:59 of the first row's day, built from its first eight
            // digits. For a first row at 08:30:15, the first day window runs from 08:30:15 to
            // 23:59:59.
            long loopEnd = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(tmpDateFirst + "235959", "yyyyMMddHHmmss"));
            // xDate gets one yyyyMMddHH label per hour bucket and yFlow one sum per bucket, in the
            // same order, so index i of both arrays describes the same hour.
            List<string> xDate = new List<string>();
            List<long> yFlow = new List<long>();
            // There is one pass per calendar day between the first and last row. Every day in that
            // span produces buckets, even a day with no rows, whose sums are then zero.
            while (loopStart <= endToday)
            {
                // Clamping the final day to the last row's time keeps the hours after it out of
                // the chart. Once clamped, the step at the end of the loop moves loopStart past
                // endToday and the loop ends.
                if (loopEnd > endToday) loopEnd = endToday;
                long oneStart = loopStart;
                // oneEnd is the :59:59 second of loopStart's hour, so the first bucket may be
                // partial. With loopStart at 08:30:15, the first bucket covers 08:30:15 to
                // 08:59:59.
                long oneEnd = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(ComFunc.GetTimeFromStamp(loopStart, "yyyyMMddHH") + "5959", "yyyyMMddHHmmss"));
                // caseData collects one sum(case ...) column per hour, so a whole day is read with
                // a single query instead of one query per hour.
                string caseData = "";
                // A day has at most 24 buckets. On the first and last day the break below ends the
                // loop earlier.
                for (long i = 0; i < 24; i++)
                {
                    // On the last day loopEnd can fall inside an hour. Clamping makes that hour's
                    // bucket end at the last row's time.
                    if (oneEnd > loopEnd) oneEnd = loopEnd;

                    // 开始拼接sql
                    string time1 = ComFunc.GetTimeFromStamp(oneStart, "yyyyMMddHHmmss");
                    string time2 = ComFunc.GetTimeFromStamp(oneEnd, "yyyyMMddHHmmss");
                    // oneEnd is recomputed from time1 after time2 is taken, so a clamped value
                    // does not carry into the next step. When the clamp applied, the recomputed
                    // hour end is at or past loopEnd and the break below fires.
                    oneEnd = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(time1.Substring(0, 10) + "5959", "yyyyMMddHHmmss"));
                    // Labels are the first ten digits of the bucket start, so a partial first hour
                    // still carries its own hour as label.
                    xDate.Add(time1.Substring(0, 10));
                    if (caseData == "")
                    {
                        // Both bounds are inclusive, and the next bucket starts one second after
                        // this one ends, so buckets never overlap. Every column is aliased a.
                        // SQLite accepts duplicate aliases, and the values are read by position,
                        // so only the column order matters.
                        caseData = "sum(case when time >= " + time1 + " and time <=" + time2 + " Then filesize  else 0 end) as a";
                    }
                    else
                    {
                        caseData = caseData + ",sum(case when time >= " + time1 + " and time <=" + time2 + " Then filesize  else 0 end) as a";
                    }
                    // Stops once the bucket has reached the day's end. Otherwise the next bucket
                    // starts one second later and ends 3600 seconds after the current hour end, so
                    // 08:59:59 becomes 09:59:59.
                    if (oneEnd >= loopEnd) break;
                    oneStart = oneEnd + 1;
                    oneEnd += 3600;
                }
                // The query has no time filter in its WHERE clause, so it scans all rows of
                // tp.Ids. As an aggregate without GROUP BY, it returns exactly one row with one
                // column per bucket added for this day.
                command.CommandText = "SELECT " + caseData + " FROM log WHERE fileid IN (" + tp.Ids + ") ";
                SQLiteDataReader reader3 = command.ExecuteReader();
                reader3.Read();
                // Reading every field in order appends one value per label added above, which
                // keeps xDate and yFlow the same length.
                for (int j = 0; j < reader3.FieldCount; j++)
                {
                    yFlow.Add(reader3.GetInt64(j));
                }
                reader3.Close();
                // Moves to 00:00:00 of the next day and to that day's 23:59:59. On the last day
                // loopEnd was clamped to endToday, so loopStart passes endToday and the loop ends.
                loopStart = loopEnd + 1;
                loopEnd += 86400;
            }
            // The result is two JavaScript assignments, shaped like date =['L1','L2'];data
            // =['120','0'];, with every number written as a quoted string.
            string output = "date =['" + String.Join("','", xDate) + "'];";
            output = output + "data =['" + String.Join("','", yFlow) + "'];";
            // 写入JS文件
            try
            {
                // WriteAllText replaces any file of that name. FS_DataFilePath is set only after
                // the write, so a failed write shows its message and leaves the path empty.
                File.WriteAllText(filePath, output);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 按天统计
        public static void GetEchartsDataDay(object obj)
        {
            // Uses the same tab lookup, cache check and connection reuse as GetEchartsData, but
            // with the FSday_ prefix, so daily and hourly data for one tp.Ids are cached
            // separately.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSday_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }

            // 取时间范围
            command.CommandText = "SELECT time FROM log WHERE fileid IN (" + tp.Ids + ") ORDER BY time LIMIT 1";
            SQLiteDataReader reader = command.ExecuteReader();
            reader.Read();
            long timeStart;
            // No rows means no chart. The message is shown, no cache file is written, and
            // FS_DataFilePath stays empty.
            if (reader.HasRows)
            {
                timeStart = reader.GetInt64(0);
            }
            else
            {
                reader.Close();
                MessageBox.Show("没有数据，无法进行分析");
                return;
            }
            reader.Close();

            command.CommandText = "SELECT time FROM log WHERE fileid IN (" + tp.Ids + ") ORDER BY time DESC LIMIT 1";
            SQLiteDataReader reader2 = command.ExecuteReader();
            reader2.Read();
            long timeEnd = reader2.GetInt64(0);
            reader2.Close();

            // 开始合并数据
            string tmpDateFirst = timeStart.ToString().Substring(0, 8);

            // 时间范围
            long startToday = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(timeStart.ToString(), "yyyyMMddHHmmss"));
            long endToday = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(timeEnd.ToString(), "yyyyMMddHHmmss"));
            // 按天循环，统计起止时间
            long loopStart = startToday;
            // As in the hourly method, the first window ends at 23:59:59 of the first row's day.
            // Each later window is a whole day, and the last one is cut at the last row's time.
            long loopEnd = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr(tmpDateFirst + "235959", "yyyyMMddHHmmss"));
            List<string> xDate = new List<string>();
            List<long> yFlow = new List<long>();

            // One query, one label and one value per day. Days inside the span that have no rows
            // still add an entry, so every calendar day between the first and last row appears.
            while (loopStart <= endToday)
            {
                if (loopEnd > endToday) loopEnd = endToday;
                // The day bounds go back into yyyyMMddHHmmss numbers so they compare directly
                // against the stored time column. The window 00:00:00 to 23:59:59 of a day becomes
                // two 14-digit numbers that share their first eight digits.
                long time1 = long.Parse(ComFunc.GetTimeFromStamp(loopStart, "yyyyMMddHHmmss"));
                long time2 = long.Parse(ComFunc.GetTimeFromStamp(loopEnd, "yyyyMMddHHmmss"));
                // showDate uses the yyyy/MM/dd form, unlike the yyyyMMddHH labels of the hourly
                // method.
                string showDate = ComFunc.GetTimeFromStamp(loopStart, "yyyy/MM/dd");
                // 开始拼接sql
                command.CommandText = "SELECT SUM(filesize) FROM log WHERE fileid IN (" + tp.Ids + ") AND time>=" + time1 + " AND time <= " + time2 + " LIMIT 1";
                SQLiteDataReader reader3 = command.ExecuteReader();
                reader3.Read();
                long reader3Get = 0;
                // SUM yields NULL when no row falls in the window. The value is read only when the
                // reported field type is a value type; otherwise the day keeps 0.
                if (reader3.GetFieldType(0).IsValueType == true)
                {
                    reader3Get = reader3.GetInt64(0);
                }
                xDate.Add(showDate);
                yFlow.Add(reader3Get);
                reader3.Close();
                // Advances one day at a time as in the hourly method. The clamp at the top of the
                // loop makes this the last pass after the last row's day.
                loopStart = loopEnd + 1;
                loopEnd += 86400;
            }
            // Uses the same two-array layout as the hourly output, with one yyyy/MM/dd label and
            // one total per day.
            string output = "date =['" + String.Join("','", xDate) + "'];";
            output = output + "data =['" + String.Join("','", yFlow) + "'];";
            // 写入JS文件
            try
            {
                File.WriteAllText(filePath, output);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 数据安全分析的数据处理
        public static void GetEchartsDataSafe(object obj)
        {
            // Builds four arrays into one file: referers from outside the allowed domains, URLs
            // containing configured words, the busiest addresses, and request counts grouped by
            // address prefix and user agent.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSsafe_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }

            // 使用正常的域名开始分析
            // 数据窃取
            string[] GoodLinks = Properties.Settings.Default.GoodLink.Replace("，", ",").Replace("\"", "\"\"").Replace("'", "''").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string tmpReg = "";
            // Each allowed domain adds its own NOT LIKE condition, so a referer is kept only when
            // it contains none of them.
            foreach (var good in GoodLinks)
            {
                tmpReg = tmpReg + "AND referer not like '%" + good + "%' ";
            }
            // FS_domain may be null. It is then treated as an empty string, and its single quotes
            // are doubled like the setting words.
            string safeDomain = (EChart.FS_domain ?? "").Replace("'", "''");
            // Keeps only non-empty referers and returns one row per ip through GROUP BY, ordered
            // by time and limited to 100. The url and referer of a grouped row come from whichever
            // of that ip's rows SQLite picks.
            command.CommandText = "SELECT ip,url,referer FROM log WHERE fileid IN (" + tp.Ids + ") AND referer NOT LIKE '' " + tmpReg + "AND referer not like '%" + safeDomain + "%' GROUP BY ip ORDER BY time LIMIT 100";
            SQLiteDataReader reader3;
            // A failing query shows the error and returns before any file is written, leaving
            // FS_DataFilePath empty.
            try
            {
                reader3 = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            // Rows become steal=[['ip','url','referer'],...]. Each value passes through
            // ComFunc.AddSlashMy before it is placed between single quotes, and comparing the
            // string with its bare prefix decides whether a leading comma is needed.
            string jsCommandStr = "steal=[";
            while (reader3.Read())
            {
                string stmpk = ComFunc.AddSlashMy(reader3.GetValue(0).ToString());
                string stmpc = ComFunc.AddSlashMy(reader3.GetValue(1).ToString());
                string stmpr = ComFunc.AddSlashMy(reader3.GetValue(2).ToString());
                if (jsCommandStr == "steal=[")
                {
                    jsCommandStr = jsCommandStr + "['" + stmpk + "','" + stmpc + "','" + stmpr + "']";
                }
                else
                {
                    jsCommandStr = jsCommandStr + ",['" + stmpk + "','" + stmpc + "','" + stmpr + "']";
                }
            }
            reader3.Close();
            jsCommandStr = jsCommandStr + "];";

            // 恶意代码分析
            string[] NegativeWords = Properties.Settings.Default.EvilWord.Replace("，", ",").Replace("\"", "\"\"").Replace("'", "''").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string tmpWd = "";
            // The words are OR-joined, so a URL matching any one word counts. Words a and b give
            // url LIKE '%a%' or url LIKE '%b%'.
            foreach (var wd in NegativeWords)
            {
                if (tmpWd == "")
                {
                    tmpWd = "url LIKE '%" + wd + "%' ";
                }
                else
                {
                    tmpWd = tmpWd + "or url LIKE '%" + wd + "%' ";
                }
            }
            // 没有恶意词时不匹配任何记录
            command.CommandText = "SELECT ip,url FROM log WHERE fileid IN (" + tp.Ids + ") and (" + (tmpWd == "" ? "0" : tmpWd) + ") group by ip ORDER BY time";
            SQLiteDataReader reader4;
            try
            {
                reader4 = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // evil=[['ip','url'],...] holds one entry per ip that has a matching URL. Unlike
            // steal, this list has no row limit.
            string jsCommandStr2 = "evil=[";
            while (reader4.Read())
            {
                string etmpk = ComFunc.AddSlashMy(reader4.GetValue(0).ToString());
                string etmpc = ComFunc.AddSlashMy(reader4.GetValue(1).ToString());

                if (jsCommandStr2 == "evil=[")
                {
                    jsCommandStr2 = jsCommandStr2 + "['" + etmpk + "','" + etmpc + "']";
                }
                else
                {
                    jsCommandStr2 = jsCommandStr2 + ",['" + etmpk + "','" + etmpc + "']";
                }
            }
            reader4.Close();
            jsCommandStr2 = jsCommandStr2 + "];";

            // 异常访问统计
            command.CommandText = "SELECT ip,useragent,count(*) as 'aaa' FROM log WHERE fileid IN (" + tp.Ids + ") group by ip ORDER BY aaa desc LIMIT 100";
            // Counts rows per ip and keeps the 100 largest counts. ORDER BY sorts on the alias
            // aaa, and the useragent shown is one taken from that ip's rows.
            SQLiteDataReader reader5 = command.ExecuteReader();
            string jsCommandStr3 = "ipmost=[";
            while (reader5.Read())
            {
                string Str1 = ComFunc.AddSlashMy(reader5.GetValue(0).ToString());
                string Str2 = ComFunc.AddSlashMy(reader5.GetValue(1).ToString());
                // The count is written without ComFunc.AddSlashMy. Each entry is ordered ip,
                // count, useragent, which differs from the select order.
                string Str3 = reader5.GetValue(2).ToString();
                if (jsCommandStr3 == "ipmost=[")
                {
                    jsCommandStr3 = jsCommandStr3 + "['" + Str1 + "','" + Str3 + "','" + Str2 + "']";
                }
                else
                {
                    jsCommandStr3 = jsCommandStr3 + ",['" + Str1 + "','" + Str3 + "','" + Str2 + "']";
                }
            }
            reader5.Close();

            jsCommandStr3 = jsCommandStr3 + "];";

            // ip地址分组统计
            command.CommandText = "SELECT ip,useragent,count(*) as 'aaa' FROM log WHERE fileid IN (" + tp.Ids + ") group by ip ORDER BY aaa desc ";
            // The same per-ip counts, with no limit, feed the prefix grouping below, so addresses
            // beyond the top 100 still add to their group.
            SQLiteDataReader reader6 = command.ExecuteReader();
            string jsCommandStr4 = "ipgroup=[";

            // dic6 sums counts under the key "prefix|agent value". dic6agent, under the same key,
            // concatenates the last address parts seen, so both dictionaries always hold the same
            // keys.
            Dictionary<string, int> dic6 = new Dictionary<string, int>();
            Dictionary<string, string> dic6agent = new Dictionary<string, string>();
            while (reader6.Read())
            {
                string readerIp = reader6.GetValue(0).ToString();
                int readerNum = reader6.GetInt32(2);
                // The user agent enters the key through ComFunc.Md5Hash, so two addresses in one
                // prefix share a group only when that result matches.
                string readerUseragent = ComFunc.Md5Hash(reader6.GetValue(1).ToString());
                string regIp = Regex.Replace(readerIp, @"\.\d{1,3}$", "");
                string lastIp = readerIp.Replace(regIp, "");

                if (!dic6.ContainsKey(regIp + "|" + readerUseragent))
                {
                    dic6[regIp + "|" + readerUseragent] = readerNum;
                    dic6agent[regIp + "|" + readerUseragent] = lastIp;
                }
                else
                {
                    dic6[regIp + "|" + readerUseragent] += readerNum;
                    dic6agent[regIp + "|" + readerUseragent] += lastIp;
                }
            }
            // Groups are ordered by total count, largest first. The output then follows the
            // enumeration order of the dictionary rebuilt from that sorted sequence.
            var dic6s = from p in dic6 orderby p.Value descending select new { p = p.Key, o = p.Value };
            Dictionary<string, int> dic6x = dic6s.ToDictionary(o => o.p, o => o.o);
            int k6num = 0;
            // Writes at most 100 groups. The check after each append breaks once the hundredth
            // entry, at k6num 99, has been written.
            foreach (var member in dic6x)
            {
                // The pattern strips the "|" and everything after it when that suffix is letters,
                // digits or underscores, leaving only the address prefix for display.
                var strSeg = ComFunc.AddSlashMy(Regex.Replace(member.Key, @"\|[\d\w]+$", ""));
                string lastSeg = ComFunc.AddSlashMy(dic6agent[member.Key]);
                if (jsCommandStr4 == "ipgroup=[")
                {
                    jsCommandStr4 = jsCommandStr4 + "['" + strSeg + @"','" + member.Value + "','" + lastSeg + "']";
                }
                else
                {
                    jsCommandStr4 = jsCommandStr4 + ",['" + strSeg + @"','" + member.Value + "','" + lastSeg + "']";
                }
                if (k6num == 99)
                {
                    break;
                }
                k6num++;
            }
            reader6.Close();
            jsCommandStr4 = jsCommandStr4 + "];";
            // 写入文件
            try
            {
                // The steal, evil, ipmost and ipgroup assignments are concatenated into one
                // script. The path is set only after the write succeeds.
                File.WriteAllText(filePath, jsCommandStr + jsCommandStr2 + jsCommandStr3 + jsCommandStr4);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 各种访问统计的数据处理
        public static void GetEchartsDataAbout(object obj)
        {
            // Produces four fixed-shape arrays: counts per status code, per timetoken range, per
            // platform pattern and per device pattern.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSabout_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }


            // 访问状态码
            command.CommandText = "SELECT count(*) as aa,status FROM log WHERE fileid IN (" + tp.Ids + ") group BY status";
            // Returns one row per distinct status with its count. Entries are written status first
            // and count second, the reverse of the select list.
            SQLiteDataReader reader = command.ExecuteReader();
            string jsCommandStr = "statusMy=[";
            while (reader.Read())
            {
                string tmpaa = ComFunc.AddSlashMy(reader.GetValue(0).ToString());
                string tmpst = ComFunc.AddSlashMy(reader.GetValue(1).ToString());
                if (jsCommandStr == "statusMy=[")
                {
                    jsCommandStr = jsCommandStr + "['" + tmpst + "','" + tmpaa + "']";
                }
                else
                {
                    jsCommandStr = jsCommandStr + ",['" + tmpst + "','" + tmpaa + "']";
                }
            }
            reader.Close();
            jsCommandStr = jsCommandStr + "];";

            // 访问耗时
            command.CommandText = "SELECT count(case  when timetoken <501 then 1 else null end ) as '0-0.5',count(case  when timetoken > 500 and timetoken < 1001 then 1 else null end) as '0.5-1',count(case  when timetoken > 1000 and timetoken < 2001 then 1 else null end) as '1-2',count(case  when timetoken > 2000 and timetoken < 5001 then 1 else null end) as '2-5',count(case  when timetoken > 5000 and timetoken < 10001 then 1 else null end) as '5-10',count(case  when timetoken > 10000 and timetoken < 60001 then 1 else null end) as '10-60',count(case  when timetoken > 60000  then 1 else null end) as '60' FROM log WHERE fileid IN (" + tp.Ids + ") ";
            // Seven counters are computed in one pass. count skips the NULL that the case yields,
            // so each column counts only rows in its range. Upper bounds are inclusive: 500 falls
            // in the first range, 501 in the second, 60000 in the sixth and 60001 in the last. A
            // NULL timetoken falls in none.
            SQLiteDataReader reader3 = command.ExecuteReader();
            reader3.Read();
            string timetokenStr = "timetokenMy=[";
            // The labels show the bounds divided by 1000 and use the &lt; entity instead of a
            // literal <. Columns are read by position, so the labels and the query must stay in
            // the same order.
            timetokenStr = timetokenStr + "['time&lt;=0.5','" + reader3.GetValue(0).ToString() + "']";
            timetokenStr = timetokenStr + ",['0.5&lt;time&lt;=1','" + reader3.GetValue(1).ToString() + "']";
            timetokenStr = timetokenStr + ",['1&lt;time&lt;=2','" + reader3.GetValue(2).ToString() + "']";
            timetokenStr = timetokenStr + ",['2&lt;time&lt;=5','" + reader3.GetValue(3).ToString() + "']";
            timetokenStr = timetokenStr + ",['5&lt;time&lt;=10','" + reader3.GetValue(4).ToString() + "']";
            timetokenStr = timetokenStr + ",['10&lt;time&lt;=60','" + reader3.GetValue(5).ToString() + "']";
            timetokenStr = timetokenStr + ",['60&lt;time','" + reader3.GetValue(6).ToString() + "']";
            reader3.Close();
            timetokenStr = timetokenStr + "];";

            // 访问平台
            string tmpUserOs = "";
            // Each platform is counted on its own with LIKE, which in SQLite ignores ASCII case.
            // One user agent can therefore raise several counters, and the sum can exceed the row
            // count. Rows with an empty useragent are excluded, and tmpUserOs is empty, so it adds
            // nothing.
            command.CommandText = "SELECT count(case  when useragent like '%windows nt 5%' then 1 else null end ) as 'nt5',count(case  when useragent like '%windows nt 6%' then 1 else null end ) as 'nt6',count(case  when useragent like '%windows nt 10%' then 1 else null end ) as 'nt10',count(case  when useragent like '%iphone%' then 1 else null end ) as 'iphone',count(case  when useragent like '%ipod%' then 1 else null end ) as 'ipod',count(case  when useragent like '%ipad%' then 1 else null end ) as 'ipad',count(case  when useragent like '%macintosh%' then 1 else null end ) as 'macintosh',count(case  when useragent like '%android%' then 1 else null end ) as 'android',count(case  when useragent like '%linux%'and useragent like '%x11%' then 1 else null end ) as 'linux' FROM log WHERE fileid IN (" + tp.Ids + ") and useragent <> '' " + tmpUserOs;
            SQLiteDataReader reader4;
            try
            {
                reader4 = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Only one aggregate row comes back. GetValue(0) to GetValue(8) follow the select
            // order, so the windows nt 6 column is the one labelled win7,8.
            reader4.Read();
            string osStr = "osMy=[";
            osStr = osStr + "['winxp','" + reader4.GetValue(0).ToString() + "']";
            osStr = osStr + ",['win7,8','" + reader4.GetValue(1).ToString() + "']";
            osStr = osStr + ",['win10','" + reader4.GetValue(2).ToString() + "']";
            osStr = osStr + ",['iphone','" + reader4.GetValue(3).ToString() + "']";
            osStr = osStr + ",['ipod','" + reader4.GetValue(4).ToString() + "']";
            osStr = osStr + ",['ipad','" + reader4.GetValue(5).ToString() + "']";
            osStr = osStr + ",['macintosh','" + reader4.GetValue(6).ToString() + "']";
            osStr = osStr + ",['android','" + reader4.GetValue(7).ToString() + "']";
            osStr = osStr + ",['linux','" + reader4.GetValue(8).ToString() + "']";
            reader4.Close();
            osStr = osStr + "];";

            // 访问机型
            command.CommandText = "SELECT count(case  when useragent like '%huawei%' then 1 else null end ) as 'huawei',count(case  when useragent like '%honor%' then 1 else null end ) as 'honor',count(case  when useragent like '%mi %' then 1 else null end ) as 'mi',count(case  when useragent like '%redmi%' then 1 else null end ) as 'redmi',count(case  when useragent like '%iphone%' then 1 else null end ) as 'iphone',count(case  when useragent like '%ipod%' then 1 else null end ) as 'ipod',count(case  when useragent like '%ipad%' then 1 else null end ) as 'ipad',count(case  when useragent like '%oppo%' or useragent like '%opm1%' then 1 else null end ) as 'oppo',count(case  when useragent like '%vivo%' or useragent like '%ppr1%' then 1 else null end ) as 'vivo',count(case  when useragent like '%samsung%' then 1 else null end ) as 'samsung',count(case  when useragent like '%meizu%' then 1 else null end ) as 'meizu', count(case  when useragent like '%oneplus%' then 1 else null end ) as 'oneplus' ,count(case  when useragent like '%lenovo%' then 1 else null end ) as 'lenovo', count(case  when useragent like '%nubia%' then 1 else null end ) as 'nubia', count(case  when useragent like '%lg-%' then 1 else null end ) as 'lg', count(case  when useragent like '%nokia%' then 1 else null end ) as 'nokia' ,count(case  when useragent like '%pixel%' then 1 else null end ) as 'pixel' ,count(case  when useragent like '%kindle%' then 1 else null end ) as 'kindle' FROM log WHERE fileid IN (" + tp.Ids + ") and useragent <> '' " + tmpUserOs;
            // Follows the same pattern as the platform query, with eighteen independent counters
            // read back by position; some columns match either of two patterns. The labels below
            // must keep the select order.
            SQLiteDataReader reader5;
            try
            {
                reader5 = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            reader5.Read();
            string equStr = "equMy=[";
            equStr = equStr + "['huawei','" + reader5.GetValue(0).ToString() + "']";
            equStr = equStr + ",['honor','" + reader5.GetValue(1).ToString() + "']";
            equStr = equStr + ",['mi','" + reader5.GetValue(2).ToString() + "']";
            equStr = equStr + ",['redmi','" + reader5.GetValue(3).ToString() + "']";
            equStr = equStr + ",['iphone','" + reader5.GetValue(4).ToString() + "']";
            equStr = equStr + ",['ipod','" + reader5.GetValue(5).ToString() + "']";
            equStr = equStr + ",['ipad','" + reader5.GetValue(6).ToString() + "']";
            equStr = equStr + ",['oppo','" + reader5.GetValue(7).ToString() + "']";
            equStr = equStr + ",['vivo','" + reader5.GetValue(8).ToString() + "']";
            equStr = equStr + ",['samsung','" + reader5.GetValue(9).ToString() + "']";
            equStr = equStr + ",['meizu','" + reader5.GetValue(10).ToString() + "']";
            equStr = equStr + ",['oneplus','" + reader5.GetValue(11).ToString() + "']";
            equStr = equStr + ",['lenovo','" + reader5.GetValue(12).ToString() + "']";
            equStr = equStr + ",['nubia','" + reader5.GetValue(13).ToString() + "']";
            equStr = equStr + ",['lg','" + reader5.GetValue(14).ToString() + "']";
            equStr = equStr + ",['nokia','" + reader5.GetValue(15).ToString() + "']";
            equStr = equStr + ",['pixel','" + reader5.GetValue(16).ToString() + "']";
            equStr = equStr + ",['kindle','" + reader5.GetValue(17).ToString() + "']";
            reader5.Close();
            equStr = equStr + "];";

            // 写入文件
            try
            {
                // The file holds statusMy, timetokenMy, osMy and equMy, written together only
                // after all four queries. A caught query failure returns earlier, without a file.
                File.WriteAllText(filePath, jsCommandStr + timetokenStr + osStr + equStr);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        // 爬虫统计
        public static void GetEchartsDataBot(object obj)
        {
            // Counts user agents per configured bot word, reading the words from two settings and
            // merging them into one list.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSbot_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }
            // 爬虫分析
            string[] BotWord = (Properties.Settings.Default.GoodBot + "," + Properties.Settings.Default.BadBot).Replace("，", ",").Replace("\"", "\"\"").Replace("'", "''").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string tmpBot = "";
            // Each word becomes one count column aliased by the word itself. Duplicate words give
            // duplicate columns, and each one still gets its own entry, because the values are
            // read by position.
            foreach (var wd in BotWord)
            {
                if (tmpBot == "")
                {
                    tmpBot = "count(case  when useragent like '%" + wd + "%' then 1 else null end ) as '" + wd + "'";
                }
                else
                {
                    tmpBot = tmpBot + ",count(case  when useragent like '%" + wd + "%' then 1 else null end ) as '" + wd + "'";
                }
            }
            // When both settings are empty, the select list is empty and SQLite rejects the
            // statement. The catch below then shows the error and returns without a file.
            command.CommandText = "SELECT " + tmpBot + " FROM log WHERE fileid IN (" + tp.Ids + ") ";
            SQLiteDataReader reader6;
            try
            {
                reader6 = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            reader6.Read();
            string tmpString = "botMy=[";
            // Column i belongs to BotWord[i], so the loop pairs each word with its count in
            // settings order.
            for (int i = 0; i < BotWord.Length; i++)
            {
                if (tmpString == "botMy=[")
                {
                    tmpString = tmpString + "['" + BotWord[i] + "','" + reader6.GetValue(i).ToString() + "']";
                }
                else
                {
                    tmpString = tmpString + ",['" + BotWord[i] + "','" + reader6.GetValue(i).ToString() + "']";
                }
            }
            reader6.Close();
            tmpString = tmpString + "];";
            // 写入JS文件
            try
            {
                // Writes a single botMy assignment of [word, count] pairs.
                File.WriteAllText(filePath, tmpString);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        // 目录热度分析
        public static void GetEchartsDataDir(object obj)
        {
            // Counts URL paths of successful requests per first path segment and lists the busiest
            // sub-paths of each segment.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSdir_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }
            // 目录热度和子目录
            command.CommandText = "SELECT url FROM log WHERE fileid IN (" + tp.Ids + ") and (status = 200 or status = 301)";
            // Only rows with status 200 or 301 count. Every matching row adds one hit, so a path
            // requested many times weighs as often as it occurs.
            SQLiteDataReader reader7 = command.ExecuteReader();
            string tmpString2 = "dirMy=[";
            // The outer key is the first path segment, or "/" for root-level requests. The inner
            // key is the remaining path, and its value is the hit count.
            Dictionary<string, Dictionary<string, int>> Dir7AllList = new Dictionary<string, Dictionary<string, int>>();

            while (reader7.Read())
            {
                string readerUrl = reader7.GetValue(0).ToString();
                // Empty pieces are dropped, so "/", "//" and an empty url all give zero segments.
                string[] readerList = readerUrl.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                // A request with zero segments counts under bucket "/" with key "/".
                if (readerList.Length == 0)
                {
                    if (Dir7AllList.ContainsKey("/"))
                    {
                        if (Dir7AllList["/"].ContainsKey("/"))
                        {
                            Dir7AllList["/"]["/"] = Dir7AllList["/"]["/"] + 1;
                        }
                        else
                        {
                            Dir7AllList["/"].Add("/", 1);
                        }

                    }
                    else
                    {
                        Dictionary<string, int> tmpDir7 = new Dictionary<string, int>();
                        tmpDir7.Add("/", 1);
                        Dir7AllList.Add("/", tmpDir7);
                    }
                }
                else if (readerList.Length == 1)
                {
                    // A single segment, as in /a.html, counts under bucket "/" with key a.html, so
                    // root-level files sit beside the root itself.
                    if (Dir7AllList.ContainsKey("/"))
                    {
                        if (Dir7AllList["/"].ContainsKey(readerList[0]))
                        {
                            Dir7AllList["/"][readerList[0]] = Dir7AllList["/"][readerList[0]] + 1;
                        }
                        else
                        {
                            Dir7AllList["/"].Add(readerList[0], 1);
                        }

                    }
                    else
                    {
                        Dictionary<string, int> tmpDir7 = new Dictionary<string, int>();
                        tmpDir7.Add(readerList[0], 1);
                        Dir7AllList.Add("/", tmpDir7);
                    }
                }
                else
                {
                    // With two or more segments the leading /segment is cut off, so /img/x/y.png
                    // gives bucket img and key /x/y.png. Because the pattern is anchored at the
                    // start, a url that does not begin with / keeps its full text as the key.
                    string tmpdirname = Regex.Replace(readerUrl, @"^/[^/]+", "");
                    if (Dir7AllList.ContainsKey(readerList[0]))
                    {
                        if (Dir7AllList[readerList[0]].ContainsKey(tmpdirname))
                        {
                            Dir7AllList[readerList[0]][tmpdirname] = Dir7AllList[readerList[0]][tmpdirname] + 1;
                        }
                        else
                        {
                            Dir7AllList[readerList[0]].Add(tmpdirname, 1);
                        }

                    }
                    else
                    {
                        Dictionary<string, int> tmpDir7 = new Dictionary<string, int>();
                        tmpDir7.Add(tmpdirname, 1);
                        Dir7AllList.Add(readerList[0], tmpDir7);
                    }
                }
            }
            reader7.Close();
            // Buckets are ordered by name and rebuilt into a new dictionary whose enumeration
            // follows that order.
            Dir7AllList = (from p in Dir7AllList orderby p.Key select new { p = p.Key, o = p.Value }).ToDictionary(p => p.p, o => o.o);
            // The keys are copied to an array first, so the loop below can replace values without
            // enumerating the dictionary it changes.
            string[] Dir7Keys = Dir7AllList.Keys.ToArray();
            for (int k = 0; k < Dir7Keys.Length; k++)
            {
                // Within each bucket, sub-paths are ordered by hit count, largest first.
                Dir7AllList[Dir7Keys[k]] = (from p in Dir7AllList[Dir7Keys[k]] orderby p.Value descending select new { p = p.Key, o = p.Value }).ToDictionary(p => p.p, o => o.o);
            }
            // dirMy lists the bucket names in order, and dirsubMy below lists one sub-path array
            // per bucket. A dictionary's Values follow the order of its Keys, so index i of both
            // arrays belongs to the same bucket.
            foreach (string key in Dir7AllList.Keys)
            {
                string strSeg = ComFunc.AddSlashMy(key);
                if (tmpString2 == "dirMy=[")
                {
                    tmpString2 = tmpString2 + "'" + strSeg + "'";
                }
                else
                {
                    tmpString2 = tmpString2 + ",'" + strSeg + "'";
                }
            }
            tmpString2 = tmpString2 + "];";
            Dictionary<string, Dictionary<string, int>>.ValueCollection valueCol7 = Dir7AllList.Values;
            string tmpString7 = "dirsubMy=[";
            // Each bucket becomes [['path','count'],...], and an inner list is written even when
            // the bucket holds a single entry.
            foreach (Dictionary<string, int> col7 in valueCol7)
            {
                if (tmpString7 == "dirsubMy=[")
                {
                    tmpString7 = tmpString7 + "[";
                }
                else
                {
                    tmpString7 = tmpString7 + ",[";
                }
                string tmpCol7 = "";
                int k7num = 0;
                foreach (KeyValuePair<string, int> kv in col7)
                {
                    string strSeg = ComFunc.AddSlashMy(kv.Key);
                    if (tmpCol7 == "")
                    {
                        tmpCol7 = tmpCol7 + "['" + strSeg + "','" + kv.Value + "']";
                    }
                    else
                    {
                        tmpCol7 = tmpCol7 + ",['" + strSeg + "','" + kv.Value + "']";
                    }
                    // At most 200 sub-paths are written per bucket, because the break runs after
                    // the 200th entry is appended.
                    if (k7num == 199)
                    {
                        break;
                    }
                    k7num++;
                }
                tmpString7 = tmpString7 + tmpCol7 + "]";
            }
            tmpString7 = tmpString7 + "];";

            // 写入JS文件
            try
            {
                // The file holds the dirMy and dirsubMy assignments.
                File.WriteAllText(filePath, tmpString2 + tmpString7);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 来链统计
        public static void GetEchartsDataRef(object obj)
        {
            // Groups referers by host and, for search hosts it recognises, by decoded search term,
            // counting each host and term pair.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSref_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }

            // 来链分析
            command.CommandText = "SELECT referer FROM log WHERE fileid IN (" + tp.Ids + ")";
            // Every row is read, including those without a referer, so the totals cover all
            // requests of tp.Ids.
            SQLiteDataReader reader8 = command.ExecuteReader();
            string tmpString3 = "refMy=[";
            Dictionary<string, Dictionary<string, int>> ref8AllList = new Dictionary<string, Dictionary<string, int>>();
            while (reader8.Read())
            {
                string readerUrl = reader8.GetValue(0).ToString();
                // Empty or single-space referers are counted under "nullkong", used both as host
                // and as term.
                if (readerUrl == "" || readerUrl == " ")
                {
                    if (ref8AllList.ContainsKey("nullkong"))
                    {
                        ref8AllList["nullkong"]["nullkong"] = ref8AllList["nullkong"]["nullkong"] + 1;
                    }
                    else
                    {
                        Dictionary<string, int> tmpDir7 = new Dictionary<string, int>();
                        tmpDir7.Add("nullkong",1);
                        ref8AllList.Add("nullkong", tmpDir7);
                    }
                }
                else
                {
                    string ref8Host = Regex.Match(readerUrl, @"^http(?:s*)\://([^/]+)").Groups[1].Value;
                    if (ref8Host == "")
                    {
                        // Without an http or https prefix, the host becomes the first ten
                        // characters, or the whole referer if it is shorter, so such referers
                        // still group together.
                        int anum = readerUrl.Length > 10 ? 10 : readerUrl.Length;
                        ref8Host = readerUrl.Substring(0, anum);
                    }
                    // ref8Key holds the raw search term from the query string, and ref8Char holds
                    // the charset used to decode it. Both stay empty for a host that no branch
                    // matches.
                    string ref8Key = "";
                    string ref8Char = "";
                    // The branches test host substrings in a fixed order and the first hit wins,
                    // so a host containing two of the tested strings goes to the earlier branch.
                    if (ref8Host.IndexOf("baidu.com") > -1)
                    {
                        // For this host three parameters are tried in turn, and the last pattern
                        // skips a leading number_number_ prefix before capturing. If none matches,
                        // Groups[1].Value is empty.
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)word=([^&]+)");
                        if (!ref8Key1.Success)
                        {
                            ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)wd=([^&]+)");
                            if (!ref8Key1.Success)
                            {
                                ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)w=(?:\d+_\d+_)([^&]+)");
                            }
                        }
                        ref8Key = ref8Key1.Groups[1].Value;
                        // The ie parameter picks the charset: gb18030 and gbk map to gb18030,
                        // gb2312 stays gb2312, and utf8 becomes utf-8. Any other value leaves it
                        // empty, so the charset is detected below.
                        Match ref8Char1 = Regex.Match(readerUrl, @"(?:\?|&)ie=([^&]+)");
                        if (ref8Char1.Groups[1].Value == "gb18030" || ref8Char1.Groups[1].Value == "gbk")
                        {
                            ref8Char = "gb18030";
                        }
                        else if (ref8Char1.Groups[1].Value == "gb2312")
                        {
                            ref8Char = "gb2312";
                        }
                        else if (ref8Char1.Groups[1].Value == "utf8")
                        {
                            ref8Char = "utf-8";
                        }
                    }
                    else if (ref8Host.IndexOf("baiducontent.com") > -1)
                    {
                        // This branch and several below set a fixed charset instead of reading the
                        // ie parameter.
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)query=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "gb18030";
                    }
                    else if (ref8Host.IndexOf("sm.cn") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "utf-8";
                    }
                    else if (ref8Host.IndexOf("sogou.com") > -1)
                    {
                        // keyword is tried first, and query only when keyword is absent.
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)keyword=([^&]+)");
                        if (!ref8Key1.Success)
                        {
                            ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)query=([^&]+)");
                        }
                        ref8Key = ref8Key1.Groups[1].Value;
                        Match ref8Char1 = Regex.Match(readerUrl, @"(?:\?|&)ie=([^&]+)");
                        if (ref8Char1.Groups[1].Value == "gb18030" || ref8Char1.Groups[1].Value == "gbk")
                        {
                            ref8Char = "gb18030";
                        }
                        else if (ref8Char1.Groups[1].Value == "gb2312")
                        {
                            ref8Char = "gb2312";
                        }
                        else if (ref8Char1.Groups[1].Value == "utf8")
                        {
                            ref8Char = "utf-8";
                        }
                    }
                    else if (ref8Host.IndexOf("so.com") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        Match ref8Char1 = Regex.Match(readerUrl, @"(?:\?|&)ie=([^&]+)");
                        if (ref8Char1.Groups[1].Value == "gb18030" || ref8Char1.Groups[1].Value == "gbk")
                        {
                            ref8Char = "gb18030";
                        }
                        else if (ref8Char1.Groups[1].Value == "gb2312")
                        {
                            ref8Char = "gb2312";
                        }
                        else if (ref8Char1.Groups[1].Value == "utf8")
                        {
                            ref8Char = "utf-8";
                        }
                    }
                    else if (ref8Host.IndexOf(".google.") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "utf-8";
                    }
                    else if (ref8Host.IndexOf(".yandex.") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)text=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "utf-8";
                    }
                    else if (ref8Host.IndexOf(".bing.") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "utf-8";
                    }
                    else if (ref8Host.IndexOf(".yahoo.") > -1)
                    {
                        Match ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)p=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        ref8Char = "utf-8";
                    }
                    // Turns \xHH escapes into %HH so both forms decode the same way; \xE4\xB8\xAD
                    // becomes %E4%B8%AD.
                    if (ref8Key.IndexOf(@"\x") > -1)
                    {
                        ref8Key = ref8Key.Replace(@"\x", "%");
                    }
                    // When the host gives no charset, it is guessed from the bytes: every
                    // multi-byte group found by UriHexToByteArr must pass IsUTF8Bytes for utf-8,
                    // and otherwise gb18030 is used. A term with no such groups, such as plain
                    // ASCII, has zero of zero passing and gets utf-8.
                    if (ref8Char == "")
                    {
                        int utfnum = 0;
                        ArrayList bitem = UriHexToByteArr(ref8Key);
                        for (int k8 = 0; k8 < bitem.Count; k8++)
                        {
                            if (IsUTF8Bytes((byte[])bitem[k8]))
                            {
                                utfnum++;
                            }
                        }
                        if (utfnum == bitem.Count)
                        {
                            ref8Char = "utf-8";
                        }
                        else
                        {
                            ref8Char = "gb18030";
                        }
                    }
                    // Only terms that contain a percent sign are decoded; a term without one is
                    // kept as written.
                    if (ref8Key.IndexOf('%') > -1)
                    {
                        // UrlDecode decodes the %XX bytes with the chosen encoding and also turns
                        // + into a space.
                        ref8Key = HttpUtility.UrlDecode(ref8Key, Encoding.GetEncoding(ref8Char));
                    }
                    // An empty term, from a host no branch matched or a missing parameter, is
                    // counted under "nullkong" for its host.
                    if (ref8Key == "")
                    {
                        ref8Key = "nullkong";
                    }
                    // Counts host and term pairs, so three referers from one host with the same
                    // decoded term give that term a count of 3.
                    if (ref8AllList.ContainsKey(ref8Host))
                    {
                        if (ref8AllList[ref8Host].ContainsKey(ref8Key))
                        {
                            ref8AllList[ref8Host][ref8Key] += 1;
                        }
                        else
                        {
                            ref8AllList[ref8Host].Add(ref8Key, 1);
                        }

                    }
                    else
                    {
                        Dictionary<string, int> tmpDir8 = new Dictionary<string, int>();
                        tmpDir8.Add(ref8Key, 1);
                        ref8AllList.Add(ref8Host, tmpDir8);
                    }

                }
            }
            reader8.Close();
            // Hosts are sorted by name and each host's terms by count, largest first. The keys are
            // copied to an array before the values are replaced, as in GetEchartsDataDir.
            ref8AllList = (from p in ref8AllList orderby p.Key select new { p = p.Key, o = p.Value }).ToDictionary(p => p.p, o => o.o);
            string[] ref8Keys = ref8AllList.Keys.ToArray();
            for (int k8 = 0; k8 < ref8Keys.Length; k8++)
            {
                ref8AllList[ref8Keys[k8]] = (from p in ref8AllList[ref8Keys[k8]] orderby p.Value descending select new { p = p.Key, o = p.Value }).ToDictionary(p => p.p, o => o.o);
            }
            // refMy lists the hosts in order, and the array assigned to dirsubMy below lists one
            // term array per host in the same order.
            foreach (string key in ref8AllList.Keys)
            {
                string hostSeg = ComFunc.AddSlashMy(key);
                if (tmpString3 == "refMy=[")
                {
                    tmpString3 = tmpString3 + "'" + hostSeg + "'";
                }
                else
                {
                    tmpString3 = tmpString3 + ",'" + hostSeg + "'";
                }
            }
            tmpString3 = tmpString3 + "];";
            Dictionary<string, Dictionary<string, int>>.ValueCollection valueCol8 = ref8AllList.Values;
            string tmpString8 = "dirsubMy=[";
            foreach (Dictionary<string, int> col8 in valueCol8)
            {
                if (tmpString8 == "dirsubMy=[")
                {
                    tmpString8 = tmpString8 + "[";
                }
                else
                {
                    tmpString8 = tmpString8 + ",[";
                }
                string tmpCol8 = "";
                int k8num = 0;
                foreach (KeyValuePair<string, int> kv in col8)
                {
                    string strSeg = ComFunc.AddSlashMy(kv.Key);
                    if (tmpCol8 == "")
                    {
                        tmpCol8 = tmpCol8 + "['" + strSeg + "','" + kv.Value + "']";
                    }
                    else
                    {
                        tmpCol8 = tmpCol8 + ",['" + strSeg + "','" + kv.Value + "']";
                    }
                    // At most 1000 terms are written per host.
                    if (k8num == 999)
                    {
                        break;
                    }
                    k8num++;
                }
                tmpString8 = tmpString8 + tmpCol8 + "]";
            }
            tmpString8 = tmpString8 + "];";
            // 写入JS文件
            try
            {
                // The file holds refMy and dirsubMy, the same variable names that
                // GetEchartsDataDir writes, in its own cache file.
                File.WriteAllText(filePath, tmpString3 + tmpString8);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 来链关键词分析
        public static void GetEchartsDataRef3(object obj)
        {
            // Lists, for each referer host, every distinct decoded search term beside the first
            // raw form seen for it, without counts.
            MainWindow MainForm = obj as MainWindow;
            int TabId = MainForm.TabCurNumAna;
            UC_my tp = MainForm.UCobjs[TabId];
            EChartsDataObj EChart = MainForm.EChartobjs[TabId];

            // 检查是否创建文件，有的话，不创建
            string tmpName = @"\FSref3_" + ComFunc.Md5Hash(tp.Ids) + @".js";
            string filePath = ComFunc.CheckCreatPath("cache") + tmpName;
            if (File.Exists(filePath))
            {
                EChart.FS_DataFilePath = @"file:///" + filePath;
                return;
            }

            EChart.FS_DataFilePath = "";
            SQLiteCommand command = new SQLiteCommand();

            if (MainForm.connSet.ContainsKey(tp.GroupId) && MainForm.connSet[tp.GroupId] != null)
            {
                command.Connection = MainForm.connSet[tp.GroupId];
            }
            else
            {
                command.Connection = ComFunc.GetSqlConnection(tp.GroupId);
                MainForm.connSet[tp.GroupId] = command.Connection;
            }

            // 来链分析
            command.CommandText = "SELECT referer FROM log WHERE fileid IN (" + tp.Ids + ")";
            SQLiteDataReader reader8 = command.ExecuteReader();
            string tmpString3 = "refMy=[";
            // The inner values are strings, with the decoded term as key and the raw term as
            // value. The first raw form wins, because later duplicates are not added.
            Dictionary<string, Dictionary<string, string>> ref8AllList = new Dictionary<string, Dictionary<string, string>>();
            while (reader8.Read())
            {
                string readerUrl = reader8.GetValue(0).ToString();
                if (readerUrl == "" || readerUrl == " ")
                {
                    // Empty referers create the "nullkong" host only once, holding the single pair
                    // nullkong and "1"; no count is kept.
                    if (!ref8AllList.ContainsKey("nullkong"))
                    {
                        Dictionary<string, string> tmpDir7 = new Dictionary<string, string>();
                        tmpDir7.Add("nullkong", "1");
                        ref8AllList.Add("nullkong", tmpDir7);
                    }
                }
                else
                {
                    // There is no fallback here. A referer without http or https gets an empty
                    // host, matches no branch, and is stored under host "" with term nullkong.
                    string ref8Host = Regex.Match(readerUrl, @"^http(?:s*)\://([^/]+)").Groups[1].Value;
                    Match ref8Key1;
                    string ref8Key = "";
                    // The charset defaults to utf-8, and only the first branch can change it. Here
                    // gbk maps to gb2312, while GetEchartsDataRef maps it to gb18030.
                    string ref8Char = "utf-8";
                    if (ref8Host.IndexOf("baidu.com") > -1)
                    {
                        // Only the word parameter is tried for this host, while GetEchartsDataRef
                        // also tries wd and w.
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)word=([^&]+)");
                        Match ref8Char1 = Regex.Match(readerUrl, @"(?:\?|&)ie=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                        if (ref8Char1.Groups[1].Value == "gb18030")
                        {
                            ref8Char = "gb18030";
                        }
                        else if (ref8Char1.Groups[1].Value == "gb2312" || ref8Char1.Groups[1].Value == "gbk")
                        {
                            ref8Char = "gb2312";
                        }
                    }
                    else if (ref8Host.IndexOf("sm.cn") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf("sogou.com") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)keyword=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf("so.com") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf(".google.") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf(".yandex.") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)text=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf(".bing.") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)q=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }
                    else if (ref8Host.IndexOf(".yahoo.") > -1)
                    {
                        ref8Key1 = Regex.Match(readerUrl, @"(?:\?|&)p=([^&]+)");
                        ref8Key = ref8Key1.Groups[1].Value;
                    }

                    // ref8Key keeps the raw form for output, while ref8Word is the copy that gets
                    // converted and decoded.
                    string ref8Word = ref8Key;
                    if (ref8Word.IndexOf(@"\x") > -1)
                    {
                        ref8Word = ref8Word.Replace(@"\x", "%");
                    }
                    if (ref8Word.IndexOf('%') > -1)
                    {
                        ref8Word = HttpUtility.UrlDecode(ref8Word, Encoding.GetEncoding(ref8Char));
                    }
                    if (ref8Word == "")
                    {
                        ref8Word = "nullkong";
                    }
                    if (ref8AllList.ContainsKey(ref8Host))
                    {
                        if (!ref8AllList[ref8Host].ContainsKey(ref8Word))
                        {

                            ref8AllList[ref8Host].Add(ref8Word, ref8Key);
                        }
                    }
                    else
                    {
                        Dictionary<string, string> tmpDir8 = new Dictionary<string, string>();
                        tmpDir8.Add(ref8Word, ref8Key);
                        ref8AllList.Add(ref8Host, tmpDir8);
                    }

                }
            }
            reader8.Close();
            // Hosts are sorted by name, but terms keep the order in which they were first added,
            // since there is no count to sort by.
            ref8AllList = (from p in ref8AllList orderby p.Key select new { p = p.Key, o = p.Value }).ToDictionary(p => p.p, o => o.o);
            foreach (string key in ref8AllList.Keys)
            {
                string hostSeg = ComFunc.AddSlashMy(key);
                if (tmpString3 == "refMy=[")
                {
                    tmpString3 = tmpString3 + "'" + hostSeg + "'";
                }
                else
                {
                    tmpString3 = tmpString3 + ",'" + hostSeg + "'";
                }
            }
            tmpString3 = tmpString3 + "];";
            Dictionary<string, Dictionary<string, string>>.ValueCollection valueCol8 = ref8AllList.Values;
            string tmpString8 = "dirsubMy=[";
            foreach (Dictionary<string, string> col8 in valueCol8)
            {
                if (tmpString8 == "dirsubMy=[")
                {
                    tmpString8 = tmpString8 + "[";
                }
                else
                {
                    tmpString8 = tmpString8 + ",[";
                }
                string tmpCol8 = "";
                int k8num = 0;
                // Each entry is written as ['decoded','raw'], with both parts passed through
                // ComFunc.AddSlashMy.
                foreach (KeyValuePair<string, string> kv in col8)
                {
                    string strSeg = ComFunc.AddSlashMy(kv.Key);
                    string valSeg = ComFunc.AddSlashMy(kv.Value);
                    if (tmpCol8 == "")
                    {
                        tmpCol8 = tmpCol8 + "['" + strSeg + "','" + valSeg + "']";
                    }
                    else
                    {
                        tmpCol8 = tmpCol8 + ",['" + strSeg + "','" + valSeg + "']";
                    }
                    // At most 2000 terms are written per host.
                    if (k8num == 1999)
                    {
                        break;
                    }
                    k8num++;
                }
                tmpString8 = tmpString8 + tmpCol8 + "]";
            }
            tmpString8 = tmpString8 + "];";
            // 写入JS文件
            try
            {
                // Writes refMy and dirsubMy with the same names as GetEchartsDataRef, but the
                // inner pairs are two strings instead of a term and a count.
                File.WriteAllText(filePath, tmpString3 + tmpString8);
                EChart.FS_DataFilePath = @"file:///" + filePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 以下是一些算法

        // 用于将%61这种转换为byte[]然后放入arraylist
        private static ArrayList UriHexToByteArr(string data)
        {
            // Finds the %XX pairs in order, so %E4%B8%AD%61 yields E4, B8, AD and 61.
            MatchCollection matchs = Regex.Matches(data, @"%([a-zA-Z0-9]{2})");
            ArrayList res = new ArrayList();
            // utflen carries across iterations. After a lead byte it holds the group length, and
            // the check above then skips that many matches minus one.
            int utflen = 1;
            for (int i = 0; i < matchs.Count; i++)
            {
                if (utflen > 1)
                {
                    utflen--;
                    continue;
                }
                byte currByte = Convert.ToByte(matchs[i].Groups[1].Value, 16);
                // ASCII bytes below 0x80 start no group and are skipped.
                if (currByte < 0x80) continue;
                // Counts the lead byte's leading one bits. E4 is 1110 0100, and its shifts give C8
                // and 90 before 20, so utflen reaches 3. A byte of the form 10xxxxxx leaves utflen
                // at 1 and is skipped.
                while ((currByte = (byte)(currByte << 1)) >= 0x80)
                {
                    utflen++;
                }
                // Collects the lead byte and the utflen minus one matched bytes after it. Near the
                // end the index is clamped to the last match, so a lead E4 as the final match
                // yields E4 E4 E4, which IsUTF8Bytes rejects.
                if (utflen > 1)
                {
                    byte[] tbyte = new byte[utflen];
                    for (int j = 0; j < utflen; j++)
                    {
                        int tc = (i + j) > (matchs.Count - 1) ? (matchs.Count - 1) : (i + j);
                        tbyte[j] = Convert.ToByte(matchs[tc].Groups[1].Value, 16);
                    }
                    // Each group is added as its own byte array, and the caller tests each one
                    // separately.
                    res.Add(tbyte);
                }
            }
            // Only bytes of 0xC0 or above start groups, so an input without such bytes returns an
            // empty list.
            return res;
        }

        // 判断是否utf8编码，非utf8那就采用默认gb2312好了
        private static bool IsUTF8Bytes(byte[] data)
        {
            // charByteCounter is the number of bytes still expected in the current sequence,
            // including the current one. A value of 1 means a new sequence may start.
            int charByteCounter = 1;
            byte curByte;
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // A lead byte's leading ones give the sequence length; C4 is 1100 0100, which
                    // gives 2.
                    if (curByte >= 0x80)
                    {
                        //判断当前  
                        while (((curByte = (byte)(curByte << 1)) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X  
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            // Rejects a byte of the form 10xxxxxx where a lead is expected, and
                            // leads with more than six leading ones such as FE and FF.
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1  
                    if ((curByte & 0xC0) != 0x80)
                    {

                        // A pair such as C4 E3 is rejected here because E3 & 0xC0 is 0xC0, not
                        // 0x80. Such a pair makes GetEchartsDataRef fall back to gb18030.
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // A sequence cut short leaves the counter above 1, so E4 B8 alone ends at 2 and fails.
            if (charByteCounter > 1)
            {
                return false;
            }
            // An empty array, or one made only of complete sequences, returns true.
            return true;
        }
    }
}
