/*
 * Drives the material's "_blurSizeXY" float from the "Up" and "Down" buttons, changing it by one
 * unit per second within 0 to 20, and shows the current value on screen.
 */
using UnityEngine;

public class BlurControl : MonoBehaviour
{
	float value;

	void Start()
	{
		value = 0.0f;
		transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
	}
	void Update()
	{
		if (Input.GetButton("Up"))
		{
			value += Time.deltaTime;
			if (value > 20)
				value = 20;
			transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
		}
		else
		if (Input.GetButton("Down"))
		{
			// The modulo leaves any value under 20 unchanged, so the clamp below is what keeps the
			// value from dropping under 0.
			value = (value - Time.deltaTime) % 20;
			if (value < 0)
				value = 0;
			transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
		}
	}
	void OnGUI()
	{
		GUI.TextArea(new Rect(10, 10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: " + value);
	}
}
