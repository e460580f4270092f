/*
 * Hitscan firearm tool. A shot is allowed only when the player and gun animators are idle; it
 * finds a hit point, or a spread point at full reach, draws a fading tracer with muzzle effects,
 * and sends the shot to the network commands. Shell ejection and reload clicks are separate public
 * methods.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Revolver : toolBase
{

    public Animator selfA;
    public GameObject barrelTip;
    public float reloadTime;
    public ParticleSystem ps;
    public AudioSource audSrc;
    public AudioSource audSrc2;
    public LineRenderer lr;

    [SerializeField]
    private ParticleSystem shells;
    [SerializeField]
    private Transform shellTransform;

    private int atkHash;

    private float vtTimer;

    [SerializeField]
    private string playerAnimHash;

    private void Awake()
    {
        // Shells are unparented so they live apart from the gun, which is why OnDestroy removes
        // them explicitly.
        if (shells != null)
            shells.transform.parent = null;
        atkHash = Animator.StringToHash(playerAnimHash);

        // Revolver has its own Awake, so it sets the animation hashes here as well.
        PrimaryAnimHash = Animator.StringToHash(PrimaryAnim);
        SecondaryAnimHash = Animator.StringToHash(SecondaryAnim);
    }

    public override void PrimaryAtk()
    {
        if ((am.a.GetCurrentAnimatorStateInfo(0).IsTag("idle")))
        {
            if (am.a.GetCurrentAnimatorStateInfo(1).IsTag("idle"))
            {
                if (selfA.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
                {
                    CrosshairManager.crosshair.addBloom(2, reloadTime);
                    transform.root.gameObject.GetComponent<playercontrol>().reloadTime = reloadTime;
                    am.a.SetTrigger(PrimaryAnimHash);
                    selfA.SetTrigger(atkHash);

                    Vector3 hp = am.FirearmAttack();
                    // A zero vector is treated as no hit.
                    if (hp == Vector3.zero)
                    {
                        // Fallback point is reach ahead plus the spread offset e in camera space
                        // scaled by reach/30: with reach 60 and e = (0.2, 0) it lands 0.4 right of
                        // center.
                        hp = pc.cam.transform.position + pc.cam.transform.forward * reach + pc.cam.transform.TransformDirection(e)*reach/30;
                    }
                    FireEffects(hp);
                    playercontrol.localPC.GetComponent<commands>().FireRevolver(hp);
                }
            }
        }
    }

    private void Update()
    {
        if(vtTimer < 2)
        {
            vtTimer += Time.deltaTime;
            Color c = Color.white;
            // Width grows from 0.01 at firing to 0.03 at 1.5 s; alpha fades from 0.5 to 0, and
            // Lerp clamps so alpha stays 0 until updates stop at 2 s.
            lr.widthMultiplier = 0.02f * vtTimer / (1.5f) + 0.01f;
            c.a = Mathf.Lerp(.5f, 0f, vtTimer / (1.5f));
            lr.material.SetColor("_Color", c);
        }
    }

    public void SwapLayer()
    {
        shells.gameObject.layer = 0;
    }

    public void Eject()
    {
        shells.transform.position = shellTransform.position;
        shells.transform.rotation = shellTransform.rotation;
        shells.gameObject.layer = 16;
        shells.Emit(1);
    }

    public void FireEffects(Vector3 hp)
    {
        lr.SetPositions(new Vector3[] { barrelTip.transform.position, hp });
        Color c = Color.white;
        c.a = .5f;
        lr.material.SetColor("_Color", c);

        vtTimer = 0;
        ps.Play();
        audSrc.Play();
    }

    public override void SecondaryAtk()
    {
        if (am.a.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
        {
        }
    }

    public void ReloadClicks()
    {
        audSrc2.Play();
    }

    public override void Reload()
    {
        if(am!= null)
         am.ReloadRevolver();
    }

    public override float GetSpreadMult()
    {
        // Spread scales with movement speed: standing still gives 0, 2.1 m/s gives 2, and anything
        // above 5.1 caps at 5.
        float fancyMult = Mathf.Clamp(pc.cc.velocity.magnitude-0.1f, 0, 5);
        return fancyMult;
    }

    private void OnDestroy()
    {
        if (shells != null)
            Destroy(shells.gameObject);
    }
}
