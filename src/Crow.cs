/*
 * A track-side crow that flies off and caws once the player's car comes near. All crows share one
 * cached Car reference, found in Start and searched for again each frame while it is missing.
 * Crows on track node number 0 are removed at start.
 */
using UnityEngine;

public class Crow : Animal
{
    [SerializeField]
    private Animation flyAnim;
    private static Car player;
    private bool hasFlown;

    protected override void Start()
    {
        base.Start();
        if (player == null)
        {
            player = FindObjectOfType<Car>();
        }

        TrackNode tn = GetComponentInParent<TrackNode>();
        if (tn.number < 1) //Remove the crow from the first piece to remove pop in.
        {
            Destroy(gameObject);
        }
    }

    protected override void Update ()
    {
        base.Update();
        
        if (triggered) {
            return;
        }

        if(player != null && !hasFlown)
        {
            // A squared distance under 100 means the car is within 10 units.
            if (Vector3.SqrMagnitude(player.transform.position - transform.position) < 100f)
            {
                TrackNode tn = GetComponentInParent<TrackNode>();
                if (flyAnim != null)
                {
                    // The crow is moved under its track node, or to the scene root when none is
                    // found, just before the fly animation plays.
                    transform.SetParent(tn != null ? tn.transform : null);
                    flyAnim.Play();
                }
                // Set even without a fly animation, so the crow reacts only once.
                hasFlown = true;
                if (audioSource != null && !audioSource.isPlaying && idleSounds.Length > 0)
                {
                    // The cry is picked at random from the idle sounds and skipped if one is
                    // already playing.
                    audioSource.clip = idleSounds[Random.Range(0, idleSounds.Length)];
                    audioSource.Play();
                }
            }
        }
        else if (player == null)
        {
            player = FindObjectOfType<Car>();
        }
    }
}
