/*
 * One difficulty band: from m_minLevel upward, enemy stats and gold grow exponentially with the
 * number of levels past the band's start.
 */
using UnityEngine;

public class RoomBalanceValues : MonoBehaviour
{
	public int m_minLevel = 0;
	[Header ("X = Base, Y = Exponent, Value = X * (Y ^ level)")]
	public Vector2 m_enemyStatScale = Vector2.zero;
	public Vector2 m_goldEarnedScale = Vector2.zero;

	[Header ("Expected Milestones")]
	public int m_idealNumberOfHeroes = 0;

	public int ScaleEnemyStat(int roomLevel, int value)
	{

		// The level counts from the start of the band, so a band's first room uses exactly X.
		// Example: X 1, Y 1.1, two levels in, difficulty 1 and value 20 give 24.2, which the int
		// overload truncates to 24.
		int level = roomLevel - m_minLevel;
		
		float currentDifficulty = 1.0f;
		Room room = Room.Get ();
		if (room != null)
		{
			// When there is no Room, difficulty stays at 1.
			currentDifficulty = Room.Get().baseDifficulty;
		}
		
		return (int)(m_enemyStatScale[0] * Mathf.Pow(m_enemyStatScale[1], level) * currentDifficulty * value);

	}

	public float ScaleEnemyStat(int roomLevel, float value)
	{
		
		int level = roomLevel - m_minLevel;

		float currentDifficulty = 1.0f;
		Room room = Room.Get ();
		if (room != null)
		{
			currentDifficulty = Room.Get().baseDifficulty;
		}

		return m_enemyStatScale[0] * Mathf.Pow(m_enemyStatScale[1], level) * currentDifficulty * value;
		
	}
	
	public int GetGoldEarned(int roomLevel)
	{
		int level = roomLevel - m_minLevel;
		
		return (int)(m_goldEarnedScale[0] * Mathf.Pow(m_goldEarnedScale[1], level));		
	}

	public int GetIdealNumberOfHeroes()
	{
		return m_idealNumberOfHeroes;
	}
}
