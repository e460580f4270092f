/*
 * Tilts the camera up and down from vertical mouse movement each physics step, keeps it within ±85
 * degrees, and pauses while focus.menuTog is set.
 */
using UnityEngine;

public class camera : MonoBehaviour {

	public GameObject player;
    Vector3 rot, v3Rotate;
    public float sensitivity;
    float min = -85.0f, max = 85.0f;
    public int invert = 1;
	// Use this for initialization
	void Start ()
    {
        // Reads the stored value under this exact key; a missing key yields 0.
        sensitivity = PlayerPrefs.GetFloat("sensitvity");
        transform.localEulerAngles = v3Rotate;
	}

	// Update is called once per frame
	void FixedUpdate () {
        if (!focus.menuTog)
        {
            v3Rotate.x += Input.GetAxis("Mouse Y") * sensitivity * Time.fixedDeltaTime * invert;
            v3Rotate.x = Mathf.Clamp(v3Rotate.x, min, max);

            // The angle is negated when applied; setting invert to -1 flips the direction of the
            // input.
            transform.localEulerAngles = - v3Rotate;
        }
	}
}
