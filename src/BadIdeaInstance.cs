/*
 * Binds a BadIdea asset to the scene nodes Arthur must visit for it, with one node or one group of
 * alternative nodes per step. GetNodeForStep resolves which node to walk to for a step index, and
 * IsViable tells whether every step still has a usable node. ArthurAI relies on both when choosing
 * and following an idea.
 */
using UnityEngine;

/// <summary>
/// Optional alternative interaction spots for a hazard step. Arthur can choose any currently
/// available node in the group, while the original single-node hazards keep working unchanged.
/// </summary>
[System.Serializable]
public class StepNodeOptions
{
    public InteractableStepNode[] nodes;

    /// <summary>
    /// True as soon as one non-null node in the group is available.
    /// </summary>
    public bool HasAvailableNode
    {
        get
        {
            if (nodes == null) return false;

            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i] != null && nodes[i].isAvailable)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public InteractableStepNode GetClosestAvailableNode(Vector3 fromPosition)
    {
        if (nodes == null) return null;

        InteractableStepNode closestNode = null;
        // Distances are compared squared, which keeps the same ordering. On a tie the earlier node
        // wins, and null is returned when no node is available.
        float closestDistance = float.PositiveInfinity;

        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i] == null || !nodes[i].isAvailable) continue;

            float distance = (nodes[i].TargetPosition - fromPosition).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestNode = nodes[i];
            }
        }

        return closestNode;
    }
}

public class BadIdeaInstance : MonoBehaviour
{
    public BadIdea data;

    // The objects Arthur must visit in order (e.g. 0: Toaster, 1: Knife, 2: Wall Socket)
    [Tooltip("The objects Arthur must visit in order (e.g. 0: Toaster, 1: Knife, 2: Wall Socket)")]
    public InteractableStepNode[] stepNodes;
    [Tooltip("Optional alternatives for each step. When populated, the matching stepNodes entry is ignored.")]
    public StepNodeOptions[] alternativeStepNodes;

    /// <summary>
    /// Example: 2 stepNodes and 3 alternative groups give 3 steps; a step past the end of one array
    /// is resolved through the other.
    /// </summary>
    public int StepCount => Mathf.Max(stepNodes != null ? stepNodes.Length : 0, alternativeStepNodes != null ? alternativeStepNodes.Length : 0);

    public InteractableStepNode GetNodeForStep(int stepIndex, Vector3 fromPosition)
    {
        if (alternativeStepNodes != null && stepIndex < alternativeStepNodes.Length)
        {
            StepNodeOptions options = alternativeStepNodes[stepIndex];
            // A non-empty alternative group takes over the step entirely: if none of its nodes is
            // available the result is null, and the stepNodes entry is not consulted.
            if (options != null && options.nodes != null && options.nodes.Length > 0)
            {
                return options.GetClosestAvailableNode(fromPosition);
            }
        }

        // A missing or empty group falls back to the single node, or to null past the end of
        // stepNodes.
        if (stepNodes == null || stepIndex >= stepNodes.Length)
        {
            return null;
        }

        return stepNodes[stepIndex];
    }

    public bool IsViable()
    {
        for (int stepIndex = 0; stepIndex < StepCount; stepIndex++)
        {
            // Each step needs a usable node: any available node in a non-empty group, or else an
            // available, non-null single node.
            if (alternativeStepNodes != null && stepIndex < alternativeStepNodes.Length)
            {
                StepNodeOptions options = alternativeStepNodes[stepIndex];
                if (options != null && options.nodes != null && options.nodes.Length > 0)
                {
                    if (options.HasAvailableNode) continue;
                    return false;
                }
            }

            if (stepNodes == null || stepIndex >= stepNodes.Length || stepNodes[stepIndex] == null || !stepNodes[stepIndex].isAvailable)
            {
                return false;
            }
        }

        // An instance with no steps at all is never viable.
        return StepCount > 0;
    }
}
