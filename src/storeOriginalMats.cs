using UnityEngine;

public class storeOriginalMats : MonoBehaviour {

	public Material[] OMats;
	// Use this for initialization
	void Awake () {
		OMats = GetComponent<Renderer>().sharedMaterials;
	}
}
