/*
 * Drives Arthur, a NavMesh agent moving on a 2D plane, through one hazard chain at a time. Awake
 * collects every BadIdeaInstance in the scene once. LockOntoNewIdea then picks a random viable
 * idea, and Update walks the agent to each step node in turn, starting the ExecuteCurrentStep
 * coroutine on arrival. While that coroutine runs, the isExecutingStep flag makes Update return
 * early, so the two never drive the agent at the same time. An idea that stops being viable is
 * abandoned through InterruptIdea, which drops any carried item and picks again. With no viable
 * idea left the win screen is shown, and finishing a chain shows the game-over screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI; // Required for NavMesh agent logic

[RequireComponent(typeof(NavMeshAgent))]
public class ArthurAI : MonoBehaviour
{
    /// <summary>
    /// Holds the first ArthurAI to wake; a later one destroys its own GameObject in Awake.
    /// </summary>
    public static ArthurAI Instance { get; private set; }

    [Header("Navigation")]
    [SerializeField]
    private NavMeshAgent agent;
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    [SerializeField]
    private float reachThreshold = 0.4f;
    /// <summary>
    /// Filled only in Awake, so ideas created later are never chosen.
    /// </summary>
    private List<BadIdeaInstance> allIdeasInScene = new List<BadIdeaInstance>();

    private BadIdeaInstance currentIdea;
    /// <summary>
    /// Indexes both the idea's step data and its node lists; reset to 0 whenever a new idea is
    /// chosen.
    /// </summary>
    private int currentStepIndex = 0;
    private InteractableStepNode currentStepNode;
    /// <summary>
    /// True from the first frame of a step until the step finishes; it blocks Update's arrival
    /// check and door pauses.
    /// </summary>
    private bool isExecutingStep = false;
    private Coroutine doorPauseRoutine;

    [Header("Hands / Carrying")]
    [SerializeField]
    private Transform carrySocket; // Usually placed slightly in front of / below Arthur
    /// <summary>
    /// Node carried since a PickUp step; cleared when it is dropped at a DropHere step or on
    /// interruption.
    /// </summary>
    private InteractableStepNode currentlyHeldItem;
    [Header("Rotation Settings")]
    private float rotationSpeed = 720f;
    private float angleOffset = -90f;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        if (agent == null)
        {
            agent = GetComponent<NavMeshAgent>();
        }
        // On a 2D plane the agent must neither rotate the transform nor tilt it to its XZ up-axis;
        // facing is handled by rotating the sprite instead.
        agent.updateRotation = false;
        agent.updateUpAxis = false; // Crucial for 2D top-down or iso-2D setups

        allIdeasInScene.AddRange(FindObjectsByType<BadIdeaInstance>(FindObjectsSortMode.None));
    }

    void Start()
    {

        LockOntoNewIdea();
    }

    void Update()
    {
        // Nothing to do when there is no idea (level cleared) or while a step coroutine owns the
        // agent.
        if (currentIdea == null || isExecutingStep) return;

        // Checked every frame, so a node made unavailable elsewhere makes Arthur give up the whole
        // chain at once.
        if (!currentIdea.IsViable())
        {
            InterruptIdea();
            return;
        }

        // Continuous fluid rotation (always facing forward direction vector)
        RotateTowardsMovement();

        // Check if Arthur has arrived at the current target node
        if (currentStepNode == null || !currentStepNode.isAvailable)
        {
            // When the node is missing or no longer available, the step is looked up again; for
            // steps with alternative nodes this re-targets the closest one still available.
            SetDestinationToCurrentStep(true);
            return;
        }

        // remainingDistance is not meaningful while a path is still being computed, so arrival is
        // only judged after pathPending clears.
        if (!agent.pathPending)
        {
            if (agent.remainingDistance <= reachThreshold)
            {
                // The coroutine sets isExecutingStep before its first yield, so the next Update
                // already returns early and the step is not started twice.
                StartCoroutine(ExecuteCurrentStep(currentStepNode));
            }
        }
    }

    /// <summary>Stops everything, drops any carried item in place, and picks a new idea.</summary>
    private void InterruptIdea()
    {
        // Stopping every coroutine first ends a running step and any door pause before state is
        // reset; when this is called from inside ExecuteCurrentStep, that coroutine then yields
        // break itself.
        StopAllCoroutines();
        if (agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            agent.ResetPath();
        }
        // The carried item is released where Arthur stands instead of staying with him.
        DropHeldItem();
        isExecutingStep = false;
        LockOntoNewIdea();
    }

    /// <summary>Drops whatever is in hand without triggering a step — used when patching the idea.</summary>
    public void DropHeldItem()
    {
        if (currentlyHeldItem == null) return;
        // Both positions passed are Arthur's own, so the item lands at his feet.
        currentlyHeldItem.Drop(transform.position, transform.position);
        currentlyHeldItem = null;
    }

    /// <summary>Briefly stops movement so a closing door can pause Arthur. Cancels if the idea changes mid-pause.</summary>
    public void PauseForDoor(float duration)
    {
        // A door cannot interrupt a step in progress.
        if (isExecutingStep) return;
        // A new pause replaces an old one, so the wait restarts from the new duration.
        if (doorPauseRoutine != null)
        {
            StopCoroutine(doorPauseRoutine);
        }
        doorPauseRoutine = StartCoroutine(PauseForDoorRoutine(duration));
    }

    private IEnumerator PauseForDoorRoutine(float duration)
    {
        agent.isStopped = true;
        yield return new WaitForSeconds(duration);
        // Movement resumes only if, after the wait, there is still an idea, no step has taken over
        // the agent and the agent can still be driven.
        if (currentIdea != null && !isExecutingStep && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            agent.isStopped = false;
        }
        doorPauseRoutine = null;
    }

    public void LockOntoNewIdea()
    {
        currentIdea = null;
        currentStepIndex = 0;

        List<BadIdeaInstance> viableIdeas = new List<BadIdeaInstance>();
        // Viability is checked again for every idea each time, since nodes can be neutralized
        // between choices.
        for (int i = 0; i < allIdeasInScene.Count; i++)
        {
            BadIdeaInstance idea = allIdeasInScene[i];
            if (idea.IsViable())
            {
                viableIdeas.Add(idea);
            }
        }

        if (viableIdeas.Count > 0)
        {
            // Random.Range with ints excludes the upper bound: with 3 viable ideas it returns 0, 1
            // or 2.
            currentIdea = viableIdeas[Random.Range(0, viableIdeas.Count)];
        }

        // No viable idea means the level is won; the path is cleared so Arthur stops where he is.
        if (currentIdea == null)
        {
            if (agent.isActiveAndEnabled && agent.isOnNavMesh)
            {
                agent.ResetPath();
            }
            Debug.Log("Level Clear! No bad ideas left.");
            PauseMenu.Instance?.ShowWinScreen();
            return;
        }

        // The idea bubble is only shown when the asset has at least one icon.
        if (currentIdea.data != null && currentIdea.data.ideaIcons != null && currentIdea.data.ideaIcons.Length > 0)
        {
            IdeaManager.Instance?.SetIdeaBubble(currentIdea.data.ideaIcons);
        }
        // Passing false skips the step bubble for the first step, which would otherwise overwrite
        // the idea bubble just shown.
        SetDestinationToCurrentStep(false);
    }

    private void SetDestinationToCurrentStep(bool updateVisuals = true)
    {
        // Passing Arthur's position lets a step with alternatives pick the nearest available node.
        // A null result leaves currentStepNode null, which Update retries every frame.
        currentStepNode = currentIdea.GetNodeForStep(currentStepIndex, transform.position);
        if (currentStepNode == null)
        {
            return;
        }

        Vector3 targetLocation = currentStepNode.TargetPosition;
        // Flattening z keeps the destination on the plane the agent moves in.
        targetLocation.z = 0;

        // Clears any stop left by a step or a door pause.
        agent.isStopped = false;
        agent.SetDestination(targetLocation);

        if (updateVisuals)
        {
            UpdateVisualsForCurrentStep();
        }
    }

    private void UpdateVisualsForCurrentStep()
    {
        // The asset's steps array is read with the same index as the instance's node lists, so the
        // two must line up step for step.
        IdeaStep stepData = currentIdea.data.steps[currentStepIndex];
        if (stepData.stepBubbleIcon != null)
        {
            IdeaManager.Instance.SetStepBubble(stepData.stepBubbleIcon);
        }
    }

    private IEnumerator ExecuteCurrentStep(InteractableStepNode node)
    {
        isExecutingStep = true;
        // The flag and the stop are both set before the first yield, in the same frame that Update
        // started the coroutine.
        agent.isStopped = true;

        // 1. Spend the step's duration at the node, facing it
        IdeaStep stepData = currentIdea.data.steps[currentStepIndex];
        // Example: durationAtStep 1 at 60 fps waits about 60 frames; zero or a negative value
        // skips the wait and acts in the same frame.
        float timer = stepData.durationAtStep;
        while (timer > 0f)
        {
            // Viability is checked on each frame of the wait, because Update does no checking
            // while a step runs.
            if (!currentIdea.IsViable())
            {
                InterruptIdea();
                yield break;
            }

            RotateTowards(node.transform.position);
            timer -= Time.deltaTime;
            yield return null;
        }

        // PickUp makes the node itself the carried item and hands it carrySocket, or Arthur's own
        // transform when no socket is set.
        if (stepData.action == StepActionType.PickUp)
        {
            // Latch onto the object host
            currentlyHeldItem = node;
            currentlyHeldItem.PickUp(carrySocket != null ? carrySocket : transform);
        }
        else if (stepData.action == StepActionType.DropHere && currentlyHeldItem != null)
        {
            // Execute item drop at destination (like putting lead on a metal plate or balloon on a pin)
            currentlyHeldItem.Drop(node.ObjectTargetPosition, transform.position);
            // DropHere does nothing extra when the hand is empty; otherwise the item is placed at
            // the node's object position and the hand is cleared.
            currentlyHeldItem = null;
        }

        // 2. Trigger status-specific transitions
        node.TriggerStep();

        // 3. Determine if the idea chain is completed
        if (stepData.isFinalFatalStep || (currentStepIndex >= currentIdea.StepCount - 1))
        {
            // The chain ends at a step flagged fatal or at the last index: with StepCount 3,
            // finishing index 2 ends the game. isExecutingStep stays true, so Update keeps
            // returning early and Arthur stays stopped.
            Debug.Log("GAME OVER: " + currentIdea.data.causeOfDeathReport);
            PauseMenu.Instance?.ShowGameOverScreen(currentIdea.data);
            yield break;
        }

        // Otherwise advance, hand control back to Update and head for the next node with its step
        // bubble.
        currentStepIndex++;
        isExecutingStep = false;
        SetDestinationToCurrentStep(true);
    }

    private void RotateTowardsMovement()
    {
        // Below a squared speed of 0.05 (about 0.22 units per second) the heading is left
        // unchanged, so a nearly stopped agent keeps its last facing.
        if (agent.velocity.sqrMagnitude > 0.05f)
        {
            // Example: moving straight up gives an atan2 of 90 degrees, and the -90 offset brings
            // it to 0, so art drawn facing up stays unrotated.
            float targetAngle = (Mathf.Atan2(agent.velocity.y, agent.velocity.x) * Mathf.Rad2Deg) + angleOffset;
            Quaternion targetRotation = Quaternion.Euler(0, 0, targetAngle);
            // At 720 degrees per second the sprite turns at most 12 degrees per frame at 60 fps.
            spriteRenderer.transform.rotation = Quaternion.RotateTowards(
                spriteRenderer.transform.rotation,
                targetRotation,
                rotationSpeed * Time.deltaTime
            );
        }
    }

    private void RotateTowards(Vector3 targetWorldPosition)
    {
        // The conversion to Vector2 drops z, so only the planar direction counts; within about
        // 0.03 units of the target the facing is left unchanged.
        Vector2 lookDir = targetWorldPosition - transform.position;
        if (lookDir.sqrMagnitude > 0.001f)
        {
            float targetAngle = (Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg) + angleOffset;
            Quaternion targetRotation = Quaternion.Euler(0, 0, targetAngle);
            spriteRenderer.transform.rotation = Quaternion.RotateTowards(
                spriteRenderer.transform.rotation,
                targetRotation,
                rotationSpeed * Time.deltaTime
            );
        }
    }
}
