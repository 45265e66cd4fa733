/*
 * Imports one IIS W3C or Apache/Nginx log file. It hashes the file and adds its groupsIndex row on
 * indexConn, then parses each line into the group database's log table on logConn inside one
 * transaction. The parse helpers return ten values in log-table column order, or null for a line
 * that does not fit; such a line counts as a record but not as a good one. On any failure the
 * index row is deleted and the exception rethrown; on success the record counts are written back
 * to that row.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace LogBao
{
    /// <summary>
    /// 日志导入：每个文件一条groupsIndex记录，解析出的行写进分组库的log表
    /// </summary>
    public static class LogImport
    {
        // Apache/Nginx（common、combined）
        private static readonly Regex NcsaReg = new Regex(@"^(\S+) \S+ \S+ \[([^\] ]+)[^\]]*\] ""(\S+) (\S+)(?: (\S+))?"" (\d{3}) (\S+)(?: ""([^""]*)"" ""([^""]*)"")?");

        // logType 0：IIS W3C，1：Apache/Nginx
        public static void ImportFile(SQLiteConnection indexConn, SQLiteConnection logConn, int groupId, string fileName, int logType)
        {
            string md5;
            long size;
            // Length comes from the open stream, so it does not depend on how far Md5Hash read it.
            using (FileStream fs = File.OpenRead(fileName))
            {
                md5 = ComFunc.Md5Hash(fs);
                size = fs.Length;
            }
            // The index row goes in first with both counts at 0, so its id exists to stamp on
            // every log row; the counts are filled in at the end.
            SQLiteCommand cmd = new SQLiteCommand("INSERT INTO groupsIndex VALUES(null,@gid,@filename,@filesize,0,0,@md5)", indexConn);
            cmd.Parameters.AddWithValue("@gid", groupId);
            cmd.Parameters.AddWithValue("@filename", Path.GetFileName(fileName));
            cmd.Parameters.AddWithValue("@filesize", SizeText(size));
            cmd.Parameters.AddWithValue("@md5", md5);
            cmd.ExecuteNonQuery();
            // Read straight after the insert on the same connection; the log inserts run on
            // logConn and do not change it.
            long fileId = indexConn.LastInsertRowId;

            // records counts every non-blank data line, recordsOk only those that parsed and were
            // inserted; IIS # lines count in neither.
            int records = 0, recordsOk = 0;
            // Empty until a #Fields: line is seen, so IIS data lines before it fail the
            // field-count check in ParseIis and are skipped.
            string[] fields = new string[0];
            try
            {
                // One transaction for the whole file: if anything throws, the using block disposes
                // it uncommitted and every inserted line is rolled back.
                using (SQLiteTransaction tran = logConn.BeginTransaction())
                {
                    // One command serves all rows; its parameters are cleared and added again for
                    // each line.
                    SQLiteCommand ins = new SQLiteCommand("INSERT INTO log(fileid,ip,time,get,url,http,status,filesize,referer,useragent,timetoken) VALUES(@fileid,@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)", logConn, tran);
                    foreach (string line in File.ReadLines(fileName))
                    {
                        if (line.Trim() == "")
                        {
                            continue;
                        }
                        // Only IIS files treat # lines as directives; in an Apache/Nginx file such
                        // a line goes to ParseNcsa like any other.
                        if (logType == 0 && line.StartsWith("#"))
                        {
                            if (line.StartsWith("#Fields:"))
                            {
                                // A later #Fields: line replaces the column list, so each block of
                                // lines is split by the header above it; Substring(8) drops the
                                // "#Fields:" prefix.
                                fields = line.Substring(8).Trim().Split(' ');
                            }
                            continue;
                        }
                        records++;
                        object[] row = logType == 0 ? ParseIis(line, fields) : ParseNcsa(line);
                        if (row == null)
                        {
                            continue;
                        }
                        ins.Parameters.Clear();
                        ins.Parameters.AddWithValue("@fileid", fileId);
                        for (int i = 0; i < row.Length; i++)
                        {
                            // @p0..@p9 follow the row array's order, which matches the column list
                            // of the INSERT above.
                            ins.Parameters.AddWithValue("@p" + i, row[i]);
                        }
                        ins.ExecuteNonQuery();
                        recordsOk++;
                    }
                    tran.Commit();
                }
            }
            catch (Exception)
            {
                //日志行已回滚，索引记录也删掉
                cmd.Parameters.Clear();
                cmd.CommandText = "DELETE FROM groupsIndex WHERE id=" + fileId;
                cmd.ExecuteNonQuery();
                // Rethrown so the caller still sees the original failure after the cleanup.
                throw;
            }
            cmd.Parameters.Clear();
            // Runs only after the commit; e.g. three data lines with one truncated give records=3,
            // records_ok=2.
            cmd.CommandText = "UPDATE groupsIndex SET records=" + records + ",records_ok=" + recordsOk + " WHERE id=" + fileId;
            cmd.ExecuteNonQuery();
        }

        // 顺序同log表：ip,time,get,url,http,status,filesize,referer,useragent,timetoken
        private static object[] ParseIis(string line, string[] fields)
        {
            // Split on single spaces; a line whose field count differs from the header, such as a
            // truncated one, is dropped rather than misaligned.
            string[] parts = line.Split(' ');
            if (parts.Length != fields.Length)
            {
                return null;
            }
            // Looks a field up by header name; an absent column and a "-" value both give "", so
            // optional columns need no checks.
            Func<string, string> f = name =>
            {
                int i = Array.IndexOf(fields, name);
                return i < 0 || parts[i] == "-" ? "" : parts[i];
            };
            DateTime time;
            int status;
            // The date and time must parse as yyyy-MM-dd HH:mm:ss and sc-status as an int, or the
            // line is dropped; other numbers fall back to 0 through ToLong.
            if (!DateTime.TryParseExact(f("date") + " " + f("time"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time) || !int.TryParse(f("sc-status"), out status))
            {
                return null;
            }
            string query = f("cs-uri-query");
            // The query is joined to the stem with "?" only when present, and "+" in the user
            // agent becomes a space, e.g. Mozilla/5.0+(Windows+NT+10.0) becomes Mozilla/5.0
            // (Windows NT 10.0).
            return new object[] { f("c-ip"), TimeNum(time), f("cs-method"), f("cs-uri-stem") + (query == "" ? "" : "?" + query), f("cs-version"), status, ToLong(f("sc-bytes")), f("cs(Referer)"), f("cs(User-Agent)").Replace('+', ' '), ToLong(f("time-taken")) };
        }

        /// <summary>
        /// Group 2 stops at the first space inside the brackets, so an offset such as +0800 is
        /// dropped and the time is kept as written. Referer and agent (groups 8, 9) are optional,
        /// so a common-format line gives "" for both. A bare "-" request fails the regex, which
        /// needs a method and a path. NCSA rows always get timetoken 0.
        /// </summary>
        private static object[] ParseNcsa(string line)
        {
            Match m = NcsaReg.Match(line);
            DateTime time;
            if (!m.Success || !DateTime.TryParseExact(m.Groups[2].Value, "dd/MMM/yyyy:HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return null;
            }
            Func<int, string> g = i => m.Groups[i].Value == "-" ? "" : m.Groups[i].Value;
            return new object[] { g(1), TimeNum(time), g(3), g(4), g(5), int.Parse(g(6)), ToLong(g(7)), g(8), g(9), 0L };
        }

        /// <summary>
        /// Packs a time into a sortable 14-digit number, e.g. 2024-10-10 23:59:59 becomes
        /// 20241010235959.
        /// </summary>
        private static long TimeNum(DateTime time)
        {
            return long.Parse(time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Anything that is not a whole number, including "" from a "-" field, becomes 0.
        /// </summary>
        private static long ToLong(string str)
        {
            long num;
            return long.TryParse(str, out num) ? num : 0;
        }

        // 如 12.5 KB
        private static string SizeText(long size)
        {
            // Divides by 1024 until below 1024 or at TB, keeping at most one decimal: 12800 bytes
            // gives 12.5 KB, 500 bytes gives 500 B.
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double num = size;
            int u = 0;
            while (num >= 1024 && u < units.Length - 1)
            {
                num /= 1024;
                u++;
            }
            return num.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[u];
        }
    }
}
