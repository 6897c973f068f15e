/*
 * Keeps a static list of enabled HazardNode objects, which they add and remove themselves from in
 * OnEnable and OnDisable, and finds the nearest one still available.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HazardRegistry
{
    public static readonly List<HazardNode> ActiveHazards = new List<HazardNode>();

    public static void Register(HazardNode node)
    {
        // The Contains check stops a node that is enabled twice from being listed twice.
        if (!ActiveHazards.Contains(node)) ActiveHazards.Add(node);
    }

    public static void Unregister(HazardNode node)
    {
        ActiveHazards.Remove(node);
    }

    public static HazardNode GetNearestAvailableHazard(Vector3 fromPosition)
    {
        HazardNode closestHazard = null;
        float closestDist = float.MaxValue;

        for (int i = 0; i < ActiveHazards.Count; i++)
        {
            var hazard = ActiveHazards[i];
            if (!hazard.isAvailable) continue;

            // Squared distance is enough for comparing; null is returned when no listed hazard is
            // available.
            float dist = Vector3.SqrMagnitude(fromPosition - hazard.TargetPosition);
            if (dist < closestDist)
            {
                closestDist = dist;
                closestHazard = hazard;
            }
        }
        return closestHazard;
    }
}
