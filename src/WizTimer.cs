using System;
using UnityEngine;

/// <summary>
/// Persistent timer for the cooler's prize. The next prize time is wall-clock time saved in
/// PlayerPrefs, so the wait runs on while the game is closed.
/// </summary>
public class WizTimer : MonoBehaviour
{
	private const string prizeTimeKey = "nextPrizeTime";

	private static WizTimer wizTimer;

	public static WizTimer Instance()
	{
		return wizTimer;
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		wizTimer = this;
	}

	public bool PrizeAvailable()
	{
		return TimeLeft() <= TimeSpan.Zero;
	}

	/// <summary>
	/// Time left as hours:minutes:seconds, e.g. "0:09:59".
	/// </summary>
	public string GetTimerString()
	{
		TimeSpan left = TimeLeft();
		if (left < TimeSpan.Zero)
		{
			left = TimeSpan.Zero;
		}
		return string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
	}

	public void SetNewPrizeTime(float minutes)
	{
		PlayerPrefs.SetString(prizeTimeKey, DateTime.UtcNow.AddMinutes(minutes).Ticks.ToString());
		PlayerPrefs.Save();
	}

	// With no prize time saved, the prize is available.
	private TimeSpan TimeLeft()
	{
		if (!PlayerPrefs.HasKey(prizeTimeKey))
		{
			return TimeSpan.Zero;
		}
		return new DateTime(long.Parse(PlayerPrefs.GetString(prizeTimeKey)), DateTimeKind.Utc) - DateTime.UtcNow;
	}
}
