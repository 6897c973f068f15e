/*
 * Toggles a container between closed and open sprites on each Interact, reshaping its polygon
 * collider to the current sprite's physics shape so clicks match the drawn outline. An optional
 * hidden item is hidden in Awake, shown and parented to the container on opening, and hidden again
 * on closing until DetachHiddenItem releases it.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(PolygonCollider2D))]
public class SearchableContainer : MonoBehaviour
{
    [SerializeField] private Sprite openSprite;
    [SerializeField] private Sprite closedSprite;
    [SerializeField] private GameObject hiddenItem;

    private bool isOpen;
    private SpriteRenderer sr;
    private PolygonCollider2D polygonCollider;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        polygonCollider = GetComponent<PolygonCollider2D>();
        // The collider starts from the sprite already shown in the scene, not from closedSprite.
        UpdateColliderToSprite(sr.sprite);

        if (hiddenItem != null)
            hiddenItem.SetActive(false);
    }

    public void Interact()
    {
        if (isOpen)
        {
            isOpen = false;
            Close();
        }
        else
        {
            isOpen = true;
            Open();
        }
    }

    private void Open()
    {
        sr.sprite = openSprite;
        UpdateColliderToSprite(openSprite);

        if (hiddenItem != null)
        {
            hiddenItem.SetActive(true);
            // Parenting makes the item move with the container while it sits inside.
            hiddenItem.transform.SetParent(transform);
        }
    }

    public void DetachHiddenItem(GameObject item)
    {
        if (hiddenItem != item)
        {
            return;
        }

        // Passing true keeps the item's world position, and clearing the reference stops Close
        // from hiding it afterwards.
        hiddenItem.transform.SetParent(null, true);
        hiddenItem = null;
    }

    private void Close()
    {
        sr.sprite = closedSprite;
        UpdateColliderToSprite(closedSprite);

        if (hiddenItem != null)
            hiddenItem.SetActive(false);
    }

    private void UpdateColliderToSprite(Sprite sprite)
    {
        int tempPathCount = sprite.GetPhysicsShapeCount();

        // Setting pathCount first drops stale paths when the new sprite has fewer shapes than the
        // old one.
        polygonCollider.pathCount = tempPathCount;

        List<Vector2> tempPath = new List<Vector2>();

        for (int i = 0; i < tempPathCount; i++)
        {
            tempPath.Clear();
            sprite.GetPhysicsShape(i, tempPath);
            polygonCollider.SetPath(i, tempPath);
        }
    }
}
