// multiBattleBegin's menu, where it lives in the sandbox (scene 1): host, join by address or play alone, inside the
// main menu panel, with the sandbox menus and the hangar button it swaps with them.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void SandboxMenu()
    {
        multiBattleBegin mbb = Add<multiBattleBegin>("Sandbox Menu");
        Transform main = Add<menus>("Main Menu", mbb.transform).transform;
        InputField ip = Add<InputField>("IP Field", main);
        ip.onEndEdit.AddPersistentListener(mbb.submitIP);
        mbb.multiplayerButtons = new[]
        {
            MenuButton("Host", main, mbb.host).gameObject, MenuButton("Join", main, mbb.connect2IP).gameObject,
            MenuButton("Play Solo", main, mbb.localSingle).gameObject, ip.gameObject
        };
        mbb.disconnectButton = MenuButton("Disconnect", main, mbb.disconnect).gameObject;
        mbb.toHangarButton = MenuButton("To Hangar", main, mbb.toHangar).gameObject;
        mbb.sandboxMenus = Obj("Sandbox Menus", main);
        mbb.attemptingConnectionButton = ConnectingLabel(mbb.transform);
    }
}
