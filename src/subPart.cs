/*
 * Holds a rootPart reference, and the rail gun treats a hit on this object as a hit on that part.
 */
using UnityEngine;

public class subPart : MonoBehaviour {

	public GameObject rootPart = null;


}
