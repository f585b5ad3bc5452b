/*
 * Runs the continue countdown shown after the player dies, offering a continue paid with keys or,
 * on the first death, with a rewarded video. Enabling the menu starts the timer; Update drains the
 * meter and, once time runs out, plays the sign-out and fall animations. DoContinue undoes the
 * death scene and resumes the game only while the countdown is still running, and a watched ad
 * freezes the countdown so that window stays open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContinueMenu : MonoBehaviour {

    [SerializeField]
    Text keyText;
    [SerializeField]
    Text keyCostText;
    [SerializeField]
    Button keyButton;
    [SerializeField]
    Button vidButton;
    [SerializeField]
    Transform withVidSpot;
    [SerializeField]
    Transform withoutVidSpot;
    [SerializeField]
    float waitTime;
    [SerializeField]
    Image meter;
    [SerializeField]
    GameObject deathMenu;
    [SerializeField]
    GameObject deathSequenceObj;
    [SerializeField]
    CanvasGroup flash;
    [SerializeField]
    GameObject tornado;
    [SerializeField]
    Animation playerHUD;
    [SerializeField]
    Animation characterFall;
    [SerializeField]
    AudioSource countdownAudio;
    [SerializeField]
    GameObject letters;

    /// <summary>
    /// A negative time means no countdown is running; OnEnable sets it to 0 and timeout or a
    /// continue sets it back to -1.
    /// </summary>
    private float time = -1f;
    private bool watchingAd = false;
    public static ContinueMenu continueMenu;
    void Awake()
    {
        continueMenu = this;
    }
    public static ContinueMenu Instance()
    {
        return continueMenu;
    }

    private void OnEnable()
    {
        letters.SetActive(false);
        time = 0f;
        watchingAd = false;
        keyText.text = GameData.keyCount.ToString();
        // The key cost doubles per continue used: 1 for the first, then 2, 4, 8.
        keyCostText.text = Mathf.Pow(2f, GameData.continuesUsed).ToString();
        // The video option only appears when no continue has been used yet and an ad is loaded;
        // the key button moves to a separate spot when it is hidden.
        if (GameData.continuesUsed == 0 && AdController.IsRewardedLoaded())
        {
            keyButton.transform.position = withVidSpot.position;
            vidButton.gameObject.SetActive(true);
        }
        else
        {
            keyButton.transform.position = withoutVidSpot.position;
            vidButton.gameObject.SetActive(false);
        }
        GetComponent<Animation>().Play("continueSignIn");
        countdownAudio.Play();
    }

	// Update is called once per frame
	void Update () {
        // While an ad plays the timer does not advance, so the countdown cannot expire behind it.
        if (watchingAd)
        {
            return;
        }
        if (time >= 0f)
        {
            if (time < waitTime + 0.7f)
            {
                // The meter stays full for the first 0.7 seconds, then drains over waitTime; with
                // waitTime 5 at time 3.2 it shows 1 - 2.5 / 5 = 0.5.
                if (time > 0.7)
                {
                    meter.fillAmount = 1f - ((time -0.7f) / waitTime);
                }
            }
            else if (time >= waitTime + 0.7f)
            {
                // Resetting time here makes this branch run only once per countdown.
                time = -1f;
                GetComponent<Animation>().Play("continueSignOut");
                characterFall.Play("charFall");
                countdownAudio.Stop();
            }

            time += Time.deltaTime;
        }
    }

    public void OpenDeathMenu()
    {
        if (watchingAd)
        {
            return;
        }
        // A new high score first shows the letters for 3 seconds, timed in real time so a changed
        // timeScale does not stretch it.
        if (GameData.gamePlayScore > GameData.highScore)
        {
            StartCoroutine(HighScoreWait());
        }
        else
        {
            deathMenu.SetActive(true);
        }
    }

    IEnumerator HighScoreWait()
    {
        letters.SetActive(true);
        yield return new WaitForSecondsRealtime(3f);
        letters.SetActive(false);
        deathMenu.SetActive(true);
    }

    public void KeyContinuePressed()
    {
        // Keys are spent, and continues incremented, only while the countdown runs.
        if (time >= 0f && time < waitTime + 0.7f && GameData.SpendKeys(Mathf.FloorToInt(Mathf.Pow(2f, GameData.continuesUsed))))
        {
            // The cost was taken from the count before this increment, so the next continue costs
            // twice as much.
            GameData.continuesUsed++;
            DoContinue();
        }
    }

    public void RewardedAdPressed()
    {
        // The sign-in animation is only stopped when an ad is loaded, but the video is requested
        // either way.
        watchingAd = AdController.IsRewardedLoaded();
        if (watchingAd)
        {
            GetComponent<Animation>().Stop();
        }
        AdController.Instance().ShowRewardedVideo(AdController.RewardedPlacementType.CONTINUE);
    }

    public void RewardedAdWatched()
    {
        GameData.continuesUsed++;
        watchingAd = false;
        // Called while the countdown is frozen, so the time check in DoContinue still passes.
        DoContinue();
    }

    public void DoContinue()
    {
        if (time >= 0f && time < waitTime + 0.7f)
        {
            flash.alpha = 1;
            // Rewinding and sampling puts every death sequence animation back on its first frame
            // before the objects are hidden.
            foreach(Animation a in deathSequenceObj.GetComponentsInChildren<Animation>()) {
                a.Rewind();
                a.Sample();
            }
            playerHUD.Play("FadeIn");
            tornado.SetActive(false);
            deathSequenceObj.GetComponent<DeathScene>().UnparentCharacter();
            deathSequenceObj.SetActive(false);
            GameController.Instance().Continue();
            time = -1f;
            GetComponent<Animation>().Rewind();
            gameObject.SetActive(false);
            // The meter is refilled for the next death, after the menu itself has been
            // deactivated.
            meter.fillAmount = 1f;
        }
    }
}
