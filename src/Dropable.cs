/*
 * Base for objects attached to a parent transform: each Update destroys the object once that
 * parent is inactive, while a null parent never does.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Dropable : NetworkBehaviour {

    public Transform parent;

    public GameObject placer;

    public void CheckIfParentAlive()
    {
        if (parent != null && !parent.gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
        }
    }

    public virtual void Update()
    {
        CheckIfParentAlive();
    }
}
