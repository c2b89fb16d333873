/*
 * Singleton registry that adds manager components to one GameManager object and looks them up by
 * string key. StartUp sets isStarted and adds the managers in a fixed order, with GameManager
 * added and initialised last. SendMessageCommand logs every message and shows UpdateMessage text
 * on the loading screen.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LuaFramework
{
    /// <summary>
    /// 管理器的入口：创建各个管理器并启动游戏
    /// </summary>
    public class AppFacade
    {
        private static AppFacade _instance;
        public static bool isStarted = false;
        private GameObject m_GameManager;
        private Dictionary<string, object> m_Managers = new Dictionary<string, object>();

        public static AppFacade Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppFacade();
                }
                return _instance;
            }
        }

        GameObject AppGameManager
        {
            get
            {
                // Reuses a scene object named GameManager if one exists, and creates one
                // otherwise; the result is cached.
                if (m_GameManager == null)
                {
                    m_GameManager = GameObject.Find("GameManager");
                    if (m_GameManager == null)
                    {
                        m_GameManager = new GameObject("GameManager");
                    }
                }
                return m_GameManager;
            }
        }

        /// <summary>
        /// 启动框架
        /// </summary>
        public void StartUp()
        {
            isStarted = true;
            AddManager<LuaManager>("LuaManager");
            AddManager<PanelManager>("PanelManager");
            AddManager<EffectManager>("EffectManager");
            AddManager<NetworkManager>("NetworkManager");
            AddManager<ResourceManager>("ResourceManager");
            AddManager<ThreadManager>("ThreadManager");
            AddManager<NewLoadManager>("NewLoadManager");
            AddManager<LoadManager>("LoadManager");
            // Added last, so by the time Init runs every other manager above is registered under
            // its key.
            AddManager<GameManager>("GameManager").Init();
        }

        public T AddManager<T>(string typeName) where T : Component
        {
            // Reuses a component already on the object, so a repeated call for the same type adds
            // no duplicate.
            T manager = AppGameManager.GetComponent<T>();
            if (manager == null)
            {
                manager = AppGameManager.AddComponent<T>();
            }
            AddManager(typeName, manager);
            return manager;
        }

        public void AddManager(string typeName, object obj)
        {
            // The indexer overwrites an existing key instead of throwing.
            m_Managers[typeName] = obj;
        }

        public T GetManager<T>(string typeName) where T : class
        {
            object manager;
            // A missing key and a stored object of another type both give null.
            m_Managers.TryGetValue(typeName, out manager);
            return manager as T;
        }

        public IEnumerable<KeyValuePair<string, object>> Managers
        {
            get { return m_Managers; }
        }

        /// <summary>
        /// 发送消息，UpdateMessage显示在加载界面上
        /// </summary>
        public void SendMessageCommand(string message, object body = null)
        {
            Util.Log(message + ":" + body);
            // Other message names are only logged, and a non-string body shows as null.
            if (message == "UpdateMessage" && StartLoading.Instance != null)
            {
                StartLoading.Instance.SetLoadTips(body as string);
            }
        }
    }
}
