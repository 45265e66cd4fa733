/*
 * Code-behind for one filter tab, holding the selected file ids, group id and domain, which are
 * set from outside, plus the owning MainWindow. One button opens the log-management window that
 * all tabs share. Another loads the selected files' log rows, optionally for one IP, into the
 * grid. A third stores this tab's domain in the main window's chart data and clicks the analysis
 * button.
 */
using System.Data;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;

namespace LogBao
{
    /// <summary>
    /// UC_my.xaml 的交互逻辑，每个筛选tab的内容
    /// </summary>
    public partial class UC_my : UserControl
    {
        /// <summary>
        /// Must be set before the second or third button is used; the first uses it only as the
        /// owner.
        /// </summary>
        public MainWindow mWindow;
        /// <summary>
        /// Put as-is into the SQL IN (...) list, so it must be a comma-separated list of file ids;
        /// empty means nothing is selected.
        /// </summary>
        public string Ids = "";
        public string GroupId = "";
        public string GroupDomain = "";
        public bool isFromTextboxNow = false;
        //整个程序只有一个日志管理窗口
        private static LogManage logManage = null;

        public UC_my()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Created once and kept in a static, so every tab shows the same window, owned by the
            // window of the tab that first opened it.
            if (logManage == null)
            {
                logManage = new LogManage();
                logManage.Owner = mWindow;
            }
            logManage.Show();
            logManage.Activate();
            e.Handled = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Ids))
            {
                MessageBox.Show("请先选择日志文件");
                return;
            }
            // Connections are opened on first use per group and cached in connSet, so all tabs of
            // the main window reuse them.
            if (!mWindow.connSet.ContainsKey(GroupId) || mWindow.connSet[GroupId] == null)
            {
                mWindow.connSet[GroupId] = ComFunc.GetSqlConnection(GroupId);
            }
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = mWindow.connSet[GroupId];
            cmd.CommandText = "SELECT * FROM log WHERE fileid IN (" + Ids + ")";
            // Only the IP filter is added; the trimmed text must equal the stored ip exactly.
            if (ip_yn.IsChecked == true)
            {
                cmd.CommandText += " AND ip = @ip";
                cmd.Parameters.AddWithValue("@ip", ipstr.Text.Trim());
            }
            DataTable dt = new DataTable();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                dt.Load(reader);
            }
            cmd.Dispose();
            logGrid.ItemsSource = dt.DefaultView;
            e.Handled = true;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Ids))
            {
                MessageBox.Show("请先选择日志文件");
                return;
            }
            // The TabItem's Tag holds the tab number that keys EChartobjs, so the parent must be a
            // TabItem with a numeric Tag.
            mWindow.TabCurNumAna = int.Parse((Parent as TabItem).Tag.ToString());
            mWindow.EChartobjs[mWindow.TabCurNumAna].FS_domain = GroupDomain;
            // Raising Click runs topBtn06's handler as if it were pressed, after TabCurNumAna and
            // FS_domain are set for it to read.
            mWindow.topBtn06.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, mWindow.topBtn06));
            e.Handled = true;
        }
    }
}
