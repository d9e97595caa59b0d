/*
 * Base class for attacks. It keeps a base damage plus an additive bonus and a multiplier, and the
 * damage property combines them unless m_subjectToModifiers is off.
 */
using UnityEngine;

public abstract class AttackComponent : MonoBehaviour 
{
    protected float m_bonusDamage = 0;
    protected Character m_character;
    protected float m_attackMultiplier = 1.0f;

    public float GetAttackMultiplier()
    {
        return m_attackMultiplier;
    }

    public int m_damage = 15;
    public bool m_subjectToModifiers = true;

    public int damage 
	{ 
		get 
        {
            if (m_subjectToModifiers)
            {
                // For example, 15 base + 5 bonus at multiplier 1.5 gives int(30)=30. A negative
                // multiplier counts as 0, and the result is then raised to 1.
                int dmg = (int)((m_damage + m_bonusDamage) * Mathf.Max(m_attackMultiplier, 0.0f));

                return Mathf.Max(dmg, 1);
            }
            else
            {
                return m_damage;
            }
		}
		set 
		{
			m_damage = value;
		}
	}

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
    }

    protected virtual void Start () 
	{

	}

    public void BoostAttackMultiplier(float multiplier)
    {
        m_attackMultiplier += multiplier;
    }

    public void ReduceAttackMultiplier(float multiplier)
    {
        m_attackMultiplier -= multiplier;
    }

    /// <summary>
    /// Reset restores the defaults instead of undoing individual boosts.
    /// </summary>
    public void ResetAttackMultiplier()
    {
        m_attackMultiplier = 1.0f;
    }

    public void BoostBonusDamage(float amount)
    {
        m_bonusDamage += amount;
    }

    public void ReduceBonusDamage(float amount)
    {
        m_bonusDamage -= amount;
    }

    public void ResetBonusDamage()
    {
        m_bonusDamage = 0;
    }
}
