/*
 * While not spectating, this casts a 1.5-unit ray from this object each frame, ignoring triggers,
 * to find the looked-at object. It resolves a subPart to its root part and activates the target on
 * the E key. The crosshair hint and bloom are refreshed only when the looked-at collider changes
 * or after an activation. gaze writes hitData, passTarg and newTarg, which UpdateCH and
 * activatePart then read, so gaze must run first.
 */
using UnityEngine;
using UnityEngine.Networking;

public class playerBrain : NetworkBehaviour
{
    public Collider lastTarg;
    private bool newTarg = true;
    public GameObject passTarg;
    RaycastHit hitData;
    public GameObject activePart;
    public playercontrol pc;
    private Animator a;

    [SerializeField] private string activatableTag;

    private void Start()
    {
        // Image effect components are removed by type name when the matching preference is 0,
        // which is also the value for a missing key.
        if(PlayerPrefs.GetInt("SSAO") == 0)
        {
            Destroy(GetComponent("ScreenSpaceAmbientOcclusion"));
        }
        if (PlayerPrefs.GetInt("AA") == 0)
        {
            Destroy(GetComponent("Antialiasing"));
        }
        a = GetComponentInChildren<Animator>();
        pc = transform.parent.GetComponent<playercontrol>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!pc.spectating)
        {
            gaze();
            activatePart();
        }
        CHControl();
    }

    public void CHControl()
    {
        if (newTarg)
        {
            UpdateCH();
        }
    }

    public void UpdateCH()
    {
        // The tag is checked on the collider actually hit, while the hint comes from passTarg,
        // which is already the root part when a subPart was struck.
        if (passTarg != null && hitData.collider.CompareTag(activatableTag))
        {
            if (passTarg.GetComponent<Activatable>())
            {
                CrosshairManager.crosshair.SetText(passTarg.GetComponent<Activatable>().GetNote());
                CrosshairManager.crosshair.baseBloomMult = 1.5f;
            }
            else if (passTarg.GetComponent<subPart>() && passTarg.GetComponent<subPart>().rootPart.GetComponent<Activatable>())
            {
                CrosshairManager.crosshair.SetText(passTarg.GetComponent<subPart>().rootPart.GetComponent<Activatable>().GetNote());
                CrosshairManager.crosshair.baseBloomMult = 1.5f;
            }
            else
            {
                CrosshairManager.crosshair.SetText(string.Empty);
                CrosshairManager.crosshair.baseBloomMult = 1f;
            }
        }
        else
        {
            CrosshairManager.crosshair.SetText(string.Empty);
            CrosshairManager.crosshair.baseBloomMult = 1f;
        }
    }

    void gaze()
    {
        Physics.Raycast(new Ray(transform.position, transform.forward), out hitData, 1.5f, 524545, QueryTriggerInteraction.Ignore);
        if (hitData.collider != null)
        {
            if (hitData.collider.GetComponent<subPart>() != null)
            {
                passTarg = hitData.collider.GetComponent<subPart>().rootPart;
            }
            else
            {
                passTarg = hitData.collider.gameObject;
            }
        }
        else
        {
            passTarg = null;
        }
        // newTarg is true only on the frame the collider changes, so CHControl, which runs after
        // gaze, redraws the hint once per change and not every frame.
        if (hitData.collider != lastTarg)
        {
            lastTarg = hitData.collider;
            newTarg = true;
        }
        else if (newTarg)
        {
            newTarg = false;
        }
    }

    private void activatePart()
    {
        // Activation needs the key press, a target and the INTERACT flag set in the HUD's huds
        // mask.
        if (Input.GetKeyDown("e")&passTarg != null & (UI_HUDManager.HUDCanvas.huds & UI_HUDManager.HUDList.INTERACT)>0){
            GameObject targ;
            
            // Activation only starts while the animator's base layer is in a state tagged idle.
            if (a.GetCurrentAnimatorStateInfo(0).IsTag("idle"))
            {
                targ = passTarg;
                if (hitData.collider.CompareTag(activatableTag) && targ.GetComponent<Activatable>())
                {
                    targ.GetComponent<Activatable>().TryActivate(gameObject);
                }
                // This refreshes the hint at once, since the activated object's note may change
                // while the gaze target stays the same.
                UpdateCH();
            }
        }
    }
}
