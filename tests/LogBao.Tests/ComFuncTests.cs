/*
 * Checks ComFunc helpers and config parsing under the temporary cache root: time conversion across
 * a year end, escaping for single-quoted JavaScript, decoding data/j.dat through MyBase256 and
 * jsonJokeDe, unzipping with and without overwrite, and opening group and index databases by id.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace LogBao.Tests
{
    public class ComFuncTests
    {
        public ComFuncTests()
        {
            // Reading TestEnv.Root runs its static constructor, so the cache path points at the
            // temp folder before any ComFunc path call.
            _ = TestEnv.Root;
        }

        [Fact]
        public void HourStepCrossesDayEnd()
        {
            // ReportData 按小时：yyyyMMddHHmmss -> 时间戳 +3600 -> 文本
            long start = ComFunc.GetTimeStamp(ComFunc.GetTimeObjFromStr("20241231233000", "yyyyMMddHHmmss"));
            // 23:30 on 31 Dec plus 3600 seconds lands at 00:30 on 1 Jan, so day, month and year
            // all roll over.
            Assert.Equal("20250101003000", ComFunc.GetTimeFromStamp(start + 3600, "yyyyMMddHHmmss"));
            Assert.Equal("2025/01/01", ComFunc.GetTimeFromStamp(start + 3600, "yyyy/MM/dd"));
        }

        [Fact]
        public void AddSlashMyMakesSingleQuotedJsString()
        {
            string js = ComFunc.AddSlashMy("a'b\"c\\d\r\ne");
            // Quote, double quote and backslash each gain a backslash, and CR/LF become the
            // two-character escapes, so the result fits on one line inside '...'.
            Assert.Equal("a\\'b\\\"c\\\\d\\r\\ne", js);
            Assert.DoesNotContain("\n", js);
        }

        [Fact]
        public void StartupConfigIsReadFromJDat()
        {
            string path = ComFunc.CheckCreatPath("data") + "/j.dat";
            string json = "{\"Nav\":{\"url\":\"http://localhost/report.html\"},\"SearchParas\":[{\"engine\":\"baidu\",\"para\":\"&from=x\"}],\"Date\":\"2024-10-10 12:00:00\",\"NewVersion\":\"2.0.0\"}";
            // j.dat is written as base64 of UTF-8 JSON; MyBase256 takes the path and its result
            // goes to jsonJokeDe.
            File.WriteAllText(path, Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            myJson mjj = JsonJoke.jsonJokeDe(ComFunc.MyBase256(path));
            Assert.Equal("http://localhost/report.html", mjj.Nav.url);
            Assert.Equal("&from=x", mjj.SearchParas[0].para);
            Assert.Equal("2.0.0", mjj.NewVersion);
            // A field absent from the JSON comes back as "", not null.
            Assert.Equal("", mjj.NewAutoUpdateVersion);
            // MainWindow 不检查就读 Nav.url 和 SearchParas.Length
            myJson bare = JsonJoke.jsonJokeDe("{\"Nav\":null}");
            // A null Nav still yields an object with an empty url, and an absent SearchParas an
            // empty array.
            Assert.Equal("", bare.Nav.url);
            Assert.Empty(bare.SearchParas);

            File.WriteAllText(path, Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Nav\":")));
            // Truncated JSON and text that is not base64 both end as null from this chain, not as
            // an exception.
            Assert.Null(JsonJoke.jsonJokeDe(ComFunc.MyBase256(path)));
            File.WriteAllText(path, "not base64 at all!");
            Assert.Null(JsonJoke.jsonJokeDe(ComFunc.MyBase256(path)));
        }

        [Fact]
        public void UnZipKeepsOrReplacesExistingFiles()
        {
            string dir = ComFunc.CheckCreatPath("ziptest");
            string zip = Path.Combine(dir, "AutoUpdate.zip");
            using (ZipOutputStream zs = new ZipOutputStream(File.Create(zip)))
            {
                foreach (string name in new[] { "AutoUpdate.exe", "lib/a.dll" })
                {
                    zs.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes("new " + name);
                    zs.Write(data, 0, data.Length);
                }
            }
            string target = Path.Combine(dir, "out");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "AutoUpdate.exe"), "old");

            // With false, an existing AutoUpdate.exe is left as it was while new files, including
            // ones in subfolders, are written; true overwrites it.
            ZipUnZip.UnZip(zip, target, "", false);
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "AutoUpdate.exe")));
            Assert.Equal("new lib/a.dll", File.ReadAllText(Path.Combine(target, "lib", "a.dll")));

            ZipUnZip.UnZip(zip, target, "", true);
            Assert.Equal("new AutoUpdate.exe", File.ReadAllText(Path.Combine(target, "AutoUpdate.exe")));
        }

        [Fact]
        public void ConnectionsOpenTheDatabasesLogManageCreates()
        {
            // LogManage.AddNewGroup 建库的路径
            string filePath = ComFunc.CheckCreatPath("log") + "\\Group" + 9901 + ".db";
            // The file is built and filled directly, then GetSqlConnection("9901") must open that
            // same file under the cache root's log folder.
            SQLiteConnection.CreateFile(filePath);
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + filePath))
            {
                c.Open();
                new SQLiteCommand("CREATE TABLE log(id INTEGER PRIMARY KEY AUTOINCREMENT,ip varchar(15))", c).ExecuteNonQuery();
                new SQLiteCommand("INSERT INTO log VALUES(null,'192.0.2.1')", c).ExecuteNonQuery();
            }
            using (SQLiteConnection conn = ComFunc.GetSqlConnection("9901"))
            {
                // ExecuteScalar runs with no Open call, so GetSqlConnection hands back an open
                // connection.
                Assert.Equal("192.0.2.1", new SQLiteCommand("SELECT ip FROM log", conn).ExecuteScalar());
            }
            // LogManage.InitLogCacheIndex 建的索引库
            string indexPath = ComFunc.CheckCreatPath("data") + "\\LogIndexData.db";
            SQLiteConnection.CreateFile(indexPath);
            // The id "index" maps to data\LogIndexData.db, not to a Group file.
            using (SQLiteConnection conn = ComFunc.GetSqlConnection("index"))
            {
                Assert.Equal(indexPath, conn.FileName);
            }
        }
    }
}
