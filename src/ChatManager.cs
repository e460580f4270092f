using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The chat: lines in order, each with its own colour and style, shown in one Text.
/// </summary>
public class ChatManager : MonoBehaviour
{
    public static ChatManager chatManager;

    // While focused, the player's movement keys are ignored.
    public InputField ipf;
    public Text chatText;

    // The message a relayed line travels in, from the server to every client (next to the game's 101-110).
    const short LineMsg = 111;

    public class LineMessage : MessageBase
    {
        public string text;
        public GameObject sender;
    }

    // The client whose relayed lines this chat shows.
    NetworkClient listening;

    void Awake()
    {
        chatManager = this;
    }

    // Each new client of this machine gets the handler for relayed lines.
    void Update()
    {
        NetworkClient client = NetworkManager.singleton == null ? null : NetworkManager.singleton.client;
        if (client != null && client != listening)
        {
            client.RegisterHandler(LineMsg, OnLine);
            listening = client;
        }
    }

    static void OnLine(NetworkMessage netMsg)
    {
        if (chatManager != null)
        {
            LineMessage line = netMsg.ReadMessage<LineMessage>();
            chatManager.AddMessage(line.text, line.sender, Color.white, FontStyle.Normal);
        }
    }

    // Enter in the chat field: the line goes to the server through the local player's commands, and the field
    // empties. Without a player in the battle there is nobody to send it.
    public void SendLine(string text)
    {
        GameObject pc = playercontrol.localPC;
        if (string.IsNullOrEmpty(text) || pc == null)
        {
            return;
        }
        pc.GetComponent<commands>().CallCmdSendChatMessage(text, pc, pc.GetComponent<playerHP>().team);
        ipf.text = "";
    }

    // The server side of CmdSendChatMessage: relays the line to every client. A server with no local client (a
    // dedicated one) shows it itself.
    public static void RecieveMessage(string text, GameObject sender, int team)
    {
        NetworkServer.SendToAll(LineMsg, new LineMessage { text = text, sender = sender });
        if (!NetworkServer.localClientActive && chatManager != null)
            chatManager.AddMessage(text, sender, Color.white, FontStyle.Normal);
    }

    // sender is null for the game's own lines; a player's line starts with its alias.
    public void AddMessage(string text, GameObject sender, Color color, FontStyle style, bool flag = false)
    {
        string line = Format(sender == null ? text : sender.GetComponent<playerHP>().alias + ": " + text, color, style);
        chatText.text = string.IsNullOrEmpty(chatText.text) ? line : chatText.text + "\n" + line;
    }

    // A line as rich text: <color=#rrggbb> with <b> and <i> for its style.
    static string Format(string s, Color color, FontStyle style)
    {
        if (style == FontStyle.Bold || style == FontStyle.BoldAndItalic)
            s = "<b>" + s + "</b>";
        if (style == FontStyle.Italic || style == FontStyle.BoldAndItalic)
            s = "<i>" + s + "</i>";
        string hex = Hex(color.r) + Hex(color.g) + Hex(color.b);
        return "<color=#" + hex + ">" + s + "</color>";
    }

    static string Hex(float c)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(c) * 255).ToString("x2");
    }
}
