/*
 * Runs a loot-box opening. It picks a prize type, triggers the box explosion, and 1.5 s later
 * either grants three keys or shows a vehicle or character model, unlocking it if it is locked.
 * The very first open always gives the tractor vehicle, and later opens pick a type at random. A
 * count of opens that produced an item already unlocked is saved in PlayerPrefs; from three on,
 * the model comes from CreateRandom instead of CreateUniqueRandom. PlayButtonPressed selects the
 * won item and hands control back to the death menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrizeBox : MonoBehaviour
{
    [SerializeField]
    private Transform charTrans;
    [SerializeField]
    private Transform vehicleTrans;
    [SerializeField]
    private Animation prizeStuff;
    [SerializeField]
    private Text prizeTitle;

    [SerializeField]
    private GameObject keys;

    [SerializeField]
    private DeathMenu deathMenu;

    /// <summary>
    /// Loaded in Start and saved in OnDisable under the same key string, so both spellings must
    /// stay identical.
    /// </summary>
    private int numUnsuccessfulOpens;
    /// <summary>
    /// 1 once the first open has happened; OpenPrize checks this field, not the PlayerPrefs key.
    /// </summary>
    private int firstOpenDone;
    private LoadedObject loadedObj;
    [SerializeField]
    private Animator prizeBox;

    [SerializeField]
    private GameObject radialLight;

    [SerializeField]
    private AudioClip prizeSound;

    private PrizeType prizeType;

    enum PrizeType
    {
        CAR,
        CHARACTER,
        KEY
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("numUnsuccessfullOpens"))
        {
            numUnsuccessfulOpens = PlayerPrefs.GetInt("numUnsuccessfullOpens");
        }
        if (PlayerPrefs.HasKey("firstOpenDone"))
        {
            firstOpenDone = 1;
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        PlayerPrefs.SetInt("numUnsuccessfullOpens", numUnsuccessfulOpens);
    }

    /// <summary>
    /// Never cleared in this class, so each component opens at most once.
    /// </summary>
    private bool isOpened = false;
    public void OpenPrize()
    {
        if (isOpened)
            return;
        isOpened = true;
        if (firstOpenDone == 0)
        {
            prizeType = PrizeType.CAR;
        }
        else
        {
            // The integer Random.Range excludes its maximum, giving 0, 1 or 2, so car, character
            // and keys are each picked with chance one in three.
            prizeType = (PrizeType)Random.Range(0, 3);
        }
        prizeBox.SetTrigger("explode");
        StartCoroutine(GivePrize());
    }

    IEnumerator GivePrize()
    {
        yield return new WaitForSeconds(1.5f);
        if (prizeType == PrizeType.KEY)
        {
            prizeTitle.text = "3 Keys";
            keys.SetActive(true);
            GameData.GetKeys(3);
            AudioSource2D.PlayClip(prizeSound, 1);
        }
        else
        {
            keys.SetActive(false);
            if (firstOpenDone == 0)
            {
                // prizeType is CAR on the first open, so this id is looked up under the vehicle
                // prefabs. Only the PlayerPrefs key is set here; the field stays 0 until the next
                // Start.
                LoadObj(false, "vehicle_tractor");
                PlayerPrefs.SetInt("firstOpenDone", 1);
            }
            else
            {
                LoadObj(numUnsuccessfulOpens >= 3);
            }
            prizeTitle.text = loadedObj.title;
            // A duplicate counts as unsuccessful: the radial light is hidden, no sound plays, and
            // the counter rises toward the threshold of 3.
            if (loadedObj.IsUnlocked())
            {
                radialLight.SetActive(false);
                ++numUnsuccessfulOpens;
            }
            else
            {
                loadedObj.Unlock();
                // Unlocking something new resets the count, so the unique picker is used again.
                numUnsuccessfulOpens = 0;
                AudioSource2D.PlayClip(prizeSound, 1);
            }
        }
        prizeStuff.Play();
        GetComponent<Animation>().Play("prizesIn");
    }

    public void PlayButtonPressed()
    {
        // Key prizes change no selection.
        if (prizeType == PrizeType.CAR)
        {
            GameData.selectedVehicle = loadedObj.Id();
        }
        else if (prizeType == PrizeType.CHARACTER)
        {
            GameData.selectedCharacter = loadedObj.Id();
        }
        GetComponent<Animation>().Play("prizesOut");
        deathMenu.PrizePlayButtonPressed();
    }

    public void LoadObj(bool random, string id = "")
    {
        if (loadedObj != null)
        {
            // Any model shown earlier is destroyed before the new one is created.
            Destroy(loadedObj.gameObject);
        }
        // Both CAR and KEY use the vehicle path; only CHARACTER uses the character prefabs.
        if (id != string.Empty)
        {
            loadedObj = LoadedObject.Create((prizeType == PrizeType.CHARACTER) ? "Prefabs/Characters" : "Prefabs/Vehicles/Menu", id);
        }
        else if (random)
        {
            loadedObj = LoadedObject.CreateRandom((prizeType == PrizeType.CHARACTER) ? "Prefabs/Characters" : "Prefabs/Vehicles/Menu");
        }
        else
        {
            loadedObj = LoadedObject.CreateUniqueRandom((prizeType == PrizeType.CHARACTER) ? "Prefabs/Characters" : "Prefabs/Vehicles/Menu");
        }
        loadedObj.transform.SetParent((prizeType == PrizeType.CHARACTER) ? charTrans : vehicleTrans);
        loadedObj.transform.localPosition = Vector3.zero;
        // The model is parented to the matching anchor and reset there; vehicles are tilted -2
        // degrees about z. The whole hierarchy is then moved to the UI layer.
        loadedObj.transform.localRotation = Quaternion.AngleAxis((prizeType == PrizeType.CHARACTER) ? 0 : -2, Vector3.forward);
        loadedObj.transform.localScale = Vector3.one;
        Util.SetLayerRecursively(loadedObj.gameObject, LayerMask.NameToLayer("UI"));
    }

    public void DestroyPrize()
    {
        if (loadedObj != null)
        {
            Destroy(loadedObj.gameObject);
        }
    }
}
