/*
 * Builds a level-select scene by hand (player info, room loader, camera boom and a tower made from
 * a segment prefab) and taps doors with simulated touches. The taps check which door changes the
 * current room, plays the door zoom, shows a notice or loads a room. Room scenes are registered
 * with the engine and built by BuildRoom, which records the last loaded name and counts loads. The
 * test can then tell when a room loads and how often. Later steps check stair placement, reward
 * rolls, restart and door ticks.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class TowerTests
{
	public TowerTests() { Engine.Reset(); }

	/// <summary>
	/// The last room scene built and how many have been built; they stay unset and zero until a
	/// registered scene loads.
	/// </summary>
	string m_loaded;
	int m_loads;

	// A room's scene: its Room with two rewards and the RoomLoader its menus use
	void BuildRoom(string name)
	{
		m_loaded = name;
		m_loads++;
		// Each room has a gold reward rolled between 20 and 30 and exactly one healing potion.
		new GameObject("Room").AddComponent<Room>().m_rewards = new[] { new Room.RoomReward { rewardId = "Gold", minAmount = 20, maxAmount = 30 },
			new Room.RoomReward { rewardId = "HealingPotion", minAmount = 1, maxAmount = 1 } };
		new GameObject("RoomLoader").AddComponent<RoomLoader>();
	}

	static DoorLoadLevel DoorPrefab(string name)
	{
		GameObject door = Engine.Prefab(name);
		// Each door prefab gets a touch responder, plus a child with a 0.5 radius sphere collider
		// in the TouchCollision layer for taps to hit; the end door is built the same way.
		door.AddComponent<TouchResponder>().m_blockingMode = TouchResponder.BlockingMode.BlocksOnHandle;
		GameObject touch = Engine.Prefab("Touch", door);
		touch.layer = LayerMask.NameToLayer("TouchCollision");
		touch.AddComponent<SphereCollider>().radius = 0.5f;
		door.transform.localPosition = new Vector3(0, 0, -3);
		return door.AddComponent<DoorLoadLevel>();
	}

	// The level select scene: PlayerInfo (4 rooms, 3 unlocked, at room 2), RoomLoader with its TransitionDelegate on the
	// camera boom, and the tower laid out from a segment prefab, as the scene sets them
	ClimbTower BuildTower()
	{
		// n is declared inside the loop, so each registered builder captures its own name;
		// capturing i instead would leave every builder loading the last value of i.
		for (int i = 0; i < 4; i++) { string n = "Room" + i; Engine.RegisterScene(n, () => BuildRoom(n)); }
		new GameObject("TouchSceneQuery").AddComponent<TouchSceneQuery>().m_touchRadius = 0.2f;
		GameObject inventory = new GameObject("InventoryManager");
		new GameObject("Hero0").AddComponent<HeroItem>().transform.SetParent(inventory.transform);
		inventory.AddComponent<InventoryManager>();
		GameObject player = new GameObject("PlayerInfo");
		player.AddComponent<HeroParty>();
		PlayerInfo info = player.AddComponent<PlayerInfo>();
		// Three rooms are unlocked and the player is at room 2, so room 3 is the next door and
		// room 0 is two steps back.
		info.m_maxRoomUnlocked = 3;
		info.m_currentRoom = 2;

		RoomLoader loader = new GameObject("RoomLoader").AddComponent<RoomLoader>();
		loader.m_rooms.AddRange(new[] { "Room0", "Room1", "Room2", "Room3" });
		loader.m_numberOfTutorialLevels = 0;
		GameObject boom = new GameObject("CameraBoom");
		GameObject cam = new GameObject("Camera");
		cam.tag = "MainCamera";
		cam.transform.SetParent(boom.transform);
		cam.transform.localPosition = new Vector3(0, 0, -10);
		cam.AddComponent<Camera>();
		Animator zoom = boom.AddComponent<Animator>();
		zoom.states.Add("CameraDoorZoomIn");
		loader.m_roomTransition = boom.AddComponent<TransitionDelegate>();

		TowerSegment segment = Engine.Prefab("TowerSegment").AddComponent<TowerSegment>();
		segment.m_doorPrefab = DoorPrefab("Door");
		segment.m_bossDoorPrefab = DoorPrefab("BossDoor");
		segment.m_lockedDoorPrefab = DoorPrefab("LockedDoor");
		GameObject end = Engine.Prefab("EndDoor");
		end.AddComponent<TouchResponder>();
		GameObject endTouch = Engine.Prefab("Touch", end);
		endTouch.layer = LayerMask.NameToLayer("TouchCollision");
		endTouch.AddComponent<SphereCollider>().radius = 0.5f;
		end.transform.localPosition = new Vector3(0, 0, -3);
		segment.m_endDoorPrefab = end.AddComponent<DoorLoadNotification>();
		GameObject window = Engine.Prefab("ComingSoon");
		Engine.Prefab("Panel", window).AddComponent<Animator>().states.Add("NotificationIn");
		segment.m_endDoorPrefab.m_notificationWindow = window;
		segment.m_platformPrefab = Engine.Prefab("Platform");
		segment.m_stairPrefabs = new[] { Engine.Prefab("Stair") };

		GameObject towerObject = new GameObject("ClimbTower");
		towerObject.AddComponent<TouchResponder>();
		ClimbTower tower = towerObject.AddComponent<ClimbTower>();
		tower.m_nodesPerSegment = 6;
		tower.m_eleveationBetweenNodes = 0.8f;
		// Segment height is nodes times spacing: 6 × 0.8 = 4.8.
		tower.m_segmentHeight = 4.8f;
		tower.m_cameraBoomTransform = boom.transform;
		tower.m_openDoorAnimator = zoom;
		tower.m_segmentPrefab = segment;
		Engine.Frame();
		return tower;
	}

	/// <summary>
	/// First throws when no node of type T matches, so a missing door fails the test at the lookup.
	/// </summary>
	static T Door<T>(System.Func<T, bool> which) where T : TowerNode
	{
		return Object.FindObjectsOfType<T>().First(which);
	}

	static void Tap(Component door)
	{
		// The door's world position is projected through the main camera, and Began and Ended are
		// fed on separate frames to make one tap.
		Vector3 p = Camera.main.WorldToScreenPoint(door.transform.position);
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
		{
			Engine.SetTouches(new Touch { position = new Vector2(p.x, p.y), phase = phase });
			Engine.Frame();
		}
	}

	// The tower opens at the current room; a tap on a door two steps away does nothing, the end door shows its notice,
	// a tap on the next door sets the current room and, once the door zoom's end event comes, loads that room's scene
	[Fact]
	public void TapOnTheNextDoorLoadsItsRoom()
	{
		ClimbTower tower = BuildTower();
		PlayerInfo info = PlayerInfo.Get();
		// The closest door is room 2, the current room set in BuildTower.
		Assert.Equal(2, tower.GetClosestDoor());
		Assert.Equal(new[] { -1, 0, 1, 2, 3 }, Object.FindObjectsOfType<DoorLoadLevel>().Select(d => d.m_roomIndex).Distinct().OrderBy(i => i));
		// with one stair between nodes, each stair stands halfway up to its node
		tower.m_stairsBetweenNodes = 1;
		TowerSegment built = Object.FindObjectsOfType<TowerSegment>().First();
		// Stairs built earlier are counted and skipped, so only the ones made by this extra
		// CreateTowerDetails call are checked.
		int before = built.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Stair_"));
		built.CreateTowerDetails();
		Transform[] stairs = built.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Stair_")).Skip(before).ToArray();
		Assert.Equal(6, stairs.Length);
		// Stair i should sit at 0.8·i − 0.4: stair 0 at −0.4, stair 1 at 0.4 and stair 5 at 3.6,
		// each within 0.001.
		Assert.All(stairs.Select((t, i) => t.localPosition.y - (0.8f * i - 0.4f)), d => Assert.InRange(d, -0.001f, 0.001f));

		Tap(Door<DoorLoadLevel>(d => d.m_roomIndex == 0));
		Assert.Equal(2, info.currentRoom);
		// With no zoom state, the far tap started no door opening.
		Assert.Null(tower.m_openDoorAnimator.currentState);

		Tap(Object.FindObjectOfType<DoorLoadNotification>());
		Animator notice = GameObject.Find("ComingSoon(Clone)").GetComponentInChildren<Animator>();
		Assert.Equal("NotificationIn", notice.currentState);
		Assert.Null(tower.m_openDoorAnimator.currentState);

		Tap(Door<DoorLoadLevel>(d => d.m_roomIndex == 3));
		Assert.Equal(3, info.currentRoom);
		Assert.Equal("CameraDoorZoomIn", tower.m_openDoorAnimator.currentState);
		// The room does not load on the tap itself, only once the transition ends.
		Assert.Null(m_loaded);
		// Calling EndTransition directly plays the part of the zoom animation's end event.
		RoomLoader.Get().m_roomTransition.EndTransition();
		Assert.Equal("Room3", m_loaded);
		// The same PlayerInfo is found after the scene load, so the room set by the tap carries
		// over.
		Assert.Same(info, PlayerInfo.Get());
		// the room's rewards roll within their ranges; its restart button loads the room again
		Engine.Frame();
		Room.RoomReward[] rewards = Room.Get().GenerateRewards();
		Assert.InRange(rewards[0].amount, 20, 30);
		Assert.Equal(1, rewards[1].amount);
		RoomLoader.Get().RestartRoom();
		// Two loads: one from the door, one from the restart.
		Assert.Equal(2, m_loads);
		Assert.Empty(Engine.Exceptions);

		// AddTicksOnDoors: doors numbered below the highest unlocked room get their tick and the finished material
		GameObject doors = new GameObject("Doors");
		Material done = new Material { name = "Finished" };
		// The doors are numbered 2 and 3 against a highest unlocked room of 3, so only door 2
		// counts as finished.
		foreach (string number in new[] { "2", "3" })
		{
			GameObject door = new GameObject("Door" + number);
			door.transform.SetParent(doors.transform);
			GameObject label = new GameObject("Number");
			label.transform.SetParent(door.transform);
			label.AddComponent<TextMesh>().text = number;
			label.AddComponent<MeshRenderer>();
			GameObject tick = new GameObject("Tick");
			tick.transform.SetParent(door.transform);
			tick.AddComponent<SpriteRenderer>().enabled = false;
		}
		doors.AddComponent<AddTicksOnDoors>().FinishedDoorTextMaterial = done;
		Engine.Frame();
		// Door2 comes first in both arrays: its tick is shown and its label gets Finished, while
		// Door3 keeps a hidden tick and its own material.
		Assert.Equal(new[] { true, false }, doors.GetComponentsInChildren<SpriteRenderer>().Select(s => s.enabled));
		Assert.Equal(new[] { "Finished", "" }, doors.GetComponentsInChildren<MeshRenderer>().Select(m => m.material.name));
	}
}
