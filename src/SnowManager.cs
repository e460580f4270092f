/*
 * Parents itself to the local player once one exists, then leans its up axis toward recent motion,
 * with the lean easing in through speedGain.
 */
using UnityEngine;

public class SnowManager : MonoBehaviour
{
    public Vector3 offset = new Vector3(0,6,0);
    public float gain = 0.01f;
    Vector3 lastPos, vel, desVel;
    public float speedGain;
    // Update is called once per frame
    void Update()
    {
        if(transform.parent==null && playercontrol.localPC!=null)
        {
            transform.parent = playercontrol.localPC.transform;
            transform.localPosition = offset;
        }
        // The difference is previous minus current position, so a move of +2 in x over 0.02 s
        // gives x = -100.
        desVel = (lastPos - transform.position)/ Time.deltaTime;
        lastPos = transform.position;
        vel.y = 0;
        vel = Vector3.MoveTowards(vel, desVel, speedGain*Time.deltaTime);
        transform.up = -Vector3.Lerp(Vector3.down, vel, vel.magnitude*gain);
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
    }
}
