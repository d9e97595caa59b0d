/*
 * Turns the object each frame at m_rotations degrees per second on each axis. The Adjust methods
 * add to one axis's speed while it runs.
 */
using UnityEngine;

public class SpinForeverAnimation : MonoBehaviour 
{
	public Vector3 m_rotations;
	
	void Update () {
        transform.eulerAngles = transform.eulerAngles + m_rotations * Time.deltaTime;
    }
	
	public void AdjustXRotation(float x)
	{
		m_rotations.x += x;
	}
	
	public void AdjustYRotation(float y)
	{
		m_rotations.y += y;
	}
	
	public void AdjustZRotation(float z)
	{
		m_rotations.z += z;
	}
}
