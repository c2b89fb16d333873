/*
 * Loads key|value lines into a static table and answers lookups from it, returning an empty string
 * for unknown keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework {
public class LangManager
{
    private static Dictionary<string, string> langDict = new Dictionary<string, string>();
    public LangManager() { }

     public static void Init(string[] contents)
        {
            foreach(string line in contents)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    // Each non-empty line needs a '|'. Text after a second '|' is dropped, and a
                    // repeated key keeps its last value.
                    string[]  content = line.Split('|');
                    langDict[content[0]] = content[1];
                }
            }
        }
    public static string getLang(string key)
        {
            if (langDict.ContainsKey(key))
            {
                return langDict[key];
            }
            else
            {
                return string.Empty;
            }
        }
}
}
