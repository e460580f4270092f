// Scene "multiplayerLobby": the multiplayer menu (DMManager with its address field), the lobby's network manager
// tagged "network", the side menu with its pages, the chat and the main menu panel. Minimal for now.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void MultiplayerLobby()
    {
        Add<lobbyOverrides>("network").tag = "network";

        DMManager dm = Add<DMManager>("Multiplayer Menu");
        dm.ipField = Obj("IP Field", dm.transform, typeof(InputField));
        Add<menus>("Main Menu", dm.transform);

        // DMManager moves the side menu between pages 0 and 2.
        sideMenuManager side = Add<sideMenuManager>("Side Menu", dm.transform);
        side.pages = new[] { Obj("Servers", side.transform), Obj("Connecting", side.transform), Obj("Lobby", side.transform) };
        side.CycleIndex(0);

        ChatManager chat = Add<ChatManager>("Chat", dm.transform);
        chat.chatText = Label("Chat Text", chat.transform);
        chat.ipf = Add<InputField>("Chat Input", chat.transform);
    }
}
