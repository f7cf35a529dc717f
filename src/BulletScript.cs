/*
 * Runs a pooled projectile: it goes back to the "bullet" pool when nearly stopped or over 1000
 * units from the origin, destroys spheres it hits, and spends one bounce per collision.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class BulletScript : MonoBehaviour
{
    private Rigidbody body;
    public int bounces = 0;
    public MMF_Player bounceFeedback;
    public MMF_Player hitFeedback;

    private void Start()
    {
        body = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (body.velocity.magnitude < 0.01f || transform.position.magnitude > 1000)
        {
            ObjectPooler.Instance.ReturnToPool("bullet", gameObject);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.TryGetComponent(out SphereScript SS))
        {
            hitFeedback?.PlayFeedbacks();
            SS.DestroySphere();
        }
        bounces--;
        // With bounces at 0, the first collision drops it to -1 and pools the bullet, so the
        // bounce feedback is skipped.
        if(bounces < 0)
        {
            ObjectPooler.Instance.ReturnToPool("bullet", gameObject);
            return;
        }
        bounceFeedback?.PlayFeedbacks();
    }
}
