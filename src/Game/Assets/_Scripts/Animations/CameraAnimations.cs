/*
 * Drives short procedural camera moves by rewriting the look target, elevation angle and distance
 * fields of a RoomCameraController and, during shakes, calling its ApplyCameraTransform each
 * frame. A shake eases those three values from their current state to a random offset and back
 * again. An earthquake is a coroutine that runs such shakes one after another. The
 * m_currentlyAnimating flag is the shared state: a shake sets it for its whole run, single shake
 * requests are dropped while it is set, and the earthquake loop waits for it to clear before
 * starting the next shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraAnimations : AnimationComponent
{
	// Easing method object.
	public EasingFunctions.EasingMethod m_easingFunctionLookTarget = EasingFunctions.EasingMethod.Linear;
	// Easing sub-method.
	public EasingFunctions.EasingType m_easingTypeLookTarget;

	// Easing method object.
	public EasingFunctions.EasingMethod m_easingFunctionLookAngle = EasingFunctions.EasingMethod.Linear;
	// Easing sub-method.
	public EasingFunctions.EasingType m_easingTypeLookAngle;

	// Easing method object.
	public EasingFunctions.EasingMethod m_easingFunctionDistanceFromLook = EasingFunctions.EasingMethod.Linear;
	// Easing sub-method.
	public EasingFunctions.EasingType m_easingTypeDistanceFromLook;

	private bool m_currentlyAnimating = false;
	/// <summary>
	/// Captured once in Start; only CameraReset eases back toward these three values.
	/// </summary>
	private Vector3 m_initialCameraLookTarget;
	private float m_initialCameraLookAngle;
	private float m_initialDistanceFromLook;
	
	/// <summary>
	/// Kept so a new earthquake request can stop the previous earthquake loop; any shake that loop
	/// already started keeps running to its end.
	/// </summary>
	private IEnumerator m_currentlyRunningEarthquake = null;

	// Use this for initialization
	void Start()
	{
		RoomCameraController RCC = gameObject.GetComponent<RoomCameraController>();
		m_initialCameraLookTarget = RCC.m_lookTarget;
		m_initialCameraLookAngle = RCC.m_elevationAngle;
		m_initialDistanceFromLook = RCC.m_distanceFromLook;
	}

	public void InvokeCameraShake(float shakeIntensity)
	{
		// Requests that arrive while any shake runs are ignored, not queued.
		if (!m_currentlyAnimating)
		{
			StartCoroutine(CameraShake(shakeIntensity));
		}
	}

	public void InvokeEarthquakeCameraShake(int numberOfShakes)
	{
		if (m_currentlyRunningEarthquake != null)
		{
			StopCoroutine(m_currentlyRunningEarthquake);
		}

		m_currentlyRunningEarthquake = EarthquakeCameraShake(numberOfShakes);
		StartCoroutine(m_currentlyRunningEarthquake);
	}
	
	private IEnumerator EarthquakeCameraShake(int numberOfShakes)
	{
		while (numberOfShakes > 0)
		{
			if (!m_currentlyAnimating)
			{
				// Random.value lies between 0 and 1, so each earthquake shake has an intensity
				// between 0.5 and 0.6.
				float shakeIntensity = Random.value/10f + .5f;
				StartCoroutine(CameraShake(shakeIntensity));
				// The count only drops when a shake actually starts, so a request for 3 shakes
				// runs them back to back, each waiting for the previous one to clear the flag.
				numberOfShakes--;
			}
			
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator CameraShake(float shakeIntensity)
	{
		m_currentlyAnimating = true;

		float animationTime;

		// With no animation time set, duration scales with intensity: 0.55 gives 0.0275 seconds
		// out and as long again back.
		if (m_animationTime <= 0f)
		{
			animationTime = shakeIntensity * .05f;
		}
		else
		{
			animationTime = m_animationTime;
		}
		
		RoomCameraController RCC = FindObjectOfType<RoomCameraController>();

		float seed1 = Random.value - .5f;
		float seed2 = Random.value - .5f;
		// Rescales the two random seeds so their absolute values sum to the intensity: seeds 0.1
		// and 0.1 with intensity 0.5 give a scale of 2.5 and an offset of (0.25, 0.25).
		float seedScale = shakeIntensity / (Mathf.Abs(seed1)+Mathf.Abs(seed2));
		seed1 *= seedScale;
		seed2 *= seedScale;
		
		// Start values come from the controller's current state, so the shake returns to wherever
		// the camera was, not to the values cached in Start.
		Vector3 startLookTarget = RCC.m_lookTarget;
		float startLookAngle = RCC.m_elevationAngle;
		float startDistanceFromLook = RCC.m_distanceFromLook;
		
		Vector3 newLookTarget = RCC.m_lookTarget + new Vector3(seed1, seed2, 0f);
		float newLookAngle = RCC.m_elevationAngle + (Random.value - .5f)*shakeIntensity;
		float newDistanceFromLook = RCC.m_distanceFromLook + (Random.value - .5f)*shakeIntensity;
		
		float elapsedTime = 0f;
		while (elapsedTime < animationTime*2f)
		{
			elapsedTime += Time.unscaledDeltaTime;
			
			float lookTargetStep;
			float lookAngleStep;
			float distanceFromLookStep;
			
			// The first half feeds progress 0 to 1 into the easing and the second half feeds 2
			// minus progress, running 1 back to 0, so one curve carries the camera out and back.
			// On the last frame the argument can dip slightly below zero because elapsed time
			// overshoots twice the duration.
			if (elapsedTime <= animationTime)
			{
				lookTargetStep = GetEasingFunction(elapsedTime / animationTime, m_easingFunctionLookTarget, m_easingTypeLookTarget);
				lookAngleStep = GetEasingFunction(elapsedTime / animationTime, m_easingFunctionLookAngle, m_easingTypeLookAngle);
				distanceFromLookStep = GetEasingFunction(elapsedTime / animationTime, m_easingFunctionDistanceFromLook, m_easingTypeDistanceFromLook);
			}
			else
			{
				lookTargetStep = GetEasingFunction(2f - (elapsedTime / animationTime), m_easingFunctionLookTarget, m_easingTypeLookTarget);
				lookAngleStep = GetEasingFunction(2f - (elapsedTime / animationTime), m_easingFunctionLookAngle, m_easingTypeLookAngle);
				distanceFromLookStep = GetEasingFunction(2f - (elapsedTime / animationTime), m_easingFunctionDistanceFromLook, m_easingTypeDistanceFromLook);
			}
			
			RCC.m_lookTarget = Vector3.Lerp(startLookTarget, newLookTarget, lookTargetStep);
			RCC.m_elevationAngle = Mathf.Lerp(startLookAngle, newLookAngle, lookAngleStep);
			RCC.m_distanceFromLook = Mathf.Lerp(startDistanceFromLook, newDistanceFromLook, distanceFromLookStep);

			RCC.ApplyCameraTransform();

			yield return new WaitForEndOfFrame();
		}

		m_currentlyAnimating = false;
	}

	private void CameraZoom()
	{

	}

	private void CameraPan()
	{

	}

	private IEnumerator CameraReset()
	{
		RoomCameraController RCC = gameObject.GetComponent<RoomCameraController>();
		Vector3 startLookTarget = RCC.m_lookTarget;
		float startLookAngle = RCC.m_elevationAngle;
		float startDistanceFromLook = RCC.m_distanceFromLook;

		float elapsedTime = 0f;
		while (elapsedTime < m_animationTime)
		{
			float lookTargetStep = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionLookTarget, m_easingTypeLookTarget);
			float lookAngleStep = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionLookAngle, m_easingTypeLookAngle);
			float distanceFromLookStep = GetEasingFunction(elapsedTime / m_animationTime, m_easingFunctionDistanceFromLook, m_easingTypeDistanceFromLook);
			
			RCC.m_lookTarget = Vector3.Lerp(startLookTarget, m_initialCameraLookTarget, lookTargetStep);
			RCC.m_elevationAngle = Mathf.Lerp(startLookAngle, m_initialCameraLookAngle, lookAngleStep);
			RCC.m_distanceFromLook = Mathf.Lerp(startDistanceFromLook, m_initialDistanceFromLook, distanceFromLookStep);

			// Elapsed time is added after the values are written, so the first frame eases from
			// progress zero.
			elapsedTime += Time.unscaledDeltaTime;

			yield return new WaitForEndOfFrame();
		}
	}
}
