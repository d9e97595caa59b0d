/// <summary>
/// ReduceDamageFromFront: This script reduces damage hitting the ability owner
/// depending on the direction of impact which is applied (and optionally damages the ohter hero back).
/// </summary>
using UnityEngine;
using UnityEngine.Events;

public class ReduceDamageFromFront : MonoBehaviour
{
	public float m_reductionAngle = 45f;
	public float m_reductionPercentage = 0.75f;
	public float m_increaseFromFrontPercentage = 4f;
	public float m_damageAmount;
	public GameObject m_blockedVFXPrefab; //this prefab will be attached to the impacting enemy
	public GameObject m_unblockedVFXPrefab; //this prefab will be attached to the impacting enemy
	public AudioClip m_hitAudioSound;

	private HealthComponent m_healthComponent;
	private GameObject m_abilityParent;
	private GameEventResponder m_parentResponder;
	private FaceMoveDirection m_faceMoveDirection;

	//Called when the object is initialized
	private void Start()
	{
		m_abilityParent = transform.parent.gameObject;
		Utility.GetRequiredComponent<HealthComponent>(m_abilityParent, ref m_healthComponent);
		Utility.GetRequiredComponent<GameEventResponder>(m_abilityParent, ref m_parentResponder);
		Utility.GetRequiredComponent<FaceMoveDirection>(m_abilityParent, ref m_faceMoveDirection);
	}

	/// <summary>
	/// Decides front or side by comparing the direction to the attacker with the owner's facing,
	/// then applies a one-hit change to damage reduction.
	/// </summary>
	public void HitByAttack(GameObject sender, GameEventArgs args)
	{
		if(m_abilityParent == null || sender == null)
			return;

		Vector3 attackVector = sender.transform.position - m_abilityParent.transform.position;
		attackVector.Normalize();

		// The facing comes from the rotation target, so a turn still in progress already counts.
		Vector3 forwardVector = Game.FORWARD_AXIS;
		//Get the facing direction for them and put that into a vector2
		Quaternion rotQuaternion = Quaternion.AngleAxis(- m_faceMoveDirection.GetRotationTarget().eulerAngles.z, Game.UP_AXIS);
		forwardVector = rotQuaternion * forwardVector;

		FlickAttack otherAttack = sender.GetComponent<FlickAttack>();

		// Ghosted attacks exit before any reduction change, counter-damage or feedback.
		bool isAttackIgnoreable = otherAttack != null && otherAttack.IsGhosted();
		if(isAttackIgnoreable)
			return;

		// m_reductionAngle is the full cone width, so each side gets half. Example: 45 gives
		// ±22.5° around the facing.
		if(Vector3.Angle(forwardVector, attackVector) <= m_reductionAngle/2f)
		{
			//Reduce damage from front
			m_healthComponent.BoostDamageReductionPercent(m_reductionPercentage);
			// Whichever of the taken or ignored damage events fires first removes the boost and
			// both listeners, so it lasts exactly one hit.
			m_parentResponder.StartListening(GameEventTrigger.OnDamageTaken, RemoveTemporaryBuff);
			m_parentResponder.StartListening(GameEventTrigger.OnDamageIgnored, RemoveTemporaryBuff);

			//Give a large damage hit to the monster
			if(m_damageAmount > 0)
			{
				HealthComponent otherHealth = sender.GetComponent<HealthComponent>();
				// Counter-damage is floored. Example: 12.7 deals 12.
				otherHealth.Damage(Mathf.FloorToInt(m_damageAmount), gameObject, true);
			}

			//Send VFX stuff
			//Feedback on impacting Monster attack
			if(otherAttack != null && m_blockedVFXPrefab != null)
			{
				otherAttack.ShowHitFeedback(transform.parent.gameObject, m_blockedVFXPrefab);
			}

			//Play Sound
			AudioManager.PlaySound(m_hitAudioSound);

		}
		else
		{
			//Less reduction from the side, but now you take MORE damage from the front, which disappears when you're next hit
			m_healthComponent.BoostDamageReductionPercent(-m_increaseFromFrontPercentage);
			m_parentResponder.StartListening(GameEventTrigger.OnDamageTaken, RemoveTemporaryFrontBuff);
			m_parentResponder.StartListening(GameEventTrigger.OnDamageIgnored, RemoveTemporaryFrontBuff);


			//Send VFX stuff
			//Feedback on impacting Monster attack
			if(otherAttack != null && m_unblockedVFXPrefab != null)
			{
				otherAttack.ShowHitFeedback(transform.parent.gameObject, m_unblockedVFXPrefab);
			}
		}
	}

	private void RemoveTemporaryBuff(GameObject hitEnemy, GameEventArgs eventArgs)
	{
		m_healthComponent.ReduceDamageReductionPercent(m_reductionPercentage);
		m_parentResponder.StopListening(GameEventTrigger.OnDamageTaken, RemoveTemporaryBuff);
		m_parentResponder.StopListening(GameEventTrigger.OnDamageIgnored, RemoveTemporaryBuff);
	}

	private void RemoveTemporaryFrontBuff(GameObject hitEnemy, GameEventArgs eventArgs)
	{
		m_healthComponent.ReduceDamageReductionPercent(-m_increaseFromFrontPercentage);
		m_parentResponder.StopListening(GameEventTrigger.OnDamageTaken, RemoveTemporaryFrontBuff);
		m_parentResponder.StopListening(GameEventTrigger.OnDamageIgnored, RemoveTemporaryFrontBuff);
	}
}
