/*
 * Scales the parent of this object to a target local scale, easing each axis separately, with this
 * object serving as the handle for one animation. PlayAnimation either destroys sibling
 * ScaleAnimation handles first or, with shadowing, waits for all of them to disappear while the
 * parent's scale holds still. It then runs AnimationScaleLerp from the current scale and finally
 * snaps to the target. Destroying the component also destroys its object.
 */
using UnityEngine;
using System.Collections;

public class ScaleAnimation : AnimationComponent
{
	public Vector3 m_destinationScale;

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
			ShadowAnimation(m_destinationScale);
		}
		else
		{
			foreach(Transform child in transform.parent)
			{
				if(child == transform)
				{
					continue;
				}
				ScaleAnimation childAnimation = child.GetComponent<ScaleAnimation>();
				if(childAnimation != null)
				{
					Destroy(childAnimation.gameObject);
				}
			}
			StartAnimatingScale(m_destinationScale);
		}
	}

	private void OnDestroy()
	{
		// Makes removing the component take the handle object with it, so queued siblings read as
		// null.
		Destroy(this.gameObject);
	}

	private void ShadowAnimation(Vector3 destinationScale)
	{
		var parentAnims = new System.Collections.Generic.List<ScaleAnimation>();
		foreach(Transform child in transform.parent)
		{
			if(child == transform)
			{
				continue;
			}
			ScaleAnimation childAnimation = child.GetComponent<ScaleAnimation>();
			// Every sibling handle is queued, animating or not.
			if(childAnimation != null)
			{
				parentAnims.Add(childAnimation);
			}
		}

		if(parentAnims.Count == 0)
		{
			StartAnimatingScale(destinationScale);
			return;
		}
	
		StartCoroutine(ShadowScaleLerp(destinationScale, parentAnims));
		
	}

	/// <summary>
	/// With parent scale (1,1,1), RelativeAdditive (0.5,0.5,0) gives (1.5,1.5,1) and RelativeFactor
	/// (2,2,1) gives (2,2,1). Other types use the input directly.
	/// </summary>
	private Vector3 TransformScale(Vector3 input)
	{
		Vector3 retVal;
		if(m_transformType == TransformType.RelativeAdditive)
		{
			retVal = input + transform.parent.localScale;
		}
		else if(m_transformType == TransformType.RelativeFactor)
		{
			retVal = Vector3.Scale(transform.parent.localScale, (input));
		}
		else
		{
			retVal = input;
		}
		return retVal;
	}

	private void StartAnimatingScale(Vector3 destinationScale)
	{
		destinationScale = TransformScale(destinationScale);
		StartCoroutine(AnimationScaleLerp(transform.parent.localScale, destinationScale));
	}

	/// <summary>
	/// On each frame where the parent's scale changed by less than 0.0001, the first queued handle
	/// is destroyed and null entries are dropped. Once none remain, it resolves the target from the
	/// current scale, steps one eased frame and starts AnimationScaleLerp.
	/// </summary>
	private IEnumerator ShadowScaleLerp(Vector3 destinationScale, System.Collections.Generic.List<ScaleAnimation> anim)
	{	
		// This continues until all the shadowing animations are completely finished.
		bool shadowingActive = true;

		// I'm initializing the scale to this place because if you don't then the
		// comparison for detecting whether the other animation has finished will
		// never fire as they will automatically be the same.
		Vector3 lastScale = new Vector3(0f, 0f, 0f);
		bool firstPass = true;

		int counter = 0;

		while(shadowingActive)
		{
			if(!firstPass && Vector3.Distance(lastScale, transform.parent.localScale) < 0.0001)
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
		
				// Walks backwards so that removing an entry does not shift entries still to be
				// checked.
				for(int i = anim.Count - 1; i >= 0; i --)
				{
					if(anim[i] == null)
					{
						anim.RemoveAt(i);
					}
				}
			}
			
			if(anim.Count == 0 && firstPass == false)
			{
				// Relative targets use the scale at handoff time, which may differ from the scale
				// when play was requested.
				destinationScale = TransformScale(destinationScale);
		
				float phaseValueX = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionX, m_easingTypeX);
				float phaseValueY = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionY, m_easingTypeY);
				float phaseValueZ = GetEasingFunction(Time.deltaTime / m_animationTime, m_easingFunctionZ, m_easingTypeZ);

				transform.parent.localScale = new Vector3(	Mathf.Lerp(transform.parent.localScale.x, destinationScale.x, phaseValueX),
														Mathf.Lerp(transform.parent.localScale.y, destinationScale.y, phaseValueY),
														Mathf.Lerp(transform.parent.localScale.z, destinationScale.z, phaseValueZ));

				StartCoroutine(AnimationScaleLerp(transform.parent.localScale, destinationScale, true));
				shadowingActive = false;
			}
			counter ++;
			lastScale = transform.parent.localScale;
			firstPass = false;
			yield return null;
		}
		
	}


	/// <summary>
	/// Each axis is placed at its own easing of elapsedTime / m_animationTime between start and
	/// stop. The loop ends with an exact assignment of stop, so the next animation starts from the
	/// target.
	/// </summary>
	public IEnumerator AnimationScaleLerp(Vector3 start, Vector3 stop, bool shadowStart = false)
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

			transform.parent.localScale = new Vector3(Mathf.Lerp(start.x, stop.x, phaseValueX), Mathf.Lerp(start.y, stop.y, phaseValueY), Mathf.Lerp(start.z, stop.z, phaseValueZ));

			yield return new WaitForEndOfFrame();
		}

		// set the scale precisely for the next animation.
		transform.parent.localScale = Vector3.Lerp(start, stop, 1f);

		// Reverse if we reversed.
		if (m_reverseAnimation && !m_currentlyReversingAnimation)
		{
			// Plays once in reverse, and the flag makes that run end with EndAnimation.
			StartCoroutine(AnimationScaleLerp(stop, start, false));
			m_currentlyReversingAnimation = true;
		}	
		else
		{
			EndAnimation();
		}
		
	}


}
