/*
 * Lets the player drag a counter-measure item and drop it onto a door or a hazard. BeginDrag frees
 * the item from a container and records the grab offset, and DragTo eases the item toward the
 * pointer each frame. EndDrag looks for a door or hazard under the item that accepts it and
 * destroys the item on the first success.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CounterItem : MonoBehaviour
{
    [Header("Match Settings")]
    [Tooltip("Unique ID matching the hazard's required counter-measure (e.g. 'OutletPlug')")]
    public string counterItemId = "";

    [Header("Drag Settings")]
    [SerializeField]
    private bool playerDraggable = true;
    [SerializeField]
    private float snapSpeed = 25f;
    public bool IsPlayerDraggable => playerDraggable;

    private bool isDragging = false;
    private Vector3 offset;
    private Collider2D col;

    private void Awake()
    {
        col = GetComponent<Collider2D>();
    }

    public void BeginDrag(Vector3 pointerWorldPosition)
    {
        if (!playerDraggable) return;
        SearchableContainer container = GetComponentInParent<SearchableContainer>();
        container?.DetachHiddenItem(gameObject);
        isDragging = true;
        // Keeping the offset means the item stays where it was grabbed instead of jumping its
        // centre to the pointer.
        offset = transform.position - pointerWorldPosition;
    }

    public void DragTo(Vector3 pointerWorldPosition)
    {
        if (!isDragging) return;
        Vector3 target = pointerWorldPosition + offset;
        target.z = transform.position.z;
        // The Lerp factor is snapSpeed times frame time: 25 at 60 fps covers about 40% of the gap
        // each frame, and frames longer than 0.04 s clamp it to 1, which snaps the item.
        transform.position = Vector3.Lerp(transform.position, target, snapSpeed * Time.deltaTime);
    }

    public void EndDrag()
    {
        isDragging = false;

        // Only colliders under the item's centre point count. For each collider a door is tried
        // before a hazard, and the parent lookups let child colliders stand for their owner.
        Collider2D[] overlaps = Physics2D.OverlapPointAll(transform.position);
        for (int i = 0; i < overlaps.Length; i++)
        {
            var collider = overlaps[i];
            if (collider == col) continue; // Skip our own collider

            // Check doors
            InteractableDoor door = collider.GetComponentInParent<InteractableDoor>();
            if (door != null && door.TryLockWith(this))
            {
                Destroy(gameObject); // Item has locked the door and is consumed.
                return;
            }

            // Check electrical outlets / hazards
            NeutralizableHazard hazard = collider.GetComponentInParent<NeutralizableHazard>();
            if (hazard != null && hazard.TryNeutralizeWith(this))
            {
                Destroy(gameObject); // Item has updated hazard state and is consumed.
                return;
            }
        }

        // Nothing found, leave in place
        return;
    }
}
