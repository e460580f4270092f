/// <summary>
/// A saved ship as parallel per-part arrays. A new save has objID null, which means no ship.
/// </summary>
[System.Serializable]
public class saveData2
{
    // Index into buildPrefabs.bpf.prefabs.
    public int[] objID;
    // Grid position 0..48 on each axis.
    public float[] posx;
    public float[] posy;
    public float[] posz;
    public float[] rotx;
    public float[] roty;
    public float[] rotz;
    public float[] rotw;
    public int[] savedWeaponGroups;
}
