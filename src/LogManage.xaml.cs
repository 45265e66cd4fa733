/*
 * Manages log groups in a WPF window. Each group is a row in the groups table of an index SQLite
 * database (LogIndexData.db under the data path), and each group also owns its own SQLite file,
 * GroupN.db under the log path, which holds a log table. The constructor resolves paths, creates
 * the index schema on first run and loads the groups into groupList; a refresh fills DataGrid1
 * with the selected group's groupsIndex rows. Dropped or picked files go to an AddLogProcess
 * window whose InputLog runs on a new thread. Per-group connections are shared with the owning
 * MainWindow through its connSet dictionary. The ids of checked header checkboxes are used either
 * to open files for analysis or to delete them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Microsoft.Win32;
using System.Text;

namespace LogBao
{
    /// <summary>
    /// Holds three routed UI commands with the names ReName, DelGroup and Detail. RenameCommand,
    /// DelGroupCommand and DetailCommand below handle them and expect the command source to be a
    /// ListBoxItem.
    /// </summary>
    public class DataCommands
    {
        /// <summary>
        /// The static constructor runs before the first access to any property, so the getters
        /// never return null.
        /// </summary>
        static DataCommands()
        {
            rename = new RoutedUICommand("命名", "ReName", typeof(DataCommands));
            delGroup = new RoutedUICommand("删除", "DelGroup", typeof(DataCommands));
            detail = new RoutedUICommand("查看", "Detail", typeof(DataCommands));
        }

        private static RoutedUICommand rename;

        public static RoutedUICommand Rename
        {
            get { return rename; }
        }

        private static RoutedUICommand delGroup;

        public static RoutedUICommand DelGroup
        {
            get { return delGroup; }
        }

        private static RoutedUICommand detail;

        public static RoutedUICommand Detail
        {
            get { return detail; }
        }
    }

    /// <summary>
    /// LogManage.xaml 的交互逻辑
    /// </summary>
    public partial class LogManage : Window
    {
        /// <summary>
        /// The connection to the index database. InitLogCacheIndex sets it, and every query on
        /// groups and groupsIndex in this window uses it.
        /// </summary>
        private SQLiteConnection conn = null;
        private string logBaoCachePath;
        private string logDataPath;
        private string reportCachePath;

        private string dataPath;

        private AddGroup addGroup;

        /// <summary>
        /// Built from the same SELECT as groupList's table. UpdateGroupInfo and TextBox_LostFocus
        /// use it to write edits to dt back to the groups table.
        /// </summary>
        private SQLiteDataAdapter sda = null;
        /// <summary>
        /// The groups table bound to groupList. RefreshLogList declares its own local dt, which
        /// hides this field inside that method.
        /// </summary>
        private DataTable dt = null;
        /// <summary>
        /// The import window for the current import; each new import replaces it.
        /// </summary>
        public AddLogProcess alp = null;

        /// <summary>
        /// The order matters: InitPath sets dataPath before InitLogCacheIndex builds the database
        /// path from it, and conn must be open before RefreshGroupList queries it.
        /// </summary>
        public LogManage()
        {
            InitializeComponent();
            InitPath();
            InitLogCacheIndex();
            RefreshGroupList();
            cacheDir.Text = "缓存目录：" + ComFunc.CheckCreatPath("cache");
        }

        private void InitPath()
        {
            // If the saved setting is empty, a default of ComFunc.GetDisk() plus "LogBaoCache" is
            // built and saved, so later runs reuse the same value.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.LoagBaoCachePath))
            {
                logBaoCachePath = Properties.Settings.Default.LoagBaoCachePath;
            }
            else
            {
                logBaoCachePath = ComFunc.GetDisk() + "LogBaoCache";
                Properties.Settings.Default.LoagBaoCachePath = logBaoCachePath;
                Properties.Settings.Default.Save();
            }
            dataPath = ComFunc.CheckCreatPath("data");
            logDataPath = ComFunc.CheckCreatPath("log");
            reportCachePath = ComFunc.CheckCreatPath("cache");
        }

        private void InitLogCacheIndex()
        {
            string path = dataPath + "\\LogIndexData.db";
            // The three tables are created only when the database file is absent. An existing file
            // is opened as it is, without any schema check.
            if (!System.IO.File.Exists(path))
            {
                try
                {
                    SQLiteConnection.CreateFile(path);
                }
                catch (Exception ee)
                {
                    // A failure to create the file is only shown to the user; the code still goes
                    // on to open the connection and create the tables.
                    MessageBox.Show(ee.Message);
                }
                conn = ComFunc.GetSqlConnection("index");
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                // One row per group. path is filled in by AddNewGroup after the insert, because it
                // depends on the generated id.
                string exeStr = "CREATE TABLE groups(id INTEGER PRIMARY KEY AUTOINCREMENT,domain varchar(255),groupname varchar(50),path varchar(255))";
                cmd.CommandText = exeStr;
                cmd.ExecuteNonQuery();
                // One row per imported file. gid links the row to groups.id, and records and
                // records_ok hold counts for that file.
                exeStr = "CREATE TABLE groupsIndex(id INTEGER PRIMARY KEY AUTOINCREMENT,gid int(10),filename varchar(255),filesize varchar(255),records int(10),records_ok int(10),md5 varchar(32) )";
                cmd.CommandText = exeStr;
                cmd.ExecuteNonQuery();
                exeStr = "CREATE TABLE cacheIndex(id INTEGER PRIMARY KEY AUTOINCREMENT,gid int(10),md5 varchar(32),path varchar(255),filesize int(255))";
                cmd.CommandText = exeStr;
                cmd.ExecuteNonQuery();
            }
            // When the file already existed, the block above was skipped and conn is still null,
            // so the connection is opened here.
            if (conn == null)
            {
                conn = ComFunc.GetSqlConnection("index");
            }
        }

        /// <summary>
        /// Loads all groups with the newest first (id descending), binds them to groupList, and
        /// keeps the adapter for later write-back.
        /// </summary>
        private void RefreshGroupList()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = conn;
            cmd.CommandText = "SELECT * FROM groups ORDER BY id desc";
            SQLiteDataReader reader = cmd.ExecuteReader();
            dt = new DataTable();
            dt.Load(reader);
            groupList.ItemsSource = dt.DefaultView;
            sda = new SQLiteDataAdapter(cmd);
            sda.Fill(dt);
            reader.Close();
            // Selects the newest group. When the table is empty, nothing ends up selected, and
            // RefreshLogList then shows an empty grid.
            groupList.SelectedIndex = 0;
        }


        /// <summary>
        /// Creates the AddGroup window once and reuses it afterwards. A later click restores it
        /// from minimized and shows it again.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (addGroup == null)
            {
                addGroup = new AddGroup();
                addGroup.Owner = this;
                addGroup.Show();
            }
            else
            {
                addGroup.Activate();
                addGroup.WindowState = WindowState.Normal;
                addGroup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addGroup.Show();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Adds a group in several steps. It inserts the row with an empty path, reads the new id,
        /// stores the path of the group's own database, creates that file and its log table, and
        /// registers the open connection in MainWindow.connSet under the id as a string. For
        /// example, a new id of 7 gives log\Group7.db and the key "7". The window's Owner must be a
        /// MainWindow.
        /// </summary>
        public void AddNewGroup(string DomainStr, string GroupName)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = conn;
            string exeStr = "INSERT INTO groups VALUES(null,@domain,@groupname,'')";
            cmd.CommandText = exeStr;
            cmd.Parameters.AddWithValue("@domain", DomainStr);
            cmd.Parameters.AddWithValue("@groupname", GroupName);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            exeStr = "SELECT last_insert_rowid() from groups";
            cmd.CommandText = exeStr;
            // last_insert_rowid() is tracked per connection, so it returns the id of the insert
            // that ran just above on conn.
            int lastId = int.Parse(cmd.ExecuteScalar().ToString());
            string filePath = logDataPath + "\\Group" + lastId + ".db";
            exeStr = "UPDATE groups SET path=@path WHERE id =" + lastId;
            cmd.CommandText = exeStr;
            cmd.Parameters.AddWithValue("@path", filePath);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            //建立数据库
            try
            {
                SQLiteConnection.CreateFile(filePath);
            }
            catch (Exception ee)
            {
                // As in InitLogCacheIndex, a file creation error is only shown, and the table is
                // still created on the new connection.
                MessageBox.Show(ee.Message);
            }
            //建立表
            SQLiteConnection newGroupConn = ComFunc.GetSqlConnection(lastId.ToString());
            // Button_Click_4 deletes from this table using fileid values that are the same ids it
            // deletes from groupsIndex.id.
            new SQLiteCommand
            {
                CommandText = "CREATE TABLE log(id INTEGER PRIMARY KEY AUTOINCREMENT,fileid int(10),ip varchar(15),time INTEGER,get varchar(10),url text(3048),http varchar(10),status int(3),filesize INTEGER,referer text(3048),useragent text(3048),timetoken int(10))",
                Connection = newGroupConn
            }.ExecuteNonQuery();
            ((this.Owner as MainWindow).connSet)[lastId.ToString()] = newGroupConn;
            // Reloads groupList so the new group appears first and is selected.
            RefreshGroupList();
        }

        /// <summary>
        /// Finds the first TextBlock and the first TextBox in the item's visual tree and keeps them
        /// in nameBlock and nameBox, so that TextBox_LostFocus can swap them back. EditGroup
        /// receives both controls.
        /// </summary>
        private void RenameCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ListBoxItem listItem = (ListBoxItem)e.OriginalSource;
            ArrayList childs = ComFunc.GetVTreeChild(listItem, "TextBlock");
            ArrayList boxes = ComFunc.GetVTreeChild(listItem, "TextBox");
            nameBlock = (TextBlock)childs[0];
            nameBox = (TextBox)boxes[0];
            EditGroup editGroup = new EditGroup(nameBlock, nameBox);
            editGroup.Owner = this;
            editGroup.Show();
        }
        /// <summary>
        /// Runs only after the user confirms with OK in the message box.
        /// </summary>
        private void DelGroupCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show("将会删除该分组，以及相关数据，要删除点“确定”", "删除分组", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                ListBoxItem listItem = (ListBoxItem)e.OriginalSource;
                ArrayList childs = ComFunc.GetVTreeChild(listItem, "TextBlock");
                nameBlock = (TextBlock)childs[0];
                // The group id comes from the Tag of the item's first TextBlock.
                string gId = nameBlock.Tag.ToString();
                // Rebuilds the same log\GroupN.db path pattern that AddNewGroup stored for the
                // group.
                string path = ComFunc.CheckCreatPath("log") + "\\Group" + gId + ".db";
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                // Removes the group row and its file index rows from the index database before the
                // group's own file is deleted.
                cmd.CommandText = "Delete from groups where id = " + gId;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete from groupsIndex where gid = " + gId;
                cmd.ExecuteNonQuery();
                // Closes and disposes the shared connection so the file can be released. The key
                // is kept with a null value, and Button_Click_4 treats a null value the same as a
                // missing key.
                if ((this.Owner as MainWindow).connSet.ContainsKey(gId) && (this.Owner as MainWindow).connSet[gId] != null)
                {
                    SQLiteConnection tempCon = (this.Owner as MainWindow).connSet[gId];
                    tempCon.Close();
                    tempCon.Dispose();
                    (this.Owner as MainWindow).connSet[gId] = null;
                }
                // A thread-pool timer tries the delete after 1000 ms and then every 500 ms until
                // it works. After a successful delete, the next tick finds no file and disposes
                // the timer.
                Timer timer = null;
                timer = new Timer(
                    (a) =>
                    {
                        if (System.IO.File.Exists(path))
                        {
                            try
                            {
                                //没释放的SQLite命令还占着库文件，回收后才能删除
                                GC.Collect();
                                // Waiting for finalizers lets finalized SQLite objects release the
                                // file before File.Delete is tried.
                                GC.WaitForPendingFinalizers();
                                System.IO.File.Delete(path);
                            }
                            catch (Exception ee)
                            {
                                // On any error the retries stop and the message is shown from the
                                // timer's thread.
                                timer.Dispose();
                                MessageBox.Show(ee.Message);
                            }

                        }
                        else
                        {
                            timer.Dispose();
                        }
                    }
                    , null, 1000, 500);
                // Both lists are reloaded so the deleted group and its files no longer appear.
                RefreshGroupList();
                RefreshLogList();
                groupList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reloads the file list for the group that is currently selected.
        /// </summary>
        private void DetailCommand(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshLogList();
            e.Handled = true;
        }

        /// <summary>
        /// Set by RenameCommand; TextBox_LostFocus needs them to have been set before it runs.
        /// </summary>
        private TextBlock nameBlock;
        private TextBox nameBox;
        /// <summary>
        /// Ends an in-place rename by showing the TextBlock again and saving the edited groups
        /// table.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            nameBlock.Visibility = Visibility.Visible;
            nameBox.Visibility = Visibility.Collapsed;
            // The command builder attaches itself to sda, so Update can generate its commands from
            // the SELECT on groups.
            SQLiteCommandBuilder scb = new SQLiteCommandBuilder(sda);
            sda.Update(dt);
            e.Handled = true;
        }


        /// <summary>
        /// A public version of the same write-back, so code outside this window can save the group
        /// edits.
        /// </summary>
        public void UpdateGroupInfo()
        {

            SQLiteCommandBuilder scb = new SQLiteCommandBuilder(sda);
            sda.Update(dt);

        }

        /// <summary>
        /// Moving focus to FocusPoint can take the focus away from an editing TextBox, and its
        /// LostFocus handler then saves the edit.
        /// </summary>
        private void Win_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FocusPoint.Focus();
            e.Handled = true;
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // On a double-click, the list is reloaded and headerChecks is emptied; CheckBox_Loaded
            // adds the checkboxes again as they load.
            if (e.ClickCount == 2)
            {
                RefreshLogList();
                headerChecks.Clear();
            }
        }

        /// <summary>
        /// Lists the groupsIndex rows for the selected group's id. With no group selected, it binds
        /// an empty table to clear the grid.
        /// </summary>
        public void RefreshLogList()
        {
            DataRowView dv = groupList.SelectedItem as DataRowView;
            if (dv != null)
            {
                int gId = int.Parse(dv["id"].ToString());
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                cmd.CommandText = "SELECT * FROM groupsIndex where gid = " + gId;
                SQLiteDataReader reader = cmd.ExecuteReader();
                DataTable dt = new DataTable();
                dt.Load(reader);
                DataGrid1.ItemsSource = dt.DefaultView;
                reader.Close();
            }
            else
            {
                DataTable dt = new DataTable();
                DataGrid1.ItemsSource = dt.DefaultView;
            }

        }

        /// <summary>
        /// Starts importing dropped files into the selected group.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            // While IsImportingLog is true, a new import is refused.
            if (IsImportingLog)
            {
                MessageBox.Show("正在处理...");
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (groupList.SelectedIndex >= 0)
                {
                    DataRowView dv = groupList.SelectedItem as DataRowView;
                    ChooseLogType chooseLog = new ChooseLogType();
                    chooseLog.GroupName = dv["groupname"].ToString();
                    chooseLog.Owner = this;
                    // CancleAdd is reset before the modal ChooseLogType dialog. ShowDialog blocks
                    // until the dialog closes, so CancleAdd and LogType are read only after
                    // whatever set them during the dialog.
                    CancleAdd = false;
                    chooseLog.ShowDialog();
                    if (CancleAdd)
                    {
                        return;
                    }
                    alp = new AddLogProcess();
                    alp.LogType = LogType;
                    alp.FileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                    alp.GroupId = int.Parse(dv["id"].ToString());
                    alp.Owner = this;
                    alp.Show();
                    // InputLog runs on a new foreground thread. IsImportingLog is set right after
                    // the start, and the guards at the top of this method and Button_Click refuse
                    // imports while it stays true.
                    Thread importThread = new Thread(alp.InputLog);
                    importThread.Start();
                    IsImportingLog = true;
                }
                else
                {
                    MessageBox.Show("请选择分组，没有的话，先新建分组");
                    return;
                }
            }
            else
            {
                MessageBox.Show("请拖入日志文件");
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The log type for the next import, copied into AddLogProcess.LogType.
        /// </summary>
        public int LogType { get; set; }
        /// <summary>
        /// 取消添加
        /// </summary>
        public bool CancleAdd { get; set; }

        public bool IsImportingLog;

        /// <summary>
        /// Does the same as Window_Drop, but the files come from a multi-select OpenFileDialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (IsImportingLog)
            {
                MessageBox.Show("正在处理...");
                return;
            }
            if (groupList.SelectedIndex >= 0)
            {
                DataRowView dv = groupList.SelectedItem as DataRowView;
                ChooseLogType chooseLog = new ChooseLogType();
                chooseLog.GroupName = dv["groupname"].ToString();
                chooseLog.Owner = this;
                CancleAdd = false;
                chooseLog.ShowDialog();
                if (CancleAdd)
                {
                    return;
                }
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Multiselect = true;//该值确定是否可以选择多个文件 
                dialog.Title = "选择日志文件";
                dialog.RestoreDirectory = true;
                dialog.Filter = "所有文件|*.*";
                // A false result means the user cancelled the file dialog, so no import window is
                // created.
                if (dialog.ShowDialog() == false)
                {
                    return;
                }
                alp = new AddLogProcess();
                alp.LogType = LogType;
                alp.FileNames = dialog.FileNames;
                alp.GroupId = int.Parse(dv["id"].ToString());
                alp.Owner = this;
                alp.Show();
                Thread importThread = new Thread(alp.InputLog);
                importThread.Start();
                IsImportingLog = true;
            }
            else
            {
                MessageBox.Show("请选择分组，没有的话，先新建分组");
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Hides the window and cancels the close, so this instance keeps its connection and state
        /// for later use. Calling Close in Button_Click_3 therefore only hides it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// The file-row checkboxes, registered once each by CheckBox_Loaded. The Tag of each
        /// checkbox holds the file id.
        /// </summary>
        public List<CheckBox> headerChecks = new List<CheckBox>();

        /// <summary>
        /// Creates test.db under the current directory, creates one table, inserts one row, reads
        /// the rows into a StringBuilder and closes the connection.
        /// </summary>
        public void gd()
        {
            string dataSource = "test.db";
            SQLiteConnection.CreateFile(dataSource);
            SQLiteConnection conn = new SQLiteConnection();
            SQLiteConnectionStringBuilder str = new SQLiteConnectionStringBuilder();
            str.DataSource = dataSource;
            conn.ConnectionString = str.ToString();
            conn.Open();
            SQLiteCommand cmd = new SQLiteCommand();
            string cmdText = "CREATE TABLE test(username varchar(20) PRIMARY KEY,password varchar(20))";
            cmd.CommandText = cmdText;
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            //数据插入
            cmdText = "INSERT INTO test VALUES('dotneaaaaaaaaaaaaaatthink','mypaaaaaaaaaaaaassword')";
            cmd.CommandText = cmdText;
            cmd.ExecuteNonQuery();
            //查询语句
            cmdText = "SELECT * FROM test";
            cmd.CommandText = cmdText;
            SQLiteDataReader sdr = cmd.ExecuteReader();
            StringBuilder strb = new StringBuilder();
            while (sdr.Read())
            {
                strb.Append("username:").Append(sdr.GetString(0)).Append("\n").Append("password:").Append(sdr.GetString(1));
            }
            sdr.Close();
            cmd.Dispose();
            conn.Close();
        }

        /// <summary>
        /// The Contains check keeps a checkbox from being added twice when its Loaded event fires
        /// again.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {

            CheckBox c = (CheckBox)sender;
            if (!headerChecks.Contains(c))
            {
                headerChecks.Add(c);
            }
        }

        /// <summary>
        /// Checks every registered checkbox.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            headerChecks.ForEach(
                (a) =>
                {
                    a.IsChecked = true;
                }
                );
        }

        /// <summary>
        /// Inverts the checks. It first remembers the checked boxes, then checks all of them, then
        /// unchecks the remembered ones. For example, A checked and B unchecked becomes A unchecked
        /// and B checked.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            List<CheckBox> temp = new List<CheckBox>();
            headerChecks.ForEach(
                (a) =>
                {
                    if (a.IsChecked == true)
                    {
                        temp.Add(a);
                    }
                    a.IsChecked = true;
                }
                );
            temp.ForEach(
                (a) =>
                {
                    a.IsChecked = false;
                }
                );
        }

        /// <summary>
        /// Joins the Tags of the checked boxes into a comma list and passes it to
        /// MainWindow.SetFileId with the selected group's id and domain. It then hides this window.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            List<CheckBox> temp = new List<CheckBox>();
            string ids = "";
            headerChecks.ForEach(
                (a) =>
                {
                    if (a.IsChecked == true)
                    {
                        temp.Add(a);
                    }
                }
                );
            temp.ForEach(
                (a) =>
                {
                    // The comma is added only after the first id, so tags 3 and 5 give "3,5".
                    ids += ids == "" ? a.Tag.ToString() : "," + a.Tag.ToString();
                }
                );
            if (String.IsNullOrEmpty(ids))
            {
                MessageBox.Show("请先选择日志文件");
                return;
            }

            MainWindow mw = (MainWindow)Owner;
            DataRowView dv = groupList.SelectedItem as DataRowView;
            mw.SetFileId(ids, dv["id"].ToString(), dv["domain"].ToString(),false,"");
            this.Close();

        }

        /// <summary>
        /// Deletes the checked files from both databases after the user confirms.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            List<CheckBox> temp = new List<CheckBox>();
            string ids = "";
            headerChecks.ForEach(
                (a) =>
                {
                    if (a.IsChecked == true)
                    {
                        temp.Add(a);
                    }
                }
                );
            temp.ForEach(
                (a) =>
                {
                    ids += ids == "" ? a.Tag.ToString() : "," + a.Tag.ToString();
                }
                );
            if (String.IsNullOrEmpty(ids))
            {
                MessageBox.Show("请先选择日志文件");
                return;
            }
            if (MessageBox.Show("删除选中文件，要删除点“确定”", "删除日志文件", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                DataRowView dv = groupList.SelectedItem as DataRowView;
                if (dv == null) { return; }
                //删除数据库中的log
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                // The gid condition limits the index rows that are deleted to the selected group.
                cmd.CommandText = "DELETE FROM groupsIndex WHERE id IN (" + ids + ") AND gid = " + dv["id"].ToString();
                cmd.ExecuteNonQuery();
                SQLiteCommand cmd2 = new SQLiteCommand();
                // If there is no connection to the group's database, or it was set to null, a new
                // one is opened and stored in connSet for reuse.
                if (!(this.Owner as MainWindow).connSet.ContainsKey(dv["id"].ToString()) || (this.Owner as MainWindow).connSet[dv["id"].ToString()] == null)
                {
                    SQLiteConnection tempCon = ComFunc.GetSqlConnection(dv["id"].ToString());
                    (this.Owner as MainWindow).connSet[dv["id"].ToString()] = tempCon;
                }
                cmd2.Connection = (this.Owner as MainWindow).connSet[dv["id"].ToString()];

                cmd2.CommandText = "DELETE FROM log WHERE fileid IN (" + ids + ")";
                try
                {
                    // An error here is only shown; the checkboxes are still cleared and the list
                    // reloaded, and the groupsIndex rows stay deleted.
                    cmd2.ExecuteNonQuery(); 
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.Message);
                }
                headerChecks.Clear();
                RefreshLogList();
            }
        }

        /// <summary>
        /// Opens the cache folder in Explorer, but only if the folder exists.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            string path = ComFunc.CheckCreatPath("cache");
            if (System.IO.Directory.Exists(path))
            {
                System.Diagnostics.Process.Start("explorer", path);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Reloads the groups from the index database; this also selects the first row again.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            RefreshGroupList();
            e.Handled = true;
        }




    }
}
