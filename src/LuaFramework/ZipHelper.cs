/*
 * Unpacks zip archives into memory and writes them out. UnZipResFile reads entries in order,
 * creates each target directory and returns the bytes under destDir-prefixed names, without
 * writing any file. UnZipBaseData passes the data directory and no password, then saves each
 * result.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace LuaFramework
{
    public class ZipHelper
    {
        /// <summary>
        /// 解压zip到内存，每个文件一个ZipFileInfo（文件名为destDir+条目名），并建好目录
        /// </summary>
        public static List<ZipFileInfo> UnZipResFile(string zipPath, string destDir, string password)
        {
            List<ZipFileInfo> files = new List<ZipFileInfo>();
            // destDir is joined to entry names by plain concatenation, so it must end with a
            // separator.
            string root = Path.GetFullPath(destDir);
            using (ZipInputStream zs = new ZipInputStream(File.OpenRead(zipPath)))
            {
                if (!string.IsNullOrEmpty(password)) zs.Password = password;
                ZipEntry entry;
                while ((entry = zs.GetNextEntry()) != null)
                {
                    string fileName = destDir + entry.Name;
                    // 跳过目录和落在destDir之外的条目（如"../x"）
                    if (!entry.IsFile || !Path.GetFullPath(fileName).StartsWith(root)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    MemoryStream ms = new MemoryStream();
                    // Copies only the current entry's bytes, but every entry stays in memory until
                    // the list is returned.
                    zs.CopyTo(ms);
                    files.Add(new ZipFileInfo(fileName, ms.ToArray()));
                }
            }
            return files;
        }

        /// <summary>
        /// 解压配置数据(basedata)到数据目录
        /// </summary>
        public static void UnZipBaseData(string path)
        {
            // A missing archive is only logged, not raised as an error.
            if (!File.Exists(path))
            {
                Util.Log("UnZipBaseData: no file " + path);
                return;
            }
            List<ZipFileInfo> files = UnZipResFile(path, Util.DataPath, null);
            for (int i = 0; i < files.Count; i++)
            {
                files[i].Save();
            }
            Util.Log("UnZipBaseData:" + files.Count);
        }
    }
}
