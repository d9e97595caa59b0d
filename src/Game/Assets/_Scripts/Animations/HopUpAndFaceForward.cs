/*
 * Lifts the parent one unit along negative z, turns it back to zero rotation, and then drops it
 * back. It does this by spawning sibling animation objects under the parent. The lift and the turn
 * start together, and the drop is created only after the turn's object has been destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HopUpAndFaceForward : AnimationComponent
{
	public float m_rotationSpeed = 10f;
	
	// Use this for initialization
	void Start()
	{
		GameObject posUpAnimObj = new GameObject();
		posUpAnimObj.transform.parent = transform.parent;
		PositionAnimation posUpAnim = posUpAnimObj.AddComponent<PositionAnimation>();
		posUpAnim.m_destinationPosition = new Vector3(0f, 0f, -1f);
		posUpAnim.m_animationTime = .3f;
		posUpAnim.m_transformType = AnimationComponent.TransformType.RelativeAdditive;
		
		GameObject rotForwardAnimObj = new GameObject();
		rotForwardAnimObj.transform.parent = transform.parent;
		RotationAnimation rotForwardAnim = rotForwardAnimObj.AddComponent<RotationAnimation>();
		rotForwardAnim.m_destinationRotation = new Vector3(0f, 0f, 0f);
		// Duration is the current z angle divided by speed, so 90 degrees at a speed of 10 gives 9
		// seconds, and a zero angle gives zero.
		rotForwardAnim.m_animationTime = transform.parent.eulerAngles.z/m_rotationSpeed;
		rotForwardAnim.m_transformType = AnimationComponent.TransformType.Absolute;
		
		StartCoroutine(DropBackDown(rotForwardAnimObj));
	}
	
	private IEnumerator DropBackDown(GameObject rotAnimObj)
	{
		// A destroyed GameObject compares equal to null in Unity, so this loop polls once per
		// frame until the rotation object is gone.
		while (rotAnimObj != null)
		{
			yield return new WaitForEndOfFrame();
		}
		
		GameObject posDownAnimObj = new GameObject();
		posDownAnimObj.transform.parent = transform.parent;
		PositionAnimation posDownAnim = posDownAnimObj.AddComponent<PositionAnimation>();
		posDownAnim.m_destinationPosition = new Vector3(0f, 0f, 1f);
		posDownAnim.m_animationTime = .3f;
		posDownAnim.m_transformType = AnimationComponent.TransformType.RelativeAdditive;
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
}
