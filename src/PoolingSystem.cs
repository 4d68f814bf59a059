using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Keeps one pool per prefab, keyed by the prefab asset itself. It also keeps a per-prefab count of
/// objects handed out and not yet returned.
/// </summary>
public class PoolingSystem : MonoBehaviour
{
    private Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
    private Dictionary<GameObject, int> activeObjectCount = new Dictionary<GameObject, int>(); // Memorizza quanti oggetti sono attivi

    private class Pool
    {
        public Queue<GameObject> poolQueue;
        public Transform container;

        public Pool(Transform container)
        {
            poolQueue = new Queue<GameObject>();
            this.container = container;
        }
    }

    /// <summary>
    /// Inizializza un pool per il prefab specificato con una dimensione iniziale.
    /// </summary>
    public void InitializePool(GameObject prefab, Transform container, int initialSize)
    {
        if (pools.ContainsKey(prefab))
        {
            MyDebug.LogWarning($"Il pool per il prefab {prefab.name} è già stato inizializzato.");
            return;
        }

        Pool pool = new Pool(container);
        pools[prefab] = pool;
        activeObjectCount[prefab] = 0; // Inizializza il contatore

        for (int i = 0; i < initialSize; i++)
        {
            // Pre-created objects start inactive under the container so they stay hidden until
            // they are taken from the pool.
            GameObject obj = Instantiate(prefab, container);
            obj.SetActive(false);
            pool.poolQueue.Enqueue(obj);
        }
    }

    /// <summary>
    /// Preleva un oggetto dal pool per il prefab specificato.
    /// </summary>
    public GameObject GetObject(GameObject prefab, Transform targetTransform = null)
    {
        if (!pools.ContainsKey(prefab))
        {
            MyDebug.LogError($"Il pool per il prefab {prefab.name} non è stato inizializzato.");
            return null;
        }

        GameObject obj;
        Pool pool = pools[prefab];

        if (pool.poolQueue.Count > 0)
        {
            obj = pool.poolQueue.Dequeue();
        }
        else
        {
            // An empty queue grows the pool instead of failing, so the initial size is only a
            // starting amount.
            obj = Instantiate(prefab, pool.container);
        }

        // Posizionamento dell'oggetto
        if (targetTransform != null)
        {
            // The object is placed beside the target, under the target's parent, then copies its
            // world pose. Its scale is copied from the target's local scale.
            obj.transform.SetParent(targetTransform.parent, false);
            obj.transform.position = targetTransform.position;
            obj.transform.rotation = targetTransform.rotation;
            obj.transform.localScale = targetTransform.localScale;
        }
        else
        {
            obj.transform.SetParent(pool.container, false);
        }

        obj.SetActive(true);
        activeObjectCount[prefab]++; // Aumenta il numero di oggetti attivi
        return obj;
    }

    /// <summary>
    /// Reuses the first inactive child of the container in sibling order instead of using the
    /// queue. Objects taken this way are also taken out of the queue, so GetObject cannot hand them
    /// out again.
    /// </summary>
    public GameObject GetObjectInOrder(GameObject prefab, Transform targetTransform = null)
    {
        if (!pools.ContainsKey(prefab))
        {
            MyDebug.LogError($"Il pool per il prefab {prefab.name} non è stato inizializzato.");
            return null;
        }

        GameObject obj = null;
        Transform poolContainer = pools[prefab].container; // Evita chiamate ripetute a pools[prefab].container

        // Only children still under the container are found. Objects moved under a target's parent
        // are never seen here.
        foreach (Transform child in poolContainer)
        {
            if (!child.gameObject.activeSelf)
            {
                obj = child.gameObject;
                break;
            }
        }

        if (obj == null)
        {
            obj = Instantiate(prefab, poolContainer);
        }
        else
        {
            pools[prefab].poolQueue = new Queue<GameObject>(pools[prefab].poolQueue.Where(queued => queued != obj));
        }

        // Posizionamento dell'oggetto
        if (targetTransform != null)
        {
            obj.transform.SetParent(targetTransform.parent, false);
            obj.transform.position = targetTransform.position;
            obj.transform.rotation = targetTransform.rotation;
            obj.transform.localScale = targetTransform.localScale;
        }
        else
        {
            obj.transform.SetParent(poolContainer, false);
        }

        obj.SetActive(true);
        activeObjectCount[prefab]++; // Aumenta il numero di oggetti attivi
        return obj;
    }


    /// <summary>
    /// Restituisce un oggetto al pool per il prefab specificato.
    /// </summary>
    public void ReturnObject(GameObject prefab, GameObject obj)
    {
        if (!pools.ContainsKey(prefab))
        {
            MyDebug.LogError($"Il pool per il prefab {prefab.name} non è stato inizializzato.");
            return;
        }

        obj.SetActive(false);
        obj.transform.SetParent(pools[prefab].container, false);

        // The check stops an object returned twice from being queued twice, but the active count
        // still decreases each time.
        if (!pools[prefab].poolQueue.Contains(obj))
        {
            pools[prefab].poolQueue.Enqueue(obj);
        }

        activeObjectCount[prefab]--; // Diminuisce il numero di oggetti attivi
    }

    /// <summary>
    /// Distruggere il pool di un determinato prefab.
    /// </summary>
    public void ClearPool(GameObject prefab)
    {
        if (!pools.ContainsKey(prefab))
        {
            MyDebug.LogWarning($"Il pool per il prefab {prefab.name} non esiste.");
            return;
        }

        // Only queued objects are destroyed. Objects currently handed out survive the clear.
        foreach (GameObject obj in pools[prefab].poolQueue)
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        }

        pools.Remove(prefab);
        activeObjectCount.Remove(prefab); // Elimina anche il contatore
    }

    public void ClearAllPools()
    {
        foreach (var pool in pools.Values)
        {
            foreach (GameObject obj in pool.poolQueue)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
        }

        pools.Clear();
        activeObjectCount.Clear(); // Pulisce anche i contatori
    }

    private void OnDestroy()
    {
        ClearAllPools(); // Assicura la distruzione di tutti i pool
    }
}
