/*
 * Drives the in-game HUD: coin and score text, the score multiplier, a tornado distance meter with
 * a car marker, the powerup meters, a mission sign, and three one-time tutorials that pause the
 * game. Awake stores the instance in a static field so other code can reach it. Each frame, Update
 * runs the step machine of at most one tutorial, and only when none is running does it refresh the
 * HUD through UpdateUI. Tutorial completion is kept in PlayerPrefs keys, and the tornado and
 * missions tutorials start only after the first tutorial's key exists. Mission events arrive
 * through MissionsManager delegates, which are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerHud : MonoBehaviour
{
    [SerializeField]
    private Text coins;
    [SerializeField]
    private Image coinBG;
    [SerializeField]
    private Text score;
    [SerializeField]
    private Image tornadoMeter;
    [SerializeField]
    private Image car;
    [SerializeField]
    private Color farColor;
    [SerializeField]
    private Color closeColor;
    [SerializeField]
    private Text missionsText;
    [SerializeField]
    private Text multiplierText;
    [SerializeField]
    private Animation missionSignAnim;
    [SerializeField]
    private Text missionText;
    [SerializeField]
    private Animator missionsTutorial;
    [SerializeField]
    private PowerupUIElement[] powerupUIElements;
    /// <summary>
    /// The car's starting local x is the full span of the meter, so a fill of 1 puts the car back
    /// at this x.
    /// </summary>
    private float meterLength;
    /// <summary>
    /// The starting positions of the meter and the car; UpdateUI keeps their y and z and rewrites
    /// only x.
    /// </summary>
    private Vector3 tornadoVec;
    private Vector3 carVec;

    // Tutorial stuff
    [SerializeField]
    private Animator tutorialAnim;
    [SerializeField]
    private Animator tornadoTutorialAnim;
    [SerializeField]
    private Text tutorialText;
    private bool runningTutorial;
    private int tutorialStep;
    private float tutorialStepTime;
    /// <summary>
    /// Each tutorial has a running flag, a current step and the seconds spent in that step; the
    /// elapsed time resets to 0 on every advance.
    /// </summary>
    private float elapsedTutorialStep;
    private bool runningTornadoTutorial;
    private int tornadoTutorialStep;
    private float tornadoTutorialStepTime;
    private float elapsedTornadoTutorialStep;
    private bool runningMissionsTutorial;
    private int missionsTutorialStep;
    private float missionsTutorialStepTime;
    private float elapsedMissionsTutorialStep;

    /// <summary>
    /// Holds whichever instance ran Awake most recently.
    /// </summary>
    private static PlayerHud playerHud;

    void Awake()
    {
        playerHud = this;
    }

    public static PlayerHud Instance()
    {
        return playerHud;
    }

    // Use this for initialization
    void Start()
    {
        // This is read in Start, which runs before the first Update, so UpdateUI never uses the
        // default of zero.
        meterLength = car.transform.localPosition.x;
        carVec = car.transform.localPosition;
        tornadoVec = tornadoMeter.transform.localPosition;
    }

    public void DoTutorial()
    {
        // The tutorial animator object is shown even when the tutorial was already done and the
        // method returns below.
        tutorialAnim.gameObject.SetActive(true);

        if (PlayerPrefs.HasKey("hasDoneTutorial"))
        {
            return;
        }

        // Don't start it if one is already running
        if (runningTutorial || runningTornadoTutorial || runningMissionsTutorial)
        {
            return;
        }

        tutorialStep = 0;
        tutorialStepTime = Time.unscaledTime;
        elapsedTutorialStep = 0;
        runningTutorial = true;
        tutorialAnim.SetTrigger("tutorial");
        // The game stays paused until Update reaches step 2 and unpauses.
        GameController.Pause();
    }

    public void DoTornadoTutorial()
    {
        // Runs only once the first tutorial is stored as done and this one has not been.
        if (!PlayerPrefs.HasKey("hasDoneTutorial") || 
            PlayerPrefs.HasKey("hasDoneTornadoTutorial"))
        {
            return;
        }

        // Don't start it if one is already running
        if (runningTutorial || runningTornadoTutorial || runningMissionsTutorial)
        {
            return;
        }

        tornadoTutorialStep = 0;
        tornadoTutorialStepTime = Time.unscaledTime;
        elapsedTornadoTutorialStep = 0;
        runningTornadoTutorial = true;
        tornadoTutorialAnim.enabled = true;
        tornadoTutorialAnim.SetTrigger("tutorial");
        tutorialText.enabled = true;
        tutorialText.text = "Crashes will slow you down.\nDon't let the tornado catch up!";
        GameController.Pause();
    }

    public void DoMissionsTutorial()
    {
        if (!PlayerPrefs.HasKey("hasDoneTutorial") ||
            PlayerPrefs.HasKey("hasDoneMissionsTutorial"))
        {
            return;
        }

        // Don't start it if one is already running
        if (runningTutorial || runningTornadoTutorial || runningMissionsTutorial)
        {
            return;
        }

        missionsTutorialStep = 0;
        missionsTutorialStepTime = Time.unscaledTime;
        elapsedMissionsTutorialStep = 0;
        runningMissionsTutorial = true;
        tutorialText.enabled = true;
        missionsTutorial.gameObject.SetActive(true);
        tutorialText.text = "Press to see Missions List";
        GameController.Pause();
    }

    public void AdvanceTutorialViaButton()
    {
        if (!runningTutorial)
        {
            return;
        }
        // Presses in the first 0.1 s of a step are ignored; a press after that during step 0 skips
        // the rest of the 4-second wait.
        if (elapsedTutorialStep >= 0.1f)
        {           
            AdvanceTutorial();  
        }
    }

    private void AdvanceTutorial()
    {
        if (!runningTutorial)
        {
            return;
        }
        tutorialStep++;
        elapsedTutorialStep = 0;
    }

    private void AdvanceTornadoTutorial()
    {
        if (!runningTornadoTutorial)
        {
            return;
        }
        tornadoTutorialStep++;
        elapsedTornadoTutorialStep = 0;
    }

    // Return: 0 -> No tutorial
    // Return: 1 -> Tutorial progressed
    // Return: 2 -> Tutorial not progressed
    public int AdvanceMissionsTutorialViaButton()
    {
        // Returns 1 only when the missions tutorial is at step 0 or 1 and that step has lasted at
        // least 0.1 s; Update times steps 2 to 4, so presses then return 2.
        if (!runningMissionsTutorial)
        {
            return 0;
        }
        if (runningTutorial || runningTornadoTutorial)
        {
            return 2;
        }
        if (missionsTutorialStep != 0 && missionsTutorialStep != 1)
        {
            return 2;
        }
        if (elapsedMissionsTutorialStep >= 0.1f)
        {
            AdvanceMissionsTutorial();
            return 1;
        }
        return 2;
    }

    private void AdvanceMissionsTutorial()
    {
        if (!runningMissionsTutorial)
        {
            return;
        }
        missionsTutorialStep++;
        elapsedMissionsTutorialStep = 0;
    }

    // Update is called once per frame
    private void Update()
    {
        // The branches are exclusive, so the HUD is not refreshed on any frame a tutorial is
        // running.
        if (runningTutorial)
        {
            // Unscaled delta time ignores Time.timeScale, so the step timer keeps counting however
            // GameController.Pause treats game time.
            elapsedTutorialStep += Time.unscaledDeltaTime;
            switch (tutorialStep)
            {
                case 0:
                {
                    if (elapsedTutorialStep >= 4f)
                    {                        
                        AdvanceTutorial();
                    }
                }
                break;
                
                // Step 1 lasts one frame: the fade is triggered, and the next frame runs step 2.
                // With no button press the whole tutorial takes about 4 s plus two frames.
                case 1:
                {
                    tutorialAnim.SetTrigger("textFade");
                    AdvanceTutorial();
                }
                break;

                case 2:
                {
                    // Clearing the flag first means the next frame goes back to UpdateUI, and the
                    // saved key stops DoTutorial from running it again.
                    runningTutorial = false;
                    PlayerPrefs.SetInt("hasDoneTutorial", 1);
                    GameController.Unpause();
                }
                break;
            }
        }
        else if (runningTornadoTutorial)
        {
            elapsedTornadoTutorialStep += Time.unscaledDeltaTime;
            switch (tornadoTutorialStep)
            {
                case 0:
                {
                    if (elapsedTornadoTutorialStep >= 4f)
                    {                       
                        AdvanceTornadoTutorial();                        
                    }
                }
                break;

                case 1:
                {
                    // After the 4-second step the text is hidden, and step 2 finishes on the next
                    // frame.
                    tutorialText.enabled = false;
                    AdvanceTornadoTutorial();
                }
                break;

                case 2:
                {
                    runningTornadoTutorial = false;
                    PlayerPrefs.SetInt("hasDoneTornadoTutorial", 1);
                    GameController.Unpause();
                    tornadoTutorialAnim.enabled = false;
                }
                break;
            }
        }
        else if (runningMissionsTutorial)
        {
            elapsedMissionsTutorialStep += Time.unscaledDeltaTime;            
            switch (missionsTutorialStep)
            {
                case 0:
                {
                    // Steps 0 and 1 never advance here; only AdvanceMissionsTutorialViaButton
                    // moves them on. Step 1 hides the text and the tutorial object until a second
                    // press.
                    tutorialText.enabled = true;
                }
                break;

                case 1:
                {
                    tutorialText.enabled = false;
                    missionsTutorial.gameObject.SetActive(false);
                }
                break;

                case 2:
                {
                    // Step 2 shows the second message, restarts the tutorial animator, and moves
                    // straight to the timed step 3.
                    tutorialText.enabled = true;
                    tutorialText.text = "Completing mission sets will\nincrease your score multiplier";
                    missionsTutorial.gameObject.SetActive(true);
                    missionsTutorial.SetTrigger("tutorial");
                    AdvanceMissionsTutorial();                    
                }
                break;

                case 3:
                {
                    // Counted from entry into step 3, because AdvanceMissionsTutorial reset the
                    // elapsed time.
                    if (elapsedMissionsTutorialStep >= 5)
                    {
                        AdvanceMissionsTutorial();                        
                    }   
                }
                break;

                case 4:
                {
                    runningMissionsTutorial = false;
                    tutorialText.enabled = false;
                    missionsTutorial.gameObject.SetActive(false);
                    PlayerPrefs.SetInt("hasDoneMissionsTutorial", 1);
                    GameController.Unpause();
                }
                break;
            }
        }
        else
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// This is the last value passed to SetTornadoFill; UpdateUI raises it to at least 0.14 in
    /// place.
    /// </summary>
    private float fill;
    public void SetTornadoFill(float fill)
    {
        this.fill = fill;
    }

    /// <summary>
    /// Updates every element whose type matches. A positive t activates a hidden element, and its
    /// OnEnable plays the in-animation. A t of zero or below only sets the meter, which makes the
    /// element play its out-animation, and a hidden element stays hidden.
    /// </summary>
    public void UpdatePowerupUI(Pickup.PickupType pickupType, float t)
    {
        foreach (PowerupUIElement element in powerupUIElements)
        {
            if (element.pickupType == pickupType)
            {
                if (t <= 0)
                {
                    element.SetMeter(t);                    
                }
                else
                {
                    if (!element.gameObject.activeSelf)
                    {
                        element.gameObject.SetActive(true);
                    }
                    element.SetMeter(t);
                }
            }
        }
    }

    public void UpdateUI()
    {
        coins.text = GameData.gamePlayCoins.ToString();
        // The background grows 0.08 per decimal digit. For 250 coins, Log10 is about 2.4, the
        // ceiling is 3, and the fill is 0.44. For 1 to 10 coins the result is below 0.32 and is
        // replaced by 0.3; for 11 it is 0.36.
        coinBG.fillAmount = 0.08f * Mathf.CeilToInt(Mathf.Log10(GameData.gamePlayCoins)) + 0.2f;
        if (coinBG.fillAmount < 0.32f)
        {
            coinBG.fillAmount = 0.3f;
        }
        score.text = GameData.gamePlayScore.ToString();
        LayoutElement le = score.GetComponent<LayoutElement>();
        if (le != null)
        {
            // minWidth is set to at least the current width, so the score box can widen but not
            // shrink as the number changes.
            le.minWidth = Mathf.Max(score.rectTransform.rect.width, le.preferredWidth);
        }
        multiplierText.text = MissionsManager.multiplier.ToString() + "x";
        // The minimum keeps a sliver of meter visible; there is no upper clamp.
        if (fill < 0.14f)
        {
            fill = 0.14f;
        }        
        tornadoMeter.fillAmount = fill;
        // The meter image shifts left by half the filled span while the car moves right. With
        // meterLength 200 and fill 0.5, the meter sits at x -50 and the car at x 100.
        tornadoMeter.rectTransform.localPosition = new Vector3(-fill * meterLength / 2, tornadoVec.y, tornadoVec.z);
        car.rectTransform.localPosition = new Vector3(fill * meterLength, carVec.y, carVec.z);
        // Fill 0 gives closeColor and fill 1 gives farColor.
        tornadoMeter.color = Color.Lerp(closeColor, farColor, fill);
    }

    public void SetCarPitch(float pitch)
    {
        // This sets the world rotation about z to pitch degrees and replaces any rotation
        // inherited from the parent.
        car.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, pitch));
    }

    void DrawMissions(MissionsManager.Mission[] activeMissions, MissionsManager.Mission[] updatedMissions)
    {
        // Rebuilds the whole list on every progress event, one active mission per line, each line
        // ending in a newline.
        string ret = string.Empty;
        foreach (MissionsManager.Mission m in activeMissions)
        {
            ret += m.Stringify(true) + "\n";
        }
        missionsText.text = ret;
    }

    /// <summary>
    /// Only one sign plays at a time. Set when the sign starts and cleared only by ReleaseSign;
    /// events that arrive meanwhile are dropped, not queued.
    /// </summary>
    private bool signInUse = false;
    public void ReleaseSign()
    {
        signInUse = false;
    }

    void MissionsUpdated(MissionsManager.Mission[] activeMissions, MissionsManager.Mission[] updatedMissions)
    {
        if (signInUse)
            return;
        // Only the first completed mission in the updated list is announced.
        foreach (MissionsManager.Mission m in updatedMissions)
        {
            if (m.IsCompleted())
            {
                missionText.text = "Mission completed: " + m.Stringify(false);
                signInUse = true;
                missionSignAnim.Play();
                return;
            }
        }
    }

    void MissionSetComplete(bool increasedMultiplier)
    {
        if (signInUse)
            return;
        if (increasedMultiplier)
        {
            missionText.text = "Mission set complete: " + MissionsManager.multiplier.ToString() + "x multipler!";
        }
        else
        {
            missionText.text = "Mission set complete: free loot box!";
        }
        signInUse = true;
        missionSignAnim.Play();
    }

    void OnEnable()
    {
        MissionsManager.Instance().missionProgressDelegate += DrawMissions;
        MissionsManager.Instance().missionProgressDelegate += MissionsUpdated;
        MissionsManager.Instance().missionSetCompleteDelegate += MissionSetComplete;
        // Called after subscribing, so any callbacks it raises reach the handlers above.
        MissionsManager.Instance().RefreshMissions();
    }

    void OnDisable()
    {
        // These must mirror OnEnable's subscriptions, or a disabled HUD keeps receiving mission
        // events.
        MissionsManager.Instance().missionProgressDelegate -= DrawMissions;
        MissionsManager.Instance().missionProgressDelegate -= MissionsUpdated;
        MissionsManager.Instance().missionSetCompleteDelegate -= MissionSetComplete;
    }
}
