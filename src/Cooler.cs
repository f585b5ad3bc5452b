/*
 * Shows a prize cooler that is either ready to open or counting down, based on WizTimer. Start and
 * Update both reread WizTimer's prize state to set the animator, button, light beams and countdown
 * text. OpenCooler picks a coin amount into num, and GiveCoins pays it out and sets the next wait,
 * which grows with each open.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Cooler : MonoBehaviour {

	[SerializeField] private Animator anim;
	[SerializeField] private TextMesh[] coinCountText;
	[SerializeField] private Button button;
	[SerializeField] private Text timerText;
	[SerializeField] private GameObject lightBeams;

	/// <summary>
	/// Coin reward chosen in OpenCooler and read later by GiveCoins.
	/// </summary>
	int num;

	// Use this for initialization
	void Start () {
		if(WizTimer.Instance().PrizeAvailable()){
			anim.SetBool("waiting", false);
			button.enabled = true;
			lightBeams.SetActive(true);
			timerText.text = string.Empty;
			timerText.enabled = false;
		}else{
			anim.SetBool("waiting", true);
			button.enabled = false;
			lightBeams.SetActive(false);
			timerText.text = WizTimer.Instance().GetTimerString();
			timerText.enabled = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(WizTimer.Instance().PrizeAvailable()){
			// Timer sets "waiting" true at once, so "ready" fires only once per cycle; after 1 to
			// 3 real seconds it is cleared and fires again.
			if(anim.GetBool("waiting") == false){
				anim.SetTrigger("ready");
				StartCoroutine(Timer());
			}

			button.enabled = true;
			lightBeams.SetActive(true);
			timerText.text = string.Empty;
		}else{
			anim.SetBool("waiting", true);
			button.enabled = false;
			lightBeams.SetActive(false);
			timerText.text = WizTimer.Instance().GetTimerString();
		}
	}

	IEnumerator Timer(){
		anim.SetBool("waiting", true);
		yield return new WaitForSecondsRealtime(Random.Range(1f, 3f));
		anim.SetBool("waiting", false);
	}

	public void OpenCooler(){
		// The button goes at once, so a second tap while the coins are on their way opens nothing.
		if(!button.gameObject.activeSelf) return;
		button.gameObject.SetActive(false);
		Debug.Log("OPEN");
		anim.SetTrigger("open");
		// The integer Range excludes 27, so the reward is 120 to 260 in steps of 10.
		num = Random.Range(12, 27) * 10;
		foreach (var item in coinCountText)
		{
			item.text = num.ToString();
		}
		StartCoroutine(GiveCoins());
	}

	IEnumerator GiveCoins(){
		yield return new WaitForSeconds(2.5f);
		MenusManager.Instance().GetCoins(num);
		int coolersOpen = PlayerPrefs.GetInt("coolersOpen", 0);
		// Waits rise with each open: 3, 10, 25, 60, then 360 for every later open.
		if(coolersOpen == 0){
			WizTimer.Instance().SetNewPrizeTime(3f);
		} else if (coolersOpen == 1) {
			WizTimer.Instance().SetNewPrizeTime(10f);
		} else if (coolersOpen == 2) {
			WizTimer.Instance().SetNewPrizeTime(25f);
		} else if (coolersOpen == 3) {
			WizTimer.Instance().SetNewPrizeTime(60f);
		} else {
			WizTimer.Instance().SetNewPrizeTime(360f);
		}
		PlayerPrefs.SetInt("coolersOpen", coolersOpen + 1);
		button.gameObject.SetActive(false);
		timerText.enabled = false;
	}
}
