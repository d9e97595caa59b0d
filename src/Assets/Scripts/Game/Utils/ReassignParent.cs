/*
 * Moves m_child (this object's parent when unset) under m_newParent (its grandparent when unset),
 * then destroys this helper object.
 */
using UnityEngine;

public class ReassignParent : MonoBehaviour
{
	public GameObject m_child;
	public GameObject m_newParent;
	public bool m_reassignOnStart;
	// Use this for initialization
	void Start ()
	{
		if(m_reassignOnStart)
		{
			ReassignChildToParent();	
		}
	}

	public void ReassignChildToParent()
	{
		if(m_child == null)
		{
			m_child = gameObject.transform.parent.gameObject;
		}
	
		if(m_newParent == null)
		{
			m_child.transform.parent = m_child.transform.parent.parent;
		}
		else
		{
			m_child.transform.SetParent(m_newParent.transform);
		}

		Destroy(this.gameObject);
	}

}
