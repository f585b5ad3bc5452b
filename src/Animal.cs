/*
 * A pooled creature that hops across a surface through a Waiting, Crouching and Hopping cycle run
 * from Update, resting for a random time between hops. Start resets its physics to kinematic, can
 * snap it onto the nearest surface below (recycling it if there is none), caches its stand and
 * crouch scales and its hop offsets, and after 0.1 s recycles it if it overlaps something else.
 * ChooseNextPos picks each hop target with a downward ray and an obstacle capsule cast, keeping
 * positions in the parent's local space. A Player or TransparentFX collider entering the trigger
 * slows the car, plays sounds and turns the animal into a ragdoll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Animal : PooledPrefab
{
    [SerializeField]
    private float hopDist = 1.0f;

    [SerializeField]
    private float hopSpeed = 1.0f;

    [SerializeField]
    private float hopHeight = 0.5f;

    [SerializeField]
    private float minSmallPause = 1.0f;

    [SerializeField]
    private float maxSmallPause = 1.0f;

    [SerializeField]
    private float turnSpeed = 90.0f;

    [SerializeField]
    private float minBigPause = 2.0f;

    [SerializeField]
    private float maxBigPause = 3.0f;

    [SerializeField]
    private float bigPauseProb = 0.5f;

    [SerializeField]
    private float squatSpeed = 1.0f;

    [SerializeField]
    private bool snapToSurface = false;

    [SerializeField]
    private LayerMask surfaceMask;

    [SerializeField]
    private bool doesMove = true;

    [SerializeField]
    protected float slowingFactor;

    [SerializeField]
    private Rigidbody mainRigidbody;

    [SerializeField]
    private MissionGoal missionGoalType;

    [SerializeField]
    private LayerMask movementCastMask;

    [SerializeField]
    private float minIdleTiming = 3.0f;

    [SerializeField]
    private float maxIdleTiming = 6.0f;

    [SerializeField]
    private Transform hopTransform;

    [SerializeField]
    private bool doesArc;

    [SerializeField]
    private bool ignorePause;

    [HideInInspector]
    public TrackNode creatorNode;

    [SerializeField]
    protected AudioSource audioSource;

    [SerializeField]
    protected AudioClip[] idleSounds;

    [SerializeField]
    protected AudioClip[] hitSounds;

    [SerializeField]
    private AudioClip[] impactSounds;

    [SerializeField]
    private GameObject waterRipple;

    [SerializeField]
    private BoxCollider intersectionCollider;

    [SerializeField]
    private LayerMask intersectionMask;

    /// <summary>
    /// Earliest Time.time at which an idle sound may play. Start seeds it between 0 and
    /// maxIdleTiming, and each idle sound pushes it on by minIdleTiming to maxIdleTiming.
    /// </summary>
    protected float nextIdle;

    /// <summary>
    /// Waiting lasts until nextAction, Crouching squashes the scale toward crouchScale, and Hopping
    /// moves the animal toward nextPos before it returns to Waiting.
    /// </summary>
    private enum MovementState
    {
        Waiting,
        Crouching,
        Hopping
    }

    private MovementState movementState;

    /// <summary>
    /// Once ChooseNextPos succeeds, lastPos and nextPos are in the parent's local space. While they
    /// are equal, no hop is pending.
    /// </summary>
    private Vector3 lastPos;

    private Vector3 nextPos;

    /// <summary>
    /// Time.time after which the Waiting state may act. SmallPause and BigPause set it.
    /// </summary>
    protected float nextAction;

    private Quaternion lastRotation;

    private Quaternion nextRotation;

    /// <summary>
    /// Same width and depth as standing, at 80% of the height.
    /// </summary>
    private Vector3 crouchScale;

    private Vector3 standScale;

    private Vector3 standPos;

    /// <summary>
    /// Local offset for hopTransform at the top of a hop. Update lerps between standPos and this
    /// value.
    /// </summary>
    private Vector3 hopPos;

    /// <summary>
    /// Rest rotation of hopTransform. It is restored on landing and is the base for the arc
    /// rotations.
    /// </summary>
    private Quaternion startLocalRot;
    private Quaternion startArcRot;
    private Quaternion endArcRot;

    /// <summary>
    /// Set on the first qualifying trigger hit. It stops all hopping, blocks further hits and
    /// enables Shift.
    /// </summary>
    protected bool triggered;

    /// <summary>
    /// Before the object goes back to the pool, it detaches itself from creatorNode. Ragdoll is
    /// where it is added with AddAnimal.
    /// </summary>
    protected override void PreRecycle()
    {
        if (creatorNode != null)
        {
            creatorNode.RemoveAnimal(this);
        }
    }

    /// <summary>
    /// Builds a world-space box matching intersectionCollider: the centre is transformed to world,
    /// and the half extents are size / 2 times lossyScale per axis. For example, size (2, 1, 2)
    /// with lossyScale 0.5 gives (0.5, 0.25, 0.5). The whole animal is recycled at the first
    /// overlapping collider, triggers included, that is not part of its own hierarchy.
    /// </summary>
    private void CheckForIntersections()
    {
        if (intersectionCollider != null)
        {
            var colliders = Physics.OverlapBox(intersectionCollider.transform.TransformPoint(intersectionCollider.center), new Vector3(intersectionCollider.size.x / 2f * intersectionCollider.transform.lossyScale.x, intersectionCollider.size.y / 2f * intersectionCollider.transform.lossyScale.y, intersectionCollider.size.z / 2f * intersectionCollider.transform.lossyScale.z), intersectionCollider.transform.rotation, intersectionMask, QueryTriggerInteraction.Collide);

            foreach (var collider in colliders)
            {
                if (!collider.transform.IsChildOf(transform))
                {
                    ObjectPoolManager.DestroyPooled(gameObject);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// The object comes from a pool, so UnRagdoll first makes every child rigidbody kinematic again
    /// and stops its particles.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        UnRagdoll();

        triggered = false;

        // Random start for the cooldown, so idle sounds from many animals do not line up.
        nextIdle = Random.Range(0, maxIdleTiming);

        foreach (var rig in GetComponentsInChildren<Rigidbody>())
        {
            rig.detectCollisions = false;
            rig.isKinematic = true;
        }

        if (snapToSurface)
        {
            // RaycastAll returns hits in no guaranteed order, so the loop below keeps the smallest
            // distance. The animal is then placed on that point, with its up axis set to the
            // surface normal and its facing kept.
            var raycastHits = Physics.RaycastAll(transform.position, -transform.up, float.PositiveInfinity, surfaceMask);

            if (raycastHits.Length > 0)
            {
                var closest = raycastHits[0];
                for (int i = 1; i < raycastHits.Length; i++)
                {
                    if (raycastHits[i].distance < closest.distance)
                    {
                        closest = raycastHits[i];
                    }
                }

                transform.position = closest.point;

                transform.rotation = Quaternion.LookRotation(transform.forward, closest.normal);
            }
            else
            {
                // There is no surface on surfaceMask below, so the animal is recycled at once and
                // the rest of the setup is skipped.
                DestroyPooled(0);
                return;
            }
        }

        // Both positions start out equal, so the first Waiting tick chooses a target instead of
        // crouching.
        movementState = MovementState.Waiting;

        lastPos = transform.position;
        nextPos = transform.position;
        // A random first delay of up to maxBigPause keeps animals spawned together from hopping in
        // step.
        nextAction = Time.time + Random.Range(0.0f, maxBigPause);

        crouchScale = new Vector3(transform.localScale.x * 1.0f, transform.localScale.y * 0.8f, transform.localScale.z * 1.0f);
        standScale = transform.localScale;

        lastRotation = transform.rotation;
        nextRotation = transform.rotation;

        if (hopTransform != null)
        {
            standPos = hopTransform.localPosition;
            // The rest position is taken to world space, raised by HopHeight along the animal's
            // up, and brought back into the animal's local space, so the animal's scale is
            // accounted for. With a scale of 2 and HopHeight 0.5, the local offset is 0.25.
            hopPos = transform.InverseTransformPoint(transform.TransformPoint(standPos) + transform.up * HopHeight());
        }

        if (hopTransform != null)
        {
            startLocalRot = hopTransform.localRotation;
        }

        // The overlap test runs 0.1 s after Start rather than inside it.
        StartCoroutine(WaitThenCheckForIntersections(0.1f));
    }

    private IEnumerator WaitThenCheckForIntersections(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        CheckForIntersections();
    }

    /// <summary>
    /// These overridable hooks let subclasses vary the pause odds, hop distance, speed and height.
    /// The base versions return the serialized fields.
    /// </summary>
    protected virtual float BigPauseProbability()
    {
        return bigPauseProb;
    }

    protected virtual float HopDistance()
    {
        return hopDist;
    }

    protected virtual float HopSpeed()
    {
        return hopSpeed;
    }

    protected virtual float HopHeight()
    {
        return hopHeight;
    }

    /// <summary>
    /// A short rest: the next action is delayed by minSmallPause to maxSmallPause seconds.
    /// </summary>
    protected virtual void SmallPause()
    {
        nextAction = Time.time + Random.Range(minSmallPause, maxSmallPause);
    }

    /// <summary>
    /// A long rest: the next action is delayed by minBigPause to maxBigPause seconds.
    /// </summary>
    protected virtual void BigPause()
    {
        nextAction = Time.time + Random.Range(minBigPause, maxBigPause);
    }

    /// <summary>
    /// If other AnimalTrigger colliders are within 1 unit, the result is the horizontal sum of the
    /// vectors pointing away from each of them. Otherwise forward is turned about up by a random
    /// angle of up to ±30° times attempt, so attempt 3 allows up to ±90°.
    /// </summary>
    protected virtual Vector3 ChooseDir(int attempt)
    {
        var checkColliders = Physics.OverlapSphere(transform.position, 1.0f, 1 << LayerMask.NameToLayer("AnimalTrigger"));

        bool foundColliders = false;
        Vector3 avoidVector = Vector3.zero;

        foreach (var collider in checkColliders)
        {
            if (collider.gameObject != gameObject)
            {
                foundColliders = true;
                avoidVector += (transform.position - collider.transform.position);
            }
        }

        if (foundColliders)
        {
            return new Vector3(avoidVector.x, 0.0f, avoidVector.z).normalized;
        }

        return (Quaternion.AngleAxis(Random.Range(-1.0f, 1.0f) * 30.0f * attempt, transform.up) * transform.forward).normalized;
    }

    /// <summary>
    /// nextPos is stored in the parent's space, so an animal without a parent never gets a target.
    /// It makes up to 5 recursive attempts, and each one widens the random turn in ChooseDir. If
    /// all 5 fail, it sets a big or small pause and returns false, leaving lastPos equal to nextPos
    /// so that Waiting tries again later.
    /// </summary>
    private bool ChooseNextPos(int attempt = 1)
    {
        if (transform.parent == null)
        {
            return false;
        }

        var rayDir = ChooseDir(attempt);

        RaycastHit hit;
        // did we find a surface that is close to level?
        if (Physics.Raycast(transform.position + transform.up * 5.0f + rayDir * HopDistance(), -transform.up, out hit, float.PositiveInfinity, surfaceMask)
            && Vector3.Angle(Vector3.up, hit.normal) < 20.0f)
        {
            var hitPoint = hit.point;

            var relativePos = hitPoint - transform.position;

            // is there anything in the way?
            if (!Physics.CapsuleCast(transform.position, transform.position + Vector3.up * 2.0f, 0.3f, relativePos.normalized, Mathf.Max(1.5f, relativePos.magnitude),
                movementCastMask,
                QueryTriggerInteraction.Collide)
                && Vector3.Angle(Vector3.up, hit.normal) < 45.0f)
            {
                Debug.DrawLine(transform.position + Vector3.up * 0.1f, hitPoint + Vector3.up * 0.1f, Color.green, 10.0f, true);
                // The target goes into parent space, and the hop starts from the current local
                // position.
                nextPos = transform.parent.InverseTransformPoint(hitPoint);
                lastPos = transform.localPosition;

                lastRotation = transform.rotation;
                // LookRotation needs a non-zero forward vector, so a zero offset keeps the current
                // rotation.
                if (relativePos != Vector3.zero)
                    nextRotation = Quaternion.LookRotation(relativePos, hit.normal);
                else
                    nextRotation = transform.rotation;

                return true;
            }

            Debug.DrawLine(transform.position + Vector3.up * 0.1f, hitPoint + Vector3.up * 0.1f, Color.red, 10.0f, true);
        }

        if (attempt < 5)
        {
            return ChooseNextPos(attempt + 1);
        }
        else
        {
            if (Random.Range(0.0f, 1.0f) < BigPauseProbability())
            {
                BigPause();
            }
            else
            {
                SmallPause();
            }

            return false;
        }
    }

    /// <summary>
    /// Editor-only view: draws the bounds of every movementCastMask collider within 5 units while
    /// the animal is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        var colliders = Physics.OverlapSphere(transform.position, 5.0f, movementCastMask, QueryTriggerInteraction.Collide);

        foreach (var collider in colliders)
        {
            Gizmos.DrawWireCube(collider.bounds.center, collider.bounds.extents * 2.0f);
        }
    }

    /// <summary>
    /// triggered is set before the rigidbody check, so a qualifying collider without a rigidbody
    /// still uses up the animal's one reaction.
    /// </summary>
    public void OnTriggerEnter(Collider c)
    {
        if (!triggered && (c.gameObject.layer == LayerMask.NameToLayer("Player") || c.gameObject.layer == LayerMask.NameToLayer("TransparentFX")))
        {
            triggered = true;
            var controller = c.gameObject.GetComponentInParent<Rigidbody>();
            if (controller != null)
            {
                var car = c.GetComponentInParent<Car>();
                if (car != null)
                {
                    car.Slow(slowingFactor);

                    if (impactSounds.Length > 0)
                    {
                        AudioSource2D.PlayClip(impactSounds[Random.Range(0, impactSounds.Length)]);
                    }
                }
                // A shielded car launches the animal 1.5 times harder. For example, a car velocity
                // of (10, 0, 0) becomes 15, and Ragdoll then gives each body a velocity change of
                // (22.5, 5, 0).
                Ragdoll(controller.velocity * ((car != null && car.HasShield()) ? 1.5f : 1.0f));

                if (audioSource != null && hitSounds.Length > 0)
                {
                    audioSource.clip = hitSounds[Random.Range(0, hitSounds.Length)];
                    audioSource.Play();
                }
            }
        }
    }

    /// <summary>
    /// Unparents the animal so its physics runs in world space, registers it with creatorNode and,
    /// unless destroy is false, calls DestroyPooled with a 5 s delay. It then makes every child
    /// rigidbody dynamic, applies an instant velocity change and plays all child particles. The
    /// main body gets a random spin, a screenshot is requested, and mission progress is counted
    /// when missionGoalType is not NONE.
    /// </summary>
    public void Ragdoll(Vector3 vel, bool destroy = true)
    {
        transform.SetParent(null);

        if (creatorNode != null)
        {
            creatorNode.AddAnimal(this);
        }

        if (destroy)
        {
        DestroyPooled(5.0f);
        }

        foreach (var rig in GetComponentsInChildren<Rigidbody>())
        {
            rig.detectCollisions = true;
            rig.isKinematic = false;
            rig.AddForce(vel * 1.5f + Vector3.up * 5.0f, ForceMode.VelocityChange);
        }

        foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Play();
        }

        var ragdollTorque = 30000.0f;
        mainRigidbody.angularVelocity = new Vector3(Random.Range(-ragdollTorque, ragdollTorque), Random.Range(-ragdollTorque, ragdollTorque), Random.Range(-ragdollTorque, ragdollTorque));
        mainRigidbody.AddRelativeTorque(new Vector3(Random.Range(-ragdollTorque, ragdollTorque), Random.Range(-ragdollTorque, ragdollTorque), Random.Range(-ragdollTorque, ragdollTorque)));

        ScreenshotManager.Instance().TakeScreenshot(2);
        if (missionGoalType != MissionGoal.NONE)
            MissionsManager.Instance().ProgressMissions(missionGoalType);
    }

    /// <summary>
    /// Reverses Ragdoll's physics and particles and clears the main body's motion, so the animal
    /// can stand again.
    /// </summary>
    private void UnRagdoll()
    {
        foreach (var rig in GetComponentsInChildren<Rigidbody>())
        {
            rig.detectCollisions = false;
            rig.isKinematic = true;
        }

        foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Stop();
        }

        mainRigidbody.velocity = Vector3.zero;
        mainRigidbody.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Applies only after a hit, when the animal is unparented. It moves the animal by a world
    /// offset, and moves world-space particles by the same offset because they do not follow the
    /// transform.
    /// </summary>
    public void Shift(Vector3 shift)
    {
        if (triggered)
        {
            transform.position += shift;

            foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
            {
                if (particleSystem.simulationSpace == ParticleSystemSimulationSpace.World)
                {
                    // The buffer is sized to maxParticles so that GetParticles can return every
                    // live particle.
                    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.maxParticles];
                    int count = particleSystem.GetParticles(particles);

                    for (int i = 0; i < count; i++)
                    {
                        particles[i].position += shift;
                    }

                    // Only the live particles are written back.
                    particleSystem.SetParticles(particles, count);
                }
            }
        }
    }

    /// <summary>
    /// Stops while the game is paused unless ignorePause is set, and never moves an animal that has
    /// been hit or has doesMove turned off.
    /// </summary>
    protected virtual void Update()
    {
        if (GameController.gameState == GameState.PAUSE && !ignorePause)
        {
            return;
        }

        if (triggered || !doesMove)
            return;

        switch (movementState)
        {
            case MovementState.Waiting:

                if (Time.time > nextAction)
                {
                    // A target that differs from lastPos is pending, so the animal crouches.
                    // Otherwise it sets a new pause and tries to choose a target.
                    if (nextPos != lastPos)
                    {
                        movementState = MovementState.Crouching;
                    }
                    else
                    {
                        if (Random.Range(0.0f, 1.0f) < BigPauseProbability())
                        {
                            BigPause();
                        }
                        else
                        {
                            SmallPause();
                        }
                        ChooseNextPos();
                    }
                }
                break;
            case MovementState.Crouching:

                // MoveTowards lands exactly on crouchScale at the end, which is why the equality
                // test below can succeed.
                transform.localScale = Vector3.MoveTowards(transform.localScale, crouchScale, Time.deltaTime * squatSpeed);

                if (transform.localScale == crouchScale)
                {
                    movementState = MovementState.Hopping;

                    // The squash is undone instantly as the hop begins.
                    transform.localScale = standScale;

                    // An idle sound plays only after its cooldown and only when the source is not
                    // already playing.
                    if (Time.time > nextIdle && audioSource != null && !audioSource.isPlaying && idleSounds.Length > 0)
                    {
                        audioSource.clip = idleSounds[Random.Range(0, idleSounds.Length)];
                        audioSource.Play();
                        nextIdle = Time.time + Random.Range(minIdleTiming, maxIdleTiming);
                    }
                }
                break;
            case MovementState.Hopping:

                // Moves in parent space at HopSpeed units per second. MoveTowards reaching nextPos
                // exactly is what ends the hop.
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, nextPos, Time.deltaTime * HopSpeed());

                if (transform.localPosition == nextPos)
                {
                    // On landing the target becomes the new start, and the next rest and target
                    // are chosen at once.
                    lastPos = nextPos;

                    movementState = MovementState.Waiting;
                    if (Random.Range(0.0f, 1.0f) < BigPauseProbability())
                    {
                        BigPause();
                    }
                    else
                    {
                        SmallPause();
                    }
                    ChooseNextPos();

                    if (hopTransform != null)
                    {
                        hopTransform.localPosition = standPos;
                    }

                    if (doesArc && hopTransform != null)
                    {
                        hopTransform.localRotation = startLocalRot;
                    }

                    RaycastHit hit;
                    // The ray starts 1 unit up and checks 2 units down against Water and Track. A
                    // ripple appears only when the nearest hit is water, so track lying above
                    // water blocks it. The ripple sits 0.01 units off the surface and is parented
                    // to the water.
                    if (waterRipple != null && Physics.Raycast(new Ray(transform.position + Vector3.up, Vector3.down), out hit, 2.0f, (1 << LayerMask.NameToLayer("Water")) | (1 << LayerMask.NameToLayer("Track"))) && hit.collider.gameObject.layer == LayerMask.NameToLayer("Water"))
                    {
                        var ripple = Instantiate(waterRipple, hit.point + hit.normal * 0.01f, Quaternion.LookRotation(transform.forward, hit.normal));
                        ripple.transform.SetParent(hit.collider.transform);
                    }
                }
                else if (hopTransform != null)
                {
                    var distToTarget = Vector3.Distance(transform.localPosition, nextPos);
                    var distFromStart = Vector3.Distance(transform.localPosition, lastPos);
                    var totalDist = distToTarget + distFromStart;
                    // Fraction of the hop covered. For example, 1 unit from the start and 3 units
                    // to go gives 0.25.
                    var percentComplete = distFromStart / totalDist;
                    // Parabola 1 - (2p - 1)², which is 0 at both ends and 1 at the midpoint. At p
                    // = 0.25 it gives 0.75.
                    var smoothedPercent = -1.0f * (percentComplete * 2.0f - 1.0f) * (percentComplete * 2.0f - 1.0f) + 1.0f;
                    hopTransform.localPosition = Vector3.Lerp(standPos, hopPos, smoothedPercent);
                    transform.rotation = Quaternion.Slerp(lastRotation, nextRotation, percentComplete);

                    if (doesArc)
                    {
                        // Pitches hopTransform about its local x axis from -90° through its rest
                        // rotation at the midpoint to +90° at landing.
                        var start = Quaternion.AngleAxis(-90.0f, Vector3.right) * startLocalRot;
                        var middle = startLocalRot;
                        var end = Quaternion.AngleAxis(90.0f, Vector3.right) * startLocalRot;

                        if (percentComplete < 0.5f)
                        {
                            hopTransform.localRotation = Quaternion.Slerp(start, middle, percentComplete / 0.5f);
                        }
                        else
                        {
                            hopTransform.localRotation = Quaternion.Slerp(middle, end, (percentComplete - 0.5f) / 0.5f);
                        }
                    }
                }
                break;
        }

    }
}
