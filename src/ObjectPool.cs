/*
 * Reuses instances of one prefab. Instantiate takes a queued object and reactivates, unparents and
 * repositions it, or creates a new instance when the queue is empty; Recycle deactivates an
 * object, parents it under the pool and queues it. Prefab must be set before the first
 * Instantiate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
	private GameObject prefab;
	public GameObject Prefab
	{
		get
		{
			return prefab;
		}
		set
		{
			prefab = value;
		}
	}
	
	public int Count
	{
		get { return pool.Count; }
	}
	
	private Queue<GameObject> pool;

	public void Awake()
	{
		pool = new Queue<GameObject>();
	}
	
	public GameObject Instantiate(Vector3 position, Quaternion rotation)
	{
		GameObject retVal;
		
		if (pool.Count < 1)
		{
			retVal = Object.Instantiate(prefab, position, rotation);
		}
		else
		{
			retVal = pool.Dequeue();
            retVal.transform.parent = null;
			retVal.transform.position = position;
			retVal.transform.rotation = rotation;
			retVal.SetActiveRecursively(true);
            // Unity calls Start only once per object, so sending it again reruns setup on a reused
            // instance; objects without a Start method are allowed.
            retVal.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
		}
		
		return retVal;
	}
	
	public void Recycle(GameObject obj)
	{
		obj.active = false;
        // Parenting under the pool keeps idle objects grouped and removes them from their previous
        // parent.
        obj.transform.parent = gameObject.transform;
		pool.Enqueue(obj);
	}
}
