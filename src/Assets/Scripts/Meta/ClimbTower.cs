/*
 * Scene singleton that moves a camera boom around and up a spiral tower according to one climb
 * value measured in doors. Each unit of that value turns the boom by -degreesBetweenNodes about Y
 * and raises it by elevationBetweenNodes. Drags move it directly, fast flicks start a scroll whose
 * speed decays, and auto-scroll eases to a target door. A fixed pool of segments in a linked list
 * is recycled from end to end as the climb value crosses segment boundaries. Start registers touch
 * handlers, builds the segments, jumps to the current room, then may auto-scroll to the next one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ClimbTower : MonoBehaviour
{
	public static ClimbTower Get() { return s_instance; }

	[Header("Layout")]
	public float m_degreesBetweenNodes = 60.0f;
	public float m_eleveationBetweenNodes = 0.2f;
	public float m_heightFromLastNode = 0.5f;
	public float m_degreesForPlatformDeadzone = 10f;
	public int m_nodesPerSegment = 7;
	public int m_stairsBetweenNodes = 3;
	public int m_activeSegmentCount = 5;
	public float m_segmentHeight = 4.8f; 

	public float m_climbSpeedScale = 0.1f;
	/// <summary>
	/// Elevation and rotation limits are for the last unlocked door (unlockedRooms - 1), while
	/// maxProgress, which JumpToHeight clamps to, is unlockedRooms.
	/// </summary>
	public float maxElevation { get {return (PlayerInfo.Get().unlockedRooms - 1) * m_eleveationBetweenNodes;} }
	public float maxRotation { get {return (PlayerInfo.Get().unlockedRooms - 1) * m_degreesBetweenNodes;} }
	public float maxProgress { get {return PlayerInfo.Get().unlockedRooms; } }
	[Header("Climb")]
	public Transform m_cameraBoomTransform;

	public EasingFunctions.EasingMethod m_autoScrollEaseMethod = EasingFunctions.EasingMethod.Sinusoidal;
	public float m_autoScrollDuration = 2f;
	/// <summary>
	/// Normalized 0..1 progress of an auto-scroll; negative means none is running.
	/// </summary>
	private float m_autoScrollProgress = -1f;
	private float m_autoScrollStart;
	private float m_autoScrollTarget;
	private float m_autoScrollCurrentDuration;

	public float m_fastScrollVelocityThreshold = 3000f;
	public float m_fastScrollVelocityScalar = 0.002f;
	public float m_fastScrollVelocityMax = 30f;
	public float m_fastScrollVelocityDecay = 10f;
	private float m_fastScrollCurrentVelocity = -1f;
	private bool m_isFastScrolling;

	/// <summary>
	/// Climb position in door units: door n sits at the value n.
	/// </summary>
	private float m_climbProgress;
	private EasingFunctions.EasingFunction m_easingFunction;

	public TouchResponder m_touchResponder;
	
	/// <summary>
	/// Floor of progress over doors per segment; progress 15 with 7 nodes per segment is segment 2.
	/// </summary>
	public int currentSegmentIndex {get {return Mathf.FloorToInt(m_climbProgress / m_nodesPerSegment);}}
	public float degreesBetweenNodes { get {return m_degreesBetweenNodes;} }
	public float eleveationBetweenNodes { get {return m_eleveationBetweenNodes;} }
	public float heightFromLastNode { get {return m_heightFromLastNode;} }
	public float degreesForPlatformDeadzone { get {return m_degreesForPlatformDeadzone;} }
	public int nodesPerSegment { get {return m_nodesPerSegment;} }
	public int stairsBetweenNodes { get {return m_stairsBetweenNodes;} }
	public int activeSegmentCount { get {return m_activeSegmentCount;} }
	public float segmentHeight { get {return m_segmentHeight;} }

	[Header("Parts")]
	public TowerSegment m_segmentPrefab;
	public GameObject m_basePrefab;

	private List<TowerNode> m_towerNodes = new List<TowerNode>();
	private LinkedList<TowerSegment> m_activeSegments = new LinkedList<TowerSegment>();

	[Header("Animators")]
	public Animator m_openDoorAnimator;

	private static ClimbTower s_instance;

	void Start()
	{
		// A second instance destroys its own GameObject and leaves the first one registered.
		if(s_instance != null) {
			Debug.LogError("Can't have more than instance of ClimbTower, please removing one from the scene");
			Destroy(gameObject);
			return;
		}

		s_instance = this;

		if(m_touchResponder == null) {
			m_touchResponder = GetComponent<TouchResponder>();
		}
		m_touchResponder.RegisterAction(TouchEvent.Down, OnTouchDown);
		m_touchResponder.RegisterAction(TouchEvent.Dragged, OnTouchMoved);
		m_touchResponder.RegisterAction(TouchEvent.DragEnd, OnFastDrag);

		ReloadTower();
		
		// Created after ReloadTower, which is fine because only Update's auto-scroll uses it.
		m_easingFunction = EasingFunctions.Create(m_autoScrollEaseMethod);

		PlayerInfo playerInfo = PlayerInfo.Get();

		// Auto-scrolls only when the player has moved exactly one room ahead of the current room.
		if(playerInfo.nextRoom > 0 && playerInfo.currentRoom == playerInfo.nextRoom-1) {
			StartAutoScroll(playerInfo.nextRoom);
		}
	}

	void Update()
	{
		if(m_autoScrollProgress >= 0) {
			// Advances by frame time over duration; with 2 s and a 0.5 s frame this adds 0.25.
			m_autoScrollProgress += Time.deltaTime / m_autoScrollCurrentDuration;
			float p = m_easingFunction.InOut(m_autoScrollProgress);
			float height = Mathf.Lerp(m_autoScrollStart, m_autoScrollTarget, p);

			PlayerInfo playerInfo = PlayerInfo.Get();

			// On finishing, the current room becomes the rounded door, and the boom still moves to
			// this frame's height.
			if(m_autoScrollProgress >= 1.0f) {
				StopAutoScroll();

				playerInfo.SetCurrentRoomIndex(GetClosestDoor());
			}

			JumpToHeight(height);
		}
		else if(m_isFastScrolling) {
			// Speed is in door units per second, clamped to ±m_fastScrollVelocityMax.
			float speed = Mathf.Clamp(m_fastScrollCurrentVelocity, -m_fastScrollVelocityMax, m_fastScrollVelocityMax);
			float height = m_climbProgress + speed * Time.deltaTime;
			
			JumpToHeight(height);

			float speedAbs = m_fastScrollVelocityDecay * Time.deltaTime;

			// Decay moves the velocity toward zero by decay × frame time. For example, 12 with
			// decay 10 and a 0.1 s frame becomes 11. It stops once a step would reach or cross
			// zero.
			if(Mathf.Abs(m_fastScrollCurrentVelocity) - speedAbs <= 0) {
				StopFastScroll();
			} else {
				if(m_fastScrollCurrentVelocity < 0) {
					speedAbs *= -1;
				}

				m_fastScrollCurrentVelocity -= speedAbs;
			}
		}
	}

	#region LayoutTower
	private void ReloadTower()
	{
		// Segments must exist before the jump, because JumpToHeight recycles them.
		InsertInformationNodes();
		BuildTowerSegments();
		JumpToCurrentDoor();
	}
    #endregion

	#region Public Interface

	/// <summary>
	/// A negative duration means use the inspector default m_autoScrollDuration.
	/// </summary>
	public void StartAutoScroll(int doorTarget, float duration = -1)
	{
		if(duration < 0) {
			m_autoScrollCurrentDuration = m_autoScrollDuration;
		} else {
			m_autoScrollCurrentDuration = duration;
		}

		m_autoScrollProgress = 0;
		m_autoScrollStart = m_climbProgress;
		m_autoScrollTarget = doorTarget;
	}

	public void StopAutoScroll()
	{
		m_autoScrollProgress = -1;
	}

	public void StartFastScroll(float startSpeed)
	{
		m_fastScrollCurrentVelocity = startSpeed;
		m_isFastScrolling = true;
	}

	public void StopFastScroll()
	{
		m_isFastScrolling = false;
		m_fastScrollCurrentVelocity = 0;
	}
	#endregion

	#region Touch Callbacks
	private void OnTouchDown(Touch touch, TouchHandlerState handlerState)
	{
		if(m_isFastScrolling) {
			StopFastScroll();
			// A touch that stops a fast scroll is marked handled so it does not also act as a new
			// press.
			handlerState.handled = true;
		}
	}

	private void OnTouchMoved(Touch touch, TouchHandlerState handlerState)
	{
		Vector2 moveDelta = touch.deltaPosition;

		// Dragging down or left climbs. For example, dy = -20 with scale 0.1 and a 0.016 s frame
		// adds 0.032.
		JumpToHeight(m_climbProgress + m_climbSpeedScale * (-moveDelta.y - moveDelta.x) * Time.deltaTime);
	}

	private void OnFastDrag(Touch touch, TouchHandlerState handlerState)
	{
		Vector2 delta = touch.position - handlerState.startPosition;

		float dir = 1;

		// The larger axis of the whole drag picks the direction: a positive delta (right or up)
		// descends, anything else climbs.
		if(Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
			if(delta.x > 0)
				dir = -1;
		} else {
			if(delta.y > 0)
				dir = -1;
		}

		// Screen distance is scaled by TouchSceneQuery.pixelScalar and divided by the drag
		// duration. For example, 5000 clears the 3000 threshold and starts at 5000 × 0.002 = 10
		// doors per second.
		float distance = delta.magnitude * TouchSceneQuery.pixelScalar;
		float linearVelocity = distance / handlerState.duration;

		if(linearVelocity > m_fastScrollVelocityThreshold) {
			handlerState.handled = true;
			StartFastScroll(linearVelocity * m_fastScrollVelocityScalar * dir);
		}
	}
    #endregion

	#region Movement

	private void JumpToHeight(float height)
	{
		// The segment index is read before the clamp so the change in segment can be measured
		// afterward.
		int initialSegmentIndex = currentSegmentIndex;

		m_climbProgress = Mathf.Clamp(height, 0, maxProgress);
		float rotationTarget = -m_degreesBetweenNodes * m_climbProgress;
		float elevationTarget = m_eleveationBetweenNodes * m_climbProgress;

		var pos = m_cameraBoomTransform.position;
		pos.y = elevationTarget;
		m_cameraBoomTransform.position = pos;
		m_cameraBoomTransform.rotation = Quaternion.AngleAxis(rotationTarget, Vector3.up);

		int segmentDelta = currentSegmentIndex - initialSegmentIndex;

		if(segmentDelta == 0)
            return;

		// Only a forward jump of activeSegmentCount or more re-indexes every segment; a backward
		// jump of any size goes through the loop one segment at a time.
		if(segmentDelta >= m_activeSegmentCount) {
            RebuildAllSegments();
        } else if(segmentDelta > 0) {
			for(int i = 0; i < segmentDelta; ++i) {
				// Moving up takes the lowest segment, numbers it one past the highest, moves it to
				// the back of the list and lays it out again.
				TowerSegment back = m_activeSegments.Last.Value;
				TowerSegment front = m_activeSegments.First.Value;

				m_activeSegments.RemoveFirst();

				front.segmentIndex = back.segmentIndex + 1;

				m_activeSegments.AddLast(front);

				front.LayoutSegment();
			}
		} else {
			for(int i = 0, j = Mathf.Abs(segmentDelta); i < j; ++i) {
				// Moving down mirrors this: the highest segment becomes one below the lowest and
				// goes to the front.
				TowerSegment back = m_activeSegments.Last.Value;
				TowerSegment front = m_activeSegments.First.Value;

				m_activeSegments.RemoveLast();

				back.segmentIndex = front.segmentIndex - 1;

				m_activeSegments.AddFirst(back);

				back.LayoutSegment();
			}
		}
    }

	private void RebuildAllSegments()
	{
		// Numbers the pool outward from the current segment, starting half the active count below.
		// With a count of 5 the list holds 6 segments, indexed current-2 to current+3.
		int segmentIndex = -(m_activeSegmentCount / 2);
		foreach(var segment in m_activeSegments) {
			segment.segmentIndex = currentSegmentIndex + segmentIndex;
			segment.LayoutSegment();

			segmentIndex += 1;
		}
	}
    #endregion

	#region Helpers

	#region Information Node
	private void InsertInformationNodes()
	{
	}
	#endregion
    
    #region Extra Door
	private void AddExtraDoor(int currentLevel)
	{
	}
	#endregion
    
	#region Construct Segment Geometry
	private void BuildTowerSegments()
	{
		float height = 0;

		// Builds activeSegmentCount + 1 segments (<=) stacked every segmentHeight.
		// RebuildAllSegments then renumbers them around the current segment, which is 0 at this
		// point because the climb value has not been set yet.
		for(int i = 0; i <= m_activeSegmentCount; ++i) {
			TowerSegment segment = Instantiate(m_segmentPrefab, transform);

			segment.transform.position = new Vector3(0, height, 0);
			segment.segmentIndex = i;

			m_activeSegments.AddLast(segment);

			height += m_segmentHeight;

			segment.CreateTowerDetails();
		}

		RebuildAllSegments();
	}

	private void LayoutAllNodes()
	{
		// For example, 13 unlocked rooms give ceil(14 / 7) = 2, and the <= loop then creates 3
		// segments.
		int segmentCount = Mathf.CeilToInt((float)(PlayerInfo.Get().unlockedRooms + 1) / m_nodesPerSegment);
		float height = 0;

		for(int i = 0; i <= segmentCount; ++i) {
			TowerSegment segment = Instantiate(m_segmentPrefab, transform);

			segment.transform.position = new Vector3(0, height, 0);

			height += m_segmentHeight;

			segment.CreateTowerDetails();
		}

		AddExtraDoor(m_towerNodes.Count);
	}

	
    #endregion
	public int GetClosestDoor()
	{
		// Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
		return Mathf.RoundToInt(m_climbProgress);
	}

	private void JumpToCurrentDoor()
	{
		int currentRoom = PlayerInfo.Get().currentRoom;
		JumpToHeight(currentRoom);
	}
    
	private void JumpToMaxUnlockedDoor()
	{
		int maxUnlockedRooms = PlayerInfo.Get().m_maxRoomUnlocked;
		JumpToHeight(maxUnlockedRooms);
	}
	#endregion

	public void EnterDoorAnimation()
	{
		m_openDoorAnimator.Play("CameraDoorZoomIn");
	}
}
