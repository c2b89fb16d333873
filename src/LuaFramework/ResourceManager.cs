/*
 * Loads AssetBundles synchronously from ResPath, resolves dependencies through the manifest, and
 * counts references per bundle. Initialize must load the manifest first; without it,
 * GetDependencies is empty and bundles load without their dependencies. A found asset from
 * LoadPrefab or GetPrefab adds one reference to the bundle and to each dependency, and
 * UnloadAssetBundle removes one from the same set. Bundles that reach zero are unloaded unless
 * m_forever is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace LuaFramework
{
    /// <summary>
    /// 从磁盘加载AssetBundle（先加载依赖），在之后的帧回调，按引用计数卸载
    /// </summary>
    public class ResourceManager : Manager
    {
        AssetBundleManifest m_AssetBundleManifest;
        Dictionary<string, AssetBundleInfo> m_LoadedAssetBundles = new Dictionary<string, AssetBundleInfo>();

        /// <summary>
        /// 加载总的依赖清单
        /// </summary>
        public void Initialize(string manifestName, Action initOK)
        {
            // An existing manifest is kept, and initOK still runs when the manifest file is
            // missing.
            if (m_AssetBundleManifest == null)
            {
                AssetBundle ab = AssetBundle.LoadFromFile(AssetLibLoadHelper.ResPath + manifestName);
                if (ab != null)
                {
                    m_AssetBundleManifest = ab.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                }
                else
                {
                    Debug.LogError("manifest not found: " + manifestName);
                }
            }
            if (initOK != null) initOK();
        }

        /// <summary>
        /// 异步加载包及其依赖，下一帧起回调；每次回调给包和依赖各加一个引用；找不到资源时回调空数组
        /// </summary>
        public void LoadPrefab(string abName, string assetName, Action<UObject[]> func)
        {
            StartCoroutine(OnLoadPrefab(abName, assetName, func));
        }

        IEnumerator OnLoadPrefab(string abName, string assetName, Action<UObject[]> func)
        {
            // Waits one frame, so the callback never runs inside the LoadPrefab call.
            yield return null;
            string key = GetAbName(abName);
            foreach (string dep in GetDependencies(key))
            {
                // Dependencies load before the bundle itself, and one that fails to load is
                // skipped.
                LoadAssetBundle(dep);
            }
            AssetBundleInfo info = LoadAssetBundle(key);
            UObject obj = info == null ? null : info.m_AssetBundle.LoadAsset(assetName);
            if (func != null) func(obj == null ? new UObject[0] : new UObject[] { obj });
            // Also drops the dependency references taken above. If the bundle itself failed to
            // load, only its dependencies are decremented.
            if (obj == null) Release(key, false);   //没找到资源，回调后不保留引用
        }

        /// <summary>
        /// 已加载包里的资源，包未加载时返回null；找到时和LoadPrefab一样给包和依赖各加一个引用(由面板销毁时释放)
        /// </summary>
        public GameObject GetPrefab(string abName, string assetName)
        {
            AssetBundleInfo info = GetLoadedAssetBundle(abName);
            GameObject prefab = info == null ? null : info.m_AssetBundle.LoadAsset<GameObject>(assetName);
            // A missing bundle or asset takes no references.
            if (prefab == null) return null;
            foreach (string dep in GetDependencies(info.m_abName)) LoadAssetBundle(dep);
            info.m_ReferencedCount++;
            return prefab;
        }

        public AssetBundleInfo GetLoadedAssetBundle(string abName)
        {
            AssetBundleInfo info;
            m_LoadedAssetBundles.TryGetValue(GetAbName(abName), out info);
            return info;
        }

        public string[] GetDependencies(string abName)
        {
            if (m_AssetBundleManifest == null) return new string[0];
            // GetAllDependencies lists indirect dependencies too, so those are counted as well.
            return m_AssetBundleManifest.GetAllDependencies(GetAbName(abName));
        }

        /// <summary>
        /// 磁盘上的文件名：小写、带扩展名，开启改名时为md5名
        /// </summary>
        public string GetRealAssetPath(string abName)
        {
            abName = GetAbName(abName);
            if (AppConst.IsChangeResName())
            {
                abName = GameManager.Instance.GetResNameByMd5(abName);
            }
            return abName;
        }

        /// <summary>
        /// 减一个引用（包和它的依赖），为0时卸载，常驻包不卸载
        /// </summary>
        public void UnloadAssetBundle(string abName, bool isThorough)
        {
            string key = GetAbName(abName);
            // Unknown names are ignored, so an extra unload after the bundle is gone leaves its
            // dependencies untouched.
            if (m_LoadedAssetBundles.ContainsKey(key)) Release(key, isThorough);
        }

        //清单里的包名：小写并带扩展名
        string GetAbName(string abName)
        {
            abName = abName.ToLower();
            // Example: UI/Login becomes ui/login plus the extension, and a name already ending in
            // it is not extended again.
            if (!abName.EndsWith(AppConst.ExtName)) abName += AppConst.ExtName;
            return abName;
        }

        AssetBundleInfo LoadAssetBundle(string abName)
        {
            AssetBundleInfo info;
            if (!m_LoadedAssetBundles.TryGetValue(abName, out info))
            {
                // The file name on disk may be an md5 name, but the dictionary stays keyed by the
                // manifest name.
                AssetBundle ab = AssetBundle.LoadFromFile(AssetLibLoadHelper.ResPath + GetRealAssetPath(abName));
                if (ab == null) return null;
                info = new AssetBundleInfo(ab, abName);
                m_LoadedAssetBundles.Add(abName, info);
            }
            info.m_ReferencedCount++;
            return info;
        }

        void Release(string abName, bool isThorough)
        {
            UnloadAssetBundleInternal(abName, isThorough);
            foreach (string dep in GetDependencies(abName))
            {
                UnloadAssetBundleInternal(dep, isThorough);
            }
        }

        void UnloadAssetBundleInternal(string abName, bool isThorough)
        {
            AssetBundleInfo info;
            if (!m_LoadedAssetBundles.TryGetValue(abName, out info)) return;
            // Example: a bundle taken by two panels has count 2. The first release leaves 1 and
            // keeps it; the second reaches 0 and unloads it. A forever bundle stays loaded even as
            // its count drops.
            if (--info.m_ReferencedCount > 0 || info.m_forever) return;
            info.m_AssetBundle.Unload(isThorough);
            m_LoadedAssetBundles.Remove(abName);
        }
    }
}
