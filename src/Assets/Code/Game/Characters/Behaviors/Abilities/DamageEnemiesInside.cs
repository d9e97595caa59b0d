/*
 * Deals fixed damage to enemies overlapping this object's trigger collider at the moment the owner
 * raises OnBecomeSolid. Trigger enter and exit maintain a list of non-allied character objects
 * currently inside. OnBecomeSolid spawns a visual at the owner and damages each listed enemy that
 * still exists, has health and, if required, is in play. It then empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageEnemiesInside : MonoBehaviour 
{
    public float m_damage = 0f;
    public GameObject m_visualEffectPrefab;
    public bool m_mustBeInPlay = true;

    private Character m_abilityCharacter;
    private Collider2D m_collider;
    private GameEventResponder m_eventResponder;

    private List<GameObject> m_insideEnemyList = new List<GameObject>();
    // Use this for initialization
    void Start()
    {
        Utility.GetRequiredComponent<Collider2D>(this.gameObject, ref m_collider);
        Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent<GameEventResponder>(m_abilityCharacter.gameObject, ref m_eventResponder);

        m_eventResponder.StartListening(GameEventTrigger.OnBecomeSolid, OnBecomeSolid);
    }
    private void OnDestroy()
    {
        if (m_eventResponder == null)
        {
            return;
        }

        m_eventResponder.StopListening(GameEventTrigger.OnBecomeSolid, OnBecomeSolid);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Fetches a collider on the colliding object, which is then used to find its Character.
        Collider2D otherCollider = collision.GetComponent<Collider2D>();
        Character otherCharacter = otherCollider.GetComponent<Character>();

        if (otherCharacter == null)
        {
            return;
        }
        if (m_abilityCharacter.IsAllied(otherCharacter))
        {
            return;
        }
        // Keeps each enemy listed only once, even if enter fires again before exit.
        if (m_insideEnemyList.Contains(otherCharacter.gameObject))
        {
            return;
        }

        m_insideEnemyList.Add(otherCharacter.gameObject);
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        Collider2D otherCollider = collision.GetComponent<Collider2D>();
        // Removes by game object; for an object that was never added, this does nothing.
        m_insideEnemyList.Remove(otherCollider.gameObject);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnBecomeSolid(GameObject source, GameEventArgs args)
    {
        if (m_visualEffectPrefab != null)
        {
            GameObject.Instantiate(m_visualEffectPrefab,
                m_abilityCharacter.transform.position + m_visualEffectPrefab.transform.position,
                m_visualEffectPrefab.transform.localRotation,
                Room.Get().transform);
        }

        foreach (GameObject enemy in m_insideEnemyList)
        {
            // Entries destroyed since they entered compare equal to null and are skipped.
            if (enemy == null)
            {
                continue;
            }
            Character enemyCharacter = enemy.GetComponent<Character>();
            if (enemyCharacter == null || (m_mustBeInPlay && !enemyCharacter.IsInPlay()))
            {
                continue;
            }

            HealthComponent enemyHealth = enemy.GetComponent<HealthComponent>();
            if (enemyHealth == null)
            {
                continue;
            }

            // The damage value is truncated toward zero, so 2.9 becomes 2.
            int damage = (int)m_damage;
            enemyHealth.Damage(damage, m_abilityCharacter.gameObject, true, false);
        }

        // Enemies still standing inside are forgotten after this, until they exit and enter again.
        m_insideEnemyList.Clear();
    }
}
