/*
 * Implements a networked tool cabinet. Activating it either returns a held tool of the same ID or
 * hands one out, predicting the count on clients and sending increment or decrement commands. The
 * synced count's hook shows one hammer model per stored tool.
 */
using UnityEngine;
using UnityEngine.Networking;

public class toolCabinent : Activatable {
	public GameObject toolCarried;
	private toolBase toolStats;
	public GameObject[] hammers;
	public string toolName;
	[SyncVar (hook = "removeHammer")]
	public int toolCount;
	private int maxTools;
	public override void Awake() {
		base.Awake();
		toolStats = toolCarried.GetComponent<toolBase>();
		// The starting count set in the scene becomes the capacity.
		maxTools = toolCount;
	}
	public override void Activate(GameObject activator) {
		GameObject player = activator.transform.parent.gameObject;
		
		// Returning a tool takes priority over taking one when the cabinet has room and the player
		// holds a tool of the same ID.
		if(toolCount < maxTools && player.GetComponent<playercontrol>().activeTool != null && player.GetComponent<playercontrol>().activeTool.toolID == toolStats.toolID) {
			player.GetComponent<playerInventory>().DropActiveTool();
			if (!isServer)
				toolCount = toolCount + 1;
			player.GetComponent<commands>().CallCmdIncrementToolCount(this.gameObject);
		}else if(toolCount > 0 && player.GetComponent<playerInventory>().pickUpTool(toolCarried)) {
			if (!isServer)
				toolCount = toolCount - 1;
			player.GetComponent<commands>().CallCmdDecrementToolCount(this.gameObject);
		}
	}
	public override string GetNote() {
		if (toolCount < maxTools && playercontrol.localPC.GetComponent<playercontrol>().activeTool != null && playercontrol.localPC.GetComponent<playercontrol>().activeTool.toolID == toolStats.toolID)
			return "Return Tool";
		if (toolCount <= 0)
			return "Empty";
		return "E: Take " + toolName + ": " + toolCount;
	}
	void removeHammer(int hCt) {
		toolCount = hCt;
		// Shows the first hCt hammers and hides the rest, so hammers needs at least maxTools
		// entries.
		for(int i = 0; i < maxTools; i++) {
			if(i < hCt){
				hammers[i].SetActive(true);
			} else {
				hammers[i].SetActive(false);
			}
		}
	}
}
