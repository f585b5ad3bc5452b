/*
 * Runs obstacles that are placed on the track and react when the car, an animal or another trigger
 * source touches them. Start resets any triggered state, can drop the obstacle onto a track or
 * water surface, and can put player-triggered obstacles to sleep with frozen, kinematic physics
 * and no collider. Update then polls the distance to the car and wakes the obstacle when it comes
 * near. Contact runs OnTriggerEnter, which triggers this obstacle, its child obstacles and
 * optionally its parent obstacle. Trigger frees the physics, plays effects and sound, and removes
 * the object through DestroyPooled after 5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Obstacle : PooledPrefab
{
	/// <summary>
	/// When set, the obstacle starts asleep until the car comes near, and a contact triggers the
	/// whole hierarchy instead of only slowing the car.
	/// </summary>
	[SerializeField]
	private bool playerTriggered;

	[SerializeField]
	private bool snapToSurface;

	[SerializeField]
	protected LayerMask surfaceMask;

	[SerializeField]
	private float slowingFactor;

	[SerializeField]
	private bool pointAtLight;

	[SerializeField]
	private bool triggerParent;

	[SerializeField]
	private MissionGoal missionGoalType;

	[SerializeField]
	private AudioClip[] impactSounds;

	[SerializeField]
	private BoxCollider intersectionCollider;

	[SerializeField]
	private LayerMask intersectionMask;

	/// <summary>
	/// Static, so every fence post and board shares one cooldown, which allows at most one wood
	/// impact sound per 0.1 seconds.
	/// </summary>
	private static float nextWoodSound = 0;
	/// <summary>
	/// Time of the next proximity poll while asleep.
	/// </summary>
	private float nextCheck;
	private bool triggered;
	/// <summary>
	/// False only while a player-triggered obstacle sleeps; Update polls only in that state.
	/// </summary>
	private bool active = true;


	private void PointAtLight()
	{
		Light light = FindObjectOfType(typeof(Light)) as Light;

		if (light == null)
		{
			return;
		}

		// Flattens the light's forward onto the XZ plane and reverses it, then turns it by a
		// random yaw of up to 10 degrees either way.
		transform.rotation = Quaternion.LookRotation (Quaternion.AngleAxis (Random.Range (-10f, 10f), Vector3.up) * new Vector3 (-light.transform.forward.x, 0f, -light.transform.forward.z), transform.up);
	}

	public void SetRotation(float x)
	{
		// Example: x = 0.5 gives sin(0) = 0 degrees; x = 0 gives sin(-0.796) * 45, about -32.1
		// degrees; x = 1 gives about +32.1 degrees.
		float ang = Mathf.Sin (5f * (x - 0.5f)/Mathf.PI) * 45f;

		transform.rotation = Quaternion.LookRotation (Quaternion.Euler (0f, ang, 0f) * Vector3.forward, transform.up);
	}

	// Check for BoxCollider intersections
	private void CheckForIntersections()
	{
		if (intersectionCollider != null) {
			// OverlapBox takes world-space half extents, so the local size is halved and
			// multiplied by lossyScale; size (2,1,4) at scale (1,2,1) gives (1,1,2).
			Vector3 halfSize = new Vector3 (intersectionCollider.size.x / 2f * intersectionCollider.transform.lossyScale.x, intersectionCollider.size.y / 2f * intersectionCollider.transform.lossyScale.y, intersectionCollider.size.z / 2f * intersectionCollider.transform.lossyScale.z);

			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.forward * halfSize.z, Color.blue, 10f);
			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.right * halfSize.x, Color.green, 10f);
			Debug.DrawRay (intersectionCollider.transform.position, intersectionCollider.transform.up * halfSize.y, Color.red, 10f);

			// Trigger colliders are ignored. The first solid overlap on the mask that is not
			// inside this hierarchy removes this obstacle.
			foreach (Collider c in Physics.OverlapBox (intersectionCollider.transform.TransformPoint(intersectionCollider.center), halfSize, intersectionCollider.transform.rotation, intersectionMask, QueryTriggerInteraction.Ignore)) {
				if (!c.transform.IsChildOf (this.transform)) {
					ObjectPoolManager.DestroyPooled (this.gameObject);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Casts down along local -up. A hit is accepted only if it belongs to a TrackNode or Water:
	/// the obstacle moves to the hit point and tilts its up axis to the surface normal. Any other
	/// hit, or no hit, destroys it and returns false so Start stops early.
	/// </summary>
	protected virtual bool SnapToSurface()
	{
		RaycastHit rayHit;
		if (Physics.Raycast (new Ray (transform.position, -transform.up), out rayHit, Mathf.Infinity, surfaceMask))
		{
			if (rayHit.collider.gameObject.GetComponentInParent<TrackNode>() != null || rayHit.collider.gameObject.GetComponentInParent<Water>() != null)
			{
				transform.position = rayHit.point;
				transform.rotation = Quaternion.LookRotation(transform.forward, rayHit.normal);

				WindWaver waver = GetComponentInChildren<WindWaver>();
				if (waver != null)
				{
					waver.Init();
				}
			}
			else
			{
				DestroyPooled();
				return false;
			}
		}
		else
		{
			DestroyPooled();
			return false;
		}

		return true;
	}

	protected override void Start()
	{
		base.Start();

		// Clears the triggered flag, layer, constraints and particles first, so setup always
		// begins from an untriggered state.
		UnTrigger();

		if (snapToSurface)
		{
			if (!SnapToSurface())
			{
				return;
			}
		}

		active = true;

		if (playerTriggered)
		{
			Rigidbody rigid = GetComponent<Rigidbody>();
			if (rigid != null)
			{
				rigid.isKinematic = true;
				rigid.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
			}
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = false;
			}
			active = false;
			// The random start offset spreads the first polls of obstacles created in the same
			// frame.
			nextCheck = Time.time + Random.Range (0f, 0.1f);
			Util.SetLayerRecursively (this.gameObject, LayerMask.NameToLayer ("SleepingObstacle"));
		}

		if (pointAtLight)
		{
			PointAtLight ();
		}

		// The overlap check runs once, 0.1 seconds after Start.
		StartCoroutine(WaitThenCheckForIntersections(0.1f));
	}

	private IEnumerator WaitThenCheckForIntersections(float waitTime)
	{
		yield return new WaitForSeconds (waitTime);
		CheckForIntersections ();
	}

	/// <summary>
	/// While asleep, polls every 0.1 seconds. A squared distance under 50, which is within about
	/// 7.07 units, turns physics and the collider back on. Constraints and the sleeping layer stay
	/// as they are until Trigger.
	/// </summary>
	private void Update()
	{
		if (active)
		{
			return;
		}
		if (Time.time > nextCheck)
		{
			nextCheck = Time.time + 0.1f;
			Car car = Car.Instance ();
			if (car != null)
			{
				if ((transform.position - car.transform.position).sqrMagnitude < 50f)
				{
					Rigidbody rigid = GetComponent<Rigidbody>();
					if (rigid != null)
					{
						rigid.isKinematic = false;
					}
					Collider col = GetComponent<Collider>();
					if (col != null)
					{
						col.enabled = true;
					}
					active = true;
				}
			}
		}
	}

	/// <summary>
	/// Pins the given position and rotation at the end of each of 10 frames.
	/// </summary>
	private IEnumerator ResetTransform(Vector3 pos, Quaternion rot)
	{
		for (int i = 0; i < 10; ++i)
		{
			yield return new WaitForEndOfFrame ();
			transform.position = pos;
			transform.rotation = rot;
		}
	}

	public bool Triggered()
	{
		return triggered;
	}

	private void OnTriggerEnter(Collider c)
	{
		// Player-triggered obstacles react only once. Other obstacles slow the car on every
		// contact.
		if (!triggered || !playerTriggered)
		{
			if (c.gameObject.layer == LayerMask.NameToLayer("Player") ||
				c.gameObject.layer == LayerMask.NameToLayer("TransparentFX") ||
				c.gameObject.layer == LayerMask.NameToLayer("Animals"))
			{
				int numScreenshots = 1;
				Car car = c.GetComponentInParent<Car> ();
				if (playerTriggered)
				{
					// An obstacle inside a Train is triggered only by the car. Elsewhere any of
					// the three layers triggers it.
					if (GetComponentInParent<Train> () == null || car != null)
					{
						// The result includes this obstacle itself, and only this obstacle plays
						// its impact sound.
						Obstacle[] children = GetComponentsInChildren<Obstacle> ();
						// Found before Trigger below moves this obstacle out from under its parent.
						Obstacle parent = transform.parent == null ? null : transform.parent.GetComponentInParent<Obstacle> ();
						foreach (Obstacle child in children)
						{
							child.Trigger (child == this);
						}
						Animal[] childAnimals = GetComponentsInChildren<Animal> ();
						foreach (Animal child in childAnimals)
						{
							child.OnTriggerEnter (c);
						}
						FencePost post = GetComponent<FencePost> ();
						if (post != null)
						{
							post.TriggerBoards ();
						}

						if (triggerParent)
						{
							if (parent != null)
							{
								numScreenshots = 2;
								parent.Trigger (true);
							}
						}

						// Example: this obstacle plus four child obstacles gives a length of 5, so
						// two screenshots are taken.
						if (children.Length > 4)
						{
							numScreenshots = 2;
						}
						ScreenshotManager.Instance ().TakeScreenshot (numScreenshots);
					}
				}
				if (car != null)
				{
					car.Slow(slowingFactor, true);

					if (missionGoalType != MissionGoal.NONE)
					{
						MissionsManager.Instance().ProgressMissions(missionGoalType, 1);
					}
				}
			}
		}
	}

	private void OnCollisionEnter(Collision c)
	{
		// Collisions reuse the trigger logic through the hit collider.
		OnTriggerEnter (c.collider);
	}

	public void Trigger(bool playSound = true)
	{
		// Repeated calls do nothing, so chains of parent and child triggers cannot loop.
		if (triggered == true)
		{
			return;
		}
		triggered = true;
		Util.SetLayerRecursively (this.gameObject, LayerMask.NameToLayer ("Obstacle"));
		Rigidbody rigid = GetComponent<Rigidbody> ();
		if (rigid != null)
		{
			if (rigid.isKinematic)
			{
				rigid.isKinematic = false;
			}
			rigid.constraints = RigidbodyConstraints.None;
		}

		Collider col = GetComponent<Collider> ();
		if (col != null)
		{
			if (!col.enabled)
			{
				col.enabled = true;
			}
		}

		TrackNode tn = GetComponentInParent<TrackNode> ();
		// Detaches from any parent obstacle, keeping only the enclosing TrackNode as parent, or
		// the scene root if there is none.
		transform.SetParent (tn == null ? null : tn.transform);

		DestroyPooled (5f);
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			particleSystem.Play ();
		}
		Train[] trains = GetComponentsInChildren<Train> ();
		foreach (Train train in trains)
		{
			Wheel[] wheels = train.gameObject.GetComponentsInChildren<Wheel> ();
			foreach (Wheel wheel in wheels)
			{
				wheel.gameObject.SetActive (false);
			}
		}

		if (playSound && impactSounds.Length > 0)
		{
			// When fence pieces fall within the shared 0.1 second cooldown, the sound is skipped.
			if (this is FencePost || this is FenceBoard)
			{
				if (Time.time < nextWoodSound)
				{
					return;
				}
				nextWoodSound = Time.time + 0.1f;
			}
			AudioSource2D.PlayClip (impactSounds [Random.Range (0, impactSounds.Length)], 1f);
		}
	}

	/// <summary>
	/// Undoes triggered state. Kinematic and collider state are left for Start to set.
	/// </summary>
	private void UnTrigger()
	{
		triggered = false;
		Util.SetLayerRecursively (this.gameObject, LayerMask.NameToLayer ("Obstacle"));
		Rigidbody rigid = GetComponent<Rigidbody>();
		if (rigid != null)
		{
			rigid.constraints = RigidbodyConstraints.None;
		}
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			particleSystem.Stop ();
		}
	}
}
