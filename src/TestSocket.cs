/*
 * Runs a repeated login test against game servers. A button click resets the run and calls
 * HttpLogin, which posts the next auth token; HttpBack stores the returned login token and calls
 * ConnectSocket. The socket's connect callback sends a 10201 login message, and SocketBack marks
 * the round over on a 10202 reply. Update then calls Next, which waits one second and starts the
 * next token until the list runs out. HttpBack, SocketBack and AddMessage are static and reach
 * this component through Instance, so Start must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LuaInterface;
using LuaFramework;

public class TestSocket : MonoBehaviour {
	public Button button;
	public Dropdown dropDown;

	NetworkManager network;
	/// <summary>
	/// Each entry is "address|port|name"; ConnectSocket picks one by the index taken from the
	/// dropdown.
	/// </summary>
	public List<string> socketList;
	/// <summary>
	/// Each entry is "zone|auth token"; HttpLogin walks through them in order, one per round.
	/// </summary>
	public List<string> tokens;
	public string deviceId;
	/// <summary>
	/// Starts at -1 because HttpLogin increments before indexing, so the first request uses entry
	/// 0.
	/// </summary>
	public int serverIdx = -1;
	/// <summary>
	/// Never read here; ConnectSocket, HttpLogin and the static callbacks declare their own local or parameter
	/// named data.
	/// </summary>
	public static string data;
	/// <summary>
	/// Set by SocketBack on a 10202 reply and polled each frame by Update.
	/// </summary>
	public bool roundOver = false;
	/// <summary>
	/// Blocks ButtonClick from restarting while a run is in progress; HttpLogin clears it once
	/// every token has been used.
	/// </summary>
	public bool startTest = false;
	public string loginToken;

	public int socketIdx;

	public string serverName;
	public string socketName;

	public List<string> mLines;

	/// <summary>
	/// Assigned in Start; HttpBack and SocketBack return early while it is null, but AddMessage
	/// does not check it.
	/// </summary>
	public static TestSocket Instance;

	// Use this for initialization
	void Start () {
		Instance = this;
		mLines = new List<string> ();

		deviceId = SystemInfo.deviceUniqueIdentifier;
		network = GetComponent<NetworkManager> ();
		socketList = new List<string> ();
		AppConst.HttpAddress = "http://203.0.113.1";

		socketList.Add ("203.0.113.11|10001|新加坡");
		socketList.Add ("203.0.113.12|10002|日本");
		socketList.Add ("203.0.113.13|10003|巴西");
		socketList.Add ("203.0.113.14|10004|加拿大");
		socketList.Add ("203.0.113.15|10005|英国");
		socketList.Add ("203.0.113.16|10006|法国");
		socketList.Add ("203.0.113.17|10007|印度");
		socketList.Add ("203.0.113.18|10008|韩国");
		socketList.Add ("203.0.113.19|10009|德国");
		socketList.Add ("203.0.113.20|10010|澳大利亚");
		socketList.Add ("203.0.113.21|10011|US_JLFNY");
		socketList.Add ("203.0.113.22|10012|爱尔兰");

		tokens = new List<string> ();


		InitToken ();
		button.onClick.AddListener (ButtonClick);

	}

	public void ButtonClick(){
		if (startTest) {
			return;
		}
		serverIdx = -1;

		startTest = true;

		Debug.Log (dropDown.value);
		socketIdx = dropDown.value;

		mLines.Clear ();
		HttpLogin ();
	}

	public void ConnectSocket(){
		// Fields must be address, port and name; int.Parse throws if the port field is not a
		// number.
		string data = socketList [socketIdx];
		Debug.Log ("ConnectSocket:"+data);
		string[] ds = data.Split ('|');

		socketName = ds [2];

		AppConst.SocketAddress = ds [0];
		AppConst.SocketPort = int.Parse( ds[1] );
		
		// The callback is registered before the connect request is sent.
		network.SetConnectCall(ConnectCall);
		network.SendConnect ();

	}

	/// <summary>
	/// Needs loginToken, which HttpBack sets before this is reached through ConnectSocket and
	/// ConnectCall.
	/// </summary>
	public void StartLoginGame(){
		MyJson.JsonNode_Object m = new MyJson.JsonNode_Object ();
		m.asDict();
		m.Add ("c", new MyJson.JsonNode_ValueString ("10201"));
		m.Add ("login_token", new MyJson.JsonNode_ValueString ( loginToken ));
		m.Add ("e", new MyJson.JsonNode_ValueString (deviceId));
		m.Add ("d", new MyJson.JsonNode_ValueNumber (1));
		m.Add ("a", new MyJson.JsonNode_ValueString ("en"));
		string json = m.ToString ();
		Debug.Log ("StartLoginGame:" + json);
		
		network.SendMsgPack ( json );
	}
		

	public void ConnectCall(){
		AddMessage ("服务器连接成功");
		StartLoginGame ();
	}

	public static string messageStr = string.Empty;

	/// <summary>
	/// Handles game-server replies; a 10202 reply ends the round, and it counts as passed only when
	/// e serializes to the text "null".
	/// </summary>
	public static void SocketBack(string data){
		if (Instance == null) {
			return;
		}
		Debug.Log (data);
		MyJson.IJsonNode node = MyJson.Parse (data);

		int c = node.Get ("m").AsInt ();
		MyJson.IJsonNode mnode = node.Get ("e");

		// Any e value other than one that serializes to "null" still ends the round, but without
		// the success message.
		string es = mnode.ToString ();

		if (c == 10202 && es == "null") {
			AddMessage ("登录游戏服务器成功");
		}
		if (c == 10202) {
			Instance.roundOver = true;
		}
	}

	public static void HttpBack(string data){
		if (Instance == null) {
			return;
		}
		MyJson.IJsonNode node = MyJson.Parse (data);

		MyJson.IJsonNode dnode = node.Get ("d");

		// The reply must contain d.login_token; it is stored on Instance before ConnectSocket
		// leads to StartLoginGame reading it.
		Instance.loginToken = dnode.Get ("login_token").AsString ();

		Debug.Log (Instance.loginToken);

		AddMessage ("登录网关服务器成功");

		Instance.ConnectSocket ();
	}


	void OnGUI(){
		GUI.color = Color.yellow;
		GUIStyle style = new GUIStyle();
		style.fontSize = 30;
		style.normal.textColor = new Color(1,1,0);
		int count = mLines.Count;
		for ( int i = 0; i < count; i++ ){
			GUILayout.Label (mLines[i],style);
		}
	}

	public void Next(){
		roundOver = false;

		AddMessage ("-------------------------------------");

		StartCoroutine( LoginAfterDelay() );
	}

	IEnumerator LoginAfterDelay(){
		yield return new WaitForSeconds (1);
		HttpLogin ();
	}


	public static void AddMessage(string message){

		// Lines are prefixed with the current socket and zone names, so the prefix reflects
		// whatever round set them last.
		message = Instance.socketName + " " + Instance.serverName + "   " + message;

		Instance.mLines.Add (message);
		// Keeps at most 30 lines: adding the 31st drops the oldest.
		if (Instance.mLines.Count > 30) {
			Instance.mLines.RemoveAt (0);
		}
	}

	public void HttpLogin(){

		// With 36 tokens, calls with serverIdx 0 to 35 send requests; the call that reaches 36
		// reports completion and stops the run.
		serverIdx ++;
		if ( serverIdx >= tokens.Count ) {
			AddMessage ("测试完毕");
			startTest = false;
			return;
		}
		string data = tokens [serverIdx];
		string[] ds = data.Split ('|');
		Debug.Log ("serverData:"+data);

		// For the entry "1|…" this gives the zone label "1区".
		serverName = ds [0]+"区";
		MyJson.JsonNode_Object node = new MyJson.JsonNode_Object ();
		node.asDict ();
		node.Add ("auth_token", new MyJson.JsonNode_ValueString (ds[1]));
		node.Add ("device_id", new MyJson.JsonNode_ValueString (deviceId));
		string json = node.ToString ();
		string url = "/api/v1/server/auth/";
		network.ReqHttp (url, 9992, json,false);
	}

	void InitToken(){
		tokens.Add ("1|AUTH_TOKEN_1");
		tokens.Add ("2|AUTH_TOKEN_2");
		tokens.Add ("3|AUTH_TOKEN_3");
		tokens.Add ("4|AUTH_TOKEN_4");
		tokens.Add ("5|AUTH_TOKEN_5");
		tokens.Add ("6|AUTH_TOKEN_6");
		tokens.Add ("7|AUTH_TOKEN_7");
		tokens.Add ("8|AUTH_TOKEN_8");
		tokens.Add ("9|AUTH_TOKEN_9");
		tokens.Add ("10|AUTH_TOKEN_10");
		tokens.Add ("11|AUTH_TOKEN_11");
		tokens.Add ("12|AUTH_TOKEN_12");
		tokens.Add ("13|AUTH_TOKEN_13");
		tokens.Add ("14|AUTH_TOKEN_14");
		tokens.Add ("15|AUTH_TOKEN_15");
		tokens.Add ("16|AUTH_TOKEN_16");
		tokens.Add ("17|AUTH_TOKEN_17");
		tokens.Add ("18|AUTH_TOKEN_18");
		tokens.Add ("19|AUTH_TOKEN_19");
		tokens.Add ("20|AUTH_TOKEN_20");
		tokens.Add ("21|AUTH_TOKEN_21");
		tokens.Add ("22|AUTH_TOKEN_22");
		tokens.Add ("23|AUTH_TOKEN_23");
		tokens.Add ("24|AUTH_TOKEN_24");
		tokens.Add ("25|AUTH_TOKEN_25");
		tokens.Add ("26|AUTH_TOKEN_26");
		tokens.Add ("27|AUTH_TOKEN_27");
		tokens.Add ("28|AUTH_TOKEN_28");
		tokens.Add ("29|AUTH_TOKEN_29");
		tokens.Add ("30|AUTH_TOKEN_30");
		tokens.Add ("31|AUTH_TOKEN_31");
		tokens.Add ("32|AUTH_TOKEN_32");
		tokens.Add ("33|AUTH_TOKEN_33");
		tokens.Add ("34|AUTH_TOKEN_34");
		tokens.Add ("35|AUTH_TOKEN_35");
		tokens.Add ("36|AUTH_TOKEN_36");
	}


	void Update(){
		// Next clears roundOver before starting the delay, so each round starts only one
		// coroutine.
		if (roundOver) {
			Next ();
		}

		if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home)) {
		
			Application.Quit ();
		}
	}


}
