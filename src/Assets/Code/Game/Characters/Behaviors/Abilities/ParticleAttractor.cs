using UnityEngine;

public class ParticleAttractor : MonoBehaviour
{
    public float m_speed = 10.0f;

    private GameObject m_target;

    public void SetTarget(GameObject target)
    {
        m_target = target;
    }

    // Draws the particles to the target; they are gone once they reach it
    void Update()
    {
        if (m_target == null)
        {
            return;
        }

        Vector3 toTarget = m_target.transform.position - transform.position;
        float step = m_speed * Time.deltaTime;
        if (toTarget.magnitude <= step)
        {
            Destroy(gameObject);
            return;
        }

        transform.position += toTarget.normalized * step;
    }
}
