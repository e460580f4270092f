using UnityEngine;

/// <summary>
/// The catalogue of buildable parts, indexed by part id.
/// </summary>
public class buildPrefabs : MonoBehaviour
{
    public static buildPrefabs bpf;

    public GameObject[] prefabs;

    void Awake()
    {
        bpf = this;
    }
}
