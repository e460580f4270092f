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

    public saveData2()
    {
    }

    // A save of that many parts, every array allocated.
    public saveData2(int parts)
    {
        objID = new int[parts];
        posx = new float[parts];
        posy = new float[parts];
        posz = new float[parts];
        rotx = new float[parts];
        roty = new float[parts];
        rotz = new float[parts];
        rotw = new float[parts];
        savedWeaponGroups = new int[parts];
    }
}
