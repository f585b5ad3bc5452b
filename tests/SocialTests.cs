/*
 * Checks Facebook login and the friends' board against the scores server Program runs, which holds
 * the best score for each id: posting the own best, ranking friends by their server scores,
 * inviting, logging out, and a login without the friends permission.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppAdvisory.social;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>Facebook login, the friends' scores board, invites and the scores server.</summary>
public class SocialTests : GameTest
{
	/// <summary>The scores server Program started (host side): the best it holds for each id.</summary>
	static ScoresServer Server()
	{
		// The server is read from Program's private static field, the one Relaunch also stops.
		return (ScoresServer)typeof(Program).GetField("server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	/// <summary>The menu's score rows as "place name score", best first.</summary>
	static string[] Rows()
	{
		// Rows are sorted as text, which follows the place numbers only while there are fewer than
		// ten: "10." would sort before "2.".
		return Object.FindObjectsOfType<HighScoreEntry>().Select(e => e.m_place.text + " " + e.m_name.text + " " + e.m_highScore.text)
			.OrderBy(r => r).ToArray();
	}

	static bool LoginButtonShown() { return Host.SceneObjects.Find(g => g.name == "FacebookLogin").activeSelf; }

	[Fact]
	public void LoginRanksFriendsByTheirRealScoresInvitesThemAndLogsOut()
	{
		GameData.highScore = 1000;
		Run("click HighScoresList.LoginPressed", "wait 1");
		Assert.Equal(new[] { "1. Alex 2400", "2. Sam 1000", "3. Jo 800" }, Rows());
		Assert.False(LoginButtonShown());
		// Id 1001 is the player's own, and the login posted the local best of 1000 for it.
		Assert.Equal(1000, Server().Get(new[] { "1001" })["1001"]); // own best posted
		// A friend's new best on the server reorders the board once scores are fetched again.
		Server().Post("1003", 3000);
		Run("click FaceBookManager.GetScores", "wait 1");
		Assert.Equal(new[] { "1. Jo 3000", "2. Alex 2400", "3. Sam 1000" }, Rows());

		Run("click HighScoresList.InviteFriendPressed", "wait 0.5");
		var invite = Assert.Single(FBAccount.AppRequests);
		Assert.Contains("1000", invite.Message);

		Run("click FaceBookManager.LogOut");
		// Logged out, the board shows only the player's own row, with no place.
		Assert.Equal(new[] { "? Me 1000" }, Rows());
		Assert.True(LoginButtonShown());
		Assert.Empty(GameData.scores);
		NoScriptErrors();
	}

	[Fact]
	public void ANewBestReachesTheServerOnlyWhileLoggedIn()
	{
		Assert.True(GameData.SubmitHighScore(500));
		Run("wait 0.5");
		// A new best made while logged out stays local and is not posted.
		Assert.Empty(Server().Get(new[] { "1001" }));
		Assert.Equal(500, LeaderboardManager.bestScore);

		Run("click HighScoresList.LoginPressed", "wait 1");
		Assert.True(GameData.SubmitHighScore(3000));
		Run("wait 0.5");
		Assert.Equal(3000, Server().Get(new[] { "1001" })["1001"]);
		// A lower score is not a new best, so the call returns false and nothing changes.
		Assert.False(GameData.SubmitHighScore(100));
		Assert.Equal(3000, GameData.highScore);
		Assert.Equal(3000, LeaderboardManager.bestScore);
		NoScriptErrors();
	}

	[Theory]
	[InlineData(5000, 1000, 5000)] // the server's better best is taken
	[InlineData(500, 1000, 1000)] // the local better best is posted
	public void LoginKeepsTheBetterOfTheLocalAndTheServersBest(int onServer, int local, int kept)
	{
		Server().Post("1001", onServer);
		GameData.highScore = local;
		Run("click HighScoresList.LoginPressed", "wait 1");
		Assert.Equal(kept, GameData.highScore);
		Assert.Equal(kept, Server().Get(new[] { "1001" })["1001"]);
		Assert.Contains(Rows(), row => row.EndsWith(" Sam " + kept));
		NoScriptErrors();
	}

	[Fact]
	public void RefusingTheFriendsPermissionLogsOut()
	{
		// The account grants only public_profile, so the friends permission is refused.
		FBAccount.Set("1001", "Sam", new Dictionary<string, string> { { "1002", "Alex" } }, true, "public_profile");
		Run("click HighScoresList.LoginPressed", "wait 1");
		Assert.False(FB.IsLoggedIn);
		Assert.True(LoginButtonShown());
		Assert.Equal(new[] { "? Me 0" }, Rows());
		NoScriptErrors();
	}
}
