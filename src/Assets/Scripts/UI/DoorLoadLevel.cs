/*
 * A tower door that starts the move to its room when tapped. It registers a tap handler with a
 * TouchResponder on the same object and accepts taps only when this door is within one index of
 * the door ClimbTower reports as closest. It then sets the current room, starts the tower scroll
 * and asks RoomLoader to transition.
 */
using UnityEngine;
using TMPro;

public class DoorLoadLevel : TowerNode
{
    private TouchResponder m_touchResponder;

    private TextMeshPro m_text;

    [Tooltip("Direct room overide, If left at -1 it will use the ordering in the room loader")]
    public int m_roomIndex = -1;

    private void Awake()
    {
        m_text = GetComponentInChildren<TextMeshPro>(); 

        m_touchResponder = GetComponent<TouchResponder>();
        if (m_touchResponder != null)
        {
            m_touchResponder.RegisterAction(TouchEvent.Tapped, OnTouchReleased);
        }
    }

	void GoToLevel ()
    {
        // -1 means no index was assigned through SetRoomIndex or the inspector; in that case the
        // door only logs an error.
        if (m_roomIndex == -1)
        {
            Debug.LogError("DoorLoadLevel Can't GoToLevel because it doesn't have an index");
            return;
        }
        PlayerInfo.Get().SetCurrentRoomIndex(m_roomIndex);
        ClimbTower.Get().StartAutoScroll(m_roomIndex);
        RoomLoader.Get().TransitionToRoom();
    }

    void OnTouchReleased(Touch touch, TouchHandlerState handlerState)
    {
        if (handlerState.blocked)
            return;

        //Block times that are not the closest door.
        int closestIndex = ClimbTower.Get().GetClosestDoor();
        // With the closest door at 5, doors 4, 5 and 6 respond, and every other door ignores the
        // tap.
        if (m_roomIndex != closestIndex
            && m_roomIndex != closestIndex + 1
            && m_roomIndex != closestIndex - 1)
        {
            return;
        }

        handlerState.handled = true;
        GoToLevel();
    }

    public void SetRoomIndex( int roomIndex )
    {
        m_roomIndex = roomIndex;

        if( m_text != null )
        {
            // The label shows the 1-based number, so index 0 reads 1.
            m_text.text = ( m_roomIndex + 1 ).ToString();
        }
    }
}
