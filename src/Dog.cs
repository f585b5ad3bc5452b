/*
 * An Animal that switches into an aggressive mode once it spots a player car. Each pause, hop and
 * probability hook returns the aggro settings while aggro is set and otherwise defers to Animal.
 * ChooseDir is the only place where aggro is turned on.
 */
using UnityEngine;

public class Dog : Animal {
    [SerializeField]
    private float aggroHopDist, aggroHopSpeed;

    [SerializeField]
    private float aggroHopHeight;

    [SerializeField]
    private float aggroBigPauseProb;
    /// <summary>
    /// This field is private and only ever set to true here, so once a dog locks onto a car it
    /// keeps the aggro settings.
    /// </summary>
    private bool aggro = false;

    [SerializeField]
    private float aggroMinSmallPause = 1.0f;
    [SerializeField]
    private float aggroMaxSmallPause = 1.0f;
    [SerializeField]
    private float aggroMinBigPause = 2.0f;
    [SerializeField]
    private float aggroMaxBigPause = 3.0f;
    [SerializeField]
    private float aggroDist = 15.0f;

    protected override void SmallPause () {
        if (aggro) {
            nextAction = Time.time +
                Random.Range(aggroMinSmallPause, aggroMaxSmallPause);
        } else {
            base.SmallPause();
        }
    }

    protected override void BigPause () {
        if (aggro) {
            nextAction = Time.time +
                Random.Range(aggroMinBigPause, aggroMaxBigPause);
        } else {
            base.BigPause();
        }
    }

    protected override float HopDistance () {
        if (aggro) {
            return aggroHopDist;
        } else {
            return base.HopDistance();
        }
    }

    protected override float HopSpeed () {
        if (aggro) {
            return aggroHopSpeed;
        } else {
            return base.HopSpeed();
        }
    }

    protected override float HopHeight () {
        if (aggro) {
            return aggroHopHeight;
        } else {
            return base.HopHeight();
        }
    }

    protected override float BigPauseProbability () {
        if (aggro) {
            return aggroBigPauseProb;
        } else {
            return base.BigPauseProbability();
        }
    }

    /// <summary>
    /// Only the first attempt searches a sphere of radius aggroDist on the Player layer. The first
    /// hit that has a Car among its parents gives a heading toward where the car will be a quarter
    /// second ahead, flattened to the ground plane. For example, a car at (10,0,0) moving at
    /// (8,0,0) is aimed at (12,0,0).
    /// </summary>
    protected override Vector3 ChooseDir (int attempt) {
        if (attempt == 1) {
            Collider[] hitColliders = Physics.OverlapSphere(
            		transform.position, aggroDist,
            		1<<LayerMask.NameToLayer("Player"));

            if (hitColliders.Length > 0) {
                Car car = hitColliders[0].gameObject.GetComponentInParent<Car>();
                if (car != null) {
                    Vector3 dir =
                	    car.transform.position +
                	    car.gameObject.GetComponent<Rigidbody>().velocity * 0.25f
                	    - transform.position;
                    dir.y = 0.0f;
                    dir.Normalize();
                    // On first entering aggro, nextAction is set to now, so the dog acts at once
                    // instead of waiting out its current pause.
                    if (! aggro) {
                        nextAction = Time.time;
                    }
                    aggro = true;
                    return dir;
                }
            }
            // With no car in range, the base choice gets attempt + 1. Later attempts go straight
            // to the base choice.
            return base.ChooseDir(attempt + 1);
        }
        return base.ChooseDir(attempt);
    }
}
