/*
 * Shows Unity Ads through one persistent instance: interstitials on the "video" placement unless
 * no-ads was bought, and rewarded ads on the "rewardedVideo" placement. When a rewarded ad
 * finishes, the stored placement type picks which menu gets the reward. Audio is muted when an ad
 * is shown. The result callback turns it back up only while GameData.soundOn is set.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdController : MonoBehaviour
{
    private string gameId = "YOUR_UNITY_ADS_GAME_ID";

    /// <summary>
    /// Set in Awake. Instance returns null until some AdController has awoken, and the last one to
    /// wake replaces any earlier one.
    /// </summary>
    private static AdController adController;

    /// <summary>
    /// 0 lets ShowVideo show interstitials and 1 blocks them. Rewarded ads ignore this flag.
    /// </summary>
    public static int noAds;

    /// <summary>
    /// Static so the ad result callback can read which reward was asked for.
    /// </summary>
    static RewardedPlacementType rewardedType;

    public enum RewardedPlacementType
    {
        CONTINUE = 0,
        DEATH_MENU_COINS = 1,
        FREE_KEYS = 2,
        DOUBLE_COINS = 3,
        COUNT = 4 //leave this at the end, not a real type
    }

    void Awake ()
    {
        // Kept across scene loads so later scenes can still reach this instance.
        DontDestroyOnLoad(gameObject);
        adController = this;
        noAds = PlayerPrefs.GetInt("noAds", 0);
    }

    public static AdController Instance()
    {
        return adController;
    }

    void Start()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(gameId, true);
        }
    }

    void AdDone(ShowResult result)
    {
        if(GameData.soundOn)
        {
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Rewards are granted only for ShowResult.Finished. A skipped or failed ad only reaches
    /// AdDone.
    /// </summary>
    void RewardedVideoWatched(ShowResult result)
    {
        if(result == ShowResult.Finished)
        {
            if (rewardedType == RewardedPlacementType.CONTINUE)
            {
                ContinueMenu.Instance().RewardedAdWatched();
            }
            else if(rewardedType == RewardedPlacementType.DEATH_MENU_COINS)
            {
                DeathMenu.Instance().WatchedRewardedVideo();
            }
            else if (rewardedType == RewardedPlacementType.FREE_KEYS)
            {
                // The menu is opened first and then told the ad finished, so it shows its
                // earned-keys frame.
                MenusManager.Instance().OpenRewardAdMenu();
                RewardAdMenu.Instance().WatchedAnAd();
            }
            else if (rewardedType == RewardedPlacementType.DOUBLE_COINS)
            {
                DeathMenu.Instance().CoinDoubleAdDone();
            }

            // A finished rewarded ad also stores the current time and a zeroed death count on
            // DeathMenu.
            DeathMenu.lastInterstitialTime = Time.time;
            DeathMenu.lastInterstitialDeaths = 0;

            if (GameData.soundOn)
            {
                AudioListener.volume = 1;
            }      
        }
        AdDone(result);
    }

    public void ShowVideo()
    {
        // If the placement is not ready, nothing is shown and the volume is left unchanged.
        if (noAds == 0 && Advertisement.IsReady("video"))
        {
            var options = new ShowOptions();
            options.resultCallback = AdDone;
            Advertisement.Show("video", options);
            AudioListener.volume = 0;
        }

    }

    public static bool IsRewardedLoaded()
    {
        return Advertisement.IsReady("rewardedVideo");
    }

    public void ShowRewardedVideo(RewardedPlacementType type)
    {
        // This only logs. The readiness check below still decides whether an ad plays.
        if(!Advertisement.isInitialized)
        {
            Debug.Log("Unity Ads Not Initialized");
        }

        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions();
            options.resultCallback = RewardedVideoWatched;
            Advertisement.Show("rewardedVideo", options);
            AudioListener.volume = 0;

            // Stored only when an ad is shown, so a failed attempt leaves the previous type in
            // place.
            rewardedType = type;
        }
        else
        {
            Debug.Log("Rewarded Ad not ready");
        }
    }

    public void BoughtNoAds()
    {
        noAds = 1;
        Debug.Log("\nBought NoAds\n");
        // Saved at once so the purchase is still in force after a restart, when Awake reads it
        // back.
        PlayerPrefs.SetInt("noAds", 1);
        PlayerPrefs.Save();
    }
}
