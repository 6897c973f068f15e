using UnityEngine;

/// <summary>
/// Defines the chain of steps Arthur must walk through to trigger a hazard.
/// </summary>
[CreateAssetMenu(fileName = "BadIdea", menuName = "Scriptable Objects/BadIdea")]
public class BadIdea : ScriptableObject
{
    [Header("Display")]
    public string ideaName;
    public Sprite[] ideaIcons; // Sprites
    [TextArea(2, 4)]
    public string causeOfDeathReport;

    public IdeaStep[] steps;
}

[System.Serializable]
public class IdeaStep
{
    public string stepName;
    public Sprite stepBubbleIcon;
    public bool isFinalFatalStep;

    [Header("Item Manipulation")]
    public StepActionType action;
    public float durationAtStep = 1f;
}

/// <summary>What Arthur does with an item at a step; None does nothing extra.</summary>
public enum StepActionType
{
    None,
    PickUp,
    DropHere
}
