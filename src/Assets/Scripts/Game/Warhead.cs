using UnityEngine;

public class Warhead : MonoBehaviour
{
	public float m_lifetime = 1.0f; // how long the impact stays before it is removed

	public virtual void Detonate(int damage, Character shooter)
	{
	}

	void Update()
	{
		m_lifetime -= Time.deltaTime;
		if (m_lifetime <= 0.0f)
		{
			Destroy(gameObject);
		}
	}
}
