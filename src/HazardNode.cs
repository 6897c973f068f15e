/*
 * Marks a hazard spot in the scene with an interaction point and events, and keeps itself listed
 * in HazardRegistry while enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class HazardNode : MonoBehaviour
{
    [SerializeField]
    private BadIdea data;
    [SerializeField]
    private Transform interactionPoint; // Usually located slightly in front of the object

    public UnityEvent onInteracted;
    public UnityEvent onNeutralized;

    // Read-only access
    public BadIdea Data => data;
    public Vector3 TargetPosition => interactionPoint != null ? interactionPoint.position : transform.position;

    public bool isAvailable = true;
    private void OnEnable() => HazardRegistry.Register(this);
    private void OnDisable() => HazardRegistry.Unregister(this);

    public void Neutralize()
    {
        // Neutralizing happens at most once: the event fires only on the change from available to
        // unavailable.
        if (!isAvailable) return;
        isAvailable = false;
        onNeutralized?.Invoke();
    }

    public void TriggerHazard()
    {
        // A neutralized hazard no longer raises its interaction event.
        if (!isAvailable) return;
        onInteracted?.Invoke();
    }
}
