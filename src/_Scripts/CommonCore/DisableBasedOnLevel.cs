/*
 * In Awake, deactivates this object when the player's current room, or highest unlocked room,
 * falls in [m_minLevel, m_maxLevel). In the editor this check runs only when m_activeInEditor is
 * set.
 */
using UnityEngine;

public class DisableBasedOnLevel : MonoBehaviour {
    public enum DisableType
    {
        CurrentLevel,
        MaxLevel

    }
    public DisableType m_levelType;

    public int m_minLevel;
    public int m_maxLevel;
    public bool m_activeInEditor;

    void Awake()
    {
        if (Application.isEditor && !m_activeInEditor)
        {
            return;
        }
        PlayerInfo playerInfo = PlayerInfo.Get();
        int level;
        if(m_levelType == DisableType.CurrentLevel)
        {
            level = playerInfo.currentRoom;;
        }
        else if(m_levelType == DisableType.MaxLevel)
        {
            level = playerInfo.m_maxRoomUnlocked;
        }
        else
        {
            return;
        }
        
        // The lower bound is inclusive and the upper exclusive: with min 3 and max 5, rooms 3 and
        // 4 disable the object and room 5 does not.
        if(level >= m_minLevel && level < m_maxLevel)
        {
           
            gameObject.SetActive(false);

        }

    }

}
