/*
 * Writes each logged string to the Unity console and keeps the latest ten in a lazily created
 * component that survives scene loads and draws them on screen while initEnabled is set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 屏幕上的日志
/// </summary>
public class ErrorLog : MonoBehaviour
{
    public static bool initEnabled = true;
    private static ErrorLog _instance;
    private List<string> lines = new List<string>();
    private const int MaxLines = 10;

    public static ErrorLog Instance
    {
        get
        {
            // Created on first use, so Log works without any setup.
            if (_instance == null)
            {
                GameObject go = new GameObject("ErrorLog");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ErrorLog>();
            }
            return _instance;
        }
    }

    public static void Log(string str)
    {
        Debug.Log(str);
        List<string> list = Instance.lines;
        list.Add(str);
        // Drops the oldest line, so after the eleventh Log the first is gone.
        if (list.Count > MaxLines)
        {
            list.RemoveAt(0);
        }
    }

    public void Clear()
    {
        lines.Clear();
    }

    void OnGUI()
    {
        if (!initEnabled) return;
        for (int i = 0; i < lines.Count; i++)
        {
            GUILayout.Label(lines[i]);
        }
    }
}
