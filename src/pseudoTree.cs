/*
 * Declares no members, so it serves only as a component type.
 */
using UnityEngine;

public class pseudoTree : MonoBehaviour {
}
