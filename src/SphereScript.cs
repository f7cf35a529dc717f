/*
 * Drives one pooled sphere. It grows on each physics step until its scale volume passes
 * volumeMultiplierBeforeSplit times its starting volume, then splits into two copies at starting
 * size. When DestroySphere is called, it sends collection spheres toward receivers in
 * MyGameManager, and bomb types also explode. OnEnable resets the state of each spawn, because
 * instances are reused from ObjectPooler. Every change to the sphere count or reserved volume is
 * mirrored into SphereManager.Instance, so Duplicate and DestroySphere must keep that accounting
 * paired. Behaviour branches on substrings of type, which is also the pool key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;

public class SphereScript : MonoBehaviour
{
    public float growthrate;
    public float addTime;
    public float explodeSpeed = 20;
    public float bombRadius;
    public float explosionStrength;
    public float offsetClone = 1f;
    public float offsetForce = 100f;
    /// <summary>
    /// This string is both the ObjectPooler key and a set of flags tested with Contains, such as
    /// "Power", "Time", "Points", "Rare", "Bomb" and "Normal".
    /// </summary>
    public string type = "Normal";
    public int points = 100;
    /// <summary>
    /// Splitting compares the product of the scale components. A uniform scale must grow past twice
    /// its start on every axis, since 2×2×2 = 8, before a split is tried.
    /// </summary>
    public float volumeMultiplierBeforeSplit = 8.0f;
    float duplicationLastTryTime;
    public Vector3 initialScale = Vector3.one;
    private float initialScaleVolume = 1f;
    /// <summary>
    /// A failed split attempt waits this many seconds before the next try.
    /// </summary>
    float duplicationFailedRetryTime = 2;
    private bool sphereDestroyed = false;
    Rigidbody thisRB;

    /// <summary>
    /// This is the base score that SphereManager.SpawnSphere adds noise to when choosing which
    /// prefab to spawn.
    /// </summary>
    public float boltzmannProbability = 1.0f;

    [Space]
    public MMF_Player spawnFeedback;
    public MMF_Player duplicationFeedback;
    public MMF_Player destroyFeedback;
    public MMF_Player explodeFeedback;

    public GameObject carrySpherePrefab;

    void OnEnable()
    {
        spawnFeedback?.PlayFeedbacks();

        transform.localScale = initialScale;
        initialScaleVolume = initialScale.x * initialScale.y * initialScale.z;
        // Backdating the last try just past the retry window lets the first split check after
        // reuse pass at once.
        duplicationLastTryTime = Time.time - duplicationFailedRetryTime - 0.1f;

        thisRB = GetComponent<Rigidbody>();

        sphereDestroyed = false;

        // Every child transform snaps to the sphere's position on each reuse.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).position = transform.position;
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {
        // Speed is clamped to 1.5 times SphereManager.sphereSpeed, for example 15 when sphereSpeed
        // is 10.
        if (thisRB.velocity.magnitude > 1.5f * SphereManager.Instance.sphereSpeed)
        {
            thisRB.velocity = thisRB.velocity.normalized * 1.5f * SphereManager.Instance.sphereSpeed;
        }

        if (!sphereDestroyed)
        {
            // Once over the threshold the sphere stops growing and only tries to split, so it
            // stays at that size while the caps are full.
            if (transform.localScale.x * transform.localScale.y * transform.localScale.z > volumeMultiplierBeforeSplit * initialScaleVolume)
            {
                if (Time.time - duplicationLastTryTime > duplicationFailedRetryTime)
                {
                    Duplicate();
                }
            }
            else
            {
                // Types containing "Normal" use the normal growth boost, and all other types use
                // the rare one.
                float growthRateBoost = type.Contains("Normal") ? UpgradeManager.Instance.currentGrowthBoostNormal : UpgradeManager.Instance.currentGrowthBoostRare;
                // Growth is compounding: with growthrate 0.5, boost 1 and a 0.02 second step, the
                // scale grows by 1 percent per step.
                transform.localScale *= (growthrate * growthRateBoost * Time.fixedDeltaTime) + 1;
            }
        }
    }

    void Duplicate()
    {
        // The time is stamped before the cap check, so a refused split waits the full retry
        // window.
        duplicationLastTryTime = Time.time;

        if (SphereManager.Instance.numSpheres < SphereManager.Instance.maxNumSpheres &&
            SphereManager.Instance.totalSphereVolume < SphereManager.Instance.maxSphereVolume)
        {
            duplicationFeedback?.PlayFeedbacks();

            if (type.Contains("Power"))
            {
                SphereManager.Instance.PowerUpsSpawned++;
            }

            SphereManager.Instance.numSpheres++;
            // Only the clone's volume is reserved here, because this sphere's reservation already
            // covers its own MaxVolume.
            SphereManager.Instance.totalSphereVolume += MaxVolume();

            GameObject instance = ObjectPooler.Instance.SpawnFromPool(type, transform.position, transform.rotation);

            // The sphere moves by offsetClone along a random direction, scaled by that direction's
            // dot product with initialScale. The clone moves the opposite way by offsetClone
            // alone, so the two start apart.
            Vector3 rndvector = Random.onUnitSphere;
            float moveDirectionSize = Vector3.Dot(rndvector, initialScale);
            transform.position += offsetClone * rndvector * moveDirectionSize;
            instance.transform.position -= offsetClone * rndvector;

            // Both spheres go back to starting size, plus or minus 10 percent, so both grow again
            // toward the next split.
            instance.transform.localScale = initialScale * Random.Range(0.9f, 1.1f);
            transform.localScale = initialScale * Random.Range(0.9f, 1.1f);

            Rigidbody newRB = instance.GetComponent<Rigidbody>();

            // The clone inherits this sphere's velocity before opposite forces push the pair
            // apart.
            newRB.velocity = thisRB.velocity;

            thisRB.AddForce(offsetForce * rndvector);
            newRB.AddForce(-offsetForce * rndvector);
        }
    }

    public float MaxVolume()
    {
        // Here r is the mean scale component divided by 2, and the result is π r³ times the split
        // multiplier. For a unit initialScale this gives π × 0.125 × 8 ≈ 3.14.
        return Mathf.PI * Mathf.Pow((initialScale.x + initialScale.y + initialScale.z) / 6, 3) * volumeMultiplierBeforeSplit;
    }

    public float Volume()
    {
        // The same radius rule is applied to the current scale rather than the initial one.
        float r = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 6;

        return Mathf.PI * Mathf.Pow(r, 3);
    }

    public void DestroySphere()
    {
        // Inactive pooled objects are skipped, so a sphere already returned to the pool is not
        // counted down twice.
        if (isActiveAndEnabled)
        {
            if (!sphereDestroyed)
            {
                destroyFeedback?.PlayFeedbacks();

                SphereManager.Instance.numSpheres--;
                // This releases the volume that SpawnSphere or Duplicate reserved for this sphere.
                SphereManager.Instance.totalSphereVolume -= MaxVolume();

                // calculate a reward scalar
                float scalemultiplier = transform.localScale.magnitude / initialScale.magnitude * MyGameManager.Instance.timeDecay;

                if (this.type.Contains("Time"))
                {
                    // The total time value is shared evenly among the pieces.
                    float carryValue = addTime * scalemultiplier;

                    // The piece count is five per unit of multiplier with at least one, so 10
                    // pieces at multiplier 2. The int cast truncates, giving 7 at multiplier 1.5.
                    int num = (int)Mathf.Max(5 * scalemultiplier, 1);

                    for (int i = 0; i < num; i++)
                    {
                        CollectionSphere carryObject = ObjectPooler.Instance.SpawnFromPool(carrySpherePrefab.GetComponent<CollectionSphere>().collectionTag,
                                                           this.transform.position + UnityEngine.Random.onUnitSphere * transform.localScale.x / 3,
                                                            Quaternion.identity).GetComponent<CollectionSphere>();

                        carryObject.target = MyGameManager.Instance.timeReciever.transform;
                        carryObject.velocity = thisRB.velocity;
                        carryObject.startVelocity = thisRB.velocity;
                        carryObject.carryValue = carryValue / num;
                        carryObject.reciever = MyGameManager.Instance.timeReciever;
                    }
                }

                // Power types send exactly one collection sphere with value 1 to the
                // upgradeReciever that UpgradeManager.Update polls.
                if (this.type.Contains("Power"))
                {
                    CollectionSphere carryObject = ObjectPooler.Instance.SpawnFromPool(carrySpherePrefab.GetComponent<CollectionSphere>().collectionTag,
                                                       this.transform.position + UnityEngine.Random.onUnitSphere * transform.localScale.x / 3,
                                                        Quaternion.identity).GetComponent<CollectionSphere>();

                    carryObject.target = MyGameManager.Instance.upgradeReciever.transform;
                    carryObject.velocity = thisRB.velocity;
                    carryObject.startVelocity = thisRB.velocity;
                    carryObject.carryValue = 1;
                    carryObject.reciever = MyGameManager.Instance.upgradeReciever;
                }

                if (this.type.Contains("Points"))
                {
                    // Rare point spheres send ten times as many pieces, but the total value stays
                    // scalemultiplier times points.
                    int num = (int)Mathf.Max(5 * scalemultiplier, 1);
                    if (type.Contains("Rare"))
                    {
                        num *= 10;
                    }

                    for (int i = 0; i < num; i++)
                    {
                        CollectionSphere carryObject = ObjectPooler.Instance.SpawnFromPool(carrySpherePrefab.GetComponent<CollectionSphere>().collectionTag,
                                   this.transform.position + UnityEngine.Random.onUnitSphere * transform.localScale.x / 3,
                                    Quaternion.identity).GetComponent<CollectionSphere>();

                        carryObject.target = MyGameManager.Instance.pointReciever.transform;
                        carryObject.velocity = (thisRB == null) ? Vector3.zero : thisRB.velocity;
                        carryObject.startVelocity = (thisRB == null) ? Vector3.zero : thisRB.velocity;
                        // With points 100, multiplier 2 and 10 pieces, each piece carries 20, for
                        // 200 in total.
                        carryObject.carryValue = scalemultiplier * points / num;
                        carryObject.reciever = MyGameManager.Instance.pointReciever;
                    }
                }

                // Bombs return to the pool later through Explode's coroutine, while all other
                // types return at once.
                if (this.type.Contains("Bomb"))
                {
                    Explode(scalemultiplier);
                }
                else
                {
                    ObjectPooler.Instance.ReturnToPool(type, this.gameObject);
                }
            }

            // The flag is set after the work so that chained calls from nearby explosions do
            // nothing a second time.
            sphereDestroyed = true;
        }
    }

    private void Explode(float scalemultiplier)
    {
        explodeFeedback?.PlayFeedbacks();

        // The blast boost scales the radius and the force together.
        scalemultiplier *= UpgradeManager.Instance.currentBlastBoost;

        Collider[] colliders = Physics.OverlapSphere(transform.position, bombRadius * scalemultiplier);
        foreach (Collider nearbyObject in colliders)
        {
            Rigidbody rb = nearbyObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Every rigidbody in the full radius is pushed, including the player or other
                // objects, not just spheres.
                rb.AddExplosionForce(explosionStrength * scalemultiplier, transform.position, bombRadius * scalemultiplier);
            }
        }

        foreach (Collider nearbyObject in colliders)
        {
            SphereScript sphereScript;
            // Spheres within half the radius are destroyed after a delay equal to their distance
            // divided by explodeSpeed. Bombs among them explode in turn, so chains can form. For
            // example, radius 10, distance 4 and speed 20 give 0.2 seconds.
            if (Vector3.Distance(transform.position, nearbyObject.transform.position) < (bombRadius * scalemultiplier) / 2 &&
                nearbyObject.TryGetComponent(out sphereScript))
            {
                StartCoroutine(DestroyOtherSphereDelayed(sphereScript, Vector3.Distance(transform.position, nearbyObject.transform.position) / explodeSpeed));
            }
        }


        // The bomb stays until the farthest affected sphere is destroyed, that is half the radius
        // divided by explodeSpeed, so its coroutines can finish.
        StartCoroutine(DestroySelfAfterDelay((bombRadius * scalemultiplier) / 2 / explodeSpeed));
    }

    public IEnumerator DestroySelfAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Destroy the object corresponding to the current type
        ObjectPooler.Instance.ReturnToPool(type, this.gameObject);
    }

    public IEnumerator DestroyOtherSphereDelayed(SphereScript sphere, float delay)
    {
        yield return new WaitForSeconds(delay);

        // The other sphere may have been destroyed as a Unity object during the wait.
        if (sphere != null)
        {
            sphere.DestroySphere();
        }
    }
}
