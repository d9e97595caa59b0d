using UnityEngine;

/// <summary>
/// One-shot: sets the parent's 3D and 2D colliders, whichever exist, to m_colliderEnable, then
/// removes itself.
/// </summary>
public class ToggleCollider : MonoBehaviour 
{
	public bool m_colliderEnable = false;
	
	// Use this for initialization
	void Start () 
	{
		Collider collider = transform.parent.GetComponent<Collider>();
		if (collider != null) collider.enabled = m_colliderEnable;
		
		Collider2D collider2d = transform.parent.GetComponent<Collider2D>();
		if (collider2d != null) collider2d.enabled = m_colliderEnable;
		
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
