/*
 * Drives the hangar's tutorial quests through console "call" commands on the QuestManager
 * singleton, then checks what the player would see: each quest's objective text and whether its
 * menu is shown. The tests cover the objective tracking stage changes, advances being refused out
 * of order unless forced, completed quests ignoring further calls, and the manager surviving scene
 * loads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// H8: the tutorial quests of the hangar.
public class QuestTests
{
    /// <summary>
    /// Reads the text on quest q's own menu, so the assertions check the shown objective and not
    /// the stage flags behind it.
    /// </summary>
    static string Objective(int q)
    {
        return QuestManager.qm.allQuests[q].questMenu.objectiveText.text;
    }

    [Fact]
    public void ObjectiveFollowsTheStages()
    {
        World w = new World("hangar");
        Assert.True(World.Find<QuestMenu>("Build a ship Menu").gameObject.activeInHierarchy);
        Assert.Equal("Place a part with the build wand", Objective(0));
        w.Do("call QuestManager QuestManager AdvanceQuest 0 3");
        Assert.Equal("Save your ship", Objective(0));
        // Unmarking stage 0 after the advance brings the first objective back, so the text follows
        // stage 0's state and not just the last advance.
        w.Do("call QuestManager QuestManager UncompleteStage 0 0");
        Assert.Equal("Place a part with the build wand", Objective(0));
    }

    [Fact]
    public void StagesAdvanceInOrderUnlessSkipped()
    {
        World w = new World("hangar");
        // Without the trailing true the jump from the start to 10 is refused and the objective
        // stays on the first stage; with it the quest completes and hides its menu.
        w.Do("call QuestManager QuestManager AdvanceQuest 0 10");
        Assert.Equal("Place a part with the build wand", Objective(0));
        w.Do("call QuestManager QuestManager AdvanceQuest 0 10 true");
        Assert.True(QuestManager.qm.IsComplete(0));
        Assert.False(World.Find<QuestMenu>("Build a ship Menu").gameObject.activeSelf);
        // A completed quest ignores further advances.
        w.Do("call QuestManager QuestManager UncompleteStage 0 10", "call QuestManager QuestManager AdvanceQuest 0 0 true");
        Assert.False(QuestManager.qm.allQuests[0].stageComplete[1]);
        // Quest 1's last stage, reached in the sandbox, hides quest 1's own menu.
        w.Do("load sandbox", "frames 1");
        Assert.True(QuestManager.qm.IsComplete(1));
        Assert.False(World.Find<QuestMenu>("Fly Menu").gameObject.activeSelf);
    }

    [Fact]
    public void OtherScenesHideTheQuestsAndASecondManagerGoes()
    {
        World w = new World("hangar");
        QuestManager first = QuestManager.qm;
        // Quest 1 is made active before leaving, yet the tools scene shows no quest menu; back in
        // the hangar the same manager remains and no duplicate survives.
        w.Do("call QuestManager QuestManager SetActiveQuest 1", "load tools");
        Assert.All(first.allQuests, q => Assert.False(q.questMenu.gameObject.activeSelf));
        w.Do("load hangar");
        Assert.Same(first, QuestManager.qm);
        Assert.Single(Host.LiveObjects(), g => g.GetComponent<QuestManager>() != null);
    }
}
