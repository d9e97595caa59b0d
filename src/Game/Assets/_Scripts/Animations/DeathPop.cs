/*
 * Throws an object out of the scene when its assigned HealthComponent reports a kill. It moves the
 * object under the room, makes its rigidbody dynamic, and applies a random impulse and spin.
 * Update later destroys the object once its z position reaches 5. Each tuning value falls back to
 * the matching Game setting while its field is negative, so the -1 defaults select the global
 * value.
 */
using UnityEngine;

public class DeathPop : MonoBehaviour
{
	public HealthComponent m_healthComponent;
	public float m_forceMin = -1f;
	public float m_forceMax = -1f;
	public float m_scatterX = -1f;
	public float m_scatterY = -1f;
	public float m_spinMin = -1f;
	public float m_spinMax = -1f;
	public float m_towardsCameraBias = -1f;

	/// <summary>
	/// A negative field defers to Game.Get(); zero or any positive value overrides it for this
	/// object.
	/// </summary>
	public float forceMin
	{
		get 
		{ 
			return m_forceMin < 0f 
				? Game.Get().m_deathPopForceMin 
				: m_forceMin; 
		}
	}

	public float forceMax
	{
		get 
		{ 
			return m_forceMax < 0f 
				? Game.Get().m_deathPopForceMax 
				: m_forceMax; 
		}
	}

	public float scatterX
	{
		get 
		{ 
			return m_scatterX < 0f 
				? Game.Get().m_deathPopScatterX 
				: m_scatterX; 
		}
	}

	public float scatterY
	{
		get 
		{ 
			return m_scatterY < 0f 
				? Game.Get().m_deathPopScatterY 
				: m_scatterY; 
		}
	}

	public float spinMin
	{
		get 
		{ 
			return m_spinMin < 0f 
				? Game.Get().m_deathPopSpinMin 
				: m_spinMin; 
		}
	}

	public float spinMax
	{
		get 
		{ 
			return m_spinMax < 0f 
				? Game.Get().m_deathPopSpinMax 
				: m_spinMax; 
		}
	}

	public float towardsCameraBias
	{
		get 
		{ 
			return m_towardsCameraBias < 0f 
				? Game.Get().m_deathPopCameraBias 
				: m_towardsCameraBias; 
		}		
	}

	void Start()
	{
		if (m_healthComponent == null)
		{
			Debug.LogError("DeathPop animation for ' " + name + " 'needs to be assigned a HealthComponent"); 
			return;
		}
		
		m_healthComponent.AddOnKilledAction(OnKilled);	
	}
	
	void Update()
	{
		if (transform.position.z >= 5.0f)
		{
			Destroy(gameObject);
		}
	}
	
	void OnKilled()
	{
		transform.SetParent(Room.Get().transform);

		Rigidbody rigidbody = GetComponent<Rigidbody>();
		if (rigidbody == null)
		{
			Debug.LogError(gameObject.name + "'s DeathPop is missing a target rigidbody");
			return;
		}
		
		rigidbody.isKinematic = false;
	
		float force = Random.Range(forceMin, forceMax);
		
		float scatterRotX = Random.Range(-scatterX, scatterX);
		float scatterRotY = Random.Range(-scatterY, scatterY);
		Quaternion scatterRot = Quaternion.Euler ( scatterRotX,scatterRotY, 0.0f);
		
		Vector3 vectorTowardsCamera = Camera.main.transform.position - transform.position;
		vectorTowardsCamera.Normalize();
		
		Vector3 vectorForward = new Vector3(0f, 0f, -1f);
		// Bias 0 pops straight along negative z and bias 1 straight at the main camera; values in
		// between blend the two directions.
		Vector3 poppedVector = Vector3.Lerp(vectorForward, vectorTowardsCamera, towardsCameraBias);

		Vector3 randomPopVector = scatterRot * poppedVector;
		
		Vector3 spinVector = new Vector3(Random.Range(spinMin, spinMax), Random.Range(spinMin, spinMax), Random.Range(spinMin, spinMax));
		// Random.Range with integer arguments excludes the maximum and returns 0 or 1, so the
		// whole spin vector is negated half the time.
		spinVector *= Random.Range(0, 2)==1 ? -1 : 1;

		// Mass is added to the rolled force, so a force of 3 on a mass of 2 gives an impulse scale
		// of 5.
		force = force + rigidbody.mass;
		
		rigidbody.AddForce(randomPopVector * force, ForceMode.Impulse);
		rigidbody.AddTorque(spinVector, ForceMode.Impulse);
	}
}
