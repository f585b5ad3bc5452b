/*
 * Destroys its GameObject the configured number of seconds after Start.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour {
    [SerializeField]
    private float after;

    void Start () {
        Destroy(gameObject, after);
    }
}
