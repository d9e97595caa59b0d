/*
 * Spawns m_prefab under this object's parent during Awake, then destroys this object.
 */
using UnityEngine;

public class PrefabLoader : MonoBehaviour
{
	public GameObject m_prefab;

	private void Awake()
	{
		Object.Instantiate(m_prefab, transform.parent);
		Object.Destroy(this.gameObject);
	}
}
