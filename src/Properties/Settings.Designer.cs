//------------------------------------------------------------------------------
// 用户设置：保存在用户配置里，Settings.Default.Save() 写回
//------------------------------------------------------------------------------

namespace LogBao.Properties
{
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("prompt")]
        public string AutoUpdateType
        {
            get { return ((string)(this["AutoUpdateType"])); }
            set { this["AutoUpdateType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoagBaoCachePath
        {
            get { return ((string)(this["LoagBaoCachePath"])); }
            set { this["LoagBaoCachePath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("baidu.com,so.com,sogou.com,sm.cn,google.com,bing.com,yahoo.com,yandex.com,qq.com,weibo.com,zhihu.com,douban.com")]
        public string GoodLink
        {
            get { return ((string)(this["GoodLink"])); }
            set { this["GoodLink"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("select,union,script,eval,../,etc/passwd,exec,drop,phpinfo,base64_decode")]
        public string EvilWord
        {
            get { return ((string)(this["EvilWord"])); }
            set { this["EvilWord"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Baiduspider,Googlebot,bingbot,360Spider,Sogou,YisouSpider")]
        public string GoodBot
        {
            get { return ((string)(this["GoodBot"])); }
            set { this["GoodBot"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AhrefsBot,SemrushBot,MJ12bot,DotBot")]
        public string BadBot
        {
            get { return ((string)(this["BadBot"])); }
            set { this["BadBot"] = value; }
        }
    }
}
