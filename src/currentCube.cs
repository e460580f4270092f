/*
 * Shows a held preview of a chosen part. updateWand destroys the previous child, adds a copy of
 * the given object with all its colliders removed, and centres that copy. It then gives this
 * holder the rotation of the passed transform and a fifth of the part's scale times its handScale.
 */
using UnityEngine;

public class currentCube : MonoBehaviour {
    public GameObject subObj;

    public void updateWand(GameObject sentObj, Transform tran) {
        Destroy(subObj);
        subObj = Instantiate(sentObj, transform);
        subObj.transform.localScale = Vector3.one;
        Destroy(subObj.GetComponent<Collider>());
        foreach (Collider col in subObj.GetComponentsInChildren<Collider>())
        {
            Destroy(col);
        }
        subObj.transform.localPosition = Vector3.zero;
        subObj.transform.localRotation = Quaternion.identity;
        this.gameObject.transform.localRotation = tran.localRotation;
        // Requires sentObj to carry a cubeProps component; for example, a scale of 1 with
        // handScale 2 gives a holder scale of 0.4.
        this.gameObject.transform.localScale = 0.2f*sentObj.transform.localScale*sentObj.GetComponent<cubeProps>().handScale;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
