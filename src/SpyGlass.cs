/*
 * Plays the primary animation on the frame the mouse goes down, when idle or while the camera is
 * zoomed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SpyGlass : toolBase
{
    public override void PrimaryAtk()
    {
        if ((anim.GetCurrentAnimatorStateInfo(0).IsTag("idle") | pc.cam.GetComponent<cameraControl>().zoom) && Input.GetKeyDown(KeyCode.Mouse0))
        {
            anim.SetTrigger(PrimaryAnimHash);
        }
    }
}
