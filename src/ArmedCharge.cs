/*
 * A charge stuck to a ship part. On the server it counts its fuse down, then damages that part
 * through the placer's commands and removes itself. Destroying it by any path, including a
 * vanished parent, plays the detonation effects.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArmedCharge : Dropable
{

    public ParticleSystem detonationPS;
    public int damage;
    public int armorPen;
    public float fuse;
    private float timer;

    public AudioSource placementSound;
    public AudioSource detonationSound;

    public override void Update()
    {
        CheckIfParentAlive();
        if (isServer)
        {
            timer += Time.deltaTime;
            if (timer >= fuse)
            {
                Detonate();
            }
        }
    }

    private void Detonate()
    {
        // Armor penetration cancels reduction up to its own size: damage 50, reduction 20,
        // armorPen 10 gives 50 - 20 + 10 = 40, kept within 0..1000.
        float damageout = Mathf.Clamp(damage - parent.GetComponent<shipPart>().props.damageReduction + Mathf.Clamp(armorPen, 0, parent.GetComponent<shipPart>().props.damageReduction), 0, 1000);
        placer.GetComponent<commands>().damagePart(parent.GetComponent<shipPart>(), damageout);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Detaching the particle system lets it outlive the charge; it is destroyed 4 seconds
        // later.
        detonationPS.transform.parent = null;
        detonationPS.Play();
        detonationSound.enabled = true;
        detonationSound.Play();
        Destroy(detonationPS.gameObject, 4);
    }

}
