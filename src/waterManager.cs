/*
 * Tracks players inside a water trigger. OnTriggerEnter plays a splash for a new layer-17 collider
 * and, when its root has playercontrol, turns on water mode and adds the root to a set;
 * OnTriggerExit undoes that. Each frame, Update checks the tracked object named "localPC" and,
 * when its depth crosses the 0.4 threshold, toggles the HUD water overlay with a submerge or
 * emerge effect. The component disables itself at Start when no network client is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class waterManager : MonoBehaviour
{
    public GameObject splash, splashout, submerge, emerge;
    /// <summary>
    /// A set holds each root object once, even when several of its colliders enter.
    /// </summary>
    private HashSet<GameObject> swimmers = new HashSet<GameObject>();
    /// <summary>
    /// Destroyed entries are only flagged during the loop and removed afterwards, because changing
    /// the set while iterating it throws.
    /// </summary>
    bool nullSwimmer;

    // Use this for initialization
    void Start()
    {
        if (!NetworkClient.active) { enabled = false; }
    }

    // Update is called once per frame
    void Update()
    {
        foreach (GameObject g in swimmers)
        {
            if (g != null)
            {
                if (g.name == "localPC")
                {
                    // Counts as submerged when more than 0.4 below this object's y. The overlay's
                    // active state records the last result, so each effect plays once per
                    // crossing.
                    if (transform.position.y - g.transform.position.y > 0.4f)
                    {
                        if (!UI_HUDManager.HUDCanvas.waterOverlay.activeSelf)
                        {
                            Destroy(Instantiate(submerge, g.transform.position, Quaternion.identity), 3f);
                            UI_HUDManager.HUDCanvas.waterOverlay.SetActive(true);
                        }
                    }
                    else if (UI_HUDManager.HUDCanvas.waterOverlay.activeSelf)
                    {
                        Destroy(Instantiate(emerge, g.transform.position, Quaternion.identity), 3f);
                        UI_HUDManager.HUDCanvas.waterOverlay.SetActive(false);
                    }
                }
            }
            else
                nullSwimmer = true;
        }
        if(nullSwimmer)
        {
            nullSwimmer = false;
            swimmers.RemoveWhere(g => g == null);
        }
    }

    void OnTriggerEnter(Collider col)
    {
        // Only layer-17 colliders whose root is not yet tracked make a splash.
        if (!swimmers.Contains(col.transform.root.gameObject) & col.gameObject.layer == 17)
        {
            Destroy(Instantiate(splash, col.transform.position, splash.transform.rotation), 1f);
            playercontrol p = col.transform.root.gameObject.GetComponent<playercontrol>();
            if (p != null)
            {
                p.waterMode = true;
                swimmers.Add(p.gameObject);
                if (p.name == "localPC")
                {
                    // The local player moves at 75% speed in water and is set back to 1 on exit.
                    p.speedMod = 0.75f;
                }

            }
        }
    }
    void OnTriggerExit(Collider col)
    {
        // Exit checks no layer: any collider whose root has playercontrol clears its water mode.
        playercontrol p = col.transform.root.gameObject.GetComponent<playercontrol>();
        if (p != null)
        {
            p.waterMode = false;
            swimmers.Remove(p.gameObject);
            if (p.name == "localPC")
            {
                p.speedMod = 1f;
                // The overlay is cleared on exit without playing the emerge effect.
                UI_HUDManager.HUDCanvas.waterOverlay.SetActive(false);
            }
        }
    }
}
