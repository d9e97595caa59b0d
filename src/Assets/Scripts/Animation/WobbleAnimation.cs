/*
 * Wobbles this object's own local X and Y angles in a shrinking circle. Awake records the local
 * rotation and sets the first target. Update interpolates from the start angles toward that target
 * at m_speed per second. Once both axes are within 0.1 degrees, Update multiplies the magnitude by
 * m_wobbleDecay and sets the next target 90 degrees further round. When the magnitude falls below
 * the threshold, the component removes itself and OnDestroy restores the recorded rotation.
 */
using UnityEngine;

public class WobbleAnimation : MonoBehaviour
{
	public float 	m_wobbleMagnitude 								= 40f;
	public float 	m_speed 										= 8f;

    private Vector3 initialRotation;

	private float 	startX;
	private float 	startY;
	private float 	currentX;
	private float 	currentY;

	private float 	targetX;
	private float 	targetY;
	private float 	step;

	private float 	startTime;

	private Vector3 rotateVector;
	public float	m_wobbleStopThreshold 							= 0.1f;

	public int 		m_angle											= -1;
	public float 	m_wobbleDecay 									= .75f;	// how quickly should the object stop moving
	private bool	firstAngle										= true;

    private void Awake()
    {
        initialRotation = transform.localEulerAngles;

		SetupWobble();
    }

	private void Update()
	{
		// get current and lerp values
		step = (Time.time - startTime) * m_speed;
		// step passes 1 after 1/m_speed seconds (0.125 s at speed 8). LerpAngle clamps it, so the
		// angle then holds at the target.
		currentX = Mathf.LerpAngle(startX, rotateVector.x, step);
		currentY = Mathf.LerpAngle(startY, rotateVector.y, step);
		
		transform.localEulerAngles = new Vector3(currentX, currentY, initialRotation.z);
		
		if (Mathf.Abs(currentX - rotateVector.x) < .1 && Mathf.Abs(currentY - rotateVector.y) < .1)
		{
			m_wobbleMagnitude *= m_wobbleDecay;
			
			SetupWobble();
		}
	}
	
	// setup start, current, target and angle values for wobble
	private void SetupWobble()
	{
		rotateVector = SetWobble();
		
		// Each new leg starts from where the last one ended. On the first call currentX and
		// currentY are still 0.
		startX = currentX;
		startY = currentY;
		
		startTime = Time.time;
		
		if (m_wobbleMagnitude < m_wobbleStopThreshold)
		{
			// Removes only this component, which still triggers the rotation reset in OnDestroy.
			Destroy(this);
		}
	}
	
	private Vector3 SetWobble()
	{
		if (m_angle < 0)
		{
			m_angle = Random.Range(1, 360);
		}
		else if (!firstAngle)
		{
			m_angle = m_angle + 90; // aways turn clockwise
		}
		
		firstAngle = false;
		
		targetX = Mathf.Sin(m_angle * 2 * Mathf.PI / 360) * m_wobbleMagnitude;
		targetY = Mathf.Cos(m_angle * 2 * Mathf.PI / 360) * m_wobbleMagnitude;
		
		targetX = Mathf.Clamp(targetX, -60, 60);
		targetY = Mathf.Clamp(targetY, -60, 60);
		
		rotateVector = new Vector3(targetX, targetY, 0);
		
		return rotateVector;
	}

    private void OnDestroy()
    {
        transform.localEulerAngles = initialRotation;
    }
}
