/*
 * On start, destroys each child of this object's parent that carries a position, rotation, scale
 * or wobble animation component.
 */
using UnityEngine;

public class HaltAllAnimations : AnimationComponent
{
	// Use this for initialization
	void Start()
	{
		DestroyAllAnimationObjects();
	}
	
	private void DestroyAllAnimationObjects()
	{
		foreach (Transform child in transform.parent)
		{
			PositionAnimation animation = child.GetComponent<PositionAnimation>();
			if (animation != null)
			{
				// Unity defers Destroy to the end of the frame, so destroying inside the loop does
				// not disturb the iteration over children.
				Destroy(child.gameObject);
			}
			
			RotationAnimation rAnimation = child.GetComponent<RotationAnimation>();
			if (rAnimation != null)
			{
				Destroy(child.gameObject);
			}
			
			ScaleAnimation sAnimation = child.GetComponent<ScaleAnimation>();
			if (sAnimation != null)
			{
				Destroy(child.gameObject);
			}
			
			Wobble wAnimation = child.GetComponent<Wobble>();
			if (wAnimation != null)
			{
				Destroy(child.gameObject);
			}
		}
	}
}
