/*
 * MonoBehaviour that queues resource loads as LoadTaskList groups and advances them every frame.
 * Load builds a list of LoadTask entries with completion and progress callbacks and registers it.
 * Update steps each list, and once a list reports isComplete it runs that list's completion,
 * removes the list and disposes it. RemoveTask drops a list from the queue early.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using System;

namespace LuaFramework {
public class NewLoadManager : MonoBehaviour
{
    public List<LoadTaskList> taskLists;
    public NewLoadManager()
	{
        
	}
    // Use this for initialization
    void Start()
    {
        // Any Load call made before Start runs would find taskLists null.
        taskLists = new List<LoadTaskList>();
    }
    public LoadTaskList Load(string resName, LuaFunction loadComplete, LuaFunction loadProgress)
    {
        LoadTaskList taskList = new LoadTaskList(loadComplete,loadProgress,this);
        LoadTask task = new LoadTask(resName);
        taskList.AddTask(task);
        

        taskLists.Add(taskList);
        return taskList;
    }
    public LoadTaskList Load(string[] resNames, LuaFunction loadComplete, LuaFunction loadProgress)
    {
        LoadTaskList taskList = new LoadTaskList(loadComplete,loadProgress,this);
        List<string> existList = new List<string>();
        for (int i = 0; i < resNames.Length; i++){
            // Duplicate names are skipped, so ["a","b","a"] yields two tasks.
            if(existList.Contains(resNames[i])) continue;
            existList.Add(resNames[i]);
            LoadTask task = new LoadTask(resNames[i]);
            taskList.AddTask(task);
        }
        existList = null;
        
        taskLists.Add(taskList);
        return taskList;
    }
    public void RemoveTask(LoadTaskList taskList)
    {
        if (taskLists.Contains(taskList))
        {
            taskLists.Remove(taskList);
        }
    }
    // Update is called once per frame
    void Update()
    {
        
        if (taskLists.Count == 0)
        {
            return;
        }
        LoadTaskList taskList;
        for (int i = 0; i < taskLists.Count; i++)
        {
            taskList = taskLists[i];
            if (taskList != null)
            {
                taskList.Update();
                if (taskList.isComplete)
                {
                    taskList.DoComplete();
                    taskLists.Remove(taskList);
                    taskList.Dispose();
                    // Stepping i back keeps the loop from skipping the list that shifts into the
                    // removed slot.
                    i--;
                }
            }
        }
    }
}
}
