/*
 * Flies this object along a curved path from a start transform to the world point that sits behind
 * a UI item card, then reveals that card with an explosion and a fizzle sound. Start fixes the
 * target and a bent control point once. PlayRocketAnimation arms the flight by setting the elapsed
 * time to zero. Update then moves the object each frame until the duration runs out.
 */
using UnityEngine;

public class ChestItemAnimation : MonoBehaviour
{
	public GameObject m_itemUiElement;

	public float m_duration = 1f;
	public float m_curveAmount = 1f;
	public AudioClip m_explosionAudio;
	public AudioClip m_rocketAudio;
	public AudioClip m_fizzleAudio;
	public ParticleSystem m_rocketParticle;
	public ParticleSystem m_explodeParticlePrefab;
	public Transform m_rocketStartSource;

	private Vector3 m_rocketStart;
	private Vector3 m_rocketControl;
	private Vector3 m_rocketTarget;

	/// <summary>
	/// Negative means idle: Update does nothing until PlayRocketAnimation sets this to zero, and it
	/// goes back to -1 when the flight ends.
	/// </summary>
	private float m_elapsedTime = -1f;

	public void Start()
	{
		RectTransform rTrans = m_itemUiElement.GetComponent<RectTransform>();
		// Casts a ray from the main camera through the card's screen position and meets it with
		// the z = 0 plane, so the object flies to the world point drawn under the card.
		Ray ray = RectTransformUtility.ScreenPointToRay(Camera.main, rTrans.position);
		Plane plane = new Plane(new Vector3(0,0,-1),0);
		float enter;
		plane.Raycast(ray, out enter);
		m_rocketTarget = ray.GetPoint(enter);
		m_rocketStart = m_rocketStartSource.position;

		// The control point is the midpoint pushed 2 units outward from the z axis in its own xy
		// direction. For example, start (0,0,0) and target (2,0,0) give midpoint (1,0,0), axis
		// (1,0,0) and control (3,0,0). A midpoint on the z axis normalizes to zero and gets no
		// push.
		m_rocketControl = (m_rocketStart + m_rocketTarget) / 2f;
		Vector3 axis = m_rocketControl;
		axis.z = 0;
		axis.Normalize();
		m_rocketControl += axis * 2;
	}

	public void Update()
	{
		if (m_elapsedTime < 0)
			return;

		m_elapsedTime += Time.deltaTime;
		if(m_elapsedTime > m_duration)
		{
			m_elapsedTime = m_duration;
			m_elapsedTime = -1;

			SetItemCardToVisible();
			PlayExplosionSound();
			PlayFizzleSound(0.1f);

			return;
		}

		float progress = GetProgress();

		transform.position = CurveLerp(m_rocketStart, m_rocketControl, m_rocketTarget, progress);
	}

	public void DisableItemSphere()
	{
		gameObject.SetActive(false);
		transform.position = m_rocketStart;
	}

	public float GetProgress()
	{
		return m_elapsedTime / m_duration;
	}

	public void PlayRocketAnimation()
	{
		PlayRocketSound();

		// Only the start is read again here; the control point and target keep the values computed
		// in Start.
		m_rocketStart = m_rocketStartSource.position;
		m_elapsedTime = 0f;
		if (m_rocketParticle != null)
			m_rocketParticle.Play();
	}

	public void SetItemCardToVisible()
	{
		ChestOpenCard cardScript = m_itemUiElement.GetComponentInChildren<ChestOpenCard>();

		m_itemUiElement.SetActive(true);

		m_itemUiElement.GetComponent<Animator>().Play("ItemAppear",-1,0);

		cardScript.ShowEffect(m_rocketTarget);
	}

	public void PlayRocketSound()
	{
		// Pitch is 1 + (r - 0.4) / 2 for r in [0,1], so it ranges from 0.8 to 1.3; r = 0.9 gives
		// 1.25.
		AudioManager.PlaySoundWithPitchShift(m_rocketAudio, 1f, 1f+(Random.value-0.4f)/2);
	}

	public void PlayExplosionSound()
	{
		AudioManager.PlaySound(m_explosionAudio);

		if(m_explodeParticlePrefab != null)
			Instantiate(m_explodeParticlePrefab,m_rocketTarget,m_explodeParticlePrefab.transform.rotation);
	}

	public void PlayFizzleSound(float waitTime)
	{
		AudioManager.PlaySoundDelayed(m_fizzleAudio,waitTime,0.15f);
	}

	//quadratic bezier curve lerp
	public Vector3 CurveLerp(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, float t){
	
			Vector3 p0 = Vector3.Lerp(startPoint, controlPoint, t);
			Vector3 p1 = Vector3.Lerp(controlPoint, endPoint, t);
			return Vector3.Lerp(p0,p1,t);
	}


}
