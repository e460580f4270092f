using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clickable list of public servers: one button per listed server, labelled with the name it registered
/// ("name/version", " (In Game)" while it plays a match). Clicking one joins that server through the multiplayer menu.
/// </summary>
public class ServerBrowserUI : MonoBehaviour
{
    public ServerBrowser browser;
    // Copied under this object once per server; its Text child shows the name.
    public Button serverButton;

    // Called once the whole server list has arrived.
    public void RedrawButtons()
    {
        foreach (Transform old in transform)
        {
            Destroy(old.gameObject);
        }
        ServerBrowser.AllServers list = browser.servers;
        for (int i = 0; i < list.len; i++)
        {
            // The list host's list has room to spare: empty places carry no address.
            if (string.IsNullOrEmpty(list.IPs[i]))
                continue;
            string ip = list.IPs[i];
            Button b = Instantiate(serverButton, transform);
            b.name = list.names[i];
            b.GetComponentInChildren<Text>().text = list.names[i];
            b.onClick.AddListener(() => Join(ip));
        }
    }

    void Join(string ip)
    {
        DMManager.mainMenu.submitIP(ip);
        DMManager.mainMenu.connect2IP();
    }
}
