using System.Collections.Generic;
using UnityEngine;

// Holds the rewards won in the room, for the victory panel
public class RewardPanel : MonoBehaviour
{
    private List<Room.RoomReward> m_rewards = new List<Room.RoomReward>();

    public List<Room.RoomReward> rewards
    {
        get { return m_rewards; }
    }

    public void AddReward(Room.RoomReward reward)
    {
        m_rewards.Add(reward);
    }
}
