/*
 * Shared helpers for cache folders, SQLite connections, hashing, machine identifiers, config
 * decoding, epoch-second time conversion, JavaScript string escaping and visual tree search.
 * CheckCreatPath underlies GetSqlConnection, which opens either the index database or one database
 * per group.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace LogBao
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class ComFunc
    {
        /// <summary>
        /// This is the epoch for all the timestamp helpers. Its DateTime kind is unspecified, so no
        /// time zone conversion happens.
        /// </summary>
        private static readonly DateTime StampStart = new DateTime(1970, 1, 1);

        // 缓存根目录下的文件夹，没有就建立，返回的路径末尾不带分隔符
        public static string CheckCreatPath(string name)
        {
            string root = Properties.Settings.Default.LoagBaoCachePath;
            if (string.IsNullOrEmpty(root))
            {
                // When no path is configured, the root is LogBaoCache on the fixed drive with the
                // most free space, for example D:\LogBaoCache.
                root = GetDisk() + "LogBaoCache";
            }
            string path = Path.Combine(root, name);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        // 剩余空间最大的本地磁盘，如 D:\
        public static string GetDisk()
        {
            // First throws if no fixed drive is ready.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .OrderByDescending(d => d.AvailableFreeSpace).First().RootDirectory.FullName;
        }

        // "index" 是日志索引库，其它是分组id
        public static SQLiteConnection GetSqlConnection(string key)
        {
            // The key "index" gives ...\data\LogIndexData.db and the key "7" gives
            // ...\log\Group7.db. SQLite creates the file on Open if it does not exist.
            string path = key == "index" ? CheckCreatPath("data") + "\\LogIndexData.db" : CheckCreatPath("log") + "\\Group" + key + ".db";
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + path);
            // The connection is returned open, and the caller must close it.
            conn.Open();
            return conn;
        }

        public static string Md5Hash(string str)
        {
            return Md5Hash(new MemoryStream(Encoding.UTF8.GetBytes(str)));
        }

        public static string Md5Hash(Stream data)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The result is lower-case hex without dashes, 32 characters long.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }

        // 由md5得到只有数字的机器号
        public static string Md52Num(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each of the 16 hash bytes becomes its value mod 10, which gives a 16-digit
                // string; for example, byte 0xAB (171) becomes 1.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b % 10));
            }
        }

        public static string GetMacAddress()
        {
            try
            {
                foreach (ManagementObject mo in new ManagementClass("Win32_NetworkAdapterConfiguration").GetInstances())
                {
                    // Returns the first adapter with IPEnabled set. Any WMI failure, or no such
                    // adapter, gives an empty string.
                    if ((bool)mo["IPEnabled"])
                    {
                        return mo["MacAddress"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        // 配置文件内容是 utf-8 json 的 base64
        public static string MyBase256(string path)
        {
            try
            {
                // A missing or unreadable file, or invalid base64, gives an empty string.
                return Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(path)));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetExeEdition(string path)
        {
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : "";
        }

        public static string GetEdition()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static long GetTimeStamp(DateTime dt)
        {
            // Fractional seconds are truncated toward zero, so 1.9 seconds after the epoch gives
            // 1.
            return (long)(dt - StampStart).TotalSeconds;
        }

        public static string GetTimeFromStamp(long stamp, string format)
        {
            // This is the inverse of GetTimeStamp to whole-second precision. The invariant culture
            // keeps month names and separators fixed.
            return StampStart.AddSeconds(stamp).ToString(format, CultureInfo.InvariantCulture);
        }

        public static DateTime GetTimeObjFromStr(string str, string format)
        {
            return DateTime.ParseExact(str, format, CultureInfo.InvariantCulture);
        }

        // 转义后可以放进单引号的js字符串
        public static string AddSlashMy(string str)
        {
            // Backslashes are escaped first, so the backslashes added by the later replacements
            // are not doubled.
            return str.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        // 可视树里类型名为typeName的后代，按树的顺序
        public static ArrayList GetVTreeChild(DependencyObject obj, string typeName)
        {
            ArrayList childs = new ArrayList();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The comparison uses the short type name, so types with the same name in
                // different namespaces all match.
                if (child.GetType().Name == typeName)
                {
                    childs.Add(child);
                }
                // The search recurses into matched elements as well, so nested matches come right
                // after their parent.
                childs.AddRange(GetVTreeChild(child, typeName));
            }
            return childs;
        }
    }
}
