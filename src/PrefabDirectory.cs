/*
 * Maps string ids set in the inspector to prefabs and clones the first matching entry, returning
 * null if no id matches. The object survives scene loads, and Instance returns the last one to run
 * Awake.
 */
using UnityEngine;

public class PrefabDirectory : MonoBehaviour
{
    [System.Serializable]
    public class PrefabDirectoryEntry
    {
        public string prefabId;
        public GameObject prefabObject;
    }

    [SerializeField]
    private PrefabDirectoryEntry[] prefabDirectory;

    private static PrefabDirectory _instance;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static PrefabDirectory Instance()
    {
        return _instance;
    }

    public GameObject Instantiate(string path)
    {
        foreach (PrefabDirectoryEntry entry in prefabDirectory)
        {
            if (string.Equals(entry.prefabId, path))
            {
                // The argument is a GameObject, not a string, so this calls the inherited
                // Object.Instantiate rather than recursing into this method.
                return Instantiate(entry.prefabObject);
            }
        }
        return null;
    }
}
