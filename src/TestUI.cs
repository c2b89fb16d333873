/*
 * Initializes the ResourceManager from StreamingAssets at start. The "attack" button loads a
 * prefab from an effect bundle and places a copy as a child of this object. CreateHpBar adds an
 * Image object under a transform that is found by tag and cached.
 */
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TestUI : Manager {


	ResourceManager resMgr;
	BattleManager battleMgr;

	void Start () {

		resMgr = gameObject.GetComponent<ResourceManager>();
		battleMgr = gameObject.GetComponent<BattleManager> ();

		resMgr.Initialize("StreamingAssets", delegate() {
			Debug.Log("gamelog Initialize OK!!!");

			
		});
	}

	void load(){
		string assetName = "UVAniHHRDAdd";
		string abName = "effect/commonresources" + AppConst.ExtName;

		// The callback returns early when no objects arrive or the first one is not a GameObject.
		resMgr.LoadPrefab (abName, assetName, delegate(UnityEngine.Object[] objs) {

			AssetBundleInfo bundle = resMgr.GetLoadedAssetBundle (abName);
			Shader shad = bundle.m_AssetBundle.LoadAsset<Shader> ("Assets/AssetLibary/Effect/CommonResources/UVAniHHRDAdd.shader");

			if (objs.Length == 0) {
				return;
			}
			GameObject e = objs [0] as GameObject;
			if (e == null) {
				return; 
			}

			GameObject stab = UnityEngine.GameObject.Instantiate(e);
			stab.name = assetName;
			stab.transform.localPosition = new Vector3 (0, 0, 1.0f);
			// Parenting keeps the local position (0,0,1).
			stab.transform.SetParent(this.transform, false);
		});

	}

	void OnGUI(){
		if ( GUI.Button(new Rect(0,0,80,30), "attack" ) ) {

			load ();

		}
	}


	public void CreateHpBar(){
		GameObject barBack = new GameObject ();
		barBack.AddComponent<Image> ();
		// Scale and local position are set after parenting, so they apply relative to the new
		// parent.
		barBack.transform.SetParent(ForwardParent);
		barBack.transform.localScale = Vector3.one;
		barBack.transform.localPosition = new Vector3(0,0, 3);	
	}


	private Transform forward_parent;
	/// <summary>
	/// Looks up the tagged object only until it is found; while none exists, each access searches
	/// again and returns null.
	/// </summary>
	private Transform ForwardParent
	{
		get
		{
			if (forward_parent == null)
			{
				GameObject go = GameObject.FindWithTag("ForwardCamera");
				if (go != null)
				{
					forward_parent = go.transform;
				}
			}
			return forward_parent;
		}
	}
}
