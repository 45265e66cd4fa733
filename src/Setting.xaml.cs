/*
 * Loads the user settings into the window's controls when it is built. OK writes them back and
 * saves; closing the window any other way discards the edits.
 */
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// Setting.xaml 的交互逻辑
    /// </summary>
    public partial class Setting : Window
    {
        public Setting()
        {
            InitializeComponent();
            Properties.Settings set = Properties.Settings.Default;
            autoUpdateType.SelectedValue = set.AutoUpdateType;
            cachePath.Text = set.LoagBaoCachePath;
            goodLink.Text = set.GoodLink;
            evilWord.Text = set.EvilWord;
            goodBot.Text = set.GoodBot;
            badBot.Text = set.BadBot;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings set = Properties.Settings.Default;
            // With no selection, the update type falls back to "prompt".
            set.AutoUpdateType = (autoUpdateType.SelectedValue ?? "prompt").ToString();
            // The path is trimmed because CheckCreatPath treats only an empty value as unset. A
            // blank entry therefore becomes empty and brings back the default choice of drive.
            set.LoagBaoCachePath = cachePath.Text.Trim();
            set.GoodLink = goodLink.Text;
            set.EvilWord = evilWord.Text;
            set.GoodBot = goodBot.Text;
            set.BadBot = badBot.Text;
            set.Save();
            Close();
        }
    }
}
