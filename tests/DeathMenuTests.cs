using System.Linq;
using AppAdvisory.social;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The death menu, the prize box and no ads, each reached by a run the tornado ends.</summary>
public class DeathMenuTests : GameTest
{
	/// <summary>A run from the menus' play button (or the death menu's play again) that the tornado ends: each
	/// full-speed crash (Car.Slow) brings it 20 closer. Then the death scene's and the continue sign's anim
	/// events, and the wait of the high-score letters.</summary>
	void RunAndDie(string start = "click MenusManager.OnPlay", float drive = 1, int coins = 0)
	{
		Run(start, "wait " + drive);
		for (int i = 0; i < coins; i++) GameData.GetCoin();   // what a coin pickup does
		for (int i = 0; i < 6; i++) Run("click Car.Slow 1");
		for (int i = 0; i < 30 && Find<DeathScene>() == null; i++) Run("wait 0.5");
		Run("click DeathScene.ParentCharacterToCamera", "click ContinueMenu.OpenDeathMenu", "wait 3.5");
		Assert.True(DeathMenu.Instance().isActiveAndEnabled);
	}

	static bool Active(string name)
	{
		return Host.SceneObjects.Any(g => g.name == name && g.activeInHierarchy);
	}

	[Fact]
	public void DeathMenuShowsScoreCoinsAndNewHighScore()
	{
		RunAndDie(coins: 5);
		int score = GameData.gamePlayScore;
		Assert.True(score > 0);
		Assert.Equal(score.ToString(), Shown("GameScore"));
		Assert.Equal("5", Shown("GameCoins"));
		Assert.Equal("305", Shown("CoinText"));
		Assert.Equal("NEW HIGH SCORE!", Shown("ScoreTitle"));
		Assert.Equal(score, GameData.highScore);
		Assert.Equal(score, LeaderboardManager.bestScore);
		// The leaderboard stand-in writes what its board shows to the log.
		var log = new System.IO.StringWriter();
		var stderr = System.Console.Error;
		System.Console.SetError(log);
		try { Run("click DeathMenu.LeaderboardButtonPressed"); }
		finally { System.Console.SetError(stderr); }
		Assert.Contains("Leaderboard: best score " + score, log.ToString());
		NoScriptErrors();
	}

	[Theory]
	[InlineData(100, 0, "ShareArrow")]          // a new high score to share, no prize box
	[InlineData(100, 100000, "RewardedVideo")]  // neither: on the first death, 50 coins for a video
	public void DeathMenuOffersThePrizeTheHighScoreOrAVideo(int spent, int highScore, string offer)
	{
		GameData.SpendCoins(spent);
		GameData.highScore = highScore;
		RunAndDie();
		foreach (var name in new[] { "PrizeArrow", "ShareArrow", "RewardedVideo" })
			Assert.Equal(name == offer, Active(name));
		Assert.Null(Shown("PrizePrice"));
		Assert.Equal(highScore == 0 ? "NEW HIGH SCORE!" : "SCORE", Shown("ScoreTitle"));
		Assert.Equal(System.Math.Max(highScore, GameData.gamePlayScore), GameData.highScore);
		NoScriptErrors();
	}

	[Theory]
	[InlineData(ShowResult.Finished)]
	[InlineData(ShowResult.Skipped)]
	public void AdsDoubleTheCoinsAndGive50OnlyWhenFinished(ShowResult result)
	{
		GameData.SpendCoins(100);
		GameData.highScore = 100000;
		RunAndDie(coins: 5);
		AdsStandIn.Result = result;
		Run("click DeathMenu.DoubleCoinsPressed", "wait 0.1", "click DeathMenu.WatchAdPressed", "wait 0.1");
		bool paid = result == ShowResult.Finished;
		Assert.Equal(paid ? 260 : 205, GameData.coinCount);
		Assert.Equal(paid ? "10" : "5", Shown("GameCoins"));
		Assert.Equal(paid ? "Coins Doubled!" : null, Shown("CoinDoubleText"));
		Assert.Equal(!paid, Active("DoubleCoinsButton"));
		Assert.Equal(!paid, Active("RewardedVideo"));
		Assert.Equal(paid, Active("Coin50"));
		// A finished video restarts the interstitial count, so none follows straight after it.
		Assert.Equal(paid ? 0 : 2, DeathMenu.lastInterstitialDeaths);
		NoScriptErrors();
	}

	[Fact]
	public void PlayAgainAndAnInterstitialOnTheSecondDeathOnly()
	{
		RunAndDie();
		var first = DeathMenu.Instance();
		Assert.False(Active("NoAdsButton"));
		Assert.False(Active("Advertisement"));
		// Play again: a new Gameplay scene. Its longer run passes t = 20 s, when the 120 s gap from -100 is over.
		RunAndDie("click DeathMenu.OnPlay", 15);
		Assert.NotSame(first, DeathMenu.Instance());
		Assert.True(Active("Advertisement"));
		Assert.True(Active("NoAdsButton"));
		Assert.False(Active("PrizeArrow"));
		Assert.Equal(0, DeathMenu.lastInterstitialDeaths);
		RunAndDie("click DeathMenu.OnPlay");
		Assert.False(Active("NoAdsButton"));
		Assert.Equal(1, DeathMenu.lastInterstitialDeaths);
		NoScriptErrors();
	}

	[Theory]
	[InlineData(false, "IntroMenu")]
	[InlineData(true, "VehicleSubmenu")]
	public void HomeAndStoreLoadTheMenus(bool toStore, string opened)
	{
		RunAndDie();
		Run("click DeathMenu.OnHome " + toStore, "wait 1");
		Assert.NotNull(MenusManager.Instance());
		Assert.True(Active(opened));
		Assert.Equal(!toStore, Active("IntroMenu"));
		NoScriptErrors();
	}

	[Fact]
	public void MissionsAndScoresViewsTakeTurns()
	{
		RunAndDie();
		var scores = Field<CanvasGroup>(DeathMenu.Instance(), "scoresView");
		Run("click DeathMenu.OpenMissionsMenu");
		Assert.True(Active("DeathMissions"));
		Assert.False(string.IsNullOrEmpty(Shown("Mission1")));
		Assert.Equal(0f, scores.alpha);
		Run("click DeathMenu.OpenScoresMenu");
		Assert.False(Active("DeathMissions"));
		Assert.Equal(1f, scores.alpha);
		NoScriptErrors();
	}

	[Fact]
	public void PrizeBoxFor300CoinsGivesTheTractorFirst()
	{
		RunAndDie();
		Assert.True(Active("PrizeArrow"));
		Assert.Equal("300", Shown("PrizePrice"));
		Run("click DeathMenu.PrizeButtonPressed", "click PrizeBox.OpenPrize", "wait 2");
		Assert.Equal(0, GameData.coinCount);
		Assert.Equal("Tractor", Shown("PrizeTitle"));
		Assert.True(LoadedObject.IsUnlocked("vehicle_tractor"));
		Run("click PrizeBox.PlayButtonPressed", "wait 1");
		Assert.Equal("vehicle_tractor", GameData.selectedVehicle);
		Assert.Equal("Tractor", Shown("VehicleModel"));
		NoScriptErrors();
	}

	[Theory]
	[InlineData(0, "Prefabs/Vehicles/Menu")]
	[InlineData(1, "Prefabs/Characters")]
	[InlineData(2, null)]   // 3 keys
	public void FreePrizeAfterTheFirstIsAVehicleACharacterOrThreeKeys(int kind, string path)
	{
		PlayerPrefs.SetInt("firstOpenDone", 1);
		MissionsManager.earnedFreePrize = true;   // a mission's prize: free even with 300 coins
		RunAndDie();
		Assert.Equal("Free!", Shown("PrizePrice"));
		var locked = Resources.LoadAll("Prefabs/Characters", typeof(LoadedObject)).Concat(Resources.LoadAll("Prefabs/Vehicles/Menu", typeof(LoadedObject)))
			.Cast<LoadedObject>().Where(o => !o.IsUnlocked()).ToList();
		Run("click DeathMenu.PrizeButtonPressed");
		// A seed whose first draw of the three kinds is this one: the box's draw when it opens.
		int seed = 0;
		do Random.InitState(++seed); while (Random.Range(0, 3) != kind);
		Random.InitState(seed);
		Run("click PrizeBox.OpenPrize", "wait 2");
		Assert.Equal(300, GameData.coinCount);
		Assert.False(MissionsManager.earnedFreePrize);
		var won = locked.Where(o => o.IsUnlocked()).ToList();
		Assert.Equal(path == null ? 6 : 3, GameData.keyCount);
		if (path == null)
		{
			Assert.Equal("3 Keys", Shown("PrizeTitle"));
			Assert.Empty(won);
		}
		else
		{
			Assert.Equal(Shown("PrizeTitle"), Assert.Single(won).title);
			Assert.Contains(Resources.LoadAll(path, typeof(LoadedObject)), o => o == won[0]);
		}
		NoScriptErrors();
	}

	[Fact]
	public void NoAdsOnlyWhenPaidAndThenNoInterstitial()
	{
		RunAndDie();
		Assert.Contains("click refused", Run("click AdController.BoughtNoAds", "click DeathMenu.PurchasedNoAds"));
		Run("click DeathMenu.BuyNoAdsPressed");
		Assert.Equal(0, AdController.noAds);
		Assert.False(Active("AdsRemoved"));
		BillingStandIn.PayNextPurchase();
		Run("click DeathMenu.BuyNoAdsPressed");
		Assert.Equal(1, AdController.noAds);
		Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
		Assert.True(Active("AdsRemoved"));
		// The death that brings the first interstitial (see above) brings none now.
		RunAndDie("click DeathMenu.OnPlay", 15);
		Assert.False(Active("NoAdsButton"));
		Assert.False(Active("Advertisement"));
		Assert.Equal(3, DeathMenu.lastInterstitialDeaths);
		NoScriptErrors();
	}
}
