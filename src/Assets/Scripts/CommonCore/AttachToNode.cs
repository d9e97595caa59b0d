/*
 * Moves this object onto a named child node of its parent at startup, copying the node's position
 * and rotation, then removes this component. If the parent has a FaceMoveDirection with a rotation
 * target, the node is searched under that target instead.
 */
using UnityEngine;

public class AttachToNode : MonoBehaviour {

	public	string	m_nodeName;
	Transform	m_node = null;

	// Use this for initialization
	void Start ()
	{
        if (transform.parent != null)
        {

            FaceMoveDirection faceMoveDir = transform.parent.GetComponent<FaceMoveDirection>();
            if (faceMoveDir == null || faceMoveDir.m_rotationTarget == null)
            {
                m_node = transform.parent.FindChild(m_nodeName);
            }
            else
            {
                m_node = faceMoveDir.m_rotationTarget.FindChild(m_nodeName);
            }
            if (m_node == null)
            {
                Debug.LogError("AttachToNode attempted on " + transform.parent.name + " but it has no: " + m_nodeName + " node!");
                // Returning here skips Destroy(this), so the component stays when the node is
                // missing.
                return;
            }

            transform.position = m_node.position;
            transform.rotation = m_node.rotation;
            transform.SetParent(m_node);
        }
        Destroy(this);
	}
}
