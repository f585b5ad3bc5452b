/*
 * Runs the free-keys menu. The watch button asks AdController for a FREE_KEYS rewarded ad. When it
 * finishes, AdController calls WatchedAnAd, which counts the view and shows the earned frame.
 * AcceptedKeys then grants keys and reveals the next frame. After three views no further ad can be
 * watched.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardAdMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject frame2;

    [SerializeField]
    private GameObject frame3;

    [SerializeField]
    private GameObject watchAdButton;

    [SerializeField]
    private GameObject frameNoMore;

    [SerializeField]
    private GameObject frameEarned;

    [SerializeField]
    private Text numKeys;

    [SerializeField]
    private AudioClip ching;

    [SerializeField]
    private GameObject freeKeysSign;

    [SerializeField]
    private GameObject backButton;

    public static RewardAdMenu rewardedAdMenu;
    /// <summary>
    /// Static, so the count carries over while the app runs. Nothing here saves it.
    /// </summary>
    public static int vidsWatched = 0;

    public static RewardAdMenu Instance()
    {
        return rewardedAdMenu;
    }

    /// <summary>
    /// An object without this component leaves the current instance unchanged.
    /// </summary>
    public static void SetInstance(GameObject instance)
    {
        RewardAdMenu temp = instance.GetComponent<RewardAdMenu>();
        if(temp != null)
        {
            rewardedAdMenu = temp;
        }
    }

    /// <summary>
    /// Each enable makes this object the static instance.
    /// </summary>
    void OnEnable()
    {
        rewardedAdMenu = this;
    }

    public void OpenMenu()
    {

    }

    public void CloseMenu()
    {
        backButton.SetActive(true);
    }

    public void PressedWatchedAd()
    {
        AdController.Instance().ShowRewardedVideo(AdController.RewardedPlacementType.FREE_KEYS);
    }

    //watched the ad, time to accept the keys!
    public void WatchedAnAd()
    {
        vidsWatched++;
        frameEarned.SetActive(true);
        backButton.SetActive(false);
        watchAdButton.SetActive(false);
        frame2.SetActive(false);
        frame3.SetActive(false);
        numKeys.text = string.Format("x{0}", vidsWatched);

        // From the third view on, the free-keys sign is hidden.
        if(vidsWatched >= 3)
        {
            freeKeysSign.SetActive(false);
        }

    }

    public void AcceptedKeys()
    {
        AudioSource2D.PlayClip(ching, 1f);
        // The key count equals the view count, so views one, two and three grant 1, 2 and 3 keys,
        // 6 in all.
        GameData.GetKeys(vidsWatched);
        frameEarned.SetActive(false);
        backButton.SetActive(true);
        watchAdButton.SetActive(true);

        if (vidsWatched == 1)
        {
            frame2.SetActive(true);
        }
        else if (vidsWatched == 2)
        {
            frame3.SetActive(true);
        }
        else if (vidsWatched >= 3)
        {
            frameNoMore.SetActive(true);
            watchAdButton.SetActive(false);
        }
    }
}
