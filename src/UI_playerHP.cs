using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's hp bar.
/// </summary>
public class UI_playerHP : MonoBehaviour
{
    public Image bar;

    public void init()
    {
        updateBar();
    }

    // Every player's Awake calls this too, so it waits until there is a local player.
    public void updateBar()
    {
        if (playercontrol.localPC == null)
            return;
        playerHP php = playercontrol.localPC.GetComponent<playerHP>();
        bar.fillAmount = php.hp / php.hpMax;
    }
}
