/*
 * Spawns pooled spheres at random points in a cube centred on the origin, and ends the run when
 * space stays full. It tracks how many spheres exist and the sum of their largest volumes.
 * FixedUpdate raises the spawn rate on every physics step. While both the count cap and the volume
 * cap have room, it spawns either at random or on a fixed interval. SpawnSphere picks a prefab by
 * a noisy score and reserves that prefab's MaxVolume in totalSphereVolume. SphereScript changes
 * numSpheres, totalSphereVolume and PowerUpsSpawned through the static Instance when spheres split
 * or are destroyed. NewGame reloads the caps from MyGameManager and clears the counters.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MoreMountains.Feedbacks;

public class SphereManager : MonoBehaviour
{
    public bool randomSpawning = true;
    public int maxNumSpheres = 2000;
    public int numSpheres = 0;
    /// <summary>
    /// In random mode this is an expected rate, and in fixed mode its inverse is the spawn interval
    /// in seconds.
    /// </summary>
    public float spawnChancePerSecond = 0.3f; // chance per second to spawn a sphere

    public float sphereSpeed = 10;
    private float lastSphereSpawned;

    public List<GameObject> SpherePrefabs;
    public float boltzmanTemperature = 1.0f;

    public float BoxVolume;
    public float packing = 0.609f;
    /// <summary>
    /// This sums each live sphere's MaxVolume, the volume at which it would split, and not its
    /// current size.
    /// </summary>
    public float totalSphereVolume;
    public float maxSphereVolume;
    /// <summary>
    /// This latch records that a cap was hit, and maxVolumeReachedTime stores when, for the 10
    /// second grace check.
    /// </summary>
    private bool maxVolumeReached = false;
    private float maxVolumeReachedTime;

    public float startSpawnChancePerSecond = 0.3f; // chance per second to spawn a sphere
    public float spawnRateIncreasePerSecond = 0.03f; // increase spawn chance per second
    /// <summary>
    /// Each spawned or duplicated power-up lowers the score of power-up prefabs in SpawnSphere.
    /// </summary>
    public int PowerUpsSpawned;

    public MMF_Player limitedSpaceWarningFeedback;
    public bool limitedSpaceWarningFeedbackPlaying = false;

    /// <summary>
    /// This singleton is read by every SphereScript and by UpgradeManager.
    /// </summary>
    public static SphereManager Instance { get; private set; }

    private void Awake()
    {
        // If an instance already exists and it's not this one, destroy this instance (to enforce the singleton pattern)
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);

            // The count starts from the spheres already in the scene, so the cap check begins from
            // the real number.
            SphereScript[] spheres = FindObjectsOfType<SphereScript>();
            numSpheres = spheres.Length;

            lastSphereSpawned = Time.time;

            limitedSpaceWarningFeedback?.StopFeedbacks();
        }
    }

    void FixedUpdate()
    {
        // The rate grows linearly: starting at 0.3 and adding 0.03 per second, it reaches 0.6
        // after 10 seconds.
        spawnChancePerSecond += spawnRateIncreasePerSecond * Time.fixedDeltaTime; // increase spawn chance with time

        if (numSpheres < maxNumSpheres && totalSphereVolume < maxSphereVolume)
        {
            if (randomSpawning)
            {
                // The chance per step is the rate times the step length. For example, 0.3 per
                // second with a 0.02 second step gives a 0.006 chance on each step.
                if (Random.value < spawnChancePerSecond * Time.fixedDeltaTime)
                {
                    SpawnSphere();
                }
            }
            else
            {
                // Fixed mode spawns once the interval 1/rate has passed, for example about 3.33
                // seconds at 0.3 per second.
                if (Time.time - lastSphereSpawned > 1f / spawnChancePerSecond)
                {
                    SpawnSphere();
                }
            }

        }

        if (totalSphereVolume >= maxSphereVolume || numSpheres >= maxNumSpheres)
        {
            // This runs only on the first step after a cap is hit. It stays off until the grace
            // check below clears the latch.
            if (!maxVolumeReached)
            {
                if (MyGameManager.Instance.playerCanMoveAndShoot)
                {
                    limitedSpaceWarningFeedback?.PlayFeedbacks();
                }

                maxVolumeReachedTime = Time.time;
                maxVolumeReached = true;

                // When the player can no longer move or shoot, hitting the cap returns every
                // sphere to the pool and resets at once, instead of starting the grace period.
                if (!MyGameManager.Instance.playerCanMoveAndShoot)
                {
                    // dead
                    SphereScript[] spheres = FindObjectsOfType<SphereScript>();
                    foreach (SphereScript sphere in spheres)
                    {
                        ObjectPooler.Instance.ReturnToPool(sphere.type, sphere.gameObject);
                    }
                    NewGame();
                }                    
            }            
        }

        // After 10 seconds at the cap the warning stops. If either cap is still exceeded, the game
        // ends; otherwise the latch clears so a later overflow warns again.
        if (maxVolumeReached && (Time.time - maxVolumeReachedTime > 10f))
        {
            limitedSpaceWarningFeedback?.StopFeedbacks();
            if (totalSphereVolume >= maxSphereVolume || numSpheres >= maxNumSpheres)
            {
                MyGameManager.Instance.GameOver();
            }
            else
            {
                maxVolumeReached = false;
            }                
        }
    }

    void SpawnSphere()
    {
        lastSphereSpawned = Time.time;

        numSpheres++;
        

        // Each prefab scores its boltzmannProbability plus standard normal noise times
        // boltzmanTemperature, and the highest score wins. Scores of 1.0 and 0.5 at temperature 1
        // let the lower one win often, while near temperature 0 the higher one almost always wins.
        float maxProbability = float.MinValue;
        GameObject maxProbabilitySphere = SpherePrefabs[0];

        foreach (GameObject spherePrefab in SpherePrefabs)
        {
            float p = spherePrefab.GetComponent<SphereScript>().boltzmannProbability + RandomNormal() * boltzmanTemperature;

            // reduce power-up count
            if (spherePrefab.GetComponent<SphereScript>().type.Contains("Power"))
            {
                // The penalty is 0.15 per power-up spawned so far, so after four it is 0.6.
                p -= PowerUpsSpawned * 0.15f;
            }

            if (p > maxProbability)
            {
                maxProbability = p;
                maxProbabilitySphere = spherePrefab;
            }
        }

        if (maxProbabilitySphere.GetComponent<SphereScript>().type.Contains("Power"))
        {
            PowerUpsSpawned++;
        }

        // Each axis is uniform over plus or minus 50 times gameScale, which is the same cube whose
        // volume NewGame computes.
        GameObject sphereInstance = ObjectPooler.Instance.SpawnFromPool(maxProbabilitySphere.GetComponent<SphereScript>().type,
                                                                        new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f) * 100 * MyGameManager.Instance.gameScale,
                                                                        Random.rotation);
        Rigidbody rb = sphereInstance.GetComponent<Rigidbody>();
        SphereScript script = sphereInstance.GetComponent<SphereScript>();

        // The full split-size volume is reserved at once, so the volume cap leaves room for
        // growth.
        totalSphereVolume += script.MaxVolume();

        rb.velocity = Random.insideUnitSphere * sphereSpeed;
        // The starting size varies by plus or minus 10 percent.
        sphereInstance.transform.localScale = script.initialScale * Random.Range(0.9f, 1.1f);
    }

    /// <summary>
    /// This uses the Box-Muller transform on two uniform values to give a normal sample with mean 0
    /// and standard deviation 1.
    /// </summary>
    public float RandomNormal()
    {
        // Generate two random numbers between 0 and 1
        float u1 = Random.value;
        float u2 = Random.value;

        // Apply the Box-Muller transform
        return Mathf.Sqrt(-2.0f * Mathf.Log(u1)) * Mathf.Sin(2.0f * Mathf.PI * u2);
    }

    public void NewGame()
    {
        maxNumSpheres = MyGameManager.Instance.maxNumSpheres;

        numSpheres = 0;

        // With gameScale 1 the box is 100³ = 1,000,000, and with packing 0.609 the volume cap
        // becomes 609,000.
        BoxVolume = Mathf.Pow(100 * MyGameManager.Instance.gameScale, 3);
        maxSphereVolume = BoxVolume * packing;

        totalSphereVolume = 0;
        maxVolumeReached = false;

        spawnChancePerSecond = startSpawnChancePerSecond;

        PowerUpsSpawned = 0;

        // Clearing the warning feedback here pairs with resetting maxVolumeReached, so a new run
        // starts with no warning pending.
        limitedSpaceWarningFeedback.StopFeedbacks();
        limitedSpaceWarningFeedbackPlaying = false;
    }
}
