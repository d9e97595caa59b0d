using UnityEngine;

public class DestroySelfAfterTime : MonoBehaviour {

    float m_elapsedTime = 0;
    public float m_duration = 1;
	
	// Update is called once per frame
	void Update () {
        m_elapsedTime += Time.deltaTime;
        // Uses a strict comparison. A duration of 0 destroys the object on the first frame with a
        // nonzero deltaTime.
        if (m_elapsedTime > m_duration)
        {
            Destroy(gameObject);
        }
	}
}
