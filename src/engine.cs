/*
 * Engine part. On initialize it joins the ship's engine list and adds its pressure to the ship's
 * maximum. Each frame it scales exhaust emission with the ship's pressure demand. On disable it
 * detaches its smoke and exhaust effects into the world, and damageEngine re-weights maximum
 * pressure by hp.
 */
using UnityEngine;

public class engine : MonoBehaviour {

	public shipPart partData;
    public ParticleSystem ps;
    public ParticleSystem.EmissionModule psEmits;
    shipManager ship;

    [SerializeField] ParticleSystem smps;

    void Awake()
    {
        GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
        GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
    }

    void Start () {

	}

	public void initProps()
	{
        ship = transform.root.GetComponent<shipManager>();
        psEmits = ps.emission;
        gameObject.transform.parent.GetComponent<shipProps>().engines.Add(this);
        // Each engine's pressure adds to the ship's pressure capacity.
        gameObject.transform.parent.GetComponent<shipManager>().pressureMax += gameObject.GetComponent<shipPart>().props.pressure;
	}
	public void disableSpecial()
    {

        ship.sProps.engines.Remove(this);

        // The smoke is placed at the part's offset before being unparented, so it stays where the
        // engine was.
        smps.transform.localPosition = partData.props.COMOff;
        smps.transform.parent = null;
        ps.transform.parent = null;
        smps.gameObject.SetActive(true);
        ps.gameObject.SetActive(true);
        // The exhaust is left in the world with no emission.
        psEmits.rateOverTimeMultiplier=0;
        smps.Play();

        // The shared huff sound stops once the last engine is gone.
        if (ship.sProps.engines.Count<=0)
            ship.engineHuff.Stop();
    }


    void Update()
    {

        if(ship != null)
            psEmits.rateOverTimeMultiplier = 13.5f * ship.pressureReq / (ship.pressureMax) + 1.5f;
        else
        {
            Debug.Log("null ship");
        }
    }

	public void DropSmokeScreen(){
		smps.transform.parent = null;
        smps.transform.position = ps.transform.position;
        smps.Play();
	}

    public void damageEngine(float damage)
    {
        float hpFrac = Mathf.Clamp01(2*partData.hp / partData.props.maxHp);
        // Output is full down to half hp; this removes the pre-damage share and adds the current
        // one. E.g. pressure 100, maxHp 100, hp 30 after 20 damage: it removes 100 and adds 60.
        float hpFracNoDamage = Mathf.Clamp01(2*(partData.hp + damage) / partData.props.maxHp);
        ship.pressureMax -= (int)(partData.props.pressure * hpFracNoDamage); 
        ship.pressureMax += (int)(partData.props.pressure * hpFrac);
        ship.CheckIfDisabled();
    }
}
