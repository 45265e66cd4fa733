/*
 * Wraps SharpZipLib's FastZip to extract a whole archive into a target folder.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace LogBao
{
    public static class ZipUnZip
    {
        // 解压全部文件（含目录），password为空时不用密码，overwrite为false时保留已有文件
        public static void UnZip(string zipFile, string targetDir, string password, bool overwrite)
        {
            FastZip fz = new FastZip();
            if (!string.IsNullOrEmpty(password))
            {
                fz.Password = password;
            }
            // The empty file and directory filters match every entry, and the last argument
            // restores the entries' timestamps.
            fz.ExtractZip(zipFile, targetDir, overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, "", "", true);
        }
    }
}
