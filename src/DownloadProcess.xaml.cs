/*
 * On load, downloads the installer at App.JJ.NewVersionFileUrl into the updTemp cache folder and
 * shows the progress in the bar. It then starts the downloaded file and shuts the application
 * down. An error during setup or during the download is shown in a message box, and the window
 * closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace LogBao
{
    /// <summary>
    /// DownloadProcess.xaml 的交互逻辑，下载新版本安装程序，完成后运行它并退出
    /// </summary>
    public partial class DownloadProcess : Window
    {
        public DownloadProcess()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WebClient wc = new WebClient();
            try
            {
                Uri url = new Uri(App.JJ.NewVersionFileUrl);
                // The local file keeps the URL's file name, so a URL ending in /setup.exe is saved
                // as updTemp\setup.exe.
                string path = ComFunc.CheckCreatPath("updTemp") + "\\" + Path.GetFileName(url.LocalPath);
                wc.DownloadProgressChanged += (s, a) =>
                {
                    bar.Value = a.ProgressPercentage;
                };
                wc.DownloadFileCompleted += (s, a) =>
                {
                    wc.Dispose();
                    if (a.Error != null)
                    {
                        MessageBox.Show(a.Error.Message);
                        Close();
                        return;
                    }
                    Process.Start(path);
                    Application.Current.Shutdown();
                };
                // Both handlers are attached before the async download starts. The WebClient is
                // disposed only in the completion handler, once the transfer has ended.
                wc.DownloadFileAsync(url, path);
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message);
                Close();
            }
        }
    }
}
