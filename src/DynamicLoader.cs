/*
 * Fills a horizontal carousel with entries and tracks which one is centered. Enabling sets a flag
 * that Update turns into the LoadObjects coroutine. After the frame ends, that coroutine calls
 * LoadedObject.PopulateScrollView, which is given this loader and loadPath, then sends
 * InitializeCarousel to the receiver. OnCarouselMoved maps a scroll position to an entry,
 * SnapToObjWithID maps an id back to a scroll position, and SelectCurrentEntry hands the focused
 * entry to the receiver through SendMessage. Disabling destroys the entries and their objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicLoader : MonoBehaviour {

    [SerializeField]
    private LoaderEntry entryProto;
    [SerializeField]
    private string loadPath;
    [SerializeField]
    private GameObject initalizeMessageReceiver;

    private List<LoaderEntry> entries;
    private bool doSetup = false;
    private bool wasLoaded = false;
    public LoaderEntry curEntry;

    private bool isInitialized = false;
    private bool firstMove = true;

	/// <summary>
	/// Static handle to whichever loader was most recently enabled or selected from.
	/// </summary>
	public static DynamicLoader dynamicLoader;

    public DynamicLoader () {

    }

    // obj being loaded into the loader
    public void AddEntry (LoadedObject b) {
        // copy entry from proto and sets obj
        LoaderEntry newEntry = entryProto.MakeCopy(b);
        entries.Add(newEntry);
    }

    // selct button clicked, pass the obj back
    // to the initalize responder
    public void SelectCurrentEntry () {
        dynamicLoader = this;
        initalizeMessageReceiver.SendMessage(
            "SelectClicked",
            curEntry);
    }

    void OnEnable () {
        doSetup = true;
    	dynamicLoader = this;
    }

    void Update () {
        if (doSetup) {
            if (entries == null) {
                entries = new List<LoaderEntry>();
            }
            StartCoroutine(LoadObjects());
            doSetup = false;
        }
    }

    IEnumerator LoadObjects () {
        yield return new WaitForEndOfFrame();
        LoadedObject.PopulateScrollView(this, loadPath);
        wasLoaded = true;
        initalizeMessageReceiver.SendMessage("InitializeCarousel");
    }

    public int GetNumObjects () {
        return entries.Count;
    }

    public int GetNumObjOwned () {
        int numOwned = 0;
        foreach (LoaderEntry entry in entries) {
            // Counts only entries whose loaded object reports IsUnlocked.
            if (entry.obj.IsUnlocked()) {
                ++numOwned;
            }
        }
        return numOwned;
    }

    // delete stuff that this script instance instantiated
    void OnDisable () {
        // Destroys each entry and its loaded object, then clears the list so the next enable
        // rebuilds it from scratch.
        if (curEntry != null) curEntry.ResetUI();
        foreach (LoaderEntry entry in entries) {
            Destroy(entry.obj.gameObject);
            Destroy(entry.gameObject);
        }
        entries.Clear();
    }

    public void OnCarouselMoved (Vector2 pos) {
        if (entries == null || entries.Count == 0) {
            return;
        }
        // The position is clamped to 0..1 and scaled to an index. With 5 entries, x = 0.6 gives
        // round(2.4) = 2. Focus changes only when that index lands on a different entry.
        pos.x = Mathf.Max(Mathf.Min(1.0f, pos.x), 0.0f);
        LoaderEntry newEntry =
            entries[(int)Mathf.Round(pos.x * (entries.Count - 1))];
        if (newEntry != curEntry) {
            if (curEntry != null) curEntry.UnFocus();
            curEntry = newEntry;
            curEntry.Focus();
        }
    }

    public void SnapToObjWithID (string selectedId) {
        LoaderEntry newEntry = entries[0];
        for (int i = 0; i < entries.Count; ++i) {
            LoaderEntry entry = entries[i];
            if (entry.obj.Id() == selectedId) {
                curEntry = entry;
                entry.Focus(false);
                // Entry i of n sits at i/(n-1), so index 3 of 5 gives 0.75. A single entry uses 0
                // so there is no division by zero.
                float pos = entries.Count > 1 ? 1.0f * i / (entries.Count - 1) : 0.0f;
                StartCoroutine(SnapTo(pos));
                return;
            }
        }
        // When no id matches, the first entry is focused and the view scrolls to the start.
        newEntry.Focus(true);
        curEntry = newEntry;
        StartCoroutine(SnapTo(0.0f));
    }

    private IEnumerator SnapTo (float x) {
        yield return new WaitForEndOfFrame();
        GetComponentInParent<ScrollRect>().horizontalNormalizedPosition = x;
    }

    public static DynamicLoader GetActiveDynamicObjectLoader () {
        return dynamicLoader;
    }


}
