// 替身（stand-in）：CefSharp.Wpf（Chromium 浏览器控件）在这里拿不到，这个小库只给出
// LogBao 调用的那些成员，好让程序能编译、启动。它不渲染网页，也不执行脚本：
// 设置 Address 会记入历史并触发 FrameLoadStart，后退/前进在历史里移动，控件只显示当前地址。
// 要用真正的浏览器，引用 CefSharp.Wpf 代替本项目（见 README）。
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp
{
    public class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }
        public string Locale { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// This stub only sets the flag and ignores all its arguments, whereas CefSharp starts the
        /// Chromium runtime with these settings.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, bool shutdownOnExit)
        {
            IsInitialized = true;
            return true;
        }
    }

    public interface IFrame
    {
        string Url { get; }
        void LoadUrl(string url);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void GoBack();
        void GoForward();
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
    }

    // 弹出新窗口之前；返回 true 表示不弹出
    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IBrowser browser, string targetUrl);
    }

    // 右键菜单；返回 true 表示已处理，不显示默认菜单
    public interface IContextMenuHandler
    {
        bool RunContextMenu(IBrowser browser);
    }

    // 资源请求发出之前，可以改请求头
    public interface IRequestHandler
    {
        void OnBeforeResourceLoad(IBrowser browser, string url, IDictionary<string, string> headers);
    }

    // 下载开始之前；返回保存路径，null 表示取消
    public interface IDownloadHandler
    {
        string OnBeforeDownload(IBrowser browser, string suggestedFileName);
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IBrowser, IFrame
    {
        private readonly List<string> history = new List<string>();
        private int current = -1;

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }

        public string Address
        {
            get { return current < 0 ? "" : history[current]; }
            set
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(value);
                Go(history.Count - 1);
            }
        }

        private void Go(int index)
        {
            current = index;
            Content = Address;
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs { Browser = this });
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        public IFrame MainFrame
        {
            get { return this; }
        }

        public string Url
        {
            get { return Address; }
        }

        public void LoadUrl(string url)
        {
            Address = url;
        }

        public void GoBack()
        {
            if (current > 0) Go(current - 1);
        }

        public void GoForward()
        {
            if (current < history.Count - 1) Go(current + 1);
        }

        // 替身不执行脚本，页面不会调用注册的对象
        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames)
        {
        }

        /// <summary>
        /// The script is ignored here, whereas CefSharp runs it in the page's main frame.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas CefSharp opens a DevTools window.
        /// </summary>
        public void ShowDevTools()
        {
        }
    }
}
