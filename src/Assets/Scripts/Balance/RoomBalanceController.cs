/*
 * Singleton holding room balance bands sorted by starting level. Each query picks the band for a
 * room level and lets that band compute the enemy stat scale, gold earned or ideal hero count. Get
 * finds or loads the instance and collects and sorts the bands on the first call.
 */
using UnityEngine;
using System.Collections.Generic;


public class RoomBalanceController : MonoBehaviour
{
	private List<RoomBalanceValues> m_values = new List<RoomBalanceValues>();
	
	private static RoomBalanceController s_instance = null;
	
	public static RoomBalanceController Get()
	{
		if(s_instance == null)
		{
			s_instance = GameObject.FindObjectOfType<RoomBalanceController>();
			
			if(s_instance == null)
			{
				s_instance = Resources.Load<RoomBalanceController>("RoomBalanceController");
			}
			
			s_instance.Initialize();
			
			return s_instance;
		}
		else
		{
			return s_instance;
		}
	}
	
	private void Initialize()
	{
		RoomBalanceValues[] valuesInChildren = GetComponents<RoomBalanceValues>();
		
		foreach(RoomBalanceValues values in valuesInChildren)
		{
			m_values.Add(values);
		}

		// The backward searches below depend on this ascending order by m_minLevel.
		m_values.Sort((RoomBalanceValues a, RoomBalanceValues b) => {return a.m_minLevel.CompareTo(b.m_minLevel);});
	}
	
	private void Awake()
	{
		Debug.LogError("Do not add a RoomBalanceController to the scene - it should exist in one place only: the RoomBalanceController prefab in the Resources folder!");
	}

	public int ScaleEnemyStat(int value)
	{
		int roomLevel = PlayerInfo.Get().currentRoom;
		int index = m_values.Count - 1;
		// Walks down from the highest band to the last one whose m_minLevel is at or below the
		// room level, stopping at index 0 for rooms below every band. Example: bands starting at
		// 0, 10 and 20 with room 15 stop at index 1.
		for(; roomLevel < m_values[index].m_minLevel && index > 0; --index)	{}

		return m_values[index].ScaleEnemyStat(roomLevel, value);
	}

	public float ScaleEnemyStat(float value)
	{
		int roomLevel = PlayerInfo.Get().currentRoom;
		int index = m_values.Count - 1;
		for(; roomLevel < m_values[index].m_minLevel && index > 0; --index)	{}

		return m_values[index].ScaleEnemyStat(roomLevel, value);
	}

	public int GetGoldEarned()
	{
		// Uses the current room from PlayerInfo.
		return GetGoldEarned(PlayerInfo.Get().currentRoom);
	}

	public int GetGoldEarned(int roomLevel)
	{
		int index = m_values.Count - 1;
		for(; roomLevel < m_values[index].m_minLevel && index > 0; --index)	{}
		
		return m_values[index].GetGoldEarned(roomLevel);		
	}

	public int GetIdealNumberOfHeroes(int roomLevel)
	{
		int index = m_values.Count - 1;
		for(; roomLevel < m_values[index].m_minLevel && index > 0; --index)	{}
		
		return m_values[index].GetIdealNumberOfHeroes();
	}
}
