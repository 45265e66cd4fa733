/*
 * Progress window whose InputLog imports each file in FileNames into both the index database and
 * the group's own database. LogType, FileNames and GroupId must be set before InputLog is called.
 * It touches controls only through Dispatcher.Invoke, so it can run on a worker thread. When the
 * loop ends it closes both connections, clears the owner's importing flag, refreshes the owner's
 * log list and closes itself.
 */
using System;
using System.Data.SQLite;
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// AddLogProcess.xaml 的交互逻辑，在线程里导入日志并显示进度
    /// </summary>
    public partial class AddLogProcess : Window
    {
        public int LogType { get; set; }
        public string[] FileNames { get; set; }
        public int GroupId { get; set; }

        public AddLogProcess()
        {
            InitializeComponent();
        }

        public void InputLog()
        {
            SQLiteConnection indexConn = ComFunc.GetSqlConnection("index");
            SQLiteConnection logConn = ComFunc.GetSqlConnection(GroupId.ToString());
            for (int i = 0; i < FileNames.Length; i++)
            {
                string fileName = FileNames[i];
                // The percent counts files started, not finished: with 4 files it shows 0, 25, 50
                // and 75, so the bar never reaches 100 before the window closes.
                int percent = i * 100 / FileNames.Length;
                Dispatcher.Invoke(new Action(() =>
                {
                    tip.Text = "正在导入：" + fileName;
                    bar.Value = percent;
                }));
                try
                {
                    LogImport.ImportFile(indexConn, logConn, GroupId, fileName, LogType);
                }
                catch (Exception ee)
                {
                    // A failed file is reported and skipped, and the loop goes on with the next
                    // file.
                    MessageBox.Show(fileName + "\r\n" + ee.Message, "导入失败");
                }
            }
            indexConn.Close();
            logConn.Close();
            Dispatcher.Invoke(new Action(() =>
            {
                LogManage lm = Owner as LogManage;
                lm.IsImportingLog = false;
                lm.RefreshLogList();
                Close();
            }));
        }
    }
}
