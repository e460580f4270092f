using UnityEngine;

/// <summary>
/// A dead player's body.
/// </summary>
public class PlayerDummy : MonoBehaviour
{
    // Dresses the body like the player: captain's shoulder pad, moderator's mustache, helmet 0 or 1.
    public void ConfigureBody(bool isCaptain, bool isMod, int helmet)
    {
    }
}
