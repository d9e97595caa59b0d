/*
 * Builds one vertical section of a spiral tower: a door node per room, placed on a helix, plus a
 * platform and stairs for each node position. Spacing and counts come from the ClimbTower
 * singleton, and door kinds come from RoomLoader by room index. CreateTowerDetails must run before
 * LayoutSegment, because door creation indexes m_detailsGroups by node count and shows or hides
 * the matching group. A negative segment index hides the whole segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TowerSegment : MonoBehaviour 
{
	public int segmentIndex
	{
		get{ return m_segmentIndex; }set{ m_segmentIndex = value; }	
	}

	[Header ("Parts")]
	public DoorLoadLevel m_doorPrefab;
	public DoorLoadLevel m_bossDoorPrefab;
	public DoorLoadLevel m_lockedDoorPrefab;
	public DoorLoadNotification m_endDoorPrefab;
	public GameObject m_platformPrefab;
	public GameObject[] m_stairPrefabs;
	private int m_segmentIndex;
	private List<TowerNode> m_towerNodes = new List<TowerNode>();
	private List<GameObject> m_towerDetails = new List<GameObject>();
	private List<GameObject> m_detailsGroups = new List<GameObject>();

	void Start () 
	{
	}
	
	void Update () 
	{
	}

	private void ClearSegment()
	{
		foreach (TowerNode node in m_towerNodes)
		{
			Destroy (node.gameObject);
		}
		m_towerNodes.Clear ();
	}

	public void LayoutSegment()
	{
		if (segmentIndex < 0)
		{
			// Hides the segment instead of building it, so pooled segments can be parked.
			this.gameObject.SetActive (false);
			return;
		}

		ClimbTower climb = ClimbTower.Get ();

		this.gameObject.SetActive (true);

		float degrees = climb.degreesBetweenNodes;
		float height = climb.eleveationBetweenNodes;
		float towerPartHeight = climb.heightFromLastNode;
		float deadzone = climb.degreesForPlatformDeadzone;

		int nodesPerSegment = climb.nodesPerSegment;
		int stairsPerNode = climb.stairsBetweenNodes;
		int activeSegments = climb.activeSegmentCount;

		float deltaY = climb.segmentHeight * m_segmentIndex;

		this.transform.position = new Vector3 (0, deltaY, 0);

		// Create nodes
		int startingNode = m_segmentIndex * nodesPerSegment;
		int endingNode = startingNode + nodesPerSegment;
		CreateDoorNodesFromRoomLoader (startingNode, endingNode);

		// Position Nodes
		for (int i = 0, c = m_towerNodes.Count; i < c; i++)
		{
			float currentDegrees = -degrees * i;
			float yHeight = height * i;
			TowerNode node = m_towerNodes[i];

			// The pivot is the world origin, and the segment sits at x = z = 0, so the axis runs
			// through the tower centre.
			node.transform.RotateAround (Vector3.zero, Vector3.up, currentDegrees);
			Vector3 currentPosition = node.transform.localPosition;
			currentPosition.y += yHeight;
			node.transform.localPosition = currentPosition;
		}
	}

	public void CreateTowerDetails()
	{
		ClimbTower climb = ClimbTower.Get ();

		float degrees = climb.degreesBetweenNodes;
		float height = climb.eleveationBetweenNodes;
		float towerPartHeight = climb.heightFromLastNode;
		float deadzone = climb.degreesForPlatformDeadzone;

		int nodesPerSegment = climb.nodesPerSegment;
		int stairsPerNode = climb.stairsBetweenNodes;
		int activeSegments = climb.activeSegmentCount;

		// Position Nodes
		for (int i = 0; i < climb.nodesPerSegment; i++)
		{
			float currentDegrees = -degrees * i;
			float yHeight = height * i;

			GameObject detailGroup = new GameObject("DetailGroup_" + i);
			Transform groupT = detailGroup.transform;
			groupT.SetParent (this.transform);
			groupT.localPosition = Vector3.zero;
			m_detailsGroups.Add (detailGroup);

			GameObject plat = GameObject.Instantiate (m_platformPrefab, groupT, false);
			this.m_towerDetails.Add (plat);
			plat.name = "Platfrom_" + i;
			plat.transform.RotateAround (Vector3.zero, Vector3.up, currentDegrees);
			Vector3 currentPosition = plat.transform.localPosition;
			currentPosition.y += yHeight;
			plat.transform.localPosition = currentPosition;

			// Stair angles run from currentDegrees + deadzone/2 across degrees - deadzone.
			float minDegrees = currentDegrees + (deadzone / 2.0f);
			float maxDegrees = degrees - deadzone;
			float maxSpecifiedDegrees = minDegrees + maxDegrees;

			int heightBuffer = stairsPerNode + 2;

			// Divides by stairs + 2 to leave a margin at each end, e.g. height 4 with 2 stairs
			// gives offset 1, so stairs for node 1 (yHeight 4) span heights 1 to 3.
			float heightOffset = height / heightBuffer;

			float eHeight = yHeight - heightOffset;

			float sHeight = yHeight - height + heightOffset;

			for (int j = 0; j < stairsPerNode; j++)
			{
				// The int overload of Random.Range excludes the upper bound, so every prefab index
				// is valid.
				int rand = UnityEngine.Random.Range (0, m_stairPrefabs.Length);
				GameObject stairs = GameObject.Instantiate (m_stairPrefabs [rand], groupT, false);
				this.m_towerDetails.Add (stairs);
				stairs.name = "Stair_" + i + " " + height;
				// Stairs are spread evenly from start to end; a single stair sits at the midpoint.
				float percent = stairsPerNode > 1 ? (float)j / (float)(stairsPerNode - 1) : 0.5f;
				float lerpDegree = Mathf.Lerp (minDegrees, maxSpecifiedDegrees, percent);
				float lerpHeight = Mathf.Lerp (sHeight, eHeight, percent);
				stairs.transform.RotateAround (Vector3.zero, Vector3.up, lerpDegree);
				Vector3 stairPosition = stairs.transform.localPosition;
				stairPosition.y += lerpHeight;
				stairs.transform.localPosition = stairPosition;
			}
		}
	}

	private void CreateDoorNodesFromRoomLoader(int startIndex, int endIndex)
	{
		ClearSegment ();

		for (int roomIndex = startIndex; roomIndex < endIndex; roomIndex++)
		{
			RoomLoader rl = RoomLoader.Get ();
			RoomLoader.DoorType type = rl.GetDoorType (roomIndex);
			switch (type)
			{
			case RoomLoader.DoorType.Boss:
				{
					GameObject node = GameObject.Instantiate (m_bossDoorPrefab.gameObject, transform, false);
					DoorLoadLevel door = node.GetComponent<DoorLoadLevel> ();
					door.SetRoomIndex (roomIndex);
					// Count before Add is this node's position in the segment, matching
					// DetailGroup_i.
					m_detailsGroups [m_towerNodes.Count].SetActive (true);
					m_towerNodes.Add(door);
				}
				break;
			case RoomLoader.DoorType.Normal:
				{
					GameObject node = GameObject.Instantiate (m_doorPrefab.gameObject, this.transform, false);
					DoorLoadLevel door = node.GetComponent<DoorLoadLevel> ();
					door.SetRoomIndex (roomIndex);
					m_detailsGroups [m_towerNodes.Count].SetActive (true);
					m_towerNodes.Add(door);
				}
				break;
			case RoomLoader.DoorType.Last:
				{
					// The last door gets no room index and is stored as a TowerNode like the other
					// doors.
					GameObject node = GameObject.Instantiate (m_endDoorPrefab.gameObject, transform, false);
					DoorLoadNotification door = node.GetComponent<DoorLoadNotification> ();
					m_detailsGroups [m_towerNodes.Count].SetActive (true);
					m_towerNodes.Add(door);
				}
				break;
			case RoomLoader.DoorType.None:
			case RoomLoader.DoorType.Locked:
				{
					GameObject node = GameObject.Instantiate (m_lockedDoorPrefab.gameObject, this.transform, false);
					DoorLoadLevel door = node.GetComponent<DoorLoadLevel> ();
					door.SetRoomIndex (-1);
					m_detailsGroups [m_towerNodes.Count].SetActive (false);
					m_towerNodes.Add (door);
				}
				break;
			}
		}
	}
}
