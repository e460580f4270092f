/*
 * Serves as a networked scrap container that players draw from, using client-side prediction
 * followed by a server command, with the count synced back through a hook.
 */
using UnityEngine;
using UnityEngine.Networking;

public class scrapBox : Activatable {
	[SyncVar(hook = "removeScrap")]
	public float scrapCount;
	public bool open;
	public override void Activate(GameObject activator) {
		GameObject player = activator.transform.parent.gameObject;
		if (scrapCount > 0 && open) {
			// Maximize scrap transfer
			float amount = Mathf.Clamp(scrapCount, 0, player.GetComponent<playerInventory>().maxScrap - player.GetComponent<playerInventory>().scrap);
			// If client, update  in client
			if (!isServer)
				scrapCount-=amount;
			// Once taken from, the box stays closed, and nothing here reopens it.
			open = false;
			player.GetComponent<playerInventory>().scrap += amount;
			player.GetComponent<commands>().CallCmdDecrementScrap(this.gameObject, amount);
		}
	}
	public override string GetNote() {
		if (scrapCount <= 0f)
			return "Empty";
		return (playercontrol.localPC.GetComponent<playerInventory>().scrap < playercontrol.localPC.GetComponent<playerInventory>().maxScrap) ? "E: Refill Scrap: " + scrapCount.ToString("F1") : "Inventory Full";
	}
    //! Let it serialize here, then have it deserialize in the hook
    void removeScrap(float newScrap) {
        scrapCount = newScrap;
    }
}
