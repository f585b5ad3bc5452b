/*
 * Drives the player vehicle along a track that keeps being extended ahead, while a pursuing
 * progress value advances behind it. Each frame, Update reads steering from screen halves and
 * arrow keys, and caps speed and tilt. It then raycasts down for the track node underneath and
 * passes it to HandleTrackNode, which extends the track, recentres the world, and turns travelled
 * distance into score, mission progress and max speed. ApplyPickup starts or refreshes timed
 * power-ups whose flags shape later frames, and Update counts them down and undoes them. When the
 * pursuer passes the car's distance the car enters a dying state, which Continue reverses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Start stores the instance in a static field that Instance returns. The static boundary planes
/// are read each frame to push the car back between them.
/// </summary>
public class Car : MonoBehaviour {

	[SerializeField] public float verticalOffset;

	/// <summary>
	/// Scales every engine volume write, including the fade while dying.
	/// </summary>
	[SerializeField] private float engineSoundMultiplier = 1.0f;

	/// <summary>
	/// Steered wheels. Update reads frontWheels[0].steerAngle for engine pitch, so at least one
	/// entry is needed.
	/// </summary>
	[SerializeField] private WheelCollider[] frontWheels;
	/// <summary>
	/// Motor torque on these wheels grows by driveTorque per second, but only while the whole step
	/// still fits under maxDriveTorque, so it can stop slightly below the cap.
	/// </summary>
	[SerializeField] private WheelCollider[] driveWheels;
	[SerializeField] private float maxSteerAngle;
	[SerializeField] private float driveTorque;
	[SerializeField] private float steerRate;
	[SerializeField] private float maxDriveTorque;
	[SerializeField] private float extraAccel = 3.0f;
	/// <summary>
	/// Used for the initial push in Start and for speed caps. SetMaxSpeed overwrites it from
	/// distance once HandleTrackNode has run.
	/// </summary>
	[SerializeField] private float maxSpeed = 10.0f;
	[SerializeField] private Transform centerOfMass;
	/// <summary>
	/// maxPitch and maxRoll are degrees used to clamp the local Euler angles. maxYaw is compared
	/// with the signed angle from CameraFollow.forward.
	/// </summary>
	[SerializeField] private float maxPitch;
	[SerializeField] private float maxRoll;
	[SerializeField] private float maxYaw;
	/// <summary>
	/// Multiplies the clamped factor passed to Slow.
	/// </summary>
	[SerializeField] private float slowdownPreMultiply = 1.0f;
	[SerializeField] private float extraTurnForceMultiplier = 1.0f;
	[SerializeField] private AudioSource engineLoop;
	[SerializeField] private float minSpeedEnginePitch = 0.75f;
	[SerializeField] private float maxSpeedEnginePitch = 1.25f;
	[SerializeField] private float extraEnginePitch = 1.0f;
	[SerializeField] private AudioSource impactSound;
	[SerializeField] private AudioClip regularImpactClip;
	/// <summary>
	/// One of these is picked at random for each hit taken while shielded.
	/// </summary>
	[SerializeField] private AudioClip[] shieldImpactClips;
	/// <summary>
	/// Root whose Character children are filtered in Start and whose rigidbodies are detached
	/// during a rocket flight.
	/// </summary>
	[SerializeField] private GameObject characters;
	[SerializeField] private Transform cameraStartTransform;
	[SerializeField] private Transform cameraFollowTransform;
	[SerializeField] private Material shieldMaterial;
	[SerializeField] private AudioClip metalInSound;
	[SerializeField] private AudioClip metalOutSound;
	[SerializeField] private AudioClip magnetInSound;
	[SerializeField] private LineRenderer debugLineRenderer;
	[SerializeField] private RocketEffects rocketEffects;
	[SerializeField] private RocketEffects magnetEffects;
	/// <summary>
	/// Centre of the magnet's coin pull; Start falls back to the car's own transform when unset.
	/// </summary>
	[SerializeField] private Transform magnetTransform;
	[SerializeField] private Engine engine;

	/// <summary>
	/// Each camera anchor falls back to the car's own transform when its Transform field is
	/// unassigned.
	/// </summary>
	public Vector3 CameraStartPosition() {
		if (cameraStartTransform != null) {
			return cameraStartTransform.position;
		}
		return transform.position;
	}
	public Quaternion CameraStartRotation() {
		if (cameraStartTransform != null) {
			return cameraStartTransform.rotation;
		}
		return transform.rotation;
	}
	public Vector3 CameraFollowPosition() {
		if (cameraFollowTransform != null) {
			return cameraFollowTransform.position;
		}
		return transform.position;
	}

	public static Plane leftBoundary;
	public static Plane rightBoundary;

	private float steerAngle;
	/// <summary>
	/// Null until a Car runs Start; afterwards it holds the most recently started one.
	/// </summary>
	private static Car car = null;

	public static Car Instance() {
		return car;
	}

	/// <summary>
	/// Keeps each renderer's original material so shield expiry can put it back.
	/// </summary>
	struct ShieldPart {
		public MeshRenderer meshRenderer;
		public Material defaultMaterial;
	}

	private List<ShieldPart> shieldParts;

	/// <summary>
	/// Because this is a struct held in a List, code copies an entry out, changes it and writes it
	/// back by index. Changing a field through the indexer directly does not compile.
	/// </summary>
	struct ActivePickup {
		public Pickup.PickupType pickupType;
		public float duration;
		public float timeLeft;
	}

	private List<ActivePickup> activePickups;
	
	private Rigidbody rb;

	/// <summary>
	/// Children detached from a character rigidbody during a rocket, with their local pose, so
	/// expiry can reparent them exactly.
	/// </summary>
	struct RigidbodyParts {
		public Rigidbody rigidbody;
		public List<DetachedPart> parts;
	}

	struct DetachedPart {
		public Transform transform;
		public Vector3 localPosition;
		public Vector3 localScale;
		public Quaternion localRotation;
	}

	private List<RigidbodyParts> characterRigidbodyParts = new List<RigidbodyParts>();

	/// <summary>
	/// Asks LoadedObject.Create for the vehicle prefab with this id and returns its Car component.
	/// </summary>
	public static Car Load(string id) {
		LoadedObject obj = LoadedObject.Create("Prefabs/Vehicles/Gameplay", id);
		Car car = obj.GetComponent<Car>();

		return car;
	}

	// Use this for initialization
	void Start () {
		car = this;
		rb = GetComponent<Rigidbody>();
		// When the loaded character names a base id, the scene character with that id is kept as a
		// skeleton to graft onto. Otherwise the loaded copy is destroyed right away.
		string characterRequiresBase = string.Empty;
		LoadedObject lo = LoadedObject.Create("Prefabs/Characters", GameData.selectedCharacter);
		Character selectedCharacter = null;
		if (lo != null) {
			selectedCharacter = lo.GetComponent<Character>();
			if (selectedCharacter != null && !string.IsNullOrEmpty(selectedCharacter.baseCharacterId)) {
				characterRequiresBase = selectedCharacter.baseCharacterId;
			}
			else {
				Destroy(lo.gameObject);
			}
		}
		Character characterToBeReplaced = null;
		Character[] charactersInScene = characters.GetComponentsInChildren<Character>();
		// A child character with a LoadedObject survives only if its id is the selected id or the
		// required base id; those without one are kept. Example: selected B with base A keeps A
		// and B and destroys the rest.
		for (int i = 0; i < charactersInScene.Length; ++i) {
			Character chara = charactersInScene[i];
			LoadedObject loadedObject = chara.GetComponent<LoadedObject>();
			if (loadedObject != null) {
				if (loadedObject.Id() != GameData.selectedCharacter) {
					if (string.IsNullOrEmpty(characterRequiresBase) || loadedObject.Id() != characterRequiresBase) {
						Destroy(chara.gameObject);
						continue;
					}
				}
			}
			// With a base required, the last surviving character in iteration order becomes the
			// one replaced.
			if (!string.IsNullOrEmpty(characterRequiresBase)) {
				characterToBeReplaced = chara;
			}

			SimpleIKSolver[] solvers = chara.gameObject.GetComponentsInChildren<SimpleIKSolver>();
			foreach (SimpleIKSolver solver in solvers) {
				solver.SetUp();
			}
		}

		if (selectedCharacter != null) {
			if (characterToBeReplaced != null) {
				// The new character is posed onto the old one with its Animator off. Each of its
				// transforms then goes under the first same-named transform in the old hierarchy,
				// so the old bones carry the new meshes.
				selectedCharacter.GetComponent<Animator>().enabled = false;
				selectedCharacter.transform.position = characterToBeReplaced.transform.position;
				selectedCharacter.transform.rotation = characterToBeReplaced.transform.rotation;
				selectedCharacter.transform.SetParent(characterToBeReplaced.transform.parent, true);
				selectedCharacter.transform.localScale = characterToBeReplaced.transform.localScale;

				List<Transform> characterTransforms = new List<Transform>();
				List<Transform> characterToBeReplacedTransforms = new List<Transform>();
				Util.GetTransformList(selectedCharacter.transform, characterTransforms);
				Util.GetTransformList(characterToBeReplaced.transform, characterToBeReplacedTransforms);

				// Collected before reparenting, because afterwards the new character's renderers
				// would also sit under the old hierarchy and be found here.
				Renderer[] renderersToDestroy = characterToBeReplaced.GetComponentsInChildren<Renderer>();

				foreach (Transform tr in characterTransforms) {
					foreach (Transform tr2 in characterToBeReplacedTransforms) {
						if (tr.name.Equals(tr2.name)) {
							tr.SetParent(tr2, true);
							tr.position = tr2.position;
							tr.rotation = tr2.rotation;
							tr.localScale = Vector3.one;
							break;
						}
					}
				}

				foreach (Renderer r in renderersToDestroy) {
					Destroy(r);
				}
			}
			else {
				// A loaded character with a base id but no matching scene character is discarded.
				Destroy(selectedCharacter.gameObject);
			}
		}

		// Rigidbody.centerOfMass is in local space, so the marker's world position is converted.
		rb.centerOfMass = transform.InverseTransformPoint(centerOfMass.position);
		// Gives an immediate horizontal velocity of maxSpeed along the car's facing, ignoring its
		// vertical tilt.
		rb.AddForce(new Vector3(transform.forward.x,0,transform.forward.z) * maxSpeed, ForceMode.VelocityChange);
		
		shieldParts = new List<ShieldPart>();
		// Shield parts are mesh renderers on the Player layer that are not under a RocketModel or
		// a Character.
		MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mr in mrs) {
			if (mr.gameObject.GetComponentInParent<RocketModel>() == null && mr.gameObject.GetComponentInParent<Character>() == null && mr.gameObject.layer == LayerMask.NameToLayer("Player")) {
				ShieldPart sp = new ShieldPart();
				sp.meshRenderer = mr;
				sp.defaultMaterial = mr.material;
				shieldParts.Add(sp);
			}			
		}

		activePickups = new List<ActivePickup>();

		if (rocketEffects != null) {
			rocketEffects.StopEffect();
		}

		if (magnetEffects != null) {
			magnetEffects.StopEffect();
		}

		if (magnetTransform == null)
			magnetTransform = transform;

		TrackNode.nextPickup = 250;
	}

	/// <summary>
	/// Both values share units with distance. tornadoProgress follows targetTornadoProgress at no
	/// more than 30 units per second.
	/// </summary>
	private float tornadoProgress = -60;
	private float targetTornadoProgress = -60;

	/// <summary>
	/// Reverses the dying setup from Update. It turns physics back on, places the car 3 units above
	/// the recorded death point facing the recorded direction, zeroes its velocities and grants a
	/// 6-second rocket.
	/// </summary>
	public void Continue() {
		foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>()) {
			rb.isKinematic = false;
			rb.useGravity = true;
			rb.detectCollisions = true;
		}
		CameraFollow.locked = true;

		TornadoEffect.Instance().SetStrength(0);

		foreach (WheelModel wm in GetComponentsInChildren<WheelModel>()) {
			wm.EnableTireScreeches();
		}

		this.transform.position = dieCenter + Vector3.up * 3;
		this.transform.rotation = Quaternion.LookRotation(dieForward);
		Rigidbody rigidbody = GetComponent<Rigidbody>();
		if (rigidbody != null) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		}

		dying = false;

		// Example: at distance 840 both values become 740, so the HUD fill reads (840-740)/120,
		// about 0.83.
		tornadoProgress = distance - 100;
		targetTornadoProgress = tornadoProgress;
		CameraFollow.Reset();

		ApplyPickup(Pickup.PickupType.ROCKET, 6.0f);

		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.GAMEPLAY, true);
	}

	private Vector3 dieCenter;
	private Vector3 dieForward;
	private float fastStartTime;
	private float prevVelocity;

	private float dyingStartTime;
	private bool dying = false;

	private Vector3 smoothedForwardVelocity;
	private float maxEngineVolume;

	private bool playerIsAirborne;
	private float lastReportedJumpDistance;
	private bool airFromRocket;

	// Update is called once per frame
	void Update () {

		if (GameController.gameState == GameState.PAUSE) {
			return;
		}

		// For 5 seconds the car drifts forward, rises and is pulled toward
		// CameraFollow.endCarTarget. It spins at a rate growing with time squared, for example
		// 1200 degrees per second at 2 s. The rest of Update is skipped.
		if (dying) {
			float timeSinceDeath = Time.time - dyingStartTime;
			if (timeSinceDeath < 5.0f) {
				this.transform.position += TrackNode.forward * 1.0f * Time.deltaTime + Vector3.up * 0.7f * Time.deltaTime * timeSinceDeath;
				transform.position += (CameraFollow.endCarTarget.position - transform.position).normalized * 9.0f * timeSinceDeath*timeSinceDeath * Time.deltaTime;
				this.transform.Rotate(Vector3.up * 300.0f * Time.deltaTime * timeSinceDeath * timeSinceDeath, Space.World);
			}
			engineLoop.volume = Mathf.MoveTowards(engineLoop.volume, 0.0f, 0.1f * Time.deltaTime * engineSoundMultiplier);
			return;
		}

		float velocityMagnitude = rb.velocity.magnitude;
		// Marks the moment speed first rises past 80% of maxSpeed. The extra pitch and engine
		// strength ramp over 35 seconds from then.
		if (velocityMagnitude >= 0.8f * maxSpeed && prevVelocity < maxSpeed * 0.8f) {
			fastStartTime = Time.time;
		}

		//max sound volume goes up fast at the start of the game
		if (maxEngineVolume < 1) maxEngineVolume = Mathf.MoveTowards(maxEngineVolume, 1, 1 * Time.deltaTime);

		float newVol = Mathf.Lerp(0.4f, 0.5f, velocityMagnitude / maxSpeed);
		// Example with pitches 0.75 and 1.25 at 90% speed: base 1.2. After 35 fast seconds it adds
		// extraEnginePitch times 0.8, and it subtracts up to 0.05 at full steer.
		float newPitch = Mathf.Lerp(minSpeedEnginePitch, maxSpeedEnginePitch, velocityMagnitude / maxSpeed) + (velocityMagnitude > 0.8f * maxSpeed ? (Mathf.Lerp(0, extraEnginePitch, (Time.time - fastStartTime) / 35.0f) * 0.8f) : 0) - Mathf.Abs(frontWheels[0].steerAngle/maxSteerAngle) * 0.05f;

		if (engine != null) {
			engine.SetStrength(velocityMagnitude > 0.8f * maxSpeed ? Mathf.Lerp(0, 1, (Time.time - fastStartTime) / 35.0f) : 0);
		}

		// During a rocket the volume is fixed and pitch is left as it was.
		if (hasRocket) {
			engineLoop.volume = Mathf.Min(0.4f, maxEngineVolume) * engineSoundMultiplier;
		}
		else {
			engineLoop.volume = Mathf.Min(newVol, maxEngineVolume) * engineSoundMultiplier;
			engineLoop.pitch = newPitch;
		}
		prevVelocity = velocityMagnitude;
		
		// Halves the gap to the current horizontal velocity each frame. Slow uses it to restore
		// speed after a shielded hit.
		smoothedForwardVelocity = Vector3.Lerp(smoothedForwardVelocity, new Vector3(rb.velocity.x, 0, rb.velocity.z), 0.5f);

		for (int i = 0; i < driveWheels.Length; i++) {
			if (driveWheels[i].motorTorque + driveTorque * Time.deltaTime <= maxDriveTorque) {
				driveWheels[i].motorTorque += driveTorque * Time.deltaTime;
			}
		}

		//left right input
		bool leftInput = false;
		bool rightInput = false;
		// Touches on the left half set left, others set right. With both sides pressed, neither
		// steering branch runs and the wheels recentre at double rate.
		for (int i = 0; i < Input.touches.Length; ++i) {
			if (leftInput && rightInput) {
				break;
			}
			if (Input.touches[i].position.x < Screen.width / 2) {
				leftInput = true;
			}
			else if (Input.touches[i].position.x >= Screen.width / 2) {
				rightInput = true;
			}
		}
		if (Input.GetKey(KeyCode.LeftArrow)) {
			leftInput = true;
		}
		if (Input.GetKey(KeyCode.RightArrow)) {
			rightInput = true;
		}
		if (leftInput && !rightInput) {
			for (int i = 0; i < frontWheels.Length; i++) {
				// Each front wheel also adds a sideways velocity change of 2 per second at its own
				// position, which turns the body as well as shifting it.
				frontWheels[i].steerAngle = Mathf.MoveTowards(frontWheels[i].steerAngle, -maxSteerAngle, steerRate * Time.deltaTime);
				rb.AddForceAtPosition(-transform.right*2.0f*Time.deltaTime*extraTurnForceMultiplier, frontWheels[i].transform.position, ForceMode.VelocityChange);
			}
		}
		if (rightInput && !leftInput) {
			for (int i = 0; i < frontWheels.Length; i++) {
				frontWheels[i].steerAngle = Mathf.MoveTowards(frontWheels[i].steerAngle, maxSteerAngle, steerRate * Time.deltaTime);
				rb.AddForceAtPosition(transform.right * 2.0f * Time.deltaTime * extraTurnForceMultiplier, frontWheels[i].transform.position, ForceMode.VelocityChange);
			}
		}
		if (!(leftInput ^ rightInput)) {
			for (int i = 0; i < frontWheels.Length; i++) {
				frontWheels[i].steerAngle = Mathf.MoveTowards(frontWheels[i].steerAngle, 0, 2 * steerRate * Time.deltaTime);
			}
		}
		
		//debug
		if (Input.GetKeyDown(KeyCode.Space)) {
			rb.velocity = Vector3.zero;
			rb.isKinematic = !rb.isKinematic;
		}
		//end debug
		TrackNode highestTrackNodeBelowMe = null;
		// Among every track node hit straight below, the one with the smallest number is chosen.
		RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, Mathf.Infinity,LayerMask.GetMask("Track","InactiveTrack"));
		for (int i = 0; i < hits.Length; i++) {
			TrackNode tn = hits[i].collider.gameObject.GetComponent<TrackNode>();
			if (tn != null) {
				if (highestTrackNodeBelowMe == null || tn.number < highestTrackNodeBelowMe.number) {
					highestTrackNodeBelowMe = tn;
				}
			}
		}

		if (highestTrackNodeBelowMe != null) {
			HandleTrackNode(highestTrackNodeBelowMe);
		}

		// Euler angles come back in 0..360. Example with maxPitch 20: x=30 becomes 20, x=300
		// becomes 340, and x=350 is left alone.
		Vector3 locRot = transform.localRotation.eulerAngles;
		if (locRot.x > maxPitch && locRot.x < 180) {
			locRot.x = maxPitch;
		}
		else if (locRot.x >= 180 && locRot.x < 360 - maxPitch) {
			locRot.x = 360 - maxPitch;
		}
		if (locRot.z > maxRoll && locRot.z < 180) {
			locRot.z = maxRoll;
		}
		else if (locRot.z >= 180 && locRot.z < 360 - maxRoll) {
			locRot.z = 360 - maxRoll;
		}
		transform.localRotation = Quaternion.Euler(locRot);

		// Signed yaw against the camera's forward. Once it is beyond maxYaw and still turning
		// further out, the yaw rate is halved each frame.
		float ourYaw = Vector3.Angle(CameraFollow.forward, transform.forward)*Mathf.Sign(Vector3.Cross(CameraFollow.forward, transform.forward).y);
		Vector3 r = rb.angularVelocity;
		if (ourYaw < -maxYaw && r.y < 0) {
			r.y *= 0.5f;
		}
		else if (ourYaw > maxYaw && r.y > 0) {
			r.y *= 0.5f;
		}
		rb.angularVelocity = r;

		Vector3 forwardVelocity = rb.velocity;
		forwardVelocity.y = 0;
		// Caps only horizontal speed; vertical velocity is kept so jumps and falls are unaffected.
		if (forwardVelocity.magnitude > maxSpeed) {
			forwardVelocity = forwardVelocity.normalized * maxSpeed;
			rb.velocity = new Vector3(forwardVelocity.x, rb.velocity.y, forwardVelocity.z);
		}
		rb.AddForce(new Vector3(transform.forward.x, 0, transform.forward.z)*extraAccel*Time.deltaTime,ForceMode.VelocityChange);

		// Example with maxSpeed 15: the pursuer reaches 7.5 in 0.75 s at 10 per second, then 13.5
		// three seconds later at 2 per second.
		if (tornadoSpeed < maxSpeed/2) {
			tornadoSpeed += 10.0f * Time.deltaTime;
		}
		else if (tornadoSpeed < maxSpeed*0.9f) {
			tornadoSpeed += 2.0f * Time.deltaTime;
		}

		targetTornadoProgress += Time.deltaTime*tornadoSpeed;
		// The pursuer target is never allowed more than 100 units behind the car.
		if (distance - targetTornadoProgress > 100) {
			targetTornadoProgress = distance - 100;
		}
		tornadoProgress = Mathf.MoveTowards(tornadoProgress, targetTornadoProgress, 30.0f*Time.deltaTime);
		

		if (!rightBoundary.GetSide(this.transform.position)) {
			rb.AddForce(CameraFollow.rightPlane.normal * 20*Time.deltaTime,ForceMode.VelocityChange);
		}
		else if (!leftBoundary.GetSide(this.transform.position)) {
			rb.AddForce(CameraFollow.leftPlane.normal * 20*Time.deltaTime,ForceMode.VelocityChange);
		}
		// Falling below -100 ends the run by loading the main menu.
		if (this.transform.position.y < -100) {
			UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenus");
			return;
		}

		//reverse
		if (Vector3.Dot(rb.velocity, TrackNode.forward) < 0) {
			rb.velocity = rb.velocity - Vector3.Project(rb.velocity, TrackNode.forward);
		}

		// Physics is frozen so the dying branch can move the transform directly. Setting dying
		// here also makes the pickup loop below expire every pickup this frame.
		if (tornadoProgress > distance) {
			foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>()) {
				rb.isKinematic = true;
				rb.useGravity = false;
				rb.detectCollisions = false;
			}

			dying = true;
			dyingStartTime = Time.time;
			CameraFollow.locked = false;

			TornadoEffect.Instance().SetStrength(5);

			foreach (WheelModel wm in GetComponentsInChildren<WheelModel>()) {
				wm.DisableTireScreeches();
			}

			dieCenter = TrackNode.centerPt;
			dieForward = TrackNode.forward;

			ScreenshotManager.Instance().RenderScore();

			StartCoroutine(WaitThenPlayOutro(0.3f));
		}

		// Reads 1 when the car is 120 or more units ahead of the pursuer.
		PlayerHud.Instance().SetTornadoFill(Mathf.Clamp((distance - tornadoProgress) / 120.0f, 0, 1));

		// Expired entries are removed after the loop. Each was written back before being queued,
		// so List.Remove finds it by field-wise struct equality.
		List<ActivePickup> pickupsToRemove = new List<ActivePickup>();
		for (var i = 0; i < activePickups.Count; ++i) {
			var pickup = activePickups[i];
			pickup.timeLeft -= Time.deltaTime;
			activePickups[i] = pickup;
			PlayerHud.Instance().UpdatePowerupUI(pickup.pickupType, Mathf.Clamp(pickup.timeLeft / pickup.duration, 0, 1));
			if (pickup.timeLeft <= 0 || dying) {
				switch (pickup.pickupType) {
					// Rocket expiry restores gravity and gives every child rigidbody track-forward
					// velocity at maxSpeed. It also reactivates character rigidbodies and puts
					// their detached parts back with the saved local pose.
					case Pickup.PickupType.ROCKET:
						hasRocket = false;
						foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>()) {
							rb.useGravity = true;
							rb.velocity = TrackNode.forward*maxSpeed;
						}
						Rigidbody[] prbs = characters.GetComponentsInChildren<Rigidbody>(true);
						foreach (Rigidbody rb in prbs) {
							rb.gameObject.SetActive(true);
							foreach (RigidbodyParts rs in characterRigidbodyParts) {
								if (rs.rigidbody == rb) {
									foreach (DetachedPart s in rs.parts) {
										s.transform.SetParent(rb.transform);
										s.transform.localScale = s.localScale;
										s.transform.localRotation = s.localRotation;
										s.transform.localPosition = s.localPosition;
									}
									break;
								}
							}
						}
						characterRigidbodyParts.Clear();
						if (rocketEffects != null) {
							rocketEffects.StopEffect();
						}

						Pickup.playerInAir = false;
						Pickup[] pickups = FindObjectsOfType<Pickup>();
						foreach (Pickup p in pickups) {
							p.HideUnhide(false);
						}
						break;
					// Shield expiry restores each saved default material and the regular impact
					// clip.
					case Pickup.PickupType.SHIELD:
						hasShield = false;
						if (regularImpactClip != null && impactSound != null) {
							impactSound.clip = regularImpactClip;
						}
						foreach (ShieldPart sp in shieldParts) {
							sp.meshRenderer.material = sp.defaultMaterial;
						}
						CameraFollow.MetalLight(false);
						if (metalOutSound != null) {
							AudioSource2D.PlayClip(metalOutSound, 1.0f);
						}
						break;
					case Pickup.PickupType.MAGNET:
						hasMagnet = false;
						if (magnetEffects != null) {
							magnetEffects.StopEffect();
						}
						break;
					default:
						break;
				}
				pickupsToRemove.Add(pickup);
			}
		}

		foreach (ActivePickup ap in pickupsToRemove) {
			activePickups.Remove(ap);
		}
		
		// During a rocket, left and right shift the path offset toward plus or minus 6 at 8 per
		// second, and release returns it to 0 at 2 per second.
		if (hasRocket) {
			float rocketAddRotation = 0;
			if (leftInput && !rightInput) {
				rocketLROffset = Mathf.MoveTowards(rocketLROffset, 6, 8.0f * Time.deltaTime);
				rocketAddRotation = 20;
			}
			if (rightInput && !leftInput) {
				rocketLROffset = Mathf.MoveTowards(rocketLROffset, -6.0f, 8.0f * Time.deltaTime);
				rocketAddRotation = -20;
			}
			if (!(leftInput ^ rightInput)) {
				rocketLROffset = Mathf.MoveTowards(rocketLROffset, 0, 2 * Time.deltaTime);
			}
			rocketParam += rocketParamSpeed * Time.deltaTime;
			TrackNode lastRocketNode;
			// rocketParam is a per-node spline parameter. When the returned node differs, the car
			// has moved onto the next node, so 1 is subtracted.
			Vector3 newPosition = rocketNode.GetPointOnSpline(rocketParam, out lastRocketNode);
			if (rocketNode != lastRocketNode) {
				rocketParam -= 1.0f;
				rocketNode = lastRocketNode;
			}

			Vector3 side = Vector3.Cross(TrackNode.forward, Vector3.up).normalized;
			// Flies 4 units above the spline with a 0.5-unit sine bob.
			Vector3 positionWithOffset = newPosition + Vector3.up * (4.0f + Mathf.Sin(Time.time * 5) * 0.5f) + side * (rocketLROffset);
			Vector3 rocketLookDir = TrackNode.forward;
			if (!Mathf.Approximately(rocketLookDir.magnitude, 0.0f)) {
				Quaternion q = Quaternion.AngleAxis(Mathf.Sin(Time.time*2)*5, Vector3.up)*Quaternion.AngleAxis(Mathf.Sin(Time.time*1)*12 + rocketAddRotation, rocketLookDir)* Quaternion.LookRotation(rocketLookDir);

				// Turn speed grows with the squared normalized gap. Example: a 10-degree gap while
				// steering gives (10+6.67)/20, about 0.83, squared about 0.69, so about 62 degrees
				// per second.
				float rotateToAmount = Vector3.Angle(q * Vector3.forward, transform.forward);
				rotateToAmount = Mathf.Clamp((rotateToAmount + Mathf.Abs(rocketAddRotation / 3.0f)) / 20.0f, 0, 1);
				rotateToAmount *= rotateToAmount;
				transform.rotation = Quaternion.RotateTowards(transform.rotation, q, rotateToAmount * 90 * Time.deltaTime);
			}
			// rocketOffset starts as the gap between car and path and shrinks at 5 units per
			// second, so the car glides onto the path.
			rb.MovePosition(positionWithOffset + rocketOffset);
			// Spline speed rises by 50 per second until capped at 0.55.
			rocketParamSpeed += maxSpeedRampStart * Time.deltaTime;
			rocketParamSpeed = Mathf.Min(rocketParamSpeed, 0.55f);
			rocketOffset = Vector3.MoveTowards(rocketOffset, Vector3.zero, 5 * Time.deltaTime);
		}

		if (hasMagnet) {
			// Coins within 15 units move toward the magnet at 25 times (1 - squared distance/225)
			// per second. Example: a coin 9 away gives 81/225 = 0.36, so 16 units per second.
			Collider[] coinsInRange = Physics.OverlapSphere(magnetTransform.position, 15.0f, 1<<LayerMask.NameToLayer("Coins"));
			foreach (Collider c in coinsInRange) {
				float dist = Mathf.Clamp(Vector3.SqrMagnitude(c.transform.position - magnetTransform.position),0.0f,225.0f) / 225.0f;
				float mult = (1.0f - dist) * 25.0f;
				c.transform.position = Vector3.MoveTowards(c.transform.position, magnetTransform.position, mult *Time.deltaTime);
			}
		}

		// Airborne only when no wheel collider reports ground contact.
		bool allWheelsInAir = true;
		foreach (WheelCollider wc in GetComponentsInChildren<WheelCollider>()) {
			if (wc.isGrounded) {
				allWheelsInAir = false;
				break;
			}
		}

		// Moves the jump baseline along while on a rocket, so rocket flight never counts as jump
		// distance.
		if (hasRocket) {
			lastReportedJumpDistance = distance;
		}

		if (allWheelsInAir) {
			if (!playerIsAirborne) {
				// Airtime that began during a rocket stays excluded even after the rocket ends,
				// until the wheels touch down.
				airFromRocket = hasRocket;
				lastReportedJumpDistance = distance;
				playerIsAirborne = true;
			}
			else {
				if (!hasRocket && !airFromRocket) {
					// Reports whole units only. The baseline is reset to the current distance, so
					// the fractional remainder is dropped.
					int i = (int)(distance - lastReportedJumpDistance);
					if (i > 0) {
						MissionsManager.Instance().ProgressMissions(MissionGoal.JUMP, i);
						lastReportedJumpDistance = distance;
					}
				}
			}
		}
		else {
			if (playerIsAirborne && !hasRocket && !airFromRocket) {
				int i = (int)(distance - lastReportedJumpDistance);
				if (i > 0) {
					MissionsManager.Instance().ProgressMissions(MissionGoal.JUMP, i);
				}
			}
			playerIsAirborne = false;
		}
	}

	/// <summary>
	/// After the delay, casts 100 units down from 50 above the car on the BarnTrigger layer,
	/// including triggers. If the hit has a parent Barn, its roof is blown. Then the outro plays
	/// and the pursuer effect is set to strength 1 at half volume.
	/// </summary>
	private IEnumerator WaitThenPlayOutro(float waitTime) {
		yield return new WaitForSeconds(waitTime);

		RaycastHit barnHit;
		if (Physics.Raycast(this.transform.position + Vector3.up * 50, Vector3.down, out barnHit, 100, 1 << LayerMask.NameToLayer("BarnTrigger"), QueryTriggerInteraction.Collide)) {
			Barn b = barnHit.collider.gameObject.GetComponentInParent<Barn>();
			if (b != null) {
				b.BlowRoof();
			}
		}

		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.OUTRO, false);

		TornadoEffect.volumePremultiply = 0.5f;
		TornadoEffect.Instance().SetStrength(1);
	}

	public bool HasShield() {
		return hasShield;
	}

	private bool hasShield = false;
	private bool hasRocket = false;
	private bool hasMagnet = false;

	private TrackNode rocketNode;
	private float rocketParam;
	private float rocketParamSpeed;
	private Vector3 rocketOffset;
	private float rocketLROffset;
	
	/// <summary>
	/// A pickup type already active only has its duration and time reset, plus shield or magnet
	/// sounds; its activation steps are not repeated. A new type is added and activated.
	/// </summary>
	public void ApplyPickup(Pickup.PickupType pickupType, float pickupDuration) {
		for (int i = 0; i < activePickups.Count; ++i) {
			if (activePickups[i].pickupType == pickupType) {
				ActivePickup ap = activePickups[i];
				ap.duration = pickupDuration;
				ap.timeLeft = pickupDuration;
				activePickups[i] = ap;
				if (pickupType == Pickup.PickupType.SHIELD) {
					if (metalInSound != null) {
						AudioSource2D.PlayClip(metalInSound, 1.0f);
					}
				}
				else if (pickupType == Pickup.PickupType.MAGNET) { 
					if (magnetInSound != null) {
						AudioSource2D.PlayClip(magnetInSound, 1.0f);
					}
				}
				PlayerHud.Instance().UpdatePowerupUI(pickupType, 1.0f);
				return;
			}
		}
		ActivePickup newPickup = new ActivePickup();
		newPickup.pickupType = pickupType;
		newPickup.duration = pickupDuration;
		newPickup.timeLeft = pickupDuration;
		if (newPickup.pickupType == Pickup.PickupType.ROCKET) {
			CameraShake cs = CameraShake.Instance();
			if (cs != null) {
				cs.Shake(0.2f, newPickup.duration);
			}
		}
		activePickups.Add(newPickup);
		PlayerHud.Instance().UpdatePowerupUI(pickupType, 1.0f);
		switch (pickupType) {
			case Pickup.PickupType.SHIELD:
				hasShield = true;
				if (shieldMaterial != null) {
					foreach (ShieldPart sp in shieldParts) {
						sp.meshRenderer.material = shieldMaterial;
					}
					CameraFollow.MetalLight(true);
				}
				if (metalInSound != null) {
					AudioSource2D.PlayClip(metalInSound, 1.0f);
				}
				break;
			case Pickup.PickupType.ROCKET:
				hasRocket = true;
				// Gravity is turned off on every child rigidbody, since Update places the car with
				// MovePosition during the flight.
				foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>()) {
					rb.useGravity = false;
				}
				characterRigidbodyParts.Clear();
				Rigidbody[] prbs = characters.GetComponentsInChildren<Rigidbody>(true);
				foreach (Rigidbody rb in prbs) {
					var rs = new RigidbodyParts();
					rs.rigidbody = rb;
					rs.parts = new List<DetachedPart>();
					// Always takes child 0, because SetParent removes it from this list. Parts go
					// to the rigidbody's parent so they stay active when its object is
					// deactivated.
					while (rb.transform.childCount > 0) {
						var s = new DetachedPart();
						s.transform = rb.transform.GetChild(0);
						s.localPosition = s.transform.localPosition;
						s.localRotation = s.transform.localRotation;
						s.localScale = s.transform.localScale;
						s.transform.SetParent(rb.transform.parent);
						rs.parts.Add(s);
					}
					characterRigidbodyParts.Add(rs);
					rb.gameObject.SetActive(false);
				}
				if (rocketEffects != null) {
					rocketEffects.StartEffect();
				}

				// Needs curNode set by an earlier HandleTrackNode. The offset records how far the
				// car sits from the spline point 4 units up, so the flight starts where the car
				// is.
				rocketNode = curNode;
				rocketParam = rocketNode.GetProgressAlong(transform.position);
				TrackNode lastRocketNode;
				Vector3 startingRocketCarPos = rocketNode.GetPointOnSpline(rocketParam, out lastRocketNode) + Vector3.up * 4;
				rocketOffset = transform.position - startingRocketCarPos;
				if (lastRocketNode != rocketNode) {
					rocketNode = lastRocketNode;
					rocketParam -= 1;
				}
				rocketLROffset = 0;
				Vector3 projectedForward = Vector3.Project(GetComponentInParent<Rigidbody>().velocity, TrackNode.forward);
				// Track-forward speed divided by node spacing gives nodes per second. For example,
				// 15 units per second with a spacing of 30 gives 0.5.
				rocketParamSpeed = projectedForward.magnitude/TrackNode.nodeSpacing;
				curNode.MakeAirCoins();

				Pickup.playerInAir = true;
				Pickup[] pickups = FindObjectsOfType<Pickup>();
				foreach (Pickup p in pickups) {
					p.HideUnhide(false);
				}

				// A rocket pushes the pursuer target back 30, but never more than 100 behind the
				// car.
				targetTornadoProgress -= 30;
				if (targetTornadoProgress < distance - 100) {
					targetTornadoProgress = distance - 100;
				}
				break;
			case Pickup.PickupType.MAGNET:
				hasMagnet = true;
				if (magnetEffects != null) {
					magnetEffects.StartEffect();
				}
				if (magnetInSound != null) {
					AudioSource2D.PlayClip(magnetInSound, 1.0f);
				}
				break;
			default:
			break;
		}
	}

	private IEnumerator WaitThenLoadLevel() {
		yield return new WaitForSeconds(6.0f);
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenus");
	}

	private float tornadoSpeed = 0;

	private const float maxSpeedRampStart = 50.0f;
	private const float maxSpeedRampEnd = 500.0f;

	/// <summary>
	/// Example: distance 50 or less gives 15, 500 or more gives 18, and 275 gives 16.5.
	/// </summary>
	private void SetMaxSpeed(float distanceTravelled) {
		float a = Mathf.Clamp((distanceTravelled - maxSpeedRampStart) / (maxSpeedRampEnd - maxSpeedRampStart), 0, 1);
		maxSpeed = Mathf.Lerp(15.0f, 18.0f, a);
	}

	private TrackNode curNode;

	private float distance;
	private float multipliedScore;
	private int lastReportedDistance;

	private void HandleTrackNode(TrackNode tn) {
		if (curNode != tn) {
			// Beyond about 70.7 units from the origin, everything is shifted so the car sits at
			// the origin. Nodes and centerPt are shifted before the position is zeroed, because
			// the shift reads it.
			if (transform.position.sqrMagnitude > 5000) {
				TrackNode.ShiftAll(-transform.position);
				TrackNode.centerPt += -transform.position;
				foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
					if (ps.simulationSpace == ParticleSystemSimulationSpace.World) {
						// World-space particles do not move with the shift, so each one is offset
						// by the same amount to stay in place visually. Only the live particles
						// are written back.
						var parts = new ParticleSystem.Particle[ps.maxParticles];
						int count = ps.GetParticles(parts);
						for (int i = 0; i < count; ++i) {
							parts[i].position -= transform.position;
						}
						ps.SetParticles(parts, count);
					}
				}
				transform.position = Vector3.zero;
			}
			if (tn != null) {
				// Keeps up to five nodes ahead, stopping at the first CreateNext that returns
				// null.
				TrackNode nextNode = tn.CreateNext();
				if (nextNode != null) {
					nextNode = nextNode.CreateNext();
				}
				if (nextNode != null) {
					nextNode = nextNode.CreateNext();
				}
				if (nextNode != null) {
					nextNode = nextNode.CreateNext();
				}
				if (nextNode != null) {
					nextNode = nextNode.CreateNext();
				}
				tn.CleanUp();
			}
		}

		float prevDistance = distance;

		// Forward returns the track direction and writes the distance along the track into
		// distance.
		CameraFollow.forward = tn.Forward(transform.position, out distance);

		// Fires once, on the frame distance first crosses 25.
		if (prevDistance < 25 && distance >= 25) {
			PlayerHud.Instance().DoTutorial();
			PlayerHud.Instance().DoMissionsTutorial();
		}

		float distanceTravelled = distance - prevDistance;
		// Example: baseline 10 and distance 12.7 report 2 and set the baseline to 12, so the
		// fraction carries over.
		int intDistance = (int)distance - lastReportedDistance;
		if (intDistance >= 1) {
			MissionsManager.Instance().ProgressMissions(MissionGoal.DRIVE, intDistance);
			lastReportedDistance = (int)distance;
		}
		multipliedScore += distanceTravelled * MissionsManager.multiplier;
		GameData.gamePlayScore = (int)Mathf.Floor(multipliedScore);
		SetMaxSpeed(distance);

		if (distance - tornadoProgress < 60) {
			// Example: a gap of 30 gives (1-0.5)*1.2 = 0.6, and a gap of 0 gives 1.2.
			float tornadoStr = (1 - (distance - tornadoProgress) / 60.0f) * 1.2f;
			TornadoEffect.Instance().SetStrength(tornadoStr);
		}
		else {
			TornadoEffect.Instance().SetStrength(0);
		}

		curNode = tn;
	}

	public static bool hasDoneTornadoTutorial = false;

	/// <summary>
	/// Clamps the factor to 0..1 before scaling, and returns if nothing is left. Example unshielded
	/// with factor 0.3: x and z velocity become 0.7 times, the pursuer target gains 6, and the
	/// impact volume is 0.5.
	/// </summary>
	public void Slow(float factor, bool playSound=true) {
		factor = slowdownPreMultiply*Mathf.Clamp(factor, 0, 1);
		if (factor <= 0) {
			return;
		}
		// The tutorial and camera shake happen only when neither shield nor rocket is active.
		if (!hasShield && !hasRocket) {
			if (!hasDoneTornadoTutorial) {
				PlayerHud.Instance().DoTornadoTutorial();
				hasDoneTornadoTutorial = true;
			}
			CameraShake cs = CameraShake.Instance();
			if (cs != null) {
				cs.Shake(Mathf.Lerp(0.0f, 0.5f, factor), Mathf.Lerp(0.1f, 0.35f, factor));
			}
		}
		if (rb != null) {
			rb.velocity = new Vector3(rb.velocity.x * (1 - factor), rb.velocity.y, rb.velocity.z * (1 - factor * (hasShield ? 0 : 1)));
		}
		targetTornadoProgress += 20 * (factor * (hasShield? 0 : 1));
		factor = Mathf.Clamp(factor, 0.5f, 1.0f);
		impactSound.volume = factor;
		if (hasShield) {
			if (shieldImpactClips.Length > 0) {
				impactSound.clip = shieldImpactClips[Random.Range(0, shieldImpactClips.Length)];
				impactSound.volume = 1;
			}
			// A shielded hit replaces velocity with the smoothed horizontal velocity from before
			// the hit and zeroes the vertical part.
			rb.velocity = new Vector3(smoothedForwardVelocity.x, 0, smoothedForwardVelocity.z);
		}
		else {
			if (regularImpactClip != null) {
				impactSound.clip = regularImpactClip;
			}
		}
		// Shielded hits always play, even when playSound is false.
		if (playSound || hasShield) {
			impactSound.Play();
		}
	}
}
