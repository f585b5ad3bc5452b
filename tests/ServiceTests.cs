/*
 * Checks the Boot scene's persistent services across launches: progress and settings coming back
 * from the PlayerPrefs file, missions that progress, cap, complete, skip and are saved, the
 * multiplier and free prize, music tracks with their fades and low-pass filter, and ads that mute
 * or grant rewards. Relaunch sits between two launches. It ends the game by quitting or by only
 * stopping the scores server, can edit the file, clears the progress statics and starts Program
 * again on the same file, so values read afterwards must have come through the file.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>The persistent services of the Boot scene: launch and saving, sound and music, missions, ads.</summary>
public class ServiceTests : GameTest
{
	static AudioSource Music() { return MusicManager.Instance().GetComponent<AudioSource>(); }
	static AudioLowPassFilter LowPass() { return MusicManager.Instance().GetComponent<AudioLowPassFilter>(); }
	static MissionsManager.Mission Mission(int i) { return MissionsManager.Instance().GetActiveMission(i); }
	/// <summary>
	/// Missions are compared as marshalled strings, because a relaunch builds new mission objects
	/// with the same content.
	/// </summary>
	static string[] Missions() { return Enumerable.Range(0, 3).Select(i => Mission(i).Marshal()).ToArray(); }

	/// <summary>Ends this launch and starts the game again on the same PlayerPrefs file. quit: the player
	/// quits (OnApplicationQuit, then PlayerPrefs written); otherwise the paused game is killed in the
	/// background (nothing more written). The progress statics are cleared first, as a new process has them,
	/// so what comes back can only come from the file; editSaved changes the file between the two launches.</summary>
	void Relaunch(bool quit = true, Action editSaved = null)
	{
		// Quitting runs the game's quit path; the other branch only stops the private static
		// server Program keeps, with nothing written on the way out.
		if (quit) Program.Quit();
		else ((ScoresServer)typeof(Program).GetField("server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Stop();
		// Saving puts the edits in the file before the next launch reads it.
		if (editSaved != null) { editSaved(); PlayerPrefs.Save(); }
		GameData.coinCount = GameData.keyCount = GameData.highScore = MissionsManager.multiplier = 0;
		GameData.selectedCharacter = GameData.selectedVehicle = null;
		Host.Reset();
		// The same prefsFile is used, so the new launch reads what the previous one left.
		Program.Start(prefsFile);
	}

	[Fact]
	public void LaunchLoadsSavedProgressAppliesSoundAndMusicAndAdvancesTheDaysMissionOnceADay()
	{
		// A days mission needing 3 days, saved into slot 0 below.
		var days = new MissionsManager.Mission(MissionGoal.DAYS, MissionScope.GLOBAL, MissionModifier.NONE, 3);
		Relaunch(editSaved: () =>
		{
			PlayerPrefs.SetInt("coinCount", 1234);
			PlayerPrefs.SetInt("keyCount", 7);
			PlayerPrefs.SetInt("highScore", 4321);
			PlayerPrefs.SetString("selectedVehicle", "vehicle_bug");
			PlayerPrefs.SetInt("soundOn", 0);
			PlayerPrefs.SetInt("musicOn", 0);
			PlayerPrefs.SetInt("missionMultiplier", 4);
			PlayerPrefs.SetString("activeMission0", days.Marshal());
			PlayerPrefs.SetString("lastDate", "00"); // a day long gone
		});

		Assert.NotNull(MenusManager.Instance());
		Assert.Equal("1234", Shown("CoinText"));
		Assert.Equal("7", Shown("KeyText"));
		Assert.Equal(4321, GameData.highScore);
		Assert.Equal("vehicle_bug", GameData.selectedVehicle);
		// editSaved writes no character, so the trucker is what comes back.
		Assert.Equal("character_trucker", GameData.selectedCharacter);
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(Music().mute);
		Assert.Equal(4, MissionsManager.multiplier);
		Assert.Equal(MissionGoal.DAYS, Mission(0).goal);
		// A date in the past moves the days mission on by one at launch.
		Assert.Equal(1, Mission(0).goalProgress);

		Relaunch(); // the same day
		Assert.Equal(1, Mission(0).goalProgress);
		NoScriptErrors();
	}

	[Fact]
	public void ProgressIsSavedOnPauseAndOnQuit()
	{
		// The asserts below imply a start of 300 coins and 3 keys: 300 − 100 = 200 and 3 − 1 = 2.
		Run("click GameData.SpendCoins 100", "click GameData.SpendKeys 1");
		GameData.SubmitHighScore(500);
		GameData.selectedCharacter = "character_cowgirl";
		// Pausing saves; the relaunch then kills the game without quitting, so only that save can
		// bring these back.
		Host.Pause(true);
		Relaunch(quit: false);
		Assert.Equal(200, GameData.coinCount);
		Assert.Equal(2, GameData.keyCount);
		Assert.Equal(500, GameData.highScore);
		Assert.Equal("character_cowgirl", GameData.selectedCharacter);

		Run("click GameData.SpendCoins 50");
		MissionsManager.Instance().ProgressMissions(Mission(2).goal, 1);
		var missions = Missions();
		// This time a quit saves: 200 − 50 = 150 coins, and the mission progress along with them.
		Relaunch();
		Assert.Equal(150, GameData.coinCount);
		Assert.Equal(missions, Missions());
		NoScriptErrors();
	}

	[Fact]
	public void MissionsSavedOnPauseOutliveTheGameKilledInTheBackground()
	{
		MissionsManager.Instance().ProgressMissions(Mission(1).goal, 1);
		var missions = Missions();
		Host.Pause(true);
		Relaunch(quit: false);
		Assert.Equal(missions, Missions());
	}

	[Fact]
	public void SoundAndMusicTurnOffAndOnAndTheChoiceIsSaved()
	{
		Run("click GameData.ToggleSound", "click GameData.ToggleMusic");
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(Music().mute);
		Host.Pause(true);
		// Pausing writes both choices as 0.
		Assert.Equal(0, PlayerPrefs.GetInt("soundOn"));
		Assert.Equal(0, PlayerPrefs.GetInt("musicOn"));

		// M unmutes the music and N mutes it again.
		Run("key M");
		Assert.False(Music().mute);
		Run("key N");
		Assert.True(Music().mute);
		Run("click GameData.ToggleMusic", "click GameData.ToggleSound");
		Assert.False(Music().mute);
		Assert.Equal(1f, AudioListener.volume);
		NoScriptErrors();
	}

	[Fact]
	public void ThreeMissionsProgressCompleteRaiseTheMultiplierAndSkip()
	{
		var manager = MissionsManager.Instance();
		var first = Enumerable.Range(0, 3).Select(Mission).ToArray();
		// The three active missions have different goals, so progressing one goal moves one
		// mission.
		Assert.Equal(3, first.Select(m => m.goal).Distinct().Count());
		foreach (var m in first) m.modifier = MissionModifier.NONE;   // counted in any run
		bool? raised = null;
		// raised stays null until a whole set is completed.
		manager.missionSetCompleteDelegate += up => raised = up;

		first[0].goalAmount = 5;
		manager.ProgressMissions(first[0].goal, 2);
		Assert.Equal(2, first[0].goalProgress);
		// With 2 of 5 done, one form of the text shows the 3 left and the other the 5 in all.
		Assert.Contains(" 3 ", first[0].Stringify(true));
		Assert.Contains(" 5 ", first[0].Stringify(false));
		manager.ProgressMissions(first[0].goal, 3);
		manager.SkipMission(1);
		Assert.True(first[1].IsCompleted());
		Assert.Equal(1, Field<int>(manager, "numCompletedMissions")); // a skip is not counted
		Assert.Null(raised);

		manager.ProgressMissions(first[2].goal, first[2].goalAmount);
		// Completing the third mission, after the first was completed and the second skipped,
		// finishes the set; the multiplier rises to 2 and all three slots get new missions.
		Assert.Equal(true, raised);
		Assert.Equal(2, MissionsManager.multiplier);
		for (int i = 0; i < 3; i++)
		{
			Assert.NotSame(first[i], Mission(i));
			Assert.False(Mission(i).IsCompleted());
		}
		NoScriptErrors();
	}

	[Fact]
	public void ProgressIsCappedAndEachRunRestartsOnlyUnfinishedRunMissions()
	{
		var manager = MissionsManager.Instance();
		Mission(0).scope = Mission(1).scope = MissionScope.RUN;
		Mission(2).scope = MissionScope.GLOBAL;
		for (int i = 0; i < 3; i++) { Mission(i).goalAmount = 10; Mission(i).goalProgress = 4; }
		// 4 + 8 = 12 passes the goal of 10, and progress is capped at 10.
		manager.ProgressMissions(Mission(0).goal, 8);
		Assert.Equal(10, Mission(0).goalProgress);

		manager.SetupRun(null);
		// SetupRun restarts the unfinished RUN mission at 0, keeps the finished RUN mission at 10
		// and leaves the GLOBAL one at 4.
		Assert.Equal(new[] { 10, 0, 4 }, Enumerable.Range(0, 3).Select(i => Mission(i).goalProgress));
	}

	[Fact]
	public void AtTheTopMultiplierACompletedSetEarnsAFreePrize()
	{
		MissionsManager.multiplier = MissionsManager.maxMultiplier;
		for (int i = 0; i < 3; i++)
			MissionsManager.Instance().ProgressMissions(Mission(i).goal, Mission(i).goalAmount);
		// At the top, a completed set leaves the multiplier at 20 and earns the free prize
		// instead.
		Assert.Equal(20, MissionsManager.multiplier);
		Assert.True(MissionsManager.earnedFreePrize);
	}

	[Theory]
	[InlineData("not json")]
	[InlineData("{\"goal\":0,\"scope\":0,\"modifier\":0,\"goalAmount\":5,\"goalProgress\":1,\"missionsVersion\":1}")]
	public void AMissionSavedInAnotherFormatIsDropped(string saved)
	{
		// Text that is not JSON and JSON in another shape both come back as null rather than as a
		// mission.
		Assert.Null(MissionsManager.Mission.UnMarshal(saved));
	}

	[Fact]
	public void ACoinPickupCountsDoubleWithTheDoubler()
	{
		// With the doubler on, one pickup adds 2 both to the saved coins and to the run's coins.
		GameData.coinDouble = 1;
		GameData.GetCoin();
		Assert.Equal((302, 2), (GameData.coinCount, GameData.gamePlayCoins));
	}

	[Fact]
	public void MusicFollowsTheMenusTheRunTheTornadoAndTheDeath()
	{
		foreach (var seen in new[] { "hasDoneTutorial", "hasDoneTornadoTutorial", "hasDoneMissionsTutorial" })
			PlayerPrefs.SetInt(seen, 1); // a player who has seen the tutorials (they pause the run)
		Assert.Equal("IntroLoop", Music().clip.name);
		Assert.True(Music().isPlaying && Music().loop);
		Run("click MenusManager.OnPlay");
		// Play switches to the transition clip, and the gameplay loop follows within a second.
		Assert.Equal("IntroTransition", Music().clip.name);
		Run("wait 1");
		Assert.Equal("GameplayLoop", Music().clip.name);
		Assert.True(LowPass().enabled);
		// While the tornado is far off, the filter sits at a cutoff of 6000.
		Assert.Equal(6000f, LowPass().cutoffFrequency);

		Run("wait 2", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "click Car.Slow 1", "wait 1");
		Assert.Equal("GameplayLoop", Music().clip.name);
		Assert.InRange(LowPass().cutoffFrequency, 1000f, 5999f); // the tornado closing in muffles the music
		Run("wait 5");
		// Once the car is caught, the outro plays once at 0.4 volume with the filter off.
		Assert.Equal("Outro", Music().clip.name);
		Assert.Equal(0.4f, Music().volume);
		Assert.False(Music().loop || LowPass().enabled);
		NoScriptErrors();
	}

	[Fact]
	public void LeavingTheIntroFadesOutOverTwoSecondsOtherTracksOverAQuarter()
	{
		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.GAMEPLAY);
		Run("wait 1");
		Assert.Equal("IntroLoop", Music().clip.name);
		// Halfway through the intro's two-second fade the intro still plays, at about 0.4.
		Assert.InRange(Music().volume, 0.35f, 0.45f);
		Run("wait 1.1");
		Assert.Equal("GameplayLoop", Music().clip.name);
		Assert.Equal(0.8f, Music().volume);

		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.OUTRO);
		// Any other track fades out in a quarter second, so 0.3 s is enough to reach the outro.
		Run("wait 0.3");
		Assert.Equal("Outro", Music().clip.name);
	}

	[Fact]
	public void AnInterstitialMutesWhileItPlaysUnlessNoAdsWasBought()
	{
		AdController.Instance().ShowVideo();
		// Sound goes off while the ad plays and comes back 0.1 s later.
		Assert.Equal(0f, AudioListener.volume);
		Run("wait 0.1");
		Assert.Equal(1f, AudioListener.volume);

		Run("click GameData.ToggleSound", "click AdController.ShowVideo", "wait 0.1");
		Assert.Equal(0f, AudioListener.volume); // an ad does not turn the player's sound back on
		Run("click GameData.ToggleSound");

		AdController.Instance().BoughtNoAds();
		// After buying no ads, the video call leaves sound on, and the choice is saved as noAds 1.
		AdController.Instance().ShowVideo();
		Assert.Equal(1f, AudioListener.volume);
		Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
	}

	[Theory]
	[InlineData(true, ShowResult.Skipped)]
	[InlineData(false, ShowResult.Finished)]
	public void ARewardedVideoGrantsNothingUnlessWatchedToTheEnd(bool ready, ShowResult result)
	{
		// A ready ad that is skipped, or no ready ad at all, must grant nothing and open no reward
		// menu.
		AdsStandIn.Ready = ready;
		AdsStandIn.Result = result;
		Run("click AdController.ShowRewardedVideo FREE_KEYS", "wait 0.1");
		Assert.Equal(0, RewardAdMenu.vidsWatched);
		Assert.Null(Find<RewardAdMenu>());
		NoScriptErrors();
	}
}
