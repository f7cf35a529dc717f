/*
 * Keeps, for each tag, a queue of inactive GameObjects and a list of objects handed out; the
 * queues are prewarmed in Start under one child parent per tag. SpawnFromPool takes from the queue
 * or instantiates up to maxSize. ReturnToPool deactivates an object at once but only makes it
 * available again after delayBeforeAvailable seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public int initialSize;
        /// <summary>
        /// A value of 0 means there is no cap on instantiation beyond the queue.
        /// </summary>
        public int maxSize;
    }

    public List<Pool> pools;
    public Dictionary<string, Queue<GameObject>> poolDictionary;

    public static ObjectPooler Instance;
    /// <summary>
    /// Lists the objects handed out per tag. They stay listed through the return delay, so they
    /// still count toward maxSize.
    /// </summary>
    Dictionary<string, List<GameObject>> activeObjectsDictionary = new Dictionary<string, List<GameObject>>();

    Dictionary<string, GameObject> parents = new Dictionary<string, GameObject>();
    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();

        foreach (Pool pool in pools)
        {
            
            var parent = new GameObject(pool.tag);
            parent.transform.parent = transform;
            parents.Add(pool.tag, parent);
            Queue<GameObject> objectPool = new Queue<GameObject>();

            for (int i = 0; i < pool.initialSize; i++)
            {
                GameObject obj = Instantiate(pool.prefab);
                obj.transform.parent = parent.transform;
                obj.SetActive(false);
                objectPool.Enqueue(obj);
            }

            poolDictionary.Add(pool.tag, objectPool);
        }
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");
            return null;
        }

        GameObject objectToSpawn = null;

        if (poolDictionary[tag].Count > 0)
        {
            objectToSpawn = poolDictionary[tag].Dequeue();
        }
        else
        {
            Pool poolInfo = pools.Find(p => p.tag == tag);
            if (poolInfo != null)
            {
                // Example: with maxSize 3 and three objects listed as active, including ones
                // waiting out the return delay, the call yields null. Objects made here later join
                // the queue, so the pool grows to its peak use.
                if (poolInfo.maxSize == 0 || !activeObjectsDictionary.ContainsKey(tag) || activeObjectsDictionary[tag].Count < poolInfo.maxSize)
                {
                    objectToSpawn = Instantiate(poolInfo.prefab);
                    objectToSpawn.transform.parent = parents[tag].transform;
                }
            }
        }
        if (objectToSpawn != null)
        {
            objectToSpawn.SetActive(true);
            objectToSpawn.transform.position = position;
            objectToSpawn.transform.rotation = rotation;
            if (!activeObjectsDictionary.ContainsKey(tag))
            {
                activeObjectsDictionary[tag] = new List<GameObject>();
            }
            activeObjectsDictionary[tag].Add(objectToSpawn);
        }

        return objectToSpawn;
    }

    public float delayBeforeAvailable = 1;
    public void ReturnToPool(string tag, GameObject obj)
    {
        // Objects not currently tracked as active under this tag, or already returned and waiting
        // out the delay, are ignored.
        if (activeObjectsDictionary.ContainsKey(tag) && activeObjectsDictionary[tag].Contains(obj) && obj.activeSelf)
        {
            // The coroutine runs up to its first yield right away, so the object is disabled
            // before this call returns.
            StartCoroutine(returnDelayed(tag, obj));
            
        }
    }
    public IEnumerator returnDelayed(string tag, GameObject obj)
    {
        obj.SetActive(false);
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            ResetRigidbody(rb);
        }
        // WaitForSeconds uses scaled time, so while the time scale is 0 the object does not become
        // available.
        yield return new WaitForSeconds(delayBeforeAvailable);
        activeObjectsDictionary[tag].Remove(obj);
        poolDictionary[tag].Enqueue(obj);
    }
    /// <summary>
    /// Clearing the velocities and putting the body to sleep keep a reused object from carrying old
    /// motion.
    /// </summary>
    private void ResetRigidbody(Rigidbody rb)
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.Sleep();  // Puts the Rigidbody to sleep
    }
}
