using UnityEngine;

public class PSVortex : MonoBehaviour
{

    [SerializeField] private float speed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // speed is degrees per second about local Y, independent of frame rate.
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0), Space.Self);
    }
}
