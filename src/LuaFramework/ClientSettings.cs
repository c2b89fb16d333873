/*
 * Holds three static lookup tables filled from text: local settings and general settings parsed
 * from key=value lines, and per-key translations parsed from a bar-separated table or from JSON.
 * Each Write method replaces or clears its table before filling it, so a later call discards
 * earlier entries. Lookups return an empty string for unknown keys. getMessageByLang tries the
 * stored Language preference, then en, then the caller's fallback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LuaFramework
{
    /// <summary>
    /// 本地配置(Setting)、版本文件(version.txt)和加载语言包
    /// </summary>
    public class ClientSettings
    {
        public const string AUTH_TOKEN = "AUTH_TOKEN";
        public const string BundleVersion = "BundleVersion";
        public const string ResVersion = "ResVersion";

        private static Dictionary<string, string> localSettings = new Dictionary<string, string>();
        private static Dictionary<string, string> settings = new Dictionary<string, string>();
        private static Dictionary<string, Dictionary<string, string>> langSettings = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 每行 key=value，#开头为注释
        /// </summary>
        static Dictionary<string, string> ReadKeyValues(string text)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Null or empty text yields an empty table, which then replaces the current one.
            if (string.IsNullOrEmpty(text)) return dict;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                // Example: the line " a = b=c " gives key a and value b=c, because only the first
                // = splits. A line that starts with = or has no = is skipped.
                int idx = line.IndexOf('=');
                if (line.StartsWith("#") || idx <= 0) continue;
                // A repeated key keeps its last value.
                dict[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
            }
            return dict;
        }

        public static void WriteLocalSettings(string text)
        {
            localSettings = ReadKeyValues(text);
        }

        public static string GetSocketType()
        {
            return GetValue("socketType");
        }

        public static string GetValue(string key)
        {
            string value;
            return localSettings.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void WriteSettings(string text)
        {
            settings = ReadKeyValues(text);
        }

        public static string GetKey(string key)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// CDN语言包：首行 key|语言1|语言2...，其后每行 键|文本1|文本2...
        /// </summary>
        public static void WriteLangSettings(string text)
        {
            langSettings.Clear();
            // Carriage returns are removed first, so CRLF text does not leave a \r in the last
            // column.
            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            // Column 0 of the header names the key column, and language codes start at column 1.
            string[] langs = lines[0].Split('|');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cols = lines[i].Split('|');
                // Blank lines and lines without a bar are skipped.
                if (cols.Length < 2) continue;
                Dictionary<string, string> texts = new Dictionary<string, string>();
                // Columns beyond the header are ignored. Example: header key|en|de and row
                // hi|Hello|Hallo store hi -> {en: Hello, de: Hallo}.
                for (int j = 1; j < cols.Length && j < langs.Length; j++)
                {
                    texts[langs[j]] = cols[j];
                }
                // A repeated key replaces the earlier row.
                langSettings[cols[0]] = texts;
            }
        }

        /// <summary>
        /// 服务器下发的loading字段：{"键": {"语言": "文本"}}
        /// </summary>
        public static void WriteLangSettingsJson(string json)
        {
            langSettings.Clear();
            foreach (KeyValuePair<string, MyJson.IJsonNode> item in MyJson.Parse(json).asDict())
            {
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (KeyValuePair<string, MyJson.IJsonNode> lang in item.Value.asDict())
                {
                    // The outer JSON value must be an object of objects.
                    texts[lang.Key] = lang.Value.AsString();
                }
                langSettings[item.Key] = texts;
            }
        }

        public static string getMessageByLang(string key)
        {
            // The key itself is the fallback, so a missing translation shows the key.
            return getMessageByLang(key, key);
        }

        /// <summary>
        /// 取当前语言(PlayerPrefs Language)的文本，没有则取英文，再没有返回fallback
        /// </summary>
        public static string getMessageByLang(string key, string fallback)
        {
            Dictionary<string, string> texts;
            string text;
            if (langSettings.TryGetValue(key, out texts))
            {
                // A key found with neither language falls through to fallback.
                if (texts.TryGetValue(PlayerPrefs.GetString("Language"), out text) || texts.TryGetValue("en", out text))
                {
                    return text;
                }
            }
            return fallback;
        }
    }
}
