/*
 * Shows the local player's ship as a spinning preview in the lobby background and can swap it for
 * another save or the captain's ship. Every built ship is parented to shipLocation. Update turns
 * shipLocation on its own and when dragged with the left mouse button, and the scroll wheel zooms
 * the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundManager : MonoBehaviour {
    Transform ship;
    public Transform captainsShip;
    public float spinSpeed;
    public Transform shipLocation;
    // Use this for initialization
    void Start () {
        if (localPlayer.localBottle != null) {
            print("found a ship");
            ship = AirshipGenerator.SaveToDisplay(localPlayer.localBottle.shipFile, localPlayer.localBottle).transform;
            ship.transform.position = shipLocation.position;
            ship.parent = shipLocation;
        }
	}
    public void BuildShip(saveData2 s) {
        // As in Start, without a bottle there are no parts to build a preview from, and no
        // preview to hide.
        if (localPlayer.localBottle == null) {
            return;
        }
        // Hides the current preview. After the first rebuild, ship and captainsShip are the same
        // object, so it is also destroyed below.
        ship.gameObject.SetActive(false);
        if(captainsShip != null) {
            DestroyImmediate(captainsShip.gameObject);
        }
        captainsShip = ship = AirshipGenerator.SaveToDisplay(s, localPlayer.localBottle).transform;
        captainsShip.position = shipLocation.position;
        captainsShip.parent = shipLocation;
    }
    public void BuildCaptainsShip() {
        if (localPlayer.localBottle == null) {
            return;
        }
        ship.gameObject.SetActive(false);
        if (captainsShip != null) {
            DestroyImmediate(captainsShip.gameObject);
        }
        // captainShips is a flat array indexed by team times captains per team, plus the captain,
        // with the row length taken from teamCaptains[0]. For example, team 1 and captain 2 with 4
        // captains per team gives index 6.
        captainsShip = ship = AirshipGenerator.SaveToDisplay(DMTeamManager.DMTM.captainShips[
            lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().playerTeamNum * DMTeamManager.DMTM.teamCaptains[0].Length
        + lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().playerCaptainNum], localPlayer.localBottle).transform;
        captainsShip.position = shipLocation.position;
        captainsShip.parent = shipLocation;
    }
	
	// Update is called once per frame
	void Update () {
        if (ship != null) {
            shipLocation.Rotate(Vector3.up * Time.deltaTime * spinSpeed);
        }
		if (Input.GetButton("lmb")) {
            // Dragging turns the ship opposite to the mouse's horizontal movement, on top of the
            // automatic spin.
            shipLocation.Rotate(-Vector3.up * Time.deltaTime * spinSpeed * Input.GetAxis("Mouse X"));
        }
        Camera.main.orthographicSize -= Time.deltaTime * Input.GetAxis("Wheel");
        // Keeps the orthographic zoom between 1 and 50 however far the wheel is scrolled.
        Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, 1, 50);
    }
}
