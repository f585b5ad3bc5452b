using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small transform and hierarchy helpers shared by the scripts.
/// </summary>
public static class Util
{
	public static void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// Depth first; returns null when no descendant has that name.
	/// </summary>
	public static Transform FindChildRecursive(Transform parent, string name)
	{
		foreach (Transform child in parent)
		{
			if (child.name == name)
			{
				return child;
			}
			Transform found = FindChildRecursive(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the transform and all its descendants, parents before children.
	/// </summary>
	public static void GetTransformList(Transform root, List<Transform> list)
	{
		list.Add(root);
		foreach (Transform child in root)
		{
			GetTransformList(child, list);
		}
	}
}
