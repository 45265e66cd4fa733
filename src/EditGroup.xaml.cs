/*
 * Rename dialog that starts from the text of the given TextBlock. On OK it writes the new name
 * into the bound TextBox and then asks the owning LogManage to update the group info.
 */
using System.Windows;
using System.Windows.Controls;

namespace LogBao
{
    /// <summary>
    /// EditGroup.xaml 的交互逻辑
    /// </summary>
    public partial class EditGroup : Window
    {
        //绑定分组名称的输入框
        private TextBox nameBox;

        public EditGroup(TextBlock nameBlock, TextBox nameBox)
        {
            InitializeComponent();
            this.nameBox = nameBox;
            groupName.Text = nameBlock.Text;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            nameBox.Text = groupName.Text;
            (Owner as LogManage).UpdateGroupInfo();
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Cancel closes the dialog without touching nameBox, so the old name stays.
            Close();
        }
    }
}
