/*
 * Drives the screen shown after the player dies. OnEnable does all the setup each time the menu
 * appears: it advances and saves the runs mission, fills the score and coin labels, submits the
 * high score, picks the prize box or the plain polaroid, paces interstitial ads with static
 * counters that outlive the menu, and chooses which arrow, button and panel to show. The other
 * public methods are UI, ad and purchase callbacks. The static Instance, set in Awake, lets other
 * code reach the most recently awakened menu.
 */
using AppAdvisory.social;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public class DeathMenu : MonoBehaviour {
    [SerializeField]
    private Animation titleScores, polaroid,
        prizeBoxAnim, prizeBoxMenuAnim;
    [SerializeField]
    private Image screenShot;
    [SerializeField]
    private Animation scoresSign;
    [SerializeField]
    private Text scoreTitle, gameScore, gameCoins, coinDoubleText;
    [SerializeField]
    private Text multiplierText;
    [SerializeField]
    private GameObject coinDoublerText, coinDoubleButton;
    [SerializeField]
    private Animation canvasGroup;
    [SerializeField]
    private GameObject fbLogin;
    [SerializeField]
    private AudioClip musicHit;
    [SerializeField]
    private GameObject loadingObj;
    [SerializeField]
    private BlurOptimized blur;
    [SerializeField]
    private Image highScoreBG;
    [SerializeField]
    private AudioClip chaChing, ching;
    [SerializeField]
    private CanvasGroup scoresView;
    [SerializeField]
    private MissionsList missions;
    [SerializeField]
    private GameObject prizeArrow, shareArrow,
        rewardedVideo, noAds, adsRemovedText;
    [SerializeField]
    private Animation coin20Anim;
    [SerializeField]
    private Transform leftButtons, rightbuttons;
    [SerializeField]
    private GameObject prizeCoinImage;
    [SerializeField]
    private Text prizePriceText;
    /// <summary>
    /// Set in Awake and returned by Instance; it stays null until a DeathMenu wakes.
    /// </summary>
    private static DeathMenu deathMenu;
    private bool showingPrize;
    /// <summary>
    /// Starting at -100 means the 120-second gap tested in OnEnable is already met once Time.time
    /// passes 20.
    /// </summary>
    public static float lastInterstitialTime = -100;
    /// <summary>
    /// Counts deaths since the last interstitial. Starting at 1 lets the second death raise it to 3
    /// and qualify.
    /// </summary>
    public static int lastInterstitialDeaths = 1;
    private const int prizeCost = 300;
    /// <summary>
    /// Captured in Awake so that OnEnable can undo the random 70-unit layout shift each time the
    /// menu opens.
    /// </summary>
    private Vector3 leftButtonsOrig, rightButtonsOrig;
    private static int numDeaths = 0;
    public static DeathMenu Instance()
    {
        return deathMenu;
    }

    void Awake() {
        deathMenu = this;
        leftButtonsOrig = leftButtons.localPosition;
        rightButtonsOrig = rightbuttons.localPosition;
    }

    public void OnEnable() {
        // progress missions toward our next run
        MissionsManager.Instance().ProgressMissions(
            MissionGoal.RUNS, 1);
        MissionsManager.Instance().SaveMissions();

        gameScore.text = GameData.gamePlayScore.ToString();
        gameCoins.text = GameData.gamePlayCoins.ToString();
        // A coinDouble of 1 shows the doubler label and an x4 multiplier; any other value shows
        // x2.
        if (GameData.coinDouble == 1) {
            coinDoublerText.SetActive(true);
            multiplierText.text = "x4";
        } else {
            coinDoublerText.SetActive(false);
            multiplierText.text = "x2";
        }
        coinDoubleText.text = string.Empty;

        // The double-coins button appears only when a rewarded ad is already loaded.
        if (AdController.IsRewardedLoaded()) {
            coinDoubleButton.SetActive(true);
        } else {
            coinDoubleButton.SetActive(false);
        }

		bool isNewHighScore =
            GameData.SubmitHighScore(GameData.gamePlayScore);

		if (isNewHighScore) {
			highScoreBG.enabled = true;
			scoreTitle.text = "NEW HIGH SCORE!";
			scoreTitle.gameObject.GetComponent<Animation> ().Play ();
		}
		else {
			highScoreBG.enabled = false;
			scoreTitle.text = "SCORE";
			scoreTitle.gameObject.GetComponent<Animation> ().Stop ();
		}

        // polaroid:
        if (MissionsManager.earnedFreePrize || GameData.coinCount >= prizeCost) {
            if (MissionsManager.earnedFreePrize) {
                prizeCoinImage.SetActive(false);
                prizePriceText.text = "Free!";
                prizePriceText.alignment = TextAnchor.MiddleCenter;
            } else {
                prizeCoinImage.SetActive(true);
                prizePriceText.text = prizeCost.ToString();
                prizePriceText.alignment = TextAnchor.MiddleRight;
            }
            showingPrize = true;
            prizeBoxAnim.Play("polaroidIn");
        } else {
            polaroid.Play("polaroidIn");
            showingPrize = false;
        }

        prizeArrow.SetActive(false);
        shareArrow.SetActive(false);
        rewardedVideo.SetActive(false);
        noAds.SetActive(false);
        adsRemovedText.SetActive(false);
        coin20Anim.gameObject.SetActive(false);
        // Positions are reset before the layout is chosen below, so the 70-unit offset never
        // stacks up across deaths.
        leftButtons.localPosition = leftButtonsOrig;
        rightbuttons.localPosition = rightButtonsOrig;

        ++numDeaths;
        ++lastInterstitialDeaths;

        // interstitial ad
        if (AdController.noAds == 0 &&
            DeathMenu.lastInterstitialDeaths > 2 &&
            Time.time - DeathMenu.lastInterstitialTime > 120) {
            AdController.Instance().ShowVideo();
            noAds.SetActive(true);
            DeathMenu.lastInterstitialTime = Time.time;
            DeathMenu.lastInterstitialDeaths = 0;
        }

        // what button do we show?
        if (MissionsManager.earnedFreePrize || GameData.coinCount >= prizeCost) {
            // got new prize to share
            if( ! noAds.activeSelf) prizeArrow.SetActive(true);
			OpenScoresMenu();
        } else if (isNewHighScore) {
            if (!noAds.activeSelf) shareArrow.SetActive(true);
			OpenScoresMenu ();
        }
        else if ((numDeaths + 2) % 3 == 0 && ! noAds.activeSelf) {
            rewardedVideo.SetActive(true);
        } else {
          // Random button layout
          leftButtons.localPosition = leftButtonsOrig + 
                        new Vector3(70.0f, 0.0f);
          rightbuttons.localPosition = rightButtonsOrig - 
                        new Vector3(70.0f, 0.0f);
          // About 70% of the time the missions panel opens instead of the scores.
          if (Random.value > 0.3f) {
                OpenMissionsMenu();
          } else {
                OpenScoresMenu();
          }
        }

		canvasGroup.Play("FadeIn");
		titleScores.Play ("deathTitleIn");
		scoresSign.Play ("deathScoresSignIn");

		AudioSource2D.PlayClip(musicHit, 1f);
    }

    /// <summary>
    /// Does nothing until a FaceBookManager exists. Otherwise it uses BroadcastMessage to send
    /// LoadScores or HideScores to this object and its children, depending on login state.
    /// </summary>
    public void UpdateFbUi () {
        if (FaceBookManager.Instance() == null) {
            return;
        }
		Debug.Log ("\nWIZ: UpdateFbUi in ScoresMenu\n");
		if (FaceBookManager.Instance ().IsLoggedIn ()) {
			fbLogin.SetActive (false);
			BroadcastMessage ("LoadScores");
		}
		else {
			fbLogin.SetActive (true);
			BroadcastMessage ("HideScores");
		}

	}

	public void FBLoginPressed () {
        var manager = FaceBookManager.Instance();
        manager.OnLoginClick();

	}

    /// <summary>
    /// Rewarded-ad callback. It grants gamePlayCoins a second time on top of the run's own coins,
    /// which is why the label shows twice the run's count. The data is saved right away.
    /// </summary>
    public void CoinDoubleAdDone () {
        if (GameData.coinDouble == 0) {
            coinDoubleText.text = "Coins Doubled!";
        } else {
            coinDoubleText.text = "Coins Doubled Again!";
        }
        coinDoubleButton.SetActive(false);
        GameData.GetCoins(GameData.gamePlayCoins);
        gameCoins.text = (GameData.gamePlayCoins * 2).ToString();
        CurrencyUI.Instance().UpdateUI();
        AudioSource2D.PlayClip(chaChing, 1f);
        GameData.SaveGameData();
    }

    public void DoubleCoinsPressed () {
        AdController.Instance().ShowRewardedVideo(
            AdController.RewardedPlacementType.DOUBLE_COINS);
    }

	public void OnPlay () {
		GameController.Instance ().Reset ();
	}


	/// <summary>
	/// Starts every exit animation, then ShowLoading waits for them to finish before leaving the
	/// scene.
	/// </summary>
	public void OnHome (bool toStore = false) {
		canvasGroup.Play ("FadeOut");
		titleScores.Play ("deathTitleOut");
		scoresSign.Play ("deathScoresSignOut");
        if (showingPrize) {
            prizeBoxAnim.Play("polaroidOut");
        } else {
            polaroid.Play("polaroidOut");
        }
        StartCoroutine (ShowLoading (toStore));
    }

	private IEnumerator ShowLoading (bool openStore = false) {
		// Waiting one length of the scores-sign clip lets the exit animations play out before the
		// blur, the loading indicator and the scene change.
		yield return new WaitForSeconds (scoresSign.clip.length);
		blur.enabled = true;

		loadingObj.SetActive (true);

		if (openStore) {
			MenusManager.OpenIntroSceneWithStore ();
		}
		else {
			SceneManager.LoadSceneAsync ("MainMenus");
		}
	}

    /// <summary>
    /// Coins are charged only when the prize was not free. Either way the free-prize flag is
    /// cleared, so a free prize is used only once.
    /// </summary>
    public void PrizeButtonPressed () {
        // play ChaCha sound
        AudioSource2D.PlayClip(chaChing, 1f);
        // anim title offscreen
        canvasGroup.Play("FadeOut");
        titleScores.Play("deathTitleOut");
        scoresSign.Play("deathScoresSignOut");
        // open prize box
        prizeBoxAnim.Play("PrizeBoxActivated");
        // anim prize menu in
        prizeBoxMenuAnim.Play("prizeMenuIn");
        // subtract coins or not
        if (MissionsManager.earnedFreePrize == false) GameData.SpendCoins(prizeCost);
        // no longer wins free prizes
        MissionsManager.earnedFreePrize = false;
    }

    public void PrizePlayButtonPressed () {
        prizeBoxAnim.Play("PrizeBoxOut");
        StartCoroutine(ShowLoading(false));
    }

    public void WatchAdPressed () {
        AdController.Instance().ShowRewardedVideo(
            AdController.RewardedPlacementType.DEATH_MENU_COINS);
    }

    /// <summary>
    /// Grants 50 coins and resets both interstitial counters, so another interstitial again needs
    /// three deaths and a 120-second gap.
    /// </summary>
    public void WatchedRewardedVideo () {
        coin20Anim.gameObject.SetActive(true);
        rewardedVideo.SetActive(false);
        coin20Anim.Play();
        GameData.GetCoins(50);
        CurrencyUI.Instance().UpdateUI();
        AudioSource2D.PlayClip(ching, 1f);
        lastInterstitialTime = Time.time;
        lastInterstitialDeaths = 0;
    }

    public void BuyNoAdsPressed () {
        Purchaser.Instance().BuyNoAds();
    }

    public void PurchasedNoAds () {
        noAds.SetActive(false);
        adsRemovedText.SetActive(true);
    }

    /// <summary>
    /// Hides the scores view through its CanvasGroup (alpha, input and raycasts) rather than
    /// deactivating it; OpenScoresMenu reverses each of these settings.
    /// </summary>
    public void OpenMissionsMenu () {
        scoresView.alpha = 0;
        scoresView.interactable = false;
        scoresView.blocksRaycasts = false;
        missions.gameObject.SetActive(true);
        missions.OpenMenu();
    }

    public void OpenScoresMenu () {
        scoresView.alpha = 1;
        scoresView.interactable = true;
        scoresView.blocksRaycasts = true;
        missions.gameObject.SetActive(false);
    }

    public void LeaderboardButtonPressed () {
        LeaderboardManager.ShowLeaderboardUI();
    }
}
