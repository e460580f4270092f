using UnityEngine;

/// <summary>
/// The harpoon shot (pID 50): attaches to what it hits until it is reeled in or destroyed.
/// </summary>
public class Harpoon : projectile
{
    public bool pooned;

    // Runs on the server and on every client, so all agree where it holds.
    public void ForceAttach(Transform target, Vector3 pos)
    {
    }

    public void TryToDestroy()
    {
    }
}
