using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The main menus scene. Instance() is null outside it: the static outlives the scene, but the
/// destroyed manager compares equal to null.
/// </summary>
public class MenusManager : MonoBehaviour
{
	[SerializeField]
	private Transform characterSpot;
	[SerializeField]
	private Transform vehicleSpot;
	[SerializeField]
	private GameObject introMenu;
	[SerializeField]
	private CharacterMenu characterMenu;
	[SerializeField]
	private GameObject rewardAdMenu;
	[SerializeField]
	private GameObject fbLogin;
	[SerializeField]
	private HighScoresList highScoresList;
	[SerializeField]
	private Animation notEnoughCoinsAnim;
	[SerializeField]
	private Animation notEnoughKeysAnim;

	private static MenusManager menusManager;
	// Set by OpenIntroSceneWithStore so the next menus scene opens the store once it starts.
	private static bool openStore;

	private GameObject currentCharacter;
	private GameObject currentVehicle;

	public static MenusManager Instance()
	{
		return menusManager;
	}

	void Awake()
	{
		menusManager = this;
	}

	void Start()
	{
		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.INTRO);
		LoadCurrentCharacter();
		LoadCurrentVehicle();
		UpdateFbUi();
		if (openStore)
		{
			openStore = false;
			StartCoroutine(OpenStore());
		}
	}

	/// <summary>
	/// Waits a frame so the character menu has run its own Start before it is opened.
	/// </summary>
	private IEnumerator OpenStore()
	{
		yield return null;
		introMenu.SetActive(false);
		characterMenu.OpenMenu();
	}

	public static void OpenIntroSceneWithStore()
	{
		openStore = true;
		SceneManager.LoadScene("MainMenus");
	}

	public void OnPlay()
	{
		MusicManager.Instance().PlayStartTransition();
		SceneManager.LoadScene("Gameplay");
	}

	public void GetCoins(int num)
	{
		GameData.GetCoins(num);
		CurrencyUI.Instance().UpdateUI();
	}

	public void OpenRewardAdMenu()
	{
		rewardAdMenu.SetActive(true);
	}

	/// <summary>
	/// true plays the coins animation, false the keys one.
	/// </summary>
	public void PlayNotEnoughCoinsAnim(bool coins)
	{
		if (coins)
		{
			notEnoughCoinsAnim.Play();
		}
		else
		{
			notEnoughKeysAnim.Play();
		}
	}

	public void UpdateFbUi()
	{
		if (FaceBookManager.Instance() == null)
		{
			return;
		}
		if (FaceBookManager.Instance().IsLoggedIn())
		{
			fbLogin.SetActive(false);
			highScoresList.LoadScores();
		}
		else
		{
			fbLogin.SetActive(true);
			highScoresList.HideScores();
		}
	}

	public void BackToIntroMenu()
	{
		characterMenu.CloseMenu();
		introMenu.SetActive(true);
	}

	public void LoadCurrentCharacter()
	{
		if (currentCharacter != null)
		{
			Destroy(currentCharacter);
		}
		currentCharacter = Character.Load(GameData.selectedCharacter).gameObject;
		PlaceAt(currentCharacter.transform, characterSpot);
	}

	public void LoadCurrentVehicle()
	{
		if (currentVehicle != null)
		{
			Destroy(currentVehicle);
		}
		currentVehicle = LoadedObject.Create("Prefabs/Vehicles/Menu", GameData.selectedVehicle).gameObject;
		PlaceAt(currentVehicle.transform, vehicleSpot);
	}

	private void PlaceAt(Transform t, Transform spot)
	{
		t.SetParent(spot, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}
}
