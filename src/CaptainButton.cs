/*
 * Opens context menus when a lobby slot button is right-clicked. Ids 0 and 1 open the button's own
 * option menu. Id 3 on a slot held by an AI captain opens the shared AI menu. A slot showing a
 * player can offer kick or invite, depending on where the local player sits. Each menu is placed
 * at the cursor and given the slot id or player it acts on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CaptainButton : MonoBehaviour, IPointerDownHandler {
    public int id;
    public GameObject mouseOverOptions;
    public PopupMenu crewInfoMouseover;
    [SerializeField]
    PlayerBlock pb;

    public void OnPointerDown(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Right) {
            if(!UIAudiomanager.UIAM.mouseover.isPlaying) {
                UIAudiomanager.UIAM.mouseover.Play();
            }
            if (id == 1 || id == 0) {
                mouseOverOptions.SetActive(true);
                mouseOverOptions.transform.position = Input.mousePosition + new Vector3(1, -1, 0);
                mouseOverOptions.GetComponent<PopupMenu>().id = id;
            }
            else if(id == 3 && pb.team > -1 && pb.captain > -1 && DMTeamManager.DMTM.teamCaptains[pb.team][pb.captain].tag == "ai") {
                DMTeamManager.DMTM.AIOptions.SetActive(true);
                // In the lower half of the screen the menu opens just below the cursor. In the
                // upper half it is shifted 130 units further down.
                if(Input.mousePosition.y < Screen.height / 2) {
                    DMTeamManager.DMTM.AIOptions.transform.position = Input.mousePosition + new Vector3(1, -1, 0);
                }
                else {
                    DMTeamManager.DMTM.AIOptions.transform.position = Input.mousePosition + new Vector3(1,-130, 0);
                }
                // Encodes the slot as team times 10 plus captain, so team 1, captain 3 gives 13.
                // Codes stay distinct only while captain is below 10.
                DMTeamManager.DMTM.AIOptions.GetComponent<PopupMenu>().id = pb.captain + pb.team * 10;
            }
            if(pb != null && pb.lb != null) {
                // Kick is offered only for a player on the local player's own team and captain
                // slot, when the local player has crew number -1 and pb.md equals 1.
                if(pb.team == lobbyPlayerManager.localLobbyPM.playerTeamNum &&
                    pb.captain == lobbyPlayerManager.localLobbyPM.playerCaptainNum &&
                    lobbyPlayerManager.localLobbyPM.playerCrewNum == -1 && pb.md == 1) {
                    DMTeamManager.DMTM.kickPlayerOptions.SetActive(true);
                    DMTeamManager.DMTM.kickPlayerOptions.transform.position = Input.mousePosition + new Vector3(1, -1, 0);
                    DMTeamManager.DMTM.kickPlayerOptions.GetComponent<PopupMenu>().target = pb.lb;
                }
                // Invite is offered for any other player whose team or captain differs from the
                // local player's.
                if ((pb.team != lobbyPlayerManager.localLobbyPM.playerTeamNum || 
                    pb.captain != lobbyPlayerManager.localLobbyPM.playerCaptainNum) && 
                    pb.lb != lobbyPlayerManager.localLobbyPM) {
                    DMTeamManager.DMTM.invitePlayerOptions.SetActive(true);
                    DMTeamManager.DMTM.invitePlayerOptions.transform.position = Input.mousePosition + new Vector3(1, -1, 0);
                    DMTeamManager.DMTM.invitePlayerOptions.GetComponent<PopupMenu>().target = pb.lb;
                }
            }
        }
    }
}
