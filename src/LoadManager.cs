using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the LoadTasks: one shared LoadUnit per package name, each task polled every frame until
/// its package and dependencies are in, then completed and disposed.
/// </summary>
public class LoadManager : MonoBehaviour {
    public static string m_BaseDownloadingURL;
    static Dictionary<string, LoadUnit> units = new Dictionary<string, LoadUnit>();
    List<LoadTask> tasks = new List<LoadTask>();

    void Awake() {
        m_BaseDownloadingURL = LuaFramework.Util.GetRelativePath();
    }

    public static LoadUnit CreateUnit(string name) {
        LoadUnit unit;
        if (!units.TryGetValue(name, out unit)) {
            unit = new LoadUnit(name);
            units.Add(name, unit);
        }
        unit.useCount++;
        return unit;
    }

    public static void RemoveUnit(string name) {
        units.Remove(name);
    }

    /// <summary>
    /// callback runs once the package and all its dependencies are loaded or have failed.
    /// </summary>
    public LoadTask Load(string abName, Action callback) {
        LoadTask task = new LoadTask(abName, callback);
        tasks.Add(task);
        return task;
    }

    void Update() {
        for (int i = 0; i < tasks.Count; i++) {
            LoadTask task = tasks[i];
            task.Update();
            if (task.isDone) {
                // Removed first, so a callback that throws is not run again next frame.
                tasks.RemoveAt(i--);
                task.Complete();
                task.Dispose();
            }
        }
    }
}
