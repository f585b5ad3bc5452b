/*
 * Moves and turns its object toward a target given to Setup. When Lerp is called, movement starts
 * at once and rotation 0.6 seconds later, and an optional callback runs once both have arrived.
 */
using System.Collections;
using UnityEngine;

public class Lerper : MonoBehaviour
{
	[SerializeField]
	private float translateSpeed = 5f;

	[SerializeField]
	private float rotateSpeed = 45f;

	private Vector3 targetPos;
	private Quaternion targetRot;
	private bool lerpingPos;
	private bool lerpingRot;

	public delegate void LerperDelegate();
	private LerperDelegate del = null;

	private void Update()
	{
		if (lerpingPos)
		{
			transform.position = Vector3.MoveTowards(transform.position, targetPos, translateSpeed * Time.deltaTime);
		}

		if (lerpingRot)
		{
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, rotateSpeed * Time.deltaTime);
		}

		// Both flags must be set, so the callback cannot fire before the delayed rotation begins.
		// For example, 5 units at speed 5 finishes at 1 s, but 90 degrees at 45 per second
		// starting at 0.6 s finishes at 2.6 s.
		if (lerpingPos && lerpingRot && transform.position == targetPos && transform.rotation == targetRot)
		{
			lerpingPos = false;
			lerpingRot = false;
			if (del != null)
			{
				del();
			}
		}
	}

	/// <summary>
	/// Prepare info for lerping
	/// </summary>
	public void Setup(Vector3 pos, Quaternion rot, LerperDelegate del = null)
	{
		targetPos = pos;
		targetRot = rot;

		// A null argument keeps the previous callback, so one set earlier still fires on the next
		// arrival.
		if (del != null)
		{
			this.del = del;
		}
	}

	/// <summary>
	/// Lets start lerping!
	/// </summary>
	public void Lerp()
	{
		StartCoroutine(WaitLerp(0, true));
		StartCoroutine(WaitLerp(0.6f, false));
	}

	private IEnumerator WaitLerp(float delay, bool pos)
	{
		yield return new WaitForSeconds(delay);
		if (pos)
		{
			lerpingPos = true;
		}
		else
		{
			lerpingRot = true;
		}
	}

}
