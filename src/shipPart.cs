/*
 * Holds a ship part's stats, HP and alive state. Setup and teardown run through the initialize and
 * disablePart delegates, which other components such as reconPod extend. Standalone parts may copy
 * their stats from a buildGO's cubeProps.
 */
using UnityEngine;
using UnityEngine.Networking;

public class shipPart : MonoBehaviour {
	public partProps props ;
	public int partNum;
	public bool alive;
	public GameObject debris;
	public GameObject damageSoundSource;
	public bool root;
	public float hp;
	public int groupNum;
	public bool active;
	[SerializeField]
	private bool standalone;
	public GameObject buildGO;
	public delegate void InitPart();
	public InitPart initialize;
	public delegate void DisablePart();
	public DisablePart disablePart;

	void Awake() {
		initialize += InitSelf;
		disablePart += DisableSelf;
	}
	public void Start() {
		// initialize fires only for non-root objects whose root shipProps is flagged isPrefab.
		if(transform.root != transform && transform.root.gameObject.GetComponent<shipProps>().isPrefab) {
			initialize();
		}
		if(standalone) {
            if (buildGO != null) {
			    syncProps();
            }
			hp = props.maxHp;
			alive = true;
		}
	}
	public void OnEnable() {
		hp = props.maxHp;
		alive = true;
	}
    void InitSelf() {
        hp = props.maxHp;
        alive = true;
    }
	void DisableSelf() {
		if(debris != null) {
			// Debris spawns at the centre-of-mass offset and is destroyed after 1 second.
			Destroy(Instantiate(debris, transform.TransformPoint(props.COMOff), Quaternion.identity), 1);
		}
		alive = false;
		if(standalone) {
			// Checks for Missile but detonates through the projectile component.
			if(GetComponent<Missile>() != null) {
				GetComponent<projectile>().Detonate();
			}
		}else {
			// A non-standalone part removes its mass from the parent body, and a root part also
			// lowers the manager's root count.
			transform.parent.gameObject.GetComponent<Rigidbody>().mass -= props.mass;
			if(root) {
				transform.root.gameObject.GetComponent<shipManager>().decreaseRootCt();
			}
		}
	}
	/// <summary>
	/// Copies each stat from buildGO's cubeProps, so buildGO must be set.
	/// </summary>
	public void syncProps() {
		this.props.type = buildGO.GetComponent<cubeProps>().type;
		this.props.maxHp = buildGO.GetComponent<cubeProps>().maxHp;
		this.props.mass = buildGO.GetComponent<cubeProps>().mass;
		this.props.thrust = buildGO.GetComponent<cubeProps>().thrust;
		this.props.COMOff = buildGO.GetComponent<cubeProps>().COMOffset;
        props.pressure = buildGO.GetComponent<cubeProps>().pressure;
        props.pressureDraw = buildGO.GetComponent<cubeProps>().pressureDraw;
		this.props.damageReduction = buildGO.GetComponent<cubeProps>().damageReduction;
	}
}
