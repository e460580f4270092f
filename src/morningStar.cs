/*
 * Two-mode melee tool. The primary swing sets hitMode 0 and deals damage on hit; the secondary
 * sets hitMode 1 and repairs. Each starts only from an idle base-layer state and is reported
 * through commands.
 */
using UnityEngine;
using UnityEngine.Networking;

public class morningStar : toolBase {

    public override void PrimaryAtk()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
            CrosshairManager.crosshair.addBloom(1, .916f);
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
            CrosshairManager.crosshair.addBloom(1, 1);
            pc.reloadTime = .25f;
            am.hitMode = 1;
            anim.SetTrigger(SecondaryAnimHash);
            pc.GetComponent<commands>().repairSwing();
        }
    }

    public override void SecondaryHit()
    {
        am.repairEvent();
    }

}
