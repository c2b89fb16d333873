/*
 * Runs a batch of LoadTask downloads with at most three in flight and passes averaged progress to
 * a Lua callback each frame. AddTask queues tasks. Each Update starts waiting tasks in queue
 * order, reports progress, updates running tasks, and sets isComplete when both queues are empty
 * or sixty seconds have passed since construction. Finished tasks remove themselves through
 * Finish. DoComplete and Dispose are left to the caller, and Dispose also unregisters the list
 * from its NewLoadManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;
using System.Linq;

namespace LuaFramework
{
    public class LoadTaskList
    {
        float startTime;
        bool enable = true;
        public bool isComplete = false;
        public LuaFunction luaComplete;
        public LuaFunction luaProgress;
        float totalProgress = 0;
        float totalLoadProgress = 0;
        public float progress = 0;
        List<LoadTask> runTasks;

        List<LoadTask> waitTasks;


        List<LoadTask> allTasks;
        NewLoadManager manager;

        public LoadTaskList(LuaInterface.LuaFunction luaComplete, LuaInterface.LuaFunction luaProgress, NewLoadManager manager)
        {
            this.luaComplete = luaComplete;
            this.luaProgress = luaProgress;
            this.manager = manager;
            waitTasks = new List<LoadTask>();
            runTasks = new List<LoadTask>();
            allTasks = new List<LoadTask>();
            startTime = Time.time;
        }

        public void AddTask(LoadTask task)
        {

            task.taskList = this;

            waitTasks.Add(task);
            allTasks.Add(task);
            // Counts tasks as a float so updateProgress can divide by it directly.
            totalProgress++;
        }

        public void Check()
        {
            // Takes tasks from the front of the wait queue, so they start in the order they were
            // added, until three are running.
            while (waitTasks.Count > 0 && runTasks.Count < 3)
            {
                LoadTask task = waitTasks[0];
                waitTasks.Remove(task);
                runTasks.Add(task);
                task.Start();
            }
        }

        public void Update()
        {
            if (isComplete)
            {
                return;
            }
            // The timeout is measured from construction, not from the first Update, and it ends
            // the batch even while tasks are still running.
            if (Time.time - startTime > 60)
            {
                isComplete = true;
                return;
            }
            Check();




            updateProgress();
            if (luaProgress != null)
            {
                luaProgress.Call(progress);
            }
            for (int i = 0; i < runTasks.Count; i++)
            {
                runTasks[i].Update();
            }
            if (runTasks.Count == 0 && waitTasks.Count == 0)
            {
                isComplete = true;

            }
        }

        public void DoComplete()
        {
            if (luaComplete != null)
            {
                luaComplete.Call();
            }
        }

        /// <summary>
        /// Each task with a request adds its downloadProgress (0 to 1), and tasks not yet started
        /// add 0. For example, four tasks with two finished, one at half and one waiting give (1 +
        /// 1 + 0.5 + 0) / 4 = 0.625.
        /// </summary>
        public void updateProgress()
        {
            float all = 0;
            for (int i = 0; i < allTasks.Count; i++)
            {
                if (allTasks[i].request != null)
                {
                    all += allTasks[i].request.downloadProgress;
                }
            }
            progress = all / totalProgress;
        }

        public void Finish(LoadTask task)
        {
            runTasks.Remove(task);
        }

        public void Dispose()
        {
            if (allTasks != null)
            {
                for (int i = 0; i < allTasks.Count; i++)
                {
                    if (allTasks[i] != null)
                    {
                        allTasks[i].Dispose();
                        allTasks[i] = null;
                    }
                }
                
                runTasks = null;
                waitTasks = null;
                allTasks = null;
                luaComplete = null;
                luaProgress = null;
                manager.RemoveTask(this);
            }  
        }
    }
}
