/*
 * Draws a "test" button whose click only assigns local text and language codes, and TransBack
 * shows a given result string on screen through Util.LogOnScreen.
 */
using UnityEngine;
using LuaFramework;

public class TestTranslate : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI(){
		// The button sits at x 1000, y 0 with a size of 300 by 100 screen pixels.
		if ( GUI.Button(new Rect(1000,0,300,100), "test" ) ) {
			
			string origin = "Robinson Crusoe is a real hero. He almost has everything needed for becoming a successful man, such as his excellent creativity, great working capacity, courage, and persistence in overcoming obstacles. However, Robinson Crusoe is not a perfect man. He also has shortcomings. He was such a coward when he encountered a storm the first time. He sweared and repented yet ate his words and sailed on after the storm. By showing Robinson’s shortcomings, Daniel Defoe made Robinson a real person. After all, no one is perfect. Robinson Crusoe can not only lead the ambitious ones to success, but also guide average people to face up to life. This is the significance of the study of Robinson Crusoe";
			// This overwrites the long passage, so origin ends up as "Hello".
			origin = "Hello";

			string from = "en";
			string to = "zh-CN";
		}
	}

	void TransBack(string result)
	{
		Util.LogOnScreen (result);
	}

}
