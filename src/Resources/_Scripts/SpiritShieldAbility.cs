/// <summary>
/// SpiritShieldAbility: Summons the shield
/// </summary>
using UnityEngine;

public class SpiritShieldAbility : MonoBehaviour
{
	public Spawnable m_spiritShieldEffect;
	public GameObject[] m_spiritShieldTargets;

	private AbilityComponent m_ability;
	private Character m_abilityCharacter;
	private Collider2D m_collider;

	//Called when the object is initialized
	private void Start()
	{
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		Utility.GetRequiredComponent<Character>(transform.parent.gameObject, ref m_abilityCharacter);
		Utility.GetRequiredComponent<Collider2D>(transform.parent.gameObject, ref m_collider);

		if (m_spiritShieldEffect == null)
		{
			Debug.LogError("SpiritShieldAbility needs an assigned effect for the shield");
		}
	}

	private void OnDestroy()
	{

	}

	//Called once per frame
	private void Update()
	{
	}

	public void SummonShield()
	{
		// An empty target list shields only the parent; a non-empty list shields only the listed
		// objects, not the parent unless it is listed.
		if (m_spiritShieldTargets.Length == 0)
		{
            GameObject target = transform.parent.gameObject;
            SummonShield(target);
		}
		else
		{
			foreach (GameObject target in m_spiritShieldTargets)
			{
				SummonShield(target);
			}
		}
	}

    public void SummonShield(GameObject parentObject)
    {
        GameObject newEffect = Spawnable.Spawn(parentObject, m_spiritShieldEffect, parentObject).gameObject;

        // The spawned effect is moved onto the target's current position.
        newEffect.transform.position = parentObject.transform.position;

        // make sure the shield can't affect its own owner
        Collider2D[] colliders = newEffect.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in colliders)
        {
            // Each collider in the effect ignores the ability owner's collider, even when the
            // shield is placed on another target, so the owner can pass through every shield it
            // summons.
            Physics2D.IgnoreCollision(c, m_collider);
        }
    }
}
