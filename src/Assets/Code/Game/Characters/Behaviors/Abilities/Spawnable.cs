using UnityEngine;

public class Spawnable : MonoBehaviour
{
    private GameObject m_creator;

    // Instantiates the prefab under the parent and remembers who created it
    public static Spawnable Spawn(GameObject creator, Spawnable prefab, GameObject parent)
    {
        Spawnable spawned = Instantiate(prefab, parent.transform);
        spawned.m_creator = creator;
        return spawned;
    }

    public GameObject GetCreator()
    {
        return m_creator;
    }
}
