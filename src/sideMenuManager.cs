using UnityEngine;

/// <summary>
/// The lobby's side menu: shows one of its pages at a time.
/// </summary>
public class sideMenuManager : MonoBehaviour
{
    public static sideMenuManager smm;

    public GameObject[] pages;

    void Awake()
    {
        smm = this;
    }

    // Shows the page at index and hides the others.
    public void CycleIndex(int index)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == index);
        }
    }
}
