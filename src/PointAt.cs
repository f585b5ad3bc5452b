/*
 * After each frame's Update, turns this object so its forward axis points at the target, using
 * upReference's up as the up vector.
 */
using UnityEngine;

public class PointAt : MonoBehaviour
{
    [SerializeField]
    private Transform targetTransform;
    [SerializeField]
    private Transform upReference;

    void LateUpdate()
    {
        transform.rotation = Quaternion.LookRotation(targetTransform.position - transform.position, upReference.up);
    }
}
