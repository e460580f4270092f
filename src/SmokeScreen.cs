/*
 * Smoke screen part. On initialize it puts its ship part into one of four side lists, chosen by
 * group number, and on disable it takes it out. Each frame it copies the part's active flag to the
 * ship's smokeScreen and keeps the smoke effect pointing up in world space.
 */
using UnityEngine;

public class SmokeScreen : MonoBehaviour
{
    [SerializeField] shipPart sp;
    [SerializeField] Transform fluid;
    shipManager sm;

    void Awake()
    {

        GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
        GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
    }


    private void initProps()
    {
        sm = transform.root.GetComponent<shipManager>();
        // Group 0 is port, 1 starboard, 2 forward, 3 aft; any other number registers nothing.
        if (sp.groupNum == 0)
        {
            sm.sProps.portsideCannons.Add(sp);
        }
        else if (sp.groupNum == 1)
        {
            sm.sProps.starboardCannons.Add(sp);
        }
        else if (sp.groupNum == 2)
        {
            sm.sProps.forwardCannons.Add(sp);
        }
        else if (sp.groupNum == 3)
        {
            sm.sProps.aftCannons.Add(sp);
        }
    }
    public void disableSpecial()
    {
        if (sp.groupNum == 0)
        {
            sm.sProps.portsideCannons.Remove(sp);
        }
        else if (sp.groupNum == 1)
        {
            sm.sProps.starboardCannons.Remove(sp);
        }
        else if (sp.groupNum == 2)
        {
            sm.sProps.forwardCannons.Remove(sp);
        }
        else if (sp.groupNum == 3)
        {
            sm.sProps.aftCannons.Remove(sp);
        }
    }
    void Update()
    {
        sm.smokeScreen = sp.active;
        // Resetting up each frame keeps the fluid upright while the ship tilts.
        fluid.transform.up = Vector3.up;
    }
}
