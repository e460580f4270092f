using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// objectiveText is written by QuestManager.IsComplete with the next incomplete stage.
/// </summary>
public class QuestMenu : MonoBehaviour
{
    public Text objectiveText;
}
