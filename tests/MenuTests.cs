/*
 * Drives the main menus through their button handlers, typed as click commands, and checks what
 * they change in GameData, PlayerPrefs and the text the show command prints. Each test starts from
 * the fresh launch GameTest sets up: 300 coins, 3 keys, the truck and trucker unlocked. Purchases
 * go through BillingStandIn, which declines unless PayNextPurchase was called, so each paid unlock
 * needs its own call first. Carousel state is read through the loader entries' focus frame and
 * lock icon objects.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menus: currencies and models, the carousel and the store, free keys, the cooler, links.</summary>
public class MenuTests : GameTest
{
	/// <summary>
	/// First scene object with that name, or null.
	/// </summary>
	static GameObject Named(string name) { return Host.SceneObjects.Find(g => g.name == name); }
	static DynamicLoader Carousel() { return DynamicLoader.GetActiveDynamicObjectLoader(); }
	/// <summary>
	/// The focus frame's active state marks the focused entry.
	/// </summary>
	static bool Focused(LoaderEntry e) { return Field<GameObject>(e, "focusFrame").activeSelf; }
	static bool LockShown(LoaderEntry e) { return Field<GameObject>(e, "lockIcon").activeSelf; }

	/// <summary>The ids of the models standing on a menu spot.</summary>
	static string[] ModelsAt(string spot)
	{
		return Named(spot).GetComponentsInChildren<LoadedObject>().Select(o => o.Id()).ToArray();
	}

	[Fact]
	public void TheMainMenuShowsCoinsKeysAndTheSelectedCharacterAndVehicle()
	{
		GameData.coinCount = 1500;
		GameData.keyCount = 9;
		GameData.selectedCharacter = "character_granny";
		GameData.selectedVehicle = "vehicle_hummer";
		// Reloading the scene makes the menus read the changed GameData.
		SceneManager.LoadScene("MainMenus"); // back from a run
		Run("wait 0.1");
		Assert.Equal("1500", Shown("CoinText"));
		Assert.Equal("9", Shown("KeyText"));
		Assert.Equal(new[] { "character_granny" }, ModelsAt("CharacterSpot"));
		Assert.Equal(new[] { "vehicle_hummer" }, ModelsAt("VehicleSpot"));
		NoScriptErrors();
	}

	[Fact]
	public void SpendingMoreThanIsHeldIsRefusedWithTheShortageAnimation()
	{
		Assert.False(GameData.SpendCoins(301));
		Assert.False(GameData.SpendKeys(4));
		// Both spends fail, so the starting 300 coins and 3 keys stay.
		Assert.Equal((300, 3), (GameData.coinCount, GameData.keyCount));
		Assert.True(Named("NotEnoughCoins").GetComponent<Animation>().isPlaying);
		Assert.True(Named("NotEnoughKeys").GetComponent<Animation>().isPlaying);
		// Spending exactly what is held is allowed.
		Assert.True(GameData.SpendCoins(300));
		Assert.Equal("0", Shown("CoinText"));
	}

	[Fact]
	public void TheCarouselHasTabsFocusesAsItScrollsAndSelectsAnUnlockedVehicle()
	{
		PlayerPrefs.SetInt("vehicle_bug", 1); // won earlier
		Run("click CharacterMenu.OpenMenu", "wait 0.1");
		// The truck and the bug are unlocked out of the five vehicles.
		Assert.Equal("2/5 Unlocked", Shown("UnlockCount"));
		var truck = Carousel().curEntry;
		Assert.Equal("vehicle_truck", truck.obj.Id());
		Assert.True(Focused(truck));

		Run("click CharacterMenu.SetupCharacterSubMenu", "wait 0.1");
		Assert.Equal("1/5 Unlocked", Shown("UnlockCount"));
		Assert.Equal("character_trucker", Carousel().curEntry.obj.Id());

		// Moving the carousel to 0.25 focuses the tractor, and 0.5 the bug.
		Run("click CharacterMenu.SetupVehicleSubmenu", "wait 0.1", "click DynamicLoader.OnCarouselMoved 0.25,0");
		var tractor = Carousel().curEntry;
		Assert.Equal("vehicle_tractor", tractor.obj.Id());
		Assert.True(Focused(tractor) && LockShown(tractor));
		Run("click DynamicLoader.OnCarouselMoved 0.5,0");
		Assert.Equal("vehicle_bug", Carousel().curEntry.obj.Id());
		Assert.False(Focused(tractor));
		// The bug was unlocked above, so its lock stays hidden.
		Assert.False(LockShown(Carousel().curEntry));

		Run("click DynamicLoader.SelectCurrentEntry", "wait 0.1");
		Assert.Equal("vehicle_bug", GameData.selectedVehicle);
		Assert.Equal(new[] { "vehicle_bug" }, ModelsAt("VehicleSpot"));
		Assert.True(Named("IntroMenu").activeSelf);
		// Selecting closes the carousel and returns to the intro menu.
		Assert.Null(Find<DynamicLoader>());
		NoScriptErrors();
	}

	[Fact]
	public void ALockedCharacterIsUnlockedOnlyByAPaidPurchase()
	{
		Run("click CharacterMenu.OpenMenu", "wait 0.1", "click CharacterMenu.SetupCharacterSubMenu", "wait 0.1", "click DynamicLoader.OnCarouselMoved 0.25,0");
		var cowgirl = Carousel().curEntry;
		Assert.Equal("character_cowgirl", cowgirl.obj.Id());

		Run("click DynamicLoader.SelectCurrentEntry", "wait 0.1"); // the billing service declines
		Assert.False(cowgirl.obj.IsUnlocked());
		Assert.True(LockShown(cowgirl));
		Assert.Equal("1/5 Unlocked", Shown("UnlockCount"));
		Assert.Equal("character_trucker", GameData.selectedCharacter);

		// A paid purchase unlocks the cowgirl but does not select her; the next select does.
		BillingStandIn.PayNextPurchase();
		Run("click DynamicLoader.SelectCurrentEntry", "wait 0.1");
		Assert.True(cowgirl.obj.IsUnlocked());
		Assert.False(LockShown(cowgirl));
		Assert.Equal("2/5 Unlocked", Shown("UnlockCount"));
		Assert.Equal("character_trucker", GameData.selectedCharacter);

		Run("click DynamicLoader.SelectCurrentEntry", "wait 0.1"); // now owned: selected
		Assert.Equal("character_cowgirl", GameData.selectedCharacter);
		Assert.Equal(new[] { "character_cowgirl" }, ModelsAt("CharacterSpot"));
		NoScriptErrors();
	}

	[Fact]
	public void APaidUnlockGoesToTheItemBoughtWhateverIsInFocusAndIsSaved()
	{
		BillingStandIn.PayNextPurchase();
		// The unlock goes to the id bought, with nothing in focus.
		Purchaser.Instance().BuyUnlockable("vehicle_hummer");   // answered with no carousel open
		Run("click CharacterMenu.OpenMenu", "wait 0.1", "click DynamicLoader.OnCarouselMoved 0.25,0");
		Assert.Equal("2/5 Unlocked", Shown("UnlockCount"));
		var tractor = Carousel().curEntry;
		var bug = Carousel().GetComponentsInChildren<LoaderEntry>().Single(e => e.obj.Id() == "vehicle_bug");
		Assert.True(LockShown(bug));

		BillingStandIn.PayNextPurchase();
		Purchaser.Instance().BuyUnlockable("vehicle_bug");   // the carousel was moved on while the store asked
		// The focused tractor stays locked although the purchase came while it was in focus.
		Assert.False(tractor.obj.IsUnlocked());
		Assert.True(LockShown(tractor));
		Assert.False(LockShown(bug));
		Assert.Equal("3/5 Unlocked", Shown("UnlockCount"));
		// Reading from the prefs file checks what was saved, not only what is in memory.
		Host.PlayerPrefsFile = prefsFile;   // what the next launch reads
		Assert.True(LoadedObject.IsUnlocked("vehicle_bug") && LoadedObject.IsUnlocked("vehicle_hummer"));
		NoScriptErrors();
	}

	[Fact]
	public void AdsGiveOneTwoThenThreeFreeKeysAndNoMore()
	{
		Run("click MenusManager.OpenRewardAdMenu");
		// Ads give 1, 2, then 3 keys: from 3 keys, 4, 6, then 9.
		foreach (var (earned, keys) in new[] { ("x1", "4"), ("x2", "6"), ("x3", "9") })
		{
			Run("click RewardAdMenu.PressedWatchedAd", "wait 0.1");
			Assert.Equal(earned, Shown("EarnedKeys"));
			Run("click RewardAdMenu.AcceptedKeys");
			Assert.Equal(keys, Shown("KeyText"));
		}
		Assert.Equal("No more free keys", Shown("NoMoreKeys"));
		Assert.False(Named("WatchAdButton").activeSelf);
		Assert.False(Named("FreeKeysSign").activeSelf);
		NoScriptErrors();
	}

	[Fact]
	public void TheCoolerGives120To260CoinsThenShowsTheTimeToTheNextPrize()
	{
		var button = Field<Button>(Find<Cooler>(), "button");
		Assert.True(button.enabled);
		Run("click Cooler.OpenCooler", "click Cooler.OpenCooler");
		int prize = int.Parse(Shown("CoolerCoins"));
		Assert.InRange(prize, 120, 260);
		// Prizes come in steps of 10.
		Assert.Equal(0, prize % 10);
		Run("wait 2.5");
		Assert.Equal((300 + prize).ToString(), Shown("CoinText"));
		Assert.Equal(1, PlayerPrefs.GetInt("coolersOpen"));

		SceneManager.LoadScene("MainMenus"); // the menus again, later
		Run("wait 0.1");
		// After the first opening the timer reads between two and four minutes.
		Assert.Matches(@"^0:0[23]:\d\d$", Shown("CoolerTimer"));
		Assert.False(Field<Button>(Find<Cooler>(), "button").enabled);
		NoScriptErrors();
	}

	[Theory]
	[InlineData(1, 10)]
	[InlineData(2, 25)]
	[InlineData(3, 60)]
	[InlineData(4, 360)]
	public void TheCoolersCooldownGrowsWithEachOpening(int opened, int minutes)
	{
		PlayerPrefs.SetInt("coolersOpen", opened);
		Run("click Cooler.OpenCooler", "wait 2.5");
		var left = TimeSpan.Parse(WizTimer.Instance().GetTimerString());
		// Within 10 s under the full cooldown set for that count of earlier openings.
		Assert.InRange(left, TimeSpan.FromMinutes(minutes) - TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(minutes));
		Assert.Equal(opened + 1, PlayerPrefs.GetInt("coolersOpen"));
	}

	[Fact]
	public void LinksOpenTheWebsiteOrTheFacebookPage()
	{
		// The website link opens its page directly.
		Named("WebsiteLink").GetComponent<OpenURL>().OpenUrl();
		Assert.Equal("https://example.com/", Host.LastOpenedURL);
		Named("FacebookPage").GetComponent<OpenURL>().OpenUrl();
		Assert.Equal("fb://profile/examplepage", Host.LastOpenedURL);
		Run("wait 1.1"); // no Facebook app took over
		Assert.Equal("https://www.facebook.com/examplepage", Host.LastOpenedURL);

		Named("FacebookPage").GetComponent<OpenURL>().OpenUrl();
		Host.Pause(true); // the Facebook app opened
		Run("wait 1.1");
		Assert.Equal("fb://profile/examplepage", Host.LastOpenedURL);
		NoScriptErrors();
	}
}
