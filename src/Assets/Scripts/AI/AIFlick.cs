/*
 * Flick AI that finds a target by sweeping circle casts all around the character and bouncing them
 * off obstacles. It keeps the starting direction of the shortest path that reaches a target, and a
 * taunt target skips the sweep. The sweep runs as a coroutine, and Attack then adds a random miss
 * angle and power and launches after a random delay. m_finishedCondition decides whether the
 * action is selected at launch or only when OnStopMoving arrives, which also finishes it.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class AIFlick : AIController 
{
	public enum AISelectedCondition
	{
		WhenAttackLaunched,
		AfterPucksStop
	}

	/// <summary>
	/// WhenAttackLaunched selects the action as soon as Attack runs, letting the driver move on
	/// while pucks still move; AfterPucksStop delays selection until OnAttackFinished.
	/// </summary>
	[Tooltip("When to pass the control on to the next AI")]
	public AISelectedCondition m_finishedCondition = AISelectedCondition.AfterPucksStop;

	private TargetSelector m_targetselector = null;
	private CircleCollider2D m_circleCollider = null;
	private FlickAttack m_flickAttack = null;

	private GameObject m_currentTarget;
	private float m_distanceToTarget;
	private Vector3 m_currentDirection;

	[Header("Power Range")]
	public float m_minPower = 10.0f;
	public float m_maxPower = 30.0f;

	[Header("Accuracy")]
	public float m_maxMissAngle;
	public float m_accuracyScalar = 1.0f;

	[Header("Scan Settings")]
	[Tooltip("The number of rays it will cast around the circle ie: cast every (360/castGranularity) degrees")]
	public int m_sweepGranularity = 24;
	/// <summary>
	/// This is how many obstacles one cast path may bounce off before it is abandoned; with 4, the
	/// fifth obstacle hit ends the path.
	/// </summary>
	public int m_maxReflections = 4;

	[Header("Debug")]
	public bool m_drawDebug = true;
	public float m_debugLineDuration = 5.0f;
	private Color m_currentDebugColor;


	protected override void Start()
	{
		base.Start();
		Utility.GetRequiredComponent(gameObject, ref m_targetselector);
		Utility.GetRequiredComponent(gameObject, ref m_circleCollider);
		Utility.GetRequiredComponent(gameObject, ref m_flickAttack);
		Utility.GetRequiredComponent(gameObject, ref m_eventResponder);
	}

	void Update()
	{}

	public override void PerfomAction()
	{
		ScanForTarget();
	}

	//Do not add any more functionality to this class
	//Recommend that any new functionality should go into a class that inherits
	//this one
	//This code was originally in PerformAction, split off to allow inheriting classes
	//to implment different ways of choosing a target
	public void ScanForTarget()
	{
		m_currentTarget = null;
		m_distanceToTarget = float.PositiveInfinity;

		// A taunt target is used directly here, with no check of m_affectedByTaunt and no
		// line-of-sight test.
		if(m_targetselector.tauntTarget != null)
		{
			SetDirectTarget(m_targetselector.tauntTarget);
			Attack();
		}
		else
		{
			StartCoroutine(ScanForTargetCoroutine());
		}
	}

	IEnumerator ScanForTargetCoroutine()
	{
		List<GameObject> potentialTargets = m_targetselector.GetPotentialTargets();
		if(potentialTargets.Count == 0)
		{
			DoNothing();
			yield break;
		}

		m_circleCollider.enabled = false;
		Vector3 worldPosition = transform.position;


		// This is integer division: 24 gives 15 degrees and covers the full circle, while 7 gives
		// 51 and the last ray stops at 306 degrees.
		float sweepDegrees = 360 / m_sweepGranularity;

		for(int numSweeps = 0; numSweeps < m_sweepGranularity; ++numSweeps)
		{

			// The collider is enabled again at the end of each step before yielding, so it is
			// disabled here for this step's cast; one direction is cast per frame.
			m_circleCollider.enabled = false; //This fires a ray cast and doesn't appear to hit circle collider

			float degrees = sweepDegrees * numSweeps;
			Quaternion rotation = Quaternion.AngleAxis(degrees, Game.UP_AXIS);
			Vector3 sweepDirection = rotation * Game.FORWARD_AXIS;
			
			if(m_drawDebug)
			{
				m_currentDebugColor = new Color(1.0f, 1.0f * ((float)numSweeps/(float)m_sweepGranularity), 0.0f);
				Debug.DrawLine(worldPosition, worldPosition + sweepDirection, m_currentDebugColor, m_debugLineDuration);		
			}

			float distanceToTarget = 0.0f;
			// This returns true only when the path reached a target no farther than the best so
			// far. As a result, m_currentDirection keeps the starting direction of the shortest
			// path, not the direction to the target.
			if(SweepWithWallReflect(worldPosition, sweepDirection, 0, ref distanceToTarget))
			{
				m_currentDirection = sweepDirection;
			}

			m_circleCollider.enabled = true;
			yield return null;
		}
		

		if(m_currentTarget == null)
		{
			// If no sweep path reached a target, aim straight at the selector's pick; a null pick
			// makes Attack do nothing.
			SetDirectTarget(m_targetselector.Picktarget());
		}

		Attack();
	}

	bool SweepWithWallReflect(Vector3 worldPosition, Vector3 direction, int reflectCount, ref float cumulativeDistance, Collider2D colliderToIgnore = null)
	{
		// The collider just bounced off is disabled for the next cast, because a cast starting on
		// its surface would hit it again at once.
		if(colliderToIgnore != null)
			colliderToIgnore.enabled = false; //ignore this in the physics check, we've already encountered it
	     
		LayerMask avoidableObjectLayerMask = LayerMask.GetMask("Hero", "Enemy","Wall", "Terrain");
		RaycastHit2D hit = Physics2D.CircleCast(worldPosition, m_circleCollider.radius, direction, Mathf.Infinity, avoidableObjectLayerMask);

		if(colliderToIgnore != null)
			colliderToIgnore.enabled = true;

		//Hit Nothing, this is a likely outcome
		if(hit.collider == null)
			return false;

		//Accounts for the fact it's sweeping with a circle collider, which has rounded edges
		//Ray Y
		// \ /
		//   O
		cumulativeDistance += hit.distance;

		//Found Target
		List<GameObject> potentialTargets = m_targetselector.GetPotentialTargets();
		if(potentialTargets.Contains(hit.collider.gameObject))
		{
			// Distances add up over bounces, so a target reached after reflections is compared by
			// its full path length.
			if(cumulativeDistance <= m_distanceToTarget)
			{
				m_currentTarget = hit.collider.gameObject;
				m_distanceToTarget = cumulativeDistance;
				return true;
			}

			return false;
		}

		//Is not a target, reflect it
		reflectCount++;
		if(reflectCount > m_maxReflections)
			return false;

		Vector3 hitNormal = hit.normal;
		float dot = Vector3.Dot(direction, hitNormal);
		// This is a mirror reflection, r = d - 2(d·n)n. Moving along (1,0) into a normal of (-1,0)
		// gives dot -1 and turns the path to (-1,0). Anything not in the target list, including
		// other characters, is bounced the same way.
		Vector3 reflectedDirection = (-2.0f * dot * hitNormal) + direction;

		if(m_drawDebug)
		{
			Debug.DrawLine((Vector3)hit.point - direction, hit.point, m_currentDebugColor, m_debugLineDuration);
			Debug.DrawLine(hit.point, (Vector3)hit.point + reflectedDirection, Color.blue, m_debugLineDuration);
		}

		colliderToIgnore = hit.collider;
		return SweepWithWallReflect(hit.point, reflectedDirection, reflectCount, ref cumulativeDistance, colliderToIgnore);
	}

	void SetDirectTarget(GameObject target)
	{
		m_currentTarget = target;
		if(m_currentTarget == null)
			return;
		Vector3 directionToTarget = m_currentTarget.transform.position - transform.position;
		directionToTarget.Normalize();
		m_currentDirection = directionToTarget;
	}

	void Attack()
	{	
		if(m_currentTarget == null)
		{
			DoNothing();
			return;
		}	

		// Power is drawn between m_minPower and m_maxPower and multiplied by 100 at launch, so 20
		// becomes 2000.
		float attackPower = Random.Range(m_minPower, m_maxPower);
		//Accuracy
		float accuracyBias = Utility.GetRandomSignedBias(m_accuracyScalar);
		// The miss angle is m_maxMissAngle times a signed random bias from m_accuracyScalar,
		// applied about Game.UP_AXIS to the chosen direction.
		float maxMissAngle = m_maxMissAngle * accuracyBias;
		Quaternion angleRotation = Quaternion.AngleAxis(maxMissAngle, Game.UP_AXIS);
		Vector3 attackDirection = angleRotation * m_currentDirection; //where the projectile will actually fire

		if(m_drawDebug)
		{
			Quaternion minAngleRotation = Quaternion.AngleAxis(-m_maxMissAngle, Game.UP_AXIS);
			Quaternion maxAngleRotation = Quaternion.AngleAxis(m_maxMissAngle, Game.UP_AXIS);
			Vector3 minAttackDir = minAngleRotation * m_currentDirection;
			Vector3 maxAttackDir = maxAngleRotation * m_currentDirection;
			Debug.DrawLine(transform.position, transform.position + (minAttackDir * 2.0f), Color.cyan, m_debugLineDuration);
			Debug.DrawLine(transform.position, transform.position + (maxAttackDir * 2.0f), Color.cyan, m_debugLineDuration);
			Debug.DrawLine(transform.position, transform.position + (m_currentDirection * (attackPower/10.0f)), Color.green, m_debugLineDuration);
			Debug.DrawLine(transform.position, transform.position + (attackDirection * (attackPower/10.0f)), Color.magenta, m_debugLineDuration);
		}

		//Check for AISelectedCondition
		if(m_finishedCondition == AISelectedCondition.WhenAttackLaunched)
		{
			ActionSelected();
		}
		
		float waitTime = GetRandomDelayTime();
		StartCoroutine(WaitToPerfromAttack(waitTime, attackDirection, attackPower));
	}

	IEnumerator WaitToPerfromAttack(float waitTime, Vector3 attackDirection, float power)
	{
		yield return new WaitForSeconds(waitTime);
		m_flickAttack.LaunchAttack(attackDirection, power*100.0f); //Clamped internally
		// Listening starts only after launch, so the next OnStopMoving event ends the turn.
		m_eventResponder.StartListening(GameEventTrigger.OnStopMoving, OnAttackFinished);
	}

	//When Attacks are resolved, also ends the AI's turn, will only end the AI's turn once 
	void OnAttackFinished(GameObject sender = null, GameEventArgs eventArgs = null)
	{
		// ActionSelected clears its callback after invoking it, so in the WhenAttackLaunched case
		// only ActionFinished has anything left to fire here.
		if(m_finishedCondition == AISelectedCondition.AfterPucksStop)
		{
			ActionSelected(); //is really ActionSelected, but we're waiting till now to actually select them
		}

		ActionFinished();
		m_eventResponder.StopListening(GameEventTrigger.OnStopMoving, OnAttackFinished);
	}	
}
