/*
 * Plain classes holding only the MainWindow and UC_my members that ReportData reads, plus a
 * MessageBox whose Show throws, so ReportData can run in a test without WPF.
 */
using System.Collections.Generic;
using System.Data.SQLite;

// ReportData.cs 由测试项目自己编译；MainWindow、UC_my 是 WPF 类，这里只留 ReportData 读的成员
namespace LogBao
{
    public class MainWindow
    {
        public Dictionary<int, UC_my> UCobjs = new Dictionary<int, UC_my>();
        public Dictionary<int, EChartsDataObj> EChartobjs = new Dictionary<int, EChartsDataObj>();
        public Dictionary<string, SQLiteConnection> connSet = new Dictionary<string, SQLiteConnection>();
        public int TabCurNumAna = 0;
    }

    public class UC_my
    {
        public string Ids = "";
        public string GroupId = "";
    }
}

namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string text)
        {
            // Throwing turns any message ReportData would show into a test failure carrying that
            // text.
            throw new InvalidOperationException(text);
        }
    }
}
