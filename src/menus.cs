using UnityEngine;

/// <summary>
/// On the main menu panel, which others show and hide through mainMenu.
/// </summary>
public class menus : MonoBehaviour
{
    public static GameObject mainMenu;

    void Awake()
    {
        mainMenu = gameObject;
    }
}
