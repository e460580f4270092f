/*
 * Fades a renderer's "_Team" shader float toward the team value given to SwapTeam, at one unit per
 * second.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TeamColoredPart : MonoBehaviour {


    public Renderer r;
    float timer;
    float target;
    bool arrived = false;
    string teamProp = "_Team";

    public void SwapTeam(int t)
    {

        target = t;
        arrived = false;

    }

    void Update()
    {
        if (!arrived)
        {
            // Targets under 0.5 are reached by counting down and others by counting up; e.g. going
            // from 0 to 1 takes one second.
            if (target < 0.5f)
            {
                timer -= Time.deltaTime;
                if (timer < target)
                {
                    arrived = true;
                    timer = target;
                    r.material.SetFloat(teamProp, target);
                }
            }
            else
            {
                timer += Time.deltaTime;
                if (timer > target)
                {
                    arrived = true;
                    timer = target;
                    r.material.SetFloat(teamProp, target);
                }
            }

            // On the arrival frame, timer was already snapped to target, so this write repeats the
            // one above.
            r.material.SetFloat(teamProp, timer);
        }
    }
}
