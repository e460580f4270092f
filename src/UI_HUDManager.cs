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

    // The match result, shown until the scene changes.
    public UnityEngine.UI.Text victoryText;
    // Blue's and red's standing: ships still fighting and capture beacons held.
    public UnityEngine.UI.Text[] teamStatus;
    public UnityEngine.UI.Text deathText;
    static readonly string[] teamNames = { "Blue", "Red" };

    // winner is the winning team, or -1 for a draw. A player seated in the lobby reads it as its victory or defeat.
    public void VictoryMessage(int winner)
    {
        string result = winner < 0 ? "Draw" : teamNames[winner] + " team wins";
        int own = lobbyPlayerManager.localLobbyPM == null ? -1 : lobbyPlayerManager.localLobbyPM.playerTeamNum;
        if (winner >= 0 && own >= 0)
        {
            result = (own == winner ? "Victory! " : "Defeat. ") + result;
        }
        victoryText.text = result;
        victoryText.gameObject.SetActive(true);
    }

    // A ship fights while neither disabled nor dead; beacons count where the scene has them.
    public void RedrawVictoryHUD()
    {
        GMData gm = GMData.GMDataScript;
        for (int t = 0; t < teamStatus.Length; t++)
        {
            int ships = 0;
            foreach (GameObject ship in gm.allAirships)
            {
                shipManager sm = ship == null ? null : ship.GetComponent<shipManager>();
                if (sm != null && sm.team == t && (sm.shipState & (shipManager.ShipState.disabled | shipManager.ShipState.dead)) == 0)
                {
                    ships++;
                }
            }
            string status = teamNames[t] + ": " + ships + (ships == 1 ? " ship" : " ships");
            if (gm.captureBeacons != null && gm.captureBeacons.Length > 0)
            {
                int points = 0;
                foreach (GMData.CaptureBeacon cb in gm.captureBeacons)
                {
                    if (cb.owner == t)
                    {
                        points++;
                    }
                }
                status += ", " + points + "/" + gm.captureBeacons.Length + " points";
            }
            teamStatus[t].text = status;
        }
    }

    // Shown for three seconds.
    public void DeathMessage()
    {
        deathText.gameObject.SetActive(true);
        StopCoroutine("HideDeathMessage");
        StartCoroutine("HideDeathMessage");
    }

    System.Collections.IEnumerator HideDeathMessage()
    {
        yield return new WaitForSeconds(3f);
        deathText.gameObject.SetActive(false);
    }

    // One per inventory slot; a slot's child i is the icon of tool i.
    public UnityEngine.UI.Image[] toolSlots;
    public Color activeSlotColor = Color.yellow;
    // Covers the screen while blackoutTimer counts down.
    public GameObject blackout;

    void Update()
    {
        blackoutTimer = Mathf.Max(blackoutTimer - Time.deltaTime, 0f);
        blackout.SetActive(blackoutTimer > 0f);
    }

    // toolID -1 empties the slot.
    public void FillToolSlot(int slot, int toolID)
    {
        foreach (Transform icon in toolSlots[slot].transform)
        {
            icon.gameObject.SetActive(icon.GetSiblingIndex() == toolID);
        }
    }

    // Only a slot showing a tool lights: -1, an empty slot or one beyond the inventory lights none.
    public void SetActiveSlot(int slot)
    {
        for (int i = 0; i < toolSlots.Length; i++)
        {
            bool filled = false;
            foreach (Transform icon in toolSlots[i].transform)
            {
                filled |= icon.gameObject.activeSelf;
            }
            toolSlots[i].color = i == slot && filled ? activeSlotColor : Color.white;
        }
    }
}
