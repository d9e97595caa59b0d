/*
 * Keeps turning its parent a quarter turn on z. It creates a sibling object with a
 * RotationAnimation aimed 90 or -90 degrees relative to the current angles, waits until that
 * object is gone, then creates the next one.
 */
using UnityEngine;
using System.Collections;

public class Rotate90DegreesRandomly : MonoBehaviour {

	public float m_animationTime;
	public EasingFunctions.EasingMethod m_easingFunctionZ;
	public EasingFunctions.EasingType m_easingTypeZ;
	// Use this for initialization
	void Start () {
		Rotate90Degrees();
	}

	void Rotate90Degrees()
	{
		GameObject rotater = new GameObject();
		rotater.name = "Rotate90Degrees";
		rotater.transform.parent = transform.parent;
		RotationAnimation rotation = rotater.AddComponent<RotationAnimation>();
		// Random.value lies in [0,1], so each direction comes up about half the time.
		if(Random.value < 0.5)
		{
			rotation.m_destinationRotation = new Vector3(0f, 0f, 90f);
		}
		else
		{
			rotation.m_destinationRotation = new Vector3(0f, 0f, -90f);
		}
		
		rotation.m_animationTime = m_animationTime;
		rotation.m_easingFunctionZ = m_easingFunctionZ;
		rotation.m_easingTypeZ = m_easingTypeZ;
		rotation.m_transformType = AnimationComponent.TransformType.RelativeAdditive;
		StartCoroutine(WaitForObjectDestruction(rotater));
		
	}


	IEnumerator WaitForObjectDestruction(GameObject gameObject)
	{
		while(gameObject != null)
		{
			yield return new WaitForEndOfFrame();
		}

		Rotate90Degrees();
	}
}
