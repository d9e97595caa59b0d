/*
 * On its turn the AI picks a target and fires a ranged attack at the target's position plus a
 * random miss. It ends the action only after the attack reports it has finished, exhausting the
 * character then. With no target it does nothing.
 */
using UnityEngine;

public class AIBalisticShoot : AIController
{
	public float m_accuracyScalar = 1.0f;

	[Header("Accuracy")]
	public float m_maxMissRadius;

	private TargetSelector m_targetSelector;
	private RangedAttack m_rangedAttack;

	protected override void Start()
	{
		base.Start();
		Utility.GetRequiredComponent(gameObject, ref m_rangedAttack);
		Utility.GetRequiredComponent(gameObject, ref m_targetSelector);
	}

	public override void PerfomAction()
	{
		GameObject target = m_targetSelector.Picktarget();
		if(target == null)
		{
			DoNothing();
			return;
		}

		float missRadius = m_maxMissRadius * Utility.GetRandomSignedBias(m_accuracyScalar);
		// With m_maxMissRadius at its default 0 the offset is zero and the shot lands on the
		// target's position.
		Vector3 miss = Quaternion.AngleAxis(Random.value * 360.0f, Game.UP_AXIS) * Game.FORWARD_AXIS * missRadius;
		m_eventResponder.StartListening(GameEventTrigger.OnRangedAttackFinished, OnAttackFinished);
		m_rangedAttack.Shoot(target.transform.position + miss);

		ActionSelected();
	}

	void OnAttackFinished(GameObject sender = null, GameEventArgs eventArgs = null)
	{
		m_character.Exhaust();
		m_eventResponder.StopListening(GameEventTrigger.OnRangedAttackFinished, OnAttackFinished);
		ActionFinished();
	}
}
