/*
 * Drives a LineRenderer as a rising smoke trail from the muzzle. Each LateUpdate, points lag
 * behind their predecessor and drift upward, and alpha and width values pass down the trail from
 * the head. Setting burst sets the head to full alpha and flareWidth, and both then decay.
 */
using UnityEngine;

public class gunSmokeHandler : MonoBehaviour {

	LineRenderer rend;
	[SerializeField] float length = 0.5f;
	[SerializeField] Gradient colors;
	[SerializeField] int resolution = 8;
	[SerializeField] float rigidness = 0.5f;
	[SerializeField] float colorFade = 0.5f;
	[SerializeField] float colorCatchup = 0.5f;
	[SerializeField] float baseWidth = 0.5f;
	[SerializeField] float flareWidth = 0.5f;
	[SerializeField] float widthCatchup = 0.5f;

	Vector3[] points;
	[SerializeField] bool burst;

	GradientColorKey[] gcKeys;
	GradientAlphaKey[] gaKeys;
	Keyframe[] keys;

	[SerializeField] AnimationCurve c;

	void Awake () {
		rend = GetComponent<LineRenderer> ();
		rend.positionCount = resolution;
		points = new Vector3[resolution];

		// The gradient has a fixed 8 evenly spaced keys, the most a Unity gradient takes, whatever
		// the resolution.
		gcKeys = new GradientColorKey[8];
		gaKeys = new GradientAlphaKey[8];
		keys = new Keyframe[resolution];
		for (int i = 0; i < 8; i++) {
			gcKeys [i].time = i / 7f;
			gcKeys [i].color = Color.white;
			gaKeys [i].time = i / 7f;
			gaKeys [i].alpha = 1f;
		}

		for (int i = 0; i < resolution; i++) {
			// Width key times spread evenly from 0 to 1; e.g. resolution 8 gives steps of 1/7.
			keys[i].time = (float)i / (resolution - 1);
		}

		rend.SetPositions (points);
		rend.colorGradient.SetKeys (gcKeys, gaKeys);
	}

	void LateUpdate () {
		if (burst) {
			burst = false;
			gaKeys [0].alpha = 1f;
			keys [0].value = flareWidth;
		}

		for (int i = 0; i < resolution; i++) {
			Vector3 refPos = transform.position;
			refPos.y = 0;
			if (i > 0) {
				// A rigidness of 1 keeps the old position and 0 snaps to the predecessor; after
				// that, the point rises by length each frame, and the second point by a third of
				// it.
				points [i] = Vector3.Lerp (points [i - 1], points [i], rigidness);
				if (i != 1)
					points [i].y += length;
				else
					points [i].y += length / 3;
			} else
				points [i] = transform.position;
		}
		// Loops from the tail down, so each key reads its predecessor's value from the previous
		// frame.
		for (int i = 7; i > -1; i--) {
			float a = (7 - i) / 7f;
			Vector3 refPos = transform.position;
			refPos.y = 0;
			if (i > 0) {
				// The tail is faded: key 7 is zeroed, keys 6 and 5 are scaled by about 0.43 and
				// 0.86, and the rest are kept.
				gaKeys [i].alpha = Mathf.Lerp (gaKeys [i].alpha, gaKeys [i - 1].alpha, colorCatchup) * Mathf.Clamp01(a*3);
			} else {
				// Head alpha decays at colorFade per second.
				gaKeys [0].alpha = Mathf.Clamp01(gaKeys [0].alpha - Time.deltaTime * colorFade);
			}
		}
		for (int i = resolution - 1; i > -1; i--) {
			float a = (float)(resolution - i)/resolution;
			Vector3 refPos = transform.position;
			refPos.y = 0;
			if (i > 0) {
				// Width moves by a fixed widthCatchup each frame, with the last keys tapered in
				// the same way as alpha.
				keys [i].value = Mathf.MoveTowards (keys [i].value, keys [i - 1].value, widthCatchup)*Mathf.Clamp01(a*3);
			} else {
				// Head width decays toward baseWidth at the colorFade rate.
				keys[0].value = Mathf.Clamp(keys [0].value - Time.deltaTime * colorFade, baseWidth, flareWidth);
			}
		}

		c.keys = keys;
		rend.widthCurve = c;
		rend.SetPositions (points);
		// The gradient is assigned back to the renderer as a whole each frame.
		colors.SetKeys (gcKeys,gaKeys);
		rend.colorGradient = colors;
	}
}
