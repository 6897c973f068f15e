/*
 * Holds a node's interaction points, events and availability, and moves the node in two ways: the
 * player drags it with the pointer, or Arthur carries it through PickUp and Drop. A drag is the
 * sequence BeginPlayerDrag, DragToPointer, EndPlayerDrag, and releasing it over a CounterItem
 * neutralizes the node. Neutralize acts at most once because it clears isAvailable, which also
 * stops any further dragging.
 */
using UnityEngine;
using UnityEngine.Events;

public class InteractableStepNode : MonoBehaviour
{
    [SerializeField]
    private Transform playerInteractionPoint;
    [SerializeField]
    private Transform objectInteractionPoint;
    [SerializeField]
    private bool playerDraggable;
    [SerializeField]
    private float dragSpeed = 25f;

    public bool isAvailable = true; // Can the Arthur interact with this node? 
    public UnityEvent onInteracted; // This can be used for implementing effects after interactions
    public UnityEvent onNeutralized;

    private Collider2D col2d;
    private Rigidbody2D rb2d;
    private SpriteRenderer spriteRenderer;
    private NeutralizableHazard neutralizableHazard;
    private bool isPlayerDragging;
    private bool wasPickedUpByArthur;
    private Vector3 dragOffset;

    public Vector3 TargetPosition => playerInteractionPoint != null ? playerInteractionPoint.position : transform.position;
    public Vector3 ObjectTargetPosition => objectInteractionPoint != null ? objectInteractionPoint.position : transform.position;
    /// <summary>
    /// Once Arthur picks the node up it stays undraggable, since nothing here clears
    /// wasPickedUpByArthur, not even Drop.
    /// </summary>
    public bool IsPlayerDraggable => playerDraggable && isAvailable && !wasPickedUpByArthur;

    private void Awake()
    {
        col2d = GetComponent<Collider2D>();
        rb2d = GetComponent<Rigidbody2D>();
        neutralizableHazard = GetComponent<NeutralizableHazard>();
        // The renderer comes from the NeutralizableHazard, so without that component Neutralize
        // swaps no sprite.
        spriteRenderer = neutralizableHazard != null ? neutralizableHazard.Renderer : null;
    }

    public void Neutralize()
    {
        if (!isAvailable)
        {
            return;
        }

        isAvailable = false;

        // A node without a NeutralizableHazard has no neutralized sprite.
        Sprite neutralizedSprite = neutralizableHazard != null ? neutralizableHazard.NeutralizedSprite : null;
        if (neutralizedSprite != null && spriteRenderer != null)
        {
            spriteRenderer.sprite = neutralizedSprite;
        }

        onNeutralized?.Invoke();
    }

    public void TriggerStep()
    {
        onInteracted?.Invoke();
    }

    public void BeginPlayerDrag(Vector3 pointerWorldPosition)
    {
        if (!IsPlayerDraggable)
        {
            return;
        }

        isPlayerDragging = true;
        // The offset keeps the node from jumping to center on the pointer; grabbing it 1 unit left
        // of center keeps it 1 unit right of the pointer.
        dragOffset = transform.position - pointerWorldPosition;

        if (rb2d != null)
        {
            // Simulation is off during the drag so physics does not fight the manual position
            // changes.
            rb2d.simulated = false;
        }
    }

    public void DragToPointer(Vector3 pointerWorldPosition)
    {
        if (!isPlayerDragging)
        {
            return;
        }

        Vector3 targetPosition = pointerWorldPosition + dragOffset;
        targetPosition.z = transform.position.z;
        // Each frame covers the fraction dragSpeed times deltaTime of the remaining gap: 25 times
        // 0.016 is 0.4 at 60 fps. Lerp clamps the fraction to 1, so at low frame rates the node
        // snaps straight to the target.
        transform.position = Vector3.Lerp(transform.position, targetPosition, dragSpeed * Time.deltaTime);
    }

    public void EndPlayerDrag()
    {
        isPlayerDragging = false;

        if (playerInteractionPoint != null)
        {
            // The player interaction point moves to the release spot, so TargetPosition follows
            // the dropped node.
            playerInteractionPoint.position = transform.position;
        }

        if (rb2d != null)
        {
            rb2d.simulated = true;
        }

        // The test uses the node's pivot point and skips the node's own collider, so only
        // something else underneath can trigger neutralizing.
        Collider2D[] overlaps = Physics2D.OverlapPointAll(transform.position);
        foreach (var overlap in overlaps)
        {
            if (overlap == col2d)
            {
                continue;
            }

            CounterItem counterItem = overlap.GetComponentInParent<CounterItem>();
            if (counterItem != null)
            {
                Neutralize();
                break;
            }
        }
    }

    public void PickUp(Transform carrySocket)
    {
        wasPickedUpByArthur = true;

        if (col2d != null)
        {
            // With the collider off, the carried node is not found by pointer or overlap queries.
            col2d.enabled = false;
        }

        if (rb2d != null)
        {
            rb2d.simulated = false;
        }

        transform.SetParent(carrySocket);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public void Drop(Vector3 dropPosition, Vector3 playerPosition)
    {
        transform.SetParent(null);
        // Z is forced to 0 whatever depth dropPosition had.
        transform.position = new Vector3(dropPosition.x, dropPosition.y, 0f);
        transform.rotation = Quaternion.identity;

        if (playerInteractionPoint != null)
        {
            playerInteractionPoint.position = playerPosition;
        }

        if (col2d != null)
        {
            col2d.enabled = true;
        }

        if (rb2d != null)
        {
            rb2d.simulated = true;
        }
    }
}
