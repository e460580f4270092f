/*
 * Melee tool whose primary attack starts only from an idle base-layer state, plays the swing,
 * reports it through commands and applies damage when the hit hook runs.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BoardingAxe : toolBase
{

    public override void PrimaryAtk()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
            CrosshairManager.crosshair.addBloom(1, 1);
            pc.reloadTime = .25f;
            am.hitMode = 0;
            anim.SetTrigger(PrimaryAnimHash);
            pc.GetComponent<commands>().damageSwing();

        }
    }

    public override void PrimaryHit()
    {
        am.damageEvent();
    }


    public override void SecondaryAtk()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
        }
    }
}
