using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's name badge in the lobby list.
/// </summary>
public class PlayerBlock : MonoBehaviour
{
    public RectTransform rt;
    public Text nameTag;
    // Team or captain colour, white while unseated.
    public Graphic nameTagBackground;
    // Ready green or red, gold for the local player.
    public Graphic isYouFlag;
    // The seat shown, -1 while unseated.
    public int team = -1;
    public int captain = -1;
    // The mode as an int: 1 shows a crew member.
    public int md;
    // The player shown; null for AI badges.
    public lobbyPlayerManager lb;

    public void SetMode(lobbyPlayerManager.pbMode mode)
    {
        md = (int)mode;
    }
}
