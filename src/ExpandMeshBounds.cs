/*
 * Scales the mesh bounds about their center by expansionFactor once, at Start; a factor of 2
 * doubles the box on each axis.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ExpandMeshBounds : MonoBehaviour {
    [SerializeField]
    private float expansionFactor = 1;

    void Start () {
        MeshFilter mf = GetComponent<MeshFilter>();
        Bounds bx = mf.mesh.bounds;
        mf.mesh.bounds = new Bounds(
            bx.center,
            bx.size * expansionFactor);
    }
}
