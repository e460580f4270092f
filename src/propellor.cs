/*
 * Spins a propeller animation at a speed set by ship efficiency and registers its thrust with the
 * ship. initProps runs on the shipPart initialize event; it subscribes the pressure draw and sorts
 * the propeller into forward or side thrust by its direction. disableSpecial removes the draw and
 * the thrustParts entry.
 */
using UnityEngine;
using System;

public class propellor : MonoBehaviour {
    public int speedMod;

    public shipPart partData;

    [SerializeField]
    private int pressureDraw;

    private shipManager ship;

    [SerializeField]
    public bool excludeAudio = true;

    public Animator a;

    public Vector3 thrustDirection;
    public Vector3 thrustOff;

    int spinDir = 1;

    public int aSpeed;

    public int sideMode = 0;

    void Awake()
	{
		aSpeed = Animator.StringToHash("Speed");
		GetComponent<shipPart> ().initialize += initProps;
		GetComponent<shipPart> ().disablePart += disableSpecial;
	}

	/// <summary>
	/// Draws pressure only while the animator's Speed is non-zero.
	/// </summary>
	int GetPressureDraw()
	{
		int spinning;
		if(a.GetFloat(aSpeed) != 0)
		{
			spinning = 1;
		}
		else
		{
			spinning = 0;
		}

		return  pressureDraw*spinning;
	}
	

    public void initProps()
    {
        ship = gameObject.transform.root.GetComponent<shipManager>();

		ship.SubscribeDraw(new shipManager.GetPressureDraw(GetPressureDraw));

        // Parts left of centre whose thrust points up in their local space spin the other way.
        if (transform.localPosition.x < 0 )
        {
            if (transform.InverseTransformDirection(thrustDirection).y > 0)
            {
                spinDir = -1;
            }
        }

        // Thrust within about 26 degrees of the ship's forward counts as forward drive and adds
        // torque thrust*|x|; for example thrust 10 at x -2 adds 20.
        if (Math.Abs(Vector3.Dot(transform.root.forward, transform.TransformDirection(thrustDirection)))>.9f)
        {

            shipProps sProps = gameObject.transform.parent.GetComponent<shipProps>();
            sProps.thrustParts.Add(this);

			ship.pressureReq += gameObject.GetComponent<shipPart>().props.pressureDraw;

			sProps.PropellorTorque += GetComponent<shipPart>().props.thrust * Mathf.Abs(transform.localPosition.x);
			sProps.PropellorThrust += GetComponent<shipPart>().props.thrust;
        }
        else if(Math.Abs(Vector3.Dot(transform.root.right, transform.TransformDirection(thrustDirection))) > .9f)
        {
            sideMode = 1;
            shipProps sProps = gameObject.transform.parent.GetComponent<shipProps>();
            sProps.thrustParts.Add(this);

			ship.pressureReq += gameObject.GetComponent<shipPart>().props.pressureDraw;
        }

    }

    public void disableSpecial()
	{
		ship.UnsubscribeDraw(new shipManager.GetPressureDraw(GetPressureDraw));

		ship.sProps.thrustParts.Remove(this);
    }

    void Update()
    {
        if (ship != null)
        {
            if(a!=null)
            {
				// speedMod 3, efficiency 1 and spinDir -1 give Speed -30.
				a.SetFloat(aSpeed, ship.efficiency * speedMod *10*spinDir );

            }
        }
        else
        {
            Debug.Log("null ship");
        }
    }

}
