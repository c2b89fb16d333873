/*
 * Holds a loaded AssetBundle with its name, reference count and unload timer. The constructor
 * starts the count at zero and marks the bundle as permanent when its name matches an entry in
 * ForeverAssets.
 */
using UnityEngine;

public class AssetBundleInfo
{
    public static  string[] ForeverAssets = new string[] { "common.unity3d" , "shared_asset.unity3d" , "alert.unity3d" };
    public AssetBundle m_AssetBundle;
    public int m_ReferencedCount;
    public bool m_forever; //永久存在内存
    public float unLoadTime;
    public string m_abName;

    //用于测试的变量
    public float surivalTime; //生存时间
    public float useTime; //使用时间

    public AssetBundleInfo(AssetBundle assetBundle,string abName)
    {
        this.m_AssetBundle = assetBundle;
        this.m_ReferencedCount = 0;
        this.m_abName = abName;

        this.unLoadTime = 0;
        this.m_forever = false;


        // The comparison uses assetBundle.name, not the abName argument, and the match is exact
        // and case-sensitive.
        foreach (var item in ForeverAssets)
        {
            if (item.Equals(assetBundle.name))
            {
                this.m_forever = true;
                break;
            }
            
        }
    }
}
