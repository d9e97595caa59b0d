/*
 * Ballistic AI that fires at m_maxTargets random points on a floor object, treating the floor's
 * scale as its size around its position. Each ranged-attack-finished event exhausts the character
 * and finishes the action.
 */
using UnityEngine;

public class AIRandomPositionBallistic : AIController
{
	public GameObject m_roomFloor;
	public int m_maxTargets = 1;


	private Vector2 m_minCoordinates;
	private Vector2 m_floorSize;

	private RangedAttack m_rangedAttack;

	public override void PerfomAction()
	{
		for(int currTarget = 0; currTarget < m_maxTargets; ++currTarget)
		{
			Vector3 aimPosition = GenerateCoordinates();
			m_rangedAttack.Shoot(aimPosition);
			m_eventResponder.StartListening(GameEventTrigger.OnRangedAttackFinished, RangedAttackFinished);
		
			// Only the first ActionSelected call in this loop invokes the callback, since the
			// callback is cleared after use.
			ActionSelected();
		}
	}
	

	Vector2 GenerateCoordinates()
	{
		GetFloorCoordinates();

		float x = (Random.value * m_floorSize.x);
		float y = (Random.value * m_floorSize.y);

		return new Vector2(m_minCoordinates.x + x, m_minCoordinates.y + y);
	}

	void GetFloorCoordinates()
	{
		// A floor at (0,0) with scale (10,6) gives a minimum corner of (-5,-3), so points fall
		// within x -5 to 5 and y -3 to 3.
		m_minCoordinates = m_roomFloor.transform.position - (m_roomFloor.transform.localScale/2.0f); //assume this is in the middle
		m_floorSize = m_roomFloor.transform.localScale;

		m_rangedAttack = GetComponent<RangedAttack>();

	}

	void RangedAttackFinished(GameObject sender = null, GameEventArgs eventArgs = null)
	{	
		m_character.Exhaust();
		m_eventResponder.StopListening(GameEventTrigger.OnRangedAttackFinished, RangedAttackFinished);
		ActionFinished();
	}
}
