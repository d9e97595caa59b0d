/*
 * Tilts the parent in a decaying wobble. Awake records the parent's rotation, disables any
 * FaceMoveDirection on it, and starts DoWobble. Each DoWobble pass eases the parent's X and Y
 * angles toward a target set by the wobble angle and magnitude, over m_animationTime, and then
 * shrinks the magnitude by m_wobbleLoss. If the magnitude is still above the threshold, the pass
 * starts itself again. Otherwise it restores the rotation, re-enables FaceMoveDirection and
 * destroys this object.
 */
using UnityEngine;
using System.Collections;

public class Wobble : AnimationComponent 
{
	public bool			m_clockwise							= false;
	public float 		m_wobbleMagnitude 					= 40f;
	public float 		m_wobbleAngle 						= -1f;
	public float 		m_wobbleStopThreshold 				= 0.1f;
	public float 		m_wobbleLoss 						= 0.70f;	// how quickly should the object stop moving
    private Vector3 	initialRotation;
	private bool 		firstAngle 							= true;

    private void Awake()
    {
		
        initialRotation = transform.parent.eulerAngles;
		
		FaceMoveDirection fmd = transform.parent.GetComponent<FaceMoveDirection>();
		if (fmd != null)
		{
			fmd.enabled = false;
		}
		
		StartCoroutine(DoWobble());
    }

    private void OnDestroy()
    {
        // Restores the recorded rotation on any destruction, including one in the middle of a
        // wobble.
        transform.parent.transform.eulerAngles = initialRotation;
    }

    public IEnumerator DoWobble()
    {
		// A value of -1 means a random starting direction. Otherwise the first pass keeps the
		// given angle and each later pass steps it by 45 degrees.
		if (m_wobbleAngle == -1)
		{
			m_wobbleAngle = Random.Range(1, 360);
			firstAngle = false;
		}
		else if (firstAngle)
		{
			firstAngle = false; // delay first magnitude change - start wobbling in current direction first 
		}
		else if (m_clockwise)
		{
			m_wobbleAngle += 45f;
		}
		else
		{
			m_wobbleAngle -= 45f;
		}
		
		// With angle 90 and magnitude 40, targetX is 40 and targetY is about 0. The clamp caps
		// each tilt at 60 degrees.
		float targetX = Mathf.Clamp(Mathf.Sin(m_wobbleAngle * 2 * Mathf.PI / 360) * m_wobbleMagnitude, -60, 60);
		float targetY = Mathf.Clamp(Mathf.Cos(m_wobbleAngle * 2 * Mathf.PI / 360) * m_wobbleMagnitude, -60, 60);
		
		Vector3 targetAngles = new Vector3(targetX, targetY, initialRotation.z);
		
		Vector3 currentAngles = transform.parent.eulerAngles;
		
		float elapsedTime = 0.0f;
		
		while (elapsedTime <= m_animationTime)
		{	
			float lerpValue = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunction, m_easingType);

			float x = Mathf.LerpAngle(currentAngles.x, targetAngles.x, lerpValue);
			float y = Mathf.LerpAngle(currentAngles.y, targetAngles.y, lerpValue);
			
			transform.parent.eulerAngles = new Vector3(x, y, currentAngles.z);
			
			elapsedTime += Time.deltaTime;
			
			yield return new WaitForEndOfFrame();
		}
		
		// Starting at 40 with a loss of 0.7, the magnitude goes 28, 19.6 and so on, and reaches
		// the 0.1 threshold after 17 passes.
		m_wobbleMagnitude *= m_wobbleLoss;
		
		if (m_wobbleMagnitude <= m_wobbleStopThreshold)
		{
			transform.parent.eulerAngles = initialRotation;
			
			FaceMoveDirection fmd = transform.parent.GetComponent<FaceMoveDirection>();
			if (fmd != null)
			{
				fmd.enabled = true;
			}
			
			transform.parent.eulerAngles = initialRotation;
			
			Destroy(gameObject);
		}
		else
		{
			StartCoroutine(DoWobble());
		}
	}
}
