/*
 * Moves the parent of this object to a destination, easing x, y and z separately, with this object
 * serving as the handle for one animation. PlayAnimation either destroys sibling PositionAnimation
 * handles or, with shadowing, queues behind siblings still animating until the parent stops
 * moving. It then resolves the destination through TransformPosition and runs
 * AnimationPositionLerp, which finishes by playing once in reverse or calling EndAnimation.
 */
using UnityEngine;
using System.Collections;

public class PositionAnimation : AnimationComponent
{
	[Header("Position Animation Settings")]
	public Vector3 m_destinationPosition;

	public EasingFunctions.EasingMethod m_easingFunctionX;
	public EasingFunctions.EasingType m_easingTypeX;
	public EasingFunctions.EasingMethod m_easingFunctionY;
	public EasingFunctions.EasingType m_easingTypeY;
	public EasingFunctions.EasingMethod m_easingFunctionZ;
	public EasingFunctions.EasingType m_easingTypeZ;
	/// <summary>
	/// When set, a new animation waits for sibling animations that are running instead of
	/// destroying them.
	/// </summary>
	public bool m_enableShadowing;

	[HideInInspector]
	private Vector3 m_parentInitialPosition;

	private void Start()
	{
		if(m_playAnimationOnStart)
		{
			PlayAnimation();
		}
	}

	public override void PlayAnimation()
	{
		// Without a parent there is nothing to move, so the whole handle object is removed.
		if(transform.parent == null)
		{
			Destroy(gameObject);
			return;
		}

		if(transform.parent.parent != null)
		{
			m_parentInitialPosition = transform.parent.parent.position;
		}

		m_isCurrentlyAnimating = true;
		if(m_enableShadowing)
		{
			ShadowAnimation(m_destinationPosition);
		}
		else
		{
			// Only one position animation drives a parent at a time, so sibling handles are
			// destroyed before this one starts.
			foreach(Transform child in transform.parent)
			{
				if(child == transform)
				{
					continue;
				}
				PositionAnimation childAnimation = child.GetComponent<PositionAnimation>();
				if(childAnimation != null)
				{
					Destroy(childAnimation.gameObject);
				}
			}
			StartAnimatingPosition(m_destinationPosition);
		}
	}

	private void ShadowAnimation(Vector3 destinationPosition)
	{

		var parentAnims = new System.Collections.Generic.List<PositionAnimation>();
		foreach(Transform child in transform.parent)
		{
			if(child == transform)
			{
				continue;
			}
			PositionAnimation childAnimation = child.GetComponent<PositionAnimation>();
			if(childAnimation != null && childAnimation.m_isCurrentlyAnimating)
			{
				parentAnims.Add(childAnimation);
			}
		}

		if(parentAnims.Count == 0)
		{
			StartAnimatingPosition(destinationPosition);
			return;
		}
	
		StartCoroutine(ShadowPositionLerp(destinationPosition, parentAnims));
		
	}

	/// <summary>
	/// Converts a configured destination into a world position. RelativeAdditive (1,0,0) with the
	/// parent at (3,2,0) gives (4,2,0), and RelativeFactor gives (3,0,0). AbsoluteUIPosition reads
	/// x and y as screen fractions, so (0.5,0.5) on a 1920x1080 screen gives (960,540,0).
	/// </summary>
	private Vector3 TransformPosition(Vector3 input)
	{
		Vector3 retVal;
		if(m_transformType == TransformType.RelativeAdditive)
		{
			retVal = input + transform.parent.position;
		}
		else if(m_transformType == TransformType.RelativeFactor)
		{
			retVal = Vector3.Scale(transform.parent.position, (input));
		}
		else if (m_transformType == TransformType.AbsoluteUIPosition)
		{
			retVal = new Vector3(input.x * Screen.width, input.y * Screen.height, 0);
		}
		else
		{
			retVal = input;
		}
		return retVal;
	}

	private void StartAnimatingPosition(Vector3 destinationPosition)
	{
		destinationPosition = TransformPosition(destinationPosition);
		StartCoroutine(AnimationPositionLerp(transform.parent.position, destinationPosition));
	}

	/// <summary>
	/// On each frame where the parent moved less than 0.0001, the first queued sibling is taken as
	/// finished and its handle is destroyed, and entries already destroyed are dropped. Once the
	/// queue is empty, this animation starts from wherever the parent now is.
	/// </summary>
	private IEnumerator ShadowPositionLerp(Vector3 destinationPosition, System.Collections.Generic.List<PositionAnimation> anim)
	{	
		// This continues until all the shadowing animations are completely finished.
		bool shadowingActive = true;

		// I'm initializing the position to this place because if you don't then the
		// comparison for detecting whether the other animation has finished will
		// never fire as they will automatically be the same.
		Vector3 lastPosition = new Vector3(0f, 0f, 0f);
		// The first frame only records a position, so neither the stillness check nor the handoff
		// can run until a frame has passed.
		bool firstPass = true;

		int counter = 0;

		while(shadowingActive)
		{
			if(!firstPass && Vector3.Distance(lastPosition, transform.parent.position) < 0.0001)
			{
				// A destroyed component compares equal to null in Unity, so it is only removed
				// from the list.
				if(anim[0] == null)
				{
					anim.RemoveAt(0);
				}
				else
				{
					Destroy(anim[0].gameObject);
					anim.RemoveAt(0);
				}
		
				for(int i = 0; i < anim.Count; i ++)
				{
					if(anim[i] == null)
					{
						anim.RemoveAt(i);
					}
				}
			}
			
			if(anim.Count == 0 && firstPass == false)
			{
				// The relative destination is resolved against the parent's position at handoff,
				// not at PlayAnimation.
				destinationPosition = TransformPosition(destinationPosition);
		
				float phaseValueX = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionX, m_easingTypeX);
				float phaseValueY = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionY, m_easingTypeY);
				float phaseValueZ = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionZ, m_easingTypeZ);

				transform.parent.position = new Vector3(Mathf.Lerp(transform.parent.position.x, destinationPosition.x, phaseValueX),
														Mathf.Lerp(transform.parent.position.y, destinationPosition.y, phaseValueY),
														Mathf.Lerp(transform.parent.position.z, destinationPosition.z, phaseValueZ));

				StartCoroutine(AnimationPositionLerp(transform.parent.position, destinationPosition,true));
				shadowingActive = false;
			}
			counter ++;
			lastPosition = transform.parent.position;
			firstPass = false;
			yield return null;
		}
		
	}


	/// <summary>
	/// Per-axis eased interpolation over m_animationTime. An axis whose start equals stop is left
	/// at the parent's current value, so another animation can drive it, and that axis gets no
	/// grandparent offset.
	/// </summary>
	public IEnumerator AnimationPositionLerp(Vector3 start, Vector3 stop, bool shadowStart = false)
	{
		float elapsedTime = 0f;

		if(shadowStart)
		{
			// this is necessary to get the lerp started.
			elapsedTime = Time.deltaTime;
		}

		while(elapsedTime < m_animationTime)
		{
			elapsedTime += Time.deltaTime;
			
			float phaseValueX = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionX, m_easingTypeX);
			float phaseValueY = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionY, m_easingTypeY);
			float phaseValueZ = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionZ, m_easingTypeZ);

			Vector3 changeInParentPosition;
			if(transform.parent.parent != null)
			{
				changeInParentPosition = transform.parent.parent.position - m_parentInitialPosition;
			}
			else
			{
				changeInParentPosition = new Vector3(0f, 0f, 0f);
			}
			float xCurrent;
			if(start.x == stop.x)
			{
				xCurrent = transform.parent.position.x;
			}
			else
			{
				xCurrent = Mathf.Lerp(start.x, stop.x, phaseValueX) + changeInParentPosition.x;

			}
			float yCurrent;
			if(start.y == stop.y)
			{
				yCurrent = transform.parent.position.y;
			}
			else
			{
				yCurrent = Mathf.Lerp(start.y, stop.y, phaseValueY) + changeInParentPosition.y;

			}
			float zCurrent;
			if(start.z == stop.z)
			{
				zCurrent = transform.parent.position.z;
			}
			else
			{
				zCurrent = Mathf.Lerp(start.z, stop.z, phaseValueZ) + changeInParentPosition.z;
			}

			transform.parent.position = new Vector3(xCurrent, yCurrent, zCurrent);

			yield return new WaitForEndOfFrame();
		}

		// Reverse if we reversed.
		if (m_reverseAnimation && !m_currentlyReversingAnimation)
		{
			// The first finished run plays once backwards from stop to start, and the flag makes
			// that second run end with EndAnimation instead of reversing again.
			StartCoroutine(AnimationPositionLerp(stop, start));
			m_currentlyReversingAnimation = true;
		}	
		else
		{
			EndAnimation();
		}
		

	}



}
