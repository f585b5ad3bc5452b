/*
 * Drives the character and vehicle selection menu, which holds two submenus switched like tabs,
 * each with its own carousel of unlockable items. Opening always starts on the vehicle tab, and
 * the field activeMenu then decides which carousel the count text and select button act on.
 * Selecting an unlocked item stores it in GameData, reloads the model in the main menu and returns
 * to the intro menu; selecting a locked item hands its id to the purchaser instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterMenu : MonoBehaviour
{
    [SerializeField]
    private MenusManager mainMenu;
    [SerializeField]
    private GameObject characterSubmenu;
    [SerializeField]
    private GameObject vehicleSubmenu;
    [SerializeField]
    private Button vehicleButton;
    [SerializeField]
    private Button characterButton;
    [SerializeField]
    private DynamicLoader vehicleCarousel;
    [SerializeField]
    private DynamicLoader characterCarousel;
    [SerializeField]
    private Text countText;
    [SerializeField]
    private AudioClip selectClip;
    [SerializeField]
    private AudioClip purchaseClip;

    /// <summary>
    /// Set in Awake and returned by Instance, so Instance yields null until this component has
    /// awoken.
    /// </summary>
    public static CharacterMenu characterMenu;

    private Animation anim;
    private GameObject activeMenu;

    public static CharacterMenu Instance()
    {
        return characterMenu;
    }

    void Awake()
    {
        characterMenu = this;
    }

	// Use this for initialization
	void Start ()
    {
        anim = GetComponent<Animation>();
	}

    public void OpenMenu()
    {
        anim.PlayQueued("FadeIn");
        // Each open resets to the vehicle tab, whichever tab was showing when the menu closed.
        SetupVehicleSubmenu();
    }

    public void CloseMenu()
    {
        characterSubmenu.SetActive(false);
        vehicleSubmenu.SetActive(false);
        anim.PlayQueued("FadeOut");
    }

    public void CloseMenuNoFade()
    {
        characterSubmenu.SetActive(false);
        vehicleSubmenu.SetActive(false);
        // Hides the menu at once by zeroing the canvas group alpha instead of playing the fade
        // animation.
        GetComponent<CanvasGroup>().alpha = 0;
    }

    public void SetupCharacterSubMenu()
    {
        vehicleSubmenu.SetActive(false);
        characterSubmenu.SetActive(true);
        characterSubmenu.GetComponent<Animation>().Play();
        activeMenu = characterSubmenu;
        // The active tab's button is enlarged to 1.1 and disabled so it cannot be pressed again,
        // while the other is shrunk to 0.9 and enabled.
        vehicleButton.transform.localScale = new Vector3(.9f, .9f, .9f);
        characterButton.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        vehicleButton.enabled = true;
        characterButton.enabled = false;
    }

    public void SetupVehicleSubmenu()
    {
        vehicleSubmenu.SetActive(true);
        characterSubmenu.SetActive(false);
        vehicleSubmenu.GetComponent<Animation>().Play();
        activeMenu = vehicleSubmenu;
        vehicleButton.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        characterButton.transform.localScale = new Vector3(.9f, .9f, .9f);
        vehicleButton.enabled = false;
        characterButton.enabled = true;
    }

    public void InitializeCarousel()
    {
        // Any value other than the character submenu, including null before a tab is set, is
        // treated as the vehicle tab.
        if (activeMenu == characterSubmenu)
        {
            characterCarousel.SnapToObjWithID(GameData.selectedCharacter);
            // With 3 of 10 characters owned the text reads "3/10 Unlocked".
            countText.text = string.Format("{0}/{1} Unlocked", characterCarousel.GetNumObjOwned(), characterCarousel.GetNumObjects());
        }
        else
        {
            vehicleCarousel.SnapToObjWithID(GameData.selectedVehicle);
            countText.text = string.Format("{0}/{1} Unlocked", vehicleCarousel.GetNumObjOwned(), vehicleCarousel.GetNumObjects());
        }
    }

    public void UpdateUnlockCount()
    {
        if (activeMenu == characterSubmenu)
        {
            countText.text = string.Format("{0}/{1} Unlocked", characterCarousel.GetNumObjOwned(), characterCarousel.GetNumObjects());
        }
        else
        {
            countText.text = string.Format("{0}/{1} Unlocked", vehicleCarousel.GetNumObjOwned(), vehicleCarousel.GetNumObjects());
        }
    }

    public void SelectClicked(LoaderEntry e)
    {
        if (activeMenu == characterSubmenu)
        {
            // Stores the id as the selection before the main menu reloads the model, so the reload
            // shows the newly chosen character.
            if (e.obj.IsUnlocked())
            {
                GameData.selectedCharacter = e.obj.Id();
                mainMenu.LoadCurrentCharacter();
                e.SetUIUnlocked();
                AudioSource2D.PlayClip(selectClip);
                MenusManager.Instance().BackToIntroMenu();
            }
            else
            {
                // Locked items are not selected here; only the purchase is started.
                Purchaser.Instance().BuyUnlockable(e.obj.Id());
            }
        }
        else
        {
            if (e.obj.IsUnlocked())
            {
                GameData.selectedVehicle = e.obj.Id();
                mainMenu.LoadCurrentVehicle();
                e.SetUIUnlocked();
                AudioSource2D.PlayClip(selectClip);
                MenusManager.Instance().BackToIntroMenu();
            }
            else
            {
                Purchaser.Instance().BuyUnlockable(e.obj.Id());
            }
        }
    }
}
