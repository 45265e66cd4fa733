/*
 * Handlers for the embedded browser. Popups load in the same browser, the context menu is
 * suppressed, and requests to listed mobile search hosts get an iPhone User-Agent. Downloads ask
 * the user where to save the file.
 */
using System;
using System.Collections.Generic;
using CefSharp;
using Microsoft.Win32;

namespace LogBao
{
    // 要打开新窗口的链接在本浏览器里打开
    public class OpenPageSelf : ILifeSpanHandler
    {
        public bool OnBeforePopup(IBrowser browser, string targetUrl)
        {
            browser.MainFrame.LoadUrl(targetUrl);
            // Returning true after loading the target cancels the separate popup window.
            return true;
        }
    }

    // 不要右键菜单
    public class MenuHandler : IContextMenuHandler
    {
        public bool RunContextMenu(IBrowser browser)
        {
            return true;
        }
    }

    // 移动搜索用手机的User-Agent
    public class MyRequest : IRequestHandler
    {
        private static readonly string[] MobileHosts = { "m.baidu.com", "m.so.com", "wap.sogou.com", "m.sm.cn" };

        public void OnBeforeResourceLoad(IBrowser browser, string url, IDictionary<string, string> headers)
        {
            if (Array.IndexOf(MobileHosts, new Uri(url).Host) >= 0)
            {
                headers["User-Agent"] = "Mozilla/5.0 (iPhone; CPU iPhone OS 16_0 like Mac OS X) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/16.0 Mobile/15E148 Safari/604.1";
            }
        }
    }

    // 下载时选择保存位置
    public class MyDownLoadFile : IDownloadHandler
    {
        public string OnBeforeDownload(IBrowser browser, string suggestedFileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = suggestedFileName;
            // If the dialog is cancelled the handler returns null, which cancels the download.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
