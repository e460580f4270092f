using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat: lines in order, each with its own colour and style, shown in one Text.
/// </summary>
public class ChatManager : MonoBehaviour
{
    public class ChatLine
    {
        public string text;
        public Color color;
        public FontStyle style;
    }

    public static ChatManager chatManager;

    // While focused, the player's movement keys are ignored.
    public InputField ipf;
    public Text chatText;
    public List<ChatLine> lines = new List<ChatLine>();

    void Awake()
    {
        chatManager = this;
    }

    // The server side of CmdSendChatMessage.
    public static void RecieveMessage(string text, GameObject sender, int team)
    {
        if (chatManager != null)
            chatManager.AddMessage(text, sender, Color.white, FontStyle.Normal);
    }

    // sender is null for the game's own lines. The meaning of flag is not visible yet: every caller passes false.
    public void AddMessage(string text, GameObject sender, Color color, FontStyle style, bool flag = false)
    {
        lines.Add(new ChatLine { text = text, color = color, style = style });
        string shown = "";
        foreach (ChatLine l in lines)
        {
            shown += Format(l) + "\n";
        }
        chatText.text = shown.TrimEnd('\n');
    }

    // A line as rich text: <color=#rrggbb> with <b> and <i> for its style.
    static string Format(ChatLine l)
    {
        string s = l.text;
        if (l.style == FontStyle.Bold || l.style == FontStyle.BoldAndItalic)
            s = "<b>" + s + "</b>";
        if (l.style == FontStyle.Italic || l.style == FontStyle.BoldAndItalic)
            s = "<i>" + s + "</i>";
        string hex = Hex(l.color.r) + Hex(l.color.g) + Hex(l.color.b);
        return "<color=#" + hex + ">" + s + "</color>";
    }

    static string Hex(float c)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(c) * 255).ToString("x2");
    }
}
