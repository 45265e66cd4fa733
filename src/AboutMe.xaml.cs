/*
 * About window that puts the running assembly's version, after a Chinese label, into the edition
 * text block.
 */
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// AboutMe.xaml 的交互逻辑
    /// </summary>
    public partial class AboutMe : Window
    {
        public AboutMe()
        {
            InitializeComponent();
            edition.Text = "版本：" + ComFunc.GetEdition();
        }
    }
}
