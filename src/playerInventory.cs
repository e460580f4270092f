/*
 * Keeps a fixed number of tool slots and a clamped scrap amount for a player, and mirrors both on
 * the HUD. pickUpTool fills the first empty slot with an inactive copy held in the right hand and
 * starts an equip loop. Update waits 0.35 seconds, and then setActiveTool shows the chosen tool,
 * sets the grip and ends the loop. Dropping destroys tool objects and clears their HUD slots.
 */
using UnityEngine;

public class playerInventory : MonoBehaviour {

	public int maxScrap;
	private float _scrap;
	public float scrap{
		get{
			return _scrap;
		}
		set{
			// Every assignment, including the ones in Start and dropAll, clamps to 0..maxScrap and
			// redraws the HUD bar.
			_scrap = Mathf.Clamp(value, 0, maxScrap);
			UI_HUDManager.HUDCanvas.GetComponent<UI_HUDManager>().scrapUI.GetComponent<UI_playerScrap>().updateBar();
		}
	}

	playercontrol plcon;
	animationManager am;

	public float startScrap;

	public int invSize;

	toolBase[] inventoryTools;

	int idleHash;
	int toolToEquip;
	bool equiping = false;
	float equipLoopTimer = 0;

	// Use this for initialization
	void Start () {
		plcon = GetComponent<playercontrol> ();
		am = plcon.skeleton.GetComponent<animationManager> ();
		scrap = startScrap;

		inventoryTools = new toolBase[invSize];

		idleHash = Animator.StringToHash ("idle");
	}

	public bool pickUpTool(GameObject tool){
		for(int i = 0; i < inventoryTools.Length; i++){
			// The idle and equip checks do not depend on the slot, so outside a state tagged idle,
			// or during an equip, the call returns false even with free slots.
			if (inventoryTools[i] == null && am.a.GetCurrentAnimatorStateInfo(0).tagHash == idleHash && !equiping) {
				GameObject newTool = Instantiate (tool);
				newTool.SetActive (false);
				inventoryTools [i] = newTool.GetComponent<toolBase> ();
				newTool.transform.parent = am.rightHand.transform;
				newTool.transform.localPosition = inventoryTools[i].heldPosition;
				newTool.transform.localRotation = Quaternion.Euler(inventoryTools[i].heldRotation);
				inventoryTools [i].am = am;
				am.setRHGripState (inventoryTools [i].gripMode); 
				startEquipLoop (i);

				UI_HUDManager.HUDCanvas.FillToolSlot (i, inventoryTools[i].toolID);

				return true;
			}
		}
		return false;
	}

	public void setActiveTool(int slot){
		equiping = false;
		UI_HUDManager.HUDCanvas.SetActiveSlot (slot);
		// A slot that is out of range or empty, such as -1, takes the else branch and unequips.
		if (slot >= 0 && slot < inventoryTools.Length && inventoryTools[slot] != null ) {
			if (plcon.activeTool != inventoryTools [slot]) {
				if (plcon.activeTool != null) {
					plcon.activeTool.gameObject.SetActive (false);
				}
				am.setRHGripState (inventoryTools [slot].gripMode);
				this.GetComponent<commands>().adjustGrip(true, inventoryTools[slot].GetComponent<toolBase>().toolID);

				plcon.activeTool = inventoryTools [slot];
				plcon.activeTool.gameObject.SetActive (true);
				if (plcon.activeTool.toolID == 1) {
					am.ReloadRevolver ();
				}
			}
		} else {
			am.setRHGripState (-1);
			if (plcon.activeTool != null) {
				plcon.activeTool.gameObject.SetActive (false);
			}
			this.GetComponent<commands>().adjustGrip(false, -1);
			plcon.activeTool = null;
		}
		plcon.brain.UpdateCH ();
	}

	public void DropActiveTool(){
		int i = 0;
		foreach (toolBase t in inventoryTools) {
			// setActiveTool(-1) clears plcon.activeTool, so at most one slot matches during this
			// loop.
			if (t != null && t == plcon.activeTool) {
				Destroy (t.gameObject);
				setActiveTool (-1);
				UI_HUDManager.HUDCanvas.FillToolSlot (i, -1);
			}
			i++;
		}
	}

	public void dropAll(){
		int i = 0;
		foreach (toolBase t in inventoryTools) {
			if (t != null) {
				UI_HUDManager.HUDCanvas.FillToolSlot (i, -1);
				Destroy(t.gameObject);
			} 
			i++;
		}
		// Replacing the array empties every slot at once; the scrap assignment below also zeroes
		// the HUD bar.
		inventoryTools = new toolBase[invSize];
		plcon.activeTool = null;
		am.setRHGripState (-1);
		this.GetComponent<commands> ().adjustGrip (false, -1);
		scrap = 0;
	}

	public void startEquipLoop(int slot){
		// Starts only when no equip is pending and the request changes something: -1 needs a tool
		// to be out, and any other slot must hold a tool other than the active one. Asking for the
		// slot already held is ignored.
		if (!equiping && ((slot == -1 && plcon.activeTool != null) || (slot != -1 && plcon.activeTool != inventoryTools [slot]))) {
			equipLoopTimer = 0;
			equiping = true;
			toolToEquip = slot;
			am.animateEquip ();
		}
	}

	void Update(){
		if(equiping) {
			equipLoopTimer += Time.deltaTime;
			if (equipLoopTimer > 0.35f) {
				// setActiveTool clears equiping, so this fires once per loop.
				setActiveTool (toolToEquip);
			}
		}
	}
}
