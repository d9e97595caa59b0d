/*
 * Turns a separate rotation target each frame toward one chosen heading. In order of priority that
 * is the flick aim point while being flicked, the rigidbody's travel direction when it moves fast
 * enough, an explicit look target, a taunt target, or the initial rotation after ReturnToFront.
 * Turning is capped at the speed tied to whichever source won. Lock counters override all of this.
 * A look target stays set until a frame ends within half a degree of that frame's heading, or
 * until a lock clears it, and then its callback runs once.
 */
using UnityEngine;
using UnityEngine.Events;

public class FaceMoveDirection : MonoBehaviour
{
	private static float ON_TARGET_ANGLE_THRESHOLD = 0.5f;
	private static float SPIN_LOCKED_TURN_SPEED = 360f;

	public bool m_rotateOnAim;
	public Transform m_rotationTarget;
	public float m_aimRotateSpeed = 3000f;
	public float m_movingRotateSpeed = 600f;
	public float m_tauntRotateSpeed = 400f;
	public float m_stoppedRotateSpeed = 100f;
	private Quaternion m_initialRotation;
	private Quaternion m_tauntRotation;
	private Vector3? m_lookTarget;
	private bool m_returnToFaceFront = false;
	private Rigidbody2D m_rigidbody;
	private FlickController m_flickController;
	private UnityAction m_onFacingTargetComplete;
	/// <summary>
	/// Counters rather than flags, so nested LockOn and LockOff pairs balance; only a value above
	/// zero counts as locked.
	/// </summary>
	private int m_LockedOn = 0;
	private int m_spinLockedOn = 0;
	private Vector3 m_originalScale;
	private float m_scaleForSeconds = 0f;

	void Start()
	{
		if (m_rotationTarget == null)
		{
			Debug.LogError("Must assign a rotationTarget to FaceMoveDirection for " + gameObject.name);
			return;
		}
		
		m_originalScale = m_rotationTarget.transform.localScale;
		
		Utility.GetRequiredComponent(gameObject, ref m_rigidbody, string.Empty);
		m_initialRotation = m_rotationTarget.rotation;
		
		if (m_rotateOnAim)
		{
			Utility.GetRequiredComponent(gameObject, ref m_flickController, string.Empty);
		}
	}

	void Update () 
	{
		if (m_rotationTarget == null)
		{
			return;
		}
		
		if (m_scaleForSeconds > 0f)
		{
			m_scaleForSeconds -= Time.unscaledDeltaTime;
			
			// The timer counts unscaled time, so the time scale does not stretch it.
			if (m_scaleForSeconds <= 0f && m_rotationTarget != null)
			{
				m_rotationTarget.transform.localScale = m_originalScale;
			}
		}
	
		if (m_LockedOn > 0)
		{
			// A hard lock freezes rotation and drops any pending look target, firing its callback.
			EndLookTowards ();
			return;
		}

		if (m_spinLockedOn > 0)
		{
			// Spinning uses scaled time and turns 360 degrees per second about z.
			m_rotationTarget.transform.Rotate (new Vector3 (0, 0, SPIN_LOCKED_TURN_SPEED * Time.deltaTime));
			EndLookTowards ();
			return;
		}

		Quaternion currentRotation = m_rotationTarget.rotation;
		Quaternion targetRotation;
		
		float turnSpeed = 0f;
		
		// m_flickController is only fetched when m_rotateOnAim is set, so the left operand guards
		// this call.
		if (m_rotateOnAim && m_flickController.IsBeingFlicked())
		{
			Vector3 aimDirection = m_flickController.GetCurrentPos() - transform.position;
			targetRotation = Quaternion.LookRotation(Game.DOWN_AXIS, aimDirection);
			turnSpeed = m_aimRotateSpeed;
		}
		else if (m_rigidbody != null && m_rigidbody.velocity.sqrMagnitude > Game.Get ().puckMovingThresholdSquared)
		{
			Vector3 moveDirection = m_rigidbody.velocity.normalized;
			moveDirection.z = 0;

			targetRotation = Quaternion.LookRotation(Game.DOWN_AXIS, moveDirection); // movin'
			turnSpeed = m_movingRotateSpeed;
		}
		else
		{
			TargetSelector targetSelector = GetComponent<TargetSelector>();
			if (m_lookTarget != null)
			{
				Vector3 direction = m_lookTarget.Value - transform.position;
				direction.z = 0;
				
				targetRotation = Quaternion.FromToRotation(Game.FORWARD_AXIS, direction);
				turnSpeed = m_movingRotateSpeed;
			}
			else if (targetSelector != null && targetSelector.tauntTarget != null)
			{
				Vector3 direction = targetSelector.tauntTarget.transform.position - transform.position;
				direction.z = 0;
				
				m_tauntRotation = Quaternion.FromToRotation(Game.FORWARD_AXIS, direction);
				targetRotation = m_tauntRotation;
				
				turnSpeed = m_tauntRotateSpeed;
			}
			else if (m_returnToFaceFront)
			{
				targetRotation = m_initialRotation;
				turnSpeed = m_stoppedRotateSpeed;
			}
			else
			{
				return;
			}
		}
		
		// Turn speed is in degrees per second: 600 at 60 frames per second moves at most 10
		// degrees this frame.
		Quaternion nextRotation = Quaternion.RotateTowards(currentRotation, targetRotation, turnSpeed * Time.deltaTime);
		m_rotationTarget.rotation = nextRotation;
		
		float epsilon = 0;
		// A result with a nonzero y Euler angle is flattened to its z angle alone, and 180 degrees
		// is then deducted from the angle measured for the on-target check below.
		if (m_rotationTarget.eulerAngles.y != 0)
		{
			m_rotationTarget.eulerAngles = new Vector3(0f, 0f, m_rotationTarget.rotation.eulerAngles.z);
			epsilon = 180f;
		}
		
		float angleToTarget = Quaternion.Angle(m_rotationTarget.rotation, targetRotation) - epsilon;
		
		if (m_lookTarget != null)
		{
			Debug.Log("angleToTarget: " +angleToTarget);
		}
		
		bool onTarget = angleToTarget <= ON_TARGET_ANGLE_THRESHOLD;
		if (m_lookTarget != null && onTarget)
		{
			EndLookTowards ();
		}
		else if (m_returnToFaceFront && onTarget)
		{
			m_returnToFaceFront = false;
		}
	}
	public void LockOn ()
	{
		m_LockedOn++;
	}
	
	public void LockOff ()
	{
		m_LockedOn--;
	}

	public void SpinLockOn ()
	{
		m_spinLockedOn++;
	}

	public void SpinLockOff ()
	{
		m_spinLockedOn--;
	}

	public void ScaleUp(float scale, float seconds)
	{
		if (m_rotationTarget != null)
		{
			m_scaleForSeconds = seconds;
			// Scales from the original scale, so repeated calls replace rather than compound, and
			// each call restarts the timer.
			m_rotationTarget.transform.localScale = m_originalScale * scale; 
		}
	}

	public void LookTowards(Vector3? lookTarget, UnityAction onFacingTargetComplete = null)
	{
		// Replaces any earlier target and callback without invoking the old callback; passing null
		// cancels the look.
		m_lookTarget = lookTarget;
		m_onFacingTargetComplete = onFacingTargetComplete;
	}

	public void EndLookTowards()
	{
		if(m_lookTarget == null)
		{
			return;
		}
		
		if (m_onFacingTargetComplete != null)
		{
			// The fields are cleared after the callback returns, so a target set from inside the
			// callback is cleared as well.
			m_onFacingTargetComplete.Invoke();
		}
		
		m_onFacingTargetComplete = null;
		
		m_lookTarget = null;
	}
	
	public void ReturnToFront()
	{
		m_returnToFaceFront = true;
	}
	
	public Transform GetRotationTarget()
	{
		return m_rotationTarget;
	}
}
