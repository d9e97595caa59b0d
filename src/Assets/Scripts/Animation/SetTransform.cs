/*
 * Applies a one-shot change to the parent object's position, rotation and scale, then removes its
 * own game object. Start can first rotate the destination position by a random angle, either
 * around Z only or around all three axes, and then calls SetPosition. Each of the three properties
 * changes only when its flag is set. The inherited transform type picks one of three modes: add
 * the values, multiply them component by component, or assign them outright.
 */
using UnityEngine;

public class SetTransform : AnimationComponent
{
	public bool	m_animatePosition = false;
	public Vector3 m_destinationPosition;

	public bool	m_animateRotation = false;
	public Vector3 m_destinationRotation;

	public bool	m_animateScale = false;
	public Vector3 m_destinationScale;
	
	public enum RandomizeDirection
	{
		NoRandom,
		RandomizeXY,
		RandomizeXYZ
	}
	
	public RandomizeDirection randomDirection = RandomizeDirection.NoRandom;
	
	
	// Use this for initialization
	void Start() 
	{	
		if (randomDirection == RandomizeDirection.RandomizeXY)
		{
			float angle = Random.Range(1, 360);  // return angle in degrees
			
			// Standard 2D rotation of the offset with z kept: for example (1, 0, z) at an angle of
			// 90 becomes about (0, 1, z).
			float x = m_destinationPosition.x * Mathf.Cos(angle * Mathf.Deg2Rad) - m_destinationPosition.y * Mathf.Sin(angle * Mathf.Deg2Rad);
			float y = m_destinationPosition.x * Mathf.Sin(angle * Mathf.Deg2Rad) + m_destinationPosition.y * Mathf.Cos(angle * Mathf.Deg2Rad);
			
			m_destinationPosition = new Vector3(x, y, m_destinationPosition.z);
		}
		else if (randomDirection == RandomizeDirection.RandomizeXYZ)
		{
			// The Euler rotation keeps the vector's length and randomizes its direction in 3D.
			m_destinationPosition = Quaternion.Euler(Random.Range(1, 360), Random.Range(1, 360), Random.Range(1, 360)) * m_destinationPosition;
		}
		
		SetPosition();
    }
	
	void SetPosition() 
	{
		if (m_transformType == TransformType.RelativeAdditive)
		{
			if (m_animatePosition)
			{
				transform.parent.position += m_destinationPosition;
			}
			
			if (m_animateRotation)
			{
				transform.parent.eulerAngles += m_destinationRotation;
			}
			
			if (m_animateScale)
			{
				transform.parent.localScale += m_destinationScale;
			}
		}
		else if (m_transformType == TransformType.RelativeFactor)
		{
			if (m_animatePosition)
			{
				// Component-wise product: a destination of (2, 1, 1) doubles only the parent's X
				// position.
				transform.parent.position = Vector3.Scale(m_destinationPosition, transform.parent.position);
			}
			
			if (m_animateRotation)
			{
				transform.parent.eulerAngles = Vector3.Scale(m_destinationRotation, transform.parent.eulerAngles);
			}
			
			if (m_animateScale)
			{
				transform.parent.localScale = Vector3.Scale(m_destinationScale, transform.parent.localScale);
			}
		}
		else
		{
			if (m_animatePosition)
			{
				transform.parent.position = m_destinationPosition;
			}
			
			if (m_animateRotation)
			{
				transform.parent.eulerAngles = m_destinationRotation;
			}
			
			if (m_animateScale)
			{
				transform.parent.localScale = m_destinationScale;
			}
		}
		
		// Destroys this helper object, not the parent, so the change happens exactly once.
		Destroy(gameObject);
	}
}
