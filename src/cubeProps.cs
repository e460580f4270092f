using UnityEngine;

/// <summary>
/// Build-time properties of a part; shipPart.syncProps copies most of them into its partProps.
/// </summary>
public class cubeProps : MonoBehaviour
{
    public int type;
    public float maxHp;
    public float mass;
    public int thrust;
    // Centre of mass in part space.
    public Vector3 COMOffset;
    public int pressure;
    public int pressureDraw;
    public float damageReduction;
    // Extra grid cells the part fills, as offsets in part space.
    public Vector3[] brothers;
    // The battle version of the part.
    public GameObject battlePF;
    // Tooltip layout 0 to 3.
    public int ttType;
    public int groupNum;
    public bool groupable;
    public float handScale;
}
