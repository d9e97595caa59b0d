/*
 * Spawns copies of a prefab as children of this object at a fixed interval, for as long as it
 * exists, pushing each copy with a random force. Once the child count reaches the cap, the oldest
 * child is destroyed before each new spawn.
 */
using UnityEngine;
using System.Collections;

public class ObjectSpawner : MonoBehaviour {

    public  float       m_maxNumberOfObjects;
    public  GameObject  m_objectToSpawn;
    public  float       m_ejectionForce;
    public  float       m_timeBetweenSpawns;

	// Use this for initialization
	void Start () {
        StartCoroutine( SpawnObjects() );
	}

    IEnumerator SpawnObjects()
    {
        while( true )
        {
            if( transform.childCount >= m_maxNumberOfObjects )
            {
                // Destroy takes effect at the end of the frame, so only one child is removed per
                // spawn.
                Destroy( transform.GetChild( 0 ).gameObject );
            }

            GameObject newObj = Instantiate( m_objectToSpawn, transform.position, new Quaternion(), transform );
            // Each component lies in [-0.5, 0.5], so the force magnitude is at most about 0.87 ×
            // m_ejectionForce.
            Vector3 newForce = new Vector3( Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f );
            newForce *= m_ejectionForce;
            newObj.GetComponent<Rigidbody>().AddForce( newForce);

            yield return new WaitForSeconds( m_timeBetweenSpawns );
        }
    }
}
