/*
 * Rotates the parent of this object to target Euler angles, easing each axis separately, with this
 * object as the handle for one animation. PlayAnimation either destroys sibling RotationAnimation
 * handles or, with shadowing, waits until they are gone and the parent has stopped turning. It
 * then runs AnimationRotationLerp from the parent's current angles. Destroying the component also
 * destroys its object, which is what lets waiting code see a handle as gone.
 */
using UnityEngine;
using System.Collections;

public class RotationAnimation : AnimationComponent
{
	public Vector3 m_destinationRotation;

	public EasingFunctions.EasingMethod m_easingFunctionX;
	public EasingFunctions.EasingType m_easingTypeX;
	public EasingFunctions.EasingMethod m_easingFunctionY;
	public EasingFunctions.EasingType m_easingTypeY;
	public EasingFunctions.EasingMethod m_easingFunctionZ;
	public EasingFunctions.EasingType m_easingTypeZ;
	public bool m_enableShadowing;

	[HideInInspector]
	private void Start()
	{
		if(m_playAnimationOnStart)
		{
			PlayAnimation();
		}

	}

	public override void PlayAnimation()
	{
		if(m_enableShadowing)
		{
			ShadowAnimation(m_destinationRotation);
		}
		else
		{
			foreach(Transform child in transform.parent)
			{
				if(child == transform)
				{
					continue;
				}
				RotationAnimation childAnimation = child.GetComponent<RotationAnimation>();
				if(childAnimation != null)
				{
					Destroy(childAnimation.gameObject);
				}
			}
			StartAnimatingRotation(m_destinationRotation);
		}
	}

	private void OnDestroy()
	{
		// Removing only the component still removes the handle object, so sibling checks and
		// waiting loops see it as null.
		Destroy(this.gameObject);
	}

	private void ShadowAnimation(Vector3 destinationRotation)
	{
		var parentAnims = new System.Collections.Generic.List<RotationAnimation>();
		foreach(Transform child in transform.parent)
		{
			if(child == transform)
			{
				continue;
			}
			RotationAnimation childAnimation = child.GetComponent<RotationAnimation>();
			// Unlike position shadowing, every sibling handle is queued, whether or not it is
			// animating.
			if(childAnimation != null)
			{
				parentAnims.Add(childAnimation);
			}
		}

		if(parentAnims.Count == 0)
		{
			StartAnimatingRotation(destinationRotation);
			return;
		}
	
		StartCoroutine(ShadowRotationLerp(destinationRotation, parentAnims));
		
	}

	/// <summary>
	/// RelativeAdditive with destination (0,0,90) and the parent at z 270 gives z 360.
	/// RelativeFactor multiplies per axis, and other types use the input as is.
	/// </summary>
	private Vector3 TransformRotation(Vector3 input)
	{
		Vector3 retVal;
		if(m_transformType == TransformType.RelativeAdditive)
		{
			retVal = input + transform.parent.eulerAngles;
		}
		else if(m_transformType == TransformType.RelativeFactor)
		{
			retVal = Vector3.Scale(transform.parent.eulerAngles, (input));
		}
		else
		{
			retVal = input;
		}
		return retVal;
	}

	private void StartAnimatingRotation(Vector3 destinationRotation)
	{
		destinationRotation = TransformRotation(destinationRotation);
		StartCoroutine(AnimationRotationLerp(transform.parent.eulerAngles, destinationRotation));
	}

	/// <summary>
	/// On each frame where the parent's angles changed by less than 0.0001, the first queued handle
	/// is destroyed and dead entries are dropped. Once the queue is empty, it resolves the
	/// destination from the current angles, takes one eased frame step and hands off to
	/// AnimationRotationLerp.
	/// </summary>
	private IEnumerator ShadowRotationLerp(Vector3 destinationRotation, System.Collections.Generic.List<RotationAnimation> anim)
	{	
		// This continues until all the shadowing animations are completely finished.
		bool shadowingActive = true;

		// I'm initializing the rotation to this place because if you don't then the
		// comparison for detecting whether the other animation has finished will
		// never fire as they will automatically be the same.
		Vector3 lastRotation = new Vector3(0f, 0f, 0f);
		// The first frame skips the stillness test, because no angles have been recorded yet.
		bool firstPass = true;

		int counter = 0;

		while(shadowingActive)
		{
			if(!firstPass && Vector3.Distance(lastRotation, transform.parent.eulerAngles) < 0.0001)
			{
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
				destinationRotation = TransformRotation(destinationRotation);
		
				float phaseValueX = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionX, m_easingTypeX);
				float phaseValueY = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionY, m_easingTypeY);
				float phaseValueZ = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionZ, m_easingTypeZ);

				transform.parent.eulerAngles = new Vector3(Mathf.Lerp(transform.parent.eulerAngles.x, destinationRotation.x, phaseValueX),
														Mathf.Lerp(transform.parent.eulerAngles.y, destinationRotation.y, phaseValueY),
														Mathf.Lerp(transform.parent.eulerAngles.z, destinationRotation.z, phaseValueZ));

				StartCoroutine(AnimationRotationLerp(transform.parent.eulerAngles, destinationRotation, true));
				shadowingActive = false;
			}
			counter ++;
			lastRotation = transform.parent.eulerAngles;
			firstPass = false;
			yield return null;
		}
		
	}


	/// <summary>
	/// Lerps raw Euler values, so the turn follows the numeric difference: from z 270 to 0 it turns
	/// back 270 degrees rather than forward 90. With shadowStart, one frame is already counted.
	/// </summary>
	public IEnumerator AnimationRotationLerp(Vector3 start, Vector3 stop, bool shadowStart = false)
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

			transform.parent.eulerAngles = new Vector3(Mathf.Lerp(start.x, stop.x, phaseValueX), 
															Mathf.Lerp(start.y, stop.y, phaseValueY), 
															Mathf.Lerp(start.z, stop.z, phaseValueZ));

			yield return new WaitForEndOfFrame();
		}

		// set the rotation precisely for the next animation.
		transform.parent.eulerAngles = Vector3.Lerp(start, stop, 1f);

		// Reverse if we reversed.
		if (m_reverseAnimation && !m_currentlyReversingAnimation)
		{
			// Plays once backwards, and the flag makes that second run finish with EndAnimation.
			StartCoroutine(AnimationRotationLerp(stop, start));
			m_currentlyReversingAnimation = true;
		}	
		else
		{
			EndAnimation();
		}

	}



}
