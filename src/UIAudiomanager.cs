/*
 * Keeps one UI sound holder alive across scene loads, reached through a static field.
 */
using UnityEngine;

public class UIAudiomanager : MonoBehaviour
{
    public static UIAudiomanager UIAM;

    public AudioSource mouseover;
    public AudioSource click;

    void Awake()
    {
        if (UIAM == null)
        {
            UIAM = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Later copies destroy themselves, so the first one stays.
            Destroy(gameObject);
        }
    }
}
