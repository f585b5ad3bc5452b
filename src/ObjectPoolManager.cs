using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ObjectPool per prefab, made on first use. Pools are scene objects, so a pool destroyed with
/// its scene is made again the next time its prefab is asked for.
/// </summary>
public static class ObjectPoolManager
{
	private static Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();
	private static Dictionary<GameObject, ObjectPool> pooledObjects = new Dictionary<GameObject, ObjectPool>();

	/// <summary>
	/// Reuses a recycled instance of the prefab (the pool sends it Start again) or makes a new one.
	/// </summary>
	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		ObjectPool pool;
		if (!pools.TryGetValue(prefab, out pool) || pool == null)
		{
			// Objects of a destroyed scene are gone; their entries are dropped.
			List<GameObject> dead = new List<GameObject>();
			foreach (GameObject go in pooledObjects.Keys)
			{
				if (go == null)
				{
					dead.Add(go);
				}
			}
			foreach (GameObject go in dead)
			{
				pooledObjects.Remove(go);
			}

			pool = new GameObject("Pool " + prefab.name).AddComponent<ObjectPool>();
			pool.Prefab = prefab;
			pools[prefab] = pool;
		}

		GameObject instance = pool.Instantiate(position, rotation);
		pooledObjects[instance] = pool;
		return instance;
	}

	/// <summary>
	/// Hands a pooled object back to its pool; anything else (a pickup instantiated directly) is
	/// destroyed.
	/// </summary>
	public static void DestroyPooled(GameObject obj)
	{
		ObjectPool pool;
		if (pooledObjects.TryGetValue(obj, out pool) && pool != null)
		{
			pool.Recycle(obj);
		}
		else
		{
			pooledObjects.Remove(obj);
			Object.Destroy(obj);
		}
	}
}
