using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BattleTests
{
	public BattleTests() { Engine.Reset(); }

	static BattleRoom Begin()
	{
		BattleRoom room = BattleRoom.Load();
		room.Begin();
		return room;
	}

	static Vector3 Floor(Vector2 screen)
	{
		Ray ray = Camera.main.ScreenPointToRay(screen);
		float enter;
		FlickController.s_floorPlane.Raycast(ray, out enter);
		return ray.GetPoint(enter);
	}

	// The mouse pressed at one point, moved to another, held there and released (the simulator lags a frame)
	static void MouseDrag(Vector2 from, Vector2 to, float hold = 0f)
	{
		Engine.SetMouse(from, true);
		Engine.Frame();
		Engine.SetMouse(to, true);
		Engine.Run(Mathf.Max(hold, 2 * Engine.FrameTime));
		Engine.SetMouse(to, false);
		Engine.Run(2 * Engine.FrameTime);
	}

	// B3: on a mouse platform TouchMouseSimulator turns the mouse into touches; a release inside the dead zone launches
	// nothing; a held drag shows the aim and launches with FlickController's aim power; a quick drag launches along the
	// drag; a touch on a TouchInputCanvasBlocker's rect never reaches the hero under it
	[Fact]
	public void AimAndFlickByTouch()
	{
		Engine.SetPlatform(RuntimePlatform.WindowsEditor);
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2];
		Rigidbody2D knightBody = knight.GetComponent<Rigidbody2D>(), archerBody = archer.GetComponent<Rigidbody2D>();
		FlickController flick = knight.GetComponent<FlickController>();
		Vector2 at = room.ScreenPoint(knight);

		MouseDrag(at, at + new Vector2(0f, 40f), 0.6f);
		Assert.Equal(Vector2.zero, knightBody.velocity);
		Assert.False(knight.isExhausted);

		Vector2 to = at + new Vector2(150f, 250f);
		Engine.SetMouse(at, true);
		Engine.Frame();
		Engine.SetMouse(to, true);
		Engine.Run(0.6f);
		Assert.True(AimAssistant.Get().isShowing);
		Engine.SetMouse(to, false);
		Engine.Run(2 * Engine.FrameTime);
		Assert.False(AimAssistant.Get().isShowing);
		Vector3 aim = Floor(to) - knight.transform.position;
		float length = aim.magnitude * flick.m_powerScale + aim.sqrMagnitude * flick.m_powerSquaredScale;
		Vector2 expected = (Vector2)aim.normalized * flick.GetAimFlickPower(length) * Time.fixedDeltaTime;
		Assert.True((knightBody.velocity - expected).magnitude < 0.01f, knightBody.velocity + " vs " + expected);
		Assert.True(knight.isExhausted);

		Vector2 from = room.ScreenPoint(archer), end = from + new Vector2(-120f, 300f);
		MouseDrag(from, end);
		Vector3 drag = (Floor(end) - Floor(from)).normalized;
		Assert.True(Vector2.Angle(archerBody.velocity, drag) < 0.1f);
		Assert.True(archerBody.velocity.magnitude > 0f);

		GameObject blocker = new GameObject("AbilityBar");
		RectTransform rect = blocker.AddComponent<RectTransform>();
		rect.position = room.ScreenPoint(mage);
		blocker.AddComponent<TouchInputCanvasBlocker>();
		Engine.Frame();
		MouseDrag(room.ScreenPoint(mage), room.ScreenPoint(mage) + new Vector2(0f, 300f));
		Assert.Equal(Vector2.zero, mage.GetComponent<Rigidbody2D>().velocity);
		Assert.Empty(Engine.Exceptions);
	}
}
