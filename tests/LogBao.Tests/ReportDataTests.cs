/*
 * Imports IIS logs into a group database, wires a MainWindow whose tab 0 selects file id 1, runs
 * ReportData generators and compares the JavaScript data file each writes.
 */
using System.Data.SQLite;
using System.IO;
using LogBao.Funcs;
using Xunit;

namespace LogBao.Tests
{
    public class ReportDataTests
    {
        [Fact]
        public void HourAndDayTrafficCountEachRecordOnce()
        {
            // 第一条在 22:37:34，23:37:34 和次日 01:00:00 正好落在旧代码第一小时的末尾
            string text = "#Fields: date time c-ip cs-method cs-uri-stem sc-status sc-bytes\r\n"
                + "2024-10-10 22:37:34 203.0.113.7 GET / 200 1000\r\n"
                + "2024-10-10 22:50:00 203.0.113.7 GET / 200 500\r\n"
                + "2024-10-10 23:10:00 203.0.113.7 GET / 200 2000\r\n"
                + "2024-10-10 23:37:34 203.0.113.7 GET / 200 4000\r\n"
                + "2024-10-11 00:30:00 203.0.113.7 GET / 200 8000\r\n"
                + "2024-10-11 01:00:00 203.0.113.7 GET / 200 16000\r\n"
                + "2024-10-11 01:20:00 203.0.113.7 GET / 200 32000\r\n";
            MainWindow main = ImportGroup("901", text);

            ReportData.GetEchartsData(main);
            // Hourly buckets sum sc-bytes: 22h 1000+500=1500, 23h 2000+4000=6000, 00h 8000, 01h
            // 16000+32000=48000, with the records at 23:37:34 and 01:00:00 each counted once.
            Assert.Equal("date =['2024101022','2024101023','2024101100','2024101101'];data =['1500','6000','8000','48000'];", DataFile(main));
            ReportData.GetEchartsDataDay(main);
            // Daily totals: 1500+6000=7500 and 8000+48000=56000.
            Assert.Equal("date =['2024/10/10','2024/10/11'];data =['7500','56000'];", DataFile(main));
        }

        [Fact]
        public void ReferrerAndKeywordDataKeepTheirOwnFiles()
        {
            MainWindow main = ImportGroup("902", "#Fields: date time c-ip cs-method cs-uri-stem sc-status sc-bytes cs(Referer)\r\n"
                + "2024-10-10 22:37:34 203.0.113.7 GET / 200 1000 https://www.baidu.com/s?word=%E6%97%A5%E5%BF%97\r\n");

            ReportData.GetEchartsDataRef(main);
            Assert.Equal("refMy=['www.baidu.com'];dirsubMy=[[['日志','1']]];", DataFile(main));
            ReportData.GetEchartsDataRef3(main);
            // Ref gives the decoded keyword with a count of 1, while Ref3 puts the raw encoded
            // text in the second slot; both list the referrer host.
            Assert.Equal("refMy=['www.baidu.com'];dirsubMy=[[['日志','%E6%97%A5%E5%BF%97']]];", DataFile(main));
        }

        // 与 LogManage.AddNewGroup 一样建分组库，导入一个文件，作为文件id 1 在分析tab里选中
        private static MainWindow ImportGroup(string groupId, string text)
        {
            string file = Path.Combine(TestEnv.Root, "report" + groupId + ".log");
            File.WriteAllText(file, text);
            SQLiteConnection log = ComFunc.GetSqlConnection(groupId);
            // The connection from GetSqlConnection gets the log table here, before the import
            // writes into it.
            new SQLiteCommand(LogImportTests.CreateLog, log).ExecuteNonQuery();
            using SQLiteConnection index = LogImportTests.NewDb("index", LogImportTests.CreateIndex);
            // The index database is new, so this file's id is 1, the id that Ids selects.
            LogImport.ImportFile(index, log, int.Parse(groupId), file, 0);

            MainWindow main = new MainWindow();
            main.UCobjs[0] = new UC_my { Ids = "1", GroupId = groupId };
            main.EChartobjs[0] = new EChartsDataObj();
            // connSet is keyed by group id, as in UC_my, so ReportData can find this connection.
            main.connSet[groupId] = log;
            return main;
        }

        private static string DataFile(MainWindow main)
        {
            return File.ReadAllText(main.EChartobjs[0].FS_DataFilePath.Substring("file:///".Length));
        }
    }
}
