using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's scrap bar.
/// </summary>
public class UI_playerScrap : MonoBehaviour
{
    public Image bar;

    public void init()
    {
        updateBar();
    }

    // Every player's inventory calls this too, so it waits until there is a local player.
    public void updateBar()
    {
        if (playercontrol.localPC == null)
            return;
        playerInventory inv = playercontrol.localPC.GetComponent<playerInventory>();
        bar.fillAmount = inv.scrap / inv.maxScrap;
    }
}
