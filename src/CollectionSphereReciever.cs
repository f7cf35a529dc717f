/*
 * Accumulates values delivered by collection spheres until a reader takes them and calls
 * ResetValue, playing an optional feedback on each delivery.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

public class CollectionSphereReciever : MonoBehaviour
{
    public MMF_Player ReachedTargetFeedback = null;
    public float holdingValue = 0;
    public void AddValue(float Value)
    {
        ReachedTargetFeedback?.PlayFeedbacks();
        holdingValue += Value;
    }
    public void ResetValue()
    {
        holdingValue = 0;
    }
}
