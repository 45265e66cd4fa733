/*
 * Hosts a tab strip of filter panels (UC_my) and five panes toggled by top buttons, three of which
 * embed Chromium browsers that are created lazily the first time their pane is shown. Each filter
 * tab's integer Tag is the key into UCobjs and EChartobjs, so a tab, its panel and its chart data
 * stay paired; closing a tab sets those entries to null instead of removing them. Each top button
 * collapses every pane through InitTopBtnCor, then shows its own pane and highlights itself. The
 * report browser exposes this window to page script as callbackObj, so its public methods such as
 * getcsharp, regetcsharp and wordsearch can be reached from the page; they start worker threads or
 * marshal back to the UI thread. On load the window downloads or reuses a cached remote config in
 * App.JJ, which supplies start URLs, search parameters and update info, and may then fetch an
 * updater and offer a new version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Management;
using CefSharp;
using CefSharp.Wpf;
using LogBao.Funcs;
using System.Threading;
using System.Net;

namespace LogBao
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //委托
        public delegate void WordSearchDelegate(object s);
        //tab里的对象注册表
        public Dictionary<int, UC_my> UCobjs = new Dictionary<int, UC_my>();
        /// <summary>
        /// Chart state per filter tab, keyed by the same Tag as UCobjs; closed tabs leave a null
        /// entry, so Count never shrinks and Count + 1 is always an unused key.
        /// </summary>
        public Dictionary<int, EChartsDataObj> EChartobjs = new Dictionary<int, EChartsDataObj>();
        public Dictionary<string, System.Data.SQLite.SQLiteConnection> connSet = new Dictionary<string, System.Data.SQLite.SQLiteConnection>();
        //wb 分析 wb_search搜索
        private ChromiumWebBrowser wb_guide = null;
        /// <summary>
        /// Both stay null until their pane is first shown; the null checks below gate browser
        /// creation and the dev-tools buttons.
        /// </summary>
        public ChromiumWebBrowser wb_report = null, wb_search = null;
        /// <summary>
        /// Key read by regetcsharp; it starts at 0 and no tab ever gets key 0, so it must be set to
        /// a live tab's Tag before regetcsharp runs.
        /// </summary>
        public int TabCurNumAna = 0;
        /// <summary>
        /// SetFileId's parameter of the same name hides this field and is copied to the panel, not
        /// here.
        /// </summary>
        public bool isFromTextboxNow = false;

        /// <summary>
        /// Builds the first filter tab with Tag 1 and its own style, and registers key 1 in both
        /// dictionaries; later tabs take UCobjs.Count + 1, so this entry is why the next key is 2.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            TabItem ti = new TabItem();
            ti.Header = "筛选";
            ti.Tag = 1;
            ti.Style = this.FindResource("TabItemStyle33") as Style;
            UC_my tuc1 = new UC_my();
            tuc1.mWindow = this;
            ti.Content = tuc1;
            mainTab.Items.Add(ti);
            mainTab.SelectedIndex = mainTab.Items.Count - 1;
            UCobjs.Add(1, tuc1);
            EChartobjs.Add(1, new EChartsDataObj());
        }
        /// <summary>
        /// Writes the ids and group settings into the panel of the selected tab, found through that
        /// tab's Tag; a tab must be selected or item is null.
        /// </summary>
        public void SetFileId(string ids,string groupid,string domain,bool isFromTextboxNow, string strFollowip = "")
        {
            TabItem item = mainTab.SelectedItem as System.Windows.Controls.TabItem;
            UC_my tempuc = UCobjs[int.Parse(item.Tag.ToString())];
            tempuc.Ids = ids;
            tempuc.GroupId = groupid;
            tempuc.GroupDomain = domain;
            tempuc.isFromTextboxNow = isFromTextboxNow;
            tempuc.ids.Text = ids;
            // A non-empty follow IP switches on the panel's IP filter; an empty one leaves the
            // checkbox as it was.
            if(!string.IsNullOrEmpty(strFollowip))
            {
                tempuc.ip_yn.IsChecked = true;
                tempuc.ipstr.Text = strFollowip;
            }
        }
        /// <summary>
        /// Resets all five panes to collapsed and all five buttons to white borders, so after the
        /// caller shows its own pane exactly one is visible.
        /// </summary>
        private void InitTopBtnCor()
        {
            filterGrid.Visibility = System.Windows.Visibility.Collapsed;
            analysisGrid.Visibility = System.Windows.Visibility.Collapsed;
            guideGrid.Visibility = System.Windows.Visibility.Collapsed;
            searchGrid.Visibility = System.Windows.Visibility.Collapsed;
            donateGrid.Visibility = System.Windows.Visibility.Collapsed;
            {
                topBtn01.BorderBrush = new SolidColorBrush(Colors.White);
                topBtn06.BorderBrush = new SolidColorBrush(Colors.White);
                topBtn02.BorderBrush = new SolidColorBrush(Colors.White);
                topBtn03.BorderBrush = new SolidColorBrush(Colors.White);
                topBtn04.BorderBrush = new SolidColorBrush(Colors.White);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Acts only when the pane is hidden, so clicking the active button again neither hides
            // it nor rebuilds anything.
            if(filterGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                InitTopBtnCor();
                filterGrid.Visibility = System.Windows.Visibility.Visible;
                {
                    topBtn01.BorderBrush = new SolidColorBrush(Colors.Blue);
                }
            }
            e.Handled = true;
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            if (analysisGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                InitTopBtnCor();
                analysisGrid.Visibility = System.Windows.Visibility.Visible;
                {
                    topBtn06.BorderBrush = new SolidColorBrush(Colors.Blue);
                }
                // The report browser is built once; a non-empty navigation URL from the remote
                // config replaces the default start page.
                if (wb_report == null)
                {
                    string url = "http://www.baidu.com?from=www.vendor.example";
                    if (App.JJ != null && App.JJ.Nav.url != "")
                    {
                        url = App.JJ.Nav.url;
                    }
                    // CallCef2 places the browser in analysisGrid and registers this window for
                    // page script.
                    CallCef2(url);
                }
            }
            e.Handled = true;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (guideGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                InitTopBtnCor();
                guideGrid.Visibility = System.Windows.Visibility.Visible;
                {
                    topBtn02.BorderBrush = new SolidColorBrush(Colors.Blue);
                }
                // The help browser is likewise built once, with the config URL taking precedence
                // when set.
                if (wb_guide == null)
                {
                    string url = "http://www.vendor.example/logbao/help.html";
                    if (App.JJ != null && App.JJ.Nav.url != "")
                    {
                        url = App.JJ.Nav.url;
                    }
                    // Passing the field by ref lets CallCef store the new browser in wb_guide;
                    // urlBox01 then mirrors each page it loads.
                    CallCef(ref wb_guide, guideGrid_in, urlBox01, url);
                }
            }
            e.Handled = true;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (searchGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                InitTopBtnCor();
                searchGrid.Visibility = System.Windows.Visibility.Visible;
                {
                    topBtn03.BorderBrush = new SolidColorBrush(Colors.Blue);
                }
                // Same lazy creation for the search pane, with urlBox as its address bar.
                if(wb_search == null)
                {
                    string url = "https://www.baidu.com?from=www.vendor.example";
                    if (App.JJ != null && App.JJ.Nav.url != "")
                    {
                        url = App.JJ.Nav.url;
                    }
                    CallCef(ref wb_search, searchGrid_in, urlBox, url);
                }
            }
            e.Handled = true;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (donateGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                InitTopBtnCor();
                donateGrid.Visibility = System.Windows.Visibility.Visible;
                {
                    topBtn04.BorderBrush = new SolidColorBrush(Colors.Blue);
                }
            }
            e.Handled = true;
        }

        private void topBtn05_Click(object sender, RoutedEventArgs e)
        {
            // Dev tools open only once the browser exists.
            if(wb_report != null)
                wb_report.ShowDevTools();
        }

        private void topBtn07_Click(object sender, RoutedEventArgs e)
        {
            if (wb_search != null)
                wb_search.ShowDevTools();
        }

        /// <summary>
        /// Maps a command string to a ReportData loader and runs it on a new thread, passing this
        /// window as the thread argument so the loader can reach it; unmatched strings do nothing,
        /// and every call starts a fresh thread even if an earlier one is still running.
        /// </summary>
        public void getcsharp(string str)
        {
            if(str == "hour")
            {
                Thread mthd = new Thread(ReportData.GetEchartsData);
                mthd.Start(this);
            }
            if (str == "day")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataDay);
                mthd.Start(this);
            }
            if (str == "safe")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataSafe);
                mthd.Start(this);
            }
            if (str == "about")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataAbout);
                mthd.Start(this);
            }
            if (str == "bot")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataBot);
                mthd.Start(this);
            }
            if (str == "dir")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataDir);
                mthd.Start(this);
            }
            if (str == "ref")
            {
                Thread mthd = new Thread(ReportData.GetEchartsDataRef);
                mthd.Start(this);
            }
        }
        /// <summary>
        /// Needs TabCurNumAna to name a tab that is still open, because closed tabs hold null here.
        /// </summary>
        public void regetcsharp()
        {
            var eobj = EChartobjs[TabCurNumAna];
            // Backslashes become forward slashes because the path is placed in a single-quoted
            // script literal, where a backslash would start an escape; a path of C:\d\a.json
            // becomes dataFile='C:/d/a.json'.
            if (!string.IsNullOrEmpty(eobj.FS_DataFilePath))
            {
                wb_report.ExecuteScriptAsync("dataFile='" + eobj.FS_DataFilePath.Replace("\\", "/") + "'");
            }
            
        }

        /// <summary>
        /// Dispatcher.Invoke runs DoWordSearch on the UI thread and blocks the caller until it
        /// finishes, since this may be called from a non-UI thread.
        /// </summary>
        public void wordsearch(string str)
        {
            this.topBtn03.Dispatcher.Invoke(
                 new WordSearchDelegate(this.DoWordSearch),
                   new object[] { str });
        }
        /// <summary>
        /// Order matters: the search tab button is clicked first so its pane is shown, then the
        /// keyword is filled in before the search button is clicked.
        /// </summary>
        public void DoWordSearch(object s)
        {
            string strWord = s as string;
            this.topBtn03.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.topBtn03));
            keyWordBox.Text = strWord;
            this.searchBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.searchBtn));
        }

        /// <summary>
        /// Navigates the search browser to the typed address; on an exception it shows the message
        /// and returns without marking the event handled.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(urlBox.Text))
            {
                try
                {
                    wb_search.Address = urlBox.Text;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    return;
                }
            }
            e.Handled = true;
        }

        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            // Assumes the search browser already exists.
            wb_search.GetBrowser().GoBack();
            e.Handled = true;
        }

        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            wb_search.GetBrowser().GoForward();
            e.Handled = true;
        }

        /// <summary>
        /// Builds a search URL from the chosen engine, the escaped keyword and a trailing parameter
        /// string, then loads it in the search browser.
        /// </summary>
        private void Button_Click_15(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(keyWordBox.Text))
            {
                // Default suffix, used when the config has no search parameters or none match the
                // chosen engine.
                string urlpara = "&from=www.vendor.example";
                if (App.JJ != null && App.JJ.SearchParas.Length > 0)
                {
                    // Display names from the engine box are mapped to the short codes used in the
                    // config; for example "搜狗" becomes "sogou". An unknown name leaves the code
                    // empty.
                    string strengine = "";
                    switch (searchType.Text)
                    {
                        case "百度":
                            strengine = "baidu";
                            break;
                        case "百度移动":
                            strengine = "mbaidu";
                            break;
                        case "360":
                            strengine = "360";
                            break;
                        case "360移动":
                            strengine = "m360";
                            break;
                        case "搜狗":
                            strengine = "sogou";
                            break;
                        case "搜狗移动":
                            strengine = "msogou";
                            break;
                        case "神马搜索":
                            strengine = "sm";
                            break;
                        case "谷歌":
                            strengine = "google";
                            break;
                        case "Bing":
                            strengine = "bing";
                            break;
                    }
                    // No break, so when several entries share an engine code the last one wins.
                    foreach (var paraobj in App.JJ.SearchParas)
                    {
                        if (paraobj.engine == strengine)
                        {
                            urlpara = paraobj.para;
                        }
                    }
                }
                
                string searchUrl = "";
                // EscapeDataString percent-encodes the keyword, so "a b&c" becomes "a%20b%26c" and
                // cannot add query parameters of its own.
                string keyWord = Uri.EscapeDataString(keyWordBox.Text);
                // An engine name not listed here leaves searchUrl as an empty string.
                switch (searchType.Text)
                {
                    case "百度":
                        searchUrl = "https://www.baidu.com/s?word=" + keyWord + urlpara;
                        break;
                    case "百度移动":
                        searchUrl = "https://m.baidu.com/s?word=" + keyWord + urlpara;
                        break;
                    case "360":
                        searchUrl = "https://www.so.com/s?q=" + keyWord + urlpara;
                        break;
                    case "360移动":
                        searchUrl = "https://m.so.com/s?q=" + keyWord + urlpara;
                        break;
                    case "搜狗":
                        searchUrl = "https://www.sogou.com/web?query=" + keyWord + urlpara;
                        break;
                    case "搜狗移动":
                        searchUrl = "https://wap.sogou.com/web/searchList.jsp?keyword=" + keyWord + urlpara;
                        break;
                    case "神马搜索":
                        searchUrl = "https://m.sm.cn/s?q=" + keyWord + urlpara;
                        break;
                    case "谷歌":
                        searchUrl = "https://www.google.com/search?q=" + keyWord + urlpara;
                        break;
                    case "Bing":
                        searchUrl = "http://cn.bing.com/search?q=" + keyWord + urlpara;
                        break;
                }
                try
                {
                    wb_search.Address = searchUrl;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    return;
                }
            }
            e.Handled = true;
        }

        private void Button_Click_21(object sender, RoutedEventArgs e)
        {
            // Home button for the search pane.
            wb_search.Address = "http://www.hao123.com";
            e.Handled = true;
        }



        /// <summary>
        /// Address-bar navigation for the help pane, with the same error handling as the search
        /// pane.
        /// </summary>
        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(urlBox01.Text))
            {
                try
                {
                    wb_guide.Address = urlBox01.Text;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    return;
                }
            }
            e.Handled = true;
        }

        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            // Assumes the help browser already exists.
            wb_guide.GetBrowser().GoBack();
            e.Handled = true;
        }

        private void Button_Click_18(object sender, RoutedEventArgs e)
        {
            wb_guide.GetBrowser().GoForward();
            e.Handled = true;
        }

        /// <summary>
        /// Keyword search inside the help pane; unlike the search pane it appends no config
        /// parameters.
        /// </summary>
        private void Button_Click_19(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(keyWordBox01.Text))
            {
                string searchUrl = "";
                string keyWord01 = Uri.EscapeDataString(keyWordBox01.Text);
                switch (searchType01.Text)
                {
                    case "百度":
                        searchUrl = "https://www.baidu.com/s?wd=" + keyWord01;
                        break;
                    case "百度移动":
                        searchUrl = "https://m.baidu.com/s?wd=" + keyWord01;
                        break;
                    case "360":
                        searchUrl = "https://www.so.com/s?q=" + keyWord01;
                        break;
                    case "360移动":
                        searchUrl = "https://m.so.com/s?q=" + keyWord01;
                        break;
                    case "搜狗":
                        searchUrl = "https://www.sogou.com/web?query=" + keyWord01;
                        break;
                    case "搜狗移动":
                        searchUrl = "https://wap.sogou.com/web/searchList.jsp?keyword=" + keyWord01;
                        break;
                    case "谷歌":
                        searchUrl = "http://cn.bing.com/search?q=" + keyWord01;
                        break;
                    case "Bing":
                        searchUrl = "http://cn.bing.com/search?q=" + keyWord01;
                        break;
                }
                try
                {
                    wb_guide.Address = searchUrl;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    return;
                }
            }
            e.Handled = true;
        }

        private void Button_Click_20(object sender, RoutedEventArgs e)
        {
            // Home button for the help pane.
            wb_guide.Address = "http://www.vendor.example";
            e.Handled = true;
        }
        /// <summary>
        /// Creates a browser inside theGrid and binds tBox as its address bar; wb receives the new
        /// instance through ref.
        /// </summary>
        private void CallCef(ref ChromiumWebBrowser wb,Grid theGrid,TextBox tBox,string url = "http://www.baidu.com")
        {
            CefSettings settings = new CefSettings();
            settings.BrowserSubprocessPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"cef\CefSharp.BrowserSubprocess.exe");
            settings.Locale = "zh-CN";
            settings.CefCommandLineArgs.Add("disable-gpu", "1");
            // CEF may be initialized once per process, so only the first call here or in CallCef2
            // applies these settings; later calls build settings that are then ignored.
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings, true, false);
            }

            wb = new ChromiumWebBrowser();
            wb.LifeSpanHandler = new OpenPageSelf();
            wb.MenuHandler = new MenuHandler();
            wb.RequestHandler = new MyRequest();
            // FrameLoadStart is raised off the UI thread, so the text box is updated through its
            // Dispatcher; reading MainFrame.Url keeps the box on the top-level page even when a
            // child frame starts loading.
            wb.FrameLoadStart += (sender1, args) =>
            {
                tBox.Dispatcher.Invoke(new Action(() =>
                {
                    tBox.Text = args.Browser.MainFrame.Url;
                }));
            };
            // The browser joins the visual tree before its first address is set.
            theGrid.Children.Add(wb);
            wb.Address = url;
        }

        /// <summary>
        /// Like CallCef but for the report pane: it registers this window for page script, adds a
        /// download handler, and has no request handler or address bar.
        /// </summary>
        public void CallCef2(string url = "http://www.baidu.com")
        {
            CefSettings settings = new CefSettings();
            settings.BrowserSubprocessPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"cef\CefSharp.BrowserSubprocess.exe");
            settings.Locale = "zh-CN";
            settings.CefCommandLineArgs.Add("disable-gpu", "1");
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings, true, false);
            }

            wb_report = new ChromiumWebBrowser();
            wb_report.LifeSpanHandler = new OpenPageSelf();
            wb_report.MenuHandler = new MenuHandler();
            // Registration happens before the first address is set so that page script can find
            // callbackObj.
            wb_report.RegisterJsObject("callbackObj", this,true);
            wb_report.DownloadHandler = new MyDownLoadFile();
            analysisGrid.Children.Add(wb_report);
            wb_report.Address = url;
        }
        /// <summary>
        /// Loads the remote config, deciding between the cached copy and a fresh download, then
        /// checks for a newer updater and a newer app version.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string machineNum = "";
            // The machine number is derived from the MAC address, or is "999" when none is found,
            // and is sent as a query value with the config request.
            if (ComFunc.GetMacAddress() == "")
            {
                machineNum = "999";
            }
            else
            {
                machineNum = ComFunc.Md52Num(ComFunc.GetMacAddress());
            }
            var configUrl = "http://www.vendor.example/deskapp/02logbao/j.php?qqq=" + machineNum;
            string strjName = "jqw.qwdqwaqwt".Replace("qw", "");
            var configPath = ComFunc.CheckCreatPath("data") + "/" + strjName;
            // isInit stays true when a cached config already existed; isSuccess becomes true only
            // when the config was downloaded during this call.
            bool isInit = true;
            bool isSuccess = false;
            // First run: the raw response is saved as the cache; on failure a message is shown and
            // loading stops with App.JJ left unset.
            if (!File.Exists(configPath))
            {
                WebClient webClient = new WebClient();
                try
                {
                    byte[] bdate = webClient.DownloadData(configUrl);
                    File.WriteAllBytes(configPath,bdate);
                    isInit = false;
                    isSuccess = true;
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    webClient.Dispose();
                    return;
                }
                webClient.Dispose();
            }
            myJson mjj = JsonJoke.jsonJokeDe(ComFunc.MyBase256(configPath));
            App.JJ = mjj;
            // A config that cannot be parsed is deleted, so the next start downloads it again.
            if (mjj == null)
            {
                try
                {
                    File.Delete(configPath);
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                }
                return;
            }
            if (isInit)
            {
                // ToFileTime counts 100-nanosecond units, like TimeSpan ticks, so dividing by
                // TicksPerHour gives whole hours; a config 61.5 hours old gives 61, which exceeds
                // the default 60 and triggers a refresh, while exactly 60 hours does not.
                long configAge = DateTime.Now.ToFileTime() - DateTime.Parse(mjj.Date).ToFileTime();
                int hours = 60;
                if (!string.IsNullOrEmpty(mjj.initJokePerHours))
                {
                    // initJokePerHours replaces the 60-hour limit when present; int.Parse throws
                    // if it is not numeric.
                    hours = int.Parse(mjj.initJokePerHours);
                }
                if (configAge / TimeSpan.TicksPerHour > hours)
                {
                    WebClient webClient = new WebClient();
                    try
                    {
                        byte[] bdate = webClient.DownloadData(configUrl);
                        File.WriteAllBytes(configPath, bdate);
                        mjj = JsonJoke.jsonJokeDe(ComFunc.MyBase256(configPath));
                        App.JJ = mjj;
                        isSuccess = true;
                    }
                    catch (Exception e1)
                    {
                        MessageBox.Show(e1.Message);
                        webClient.Dispose();
                        return;
                    }
                    webClient.Dispose();
                }
            }
            // When the cached config was still fresh, loading ends here, so the update checks
            // below run only after a download during this call.
            if (!isSuccess)
            {
                return;
            }
            string autoUpdatePath = AppDomain.CurrentDomain.BaseDirectory + "AutoUpdate.exe";
            string autoUpdateEdition = ComFunc.GetExeEdition(autoUpdatePath);
            bool isNewAutoUpdateVersion = false;
            // With the updater present its file version is compared to the configured one; with it
            // missing, any configured version causes a download.
            if (File.Exists(autoUpdatePath))
            {
                if (App.JJ != null && App.JJ.NewAutoUpdateVersion != "")
                {
                    Version curVersion = new Version(autoUpdateEdition);
                    Version newVersion = new Version(mjj.NewAutoUpdateVersion);
                    if (curVersion.CompareTo(newVersion) < 0)
                    {
                        isNewAutoUpdateVersion = true;
                    }
                }
            }
            else
            {
                if (App.JJ != null && App.JJ.NewAutoUpdateVersion != "")
                {
                    isNewAutoUpdateVersion = true;
                }
            }
            if (isNewAutoUpdateVersion)
            {
                WebClient webClient = new WebClient();
                // The zip goes into the updTemp folder; a failed download shows the message and
                // deletes any partial file, so the File.Exists check below skips extraction.
                string thepath = ComFunc.CheckCreatPath("updTemp") + "\\AutoUpdate.zip";
                try
                {
                    byte[] bdate = webClient.DownloadData(mjj.NewAutoUpdateVersionFileUrl);
                    File.WriteAllBytes(thepath, bdate);
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message);
                    File.Delete(thepath);
                }
                webClient.Dispose();
                if (File.Exists(thepath))
                {
                    try
                    {
                        // Extracts the updater package into the application directory; an
                        // extraction error is shown but does not stop the version check.
                        ZipUnZip.UnZip(thepath, AppDomain.CurrentDomain.BaseDirectory, "", true);
                    }
                    catch (Exception e1)
                    {
                        MessageBox.Show(e1.Message);
                    }
                }
            }
            string updateType = Properties.Settings.Default.AutoUpdateType;
            if (App.JJ != null && App.JJ.NewVersion != "")
            {
                // Version compares each part as a number, so current 1.2.0 against new 1.10.0
                // compares 2 with 10 and counts as older.
                Version curVersion = new Version(ComFunc.GetEdition());
                Version newVersion = new Version(mjj.NewVersion);
                if (curVersion.CompareTo(newVersion) >= 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // Only "prompt" offers an update; "auto", "hand" and any other value end here without
            // action.
            if (updateType == "auto")
            {
                return;
            }
            if (updateType == "prompt")
            {
                if (MessageBox.Show(App.JJ.NewVersionTip + "\r\n" + "现在更新？", "有更新", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // On OK the download window opens without blocking, owned by this window.
                    DownloadProcess downloadWin = new DownloadProcess();
                    downloadWin.Owner = this;
                    downloadWin.Show();
                    return;
                }
            }
            if (updateType == "hand")
            {
                return;
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // About box, shown modally.
            AboutMe aboutWin = new AboutMe();
            aboutWin.Owner = this;
            aboutWin.ShowDialog();
            e.Handled = true;
        }

        private void TextBlock_MouseLeftButtonDown01(object sender, MouseButtonEventArgs e)
        {
            // Settings dialog, shown modally.
            Setting settingWin = new Setting();
            settingWin.Owner = this;
            settingWin.ShowDialog();
            e.Handled = true;
        }

        private void mainTab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reacts only when the click lands on the element named addTab; any other click in the
            // tab strip is left alone.
            if ((e.OriginalSource as FrameworkElement).Name == "addTab")
            {
                TabItem ti = new TabItem();
                ti.Header = "筛选";
                ti.Style = this.FindResource("TabItemStyle3") as Style;
                // New key = UCobjs.Count + 1; after the first tab and one more that was later
                // closed, Count is still 2, so the next key is 3.
                ti.Tag = UCobjs.Count + 1;
                UC_my tuc1 = new UC_my();
                tuc1.mWindow = this;
                ti.Content = tuc1;
                mainTab.Items.Add(ti);
                mainTab.SelectedIndex = mainTab.Items.Count - 1;
                UCobjs.Add(UCobjs.Count + 1, tuc1);
                // UCobjs.Count is read after the Add above, so it already equals the new tab's
                // key.
                EChartobjs.Add(UCobjs.Count, new EChartsDataObj());
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same steps as adding a tab by click, but the header carries the key, e.g. "筛选3".
        /// </summary>
        public void AddTabItem()
        {
            TabItem ti = new TabItem();
            ti.Header = "筛选" + (UCobjs.Count + 1);
            ti.Style = this.FindResource("TabItemStyle3") as Style;
            ti.Tag = UCobjs.Count + 1;
            UC_my tuc1 = new UC_my();
            tuc1.mWindow = this;
            ti.Content = tuc1;
            mainTab.Items.Add(ti);
            mainTab.SelectedIndex = mainTab.Items.Count - 1;
            UCobjs.Add(UCobjs.Count + 1, tuc1);
            EChartobjs.Add(UCobjs.Count, new EChartsDataObj());
        }
        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            // The close button's Tag holds the TabItem it belongs to.
            CloseTabItem((sender as Button).Tag as TabItem);
        }
        /// <summary>
        /// Removes the tab, then nulls its dictionary entries while keeping the keys, so
        /// Count-based key generation never reuses a key and lookups for a closed tab return null.
        /// </summary>
        public void CloseTabItem(TabItem ti)
        {
            mainTab.Items.Remove(ti);
            int t1 = int.Parse(ti.Tag.ToString());
            if (UCobjs.ContainsKey(t1))
            {
                UCobjs[t1] = null;
            }
            if (EChartobjs.ContainsKey(t1))
            {
                EChartobjs[t1] = null;
            }
        }
    }
}
