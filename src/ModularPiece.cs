/*
 * Removes its GameObject at Start with chance 1 − probability, and always when it sits under a
 * Barn.
 */
using UnityEngine;

public class ModularPiece : MonoBehaviour
{
    [Range(0f, 1f)]
    [SerializeField]
    private float probability = 1f;

    private void Start()
    {
        if (Random.Range(0f, 1f) > probability || this.GetComponentInParent<Barn>() != null)
            Destroy(this.gameObject);
    }
}
