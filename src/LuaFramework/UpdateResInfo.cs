/*
 * Reads and writes the files.txt resource list, one entry per line as name|md5|size, keyed by
 * name. sourceName is neither read nor written by either method.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LuaFramework
{
    /// <summary>
    /// files.txt 的一行：文件名|md5|大小
    /// </summary>
    public class UpdateResInfo
    {
        public string name;
        public string md5;
        public string size;
        public string sourceName;   //服务器上的原始文件名

        public UpdateResInfo(string name, string md5, string size)
        {
            this.name = name;
            this.md5 = md5;
            this.size = size;
        }

        /// <summary>
        /// 读取files.txt，文件不存在时返回空表
        /// </summary>
        public static Dictionary<string, UpdateResInfo> GetAllResInfoDict(string path)
        {
            Dictionary<string, UpdateResInfo> dict = new Dictionary<string, UpdateResInfo>();
            if (!File.Exists(path)) return dict;
            foreach (string line in File.ReadAllLines(path))
            {
                // Lines with fewer than three fields are skipped, blank ones included. Extra
                // fields are ignored, and a repeated name keeps its last line.
                string[] fs = line.Trim().Split('|');
                if (fs.Length < 3) continue;
                dict[fs[0]] = new UpdateResInfo(fs[0], fs[1], fs[2]);
            }
            return dict;
        }

        public static void SavePath(string path, Dictionary<string, UpdateResInfo> dict)
        {
            StringBuilder sb = new StringBuilder();
            foreach (UpdateResInfo info in dict.Values)
            {
                // Each line ends with a bare newline, and lines appear in dictionary enumeration
                // order.
                sb.Append(info.name).Append('|').Append(info.md5).Append('|').Append(info.size).Append('\n');
            }
            File.WriteAllText(path, sb.ToString());
        }
    }
}
