/*
 * Creates and owns the Lua state. InitStart adds the Lua root to the search path, exposes exported
 * types and every manager registered so far as globals, sets AppConst.LuaOK and calls done.
 * Managers registered after InitStart are not exposed. Close disposes the state and clears LuaOK,
 * after which CallFunction returns null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaFramework
{
    public class LuaManager : Manager
    {
        private LuaState lua;

        /// <summary>
        /// Lua目录：Bundle模式下在数据目录(随资源一起解压、更新)，否则在工程的Lua目录
        /// </summary>
        public static string LuaRoot
        {
            get { return AppConst.LuaBundleMode ? Util.DataPath + "lua/" : Application.dataPath + "/Lua/"; }
        }

        public void InitStart(Action done)
        {
            lua = new LuaState();
            lua.AddSearchPath(LuaRoot);
            lua.Start();
            //项目的类和Lua要用到的引擎类型，按类名注册
            foreach (Type t in typeof(LuaManager).Assembly.GetExportedTypes())
            {
                // Nested and open generic types are skipped, and a type sharing a simple name with
                // an earlier one replaces it.
                if (!t.IsNested && !t.ContainsGenericParameters) lua[t.Name] = t;
            }
            lua["Application"] = typeof(Application);
            lua["EventTriggerType"] = typeof(UnityEngine.EventSystems.EventTriggerType);
            foreach (KeyValuePair<string, object> item in facade.Managers)
            {
                lua[item.Key] = item.Value;
            }
            AppConst.LuaOK = true;
            if (done != null) done();
        }

        public void DoFile(string filename)
        {
            lua.DoFile(filename);
        }

        public object[] CallFunction(string funcName, params object[] args)
        {
            if (lua == null) return null;
            return lua.Call(funcName, args);
        }

        public void Close()
        {
            if (lua != null)
            {
                lua.Dispose();
                lua = null;
            }
            AppConst.LuaOK = false;
        }
    }
}
