/*
 * Creates one temp folder shared by all tests and points the cache-path setting at it before any
 * test runs ComFunc.
 */
using System.IO;

namespace LogBao.Tests
{
    // 把缓存根目录指到一个临时文件夹，所有测试共用
    public static class TestEnv
    {
        public static readonly string Root;

        static TestEnv()
        {
            Root = Directory.CreateTempSubdirectory("logbao").FullName;
            LogBao.Properties.Settings.Default.LoagBaoCachePath = Root;
        }
    }
}
