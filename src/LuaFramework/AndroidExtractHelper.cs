/*
 * Copies a list of packaged files into the data directory one at a time, reading each through WWW
 * from the app content path, then starts GameManager.StartUpdateResource. StartExtracter stores
 * the list in a static field before adding the component whose Start launches the coroutine.
 * Progress goes to StartLoading after every file.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace LuaFramework {
	/// <summary>
	/// Android下释放资源：包内文件在jar里，只能用WWW读取
	/// </summary>
	class AndroidExtractHelper : MonoBehaviour {
		private static string[] files;

		public static void StartExtracter(string[] files) {
			AndroidExtractHelper.files = files;
			GameObject go = new GameObject();
			go.name = "AndroidExtractHelper";
			go.transform.SetParent(GameManager.Instance.transform.parent);
			go.AddComponent<AndroidExtractHelper>();
		}

		void Start() {
			StartCoroutine(DoExtracter(files));
		}

		IEnumerator DoExtracter(string[] files) {
			string dataPath = Util.DataPath;  //数据目录
			string resPath = Util.AppContentPath();  //游戏包资源目录
			int count = 0;
			foreach (string file in files) {
				// Entries look like name|extra, and only the part before the first bar is used.
				string fileName = file.Split('|')[0];//落地的文件名字可能为md5名字
				if (AppConst.IsChangeResName()) {
					fileName = GameManager.Instance.GetResNameByMd5(fileName);
				} else if (AppConst.IsquaveRelIOSBeta()) {
					fileName = Main.Instance.GetBetaRes(fileName);
				}
				string outfile = dataPath + fileName;
				count++;

				Directory.CreateDirectory(Path.GetDirectoryName(outfile));
				if (File.Exists(outfile)) {
					File.Delete(outfile);
				}
				WWW www = new WWW(resPath + fileName);
				yield return www;
				//磁盘满时停止释放
				if (string.IsNullOrEmpty(www.error) && !GameManager.Instance.SaveFile(outfile, www.bytes)) {
					// Ends the coroutine, so StartUpdateResource is not reached. When WWW reports
					// an error, the save is skipped and the loop moves on to the next file.
					yield break;
				}

				// Example: the 3rd of 12 files gives 25.
				int percent = (int)(100f * count / files.Length);
				StartLoading.Instance.SetLoadTips(StartLoading.Release_Tips + percent + "%", count, files.Length);
				if (AppConst.IsquaveRelIOSBeta()) {
					StartLoading.Instance.SetLoadTips(StartLoading.Release_Tips, count, files.Length);
				}
			}
			yield return new WaitForSeconds(0.1f);
			GameManager.Instance.StartUpdateResource();
		}
	}
}
