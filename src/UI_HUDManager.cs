using UnityEngine;

/// <summary>
/// The in-battle HUD canvas. huds is a mask of what the player may do: bit 4 lets the player move and use tools.
/// </summary>
public class UI_HUDManager : MonoBehaviour
{
    [System.Flags]
    public enum hudState
    {
        none = 0,
        // The HUD while playing: interact, steer and move.
        hud = 1 | 2 | 4,
        menus = 8
    }

    // The layer bits of hudState.
    public static class HUDLayers
    {
        public const hudState SHIP = (hudState)2;
    }

    public static class HUDList
    {
        public const hudState INTERACT = (hudState)1;
    }

    public static UI_HUDManager HUDCanvas;

    public hudState huds;
    // Holds UI_playerHP.
    public GameObject hitpointsUI;
    // Holds UI_playerScrap.
    public GameObject scrapUI;
    public GameObject waterOverlay;
    public float blackoutTimer;

    void Awake()
    {
        HUDCanvas = this;
    }

    // winner is the winning team, or -1 for a draw.
    public void VictoryMessage(int winner)
    {
    }

    public void RedrawVictoryHUD()
    {
    }

    public void DeathMessage()
    {
    }

    // toolID -1 empties the slot.
    public void FillToolSlot(int slot, int toolID)
    {
    }

    public void SetActiveSlot(int slot)
    {
    }
}
