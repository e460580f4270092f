using UnityEngine;
using UnityEngine.Networking;

[System.Serializable] //Makes custom classes like this one visible in the inspector.
public class deformation
{
    public int ID;
    public Vector3 pos;
    public float size;

    /// <summary>
    /// Builds a deformation. ID stays at its default of 0.
    /// </summary>
    public static deformation newDefo(Vector3 sPos, float sSize)
    {
        deformation defo = new deformation();
        defo.pos = sPos;
        defo.size = sSize;
        return defo;
    }

}
