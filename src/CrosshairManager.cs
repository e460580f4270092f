using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The crosshair: its size, the hint under it, the centre dot and the hit marker.
/// </summary>
public class CrosshairManager : MonoBehaviour
{
    public static CrosshairManager crosshair;

    // The hint under the crosshair.
    public Text note;
    // Hidden while piloting.
    public GameObject dot;
    // Shown for hitMarkerTime seconds after each hit.
    public GameObject hitMarker;
    public float hitMarkerTime = 0.2f;
    // 1.5 while looking at something to activate, else 1.
    public float baseBloomMult = 1f;
    // Channel progress 0..1; 0 is none. The ring fills with it.
    public float spinOverride;
    public Image channelRing;
    // Spread from attacks, fading back to 0.
    public float bloom;
    float bloomFade;
    float hitTimer;

    void Awake()
    {
        crosshair = this;
    }

    void Update()
    {
        bloom = Mathf.MoveTowards(bloom, 0f, bloomFade * Time.deltaTime);
        // The crosshair is drawn at its base size plus the spread.
        transform.localScale = Vector3.one * (baseBloomMult + bloom);
        channelRing.fillAmount = spinOverride;
        channelRing.enabled = spinOverride > 0f;
        if (hitTimer > 0f)
        {
            hitTimer -= Time.deltaTime;
            hitMarker.SetActive(hitTimer > 0f);
        }
    }

    public void HitMarker()
    {
        hitTimer = hitMarkerTime;
        hitMarker.SetActive(true);
    }

    public void SetText(string text)
    {
        note.text = text;
    }

    // Adds spread that fades out over duration seconds.
    public void addBloom(float amount, float duration)
    {
        bloom += amount;
        bloomFade = bloom / duration;
    }

    public void toggleDot(bool visible)
    {
        dot.SetActive(visible);
    }
}
