/*
 * Publishes itself through the static cratMan once Start runs, carrying crater curves, colors,
 * particle objects and an offset.
 */
using UnityEngine;

public class CraterManager : MonoBehaviour {

	public static CraterManager cratMan;
	public LayerCake lc;
	public Color craterColor;
	public AnimationCurve[] craterTypes;
	public AnimationCurve[] craterColors;
	public GameObject[] particles;
	public float minorOffset;

	void Start(){
		cratMan = this;
	}
}
