// Stand-in for the AppAdvisory leaderboard (AppAdvisory.social.LeaderboardManager): keeps the best score reported; the UI is not drawn.
namespace AppAdvisory.social
{
	public static class LeaderboardManager
	{
		/// <summary>Not the vendor's API: the best score reported so far, for the host and tests.</summary>
		public static int bestScore;

		public static void ReportScore(int score)
		{
			if (score > bestScore) bestScore = score;
		}

		public static void ShowLeaderboardUI()
		{
			UnityEngine.Debug.Log("Leaderboard: best score " + bestScore);
		}
	}
}
