using UnityEngine;

/// <summary>
/// A dead player's body.
/// </summary>
public class PlayerDummy : MonoBehaviour
{
    public GameObject shoulderPad;
    public GameObject mustache;
    // Helmet variants 0 and 1.
    public GameObject[] helmets;

    // Dresses the body like the player: captain's shoulder pad, moderator's mustache, helmet 0 or 1.
    public void ConfigureBody(bool isCaptain, bool isMod, int helmet)
    {
        shoulderPad.SetActive(isCaptain);
        mustache.SetActive(isMod);
        for (int i = 0; i < helmets.Length; i++)
        {
            helmets[i].SetActive(i == helmet);
        }
    }
}
