using UnityEngine;

// A node of the tower that TowerSegment lays out: a door (DoorLoadLevel, DoorLoadNotification)
public class TowerNode : MonoBehaviour
{
}
