using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the scoreboard.
/// </summary>
public class ScoreboardPlayer : MonoBehaviour
{
    // The player's name label, hiding the object's name.
    public new Text name;
    public Text shipDamage;
    public Text shipRepair;
    public Text kills;
    // Blue or red for the team.
    public Graphic bg;
}
