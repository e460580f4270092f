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

    // The AI menu's ship buttons: the AI in the seat id names takes built-in ship number ship.
    public void ChangeAIShip(int ship)
    {
        DMTeamManager.DMTM.ChangeAIShip(id / 10, id % 10, ship);
    }
}
