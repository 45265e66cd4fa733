/*
 * Collects a domain and a group name and passes them to the owning LogManage window. The window is
 * hidden rather than closed, so the same object can be shown again.
 */
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// AddGroup.xaml 的交互逻辑
    /// </summary>
    public partial class AddGroup : Window
    {
        public AddGroup()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Trim means input that is only whitespace counts as empty.
            if (domain.Text.Trim() == "" || groupName.Text.Trim() == "")
            {
                MessageBox.Show("请填写域名和分组名称");
                return;
            }
            (Owner as LogManage).AddNewGroup(domain.Text.Trim(), groupName.Text.Trim());
            // Clearing the fields means the next showing of this hidden window starts blank.
            domain.Text = "";
            groupName.Text = "";
            Hide();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window object alive after the user closes it; it is
            // only hidden.
            e.Cancel = true;
        }
    }
}
