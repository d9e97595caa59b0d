using UnityEngine;

public class DestroyIfOutsideBounds : MonoBehaviour {

    private float m_maxZDistance = 5f;
	
	// Update is called once per frame
	void Update () {
		// Only the forward z limit of 5 is checked. Moving in x, y or negative z never destroys
		// the object.
		if(transform.position.z >= m_maxZDistance){
            Destroy( gameObject);
        }
	}
}
