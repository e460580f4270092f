using UnityEngine;

/// <summary>
/// A context menu on a lobby seat.
/// </summary>
public class PopupMenu : MonoBehaviour
{
    // The button id for the slot menu, or team * 10 + seat for the AI menu.
    public int id;
    // The player a kick or invite acts on.
    public lobbyPlayerManager target;
}
