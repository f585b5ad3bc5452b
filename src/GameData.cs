/*
 * Holds the player's progress, currency, settings and social data in static fields that any script
 * can read, and persists most of them through PlayerPrefs. The component lives on an object kept
 * across scene loads. Awake loads saved values and applies the sound and music state, then Start
 * switches to the main menu scene and counts a new day for missions. GetCoin, SpendCoins,
 * SpendKeys and SubmitHighScore change the fields in memory only. Values reach storage when
 * SaveGameData runs, for example on pause and quit and from GetCoins and GetKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using AppAdvisory.social;
using UnityEngine.SceneManagement;
using System;

public class GameData : MonoBehaviour
{
	/// <summary>
	/// Default selections used until LoadGameData finds saved ones. Awake also marks these same ids
	/// as unlocked.
	/// </summary>
	public static string selectedCharacter = "character_trucker";
	public static string selectedVehicle = "vehicle_truck";

	public static int runsCount;
	public static int rocketLevel = 0;
	public static int shieldLevel = 0;
	public static int magnetLevel = 0;
	/// <summary>
	/// Treated as a flag: any non-zero value makes GetCoin award two coins instead of one.
	/// </summary>
	public static int coinDouble = 0;
	/// <summary>
	/// Starting balances for a first launch. LoadGameData overwrites them only when a saved key
	/// exists, so a fresh install begins with 300 coins and 3 keys.
	/// </summary>
	public static int coinCount = 300;
	public static int keyCount = 3;
	public static int highScore;
	public static int score = 0;

	public static Texture fbUserTexture;
	public static List<object> fbFriends;
	public static string fbUserName = string.Empty;
	public static string fbUserId = string.Empty;
	/// <summary>
	/// Profile textures keyed by user id. HighScoreEntry hides the picture when an id has no entry
	/// here.
	/// </summary>
	public static Dictionary<string, Texture> FriendImages = new Dictionary<string, Texture>();
	/// <summary>
	/// Best score per user id, which HighScoresList ranks and HighScoreEntry displays.
	/// </summary>
	public static Dictionary<string, int> scores = new Dictionary<string, int>();
	public static string lastBeatFriendName = "dude";
	public static string lastBeatFriendId = null;

	public static UnityEngine.Object tornadoVehicle;
	public static UnityEngine.Object tornadoCharacter;

	public static GameObject gamePlayVehicle;

	public static bool soundOn = true;
	public static bool musicOn = true;

	// Music
	static MusicManager musicManager;


	/// <summary>
	/// Day followed by month with no separator, as built in Start; for example, 5 March gives "53".
	/// </summary>
	public static string lastDate;

	/// <summary>
	/// Per-run counters, cleared together by ResetGamePlayData. SaveGameData does not write them.
	/// </summary>
	public static int gamePlayCoins;
	public static int gamePlayKeys;
	public static int gamePlayScore;
	public static int continuesUsed;

	// Methods
	public static void ResetGamePlayData()
	{
		gamePlayScore = gamePlayCoins = gamePlayKeys = continuesUsed = 0;
	}

	/// <summary>
	/// Adds one coin to both the stored balance and this run's tally, or two of each when
	/// coinDouble is non-zero; with coinDouble = 1, a balance of 300 becomes 302. Nothing is saved
	/// here.
	/// </summary>
	public static void GetCoin()
	{
		coinCount++;
		gamePlayCoins++;

		if (coinDouble != 0)
		{
			coinCount++;
			gamePlayCoins++;
		}
	}

	/// <summary>
	/// Unlike GetCoin, this saves at once but leaves CurrencyUI untouched.
	/// </summary>
	public static void GetCoins(int num)
	{
		coinCount += num;
		SaveGameData();
	}

	/// <summary>
	/// Saves first, then refreshes the currency display only when a CurrencyUI instance exists, so
	/// it also works in scenes without one.
	/// </summary>
	public static void GetKeys(int num)
	{
		keyCount += num;
		SaveGameData();
		if (CurrencyUI.Instance() != null)
		{
			CurrencyUI.Instance().UpdateUI();
		}
	}

	void Awake()
	{
		// Looked up once. If no MusicManager exists at this point, the music methods only change
		// musicOn.
		musicManager = FindObjectOfType<MusicManager>();

		// Keeps this object, along with its pause and quit callbacks that save data, alive across
		// the scene change made in Start.
		DontDestroyOnLoad(gameObject);

		LoadGameData();

		// Sets the same PlayerPrefs keys that LoadedObject.IsUnlocked reads, so the default truck
		// and trucker read as unlocked.
		PlayerPrefs.SetInt("vehicle_truck", 1);
		PlayerPrefs.SetInt("character_trucker", 1);

		// Runs after LoadGameData, so the saved sound and music settings decide the initial state
		// rather than the field defaults.
		if (!soundOn)
			AudioListener.volume = 0;

		if (!musicOn)
			DisableMusic();
	}

	void Start()
	{
		SceneManager.LoadScene("MainMenus");

		// Checked once per Start. If the saved day-month string differs from today's, it is
		// replaced and the DAYS mission advances by one; the new value is stored only when
		// SaveGameData next runs.
		if (lastDate != string.Format("{0}{1}", DateTime.Now.Day, DateTime.Now.Month))
		{
			lastDate = string.Format("{0}{1}", DateTime.Now.Day, DateTime.Now.Month);
			MissionsManager.Instance().ProgressMissions(MissionGoal.DAYS, 1);
		}
	}

	/// <summary>
	/// Flips the flag and sets the global listener volume to 1 or 0. The choice is stored at the
	/// next SaveGameData.
	/// </summary>
	public static void ToggleSound()
	{
		soundOn = !soundOn;

		if (soundOn)
			AudioListener.volume = 1;
		else
			AudioListener.volume = 0;
	}

	/// <summary>
	/// Linear search over fbFriends, whose entries should be Dictionary&lt;string, object&gt; with
	/// a string "id". Other entry types are skipped, and null is returned when no id matches.
	/// </summary>
	public static object GetFriend(string friendId)
	{
		foreach (object friend in fbFriends)
		{
			Dictionary<string, object> dicFriend = friend as Dictionary<string, object>;
			if (dicFriend == null)
				continue;

			if (friendId == (string)dicFriend["id"])
				return friend;
		}

		return null;
	}

	public static void CallUIRedraw()
	{
		FaceBookManager.Instance().RedrawUI();
	}

	/// <summary>
	/// Each value replaces its field default only when its key exists; coinDouble and runsCount
	/// fall back to 0 instead. The booleans read as on only for a stored 1.
	/// </summary>
	void LoadGameData()
	{
		if (PlayerPrefs.HasKey("lastDate"))
		{
			lastDate = PlayerPrefs.GetString("lastDate");
		}

		if (PlayerPrefs.HasKey("selectedCharacter"))
		{
			selectedCharacter = PlayerPrefs.GetString("selectedCharacter");
		}

		if (PlayerPrefs.HasKey("selectedVehicle"))
		{
			selectedVehicle = PlayerPrefs.GetString("selectedVehicle");
		}

		if (PlayerPrefs.HasKey("highScore"))
		{
			highScore = PlayerPrefs.GetInt("highScore");
		}

		if (PlayerPrefs.HasKey("rocketLevel"))
		{
			rocketLevel = PlayerPrefs.GetInt("rocketLevel");
		}

		if (PlayerPrefs.HasKey("shieldLevel"))
		{
			shieldLevel = PlayerPrefs.GetInt("shieldLevel");
		}

		if (PlayerPrefs.HasKey("magnetLevel"))
		{
			magnetLevel = PlayerPrefs.GetInt("magnetLevel");
		}

		coinDouble = PlayerPrefs.GetInt("coinDouble", 0);

		if (PlayerPrefs.HasKey("coinCount"))
		{
			coinCount = PlayerPrefs.GetInt("coinCount");
		}

		if (PlayerPrefs.HasKey("keyCount"))
		{
			keyCount = PlayerPrefs.GetInt("keyCount");
		}

		if (PlayerPrefs.HasKey("soundOn"))
		{
			soundOn = PlayerPrefs.GetInt("soundOn") == 1;
		}

		if (PlayerPrefs.HasKey("musicOn"))
		{
			musicOn = PlayerPrefs.GetInt("musicOn") == 1;
		}
		runsCount = PlayerPrefs.GetInt("runsCount", 0);
	}

	///	Metodo para guardar los datos en la tabla del sistema
	public static void SaveGameData()
	{
		PlayerPrefs.SetString("selectedCharacter", selectedCharacter);
		PlayerPrefs.SetString("selectedVehicle", selectedVehicle);
		PlayerPrefs.SetInt("highScore", highScore);
		PlayerPrefs.SetInt("rocketLevel", rocketLevel);
		PlayerPrefs.SetInt("shieldLevel", shieldLevel);
		PlayerPrefs.SetInt("magnetLevel", magnetLevel);
		PlayerPrefs.SetInt("coinDouble", coinDouble);
		PlayerPrefs.SetInt("coinCount", coinCount);
		PlayerPrefs.SetInt("keyCount", keyCount);
		PlayerPrefs.SetInt("soundOn", soundOn ? 1 : 0);
		PlayerPrefs.SetInt("musicOn", musicOn ? 1 : 0);
		PlayerPrefs.SetString("lastDate", lastDate);
		PlayerPrefs.SetInt("runsCount", runsCount);

		// Flushes to storage all keys written above, plus any other pending PlayerPrefs changes
		// such as those from LoadedObject.Unlock.
		PlayerPrefs.Save();
	}

	void OnApplicationPause(bool pausing)
	{
		// Saves only on entering the pause, not on resuming.
		if (pausing)
		{
			SaveGameData();
		}
	}

	void OnApplicationQuit()
	{
		SaveGameData();
	}

	/// <summary>
	/// Records scr as the last score and returns true only when it strictly beats highScore. The
	/// leaderboard receives the best score, not scr: with highScore 500, scr 700 reports 700 and
	/// returns true, while scr 400 reports 500 and returns false. The backend post happens only for
	/// a new best while logged in, and nothing is saved here.
	/// </summary>
	public static bool SubmitHighScore(int scr)
	{
		score = scr;

		if (score > highScore)
		{
			highScore = score;

			if (FaceBookManager.Instance().IsLoggedIn())
			{
				ScoresBackEnd.Instance().PostScore(fbUserId, highScore);
			}

			LeaderboardManager.ReportScore(highScore);
			return true;
		}

		LeaderboardManager.ReportScore(highScore);
		return false;
	}

	/// <summary>
	/// Deducts only when the balance covers the cost, so it cannot go negative; 100 coins buying a
	/// 100-coin item leaves 0 and returns true. On failure, the menu plays its shortage animation,
	/// where true means coins. The new balance is not saved here.
	/// </summary>
	public static bool SpendCoins(int numCoins)
	{
		if (coinCount >= numCoins)
		{
			coinCount -= numCoins;
			if (CurrencyUI.Instance() != null)
			{
				CurrencyUI.Instance().UpdateUI();
			}
			return true;
		}

		if (MenusManager.Instance() != null)
		{
			MenusManager.Instance().PlayNotEnoughCoinsAnim(true);
		}
		return false;
	}

	/// <summary>
	/// Follows the same rule as SpendCoins but for keys; passing false to PlayNotEnoughCoinsAnim
	/// marks a key shortage.
	/// </summary>
	public static bool SpendKeys(int numKeys)
	{
		if (keyCount >= numKeys)
		{
			keyCount -= numKeys;
			if (CurrencyUI.Instance() != null)
			{
				CurrencyUI.Instance().UpdateUI();
			}
			return true;
		}

		if (MenusManager.Instance() != null)
		{
			MenusManager.Instance().PlayNotEnoughCoinsAnim(false);
		}
		return false;
	}

	/// <summary>
	/// Check if music is enabled.
	/// </summary>
	public static bool MusicIsEnabled()
	{
		// Reports the AudioSource mute state, not musicOn, and returns false when there is no
		// MusicManager or AudioSource.
		if (musicManager == null) { return false; }

		AudioSource source = musicManager.GetComponent<AudioSource>();
		if (source == null || source.mute) { return false; }
		
		return true;
	}

	public static void EnableMusic()
	{
		// Unmutes the source when one can be found, but sets musicOn either way, so the saved
		// setting changes even without a MusicManager.
		if (musicManager != null)
		{
			AudioSource source = musicManager.GetComponent<AudioSource>();
			if (source != null)
			{
				source.mute = false;
			}
		}

		musicOn = true;
	}

	public static void DisableMusic()
	{
		if (musicManager != null)
		{
			AudioSource source = musicManager.GetComponent<AudioSource>();
			if (source != null)
			{
				source.mute = true;
			}
		}

		musicOn = false;
	}

	public static void ToggleMusic()
	{
		// Without a MusicManager or AudioSource, MusicIsEnabled returns false, so this then takes
		// the EnableMusic branch.
		if (MusicIsEnabled())
		{
			DisableMusic();
		}
		else
		{
			EnableMusic();
		}
	}

	void Update()
	{
		// Keyboard shortcuts, checked every frame: M turns music on and N turns it off.
		if (Input.GetKeyDown(KeyCode.M))
		{
			EnableMusic();
		}

		if (Input.GetKeyDown(KeyCode.N))
		{
			DisableMusic();
		}
	}
}
