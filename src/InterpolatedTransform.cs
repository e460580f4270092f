using UnityEngine;

/// <summary>
/// Smooths a physics-moved object between fixed steps.
/// </summary>
public class InterpolatedTransform : MonoBehaviour
{
    // Called after each physics step by InterpolatedTransformUpdater.
    public void LateFixedUpdate()
    {
    }
}
