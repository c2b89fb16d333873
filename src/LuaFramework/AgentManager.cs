/*
 * Holds static hooks with empty bodies: Init, Show and Pause do nothing, and
 * isRewardedVideoAvailable always reports false. Main.OnApplicationPause calls Pause.
 */
using UnityEngine;

namespace LuaFramework
{
    public class AgentManager
    {
        private static bool isInited = false;

        public AgentManager()
        {
        }

        public static void Init()
        {
        }

        public static void Show()
        {
        }

        public static bool isRewardedVideoAvailable()
        {
            return false;
        }

        public static void Pause(bool pauseStatus)
        {
        }
    }
}
