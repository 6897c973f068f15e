/*
 * Runs a door that swings its visual by a fixed angle, opens itself after a delay when Arthur
 * walks into it, and can be locked with a matching counter item. Locking closes the door, swaps
 * its sprite and rebuilds the NavMesh surface. When Arthur touches a locked door, the step nodes
 * listed as behind it are neutralized, once. OpenForArthur pauses Arthur through PauseForDoor for
 * the same delay the door waits before opening.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;

/// <summary>
/// The Rigidbody2D is required so trigger contacts are reported for this door's collider.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class InteractableDoor : MonoBehaviour
{
    [Header("Door State")]
    [SerializeField]
    private bool isLocked;
    [SerializeField]
    private bool startsOpen;
    [SerializeField]
    private Sprite doorLocked;
    [SerializeField]
    private float openAngle = 90f;
    [SerializeField]
    private float openDelay = 1f;
    [SerializeField]
    private string lockItemId = "DoorLock";

    [Header("Door Setup")]
    [SerializeField]
    private Transform visualTransform;

    [SerializeField]
    private List<InteractableStepNode> nodesBehindDoor = new List<InteractableStepNode>();

    [SerializeField]
    private NavMeshSurface navMeshSurface;

    public bool IsLocked => isLocked;

    private Quaternion closedRotation, openRotation;
    private bool isOpen;
    private bool isOpeningForArthur;
    private bool nodesMarkedUnavailable;
    private SpriteRenderer doorRenderer;

    private void Awake()
    {
        if (visualTransform == null) visualTransform = transform;
        doorRenderer = visualTransform.GetComponent<SpriteRenderer>();

        // A door that starts the level locked shows the locked sprite right away.
        if (isLocked && doorRenderer != null && doorLocked != null)
        {
            doorRenderer.sprite = doorLocked;
        }

        // The rotation set in the inspector counts as closed; open is that rotation turned
        // openAngle degrees about z, so 90 swings the door a quarter turn.
        closedRotation = visualTransform.localRotation;
        openRotation = closedRotation * Quaternion.Euler(0, 0, openAngle);
        isOpen = startsOpen;
        visualTransform.localRotation = isOpen ? openRotation : closedRotation;
    }

    /// <summary>Toggles the door between open and closed unless it is locked.</summary>
    public void Interact()
    {
        if (isLocked) return;
        SetOpen(!isOpen);
    }

    public void SetLocked(bool locked)
    {
        // Unlocking only clears the flag; the sprite and rotation are left as they are.
        isLocked = locked;
        if (isLocked)
        {
            // Swap to the locked sprite, close the door and rebake navigation.
            if (doorRenderer != null && doorLocked != null)
            {
                doorRenderer.sprite = doorLocked;
            }

            SetOpen(false);
            // The rebuild runs after the door has closed, so the bake is taken with the door in
            // its closed pose.
            navMeshSurface?.BuildNavMesh();
        }
    }

    public bool TryLockWith(CounterItem item)
    {
        // Only an unlocked door accepts an item, and only an item whose id equals lockItemId
        // exactly.
        if (isLocked || item == null || item.counterItemId != lockItemId) return false;
        SetLocked(true);
        return true;
    }

    private void SetOpen(bool open)
    {
        isOpen = open;
        visualTransform.localRotation = isOpen ? openRotation : closedRotation;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        // The parent lookup lets any child collider of Arthur count.
        ArthurAI arthur = other.GetComponentInParent<ArthurAI>();
        if (arthur == null) return;

        if (isLocked)
        {
            MarkNodesUnavailable();
            return;
        }

        if (isOpen) return;

        // Arthur bumped into the closed door: open it after a short pause.
        if (!isOpeningForArthur)
        {
            // isOpeningForArthur stops repeated contacts during the delay from starting more
            // coroutines.
            StartCoroutine(OpenForArthur(arthur));
        }
    }

    private IEnumerator OpenForArthur(ArthurAI arthur)
    {
        isOpeningForArthur = true;
        arthur.PauseForDoor(openDelay);
        yield return new WaitForSeconds(openDelay);

        // Lock state can change while the door is animating.
        if (!isLocked)
        {
            SetOpen(true);
        }

        isOpeningForArthur = false;
    }

    private void MarkNodesUnavailable()
    {
        // The flag makes this run once per door however often Arthur touches it; null entries in
        // the list are skipped.
        if (nodesMarkedUnavailable) return;
        nodesMarkedUnavailable = true;

        for (int i = 0; i < nodesBehindDoor.Count; i++)
        {
            nodesBehindDoor[i]?.Neutralize();
        }
    }
}
