using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static AppUiTests;

public class AnimationTests
{
	/// <summary>
	/// xUnit makes a new instance for every [Fact], so each test starts right after Engine.Reset;
	/// tests that use randomness call Engine.Seed themselves.
	/// </summary>
	public AnimationTests() { Engine.Reset(); }

	// A PositionAnimation on a child moves its parent to the target over its time; a ScaleAnimation scales it
	[Fact]
	public void PositionAndScaleAnimationsMoveTheirParent()
	{
		GameObject puck = new GameObject("Puck");
		PositionAnimation move = new GameObject("Move").AddComponent<PositionAnimation>();
		move.m_destinationPosition = new Vector3(4f, 2f, 0f);
		move.m_animationTime = 1f;
		ScaleAnimation scale = new GameObject("Scale").AddComponent<ScaleAnimation>();
		scale.m_destinationScale = new Vector3(2f, 2f, 2f);
		scale.m_animationTime = 1f;
		// The animations live on child objects and the asserts read the puck, so each must move or
		// scale its parent; both are parented before the first frame runs.
		move.transform.SetParent(puck.transform);
		scale.transform.SetParent(puck.transform);
		int done = 0;   // a kept animation's completion comes at its end, once, and not again when it is removed
		PositionAnimation kept = Add<PositionAnimation>("Kept", Go("Sled"), a => { a.m_destinationPosition = Vector3.one; a.m_animationTime = 1f; a.m_destroyObjectOnAnimationEnd = false; a.m_onAnimationComplete = new UnityEngine.Events.UnityEvent(); });
		kept.m_onAnimationComplete.AddListener(() => done++);

		// Half of the one-second time has passed: a straight run from the origin to x = 4 would
		// give 2, and from scale 1 to 2 would give 1.5; the ranges leave room for easing.
		Engine.Run(0.5f);
		Assert.InRange(puck.transform.position.x, 1.5f, 2.5f);
		Assert.InRange(puck.transform.localScale.x, 1.3f, 1.7f);

		// At 1.1 s both are past their time, so the end values are exact, and both animation
		// objects, which leave m_destroyObjectOnAnimationEnd as it is, are gone.
		Engine.Run(0.6f);
		Assert.Equal(new Vector3(4f, 2f, 0f), puck.transform.position);
		Assert.Equal(new Vector3(2f, 2f, 2f), puck.transform.localScale);
		Assert.True(move == null && scale == null);
		Assert.True(done == 1 && kept != null);
		// The kept one is destroyed after it completed; the done == 1 check further down shows
		// that removing it did not raise the completion again.
		Object.Destroy(kept.gameObject);

		// a shadowing scale waits on its idle siblings; two removed in the same frame are both dropped, the next is ended a frame later
		ScaleAnimation[] idle = Enumerable.Range(0, 4).Select(i => Add<ScaleAnimation>("Idle" + i, puck, a => a.m_playAnimationOnStart = false)).ToArray();
		Add<ScaleAnimation>("Shadow", puck, a => a.m_enableShadowing = true);
		// One frame first, so all five have started before any is destroyed.
		Engine.Frame();
		Object.Destroy(idle[1].gameObject);
		Object.Destroy(idle[2].gameObject);
		// Two frames: enough for the pair destroyed together to be dropped and for idle[3] to be
		// ended after them; idle[0] is left unchecked.
		Engine.Run(2 * Engine.FrameTime);
		Assert.True(idle[3] == null && done == 1);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// In these tests an object's height is its world z.
	/// </summary>
	static float Z(GameObject go) { return go.transform.position.z; }
	/// <summary>
	/// Maps eulerAngles.z from 0..360 to -180..180, so 350 reads as -10 and a turn that returns to
	/// 0 from either side checks as near zero.
	/// </summary>
	static float Angle(GameObject go) { float a = go.transform.eulerAngles.z; return a > 180f ? a - 360f : a; }

	// The animations that move, turn, bounce, queue, halt and reparent do so, and end where they should
	[Fact]
	public void AnimationsMoveTurnAndBounce()
	{
		// Fixed seed, so the random quarter turns and the walls RandomRaiseAndDrop picks are the
		// same on every run.
		Engine.Seed(3);
		GameObject board = Go("Board"), turner = Go("Turner"), jumper = Go("Jumper"), hopper = Go("Hopper"), halted = Go("Halted"), quarter = Go("Quarter");
		// Quadratic easing on z: at 0.5 s of 1 s the turn is 0.5² × 90 = 22.5 degrees, inside the
		// 20–25 range checked below; m_reverseAnimation brings it back to 0 over the next second,
		// after which the animation is destroyed.
		RotationAnimation turn = Add<RotationAnimation>("Turn", turner, r => { r.m_destinationRotation = new Vector3(0f, 0f, 90f); r.m_transformType = AnimationComponent.TransformType.RelativeAdditive;
			r.m_easingFunctionZ = EasingFunctions.EasingMethod.Quadratic; r.m_animationTime = 1f; r.m_reverseAnimation = true; });
		// Relative additive: position (1,2,0) is added to the origin and scale 1 to the existing
		// scale 1, giving the (2,2,2) checked below after half a second.
		Add<SetTransform>("Set", jumper, t => { t.m_transformType = AnimationComponent.TransformType.RelativeAdditive; t.m_animatePosition = t.m_animateScale = true;
			t.m_destinationPosition = new Vector3(1f, 2f, 0f); t.m_destinationScale = Vector3.one; });
		hopper.transform.position = new Vector3(3f, 1f, 0f);
		hopper.transform.eulerAngles = new Vector3(0f, 0f, 90f);
		// The hopper starts turned 90 degrees and ends at 0 with its x and y unchanged.
		Add<HopUpAndFaceForward>("Hop", hopper, a => a.m_rotationSpeed = 90f);
		// Slides toward x = 5; the HaltAllAnimations added at 0.5 s stops it, so x is still
		// between 1 and 1.5 at 1 s.
		Add<PositionAnimation>("Slide", halted, a => a.m_destinationPosition = new Vector3(5f, 0f, 0f));
		GameObject spinner = Add<SpinForeverAnimation>("Spinner", null, a => a.m_rotations = new Vector3(0f, 0f, 90f)).gameObject;
		// The spinner turns 90 degrees a second from -45, so after one second of Run its angle is
		// 90 − 45 = 45, inside the 44–46 checked below.
		spinner.GetComponent<SpinForeverAnimation>().AdjustZRotation(-45f);
		Add<Rotate90DegreesRandomly>("Quarter", quarter);
		GameObject shield = Go("Shield", turner);
		// With m_reassignOnStart the shield leaves turner at start; the asserts show it at the
		// root, with turner left holding only the Turn object.
		Add<ReassignParent>("Lift", shield, r => r.m_reassignOnStart = true);
		Engine.Run(0.5f);
		Add<HaltAllAnimations>("Halt", halted);
		Assert.InRange(Angle(turner), 20f, 25f);
		Assert.InRange(Angle(hopper), 40f, 50f); // turning forward at 90 degrees a second
		Assert.True(jumper.transform.position == new Vector3(1f, 2f, 0f) && jumper.transform.localScale == new Vector3(2f, 2f, 2f) && jumper.transform.childCount == 0);
		Assert.True(shield.transform.parent == null && turner.transform.childCount == 1);
		Engine.Run(0.5f);
		Assert.InRange(Angle(turner), 88f, 90.1f);
		Assert.InRange(halted.transform.position.x, 1f, 1.5f);
		Assert.Equal(1, halted.transform.childCount);
		Assert.InRange(Angle(spinner), 44f, 46f);
		Engine.Run(1.05f);
		Assert.True(Mathf.Abs(Angle(turner)) < 0.01f && turn == null);
		Assert.True(Mathf.Abs(Angle(hopper)) < 0.01f && hopper.transform.position.x == 3f && hopper.transform.position.y == 1f);

		GameObject puck = Go("Puck", board), lift = Engine.Prefab("Lift");
		// A relative z step of -1 in 0.2 s; the queue's scaleIntensity of 2 doubles it, so the
		// puck's lowest z is about -2.
		On<PositionAnimation>(lift, a => { a.m_destinationPosition = new Vector3(0f, 0f, -1f); a.m_transformType = AnimationComponent.TransformType.RelativeAdditive; a.m_animationTime = 0.2f; });
		int cheers = 0;
		var cheer = new UnityEngine.Events.UnityEvent();
		cheer.AddListener(() => cheers++);
		// The first entry only waits 0.4 s and raises cheer, and the second spawns lift; the
		// asserts show the event raised once, the puck back at z 0 with no children, and the queue
		// destroyed.
		AnimationQueue queue = Add<AnimationQueue>("Queue", puck, q => q.m_animationQueue = new List<AnimationQueue.AnimationQueueStruct> {
			new AnimationQueue.AnimationQueueStruct { startTimeDelay = 0.4f, unityEvent = cheer }, new AnimationQueue.AnimationQueueStruct { animationPrefab = lift, scaleIntensity = 2f } });
		GameObject bouncer = Go("Bouncer"), popper = Go("Popper");
		// Bounce keeps going: after the first 20 frames z still comes back near 0, and the Bounce
		// object stays on bouncer.
		Add<Bounce>("Bounce", bouncer, b => { b.m_bounceHeight = 0.5f; b.m_animationTime = 0.1f; });
		// m_applyToParent moves popper itself; this one goes to about z = -2 and back to 0, then
		// is destroyed.
		BounceAnimation pop = Add<BounceAnimation>("Pop", popper, b => b.m_applyToParent = true);
		RandomRaiseAndDrop walls = Add<RandomRaiseAndDrop>("Walls", board, w => { w.MinNumberOfChildren = 1; w.MaxNumberOfChildren = 2; w.timeToDropWall = 0.5f; w.timeWallRemainsDown = 1f; });
		BoxCollider2D[] bricks = Enumerable.Range(0, 3).Select(i => Go("Brick" + i, walls).AddComponent<BoxCollider2D>()).ToArray();
		// The gate asks for two to three children but has one; the test checks that this child
		// still drops, with its collider disabled.
		BoxCollider2D latch = Go("Latch", Add<RandomRaiseAndDrop>("Gate", board, w => { w.MinNumberOfChildren = 2; w.MaxNumberOfChildren = 3; w.timeToDropWall = 0.5f; w.timeWallRemainsDown = 1f; })).AddComponent<BoxCollider2D>();
		var heights = new List<float[]>();
		// 150 frames, sampling each one: puck, bouncer and popper z, and quarter's angle rounded
		// to a whole degree.
		for (int i = 0; i < 150; i++) { Engine.Frame(); heights.Add(new[] { Z(puck), Z(bouncer), Z(popper), Mathf.Round(Angle(quarter)) }); }
		Assert.InRange(heights.Min(h => h[0]), -2.01f, -1.9f);
		Assert.True(cheers == 1 && queue == null && Z(puck) == 0f && puck.transform.childCount == 0);
		Assert.True(heights.Min(h => h[1]) < -0.45f && heights.Skip(20).Max(h => h[1]) > -0.05f && bouncer.transform.childCount == 1);
		Assert.InRange(heights.Min(h => h[2]), -2.01f, -1.8f);
		Assert.True(pop == null && Z(popper) == 0f);
		// Every quarter angle is a multiple of 90 and at least three distinct ones appear, so it
		// turned more than once.
		Assert.True(heights.All(h => h[3] % 90f == 0f) && heights.Select(h => h[3]).Distinct().Count() > 2);
		Engine.Run(0.1f);
		// Exactly one brick is down, lying at z above 1.8; Single throws if none or more than one
		// is.
		BoxCollider2D down = bricks.Single(b => b.transform.position.z > 1.8f);
		Assert.False(down.enabled || latch.enabled);
		Engine.Run(1.6f);
		// After timeWallRemainsDown the brick is back up near z 0, with its collider on again.
		Assert.True(down.enabled && Z(down.gameObject) < 0.1f);
		GameObject tossed = Go("Tossed");   // set in a random direction, as far
		// RandomizeXYZ keeps the destination's length of 2 but turns it to a random direction.
		Add<SetTransform>("Toss", tossed, t => { t.m_animatePosition = true; t.m_destinationPosition = new Vector3(0f, 0f, 2f); t.randomDirection = SetTransform.RandomizeDirection.RandomizeXYZ; });
		Engine.Frame();
		Assert.True(tossed.transform.position != new Vector3(0f, 0f, 2f) && Mathf.Abs(tossed.transform.position.magnitude - 2f) < 0.001f);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Sums the x and y tilt, each mapped to -180..180; a spin about z, such as turning to face a
	/// move, does not count.
	/// </summary>
	static float Tilt(GameObject go) { Vector3 e = go.transform.eulerAngles; return Mathf.Abs(e.x > 180f ? e.x - 360f : e.x) + Mathf.Abs(e.y > 180f ? e.y - 360f : e.y); }

	// Wobbles (not on NoWobble units), camera shake, facing the move, pops, flashes, collider toggle and timed removal
	[Fact]
	public void AnimationsWobbleShakeTurnAndFlash()
	{
		Engine.Seed(5);
		GameObject bus = Go("Bus");
		// Gives the OnHeroDeath broadcast below a broadcaster, with a responder on the bus object,
		// to go through.
		On<GameEventBroadcaster>(bus, b => b.m_responder = bus.AddComponent<GameEventResponder>());
		Add<GameCanvas>("GameCanvas");
		Add<Game>("Game");
		Camera camera = Add<Camera>("Camera");
		// Tagged so that Camera.main, which Unity resolves by the MainCamera tag, finds it.
		camera.gameObject.tag = "MainCamera";
		// Disabled, so the controller's own update does not run and changes to m_lookTarget come
		// from the shake.
		RoomCameraController view = On<RoomCameraController>(camera.gameObject, v => v.enabled = false);
		On<CameraAnimations>(camera.gameObject, c => c.m_animationTime = 0f);
		GameObject room = Add<Room>("Room").gameObject, wobble = Engine.Prefab("Wobble");
		On<Wobble>(wobble, w => { w.m_wobbleAngle = 45f; w.m_wobbleMagnitude = 20f; w.m_animationTime = 0.05f; w.m_wobbleLoss = 0.5f; w.m_wobbleStopThreshold = 2f; });
		GameObject slime = Go("Slime", room), rock = Go("Rock", room), wall = Go("Wall", room), stone = Go("Stone", room);
		FaceMoveDirection face = On<FaceMoveDirection>(slime, f => f.m_rotationTarget = slime.transform);
		Rigidbody2D body = slime.AddComponent<Rigidbody2D>();
		// NoWobble: the rock gets no Wobble from the quake, while the slime does.
		On<MultiTag>(rock, t => t.m_startingTags = "NoWobble");
		// An Info child and a HealthComponent on each unit; the wall has neither, and the asserts
		// show it gets no Wobble.
		foreach (GameObject unit in new[] { slime, rock, stone }) { Add<InfoNode>("Info", unit); On<HealthComponent>(unit, h => h.m_deathSoundSecondary = new AudioClip[0]); }
		BoxCollider2D wallCollider = wall.AddComponent<BoxCollider2D>();
		// The Off object turns the wall's collider off and is itself gone from the wall
		// afterwards.
		Add<ToggleCollider>("Off", wall);
		ApplyWobble quake = Add<ApplyWobble>("Quake", room, a => { a.m_wobbleComponent = wobble; a.m_wobbleAllUnits = true; });
		GameObject icon = Go("Icon"), flash = Go("Flash"), target = Go("Target"), timed = Go("Timed");
		WobbleAnimation jiggle = On<WobbleAnimation>(Go("Jiggle"), w => { w.m_wobbleMagnitude = 10f; w.m_speed = 20f; w.m_wobbleDecay = 0.5f; w.m_wobbleStopThreshold = 1f; });
		UnityEngine.UI.Image image = flash.AddComponent<UnityEngine.UI.Image>();
		On<FlashFade>(flash, f => f.m_triggerOnHeroDeath = true);
		MeshRenderer[] meshes = { Go("Body", target).AddComponent<MeshRenderer>(), Go("Hat", target).AddComponent<MeshRenderer>() };
		// The hat starts blue and the body keeps the default white, so Flash(false) must restore
		// each mesh's own color.
		meshes[1].material.color = Color.blue;
		Material glow = new Material { color = Color.yellow };
		FlashTarget flasher = On<FlashTarget>(target, f => { f.m_flashTarget = target; f.m_flashMaterial = glow; });
		// Half a second: still present after the 12 frames, gone after the following second.
		On<DestroySelfAfterTime>(timed, d => d.m_duration = 0.5f);
		// One frame, so the components start before the icon's animation, the look target and the
		// shake are set up.
		Engine.Frame();
		icon.AddComponent<LookAtMeAnimation>();
		// The look target before the shake, which it returns to within 12 frames.
		Vector3 look = view.m_lookTarget;
		Room.Get().InvokeCameraShake(1f);
		Engine.Frame();
		Assert.Equal(2f / 3f, Mathf.Abs(view.m_lookTarget.x - look.x) + Mathf.Abs(view.m_lookTarget.y - look.y), 3);   // the offset is the shake's size, 2/3 into its rise
		Assert.True(view.m_lookTarget != look && camera.transform.position != Vector3.zero);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnHeroDeath);
		flasher.Flash(true);
		Assert.True(meshes.All(m => m.material.color.Equals(Color.yellow)));
		flasher.Flash(false);
		Assert.True(meshes[0].material.color.Equals(Color.white) && meshes[1].material.color.Equals(Color.blue));
		// Right after the quake the slime's FaceMoveDirection is disabled while it wobbles; it is
		// on again once the wobble ends.
		Assert.True(!face.enabled && slime.GetComponentInChildren<Wobble>() != null && rock.GetComponentInChildren<Wobble>() == null && !wallCollider.enabled && wall.transform.childCount == 0);
		float[] most = new float[3];
		int jiggling = 0;
		// 12 frames, keeping the largest tilt of slime and jiggle and the icon's largest scale,
		// and counting the frames in which jiggle still exists.
		for (int i = 0; i < 12; i++) { Engine.Frame(); most = new[] { Mathf.Max(most[0], Tilt(slime)), Mathf.Max(most[1], Tilt(jiggle.gameObject)), Mathf.Max(most[2], icon.transform.localScale.x) }; if (jiggle != null) jiggling++; }
		Assert.True(most[0] > 5f && most[1] > 5f && most[2] > 1.4f && image.color.a > 0f && image.color.a < 1f && view.m_lookTarget == look && timed != null);
		Assert.True(jiggling >= 8); // each swing reaches its side before the next, smaller one
		Engine.Run(1f);
		Assert.True(Tilt(slime) < 0.01f && Tilt(jiggle.gameObject) < 0.01f && face.enabled && slime.GetComponentInChildren<Wobble>() == null && jiggle == null && quake == null);
		Assert.True(icon.transform.localScale == Vector3.one && icon.GetComponent<LookAtMeAnimation>() == null && image.color.a == 0f && timed == null);

		// Moving along +x turns the slime's up vector to point right within 0.3 s.
		body.velocity = new Vector2(4f, 0f);
		Engine.Run(0.3f);
		Assert.True(Vector3.Distance(slime.transform.up, Vector3.right) < 0.01f);
		body.velocity = Vector2.zero;
		// ReturnToFront with the body stopped turns the slime back to face up.
		face.ReturnToFront();
		Engine.Run(1f);
		Assert.True(Vector3.Distance(slime.transform.up, Vector3.up) < 0.01f);
		Assert.Empty(Engine.Exceptions);
	}
}
