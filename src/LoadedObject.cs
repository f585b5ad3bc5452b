/*
 * Represents a shop item, a character or vehicle prefab, whose unlock state is a PlayerPrefs
 * integer keyed by its id, with 1 meaning unlocked. The static factories build instances either
 * through PrefabDirectory, using the path and prefab-name table below, or by loading every
 * LoadedObject under a Resources path and picking one by id or at random. Create and CreateRandom
 * try the table first and fall back to Resources, while CreateUniqueRandom and PopulateScrollView
 * use Resources only. Unlock writes the key that IsUnlocked, Start and GameData.Awake also use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadedObject : MonoBehaviour {

	/// <summary>
	/// Also serves as the PlayerPrefs key for this item's unlock state and as the name the
	/// Resources-based factories give to instances.
	/// </summary>
	[SerializeField]
	protected string id;

	public string title;
	public string description;
	public int price;
	public Sprite sprite;

	/// <summary>
	/// Cached from PlayerPrefs in Start and set by Unlock. The IsUnlocked methods read PlayerPrefs
	/// rather than this field.
	/// </summary>
	protected bool unlocked;

	/// <summary>
	/// Source asset of an instance, set when it was created from Resources.
	/// </summary>
	public Object prefab;

	/// <summary>
	/// Maps an id under a Resources-style path to a prefab name. path and prefabName are joined as
	/// "path/prefabName" for PrefabDirectory.
	/// </summary>
	struct LoadedObjectAccelerator
	{
		public string path;
		public string id;
		public string prefabName;
	}

	/// <summary>
	/// Lookup table for PrefabDirectory. Each entry's path must equal the factories' path argument
	/// exactly, since they compare with string.Equals.
	/// </summary>
	static LoadedObjectAccelerator[] loadedObjectAccelerators = new LoadedObjectAccelerator[]
	{
        // characters
        new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_buba", prefabName = "01_Buba" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_cowgirl", prefabName = "02_cowgirl" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_trucker", prefabName = "03_Trucker" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_hillbilly", prefabName = "04_Hillbilly" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_hillbillygirl", prefabName = "05_HillbillyGirl" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_mib", prefabName = "06_MIB" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_granny", prefabName = "07_Granny" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_trooper", prefabName = "08_State_trooper" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_nfl", prefabName = "09_NFL_Player" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_wrestler", prefabName = "10_Wrestler" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_dwayne", prefabName = "11_Dwayne" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_mountie", prefabName = "12_Mountie_Mike" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_neanderpaul", prefabName = "13_NeanderPaul" },
		new LoadedObjectAccelerator(){path = "Prefabs/Characters", id = "character_garygray", prefabName = "14_GaryGray" },

		// vehicles
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_bug", prefabName = "01_VWBug"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_tractor", prefabName = "02_Tractor"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_dunebuggy", prefabName = "03_DuneBuggy"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_truck", prefabName = "04_Truck"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_delorean", prefabName = "Delorean"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_dragster", prefabName = "Dragster"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_f1", prefabName = "Formula1"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_golfcart", prefabName = "GolfCart"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_hearse", prefabName = "Hearse"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_hummer", prefabName = "Hummer"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_lambo", prefabName = "Lamborghini"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_lowrider", prefabName = "Lowrider"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_mafia", prefabName = "MafiaCar"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_monster", prefabName = "MonsterTruck"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_bike", prefabName = "Motorbike"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_police", prefabName = "PoliceCar"},
		new LoadedObjectAccelerator(){path = "Prefabs/Vehicles/Menu", id = "vehicle_rv", prefabName = "RV"},
	};

	/// <summary>
	/// Ids excluded from the Resources-based random picks. GameData marks these two as unlocked and
	/// uses them as the default selections.
	/// </summary>
	private static string[] randomBlacklist = new string[] { "character_trucker", "vehicle_truck" };

	// Use this for initialization
	void Start () {
		// A missing key means locked, the same rule the static IsUnlocked applies.
		if(PlayerPrefs.HasKey(id))
		{
			unlocked = PlayerPrefs.GetInt(id) == 1;
		}
		else
		{
			unlocked = false;
		}
	}

	/// <summary>
	/// Returns a random item under path. With a PrefabDirectory present, it picks uniformly among
	/// table entries whose path matches. If that yields nothing, it loads all LoadedObjects under
	/// path, drops blacklisted ids and picks uniformly among the rest.
	/// </summary>
	public static LoadedObject CreateRandom(string path)
	{
		LoadedObject retVal = null;

		// Use all the tricks to get around resources.load
		if (PrefabDirectory.Instance() != null)
		{
			List<LoadedObjectAccelerator> directoryLookups = new List<LoadedObjectAccelerator>();

			foreach (var accel in loadedObjectAccelerators)
			{
				if (string.Equals(path, accel.path))
				{
					directoryLookups.Add(accel);
				}
			}

			if (directoryLookups.Count > 0)
			{
				// Random.Range with int arguments excludes the upper bound, so the index runs from
				// 0 to Count - 1.
				LoadedObjectAccelerator accel = directoryLookups[Random.Range(0, directoryLookups.Count)];

				GameObject go = PrefabDirectory.Instance().Instantiate(string.Format("{0}/{1}", accel.path, accel.prefabName));
				if (go != null)
				{
					retVal = go.GetComponent<LoadedObject>();
				}
			}
		}

		if (retVal != null)
		{
			return retVal;
		}

		// Cool! Old fashioned method for getting objects

		Object[] objs = Resources.LoadAll(path, typeof(LoadedObject));


		// Holds indexes into objs, so the chosen index also identifies the asset stored in prefab.
		List<int> numbers = new List<int>();

		List<string> blacklist = new List<string>(randomBlacklist);
		for (int i = 0; i < objs.Length; ++i)
		{
			if ( ! blacklist.Contains(((LoadedObject)objs[i]).id))
			{
				numbers.Add(i);
			}
		}

		// get a random number from 0 to numbers.Count - 1
		int rand = UnityEngine.Random.Range(0, numbers.Count);
		retVal = Instantiate(objs[numbers[rand]]) as LoadedObject;
		retVal.prefab = objs[numbers[rand]];

		// Asks Unity to unload loaded assets that nothing references any more.
		Resources.UnloadUnusedAssets();

		if (retVal != null)
		{
			// Replaces the default instance name, the prefab name with a "(Clone)" suffix, with
			// the item id.
			retVal.name = retVal.id;
		}

		return retVal;
	}

	/// <summary>
	/// Resources-only variant that also skips items already unlocked, so the result is one the
	/// player does not own yet. Returns null when every non-blacklisted item is unlocked.
	/// </summary>
	public static LoadedObject CreateUniqueRandom(string path)
	{
		LoadedObject retVal = null;

		// Cool! Old fashioned method for getting objects
		Object[] objs = Resources.LoadAll(path, typeof(LoadedObject));


		List<int> numbers = new List<int>();

		List<string> blacklist = new List<string>(randomBlacklist);
		for (int i = 0; i < objs.Length; ++i)
		{
			if (!blacklist.Contains(((LoadedObject)objs[i]).id) && !IsUnlocked(((LoadedObject)objs[i]).id))
			{
				numbers.Add(i);
			}
		}

		if(numbers.Count == 0)
		{
			// Everything is already unlocked
			return null;
		}

		// get a random number from 0 to numbers.Count - 1
		int rand = UnityEngine.Random.Range(0, numbers.Count);
		retVal = Instantiate(objs[numbers[rand]]) as LoadedObject;
		retVal.prefab = objs[numbers[rand]];

		Resources.UnloadUnusedAssets();

		if (retVal != null)
		{
			retVal.name = retVal.id;
		}

		return retVal;
	}

	/// <summary>
	/// Builds the item with a matching id under path, trying the table first and Resources second.
	/// Returns null when neither holds that id; in the fallback, the first matching asset wins.
	/// </summary>
	public static LoadedObject Create(string path, string id)
	{
		LoadedObject retVal = null;

		// ok ... use all the tricks here
		if (PrefabDirectory.Instance() != null)
		{
			foreach (var accel in loadedObjectAccelerators)
			{
				if (string.Equals(accel.path, path) && string.Equals(accel.id, id))
				{
					GameObject go = PrefabDirectory.Instance().Instantiate(string.Format("{0}/{1}", accel.path, accel.prefabName));
					if (go != null)
					{
						retVal = go.GetComponent<LoadedObject>();
					}
				}
			}
		}

		if (retVal != null)
		{
			return retVal;
		}

		// Cool! Old fashioned method for getting objects

		Object[] objs = Resources.LoadAll(path, typeof(LoadedObject));

		// The cast in this foreach holds because LoadAll was given the LoadedObject type filter.
		foreach (LoadedObject obj in objs)
		{
			if (obj.id == id)
			{
				retVal = Instantiate(obj);
				retVal.prefab = obj;
				break;
			}
		}

		Resources.UnloadUnusedAssets();


		if (retVal != null)
		{
			retVal.name = retVal.id;
		}
		return retVal;
	}

	/// <summary>
	/// Instantiates every item under path for a scroll view and turns off shadow casting and
	/// receiving on all child mesh renderers. After handing each item to the DynamicLoader, it
	/// moves the whole hierarchy to the UI layer.
	/// </summary>
	public static void PopulateScrollView(DynamicLoader dl, string path)
	{
		Object[] loadedObjects = Resources.LoadAll(path, typeof(LoadedObject));

		foreach (LoadedObject loadedObject in loadedObjects)
		{
			LoadedObject loaded = Instantiate(loadedObject);

			foreach(MeshRenderer md in loaded.gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				md.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				md.receiveShadows = false;
			}

			dl.AddEntry(loaded);

			Util.SetLayerRecursively(loaded.gameObject, LayerMask.NameToLayer("UI"));
		}
	}

	public string Id()
	{
		return id;
	}

	public bool IsUnlocked()
	{
		return IsUnlocked(id);
	}

	/// <summary>
	/// A missing key, or any value other than 1, means locked.
	/// </summary>
	public static bool IsUnlocked(string id)
	{
		if(PlayerPrefs.HasKey(id))
		{
			return PlayerPrefs.GetInt(id) == 1;
		}
		return false;
	}

	/// <summary>
	/// Updates the cached flag and the key in memory. The key reaches storage at the next
	/// PlayerPrefs.Save, such as the one in GameData.SaveGameData.
	/// </summary>
	public void Unlock()
	{
		unlocked = true;
		PlayerPrefs.SetInt(id, 1);
	}
 }
