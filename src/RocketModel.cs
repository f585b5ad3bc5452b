using UnityEngine;

/// <summary>
/// Marks the rocket's meshes on a car; the car keeps the shield material off them.
/// </summary>
public class RocketModel : MonoBehaviour
{
}
