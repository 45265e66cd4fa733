/*
 * Lets the user pick a log format for the owning LogManage. OK sets LogType to 0 for the IIS
 * option and to 1 otherwise. Any other way of closing sets the owner's cancel flag.
 */
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// ChooseLogType.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseLogType : Window
    {
        private bool isOk = false;

        public ChooseLogType()
        {
            InitializeComponent();
        }

        public string GroupName
        {
            get { return groupName.Text; }
            set { groupName.Text = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (Owner as LogManage).LogType = iisType.IsChecked == true ? 0 : 1;
            // This is set before Close so that OnClosing can tell a confirmed choice from a plain
            // close.
            isOk = true;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!isOk)
            {
                (Owner as LogManage).CancleAdd = true;
            }
        }
    }
}
