/*
 * Static entry points for logging in, reporting achievement progress and scores, and showing
 * achievements and leaderboards. Every body is empty except the two result handlers, which only
 * log the success flag they receive through Util.Log.
 */
using LuaFramework;
using UnityEngine;
using static MyJson;
 public class GameCenterManager {
	public GameCenterManager () {}

		
	public static void Login() {

	}
		
	public static void ReportProgress(string achievementId, double progress){
	}
	
	private static void HandleProgressReported (bool success) {
		Util.Log("*** HandleProgressReported: success = " + success);
	}

	public static void ShowAchievements()
	{
	
	}

	public static void ReportScore(string leaderboardId, long score) {
	}
		
		public static void HandleScoreReported (bool success) {
			Util.Log("*** HandleScoreReported: success = " + success);
		}
		
		public static void ShowLeaderboard() {
		
		}

        private static void getUserInfo(string userName)
        {
          
        }
       
}
