/*
 * Reads pointer position and click input each frame, turns the pointer into a world point on a
 * fixed Z plane, and routes presses to the object under it. A press first tries to start dragging
 * a CounterItem, then an InteractableStepNode, then opens a SearchableContainer, then uses an
 * InteractableDoor. While a drag is active each frame moves the dragged object, and only a release
 * ends it, so no other press is handled in between. Hover changes drive the custom cursor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractionManager : MonoBehaviour
{
    [SerializeField]
    private InputActionReference positionAction;
    [SerializeField]
    private InputActionReference clickAction;
    [SerializeField]
    private float interactionPlaneZ;
    /// <summary>
    /// ~0 sets every bit, so by default all layers are tested.
    /// </summary>
    [SerializeField]
    private LayerMask interactionLayers = ~0;

    private Camera mainCamera;
    private Collider2D hoveredCollider;
    private CounterItem draggedItem;
    private InteractableStepNode draggedStepNode;

    private void Awake()
    {
        mainCamera = Camera.main;

        // When no references are assigned in the Inspector, actions are looked up by name in the
        // project-wide actions asset; InputSystem.actions can be null, hence the null-conditional.
        var positionFallback = InputSystem.actions?.FindAction("Player/MousePosition");
        var clickFallback = InputSystem.actions?.FindAction("Player/Attack");

        if (positionAction == null && positionFallback != null)
        {
            positionAction = InputActionReference.Create(positionFallback);
        }

        if (clickAction == null && clickFallback != null)
        {
            clickAction = InputActionReference.Create(clickFallback);
        }
    }

    /// <summary>
    /// OnEnable runs after Awake, so the fallback actions created there are enabled here as well.
    /// </summary>
    private void OnEnable()
    {
        positionAction?.action.Enable();
        clickAction?.action.Enable();
    }

    private void OnDisable()
    {
        positionAction?.action.Disable();
        clickAction?.action.Disable();
    }

    private void Update()
    {
        if (mainCamera == null || positionAction?.action == null || clickAction?.action == null)
            return;

        var pointerWorldPosition = GetPointerWorldPosition();
        // A single collider is taken here for hover, containers and doors, while the drag searches
        // below scan all overlapping colliders.
        var currentCollider = Physics2D.OverlapPoint(pointerWorldPosition, interactionLayers);
        UpdateHover(currentCollider);

        if (draggedItem != null)
        {
            draggedItem.DragTo(pointerWorldPosition);

            if (clickAction.action.WasReleasedThisFrame())
            {
                draggedItem.EndDrag();
                draggedItem = null;
            }

            // Returning here stops the same frame from starting a second interaction during a
            // drag.
            return;
        }

        if (draggedStepNode != null)
        {
            draggedStepNode.DragToPointer(pointerWorldPosition);

            if (clickAction.action.WasReleasedThisFrame())
            {
                draggedStepNode.EndPlayerDrag();
                draggedStepNode = null;
            }

            return;
        }

        if (!clickAction.action.WasPressedThisFrame())
            return;

        var draggableCounterItem = FindDraggableCounterItem(pointerWorldPosition);
        if (draggableCounterItem != null && draggableCounterItem.IsPlayerDraggable)
        {
            draggedItem = draggableCounterItem;
            draggedItem.BeginDrag(pointerWorldPosition);
            return;
        }

        var draggableStepNode = FindDraggableStepNode(pointerWorldPosition);
        if (draggableStepNode != null && draggableStepNode.IsPlayerDraggable)
        {
            draggedStepNode = draggableStepNode;
            draggedStepNode.BeginPlayerDrag(pointerWorldPosition);
            return;
        }

        var searchableContainer = currentCollider != null
            ? currentCollider.GetComponentInParent<SearchableContainer>()
            : null;

        if (searchableContainer != null)
        {
            searchableContainer.Interact();
            return;
        }

        var interactableDoor = currentCollider != null
            ? currentCollider.GetComponentInParent<InteractableDoor>()
            : null;
        
        if (interactableDoor == null)
            return;

        interactableDoor.Interact();
    }

    private CounterItem FindDraggableCounterItem(Vector3 pointerWorldPosition)
    {
        // Every overlapping collider is checked, so a draggable item beneath a non-draggable one
        // is still found; the first match in the returned order wins.
        var overlaps = Physics2D.OverlapPointAll(pointerWorldPosition, interactionLayers);
        foreach (var overlap in overlaps)
        {
            var counterItem = overlap.GetComponentInParent<CounterItem>();
            if (counterItem != null && counterItem.IsPlayerDraggable)
            {
                return counterItem;
            }
        }

        return null;
    }

    private InteractableStepNode FindDraggableStepNode(Vector3 pointerWorldPosition)
    {
        var overlaps = Physics2D.OverlapPointAll(pointerWorldPosition, interactionLayers);
        foreach (var overlap in overlaps)
        {
            var stepNode = overlap.GetComponentInParent<InteractableStepNode>();
            if (stepNode != null && stepNode.IsPlayerDraggable)
            {
                return stepNode;
            }
        }

        return null;
    }

    private Vector3 GetPointerWorldPosition()
    {
        Vector2 pointerScreenPosition = positionAction.action.ReadValue<Vector2>();
        // The depth is the distance from camera to plane: a camera at z = -10 and a plane at 0
        // give 10.
        var screenDepth = Mathf.Abs(interactionPlaneZ - mainCamera.transform.position.z);
        var screenPoint = new Vector3(pointerScreenPosition.x, pointerScreenPosition.y, screenDepth);
        var worldPosition = mainCamera.ScreenToWorldPoint(screenPoint);
        // Z is pinned to the plane value so overlap tests and drags all use that depth.
        worldPosition.z = interactionPlaneZ;
        return worldPosition;
    }

    private void UpdateHover(Collider2D currentCollider)
    {
        // The cursor is updated only when the collider under the pointer changes, not every frame.
        if (currentCollider == hoveredCollider)
            return;

        hoveredCollider = currentCollider;

        // Checks the same four kinds of target a press acts on, so the cursor signals something
        // the player can use.
        bool isInteractable = currentCollider != null &&
                              (currentCollider.GetComponentInParent<CounterItem>()?.IsPlayerDraggable == true ||
                               currentCollider.GetComponentInParent<InteractableStepNode>()?.IsPlayerDraggable == true ||
                               currentCollider.GetComponentInParent<SearchableContainer>() != null ||
                               currentCollider.GetComponentInParent<InteractableDoor>() != null);

        Cursor.Instance?.SetCursorActive(isInteractable);
    }
}
