/*
 * Positions, rotates and scales a wall so its local z axis follows the given normal and thickness.
 */
using UnityEngine;

public class InvisibleWall : MonoBehaviour
{
	public void Fit(Vector3 position, Vector3 normal, Vector3 upVector, float thickness, float width, float height)
	{
		transform.position = position;
		transform.rotation = Quaternion.LookRotation(normal, upVector);
		transform.localScale = new Vector3(width, height, thickness);
	}
}
