/*
 * Tool whose swing plants a charge: the attack mirrors the melee tools, and on hit the charge is
 * dropped through the animation manager.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BoardingCharge : toolBase
{
    public GameObject armedCharge;
    public int dropID;

    public override void PrimaryAtk()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
            CrosshairManager.crosshair.addBloom(1, 1.15f);
            pc.reloadTime = .25f;
            am.hitMode = 0;
            anim.SetTrigger(PrimaryAnimHash);
            pc.GetComponent<commands>().damageSwing();

        }
    }

    public override void PrimaryHit()
    {
        // The tool leaves the inventory only when DropCharge reports success, so a failed
        // placement keeps it in hand.
        if (am.DropCharge())
        {
            pc.GetComponent<playerInventory>().DropActiveTool();
        }
    }

    public override void SecondaryAtk()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
        }
    }
}
