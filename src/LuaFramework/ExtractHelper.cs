/*
 * Copies resource files bundled with the app into the writable data directory in a coroutine, then
 * starts the update step through GameManager.StartUpdateResource. StartExtracter keeps the list in
 * a static field and adds the component, and Start launches the coroutine. Each entry's name
 * before the first '|' may be remapped; the target is deleted and copied over when the source
 * exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using MsgPack;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace LuaFramework {
	class ExtractHelper : MonoBehaviour {
		private static string[] files;


		public static void StartExtracter(string[] files) {
			ExtractHelper.files = files;
			GameObject go = new GameObject();
			go.name = "ExtractHelper";
			go.transform.SetParent(GameManager.Instance.transform.parent);
			go.AddComponent<ExtractHelper>();
		}

		void Start() {
	
				StartCoroutine(DoExtracter(files));
	
		}

		IEnumerator DoExtracter(string[] files) {
			string dataPath = Util.DataPath;  //数据目录
			string resPath = Util.AppContentPath();  //游戏包资源目录         
			int count = 0;
			foreach (string file in files) {
				string[] fs = file.Split('|');
				string fileName = fs[0];//落地的文件名字可能为md5名字
				if (AppConst.IsChangeResName())
				{
					fileName = GameManager.Instance.GetResNameByMd5(fileName);
				}else if (AppConst.IsquaveRelIOSBeta()) {
					fileName = Main.Instance.GetBetaRes(fileName);
				}
				string infile = resPath + fileName;
				string outfile = dataPath + fileName;
				count++;

				string dir = Path.GetDirectoryName(outfile);
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}
				if (File.Exists(outfile)) {
	                File.Delete(outfile);
	            }
				if (File.Exists(infile))
				{
					File.Copy(infile, outfile, true);
				}

				// Integer percent of entries handled, e.g. 3 of 8 gives 37.
				int percent = (int)(100f * count / files.Length);

				StartLoading.Instance.SetLoadTips(StartLoading.Release_Tips + percent+ "%", count, files.Length);
				int interval = 5;
				if (AppConst.IsquaveRelIOSBeta())
				{
					interval = 15;
					StartLoading.Instance.SetLoadTips(StartLoading.Release_Tips, count, files.Length);
				}
				// Yields to a frame every 5 files, or every 15 in the iOS beta case, so the
				// progress tips can redraw.
				if (count % interval == 0)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			yield return new WaitForSeconds(0.1f);
			GameManager.Instance.StartUpdateResource();
		}

	}


}

public class TexInfo
{
	public string name;
	public int width;
	public int height;
	public long bytes;
}
