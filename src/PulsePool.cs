/*
 * Fixed-size pool: CreatePool makes the given number of inactive copies of a prefab, and GetObject
 * activates and returns the first inactive one.
 */
using UnityEngine;

public class PulsePool : MonoBehaviour {
    GameObject[] ObjectPool;
    GameObject ObjectToPool;

    public void CreatePool(GameObject ObjectToPool, int numberOfObjects)
    {
        ObjectPool = new GameObject[numberOfObjects];
        // Kept so that destroyed slots can be refilled later.
        this.ObjectToPool = ObjectToPool;

        for (int i = 0; i < ObjectPool.Length; i++)
        {
            ObjectPool[i] = Instantiate(ObjectToPool);
            ObjectPool[i].SetActive(false);
        }
    }

    public GameObject GetObject()
    {
        for (int i = 0; i < ObjectPool.Length; i++)
        {
            if (ObjectPool[i])
            {
                if (!ObjectPool[i].activeSelf)
                {
                    ObjectPool[i].SetActive(true);
                    return ObjectPool[i];
                }
            }
            else
            {
                // A destroyed slot is refilled as inactive but is not returned in this pass,
                // because the scan moves on to the next slot.
                ObjectPool[i] = Instantiate(ObjectToPool);
                ObjectPool[i].SetActive(false);
            }
        }

        return null;
    }
}
