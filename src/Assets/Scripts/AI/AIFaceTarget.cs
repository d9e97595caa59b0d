/*
 * Turns m_facingSource toward the taunt target, or otherwise the selector's pick, over several
 * frames. PerfomAction computes the goal rotation and selects the action. Update then rotates
 * toward the goal and, once within a degree, exhausts the character and finishes.
 */
using UnityEngine;
using UnityEngine.Events;


public class AIFaceTarget : AIController
{
	public float m_rotateSpeed = 800.0f;

	private TargetSelector m_targetselector = null;
	public Transform m_facingSource;

	private Quaternion m_targetRotation;
	private bool m_isRotating = false;


	// Use this for initialization
	protected override void Start()
	{
		base.Start();//Required since AIController is implementing a Start function

		m_targetselector = GetComponent<TargetSelector>();
	}

	public override void PerfomAction()
	{
		GameObject currentTarget;
		if(m_targetselector.tauntTarget != null)
		{
			currentTarget = m_targetselector.tauntTarget;
		}
		else
		{
			currentTarget = m_targetselector.Picktarget();
		}

		if(currentTarget == null)
		{
			DoNothing();
			return;
		}

		Vector3 targetPos = currentTarget.transform.position;

		Vector3 direction = targetPos - m_facingSource.position;
		direction.Normalize();

		// Looking along Game.DOWN_AXIS with direction as the up vector makes the source's up axis
		// point at the target.
		m_targetRotation = Quaternion.LookRotation(Game.DOWN_AXIS, direction);

		m_isRotating = true;

		ActionSelected();
	}

	void Update()
	{
		if(!m_isRotating) return;

		// At the default 800 degrees per second and 60 frames per second, each frame turns at most
		// about 13.3 degrees.
		Quaternion newRotation = Quaternion.RotateTowards(m_facingSource.rotation, m_targetRotation, m_rotateSpeed * Time.deltaTime);

		m_facingSource.rotation = newRotation;


		float angleOffset = 0.0f;
		if(m_facingSource.eulerAngles.y != 0)
		{
			m_facingSource.eulerAngles = new Vector3(0.0f, 0.0f, m_facingSource.rotation.eulerAngles.z);
			angleOffset = 180.0f;
		}

		float remainingDegrees = Quaternion.Angle(m_targetRotation, m_facingSource.rotation) - angleOffset;

		if(remainingDegrees < 1.0f)
		{
			m_character.Exhaust();
			m_isRotating = false;

			ActionFinished();
		}

	}

}
