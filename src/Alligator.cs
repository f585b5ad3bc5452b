/*
 * Turns an animal to face the car until the car is within 6 units and a sphere cast hits the
 * Player layer. It then slows the car and moves toward a grab point stored in the car's local
 * space, so the point follows the car. On arrival it ragdolls and a FixedJoint on the car holds
 * its mouth body. The hold lasts 2 seconds if the car has a shield, otherwise 5. Then the joint is
 * removed and the alligator is destroyed 5 seconds later. The states move from triggered to
 * latched to done.
 */
using UnityEngine;

public class Alligator : Animal
{
    [SerializeField]
    Rigidbody mouthRigidbody;

    [SerializeField]
    Transform mouthTransform;

    [SerializeField]
    ParticleSystem ripples;

    /// <summary>
    /// Both are stored in the car's local space and turned back into world space each frame.
    /// </summary>
    Vector3 targetPos;
    Vector3 targetNormal;

    bool lunging;
    bool latched;
    /// <summary>
    /// Once set, Update returns at once for the few seconds left before the object is destroyed.
    /// </summary>
    bool done;

    float dropTime;

    private void Update()
    {
        if(done == true)
        {
            return;
        }

        Car car = Car.Instance();

        if(car == null)
        {
            return;
        }

        if (latched)
        {
            if(Time.time > dropTime)
            {
                // The joint added to the car when latching is found again here and removed.
                FixedJoint joint = car.gameObject.GetComponent<FixedJoint>();
                if (joint != null)
                {
                    Destroy(joint);
                }
                Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Animals"));
                Destroy(gameObject, 5);
                done = true;
                // Turns the mouth back by the 60 degrees it was rotated when the lunge began.
                mouthTransform.Rotate(Vector3.forward * 60, Space.Self);

                if (audioSource != null && hitSounds.Length > 0)
                {
                    audioSource.clip = hitSounds[Random.Range(0, hitSounds.Length)];
                    audioSource.Play();
                }
            }

            return;
        }

        if (triggered)
        {
            Vector3 worldPos = car.transform.TransformPoint(targetPos);
            Quaternion targetRotation = Quaternion.LookRotation(car.transform.TransformDirection(targetNormal), Vector3.up);
            // Moves at 25 units and turns at 360 degrees per second. At 60 fps that is about 0.42
            // units and 6 degrees per frame.
            transform.position = Vector3.MoveTowards(transform.position, worldPos, 25 * Time.deltaTime);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, 360 * Time.deltaTime);

            // MoveTowards lands exactly on the target once the distance left is within one step,
            // so this check is eventually met.
            if(transform.position == worldPos)
            {
                Ragdoll(Vector3.zero, false);
                FixedJoint joint = car.gameObject.AddComponent<FixedJoint>();
                joint.connectedBody = mouthRigidbody;
                latched = true;
                // Layer 0 is Unity's Default layer, used while the alligator is attached.
                Util.SetLayerRecursively(gameObject, 0);
                // Unparented so only the joint to the car moves it.
                transform.SetParent(null);
                dropTime = Time.time + (car.HasShield() ? 2 : 5);
            }

        }
        else
        {
            // The y difference is zeroed so the alligator turns only around the vertical axis.
            transform.rotation = Quaternion.LookRotation(new Vector3(car.transform.position.x - transform.position.x, 0, car.transform.position.z - transform.position.z), transform.up);

            RaycastHit hit;
            // The cheap distance check runs first. The cast uses a radius of 2 and a mask of only
            // the Player layer.
            if(Vector3.Distance(car.transform.position, transform.position) < 6 && Physics.SphereCast(new Ray(transform.position, car.transform.position - transform.position), 2, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Player")))
            {
                // The grab point is pushed off the hit surface along its normal by the
                // origin-to-mouth distance.
                targetPos = car.transform.InverseTransformPoint(hit.point + hit.normal.normalized * Vector3.Distance(transform.position, mouthRigidbody.transform.position));
                targetNormal = car.transform.InverseTransformDirection(car.transform.position - transform.position).normalized;
                triggered = true;

                mouthTransform.Rotate(Vector3.forward * -60, Space.Self);
                car.Slow(slowingFactor, false);

                if (audioSource != null && idleSounds.Length > 0)
                {
                    audioSource.clip = idleSounds[Random.Range(0, idleSounds.Length)];
                    audioSource.Play();
                }

                ripples.Stop();
                // The ripples stop and move to the enclosing TrackNode, so they stay in place as
                // the alligator leaves.
                ripples.gameObject.transform.SetParent(GetComponentInParent<TrackNode>().transform);
            }
        }

    }
}
