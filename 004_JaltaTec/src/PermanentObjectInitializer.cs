/*
 * Creates a set of prefabs that survive scene loads, once for the whole app: a later copy of this
 * component destroys itself before it instantiates anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class PermanentObjectInitializer : MonoBehaviour
{
    public List<GameObject> PrefabsToInstantiate;
    
    void Awake()
    {
        if (!ObjectAlreadyExists())
        {
            InstantiatePrefabs();
            DontDestroyOnLoad(gameObject);
        }
    }

    private void InstantiatePrefabs()
    {
        if (PrefabsToInstantiate != null)
        {
            foreach (GameObject go in PrefabsToInstantiate)
            {
                // Each spawned copy is marked as persistent on its own, apart from this object.
                DontDestroyOnLoad(Instantiate(go));
            }
        }
    }
    
    private bool ObjectAlreadyExists()
    {
        // The count includes this object, so more than one means an earlier initializer already
        // exists and this one is removed.
        if (FindObjectsOfType<PermanentObjectInitializer>().Length > 1)
        {
            Destroy(gameObject);
            return true;
        }

        return false;
    }
}
