/*
 * Moves a pooled object toward a target Transform with growing speed. On arrival it adds its
 * carried value to a receiver component on the target, creating that component if the target lacks
 * one, and then hands itself back to the ObjectPooler under its collection tag.
 */
using UnityEngine;
using Unity.VisualScripting;

public class CollectionSphere : MonoBehaviour
{
    public Transform target; // The target object (sphere)

    public float maxSpeed = 5.0f; // Maximum speed

    public float acceleration = 1.0f; // Rate of change of speed

    public Vector3 startVelocity = Vector3.zero;

    public Vector3 velocity;

    void Start()
    {
    }
    void OnEnable()
    {
        velocity = startVelocity;
        if(reciever != null)
        {
            reciever = null;
        }
        // The receiver is looked up again on every enable, so a pooled sphere reused with a
        // different target reports to that target's receiver.
        if(target != null)
        {
            
            target.TryGetComponent(out reciever);
            if(reciever == null)
            {
                reciever = target.AddComponent<CollectionSphereReciever>();
            }
        }
    }
    void Update()
    {
        velocity = velocity + acceleration * Time.deltaTime * (target.position - transform.position).normalized;
        if(velocity.magnitude > maxSpeed)
        {
            velocity = velocity.normalized * maxSpeed;
        }
        // Velocity is re-aimed straight at the target each frame and keeps only its magnitude. For
        // example, starting from zero with acceleration 1, the speed reaches the cap of 5 after
        // about 5 seconds.
        velocity = (target.position - transform.position).normalized * velocity.magnitude;
        transform.position = transform.position + velocity * Time.deltaTime;
        if ((target.position - transform.position).magnitude < activateiondistance)
        {
            TransmitValue();
        }
    }

    public float activateiondistance = 1;

    public float carryValue;

    public CollectionSphereReciever reciever;
    public string collectionTag;

    public void TransmitValue()
    {
        reciever.AddValue(carryValue);
        ObjectPooler.Instance.ReturnToPool(collectionTag, gameObject);
    }
}
