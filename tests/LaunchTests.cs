/*
 * Checks a fresh launch: the menus load, the starter truck and trucker are unlocked, and 300 coins
 * show.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
	[Fact]
	public void LaunchLoadsTheMenusWithTheStartersUnlocked()
	{
		Assert.NotNull(MenusManager.Instance());
		Assert.Equal(1, PlayerPrefs.GetInt("vehicle_truck"));
		Assert.Equal(1, PlayerPrefs.GetInt("character_trucker"));
		Assert.Equal("300", Shown("CoinText"));
		NoScriptErrors();
	}
}
