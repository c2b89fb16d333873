/*
 * Wraps one asset bundle download. The constructor builds the URL from the base address and the
 * resolved asset path, then sends the request at once. IsSuccess takes the bundle out of a request
 * that finished without an error. Recovery counts down uses, and Dispose then releases the request
 * and the bundle and removes the manager's entry.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class LoadUnit {
    UnityWebRequest request;
    AssetBundle m_AssetBundle;
    public string unitName;
    public bool isDone;
    public int useCount;
    public LoadUnit(string unitName) {
        this.unitName = unitName;
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(LoadManager.m_BaseDownloadingURL);
        stringBuilder.Append(LuaFramework.GameManager.Instance.ResManager.GetRealAssetPath(unitName));
        request = UnityWebRequest.GetAssetBundle(stringBuilder.ToString());
        request.Send();
    }
    public bool IsDone() {
        return request.isDone;
    }
    public bool IsSuccess() {
        bool isSuccess = request.isDone&& string.IsNullOrEmpty(request.error);
        if(isSuccess) {
            InitAssetBundle();
        }
        return isSuccess;
    }
    void InitAssetBundle() {
        if(m_AssetBundle == null) {
            // This runs only once per unit; later calls keep the cached bundle.
            m_AssetBundle =  DownloadHandlerAssetBundle.GetContent(request);
            LuaFramework.Util.Log("m_AssetBundle.name:" + m_AssetBundle.name + "_" + Time.time);
        }
    }
    public AssetBundle GetAssetBundle() {
        return m_AssetBundle;
    }
    public GameObject getPrefab(string name) {
        // Returns null until IsSuccess has returned true at least once.
        if (m_AssetBundle!=null) {
            return m_AssetBundle.LoadAsset<GameObject>(name);
        }
        return null;
    }
    public void Dispose() {
        request.Dispose();
        if (m_AssetBundle != null) {
            // Passing true also unloads objects already loaded from the bundle.
            m_AssetBundle.Unload(true);
            m_AssetBundle = null;
            LuaFramework.Util.Log("Dispose:"+unitName);
        }
        LoadManager.RemoveUnit(unitName);
    }
    public void Recovery() {
        useCount--;
        // A count of 1 drops to 0 here and triggers Dispose.
        if(useCount<=0) {
            Dispose();
        }
    }
}
