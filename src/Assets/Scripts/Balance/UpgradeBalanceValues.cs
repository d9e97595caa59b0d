/*
 * Cost curve and time table for one upgrade, looked up by m_name.
 */
using UnityEngine;

public class UpgradeBalanceValues : MonoBehaviour
{
	[Header ("X = Base, Y = Exponent, Cost = X * level ^ Y)")]
	public Vector2 m_levelCost = Vector2.zero;
	public int[] m_levelTime = null;
	public bool m_zeroIndexed = false;

	public string m_name = string.Empty;

	public int GetLevelCost(int level)
	{
		if(m_zeroIndexed)
		{
			// Zero-indexed levels are shifted so that level 0 costs the same as level 1: X 100 and
			// Y 2 at level 0 give 100.
			level = level + 1;
		}

		return (int)(m_levelCost[0] * Mathf.Pow((float)level, m_levelCost[1]));
	}

	public int GetLevelTime(int level)
	{
		// Levels past the end of the table reuse its last entry: with three entries, level 5
		// returns the third.
		if(level >= m_levelTime.Length)
		{
			return m_levelTime[ m_levelTime.Length - 1 ];
		}

		return m_levelTime[level];
	}
}
