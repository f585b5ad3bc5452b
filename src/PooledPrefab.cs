/*
 * Base component for objects that go back to ObjectPoolManager instead of being destroyed. The
 * first time ResetPrefabState runs, it records the local position, scale and rotation of the
 * descendant transforms; later calls write those values back so a reused instance returns to its
 * first pose. DestroyPooled returns the object to the pool either at once or after a delay run as
 * a Job, and the recycled flag blocks a second return. Subclasses can hook PreRecycle and override
 * the reset and destroy steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PooledPrefab : MonoBehaviour
{
    private class PrefabState
    {
        public Vector3 localPosition;
        public Vector3 localScale;
        public Quaternion localRotation;

        public PrefabState(Vector3 localPosition, Vector3 localScale, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localScale = localScale;
            this.localRotation = localRotation;
        }
    }

    private bool recycled = false;
    private List<Job> destroyJobs = new List<Job>();
    /// <summary>
    /// Keyed by transform and filled only while empty, so each transform is recorded once and Add
    /// never meets a duplicate key.
    /// </summary>
    private Dictionary<Transform, PrefabState> prefabStates = new Dictionary<Transform, PrefabState>();

    protected virtual void ResetPrefabState()
    {
        if (prefabStates.Count == 0)
        {
            foreach (Transform t in transform)
            {
                // Direct children that carry their own PooledPrefab are skipped together with
                // their subtrees; AddPrefabStates records deeper descendants without this check.
                if (t == transform || t.GetComponentInParent<PooledPrefab>() != this) continue;
                AddPrefabStates(t);
            }
        }
        else
        {
            foreach (Transform t in prefabStates.Keys)
            {
                PrefabState ps = prefabStates[t];
                // Transforms destroyed since they were recorded compare equal to null and are
                // skipped.
                if (ps != null && t != null)
                {
                    t.localPosition = ps.localPosition;
                    t.localScale = ps.localScale;
                    t.localRotation = ps.localRotation;
                }
            }
        }
    }

    void AddPrefabStates(Transform t)
    {
        prefabStates.Add(t, new PrefabState(t.localPosition, t.localScale, t.localRotation));
        foreach (Transform child in t)
        {
            if (child == t) continue;
            AddPrefabStates(child);
        }
    }

    protected virtual void Start()
    {
        ResetPrefabState();
        // Start kills any pending delayed returns and clears the recycled flag.
        ClearDestroyJobs();
        recycled = false;
    }

    protected void ClearDestroyJobs()
    {
        for (int i = 0; i < destroyJobs.Count; ++i)
        {
            if (destroyJobs[i] != null)
            {
                destroyJobs[i].Kill();
            }
        }
        destroyJobs.Clear();
    }

    protected virtual void PreRecycle()
    {
    }

    public virtual void DestroyPooled(float after = 0.0f)
    {
        if (recycled)
        {
            Debug.LogErrorFormat("WARNING: Trying to re-recycle {0}", name);
            return;
        }
        if (after > 0.0f)
        {
            // The recycled flag is not set until the job fires, so repeated delayed calls queue
            // several jobs. Whichever return runs first kills the rest through ClearDestroyJobs;
            // for example, DestroyPooled(2) followed by DestroyPooled(0) returns the object at
            // once, and the delayed job never runs.
            destroyJobs.Add(new Job(WaitThenDestroyPooled(after), true));
        }
        else
        {
            // HACK: Don't allow the children to destroy. We don't want to lose game
            // objects we will need when this one is recycled
            if (!(this is FenceBoard))
            {
                // Fence boards are detached to the scene root before the return, unless this
                // object is itself a FenceBoard.
                foreach (FenceBoard fenceBoard in GetComponentsInChildren<FenceBoard>())
                {
                    fenceBoard.transform.SetParent(null);
                }
            }

            // Pending jobs are killed before the flag is set and the object is handed to the pool,
            // so no delayed call fires on a recycled object.
            ClearDestroyJobs();
            PreRecycle();
            recycled = true;
            ObjectPoolManager.DestroyPooled(gameObject);
        }
    }

    private IEnumerator WaitThenDestroyPooled(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        DestroyPooled(0.0f);
    }

	void OnDestroy ()
	{
        // A real destroy logs a warning for every pooled type except Crow.
        if (!(this is Crow))
        {
            Debug.LogWarning("WARNING: Pooled prefabs should not be destroyed! + (" + name + ")");
        }
	}
}
