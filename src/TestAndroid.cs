/*
 * Draws two IMGUI buttons that call Java methods on the running Android activity through Unity's
 * JNI bridge: one passes a fixed title and message to ShowDialog, the other calls SetVibrator with
 * no arguments.
 */
using UnityEngine;

public class TestAndroid : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{
		
		if (GUI.Button (new Rect (0, 0, 100, 30), "showDialog"))
		{
			MyShowDialog();
		}
		if (GUI.Button (new Rect (0, 30, 100, 30), "振动"))
		{
			MySetVibrator();
		}
	}

	//显示Dialog
	public void MyShowDialog(){

		// UnityPlayer's static currentActivity field yields the running activity, so ShowDialog
		// must be declared on that activity's Java class.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call<string>("ShowDialog","Jar4Android","Wow,Amazing!It's worked!");
	}

	//设置震动
	public void MySetVibrator(){
		
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		// Call<string> expects a string back from SetVibrator, the same as the ShowDialog call.
		jo.Call<string>("SetVibrator");
	}
	
	
}
