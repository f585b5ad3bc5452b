using UnityEngine;

/// <summary>
/// Marks a train's wheel; Obstacle hides the wheels when the train is hit.
/// </summary>
public class Wheel : MonoBehaviour
{
}
