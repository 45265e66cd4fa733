/*
 * Runs LogImport.ImportFile on small IIS W3C and Apache/Nginx files written to the temp root, each
 * against fresh index and group databases, and compares the stored rows as strings. Import checks
 * what both formats share: the file name, the lowercase MD5 hex, and that each log row carries the
 * new index id. It returns the index row and the log rows for each test to assert on.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace LogBao.Tests
{
    public class LogImportTests
    {
        // 与 LogManage 建表语句相同
        internal const string CreateIndex = "CREATE TABLE groupsIndex(id INTEGER PRIMARY KEY AUTOINCREMENT,gid int(10),filename varchar(255),filesize varchar(255),records int(10),records_ok int(10),md5 varchar(32) )";
        internal const string CreateLog = "CREATE TABLE log(id INTEGER PRIMARY KEY AUTOINCREMENT,fileid int(10),ip varchar(15),time INTEGER,get varchar(10),url text(3048),http varchar(10),status int(3),filesize INTEGER,referer text(3048),useragent text(3048),timetoken int(10))";

        /// <summary>
        /// Each call makes a new uniquely named database file, so tests never share tables.
        /// </summary>
        internal static SQLiteConnection NewDb(string name, string create)
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(TestEnv.Root, name + Guid.NewGuid().ToString("N") + ".db"));
            conn.Open();
            new SQLiteCommand(create, conn).ExecuteNonQuery();
            return conn;
        }

        private static string[] Import(string text, int logType, out string[][] logRows)
        {
            string file = Path.Combine(TestEnv.Root, Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(file, text);
            using SQLiteConnection index = NewDb("index", CreateIndex);
            using SQLiteConnection log = NewDb("group", CreateLog);
            // Group id 3 is checked to come back in the gid column.
            LogImport.ImportFile(index, log, 3, file, logType);

            SQLiteDataReader r = new SQLiteCommand("SELECT id,gid,filename,filesize,records,records_ok,md5 FROM groupsIndex", index).ExecuteReader();
            Assert.True(r.Read());
            string[] indexRow = new string[7];
            for (int i = 0; i < 7; i++) indexRow[i] = r.GetValue(i).ToString();
            Assert.Equal(Path.GetFileName(file), indexRow[2]);
            // The stored md5 must be lowercase hex of the file's bytes.
            Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLower(), indexRow[6]);

            SQLiteDataReader lr = new SQLiteCommand("SELECT fileid,ip,time,get,url,http,status,filesize,referer,useragent,timetoken FROM log ORDER BY id", log).ExecuteReader();
            var rows = new System.Collections.Generic.List<string[]>();
            while (lr.Read())
            {
                // Each log row's fileid must equal the new groupsIndex id.
                Assert.Equal(indexRow[0], lr.GetValue(0).ToString());
                string[] row = new string[10];
                // Column 0 (fileid) is skipped, so row[i] lines up with the order the parse
                // helpers return.
                for (int i = 0; i < 10; i++) row[i] = lr.GetValue(i + 1).ToString();
                rows.Add(row);
            }
            logRows = rows.ToArray();
            return indexRow;
        }

        [Fact]
        public void IisW3cFileGivesLogRowsAndIndexRow()
        {
            // A # comment line sits between data lines; the lines include "-" query, referer and
            // byte values, and the last line is too short for the header.
            string text = "#Software: Microsoft Internet Information Services 10.0\r\n"
                + "#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs-version cs(User-Agent) cs(Referer) sc-status sc-substatus sc-win32-status sc-bytes time-taken\r\n"
                + "2024-10-10 23:59:59 10.0.0.1 GET /list.aspx id=5 80 - 203.0.113.7 HTTP/1.1 Mozilla/5.0+(Windows+NT+10.0) - 200 0 0 5120 31\r\n"
                + "#Date: 2024-10-11 00:00:00\r\n"
                + "2024-10-11 00:00:01 10.0.0.1 POST /login.aspx - 80 - 203.0.113.8 HTTP/1.1 Baiduspider https://www.baidu.com/s?wd=x 302 0 0 - 1500\r\n"
                + "2024-10-11 00:00:02 truncated line\r\n";
            string[] index = Import(text, 0, out string[][] rows);

            Assert.Equal("3", index[1]);
            // Three data lines are counted and two inserted; the truncated one fails the
            // field-count check, and # lines count in neither.
            Assert.Equal("3", index[4]);
            Assert.Equal("2", index[5]);
            Assert.Equal(2, rows.Length);
            // The query joins the stem with "?", "+" in the agent becomes a space, and a "-"
            // referer becomes "".
            Assert.Equal(new[] { "203.0.113.7", "20241010235959", "GET", "/list.aspx?id=5", "HTTP/1.1", "200", "5120", "", "Mozilla/5.0 (Windows NT 10.0)", "31" }, rows[0]);
            // A "-" sc-bytes becomes 0 through ToLong; the stem without a query gets no "?".
            Assert.Equal(new[] { "203.0.113.8", "20241011000001", "POST", "/login.aspx", "HTTP/1.1", "302", "0", "https://www.baidu.com/s?wd=x", "Baiduspider", "1500" }, rows[1]);
        }

        [Fact]
        public void ApacheNginxFileGivesLogRowsAndIndexRow()
        {
            // One combined line, one common line, and one whose request is a bare "-", which fails
            // the regex.
            string text = "192.0.2.10 - frank [10/Oct/2024:13:55:36 +0800] \"GET /a/b.html?x=1 HTTP/1.1\" 200 2326 \"http://www.so.com/s?q=log\" \"Mozilla/5.0 (iPhone)\"\n"
                + "192.0.2.11 - - [10/Oct/2024:13:55:37 +0800] \"HEAD / HTTP/1.0\" 304 -\n"
                + "192.0.2.12 - - [10/Oct/2024:13:55:38 +0800] \"-\" 400 0 \"-\" \"-\"\n";
            string[] index = Import(text, 1, out string[][] rows);

            // The file is under 1024 bytes, so SizeText keeps it in bytes, equal to the UTF-8 byte
            // count of the text.
            Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(text) + " B", index[3]);
            Assert.Equal("3", index[4]);
            Assert.Equal("2", index[5]);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "192.0.2.10", "20241010135536", "GET", "/a/b.html?x=1", "HTTP/1.1", "200", "2326", "http://www.so.com/s?q=log", "Mozilla/5.0 (iPhone)", "0" }, rows[0]);
            // A common-format line has no referer or agent, so both come back "", the "-" size
            // becomes 0, and NCSA rows always carry timetoken 0.
            Assert.Equal(new[] { "192.0.2.11", "20241010135537", "HEAD", "/", "HTTP/1.0", "304", "0", "", "", "0" }, rows[1]);
        }
    }
}
