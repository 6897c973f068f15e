/*
 * Links a hazard to the CounterItem id that disarms it. When an item's counterItemId equals
 * requiredCounterId, it neutralizes the sibling step node, shows the neutralized sprite and calls
 * DropHeldItem on ArthurAI.Instance. It returns false if the node is already unavailable or the id
 * differs.
 */
using UnityEngine;

[RequireComponent(typeof(InteractableStepNode))]
[RequireComponent(typeof(Collider2D))]
public class NeutralizableHazard : MonoBehaviour
{
    [SerializeField] private string requiredCounterId = "";
    [SerializeField] private Sprite neutralizedSprite;
    [SerializeField] private SpriteRenderer sr;

    private InteractableStepNode stepNode;

    public Sprite NeutralizedSprite => neutralizedSprite;
    public SpriteRenderer Renderer => sr;

    private void Awake()
    {
        stepNode = GetComponent<InteractableStepNode>();
    }

    public bool TryNeutralizeWith(CounterItem item)
    {
        if (!stepNode.isAvailable)
        {
            return false;
        }

        if (item.counterItemId == requiredCounterId)
        {
            // Neutralize clears isAvailable, so a later call returns false at the first check.
            stepNode.Neutralize();

            if (neutralizedSprite != null && sr != null)
            {
                sr.sprite = neutralizedSprite;
            }

            ArthurAI.Instance.DropHeldItem();
            Debug.Log($"<color=green>{name} permanently neutralized by {item.name}!</color>");
            return true;
        }

        return false;
    }
}
