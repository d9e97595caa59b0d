/*
 * Swaps every mesh renderer under m_flashTarget to a flash material and back again. Awake records
 * each renderer's material in the same order as the renderers, so Flash(false) restores each one
 * by index.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlashTarget : MonoBehaviour
{
	public GameObject m_flashTarget;
	public Material m_flashMaterial;

	MeshRenderer[] m_flashMeshes;
	List<Material> m_meshMaterials;

	// Use this for initialization
	void Awake()
	{
		m_flashMeshes = m_flashTarget.transform.GetComponentsInChildren<MeshRenderer>();
		m_meshMaterials = new List<Material>( m_flashMeshes.Length );
		foreach( MeshRenderer mr in m_flashMeshes )
			m_meshMaterials.Add( mr.material );
	}

	public void Flash( bool flashOn )
	{
		for( int i = 0; i < m_flashMeshes.Length; ++i )
		{
			MeshRenderer mesh = m_flashMeshes[i];
			if( flashOn )
				mesh.material = m_flashMaterial;
			else
				mesh.material = m_meshMaterials[i];
		}
	}
}
