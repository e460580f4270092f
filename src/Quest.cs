/*
 * Serializable quest record whose stages array runs parallel to the completion flags and
 * descriptions.
 */
using UnityEngine;

[System.Serializable]
public class Quest
{
    public QuestMenu questMenu;
    public string questName;
    public int currentStage;
    public int[] stages;
    public bool[] stageComplete;
    public string[] stageDescription;
}
