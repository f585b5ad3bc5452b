/*
 * Plays a slam sound when a hinged car door swings hard into either end of its travel, louder the
 * faster it hits.
 */
using UnityEngine;

public class CarDoor : MonoBehaviour
{
	[SerializeField]
	private HingeJoint hingeJoint;
	[SerializeField]
	private AudioSource audioSource;
	[SerializeField]
	private AudioClip minLimitSound;
	[SerializeField]
	private AudioClip maxLimitSound;
	[SerializeField]
	private bool reverse;

	// Use this for initialization
	void Start ()
	{
		// Swapping the two clips once at start makes the min-limit sound play at the max limit and
		// the reverse.
		if (reverse)
		{
			AudioClip tmp = minLimitSound;
			minLimitSound = maxLimitSound;
			maxLimitSound = tmp;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (audioSource != null && !audioSource.isPlaying && minLimitSound != null)
		{
			// Within 1 degree of the limit while moving at 120 or faster toward it counts as a
			// slam; the return stops both clips starting in one frame.
			if (hingeJoint.angle <= hingeJoint.limits.min + 1 && hingeJoint.velocity <= -120)
			{
				audioSource.clip = minLimitSound;
				// Speed maps linearly from 120 to 660 onto 0 to 1, so a velocity of -390 gives
				// (390 - 120) / 540 = 0.5.
				audioSource.volume = (Mathf.Abs(hingeJoint.velocity) - 120) / (660 - 120);
				audioSource.Play();
				return;
			}
		}
		if (audioSource != null && !audioSource.isPlaying && maxLimitSound != null)
		{
			if (hingeJoint.angle >= hingeJoint.limits.max - 1 && hingeJoint.velocity >= 120)
			{
				audioSource.clip = maxLimitSound;
				audioSource.volume = (Mathf.Abs(hingeJoint.velocity) - 120) / (660 - 120);
				audioSource.Play();
			}
		}
	}
}
