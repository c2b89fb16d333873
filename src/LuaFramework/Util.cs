/*
 * Gathers static helpers used across the framework: data and package paths, logging, file size and
 * MD5 text hashing, and language code choice. It also covers MessagePack decoding, child lookup,
 * layer, shader and child cleanup on GameObjects, the design-to-screen aspect ratio, and calls
 * into Lua through the LuaManager fetched from AppFacade.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using MsgPack;

namespace LuaFramework
{
    public class Util
    {
        public static float CanvasWidth = AppConst.GAME_WIDTH;
        public static float CanvasHeight = AppConst.GAME_HEIGHT;

        /// <summary>
        /// 可写的数据目录
        /// </summary>
        public static string DataPath
        {
            // Ends with a slash so callers can append file names directly, as ZipHelper does with
            // entry names.
            get { return Application.persistentDataPath + "/" + AppConst.AppName.ToLower() + "/"; }
        }

        /// <summary>
        /// 游戏包资源目录
        /// </summary>
        public static string AppContentPath()
        {
            return Application.streamingAssetsPath + "/";
        }

        public static string GetRelativePath()
        {
            // Gives the data directory as a file URL.
            return "file://" + DataPath;
        }

        public static void Log(object str)
        {
            Debug.Log(str);
        }

        public static void LogOnScreen(object str)
        {
            ErrorLog.Log(str == null ? "null" : str.ToString());
        }

        public static long sizefile(string path)
        {
            // A missing file gives 0, the same as an empty one.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static string md5(string source)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(source));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the result is always 32
                // characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static string GetLocalLang()
        {
            switch (Application.systemLanguage)
            {
                // Any language not listed here maps to en.
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    return "zh-CN";
                case SystemLanguage.ChineseTraditional:
                    return "zh-TW";
                case SystemLanguage.Vietnamese:
                    return "vi";
                default:
                    return "en";
            }
        }

        public static MessagePackObject GetFromMsgpackBytes(byte[] bytes)
        {
            // Decodes only the first MessagePack object in bytes.
            return Unpacking.UnpackObject(bytes).Value;
        }

        public static void SelfTrackEvent(string eventName)
        {
            // Only logs the event name; nothing is sent anywhere.
            Log("SelfTrackEvent:" + eventName);
        }

        public static GameObject Child(GameObject go, string subnode)
        {
            return Child(go.transform, subnode);
        }

        public static GameObject Child(Transform go, string subnode)
        {
            // Gives null when nothing is found; Transform.Find also accepts slash-separated paths.
            Transform tran = go.Find(subnode);
            if (tran == null) return null;
            return tran.gameObject;
        }

        /// <summary>
        /// 执行Lua方法
        /// </summary>
        public static object[] CallMethod(string module, string func, params object[] args)
        {
            // Gives null when no LuaManager is registered. Otherwise it calls the Lua function
            // named module.func, for example AndroidManager.ReceiveMsg.
            LuaManager luaMgr = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
            if (luaMgr == null) return null;
            return luaMgr.CallFunction(module + "." + func, args);
        }

        public static void SetChildLayer(GameObject go, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            // Passing true includes inactive descendants, and go itself is in the list too.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }

        public static void ClearChild(Transform go, string except)
        {
            if (go == null) return;
            for (int i = go.childCount - 1; i >= 0; i--)
            {
                Transform child = go.GetChild(i);
                // Every child whose name equals except survives, even several of them. Destroy
                // takes effect at the end of the frame.
                if (child.name != except)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// 重新指定shader，包内材质在编辑器下显示正常
        /// </summary>
        public static void RefreshShader(GameObject go)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material m in r.sharedMaterials)
                {
                    // Swaps each shared material's shader for the one found under the same name,
                    // and keeps it when none is found. Changing shared materials affects every
                    // renderer that uses them.
                    if (m != null && m.shader != null)
                    {
                        Shader shader = Shader.Find(m.shader.name);
                        if (shader != null) m.shader = shader;
                    }
                }
            }
        }

        /// <summary>
        /// 设计宽高比 / 屏幕宽高比，大于1表示屏幕比设计更窄
        /// </summary>
        public static float GetResolutionRatio()
        {
            // For example, a 16:9 design (1.778) on a 2340x1080 screen (2.167) gives about 0.82.
            float design = (float)AppConst.GAME_WIDTH / AppConst.GAME_HEIGHT;
            float screen = (float)Screen.width / Screen.height;
            return design / screen;
        }
    }
}
