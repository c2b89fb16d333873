/*
 * Loads the "effect1" prefab from an asset bundle and attaches a copy under the hero. Start
 * initializes the ResourceManager on this object, and its completion callback calls load. That
 * callback instantiates the prefab and fills in effect, which the debug button reads.
 */
using UnityEngine;
using LuaFramework;

public class TestEffect : MonoBehaviour {


	private ResourceManager resMgr;

	public GameObject hero;
	private Transform trans;
	private Transform parentTrans;

	GameObject effect;

	void Start () {
		resMgr = gameObject.GetComponent<ResourceManager>();
		trans = hero.transform;
		parentTrans = gameObject.transform;
		
		resMgr.Initialize("StreamingAssets", delegate() {
			Debug.Log("gamelog Initialize OK!!!");
			load();
		});
	}

	void load(){

		string assetName = "effect1";
		// The bundle name is the lowercased asset name plus AppConst.ExtName, so "effect1" becomes
		// "effect1" followed by that extension.
		string bundleName = assetName.ToLower() + AppConst.ExtName;
		resMgr.LoadPrefab(bundleName, assetName, delegate(Object[] objs) {
			// An empty result or a non-GameObject first entry ends the callback, leaving effect
			// null.
			if (objs.Length == 0) return;
			
			GameObject prefab = objs[0] as GameObject;
			if (prefab == null) return;
			effect= GameObject.Instantiate(prefab);
			effect.name=assetName;

			// Setting parent keeps the world pose, so the prefab's local values are saved first
			// and restored after; a local position of (0,1,0) then sits one unit along the hero's
			// own up axis.
			Vector3 vector = effect.transform.localPosition;

			Vector3 rotationV=effect.transform.localRotation.eulerAngles;

			effect.transform.parent = trans;
			effect.transform.localPosition=vector;
			effect.transform.localRotation = Quaternion.Euler(rotationV.x,rotationV.y,rotationV.z);
			
		});

	}

	// Update is called once per frame
	void Update () {
	}

	void OnGUI () {

		// Effect stays null until the load callback runs; pressing this earlier does nothing.
		if (GUI.Button (new Rect (0, 0, 80, 30), "111") && effect != null) {
			Debug.Log(effect.transform.localRotation.eulerAngles.x+"____"+effect.transform.localRotation.eulerAngles.y+"______"+effect.transform.localRotation.eulerAngles.z);
		}
	} 
}
