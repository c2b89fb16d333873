/*
 * Downloads one asset bundle together with its dependencies as a single task. The constructor gets
 * the dependency names from the resource manager and creates one LoadUnit per name, then one for
 * the task itself. Update polls every unit, Complete runs the stored callback, and Dispose hands
 * each unit back through Recovery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class LoadTask {
    public string taskName;
    public List<LoadUnit> units;
    public bool isDone;
    Action callback;
    public LoadTask(string taskName,Action callback) {
        this.taskName = taskName;
        this.callback = callback;
        string[] dependencies = LuaFramework.GameManager.Instance.ResManager.GetDependencies(taskName);

        units = new List<LoadUnit>();
        if (taskName.IndexOf("tower")>=0)
        LuaFramework.Util.Log("dependencies.Length..............."+ taskName+"_"+dependencies.Length);
        for (int i = 0; i < dependencies.Length; i++) {
        LoadUnit unit = LoadManager.CreateUnit(dependencies[i]);
            units.Add(unit);
        }
        // The task's own bundle is added last, after its dependencies.
        units.Add(LoadManager.CreateUnit(taskName));
        if (taskName.IndexOf("tower") >= 0) {
            for (int i = 0; i < units.Count; i++) {
                LuaFramework.Util.Log("..............................sdasdasdasd" + units[i].unitName);
            }
        }
    }
    public void Update() {
        bool isSuccess = true;
        // All units are polled every time; a failed download ends the task like a loaded one.
        for (int i = 0; i < units.Count; i++) {
            // IsSuccess also pulls the bundle out of a finished request, so this polling is what
            // fills each unit's bundle.
            if (!units[i].IsSuccess() && !units[i].IsDone()) {
                isSuccess = false;
            }
        }
        if(isSuccess) {
            isDone = true;
        }
    }
    public void Complete() {
        // Invokes the callback without checking isDone.
        callback();
    }
    public void Dispose() {
        for (int i = 0; i < units.Count; i++) {
            units[i].Recovery();
        }
    }
}
