using StandIn;
using UnityEngine;
using Xunit;

public class AnimationTests
{
	public AnimationTests() { Engine.Reset(); }

	// U9: a PositionAnimation on a child moves its parent to the target over its time; a ScaleAnimation scales it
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
		move.transform.SetParent(puck.transform);
		scale.transform.SetParent(puck.transform);

		Engine.Run(0.5f);
		Assert.InRange(puck.transform.position.x, 1.5f, 2.5f);
		Assert.InRange(puck.transform.localScale.x, 1.3f, 1.7f);

		Engine.Run(0.6f);
		Assert.Equal(new Vector3(4f, 2f, 0f), puck.transform.position);
		Assert.Equal(new Vector3(2f, 2f, 2f), puck.transform.localScale);
		Assert.True(move == null && scale == null);
		Assert.Empty(Engine.Exceptions);
	}
}
