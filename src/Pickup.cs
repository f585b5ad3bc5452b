/*
 * Runs a collectible that either rests on a track or water surface or floats in the air. Start
 * anchors grounded pickups with a downward ray and destroys them if nothing is hit, then grows the
 * visual from zero scale. HideUnhide compares the static playerInAir flag with airPickup to show
 * or hide the pickup. Car contact applies the effect, disables colliders, and Update shrinks the
 * visual until the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public enum PickupType
	{
		COIN = 0,
		SHIELD = 1,
		ROCKET = 2,
		MAGNET = 3,
		KEY = 4,
		/// <summary>
		/// Equals the number of entries above it.
		/// </summary>
		COUNT = 5
	}
	[SerializeField]
	private PickupType pickupType;

	[SerializeField]
	private AudioClip pickupSound;

	[SerializeField]
	private Transform pickupTransform;

	/// <summary>
	/// Effect lengths indexed by upgrade level; see Duration.
	/// </summary>
	[SerializeField]
	private float[] durations;

	[SerializeField]
	private bool airPickup;

	[SerializeField]
	private BoxCollider intersectionCollider;

	[SerializeField]
	private LayerMask intersectionMask;

	private Vector3 defaultPickupLocalScale;

	private bool triggered;

	private Vector3 pickupLocalPosition;

	private bool hidden;

	/// <summary>
	/// Shared by all pickups. A change takes effect only when HideUnhide is called on each pickup.
	/// </summary>
	public static bool playerInAir = false;


	// Check for BoxCollider intersections
	private void CheckForIntersections()
	{
		if (intersectionCollider != null) {
			// Half extents in world space: local size halved and multiplied by lossyScale.
			Vector3 halfSize = new Vector3 (intersectionCollider.size.x / 2f * intersectionCollider.transform.lossyScale.x, intersectionCollider.size.y / 2f * intersectionCollider.transform.lossyScale.y, intersectionCollider.size.z / 2f * intersectionCollider.transform.lossyScale.z);

			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.forward * halfSize.z, Color.blue, 10f);
			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.right * halfSize.x, Color.green, 10f);
			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.up * halfSize.y, Color.red, 10f);

			foreach (Collider c in Physics.OverlapBox (intersectionCollider.transform.TransformPoint(intersectionCollider.center), halfSize, intersectionCollider.transform.rotation, intersectionMask, QueryTriggerInteraction.Ignore)) {
				if (!c.transform.IsChildOf (this.transform)) {
					ObjectPoolManager.DestroyPooled (this.gameObject);
					break;
				}
			}
		}
	}

	private void OnTriggerEnter(Collider c)
	{
		// Blocks double collection. Colliders that are not part of a Car are ignored.
		if (triggered)
		{
			return;
		}

		Car car = c.gameObject.GetComponentInParent<Car> ();

		if (car == null)
		{
			return;
		}

		switch (pickupType) {
		case PickupType.COIN:
			GameData.GetCoin ();
			MissionsManager.Instance().ProgressMissions(MissionGoal.COINS_COLLECT);
			break;
		case PickupType.KEY:
			GameData.keyCount++;
			MissionsManager.Instance().ProgressMissions(MissionGoal.KEYS_COLLECT);
			break;
		case PickupType.SHIELD:
			MissionsManager.Instance().ProgressMissions(MissionGoal.SHIELD);
			car.ApplyPickup (PickupType.SHIELD, Duration(GameData.shieldLevel));
			break;
		case PickupType.ROCKET:
			MissionsManager.Instance().ProgressMissions(MissionGoal.ROCKET);
			car.ApplyPickup (PickupType.ROCKET, Duration(GameData.rocketLevel));
			break;
		case PickupType.MAGNET:
			MissionsManager.Instance().ProgressMissions(MissionGoal.MAGNET);
			car.ApplyPickup (PickupType.MAGNET, Duration(GameData.magnetLevel));
			break;
		}

		if (pickupSound != null)
		{
			AudioSource2D.PlayClip (pickupSound, 1f);
		}

		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Stop ();
			// Non-coin particles are detached so they survive this object's destruction, then
			// removed after their duration.
			if (pickupType != PickupType.COIN)
			{
				Destroy (particle.gameObject, particle.duration);
				particle.transform.SetParent (null);
			} else
			{
				Destroy (particle.gameObject);
			}
		}

		// Disabling every collider stops further hits. From here Update shrinks and destroys the
		// object.
		triggered = true;
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			collider.enabled = false;
		}
	}

	/// <summary>
	/// Example with durations [3,4,5]: level 1 gives 4, level 7 is clamped to the last entry, 5,
	/// and an empty array gives 0.
	/// </summary>
	private float Duration(int level)
	{
		if (durations.Length == 0)
		{
			return 0f;
		}
		if (level < durations.Length)
		{
			return durations [level];
		}
		return durations [durations.Length - 1];
	}

	private void Start()
	{
		if (!airPickup)
		{
			RaycastHit rayHit;
			// Try to find the track to anchor this pickup to
			if (Physics.Raycast (new Ray (transform.position, -transform.up), out rayHit, Mathf.Infinity, 1 << LayerMask.NameToLayer ("Track") | 1 << LayerMask.NameToLayer ("Water"))) {
				transform.position = rayHit.point;
				// Keeps forward but resets up to world up, removing any tilt.
				transform.rotation = Quaternion.LookRotation (transform.forward);
			}else
			{	// Didn't find anything to anchor to. Bail.
				Destroy (this.gameObject);
				return;
			}
		}

		// Stores the rest position and scale before zeroing, so Update can bob around and grow
		// back to them.
		pickupLocalPosition = pickupTransform.localPosition;
		defaultPickupLocalScale = pickupTransform.localScale;
		pickupTransform.localScale = Vector3.zero;

		HideUnhide (true);
		StartCoroutine(WaitThenCheckForIntersections(0.1f));
	}

	private IEnumerator WaitThenCheckForIntersections(float waitTime)
	{
		yield return new WaitForSeconds (waitTime);
		CheckForIntersections ();
	}

	private void Update()
	{
		if (!triggered)
		{
			// Bobs 0.1 units up and down with a period of about 0.63 seconds.
			pickupTransform.localPosition = pickupLocalPosition + Vector3.up * Mathf.Sin (Time.time * 10f) * 0.1f;
		}
		// Only rotate 2D pickups
		if (pickupType != PickupType.COIN)
		{
			// Billboards toward the camera on the horizontal plane.
			transform.rotation = Quaternion.LookRotation (new Vector3 (-Camera.main.transform.forward.x, 0f, -Camera.main.transform.forward.z), transform.up);
		}

		if (triggered)
		{
			if (pickupType == PickupType.COIN || pickupType == PickupType.KEY)
			{
				// Coins and keys spin at 2000 degrees per second and rise 8 units per second while
				// shrinking.
				pickupTransform.Rotate (Vector3.up * 2000f * Time.deltaTime, Space.Self);
				pickupTransform.localPosition += pickupTransform.up * 8f * Time.deltaTime;
			}

			pickupTransform.localScale = Vector3.MoveTowards (pickupTransform.localScale, Vector3.zero, 10f * Time.deltaTime);

			// MoveTowards lands exactly on zero. A scale of (1,1,1), length about 1.73, vanishes
			// after about 0.17 seconds at 10 per second.
			if (pickupTransform.localScale == Vector3.zero)
			{
				GameObject.Destroy (gameObject);
			}
		} else if (hidden)
		{ // Hide it over time
			pickupTransform.localScale = Vector3.MoveTowards(pickupTransform.localScale, Vector3.zero, 10f * Time.deltaTime);
		} else
		{ // Show it over time
			pickupTransform.localScale = Vector3.MoveTowards(pickupTransform.localScale, defaultPickupLocalScale, 10f * Time.deltaTime);
		}
	}

	/// <summary>
	/// The pickup is hidden exactly when playerInAir differs from airPickup. Hiding disables
	/// colliders and emission. Unhiding restores them only if the pickup has not been collected.
	/// Scale is animated by Update unless instant is set.
	/// </summary>
	public void HideUnhide(bool instant = false)
	{
		// Set whether the pickup should currently be hidden
		if (playerInAir)
		{
			if (airPickup) // Player is in the air and the pickup is an airpickup: CAN BE COLLECTED
			{
				hidden = false;
			}
			else // Player is in the air and the pickup is a grounded pickup: CAN'T BE COLLECTED
			{
				hidden = true;
			}
		} else
		{
			if (airPickup) // Player is on the ground and the pickup is an airpickup: CAN'T BE COLLECTED
			{
				hidden = true;
			}
			else // Player is on the ground and the pickup is a grounded pickup: CAN BE COLLECTED
			{
				hidden = false;
			}
		}

		// Depending on the hidden setting, hide or unhide the pickup
		if (hidden)
		{
			foreach (Collider collider in GetComponentsInChildren<Collider>())
			{
				collider.enabled = false;
			}
			foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
			{
				ParticleSystem.EmissionModule emission = particle.emission;
				emission.enabled = false;
			}
			if (instant)
			{
				pickupTransform.localScale = Vector3.zero;
			}
		} else
		{
			if (!triggered)
			{
				foreach (Collider collider in GetComponentsInChildren<Collider>())
				{
					collider.enabled = true;
				}
				foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
				{
					ParticleSystem.EmissionModule emission = particle.emission;
					emission.enabled = true;
				}
			}
		}
	}
}
