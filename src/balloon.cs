/*
 * Lift part. On initialize it adds its thrust to the ship's total lift, moves the ship's centre of
 * lift by a weighted average, and adds linear and angular drag. On disable it removes the drag and
 * the count. recalcLift re-weights its lift after damage.
 */
using UnityEngine;

public class balloon : MonoBehaviour
{


    public shipPart partData;
    shipManager sm;
    float moiContribution;


    [SerializeField] float dragCoefficient;

    void Awake()
    {

        partData = GetComponent<shipPart>();
        GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
        GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
    }


    public void initProps()
    {
        sm = transform.parent.GetComponent<shipManager>();
        sm.sProps.liftParts.Add(this);
        sm.totalLift += partData.props.thrust;
        sm.BalCt++;
        // Running weighted mean: CoL at 0 with lift 1000, plus a 1000-lift balloon at x = 4, gives
        // totalLift 2000 and CoL x = 2.
        sm.CoL += (transform.localPosition + transform.localRotation * partData.props.thrustOff - sm.CoL) * partData.props.thrust / sm.totalLift;
        // Angular drag grows with the lift point's horizontal distance from the ship origin,
        // scaled by thrust.
        moiContribution = dragCoefficient * partData.props.thrust/1500000 * Mathf.Sqrt(Mathf.Pow(transform.localPosition.z + (transform.localRotation * partData.props.thrustOff).z, 2) +
                                                                                       Mathf.Pow(transform.localPosition.x + (transform.localRotation * partData.props.thrustOff).x, 2));
        sm.rb.angularDrag += moiContribution;
        sm.rb.drag += dragCoefficient * partData.props.thrust/320000;
    }
    public void disableSpecial()
    {

        sm.sProps.liftParts.Remove(this);
        sm.BalCt--;
        sm.rb.angularDrag -= moiContribution;
        sm.rb.drag -= dragCoefficient * partData.props.thrust/320000;
    }

    public void recalcLift(float damage)
    {
        // Lift stays full down to half hp and falls off linearly below that; e.g. hp 25 of 100
        // gives 0.5.
        float hpFrac = Mathf.Clamp01(2 * partData.hp / partData.props.maxHp);
        float hpFracNoDamage = Mathf.Clamp01(2 * (partData.hp+damage) / partData.props.maxHp);
            // First unwinds the lift and CoL weight this part had before the damage (hp + damage),
            // then adds back the current share; when totalLift is not positive, CoL resets to the
            // origin.
            sm.totalLift -= (int)(partData.props.thrust * hpFracNoDamage); // LiftDecrease
            if (sm.totalLift > 0)
                sm.CoL -= (transform.localPosition + transform.localRotation * partData.props.thrustOff - sm.CoL) * 
                      (partData.props.thrust * hpFracNoDamage) / sm.totalLift;
            else
            sm.CoL = Vector3.zero;

        sm.totalLift += (int)(partData.props.thrust * hpFrac); // LiftIncrease
        if (sm.totalLift > 0)
             sm.CoL += (transform.localPosition + transform.localRotation * partData.props.thrustOff - sm.CoL) * 
                  (partData.props.thrust * hpFrac) / sm.totalLift;
        else
       sm.CoL = Vector3.zero;

        // Lets the ship re-check its disabled state after the lift change.
        sm.CheckIfDisabled();
    }
}
