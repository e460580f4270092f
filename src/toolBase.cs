/*
 * Base for held tools. It holds stats, sounds and animation names, resolves the owning player's
 * components in Start, and gives virtual attack, hit and reload hooks that subclasses override.
 * Awake hashes the animation names once.
 */
using UnityEngine;
using UnityEngine.Networking;

public class toolBase : MonoBehaviour {

    public string toolName;
    public int toolID;

    public animationManager am;
    public playercontrol pc;
    private GameObject skeleton;
    public Animator anim;

    //attack specs
    public int damage;
    public int armorPen;
    public float reach;

    //repair
    public int repairVal;

    //accuracy
    public float ErrorAt30;

    //data references
    public Vector3 heldPosition;
    public Vector3 heldRotation;

    //sounds
    public GameObject a1HitSuccess;
    public GameObject a1HitFail;
    public GameObject a1HitMiss;

    public GameObject a2HitSuccess;
    public GameObject a2HitFail;
    public GameObject a2HitMiss;

    //anims
    public string PrimaryAnim;
    public string SecondaryAnim;


    public  int PrimaryAnimHash;
    public  int SecondaryAnimHash;

    public int gripMode;

    private void Awake()
    {
        PrimaryAnimHash = Animator.StringToHash(PrimaryAnim);
        SecondaryAnimHash = Animator.StringToHash(SecondaryAnim);

    }

    public void Start()
    {

        // am is filled only if none was assigned; the others always come from the root
        // playercontrol, which must exist.
        if (am == null)
        {
            am = transform.root.GetComponent<playercontrol>().skeleton.GetComponent<animationManager>();
        }
        skeleton = transform.root.gameObject.GetComponent<playercontrol>().skeleton;
        anim = skeleton.GetComponent<Animator>();
        pc = transform.root.gameObject.GetComponent<playercontrol>();
    }

    public virtual void Reload()
    {
        //override this is you have a per tool reload
        switch (toolID)
        {
            // Only toolID 1 reloads here, through the animation manager; every other ID does
            // nothing unless overridden.
            case 1:
                if (am != null)
                    am.ReloadRevolver();
                break;
            default:
                break;
        }
    }

    public virtual void LongReload()
    {

    }

    public virtual void PrimaryAtk()
    {

    }

    public virtual void PrimaryHit()
    {

    }

    public virtual void SecondaryAtk()
    {

    }

    public virtual void SecondaryHit()
    {

    }

    public virtual void Equip()
    {
        am.a.SetInteger("Grip", gripMode);
    }

    /// <summary>
    /// Holds the last spread sample; Revolver.PrimaryAtk reads it for its fallback hit point.
    /// </summary>
    public Vector2 e;

    public Vector3 GetSpread()
    {
        // Random offset within a circle of radius ErrorAt30 times GetSpreadMult: ErrorAt30 0.5
        // with multiplier 2 gives up to 1; z is always 0.
        e = Random.insideUnitCircle * ErrorAt30 * GetSpreadMult();
        return new Vector3(e.x,e.y,0);
    }

    //apply recoil, spread, spin up, heat,
    public virtual float GetSpreadMult()
    {
        return 1f;
    }
}
