/*
 * Ranged AI that shoots at the nearest target in clear line of sight, or at the taunt target when
 * taunt applies, and otherwise falls back to the selector's pick. Acquiring a target turns the
 * character toward it with Shoot as the completion callback, so the shot fires after the turn. The
 * action is selected as soon as aiming is set up. It finishes, and the character is exhausted,
 * when a ranged-attack-finished event arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AIDirectShoot : AIController
{
	public float m_accuracyScalar = 1.0f;

	[Header("Accuracy")]
	public float m_maxMissAngle;

	[Header("Debug")]
	public bool m_drawDebug = true;
	public float m_debugLineDuration = 5.0f;

	private GameObject m_currentTarget;
	private Vector3 m_currentDirection;
	private Vector3 m_attackDirection;
	private float m_closestDistance;

	private TargetSelector m_targetSelector;
	private RangedAttack m_rangedAttack;
	private CircleCollider2D m_circleCollider;
	private FaceMoveDirection m_faceMoveDirection;

	protected override void Start()
	{
		base.Start();
		Utility.GetRequiredComponent(gameObject, ref m_rangedAttack);
		Utility.GetRequiredComponent(gameObject, ref m_targetSelector);
		Utility.GetRequiredComponent(gameObject, ref m_circleCollider);
		Utility.GetRequiredComponent(gameObject, ref m_faceMoveDirection);
	}

	void Update()
	{}


	public override void PerfomAction()
	{
		m_closestDistance = float.PositiveInfinity;
		m_currentTarget = null;
		m_currentDirection = new Vector3(0,0,0);
		List<GameObject> potentialTargets = m_targetSelector.GetPotentialTargets();

		if(potentialTargets.Count == 0)
		{
			DoNothing();
			return;
		}
		
		Vector3 worldPosition = transform.position;
		// The character's own collider is disabled during the raycasts so they do not stop on this
		// character; it is enabled again after the loop.
		m_circleCollider.enabled = false;
		if(m_targetSelector.tauntTarget != null && m_targetSelector.m_affectedByTaunt)
		{
			AquireTarget(m_targetSelector.tauntTarget);
		}
		else
		{
			foreach(GameObject target in potentialTargets)
			{
				Vector3 directionToTarget = target.transform.position - worldPosition;
				float distanceToTarget = directionToTarget.magnitude;
				directionToTarget = directionToTarget / distanceToTarget;

				LayerMask avoidableObjectLayerMask = LayerMask.GetMask("Hero", "Enemy","Wall", "Terrain");
				RaycastHit2D hit = Physics2D.Raycast(worldPosition, directionToTarget, distanceToTarget, avoidableObjectLayerMask);

				// Raycast reports only the first collider on the masked layers, so a target counts
				// as visible only when no wall or other character lies in between.
				if(hit.collider != null && hit.collider.gameObject == target)
				{
					if(distanceToTarget < m_closestDistance)
					{
						// AquireTarget overwrites m_closestDistance, so this comparison ends up
						// keeping the nearest visible target.
						AquireTarget(target);
					}
				}
			}
		}

		m_circleCollider.enabled = true;
		if(m_currentTarget == null)
		{
			GameObject potentialTarget = m_targetSelector.Picktarget();
			if(potentialTarget == null)
			{
				DoNothing();
				return;
			}

			AquireTarget(potentialTarget);
		}

		// The miss angle is m_maxMissAngle scaled by a signed random bias. For example, 10 degrees
		// with a bias of -0.5 rotates the aim 5 degrees the other way about Game.UP_AXIS.
		float accuracyBias = Utility.GetRandomSignedBias(m_accuracyScalar);
		float maxMissAngle = m_maxMissAngle * accuracyBias;
		Quaternion angleRotation = Quaternion.AngleAxis(maxMissAngle, Game.UP_AXIS);
		m_attackDirection = angleRotation * m_currentDirection;
		m_eventResponder.StartListening(GameEventTrigger.OnRangedAttackFinished, OnAttackFinished);

		ActionSelected();
	}

	void Shoot()
	{
		Vector3 launchPosition = transform.position;
		// Aims at a point along the skewed direction at the target's distance, so the miss grows
		// with range.
		m_rangedAttack.Shoot(launchPosition + (m_attackDirection * m_closestDistance));
	}

	void AquireTarget(GameObject currentTarget)
	{
		m_faceMoveDirection.LookTowards(currentTarget.transform.position, Shoot);
		m_currentTarget = currentTarget;
		m_currentDirection = m_currentTarget.transform.position - transform.position;
		m_closestDistance = m_currentDirection.magnitude;
		m_currentDirection = m_currentDirection / m_closestDistance;
	}

	void OnAttackFinished(GameObject sender = null, GameEventArgs eventArgs = null)
	{
		ActionFinished();
		m_character.Exhaust();
		m_eventResponder.StopListening(GameEventTrigger.OnRangedAttackFinished, OnAttackFinished);
	}
}
