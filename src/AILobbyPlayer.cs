/*
 * Represents an AI captain in the lobby as a networked object with its own name block on screen.
 * The synced ship index chooses both the AI name shown and which bundled ship save GetShipSave
 * parses. Assigning through the ship property refreshes the name at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AILobbyPlayer : NetworkBehaviour {

    public int teamNum;
    public int captainNum;
    public GMData gmdPrefab;
    public PlayerBlock pb;

    [SyncVar]
    private int _ship;
    public int ship {
        get { return _ship; }
        set {
            _ship = value;
            SetName();
        }
    }
    void Start() {
        DontDestroyOnLoad(gameObject);
        // Replaces the prefab reference with a fresh copy, so pb then points at this object's own
        // block, which OnDestroy removes.
        pb = Instantiate(pb.gameObject).GetComponent<PlayerBlock>();
        pb.rt.SetParent(GameObject.FindGameObjectWithTag("focuser").transform, false);
        pb.rt.SetAsLastSibling();

        SetName();
        DMTeamManager.DMTM.RedrawPlayerList();
    }
    public void SetName() {
        // A ship index outside 0 to 3 leaves the name text unchanged.
        switch (ship) {
            case 0: pb.nameTag.text = "AI: Dune";break;
            case 1: pb.nameTag.text = "AI: Undertow";break;
            case 2: pb.nameTag.text = "AI: Exam";break;
            case 3: pb.nameTag.text = "AI: Short";break;
        }
    }

    public void SpawnInShip() {
    }
    public saveData2 GetShipSave() {
        return AirshipGenerator.TextToSave(gmdPrefab.aiShips[ship].bytes);
    }
    private void OnDestroy() {
        if (pb != null) {
            Destroy(pb.gameObject);
        }
    }
}
