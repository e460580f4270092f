/*
 * Keeps one QuestManager alive across scene loads and tracks progress through allQuests.
 * IsComplete both reports completion and writes the first unfinished stage's description into the
 * menu's objectiveText, so the other methods call it to refresh that text. Loading any scene other
 * than build index 0 hides every quest menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestManager : MonoBehaviour
{
    public static QuestManager qm;

    public Quest[] allQuests;

    void Awake()
    {
        if (qm == null)
        {
            qm = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // A later duplicate returns here, before it subscribes to scene changes.
            Destroy(this.gameObject);
            return;
        }

        SceneManager.activeSceneChanged += SceneChange;
        allQuests[0].questMenu.gameObject.SetActive(true);
        IsComplete(0);
    }

    public void SetActiveQuest(int q)
    {
        for (int i = 0; i < allQuests.Length; i++)
        {
            // Passing -1 matches no index and so hides every menu.
            allQuests[i].questMenu.gameObject.SetActive(q == i);
        }
    }

    public void SceneChange(Scene a, Scene b)
    {
        if (b.buildIndex != 0)
            SetActiveQuest(-1);
    }

    public void AdvanceQuest(int q, int stg, bool skip = false)
    {
        if (IsComplete(q)) { return; }//no action if already complete
        for (int i=0; i<allQuests[q].stages.Length; i++)
        {
            if (skip)
                allQuests[q].stageComplete[i] = true;
            // Each stage accepts stg from its own number up to nine above it. For example, stage
            // 20 covers 20 to 29, and currentStage then becomes 21.
            if (stg >= allQuests[q].stages[i] && stg < (allQuests[q].stages[i])+10)
            {
                allQuests[q].currentStage = allQuests[q].stages[i]+1;
                allQuests[q].stageComplete[i] = true;
                if (IsComplete(q))
                    allQuests[q].questMenu.gameObject.SetActive(false);
                break;
            }
            else if (!skip && !allQuests[q].stageComplete[i])
            {
                break;
            }
        }
    }

    public void CompleteStage(int q, int stg)
    {
        // The flag index is stg / 10, so stg 25 sets flag 2.
        allQuests[q].stageComplete[stg/10] = true;
        IsComplete(q);
    }
    public void UncompleteStage(int q, int stg)
    {
        allQuests[q].stageComplete[stg /10] = false;
        IsComplete(q);
    }

    public bool IsComplete(int q)
    {
        for (int i=0; i<allQuests[q].stages.Length; i++)
        {
            if (!allQuests[q].stageComplete[i])
            {
                allQuests[q].questMenu.objectiveText.text = allQuests[q].stageDescription[i];
                return false;
            }
        }
        return true;
    }

}
