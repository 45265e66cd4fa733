using System.Windows;

namespace LogBao
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        //远程配置，启动时从 data/j.dat 读取，未读到时为 null
        public static myJson JJ = null;
    }
}
