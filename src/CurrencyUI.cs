/*
 * Shows the player's coin and key counts, sizing the coin background to the number of digits and
 * replaying this object's animation on each refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyUI : MonoBehaviour {

    [SerializeField]
    Text coins;
    [SerializeField]
    Text keys;
    [SerializeField]
    Image coinBG;

    /// <summary>
    /// Set in Awake so other code can refresh the display through Instance.
    /// </summary>
    private static CurrencyUI currencyUI;
    private Animation anim;

    public static CurrencyUI Instance()
    {
        return currencyUI;
    }

    private void Awake()
    {
        currencyUI = this;
        anim = GetComponent<Animation>();
    }

    private void OnEnable()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        coins.text = GameData.coinCount.ToString();
        // Fill grows 0.08 per digit over a base of 0.2: 1234 coins has 4 digits and gives 0.52.
        coinBG.fillAmount = 0.08f * (Mathf.FloorToInt(Mathf.Log10(GameData.coinCount)) + 1) + 0.2f;
        // One digit gives 0.28, below the threshold, so it is raised to 0.3; two digits already
        // give 0.36.
        if(coinBG.fillAmount < 0.32f) {
            coinBG.fillAmount = 0.3f;
        }
        if(keys != null)
        {
            keys.text = GameData.keyCount.ToString();
        }
        if(anim != null)
        {
            anim.Play();
        }
    }

    // Update is called once per frame
    void Update () {
		
	}
}
