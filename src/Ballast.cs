/*
 * Ballast part that hooks into its ship part's lifecycle: on initialize it adds its lift to the
 * parent ship properties and subscribes a pressure draw to the ship, and on disable it reverses
 * each of these.
 */
using UnityEngine;

public class ballast : MonoBehaviour
{

    public shipPart partData;
    public int lift;
    shipManager ship;
    [SerializeField] int pressureDraw;

    void Awake()
    {

        partData = GetComponent<shipPart>();
        // Awake only wires these hooks, so the ship lookups wait until initProps runs.
        GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
        GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
    }


    int GetPressureDraw()
    {
        // Draws pressure only while vertical input is nonzero; e.g. pressureDraw 5 gives 5 with
        // uLift 1 or -1, and 0 with uLift 0.
        return pressureDraw*(ship.uLift != 0 ? 1 : 0);
    }


    public void initProps()
    {
        ship = transform.root.GetComponent<shipManager>();
        ship.SubscribeDraw(GetPressureDraw);
        gameObject.transform.parent.GetComponent<shipProps>().uThrustParts.Add(this);
        gameObject.transform.parent.GetComponent<shipProps>().ballastThrust += lift;
    }
    public void disableSpecial()
    {

        ship.UnsubscribeDraw(GetPressureDraw);
        gameObject.transform.parent.GetComponent<shipProps>().uThrustParts.Remove(this);
        gameObject.transform.parent.GetComponent<shipProps>().ballastThrust -= lift;
    }
}
