using UnityEngine;

/// <summary>
/// Marks a standalone part that detonates its projectile when the part is disabled.
/// </summary>
public class Missile : MonoBehaviour
{
}
