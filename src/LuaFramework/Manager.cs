/*
 * Base class giving managers the AppFacade and lazily cached lookups of the resource, network and
 * Lua managers.
 */
using UnityEngine;

namespace LuaFramework
{
    public class Manager : MonoBehaviour
    {
        private ResourceManager m_ResMgr;
        private NetworkManager m_NetMgr;
        private LuaManager m_LuaMgr;

        /// <summary>
        /// Every access goes through the AppFacade singleton, which is created on first use.
        /// </summary>
        public AppFacade facade
        {
            get { return AppFacade.Instance; }
        }

        public ResourceManager ResManager
        {
            get
            {
                // A null result is not kept, so the lookup is retried on each access until the
                // manager is registered.
                if (m_ResMgr == null) m_ResMgr = facade.GetManager<ResourceManager>("ResourceManager");
                return m_ResMgr;
            }
        }

        public NetworkManager NetManager
        {
            get
            {
                if (m_NetMgr == null) m_NetMgr = facade.GetManager<NetworkManager>("NetworkManager");
                return m_NetMgr;
            }
        }

        public LuaManager LuaManager
        {
            get
            {
                if (m_LuaMgr == null) m_LuaMgr = facade.GetManager<LuaManager>("LuaManager");
                return m_LuaMgr;
            }
        }
    }
}
